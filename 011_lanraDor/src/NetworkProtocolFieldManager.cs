/*
 * Loads one protocol's settings and field definitions from a ParamHelper tree under
 * Communication/Protocols/<name>/ProtocolParams, then hands them out as lists. OnLoad has to run
 * first. It fills the buffer mode, the type string, two integer limits and the field list, and
 * every getter reads that shared state. The list getters build fresh lists of names, titles or
 * values and skip null entries, so a caller gets empty lists rather than null when nothing is
 * loaded. Caught exceptions are logged through the held log object, prefixed with the class and
 * method name.
 */
using sriConfiger;
using System;
using System.Collections.Generic;

namespace lanraDor
{
    public class NetworkProtocolFieldManager
    {
        /// <summary>
        /// Logger used by the error helpers; when it is null, logging is skipped without any error.
        /// </summary>
        private NetworkProtocolLog mLogManager;
        /// <summary>
        /// Fields in configuration order. OnLoad clears and refills the list each time, and
        /// GetFieldList returns it by reference, so callers holding it see any later reload.
        /// </summary>
        protected List<lanraDor.NetworkProtocolField> mNetworkProtocolFieldList;
        protected string mNetworkProtocolTypeStr;
        protected string mNetworkProtocolBufferModelStr;
        /// <summary>
        /// True treats received bytes as one continuous stream; false treats each datagram as a
        /// separate packet. It stays true until OnLoad reads BufferModel.
        /// </summary>
        protected bool mIsStreamProtocol;
        protected int mCheckFieldBeginIndex;
        protected int mPackageLengthMax;

        /// <summary>
        /// These defaults match the fallbacks OnLoad uses when optional keys are missing: stream
        /// mode, check index 2 and maximum length 0.
        /// </summary>
        public NetworkProtocolFieldManager(NetworkProtocolLog logManager)
        {
            mLogManager = logManager;

            mNetworkProtocolTypeStr = "";
            mNetworkProtocolBufferModelStr = "";

            mIsStreamProtocol = true;
            mCheckFieldBeginIndex = 2;
            mPackageLengthMax = 0;

            mNetworkProtocolFieldList = new List<NetworkProtocolField>();
        }

        public string GetNetworkProtocolTypeStr()
        {
            return mNetworkProtocolTypeStr;
        }
        public string GetNetworkProtocolBufferModelStr()
        {
            return mNetworkProtocolBufferModelStr;
        }
        public bool IsStreamProtocol()
        {
            return mIsStreamProtocol;
        }

