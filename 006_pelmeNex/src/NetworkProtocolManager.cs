/*
 * Chooses and drives a protocol parser for one configured protocol, then turns the parser's
 * decoded packets into sensor samples for the owning DASModule. OnRun reads the protocol Type from
 * the parameter store and builds the matching parser. It loads the parser's config, subscribes
 * OnPacketReceived and OnErrorDataReceived, caches the fields that carry a unit, and only then
 * starts the parser's thread. Raw bytes arrive through OnDatagramReceived, which stamps the
 * receive time on the work manager and hands the bytes to the parser's buffer. Decoded packets
 * come back to OnPacketReceived, which picks a decoding branch from the client string and forwards
 * the values through OnSensorDataReceived. Parse errors only raise a counter that callers read and
 * reset.
 */
using System.Collections.Concurrent;

namespace pelmeNex
{
    /// <summary>
    /// 通信协议管理器：负责对通信协议检测到的数据进行解析
    /// </summary>
    public class NetworkProtocolManager
    {
        /// <summary>
        /// 通信协议类型
        /// NULL     空
        /// STR      字符串
        /// HLC      头+长度+对象+crc32
        /// </summary> 
        public enum PROTOCOLTYPE
        {
            /// <summary>
            /// NULL is also the value GetProtocolType leaves for a Type string it does not
            /// recognize.
            /// </summary>
            NULL = 0,
            STR = 1,
            HLC = 2,
            HLP = 3,
            HLPC = 4,
            HVLPC = 5,
            JAKA = 6,
            ChData = 7,  //直接16通道穿插
            M3612 = 8,  //M3612专用固定 6个数据
            ACK485 = 9,  //485 ACK 头+长度+字段+字段+CRC16
        }
        /// <summary>
        /// Stores the point count without checking it and always reports true.
        /// </summary>
        public bool SetRealTimeDataARMAPointCount(int ARMAPointCount)
        { 
            mRealTimeDataARMAPointCount = ARMAPointCount;
            return true;
        }
        private DASModule mDASModule;
        public string mProtocolName;
        private NetworkProtocolParser mNetworkProtocolParser;
        private MODULESTATE mState;
        private MODULESTATE mStatePrv;
        private NetworkProtocolLog mNetworkProtocolLog;
        /// <summary>
        /// Map from name to unit for the parser fields whose Unit is non-empty. It stays null until
        /// OnRun reaches LoadSensorDataField, and OnPacketReceived drops every packet while it is
        /// null.
        /// </summary>
        private Dictionary<string, string> mSensorDataFieldList;
        /// <summary>
        /// Concurrent queues of per-sample channel lists; the float queue is filled by
        /// ARMAChFloatData.
        /// </summary>
        private ConcurrentQueue<List<float>> mARMAChFloatDataQueue = new ConcurrentQueue<List<float>>();
        private ConcurrentQueue<List<int>> mARMAChADcountDataQueue = new ConcurrentQueue<List<int>>();
        private int mRealTimeDataARMAPointCount=1;
        private float[] rF;
        /// <summary>
        /// Timing state for GetPacketReceivedTime: the start of the current averaging window, the
        /// previous arrival, and the last synthesized packet time.
        /// </summary>
        private DateTime mSensorPacketBeginTime = DateTime.MinValue;
        private DateTime mPacketReceivedPrvTime = DateTime.MinValue;
        private DateTime mPacketTime = DateTime.MinValue;
        /// <summary>
        /// Packets counted in the current timing window; zero makes GetPacketReceivedTime open a
        /// new window.
        /// </summary>
        private long mPacketReceivedCount = 0;
        /// <summary>
        /// Number of ErrorDataReceived callbacks since the last reset, read by GetCrcErrorCount.
        /// </summary>
        private int mCrrErrorCount = 0;
        /// <summary>
        /// OnInit runs first, so the states start at NULL and the shared log exists before any
        /// protocol is set up. No parser exists until OnRun.
        /// </summary>
        public NetworkProtocolManager(DASModule module)
        {
            OnInit();

            mDASModule = module;
            mProtocolName = "";
        }
        /// <summary>
        /// Puts both state fields at NULL and creates the log object that every parser built in
        /// OnRun receives.
        /// </summary>
        private bool OnInit()
        {
            mState = MODULESTATE.NULL;
            mStatePrv = MODULESTATE.NULL;
            mNetworkProtocolLog = new NetworkProtocolLog();

            return true;
        }
        /// <summary>
        /// Builds and starts the parser for protocol name and returns false at the first step that
        /// fails. ChNum, IsADcountData and isCanFd reach the ChData parser's constructor, and ChNum
        /// and IsADcountData also go to LoadConfig. mState becomes RUN only after every step
        /// succeeds.
        /// </summary>
        public bool OnRun(string name, sriConfiger.ParamHelper paramHelper, int ChNum=0, bool IsADcountData=false, bool isCanFd = false)
        {
            // The old reference is dropped before anything can fail, so after a failed call
            // GetParser returns null. The parser being replaced is not stopped here; Stop does
            // that.
            mNetworkProtocolParser = null;

            mProtocolName = name;

            // Resetting these starts fresh packet timing and a fresh CRC error count for the new
            // protocol.
            mSensorPacketBeginTime = DateTime.MinValue;
            mPacketReceivedPrvTime = DateTime.MinValue;
            mPacketReceivedCount = 0;
            mCrrErrorCount = 0;

            PROTOCOLTYPE type;
            if (GetProtocolType(name, paramHelper, out type) == false)
            {
                return false;
            }

            // Each PROTOCOLTYPE gets its own parser class. NULL matches no branch, which leaves
            // the parser null and fails the check below.
            if (type == PROTOCOLTYPE.STR)
            {
                mNetworkProtocolParser = new NetworkProtocolParserSTR(name, mNetworkProtocolLog);
            }
            else if (type == PROTOCOLTYPE.ACK485)
            {
                mNetworkProtocolParser = new 通信协议.NetworkProtocolParser485_ACK(name, mNetworkProtocolLog);
            }
            else if (type == PROTOCOLTYPE.HLC)
            {
                mNetworkProtocolParser = new NetworkProtocolParserHLC(name, mNetworkProtocolLog);
            }
            else if (type == PROTOCOLTYPE.HLP)
            {
                mNetworkProtocolParser = new NetworkProtocolParserHLP(name, mNetworkProtocolLog);
            }
            else if (type == PROTOCOLTYPE.HLPC)
            {
                mNetworkProtocolParser = new NetworkProtocolParserHLPC(name, mNetworkProtocolLog);
            }
            else if (type == PROTOCOLTYPE.HVLPC)
            {
                mNetworkProtocolParser = new NetworkProtocolParserHVLPC(name, mNetworkProtocolLog);
            }
            else if (type == PROTOCOLTYPE.JAKA)
            {
                mNetworkProtocolParser = new NetworkProtocolParserJAKA(name, mNetworkProtocolLog);
            }
            else if (type == PROTOCOLTYPE.ChData)
            {
                mNetworkProtocolParser = new NetworkProtocolParserHLP_ChData(name, mNetworkProtocolLog, ChNum, IsADcountData, isCanFd);
            }
            else if (type == PROTOCOLTYPE.M3612)
            {
                mNetworkProtocolParser = new NetworkProtocolParserHLP_M3612(name, mNetworkProtocolLog);
            }

            if (mNetworkProtocolParser == null)
            {
                return false;
            }

            // LoadConfig must come before Run because it allocates the stream or packet buffer
            // that the parser thread reads.
            if (mNetworkProtocolParser.LoadConfig(name, paramHelper, ChNum, IsADcountData)==false)
            {
                return false;
            }

            // Handlers are attached before Run, so the parser thread cannot report a packet or
            // error with no subscriber.
            mNetworkProtocolParser.PacketReceived += OnPacketReceived;
            mNetworkProtocolParser.ErrorDataReceived += OnErrorDataReceived;

            // This must come before Run, because OnPacketReceived rejects every packet while
            // mSensorDataFieldList is null. Its return value is not checked, so a failure here
            // does not stop the start.
            LoadSensorDataField();

            if (mNetworkProtocolParser.Run() == false)
            {
                return false;
            }

            mState = MODULESTATE.RUN;

            return true;
        }
        public NetworkProtocolParser GetParser()
        { 
            return mNetworkProtocolParser;
        }
        /// <summary>
        /// Sets both states to STOP, so a later Resume, which acts only from PAUSE, cannot restore
        /// RUN. The parser thread is told to stop, but the parser object is kept.
        /// </summary>
        public bool Stop()
        {
            mStatePrv = MODULESTATE.STOP;
            mState = MODULESTATE.STOP;

            if (mNetworkProtocolParser != null)
            {
                     mNetworkProtocolParser.Stop();
            }

            return true;
        }
        /// <summary>
        /// Changes only the state this class reports; data still flows through OnDatagramReceived
        /// and the parser thread. A repeated Pause returns early, so mStatePrv keeps the state from
        /// before the first pause.
        /// </summary>
        public bool Pause()
        {
            if (mState == MODULESTATE.PAUSE)
            {
                return true;
            }

            mStatePrv = mState;
            mState = MODULESTATE.PAUSE;

            return true;
        }
        /// <summary>
        /// Restores the state saved by Pause. From any other state it does nothing and still
        /// reports success.
        /// </summary>
        public bool Resume()
        {
            if (mState != MODULESTATE.PAUSE)
            {
                return true;
            }

            mState = mStatePrv;

            return true;
        }
        public MODULESTATE GetState()
        {
            return mState;
        }
        public string GetName()
        {
            return mProtocolName;
        }
        /// <summary>
        /// Reads key Type under Communication/Protocols/&lt;name&gt;/ProtocolParams and maps it
        /// with exact, case-sensitive matches. Only a missing helper or a missing key returns
        /// false. An unrecognized string returns true with type NULL, which OnRun then rejects
        /// because no parser gets built.
        /// </summary>
        private bool GetProtocolType(string name, sriConfiger.ParamHelper paramHelper, out PROTOCOLTYPE type)
        {
            type = PROTOCOLTYPE.NULL;

            if (paramHelper == null)
            {
                return false;
            }

            string param = "";
            if (paramHelper.GetParam("Communication/Protocols/" + name + "/ProtocolParams", "Type", out param) == false)
            {
                return false;
            }

            if (param == "STRING")
            {
                type = PROTOCOLTYPE.STR;
            }
            else if (param == "HeadLengthCRC16") 
            { 
                type = PROTOCOLTYPE.ACK485;
            }
            else if (param == "HeadLengthCRC32")
            {
                type = PROTOCOLTYPE.HLC;
            }
            else if (param == "HeadLength")
            {
                type = PROTOCOLTYPE.HLP;
            }
            else if (param == "HeadLengthProtocolCRC32")
            {
                type = PROTOCOLTYPE.HLPC;
            }
            else if (param == "HeadVarLengthProtocolCRC32")
            {
                type = PROTOCOLTYPE.HVLPC;
            }
            else if (param == "JAKA_CRC8")
            {
                type = PROTOCOLTYPE.JAKA;
            }
            else if (param == "ChData")
            {
                type = PROTOCOLTYPE.ChData;
            }
            else if (param == "M3612")  //特定用于M3612
            {
                type = PROTOCOLTYPE.M3612;
            }

            return true;
        }

