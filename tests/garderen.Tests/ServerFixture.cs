using System.Threading.Tasks;
using garderen.Server;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace garderen.Tests
{
    /// <summary>The server stand-in, in-process on a free loopback port, for the tests of one class.</summary>
    public sealed class ServerFixture : IAsyncLifetime
    {
        public WebApplication Server { get; private set; }
        public string Url => ServerStandIn.BaseUrl(Server);
        public Store Store => ServerStandIn.GetStore(Server);

        public async Task InitializeAsync() => Server = await ServerStandIn.StartAsync();

        public async Task DisposeAsync() => await Server.DisposeAsync();
    }
}