        /// <summary>
        /// Returns false if the helper is null, or if BufferModel, Type or the child count cannot
        /// be read; missing integer keys fall back to defaults. The list is cleared first, so a
        /// failed reload leaves it empty, or only partly filled if an exception stops the loop.
        /// </summary>
        public bool OnLoad(string name, ParamHelper paramHelper)
        {
            try
            {
                if (paramHelper == null)
                {
                    return false;
                }
                if (mNetworkProtocolFieldList == null)
                {
                    return false;
                }
                mNetworkProtocolFieldList.Clear();

                string block = "Communication/Protocols/" + name;
                string paramStr = "";
                if (!paramHelper.GetParam(block + "/ProtocolParams", "BufferModel", out paramStr))
                {
                    return false;
                }
                // Lowercasing lets "Stream" or "STREAM" match as well; any unrecognised value
                // selects packet mode.
                paramStr = paramStr.ToLower();
                if (paramStr == "流协议" || paramStr == "stream")
                {
                    mIsStreamProtocol = true;
                }
                else
                {
                    mIsStreamProtocol = false;
                }

                if (!paramHelper.GetParam(block + "/ProtocolParams", "Type", out mNetworkProtocolTypeStr))
                {
                    return false;
                }
                // The type is stored lowercased, so comparisons against this string must use
                // lowercase.
                mNetworkProtocolTypeStr = mNetworkProtocolTypeStr.ToLower();

                // An out argument is always assigned by the callee, even when the read fails, so
                // the default has to be restored afterwards rather than relied on from the
                // constructor.
                if (!paramHelper.GetParamAsInt(block + "/ProtocolParams", "CheckFieldBeginIndex", out mCheckFieldBeginIndex))
                {
                    mCheckFieldBeginIndex = 2;
                }
                if (!paramHelper.GetParamAsInt(block + "/ProtocolParams", "PackageLengthMax", out mPackageLengthMax))
                {
                    mPackageLengthMax = 0;
                }
                // Each child node of ProtocolParams is a candidate field and is visited by index.
                int writeSubCount = 0;
                if (!paramHelper.GetParamSubCount(block + "/ProtocolParams", out writeSubCount))
                {
                    return false;
                }
                for (int i = 0; i < writeSubCount; i++)
                {
                    string subName;
                    string displayStr;
                    string defaultStr;
                    string typeStr;
                    // A child becomes a field only if Display, Value and Type all read
                    // successfully; otherwise it is skipped without logging.
                    if (paramHelper.GetParamSubName(block + "/ProtocolParams", i,
                        out subName) &&
                        paramHelper.GetParam(block + "/ProtocolParams/" + subName, "Display", out displayStr) &&
                        paramHelper.GetParam(block + "/ProtocolParams/" + subName, "Value", out defaultStr) &&
                        paramHelper.GetParam(block + "/ProtocolParams/" + subName, "Type", out typeStr))
                    {
                        int len = 0;
                        // Length is optional, and 0 is kept when it is absent.
                        if (!paramHelper.GetParamAsInt(block + "/ProtocolParams/" + subName, "Length", out len))
                        {
                            len = 0;
                        }
                        string unit;
                        // Unit is required as well. A child without a Unit key is dropped even
                        // though its other keys were read, while an empty Unit value still
                        // produces a field.
                        if (paramHelper.GetParam(block + "/ProtocolParams/" + subName, "Unit", out unit))
                        {
                            NetworkProtocolField protocolField = new(); 
                            protocolField.Name = subName;
                            protocolField.Title = displayStr;
                            protocolField.FieldByteLen = len;
                            protocolField.FieldTypeStr = typeStr;
                            // The configured Value goes into DefaultValueStr, not into Value.
                            protocolField.DefaultValueStr = defaultStr;
                            protocolField.Unit = unit;

                            mNetworkProtocolFieldList.Add(protocolField);

                        }
                    }
                }

                return true;
            }
            catch (Exception er)
            {
                WriteLogError("OnLoad", er.Message);
                return false;
            }
        }


        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public List<NetworkProtocolField> GetFieldList()
        {
            return mNetworkProtocolFieldList;
        }
        /// <summary>
        /// Entries with a null Name are skipped, so positions in names may not line up with
        /// GetFieldList.
        /// </summary>
        public bool GetFieldNames(out List<string> names)
        {
            names = null;
            try
            {
                names = new List<string>();
                if (mNetworkProtocolFieldList != null)
                {
                    foreach (NetworkProtocolField field in mNetworkProtocolFieldList)
                    {
                        if (field != null && field.Name != null)
                        {
                            names.Add(field.Name);
                        }
                    }
                }
                return true;
            }
            catch (Exception er)
            {
                WriteLogError("GetFieldNames", er.Message);
                return false;
            }
        }
        public bool GetFieldTitles(out List<string> titles)
        {
            titles = null;
            try
            {
                titles = new List<string>();
                if (mNetworkProtocolFieldList != null)
                {
                    foreach (NetworkProtocolField field in mNetworkProtocolFieldList)
                    {
                        if (field != null && field.Title != null)
                        {
                            titles.Add(field.Title);
                        }
                    }
                }
                return true;
            }
            catch (Exception er)
            {
                WriteLogError("GetFieldTitles", er.Message);
                return false;
            }
        }
        /// <summary>
        /// Collects only non-null Value objects, so its count can be smaller than the name list
        /// when some fields have no value.
        /// </summary>
        public bool GetFields(out List<object> fields)
        {
            fields = null;
            try
            {
                fields = new List<object>();
                if (mNetworkProtocolFieldList != null)
                {
                    foreach (NetworkProtocolField field in mNetworkProtocolFieldList)
                    {
                        if (field != null && field.Value != null)
                        {
                            fields.Add(field.Value);
                        }
                    }
                }
                return true;
            }
            catch (Exception er)
            {
                WriteLogError("GetFields", er.Message);
                return false;
            }
        }
        /// <summary>
        /// Logs at error level with the class and method name in brackets before the message.
        /// </summary>
        private void WriteLogError(string functionName, string infor)
        {
            if (mLogManager != null)
            {
                mLogManager.WriteLog(LOGTYPE.ERR, "[NetworkProtocolFieldManager]" + "[" + functionName + "]" + infor);
            }
        }
        private void WriteLog(LOGTYPE logType, string functionName, string infor)
        {
            if (mLogManager != null)
            {
                mLogManager.WriteLog(logType, "[NetworkProtocolFieldManager]" + "[" + functionName + "]" + infor);
            }
        }
    }
}