        /// <summary>
        /// The work manager's sensor receive time is updated before the parser check, so it
        /// advances even when no protocol is running. isStream is passed through unchanged; the
        /// base parser chooses its buffer from IsStreamProtocol instead.
        /// </summary>
        public bool OnDatagramReceived(string client, byte[] data, bool isStream)
        {
            mDASModule.mDASManager.mWorkManager.SetSensorReceivedTime();

            if (mNetworkProtocolParser == null)
            {
                return false;
            }

            mNetworkProtocolParser.OnDatagramReceived(client, data, isStream);

            return true;
        }
        /// <summary>
        /// Reports how full the parser's active buffer is. When no parser exists, len is 0 and the
        /// result is false.
        /// </summary>
        public bool GetBufferLen(out long len)
        {
            len = 0;

            if (mNetworkProtocolParser == null)
            {
                return false;
            }

            return mNetworkProtocolParser.GetBufferLen(out len);
        }
        /// <summary>
        /// Rebuilds the name-to-unit map from the parser's field list, skipping fields whose Unit
        /// is empty. A duplicate field name makes Dictionary.Add throw. The exception is caught and
        /// false returned, and the map keeps the fields added before it.
        /// </summary>
        private bool LoadSensorDataField()
        {
            try
            {
                if (mNetworkProtocolParser == null)
                {
                    return false;
                }

                mSensorDataFieldList = new Dictionary<string, string>();

                List<NetworkProtocolField> fieldList = mNetworkProtocolParser.GetFieldList();
                foreach (NetworkProtocolField field in fieldList)
                {
                    if (field.Unit != "")
                    {
                        mSensorDataFieldList.Add(field.Name, field.Unit);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        public void ResetCrcErrorCount()
        {
            mCrrErrorCount = 0;
        }
        public int GetCrcErrorCount()
        {
            return mCrrErrorCount;
        }
        /// <summary>
        /// Counts each error report from the parser; the buffer and the CRC byte are not examined.
        /// </summary>
        public bool OnErrorDataReceived(byte[] ErrrorBuffer, byte crcByte)
        {
            mCrrErrorCount++;
            return true;
        }
        /// <summary>
        /// Turns one decoded packet into a list of values and passes it to
        /// mDASModule.OnSensorDataReceived. The client string picks the decoding, and the first
        /// branch whose key it contains wins, so a client containing both Default and an RS485 key
        /// is decoded as Default. A packet from an unmatched client is dropped and true is
        /// returned. Any exception, such as an unboxing cast on a value of another type, is caught
        /// and gives false.
        /// </summary>
        public bool OnPacketReceived(string client, List<string> names, List<string> titles, List<object> values)
        {
            try
            {
                if (mDASModule == null)
                {
                    return false;
                }
                if (names == null)
                {
                    return false;
                }
                if (values == null)
                {
                    return false;
                }
                if (names.Count != values.Count)
                {
                    return false;
                }
                if (mSensorDataFieldList == null)
                {
                    return false;
                }

                // One timestamp, taken on arrival, is used for every value in the packet.
                DateTime time = DateTime.Now;

                int iSize = names.Count;
                // CH1 to CH6 and id hold indexes into names and values for the M3612T1 branch,
                // with -1 meaning not found. PackageNo stays -1 unless a PackageNo field is seen.
                int CH1 = -1;
                int CH2 = -1;
                int CH3 = -1;
                int CH4 = -1;
                int CH5 = -1;
                int CH6 = -1;
                int id = -1;
                int PackageNo =-1;
                if (client.Contains("Default"))
                {
                    List<object> AccData = new List<object>();
                    string inferr ="";
                    for (int i = 0; i < iSize; i++)
                    {
                        // A name containing CH counts as a channel. Its first two characters are
                        // removed and the rest must parse as an int, so CH12 passes, while xCH1
                        // fails and rejects the whole packet. The parsed number is not used;
                        // values keep their packet order.
                        if (names[i].IndexOf("CH") >= 0)
                        {
                            int ch;
                            if (int.TryParse(names[i].Remove(0,2), out ch) == false)
                            {
                                return false;
                            }
                            // inferr ends up holding the runtime type name of the last channel
                            // value, and it is passed on as the data type label.
                            inferr = values[i].GetType().Name;
                            AccData.Add(values[i]);
                        }
                        if (names[i].IndexOf("PackageNo") >= 0)
                        {
                            // The field must box a ushort. Its two bytes are swapped, so 0x1234
                            // becomes 0x3412.
                            var Val = (ushort)values[i];
                            PackageNo = (ushort)(((Val >> 8) & 0x00ff) | ((Val << 8) & 0xff00));
                        }
                    }
                    mDASModule.OnSensorDataReceived(mProtocolName, time, AccData, inferr, PackageNo);
                }
                else if (client.Contains("RS485_A6"))
                {
                    float[] F = new float[6];
                    short[] rF = new short[6];
                    byte[] rawF = new byte[9];
                    // Names outside RawF1 to RawF9 are ignored, and missing bytes stay 0. Each
                    // value must box a byte.
                    for (int i = 0; i < iSize; i++)
                    {
                        for (int j = 1;j< 10; j++)
                        {
                            if (names[i] == ("RawF" + j.ToString()))
                            {
                                rawF[j - 1] = (byte)values[i];
                            }
                        }
                    }
                    // rF[0] takes all 8 bits of byte 0 plus the top 6 bits of byte 1. rF[1] takes
                    // the low 2 bits of byte 1, all of byte 2 and the top 4 bits of byte 3, and
                    // rF[2] takes 4+8+2 bits. The three short values take 6+4, 4+6 and 2+8 bits.
                    rF[0] = (short)((rawF[0] << 6) + ((rawF[1] & 0xFC) >> 2));
                    rF[1] = (short)(((rawF[1] & 0x03) << 12) + ((rawF[2] & 0xFF) << 4) + ((rawF[3] & 0xF0) >> 4));
                    rF[2] = (short)(((rawF[3] & 0x0F) << 10) + ((rawF[4] & 0xFF) << 2) + ((rawF[5] & 0xC0) >> 6));
                    rF[3] = (short)(((rawF[5] & 0x3F) << 4) + ((rawF[6] & 0xF0) >> 4));
                    rF[4] = (short)(((rawF[6] & 0x0F) << 6) + ((rawF[7] & 0xFC) >> 2));
                    rF[5] = (short)(((rawF[7] & 0x03) << 8) + (rawF[8] & 0xFF));
                    // Bit 13 (0x2000) is the sign and the low 13 bits are the magnitude, so 0x2005
                    // gives -5 and 0x0005 gives 5.
                    for (int k = 0; k < 3; k++)
                    {
                        if ((rF[k] & 0x2000) == 0x2000)
                        {
                            F[k] = -(float)(rF[k] & 0x1FFF);
                        }
                        else
                        {
                            F[k] = (float)(rF[k] & 0x1FFF);
                        }
                    }
                    // The 10-bit values use bit 9 (0x200) as the sign and 9 bits of magnitude, so
                    // 0x203 gives -3.
                    for (int k = 3; k < 6; k++)
                    {
                        if ((rF[k] & 0x200) == 0x200)
                        {
                            F[k] = -(float)(rF[k] & 0x1FF);
                        }
                        else
                        {
                            F[k] = (float)(rF[k] & 0x1FF);
                        }
                    }
                    List<object> fList = new List<object>();
                    foreach (var a in F)
                    {
                        fList.Add(a);
                    }
                    // PackageNo is still -1 here, because this branch never reads it.
                    mDASModule.OnSensorDataReceived(mProtocolName, time, fList, "ENG", PackageNo);
                }
                else if (client.Contains("RS485_A10"))
                {
                    float[] F = new float[6];
                    int[] rF = new int[3];
                    short[] rT = new short[3];
                    byte[] rawF = new byte[11];
                    for (int i = 0; i < iSize; i++)
                    {
                        for (int j = 1; j < 12; j++)
                        {
                            if (names[i] == ("RawF" + j.ToString()))
                            {
                                rawF[j - 1] = (byte)values[i];
                            }
                        }
                    }
                    // int is needed because 17 bits do not fit in a short. rF[0] is byte 0 shifted
                    // by 9, byte 1 shifted by 1, and the top bit of byte 2; the next two take
                    // 7+8+2 and 6+8+3 bits.
                    rF[0] = ((rawF[0] << 9) + (rawF[1] << 1) + ((rawF[2] & 0x80) >> 7));
                    rF[1] = (((rawF[2] & 0x7F) << 10) + (rawF[3] << 2) + ((rawF[4] & 0xC0) >> 6));
                    rF[2] = (((rawF[4] & 0x3F) << 11) + (rawF[5] << 3) + ((rawF[6] & 0xE0) >> 5));
                    // The 12-bit values take 5+7, 1+8+3 and 5+7 bits from bytes 6 to 10.
                    rT[0] = (short)(((rawF[6] & 0x1F) << 7) + ((rawF[7] & 0xFE) >> 1));
                    rT[1] = (short)(((rawF[7] & 0x01) << 11) + (rawF[8] << 3) + ((rawF[9] & 0xE0) >> 5));
                    rT[2] = (short)(((rawF[9] & 0x1F) << 7) + ((rawF[10] & 0xFE) >> 1));
                    // Bit 16 is the sign and the low 16 bits are the magnitude, so 0x10010 gives
                    // -16.
                    for (int k = 0; k < 3; k++)
                    {
                        if ((rF[k] & 0x10000) == 0x10000)
                        {
                            F[k] = -(float)(rF[k] & 0xFFFF);
                        }
                        else
                        {
                            F[k] = (float)(rF[k] & 0xFFFF);
                        }
                    }
                    // The 12-bit values use bit 11 (0x800) as the sign, so 0x801 gives -1, and
                    // they fill F[3] to F[5].
                    for (int k = 0; k < 3; k++)
                    {
                        if ((rT[k] & 0x800) == 0x800)
                        {
                            F[k + 3] = -(float)(rT[k] & 0x7FF);
                        }
                        else
                        {
                            F[k + 3] = (float)(rT[k] & 0x7FF);
                        }
                    }
                    List<object> fList = new List<object>();
                    foreach (var a in F)
                    {
                        fList.Add(a);
                    }
                    mDASModule.OnSensorDataReceived(mProtocolName, time, fList, "ENG", PackageNo);
                }
                else if (client.Contains("RS485_A11"))
                {
                    float[] F = new float[6];
                    short[] rF = new short[3];
                    short[] rT = new short[3];
                    byte[] rawF = new byte[11];
                    for (int i = 0; i < iSize; i++)
                    {
                        for (int j = 1; j < 12; j++)
                        {
                            if (names[i] == ("RawF" + j.ToString()))
                            {
                                rawF[j - 1] = (byte)values[i];
                            }
                        }
                    }
                    // The 15-bit values take 8+7, 1+8+6 and 2+8+5 bits. The 14-bit ones below take
                    // 3+8+3, 5+8+1 and 7+7 bits. Every result fits in a short without turning
                    // negative.
                    rF[0] = (short)((rawF[0] << 7) | (rawF[1] >> 1));
                    rF[1] = (short)(((rawF[1] & 0x01) << 14) | (rawF[2] << 6) | (rawF[3] >> 2));
                    rF[2] = (short)(((rawF[3] & 0x03) << 13) | (rawF[4] << 5) | (rawF[5] >> 3));
                    rT[0] = (short)(((rawF[5] & 0x07) << 11) | (rawF[6] << 3) | ((rawF[7] & 0xE0) >> 5));
                    rT[1] = (short)(((rawF[7] & 0x1F) << 9) | (rawF[8] << 1) | ((rawF[9] & 0x80) >> 7));
                    rT[2] = (short)(((rawF[9] & 0x7F) << 7) | ((rawF[10] & 0xFE) >> 1));
                    // The sign is bit 14 (0x4000) for the first three values and bit 13 (0x2000)
                    // for the last three, so both 0x4002 and 0x2002 give -2.
                    for (int k = 0; k < 3; k++)
                    {
                        if ((rF[k] & 0x4000) == 0x4000)
                        {
                            F[k] = -(float)(rF[k] & 0x3FFF);
                        }
                        else
                        {
                            F[k] = (float)(rF[k] & 0x3FFF);
                        }
                    }
                    for (int k = 0; k < 3; k++)
                    {
                        if ((rT[k] & 0x2000) == 0x2000)
                        {
                            F[k + 3] = -(float)(rT[k] & 0x1FFF);
                        }
                        else
                        {
                            F[k + 3] = (float)(rT[k] & 0x1FFF);
                        }
                    }
                    List<object> fList = new List<object>();
                    foreach (var a in F)
                    {
                        fList.Add(a);
                    }
                    mDASModule.OnSensorDataReceived(mProtocolName, time, fList, "ENG", PackageNo);
                }
                else if (client.Contains("RS485_Stream"))  //浮点数格式
                {
                    object[] fList = new object[1];
                    byte[] rawF = new byte[4];
                    for (int i = 0; i < iSize; i++)
                    {
                        for (int j = 1; j < 5; j++)
                        {
                            if (names[i] == ("RawF" + j.ToString()))
                            {
                                rawF[j - 1] = (byte)values[i];
                            }
                        }
                    }
                    fList[0] = System.BitConverter.ToSingle(rawF, 0);
                    mDASModule.OnSensorDataReceived(mProtocolName, time, fList.ToList(), "ENG", 0);
                }
                else if (client.Contains("RS485_ACK"))  //浮点数格式 ACK
                {
                    object[] fList = new object[1];
                    byte[] rawF = new byte[4];
                    for (int i = 0; i < iSize; i++)
                    {
                        for (int j = 1; j < 5; j++)
                        {
                            if (names[i] == ("RawF" + j.ToString()))
                            {
                                rawF[j - 1] = (byte)values[i];
                            }
                        }
                    }
                    fList[0] = System.BitConverter.ToSingle(rawF, 0);
                    mDASModule.OnSensorDataReceived(mProtocolName, time, fList.ToList(), "ENG", 0);
                }
                else if (client.Contains("M3612T1"))
                {
                    object[] FList = new object[6];
                    for (int i = 0; i < iSize; i++)
                    {
                        if (names[i] == ("FX"))
                        {
                            CH1 = i;
                        }
                        else if (names[i] == ("FY"))
                        {
                            CH2 = i;
                        }
                        else if (names[i] == ("FZ"))
                        {
                            CH3 = i;
                        }
                        else if (names[i] == ("MX"))
                        {
                            CH4 = i;
                        }
                        else if (names[i] == ("MY"))
                        {
                            CH5 = i;
                        }
                        else if (names[i] == ("MZ"))
                        {
                            CH6 = i;
                        }
                        else if (names[i] == ("SensorID"))
                        {
                            id = i;
                        }
                        else if (names[i] == ("PackageNo"))
                        {
                            var Val = (ushort)values[i];
                            PackageNo = (ushort)(((Val >> 8) & 0x00ff) | ((Val << 8) & 0xff00));
                        }

                    }
                    // Data is forwarded only when all six channels and SensorID are present.
                    // Otherwise the packet is dropped, but the method still returns true. The
                    // SensorID value itself is not forwarded.
                    if (CH1 != -1 && CH2 != -1 && CH3 != -1 && CH4 != -1 && CH5 != -1 && CH6 != -1 && id != -1)
                    {
                        FList[0] = (float)values[CH1];
                        FList[1] = (float)values[CH2];
                        FList[2] = (float)values[CH3];
                        FList[3] = (float)values[CH4];
                        FList[4] = (float)values[CH5];
                        FList[5] = (float)values[CH6];
                        mDASModule.OnSensorDataReceived(mProtocolName, time, FList.ToList(), "ENG", PackageNo);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Appends one sample list to mARMAChFloatDataQueue and returns false whether or not the
        /// enqueue throws.
        /// </summary>
        private bool ARMAChFloatData(List<float> FloatData)
        {
            try
            {
                mARMAChFloatDataQueue.Enqueue(FloatData);
                var iSize = mARMAChFloatDataQueue.Count;
                var arma = mRealTimeDataARMAPointCount;
                return false;
            }
            catch
            {
                return false;
            }

        }



        /// <summary>
        /// 获取包的时间
        /// </summary>
        /// <returns></returns>
        private DateTime GetPacketReceivedTime()
        {
            // Synthesizes evenly spaced packet times. A count of zero opens a new window with all
            // three times set to now.
            if (mPacketReceivedCount == 0)
            {
                mSensorPacketBeginTime = DateTime.Now;
                mPacketReceivedPrvTime = DateTime.Now;
                mPacketTime = DateTime.Now;
            }
          
            mPacketReceivedCount++;
            // The first 19 packets of a window return wall-clock time, so the average below has
            // enough samples.
            if (mPacketReceivedCount < 20) //太少
            {
                return DateTime.Now;
            }

            TimeSpan span = DateTime.Now - mPacketReceivedPrvTime;
            // A gap of 5 s or more restarts the window. The count goes to 0, so the next call also
            // resets mPacketTime.
            if (span.TotalSeconds >= 5)  //鎖定时间间隔5s
            {
                mPacketReceivedCount = 0;
                mSensorPacketBeginTime = DateTime.Now;
                mPacketReceivedPrvTime = DateTime.Now;
                return DateTime.Now;
            }

            mPacketReceivedPrvTime = DateTime.Now;

            // Computes the window's average interval: 200 ms elapsed over 20 packets gives 10 ms.
            // Each packet's time is then the previous synthesized time plus that average, not its
            // real arrival time.
            double val = (DateTime.Now - mSensorPacketBeginTime).TotalMilliseconds / mPacketReceivedCount;
          
            mPacketTime = mPacketTime.AddMilliseconds(val);
            return mPacketTime;
        }
    }
}
