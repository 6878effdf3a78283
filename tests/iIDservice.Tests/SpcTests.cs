using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using iIDservice.ReaderInterfaces;
using quaviVan;
using quaviVan.Utils;
using Xunit;

namespace iIDservice.Tests
{
    /// <summary>
    /// SPC jobs against the reader stand-in in script mode (stubs/ReaderSimulator --reader spc / spc-mss):
    /// reader ID 345678, battery GOOD, script "SpcStandIn.py"; trigger "ID" gives the tag's UID, any other text comes back
    /// </summary>
    [Collection("service")]
    public class SpcTests
    {
        private const string SPC = "/api/iidservice/spc/";

        /// <summary>
        /// Framing of the stand-in (SpcInterfaceControl's defaults ':' and '@')
        /// </summary>
        private const string FRAMING = "SpcDataPrefix=%3A&SpcDataSufix=%40";

        private readonly ServiceFixture mService;

        public SpcTests(ServiceFixture _service)
        {
            mService = _service;
        }

        [Fact]
        public async Task Settings_GetPostPossible_InvalidInputBadRequest()
        {
            HttpResponseMessage post = await mService.Client.PostAsync(SPC + "interface/CurrentSettings?PortName=USB0&PortType=4", null);
            using JsonDocument current = JsonDocument.Parse(await mService.Client.GetStringAsync(SPC + "interface/CurrentSettings"));
            using JsonDocument possible = JsonDocument.Parse(await mService.Client.GetStringAsync(SPC + "interface/PossibleSettings"));
            // A serial port type with a path that does not exist must be rejected, and the answer
            // names the failing field with the value ERROR.
            HttpResponseMessage badPort = await mService.Client.PostAsync(SPC + "interface/CurrentSettings?PortName=/dev/no-such-port&PortType=0", null);
            // PortType 7 is refused, and the check on this answer looks only at the PortType
            // field.
            HttpResponseMessage badType = await mService.Client.PostAsync(SPC + "interface/CurrentSettings?PortName=USB0&PortType=7", null);
            using JsonDocument badPortResult = JsonDocument.Parse(await badPort.Content.ReadAsStringAsync());
            using JsonDocument badTypeResult = JsonDocument.Parse(await badType.Content.ReadAsStringAsync());

            Assert.Equal(HttpStatusCode.OK, post.StatusCode);
            Assert.Equal("USB0", current.RootElement.GetProperty("portName").GetString());
            Assert.Equal(4, current.RootElement.GetProperty("portType").GetInt32());
            // PossibleSettings maps each port type name to its number: Serial is 0, the type
            // ConnectSpcInterface uses.
            Assert.Equal(0, possible.RootElement.GetProperty("PortType").GetProperty("Serial").GetInt32());
            Assert.Equal(JsonValueKind.Array, possible.RootElement.GetProperty("PortName").ValueKind);
            Assert.Equal(HttpStatusCode.BadRequest, badPort.StatusCode);
            Assert.Equal("ERROR", badPortResult.RootElement.GetProperty("PortName").GetString());
            Assert.Equal(HttpStatusCode.BadRequest, badType.StatusCode);
            Assert.Equal("ERROR", badTypeResult.RootElement.GetProperty("PortType").GetString());
        }

        [Fact]
        public async Task InitializeIsInitializedTerminate()
        {
            using ReaderStandIn reader = new ReaderStandIn("--reader", "spc");
            reader.ConnectSpcInterface();

            HttpResponseMessage initialize = await mService.Client.PostAsync(SPC + "Initialize?" + FRAMING, null);
            string initialized = await mService.Client.GetStringAsync(SPC + "IsInitialized");
            HttpResponseMessage terminate = await mService.Client.PostAsync(SPC + "Terminate", null);
            string terminated = await mService.Client.GetStringAsync(SPC + "IsInitialized");

            // Initialize, Terminate and IsInitialized answer with a bare JSON boolean, hence the
            // comparisons with the strings true and false.
            Assert.Equal("true", await initialize.Content.ReadAsStringAsync());
            Assert.Equal("true", initialized);
            Assert.Equal("true", await terminate.Content.ReadAsStringAsync());
            Assert.Equal("false", terminated);
        }

