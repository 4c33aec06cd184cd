/*
 * Checks device discovery: SubnetHosts turns an adapter address into the addresses 1 to 254 of its
 * last octet, and Scan keeps only the hosts whose device port accepts a TCP connection.
 */
using System.Net;
using System.Net.Sockets;
using Wpf.Ui.Demo.Simple.Views.Control;

public class HomeTests
{
    [Fact]
    public void DeviceDiscovery_ScansTheAdapterNetworkAndKeepsTheHostsWhoseDevicePortAccepts()
    {
        var hosts = DiscoveriDASScanner.SubnetHosts("192.168.1.20").ToList();
        Assert.Equal(254, hosts.Count);
        Assert.Equal("192.168.1.1", hosts[0]);
        Assert.Equal("192.168.1.254", hosts[253]);

        var device = new TcpListener(IPAddress.Loopback, 0);
        device.Start();
        int port = ((IPEndPoint)device.LocalEndpoint).Port;
        try
        {
            Assert.Equal(new[] { "127.0.0.1" }, DiscoveriDASScanner.Scan(new[] { "127.0.0.1" }, "127.0.0.1", port, 1000));
        }
        finally
        {
            device.Stop();
        }
        // Once the listener stops, the same scan finds nothing.
        Assert.Empty(DiscoveriDASScanner.Scan(new[] { "127.0.0.1" }, "127.0.0.1", port, 1000));
    }
}
