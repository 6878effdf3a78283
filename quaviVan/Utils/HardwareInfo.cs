/*
 * Parses a hardware-info answer into device, hardware and firmware identifiers, a protocol mask
 * and a list of ASIC descriptors, each handed to ASICInfo. The constructor reads everything once.
 * The string properties and ToString format the stored bytes, and IsUhfReader asks each ASICInfo
 * whether it is UHF.
 */
using System;
using System.Text;

namespace quaviVan.Utils
{
    public class HardwareInfo
    {
        /// <summary>
        /// The whole answer, kept for HexString.
        /// </summary>
        private readonly byte[] mRawData;
        private readonly byte[] mDeviceInfoBytes;
        private readonly byte mHwConfigByte;
        private readonly byte mHwIndexByte;
        private readonly byte mFwConfigByte;
        private readonly byte mFwIndexByte;
        private readonly byte mFwBuildByte;
        private readonly byte mProtocolMaskByte;
        private readonly ASICInfo[] mASICInfo;
        internal HardwareInfo(Byte[] _getHwInfoAnswerBytes) {
            if (_getHwInfoAnswerBytes == null)
            {
                throw new ArgumentNullException();
            }
            // Nine bytes cover the fixed header: two device bytes, hardware config and index,
            // firmware config, index and build, the protocol mask and the ASIC count.
            if (_getHwInfoAnswerBytes.Length < 9)
            {
                throw new ArgumentException("Not enough bytes");
            }
            mRawData = _getHwInfoAnswerBytes;
            mDeviceInfoBytes = new byte[2];
            mDeviceInfoBytes[0] = _getHwInfoAnswerBytes[0];
            mDeviceInfoBytes[1] = _getHwInfoAnswerBytes[1];
            mHwConfigByte = _getHwInfoAnswerBytes[2];
            mHwIndexByte = _getHwInfoAnswerBytes[3];
            mFwConfigByte = _getHwInfoAnswerBytes[4];
            mFwIndexByte = _getHwInfoAnswerBytes[5];
            mFwBuildByte = _getHwInfoAnswerBytes[6];
            mProtocolMaskByte = _getHwInfoAnswerBytes[7];
            // Byte 8 is the ASIC count, and each ASIC block follows as a length byte plus that
            // many bytes. Example: with a count of 2 and a length of 4 at position 9, the first
            // block spans 10 to 13 and the next length byte sits at 14.
            if (_getHwInfoAnswerBytes[8] > 0)
            {
                mASICInfo = new ASICInfo[_getHwInfoAnswerBytes[8]];
                Int32 _currentPos = 9;
                for (Int32 i = 0; i < mASICInfo.Length; i++)
                {
                    Byte[] _asicInfoBytes = new byte[_getHwInfoAnswerBytes[_currentPos]];
                    for (Int32 j = 0; j < _asicInfoBytes.Length; j++)
                    {
                        _asicInfoBytes[j] = _getHwInfoAnswerBytes[_currentPos + 1 + j];
                    }
                    mASICInfo[i] = new ASICInfo(_asicInfoBytes);
                    _currentPos += _asicInfoBytes.Length + 1;
                }
            }
            else
            {
                // An empty array rather than null lets IsUhfReader and ToString loop without null
                // checks.
                mASICInfo = new ASICInfo[0];
            }
        }

        /// <summary>
        /// Two bytes as two-digit upper-case hex separated by a space, for example 01 2A.
        /// </summary>
        public String DeviceType { get { return String.Format("{0:X2} {1:X2}", mDeviceInfoBytes[0], mDeviceInfoBytes[1]); } }

        public String HwInfo { get { return String.Format("{0:X2}.{1:X2}", mHwConfigByte, mHwIndexByte); } }

        /// <summary>
        /// Example: bytes 01, 02 and 1F format as 01.02.1F.
        /// </summary>
        public String FwInfo { get { return String.Format("{0:X2}.{1:X2}.{2:X2}", mFwConfigByte, mFwIndexByte, mFwBuildByte); } }

        public String HexString { get { return HelperFunctions.HexConverter.FromByteArray(mRawData); } }

        /// <summary>
        /// Returns true as soon as one ASIC reports UHF, and false when there are no ASICs.
        /// </summary>
        public Boolean IsUhfReader { get {
                foreach (var _asicInfo in mASICInfo)
                {
                    if (_asicInfo.IsUhfAsic)
                    {
                        return true;
                    }
                }
                return false;
        } }

        public override String ToString()
        {
            String _retVal = "";
            _retVal = _retVal + "Device Type: " + DeviceType + Environment.NewLine;
            _retVal = _retVal + "HW Info: " + HwInfo + Environment.NewLine;
            _retVal = _retVal + "FW Info: " + FwInfo + Environment.NewLine;
            _retVal = _retVal + "Supported Protocol(s):" + Environment.NewLine;
            // Each set mask bit adds one protocol line, so several lines may appear; bits above
            // 0x04 are ignored.
            if ((mProtocolMaskByte & 0x01) != 0)
            {
                _retVal = _retVal + "   Protocol 2000" + Environment.NewLine;
            }
            if ((mProtocolMaskByte & 0x02) != 0)
            {
                _retVal = _retVal + "   Protocol 3000" + Environment.NewLine;
            }
            if ((mProtocolMaskByte & 0x04) != 0)
            {
                _retVal = _retVal + "   Protocol 4.1" + Environment.NewLine;
            }
            _retVal = _retVal + "ASIC(s):" + Environment.NewLine;
            StringBuilder sb = new StringBuilder(_retVal);
            // Each ASIC's own text is followed by an extra blank line.
            foreach (var _asicInfo in mASICInfo)
            {
                sb.Append(_asicInfo.ToString());
                sb.Append(Environment.NewLine);
            }
            _retVal = sb.ToString();
            return _retVal;
        }
    }
}
