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
        File.Copy(typeof(ModelDll.ExecuteTest).Assembly.Location, modelDllPath, true);

        var loadContext = new PluginLoadContext(modelDllPath);
        Assembly dllAssembly = loadContext.LoadFromAssemblyPath(modelDllPath);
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
            executeTest.GetTask(out index, out testPath);
            if (index < 0) break;
            Assert.Equal(Enum.GetName(pluginTaskType, index), ((TaskType)index).ToString());
            tasks.Add((TaskType)index);
        }
        Assert.Equal(new[] { TaskType.ReadSn, TaskType.Zero, TaskType.Noise, TaskType.Communication }, tasks);
        loadContext.Unload();
    }
}
