/*
 * Holds at most one SerialPort at a time. Open replaces any earlier port, Write sends raw bytes,
 * and incoming bytes are decoded as UTF-8 and passed to NewDataReceived subscribers. Close unhooks
 * the handler before closing and disposing the port, and does nothing when no port is held.
 */
using System.IO.Ports;
using System.Text;

namespace Wpf.Ui.Demo.Simple.Common
{
    /// <summary>
    /// 串口收发：打开指定串口（115200,8,N,1），收到的数据以文本形式通过 NewDataReceived 送出。
    /// </summary>
    public class SerialPortsManage
    {
        private SerialPort mSerialPort;

        public event EventHandler<string> NewDataReceived;

        public bool Open(string portName, int baudRate = 115200)
        {
            try
            {
                Close();
                mSerialPort = new SerialPort(portName, baudRate, Parity.None, 8, StopBits.One);
                mSerialPort.Encoding = Encoding.UTF8;
                mSerialPort.DataReceived += OnDataReceived;
                mSerialPort.Open();
                return true;
            }
            catch
            {
                // If construction or Open throws, the field is cleared and false is returned.
                mSerialPort = null;
                return false;
            }
        }

        public void Close()
        {
            if (mSerialPort != null)
            {
                mSerialPort.DataReceived -= OnDataReceived;
                if (mSerialPort.IsOpen)
                {
                    mSerialPort.Close();
                }
                mSerialPort.Dispose();
                mSerialPort = null;
            }
        }

        public bool Write(byte[] data)
        {
            try
            {
                // Returns false instead of throwing when no port is open or the write fails.
                if (mSerialPort == null || !mSerialPort.IsOpen)
                {
                    return false;
                }
                mSerialPort.Write(data, 0, data.Length);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// SerialPort raises this on its own worker thread, not the UI thread, so NewDataReceived
        /// handlers must marshal UI work themselves. Each call reads whatever bytes are buffered at
        /// that moment.
        /// </summary>
        private void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort port = (SerialPort)sender;
            byte[] buffer = new byte[port.BytesToRead];
            int count = port.Read(buffer, 0, buffer.Length);
            NewDataReceived?.Invoke(this, Encoding.UTF8.GetString(buffer, 0, count));
        }
    }
}
