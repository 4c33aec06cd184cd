/*
 * Checks the two pieces the plug-in auto test rests on. One is loading the model DLL into
 * PluginLoadContext and reading its plan through late binding. The other is the Modbus TCP relay
 * board driven by TcpClientControl. A loopback listener answers the relay requests with
 * ServeRelayRequest, so the test can compare the exact PDUs sent.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Loader;
using Wpf.Ui.Demo.Simple.Common;

public class TestValidationTests
{
    // The auto test loads Dll\<Model>.dll beside the program through PluginLoadContext and reads its plan
    // late-bound, as TestValidationViewModel.OnDllAutoTestThreadFunction does.
    [Fact]
    public void ModelPlugin_LoadsInItsOwnContextAndItsPlanMapsOntoTheProgramsTasks()
    {
        string modelDllPath = AppDomain.CurrentDomain.BaseDirectory + "Dll\\ModelDll.dll";
        Directory.CreateDirectory(Path.GetDirectoryName(modelDllPath));
        // The referenced ModelDll assembly is copied to the path the program loads from.
        File.Copy(typeof(ModelDll.ExecuteTest).Assembly.Location, modelDllPath, true);

        var loadContext = new PluginLoadContext(modelDllPath);
        Assembly dllAssembly = loadContext.LoadFromAssemblyPath(modelDllPath);
        // The assembly belongs to the plug-in's own context, not the default one, which Unload at
        // the end relies on.
        Assert.Same(loadContext, AssemblyLoadContext.GetLoadContext(dllAssembly));
        dynamic executeTest = Activator.CreateInstance(dllAssembly.GetType("ModelDll.ExecuteTest"));
        executeTest.Init();
        Assert.Equal(6, (int)executeTest.GetChannelCount());
        Assert.False((bool)executeTest.GetIsUseCylinder());
        List<string> listParams;
        executeTest.GetCommunicateConfig(out listParams);
        Assert.Equal("SerialPort", listParams[0].Split(',', StringSplitOptions.RemoveEmptyEntries)[0]);

        Type pluginTaskType = dllAssembly.GetType("ModelDll.TaskType");
        var tasks = new List<TaskType>();
        while (true)
        {
            int index;
            string testPath;
            // GetTask gives one task per call until it returns a negative index.
            executeTest.GetTask(out index, out testPath);
            if (index < 0) break;
            // The plug-in's TaskType and the program's TaskType must name each index the same.
            Assert.Equal(Enum.GetName(pluginTaskType, index), ((TaskType)index).ToString());
            tasks.Add((TaskType)index);
        }
        Assert.Equal(new[] { TaskType.ReadSn, TaskType.Zero, TaskType.Noise, TaskType.Communication }, tasks);
        loadContext.Unload();
    }

    // Answers one Modbus TCP request as the relay board does (05 echoed, 0F with its first five bytes) and returns its PDU.
    static byte[] ServeRelayRequest(NetworkStream stream)
    {
        var header = new byte[7];
        stream.ReadExactly(header);
        // The 7-byte MBAP header's bytes 4 and 5 give the length of the unit id plus the PDU,
        // hence the -1.
        var pdu = new byte[(header[4] << 8 | header[5]) - 1];
        stream.ReadExactly(pdu);
        // A 0F reply echoes the function code, start address and quantity: the first five PDU
        // bytes.
        byte[] reply = pdu[0] == 0x0F ? pdu[..5] : pdu;
        // Only the low length byte is rewritten, which holds for replies shorter than 255 bytes.
        header[5] = (byte)(reply.Length + 1);
        stream.Write(header.Concat(reply).ToArray());
        return pdu;
    }

    // The plug-in auto test switches coils 32-63 on one by one and clears the board after the test.
    [Fact]
    public async Task RelayBoard_SetStateSwitchesOneCoil_ClearStatusSwitchesAll64Off()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var board = Task.Run(() =>
        {
            using TcpClient client = listener.AcceptTcpClient();
            return (ServeRelayRequest(client.GetStream()), ServeRelayRequest(client.GetStream()));
        });
        var relay = new TcpClientControl();
        Assert.True(relay.OnRunTCPClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, "", 0));
        Assert.True(relay.SetState(63, 1));
        Assert.True(relay.ClearStatus());
        var (set, clear) = await board;
        // Coil 63 is switched on with function 05 and the value FF 00.
        Assert.Equal(new byte[] { 0x05, 0, 63, 0xFF, 0 }, set);
        // Function 0F from address 0 covers 64 coils, with 8 bytes of zero bits.
        Assert.Equal(new byte[] { 0x0F, 0, 0, 0, 64, 8, 0, 0, 0, 0, 0, 0, 0, 0 }, clear);
        relay.OnStopTCPClient();
        listener.Stop();
    }
}
