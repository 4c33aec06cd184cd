/*
 * Writes a small XML config, edits it with XMLHelper and reads it back with ParamHelper, so both
 * classes are checked against the same file. Paths are '/'-joined element names below the root
 * element.
 */
using sriConfiger;

public class SriConfigerTests
{
    [Fact]
    public void XmlHelperEditsAndSaves_ParamHelperReadsByPath()
    {
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".Config");
        // The comments inside Protocols and ProtocolParams check that comment nodes are skipped.
        // Protocols counts 2 children, and index 1 under ProtocolParams is Size, not the comment.
        File.WriteAllText(file, "<Configuration><Communication><Protocols><!-- protocols -->"
            + "<Protocol Name=\"Default\" IsEnable=\"1\"><ProtocolParams Type=\"HeadLength\"><!-- fields --><Head Length=\"2\" /><Size Length=\"x\" /></ProtocolParams></Protocol>"
            + "<Protocol Name=\"AT\" IsEnable=\"0\" />"
            + "</Protocols></Communication></Configuration>");

        var xml = new XMLHelper();
        Assert.True(xml.LoadConfig(file));
        Assert.True(xml.IsHasNode("Communication/Protocols/AT"));
        Assert.True(xml.SetAttribute("Communication/Protocols/AT", "IsEnable", "1"));
        // SetNode creates the Interface element, which the file lacks.
        Assert.NotNull(xml.SetNode("Communication/Interface"));
        Assert.True(xml.SetAttribute("Communication/Interface", "Type", "TCP"));
        // ParamHelper loads the file from disk, so the edits count only once SaveToFile has
        // written them.
        Assert.True(xml.SaveToFile());

        var param = new ParamHelper();
        Assert.True(param.OnLoadConfig(file));
        Assert.True(param.GetParam("Communication/Interface", "Type", out string type));
        Assert.Equal("TCP", type);
        Assert.False(param.GetParam("Communication/Interface", "Missing", out _));
        Assert.True(param.GetParamSubCount("Communication/Protocols", out int count));
        Assert.Equal(2, count);
        // Index 1 is AT, whose IsEnable was set to 1 above.
        Assert.True(param.GetParamSubParam("Communication/Protocols", 1, "IsEnable", out string enabled));
        Assert.Equal("1", enabled);
        Assert.True(param.GetParamSubName("Communication/Protocols/Default/ProtocolParams", 0, out string field));
        Assert.Equal("Head", field);
        Assert.True(param.GetParamSubName("Communication/Protocols/Default/ProtocolParams", 1, out field));
        Assert.Equal("Size", field);
        Assert.True(param.GetParamAsInt("Communication/Protocols/Default/ProtocolParams/Head", "Length", out int len));
        Assert.Equal(2, len);
        // A Length of "x" is not an integer, so the call fails.
        Assert.False(param.GetParamAsInt("Communication/Protocols/Default/ProtocolParams/Size", "Length", out _));
        File.Delete(file);
    }
}
