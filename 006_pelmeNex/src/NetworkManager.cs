/*
 * Adapts the base network class to the calls DASModule makes. Each connect method builds a
 * "key=value;" settings string and passes it to OnRun, both stop methods call Stop, and
 * EnqueueData feeds externally obtained bytes into the same parsing path as received data.
 */
using System;

namespace pelmeNex
{
    /// <summary>
    /// 网络管理器：DASModule 的串口/网络连接，由 renroNo.NetworkManager 完成收发，
    /// 这里只补上 DASModule 用到的连接与数据注入方法
    /// </summary>
    public class NetworkManager : renroNo.NetworkManager
    {
        public NetworkManager(DASModule module)
        {
        }

        /// <summary>
        /// 把外部取得的数据（如CAN）当作收到的数据交给协议解析
        /// </summary>
        public bool EnqueueData(byte[] data)
        {
            return OnDatagramReceived("", data, true);
        }

        public bool OnRunSerialPort(string portName, int baudRate, string stopBit, int dataBit, string parity)
        {
            // For example, COM3 at 9600 baud gives a string starting
            // "commType=串口;portName=COM3;baudRate=9600;".
            return OnRun("commType=串口;portName=" + portName + ";baudRate=" + baudRate + ";stopBit=" + stopBit + ";dataBit=" + dataBit + ";parity=" + parity + ";");
        }

        public bool OnStopSerialPort()
        {
            return Stop();
        }

        /// <summary>
        /// 释放串口
        /// </summary>
        public bool OnClearSerialPort()
        {
            try
            {
                // The null check plus resetting to null lets this be called repeatedly without
                // disposing twice.
                if (mSerialPort != null)
                {
                    mSerialPort.Dispose();
                    mSerialPort = null;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Failures are logged and reported as false rather than rethrown.
                SaveErrorInfor(ex.Message);
                return false;
            }
        }

        public bool OnRunNetworkConnect(COMMTYPE commType, string remoteIP, int remotePort, string localIP, int localPort)
        {
            // Indexed by the enum's integer value, so this order must follow COMMTYPE's numbering;
            // values outside 0–5 throw IndexOutOfRangeException.
            string[] commTypeNames = { "", "串口", "TCP客户端", "TCP服务端", "UDP客户端", "UDP服务端" };
            return OnRun("commType=" + commTypeNames[(int)commType] + ";remoteIP=" + remoteIP + ";remotePort=" + remotePort + ";localIP=" + localIP + ";localPort=" + localPort + ";");
        }

        public bool OnStopNetworkConnect(COMMTYPE commType)
        {
            return Stop();
        }
    }
}
