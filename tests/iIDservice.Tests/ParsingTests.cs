/*
 * Checks the library's parsers on hand-built byte arrays, with no reader or service involved: PCAN
 * answer framing, HardwareInfo construction and NFC TLV/NDEF handling. Internal types and
 * non-public static methods are reached by reflection on the library assembly through CallStatic
 * and NewInternal. An exception thrown inside a reflected constructor arrives wrapped in
 * TargetInvocationException, so such tests inspect InnerException.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using quaviVan;
using quaviVan.Utils;
using quaviVan.Utils.NFC;
using quaviVan.Utils.NFC.TLV_Blocks;
using Xunit;

namespace iIDservice.Tests
{
    /// <summary>
    /// The library's parsing of reader answers and tag memory without a reader: PCAN answers, hardware information
    /// and NFC TLV blocks / NDEF messages
    /// </summary>
    public class ParsingTests
    {
        private static readonly Assembly LIBRARY = typeof(DocInterfaceControl).Assembly;

        private static object CallStatic(string _type, string _method, params object[] _args)
        {
            // Finds the type by full name and a static non-public method by name. Invoke passes
            // _args positionally and returns the result boxed.
            return LIBRARY.GetType(_type).GetMethod(_method, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, _args);
        }

        private static object NewInternal(Type _type, params object[] _args)
        {
            // Invokes a non-public instance constructor matched to the runtime types of _args.
            return Activator.CreateInstance(_type, BindingFlags.Instance | BindingFlags.NonPublic, null, _args, null);
        }

        /// <summary>
        /// Hardware information answer of a UHF reader: device type, HW config/index, FW config/index/build, protocol mask,
        /// one ASIC (length, index, frequencies 0x84 0x01, ASIC type, chip version)
        /// </summary>
        private static byte[] HwInfoAnswer(params byte[] _chipVersion)
        {
            // The count byte placed before the ASIC block is the block's length: 4 fixed bytes
            // plus the chip version, for example 6 for a two-byte version.
            byte[] asic = new byte[] { 0x00, 0x84, 0x01, 0x01 }.Concat(_chipVersion).ToArray();
            return new byte[] { 0x41, 0x01, 0x41, 0x01, 0x04, 0x12, 0x03, 0x04, 0x01, (byte)asic.Length }.Concat(asic).ToArray();
        }

        [Fact]
        public void PcanAnswer_LocalAddressFrom0x80000000_GivesFrame()
        {
            // Builds a Protocol_3000 frame for command 0x04 with data 00, to be embedded in the
            // PCAN answer.
            byte[] frame = (byte[])CallStatic("quaviVan.Protocols.Protocol_3000", "GetCommandToSend", (byte)0x04, new byte[] { 0x00 }, null, null);
            // PCAN answer: two 4-byte values, 0x80000001 and 0x00000002, followed by the frame as
            // ASCII hex.
            byte[] answer = new byte[] { 0x80, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x02 }
                .Concat(Encoding.ASCII.GetBytes(Convert.ToHexString(frame))).ToArray();

            // Given the same two values, GetAnswerBytes must decode the ASCII hex back into the
            // original binary frame.
            Assert.Equal(frame, CallStatic("quaviVan.Protocols.Protocol_PCAN", "GetAnswerBytes", answer, 0x80000001u, 0x00000002u, true));
        }

        [Fact]
        public void HardwareInfo_AsicCountMissing_ArgumentError()
        {
            // Keeps only the first 8 bytes, so the answer ends before the ASIC count and the ASIC
            // data.
            TargetInvocationException error = Assert.Throws<TargetInvocationException>(() => NewInternal(typeof(HardwareInfo), HwInfoAnswer().Take(8).ToArray()));

            Assert.IsType<ArgumentException>(error.InnerException);
        }

        [Fact]
        public void HardwareInfo_ChipVersionWithHighBit_AsicAndChipVersion()
        {
            // Chip version 0x90 0x02 has its high bit set; the text must show it as 9002 and name
            // ASIC type byte 0x01 as UHF.
            string text = NewInternal(typeof(HardwareInfo), HwInfoAnswer(0x90, 0x02)).ToString();

            Assert.Contains("ASIC: UHF", text);
            Assert.Contains("ChipVersion: 9002", text);
        }

        [Fact]
        public void TlvTotalLength_NullTlv_OneByte()
        {
            // A Null TLV is just its tag byte, with no length field.
            Assert.Equal(1, NfcTLV.GetTlvTotalLength(new byte[] { NfcTLV.T_NullTLV }));
        }

        [Fact]
        public void BytesStillToRead_NdefTlvPartlyRead_RestOfIt()
        {
            // Type 5 capability container E1 40 40 00, built through its non-public constructor.
            object ccBlock = NewInternal(LIBRARY.GetType("quaviVan.Utils.NFC.CCBlocks.CCblock_NfcType5"), new byte[] { 0xE1, 0x40, 0x40, 0x00 });

            // NDEF message TLV of 2 + 10 bytes, 4 of them read
            Assert.Equal(8, CallStatic("quaviVan.Utils.NFC.NfcTlvFunctions", "GetNumBytesStillToRead", ccBlock, new byte[] { 0x03, 0x0A, 0xD1, 0x01 }));
        }

        /// <summary>
        /// This constructor is public and called directly, so the ArgumentException arrives
        /// unwrapped.
        /// </summary>
        [Fact]
        public void NdefMessage_OneByteShort_ArgumentError()
        {
            // declared 5 data bytes, 4 given
            Assert.Throws<ArgumentException>(() => new NdefMessageTlv(new byte[] { 0x03, 0x05, 0xD1, 0x01, 0x01, 0x54 }));
        }

        [Fact]
        public void NdefMessageOf254Bytes_AsTlv_KeepsRecord()
        {
            // media record: 3 header bytes, type "text/plain", 241 payload bytes
            NdefMessageTlv message = new NdefMessageTlv();
            // 3 + 10 + 241 = 254 bytes, the largest value that still fits the one-byte TLV length
            // form before 0xFF switches to the three-byte form.
            message.AddRecord(NdefMessageTlv.NDEF_Record.GetMimeTypeRecord("text/plain", new byte[241]));

            // V must be exactly the record bytes, so reaching the length limit must not alter the
            // value.
            Assert.Equal(message.GetRecords()[0].ToByteArray(), new NfcTLV(message).V);
        }
    }
}
