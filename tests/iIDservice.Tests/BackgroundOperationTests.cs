/*
 * Tests run DocInterfaceControl's Start operations against a ReaderStandIn started as an hf or uhf
 * reader and check the results they report. Connect opens the control synchronously and queues
 * every later DocResultChanged into a BlockingCollection. Next takes one entry in arrival order
 * and fails the test if none comes within WAIT_MS. Each test starts one operation and takes the
 * number of results it expects, including the last one with ProcessFinished. It calls Terminate
 * before checking the values, so a failed value check does not leave the control running.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using quaviVan;
using quaviVan.Utils;
using Xunit;

namespace iIDservice.Tests
{
    /// <summary>
    /// Background operations of DocInterfaceControl, directly against the reader stand-in: each reports through
    /// InitializeCompleted or DocResultChanged, the last DocResultEventArgs with ProcessFinished
    /// </summary>
    [Collection("service")]
    public class BackgroundOperationTests
    {
        /// <summary>
        /// The UID bytes of Iso15693Tag.CreateDefault in reader order (78 56 34 12 00 01 04 E0),
        /// written as hex.
        /// </summary>
        private const string HF_TAG = "78563412000104E0";
        /// <summary>
        /// The EPC of the first tag in EpcTag.CreateDefaults, the one seen on antenna 0.
        /// </summary>
        private const string UHF_TAG = "300833B2DDD9014000000001";
        /// <summary>
        /// An upper bound for each wait, so a missing result fails the test instead of blocking it.
        /// </summary>
        private const int WAIT_MS = 5000;

        private static DocInterfaceControl Connect(ReaderStandIn _standIn, int _interfaceType, BlockingCollection<DocResultEventArgs> _results)
        {
            // Interface type 1356 is used with the hf reader and 868 with the uhf reader
            // throughout these tests.
            var control = new DocInterfaceControl(InterfaceCommunicationSettings.GetForSerialDevice(0, _standIn.ReaderPort, 57600), _interfaceType);
            Assert.True(control.Initialize());
            // The handler is added only after Initialize succeeded, so the queue holds what the
            // Start calls report.
            control.DocResultChanged += (_sender, _result) => _results.Add(_result);
            return control;
        }

        private static DocResultEventArgs Next(BlockingCollection<DocResultEventArgs> _results)
        {
            // TryTake returns false when nothing arrives within WAIT_MS; the assert turns that
            // into a failure.
            Assert.True(_results.TryTake(out DocResultEventArgs result, WAIT_MS));
            return result;
        }

        [Fact]
        public void StartInitialize_ReportsReaderFound()
        {
            using var standIn = new ReaderStandIn("--reader", "hf");
            // This test does not use Connect, because it checks the asynchronous StartInitialize.
            var control = new DocInterfaceControl(InterfaceCommunicationSettings.GetForSerialDevice(0, standIn.ReaderPort, 57600), 1356);
            var completed = new BlockingCollection<bool>();
            control.InitializeCompleted += (_sender, _portOpen) => completed.Add(_portOpen);

            control.StartInitialize();
            Assert.True(completed.TryTake(out bool portOpen, WAIT_MS));
            // IsInitialized is read before Terminate, so the state checked is the one
            // initialization left.
            bool initialized = control.IsInitialized;
            control.Terminate();

            Assert.True(portOpen);
            Assert.True(initialized);
        }

        [Fact]
        public void StartIdentify_Hf_ReportsTagThenFinished()
        {
            using var standIn = new ReaderStandIn("--reader", "hf");
            var results = new BlockingCollection<DocResultEventArgs>();
            DocInterfaceControl control = Connect(standIn, 1356, results);

            // With these arguments the test expects two results for the same tag, then one with
            // ProcessFinished.
            control.StartIdentify(2, 0, true);
            DocResultEventArgs first = Next(results), second = Next(results), finished = Next(results);
            control.Terminate();

            Assert.Equal(HF_TAG, ((HfScanResultInfo)first.ResultInfo).TagID_Hex);
            Assert.Equal(HF_TAG, ((HfScanResultInfo)second.ResultInfo).TagID_Hex);
            Assert.True(finished.ProcessFinished);
        }

        [Fact]
        public void StartIdentify_Uhf_ReportsAllTags()
        {
            using var standIn = new ReaderStandIn("--reader", "uhf");
            var results = new BlockingCollection<DocResultEventArgs>();
            DocInterfaceControl control = Connect(standIn, 868, results);

            control.StartIdentify(1, 0, true);
            // For UHF a single scan result carries every tag seen, followed by the finished
            // result.
            DocResultEventArgs scan = Next(results), finished = Next(results);
            control.Terminate();

            var tags = ((UhfScanResultInfo)scan.ResultInfo).TagInfoList;
            // Three tags, the number EpcTag.CreateDefaults puts into the field.
            Assert.Equal(3, tags.Count);
            Assert.Contains(tags, t => t.UII.UII_Hex == UHF_TAG && t.AntennaNumber == 0);
            Assert.True(finished.ProcessFinished);
        }

        [Fact]
        public void StartIdentifyAndTagDetails_ReportsTagInfo()
        {
            using var standIn = new ReaderStandIn("--reader", "hf");
            var results = new BlockingCollection<DocResultEventArgs>();
            DocInterfaceControl control = Connect(standIn, 1356, results);

            control.StartIdentifyAndTagDetails(1, 0, true);
            DocResultEventArgs scan = Next(results), finished = Next(results);
            control.Terminate();

            HF_TagInfo tag = ((HfScanTagDetailsResultInfo)scan.ResultInfo).TagIdAndParams;
            Assert.Equal(HF_TAG, Convert.ToHexString(tag.UID));
            // The name follows from tag type 0x04, which HF_TagInfo.IdentifyTagISO15693Type finds
            // for the default UID.
            Assert.Equal("I-Code™ SLI", tag.Name);
            Assert.True(finished.ProcessFinished);
        }

        [Theory]
        [InlineData("hf", 1356, HF_TAG, 0)]
        [InlineData("uhf", 868, UHF_TAG, 3)]
        public void StartWriteBytes_ThenStartReadBytes_ReturnsWrittenBytes(string _reader, int _interfaceType, string _tagID, int _page)
        {
            using var standIn = new ReaderStandIn("--reader", _reader);
            var results = new BlockingCollection<DocResultEventArgs>();
            DocInterfaceControl control = Connect(standIn, _interfaceType, results);
            // Tag memory starts as byte i = i, so these values differ from what an unwritten area
            // would return.
            byte[] data = { 0xCA, 0xFE, 0xBA, 0xBE };

            // For UHF, page 3 is EpcTag.BANK_USER (128 bytes); for HF, page 0 is the block memory.
            control.StartWriteBytes(_tagID, _page, 8, data);
            var write = (WriteBytesResultInfo)Next(results).ResultInfo;
            control.StartReadBytes(_tagID, _page, 8, data.Length);
            DocResultEventArgs read = Next(results);
            control.Terminate();

            Assert.True(write.WriteResult);
            Assert.True(read.ProcessFinished);
            Assert.Equal(data, ((ReadBytesResultInfo)read.ResultInfo).ReadResult);
        }

        [Fact]
        public void StartGetSensorData_ReportsTemperature()
        {
            // 23.5 °C gives 23.5 / 0.0625 = 376 steps. Shifted left by 4 that is 6016, sent as the
            // bytes 0x17 0x80, and it decodes back to 23.5 (the check uses 2 decimals).
            using var standIn = new ReaderStandIn("--reader", "hf", "--temperature", "23.5");
            var results = new BlockingCollection<DocResultEventArgs>();
            DocInterfaceControl control = Connect(standIn, 1356, results);

            control.StartGetSensorData(0xFC, 1, 0, true);
            DocResultEventArgs measurement = Next(results), finished = Next(results);
            control.Terminate();

            SensorValue value = ((TELIDSensorResultInfo)measurement.ResultInfo).Measurement.Values.First();
            Assert.Equal(SensorPhysicalSizes.Temperature, value.PhysicalSize);
            Assert.Equal(23.5, value.Magnitude, 2);
            Assert.True(finished.ProcessFinished);
        }

        [Fact]
        public void StopThreadOperations_EndsEndlessIdentify()
        {
            using var standIn = new ReaderStandIn("--reader", "hf");
            var results = new BlockingCollection<DocResultEventArgs>();
            DocInterfaceControl control = Connect(standIn, 1356, results);

            // With these arguments the identify does not end by itself, so the first result must
            // not be finished.
            control.StartIdentify(0, 20, true);
            Assert.False(Next(results).ProcessFinished);
            control.StopThreadOperations();
            DocResultEventArgs last = Next(results);
            // Results queued before the stop may still arrive, so they are drained up to the
            // finished one.
            while (!last.ProcessFinished)
            {
                last = Next(results);
            }
            // No further result within 300 ms shows that the loop really stopped.
            bool quiet = !results.TryTake(out _, 300);
            control.Terminate();

            Assert.True(quiet);
        }
    }
}
