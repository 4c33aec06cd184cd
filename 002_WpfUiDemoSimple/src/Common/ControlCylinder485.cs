/*
 * Switches outputs and reads inputs of a Modbus RTU device on a serial port (38400 baud, 8 data
 * bits, no parity, one stop bit, slave 1). Start opens the port and starts a background thread
 * that appends received bytes to mDataList under a lock. SetOutState and ReadInState each clear
 * that buffer, send one 8-byte request with a CRC, poll the buffer every 10 ms for up to 2 s and
 * check the reply. ResetCylinder and SetCylinder build on those two methods. Start must succeed
 * first, or every request returns false.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace Wpf.Ui.Demo.Simple.Common
{
    public class ControlCylinder485
    {
        private SerialPort mSerialPort;        ////SerialPort
        private bool mRunFlag;                 //开启标志
        /// <summary>
        /// Shared by the reader thread, which appends to it, and the request methods, which clear
        /// and copy it. Each change locks the list itself.
        /// </summary>
        private List<byte> mDataList;                 //收到的数据数组

        public ControlCylinder485()
        {
            mDataList = new List<byte>();
            mRunFlag = false;
        }

        public bool Start(string com)
        { 
            // A running instance is stopped first, and the 10 ms pause lets the old reader thread
            // see the cleared flag and exit.
            if (mRunFlag == true)
            {
                Stop();
                System.Threading.Thread.Sleep(10);
            }

            if (mSerialPort == null)
            {
                mSerialPort = new SerialPort();
            }

            mSerialPort.PortName = com;
            mSerialPort.BaudRate = 38400;
            mSerialPort.StopBits = StopBits.One;
            mSerialPort.DataBits = 8;
            mSerialPort.Parity = Parity.None;

            try
            {
                // If Open throws, for example on a busy or unknown port, the exception is
                // swallowed, no thread starts and Start returns false.
                mSerialPort.Open();
                mRunFlag = true;
                System.Threading.Thread SerialPortReceryThread = new System.Threading.Thread(OnSerialPortDataReceivedThreadFunction);
                SerialPortReceryThread.IsBackground = true;          //设置线程为后台运行
                SerialPortReceryThread.Start();   //启动线

                return true;
            }
            catch (Exception ex)
            {

            }
            return false;
        }

        public void Stop()
        {
            if (mRunFlag == true)
            {
                try
                {
                    // Clearing the flag first and then pausing 10 ms gives the reader loop time to
                    // exit before the port closes.
                    mRunFlag = false;
                    System.Threading.Thread.Sleep(10);
                    mSerialPort.Close();
                }
                catch (Exception ex)
                {

                }
            }

            // The port object is dropped in every case, so the next Start builds a fresh
            // SerialPort.
            mSerialPort = null;
        }

        /// <summary>
        /// Writes 0 to register 0, then polls input register 0 every 50 ms until it reads 1. The
        /// wait gives up after 30 s, or on the fourth failed read, whether or not the failures are
        /// consecutive. Each read can take up to 2 s, so four failures take about 8 s.
        /// </summary>
        public bool ResetCylinder()
        {
            if (SetOutState(0, 0))
            {
                DateTime tb = DateTime.Now;
                int failedCount = 0;
                while (true)
                {
                    if ((DateTime.Now - tb).TotalMilliseconds > 30 * 1000)
                    {
                        break;
                    }

                    if (ReadInState(0, out bool state))
                    {
                        if (state)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        failedCount++;
                        // failedCount counts reads that got no valid reply. A reading of false
                        // does not count; it just repeats the poll after 50 ms.
                        if (failedCount > 3)
                        {
                            break;
                        }
                    }

                    System.Threading.Thread.Sleep(50);
                }
            }

            return false;
        }

        /// <summary>
        /// Follows the same pattern as ResetCylinder, but writes 1 to register 0 and waits for
        /// input register 1 to read 1.
        /// </summary>
        public bool SetCylinder()
        {
            if (SetOutState(0, 1))
            {
                DateTime tb = DateTime.Now;
                int failedCount = 0;
                while (true)
                {
                    if ((DateTime.Now - tb).TotalMilliseconds > 30 * 1000)
                    {
                        break;
                    }

                    if (ReadInState(1, out bool state))
                    {
                        if (state)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        failedCount++;
                        if (failedCount > 3)
                        {
                            break;
                        }
                    }

                    System.Threading.Thread.Sleep(50);
                }
            }

            return false;
        }

        /// <summary>
        /// Sends a Modbus write single register request (function 0x06) that gives register addr
        /// the value state, with both high bytes 0. Returns true only when a reply arrives within 2
        /// s and matches the request's slave, function, CRC, register low byte and value low byte.
        /// </summary>
        public bool SetOutState(byte addr,byte state)
        {
            lock (mDataList) { mDataList.Clear(); }

            byte addr1 = 0x01;
            byte cmd = 0x06;
            byte regAddrH = 0x00;
            byte regAddrL = addr;
            byte dataH = 0x00;
            byte dataL = state;

            byte[] sendBytes = new byte[8];
            sendBytes[0] = addr1;
            sendBytes[1] = cmd;
            sendBytes[2] = regAddrH;
            sendBytes[3] = regAddrL;
            sendBytes[4] = dataH;
            sendBytes[5] = dataL;

            ushort crc = CalculateCrc16Modbus(sendBytes, 0, 6);//add CRC

            // The CRC goes low byte first: a CRC of 0x1234 puts 0x34 in byte 6 and 0x12 in byte 7.
            sendBytes[6] = (byte)(crc & 0xff);
            sendBytes[7] = (byte)((crc & 0xff00) >> 8);

            try
            {
                // mSerialPort is null if Start never succeeded or the reader thread dropped the
                // port. The resulting exception is caught and the method returns false.
                mSerialPort.Write(sendBytes, 0, sendBytes.Length);
            }
            catch (Exception ex)
            {
                return false;
            }

            DateTime timeBegin = DateTime.Now;
            while (true)
            {
                if ((DateTime.Now - timeBegin).TotalMilliseconds > 2 * 1000)
                {
                    break;
                }

                // The first 8 bytes are judged once. Any mismatch ends the wait without waiting
                // for more data.
                if (mDataList.Count >= 8)
                {
                    byte[] readBytes;
                    lock (mDataList) { readBytes = mDataList.ToArray(); }
                    if (readBytes[0] != sendBytes[0] ||
                        readBytes[1] != sendBytes[1])
                    {
                        break;
                    }
                    ushort readCrc = CalculateCrc16Modbus(readBytes, 0, 6);//add CRC
                    byte readCrcL = (byte)(readCrc & 0xff);
                    byte readCrcH = (byte)((readCrc & 0xff00) >> 8);

                    if (readCrcL != readBytes[6] ||
                        readCrcH != readBytes[7])
                    {
                        break;
                    }
                    if (readBytes[3]==sendBytes[3] &&
                        sendBytes[5] == readBytes[5])
                    {
                        return true;
                    }
                    break;
                }

                System.Threading.Thread.Sleep(10);
            }

            return false;
        }

        /// <summary>
        /// 读取传感器状态
        /// </summary>
        /// <param name="triggerFlag"></param>
        /// <returns></returns>
        public bool ReadInState(byte addr,out bool triggerFlag)
        {
            // triggerFlag stays false on every failure path, so read it only when the method
            // returns true.
            triggerFlag = false;
            lock (mDataList) { mDataList.Clear(); }

            byte addr1 = 0x01;
            // Function 0x04 reads one input register at addr. The expected reply is 7 bytes: slave
            // 1, function 4, a byte count, the value high and low bytes, then CRC low and high.
            byte cmd = 0x04;
            byte regAddrH = 0x00;
            byte regAddrL = addr;
            byte numH = 0x00;
            byte numL = 0x01;

            byte[] sendBytes = new byte[8];
            sendBytes[0] = addr1;
            sendBytes[1] = cmd;
            sendBytes[2] = regAddrH;
            sendBytes[3] = regAddrL;
            sendBytes[4] = numH;
            sendBytes[5] = numL;

            ushort crc = CalculateCrc16Modbus(sendBytes, 0, 6);//add CRC

            sendBytes[6] = (byte)(crc & 0xff);
            sendBytes[7] = (byte)((crc & 0xff00) >> 8);

            try
            {
                mSerialPort.Write(sendBytes, 0, sendBytes.Length);
            }
            catch(Exception ex)
            {
                return false;
            }

            DateTime timeBegin = DateTime.Now;
            while (true)
            {
                if ((DateTime.Now - timeBegin).TotalMilliseconds > 2 * 1000)
                {
                    break;
                }

                if (mDataList.Count >= 7)
                {
                    byte[] readBytes;
                    lock (mDataList) { readBytes = mDataList.ToArray(); }
                    if(readBytes[0] !=0x01 || 
                        readBytes[1] != 0x04)
                    {
                        break;
                    }
                    // The CRC covers reply bytes 0 to 4 and is checked against bytes 5 and 6.
                    ushort readCrc = CalculateCrc16Modbus(readBytes, 0, 5);//add CRC
                    byte readCrcL = (byte)(readCrc & 0xff);
                    byte readCrcH = (byte)((readCrc & 0xff00) >> 8);

                    if (readCrcL != readBytes[5] ||
                        readCrcH != readBytes[6])
                    {
                        break;
                    }
                    //1为档到了
                    if(readBytes[4] == 1)
                    {
                        // Only the low byte of the value is tested. Exactly 1 sets triggerFlag,
                        // and any other value, such as 0 or 2, leaves it false.
                        triggerFlag = true;
                    }
                    else
                    {
                        triggerFlag = false;
                    }
                    return true;
                }

                System.Threading.Thread.Sleep(10);
            }

            return false;
        }

        /// <summary>
        /// Runs until mRunFlag is cleared, polling every 1 ms and copying all waiting bytes into
        /// mDataList in one locked block.
        /// </summary>
        private void OnSerialPortDataReceivedThreadFunction()
        {
            while (mRunFlag == true)
            {
                try
                {
                    if (mSerialPort == null ||
                        mSerialPort.IsOpen == false)
                    {
                        System.Threading.Thread.Sleep(1);
                        continue;
                    }

                    if (mSerialPort.BytesToRead <= 0)
                    {
                        System.Threading.Thread.Sleep(1);
                        continue;
                    }

                    byte[] readBuffer = new byte[mSerialPort.BytesToRead];
                    mSerialPort.Read(readBuffer, 0, readBuffer.Length);

                    lock (mDataList)
                    {
                        foreach (byte data in readBuffer)
                        {
                            mDataList.Add(data);
                        }
                    }
                }
                catch (Exception)
                {
                    // On any error the port is closed and set to null. The loop then idles until
                    // Stop, and requests fail because there is no port to write to.
                    System.Threading.Thread.Sleep(1);
                    try { mSerialPort?.Close(); } catch (Exception) { }
                    mSerialPort = null;
                }
            }
        }

        /// <summary>
        /// 计算CRC校验
        /// </summary>
        /// <param name="bytes">数据</param>
        /// <param name="beginIndex">开始位置</param>
        /// <param name="len">长度</param>
        /// <returns></returns>
        public ushort CalculateCrc16Modbus(byte[] bytes, uint beginIndex, uint len)
        {
            // Computes the standard CRC-16/MODBUS: start at 0xFFFF, XOR each byte into the low
            // bits, then shift right eight times, XORing with 0xA001 whenever a 1 bit falls out. A
            // null array or a range past the end returns 0 instead of throwing.
            if (bytes == null)
                return 0;
            if (beginIndex + len > bytes.Length)
                return 0;

            ushort crc = 0xFFFF;
            for (uint i = beginIndex; i < beginIndex + len; i++)
            {
                crc = (ushort)(crc ^ bytes[i]);
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 1) != 0)
                        crc = (ushort)((crc >> 1) ^ 0xA001);
                    else
                        crc = (ushort)(crc >> 1);
                }
            }

            return crc;
        }
    }
}
