using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using quaviVan.Utils;
using Xunit;

namespace iIDservice.Tests
{
    /// <summary>
    /// TELID sensor jobs through the service and the reader stand-in with a TELID temperature sensor tag:
    /// HF (1356, protocol 3000, command 0xBD) and UHF (868, protocol v4, QC/MICS UII and ReadTemperature);
    /// HF measurement answers the stand-in's tag does not give, parsed by the library's own parsing
    /// </summary>
    [Collection("service")]
    public class TelidTests
    {
        private const string PATH = "/api/iidservice/doc/TelidTransponder/";

        private readonly ServiceFixture mService;

        public TelidTests(ServiceFixture _service)
        {
            mService = _service;
        }

        private async Task<ReaderStandIn> StartAndInitialize(int _interfaceType, params string[] _simulatorArgs)
        {
            ReaderStandIn standIn = new ReaderStandIn(_simulatorArgs);
            standIn.ConnectDocInterface(_interfaceType);
            await mService.Client.PostAsync("/api/iidservice/doc/Initialize", null);
            return standIn;
        }

        [Theory]
        [InlineData("hf", 1356, "-8.5", -8.5)]
        [InlineData("uhf", 868, "21.25", 21.25)]
        public async Task GetSensorData_ReturnsStandInTemperature(string _reader, int _interfaceType, string _temperature, double _expected)
        {
            using ReaderStandIn standIn = await StartAndInitialize(_interfaceType, "--reader", _reader, "--temperature", _temperature);

            using JsonDocument result = JsonDocument.Parse(await mService.Client.GetStringAsync(PATH + "GetSensorData"));

            JsonElement value = result.RootElement.GetProperty("measurement").GetProperty("values")[0];
            Assert.Equal(_expected, value.GetProperty("magnitude").GetDouble());
            Assert.Equal("°C", value.GetProperty("unit").GetString());
        }

        /// <summary>
        /// Magnitudes the library computes from an HF measurement answer (SensorMeasurement.ParseFrom_Telid2xx, as iIDL_3000.GetSensor calls it)
        /// of a sensor with product code 0x20 and no calibration
        /// </summary>
        private static double[] ParseHfMeasurement(byte _versionCode, params byte[] _answer)
        {
            // The method is found by its exact name and binding flags. If it is renamed or made
            // public, GetMethod returns null and Invoke throws NullReferenceException.
            MethodInfo parse = typeof(SensorMeasurement).GetMethod("ParseFrom_Telid2xx", BindingFlags.Static | BindingFlags.NonPublic);
            // The arguments must match the parameter list of ParseFrom_Telid2xx in count, order
            // and type, or Invoke throws. The byte casts are needed because boxed ints do not
            // convert to byte.
            SensorMeasurement measurement = (SensorMeasurement)parse.Invoke(null, new object[] { (byte)0x20, _versionCode, (byte)0, (byte)0, 'T', '1', _answer, null });
            return measurement.Values.Select(_v => _v.Magnitude).ToArray();
        }

        /// <summary>
        /// Worked number: 4096 - 68 = 4028 = 0xFBC, and shifted left by 4 that is 0xFBC0, sent high
        /// byte first as 0xFB, 0xC0.
        /// </summary>
        [Fact]
        public void HfMeasurement_SecondTemperatureSensorBelowZero()
        {
            // analog port, sensor D1: -8.5 °C = -68 steps of 0.125 °C, 12 bit two's complement shifted left by 4
            Assert.Equal(new[] { -8.5 }, ParseHfMeasurement(0x10, 0x01, 0x01, 0xFB, 0xC0));
        }

        [Fact]
        public void HfMeasurement_DigitalPortVersion5_SecondInputHigh()
        {
            // digital port, version 0x05: input 1 low (bit 0), input 2 high (bit 1)
            Assert.Equal(new[] { 0.0, 1.0 }, ParseHfMeasurement(0x05, 0x00, 0x00, 0x02));
        }

        /// <summary>
        /// BitConverter.GetBytes uses the host's byte order, so the float bytes are little-endian
        /// on the usual hosts.
        /// </summary>
        [Fact]
        public void T200RawMeasurement_TwoSets_TimestampsInOrder()
        {
            // 'Q', 2 words per set, 'Y' (timestamp correct), 1 sensor; each set: type "1Y" (°C) and the value as float
            byte[] raw = new byte[] { 0x51, 2, 0x59, 1 }
                .Concat(new byte[] { 0x31, 0x59, 0, 0 }).Concat(BitConverter.GetBytes(20.5f))
                .Concat(new byte[] { 0x31, 0x59, 0, 0 }).Concat(BitConverter.GetBytes(21.0f)).ToArray();
            MethodInfo parse = typeof(SensorMeasurement).GetMethod("ParseFrom_Telid200Raw", BindingFlags.Static | BindingFlags.NonPublic);

            SensorMeasurement[] measurements = (SensorMeasurement[])parse.Invoke(null, new object[] { raw });

            // Only the order of the two timestamps is asserted, not their values.
            Assert.True(measurements[0].Timestamp < measurements[1].Timestamp);
        }

        [Fact]
        public async Task GetSensorDataCycle_TwoEventsThenCompleted()
        {
            using ReaderStandIn standIn = await StartAndInitialize(1356, "--reader", "hf", "--temperature", "30.5");

            // The cycle answer is read as one string, so this returns only after the completed
            // event has been sent.
            string stream = await mService.Client.GetStringAsync(PATH + "GetSensorDataCycle?NumTries=2&IntervalMs=100");

            // Splitting gives one more part than there are matches. "data:{" counts only events
            // with a JSON object, so the completed event's empty data line is not counted.
            Assert.Equal(2, stream.Split("data:{").Length - 1);
            Assert.Equal(2, stream.Split("\"magnitude\":30.5").Length - 1);
            // The completed event, closed by its blank line, must be the last thing in the stream.
            Assert.EndsWith("event: completed\ndata:\n\n", stream);
        }

        [Theory]
        [InlineData("hf", 1356)]
        [InlineData("uhf", 868)]
        public async Task GetSensorData_NoSensorTagInField_NotFound(string _reader, int _interfaceType)
        {
            using ReaderStandIn standIn = await StartAndInitialize(_interfaceType, "--reader", _reader);

            HttpResponseMessage response = await mService.Client.GetAsync(PATH + "GetSensorData");

            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        }
    }
}
