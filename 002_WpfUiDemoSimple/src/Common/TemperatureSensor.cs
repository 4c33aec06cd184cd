/*
 * Polls a serial temperature sensor and keeps its latest reading. Start opens the port at 9600
 * baud, 8 data bits, no parity and one stop bit, then launches two background threads and a 150 ms
 * timer. The timer writes a fixed request, the reader thread collects 7-byte replies into
 * mDataItemQueue, and the worker thread dequeues them into ProcessData, which updates temperature.
 * runFlag and mConnectFlag are shared by all three, and Stop uses them to wind the threads down.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Timers;

namespace Wpf.Ui.Demo.Simple.Common
{
    public class TemperatureSensor
    {
        private SerialPort mSerialPort;
        private Boolean mConnectFlag;
        /// <summary>
        /// Hands 7-byte frames from the reader thread to the worker thread without explicit
        /// locking.
        /// </summary>
        private System.Collections.Concurrent.ConcurrentQueue<Byte[]> mDataItemQueue;
        private System.Timers.Timer _timer;
        private Boolean runFlag = true;
        public TemperatureSensor()
        {
            mConnectFlag = false;
            mDataItemQueue = new System.Collections.Concurrent.ConcurrentQueue<Byte[]>();
        }
        /// <summary>
        /// Drains the queue until runFlag is cleared, sleeping 1 ms whenever nothing is available
        /// so the loop does not spin.
        /// </summary>
        private void OnDataThreadFunction()
        {
            while (runFlag)
            {
                if (mDataItemQueue.IsEmpty == false)
                {
                    Byte[] data;
                    if (mDataItemQueue.TryDequeue(out data))
                    {
                        ProcessData(data);

                    }
                    else
                    {
                        Thread.Sleep(1);
                    }


                }
                else
                {
                    Thread.Sleep(1);
                }
            }
        }

        double temperature;

        /// <summary>
        /// Set on the first accepted frame and not cleared by Stop, so it shows whether
        /// GetTemperatureData has a real reading.
        /// </summary>
        public Boolean mHasData=false;
        /// <summary>
        /// Accepts only 7-byte frames whose first two bytes are 0x01 and 0x04; bytes 3 and 4 form a
        /// signed big-endian value in tenths of a degree. For example 0x00 0xFA gives 250 and 25.0,
        /// and 0xFF 0x9C gives -100 and -10.0; other frames are dropped.
        /// </summary>
        private void ProcessData(byte[] data)
        {
            if (data.Length == 7 && data[0] == 0x01 && data[1] == 0x04)
            {
                short temperatureRaw = (short)((data[3] << 8) | data[4]);
                temperature = temperatureRaw / 10.0;
                mHasData = true;
            }
        }

        /// <summary>
        /// Restarts if already connected; returns false if the port cannot be opened, in which case
        /// no threads or timer are started.
        /// </summary>
        public Boolean Start(string com)
        {
            if (mConnectFlag == true)
            {
                Stop();
            }
            mSerialPort = new SerialPort();
            mSerialPort.PortName = com;
            mSerialPort.BaudRate = 9600;
            mSerialPort.StopBits = StopBits.One;
            mSerialPort.Parity = Parity.None;
            mSerialPort.DataBits = 8;

            try
            {
                mSerialPort.Open();
                mSerialPort.DiscardInBuffer();
                mSerialPort.DiscardOutBuffer();
                mConnectFlag = true;
                runFlag = true;

                Thread newThread = new Thread(new ThreadStart(OnDataThreadFunction));
                newThread.IsBackground = true;
                newThread.Start();

                Thread newThread2 = new Thread(new ThreadStart(OnSerialPortDataReceivedThreadFunction));
                newThread2.IsBackground = true;
                newThread2.Start();
                // The short pause lets both threads start before the timer sends its first
                // request.
                Thread.Sleep(20);

                _timer = new System.Timers.Timer(150);
                _timer.Elapsed += OnTimerElapsed;
                _timer.AutoReset = true;
                _timer.SynchronizingObject = null;
                _timer.Start();
                return true;

            }
            catch (Exception ex)
            {
                return false;
            }


        }
        /// <summary>
        /// Sends the fixed request on every tick; a write failure clears mConnectFlag, so the
        /// reader thread idles and GetStatus reports false while the timer keeps firing.
        /// </summary>
        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                byte[] command = { 0x01, 0x04, 0x04, 0x00, 0x00, 0x01, 0x30, 0xFA };
                mSerialPort.Write(command, 0, command.Length);

            }
            catch (Exception ex)
            {
                mConnectFlag = false;
            }
        }
        public Boolean GetStatus()
        {
            return mConnectFlag;
        }

        /// <summary>
        /// Stops polling first, then clears runFlag so both loops exit, then clears mConnectFlag
        /// before closing the port, with sleeps giving in-flight reads and processing time to
        /// finish. _timer is used unguarded, so Start must have created it.
        /// </summary>
        public Boolean Stop()
        {
            _timer.Stop();
            _timer.Elapsed -= OnTimerElapsed;
            _timer.Dispose();
            Thread.Sleep(200);
            runFlag = false;
            Thread.Sleep(50);
            mConnectFlag = false;
            Thread.Sleep(100);
            if (mSerialPort != null)
            {
                try
                {

                    mSerialPort.DiscardInBuffer();
                    mSerialPort.DiscardOutBuffer();
                    mSerialPort.Close();
                }
                catch (Exception ex)
                {
                    mSerialPort.Dispose();
                    mSerialPort = null;
                }
            }
            return true;
        }
        public double GetTemperatureData()
        {
            return temperature;
        }

        /// <summary>
        /// Waits until more than six bytes are buffered, then reads exactly seven, looping because
        /// Read can return fewer bytes than asked for; frames are taken in fixed 7-byte steps, so
        /// the stream must stay aligned to reply boundaries.
        /// </summary>
        private void OnSerialPortDataReceivedThreadFunction()
        {
            while (runFlag == true)
            {
                try
                {
                    if (mConnectFlag == false)
                    {
                        Thread.Sleep(1);
                        continue;
                    }

                    if (mSerialPort == null)
                    {
                        Thread.Sleep(1);
                        continue;
                    }
                    if (mSerialPort.IsOpen == false)
                    {
                        Thread.Sleep(1);
                        continue;
                    }
                    if (mSerialPort.BytesToRead <= 6)
                    {
                        Thread.Sleep(1);
                        continue;
                    }
                    byte[] datas = new byte[7];
                    if (datas == null)
                    {
                        Thread.Sleep(1);
                        continue;
                    }
                    if (datas.Length < 7)
                    {
                        Thread.Sleep(1);
                        continue;
                    }
                    int readCount = 0;
                    while (readCount < 7)
                    {
                        readCount += mSerialPort.Read(datas, readCount, 7 - readCount);
                    }


                    // A new array is allocated for each frame, so a queued buffer is never
                    // overwritten by a later read.
                    this.mDataItemQueue.Enqueue(datas);
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1);
                }
            }

        }
    }
}
