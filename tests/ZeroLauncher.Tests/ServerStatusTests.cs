/*
 * Checks that Bootstrapper.MeasurePingAsync returns a non-negative time while a loopback listener
 * accepts connections, and -1 once the listener has stopped.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Common;
using Xunit;

namespace ZeroLauncher.Tests
{
    public class ServerStatusTests
    {
        [Fact]
        public async Task MeasurePingTimesAnOpenPortAndGivesMinusOneForAClosedOne()
        {
            // Port 0 lets the OS pick a free port, which is read back from LocalEndpoint after
            // Start.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                Assert.True(await Bootstrapper.MeasurePingAsync("127.0.0.1", port, 5000) >= 0);
            }
            finally
            {
                listener.Stop();
            }
            // This runs after Stop, so the same port now refuses connections.
            Assert.Equal(-1, await Bootstrapper.MeasurePingAsync("127.0.0.1", port, 5000));
        }
    }
}
