/*
 * Parses one ASIC descriptor from a hardware-info answer into an index, a variable-length
 * frequency mask, an ASIC type byte and trailing chip-version bytes, and renders them as labelled
 * text. The constructor splits the bytes once, and IsUhfAsic and ToString only read the stored
 * fields.
 */
using System;

namespace quaviVan.Utils
{
    internal class ASICInfo
    {
        private readonly byte mIndex;
        /// <summary>
        /// Frequency mask: the first byte holds the single-band bits, and the second byte, when
        /// present, holds the UHF region bits.
        /// </summary>
        private readonly byte[] mFreq;
        private readonly byte mASIC;
        private readonly byte[] mChipVersion;
        internal ASICInfo(byte[] _asicInfoBytes)
        {
            if (_asicInfoBytes == null)
            {
                throw new ArgumentNullException();
            }
            if (_asicInfoBytes.Length < 4)
            {
                throw new ArgumentException("Not enough bytes");
            }
            mIndex = _asicInfoBytes[0];
            // Byte 1 always belongs to the mask, and each mask byte with bit 0x80 set pulls in the
            // byte after it. Example: 00 84 01 01 AB gives mask 84 01, since 0x84 has 0x80 set and
            // 0x01 ends the run. It then gives ASIC byte 01 and chip version AB.
            Int32 numFreqBytes = 1;
            for (Int32 i = 1; i < _asicInfoBytes.Length; i++)
            {
                if ((_asicInfoBytes[i] & 0x80) != 0)
                {
                    numFreqBytes++;
                }
                else
                {
                    break;
                }
            }
            mFreq = new byte[numFreqBytes];
            Array.Copy(_asicInfoBytes, 1, mFreq, 0, mFreq.Length);
            // The ASIC type byte sits right after the mask, and everything after it is the chip
            // version, which may be empty.
            mASIC = _asicInfoBytes[numFreqBytes + 1];
            mChipVersion = new byte[_asicInfoBytes.Length - numFreqBytes - 2];
            for (Int32 i = 0; i < mChipVersion.Length; i++)
            {
                mChipVersion[i] = _asicInfoBytes[i + 1 + numFreqBytes + 1];
            }
        }

        /// <summary>
        /// True when bit 0x04 of the first mask byte is set; HardwareInfo.IsUhfReader relies on
        /// this.
        /// </summary>
        internal Boolean IsUhfAsic { get { return ((mFreq[0] & 0x04) != 0); } }

        public override String ToString()
        {
            String _retVal = "";
            _retVal += "Index: " + mIndex.ToString() + Environment.NewLine;
            if ((mFreq[0] & 0x01) != 0)
            {
                _retVal += "Freq: 125kHz" + Environment.NewLine;
            }

            if ((mFreq[0] & 0x02) != 0)
            {
                _retVal += "Freq: 13.56MHz" + Environment.NewLine;
            }

            // With a second mask byte, the UHF region comes from its low two bits, and both lines
            // may print. A one-byte mask falls back to a plain 868MHz line. In the example, mask
            // 84 01 prints 868MHz EU.
            if ((mFreq[0] & 0x04) != 0)
            {
                if (mFreq.Length > 1)
                {
                    if ((mFreq[1] & 0x01) != 0)
                    {
                        _retVal += "Freq: 868MHz EU" + Environment.NewLine;
                    }

                    if ((mFreq[1] & 0x02) != 0)
                    {
                        _retVal += "Freq: 915MHz US" + Environment.NewLine;
                    }
                }
                else
                {
                    _retVal += "Freq: 868MHz" + Environment.NewLine;
                }
            }

            // ASIC codes other than 1 to 4 add no ASIC line.
            switch (mASIC)
            {
                case 1:
                    _retVal += "ASIC: UHF" + Environment.NewLine;
                    break;
                case 2:
                    _retVal += "ASIC: ZENDENIX" + Environment.NewLine;
                    break;
                case 3:
                    _retVal += "ASIC: HF" + Environment.NewLine;
                    break;
                case 4:
                    _retVal += "ASIC: HF(4049)" + Environment.NewLine;
                    break;
            }

            _retVal += "ChipVersion: " + quaviVan.Utils.HelperFunctions.HexConverter.FromByteArray(mChipVersion) + Environment.NewLine;
            return _retVal;

        }
    }
}
