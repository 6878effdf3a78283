/*
 * Runs DOC jobs end to end through the service's HTTP API. Each test starts a ReaderStandIn,
 * points the service's DOC interface at it with ConnectDocInterface for HF (1356) or UHF (868),
 * and posts Initialize. It then calls routes under /api/iidservice/doc through the shared
 * ServiceFixture. Results are checked either as raw bodies such as "true" and "false", as status
 * codes, or by parsing the JSON with JsonDocument.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace iIDservice.Tests
{
    /// <summary>
    /// DOC jobs through the service and the reader stand-in: HF (1356, protocol 3000) and UHF (868, protocol v4)
    /// </summary>
    [Collection("service")]
    public class DocReaderTests
    {
        private const string HF_TAG = "78563412000104E0";
        private const string UHF_TAG = "300833B2DDD9014000000002";

        /// <summary>
        /// Shared fixture giving access to the running service's HTTP client and its GetDoc/PostDoc
        /// helpers.
        /// </summary>
        private readonly ServiceFixture mService;

        public DocReaderTests(ServiceFixture _service)
        {
            mService = _service;
        }

        [Theory]
        [InlineData("hf", 1356, 123456, "33.01")]
        [InlineData("uhf", 868, 654321, "41.01")]
        public async Task Connect_ReaderInfo_Terminate(string _reader, int _interfaceType, int _readerID, string _hardware)
        {
            using var standIn = new ReaderStandIn("--reader", _reader);
            standIn.ConnectDocInterface(_interfaceType);

            Assert.Equal("true", await mService.PostDoc("Initialize"));
            Assert.Equal("true", await mService.GetDoc("IsConnected"));
            using JsonDocument info = JsonDocument.Parse(await mService.GetDoc("ReaderInfo"));
            Assert.Equal(_readerID, info.RootElement.GetProperty("readerID").GetInt32());
            Assert.Equal(_hardware, info.RootElement.GetProperty("hwInfoDetails").GetProperty("hwInfo").GetString());
            // After Terminate, IsConnected must report false again.
            Assert.Equal("true", await mService.PostDoc("Terminate"));
            Assert.Equal("false", await mService.GetDoc("IsConnected"));
        }

        [Fact]
        public async Task Identify_Hf_ReturnsTagID()
        {
            using var standIn = new ReaderStandIn("--reader", "hf");
            standIn.ConnectDocInterface(1356);
            await mService.PostDoc("Initialize");

            using JsonDocument result = JsonDocument.Parse(await mService.GetDoc("Identify"));

            Assert.Equal(HF_TAG, result.RootElement.GetProperty("scanResult").GetProperty("TagID").GetString());
        }

        [Fact]
        public async Task Identify_Uhf_AllTagsHighestRssiFirst()
        {
            using var standIn = new ReaderStandIn("--reader", "uhf");
            standIn.ConnectDocInterface(868);
            await mService.PostDoc("Initialize");

            using JsonDocument result = JsonDocument.Parse(await mService.GetDoc("Identify"));

            var tags = result.RootElement.GetProperty("scanResult").EnumerateArray().ToList();
            // Three tags come back ordered from the highest RSSI (-48) to the lowest (-61).
            Assert.Equal(new[] { -48.0, -55.0, -61.0 }, tags.Select(t => t.GetProperty("RSSI").GetDouble()));
            Assert.Equal("3000", tags[0].GetProperty("TagID").GetProperty("PC").GetString());
            Assert.Equal(UHF_TAG, tags[2].GetProperty("TagID").GetProperty("UII").GetString());
            Assert.Equal(1, tags[2].GetProperty("antennaNumber").GetInt32());
        }

        [Fact]
        public async Task Identify_NoTagInField_NotFound()
        {
            using var standIn = new ReaderStandIn("--reader", "uhf", "--no-tags");
            standIn.ConnectDocInterface(868);
            await mService.PostDoc("Initialize");

            // Uses the raw client so the status code can be checked: with no tag in the field the
            // route answers 404.
            HttpResponseMessage response = await mService.Client.GetAsync("/api/iidservice/doc/Identify");

            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        }

        [Fact]
        public async Task IdentifyCycle_ThreeEventsThenCompleted()
        {
            using var standIn = new ReaderStandIn("--reader", "hf");
            standIn.ConnectDocInterface(1356);
            await mService.PostDoc("Initialize");

            // Asks for 3 tries 100 ms apart; the whole server-sent event stream is read as one
            // string.
            string stream = await mService.GetDoc("IdentifyCycle?NumTries=3&IntervalMs=100");

            // Counts events whose data is a JSON object. Split yields one more piece than there
            // are matches, hence the -1. The completed event's empty data line doesn't match.
            Assert.Equal(3, stream.Split("data:{").Length - 1);
            Assert.Contains(HF_TAG, stream);
            // The stream must close with the completed event, empty data and the blank line that
            // ends an event.
            Assert.EndsWith("event: completed\ndata:\n\n", stream);
        }

        [Theory]
        [InlineData("hf", 1356, HF_TAG, 0, "CAFEBABE")]
        [InlineData("uhf", 868, UHF_TAG, 3, "0102A0B0")]
        public async Task WriteBytes_ThenReadBytes_ReturnsWrittenBytes(string _reader, int _interfaceType, string _tagID, int _page, string _data)
        {
            using var standIn = new ReaderStandIn("--reader", _reader);
            standIn.ConnectDocInterface(_interfaceType);
            await mService.PostDoc("Initialize");

            // The read below uses the same TagID, page and FromByte=4, so Data must come back
            // unchanged as uppercase hex.
            HttpResponseMessage write = await mService.Client.PostAsync($"/api/iidservice/doc/WriteBytes?TagID={_tagID}&PageNum={_page}&FromByte=4&Data={_data}", null);
            using JsonDocument read = JsonDocument.Parse(await mService.GetDoc($"ReadBytes?TagID={_tagID}&PageNum={_page}&FromByte=4&LengthBytes=4"));

            Assert.Equal(HttpStatusCode.OK, write.StatusCode);
            Assert.Equal(_data, read.RootElement.GetProperty("data").GetString());
        }

        [Fact]
        public async Task ReadBytes_Uhf_TwoFullBlocksOf64Bytes_ReturnsAllBytes()
        {
            using var standIn = new ReaderStandIn("--reader", "uhf");
            standIn.ConnectDocInterface(868);
            await mService.PostDoc("Initialize");

            using JsonDocument read = JsonDocument.Parse(await mService.GetDoc($"ReadBytes?TagID={UHF_TAG}&PageNum=3&FromByte=0&LengthBytes=128"));

            // Page 3 of the UHF tag holds byte k = k; 128 bytes span two full 64-byte blocks.
            Assert.Equal(Convert.ToHexString(Enumerable.Range(0, 128).Select(i => (byte)i).ToArray()), read.RootElement.GetProperty("data").GetString());
        }

        [Fact]
        public async Task ReadBytes_TagIDNotHex_NotFoundAndServiceStaysUp()
        {
            using var standIn = new ReaderStandIn("--reader", "hf");
            standIn.ConnectDocInterface(1356);
            await mService.PostDoc("Initialize");

            HttpResponseMessage read = await mService.Client.GetAsync("/api/iidservice/doc/ReadBytes?TagID=XYZ&PageNum=0&FromByte=0&LengthBytes=4");

            // A non-hex TagID gives 404, and the IsConnected check shows the connection survived
            // the bad request.
            Assert.Equal(HttpStatusCode.NotFound, read.StatusCode);
            Assert.Equal("true", await mService.GetDoc("IsConnected"));
        }
    }
}
