/*
 * Parses received bytes against a field list: the first field's default bytes mark where a message
 * starts, the second field receives the text between the start and end markers, and the last
 * field's default bytes mark the end (a single zero byte when there are only two fields or that
 * default is empty). OnParse picks stream or packet mode. Stream mode scans the stream buffer and
 * tells it how many bytes to clear. Packet mode handles each buffered packet on its own. A found
 * message is raised through PacketReceived with the field names, titles and values, and the marker
 * bytes are looked up lazily on first search and kept in the two byte-array fields. OnPacket works
 * the other way, filling fields from name/value pairs and concatenating every field's bytes into
 * one outgoing buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using garnoNix;
using zenmeNo;


namespace lanraDor
{
    /// <summary>
    /// class: NetworkProtocolParserSTR
    /// 
    /// feature: 
    ///   储存网络协议的解析结构, 从xml配置文件中解析出来
    ///   解析收到的数据包, 根据xml配置文件中定义的结构进行解析
    ///   判断数据内容是否合法, 如果合法, 用objct型数据表达
    /// </summary>
    public class NetworkProtocolParserSTR : NetworkProtocolParser
    {
        #region member

        /// <summary>
        /// Start marker, read from the first field's default value bytes the first time a search
        /// needs it; while that lookup leaves it null, the lookup is retried on later calls.
        /// </summary>
        byte[] mNetworkProtocolHead;
        /// <summary>
        /// End marker, built lazily by GetNetworkProtocolTailByte; it is empty with fewer than two
        /// fields and at least one byte when a later lookup succeeds.
        /// </summary>
        byte[] mNetworkProtocolTail;

        #endregion

        #region constructor method

        /// <summary>
        /// Keeps the log manager in mLogManager, which both logging helpers check before writing.
        /// </summary>
        public NetworkProtocolParserSTR(string clientName, NetworkProtocolLog logManager) : base(clientName, logManager)
        {
            mLogManager = logManager;
        }

        #endregion

        #region virtual methods

        public override bool OnParse()
        {
            // Both paths return false only when their buffer or its read gives nothing, or when an
            // exception is logged.
            if (IsStreamProtocol()) return StreamProtocolParser();
            else return PacketProtocolParser();
        }

        #endregion

        #region parser function

        private bool StreamProtocolParser()
        {
            try
            {
                if (mStreamBuffer == null) return false;
                byte[] data = mStreamBuffer.ReadTry(0);
                if (data == null) return false;

                // The analyzer's result says how much to drop: a positive count is passed to
                // Clear, a negative one empties the buffer, and zero leaves the buffer untouched
                // for the next call.
                int validLenth = OnClientAnalyzeStreamProtocolData(data);
                if (validLenth > 0) mStreamBuffer.Clear(validLenth);
                else if (validLenth < 0) mStreamBuffer.Clear();

                // True means the buffer was examined, not that a message was found.
                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("StreamProtocolParser ", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns how many leading bytes the caller should clear: 0 to keep everything, otherwise
        /// a count ending where the end marker starts.
        /// </summary>
        private int OnClientAnalyzeStreamProtocolData(byte[] data)
        {
            try
            {
                if (mNetworkProtocolFieldList == null) return 0;
                if (data == null) return 0;
                if (data.Length == 0) return 0;

                int b_idx = 0;
                // With no start marker, all but the last head-length bytes are dropped, since
                // those could be the first part of a marker not yet fully received; e.g. 10 bytes
                // with a 2-byte head returns 8.
                if (!FindNetworkProtocolHeadIndex(data, out b_idx)) return Math.Max(0, data.Length - mNetworkProtocolHead.Length);

                int e_idx = 0;
                // A start marker with no end marker after it returns 0, so nothing is cleared yet.
                if (!FindNetworkProtocolTailIndex(data, b_idx + mNetworkProtocolHead.Length,
                                                  out e_idx)) return 0;

                // Every success path from here returns e_idx, the index where the end marker
                // begins.
                if (mNetworkProtocolFieldList.Count <= 1) return e_idx;
                // Example: head "AB", tail a zero byte, data x,A,B,h,i,0 gives b_idx 1 and e_idx
                // 5, so dataLen is 5 - 3 = 2 and the payload is "hi".
                int dataLen = e_idx - (b_idx + mNetworkProtocolHead.Length);
                if (dataLen <= 0) return e_idx;

                byte[] dataBuffer = new byte[dataLen];
                Array.Copy(data, b_idx + mNetworkProtocolHead.Length, dataBuffer, 0, dataLen);

                // Only the second field takes the payload; when it is not a string field the
                // message is skipped but its bytes are still counted as consumed.
                NetworkProtocolField fd = mNetworkProtocolFieldList[1];
                if (fd.FieldType != typeof(string)) return e_idx;

                fd.SetStringValueByte(dataBuffer, 0);

                List<string> names = null;
                if (!GetFieldNames(out names)) return e_idx;

                List<string> titles = null;
                if (!GetFieldTitles(out titles)) return e_idx;

                List<object> values = null;
                if (!GetFields(out values)) return e_idx;

                if (PacketReceived?.Invoke(mClientName, names, titles, values) == false) return e_idx;

                return e_idx;
            }
            catch (Exception ex)
            {
                WriteLogError("OnClientAnalyzeStreamProtocolData ", ex.Message);
                // Returning 1 makes the caller clear one byte instead of leaving the buffer as it
                // was.
                return 1;
            }
        }

        private bool PacketProtocolParser()
        {
            try
            {
                if (mPacketBuffer == null) return false;
                // Read returns an array of packets; each is analysed independently and its result
                // is not checked, so one bad packet does not stop the rest.
                byte[][] data = mPacketBuffer.Read(0, true);

                if (data == null) return false;

                foreach (var item in data)
                {
                    OnClientAnalyzePacketProtocolData(item);
                }

                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("PacketProtocolParser ", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Same extraction as the stream analyzer, but for one self-contained packet: a missing
        /// marker, empty payload or non-string second field returns false instead of a byte count.
        /// </summary>
        private bool OnClientAnalyzePacketProtocolData(byte[] data)
        {
            try
            {
                // Loading the head here lets a missing first field fail before any search runs.
                if (mNetworkProtocolHead == null) GetNetworkProtocolHeadByte();
                if (mNetworkProtocolHead == null) return false;
                if (mNetworkProtocolFieldList == null) return false;
                if (data == null) return false;
                if (data.Length == 0) return false;

                int b_idx = 0;
                if (!FindNetworkProtocolHeadIndex(data, out b_idx)) return false;

                int e_idx = 0;
                if (!FindNetworkProtocolTailIndex(data, b_idx + mNetworkProtocolHead.Length,
                                                  out e_idx)) return false;

                if (mNetworkProtocolFieldList.Count <= 1) return false;
                int dataLen = e_idx - (b_idx + mNetworkProtocolHead.Length);
                if (dataLen <= 0) return false;

                byte[] dataBuffer = new byte[dataLen];
                Array.Copy(data, b_idx + mNetworkProtocolHead.Length, dataBuffer, 0, dataLen);

                NetworkProtocolField fd = mNetworkProtocolFieldList[1];
                if (fd.FieldType != typeof(string)) return false;

                fd.SetStringValueByte(dataBuffer, 0);

                List<string> names = null;
                if (!GetFieldNames(out names)) return false;

                List<string> titles = null;
                if (!GetFieldTitles(out titles)) return false;

                List<object> values = null;
                if (!GetFields(out values)) return false;

                if (PacketReceived?.Invoke(mClientName, names, titles, values) == false) return false;

                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("OnClientAnalyzePacketProtocolData ", ex.Message);
                return false;
            }
        }

        public bool FindNetworkProtocolHeadIndex(byte[] data, out int headIndex)
        {
            headIndex = 0;

            try
            {
                if (mNetworkProtocolHead == null) GetNetworkProtocolHeadByte();
                if (mNetworkProtocolHead == null) return false;

                // The bound data.Length - head.Length means a match must leave at least one byte
                // after the head; e.g. a 2-byte head in 6 bytes is tried only at indexes 0 to 3.
                for (int i = 0; i < data.Length - mNetworkProtocolHead.Length; i++)
                {
                    bool isFind = true;

                    for (int j = 0; j < mNetworkProtocolHead.Length; j++)
                    {
                        if (data[i + j] != mNetworkProtocolHead[j])
                        {
                            isFind = false;
                            break;
                        }
                    }

                    if (isFind)
                    {
                        headIndex = i;
                        return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                WriteLogError("FindNetworkProtocolHeadIndex ", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The head comes from the default value bytes of the first field, and the lookup fails
        /// when the list is empty or that field is null.
        /// </summary>
        private bool GetNetworkProtocolHeadByte()
        {
            if (mNetworkProtocolFieldList == null) return false;
            if (mNetworkProtocolFieldList.Count <= 0) return false;

            NetworkProtocolField f = mNetworkProtocolFieldList[0];
            if (f == null) return false;

            if (!f.GetDefaultValueByte(out mNetworkProtocolHead)) return false;

            return true;
        }

        public bool FindNetworkProtocolTailIndex(byte[] data, int beginIndex, out int endIndex)
        {
            endIndex = 0;

            try
            {
                if (mNetworkProtocolTail == null) GetNetworkProtocolTailByte();
                if (mNetworkProtocolTail == null) return false;

                // The +1 lets the tail end exactly on the last byte; an empty tail matches at once
                // at beginIndex when beginIndex is at most data.Length.
                for (int i = beginIndex; i < data.Length - mNetworkProtocolTail.Length + 1; i++)
                {
                    bool isFind = true;

                    for (int j = 0; j < mNetworkProtocolTail.Length; j++)
                    {
                        if (data[i + j] != mNetworkProtocolTail[j])
                        {
                            isFind = false;
                            break;
                        }
                    }

                    if (isFind)
                    {
                        endIndex = i;
                        return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                WriteLogError("FindNetworkProtocolTailIndex ", ex.Message);
                return false;
            }
        }

        private bool GetNetworkProtocolTailByte()
        {
            if (mNetworkProtocolFieldList == null) return false;
            // With fewer than two fields there is no payload field, so the tail is left empty.
            if (mNetworkProtocolFieldList.Count < 2)
            {
                mNetworkProtocolTail = new byte[0];
                return true;
            }

            // With only head and string fields, the string is taken to end at a zero byte.
            if (mNetworkProtocolFieldList.Count == 2)
            {
                mNetworkProtocolTail = new byte[1];
                mNetworkProtocolTail[0] = 0;
                return true;
            }

            // With three or more fields, the last field's default bytes are the tail.
            NetworkProtocolField f = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
            if (f == null) return false;

            if (!f.GetDefaultValueByte(out mNetworkProtocolTail)) return false;
            // A null or empty default falls back to a single zero byte, so the search always has a
            // byte to match.
            if (mNetworkProtocolTail == null)
            {
                mNetworkProtocolTail = new byte[1];
                mNetworkProtocolTail[0] = 0;
            }
            if (mNetworkProtocolTail.Length == 0)
            {
                mNetworkProtocolTail = new byte[1];
                mNetworkProtocolTail[0] = 0;
            }

            return true;
        }

        #endregion

        #region formatter function

        /// <summary>
        /// Formatter : 
        ///    converts a vallenix value to a select vallenix
        ///</summary>
        public bool OnPacket(List<string> names, List<string> titles, List<object> values, out byte[] buffer)
        {
            // Resets every field to its default before applying the given values, so nothing from
            // an earlier call leaks into this buffer.
            buffer = null;
            if (mNetworkProtocolFieldList == null) return false;

            foreach (var item in mNetworkProtocolFieldList)
            {
                item.SetValueDefault();
            }

            // Pairs past the shorter of names and values are ignored, and each name sets only the
            // first field with that name; fields left unnamed, such as the markers, keep their
            // defaults.
            int minCount = Math.Min(names.Count, values.Count);
            for (int i = 0; i < minCount; i++)
            {
                foreach (var item in mNetworkProtocolFieldList)
                {
                    if (item.Name == names[i])
                    {
                        item.Value = values[i];
                        break;
                    }
                }
            }

            // The output size is the sum of each field's FieldValueByteLen.
            int bufferLen = 0;
            for (int i = 0; i < mNetworkProtocolFieldList.Count; i++)
            {
                bufferLen += mNetworkProtocolFieldList[i].FieldValueByteLen;
            }

            buffer = new byte[bufferLen];

            byte[] tempBuffer = null;
            int count = mNetworkProtocolFieldList.Count;
            int startIndex = 0;
            // Fields are written back to back in list order; a null field or failed conversion
            // returns false after buffer has already been allocated and partly filled.
            for (int i = 0; i < count; i++)
            {
                NetworkProtocolField f = mNetworkProtocolFieldList[i];
                if (f == null) return false;
                if (!f.GetValueByte(out tempBuffer)) return false;
                if (tempBuffer == null) return false;

                Array.Copy(tempBuffer, 0, buffer, startIndex, tempBuffer.Length);
                startIndex += tempBuffer.Length;
            }

            return true;
        }

        /// <summary>
        /// Returns the first field whose Name matches, or null when none does or there is no list.
        /// </summary>
        private NetworkProtocolField GetNetworkProtocolFieldByName(string name)
        {
            if (mNetworkProtocolFieldList == null) return null;

            foreach (NetworkProtocolField f in mNetworkProtocolFieldList)
            {
                if (f.Name == name) return f;
            }

            return null;
        }

        #endregion

        #region function

        /// <summary>
        /// Prefixes each error with the class and function names; nothing is written without a log
        /// manager.
        /// </summary>
        private void WriteLogError(string functionName, string infor)
        {
            if (mLogManager == null) return;
            mLogManager.WriteLog(LOGTYPE.ERR, "[NetworkProtocolParserSTR][" + functionName + "]" + infor);
        }

        /// <summary>
        /// Same as WriteLogError, but the caller chooses the severity.
        /// </summary>
        private void WriteLog(LOGTYPE logType, string functionName, string infor)
        {
            if (mLogManager == null) return;
            mLogManager.WriteLog(logType, "[NetworkProtocolParserSTR][" + functionName + "]" + infor);
        }

        #endregion
    }
}
