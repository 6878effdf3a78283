using System;
using quaviVan.Interfaces;
using quaviVan.Utils;
using quaviVan.Protocols;
using quaviVan.Exceptions;

namespace quaviVan.Functions.SubFunctions {
    /// <summary>
    /// Static helpers over ZENDENIX_DIRECT. A result byte of 0 means success. A missing response is
    /// reported as ReaderErrorCodeException with code 63.
    /// </summary>
    public class Reader_ZENDENIX {
        /// <summary>
        /// Application states to set with <see cref="SetApplState"/>
        /// </summary>
        internal enum RECORD_START_TYPES {
            /// <summary>
            /// Back to idle after a transponder access
            /// </summary>
            RST_MIS = 0x02
        }

        /// <summary>
        /// Function reads reader ID info
        /// </summary>
        /// <param name="_commHandler">Communication class handler</param>
        /// <exception cref="ReaderErrorCodeException"/>
        /// <returns>Reader ID info (length: 8 bytes) in case of success, null in case of error</returns>
        public static ReaderIDInfo ReadReaderID(ICommunicationHandler _commHandler) {
            // IDB variable 0x02 holds the reader ID after two leading bytes, which are skipped
            // here. The data must be at least two bytes long, or the array length below goes
            // negative and throws.
            byte[] _idbData = GetIDB_DataBytes(_commHandler, 0x02);
            byte[] _readerIdBytes = new byte[_idbData.Length - 2];
            Array.Copy(_idbData, 2, _readerIdBytes, 0, _readerIdBytes.Length);
            // The ID is cached on the handler before returning, so later reads of
            // InternalReaderParams see the last successful result.
            _commHandler.InternalReaderParams.ReaderIdInfo = new ReaderIDInfo(_readerIdBytes);
            return _commHandler.InternalReaderParams.ReaderIdInfo;
        }

        /// <summary>
        /// Function reads the current application state
        /// </summary>
        /// <param name="_commHandler">Communication class handler</param>
        /// <exception cref="ReaderErrorCodeException"/>
        /// <returns>Current application state</returns>
        public static byte GetApplState(ICommunicationHandler _commHandler) {
            // State 0x00 is the no-change value listed for SetApplState, so this query does not
            // alter the state.
            byte[] _response = ZENDENIX_DIRECT.ApplState(_commHandler, 0x00);
            if (_response != null) {
                if (Protocol_ZENDENIX.GetResultByte(_response) == 0) {
                    byte[] _data = Protocol_ZENDENIX.GetDataBytes(_response);
                    if (_data != null) {
                        // Only the first data byte is the state. An empty data array would throw
                        // here.
                        return _data[0];
                    }
                } else {
                    throw new ReaderErrorCodeException(Protocol_ZENDENIX.GetResultByte(_response));
                }
            }
            // Reached when no response arrived, or when a success response carried no data.
            throw new ReaderErrorCodeException(63);
        }

        /// <summary>
        /// Function sets the current application state
        /// Actually, the libraries set the application state eache time when the concrete function for the Zendenix-Advant-Transponders is called. However, application can use it to switch the application off.
        /// </summary>
        /// <param name="_commHandler">Communication class handler</param>
        /// <param name="_state">Application state: 0x00 -NoChange; 0x03 -TransponderAccess_ON; 0x0F -TransponderAccess_OFF</param>
        /// <exception cref="ReaderErrorCodeException"/>
        /// <returns>true/false</returns>
        public static bool SetApplState(ICommunicationHandler _commHandler, byte _state) {
            byte[] _response = ZENDENIX_DIRECT.ApplState(_commHandler, _state);
            if (_response != null) {
                // A non-zero result byte gives false rather than an exception, unlike GetApplState
                // and GetIDB_DataBytes.
                return (Protocol_ZENDENIX.GetResultByte(_response) == 0);
            }
            throw new ReaderErrorCodeException(63);
        }

        /// <summary>
        /// Function sets the content of a reader/reader-antenna-combination specific variable
        /// </summary>
        /// <param name="_commHandler">Communication class handler</param>
        /// <param name="_tagNum">IDB-number of the variable(0..15; according to "ZENDENIX reader and controller IC design guide p.58")</param>
        /// <param name="_toWrite">variable contents (max. 15 byte)</param>
        /// <exception cref="ReaderErrorCodeException"/>
        /// <returns>true/false</returns>
        public static bool SetIDB(ICommunicationHandler _commHandler, byte _tagNum, byte[] _toWrite) {
            byte[] _response = ZENDENIX_DIRECT.SetIDB(_commHandler, _tagNum, _toWrite);
            if (_response != null) {
                return Protocol_ZENDENIX.GetResultByte(_response) == 0;
            }
            throw new ReaderErrorCodeException(63);
        }

        /// <summary>
        /// Function reads the content of a reader/reader-antenna-combination specific variable
        /// </summary>
        /// <param name="_commHandler">Communication class handler</param>
        /// <param name="_tagNum">IDB-number of the variable (0..15; according to "ZENDENIX reader and controller IC design guide p.58")</param>
        /// <exception cref="ReaderErrorCodeException"/>
        /// <returns>Retrieved data on success, throws exception in case of error</returns>
        public static byte[] GetIDB_DataBytes(ICommunicationHandler _commHandler, byte _tagNum) {
            byte[] _response = ZENDENIX_DIRECT.GetIDB(_commHandler, _tagNum);
            if (_response != null) {
                if (Protocol_ZENDENIX.GetResultByte(_response) == 0) {
                    byte[] _data = Protocol_ZENDENIX.GetDataBytes(_response);
                    if (_data != null) {
                        return _data;
                    }
                } else {
                    throw new ReaderErrorCodeException(Protocol_ZENDENIX.GetResultByte(_response));
                }
            }
            // Unlike SetIDB, a reader error code is thrown here. A success response without data
            // also ends in code 63.
            throw new ReaderErrorCodeException(63);
        }
    }
}
