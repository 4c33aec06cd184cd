/*
 * Selects one protocol parser by name, drives it, and turns the packets it decodes into per-field
 * sensor readings. OnRun reads the configured Type string and builds the matching parser. It then
 * loads the parser's configuration, wires its PacketReceived to OnPacketReceived, builds a
 * name-to-unit map from its fields and optionally starts its thread. Bytes come in through
 * OnDatagramReceived and go to the parser. Decoded packets come back through OnPacketReceived and
 * leave as SensorDataReceived events. OnPacket works in the other direction, asking the concrete
 * parser to encode values into bytes.
 */
using sriConfiger;
using System;
using System.Collections.Generic;
using System.Linq;

namespace lanraDor
{
    public class NetworkProtocolManager
    {
        /// <summary>
        /// Lifecycle values reported by GetState; the code here only ever assigns NULL, RUN, PAUSE
        /// and STOP.
        /// </summary>
        public enum MODULESTATE : int
        {
            NULL = 0,
            INIT = 1,
            RUN = 2,
            PAUSE = 3,
            STOP = 4,
            CLEAR = 5,
            ERROR = 6
        }
        /// <summary>
        /// Each value except NULL pairs one Type string in GetProtocolType with one parser class in
        /// OnRun and OnPacket.
        /// </summary>
        public enum PROTOCOLTYPE : int
        {
            NULL = 0,
            STR = 1,
            DRAVERIA = 2,
            HLC = 3,
            HLP = 4,
            HLPC = 5,
            HVLPC = 6,
            HVLC = 7
        }

        /// <summary>
        /// Raised once for each numeric field with a unit in a decoded packet; the first argument
        /// carries the protocol name, not the client.
        /// </summary>
        public delegate bool OnSensorDataReceivedDelegate(string sensorName, string dataName, string unit, DateTime datetime, double data);
        public OnSensorDataReceivedDelegate SensorDataReceived;
        

        private string mProtocolName;
        private PROTOCOLTYPE mType;
        private NetworkProtocolParser mNetworkProtocolParser;
        private MODULESTATE mState;
        private MODULESTATE mStatePrv;
        private NetworkProtocolLog mNetworkProtocolLog;
        /// <summary>
        /// Maps field name to unit, built by LoadSensorDataField. Only fields with a non-empty name
        /// and a non-empty unit are listed, and only those are reported as sensor data.
        /// </summary>
        private Dictionary<string, string> mSensorDataFieldList;

        /// <summary>
        /// OnInit sets the state to NULL first; the parser and the sensor map stay null until
        /// OnRun.
        /// </summary>
        public NetworkProtocolManager()
        {
            OnInit();
            mProtocolName = "";
        }

        private bool OnInit()
        {
            mState = MODULESTATE.NULL;
            mStatePrv = MODULESTATE.NULL;
            mNetworkProtocolLog = new NetworkProtocolLog();
            return true;
        }

