using System;
using System.Linq;
using quaviVan.Utils;
using quaviVan.Functions.SubFunctions;
using quaviVan.Interfaces;
using quaviVan.Communication;
using quaviVan.Utils.Definitions;
using quaviVan.Utils.HelperFunctions;
using quaviVan.Utils.NFC;
using quaviVan.Utils.NFC.TLV_Blocks;
using quaviVan.Utils.NFC.CCBlocks;

namespace quaviVan.Functions
{
    /// <summary>
    /// Static functions for 4.000 ReadWrite actions
    /// </summary>
    public class ReadWrite_v4
    {
        #region READ FUNCTIONS

        #region UHF Read
        /// <summary>
        /// Reads bytes from an uhf transponder
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. <see cref="SerialCommunicationHandler"/>)</param>
        /// <param name="_IDhex">The ID of the transponder (hex string)</param>
        /// <param name="_memBank">The memory bank of the transponder to be read</param>
        /// <param name="_from">The too be read memory block</param>
        /// <param name="_length">The number of bytes to be read</param>
        /// <param name="_maxReadTimeMs">retry until timeout if transponder could not be accessed at time</param>
        /// <returns>The bytes on success; otherwise null.</returns>
        public static byte[] ReadBytes_UHF(ICommunicationHandler _commHandler, string _IDhex, int _memBank, int _from, int _length, int _maxReadTimeMs = 1000)
        {
            // Only the ID is converted here; range checks and retries happen in the byte-array
            // overload.
            return ReadBytes_UHF(_commHandler, HexConverter.ToByteArray(_IDhex), _memBank, _from, _length, _maxReadTimeMs);
        }
        /// <summary>
        /// Reads bytes from an uhf transponder
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. <see cref="SerialCommunicationHandler"/>)</param>
        /// <param name="_ID">The ID of the transponder</param>
        /// <param name="_memBank">The memory bank of the transponder to be read</param>
        /// <param name="_from">The too be read memory block</param>
        /// <param name="_length">The number of bytes to be read</param>
        /// <param name="_maxReadTimeMs">retry until timeout if transponder could not be accessed at time</param>
        /// <returns>The bytes on success; otherwise null.</returns>
        public static byte[] ReadBytes_UHF(ICommunicationHandler _commHandler, byte[] _ID, int _memBank, int _from, int _length, int _maxReadTimeMs = 1000)
        {
            // Negative values throw before any reader access; a zero length is accepted.
            if (_from < 0 || _length < 0)
                throw new ArgumentOutOfRangeException();

            // The deadline starts after the checks, and time spent inside each reader call counts
            // against it.
            DateTime start = DateTime.Now;

            // calculate maxread time: increase 100ms per 4 bytes to read
            int maxReadTimeMs = _maxReadTimeMs + (100 * (_length / 4));

            // The budget grows in steps of four bytes: 16 bytes with the default gives 1000 + 100
            // * 4 = 1400 ms, and 1 to 3 bytes add nothing.
            byte[] response;
            // At least one read always runs, even with a zero or negative timeout; the deadline is
            // only checked between attempts, so the last one may end after it.
            do
            {
                // No password is sent on this path; the password overloads below use the secure
                // read instead.
                response = ISO18000_6_v4.ReadBytes(_commHandler, _ID, _memBank, _from, _length);
                // A null result means this attempt failed, and another is tried while time
                // remains.
                if (response != null)
                    return response;

            } while ((DateTime.Now - start).TotalMilliseconds < maxReadTimeMs);
            // A timeout is reported as null, not as an exception.
            return null;
        }
        /// <summary>
        /// Reads bytes from an uhf transponder
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. <see cref="SerialCommunicationHandler"/>)</param>
        /// <param name="_IDhex">The ID of the transponder (hex string)</param>
        /// <param name="_memBank">The memory bank of the transponder to be read</param>
        /// <param name="_from">The too be read memory block</param>
        /// <param name="_length">The number of bytes to be read</param>
        /// <param name="_accessPwdHex">password string</param>
        /// <param name="_maxReadTimeMs">retry until timeout if transponder could not be accessed at time</param>
        /// <returns>The bytes on success; otherwise null.</returns>
        public static byte[] ReadBytes_UHF(ICommunicationHandler _commHandler, string _IDhex, int _memBank, int _from, int _length, string _accessPwdHex, int _maxReadTimeMs = 1000)
        {
            // The password is converted first, then the string-ID overload converts the ID, so
            // both conversions run before the range checks in the final overload.
            return ReadBytes_UHF(_commHandler, _IDhex, _memBank, _from, _length, HexConverter.ToByteArray(_accessPwdHex), _maxReadTimeMs);
        }
        /// <summary>
        /// Reads bytes from an uhf transponder
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. <see cref="SerialCommunicationHandler"/>)</param>
        /// <param name="_IDhex">The ID of the transponder (hex string)</param>
        /// <param name="_memBank">The memory bank of the transponder to be read</param>
        /// <param name="_from">The too be read memory block</param>
        /// <param name="_length">The number of bytes to be read</param>
        /// <param name="_accessPwd">password<see cref="HexConverter.ToHex(byte[])"/></param>
        /// <param name="_maxReadTimeMs">retry until timeout if transponder could not be accessed at time</param>
        /// <returns>The bytes on success; otherwise null.</returns>
        public static byte[] ReadBytes_UHF(ICommunicationHandler _commHandler, string _IDhex, int _memBank, int _from, int _length, byte[] _accessPwd, int _maxReadTimeMs = 1000)
        {
            // Only the ID is converted here; the password bytes are handed on unchanged.
            return ReadBytes_UHF(_commHandler, HexConverter.ToByteArray(_IDhex), _memBank, _from, _length, _accessPwd, _maxReadTimeMs);
        }
        /// <summary>
        /// Reads bytes from an uhf transponder
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. <see cref="SerialCommunicationHandler"/>)</param>
        /// <param name="_ID">The ID of the transponder</param>
        /// <param name="_memBank">The memory bank of the transponder to be read</param>
        /// <param name="_from">The too be read memory block</param>
        /// <param name="_length">The number of bytes to be read</param>
        /// <param name="_accessPwd">password<see cref="HexConverter.ToHex(byte[])"/></param>
        /// <param name="_maxReadTimeMs">retry until timeout if transponder could not be accessed at time</param>
        /// <returns>The bytes on success; otherwise null.</returns>
        public static byte[] ReadBytes_UHF(ICommunicationHandler _commHandler, byte[] _ID, int _memBank, int _from, int _length, byte[] _accessPwd, int _maxReadTimeMs = 1000)
        {
            // The password is not checked here and goes straight to the secure read on every
            // attempt.
            if (_from < 0 || _length < 0)
                throw new ArgumentOutOfRangeException();

            DateTime start = DateTime.Now;

            // calculate maxread time: increase 100ms per 4 bytes to read
            int maxReadTimeMs = _maxReadTimeMs + (100 * (_length / 4));

            byte[] response;
            // Same loop and time budget as the read without a password; only the called function
            // differs.
            do
            {
                response = ISO18000_6_v4.ReadBytes_secure(_commHandler, _ID, _memBank, _from, _length, _accessPwd);
                // A null result means this attempt failed, and another is tried while time
                // remains.
                if (response != null)
                    return response;

            } while ((DateTime.Now - start).TotalMilliseconds < maxReadTimeMs);
            // A timeout is reported as null, not as an exception.
            return null;
        }
        #endregion

        #endregion
        #region WRITE FUNCTIONS
        #region UHF Write

        /// <summary>
        /// Writes bytes to an uhf transponder
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. <see cref="SerialCommunicationHandler"/>)</param>
        /// <param name="_IDhex">The ID of the transponder (hex string)</param>
        /// <param name="_memBank">The memory bank of the transponder to be written</param>
        /// <param name="_from">The ot be written memory block</param>
        /// <param name="_dataHex">Bytes to be written (hex string)</param>
        /// <param name="_lock">True permanetly locks the written bytes.</param>
        /// <param name="_maxWriteTimeMs">retry until timeout if transponder could not be accessed at time</param>
        /// <returns>True on success.</returns>
        public static bool WriteBytes_UHF(ICommunicationHandler _commHandler, string _IDhex, int _memBank, int _from, string _dataHex, bool _lock, int _maxWriteTimeMs = 1000)
        {
            // The data is converted here and the ID in the next overload, before any argument
            // check runs.
            return WriteBytes_UHF(_commHandler, _IDhex, _memBank, _from, HexConverter.ToByteArray(_dataHex), _lock, _maxWriteTimeMs);
        }
        /// <summary>
        /// Writes bytes to an uhf transponder
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. <see cref="SerialCommunicationHandler"/>)</param>
        /// <param name="_IDhex">The ID of the transponder (hex string)</param>
        /// <param name="_memBank">The memory bank of the transponder to be written</param>
        /// <param name="_from">The ot be written memory block</param>
        /// <param name="_data">Bytes to be written</param>
        /// <param name="_lock">True permanently locks the written bytes.</param>
        /// <param name="_maxWriteTimeMs">retry until timeout if transponder could not be accessed at time</param>
        /// <returns>True on success</returns>
        public static bool WriteBytes_UHF(ICommunicationHandler _commHandler, string _IDhex, int _memBank, int _from, byte[] _data, bool _lock, int _maxWriteTimeMs = 1000)
        {
            // Only the ID is converted here; checks and retries happen in the byte-array overload.
            return WriteBytes_UHF(_commHandler, HexConverter.ToByteArray(_IDhex), _memBank, _from, _data, _lock, _maxWriteTimeMs);
        }
        /// <summary>
        /// Writes bytes to an uhf transponder
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. <see cref="SerialCommunicationHandler"/>)</param>
        /// <param name="_ID">The ID of the transponder</param>
        /// <param name="_memBank">The memory bank of the transponder to be written</param>
        /// <param name="_from">The ot be written memory block</param>
        /// <param name="_data">Bytes to be written</param>
        /// <param name="_lock">True permanently locks the written bytes.</param>
        /// <param name="_maxWriteTimeMs">retry until timeout if transponder could not be accessed at time</param>
        /// <returns>True on success.</returns>
        public static bool WriteBytes_UHF(ICommunicationHandler _commHandler, byte[] _ID, int _memBank, int _from, byte[] _data, bool _lock, int _maxWriteTimeMs = 1000)
        {
            // _lock is passed through on this path, unlike the password write below, which refuses
            // it.
            if (_from < 0)
                throw new ArgumentOutOfRangeException("From out of range");
            // An empty array passes and adds nothing to the time budget.
            if (_data == null)
                throw new ArgumentNullException("_data");

            DateTime start = DateTime.Now;

            // calculate maxwrite time: increase 100ms per 4 bytes to write
            int maxWriteTimeMs = _maxWriteTimeMs + (100 * (_data.Length / 4));

            // At least one write is always tried. Example: 8 bytes with the default gives 1000 +
            // 100 * 2 = 1200 ms.
            do
            {
                // A false result is retried with the same arguments, lock flag included, until the
                // deadline.
                if (ISO18000_6_v4.WriteBytes(_commHandler, _ID, _memBank, _from, _data, _lock))
                    return true;

            } while ((DateTime.Now - start).TotalMilliseconds < maxWriteTimeMs);
            // Failure after the deadline is reported as false, not as an exception.
            return false;
        }

        /// <summary>
        /// Writes bytes to an uhf transponder
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. <see cref="SerialCommunicationHandler"/>)</param>
        /// <param name="_IDhex">The ID of the transponder (hex string)</param>
        /// <param name="_memBank">The memory bank of the transponder to be written</param>
        /// <param name="_from">The ot be written memory block</param>
        /// <param name="_dataHex">Bytes to be written (hex string)</param>
        /// <param name="_accessPwdHex">The password to write to the transponder (hex string)</param>
        /// <param name="_lock">True permanetly locks the written bytes.</param>
        /// <param name="_maxWriteTimeMs">retry until timeout if transponder could not be accessed at time</param>
        /// <returns>True on success.</returns>
        public static bool WriteBytes_UHF(ICommunicationHandler _commHandler, string _IDhex, int _memBank, int _from, string _dataHex, string _accessPwdHex, bool _lock, int _maxWriteTimeMs = 1000)
        {
            // The password is converted first, the data in the next overload, and the ID in the
            // one after that.
            return WriteBytes_UHF(_commHandler, _IDhex, _memBank, _from, _dataHex, HexConverter.ToByteArray(_accessPwdHex), _lock, _maxWriteTimeMs);
        }
        /// <summary>
        /// Writes bytes to an uhf transponder
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. <see cref="SerialCommunicationHandler"/>)</param>
        /// <param name="_IDhex">The ID of the transponder (hex string)</param>
        /// <param name="_memBank">The memory bank of the transponder to be written</param>
        /// <param name="_from">The ot be written memory block</param>
        /// <param name="_dataHex">Bytes to be written (hex string)</param>
        /// <param name="_accessPwd">password for ISO_18000_6C</param>
        /// <param name="_lock">True permanetly locks the written bytes.</param>
        /// <param name="_maxWriteTimeMs">retry until timeout if transponder could not be accessed at time</param>
        /// <returns>True on success.</returns>
        public static bool WriteBytes_UHF(ICommunicationHandler _commHandler, string _IDhex, int _memBank, int _from, string _dataHex, byte[] _accessPwd, bool _lock, int _maxWriteTimeMs = 1000)
        {
            // Only the data is converted here; the password bytes are handed on unchanged.
            return WriteBytes_UHF(_commHandler, _IDhex, _memBank, _from, HexConverter.ToByteArray(_dataHex), _accessPwd, _lock, _maxWriteTimeMs);
        }
        /// <summary>
        /// Writes bytes to an uhf transponder
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. <see cref="SerialCommunicationHandler"/>)</param>
        /// <param name="_IDhex">The ID of the transponder (hex string)</param>
        /// <param name="_memBank">The memory bank of the transponder to be written</param>
        /// <param name="_from">The ot be written memory block</param>
        /// <param name="_data">Bytes to be written</param>
        /// <param name="_accessPwd">password for ISO_18000_6C</param>
        /// <param name="_lock">True permanetly locks the written bytes.</param>
        /// <param name="_maxWriteTimeMs">retry until timeout if transponder could not be accessed at time</param>
        /// <returns>True on success.</returns>
        public static bool WriteBytes_UHF(ICommunicationHandler _commHandler, string _IDhex, int _memBank, int _from, byte[] _data, byte[] _accessPwd, bool _lock, int _maxWriteTimeMs = 1000)
        {
            // Only the ID is converted here; all checks happen in the final overload.
            return WriteBytes_UHF(_commHandler, HexConverter.ToByteArray(_IDhex), _memBank, _from, _data, _accessPwd, _lock, _maxWriteTimeMs);
        }
        /// <summary>
        /// Writes bytes to an uhf transponder
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. <see cref="SerialCommunicationHandler"/>)</param>
        /// <param name="_ID">The ID of the transponder</param>
        /// <param name="_memBank">The memory bank of the transponder to be written</param>
        /// <param name="_from">The ot be written memory block</param>
        /// <param name="_data">Bytes to be written</param>
        /// <param name="_accessPwd">password for ISO_18000_6C</param>
        /// <param name="_lock">True permanetly locks the written bytes.</param>
        /// <param name="_maxWriteTimeMs">retry until timeout if transponder could not be accessed at time</param>
        /// <returns>True on success.</returns>
        public static bool WriteBytes_UHF(ICommunicationHandler _commHandler, byte[] _ID, int _memBank, int _from, byte[] _data, byte[] _accessPwd, bool _lock, int _maxWriteTimeMs = 1000)
        {
            // This check comes first, so _lock set to true throws ArgumentException even when
            // _from or _data are also invalid. Every password overload above ends here, so none of
            // them can lock.
            if(_lock)
                throw new ArgumentException("Lock not supported.");
            // Reached only with _lock false; negative offsets throw before any reader access.
            if (_from < 0)
                throw new ArgumentOutOfRangeException("From out of range");
            // An empty array passes and adds nothing to the time budget.
            if (_data == null)
                throw new ArgumentNullException("_data");

            DateTime start = DateTime.Now;

            // calculate maxwrite time: increase 100ms per 4 bytes to write
            int maxWriteTimeMs = _maxWriteTimeMs + (100 * (_data.Length / 4));
            
            // At least one write is always tried, and the deadline is only checked between
            // attempts.
            do
            {
                // _lock is not passed on, because by this point it can only be false.
                if (ISO18000_6_v4.WriteBytes_secure(_commHandler, _ID, _memBank, _from, _data, _accessPwd))
                    return true;

            } while ((DateTime.Now - start).TotalMilliseconds < maxWriteTimeMs);
            // Failure after the deadline is reported as false, not as an exception.
            return false;

        }
        #endregion
        #endregion
    }
}
