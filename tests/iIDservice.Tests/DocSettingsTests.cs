/*
 * Checks the service's DOC interface settings routes. It covers the listed choices, storing a USB
 * setting, rejecting an unlisted serial port field by field, answering despite a malformed
 * ReaderConnection.xml, the timeout round trip, and Initialize with no reader present. A
 * CurrentSettings post persists to ReaderConnection.xml under ServiceFixture.ConfigHome/CALTATRA,
 * which the whole collection shares. Tests that change shared state put it back: the malformed
 * file is deleted and reloaded, and the timeout is set to 1000 again.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using iIDservice.Helpers;
using Xunit;

namespace iIDservice.Tests
{
    /// <summary>
    /// Uses the same service collection and fixture as the other HTTP tests.
    /// </summary>
    [Collection("service")]
    public class DocSettingsTests
    {
        private readonly ServiceFixture mService;

        public DocSettingsTests(ServiceFixture _service)
        {
            mService = _service;
        }

        [Fact]
        public async Task PossibleSettings_ListPortTypesAndInterfaceTypes()
        {
            using JsonDocument json = JsonDocument.Parse(await mService.Client.GetStringAsync("/api/iidservice/doc/interface/PossibleSettings"));

            // Only the kind of PortName is checked, since its entries are whatever ports are
            // listed.
            Assert.Equal(4, json.RootElement.GetProperty("PortType").GetProperty("USB").GetInt32());
            Assert.Equal(868, json.RootElement.GetProperty("InterfaceType").GetProperty("UHF").GetInt32());
            Assert.Equal(JsonValueKind.Array, json.RootElement.GetProperty("PortName").ValueKind);
        }

        [Fact]
        public async Task CurrentSettings_ValidUsbSetting_StoredInReaderConnectionFile()
        {
            HttpResponseMessage post = await mService.Client.PostAsync("/api/iidservice/doc/interface/CurrentSettings?PortName=USB0&PortType=4&InterfaceType=868", null);
            using JsonDocument current = JsonDocument.Parse(await mService.Client.GetStringAsync("/api/iidservice/doc/interface/CurrentSettings"));

            Assert.Equal(HttpStatusCode.OK, post.StatusCode);
            Assert.Equal(868, current.RootElement.GetProperty("interfaceType").GetInt32());
            Assert.Equal(4, current.RootElement.GetProperty("protocolType").GetInt32());
            // The setting is persisted to ReaderConnection.xml, where the port name appears as
            // PortPrefix.
            string stored = File.ReadAllText(Path.Combine(ServiceFixture.ConfigHome, "CALTATRA", "ReaderConnection.xml"));
            Assert.Contains("<InterfaceType>868</InterfaceType>", stored);
            Assert.Contains("<PortPrefix>USB0</PortPrefix>", stored);
        }

        [Fact]
        public async Task CurrentSettings_UnlistedSerialPort_BadRequestPerField()
        {
            // A port name that isn't among the listed serial ports gives 400 with a verdict per
            // field: PortName is ERROR while InterfaceType 1356 is OK.
            HttpResponseMessage post = await mService.Client.PostAsync("/api/iidservice/doc/interface/CurrentSettings?PortName=/dev/no-such-port&PortType=0&InterfaceType=1356", null);
            using JsonDocument result = JsonDocument.Parse(await post.Content.ReadAsStringAsync());

            Assert.Equal(HttpStatusCode.BadRequest, post.StatusCode);
            Assert.Equal("ERROR", result.RootElement.GetProperty("PortName").GetString());
            Assert.Equal("OK", result.RootElement.GetProperty("InterfaceType").GetString());
        }

        [Fact]
        public async Task CurrentSettings_MalformedReaderConnectionFile_StillAnswered()
        {
            string file = Path.Combine(ServiceFixture.ConfigHome, "CALTATRA", "ReaderConnection.xml");
            // LoadXmlContents is static and non-public, so reflection is used to reload the file
            // without restarting the service.
            MethodInfo load = typeof(ReaderConnectionXML).GetMethod("LoadXmlContents", BindingFlags.Static | BindingFlags.NonPublic);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Truncated XML: the root element is never closed.
            File.WriteAllText(file, "<ReaderConnectionSettings><PortType>0</PortType>");

            // error is null only if the reload handles the parse failure itself.
            Exception error = Record.Exception(() => load.Invoke(null, null));
            HttpResponseMessage current = await mService.Client.GetAsync("/api/iidservice/doc/interface/CurrentSettings");
            // Cleanup runs before the asserts, so a failing assert can't leave the broken file
            // loaded.
            File.Delete(file);
            load.Invoke(null, null);

            Assert.Null(error);
            Assert.Equal(HttpStatusCode.OK, current.StatusCode);
        }

        [Fact]
        public async Task Timeout_SetThenGet()
        {
            HttpResponseMessage post = await mService.Client.PostAsync("/api/iidservice/doc/Timeout?value=1500", null);
            string timeout = await mService.Client.GetStringAsync("/api/iidservice/doc/Timeout");
            // Sets 1000 again before asserting, so later tests in the collection don't see 1500.
            await mService.Client.PostAsync("/api/iidservice/doc/Timeout?value=1000", null);

            Assert.Equal(HttpStatusCode.OK, post.StatusCode);
            Assert.Equal("1500", timeout);
        }

        [Fact]
        public async Task Initialize_NoReaderPresent_FalseAndServiceStaysUp()
        {
            // Selects USB0 for HF. No ReaderStandIn is started, so Initialize has no reader to
            // find.
            await mService.Client.PostAsync("/api/iidservice/doc/interface/CurrentSettings?PortName=USB0&PortType=4&InterfaceType=1356", null);

            HttpResponseMessage initialized = await mService.Client.PostAsync("/api/iidservice/doc/Initialize", null);
            string connected = await mService.Client.GetStringAsync("/api/iidservice/doc/IsConnected");

            // The failure comes back as the body false, and IsConnected stays false.
            Assert.Equal("false", await initialized.Content.ReadAsStringAsync());
            Assert.Equal("false", connected);
        }
    }
}