        /// <summary>
        /// Returns false when the Type key is missing, when it names no known protocol (the type
        /// stays NULL and no parser is built), or when the thread fails to start. With isRunThread
        /// false no parsing thread is started, but the state still becomes RUN, and a caller can
        /// drive OnParse through GetParser.
        /// </summary>
        public bool OnRun(string name, ParamHelper paramHelper, bool isRunThread = true)
        {
            // Cleared first so that a failed run leaves GetParser returning null instead of a
            // parser from an earlier run.
            mNetworkProtocolParser = null;
            mProtocolName = name;
            PROTOCOLTYPE type;
            if (!GetProtocolType(name, paramHelper, out type))
            {
                return false;
            }
            mType = type;
            if (type == PROTOCOLTYPE.STR)
            {
                mNetworkProtocolParser = new NetworkProtocolParserSTR(name, mNetworkProtocolLog);
            }
            else if (type == PROTOCOLTYPE.DRAVERIA)
            {
                NetworkProtocolParserDRAVERIA pt = new NetworkProtocolParserDRAVERIA(name, mNetworkProtocolLog);
                mNetworkProtocolParser = pt;
                pt.LoadConfig(name, paramHelper);
            }
            else if (type == PROTOCOLTYPE.HLC)
            {
                mNetworkProtocolParser = new NetworkProtocolParserHLC(name, mNetworkProtocolLog);
            }
            else if (type == PROTOCOLTYPE.HVLC)
            {
                mNetworkProtocolParser = new NetworkProtocolParserHVLC(name, mNetworkProtocolLog);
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
            if (mNetworkProtocolParser == null)
            {
                return false;
            }
            mNetworkProtocolParser.LoadConfig(name, paramHelper);
            // This subscription routes every packet the new parser decodes into OnPacketReceived.
            mNetworkProtocolParser.PacketReceived += OnPacketReceived;

            // Must follow LoadConfig, because the field list it reads is filled by OnLoad inside
            // LoadConfig.
            LoadSensorDataField();

            
            if (isRunThread)
            {
                if (!mNetworkProtocolParser.Run())
                {
                    return false;
                }
            }
            mState = MODULESTATE.RUN;


            return true;
        }
        public NetworkProtocolParser GetParser()
        {
            return mNetworkProtocolParser;
        }

        /// <summary>
        /// Sets both the current and the saved state to STOP, so a later Resume finds no pause and
        /// the state stays STOP.
        /// </summary>
        public bool Stop()
        {
            mStatePrv = lanraDor.NetworkProtocolManager.MODULESTATE.STOP;
            mState = lanraDor.NetworkProtocolManager.MODULESTATE.STOP;
            if(mNetworkProtocolParser != null)
            {
                mNetworkProtocolParser.Stop();
            }
            return true;
        }
        /// <summary>
        /// Changes only the recorded state; the parser thread keeps running. The earlier state is
        /// saved only when not already paused, so RUN, Pause, Pause, Resume ends in RUN rather than
        /// PAUSE.
        /// </summary>
        public bool Pause()
        {
            if(mState != lanraDor.NetworkProtocolManager.MODULESTATE.PAUSE)
            {
                mStatePrv = mState;
            }
            mState = lanraDor.NetworkProtocolManager.MODULESTATE.PAUSE;
            return true;
        }
        /// <summary>
        /// Does nothing unless the state is PAUSE; otherwise it restores the state Pause saved.
        /// </summary>
        public bool Resume()
        {
            if(mState != lanraDor.NetworkProtocolManager.MODULESTATE.PAUSE)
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
        /// Matching is exact and case-sensitive against the raw Type value, unlike the lowercased
        /// copy the field manager keeps. An unrecognised string still returns true with type NULL,
        /// and OnRun then fails because no parser is built.
        /// </summary>
        private bool GetProtocolType(string name, ParamHelper paramHelper, out PROTOCOLTYPE type)
        {
            //协议参数 	
            type = PROTOCOLTYPE.NULL;
            if (paramHelper == null)
            {
                return false;
            }

            string typeStr;
            if (!paramHelper.GetParam("Communication/Protocols/" + name + "/ProtocolParams", "Type", out typeStr))
            {
                return false;
            }
            if (typeStr == "STRING")
            {
                type = PROTOCOLTYPE.STR;
            }
            else if (typeStr == "HeadFixedLengthCRC32")
            {
                type = PROTOCOLTYPE.DRAVERIA;
            }
            else if (typeStr == "HeadLengthCRC32")
            {
                type = PROTOCOLTYPE.HLC;
            }
            else if (typeStr == "HeadVarLengthCRC32")
            {
                type = PROTOCOLTYPE.HVLC;
            }
            else if (typeStr == "HeadLength")
            {
                type = PROTOCOLTYPE.HLP;
            }
            else if (typeStr == "HeadLengthProtocolCRC32")
            {
                type = PROTOCOLTYPE.HLPC;
            }
            else if (typeStr == "HeadVarLengthProtocolCRC32")
            {
                type = PROTOCOLTYPE.HVLPC;
            }

            return true;
        }


        /// <summary>
        /// Returns true whenever a parser exists, whatever the parser's own OnDatagramReceived
        /// reports.
        /// </summary>
        public bool OnDatagramReceived(string client, byte[] data, bool isStream)
        {

            if (mNetworkProtocolParser == null)
            {
                return false;
            }
            mNetworkProtocolParser.OnDatagramReceived(client, data, isStream);

            return true;
        }

        /// <summary>
        /// The map is rebuilt from scratch on each call, so a reload drops fields left from the
        /// previous configuration.
        /// </summary>
        private bool LoadSensorDataField()
        {
            if(mNetworkProtocolParser == null)
            {
                return false;
            }
            mSensorDataFieldList = new Dictionary<string, string>();
            List<NetworkProtocolField> fieldListCur = mNetworkProtocolParser.GetFieldList();
            if(fieldListCur != null)
            {
                foreach(NetworkProtocolField fieldCur in fieldListCur)
                {
                    if(fieldCur != null && fieldCur.Name != null && fieldCur.Unit != null && fieldCur.Name != "" && fieldCur.Unit != "")
                    {
                        // Dictionary.Add throws on a repeated key, so two unit-bearing fields with
                        // the same Name make OnRun throw instead of returning false.
                        mSensorDataFieldList.Add(fieldCur.Name, fieldCur.Unit);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Values are matched to names by index, so lists of different lengths are rejected; titles
        /// are not read. Example: names [temp, id], values [23.5, "abc"] and map {temp: C} raise
        /// one event (temp, C, 23.5), and id is skipped because it has no unit.
        /// </summary>
        public bool OnPacketReceived(string client,
            List<string> names, List<string> titles, List<object> values)
        {
            if (names == null)
            {
                return false;
            }
            if (values == null)
            {
                return false;
            }
            if(names.Count != values.Count)
            {
                return false;
            }
            
            if(mSensorDataFieldList == null)
            {
                return false;
            }
            // An empty map returns false, so a protocol whose fields have no units never reports
            // readings.
            if(mSensorDataFieldList.Count() <= 0)
            {
                return false;
            }

            // One timestamp is taken for the whole packet, so all of its readings share the same
            // time.
            DateTime datetime = DateTime.Now;
            int nameCount = names.Count;
            string name = "";
            string unit = "";
            double dataCur = 0.0;
            for(int i = 0;i < nameCount; i++)
            {
                name = names[i];
                if (mSensorDataFieldList.ContainsKey(name))
                {
                    unit = mSensorDataFieldList[name];
                    // Each value is parsed from its string form using the current culture;
                    // non-numeric values are skipped without notice.
                    if (double.TryParse(values[i].ToString(), out dataCur))
                    {
                        SensorDataReceived?.Invoke(mProtocolName, name, unit, datetime, dataCur);
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// The cast to the concrete class makes the call resolve to the most specific OnPacket that
        /// class exposes. Called through the base type, it would reach
        /// NetworkProtocolParser.OnPacket, which is non-virtual and always returns false. A null
        /// cast result means the parser does not match mType, and the method returns false.
        /// </summary>
        public bool OnPacket(List<string> names, List<string> titles, List<object> values, out byte[] buffer)
        {
            buffer = null;
            if (mType == PROTOCOLTYPE.STR)
            {
                NetworkProtocolParserSTR parser = mNetworkProtocolParser as NetworkProtocolParserSTR;
                if(parser == null)
                {
                    return false;
                }
                return parser.OnPacket(names, titles, values, out buffer);
            }
            else if (mType == PROTOCOLTYPE.DRAVERIA)
            {
                NetworkProtocolParserDRAVERIA parser = mNetworkProtocolParser as NetworkProtocolParserDRAVERIA;
                if (parser == null)
                {
                    return false;
                }
                return parser.OnPacket(names, titles, values, out buffer);
            }
            else if (mType == PROTOCOLTYPE.HLC)
            {
                NetworkProtocolParserHLC parser = mNetworkProtocolParser as NetworkProtocolParserHLC;
                if (parser == null)
                {
                    return false;
                }
                return parser.OnPacket(names, titles, values, out buffer);
            }
            else if (mType == PROTOCOLTYPE.HVLC)
            {
                NetworkProtocolParserHVLC parser = mNetworkProtocolParser as NetworkProtocolParserHVLC;
                if (parser == null)
                {
                    return false;
                }
                return parser.OnPacket(names, titles, values, out buffer);
            }
            else if (mType == PROTOCOLTYPE.HLP)
            {
                NetworkProtocolParserHLP parser = mNetworkProtocolParser as NetworkProtocolParserHLP;
                if (parser == null)
                {
                    return false;
                }
                return parser.OnPacket(names, titles, values, out buffer);
            }
            else if (mType == PROTOCOLTYPE.HLPC)
            {
                NetworkProtocolParserHLPC parser = mNetworkProtocolParser as NetworkProtocolParserHLPC;
                if (parser == null)
                {
                    return false;
                }
                return parser.OnPacket(names, titles, values, out buffer);
            }
            else if (mType == PROTOCOLTYPE.HVLPC)
            {
                NetworkProtocolParserHVLPC parser = mNetworkProtocolParser as NetworkProtocolParserHVLPC;
                if (parser == null)
                {
                    return false;
                }
                return parser.OnPacket(names, titles, values, out buffer);
            }

            // Reached when mType is NULL, for example before OnRun has succeeded.
            buffer = null;
            return false;
        }
    }
}
