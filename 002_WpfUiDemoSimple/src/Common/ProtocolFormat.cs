/*
 * Shared definitions for device communication: enums naming link types and acquisition tasks, and
 * records for force/torque and motor readings. ForceTorqueData and MotorInfoData use sequential
 * layout with 1-byte packing, so their fields sit back to back with no padding and suit a
 * byte-for-byte copy of a frame. ForceTorqueDataFloat has default layout and holds float values.
 */
using System;
using System.Runtime.InteropServices;

namespace Wpf.Ui.Demo.Simple.Common
{
    public enum CommunicateType
    {
        SerialPort,//扩展串口-485
        Ethernet,
        Ethercat,
        Can,//扩展CAN1
        CanFD//扩展CAN2
    }

    public enum TaskType
    {
        Zero,//采集零点数据
        Noise,//噪声数据/
        KeepLoad,//采集额定
        Intensify,//采集增强
        Direction,//采集方向
        ReadSn,//读取设备信息
        Temperature,//温度采集
        Communication,//通讯设备
    }

    /// <summary>
    /// Packed size is 2 + 6 × 4 + 2 × 2 = 30 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ForceTorqueData
    {
        public UInt16 DataNo;//帧号
        public UInt32 Fx, Fy, Fz, Mx, My, Mz;//六维力传感器数据
        public UInt16 SlaveId, Status;//从站Id 从站连接状态 0为正常
    }

    public struct ForceTorqueDataFloat
    {
        public UInt16 DataNo;//帧号
        public float Fx, Fy, Fz, Mx, My, Mz;//六维力传感器数据
        public UInt16 SlaveId, Status;//从站Id 从站连接状态 0为正常

    }

    /// <summary>
    /// Packed size is 2 + 2 + 4 + 2 + 4 + 4 + 4 + 2 + 2 = 26 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MotorInfoData
    {
        public UInt16 ErrorCode;
        public UInt16 Statusword;
        public Int32 PositionActualValue;
        public UInt16 Touchprobestatus;
        public Int32 Touchprobepos1posValue;
        public Int32 Touchprobepos2posValue;
        public UInt32 Digitalinputs;

        public UInt16 SlaveId, Status;//从站Id 从站连接状态 0为正常
    }
}
