/*
 * Base class for the protocol parsers. It owns the receive buffer, the background parsing loop and
 * the receive-rate counters, and it inherits field configuration from NetworkProtocolFieldManager.
 * LoadConfig must run before data arrives: it loads the fields, then creates a byte ring for
 * stream mode or a ring of whole datagrams for packet mode. OnDatagramReceived fills that buffer,
 * and the thread started by Run calls the overridable OnParse again and again to consume it.
 * Derived classes supply OnParse and report results through PacketReceived. Two events coordinate
 * shutdown between Stop and the loop.
 */
using garnoNix;
using sriConfiger;
using System;
using System.Collections.Generic;
using System.Threading;

namespace lanraDor
{
    //协议解析
    public class NetworkProtocolParser : NetworkProtocolFieldManager
    {
        public delegate bool PacketReceivedDelegate(string client, List<string> names, List<string> titles, List<object> values);
        public PacketReceivedDelegate PacketReceived;

        /// <summary>
        /// Holds the same logger that was passed to the base constructor; this class's own log
        /// helpers use it.
        /// </summary>
        protected NetworkProtocolLog mLogManager;
        protected string mClientName;

        protected Thread mThread;
        /// <summary>
        /// Signalled means a stop was requested. It is created signalled, so the object counts as
        /// stopped until Run resets it.
        /// </summary>
        protected ManualResetEvent mIsStopEvent = new ManualResetEvent(true);
        /// <summary>
        /// Set by the loop when it exits, whether normally or after an exception; Stop waits on it.
        /// </summary>
        protected ManualResetEvent mIsStopedEvent = new ManualResetEvent(true);


        protected garnoNix.CircularBufferByte mStreamBuffer;
        protected garnoNix.CircularBuffer<byte[]> mPacketBuffer;

        /// <summary>
        /// Bytes received since the first datagram; together with the start time it gives the
        /// average rate.
        /// </summary>
        protected long mReceivedTotalByteCount;
        protected DateTime mReceivedBeginReceivedDateTime;
        protected double mReceivedAvgSpeed;

        protected long mParsedTotalByteCount;
        protected DateTime mParsedBeginReceivedDateTime;
        protected double mParsedAvgSpeed;

        public NetworkProtocolParser(string clientName, NetworkProtocolLog logManager) :
            base(logManager)
        {
            mLogManager = logManager;
            mClientName = clientName;

            mThread = null;
            mStreamBuffer = null;
            mPacketBuffer = null;


            mReceivedTotalByteCount = 0;
            mReceivedAvgSpeed = 0.0;
            mParsedTotalByteCount = 0;
            mParsedAvgSpeed = 0.0;
        }

        /// <summary>
        /// If OnLoad fails, no buffer is created and both stay null; OnDatagramReceived then stores
        /// nothing but still counts the bytes.
        /// </summary>
        public bool LoadConfig(string name, ParamHelper paramHelper)
        {
            if (!OnLoad(name, paramHelper))
            {
                return false;
            }
            if (IsStreamProtocol())
            {
                mStreamBuffer = new garnoNix.CircularBufferByte();
                mStreamBuffer.Init(1024000, "");
            }
            else
            {
                mPacketBuffer = new garnoNix.CircularBuffer<byte[]>();
                mPacketBuffer.Init(1024, "");
            }
            return true;
        }

        /// <summary>
        /// Replaces the buffer reference, and the configured mode still decides whether
        /// OnDatagramReceived writes to this buffer or the packet one.
        /// </summary>
        public bool SetStreamBuffer(CircularBufferByte buffer)
        {
            mStreamBuffer = buffer;
            return true;
        }
        public bool GetStreamBuffer(out CircularBufferByte buffer)
        {
            buffer = mStreamBuffer;
            return true;
        }
        public bool SetPacketBuffer(CircularBuffer<byte[]> buffer)
        {
            mPacketBuffer = buffer;
            return true;
        }
        public bool GetPacketBuffer(out CircularBuffer<byte[]> buffer)
        {
            buffer = mPacketBuffer;
            return true;
        }
        /// <summary>
        /// Reports the length of whichever buffer the configured mode uses, and returns false if
        /// that buffer was never created.
        /// </summary>
        public bool GetBufferLen(out long len)
        {
            len = 0;
            if (IsStreamProtocol())
            {
                if (mStreamBuffer == null)
                {
                    return false;
                }
                len = mStreamBuffer.GetLength();
            }
            else
            {
                if (mPacketBuffer == null)
                {
                    return false;
                }
                len = mPacketBuffer.GetLength();
            }
            return true;
        }

