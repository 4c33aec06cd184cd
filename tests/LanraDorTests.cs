/*
 * Builds a config with one stream protocol per type, loads it through ParamHelper and starts a
 * NetworkProtocolManager on one of them. One field is encoded with OnPacket, and the frame is fed
 * back through OnDatagramReceived and the parser, so the sensor callback should report that
 * field's value. A frame with a bad checksum or an over-long length must be dropped while a good
 * frame right after it still parses, so the parser has to find its way to the next frame.
 */
using lanraDor;
using sriConfiger;

public class LanraDorTests
{
    // One protocol of each type that NetworkProtocolManager offers, as stream protocols in part 004's XML format.
    static string F(string name, string type, string value, string unit = "")
        => $"<{name} Display=\"{name}\" Value=\"{value}\" Type=\"{type}\" Unit=\"{unit}\" />";
    /// <summary>
    /// extra carries the type's own attributes, such as PacketLen or PackageLengthMax.
    /// </summary>
    static string P(string name, string type, string extra, string fields)
        => $"<Protocol Name=\"{name}\"><ProtocolParams Type=\"{type}\" BufferModel=\"stream\"{extra}>{fields}</ProtocolParams></Protocol>";
    /// <summary>
    /// Field definitions shared by several protocols; values are written in hex.
    /// </summary>
    static readonly string Head = F("Head", "UInt16", "0x55AA"), Task = F("Task", "UInt32", "0x01020304"), Name = F("Name", "UInt16", "0x0506");
    /// <summary>
    /// The fixed Len values match the bytes after the length field, checksum included: HLC has 4 +
    /// 4 = 8, HLP 4 + 2 + 4 + 1 = 11, HLPC 4 + 2 + 4 + 4 = 14; DRA's PacketLen of 8 is its whole
    /// frame, 2 + 1 + 4 + 1.
    /// </summary>
    static readonly string Config = "<Configuration><Communication><Protocols>"
        + P("STR", "STRING", "", F("Head", "string", "$") + F("Text", "string", "", "N") + F("Tail", "string", "#"))
        + P("DRA", "HeadFixedLengthCRC32", " PacketLen=\"8\"", Head + F("Id", "byte", "1") + F("Fx", "float", "0", "N") + F("SUM", "byte", "0"))
        + P("HLC", "HeadLengthCRC32", "", Head + F("Len", "UInt16", "8") + F("Fx", "float", "0", "N") + F("CRC32", "UInt32", "0"))
        + P("HVLC", "HeadVarLengthCRC32", " PackageLengthMax=\"64\"", Head + F("Len", "UInt16", "0") + F("Id", "byte", "1") + F("Text", "string", "", "N") + F("ZLibCRC32", "UInt32", "0"))
        + P("HLP", "HeadLength", "", Head + F("Len", "UInt16", "11") + Task + Name + F("Fx", "float", "0", "N") + F("SUM", "byte", "0"))
        + P("HLPC", "HeadLengthProtocolCRC32", "", Head + F("Len", "UInt16", "14") + Task + Name + F("Fx", "float", "0", "N") + F("ZLibCRC32", "UInt32", "0"))
        + P("HVLPC", "HeadVarLengthProtocolCRC32", "", F("Head", "UInt32", "0x55AA55AA") + F("Len", "UInt16", "0") + Task + F("Ver", "UInt16", "1") + F("Text", "string", "", "N") + F("CRC32", "UInt32", "0"))
        + "</Protocols></Communication></Configuration>";

    /// <summary>
    /// The config file is deleted once OnRun returns, so loading and starting must have read all
    /// they need by then.
    /// </summary>
    static NetworkProtocolManager Run(string protocol)
    {
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".Config");
        File.WriteAllText(file, Config);
        var param = new ParamHelper();
        Assert.True(param.OnLoadConfig(file));
        var manager = new NetworkProtocolManager();
        Assert.True(manager.OnRun(protocol, param, false));
        File.Delete(file);
        return manager;
    }

    static byte[] Packet(NetworkProtocolManager manager, string field, object value)
    {
        // One-element lists set just this field; OnPacket hands back the encoded frame.
        Assert.True(manager.OnPacket(new() { field }, new() { field }, new() { value }, out byte[] frame));
        return frame;
    }

    // Feeds the bytes as one stream chunk and runs the parser as its thread would.
    static List<(string, string, string, double)> Parse(NetworkProtocolManager manager, byte[] data)
    {
        var got = new List<(string, string, string, double)>();
        manager.SensorDataReceived = (sensor, name, unit, time, value) => { got.Add((sensor, name, unit, value)); return true; };
        // The whole input arrives as one chunk from "client"; the parser then runs several passes,
        // so a bad frame followed by a good one gets fully worked through.
        Assert.True(manager.OnDatagramReceived("client", data, true));
        for (int i = 0; i < 4; i++)
            manager.GetParser().OnParse();
        return got;
    }

    [Theory]
    [InlineData("STR", "Text", "1.5")]
    [InlineData("DRA", "Fx", 1.5f)]
    [InlineData("HLC", "Fx", 1.5f)]
    [InlineData("HVLC", "Text", "1.5")]
    [InlineData("HLP", "Fx", 1.5f)]
    [InlineData("HLPC", "Fx", 1.5f)]
    [InlineData("HVLPC", "Text", "1.5")]
    public void EachProtocolType_EncodesAFrameThatParsesBackIntoFieldValues(string protocol, string field, object value)
    {
        NetworkProtocolManager manager = Run(protocol);
        byte[] frame = Packet(manager, field, value);
        // The unit "N" comes from the config, and the value reads back as 1.5 whether it was sent
        // as a float or as text.
        Assert.Equal((protocol, field, "N", 1.5), Assert.Single(Parse(manager, frame)));
    }

    [Theory]
    [InlineData("HLC", "Fx", 1.5f, -1)]      // CRC32
    [InlineData("HVLC", "Text", "1.5", -1)]  // ZLibCRC32
    [InlineData("DRA", "Fx", 1.5f, -1)]      // SUM
    [InlineData("HVLC", "Text", "1.5", 3)]   // length field beyond PackageLengthMax
    public void FrameWithBadChecksumOrLength_IsRefusedAndTheNextOneParsed(string protocol, string field, object value, int corrupt)
    {
        NetworkProtocolManager manager = Run(protocol);
        byte[] good = Packet(manager, field, value);
        byte[] bad = (byte[])good.Clone();
        // -1 flips seven bits of the last byte, the checksum; index 3 lies in the two-byte Len
        // field after the two-byte head, and flipping it there pushes the length past
        // PackageLengthMax of 64.
        bad[corrupt < 0 ? bad.Length + corrupt : corrupt] ^= 0x7F;
        // Only the good frame after the bad one may produce a value.
        Assert.Single(Parse(manager, bad.Concat(good).ToArray()));
    }
}
