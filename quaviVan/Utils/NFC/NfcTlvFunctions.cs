/*
 * Works out how many more bytes must be read before the TLV data read so far is complete. It
 * parses the bytes with NfcTLV.GetTlvList and measures any trailing partial block with
 * NfcTLV.GetTlvTotalLength.
 */
using System;
using quaviVan.Utils.NFC.CCBlocks;
using quaviVan.Utils.NFC.TLV_Blocks;

namespace quaviVan.Utils.NFC
{
    class NfcTlvFunctions
    {
        internal static int GetNumBytesStillToRead(CCBlock_Base _ccBlock, byte[] _readBytes)
        {
	        if (_ccBlock == null)
            {
                return 4;
            }

	        try
            {
                var tlvList = NfcTLV.GetTlvList(_readBytes);

                // A result of 0 means done, and that happens only once a Terminator TLV has been
                // parsed. Otherwise the parsed blocks' lengths are summed to find where the
                // unparsed tail starts.
                if (tlvList.Length == 0 || tlvList[tlvList.Length - 1].T != NfcTLV.T_TerminatorTLV)
                {
                    int numBytesRead = 0;
                    foreach (var tlv in tlvList) { numBytesRead += tlv.TotalByteLength; }

                    if (_readBytes.Length == numBytesRead) { return 4; }

                    var remainingBytes = new byte[_readBytes.Length - numBytesRead];
                    Array.ConstrainedCopy(_readBytes, numBytesRead, remainingBytes, 0, remainingBytes.Length);
                    // The tail is a partial block that GetTlvList could not parse. For example, a
                    // tail of 03 10 plus five value bytes has a total length of 2 + 16 = 18, so 18
                    // - 7 = 11 bytes are still needed.
                    return NfcTLV.GetTlvTotalLength(remainingBytes) - remainingBytes.Length;
                }
                else
                {
                    return 0;
                }
            }
            catch {
                return 4;
            }
        }
    }
}