        [Fact]
        public async Task LastHeartbeat_ReaderIdBatteryAndScriptName()
        {
            using ReaderStandIn reader = await StartSpc("spc", false);
            try
            {
                // the script name comes with the heartbeats once the receive thread has asked the reader for it
                JsonDocument heartbeat = JsonDocument.Parse(await PollAsync("LastHeartbeat"));
                // Up to 50 rounds of 100 ms, about 5 s more, while scriptName is still the empty
                // string; each round frees the previous document before parsing the new answer.
                for (int i = 0; i < 50 && heartbeat.RootElement.GetProperty("scriptName").GetString() == ""; i++)
                {
                    await Task.Delay(100);
                    heartbeat.Dispose();
                    heartbeat = JsonDocument.Parse(await PollAsync("LastHeartbeat"));
                }

                Assert.Equal(345678, heartbeat.RootElement.GetProperty("readerID").GetInt32());
                Assert.Equal("GOOD", heartbeat.RootElement.GetProperty("batteryStatus").GetString());
                Assert.Equal("SpcStandIn.py", heartbeat.RootElement.GetProperty("scriptName").GetString());
            }
            finally
            {
                await mService.Client.PostAsync(SPC + "Terminate", null);
            }
        }

        [Theory]
        [InlineData("spc", false)]
        [InlineData("spc-mss", true)]
        public async Task SendAsciiAndBytes_ReceiveReturnsAnswer_BadHexRefused(string _mode, bool _useMssProtocol)
        {
            using ReaderStandIn reader = await StartSpc(_mode, _useMssProtocol);
            try
            {
                await PollAsync("LastHeartbeat");

                HttpResponseMessage ascii = await mService.Client.PostAsync(SPC + "SendSpcRequestASCII?Request=hello", null);
                using JsonDocument echo = JsonDocument.Parse(await PollAsync("Receive"));
                HttpResponseMessage bytes = await mService.Client.PostAsync(SPC + "SendSpcRequestBytes?RequestHex=4944", null);
                using JsonDocument tagId = JsonDocument.Parse(await PollAsync("Receive"));
                // G is not a hex digit, so this request must not get a success status.
                HttpResponseMessage badHex = await mService.Client.PostAsync(SPC + "SendSpcRequestBytes?RequestHex=4G44", null);

                Assert.Equal(HttpStatusCode.OK, ascii.StatusCode);
                Assert.Equal("hello", echo.RootElement.GetProperty("data").GetString());
                Assert.Equal(345678, echo.RootElement.GetProperty("readerID").GetInt32());
                Assert.Equal(HttpStatusCode.OK, bytes.StatusCode);
                Assert.Equal("E004010012345678", tagId.RootElement.GetProperty("data").GetString());
                Assert.False(badHex.IsSuccessStatusCode);
            }
            finally
            {
                await mService.Client.PostAsync(SPC + "Terminate", null);
            }
        }

        /// <summary>
        /// Reads the server-sent event stream live: ResponseHeadersRead makes GetAsync return once
        /// the headers arrive instead of waiting for a body that does not end, and the 10 s token
        /// bounds every read.
        /// </summary>
        [Fact]
        public async Task ReceiveUpdates_StreamsHeartbeatsAndData()
        {
            using ReaderStandIn reader = await StartSpc("spc", false);
            using CancellationTokenSource cancel = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            try
            {
                using HttpResponseMessage response = await mService.Client.GetAsync(SPC + "ReceiveUpdates?UpdateReportIntervalMs=100",
                                                                                     HttpCompletionOption.ResponseHeadersRead, cancel.Token);
                using StreamReader stream = new StreamReader(await response.Content.ReadAsStreamAsync(cancel.Token));

                // The first heartbeat shows the stream is running before the request goes out, so
                // the raw data event the request causes is read from this same stream.
                string heartbeat = await ReadEventAsync(stream, "readerHeartbeat", cancel.Token);
                await mService.Client.PostAsync(SPC + "SendSpcRequestASCII?Request=stream", null);
                string rawData = await ReadEventAsync(stream, "readerRawData", cancel.Token);

                Assert.Equal("text/event-stream", response.Content.Headers.ContentType.MediaType);
                Assert.Contains("\"readerID\":345678", heartbeat);
                Assert.Contains("\"scriptName\":\"SpcStandIn.py\"", heartbeat);
                Assert.Contains("\"data\":\"stream\"", rawData);
            }
            finally
            {
                // Cancels the token so no read on the stream keeps waiting, then the SPC side is
                // terminated.
                cancel.Cancel();
                await mService.Client.PostAsync(SPC + "Terminate", null);
            }
        }

