/*
 * Base parser that buffers incoming bytes and drains them on its own thread. LoadConfig runs
 * OnLoad and then allocates either a byte stream buffer or a packet buffer with capacity 102400,
 * as IsStreamProtocol decides. OnDatagramReceived writes into that buffer. The thread started by
 * Run repeatedly calls the virtual OnParse, which derived parsers override to read the buffer and
 * raise PacketReceived or ErrorDataReceived. Stop signals the thread through a pair of events and
 * waits briefly for it to finish.
 */
namespace pelmeNex
{
    /// <summary>
    /// 网络协议解析器基类：派生的解析器需实现按照具体协议进行数据解析
    /// </summary>
    public class NetworkProtocolParser : NetworkProtocolFieldManager
    {
        /// <summary>
        /// 收到数据包事件代理
        /// </summary>
        /// <param name="client">数据的来源</param>
        /// <param name="names">字段名列表</param>
        /// <param name="titles">字段意义列表</param>
        /// <param name="values">值列表</param>
        /// <returns></returns>
        public delegate bool PacketReceivedDelegate(string client, List<string> names, List<string> titles, List<object> values);
        /// <summary>
        /// 收到错误数据事件代理
        /// </summary>
        /// <param name="ErrrorBuffer">错误数据缓存</param>
        /// <returns></returns>
        public delegate bool ErrorDataReceivedDelegate(byte[] ErrrorBuffer, byte crcByte);
        protected NetworkProtocolLog mLogManager;
        protected string mClientName;
        protected Thread mThread;
        /// <summary>
        /// Both events start signaled, meaning stopped, and Run resets them. mIsStopEvent asks the
        /// loop to exit, and mIsStopedEvent reports that it has.
        /// </summary>
        protected ManualResetEvent mIsStopEvent = new ManualResetEvent(true);
        protected ManualResetEvent mIsStopedEvent = new ManualResetEvent(true);
        /// <summary>
        /// LoadConfig creates only the buffer that matches IsStreamProtocol; the other stays null
        /// unless it is set through its setter.
        /// </summary>
        protected garnoNix.CircularBufferByte mStreamBuffer;
        protected garnoNix.CircularBuffer<byte[]> mPacketBuffer;

        /// <summary>
        /// Public delegate fields that the owner attaches handlers to with +=; derived parsers
        /// raise them.
        /// </summary>
        public PacketReceivedDelegate PacketReceived;
        public ErrorDataReceivedDelegate ErrorDataReceived;


