using System;
using System.Linq;
using quaviVan.Utils;
using quaviVan.Functions.SubFunctions;
using quaviVan.Interfaces;
using quaviVan.Communication;
using quaviVan.Utils.Definitions;
using quaviVan.Utils.HelperFunctions;

namespace quaviVan.Functions
{
    /// <summary>
    /// Static functions for ZENDENIX ReadWrite actions
    /// </summary>
    public class ReadWrite_ZENDENIX
    {
        #region READ FUNCTIONS

        #region HF Read

        /// <summary>
        /// Reads bytes using a seleced ID (hex string) from transponder
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. SerialCommunicationHandler)</param>
        /// <param name="_systemMask">The <see cref="SystemMask"/> mask</param>
        /// <param name="_IDhex">the transponders id to address as hex string</param>
        /// <param name="_page">ZENDENIX page to be accessed</param>
        /// <param name="_from">read from block</param>
        /// <param name="_length">read this many bytes</param>
        /// <param name="_maxReadTimeMs">retry until timeout if transponder could not be accessed at time</param>
        /// <returns>The bytes on success; otherwise null.</returns>
        public static byte[] ReadBytes_HF(ICommunicationHandler _commHandler, uint _systemMask, string _IDhex, byte _page, int _from, int _length, int _maxReadTimeMs = 1000)
        {
            // The hex ID is turned into bytes here and everything else is left to the byte-array
            // overload, so both forms share its checks and retry loop.
            return ReadBytes_HF(_commHandler, _systemMask, HexConverter.ToByteArray(_IDhex), _page, _from, _length, _maxReadTimeMs);
        }
        /// <summary>
        /// Reads bytes using a seleced ID (byte array) from transponder
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. SerialCommunicationHandler)</param>
        /// <param name="_systemMask">The <see cref="SystemMask"/> mask</param>
        /// <param name="_ID">the transponders id to address</param>
        /// <param name="_page">ZENDENIX page to be accessed</param>
        /// <param name="_from">read from block</param>
        /// <param name="_length">read this many bytes</param>
        /// <param name="_maxReadTimeMs">retry until timeout if transponder could not be accessed at time</param>
        /// <returns>The bytes on success; otherwise null.</returns>
        public static byte[] ReadBytes_HF(ICommunicationHandler _commHandler, uint _systemMask, byte[] _ID, byte _page, int _from, int _length, int _maxReadTimeMs = 1000)
        {
            // Only negative offsets or lengths are rejected, before any reader traffic; a zero
            // length passes.
            if (_from < 0 || _length < 0)
                throw new ArgumentOutOfRangeException();

            // The deadline is measured from here, so time spent inside each reader call counts
            // against it.
            DateTime start = DateTime.Now;

            // calculate maxread time: increase 100ms per 4 bytes to read
            int maxReadTimeMs = _maxReadTimeMs + (100 * (_length / 4));
            
            // Integer division drops a remainder below four bytes: with the default 1000 ms, 10
            // bytes gives 1000 + 100 * 2 = 1200 ms, while 3 bytes stays at 1000 ms.
            byte[] response;
            // The deadline is only checked after a full pass, so at least one pass always runs
            // even with a zero or negative timeout, and a slow last call can carry the total past
            // it. Each pass tries the first format, then the second. If the mask holds none of the
            // tested bits, no reader call is made and the loop runs until the deadline before
            // returning null.
            do
            {
                #region ZENDENIX ISO 15693-3

                // Zendenix ISO 15693-3 Standard Verschlüsselung
                if((_systemMask & (uint)SystemMask.LEGICLTM)!=0)
                {
                    // A null response counts as failure and lets the same pass go on to the second
                    // format instead of ending the attempt.
                    response = ZendenixFs_ZENDENIX.ReadBytes(_commHandler, _ID, _page, _from, _length, (uint)ZendenixTransponderFormat.ISO15693_3_STANDARD_NORMAL);
                    if (response != null)
                        return response;
                }
                #endregion

                #region ZENDENIX ISO 15693

                // ZENDENIX ISO 15693 (ausgenommen ISO15693-3 Standard Verschlüsselung)
                if ((_systemMask & (uint)SystemMask.ISO15693) != 0 || (_systemMask & (uint)SystemMask.TYPE5) != 0 || (_systemMask & (uint)SystemMask.ISO14443) != 0)
                {
                    // Any one of the three bits enables this path; _page is not passed on here, so
                    // it only affects the first format.
                    response = ISO15693_ZENDENIX.ReadBytes(_commHandler, _ID, _from, _length);
                    if (response != null)
                        return response;
                }
                #endregion

            } while ((DateTime.Now - start).TotalMilliseconds < maxReadTimeMs);
            // Failure is reported as null, not as an exception, once every pass up to the deadline
            // has failed.
            return null;
        }
        #endregion

        #region HF Write

        /// <summary>
        /// Writes bytes using a seleced ID (hex string) from transponder
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. SerialCommunicationHandler)</param>
        /// <param name="_systemMask">The <see cref="SystemMask"/> mask</param>
        /// <param name="_IDhex">the transponders id to address as hex string</param>
        /// <param name="_page">ZENDENIX page to be accessed</param>
        /// <param name="_from">writing starts at this address</param>
        /// <param name="_dataHex">write this hex string to the transponder</param>
        /// <param name="_lock">if set to true the written data will be locked permanently</param>
        /// <param name="_maxWriteTimeMs">retry until timeout if transponder could not be accessed at time</param>
        /// <returns>success</returns>
        public static bool WriteBytes_HF(ICommunicationHandler _commHandler, uint _systemMask, string _IDhex, byte _page, int _from, string _dataHex, bool _lock, int _maxWriteTimeMs = 1000)
        {
            // Only the data is converted here; the next overload converts the ID, and validation
            // happens after both conversions.
            return WriteBytes_HF(_commHandler, _systemMask, _IDhex, _page, _from, HexConverter.ToByteArray(_dataHex), _lock, _maxWriteTimeMs);
        }
        /// <summary>
        /// Writes bytes using a seleced ID (hex string) from transponder
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. SerialCommunicationHandler)</param>
        /// <param name="_systemMask">The <see cref="SystemMask"/> mask</param>
        /// <param name="_IDhex">the transponders id to address as hex string</param>
        /// <param name="_page">ZENDENIX page to be accessed</param>
        /// <param name="_from">writing starts at this address</param>
        /// <param name="_data">write this byte array to the transponder</param>
        /// <param name="_lock">if set to true the written data will be locked permanently</param>
        /// <param name="_maxWriteTimeMs">retry until timeout if transponder could not be accessed at time</param>
        /// <returns>success</returns>
        public static bool WriteBytes_HF(ICommunicationHandler _commHandler, uint _systemMask, string _IDhex, byte _page, int _from, byte[] _data, bool _lock, int _maxWriteTimeMs = 1000)
        {
            return WriteBytes_HF(_commHandler, _systemMask, HexConverter.ToByteArray(_IDhex), _page, _from, _data, _lock, _maxWriteTimeMs);
        }
        /// <summary>
        /// Writes bytes using a seleced ID (byte array) from transponder
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. SerialCommunicationHandler)</param>
        /// <param name="_systemMask">The <see cref="SystemMask"/> mask</param>
        /// <param name="_ID">the transponders id to address as hex string</param>
        /// <param name="_page">ZENDENIX page to be accessed</param>
        /// <param name="_from">writing starts at this address</param>
        /// <param name="_data">write this byte array to the transponder</param>
        /// <param name="_lock">if set to true the written data will be locked permanently</param>
        /// <param name="_maxWriteTimeMs">retry until timeout if transponder could not be accessed at time</param>
        /// <returns>success</returns>
        public static bool WriteBytes_HF(ICommunicationHandler _commHandler, uint _systemMask, byte[] _ID, byte _page, int _from, byte[] _data, bool _lock, int _maxWriteTimeMs = 1000)
        {
            // An empty data array passes both checks and adds nothing to the time budget.
            if (_from < 0)
                throw new ArgumentOutOfRangeException("From out of range");
            if (_data == null)
                throw new ArgumentNullException("_data");

            DateTime start = DateTime.Now;

            // calculate maxwrite time: increase 100ms per 4 bytes to write
            int maxWriteTimeMs = _maxWriteTimeMs + (100 * (_data.Length / 4));
            
            // With _lock set to true the first format is never attempted, so only the second path
            // can succeed, and the lock flag is passed only to that path. Without a matching mask
            // bit the loop makes no call and waits out the deadline. Example: 8 bytes with the
            // default gives 1000 + 100 * 2 = 1200 ms.
            do
            {
                #region ZENDENIX ISO 15693-3

                // Zendenix ISO 15693-3 Standard Verschlüsselung
                if((_systemMask & (uint)SystemMask.LEGICLTM) != 0)
                {
                    // no lock for its segments!!!
                    if (!_lock && ZendenixFs_ZENDENIX.WriteBytes(_commHandler, _ID, _page, _from, _data, (uint)ZendenixTransponderFormat.ISO15693_3_STANDARD_NORMAL))
                        return true;
                }
                #endregion

                #region ZENDENIX ISO 15693

                // ZENDENIX Advant
                if ((_systemMask & (uint)SystemMask.ISO15693) != 0 || (_systemMask & (uint)SystemMask.TYPE5) != 0 || (_systemMask & (uint)SystemMask.ISO14443) != 0)
                {
                    // A false result is retried on the next pass with the same arguments, lock
                    // flag included.
                    if (ISO15693_ZENDENIX.WriteBytes(_commHandler, _ID, _from, _data, _lock))
                        return true;
                }
                #endregion

            } while ((DateTime.Now - start).TotalMilliseconds < maxWriteTimeMs);
            // Failure after the deadline is reported as false, not as an exception.
            return false;
        }
        #endregion 

        #endregion
    }
}
