/*
 * Checks cross-cutting parts through the shared hosted service: the version route, the API key
 * check, the swagger pages served without a key, and the Tracer writing lines from many threads at
 * once.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using iIDservice.Helpers;
using Xunit;

namespace iIDservice.Tests
{
    [Collection("service")]
    public class VersionAndKeyTests
    {
        private readonly ServiceFixture mService;

        public VersionAndKeyTests(ServiceFixture _service)
        {
            mService = _service;
        }

        [Fact]
        public async Task Version_WithKey_ReturnsServiceAndLibraryVersions()
        {
            HttpResponseMessage response = await mService.Client.GetAsync("/api/iidservice/Version");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            using JsonDocument json = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
            Assert.False(string.IsNullOrEmpty(json.RootElement.GetProperty("serviceVersion").GetString()));
            // The library version must be three dot-separated numbers, such as 1.2.3.
            Assert.Matches(@"^\d+\.\d+\.\d+$", json.RootElement.GetProperty("libraryVersion").GetString());
        }

        [Fact]
        public async Task Api_WithoutOrWithWrongKey_Refused()
        {
            HttpClient client = mService.CreateClientWithoutKey();
            HttpResponseMessage noKey = await client.GetAsync("/api/iidservice/Version");
            Assert.Equal(HttpStatusCode.Unauthorized, noKey.StatusCode);
            // A missing key header gets 401 with this exact text.
            Assert.Equal("Api Key was not provided.", await noKey.Content.ReadAsStringAsync());

            client.DefaultRequestHeaders.Add("ApiKey", "wrong-key");
            // A wrong key is refused on a doc route as well, not only on Version.
            HttpResponseMessage wrongKey = await client.GetAsync("/api/iidservice/doc/IsConnected");
            Assert.Equal(HttpStatusCode.Unauthorized, wrongKey.StatusCode);
        }

        [Fact]
        public void Tracer_LinesLoggedAtOnce_AllKept()
        {
            string marker = "logged at once " + Guid.NewGuid().ToString("N");
            // 200 calls from parallel threads share one marker that carries a new GUID, so only
            // this run's lines are counted.
            Parallel.For(0, 200, _i => Tracer.Instance.LogMessage(Tracer.Log_Type.INFORMATION, marker));

            string log = Path.Combine(AppContext.BaseDirectory, "config", "iIDserviceLogging.log");
            // Each call must give exactly one line in the log file under config beside the test
            // binaries, with none lost or merged.
            Assert.Equal(200, File.ReadLines(log).Count(_line => _line.EndsWith(marker)));
        }

        [Fact]
        public async Task SwaggerUi_IsServed()
        {
            // Both clients have no key header, so the swagger UI and JSON must be served outside
            // the API key check.
            HttpResponseMessage ui = await mService.CreateClientWithoutKey().GetAsync("/swagger/index.html");
            HttpResponseMessage doc = await mService.CreateClientWithoutKey().GetAsync("/swagger/v1/swagger.json");

            Assert.Equal(HttpStatusCode.OK, ui.StatusCode);
            Assert.Contains("/api/iidservice/Version", await doc.Content.ReadAsStringAsync());
        }
    }
}
