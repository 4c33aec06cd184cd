using System.Runtime.CompilerServices;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.ViewModels;

public class PagesTests
{
    // The view models take MainWindow's ini helper (a WPF window's static) in their constructors, so
    // they are built here without running it and get a helper on a config.ini of their own.
    static T OnIni<T>(string iniPath)
    {
        var vm = (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
        typeof(T).GetField("mIniParserHelper").SetValue(vm, new IniParserHelper(iniPath));
        return vm;
    }

    static string NewIniPath() => Path.Combine(Path.GetTempPath(), "pages-" + Guid.NewGuid() + ".ini");

    // "485 Multiple": Config485Dialog shows Init's values, OK saves them, the next start reads them.
    [Fact]
    public void Multiples485_SaveToTheIniUnlessOneIsZero()
    {
        string ini = NewIniPath();
        Config485ViewModel.G_485Multiple = new Dictionary<string, double>();
        var vm = OnIni<Config485ViewModel>(ini);
        vm.ReadIniFile();
        vm.Init();
        Assert.Equal(10, vm.FXMultiple);
        vm.FZMultiple = 0;
        Assert.False(vm.SaveData());
        vm.FZMultiple = 20;
        vm.MZMultiple = 4;
        Assert.True(vm.SaveData());

        Config485ViewModel.G_485Multiple = new Dictionary<string, double>();
        var next = OnIni<Config485ViewModel>(ini);
        next.ReadIniFile();
        next.Init();
        Assert.Equal(new double[] { 10, 10, 20, 10, 10, 4 },
            new[] { next.FXMultiple, next.FYMultiple, next.FZMultiple, next.MXMultiple, next.MYMultiple, next.MZMultiple });
    }

    // "System Settings": the real-time curve duration is kept only from 1 to 60.
    [Fact]
    public void CurveDuration_SavesToTheIniOnlyFromOneToSixty()
    {
        string ini = NewIniPath();
        var vm = OnIni<SystemSettingsViewModel>(ini);
        vm.ReadIniFile();
        vm.Init();
        Assert.Equal(3, vm.Realtimecurvedisplayduration);
        vm.Realtimecurvedisplayduration = 61;
        Assert.False(vm.SaveData());
        vm.Realtimecurvedisplayduration = 0;
        Assert.False(vm.SaveData());
        vm.Realtimecurvedisplayduration = 60;
        Assert.True(vm.SaveData());

        var next = OnIni<SystemSettingsViewModel>(ini);
        next.ReadIniFile();
        next.Init();
        Assert.Equal(60, next.Realtimecurvedisplayduration);
    }

    // Matrix management: after a read, the query for the device is made from the stored reply's name.
    [Fact]
    public void MatrixReply_GivesTheNameOfItsQueryCommand()
    {
        var vm = (MatrixManagementViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MatrixManagementViewModel));
        Assert.Equal("DCPM", vm.ExtractCommand("ACK+DCPM=(1.0,2.0)"));
        Assert.Null(vm.ExtractCommand("ACK+=1"));
        Assert.Null(vm.ExtractCommand("DCPM=1"));
        Assert.Null(vm.ExtractCommand("ACK+DCPM"));
    }

    // Algorithm calc: the six DynAdjZero6 series are exported by index, six decimals, no trailing comma.
    [Fact]
    public void AlgorithmResults_ExportAsCsv()
    {
        var vm = (AlgorithmCalcViewModel)RuntimeHelpers.GetUninitializedObject(typeof(AlgorithmCalcViewModel));
        vm.mIndex = new List<double> { 0, 1 };
        vm.mCalcData = Enumerable.Range(1, 6).Select(j => new List<double> { j, -j / 4.0 }).ToList();
        string csv = Path.Combine(Path.GetTempPath(), "pages-" + Guid.NewGuid() + ".csv");
        vm.OnExportValueThreadFunction(csv);
        Assert.Equal(new[]
        {
            "Index,DAZFDT1,DAZFDT2,DAZFDT3,DAZDLT1,DAZDLT2,DAZDLT3",
            "0,1.000000,2.000000,3.000000,4.000000,5.000000,6.000000",
            "1,-0.250000,-0.500000,-0.750000,-1.000000,-1.250000,-1.500000",
        }, File.ReadAllLines(csv));
    }
}