        [Fact]
        public async Task ReceiveUpdates_EmptyMessageBeforeData_LaterDataNotCut()
        {
            using ReaderStandIn reader = await StartSpc("spc", false);
            using CancellationTokenSource cancel = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            try
            {
                using HttpResponseMessage response = await mService.Client.GetAsync(SPC + "ReceiveUpdates?UpdateReportIntervalMs=100",
                                                                                     HttpCompletionOption.ResponseHeadersRead, cancel.Token);
                using StreamReader stream = new StreamReader(await response.Content.ReadAsStreamAsync(cancel.Token));
                await ReadEventAsync(stream, "readerHeartbeat", cancel.Token);

                // the stand-in sends ":@:one@": an empty message, then "one"
                await mService.Client.PostAsync(SPC + "SendSpcRequestASCII?Request=%40%3Aone", null);
                // The first raw data event must already carry one: the empty message before it may
                // not produce an event with empty data or swallow the text after it.
                string first = await ReadEventAsync(stream, "readerRawData", cancel.Token);
                await mService.Client.PostAsync(SPC + "SendSpcRequestASCII?Request=two", null);
                // A second request checks that the framing still lines up after the empty message,
                // so two arrives whole.
                string second = await ReadEventAsync(stream, "readerRawData", cancel.Token);

                Assert.Contains("\"data\":\"one\"", first);
                Assert.Contains("\"data\":\"two\"", second);
            }
            finally
            {
                cancel.Cancel();
                await mService.Client.PostAsync(SPC + "Terminate", null);
            }
        }

        [Fact]
        public async Task Receive_NoPrefixEmptyMessageBeforeData_DataReceived()
        {
            using ReaderStandIn reader = new ReaderStandIn("--reader", "spc");
            reader.ConnectSpcInterface();
            try
            {
                // no prefix, suffix "@:" (the stand-in's '@' and the ':' its next text starts with); "@:hi" comes back as ":@:hi@": an empty message, then "hi"
                await mService.Client.PostAsync(SPC + "Initialize?SpcDataPrefix=&SpcDataSufix=%40%3A", null);
                await PollAsync("LastHeartbeat");
                await mService.Client.PostAsync(SPC + "SendSpcRequestASCII?Request=%40%3Ahi", null);
                using JsonDocument data = JsonDocument.Parse(await PollAsync("Receive"));

                // Receive must give hi, not the empty message in front of it.
                Assert.Equal("hi", data.RootElement.GetProperty("data").GetString());
            }
            finally
            {
                await mService.Client.PostAsync(SPC + "Terminate", null);
            }
        }

        [Fact]
        public async Task HeartbeatEvent_SubscribedBeforeInitialize_Delivered()
        {
            using BlockingCollection<ReaderHeartbeat> heartbeats = new BlockingCollection<ReaderHeartbeat>();
            // Heartbeats go into a BlockingCollection so the test thread can wait, with a timeout,
            // for one raised on the receive thread.
            SpcInterfaceControl.ReaderHeartbeatEventHandler handler = (_sender, _heartbeat) => heartbeats.Add(_heartbeat);
            using ReaderStandIn reader = new ReaderStandIn("--reader", "spc");
            reader.ConnectSpcInterface();
            // Subscribed before the HTTP Initialize, to check that a handler added to the
            // singleton before initialization still gets heartbeats.
            SpcInterface.Instance.ReaderHeartbeatReceived += handler;
            try
            {
                await mService.Client.PostAsync(SPC + "Initialize?" + FRAMING, null);

                // Waits up to 5000 ms for the first heartbeat; TryTake gives false on timeout,
                // which fails the test.
                Assert.True(heartbeats.TryTake(out ReaderHeartbeat heartbeat, 5000));
                Assert.Equal(345678, heartbeat.ReaderID);
            }
            finally
            {
                // Removed before the collection is disposed; if it stayed on the shared singleton,
                // a later test's heartbeat would be added to a disposed BlockingCollection, which
                // throws.
                SpcInterface.Instance.ReaderHeartbeatReceived -= handler;
                await mService.Client.PostAsync(SPC + "Terminate", null);
            }
        }

