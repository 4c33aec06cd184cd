/*
 * ExecuteTest's plan after Init: GetTask hands out its tasks in order, each with a comma-separated
 * parameter string, and signals the end with a negative index; the plan also reports six channels
 * and a list of communication settings with the serial ports first.
 */
using ModelDll;

public class ModelDllTests
{
    [Fact]
    public void ExecuteTest_HandsOutItsPlanInOrderThenEnds()
    {
        var plan = new ExecuteTest();
        plan.Init();
        var tasks = new List<(int, string)>();
        while (true)
        {
            plan.GetTask(out int index, out string param);
            if (index < 0) break;
            tasks.Add((index, param));
        }
        Assert.Equal(new[] { ((int)TaskType.ReadSn, ""), ((int)TaskType.Zero, "20,900,1,3,3,10"),
            ((int)TaskType.Noise, "200,3,1"), ((int)TaskType.Communication, "2000,3,1,3,3,10") }, tasks);
        Assert.Equal(6, plan.GetChannelCount());
        plan.GetCommunicateConfig(out List<string> config);
        Assert.Equal("SerialPort,Default,115200,None,8,1", config[0]);
        Assert.StartsWith("SerialPort,RS485_A10,460800", config[1]);
    }
}
