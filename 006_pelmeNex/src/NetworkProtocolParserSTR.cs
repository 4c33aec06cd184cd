/*
 * Parses and builds text frames delimited by a head and a tail marker. Field 0 supplies the head
 * bytes, field 1 receives the payload string, and the tail is the last field's default bytes or a
 * single zero byte. OnParse either scans the shared stream buffer for one head-to-tail frame per
 * call, returning a discard count, or walks every queued packet. In both paths only field 1 is
 * loaded from the received bytes before names, titles and values go to PacketReceived, while
 * OnPacket fills fields by name and concatenates their value bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace pelmeNex
{
    /// <summary>
    /// No length field or checksum is involved; frame boundaries come only from the head and tail
    /// byte sequences.
    /// </summary>
    public class NetworkProtocolParserSTR : NetworkProtocolParser
    {
        /// <summary>
        /// Head bytes from field 0's default value; null until the first head search loads them.
        /// </summary>
        private byte[] mNetworkProtocolHead;
        /// <summary>
        /// Tail bytes from the last field's default value, or a single zero byte; null until the
        /// first tail search, and while fewer than two fields exist.
        /// </summary>
        private byte[] mNetworkProtocolTail;
        public NetworkProtocolParserSTR(string clientName, NetworkProtocolLog logManager) : base(clientName, logManager)
        {
            mLogManager = logManager;
        }

        public override bool OnParse()
        {
            if (IsStreamProtocol() == true)
            {
                return StreamProtocolParser();
            }
            return PacketProtocolParser();
        }

        /// <summary>
        /// Returns true once data was read, even when nothing was discarded; false only for a
        /// missing buffer, no data, or a logged exception.
        /// </summary>
        private bool StreamProtocolParser()
        {
            try
            {
                if (mStreamBuffer == null)
                {
                    return false;
                }

                byte[] data = mStreamBuffer.ReadTry(0);
                if (data == null)
                {
                    return false;
                }

                int ret = OnClientAnalyzeStreamProtocolData(data);
                // ret counts leading bytes to drop; 0 leaves the buffer waiting for a complete
                // frame.
                if (ret > 0)
                {
                    mStreamBuffer.Clear(ret);
                }
                else if (ret < 0)
                {
                    mStreamBuffer.Clear();
                }

                return true;
            }
            catch (Exception ex)
            {
                this.WriteLogError("StreamProtocolParser ", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Decodes at most one frame from the first head and returns how many leading bytes to
        /// discard. Once a tail is found, the count is the tail's start index, so the bytes dropped
        /// stop before the tail itself.
        /// </summary>
        private int OnClientAnalyzeStreamProtocolData(byte[] data)
        {
            try
            {

                if (data == null)
                {
                    return 0;
                }
                if (data.Length == 0)
                {
                    return 0;
                }

                if (FindNetworkProtocolHeadIndex(data, out int headIndex) == false)
                {
                    // No head: all but the last head-length bytes are dropped, keeping a head that
                    // may be split across reads.
                    return Math.Max(0, data.Length - mNetworkProtocolHead.Length);
                }

                if (FindNetworkProtocolTailIndex(data, headIndex + mNetworkProtocolHead.Length, out int tailIndex) == false)
                {
                    // A head without a tail yet keeps everything until more bytes arrive.
                    return 0;
                }

                if (mNetworkProtocolFieldList.Count <= 1)
                {
                    return tailIndex;
                }

                // The payload is everything between the head's end and the tail's start. Example:
                // a 1-byte head at 2 and a tail at 10 give 10 - 3 = 7 payload bytes copied from
                // index 3.
                int length = tailIndex - (headIndex + mNetworkProtocolHead.Length);
                if (length <= 0)
                {
                    // An empty payload (tail right after the head) is dropped without notifying.
                    return tailIndex;
                }

                byte[] protocolData = new byte[length];
                Array.Copy(data, headIndex + mNetworkProtocolHead.Length, protocolData, 0, length);

                NetworkProtocolField field = mNetworkProtocolFieldList[1];
                // Only a string-typed field 1 can take the payload; otherwise the frame is
                // discarded.
                if (field.FieldType != typeof(string))
                {
                    return tailIndex;
                }

                // Only field 1 is set from the received bytes; the head, tail and any other fields
                // keep the values they already held.
                field.SetStringValueByte(protocolData, 0);


                if (GetFieldNames(out List<string> names) == false)
                {
                    return tailIndex;
                }
                if (GetFieldTitles(out List<string> titles) == false)
                {
                    return tailIndex;
                }
                if (GetFields(out List<object> values) == false)
                {
                    return tailIndex;
                }

                // Every outcome after the tail is found returns tailIndex, so whether delivery
                // succeeds does not change how much is discarded.
                if (this.PacketReceived?.Invoke(mClientName, names, titles, values) == false)
                {
                    return tailIndex;
                }



                return tailIndex;
            }
            catch (Exception ex)
            {
                this.WriteLogError("OnClientAnalyzeStreamProtocolData ", ex.Message);
                // Dropping one byte after an exception moves the buffer forward so the same bytes
                // are not retried at the same position.
                return 1;
            }
        }

        /// <summary>
        /// Handles every packet read from the packet buffer; individual results are ignored.
        /// </summary>
        private bool PacketProtocolParser()
        {
            try
            {
                if (mPacketBuffer == null)
                {
                    return false;
                }

                byte[][] packets = mPacketBuffer.Read(0, true);

                if (packets == null)
                {
                    return false;
                }

                foreach (byte[] packet in packets)
                {
                    OnClientAnalyzePacketProtocolData(packet);
                }
                return true;
            }
            catch (Exception ex)
            {
                this.WriteLogError("PacketProtocolParser ", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Unlike the JAKA parser, the head may sit anywhere in the packet. A packet without a
        /// tail, with an empty payload or with a non-string field 1 is rejected with false.
        /// </summary>
        private bool OnClientAnalyzePacketProtocolData(byte[] data)
        {
            try
            {

                if (data == null)
                {
                    return false;
                }
                if (data.Length == 0)
                {
                    return false;
                }

                if (FindNetworkProtocolHeadIndex(data, out int headIndex) == false)
                {
                    return false;
                }
                if (FindNetworkProtocolTailIndex(data, headIndex + mNetworkProtocolHead.Length, out int tailIndex) == false)
                {
                    return false;
                }

                if (mNetworkProtocolFieldList.Count <= 1)
                {
                    return false;
                }

                int length = tailIndex - (headIndex + mNetworkProtocolHead.Length);
                if (length <= 0)
                {
                    return false;
                }

                byte[] protocolData = new byte[length];
                Array.Copy(data, headIndex + mNetworkProtocolHead.Length, protocolData, 0, length);

                NetworkProtocolField field = mNetworkProtocolFieldList[1];
                if (field.FieldType != typeof(string))
                {
                    return false;
                }

                field.SetStringValueByte(protocolData, 0);



                if (GetFieldNames(out List<string> names) == false)
                {
                    return false;
                }

                if (GetFieldTitles(out List<string> titles) == false)
                {
                    return false;
                }
                if (GetFields(out List<object> values) == false)
                {
                    return false;
                }

                if (this.PacketReceived?.Invoke(mClientName, names, titles, values) == false)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                this.WriteLogError("OnClientAnalyzePacketProtocolData ", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the first position where the whole head matches. The head is loaded from field 0
        /// on first use, and a head that cannot be loaded fails every search.
        /// </summary>
        public bool FindNetworkProtocolHeadIndex(byte[] data, out int headIndex)
        {
            headIndex = 0;
            try
            {
                if (mNetworkProtocolHead == null)
                {
                    GetNetworkProtocolHeadByte();
                }

                if (mNetworkProtocolHead == null)
                {
                    return false;
                }

                bool bEqual;
                for (int i = 0; i < data.Length - mNetworkProtocolHead.Length; i++)
                {
                    bEqual = true;
                    for (int j = 0; j < mNetworkProtocolHead.Length; j++)
                    {
                        if (data[i + j] != mNetworkProtocolHead[j])
                        {
                            bEqual = false;
                            break;
                        }
                    }

                    if (bEqual == true)
                    {
                        headIndex = i;
                        return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                this.WriteLogError("FindNetworkProtocolHeadIndex ", ex.Message);
                return false;
            }
        }

        private bool GetNetworkProtocolHeadByte()
        {
            if (mNetworkProtocolFieldList.Count <= 0)
            {
                return false;
            }

            NetworkProtocolField field = mNetworkProtocolFieldList[0];
            if (field == null)
            {
                return false;
            }

            if (field.GetDefaultValueByte(out mNetworkProtocolHead) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Searches for the tail from beginIndex, so bytes inside the head are never matched; the
        /// bound includes the last position where the whole tail fits. Example: 10 bytes and a
        /// 1-byte tail check indices beginIndex through 9.
        /// </summary>
        public bool FindNetworkProtocolTailIndex(byte[] data, int beginIndex, out int endIndex)
        {
            endIndex = 0;
            try
            {
                if (mNetworkProtocolTail == null)
                {
                    GetNetworkProtocolTailByte();
                }

                if (mNetworkProtocolTail == null)
                {
                    return false;
                }

                bool bEqual;
                for (int i = beginIndex; i < data.Length - mNetworkProtocolTail.Length + 1; i++)
                {
                    bEqual = true;
                    for (int j = 0; j < mNetworkProtocolTail.Length; j++)
                    {
                        if (data[i + j] != mNetworkProtocolTail[j])
                        {
                            bEqual = false;
                            break;
                        }
                    }

                    if (bEqual == true)
                    {
                        endIndex = i;
                        return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                this.WriteLogError("FindNetworkProtocolTailIndex ", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Fewer than two fields leave the tail null, so tail searches fail; exactly two use a
        /// single zero byte. More fields use the last field's default bytes, with a null or empty
        /// default replaced by a single zero byte.
        /// </summary>
        private bool GetNetworkProtocolTailByte()
        {
            if (mNetworkProtocolFieldList.Count < 2)
            {
                return true;
            }
            if (mNetworkProtocolFieldList.Count == 2)
            {
                mNetworkProtocolTail = new byte[1];
                mNetworkProtocolTail[0] = 0;

                return true;
            }

            NetworkProtocolField field = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
            if (field == null)
            {
                return false;
            }

            if (field.GetDefaultValueByte(out mNetworkProtocolTail) == false)
            {
                return false;
            }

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

        /// <summary>
        /// Builds one outgoing frame with no checksum. The buffer size is the sum of
        /// FieldValueByteLen taken after the names are applied, so it follows the current values,
        /// such as the payload string's length.
        /// </summary>
        public bool OnPacket(List<string> names, List<string> titles, List<object> values, out byte[] buffer)
        {
            buffer = null;
            for (int i = 0; i < mNetworkProtocolFieldList.Count; i++)
            {
                mNetworkProtocolFieldList[i].SetValueDefault();
            }

            // Values are matched to names by position, up to the shorter list, and each name sets
            // the first field with that Name.
            int count = Math.Min(names.Count, values.Count);
            for (int i = 0; i < count; i++)
            {
                for (int j = 0; j < mNetworkProtocolFieldList.Count; j++)
                {
                    if (mNetworkProtocolFieldList[j].Name == names[i])
                    {
                        mNetworkProtocolFieldList[j].Value = values[i];
                        break;
                    }
                }
            }
            int length = 0;
            for (int i = 0; i < mNetworkProtocolFieldList.Count; i++)
            {
                length += mNetworkProtocolFieldList[i].FieldValueByteLen;
            }

            buffer = new byte[length];
            byte[] fieldBuffer = null;
            count = mNetworkProtocolFieldList.Count;
            int index = 0;
            NetworkProtocolField field;
            for (int i = 0; i < count; i++)
            {
                field = mNetworkProtocolFieldList[i];
                if (field == null)
                {
                    return false;
                }
                if (field.GetValueByte(out fieldBuffer) == false)
                {
                    return false;
                }
                if (fieldBuffer == null)
                {
                    return false;
                }
                // Fields are written back to back in list order; the head and tail come from their
                // default values unless named.
                Array.Copy(fieldBuffer, 0, buffer, index, fieldBuffer.Length);
                index += fieldBuffer.Length;
            }

            return true;
        }
        /// <summary>
        /// Returns the first field whose Name matches, or null.
        /// </summary>
        private NetworkProtocolField GetNetworkProtocolFieldByName(string name)
        {
            foreach (NetworkProtocolField field in mNetworkProtocolFieldList)
            {
                if (field.Name == name)
                {
                    return field;
                }
            }
            return null;
        }

        /// <summary>
        /// Tags messages with the parser name and function name; nothing is written when
        /// mLogManager is null.
        /// </summary>
        private void WriteLogError(string functionName, string infor)
        {
            if (mLogManager != null)
            {
                mLogManager.WriteLog(LOGTYPE.ERR, "[NetworkProtocolParserSTR][" + functionName + "]" + infor);
            }
        }
        /// <summary>
        /// Same as WriteLogError but with a caller-chosen log type.
        /// </summary>
        private void WriteLog(LOGTYPE logType, string functionName, string infor)
        {
            if (mLogManager != null)
            {
                mLogManager.WriteLog(logType, "[NetworkProtocolParserSTR][" + functionName + "]" + infor);
            }
        }
    }
}