        [Fact]
        public async Task GetHeartbeatAsync_AwaitedBeforeInitialize_GivesHeartbeat()
        {
            using ReaderStandIn reader = new ReaderStandIn("--reader", "spc");
            using CancellationTokenSource cancel = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            SpcInterfaceControl spc = new SpcInterfaceControl(InterfaceCommunicationSettings.GetForSerialDevice(0, reader.ReaderPort, 57600));
            try
            {
                // The heartbeat is awaited before Initialize opens the port. The task started here
                // must still finish with the first heartbeat after that, within the 5 s token.
                Task<ReaderHeartbeat> heartbeat = spc.GetHeartbeatAsync(cancel.Token);
                Assert.True(spc.Initialize());

                Assert.Equal(345678, (await heartbeat)?.ReaderID);
            }
            finally
            {
                spc.Terminate();
            }
        }

        [Fact]
        public void Heartbeat_NoMeasurementDoneYet_BatteryUnknown()
        {
            // reader ID 345678, 5 bytes not evaluated, battery counters active 0 and done 0 (a freshly started reader)
            byte[] bytes = { 0x4E, 0x46, 0x05, 0, 0, 0, 0, 0, 0x00, 0x00, 0x00, 0x00 };
            // The ReaderHeartbeat constructor is non-public, so reflection builds one from the
            // bytes, with null as its second argument.
            ReaderHeartbeat heartbeat = (ReaderHeartbeat)Activator.CreateInstance(typeof(ReaderHeartbeat),
                BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { bytes, null }, null);

            Assert.Equal(BatStatus.UNKNOWN, heartbeat.BatteryStatus);
        }

        [Fact]
        public void ScriptModeInfo_FileMissing_NotCreated()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");

            // The constructor must throw ArgumentException for a missing file and must not leave
            // one behind.
            Assert.Throws<ArgumentException>(() => new ScriptModeInfo(path));
            Assert.False(File.Exists(path));
        }

        /// <summary>
        /// Starts the stand-in in the given mode, points the SPC side at it and initializes it
        /// </summary>
        private async Task<ReaderStandIn> StartSpc(string _mode, bool _useMssProtocol)
        {
            ReaderStandIn reader = new ReaderStandIn("--reader", _mode);
            reader.ConnectSpcInterface();
            // The bool goes into the query through its ToString, True or False, next to the
            // framing that both modes use.
            HttpResponseMessage initialize = await mService.Client.PostAsync(SPC + "Initialize?UseMssProtocol=" + _useMssProtocol + "&" + FRAMING, null);
            Assert.Equal("true", await initialize.Content.ReadAsStringAsync());
            return reader;
        }

        /// <summary>
        /// Calls an SPC GET until it answers 200 (at most 5 s), gives the body
        /// </summary>
        private async Task<string> PollAsync(string _action)
        {
            // At most 50 tries with 100 ms between them, about 5 s plus request time; any status
            // other than 200 counts as no answer yet.
            for (int i = 0; i < 50; i++)
            {
                HttpResponseMessage response = await mService.Client.GetAsync(SPC + _action);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return await response.Content.ReadAsStringAsync();
                }
                await Task.Delay(100);
            }
            throw new TimeoutException("No answer from spc/" + _action);
        }

        /// <summary>
        /// Reads the event stream up to the given event, gives its data line
        /// </summary>
        private static async Task<string> ReadEventAsync(StreamReader _stream, string _event, CancellationToken _cancel)
        {
            string line;
            bool found = false;
            // Event stream lines come as "event: name" followed by "data: payload". found records
            // that the wanted event's name line was seen, so the next data line is returned as its
            // payload. ReadLineAsync throws when the token is cancelled, so a missing event ends
            // the read at the token's timeout instead of hanging.
            while ((line = await _stream.ReadLineAsync(_cancel)) != null)
            {
                if (line == "event: " + _event)
                {
                    found = true;
                }
                else if (found && line.StartsWith("data:"))
                {
                    return line;
                }
            }
            // null means the stream ended before the event came.
            return null;
        }
    }
}
