using System;
using System.IO;
using System.Net.Http;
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
        public static readonly string ConfigHome = Path.Combine(Path.GetTempPath(), "iid-tests-" + Environment.ProcessId);

        private readonly WebApplicationFactory<Program> mFactory;

        public HttpClient Client { get; }

        public string ApiKey { get; }

        public ServiceFixture()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
            mFactory = new WebApplicationFactory<Program>();
            ApiKey = mFactory.Services.GetRequiredService<IConfiguration>()["ApiKey"];
            Client = mFactory.CreateClient();
            Client.DefaultRequestHeaders.Add("ApiKey", ApiKey);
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

    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
