/*
 * Tests NetworkManager in each transport mode against loopback peers built from the standard
 * socket classes. OnRun takes a "key=value;" string whose commType chooses TCP client, TCP server
 * or UDP client. Collect turns the DatagramReceived event into a queue of (address, bytes) pairs,
 * which AssertNext checks within 2 s. Each test sends, receives and stops, and several check that
 * OnSend returns false once the link is stopped or lost. The UDP server case drives
 * pelmeNex.NetworkManager through OnRunNetworkConnect instead.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using renroNo;

public class RenroNoTests
{
    static BlockingCollection<(string Client, byte[] Data)> Collect(NetworkManager nm)
    {
        var received = new BlockingCollection<(string, byte[])>();
        // The handler drops the isStream flag and returns true for every datagram.
        nm.DatagramReceived += (client, data, isStream) => { received.Add((client, data)); return true; };
        return received;
    }

    static void AssertNext(BlockingCollection<(string Client, byte[] Data)> received, string client, byte[] data)
    {
        Assert.True(received.TryTake(out var item, 2000), "nothing received");
        Assert.Equal(client, item.Client);
        Assert.Equal(data, item.Data);
    }

    static TcpClient Accept(TcpListener listener)
    {
        // Started after OnRun has connected; the listener's backlog already holds that connection.
        var accept = listener.AcceptTcpClientAsync();
        Assert.True(accept.Wait(2000), "nothing connected");
        accept.Result.ReceiveTimeout = 2000;
        return accept.Result;
    }

    static byte[] Read(TcpClient peer, int count)
    {
        var data = new byte[count];
        // NetworkStream.Read may return fewer bytes than asked for, so the loop keeps reading
        // until count bytes have arrived.
        for (int n = 0; n < count; n += peer.GetStream().Read(data, n, count - n)) { }
        return data;
    }

    internal static int FreePort(SocketType type, ProtocolType protocol)
    {
        using var socket = new Socket(AddressFamily.InterNetwork, type, protocol);
        // Binding port 0 lets the system pick a free port, which is released on dispose so the
        // module can bind it again.
        socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        return ((IPEndPoint)socket.LocalEndPoint).Port;
    }

    [Fact]
    public void TcpClient_ConnectsSendsReceivesAndStopClosesTheLink()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var nm = new NetworkManager();
        var received = Collect(nm);
        // This settings string has a space after each ';', and the later tests use the compact
        // form; both are accepted.
        Assert.True(nm.OnRun($"commType=TCP客户端; remoteIP=127.0.0.1; remotePort={((IPEndPoint)listener.LocalEndpoint).Port}"));
        using var peer = Accept(listener);
        Assert.True(nm.OnSend(new byte[] { 1, 2, 3 }));
        Assert.Equal(new byte[] { 1, 2, 3 }, Read(peer, 3));
        peer.GetStream().Write(new byte[] { 4, 5 });
        AssertNext(received, "127.0.0.1", new byte[] { 4, 5 });
        Assert.True(nm.Stop());
        Assert.Equal(0, peer.GetStream().Read(new byte[1]));   // closed by the client
        Assert.False(nm.OnSend(new byte[] { 6 }));
        listener.Stop();
    }

    [Fact]
    public void TcpClient_ReportsServerDisconnectAndKeepConnectReconnects()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var nm = new NetworkManager();
        var lost = new ManualResetEventSlim();
        // Raised when the server end closes the connection.
        nm.TcpClientServerDisconnected += (s, ip) => lost.Set();
        Assert.True(nm.OnRun($"commType=TCP客户端;remoteIP=127.0.0.1;remotePort={((IPEndPoint)listener.LocalEndpoint).Port}"));
        // Accepting and at once closing makes the server drop the client.
        Accept(listener).Close();
        Assert.True(lost.Wait(2000));
        // After the loss, sending fails until KeepConnect reconnects to the same listener.
        Assert.False(nm.OnSend(new byte[] { 1 }));
        Assert.True(nm.KeepConnect());
        using var peer = Accept(listener);
        Assert.True(nm.OnSend(new byte[] { 2 }));
        Assert.Equal(new byte[] { 2 }, Read(peer, 1));
        nm.Stop();
        listener.Stop();
    }

    [Fact]
    public void TcpServer_AcceptsClientReceivesSendsAndStopClosesTheLink()
    {
        int port = FreePort(SocketType.Stream, ProtocolType.Tcp);
        var nm = new NetworkManager();
        var received = Collect(nm);
        string connected = null;
        // Records the address the server reports for the client that connected.
        nm.TcpClientConnected += (s, ip) => connected = ip;
        Assert.True(nm.OnRun($"commType=TCP服务端;localIP=127.0.0.1;localPort={port}"));
        using var peer = new TcpClient();
        peer.Connect(IPAddress.Loopback, port);
        peer.ReceiveTimeout = 2000;
        peer.GetStream().Write(new byte[] { 1, 2 });
        AssertNext(received, "127.0.0.1", new byte[] { 1, 2 });
        Assert.Equal("127.0.0.1", connected);
        Assert.True(nm.OnSend(new byte[] { 3, 4 }));                // to every client
        Assert.Equal(new byte[] { 3, 4 }, Read(peer, 2));
        Assert.True(nm.OnSend("127.0.0.1", new byte[] { 5 }));      // to the client of that address
        Assert.Equal(new byte[] { 5 }, Read(peer, 1));
        Assert.False(nm.OnSend("127.0.0.2", new byte[] { 6 }));
        Assert.True(nm.Stop());
        // A read of 0 bytes shows that Stop closed the server's side of the connection.
        Assert.Equal(0, peer.GetStream().Read(new byte[1]));
    }

    [Fact]
    public void UdpClient_SendsToRemoteAndReceivesItsReply()
    {
        using var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        peer.Client.ReceiveTimeout = 2000;
        var nm = new NetworkManager();
        var received = Collect(nm);
        // localIP is given without a port.
        Assert.True(nm.OnRun($"commType=UDP客户端;remoteIP=127.0.0.1;remotePort={((IPEndPoint)peer.Client.LocalEndPoint).Port};localIP=127.0.0.1"));
        Assert.True(nm.OnSend(new byte[] { 1, 2, 3 }));
        IPEndPoint from = null;
        // from records the module's UDP end point, which the reply below is sent to.
        Assert.Equal(new byte[] { 1, 2, 3 }, peer.Receive(ref from));
        peer.Send(new byte[] { 4 }, 1, from);
        AssertNext(received, peer.Client.LocalEndPoint.ToString(), new byte[] { 4 });    // named by the sender
        Assert.True(nm.Stop());
        Assert.False(nm.OnSend(new byte[] { 5 }));
    }

    // As the Home page runs it: DASModule.RunNetworkConnect(COMMTYPE.UDPServer, "", ...) names no remote end point.
    [Fact]
    public void UdpServer_ReceivesAndSendsToTheSendersItHasHeard()
    {
        // A free UDP port for the module to listen on.
        int port = FreePort(SocketType.Dgram, ProtocolType.Udp);
        using var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        peer.Client.ReceiveTimeout = 2000;
        var nm = new pelmeNex.NetworkManager(null);
        var received = Collect(nm);
        // An empty remote address with the peer's port, then the local address and free port the
        // module listens on.
        Assert.True(nm.OnRunNetworkConnect(pelmeNex.COMMTYPE.UDPServer, "", ((IPEndPoint)peer.Client.LocalEndPoint).Port, "127.0.0.1", port));
        Assert.False(nm.OnSend(new byte[] { 1 }));                  // no sender heard yet
        peer.Send(new byte[] { 2, 3 }, 2, new IPEndPoint(IPAddress.Loopback, port));
        AssertNext(received, "127.0.0.1", new byte[] { 2, 3 });
        Assert.True(nm.OnSend(new byte[] { 1 }));                   // to every sender heard
        IPEndPoint from = null;
        Assert.Equal(new byte[] { 1 }, peer.Receive(ref from));
        // The reply comes from the listening port itself, so the module answers through its bound
        // socket.
        Assert.Equal(port, from.Port);
        Assert.True(nm.OnSend("127.0.0.1", new byte[] { 4 }));      // back to the last sender of that address
        Assert.Equal(new byte[] { 4 }, peer.Receive(ref from));
        Assert.True(nm.Stop());
        Assert.False(nm.OnSend(new byte[] { 5 }));
    }

    [Fact]
    public void OnRun_FailsOnBadSettings()
    {
        var nm = new NetworkManager();
        Assert.False(nm.OnRun("commType=TCP;remoteIP=127.0.0.1;remotePort=1"));      // unknown type
        Assert.False(nm.OnRun("commType=TCP客户端;remoteIP=127.0.0.1;remotePort=x")); // port not a number
        Assert.False(nm.OnRun("commType=TCP客户端;remoteIP=127.0.0.1"));             // no port: 0 refuses
        // After the refused connect, GetErrorInfor holds a message.
        Assert.NotEqual("", nm.GetErrorInfor());
        Assert.False(nm.OnRun("commType=UDP客户端;remotePort=1"));                   // no remote address
        Assert.False(nm.OnSend(new byte[] { 1 }));
        // After all the failed runs, the module is still in STOP.
        Assert.Equal(MODULESTATE.STOP, nm.GetState());
    }
}
