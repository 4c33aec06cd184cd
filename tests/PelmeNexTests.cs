/*
 * Tests DASModule two ways: as a TCP client talking to a loopback listener that plays the device,
 * and as a bare protocol decoder fed bytes through EnqueueData. Connect opens the link and starts
 * the Default protocol. Collect turns the SensorDataReceived event into a blocking queue, and Next
 * takes one packet from it or fails after 2 s, so every check on decoded data goes through that
 * pair. The frame builders compute each protocol's check with the matching CRC helper, so a decode
 * passes only when the module's framing, byte order and check all agree with them.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using pelmeNex;
using zenmeNo;

public class PelmeNexTests
{
    // DASModule loads GetSystemPath() + "\\SensorParameter.Config"; off Windows that names a file beside the
    // output folder, so the shipped config is copied there first.
    static DASModule NewModule()
    {
        string source = Path.Combine(AppContext.BaseDirectory, "SensorParameter.Config");
        string target = sriModernUI.Presentation.AppearanceManager.GetSystemPath() + "\\SensorParameter.Config";
        // The copy is skipped when both paths resolve to the same file, because File.Copy onto the
        // file itself throws.
        if (Path.GetFullPath(source) != Path.GetFullPath(target))
        {
            File.Copy(source, target, true);
        }
        return new DASModule();
    }

    static BlockingCollection<(string Name, List<object> Data, int PackageNo)> Collect(DASModule das)
    {
        var received = new BlockingCollection<(string, List<object>, int)>();
        // The handler keeps the name, data and package number, drops the other two arguments, and
        // returns true for every packet.
        das.SensorDataReceived += (name, t, data, dataType, packageNo) => { received.Add((name, data, packageNo)); return true; };
        return received;
    }

    static (string Name, List<object> Data, int PackageNo) Next(BlockingCollection<(string Name, List<object> Data, int PackageNo)> received)
    {
        // The 2000 ms TryTake turns a packet that never arrives into a failed assertion instead of
        // a hung test.
        Assert.True(received.TryTake(out var item, 2000), "no sensor data");
        return item;
    }

    static (DASModule Das, TcpClient Peer) Connect(TcpListener listener, DASModule das = null)
    {
        // A module that is passed in is connected again, as the restart test does; otherwise a
        // fresh one is made.
        das ??= NewModule();
        // The listener's system-chosen port is the one the module connects to.
        Assert.True(das.RunNetworkConnect(COMMTYPE.TCPClient, "127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, "127.0.0.1", 0));
        // Starts decoding with the Default protocol, which is the layout that DefaultFrame builds.
        Assert.True(das.OnRunNewworkProtocol("ENG", "Default", 2));
        // Accepting only after the connect works because the listener's backlog already holds the
        // pending connection.
        var accept = listener.AcceptTcpClientAsync();
        Assert.True(accept.Wait(2000), "nothing connected");
        // Bounds every later blocking read on the peer, so a missing byte makes the read throw
        // instead of hanging.
        accept.Result.ReceiveTimeout = 2000;
        return (das, accept.Result);
    }

    static string ReadLine(TcpClient peer)
    {
        var line = new List<byte>();
        // Reads byte by byte until the buffer ends in CR LF. The returned line keeps its
        // terminator, as the AT command assertions expect.
        while (line.Count < 2 || line[^2] != '\r' || line[^1] != '\n')
        {
            int b = peer.GetStream().ReadByte();
            // A value of -1 means the module closed the link before finishing the line.
            Assert.NotEqual(-1, b);
            line.Add((byte)b);
        }
        return Encoding.ASCII.GetString(line.ToArray());
    }

    // Default: AA 55, LEN (BE, 4 * channels + 3), PackageNo (BE), floats (LE), SUM of the float bytes.
    static byte[] DefaultFrame(ushort packageNo, params float[] values)
    {
        // LEN is written as 00 plus one byte, so at most 63 values fit: 63 * 4 + 3 = 255. For two
        // values LEN is 11. PackageNo goes high byte first.
        var frame = new List<byte> { 0xAA, 0x55, 0, (byte)(values.Length * 4 + 3), (byte)(packageNo >> 8), (byte)packageNo };
        // BitConverter writes the machine's byte order, which is little-endian on the platforms
        // .NET usually runs on.
        foreach (float v in values) frame.AddRange(BitConverter.GetBytes(v));
        // Skip(6) sums only the float bytes after AA 55, LEN and PackageNo, and the byte cast
        // keeps the sum modulo 256.
        frame.Add((byte)frame.Skip(6).Sum(b => b));
        return frame.ToArray();
    }

    [Fact]
    public void TcpClientDefault_FramesBecomeChannelValues_BadChecksumIsDroppedAndCounted()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var (das, peer) = Connect(listener);
        var received = Collect(das);
        byte[] bad = DefaultFrame(8, 3f, 4f);
        // Bumping the last byte spoils only the checksum. Frame 8 must be dropped while frames 7
        // and 9 around it still decode.
        bad[^1]++;
        // The three frames go back to back in one write, so the module has to find the frame
        // boundaries in the stream itself.
        peer.GetStream().Write(DefaultFrame(7, 1.5f, -2.25f).Concat(bad).Concat(DefaultFrame(9, 5f, 6f)).ToArray());

        var first = Next(received);
        Assert.Equal("Default", first.Name);
        Assert.Equal(new object[] { 1.5f, -2.25f }, first.Data);
        Assert.Equal(7, first.PackageNo);
        var second = Next(received);
        Assert.Equal(new object[] { 5f, 6f }, second.Data);
        Assert.Equal(9, second.PackageNo);
        // The one spoiled frame is counted exactly once.
        Assert.Equal(1, das.GetCrcErrorCount());
        das.StopNetworkConnect(COMMTYPE.TCPClient);
        peer.Dispose();
        listener.Stop();
    }

    [Fact]
    public async Task SendCommand_ReturnsTheAckReply_OrTimesOutWithoutOne()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var (das, peer) = Connect(listener);
        // Plays the device on a worker thread: it reads one command line and answers with an ACK
        // line.
        var device = Task.Run(() =>
        {
            string command = ReadLine(peer);
            peer.GetStream().Write(Encoding.ASCII.GetBytes("ACK+SID=A1234$OK\r\n"));
            return command;
        });

        // The reply keeps only the text after "ACK+SID=", with the line end removed but "$OK"
        // kept.
        Assert.True(das.SendCommand("SID", "?", out string reply, 2));
        Assert.Equal("AT+SID=?\r\n", await device);
        Assert.Equal("A1234$OK", reply);
        // Nothing answers SMPR, so the call returns false once its shorter wait runs out.
        Assert.False(das.SendCommand("SMPR", "200", out _, 0.3));
        // The command still reached the device, even though no answer came back.
        Assert.Equal("AT+SMPR=200\r\n", ReadLine(peer));
        das.StopNetworkConnect(COMMTYPE.TCPClient);
        peer.Dispose();
        listener.Stop();
    }

    [Fact]
    public void StartRealTimeNew_SendsGetsd_StopEndsTheLink_AndTheModuleRunsAgain()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var (das, peer) = Connect(listener);

        // Channels 1, 2 and 12 are written as A plus two digits, and the last argument "10" ends
        // up as the final field.
        Assert.True(das.StartRealTimeNew("ENG", new[] { 1, 2, 12 }, "", "10"));
        Assert.Equal("AT+GETSD=(A01,A02,A12);E;10;\r\n", ReadLine(peer));
        Assert.True(das.StopNetworkConnect(COMMTYPE.TCPClient));
        // A read of 0 bytes shows that the module closed its side of the socket.
        Assert.Equal(0, peer.GetStream().Read(new byte[1]));
        // The protocol is stopped as well before the same module is connected again.
        das.OnStopNeworkProtocol();

        // Reusing das shows that a stopped module can link and decode again; the listener accepts
        // it as a second peer.
        var (_, peer2) = Connect(listener, das);
        var received = Collect(das);
        peer2.GetStream().Write(DefaultFrame(1, 2f, 3f));
        Assert.Equal(new object[] { 2f, 3f }, Next(received).Data);
        das.StopNetworkConnect(COMMTYPE.TCPClient);
        peer.Dispose();
        peer2.Dispose();
        listener.Stop();
    }

    [Fact]
    public void RunNetworkConnect_WithNoServer_FailsAndGetErrorMsgSaysWhy()
    {
        int port;
        // Binding gets a free loopback port, and closing the socket leaves nothing listening
        // there, so the connect is refused.
        using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
        {
            socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            port = ((IPEndPoint)socket.LocalEndPoint).Port;
        }
        var das = NewModule();
        Assert.False(das.RunNetworkConnect(COMMTYPE.TCPClient, "127.0.0.1", port, "127.0.0.1", 0));
        Assert.NotEqual("", das.GetErrorMsg());
    }

    // Feeds the bytes to a module running the protocol, as 002 feeds CAN data, and returns each decoded packet.
    static List<(string Name, List<object> Data, int PackageNo)> Decode(string protocol, byte[] data, int packets = 1)
    {
        // No link is opened here; EnqueueData hands the bytes straight to the running protocol.
        var das = NewModule();
        var received = Collect(das);
        Assert.True(das.OnRunNewworkProtocol("ENG", protocol, 6));
        das.EnqueueData(data);
        // Takes exactly the number of packets asked for. A missing one fails in Next, and an extra
        // one would go unchecked.
        var items = Enumerable.Range(0, packets).Select(_ => Next(received)).ToList();
        das.OnStopNeworkProtocol();
        Assert.All(items, item => Assert.Equal(protocol, item.Name));
        return items;
    }

    // RS485_A6/A10/A11: AA 55, the six values packed MSB first as sign + magnitude of the given widths, CRC8 of the packed bytes.
    [Theory]
    [InlineData("RS485_A6", 9, 14, 10)]
    [InlineData("RS485_A10", 11, 17, 12)]
    [InlineData("RS485_A11", 11, 15, 14)]
    public void Rs485PackedFrame_DecodesSixSignedValues(string protocol, int byteCount, int forceBits, int torqueBits)
    {
        // Each value fits its field: for example 1000 and 2000 fit the 14-bit force fields, and 5
        // fits the 10-bit torque fields.
        int[] values = { 1000, -2000, 3, 100, -200, 5 };
        // The bit totals are 3 * 14 + 3 * 10 = 72 (9 bytes), and 3 * 17 + 3 * 12 = 87 or 3 * 15 +
        // 3 * 14 = 87 (11 bytes, with the last bit padding).
        var packed = new byte[byteCount];
        int bit = 0;
        for (int i = 0; i < 6; i++)
        {
            int width = i < 3 ? forceBits : torqueBits;
            // The top bit of the field marks a negative value: -2000 in 14 bits becomes 2000 |
            // 0x2000 = 10192.
            int v = Math.Abs(values[i]) | (values[i] < 0 ? 1 << (width - 1) : 0);
            for (int b = width - 1; b >= 0; b--, bit++)
            {
                // Bits are laid down most significant first and run on across byte boundaries;
                // stream bit 0 is 0x80 of byte 0.
                if ((v >> b & 1) != 0) packed[bit / 8] |= (byte)(0x80 >> bit % 8);
            }
        }
        // CRC8 covers only the packed bytes, not AA 55, and is appended as a single byte.
        byte[] frame = new byte[] { 0xAA, 0x55 }.Concat(packed).Append(CRC.MyCRC_GetCRC8(packed, (byte)packed.Length)).ToArray();

        // Decoded values come back as floats boxed in objects, hence the casts.
        Assert.Equal(values.Select(v => (object)(float)v), Decode(protocol, frame)[0].Data);
    }

    // RS485_Stream/ACK: 01 04 04, a float (LE), CRC-16/MODBUS of the first 7 bytes, low byte first.
    [Theory]
    [InlineData("RS485_Stream")]
    [InlineData("RS485_ACK")]
    public void Rs485FloatFrames_DecodeOneValueEach_BackToBack(string protocol)
    {
        byte[] Frame(float value)
        {
            // Each frame is nine bytes: 01 04 04, four float bytes, then two CRC bytes filled in
            // below.
            byte[] frame = new byte[] { 0x01, 0x04, 0x04 }.Concat(BitConverter.GetBytes(value)).Concat(new byte[2]).ToArray();
            // The CRC covers bytes 0 to 6 and leaves out the two empty CRC slots.
            ushort crc = CRC.GetCRC16(frame, 0, 7);
            frame[7] = (byte)crc;
            frame[8] = (byte)(crc >> 8);
            return frame;
        }
        // Two frames in one buffer check that the decoder resumes at the next frame boundary.
        var items = Decode(protocol, Frame(12.5f).Concat(Frame(-0.75f)).ToArray(), 2);

        Assert.Equal(new object[] { 12.5f }, items[0].Data);
        Assert.Equal(new object[] { -0.75f }, items[1].Data);
    }

    // M3612T1: AA 55, LEN (BE, 33), Type (UInt32 0), Reserved (UInt16 0), SensorID, PackageNo (BE),
    // FX..MZ (float LE), CRC-32/MPEG-2 (BE) of Reserved..MZ.
    [Fact]
    public void M3612T1Frame_DecodesForcesAndPackageNo()
    {
        // Reserved 00 00, SensorID 3 and PackageNo 01 02 start the CRC-covered body, which is 5 +
        // 24 = 29 bytes long.
        var body = new List<byte> { 0, 0, 3, 0x01, 0x02 };
        float[] forces = { 1.25f, -2.5f, 10f, 0.5f, -0.25f, 7f };
        foreach (float f in forces) body.AddRange(BitConverter.GetBytes(f));
        uint crc = CRC.GetCRC32(body.ToArray(), 0, (uint)body.Count);
        // LEN 00 21 (33) counts the four zero Type bytes plus the 29-byte body. The CRC follows,
        // high byte first.
        byte[] frame = new byte[] { 0xAA, 0x55, 0, 33, 0, 0, 0, 0 }.Concat(body)
            .Concat(new[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc }).ToArray();

        var item = Decode("M3612T1", frame)[0];
        Assert.Equal(forces.Select(f => (object)f), item.Data);
        // PackageNo is read big-endian, so 01 02 gives 258.
        Assert.Equal(0x0102, item.PackageNo);
    }
}
