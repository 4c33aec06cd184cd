/*
 * Parses and builds fixed-size frames described by an ordered field list: the first field's
 * default bytes mark where a frame starts, the second field holds the payload length, and the last
 * field holds a checksum. Stream input is searched for the marker, one frame is validated per
 * call, and the caller is told how many buffered bytes to drop. Packet input must begin with the
 * marker. A valid frame is split into the field objects, its checksum is recomputed, and names,
 * titles and values are raised through PacketReceived. OnPacket runs the reverse path, and both
 * paths write into the same field objects.
 */
using System.IO.Compression;
using static lanraDor.NetworkProtocolParser;

namespace lanraDor
{
    /// <summary>
    /// Three private fields cache the frame layout: the marker bytes, the total frame length, and
    /// the length-field value a valid frame must carry. Each is filled on first use and is not
    /// recomputed once set. A field list that changes after the first parse or build therefore
    /// keeps the old marker and lengths.
    /// </summary>
    public class NetworkProtocolParserHLC : NetworkProtocolParser
    {
        // 网络协议头字节，按大端
        byte[]? mNetworkProtocolHead;
        // 协议数据长度
        int mProtocolLength;
        // 协议净数据长度，不含协议头和长度域
        int mProtocolDataLength;

        // 初始化
        public NetworkProtocolParserHLC(string clientName, NetworkProtocolLog logManager) : base(clientName, logManager)
        {
            // WriteLogError and WriteLog check mLogManager before writing, so with a null manager
            // every error message is silently dropped.
            mLogManager = logManager;
        }

        /// <summary>
        /// The stream path handles at most one frame per call, so a caller that wants every
        /// buffered frame must call again while data remains. The packet path handles every packet
        /// read in one call.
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


        /// <summary>
        /// Returns 0 when no stream buffer exists, so a zero here does not tell an empty buffer
        /// apart from a missing one.
        /// </summary>
        public long GetStreamBufferLength()
        {
            if (mStreamBuffer == null)
            {
                return 0;
            }
            return mStreamBuffer.GetLength();
        }

       

        /// <summary>
        /// Peeks at the stream buffer, asks OnClientAnalyzeStreamProtocolData how many leading
        /// bytes are finished with, and clears that many. A zero count leaves the buffer untouched
        /// so that more bytes can arrive. It returns true whenever analysis ran, even if no frame
        /// was delivered, and false only when there is no buffer, no data, or an exception.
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

                // The count is measured from the start of data, and 0 means keep everything.
                int parseOffset = OnClientAnalyzeStreamProtocolData(data);

