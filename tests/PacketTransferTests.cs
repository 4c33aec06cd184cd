/*
 * Runs the two PacketTransfer implementations, welvoRia and vallaTro, over a real TCP link between
 * two NetworkManagers on the loopback address. Each theory sends a packet with protocol 0x10, then
 * one with 0x81, then a raw frame whose checksum no longer matches, then another packet. The
 * receiver must deliver the good packets with their id, protocol and payload, and drop the bad
 * frame without losing the one after it. Each implementation is tried with each of the three
 * checksum kinds.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using renroNo;

public class PacketTransferTests
{
    /// <summary>
    /// The payload holds the bytes AA 55, the same as a frame's head, so the receiver must not take
    /// them for the start of a frame.
    /// </summary>
    static readonly byte[] Payload = { 0x10, 0x20, 0xAA, 0x55, 0x30 };

    /// <summary>
    /// Matches the checksum fillers of both implementations, so CorruptedFrame works with either.
    /// </summary>
    delegate bool Fill(ref byte[] packet, int packetLen);

    // Two NetworkManagers joined over TCP on 127.0.0.1: a server and a client connected to it.
    static (NetworkManager Server, NetworkManager Client) Join()
    {
        int port = RenroNoTests.FreePort(SocketType.Stream, ProtocolType.Tcp);
        var server = new NetworkManager();
        var client = new NetworkManager();
        var connected = new ManualResetEventSlim();
        server.TcpClientConnected += (s, ip) => connected.Set();
        Assert.True(server.OnRun($"commType=TCP服务端;localIP=127.0.0.1;localPort={port}"));
        Assert.True(client.OnRun($"commType=TCP客户端;remoteIP=127.0.0.1;remotePort={port}"));
        // Sends start only once the server has seen the client connect.
        Assert.True(connected.Wait(2000));
        return (server, client);
    }

    // A frame from id 9 whose checksum was right before one payload byte changed on the way.
    static byte[] CorruptedFrame(Fill fill, int checkSumLen)
    {
        // An 8-byte header, the payload and the checksum; frame[3] counts the bytes from index 4
        // on, so with SUM it is 4 + 5 + 1 = 10 in a 14-byte frame, and with CRC32 it is 13 in 17
        // bytes.
        byte[] frame = new byte[8 + Payload.Length + checkSumLen];
        frame[0] = 0xAA; frame[1] = 0x55; frame[3] = (byte)(4 + Payload.Length + checkSumLen); frame[6] = 9; frame[7] = 0x10;
        Payload.CopyTo(frame, 8);
        Assert.True(fill(ref frame, frame.Length));
        // Flipping the low bit of the second payload byte (0x20 to 0x21) after the checksum was
        // filled makes the check fail.
        frame[9] ^= 0x01;
        return frame;
    }

    static void AssertNext(BlockingCollection<(byte, byte, byte[])> received, byte id, byte protocol)
    {
        Assert.True(received.TryTake(out var item, 2000), "nothing delivered");
        Assert.Equal((id, protocol), (item.Item1, item.Item2));
        Assert.Equal(Payload, item.Item3);
    }

    [Theory]
    [InlineData("CRC32")]
    [InlineData("CRC16")]
    [InlineData("SUM")]
    public void WelvoRia_DeliversPacketsAndDropsACorruptedFrame(string checksum)
    {
        var (server, client) = Join();
        // a sends from the server side and b receives on the client side.
        var a = new welvoRia.PacketTransfer(server, checksumName: checksum);
        var b = new welvoRia.PacketTransfer(client, checksumName: checksum);
        var received = new BlockingCollection<(byte, byte, byte[])>();
        b.OnReceivedPacket = (id, protocol, data) => { received.Add((id, protocol, data)); return true; };
        Assert.True(a.RunPacketTransfer() && b.RunPacketTransfer());

        Assert.True(a.PacketTransferSendToBuffer(1, 0x10, Payload, Payload.Length));
        AssertNext(received, 1, 0x10);
        Assert.True(a.PacketTransferSendToBuffer(2, 0x81, Payload, Payload.Length));   // reliable: numbered, through the Rx thread
        AssertNext(received, 2, 0x81);

        var sum = new welvoRia.PacketTransferCheckSum(checksum);
        // OnSend goes past PacketTransfer and puts the corrupt frame straight on the wire.
        Assert.True(server.OnSend(CorruptedFrame(sum.PacketTransferFillPacketDataCheckSum, sum.GetPacketTransferCheckSumByteLen())));
        Assert.True(a.PacketTransferSendToBuffer(3, 0x10, Payload, Payload.Length));
        // AssertNext takes the next delivery, so if the frame from id 9 had got through it would
        // come first and fail the id check.
        AssertNext(received, 3, 0x10);
        // The four objects are stopped in this order: the transfers first, then their connections.
        a.Stop(); b.Stop(); server.Stop(); client.Stop();
    }

    [Theory]
    [InlineData("CRC32")]
    [InlineData("CRC16")]
    [InlineData("SUM")]
    public void VallaTro_DeliversPacketsAndDropsACorruptedFrame(string checksum)
    {
        var (server, client) = Join();
        var a = new vallaTro.PacketTransfer(server, checksumName: checksum);
        var b = new vallaTro.PacketTransfer(client, checksumName: checksum);
        var received = new BlockingCollection<(byte, byte, byte[])>();
        b.DatagramReceived = (id, protocol, data) => { received.Add((id, protocol, data)); return true; };
        Assert.True(a.Run() && b.Run());

        // Same sequence as the welvoRia test through vallaTro's API, where PacketTransferSend
        // takes the whole array without a length.
        Assert.True(a.PacketTransferSend(1, 0x10, Payload));
        AssertNext(received, 1, 0x10);
        Assert.True(a.PacketTransferSend(2, 0x81, Payload));   // reliable: numbered, through the Rx thread
        AssertNext(received, 2, 0x81);

        var sum = new vallaTro.PacketTransferCheckSum(checksum);
        Assert.True(server.OnSend(CorruptedFrame(sum.PacketTransferFillPacketDataCheckSum, sum.GetPacketTransferCheckSumByteLen())));
        Assert.True(a.PacketTransferSend(3, 0x10, Payload));
        AssertNext(received, 3, 0x10);
        a.Stop(); b.Stop(); server.Stop(); client.Stop();
    }
}
