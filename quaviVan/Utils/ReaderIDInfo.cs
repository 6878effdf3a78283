using quaviVan.Utils.HelperFunctions;
using System;
using System.Diagnostics.Contracts;
using System.IO.Ports;
using System.Numerics;
using System.Runtime.CompilerServices;


namespace quaviVan.Utils
{
    /// <summary>
    /// Holds detail information for the reader ID of the device
    /// </summary>
    public class ReaderIDInfo
    {
        private readonly byte[] mRawData;
        private readonly byte mHwConfigByte;
        private readonly byte mHwIndexByte;
        private readonly byte mFwConfigByte;
        private readonly byte mFwIndexByte;
        private readonly byte mReservedByte;
        private HardwareInfo mHardwareInfo;

        internal ReaderIDInfo(byte[] _readerIdAnswerBytes)
        {
            if (_readerIdAnswerBytes == null)
                throw new ArgumentNullException();

            // At least 8 bytes are needed because bytes 0 to 7 are read below. Any extra bytes are
            // kept only in the HexString output.
            if (_readerIdAnswerBytes.Length < 8)
                throw new ArgumentException("Not enough bytes");

            // The caller's array is kept by reference rather than copied.
            mRawData = _readerIdAnswerBytes;
            mHwConfigByte = _readerIdAnswerBytes[3];
            mHwIndexByte = _readerIdAnswerBytes[4];
            mFwConfigByte = _readerIdAnswerBytes[5];
            mFwIndexByte = _readerIdAnswerBytes[6];
            mReservedByte = _readerIdAnswerBytes[7];

            // If the top two bits of byte 7 are 10, the ID is three bytes in little-endian order.
            // For example, 34 12 05 gives 0x051234, which is 332340.
            if ((mReservedByte & 0b1100_0000) == 0b1000_0000)
            {
                ReaderID += (_readerIdAnswerBytes[0] & 0xFF);
                ReaderID += ((_readerIdAnswerBytes[1] & 0xFF) * 0x100);
                ReaderID += ((_readerIdAnswerBytes[2] & 0xFF) * 0x10000);
            }
            else
            {
                // Otherwise only two bytes are used and byte 2 is ignored, so 34 12 gives 0x1234,
                // which is 4660. ReaderID starts at 0, so the additions act as an assignment.
                ReaderID += (_readerIdAnswerBytes[0] & 0xFF);
                ReaderID += ((_readerIdAnswerBytes[1] & 0xFF) * 0x100);
            }
        }

        /// <summary>
        /// ReaderID of the device
        /// </summary>
        public int ReaderID { get; private set; }


        /// <summary>
        /// Hardware ID of the device
        /// </summary>
        /// <returns>Hardware ID of the device</returns>
        public string HwInfo
        {
            get
            {
                // Formats as config.index in hex. For example, 0x12 and 0x03 give "12.03".
                return String.Format("{0:X2}.{1:X2}", mHwConfigByte, mHwIndexByte);
            }
        }

        /// <summary>
        /// Firmware ID of the device
        /// </summary>
        /// <returns>Firmware ID of the device</returns>
        public string FwInfo
        {
            get
            {
                // A linked HardwareInfo takes precedence over the raw firmware bytes.
                if (mHardwareInfo != null)
                    return mHardwareInfo.FwInfo;

                return String.Format("{0:X2}.{1:X2}", mFwConfigByte, mFwIndexByte);
            }
        }

        /// <summary>
        /// Bytearray of the response as HEX-string representation
        /// </summary>
        public string HexString
        {
            get
            {
                return (HexConverter.FromByteArray(mRawData));
            }
        }
        /// <summary>
        /// Gets reader hardware info
        /// </summary>
        /// <returns>Reader hardware info</returns>
        public HardwareInfo HwInfoDetails
        {
            get
            {
                return mHardwareInfo;
            }
        }

        /// <summary>
        /// Links a <see cref="HardwareInfo"/> instance to this object
        /// </summary>
        public void SetHwDetails(HardwareInfo _hwInfo)
        {
            // Passing null unlinks the details, and FwInfo then goes back to the raw bytes.
            mHardwareInfo = _hwInfo;
        }

        /// <summary>
        /// Gets a string with all information of this instance
        /// </summary>
        /// <returns>string with all information</returns>
        public override string ToString()
        {
            string _s = "";
            _s += String.Format("ReaderID: {0}{1}", ReaderID, Environment.NewLine);
            _s += String.Format("HW Info: {0}{1}", HwInfo, Environment.NewLine);
            _s += String.Format("FW Info: {0}", FwInfo);
            return _s;
        }
    }
}