        private DateTime R = DateTime.Now;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="clientName">数据来源</param>
        /// <param name="logManager">日志管理器</param>
        public NetworkProtocolParser(string clientName, NetworkProtocolLog logManager) : base(logManager)
        {
            mLogManager = logManager;
            mClientName = clientName;
            mThread = null;
            mStreamBuffer = null;
            mPacketBuffer = null;
        }
        /// <summary>
        /// OnLoad decides success before any buffer exists, and only it receives ChNum and
        /// IsADcountData. A second call replaces the buffer and discards any data not yet parsed.
        /// </summary>
        public bool LoadConfig(string name, sriConfiger.ParamHelper paramHelper, int ChNum=0, bool IsADcountData=false)
        {
            //加载配置
            if (OnLoad(name, paramHelper, ChNum, IsADcountData) == false)
            {
                return false;
            }

            if (IsStreamProtocol() == true)
            {
                mStreamBuffer = new garnoNix.CircularBufferByte();
                mStreamBuffer.Init(102400);
            }
            else
            {
                mPacketBuffer = new garnoNix.CircularBuffer<byte[]>();
                mPacketBuffer.Init(102400);
            }

            return true;
        }
        /// <summary>
        /// The setters store the given reference, so a buffer can be shared or swapped; a later
        /// LoadConfig replaces it again.
        /// </summary>
        public bool SetStreamBuffer(garnoNix.CircularBufferByte buffer)
        {
            mStreamBuffer = buffer;

            return true;
        }
        public bool GetStreamBuffer(out garnoNix.CircularBufferByte buffer)
        {
            buffer = mStreamBuffer;

            return true;
        }
        public bool SetPacketBuffer(garnoNix.CircularBuffer<byte[]> buffer)
        {
            mPacketBuffer = buffer;

            return true;
        }
        public bool GetPacketBuffer(out garnoNix.CircularBuffer<byte[]> buffer)
        {
            buffer = mPacketBuffer;

            return true;
        }
        /// <summary>
        /// Measures only the buffer for the current mode, and returns false when that buffer has
        /// not been created.
        /// </summary>
        public bool GetBufferLen(out long len)
        {
            len = 0;

            if (IsStreamProtocol() == true)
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
        /// Null or empty data returns false. Data goes into the buffer chosen by IsStreamProtocol,
        /// whatever isStream says. If no buffer exists yet, the bytes are dropped but true is
        /// returned.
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

            int count = data.Length;

            if (((DateTime.Now - R).TotalMilliseconds) > 100)
            {
                R = DateTime.Now;
            }
            else
            {
                R = DateTime.Now;
            }
            if (IsStreamProtocol() == true)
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
            return true;
        }
        /// <summary>
        /// Resetting both events before the thread starts marks the parser as running. Each call
        /// creates a new thread.
        /// </summary>
        public bool Run()
        {
            try
            {
                mIsStopEvent.Reset();
                mIsStopedEvent.Reset();
                mThread = new Thread(OnThreadFunction);
                mThread.IsBackground = true;
                // A background thread does not keep the process alive at exit, and the highest
                // priority favors draining the buffers.
                mThread.Priority = ThreadPriority.Highest;
                mThread.Start();

                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("Run", ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Sets the stop request and waits up to 100 ms for the loop to acknowledge it; otherwise
        /// the thread is aborted. Exceptions are logged and give false.
        /// </summary>
        public bool Stop()
        {
            try
            {

                mIsStopEvent.Set();
                if (mIsStopedEvent.WaitOne(100) == false)
                {
                    if (mThread != null)
                    {
                        mThread.Abort();
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("Stop", ex.Message);
                return false;
            }
        }
        /// <summary>
        /// The stop request is checked between parse passes, so a long OnParse delays the exit.
        /// When OnParse parses nothing or throws, the loop sleeps 1 ms instead of spinning, and a
        /// thrown error is logged before parsing continues.
        /// </summary>
        private void OnThreadFunction()
        {
            try
            {
                while (true)
                {
                    if (mIsStopEvent.WaitOne(0) == true)
                    {
                        break;
                    }
 
                    try
                    {
                        if (OnParse() == false)
                        {
                            Thread.Sleep(1);
                        }
                    }
                    catch (Exception parseEx)
                    {
                        WriteLogError("OnThreadFunction", parseEx.Message);
                        Thread.Sleep(1);
                    }
                    // Parsers named AT or ACK wait an extra 20 ms on every pass, whether or not
                    // data was parsed.
                    if ((mClientName =="AT")|| (mClientName == "ACK"))
                    { Thread.Sleep(20); }
                }

                // Signaled on both normal exit and failure, so the wait in Stop can return.
                mIsStopedEvent.Set();
            }
            catch (Exception ex)
            {
                WriteLogError("OnThreadFunction", ex.Message);
                mIsStopedEvent.Set();
            }
        }
        /// <summary>
        /// The base version parses nothing and returns false, so a parser without an override only
        /// sleeps in its loop.
        /// </summary>
        public virtual bool OnParse()
        {
            return false;
        }

        public bool OnPacket(List<string> names, List<string> titles, List<object> values, out byte[] buffer)
        {
            buffer = null;

            return false;
        }
        /// <summary>
        /// Each log line is prefixed with the class and function name; nothing is written when
        /// there is no log manager.
        /// </summary>
        private void WriteLogError(string functionName, string infor)
        {
            if (mLogManager != null)
            {
                mLogManager.WriteLog(LOGTYPE.ERR, "[NetworkProtocolParser][" + functionName + "]" + infor);
            }
        }
        private void WriteLog(LOGTYPE logType, string functionName, string infor)
        {
            if (mLogManager != null)
            {
                mLogManager.WriteLog(logType, "[NetworkProtocolParser][" + functionName + "]" + infor);
            }
        }
    }
}
