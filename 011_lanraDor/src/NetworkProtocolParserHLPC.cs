/*
 * Decodes and encodes fixed-layout frames described by the ordered field list
 * mNetworkProtocolFieldList, whose first field's default bytes act as the frame head and whose
 * last field holds a checksum. OnParse routes incoming data to one of two paths. The stream path
 * searches the buffered bytes for a head, then validates and consumes one frame per call. The
 * packet path treats each received buffer as exactly one frame starting at offset 0. Both paths
 * run the same steps in order: find the head, read the length field, check fields 2 and 3 against
 * their defaults, check the total length, load every field, verify the checksum, then pass names,
 * titles and values to PacketReceived. The field objects themselves carry the decoded values, so
 * each step reads what the previous step wrote, and OnPacket reuses those same objects to build
 * outgoing frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Crc;
using zenmeNo;

namespace lanraDor
{
    public class NetworkProtocolParserHLPC : NetworkProtocolParser
    {
        /// <summary>
        /// Total frame size in bytes, the sum of every field's FieldByteLen; computed lazily by
        /// GetNetworkProtocolLength whenever it is still zero or less, then reused.
        /// </summary>
        private int mProtocolLength;
        /// <summary>
        /// Frame size minus the first two fields, which is the value the second field is expected
        /// to carry; for field lengths 2, 2, 4, 2, 8, 4 the total is 22 and this is 18.
        /// </summary>
        private int mProtocolDataLength;
        /// <summary>
        /// Head bytes taken from the default value of field 0; null until
        /// GetNetworkProtocolHeadByte succeeds, and every head search compares against it.
        /// </summary>
        private Byte[] mNetworkProtocolHead;

        public NetworkProtocolParserHLPC(string clientName, NetworkProtocolLog logManager) : base(clientName, logManager)
        {
            // Keeps the given log manager in mLogManager, which WriteLogError and WriteLog check
            // for null before writing.
            this.mLogManager = logManager;
        }

        /// <summary>
        /// Chooses the parse path from IsStreamProtocol and returns that path's result; false means
        /// no buffer, no data or an exception, not a rejected frame.
        /// </summary>
        public override bool OnParse()
        {
            if (IsStreamProtocol())
            {
                return StreamProtocolParser();
            }
            else
            {
                return PacketProtocolParser();
            }
        }

        #region stream parser

        /// <summary>
        /// Reads the buffered stream bytes, runs one analysis pass and trims the buffer by the
        /// count it returns: a positive count drops that many leading bytes, a negative one empties
        /// the buffer, and zero keeps everything so the next call can retry with more bytes. At
        /// most one frame is handled per call, so bytes after it stay buffered.
        /// </summary>
        private bool StreamProtocolParser()
        {
            try
            {
                if (mStreamBuffer == null)
                {
                    return false;
                }

                byte[]? data = mStreamBuffer.ReadTry(0);
                if (data == null)
                {
                    return false;
                }

                int analyzeConsumeBytes = OnClientAnalyzeStreamProtocolData(data);
                if (analyzeConsumeBytes > 0)
                {
                    // Drops only the consumed prefix, so a partial frame, or the tail kept for a
                    // head split across reads, survives until more data arrives.
                    mStreamBuffer.Clear(analyzeConsumeBytes);
                }
                else if (analyzeConsumeBytes < 0)
                {
                    mStreamBuffer.Clear();
                }

                // Returns true even when nothing was consumed, so true means the pass ran, not
                // that a frame was found.
                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("StreamProtocolParser", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns how many leading bytes of data the caller may discard. Bytes before a found head
        /// are dropped. A frame that is still incomplete keeps its head so a later pass can retry,
        /// while a complete frame that fails a later check, or is delivered, is skipped up to its
        /// end.
        /// </summary>
        private int OnClientAnalyzeStreamProtocolData(byte[] data)
        {
            try
            {
                // The head is fetched once from field 0; without it nothing can be matched, so
                // returning 0 leaves the buffer untouched.
                if (mNetworkProtocolHead == null && !GetNetworkProtocolHeadByte())
                {
                    return 0;
                }

                int headIndex;
                // Example for a missing head: with 100 buffered bytes and a 2-byte head, 98 bytes
                // are consumed and the last 2 are kept. Math.Max keeps the count at zero when the
                // data is shorter than the head.
                if (!FindNetworkProtocolHeadIndex(data, out headIndex))
                {
                    // 未找到包头时清除之前的数据；同时，这里保留包头长度的字节不清除
                    return Math.Max(0, data.Length - mNetworkProtocolHead.Length);
                }

                int protocolLen;
                int protocolDataLen;
                // Failure here covers both a frame whose leading fields or body have not fully
                // arrived and missing configuration; either way only the bytes before the head are
                // consumed, and the head waits in the buffer.
                if (!GetProtocolLengthFromPacketData(data, headIndex, out protocolLen, out protocolDataLen))
                {
                    return headIndex;
                }

                // protocolLen is the size the frame declares for itself. Example: head at 4,
                // 2-byte first and second fields, and a second-field value of 18 give protocolLen
                // 22, so 26 bytes are consumed.
                if (!CheckProtocolName(data, headIndex))
                {
                    // 如果协议名称不合法，则直接不再分析这段数据
                    // 这里略过协议长度这段数据
                    return headIndex + protocolLen;
                }

                int endIndex;
                bool isLenFieldError;
                // After a length mismatch the skip uses the configured mProtocolDataLength. Any
                // other false result, such as the configured frame not yet being fully buffered,
                // keeps the head for the next pass.
                if (!CheckProtocolLength(data, headIndex, out endIndex, out isLenFieldError))
                {
                    // 长度字段计算结果和配置文件不符时，则需要略过这段数据；需要继续检测剩余数据，不作为错误数据处理
                    if (isLenFieldError)
                    {
                        return headIndex + mProtocolDataLength;
                    }

                    return headIndex;
                }

                // From here the whole configured frame is present, so any failure discards it up
                // to endIndex instead of waiting for more bytes.
                if (!SetNetworkProtocolValues(data, headIndex))
                {
                    return endIndex;
                }

                // Must follow SetNetworkProtocolValues, since the checksum is computed from the
                // values just loaded into the field objects.
                if (!CheckProtocolCRC())
                {
                    return endIndex;
                }

                List<string> names;
                if (!GetFieldNames(out names))
                {
                    return endIndex;
                }

                List<string> titles;
                if (!GetFieldTitles(out titles))
                {
                    return endIndex;
                }

                List<object?> values;
                if (!GetFields(out values))
                {
                    return endIndex;
                }

                // 回调消息包网络协议
                if (PacketReceived?.Invoke(mClientName, names, titles, values) == false)
                {
                    return endIndex;
                }

                // The frame is consumed whatever the callback returns, so a listener that rejects
                // a frame does not cause it to be parsed again.
                return endIndex;
            }
            catch (Exception ex)
            {
                WriteLogError("OnClientAnalyzeStreamProtocolData", ex.Message);
                // An unexpected exception consumes a single byte, so the next pass starts one
                // position later instead of hitting the same bytes again.
                return 1;
            }
        }

        #endregion stream parser

        #region packet parser

        /// <summary>
        /// Takes all queued packets at once and analyses each as a separate frame. A failed packet
        /// is dropped without stopping the rest, and the result reports only whether the queue
        /// could be read.
        /// </summary>
        private bool PacketProtocolParser()
        {
            try
            {
                if (mPacketBuffer == null)
                {
                    return false;
                }

                byte[][]? buffers = mPacketBuffer.Read(0, true);
                if (buffers == null)
                {
                    return false;
                }

                foreach (byte[] buffer in buffers)
                {
                    OnClientAnalyzePacketProtocolData(buffer);
                }

                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("PacketProtocolParser", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs the same checks as the stream path, but because a packet is a complete unit, any
        /// failure rejects it with false instead of producing a skip count.
        /// </summary>
        private bool OnClientAnalyzePacketProtocolData(byte[] data)
        {
            try
            {
                if (data == null)
                {
                    return false;
                }

                if (data.Length < 6)
                {
                    return false;
                }

                int headIndex;
                if (!FindNetworkProtocolHeadIndex(data, out headIndex))
                {
                    return false;
                }

                // A packet must start with the head; a head found later in the buffer counts as a
                // bad packet and no resynchronisation is attempted.
                if (headIndex != 0)
                {
                    return false;
                }

                int protocolLen;
                int protocolDataLen;
                if (!GetProtocolLengthFromPacketData(data, headIndex, out protocolLen, out protocolDataLen))
                {
                    return false;
                }

                if (!CheckProtocolName(data, headIndex))
                {
                    return false;
                }

                int endIndex;
                bool isLenFieldError;
                if (!CheckProtocolLength(data, headIndex, out endIndex, out isLenFieldError))
                {
                    return false;
                }

                // Full field loading happens only after the name and length checks, but those
                // checks have already written fields 0 to 3, so a rejected packet can leave those
                // fields holding its bytes.
                if (!SetNetworkProtocolValues(data, headIndex))
                {
                    return false;
                }

                if (!CheckProtocolCRC())
                {
                    return false;
                }

                List<string> names;
                if (!GetFieldNames(out names))
                {
                    return false;
                }

                List<string> titles;
                if (!GetFieldTitles(out titles))
                {
                    return false;
                }

                List<object?> values;
                if (!GetFields(out values))
                {
                    return false;
                }

                // 回调消息包网络协议
                if (PacketReceived?.Invoke(mClientName, names, titles, values) == false)
                {
                    // Unlike the stream path, a false from the listener is reported as a failed
                    // packet.
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("OnClientAnalyzePacketProtocolData", ex.Message);
                return false;
            }
        }

        #endregion packet parser

        #region 公用函数

        /// <summary>
        /// 从网络消息中寻找包头
        /// </summary>
        public bool FindNetworkProtocolHeadIndex(byte[] data, out int headIndex)
        {
            // Scans byte by byte and returns the first offset where every head byte matches;
            // headIndex stays 0 when nothing is found, so callers must test the result, not the
            // index.
            headIndex = 0;

            try
            {
                if (mNetworkProtocolHead == null)
                {
                    // Loads the head lazily, so this public method also works before any stream
                    // analysis has run.
                    GetNetworkProtocolHeadByte();
                }

                if (mNetworkProtocolHead == null)
                {
                    return false;
                }

                bool isHead;
                // Candidate offsets run from 0 up to, but not including, data.Length minus the
                // head length; for 10 bytes and a 2-byte head that is offsets 0 to 7.
                for (int i = 0; i < data.Length - mNetworkProtocolHead.Length; i++)
                {
                    isHead = true;
                    for (int j = 0; j < mNetworkProtocolHead.Length; j++)
                    {
                        if (data[i + j] != mNetworkProtocolHead[j])
                        {
                            isHead = false;
                            break;
                        }
                    }

                    if (isHead)
                    {
                        headIndex = i;
                        return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                WriteLogError("FindNetworkProtocolHeadIndex", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Converts field 0's configured default into head bytes stored in mNetworkProtocolHead; a
        /// null or empty field list, a null first field or a failed conversion returns false, and
        /// callers retry on their next use.
        /// </summary>
        private bool GetNetworkProtocolHeadByte()
        {
            if (mNetworkProtocolFieldList == null)
            {
                return false;
            }

            if (mNetworkProtocolFieldList.Count <= 0)
            {
                return false;
            }

            NetworkProtocolField? field = mNetworkProtocolFieldList[0];
            if (field == null)
            {
                return false;
            }

            if (!field.GetDefaultValueByte(out this.mNetworkProtocolHead))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the first two fields at headIndex and uses the second field's value, read as an
        /// int, as the body length the frame declares; protocolLen adds the sizes of those two
        /// fields. Example: 2-byte fields holding 18 give protocolLen 22.
        /// </summary>
        public bool GetProtocolLengthFromPacketData(byte[] data, int headIndex, out int protocolLen, out int protocolDataLen)
        {
            protocolLen = 0;
            protocolDataLen = 0;

            try
            {
                // Triggers the lazy size calculation; mProtocolDataLength must also come out
                // positive, which needs fields beyond the first two with a non-zero total size.
                if (mProtocolLength <= 0)
                {
                    GetNetworkProtocolLength();
                }

                if (mProtocolLength <= 0)
                {
                    return false;
                }

                if (mProtocolDataLength <= 0)
                {
                    return false;
                }

                if (mNetworkProtocolFieldList == null)
                {
                    return false;
                }

                if (mNetworkProtocolFieldList.Count < 2)
                {
                    return false;
                }

                // Requires more bytes than the two leading fields occupy, so reading field 1
                // cannot run past the end of data.
                if (data.Length <= headIndex + mNetworkProtocolFieldList[0].FieldByteLen + mNetworkProtocolFieldList[1].FieldByteLen)
                {
                    return false;
                }

                NetworkProtocolField lenField = mNetworkProtocolFieldList[0];
                // SetValueByte stores the decoded bytes in the shared field object, overwriting
                // whatever an earlier frame or OnPacket left there.
                if (!lenField.SetValueByte(data, headIndex))
                {
                    return false;
                }

                NetworkProtocolField verField = mNetworkProtocolFieldList[1];
                if (!verField.SetValueByte(data, headIndex + lenField.FieldByteLen))
                {
                    return false;
                }

                // A frame whose field 1 cannot be read as an int is rejected at this point.
                if (!verField.GetValueAsInt(out protocolDataLen))
                {
                    return false;
                }

                protocolLen = protocolDataLen + mNetworkProtocolFieldList[0].FieldByteLen + mNetworkProtocolFieldList[1].FieldByteLen;
                if (data.Length < headIndex + protocolDataLen)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("GetProtocolLengthFromPacketData", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Validates the frame against the configured layout rather than its own declaration: the
        /// second field must equal mProtocolDataLength, and the whole configured frame must be
        /// buffered. Example: head at 5 and mProtocolLength 22 need at least 27 bytes and give
        /// endIndex 27.
        /// </summary>
        public bool CheckProtocolLength(byte[] data, int headIndex, out int endIndex, out bool isLenFieldError)
        {
            isLenFieldError = false;
            endIndex = headIndex;

            try
            {
                if (mProtocolLength <= 0)
                {
                    GetNetworkProtocolLength();
                }

                if (mProtocolLength <= 0)
                {
                    return false;
                }

                if (mProtocolDataLength <= 0)
                {
                    return false;
                }

                if (mNetworkProtocolFieldList == null)
                {
                    return false;
                }

                if (mNetworkProtocolFieldList.Count < 2)
                {
                    return false;
                }

                // Reads fields 0 and 1 again, so this check does not depend on
                // GetProtocolLengthFromPacketData having run first.
                NetworkProtocolField lenField = mNetworkProtocolFieldList[0];
                if (!lenField.SetValueByte(data, headIndex))
                {
                    return false;
                }

                NetworkProtocolField verField = mNetworkProtocolFieldList[1];
                if (!verField.SetValueByte(data, headIndex + lenField.FieldByteLen))
                {
                    return false;
                }

                int value;
                if (!verField.GetValueAsInt(out value))
                {
                    return false;
                }

                // A mismatch sets isLenFieldError, which lets the stream caller skip past this
                // head and keep scanning the remaining bytes.
                if (value != mProtocolDataLength)
                {
                    isLenFieldError = true;
                    endIndex = headIndex + mProtocolLength;
                    return false;
                }

                // Too few bytes is not a length error: isLenFieldError stays false and endIndex
                // stays at headIndex, which tells the stream caller to wait.
                if (data.Length < mProtocolLength + headIndex)
                {
                    return false;
                }

                endIndex = headIndex + mProtocolLength;

                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("CheckProtocolLength", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Sums the FieldByteLen of every configured field into mProtocolLength and subtracts the
        /// first two fields to get mProtocolDataLength. Callers recompute only while
        /// mProtocolLength is zero or less, so a field list changed later is not remeasured.
        /// </summary>
        private bool GetNetworkProtocolLength()
        {
            try
            {
                if (mNetworkProtocolFieldList == null)
                {
                    return false;
                }

                if (mNetworkProtocolFieldList.Count < 2)
                {
                    return false;
                }

                // Reset before summing so a repeated call does not add onto an earlier total.
                mProtocolLength = 0;
                foreach (NetworkProtocolField field in mNetworkProtocolFieldList)
                {
                    mProtocolLength += field.FieldByteLen;
                }

                mProtocolDataLength = mProtocolLength - (mNetworkProtocolFieldList[0]).FieldByteLen - (mNetworkProtocolFieldList[1]).FieldByteLen;
                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("GetNetworkProtocolLength", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Loads fields 0 to 3 from the frame, then requires fields 2 and 3 to equal their
        /// configured defaults. Values are unboxed as uint and ushort, so a field holding any other
        /// boxed type throws, and the caught exception yields false. A field list with fewer than
        /// four entries fails the same way through the indexer.
        /// </summary>
        public bool CheckProtocolName(byte[] data, int headIndex)
        {
            try
            {
                if (mNetworkProtocolFieldList == null)
                {
                    return false;
                }

                // 从数据中将协议名字段读取出来
                int index;
                index = headIndex;
                NetworkProtocolField lenField = mNetworkProtocolFieldList[0];
                if (!lenField.SetValueByte(data, index))
                {
                    return false;
                }

                index += lenField.FieldByteLen;
                NetworkProtocolField versionField = mNetworkProtocolFieldList[1];
                if (!versionField.SetValueByte(data, index))
                {
                    return false;
                }

                index += versionField.FieldByteLen;
                NetworkProtocolField typeField = mNetworkProtocolFieldList[2];
                if (!typeField.SetValueByte(data, index))
                {
                    return false;
                }

                index += typeField.FieldByteLen;
                NetworkProtocolField lengthField = mNetworkProtocolFieldList[3];
                if (!lengthField.SetValueByte(data, index))
                {
                    return false;
                }

                if (typeField.DefaultValue == null)
                {
                    return false;
                }
                if (lengthField.DefaultValue == null)
                {
                    return false;
                }
                if (typeField.Value == null)
                {
                    return false;
                }
                if (lengthField.Value == null)
                {
                    return false;
                }

                uint type = (uint)typeField.DefaultValue;
                ushort version = (ushort)lengthField.DefaultValue;
                uint typeValue = (uint)typeField.Value;
                ushort versionValue = (ushort)lengthField.Value;
                if (type != typeValue)
                {
                    return false;
                }

                if (version != versionValue)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("CheckProtocolName", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Decodes every field in order from headIndex, each starting where the previous one ends.
        /// A single field's SetValueByte result is not checked, so this returns true unless the
        /// list is null or an exception occurs.
        /// </summary>
        public bool SetNetworkProtocolValues(byte[] data, int headIndex)
        {
            try
            {
                if (mNetworkProtocolFieldList == null)
                {
                    return false;
                }

                int index = headIndex;
                foreach (NetworkProtocolField field in mNetworkProtocolFieldList)
                {
                    field.SetValueByte(data, index);
                    index += field.FieldByteLen;
                }

                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("SetNetworkProtocolValues", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Picks the checksum routine from the name of the last field: CRC32, ZLibCRC32 or SUM,
        /// with any other name falling back to CRC32.
        /// </summary>
        public bool CheckProtocolCRC()
        {
            if (mNetworkProtocolFieldList == null)
            {
                return false;
            }

            // With an empty list the index is -1 and the indexer throws; the parse callers in this
            // class catch it in their own handlers.
            NetworkProtocolField? checkSumField = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
            if (checkSumField == null)
            {
                return false;
            }

            if (checkSumField.Name == "CRC32")
            {
                return CheckProtocolCRC32();
            }
            else if (checkSumField.Name == "ZLibCRC32")
            {
                return CheckProtocolZLibCRC32();
            }
            else if (checkSumField.Name == "SUM")
            {
                return CheckProtocolSUM();
            }

            return CheckProtocolCRC32();
        }

        /// <summary>
        /// Concatenates the byte values of the fields from mCheckFieldBeginIndex up to but
        /// excluding the last, computes their CRC with zenmeNo.CRC and compares it with the last
        /// field's value, which must be a boxed uint for the cast to succeed.
        /// </summary>
        public bool CheckProtocolCRC32()
        {
            try
            {
                if (mNetworkProtocolFieldList == null)
                {
                    return false;
                }

                MemoryStream checkfiledArrayList = new MemoryStream();
                for (int index = mCheckFieldBeginIndex; index < mNetworkProtocolFieldList.Count - 1; index++)
                {
                    byte[]? data;
                    if (!mNetworkProtocolFieldList[index].GetValueByte(out data))
                    {
                        return false;
                    }

                    if (data == null)
                    {
                        return false;
                    }

                    checkfiledArrayList.Write(data, 0, data.Length);
                }

                byte[] buffer = checkfiledArrayList.ToArray();
                uint checksumValue = zenmeNo.CRC.GetCRC32(buffer, 0, (uint)buffer.Length);

                object? value = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value;
                if (value == null)
                {
                    return false;
                }

                UInt32 checksumField = (UInt32)value;
                if (checksumValue != checksumField)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("CheckProtocolCRC", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Covers the same fields as CheckProtocolCRC32, but computes the checksum with the Ionic
        /// CRC32 class over a stream.
        /// </summary>
        public bool CheckProtocolZLibCRC32()
        {
            try
            {
                if (mNetworkProtocolFieldList == null)
                {
                    return false;
                }

                MemoryStream buffers = new MemoryStream();
                for (int index = mCheckFieldBeginIndex; index < mNetworkProtocolFieldList.Count - 1; index++)
                {
                    byte[]? data;
                    if (!mNetworkProtocolFieldList[index].GetValueByte(out data))
                    {
                        return false;
                    }

                    if (data == null)
                    {
                        return false;
                    }

                    buffers.Write(data, 0, data.Length);
                }

                Ionic.Crc.CRC32 crc = new Ionic.Crc.CRC32();
                // Rewinds the stream, because writing left the position at the end and the CRC
                // would otherwise be computed over no bytes.
                buffers.Position = 0;
                uint crc32 = (uint)crc.GetCrc32(buffers);
                object? value = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value;
                if (value == null)
                {
                    return false;
                }

                UInt32 checksumField = (UInt32)value;

                if (crc32 != checksumField)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("CheckProtocolCRC ", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Adds the covered bytes into a single byte that wraps modulo 256. For bytes 0xF0 and 0x20
        /// the total 0x110 wraps to 0x10, which must equal the last field's value unboxed as byte.
        /// </summary>
        public bool CheckProtocolSUM()
        {
            try
            {
                if (mNetworkProtocolFieldList == null)
                {
                    return false;
                }

                NetworkProtocolField? checkSumField = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
                if (checkSumField == null)
                {
                    return false;
                }

                MemoryStream checkBuffers = new MemoryStream();
                for (int index = mCheckFieldBeginIndex; index < mNetworkProtocolFieldList.Count - 1; index++)
                {
                    byte[]? data;
                    if (!mNetworkProtocolFieldList[index].GetValueByte(out data))
                    {
                        return false;
                    }

                    if (data == null)
                    {
                        return false;
                    }

                    checkBuffers.Write(data, 0, data.Length);
                }

                byte[] buffer = checkBuffers.ToArray();
                byte checksumValue = 0;
                foreach (byte item in buffer)
                {
                    checksumValue += item;
                }

                if (checkSumField.Value == null)
                {
                    return false;
                }

                if ((byte)checkSumField.Value != checksumValue)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("CheckProtocolCRC", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Encoding counterpart of CheckProtocolCRC: computes the checksum chosen by the last
        /// field's name over the current field values and stores it in that field. It is boxed as
        /// uint for both CRC types and as byte for SUM, matching the casts the check methods use.
        /// </summary>
        public bool SetProtocolCRC()
        {
            if (mNetworkProtocolFieldList == null)
            {
                return false;
            }

            NetworkProtocolField? checkSumField = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
            if (checkSumField == null)
            {
                return false;
            }

            if (checkSumField.Name == "CRC32")
            {
                uint crc32;
                if (!GetProtocolCRC32(out crc32))
                {
                    return false;
                }

                mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value = crc32;
                return true;
            }
            else if (checkSumField.Name == "ZLibCRC32")
            {
                uint crc32;
                if (!GetProtocolZLibCRC32(out crc32))
                {
                    return false;
                }

                mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value = crc32;
                return true;
            }
            else if (checkSumField.Name == "SUM")
            {
                byte sum;
                if (!GetProtocolSum(out sum))
                {
                    return false;
                }

                mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value = sum;
                return true;
            }

            uint checkSumValue;
            if (!GetProtocolCRC32(out checkSumValue))
            {
                return false;
            }

            mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value = checkSumValue;
            return true;
        }

        /// <summary>
        /// Builds the same covered byte sequence as CheckProtocolCRC32 and returns its CRC instead
        /// of comparing it; crc32 stays 0 on failure.
        /// </summary>
        public bool GetProtocolCRC32(out uint crc32)
        {
            crc32 = 0;

            try
            {
                if (mNetworkProtocolFieldList == null)
                {
                    return false;
                }

                MemoryStream checkFieldBuffer = new MemoryStream();
                for (int index = mCheckFieldBeginIndex; index < mNetworkProtocolFieldList.Count - 1; index++)
                {
                    byte[]? data;
                    if (!mNetworkProtocolFieldList[index].GetValueByte(out data))
                    {
                        return false;
                    }

                    if (data == null)
                    {
                        return false;
                    }

                    checkFieldBuffer.Write(data, 0, data.Length);
                }

                byte[] buffer = checkFieldBuffer.ToArray();
                crc32 = zenmeNo.CRC.GetCRC32(buffer, 0, (uint)buffer.Length);
                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("GetProtocolCRC32", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// ZLib variant of GetProtocolCRC32; the stream is rewound before hashing for the same
        /// reason as in CheckProtocolZLibCRC32.
        /// </summary>
        public bool GetProtocolZLibCRC32(out uint crc32)
        {
            crc32 = 0;

            try
            {
                if (mNetworkProtocolFieldList == null)
                {
                    return false;
                }

                MemoryStream checkFieldBuffer = new MemoryStream();
                for (int index = mCheckFieldBeginIndex; index < mNetworkProtocolFieldList.Count - 1; index++)
                {
                    byte[]? data;
                    if (!mNetworkProtocolFieldList[index].GetValueByte(out data))
                    {
                        return false;
                    }

                    if (data == null)
                    {
                        return false;
                    }

                    checkFieldBuffer.Write(data, 0, data.Length);
                }

                Ionic.Crc.CRC32 crc = new Ionic.Crc.CRC32();
                checkFieldBuffer.Position = 0;
                crc32 = (uint)crc.GetCrc32(checkFieldBuffer);
                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("GetProtocolZLibCRC32", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Wrapping byte sum of the covered fields, the same total CheckProtocolSUM compares
        /// against; sum stays 0 on failure.
        /// </summary>
        public bool GetProtocolSum(out byte sum)
        {
            sum = 0;

            try
            {
                if (mNetworkProtocolFieldList == null)
                {
                    return false;
                }

                MemoryStream checkBuffers = new MemoryStream();
                for (int index = mCheckFieldBeginIndex; index < mNetworkProtocolFieldList.Count - 1; index++)
                {
                    byte[]? data;
                    if (!mNetworkProtocolFieldList[index].GetValueByte(out data))
                    {
                        return false;
                    }

                    if (data == null)
                    {
                        return false;
                    }

                    checkBuffers.Write(data, 0, data.Length);
                }

                byte[] buffer = checkBuffers.ToArray();
                sum = 0;
                foreach (byte item in buffer)
                {
                    sum += item;
                }

                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("GetProtocolSum", ex.Message);
                return false;
            }
        }

        #endregion 公用函数

        #region packet

        /// <summary>
        /// Encodes one outgoing frame from name and value pairs into a new array of mProtocolLength
        /// bytes. The order matters: defaults first, then named values, then the checksum over
        /// those final values, then every field's bytes concatenated. It uses the same field
        /// objects as parsing, so it overwrites any values decoded earlier.
        /// </summary>
        public bool OnPacket(List<string> names, List<string> titles, List<object?> values, out byte[] buffer)
        {
            // Stays null when the size calculation fails.
            buffer = null;

            if (mProtocolLength <= 0)
            {
                GetNetworkProtocolLength();
            }

            if (mProtocolLength <= 0)
            {
                return false;
            }

            if (mProtocolDataLength <= 0)
            {
                return false;
            }

            // Allocated before the later checks, so on some failures the caller receives this
            // array together with false.
            buffer = new byte[mProtocolLength];

            if (mNetworkProtocolFieldList == null)
            {
                return false;
            }

            // 先将每个字段设为默认值，不需要人为赋值的字段在编码时直接使用默认值
            for (int index = 0; index < mNetworkProtocolFieldList.Count; index++)
            {
                mNetworkProtocolFieldList[index].SetValueDefault();
            }

            // 然后按字段名称赋值
            int length = Math.Min(names.Count, values.Count);
            // Each pair goes to the first field with an equal name, and names with no matching
            // field are ignored. When a name repeats, the later value wins because it is assigned
            // last. Entries beyond the shorter of the two lists are dropped.
            for (int index = 0; index < length; index++)
            {
                for (int j = 0; j < mNetworkProtocolFieldList.Count; j++)
                {
                    if (mNetworkProtocolFieldList[j].Name == names[index])
                    {
                        mNetworkProtocolFieldList[j].Value = values[index];
                        break;
                    }
                }
            }

            // 设定CRC值
            if (!SetProtocolCRC())
            {
                return false;
            }

            // 生成命令的buffer
            byte[]? data = null;
            // Copies fields back to back, so the array fits only when each field's bytes match its
            // FieldByteLen, the lengths whose sum sized it.
            length = mNetworkProtocolFieldList.Count;
            int sourceIndex = 0;
            for (int index = 0; index < length; index++)
            {
                NetworkProtocolField? field = mNetworkProtocolFieldList[index];
                if (field == null)
                {
                    return false;
                }

                if (!field.GetValueByte(out data))
                {
                    return false;
                }

                if (data == null)
                {
                    return false;
                }

                Array.Copy(data, 0, buffer!, sourceIndex, data.Length);
                sourceIndex += data.Length;
            }

            return true;
        }

        #endregion packet

        #region others

        /// <summary>
        /// Linear search returning the first field with the given name, or null when the list is
        /// null or no name matches.
        /// </summary>
        private NetworkProtocolField? GetNetworkProtocolFieldByName(string name)
        {
            if (mNetworkProtocolFieldList == null)
            {
                return null;
            }

            foreach (NetworkProtocolField item in mNetworkProtocolFieldList)
            {
                if (item.Name == name)
                {
                    return item;
                }
            }

            return null;
        }

        #endregion others

        #region log

        /// <summary>
        /// Writes an ERR entry tagged with the class and calling function name; nothing is logged
        /// when no log manager is set.
        /// </summary>
        private void WriteLogError(string functionName, string infor)
        {
            if (mLogManager != null)
            {
                mLogManager.WriteLog(LOGTYPE.ERR, "[NetworkProtocolParserHLPC][" + functionName + "]" + infor);
            }
        }

        /// <summary>
        /// Same message format as WriteLogError, but with a log type chosen by the caller.
        /// </summary>
        private void WriteLog(LOGTYPE logType, string functionName, string infor)
        {
            if (mLogManager != null)
            {
                mLogManager.WriteLog(logType, "[NetworkProtocolParserHLPC][" + functionName + "]" + infor);
            }
        }

        #endregion log
    }
}
