using System;
using Common;
using Xunit;

// Bootstrapper keeps its state in static fields, as the program does, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZeroLauncher.Tests
{
    /// <summary>The API stand-in on the port auth.json names, loaded once as the program loads at start.</summary>
    public sealed class ApiServerFixture : IDisposable
    {
        private readonly ApiServer.ApiServer server = new ApiServer.ApiServer(5080, AppDomain.CurrentDomain.BaseDirectory);

        public ApiServerFixture()
        {
            server.Start();
            Bootstrapper.LoadAsync().GetAwaiter().GetResult();
        }

        public void Dispose() => server.Dispose();
    }

    [CollectionDefinition("api")]
    public class ApiCollection : ICollectionFixture<ApiServerFixture>
    {
    }
}
