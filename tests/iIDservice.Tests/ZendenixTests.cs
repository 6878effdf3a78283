/*
 * Tests the ZENDENIX reader in two ways: some tests go through the HTTP service with PostDoc and
 * GetDoc, others build a DocInterfaceControl directly on the serial port of a ReaderStandIn. Each
 * test starts its own ReaderStandIn in a using block, so it is disposed when the test ends. Each
 * direct test initializes its control first and calls Terminate once the reader work is done. The
 * "--no-tags" option makes the reader report that no tag is present.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using quaviVan;
using quaviVan.Utils;
using Xunit;

namespace iIDservice.Tests
{
    /// <summary>
    /// HF reader of the ZENDENIX family (InterfaceType 1356, ProtocolType 5) on the stand-in: DOC jobs through the service,
    /// personal badge, reads and writes with an empty field or with lock, and clearing master data through DocInterfaceControl
    /// and the library (no route of the service calls them or tells their results apart)
    /// </summary>
    [Collection("service")]
    public class ZendenixTests
    {
        private const int PROTOCOL_ZENDENIX = 5;
        private const string HF_TAG = "78563412000104E0";
        private const string BADGE_ID = "123456 | 4B3107";
        private static readonly byte[] DATA = { 0xCA, 0xFE, 0xBA, 0xBE };

        /// <summary>
        /// Comes from the xUnit "service" collection, so all tests in that collection share one
        /// service and do not run in parallel with each other.
        /// </summary>
        private readonly ServiceFixture mService;

        public ZendenixTests(ServiceFixture _service)
        {
            mService = _service;
        }

        /// <summary>
        /// Uses interface type 1356 and the ZENDENIX protocol, the same pair that InitializeControl
        /// passes to DocInterfaceControl.
        /// </summary>
        private static ReaderStandIn StartStandIn()
        {
            var standIn = new ReaderStandIn("--reader", "zendenix");
            standIn.ConnectDocInterface(1356, PROTOCOL_ZENDENIX);
            return standIn;
        }

        private static DocInterfaceControl InitializeControl(ReaderStandIn _standIn)
        {
            // Opens device 0 on the ReaderPort of the ReaderStandIn at 57600 baud. Asserting
            // Initialize makes a failed connection fail here at once, not later as a null read or
            // a false write.
            var control = new DocInterfaceControl(InterfaceCommunicationSettings.GetForSerialDevice(0, _standIn.ReaderPort, 57600), 1356, PROTOCOL_ZENDENIX);
            Assert.True(control.Initialize());
            return control;
        }

        [Fact]
        public async Task Initialize_ReaderInfo_ReaderIdFromIdb()
        {
            using ReaderStandIn standIn = StartStandIn();

            // Initialize has to be posted before ReaderInfo. The test checks readerID and hwInfo
            // against exact values.
            Assert.Equal("true", await mService.PostDoc("Initialize"));
            using JsonDocument info = JsonDocument.Parse(await mService.GetDoc("ReaderInfo"));

            Assert.Equal(234567, info.RootElement.GetProperty("readerID").GetInt32());
            Assert.Equal("36.01", info.RootElement.GetProperty("hwInfo").GetString());
        }

        [Fact]
        public async Task Identify_ReturnsTagID()
        {
            using ReaderStandIn standIn = StartStandIn();
            await mService.PostDoc("Initialize");

            using JsonDocument result = JsonDocument.Parse(await mService.GetDoc("Identify"));

            Assert.Equal(HF_TAG, result.RootElement.GetProperty("scanResult").GetProperty("TagID").GetString());
        }

        [Fact]
        public async Task WriteBytes_ThenReadBytes_ReturnsWrittenBytes()
        {
            using ReaderStandIn standIn = StartStandIn();
            await mService.PostDoc("Initialize");

            // The data goes as the hex text CAFEBABE, the same four bytes as DATA, written at byte
            // 10 of page 0. The status is asserted only after the read, so both requests are
            // always made.
            HttpResponseMessage write = await mService.Client.PostAsync($"/api/iidservice/doc/WriteBytes?TagID={HF_TAG}&PageNum=0&FromByte=10&Data=CAFEBABE", null);
            using JsonDocument read = JsonDocument.Parse(await mService.GetDoc($"ReadBytes?TagID={HF_TAG}&PageNum=0&FromByte=10&LengthBytes=4"));

            Assert.Equal(HttpStatusCode.OK, write.StatusCode);
            // LengthBytes=4 from byte 10 covers exactly the written range, so the read must return
            // the same hex text.
            Assert.Equal("CAFEBABE", read.RootElement.GetProperty("data").GetString());
        }

        [Fact]
        public void ReadBytes_NoTag_ReturnsNull()
        {
            using var standIn = new ReaderStandIn("--reader", "zendenix", "--no-tags");
            DocInterfaceControl control = InitializeControl(standIn);

            // With no tag present, ReadBytes reports the failure as null, not as an exception.
            byte[] read = control.ReadBytes(HF_TAG, 0, 8, 4, 0);
            control.Terminate();

            Assert.Null(read);
        }

        [Fact]
        public void WriteBytes_NoTag_ReturnsFalse()
        {
            using var standIn = new ReaderStandIn("--reader", "zendenix", "--no-tags");
            DocInterfaceControl control = InitializeControl(standIn);

            // The lock flag is false here, so the false result can only come from the missing tag.
            bool written = control.WriteBytes(HF_TAG, 0, 8, DATA, false, 0);
            control.Terminate();

            Assert.False(written);
        }

        [Fact]
        public void WriteBytes_LockOnSegment_WritesNothing()
        {
            using ReaderStandIn standIn = StartStandIn();
            DocInterfaceControl control = InitializeControl(standIn);
            // Under this system mask a write with lock set is rejected. The read afterwards shows
            // that nothing changed: bytes 8 to 11 still hold 08 09 0A 0B, each equal to its own
            // offset.
            control.SystemMask = (uint)SystemMask.LEGICLTM;

            bool written = control.WriteBytes(HF_TAG, 0, 8, DATA, true, 0);
            byte[] read = control.ReadBytes(HF_TAG, 0, 8, 4, 0);
            control.Terminate();

            Assert.False(written);
            Assert.Equal("08090A0B", Convert.ToHexString(read));
        }

        [Fact]
        public void WriteBytes_LockRefusedByTag_ReturnsFalse()
        {
            using ReaderStandIn standIn = StartStandIn();
            DocInterfaceControl control = InitializeControl(standIn);
            // Under ISO15693 the tag refuses the same locked write, and that also shows up as
            // false.
            control.SystemMask = (uint)SystemMask.ISO15693;

            bool written = control.WriteBytes(HF_TAG, 0, 8, DATA, true, 0);
            control.Terminate();

            Assert.False(written);
        }

        [Fact]
        public void ClearMasterData_ReaderClearsPlace()
        {
            using ReaderStandIn standIn = StartStandIn();
            DocInterfaceControl control = InitializeControl(standIn);
            // ClearMasterData is reached by reflection. If the type name does not resolve, GetType
            // returns null and the test fails with a NullReferenceException instead of an
            // assertion.
            MethodInfo clear = typeof(DocInterfaceControl).Assembly.GetType("quaviVan.Functions.SubFunctions.ZENDENIX_DIRECT").GetMethod("ClearMasterData");

            // Invoked as a static method (null target) with the CommunicationHandler of the
            // control and the byte argument 1. The raw answer is then checked byte by byte.
            byte[] answer = (byte[])clear.Invoke(null, new object[] { control.CommunicationHandler, (byte)1 });
            control.Terminate();

            Assert.Equal(0x11, answer[1]);
            Assert.Equal(0, answer[2]);
        }

        [Fact]
        public void ReadPersonalBadgeID_ReturnsBadge()
        {
            using ReaderStandIn standIn = StartStandIn();
            DocInterfaceControl control = InitializeControl(standIn);

            PersonalBadgeResultInfo badge = control.ZendenixFunctions.ReadPersonalBadgeID();
            control.Terminate();

            Assert.Equal(BADGE_ID, badge.BadgeID);
            Assert.Equal(HF_TAG, Convert.ToHexString(badge.TagID));
        }

        [Fact]
        public void StartReadPersonalBadgeID_ReportsBadgeThroughDocResultChanged()
        {
            using ReaderStandIn standIn = StartStandIn();
            DocInterfaceControl control = InitializeControl(standIn);
            var results = new BlockingCollection<DocResultEventArgs>();
            // Subscribing before StartReadPersonalBadgeID means no event is missed. The
            // BlockingCollection lets the test wait for events that the control raises.
            control.DocResultChanged += (_sender, _result) => results.Add(_result);

            control.ZendenixFunctions.StartReadPersonalBadgeID(1, 0, true);
            // The events must come in this order: first the badge result, then one with
            // ProcessFinished. Each wait gives up after 5000 ms.
            Assert.True(results.TryTake(out DocResultEventArgs badge, 5000));
            Assert.True(results.TryTake(out DocResultEventArgs finished, 5000));
            control.Terminate();

            Assert.Equal(BADGE_ID, ((PersonalBadgeResultInfo)badge.ResultInfo).BadgeID);
            Assert.True(finished.ProcessFinished);
        }
    }
}