                // 不管是否校验正确，只要找到协议头就清除，以避免校验不正确导致无法删除
                if (parseOffset > 0)
                {
                    mStreamBuffer.Clear(parseOffset);
                }
                else if (parseOffset < 0)
                {
                    mStreamBuffer.Clear();
                }
                return true;
            }
            catch (Exception e)
            {
                WriteLogError("StreamProtocolParser", e.Message);
                return false;
            }
        }

        // 解析流协议
        // 返回数据值：
        // 大于0： 可以从缓冲区中清除的字节数
        // 等于0： 数据不足，继续等待
        private int OnClientAnalyzeStreamProtocolData(byte[] data)
        {
            // Each exit picks how much of data to discard. Nothing is discarded while a frame may
            // still be incomplete. The bytes before the marker are discarded when the frame is not
            // yet whole. The payload span is skipped when the length field disagrees. The whole
            // frame is discarded once its length is confirmed, whether or not the checksum or
            // field extraction succeeds.
            try
            {
                if (mNetworkProtocolHead == null)
                {
                    GetNetworkProtocolHeadByte();
                }
                // If the first field cannot yet supply marker bytes, the stream keeps waiting, and
                // the lookup is retried on the next call.
                if (mNetworkProtocolHead == null)
                {
                    return 0;
                }

                if (data == null)
                {
                    return 0;
                }

                // Input shorter than six bytes is always left to accumulate, before any search is
                // attempted.
                if (data.Length < 6)
                {
                    return 0;
                }

                if (!FindNetworkProtocolHeadIndex(data, out int headIndex))
                {
                    // No marker was found, so everything is dropped except the last marker-length
                    // bytes, which may hold the start of a marker split across reads. For example,
                    // with 20 bytes and a 2-byte marker, 18 bytes are dropped and 2 are kept.
                    // Math.Max stops the count going negative when data is shorter than the
                    // marker.
                    return Math.Max(0, data.Length - mNetworkProtocolHead.Length);
                }

                // endIndex is set to the frame end only when this check passes; on failure it
                // still equals headIndex.
                if (!CheckProtocolLength(data, headIndex, out int endIndex, out bool isLenFieldError))
                {
                    if (isLenFieldError)
                    {
                        // The length field holds the wrong value, so this candidate is abandoned
                        // along with mProtocolDataLength bytes after it. With the marker at 3 and
                        // a 12-byte payload, 15 bytes are dropped.
                        return headIndex + mProtocolDataLength;
                    }
                    else
                    {
                        // Either the frame is not complete yet or the layout could not be read.
                        // Only the bytes before the marker are dropped, so the marker sits at the
                        // front for the next attempt. If the marker is already at 0, nothing is
                        // dropped.
                        return headIndex;
                    }
                }

                // The length check already decoded the marker and length fields; this writes every
                // field, those two included, in list order from the marker onward.
                if (!SetNetworkProtocolValues(data, headIndex))
                {
                    return endIndex;
                }

                // From here on every failure returns endIndex, so a frame with a bad checksum or
                // unreadable fields is discarded whole rather than searched through again.
                if (!CheckProtocolCRC())
                {
                    return endIndex;
                }

                if (!GetFieldNames(out List<string> names))
                {
                    // 获取名称失败
                    return endIndex;
                }

                if (!GetFieldTitles(out List<string> titles))
                {
                    // 获取标题失败
                    return endIndex;
                }

                if (!GetFields(out List<object> values))
                {
                    // 获取值失败
                    return endIndex;
                }

                // With no subscriber nothing is delivered, but the frame is still consumed. The
                // handler's result is ignored on this path.
                PacketReceived?.Invoke(mClientName, names, titles, values);

                return endIndex;
            }
            catch (Exception e)
            {
                WriteLogError("OnClientAnalyzeStreamProtocolData", e.Message);
                // Returning 1 drops a single byte, so the next call starts one byte further on
                // instead of repeating the same input.
                return 1;
            }
        }

        // 分析数据包协议数据
        private bool PacketProtocolParser()
        {
            // Each packet read is analysed on its own. A packet that fails validation is skipped
            // without stopping the rest, and the method still returns true.
            try
            {
                if (mPacketBuffer == null)
                {
                    return false;
                }

                byte[][]? datas = mPacketBuffer.Read(0, true);
                if (datas == null)
                {
                    return false;
                }

                foreach (byte[] data in datas)
                {
                    OnClientAnalyzePacketProtocolData(data);
                }

                return true;
            }
            catch (Exception e)
            {
                WriteLogError("PacketProtocolParser", e.Message);
                return false;
            }
        }

        // 解析收到的单个数据包
        private bool OnClientAnalyzePacketProtocolData(byte[] data)
        {
            // Each packet must start with a frame at offset 0. Bytes after the frame's end are not
            // examined, because the length check only requires at least mProtocolLength bytes.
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

                if (!FindNetworkProtocolHeadIndex(data, out int headIndex))
                {
                    return false;
                }

                // There is no resynchronisation here: a marker found further in means the packet
                // does not start with a frame, and the packet is rejected.
                if (headIndex != 0)
                {
                    return false;
                }

                // Length mismatch and incomplete data are treated alike here; both simply reject
                // the packet.
                if (!CheckProtocolLength(data, headIndex, out _, out _))
                {
                    return false;
                }

                if (!SetNetworkProtocolValues(data, headIndex))
                {
                    return false;
                }

                if (!CheckProtocolCRC())
                {
                    return false;
                }

                if (!GetFieldNames(out List<string> names))
                {
                    // 获取名称失败
                    return false;
                }

                if (!GetFieldTitles(out List<string> titles))
                {
                    // 获取标题失败
                    return false;
                }

                if (!GetFields(out List<object> values))
                {
                    // 获取值失败
                    return false;
                }

                // PacketReceived returns a bool on this path, and a false from the handler becomes
                // a false result. With no subscriber the null-conditional gives null, which is not
                // equal to false, so the packet counts as handled.
                if (PacketReceived?.Invoke(mClientName, names, titles, values) == false)
                {
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                WriteLogError("OnClientAnalyzePacketProtocolData", e.Message);
                return false;
            }
        }

        // 判断收到的数据是否是协议数据
        // 接匹配协议头来判断
        public bool FindNetworkProtocolHeadIndex(byte[] data, out int headIndex)
        {
            // headIndex stays 0 on every failure, so callers must use the return value, not
            // headIndex, to know whether a marker was found.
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

                bool bSame;
                // Start positions from 0 up to data.Length minus the marker length, exclusive, are
                // tried, and the first match wins. For 10 bytes and a 2-byte marker, positions 0
                // to 7 are tried, so a marker must be followed by at least one byte to be found.
                for (int i = 0; i < data.Length - mNetworkProtocolHead.Length; i++)
                {
                    bSame = true;

                    for (int k = 0; k < mNetworkProtocolHead.Length; k++)
                    {
                        // The comparison stops at the first differing byte, and the outer bound
                        // keeps i + k inside data.
                        if (data[i + k] != mNetworkProtocolHead[k])
                        {
                            bSame = false;
                            break;
                        }
                    }
                    if (bSame)
                    {
                        headIndex = i;
                        return true;
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                WriteLogError("FindNetworkProtocolHeadIndex", e.Message);
                return false;
            }
        }

        // 获取网络协议头
        private bool GetNetworkProtocolHeadByte()
        {
            // The marker is the default value bytes of the first field in the layout; without a
            // non-empty field list there is no marker.
            if (mNetworkProtocolFieldList == null)
            {
                return false;
            }

            if (mNetworkProtocolFieldList.Count <= 0)
            {
                return false;
            }

            NetworkProtocolField field = mNetworkProtocolFieldList[0];
            if (field == null)
            {
                return false;
            }

            // The out argument writes straight into the cached field, so a success here fixes the
            // marker for every later search and frame check.
            if (!field.GetDefaultValueByte(out mNetworkProtocolHead))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Confirms that a frame at headIndex is well formed and fully received. It decodes the
        /// marker and length fields from data into the first two field objects and requires the
        /// length value to equal mProtocolDataLength. It then requires headIndex + mProtocolLength
        /// bytes to be present. isLenFieldError is set only when the length value is wrong. On
        /// success, endIndex is one past the frame's last byte; a 16-byte frame at index 3 gives
        /// 19.
        /// </summary>
        public bool CheckProtocolLength(byte[] data, int headIndex, out int endIndex, out bool isLenFieldError)
        {
            endIndex = headIndex;
            isLenFieldError = false;
            try
            {
                // Lengths are derived from the field list the first time they are needed.
                if (mProtocolLength <= 0)
                {
                    GetNetworkProtocolLength();
                }
                if (mProtocolLength <= 0)
                {
                    return false;
                }

                // A layout with only the marker and length fields leaves a zero payload length and
                // is treated as unusable.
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

                // Field 0 is the marker and field 1 the length field. Decoding into them changes
                // the shared field objects even when the check later fails.
                NetworkProtocolField lenField0 = mNetworkProtocolFieldList[0];
                // 获取网络协议头指定的长度
                if (!lenField0.SetValueByte(data, headIndex))
                {
                    return false;
                }

                NetworkProtocolField lenField1 = mNetworkProtocolFieldList[1];
                if (!lenField1.SetValueByte(data, headIndex + lenField0.FieldByteLen))
                {
                    return false;
                }

                // The decoded value must count only the bytes after the marker and length field.
                // With a 16-byte layout, a 2-byte marker and a 2-byte length field, only 12 is
                // accepted.
                if(!lenField1.GetValueAsInt(out int protocolDataLength))
                {
                    return false;
                }

                // The length value is checked before completeness, so a wrong value is reported as
                // soon as the first two fields are readable, without waiting for the whole frame.
                if (protocolDataLength != mProtocolDataLength)
                {
                    // 如果长度域的指定的长度，和实际不一样，属于长度域的长度的指定字段长度和实际不匹配
                    isLenFieldError = true;
                    return false;
                }

                // 如果数据长度小于网络协议头指定的长度，可能还需要继续接受数据
                if (data.Length < mProtocolLength+headIndex)
                {
                    // An incomplete frame is not an error: isLenFieldError stays false and
                    // endIndex stays headIndex, so the stream path keeps the bytes from the marker
                    // onward.
                    return false;
                }

                // 已经收到的数据长度大于网络协议指定的长度
                endIndex = headIndex + mProtocolLength;  // 网络协议最后一个值的最后一个结束字节索引
                
                return true;
            }
            catch (Exception e)
            {
                WriteLogError("CheckProtocolLength", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Derives the fixed frame size from the layout. mProtocolLength is the sum of every
        /// field's FieldByteLen, and mProtocolDataLength is that sum minus the first two fields.
        /// For fields of 2, 2, 4, 8 and 4 bytes this gives 20 and 16. Both values are stored only
        /// after the sums are computed.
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

                int protocolLength = 0;  // 网络协议的长度
                foreach (NetworkProtocolField field in mNetworkProtocolFieldList)
                {
                    protocolLength += field.FieldByteLen;
                }

                // 不含协议头和长度域的长度
                int protocolDataLength = protocolLength - mNetworkProtocolFieldList[0].FieldByteLen
                                                        - mNetworkProtocolFieldList[1].FieldByteLen;

                mProtocolLength = protocolLength;
                mProtocolDataLength = protocolDataLength;
                return true;
            }
            catch (Exception e)
            {
                WriteLogError("GetNetworkProtocolLength", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Fields are filled in list order, each taking FieldByteLen bytes from data starting at
        /// headIndex. The result of each SetValueByte is not checked, so the method returns true
        /// unless something throws, and also when the field list is missing.
        /// </summary>
        public bool SetNetworkProtocolValues(byte[] data, int headIndex)
        {
            try
            {
                // 将数据中的数据解析到协议对应的字段中
                int index = headIndex;
                if (mNetworkProtocolFieldList != null)
                {
                    foreach (NetworkProtocolField field in mNetworkProtocolFieldList)
                    {
                        field.SetValueByte(data, index);
                        index += field.FieldByteLen;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                WriteLogError("SetNetworkProtocolValues", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Chooses the check by the last field's name: CRC32, ZLibCRC32 or SUM, with any other name
        /// using CRC32. SetProtocolCRC uses the same choice, so a frame built by OnPacket is
        /// checked the same way it was built.
        /// </summary>
        public bool CheckProtocolCRC()
        {
            if (mNetworkProtocolFieldList == null)
            {
                return false;
            }

            // 最后一个字段是校验字段
            NetworkProtocolField field = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
            if (field == null)
            {
                return false;
            }

            // 按校验字段名称选择校验方式
            if (field.Name == "CRC32")
            {
                return CheckProtocolCRC32();
            }
            else if (field.Name == "ZLibCRC32")
            {
                return CheckProtocolZLibCRC32();
            }
            else if (field.Name == "SUM")
            {
                return CheckProtocolSUM();
            }
            else
            {
                // 默认采用CRC32方式
                return CheckProtocolCRC32();
            }
        }

        // 采用 CRC32 方式 
        public bool CheckProtocolCRC32()
        {
            // The CRC input is the byte values of fields from mCheckFieldBeginIndex up to, but not
            // including, the last field, so the checksum never covers itself. The result is
            // compared with the decoded last field.
            try
            {
                if (mNetworkProtocolFieldList == null)
                {
                    return false;
                }

                // 最后一个字段是校验字段
                NetworkProtocolField field = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
                if (field == null)
                {
                    return false;
                }

                // 取header到crc之间的数据
                MemoryStream buf = new();
                for (int i = mCheckFieldBeginIndex; i < mNetworkProtocolFieldList.Count - 1; i++)
                {
                    if (!mNetworkProtocolFieldList[i].GetValueByte(out byte[]? copyBuf))
                    {
                        return false;
                    }

                    if (copyBuf == null)
                    {
                        return false;
                    }

                    buf.Write(copyBuf, 0, copyBuf.Length);
                }

                // 临时保存各域的字节值
                byte[] tmpBuf = buf.ToArray();

                // 计算的校验值
                uint crc32 = zenmeNo.CRC.GetCRC32(tmpBuf, 0, (uint)tmpBuf.Length);

                // 从协议中解析的校验值
                if (field.Value == null)
                {
                    return false;
                }

                // The unboxing cast needs the field value to be a boxed uint; any other type
                // throws InvalidCastException, which the catch turns into false.
                if (crc32 != (uint)field.Value)
                {
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                WriteLogError("CheckProtocolCRC", e.Message);
                return false;
            }
        }

        // 采用 ZLibCRC32 方式 
        public bool CheckProtocolZLibCRC32()
        {
            // Covers the same field range as CheckProtocolCRC32, but the CRC comes from
            // Ionic.Crc.CRC32 reading a stream.
            try
            {
                if (mNetworkProtocolFieldList == null)
                {
                    return false;
                }

                // 取header到crc之间的数据
                MemoryStream buf = new();
                // Writing leaves the stream positioned at its end. It is rewound before hashing
                // because GetCrc32 reads from the current position; without the rewind the CRC
                // would cover no bytes.
                for (int i = mCheckFieldBeginIndex; i < mNetworkProtocolFieldList.Count - 1; i++)
                {
                    if (!mNetworkProtocolFieldList[i].GetValueByte(out byte[]? copyBuf))
                    {
                        return false;
                    }

                    if (copyBuf == null)
                    {
                        return false;
                    }

                    buf.Write(copyBuf, 0, copyBuf.Length);
                }

                // 计算的校验值
                Ionic.Crc.CRC32 crc32_func = new();

                // 重置 流 指针
                buf.Position = 0;

                // 计算的校验值
                uint cal_crc32i = (uint)crc32_func.GetCrc32(buf);

                // 最后一个字段是校验字段，从协议中解析的校验值
                object? value = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value;
                if (value == null)
                {
                    return false;
                }

                // The CRC result was already converted to uint, and the decoded checksum must be a
                // boxed uint for this cast to succeed.
                uint crc32 = (uint)value;

                if (cal_crc32i != crc32)
                {
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                WriteLogError("CheckProtocolCRC ", e.Message);
                return false;
            }
        }

        // 采用 SUM 方式 
        public bool CheckProtocolSUM()
        {
            // The checksum is the sum of the covered bytes held in a byte, so it wraps modulo 256:
            // bytes 200 and 100 give 44.
            try
            {
                if (mNetworkProtocolFieldList == null)
                {
                    return false;
                }

                // 最后一个字段是校验字段
                NetworkProtocolField field = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
                if (field == null)
                {
                    return false;
                }

                // 取header到crc之间的数据
                MemoryStream buf = new();
                for (int i = mCheckFieldBeginIndex; i < mNetworkProtocolFieldList.Count - 1; i++)
                {
                    if (!mNetworkProtocolFieldList[i].GetValueByte(out byte[]? copyBuf))
                    {
                        return false;
                    }

                    if (copyBuf == null)
                    {
                        return false;
                    }

                    buf.Write(copyBuf, 0, copyBuf.Length);
                }

                // 临时保存各域的字节值
                byte[] tmpBuf = buf.ToArray();

                // 计算的校验值
                byte sum = 0;
                foreach (byte c in tmpBuf)
                {
                    // Compound assignment to a byte narrows implicitly, which makes the sum wrap
                    // instead of growing past 255.
                    sum += c;
                }

                // 从协议中解析的校验值
                if (field.Value == null)
                {
                    return false;
                }

                // The decoded value must be a boxed byte; a boxed uint or int throws, and the
                // catch reports that as a failed check.
                if ((byte)field.Value != sum)
                {
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                WriteLogError("CheckProtocolCRC", e.Message);
                return false;
            }
        }

        // 生成校验值
        public bool SetProtocolCRC()
        {
            // Computes the checksum from the current field values and stores it in the last field,
            // so every covered field must already hold its final value. The stored types, uint for
            // both CRC variants and byte for SUM, match what the check methods unbox.
            if (mNetworkProtocolFieldList == null)
            {
                return false;
            }

            // 最后一个字段是校验字段
            NetworkProtocolField field = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
            if (field == null)
            {
                return false;
            }

            // 按校验字段名称选择校验方式
            if (field.Name == "CRC32")
            {
                if (!GetProtocolCRC32(out uint crc32))
                {
                    return false;
                }
                // 生成并写入CRC32值
                mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value = crc32;
                return true;
            }
            else if (field.Name == "ZLibCRC32")
            {
                if (!GetProtocolZLibCRC32(out uint zCrc32))
                {
                    return false;
                }
                mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value = zCrc32;
                return true;
            }
            else if (field.Name == "SUM")
            {
                if (!GetProtocolSum(out byte sum))
                {
                    return false;
                }
                mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value = sum;
                return true;
            }
            else
            {
                // 默认采用CRC32方式
                if (!GetProtocolCRC32(out uint crc32))
                {
                    return false;
                }
                mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value = crc32;
                return true;
            }
        }

        // 计算 CRC32 
        public bool GetProtocolCRC32(out uint crc32)
        {
            // crc32 stays 0 on failure, so only the return value shows success. The covered range
            // is the same as in CheckProtocolCRC32.
            crc32 = 0;
            try
            {
                if (mNetworkProtocolFieldList == null)
                {
                    return false;
                }

                MemoryStream buf = new();
                for (int i = mCheckFieldBeginIndex; i < mNetworkProtocolFieldList.Count - 1; i++)
                {
                    if (!mNetworkProtocolFieldList[i].GetValueByte(out byte[]? copyBuf))
                    {
                        return false;
                    }

                    if (copyBuf == null)
                    {
                        return false;
                    }

                    buf.Write(copyBuf, 0, copyBuf.Length);
                }

                // 临时保存各域的字节值
                byte[] tmpBuf = buf.ToArray();

                crc32 = zenmeNo.CRC.GetCRC32(tmpBuf, 0, (uint)tmpBuf.Length);

                return true;
            }
            catch (Exception e)
            {
                WriteLogError("GetProtocolCRC32", e.Message);
                return false;
            }
        }

        // 采用 ZLibCRC32 方式 
        public bool GetProtocolZLibCRC32(out uint crc32)
        {
            // Mirrors CheckProtocolZLibCRC32 without the comparison; the stream is rewound before
            // hashing for the same reason.
            crc32 = 0;
            try
            {
                if (mNetworkProtocolFieldList == null)
                {
                    return false;
                }

                MemoryStream buf = new();
                for (int i = mCheckFieldBeginIndex; i < mNetworkProtocolFieldList.Count - 1; i++)
                {
                    if (!mNetworkProtocolFieldList[i].GetValueByte(out byte[]? copyBuf))
                    {
                        return false;
                    }

                    if (copyBuf == null)
                    {
                        return false;
                    }

                    buf.Write(copyBuf, 0, copyBuf.Length);
                }

                // 计算的校验值
                Ionic.Crc.CRC32 crc32_func = new();

                // 重置 流 指针
                buf.Position = 0;

                // 计算的校验值
                crc32 = (uint)crc32_func.GetCrc32(buf);

                return true;
            }
            catch (Exception e)
            {
                WriteLogError("GetProtocolZLibCRC32", e.Message);
                return false;
            }
        }

        // 采用 SUM 方式
        public bool GetProtocolSum(out byte sum)
        {
            // Produces the same wrapping byte sum that CheckProtocolSUM compares against. A
            // failure leaves sum at 0, which cannot be told apart from a real zero sum without the
            // return value.
            sum = 0;
            try
            {
                if (mNetworkProtocolFieldList == null)
                {
                    return false;
                }

                MemoryStream buf = new();
                for (int i = mCheckFieldBeginIndex; i < mNetworkProtocolFieldList.Count - 1; i++)
                {
                    if (!mNetworkProtocolFieldList[i].GetValueByte(out byte[]? copyBuf))
                    {
                        return false;
                    }

                    if (copyBuf == null)
                    {
                        return false;
                    }

                    buf.Write(copyBuf, 0, copyBuf.Length);
                }

                // 临时保存各域的字节值
                byte[] tmpBuf = buf.ToArray();

                // 计算的校验值
                sum = 0;
                foreach (byte c in tmpBuf)
                {
                    sum += c;
                }

                return true;
            }
            catch (Exception e)
            {
                WriteLogError("GetProtocolSum", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Builds one frame from name and value pairs. Every field is first reset to its default,
        /// so the marker and any field not named keep default values; this includes the length
        /// field unless it is named. Each name is applied to the first field with that name, and
        /// names matching no field are skipped. The checksum is then computed, and the fields'
        /// bytes are joined into a buffer of mProtocolLength bytes.
        /// </summary>
        public bool OnPacket(List<string> names, List<string> titles, List<object> values, out byte[]? buffer)
        {
            // 返回数据初始化为空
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

            // buffer is allocated before the later checks, so after a false return it may be
            // non-null but incomplete; callers must rely on the return value.
            buffer = new byte[mProtocolLength];

            // 组包 
            if (mNetworkProtocolFieldList == null)
            {
                return false;
            }

            // 每个都设置为默认值
            for (int i = 0; i < mNetworkProtocolFieldList.Count; i++)
            {
                mNetworkProtocolFieldList[i].SetValueDefault();
            }

            // Pairs are matched by position, names[i] with values[i]. With 3 names and 2 values,
            // only the first two are applied.
            int count = Math.Min(names.Count, values.Count);
            for (int i = 0; i < count; i++)
            {
                for (int j = 0; j < mNetworkProtocolFieldList.Count; j++)
                {
                    if (mNetworkProtocolFieldList[j].Name == names[i])
                    {
                        // 依次给每个字段赋值
                        mNetworkProtocolFieldList[j].Value = values[i];
                        break;
                    }
                }
            }

            // This must run after every value is assigned, because the checksum covers those
            // values.
            if (!SetProtocolCRC())
            {
                return false;
            }

            // 拼帧
            byte[]? copyBuf = null;
            count = mNetworkProtocolFieldList.Count;
            int copyIndex = 0;  // 拷贝初始索引
            for (int i = 0; i < count; i++)
            {
                NetworkProtocolField? field = mNetworkProtocolFieldList[i];
                if (field == null)
                {
                    return false;
                }

                if (!field.GetValueByte(out copyBuf))
                {
                    return false;
                }
                if (copyBuf == null)
                {
                    return false;
                }
                // Each field's bytes go in at copyIndex. This relies on every field producing
                // exactly FieldByteLen bytes; more in total makes Array.Copy throw, and OnPacket
                // has no catch, so the exception reaches the caller.
                Array.Copy(copyBuf, 0, buffer, copyIndex, copyBuf.Length);
                copyIndex += copyBuf.Length;
            }

            return true;
        }

        // 根据名称获取相应的协议字段
        private NetworkProtocolField? GetNetworkProtocolFieldByName(string name)
        {
            // Returns the first field whose Name equals name exactly, or null when the list is
            // missing or no field matches.
            if (mNetworkProtocolFieldList == null)
            {
                return null;
            }
            foreach (NetworkProtocolField field in mNetworkProtocolFieldList)
            {
                if (field.Name == name)
                {
                    return field;
                }
            }

            return null;
        }
        // 日志函数
        private void WriteLogError(string functionName, string infor)
        {
            // Each message is tagged with the class name and the calling method's name, and is
            // dropped when there is no log manager.
            if (mLogManager != null)
            {
                mLogManager.WriteLog(LOGTYPE.ERR, "[NetworkProtocolParserHLC][" + functionName + "]" + infor);
            }
        }
        /// <summary>
        /// Uses the same message format as WriteLogError, but with a log type chosen by the caller.
        /// </summary>
        private void WriteLog(LOGTYPE logType, string functionName, string infor)
        {
            if (mLogManager != null)
            {
                mLogManager.WriteLog(logType, "[NetworkProtocolParserHLC][" + functionName + "]" + infor);
            }
        }
    }
}
