/*
 * Builds and holds the ordered list of NetworkProtocolField objects for one named protocol read
 * from a parameter tree. OnLoad clears the list and reads the protocol's buffer mode and type. It
 * then creates a field for each configured sub-entry, setting length, type and default in the
 * order the field's setters require, and for names containing "Default" it also inserts generated
 * per-channel fields. The getters expose the list and its names, titles and current values in list
 * order. Exceptions are caught and passed to the optional log object.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace pelmeNex
{
    /// <summary>
    /// 网络协议字段序列
    /// </summary>
    public class NetworkProtocolFieldManager
    {
        /// <summary>
        /// 日志对象
        /// </summary>
        private NetworkProtocolLog mLogManager;

        /// <summary>
        /// 网络协议字段链表
        /// </summary>
        protected List<NetworkProtocolField> mNetworkProtocolFieldList;

        /// <summary>
        /// 网络协议类型
        /// </summary>
        protected string mNetworkProtocolTypeStr;

        /// <summary>
        /// 网络协议缓冲区模式
        /// </summary>
        protected string mNetworkProtocolBufferModelStr;
        /// <summary>
        /// 是否流协议
        /// </summary>
        protected bool mIsStreamProtocol;


        /// <summary>
        /// The log may be null, in which case the write helpers do nothing. Until OnLoad runs, the
        /// protocol counts as a stream protocol with empty type strings and no fields.
        /// </summary>
        public NetworkProtocolFieldManager(NetworkProtocolLog logManager)
        {
            mLogManager = logManager;

            mNetworkProtocolTypeStr = "";
            mNetworkProtocolBufferModelStr = "";
            mIsStreamProtocol = true;
            mNetworkProtocolFieldList = new List<NetworkProtocolField>();
        }

        /// <summary>
        /// 获取网络协议类型
        /// </summary>
        public string GetNetworkProtocolTypeStr()
        {
            return mNetworkProtocolTypeStr;
        }
        /// <summary>
        /// 获取网络协议缓冲区模式
        /// </summary>
        public string GetNetworkProtocolBufferModelStr()
        {
            return mNetworkProtocolBufferModelStr;
        }

        // 是否流协议
        public bool IsStreamProtocol()
        {
            return mIsStreamProtocol;
        }

        /// <summary>
        /// 加载网络协议
        /// </summary>
        public bool OnLoad(string name, sriConfiger.ParamHelper paramHelper, int ChNum = 0, bool IsADcountData = false)
        {
            try
            {
                // Returns false without touching the list when paramHelper is null. Later failures
                // return false after the list has been cleared, so a failed reload leaves an empty
                // or partly filled list and may already have changed the buffer mode.
                if (paramHelper == null)
                {
                    return false;
                }
                if (mNetworkProtocolFieldList == null)
                {
                    return false;
                }

                // 清空
                mNetworkProtocolFieldList.Clear();

                // 协议配置信息块开始
                string StrBlock = "Communication/Protocols/" + name;

                // 获取网络字段缓冲区模式
                string BufferModelStr;
                // The buffer mode is required, and a missing entry fails the whole load. All
                // settings are looked up under the Communication/Protocols/<name>/ProtocolParams
                // node.
                if (paramHelper.GetParam(StrBlock + "/ProtocolParams", "BufferModel", out BufferModelStr) == false)
                {
                    return false;
                }
                BufferModelStr = BufferModelStr.ToLower();
                mNetworkProtocolBufferModelStr = BufferModelStr;
                // Matching uses lowercased text. Any mode other than the two stream labels,
                // including an empty one, makes the protocol non-stream.
                if (BufferModelStr == "流协议" || BufferModelStr == "stream")
                {
                    mIsStreamProtocol = true;
                }
                else
                {
                    mIsStreamProtocol = false;
                }

                // 获取协议类型
                string PacketTypeStr;
                if (paramHelper.GetParam(StrBlock + "/ProtocolParams", "Type", out PacketTypeStr) == false)
                {
                    return false;
                }
                PacketTypeStr = PacketTypeStr.ToLower();
                mNetworkProtocolTypeStr = PacketTypeStr;

                int subCount;
                // The number of child entries under ProtocolParams drives the loop, and each child
                // is read by its index.
                if (paramHelper.GetParamSubCount(StrBlock + "/ProtocolParams", out subCount) == false)
                {
                    return false;
                }


                // 获取所有字段并生成链表
                for (int index = 0; index < subCount; index++)
                {
                    string SubName, SubDisplay, SubValue, SubType;
                    // An entry missing its name, Display, Value or Type is skipped silently rather
                    // than failing the load.
                    if (paramHelper.GetParamSubName(StrBlock + "/ProtocolParams", index, out SubName) == false
                        || paramHelper.GetParam(StrBlock + "/ProtocolParams/" + SubName, "Display", out SubDisplay) == false
                        || paramHelper.GetParam(StrBlock + "/ProtocolParams/" + SubName, "Value", out SubValue) == false
                        || paramHelper.GetParam(StrBlock + "/ProtocolParams/" + SubName, "Type", out SubType) == false)
                    {
                        continue;
                    }


                    // 判断是否需要读取Length
                    int SubLength;
                    // Length is optional; 0 lets the field derive its width from its type.
                    if (paramHelper.GetParamAsInt(StrBlock + "/ProtocolParams/" + SubName, "Length", out SubLength) == false)
                    {
                        SubLength = 0;
                    }
                    string SubUnit;
                    // Unit is required, so an entry without it is also skipped, and that skip
                    // happens before the channel check below.
                    if (paramHelper.GetParam(StrBlock + "/ProtocolParams/" + SubName, "Unit", out SubUnit) == false)
                    {
                        continue;
                    }
                    // Property order matters: FieldTypeStr must be set before DefaultValueStr,
                    // because parsing the default depends on FieldType. FieldTypeStr also resets
                    // Value, so each field's Value starts at zero rather than at its default.
                    NetworkProtocolField TempNetworkProtocolField = new NetworkProtocolField();
                    // 加载字段名称
                    TempNetworkProtocolField.Name = SubName;
                    // 加载字段描述
                    TempNetworkProtocolField.Title = SubDisplay;
                    // 加载字段长度
                    TempNetworkProtocolField.FieldByteLen = SubLength;
                    // 变量类型
                    TempNetworkProtocolField.FieldTypeStr = SubType;
                    // 默认值
                    TempNetworkProtocolField.DefaultValueStr = SubValue;
                    TempNetworkProtocolField.Unit = SubUnit;

                    // 加载成功
                    mNetworkProtocolFieldList.Add(TempNetworkProtocolField);

                    // For protocol names containing "Default", channel fields are inserted right
                    // after the entry at index subCount - 2, that is, before the last configured
                    // entry. For example, with 5 entries and ChNum 3 the order is entries 0-3,
                    // CH0, CH1, CH2, then entry 4. No channels are added if that entry was
                    // skipped, or if subCount is 1.
                    if (name.Contains("Default") && index == subCount - 2)
                    {
                        int readCount = ChNum;
                        if (readCount <= 0)
                        {
                            // A non-positive channel count fails the load here, after earlier
                            // fields have already been added.
                            return false;
                        }
                        int bytelen = 4;
                        string valueType = "float";

                        // Channels are 4-byte floats by default, or 2-byte big-endian UInt16
                        // values when IsADcountData is set. The mixed-case type name works because
                        // the field matches type names case-insensitively.
                        if (IsADcountData)
                        {
                            bytelen = 2;
                            valueType = "BEUInt16";
                        }


                        for (int propertyIndex = 0; propertyIndex < readCount; propertyIndex++)
                        {
                            NetworkProtocolField TempNetworkProtocolField2 = new NetworkProtocolField();
                            TempNetworkProtocolField2.Name = "CH" + propertyIndex.ToString();
                            TempNetworkProtocolField2.Title = "CH" + propertyIndex.ToString();
                            TempNetworkProtocolField2.FieldByteLen = bytelen;
                            TempNetworkProtocolField2.FieldTypeStr = valueType;
                            TempNetworkProtocolField2.DefaultValueStr = "0";
                            // Each channel takes the unit of the entry it follows and a default of
                            // 0.
                            TempNetworkProtocolField2.Unit = SubUnit;

                            // 加载成功
                            mNetworkProtocolFieldList.Add(TempNetworkProtocolField2);
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // 写错误日志
                WriteLogError("OnLoad", ex.Message);

                // Only the exception message is logged, not its stack trace.
                return false;
            }
        }
        /// <summary>
        /// 获取网络协议字段
        /// </summary>
        public List<NetworkProtocolField> GetFieldList()
        {
            // Returns the live list, so any additions or removals by a caller change the manager's
            // fields directly.
            return mNetworkProtocolFieldList;
        }
        /// <summary>
        /// 获取网络协议字段名字
        /// </summary>
        public bool GetFieldNames(out List<string> names)
        {
            // A new list is built on each call in field order; the output stays null only if an
            // exception escapes the loop.
            names = null;

            try
            {
                names = new List<string>();
                foreach (NetworkProtocolField Field in mNetworkProtocolFieldList)
                {
                    names.Add(Field.Name);
                }
                return true;
            }
            catch (Exception ex)
            {
                // 写错误日志
                WriteLogError("GetFieldNames", ex.Message);

                return false;
            }

        }
        /// <summary>
        /// 获取网络协议字段描述
        /// </summary>
        public bool GetFieldTitles(out List<string> titles)
        {
            titles = null;

            try
            {
                titles = new List<string>();
                foreach (NetworkProtocolField Field in mNetworkProtocolFieldList)
                {
                    titles.Add(Field.Title);
                }
                return true;
            }
            catch (Exception ex)
            {
                // 写错误日志
                WriteLogError("GetFieldTitles", ex.Message);

                return false;
            }
        }

        /// <summary>
        /// 获取字段值列表
        /// </summary>
        public bool GetFields(out List<object> fields)
        {
            fields = null;

            try
            {
                fields = new List<object>();
                foreach (NetworkProtocolField Field in mNetworkProtocolFieldList)
                {
                    // Each entry is the field's current boxed Value, which may be null, so the
                    // list lines up index-for-index with GetFieldNames.
                    fields.Add(Field.Value);
                }
                return true;
            }
            catch (Exception ex)
            {
                // 写错误日志
                WriteLogError("GetFields", ex.Message);

                return false;
            }
        }



        /// <summary>
        /// 写错误日志
        /// </summary>
        private void WriteLogError(string functionName, string infor)
        {
            if (mLogManager != null)
            {
                // Messages are prefixed with the class and method name, for example
                // "[NetworkProtocolFieldManager][OnLoad]" followed by the exception text.
                mLogManager.WriteLog(LOGTYPE.ERR, "[NetworkProtocolFieldManager][" + functionName + "]" + infor);
            }
        }

        /// <summary>
        /// 写日志
        /// </summary>
        private void WriteLog(LOGTYPE logType, string functionName, string infor)
        {
            if (mLogManager != null)
            {
                mLogManager.WriteLog(logType, "[NetworkProtocolFieldManager][" + functionName + "]" + infor);
            }
        }

    }
}
