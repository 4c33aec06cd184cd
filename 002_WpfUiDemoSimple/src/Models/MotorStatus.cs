using Wpf.Ui.Demo.Simple.Common;

namespace Wpf.Ui.Demo.Simple.Models
{
    public enum MotorStatus
    {
        Unknown = -1,  // 未知状态
        NotReadyToSwitchOn = 0,  // 主电源分离,状态机初始化
        SwitchOnDisabled = 1,  // 启动禁止
        ReadyToSwitchOn = 2,  // 就绪
        SwitchedOn = 3,  // 开启
        OperationEnabled = 4,  // 操作启动
        QuickStopActive = 5, // 快速停止激活
        FaultReactionActive = 6,  // 故障和故障激活
        Fault = 7  // 故障
    }
}
