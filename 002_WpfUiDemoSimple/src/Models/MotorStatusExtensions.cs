namespace Wpf.Ui.Demo.Simple.Models
{
    public static class MotorStatusExtensions
    {
        public static MotorStatus GetStatus(this ushort statusWord)
        {
            ushort maskedValue = (ushort)(statusWord & 0x006F);

            return maskedValue switch
            {
                0x0000 => MotorStatus.NotReadyToSwitchOn,     // Not ready to ON
                0x0020 => MotorStatus.SwitchOnDisabled,       // Switch ON disabled
                0x0021 => MotorStatus.ReadyToSwitchOn,        // Ready to ON
                0x0023 => MotorStatus.SwitchedOn,             // Switched on
                0x0027 => MotorStatus.OperationEnabled,       // Operation enabled
                0x0007 => MotorStatus.QuickStopActive,        // Quick stop active
                0x000F => MotorStatus.FaultReactionActive,    // Fault reaction active
                0x0008 => MotorStatus.Fault,                  // Fault
                _ => MotorStatus.Unknown                      // Unknown status
            };
        }
    }
}
