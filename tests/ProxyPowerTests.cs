using RaptorStandIn;
using SyraVex.Model;
using System;
using System.Net;
using Xunit;

namespace Tests
{
    /// <summary>
    /// ProxyPower with gateway children on 127.0.0.31 and 127.0.0.32, where stand-in modules run.
    /// </summary>
    public class ProxyPowerTests : IDisposable
    {
        private readonly RaptorModule first = new RaptorModule(IPAddress.Parse("127.0.0.31"), null);
        private readonly RaptorModule second = new RaptorModule(IPAddress.Parse("127.0.0.32"), null);

        public ProxyPowerTests()
        {
            first.Start();
            second.Start();
        }

        public void Dispose()
        {
            first.Stop();
            second.Stop();
        }

        private static ProxyPower Gateway(string ipAddr, uint serial, params string[] children)
        {
            var gateway = new ProxyPower(new ModuleOnline(ipAddr, serial, 0, null));
            foreach (string child in children)
                gateway.Children.Add(new ModuleOnline(child, serial, 0, null));
            return gateway;
        }

        [Fact]
        public void InitialReadSucceedsOnlyWhenEveryChildAnswers()
        {
            Assert.True(Gateway("127.0.0.30", 1, "127.0.0.31", "127.0.0.32").InitialRead());
            Assert.False(Gateway("127.0.0.30", 1, "127.0.0.31", "127.0.0.39").InitialRead());
        }

        [Fact]
        public void GatewaysAreOrderedByIPThenSerial()
        {
            Assert.Equal(-1, Gateway("10.0.0.1", 7).TreeCompareTo(Gateway("10.0.0.2", 5)));
            Assert.Equal(1, Gateway("10.0.0.2", 5).TreeCompareTo(Gateway("10.0.0.1", 7)));
            Assert.Equal(-1, Gateway("10.0.0.1", 5).TreeCompareTo(Gateway("10.0.0.1", 7)));
            Assert.Equal(1, Gateway("10.0.0.1", 7).TreeCompareTo(Gateway("10.0.0.1", 5)));
        }

        [Fact]
        public void DuplicatedChildIPsAreFound()
        {
            // Only the children's IPs are compared here, since both lists sit under the same
            // gateway address.
            Assert.True(Gateway("10.0.0.1", 1, "10.0.0.5", "10.0.0.5").HasDuplicatedIPs);
            Assert.False(Gateway("10.0.0.1", 1, "10.0.0.5", "10.0.0.6").HasDuplicatedIPs);
        }

        [Fact]
        public void NoAddressIsAddedWhenTheAdapterReachesEveryChild()
        {
            var gateway = Gateway("127.0.0.30", 1, "127.0.0.31", "127.0.0.32");
            PcapLib.DeviceInfo adapter = SystemOnline.GetAdapterFor("127.0.0.1");
            string added = null;
            SystemOnline.AddIP_IfNeeded(adapter, gateway.Children, ip => added = ip);
            Assert.Equal("127.0.0.1", adapter.ipv4);
            Assert.Null(added);
        }
    }
}
