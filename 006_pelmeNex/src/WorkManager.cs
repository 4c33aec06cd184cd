/*
 * Runs a text command exchange with the sensor and watches whether sample data keeps arriving.
 * OnSendCommand packs a command with the AT protocol's string parser and sends it through
 * DASModule. When a timeout is given, it polls three fields that OnPacketReceived fills whenever
 * the ACK protocol's parser raises a packet. CheckSensorSystem, called every half second by
 * DASManager's worker thread, compares the last sensor timestamp with the real-time flag to stop
 * or restart streaming. The streaming helpers only build parameter strings for GSD, GETSD and SMPR
 * and hand them to OnSendCommand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace pelmeNex
{
    public class WorkManager
    {
        private DASModule mDASModule;

        private NetworkProtocolManager mProtocolAT;
        private NetworkProtocolManager mProtocolACK;

        /// <summary>
        /// Reply handshake: OnPacketReceived writes the name and params and then sets this flag.
        /// OnSendCommand clears all three before sending and reads name and params only after the
        /// flag is true.
        /// </summary>
        private bool mReturnCommandIsReceived;
        private string mReturnCommandName;
        private string mReturnCommandParams;

        /// <summary>
        /// MinValue means no data yet, so IsHasSensorData stays false until the first
        /// SetSensorReceivedTime.
        /// </summary>
        private DateTime mSensorReceivedTime = DateTime.MinValue;
        private bool mIsRunRealTime;

        /// <summary>
        /// Null until SetProtocolType is called; only the value JAKA_CRC8 changes what
        /// CheckSensorSystem does.
        /// </summary>
        private string mProtocolType;

        /// <summary>
        /// Subscribes to the ACK parser at construction, so replies are captured from then on;
        /// protocolACK must not be null.
        /// </summary>
        public WorkManager(DASModule module, NetworkProtocolManager protocolAT,NetworkProtocolManager protocolACK)
        {
            mDASModule = module;
            mProtocolAT = protocolAT;
            mProtocolACK = protocolACK;
            mReturnCommandIsReceived = false;
            mReturnCommandName = "";
            mReturnCommandParams = "";
            mProtocolACK.GetParser().PacketReceived += new NetworkProtocolParser.PacketReceivedDelegate(OnPacketReceived);
        }

        public bool Stop()
        {
            return true;
        }

        public bool SetProtocolType(string ProtocolType)
        {
            mProtocolType = ProtocolType;
            return true;
        }


        public bool SetRealTimeStatus(bool status)
        {
            
            mIsRunRealTime = status;
            
            return true;
        }

        public bool SetSensorReceivedTime()
        {
            mSensorReceivedTime = DateTime.Now;
            return true;
        }
        
        /// <summary>
        /// With JAKA_CRC8 it only sleeps 5 s. With real-time off, data seen in the last second
        /// triggers GSD=STOP. With real-time on and no recent data, it sets a sample rate of 200
        /// (waiting up to 2 s for the SMPR reply), sends GSD without waiting, waits 1 s and returns
        /// whether data now arrives. Returns false on any failure or exception; the DASManager loop
        /// does not look at the result.
        /// </summary>
        public bool CheckSensorSystem()
        {
            try
            {
                if (mProtocolType == "JAKA_CRC8")
                {
                    Thread.Sleep(5000);
                    return true;
                }
                if (mIsRunRealTime == false)
                {
                    if (mProtocolType != "JAKA_CRC8")
                    {
                        if (IsHasSensorData())
                        {
                            ATCommandGSDSTOP();
                        }
                        return true;
                    }
                    return true;
                }
                if (IsHasSensorData())
                {
                    return true;
                }

                if (!SetRealTimeSampRate(200))
                {
                    return false;
                }
                if (!ATCommandGSD())
                {
                    mDASModule.WriteLogError("CheckSensorSystem", "向传感器发送GSD指令失败，请检查！");
                    Thread.Sleep(1000);
                    return false;
                }
                Thread.Sleep(1000);
                if (!IsHasSensorData())
                {
                    mDASModule.WriteLogError("CheckSensorSystem", "传感器系统未初始化，请等待！");
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// True only when the last sample is less than 1 s old: received 0.4 s ago gives true, and
        /// exactly 1.0 s gives false.
        /// </summary>
        public bool IsHasSensorData()
        {
            if ((DateTime.Now - mSensorReceivedTime).TotalSeconds >= 1)
            {
                return false;
            }
            return true;
        }
       
        public bool ATCommandGSD()
        {
            string commandParams;
            return OnSendCommand("GSD", "", out commandParams, -1);
        }

        /// <summary>
        /// Maps the unit name to one letter (ENG to E, MV/V to V, MV to M, AD Count to C); any
        /// other name returns false without sending. Example: MV/V, channels {1,12}, wMAcount 3
        /// gives (A01,A12);V;1;(WMA:1,1,1), sent without waiting as
        /// GETSD=(A01,A12);V;1;(WMA:1,1,1). A wMAcount of 1 or less still yields (WMA:1), and an
        /// empty channel array leaves the channel part as a lone opening bracket.
        /// </summary>
        public bool OnStartRealTime(string sensorUint, int[] channalIndexs, int wMAcount)
        {
            
            string unit;
            if (sensorUint == "ENG")
            {
                unit = "E";
            }
            else if (sensorUint == "MV/V")
            {
                unit = "V";
            }
            else if (sensorUint == "MV")
            {
                unit = "M";
            }
            else if (sensorUint == "AD Count")
            {
                unit = "C";
            }
            else
            {
                return false;
            }

            string ch ="(";
            for (int i = 0; i < channalIndexs.Length; i++)
            {
                ch += "A";
                // D2 pads to at least two digits, so channel 3 becomes A03 and channel 123 stays
                // A123.
                ch += channalIndexs[i].ToString("D2");
                if (i == channalIndexs.Length-1)
                {
                    ch += ")";
                }
                else
                {
                    ch += ",";
                }
            }
            string triggerParams = ch+";"+unit+";"+"1;"+"(WMA:1";
            if (wMAcount >1)
            {
                for (int i = 1; i < wMAcount; i++)
                {
                    triggerParams += ",1";
                }
            }
            triggerParams += ")";
            string returnParams;
            return OnSendCommand("GETSD", triggerParams, out returnParams, -1);
        }

        /// <summary>
        /// Uses the same unit and channel encoding, but the point count and the bracketed part come
        /// from the caller as text. Example: ENG, {0}, empty wMAcount, PointPerPackage 10 gives
        /// (A00);E;10; with a trailing semicolon, while wMAcount 4 gives (A00);E;10;(4).
        /// </summary>
        public bool OnStartRealTimeNew(string sensorUint, int[] channalIndexs, string wMAcount, string PointPerPackage)
        {

            string unit;
            if (sensorUint == "ENG")
            {
                unit = "E";
            }
            else if (sensorUint == "MV/V")
            {
                unit = "V";
            }
            else if (sensorUint == "MV")
            {
                unit = "M";
            }
            else if (sensorUint == "AD Count")
            {
                unit = "C";
            }
            else
            {
                return false;
            }

            string ch = "(";
            for (int i = 0; i < channalIndexs.Length; i++)
            {
                ch += "A";
                ch += channalIndexs[i].ToString("D2");
                if (i == channalIndexs.Length - 1)
                {
                    ch += ")";
                }
                else
                {
                    ch += ",";
                }
            }
            string triggerParams = "";
            if (wMAcount == "") 
            {
                triggerParams = ch + ";" + unit + ";" + PointPerPackage + ";" ;             
            }
            else
            {
                triggerParams = ch + ";" + unit + ";" + PointPerPackage + ";(" + wMAcount + ")";
            }
            
            
            string returnParams;
            return OnSendCommand("GETSD", triggerParams, out returnParams, -1);
        }
        /// <summary>
        /// Sends SMPR=&lt;rate&gt; and waits up to 2 s for a reply whose name is contained in SMPR.
        /// </summary>
        public bool SetSampRate(int samprate)
        {           
            string returnParams;
            return OnSendCommand("SMPR", samprate.ToString(), out returnParams, 2);
        }

        public bool SetRealTimeSampRate(int sampRate)
        {
            return SetSampRate(sampRate);
        }
        
        /// <summary>
        /// Sends GSD=STOP without waiting for a reply, so the result reflects only packing and
        /// sending.
        /// </summary>
        public bool ATCommandGSDSTOP()
        {
            string returnParams;
            return OnSendCommand("GSD", "STOP", out returnParams, -1);
        }
        

        /// <summary>
        /// Joins the values of the three lists up to the shortest length (null values add nothing),
        /// then splits on '=' and drops empty parts. GSD=OK sets name GSD and params OK, A=B=C
        /// keeps only A and B, and =X yields name X with no params. The flag is set last, so a
        /// polling OnSendCommand sees a complete name and params.
        /// </summary>
        public bool OnPacketReceived(string client, List<string> names, List<string> titles, List<object> values)
        {
            try
            {
                string infor = "";
                int count = Math.Min(Math.Min(names.Count, titles.Count), values.Count);
                for (int i = 0; i < count; i++)
                {
                    infor += values[i]?.ToString();
                }
                if (infor == "")
                {
                    return false;
                }
                // Each new packet discards the previous reply, even if it was never read.
                mReturnCommandIsReceived = false;
                mReturnCommandName = "";
                mReturnCommandParams = "";

                string[] actions = infor.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);


                if (actions == null)
                {
                    return false;
                }

                if (actions.Length == 0)
                {
                    return false;
                }


                mReturnCommandName = actions[0];
                if (actions.Length > 1)
                {
                    mReturnCommandParams = actions[1];
                }
                mReturnCommandIsReceived = true;

                mDASModule.SaveATInfor(infor);

                return true;
            }
            catch (Exception ex)
            {
                mDASModule.WriteLogError("OnPacketReceived ",ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Builds command or command=params, packs it as a single Infor value with the AT parser
        /// (which must be a NetworkProtocolParserSTR) and sends it through DASModule.OnSend. With
        /// timeoutSeconds of 0 or less it returns true right after sending and returnParams stays
        /// null; otherwise it waits for a matching reply.
        /// </summary>
        public bool OnSendCommand(string command, string commandParams, out string returnParams,double timeoutSeconds = 5)
        {
            returnParams = null;
            try
            {
                if (mProtocolAT == null)
                {
                    return false;
                }
                if (command == "")
                {
                    return false;
                }
                string infor = "";
                if (commandParams != "")
                {
                    infor = command + '=' + commandParams;
                }
                else
                {
                    infor = command;
                }
                List<string> names = new List<string>();
                List<string> titles = new List<string>(); 
                List<object> values = new List<object>();
                names.Add("Infor");
                titles.Add("数据");
                values.Add(infor);
                // Reply fields are cleared before sending so an earlier reply cannot satisfy this
                // command.
                mReturnCommandIsReceived = false;
                mReturnCommandName = "";
                mReturnCommandParams = "";
                NetworkProtocolParserSTR protocolSTR = mProtocolAT.GetParser() as NetworkProtocolParserSTR;
                if (protocolSTR == null)
                {
                    return false;
                }
                byte[] data;
                if (!protocolSTR.OnPacket(names, titles, values, out data))
                {
                    return false;
                }
                if (!mDASModule.OnSend(data))
                {
                    return false;
                }
                if (timeoutSeconds <= 0)
                {
                    return true;
                }
                DateTime sendTime = DateTime.Now;
                while (true)
                {
                    // Example: with the default 5 s and no matching reply, false is returned at
                    // the first check after more than 5 s have passed.
                    if ((DateTime.Now-sendTime).TotalSeconds>timeoutSeconds)
                    {
                        return false;
                    }
                    if (!mReturnCommandIsReceived)
                    {
                        Thread.Sleep(10);
                        continue;
                    }
                    string receivedName = mReturnCommandName;
                    // A reply matches when its name is non-empty and appears inside the command
                    // text, so GETSD accepts a reply named GETSD and also one named SD. Other
                    // replies are ignored until the timeout.
                    if (receivedName != "" && command.Contains(receivedName))
                    {
                        break;
                    }
                }
                returnParams = mReturnCommandParams;
                return true;
            }
            catch (Exception ex)
            {
                mDASModule.WriteLogError("OnSendCommand ", ex.Message);
                return false;
            }
        }
    }
}