        /// <summary>
        /// Null or empty data is rejected before any counting. The counters advance even when the
        /// mode's buffer is null, so they measure arrival, not storage.
        /// </summary>
        public bool OnDatagramReceived(string client, byte[] data, bool isStream)
        {

            if (data == null)
            {
                return false;
            }
            if (data.Length == 0)
            {
                return false;
            }

            if (IsStreamProtocol())
            {
                if (mStreamBuffer != null)
                { 
                    mStreamBuffer.Write(data, data.Length);
                }
            }
            else
            {
                if (mPacketBuffer != null)
                {
                    mPacketBuffer.Write(data);
                }
            }

            //接收速度统计
            if (mReceivedTotalByteCount == 0)
            {
                // The start time is taken only while the total is still zero, that is on the first
                // non-empty datagram.
                mReceivedBeginReceivedDateTime = DateTime.Now;
            }
            mReceivedTotalByteCount = mReceivedTotalByteCount + data.Length;
            TimeSpan span = DateTime.Now - mReceivedBeginReceivedDateTime;

            // Example: 3000 bytes in total, with the first datagram 1.5 s ago, gives 2000 bytes
            // per second.
            mReceivedAvgSpeed = (double)mReceivedTotalByteCount / (double)span.TotalSeconds;

            return true;
        }

        /// <summary>
        /// Recomputed against the current time, so the figure falls while no data arrives.
        /// </summary>
        public double GetReceivedAvgSpeed()
        {
            TimeSpan span = DateTime.Now - mReceivedBeginReceivedDateTime;
            mReceivedAvgSpeed = (double)mReceivedTotalByteCount / (double)span.TotalSeconds;

            return mReceivedAvgSpeed;
        }
        public double GetParsedAvgSpeed()
        {
            // Returns the stored value without recomputing it.
            return mParsedAvgSpeed;
        }


        public bool Run()
        {
            try
            {
                mThread = new Thread(OnThreadFunction);
                mThread.IsBackground = true;
                mThread.Priority = ThreadPriority.Highest;
                // Both events are reset before Start so the new loop does not see an old stop
                // request. The thread is a background thread, so it does not keep the process
                // alive.
                mIsStopEvent.Reset();
                mIsStopedEvent.Reset();
                mThread.Start();


                return true;
            }
            catch (Exception er)
            {
                WriteLogError("Run", er.Message);
                return false;
            }
        }
        public bool Stop()
        {
            try
            {

                mIsStopEvent.Set();

                // Waits at most 20 ms for the loop to acknowledge, and returns true even if the
                // loop is still inside OnParse.
                mIsStopedEvent.WaitOne(20);

                return true;
            }
            catch (Exception er)
            {
                WriteLogError("Stop", er.Message);
                return false;
            }
        }
        private void OnThreadFunction()//ThreadStart delegate
        {
            try
            {
                while (true)
                {
                    // A zero timeout checks for a stop request on each pass without blocking.
                    if (mIsStopEvent.WaitOne(0))
                    {
                        break;
                    }
                    // When OnParse reports no work, the loop sleeps 1 ms instead of spinning; when
                    // it reports work, it loops again at once to keep draining the buffer.
                    if (!OnParse()) 
                    {
                        Thread.Sleep(1); 
                    }
                }
                mIsStopedEvent.Set();
            }
            catch (Exception er)
            {
                WriteLogError("OnThreadFunction", er.Message);
                // Signalled on the exception path as well, so Stop is not left waiting for its
                // full timeout.
                mIsStopedEvent.Set();
            }
        }

        /// <summary>
        /// The base version does nothing and returns false, so a parser that does not override it
        /// only sleeps in 1 ms steps.
        /// </summary>
        public virtual bool OnParse()
        {
            return false;
        }

        /// <summary>
        /// Non-virtual and always fails. Callers reach a derived encoder by casting to the concrete
        /// class, as NetworkProtocolManager.OnPacket does.
        /// </summary>
        public bool OnPacket(List<string> names, List<string> titles, List<object> values, out byte[] buffer)
        {
            buffer = null;
            return false;
        }


        private void WriteLogError(string functionName, string infor)
        {
            if (mLogManager != null)
            {
                mLogManager.WriteLog(LOGTYPE.ERR, "[NetworkProtocolParser]" + "[" + functionName + "]" + infor);
            }
        }
        private void WriteLog(LOGTYPE logType, string functionName, string infor)
        {
            if (mLogManager != null)
            {
                mLogManager.WriteLog(logType, "[NetworkProtocolParser]" + "[" + functionName + "]" + infor);
            }
        }
    }
}
