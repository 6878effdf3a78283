/*
 * Drives DocInterfaceControl and the static reader helpers (Reader_3000, Reader_v4, ISO18000_6_v4)
 * directly over a serial link to a ReaderStandIn process, with no HTTP layer in between. Each test
 * starts its own ReaderStandIn and opens a control through Connect, using interface type 1356 for
 * the HF reader and 868 for the UHF reader. Most tests call Terminate before their final asserts.
 * Several tests depend on the order of calls within one session: a script must be uploaded before
 * SPC mode is accepted, and values written to the reader are read back before the port is closed.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using quaviVan;
using quaviVan.Functions.SubFunctions;
using quaviVan.Utils;
using quaviVan.Utils.Definitions;
using quaviVan.Utils.DeviceParameters;
using Xunit;

namespace iIDservice.Tests
{
    /// <summary>
    /// Calls of DocInterfaceControl that no route of the service makes, directly against the reader stand-in:
    /// identify with tag details, the ReaderFunctions (reader mode, script, custom memory, general and Bluetooth parameters),
    /// the HF multiple blocks write and, over its communication handler, the UHF secure read/write, the reader's date and time and its data memory
    /// </summary>
    [Collection("service")]
    public class DocInterfaceControlTests
    {
        /// <summary>
        /// EPC passed, hex-decoded, to the UHF secure read/write calls and to ReadBytes.
        /// </summary>
        private const string UHF_TAG = "300833B2DDD9014000000002";

        /// <summary>
        /// Returns only a connected control: the test fails at once if Initialize returns false.
        /// </summary>
        private static DocInterfaceControl Connect(ReaderStandIn _standIn, int _interfaceType)
        {
            var control = new DocInterfaceControl(InterfaceCommunicationSettings.GetForSerialDevice(0, _standIn.ReaderPort, 57600), _interfaceType);
            Assert.True(control.Initialize());
            return control;
        }

        /// <summary>
        /// Script memory as ScriptModeInfo takes it: CRC16 (preset 0xFFFF, polynomial 0x8408, low byte first) of bytes 2..639, name in bytes 624..639
        /// </summary>
        private static ScriptModeInfo CreateScript(string _name)
        {
            // All zeros except the name region and the two CRC bytes.
            byte[] memory = new byte[640];
            // Name starts at offset 624, leaving 16 bytes; a longer name makes GetBytes throw
            // because the target array ends at 639.
            Encoding.ASCII.GetBytes(_name, 0, _name.Length, memory, 624);
            int crc = 0xFFFF;
            // The CRC covers everything except the two bytes it is stored in. It is computed after
            // the name is written, so the name is part of it.
            for (int i = 2; i < memory.Length; i++)
            {
                crc ^= memory[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    // Reflected CRC-16 step: shift right, and XOR with 0x8408 when the bit shifted
                    // out was 1.
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1;
                }
            }
            // Stored low byte first: a CRC of 0x1234 gives memory[0] = 0x34 and memory[1] = 0x12.
            memory[0] = (byte)crc;
            memory[1] = (byte)(crc >> 8);
            return new ScriptModeInfo(memory);
        }

        [Fact]
        public void IdentifyAndTagDetails_Hf_ReturnsTagIdAndType()
        {
            using var standIn = new ReaderStandIn("--reader", "hf");
            DocInterfaceControl control = Connect(standIn, 1356);

            HF_TagInfo tag = control.IdentifyAndTagDetails();
            control.Terminate();

            // Convert.ToHexString always emits uppercase, so the expected UID string must be
            // uppercase too.
            Assert.Equal("78563412000104E0", Convert.ToHexString(tag.UID));
            Assert.Equal("I-Code™ SLI", tag.Name);
            Assert.Equal(112, tag._imaxlength);
        }

        /// <summary>
        /// Number of this process's open files on the pseudo-terminal behind _link
        /// </summary>
        private static int OpenCount(string _link)
        {
            // Follows the whole link chain to the final target, so a symlinked ReaderPort is
            // compared by the device it finally points at.
            string target = File.ResolveLinkTarget(_link, true).FullName;
            // Each entry in /proc/self/fd is a link to a file this process holds open. Counting
            // the entries that resolve to target gives the number of open handles on the port;
            // this works on Linux only.
            return Directory.GetFiles("/proc/self/fd").Count(_fd =>
            {
                // An entry whose resolution throws IOException counts as not matching.
                try { return File.ResolveLinkTarget(_fd, false)?.FullName == target; }
                catch (IOException) { return false; }
            });
        }

        [Fact]
        public void Terminate_ClosesPort_ThenInitializeConnectsAgain()
        {
            using var standIn = new ReaderStandIn("--reader", "hf");
            DocInterfaceControl control = Connect(standIn, 1356);
            control.Terminate();
            // Polls for up to 2000 ms until no handle on the port remains; closed is false if one
            // still remains at the deadline.
            bool closed = SpinWait.SpinUntil(() => OpenCount(standIn.ReaderPort) == 0, 2000);

            // The same instance must reopen the port after Terminate.
            bool again = control.Initialize();
            control.Terminate();

            Assert.True(closed);
            Assert.True(again);
        }

        [Fact]
        public void UploadScriptModeInfo_ThenGetScriptModeInfo_ReturnsScriptInSpcMode()
        {
            using var standIn = new ReaderStandIn("--reader", "hf");
            DocInterfaceControl control = Connect(standIn, 1356);

            // Before any upload, the reader reports an empty script name.
            Assert.Equal("", control.ReaderFunctions.GetScriptModeInfo().ScriptName);
            Assert.True(control.ReaderFunctions.UploadScriptModeInfo(CreateScript("DemoScript")));
            ScriptModeInfo info = control.ReaderFunctions.GetScriptModeInfo();
            control.Terminate();

            Assert.Equal("DemoScript", info.ScriptName);
            // After the upload, GetScriptModeInfo reports the reader in SPC mode.
            Assert.Equal(ReaderModesEnum.SPC, info.ReaderMode);
        }

        [Fact]
        public void SetReaderMode_ThenGetReaderMode_ReturnsMode()
        {
            using var standIn = new ReaderStandIn("--reader", "hf");
            DocInterfaceControl control = Connect(standIn, 1356);

            // A fresh reader starts in DOC mode.
            Assert.Equal(ReaderModesEnum.DOC, control.ReaderFunctions.GetReaderMode());
            Assert.False(control.ReaderFunctions.SetReaderMode(ReaderModesEnum.SPC)); // no script in the reader yet
            Assert.True(control.ReaderFunctions.UploadScriptModeInfo(CreateScript("DemoScript")));
            Assert.True(control.ReaderFunctions.SetReaderMode(ReaderModesEnum.DOC));
            ReaderModesEnum afterDoc = control.ReaderFunctions.GetReaderMode();
            // With a script now present, the switch to SPC (called with the extra argument true)
            // succeeds.
            Assert.True(control.ReaderFunctions.SetReaderMode(ReaderModesEnum.SPC, true));
            ReaderModesEnum afterSpc = control.ReaderFunctions.GetReaderMode();
            control.Terminate();

            Assert.Equal(ReaderModesEnum.DOC, afterDoc);
            Assert.Equal(ReaderModesEnum.SPC, afterSpc);
        }

        [Theory]
        [InlineData("hf", 1356)]
        [InlineData("uhf", 868)]
        public void WriteCustomMemory_ThenReadCustomMemory_ReturnsBytes(string _reader, int _interfaceType)
        {
            using var standIn = new ReaderStandIn("--reader", _reader);
            DocInterfaceControl control = Connect(standIn, _interfaceType);
            byte[] custom = { 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88 };

            // Custom memory starts empty on both readers, so the later read shows exactly the 8
            // bytes written.
            Assert.Empty(control.ReaderFunctions.ReadCustomMemory());
            Assert.True(control.ReaderFunctions.WriteCustomMemory(custom));
            byte[] read = control.ReaderFunctions.ReadCustomMemory();
            control.Terminate();

            Assert.Equal(custom, read);
        }

        [Fact]
        public void WriteGeneralParameters_WritesBackTheParametersRead()
        {
            using var standIn = new ReaderStandIn("--reader", "hf");
            DocInterfaceControl control = Connect(standIn, 1356);
            Assert.True(control.ReaderFunctions.UploadScriptModeInfo(CreateScript("DemoScript")));

            GeneralParameters spcParameters = control.ReaderFunctions.ReadGeneralParameters(); // reader mode byte 0x1E = SPC
            // Switching to DOC means that writing back the SPC snapshot has a visible effect on
            // the mode.
            Assert.True(control.ReaderFunctions.SetReaderMode(ReaderModesEnum.DOC));
            Assert.True(control.ReaderFunctions.WriteGeneralParameters(spcParameters));
            ReaderModesEnum mode = control.ReaderFunctions.GetReaderMode();
            control.Terminate();

            // Back in SPC, which shows that WriteGeneralParameters wrote the mode from the
            // parameters read earlier.
            Assert.Equal(ReaderModesEnum.SPC, mode);
        }

        [Fact]
        public void WriteBluetoothParameters_WritesBackTheParametersRead()
        {
            using var standIn = new ReaderStandIn("--reader", "hf");
            DocInterfaceControl control = Connect(standIn, 1356);
            byte[] name = Encoding.ASCII.GetBytes("iID-READER");
            // Seeds EEPROM from address 0x40 with a known name through the raw EEPROM helper,
            // bypassing ReaderFunctions.
            Assert.True(Reader_3000.WriteBytesEEPROM(control.CommunicationHandler, 0x40, name));

            BluetoothParameters parameters = control.ReaderFunctions.ReadBluetoothParameters();
            // Zeroes the same area, so the read below can only show the name if
            // WriteBluetoothParameters restores it.
            Assert.True(Reader_3000.WriteBytesEEPROM(control.CommunicationHandler, 0x40, new byte[name.Length]));
            Assert.True(control.ReaderFunctions.WriteBluetoothParameters(parameters));
            byte[] area = Reader_3000.ReadBytesEEPROM(control.CommunicationHandler, 0x40, name.Length);
            control.Terminate();

            Assert.Equal(name, area);
        }

        [Fact]
        public void WriteBytes_HfMultipleBlocks_WritesToTheTagGivenAndToTheActiveTag()
        {
            using var standIn = new ReaderStandIn("--reader", "hf");
            DocInterfaceControl control = Connect(standIn, 1356);
            byte[] uid = Convert.FromHexString("78563412000104E0");

            // Both writes run with TYPE5 added to ISO15693; the read below uses ISO15693 alone.
            control.SystemMask = (uint)(SystemMask.ISO15693 | SystemMask.TYPE5);
            // Writes 4 bytes at byte 8 of page 0 to the tag with the given UID.
            Assert.True(control.WriteBytes(uid, 0, 8, new byte[] { 0xCA, 0xFE, 0xBA, 0xBE }, false));
            // A null UID addresses the tag currently active in the reader, here the same tag. This
            // write goes to byte 12, directly after the first one.
            Assert.True(control.WriteBytes((byte[])null, 0, 12, new byte[] { 0x12, 0x34, 0x56, 0x78 }, false));
            control.SystemMask = (uint)SystemMask.ISO15693;
            // Reads 8 bytes from byte 8, covering both writes: CA FE BA BE, then 12 34 56 78.
            byte[] read = control.ReadBytes(uid, 0, 8, 8);
            control.Terminate();

            Assert.Equal(Convert.FromHexString("CAFEBABE12345678"), read);
        }

        [Fact]
        public void ReadBytesSecure_OddStartOverTwoBlocks_ReturnsTheBytes()
        {
            using var standIn = new ReaderStandIn("--reader", "uhf");
            DocInterfaceControl control = Connect(standIn, 868);

            // Reads 127 bytes from byte 1 of page 3, an odd start whose range crosses into a
            // second block. Page 3 holds byte k = k, so the values 1 through 127 are expected.
            byte[] read = ISO18000_6_v4.ReadBytes_secure(control.CommunicationHandler, Convert.FromHexString(UHF_TAG), 3, 1, 127, null);
            control.Terminate();

            Assert.Equal(Enumerable.Range(1, 127).Select(i => (byte)i), read);
        }

        [Fact]
        public void WriteBytesSecure_ThenReadBytes_ReturnsWrittenBytes()
        {
            using var standIn = new ReaderStandIn("--reader", "uhf");
            DocInterfaceControl control = Connect(standIn, 868);
            byte[] epc = Convert.FromHexString(UHF_TAG);

            // Writes 4 bytes at byte 4 of page 3. The 6-byte read then shows those 4 bytes
            // followed by bytes 8 and 9, which keep the page's k = k pattern.
            Assert.True(ISO18000_6_v4.WriteBytes_secure(control.CommunicationHandler, epc, 3, 4, new byte[] { 0xCA, 0xFE, 0xBA, 0xBE }, null));
            byte[] read = control.ReadBytes(epc, 3, 4, 6);
            control.Terminate();

            Assert.Equal(new byte[] { 0xCA, 0xFE, 0xBA, 0xBE, 8, 9 }, read);
        }

        [Fact]
        public void SetDateTime_OffsetWestOfUtc_ReaderTakesIt()
        {
            using var standIn = new ReaderStandIn("--reader", "uhf");
            DocInterfaceControl control = Connect(standIn, 868);
            // The time is given with kind Utc; GetDateTime_UTC must return it unchanged whatever
            // offset is passed.
            var time = new DateTime(2024, 5, 17, 14, 30, 15, DateTimeKind.Utc);

            // Both parts of the TimeSpan must be negative to give -05:30; TimeSpan(-5, 30, 0)
            // would be -04:30.
            Assert.True(Reader_v4.SetDateTime(control.CommunicationHandler, time, new TimeSpan(-5, -30, 0)));
            DateTime read = Reader_v4.GetDateTime_UTC(control.CommunicationHandler);
            control.Terminate();

            Assert.Equal(time, read);
        }

        [Fact]
        public void WriteMPCMemory_UpToLastAddress_ThenReadMPCMemory_ReturnsBytes()
        {
            using var standIn = new ReaderStandIn("--reader", "uhf");
            DocInterfaceControl control = Connect(standIn, 868);

            // 2 bytes from 0x7E end at 0x7F, the last address according to the test name.
            Assert.True(Reader_v4.WriteMPCMemory(control.CommunicationHandler, 0x7E, new byte[] { 0xCA, 0xFE }));
            byte[] read = Reader_v4.ReadMPCMemory(control.CommunicationHandler, 0x7E, 2);
            control.Terminate();

            Assert.Equal(new byte[] { 0xCA, 0xFE }, read);
        }
    }
}
