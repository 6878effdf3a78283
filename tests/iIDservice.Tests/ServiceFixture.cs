using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace iIDservice.Tests
{
    /// <summary>
    /// Hosts the service in-process, with its reader settings in a folder of its own
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        /// <summary>
        /// One folder per test process, so runs side by side don't share settings.
        /// </summary>
        public static readonly string ConfigHome = Path.Combine(Path.GetTempPath(), "iid-tests-" + Environment.ProcessId);

        private readonly WebApplicationFactory<Program> mFactory;

        public HttpClient Client { get; }

        public string ApiKey { get; }

        public ServiceFixture()
        {
            // Set before the factory builds the host, so the service's settings land under
            // ConfigHome.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
            mFactory = new WebApplicationFactory<Program>();
            // Taken from the service's own configuration, so the tests send whatever key it
            // expects.
            ApiKey = mFactory.Services.GetRequiredService<IConfiguration>()["ApiKey"];
            Client = mFactory.CreateClient();
            // Every request through Client carries the key; CreateClientWithoutKey gives a client
            // without it.
            Client.DefaultRequestHeaders.Add("ApiKey", ApiKey);
        }

        /// <summary>
        /// POSTs to a DOC route (api/iidservice/doc/...) with the key
        /// </summary>
        /// <returns>The answer's body</returns>
        public async Task<string> PostDoc(string _path)
        {
            HttpResponseMessage response = await Client.PostAsync("/api/iidservice/doc/" + _path, null);
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// GETs a DOC route (api/iidservice/doc/...) with the key; throws unless it succeeds
        /// </summary>
        /// <returns>The answer's body</returns>
        public Task<string> GetDoc(string _path)
        {
            return Client.GetStringAsync("/api/iidservice/doc/" + _path);
        }

        public HttpClient CreateClientWithoutKey()
        {
            return mFactory.CreateClient();
        }

        public void Dispose()
        {
            Client.Dispose();
            mFactory.Dispose();
        }
    }

    /// <summary>
    /// Every class marked [Collection("service")] gets this one fixture instance.
    /// </summary>
    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
