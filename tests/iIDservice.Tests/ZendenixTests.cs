using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using quaviVan;
using quaviVan.Utils;
using Xunit;

namespace iIDservice.Tests
{
    /// <summary>
    /// HF reader of the ZENDENIX family (InterfaceType 1356, ProtocolType 5) on the stand-in: DOC jobs through the service,
    /// personal badge through DocInterfaceControl (no route of the service calls it)
    /// </summary>
    [Collection("service")]
    public class ZendenixTests
    {
        private const int PROTOCOL_ZENDENIX = 5;
        private const string HF_TAG = "78563412000104E0";
        private const string BADGE_ID = "123456 | 4B3107";

        private readonly ServiceFixture mService;

        public ZendenixTests(ServiceFixture _service)
        {
            mService = _service;
        }

        private static ReaderStandIn StartStandIn()
        {
            var standIn = new ReaderStandIn("--reader", "zendenix");
            standIn.ConnectDocInterface(1356, PROTOCOL_ZENDENIX);
            return standIn;
        }

        private static DocInterfaceControl InitializeControl(ReaderStandIn _standIn)
        {
            var control = new DocInterfaceControl(InterfaceCommunicationSettings.GetForSerialDevice(0, _standIn.ReaderPort, 57600), 1356, PROTOCOL_ZENDENIX);
            Assert.True(control.Initialize());
            return control;
        }

        [Fact]
        public async Task Initialize_ReaderInfo_ReaderIdFromIdb()
        {
            using ReaderStandIn standIn = StartStandIn();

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

            HttpResponseMessage write = await mService.Client.PostAsync($"/api/iidservice/doc/WriteBytes?TagID={HF_TAG}&PageNum=0&FromByte=10&Data=CAFEBABE", null);
            using JsonDocument read = JsonDocument.Parse(await mService.GetDoc($"ReadBytes?TagID={HF_TAG}&PageNum=0&FromByte=10&LengthBytes=4"));

            Assert.Equal(HttpStatusCode.OK, write.StatusCode);
            Assert.Equal("CAFEBABE", read.RootElement.GetProperty("data").GetString());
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
            control.DocResultChanged += (_sender, _result) => results.Add(_result);

            control.ZendenixFunctions.StartReadPersonalBadgeID(1, 0, true);
            Assert.True(results.TryTake(out DocResultEventArgs badge, 5000));
            Assert.True(results.TryTake(out DocResultEventArgs finished, 5000));
            control.Terminate();

            Assert.Equal(BADGE_ID, ((PersonalBadgeResultInfo)badge.ResultInfo).BadgeID);
            Assert.True(finished.ProcessFinished);
        }
    }
}
