/*
 * Parses and builds fixed-length binary frames whose layout comes from the inherited list
 * mNetworkProtocolFieldList: the first field supplies the header bytes, the last holds a CRC32,
 * ZLib CRC32 or one-byte sum, and the configured PacketLen gives the frame size. OnParse either
 * scans a stream buffer for the header and reports how many leading bytes to drop, or treats each
 * queued packet as one frame that must start at offset 0. Both paths run the same chain: find the
 * header, check the length, fill fields in list order, verify the checksum, then raise
 * PacketReceived. OnPacket runs it in reverse, and since the field objects hold the values,
 * parsing and building on one instance overwrite each other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using sriConfiger;
using zenmeNo;
using Ionic.Crc;

namespace lanraDor
{
    public class NetworkProtocolParserDRAVERIA : NetworkProtocolParser
    {
        /// <summary>
        /// Frame size in bytes read from the PacketLen config entry; it stays 0 until LoadConfig
        /// succeeds, and while it is 0 every length check and OnPacket fail.
        /// </summary>
        private int mPacketLen = 0;
        /// <summary>
        /// Header bytes taken from the first field's default value; null until resolved lazily by
        /// the first header search.
        /// </summary>
        private byte[] mNetworkProtocolHead;
        /// <summary>
        /// Total frame length, copied from mPacketLen on first use and then cached because it is
        /// only recomputed while it is still 0 or less.
        /// </summary>
        private int mProtocolLength;
        /// <summary>
        /// Frame length minus the header field's byte length, for example 20 - 2 = 18 with a
        /// two-byte header.
        /// </summary>
        private int mProtocolDataLength;

        public NetworkProtocolParserDRAVERIA(String clientName, NetworkProtocolLog logManager) : 
        base(clientName, logManager)
        {
            // Frame size stays 0 here, so the parser cannot frame data until LoadConfig has
            // supplied PacketLen.
            mPacketLen = 0;
            this.mLogManager = logManager;
        }

        /// <summary>
        /// Loads the base configuration first and then this parser's frame size, so a base failure
        /// stops before PacketLen is read.
        /// </summary>
        public bool LoadConfig(String name, ParamHelper paramHelper)
        {
            if(!base.LoadConfig(name, paramHelper))
            {
                return false;
            }

            String strFirst = "Communication/Protocols/" + name;

            String strPacketLen;
            // The frame size is read from the "ProtocolParams" section under this protocol's name,
            // key "PacketLen"; a missing entry makes loading fail.
            if (!paramHelper.GetParam(strFirst + "/ProtocolParams", "PacketLen", out strPacketLen))
            {
                return false;
            }
            if (!Int32.TryParse(strPacketLen, out mPacketLen))
            {
                // A value that is not an integer leaves the size at 0 so the length checks reject
                // every frame instead of using a partly parsed number.
                mPacketLen = 0;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Chooses the stream path, which must resynchronise on the header, or the packet path,
        /// where each buffered item is already one frame.
        /// </summary>
        public override bool OnParse()
        {
            if (IsStreamProtocol())
            {
                return StreamProtocolParser();
            }

            return PacketProtocolParser();
        }
                
        /// <summary>
        /// Reads everything held in the stream buffer, lets the analyzer decide how many leading
        /// bytes are finished with, and trims the buffer by that count so the remaining bytes are
        /// analysed again on the next call.
        /// </summary>
        private bool StreamProtocolParser()
        {
            try
            {
                if (mStreamBuffer == null)
                {
                    return false;
                }

                byte[]? buffer = mStreamBuffer.ReadTry(0);//从头部进行读取
                if (buffer == null)
                {
                    //读取失败
                    return false;
                }

                //对数据进行解析
                int retLastIndex = OnClientAnalyzeStreamProtocolData(buffer);
                // A result of 0 means nothing can be dropped yet, so the buffer is left as is and
                // more data is awaited.
                if (retLastIndex > 0)
                {
                    mStreamBuffer.Clear(retLastIndex);
                }
                else if (retLastIndex < 0)
                {
                    mStreamBuffer.Clear();
                }

                return true;
            }
            catch (System.Exception ex)
            {
                WriteLogError("StreamProtocolParser", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns how many leading bytes of data the caller may discard, not a success flag; one
        /// frame at most is handled per call.
        /// </summary>
        private int OnClientAnalyzeStreamProtocolData(byte[] data)
        {
            try
            {
                if (data == null)
                {//数据为空
                    return 0;
                }

                // Six bytes is the smallest input worth scanning; returning 0 keeps everything
                // until more arrives.
                if (data.Length < 6)
                {//长度不够 两字节头 + 四字节长度数据
                    return 0;
                }

                if (mNetworkProtocolHead == null)
                {
                    GetNetworkProtocolHeadByte();
                }

                if (mNetworkProtocolHead == null)
                {
                    return 0;
                }

                int headIndex;
                if (!FindNetworkProtocolHeadIndex(data, out headIndex))
                {//未找到头部，则返回数据量减去协议头大小
                    // Without a header, all but the last header-length bytes are dropped, because
                    // the search never tests the final header-sized window and a header may also
                    // be split across reads. Example: 10 bytes with a 2-byte header gives 8
                    // dropped and 2 kept.
                    return (data.Length - mNetworkProtocolHead.Length) > 0 ? (data.Length - mNetworkProtocolHead.Length) : 0;
                }

                int endIndex;//数据结束索引
                bool lenError;//数据长度是否出现了异常
                if (!CheckProtocolLength(data, headIndex, out endIndex, out lenError))
                {   //判断数据长度是否够一帧接收
                    if (lenError)//数据长度发生了异常  
                    {
                        return headIndex + mProtocolDataLength;
                    }

                    // A header was found but the full frame is not in yet, so only the junk before
                    // the header is dropped. Example: header at 3, PacketLen 20, 15 bytes buffered
                    // gives 3 dropped and the partial frame kept.
                    return headIndex;
                }

                if (!SetNetworkProtocolValues(data, headIndex))
                {//设置解析的协议值
                    // From here on every outcome, including a bad checksum or a listener returning
                    // false, returns endIndex so the whole frame is consumed and the next call
                    // starts after it.
                    return endIndex;
                }

                if (!CheckProtocolCRC())
                {//计算crc
                    return endIndex;
                }

                //decode
                List<String> names;
                if (!GetFieldNames(out names))
                {
                    return endIndex;
                }

                List<String> titles;
                if (!GetFieldTitles(out titles))
                {
                    return endIndex;
                }

                List<Object?> values;
                if (!GetFields(out values))
                {
                    return endIndex;
                }

                // Listeners get parallel lists of field names, titles and decoded values; with no
                // listener attached the comparison with false is not true, so the frame still
                // counts as handled.
                if (PacketReceived?.Invoke(mClientName, names, titles, values) == false)
                {
                    return endIndex;
                }

                return endIndex;
            }
            catch (System.Exception ex)
            {
                WriteLogError("OnClientAnalyzeStreamProtocolData", ex.Message);
                // After an exception one byte is dropped, so the next call scans from a shifted
                // position instead of failing on the same bytes again.
                return 1;
            }
        }

        /// <summary>
        /// Takes every queued packet in one read and analyses each on its own; a frame that fails
        /// does not stop the rest, and the per-frame results are not collected.
        /// </summary>
        private bool PacketProtocolParser()
        {
            try
            {
                if (mPacketBuffer == null)
                {
                    return false;
                }
                byte[][]? datas = mPacketBuffer.Read(0, true);
                if(datas == null)
                {
                    return false;
                }
                foreach (byte[] data in datas)
                {
                    OnClientAnalyzePacketProtocolData(data);
                }
                return true;
            }
            catch (System.Exception ex)
            {
                WriteLogError("PacketProtocolParser", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Same chain as the stream analyzer, but a packet carries exactly one frame, so any
        /// failure just rejects that packet and nothing is counted or resynchronised.
        /// </summary>
        private bool OnClientAnalyzePacketProtocolData(byte[] data)
        {
            try
            {
                if (data == null)
                {//数据为空
                    return false;
                }

                if (data.Length < 6)
                {//长度不够 两字节头 + 四个字节长度数据
                    return false;
                }

                int headIndex;
                if (!FindNetworkProtocolHeadIndex(data, out headIndex))
                {//未找到头部
                    return false;
                }
                // The header must sit at offset 0; a header found later in the packet means the
                // packet is rejected, not realigned.
                if (headIndex != 0)
                {//找到头部了并且不为0
                    return false;
                }

                int endIndex;//数据结束索引
                bool lenError;//数据长度是否出现了异常
                if (!CheckProtocolLength(data, headIndex, out endIndex, out lenError))
                {   //判断数据长度是否够一帧接收
                    // The packet must hold at least PacketLen bytes; extra bytes past the frame
                    // are ignored.
                    return false;
                }

                if (!SetNetworkProtocolValues(data, headIndex))
                {//设置解析的协议值
                    return false;
                }

                if (!CheckProtocolCRC())
                {//计算crc
                    return false;
                }

                //decode
                List<String> names;
                if (!GetFieldNames(out names))
                {
                    return false;
                }

                List<String> titles;
                if (!GetFieldTitles(out titles))
                {
                    return false;
                }

                List<Object?> values;
                if (!GetFields(out values))
                {
                    return false;
                }

                if (PacketReceived?.Invoke(mClientName, names, titles, values) == false)
                {
                    return false;
                }

                return true;
            }
            catch (System.Exception ex)
            {
                WriteLogError("OnClientAnalyzePacketProtocolData", ex.Message);
                return false;
            }

        }

        /// <summary>
        /// Returns the offset of the first full match of the header bytes; headIndex is 0 whenever
        /// false is returned, so callers must check the result.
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

                // Candidate offsets run from 0 to data.Length - headLength - 1. Example: 6 bytes
                // with a 2-byte header tests offsets 0 to 3, never offset 4.
                for (int i = 0; i < (data.Length - mNetworkProtocolHead.Length); i++)
                {//由于从左向右识别头部，则如果帧头在最右边，则尾部很难检测到帧头，即尾部的位置不能盛放帧头
                    bool isHead = true;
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
            catch (System.Exception ex)
            {
                WriteLogError("FindNetworkProtocolHeadIndex", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The header is defined as the first field's default bytes, so the field list order fixes
        /// which field is matched; callers check mNetworkProtocolHead for null instead of using the
        /// returned flag.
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

            NetworkProtocolField field = mNetworkProtocolFieldList[0];
            if (field == null)
            {
                return false;
            }

            if (!field.GetDefaultValueByte(out mNetworkProtocolHead))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Succeeds only when the configured frame length is valid, the list has at least two
        /// fields and the whole frame fits after headIndex; endIndex then points just past the
        /// frame and otherwise equals headIndex.
        /// </summary>
        public bool CheckProtocolLength(byte[] data, int headIndex, out int endIndex, out bool isLenFieldError)
        {
            endIndex = headIndex;
            isLenFieldError = false;
            try
            {
                if (mProtocolLength <= 0)
                {//长度是否有误
                    GetNetworkProtocolLength();
                }

                if (mProtocolLength <= 0)
                {//协议长度小于等于0
                    return false;
                }
                if (mProtocolDataLength <= 0)
                {//协议长度小于等于0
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

                //从字段中获取长度字段，并获取长度值
                if (!mNetworkProtocolFieldList[0].SetValueByte(data, headIndex))
                {
                    return false;
                }

                // Example: headIndex 3 with PacketLen 20 needs at least 23 bytes, and on success
                // endIndex becomes 23.
                if (data.Length < mProtocolLength + headIndex)
                {//数据总长度小于当前一帧协议长度
                    return false;
                }

                endIndex = headIndex + mProtocolLength;

                return true;
            }
            catch (System.Exception ex)
            {
                WriteLogError("CheckProtocolLength", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Derives both lengths from the configured size and the header field width; with PacketLen
        /// 0 both stay 0 or negative and callers retry this on every call.
        /// </summary>
        private bool GetNetworkProtocolLength()
        {
            try
            {
                if (mNetworkProtocolFieldList == null)
                {
                    return false;
                }

                mProtocolLength = mPacketLen;
                mProtocolDataLength = mPacketLen - mNetworkProtocolFieldList[0].FieldByteLen;
                return true;
            }
            catch (System.Exception ex)
            {
                WriteLogError("GetNetworkProtocolLength", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Fields are laid out back to back in list order, each starting where the previous one
        /// ended; results of the individual SetValueByte calls are not checked, so this returns
        /// true unless one throws.
        /// </summary>
        public bool SetNetworkProtocolValues(byte[] data, int headIndex)
        {
            try
            {
                int CurIndex = headIndex;
                if (mNetworkProtocolFieldList != null)
                {
                    foreach (NetworkProtocolField field in mNetworkProtocolFieldList)
                    {//依次填充每一个域名
                        field.SetValueByte(data, CurIndex);
                        CurIndex += field.FieldByteLen;
                    }
                }
                return true;
            }
            catch (System.Exception ex)
            {
                WriteLogError("SetNetworkProtocolValues", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Picks the check by the last field's Name, falling back to plain CRC32 for any other
        /// name.
        /// </summary>
        public bool CheckProtocolCRC()
        {
            if (mNetworkProtocolFieldList == null)
            {
                return false;
            }

            NetworkProtocolField field = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
            if (field == null)
            {
                return false;
            }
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

            return CheckProtocolCRC32();
        }

        /// <summary>
        /// Checksums the concatenated bytes of the fields from mCheckFieldBeginIndex up to but not
        /// including the last field, then compares with the last field's value.
        /// </summary>
        public bool CheckProtocolCRC32()
        {
            try
            {
                if (mNetworkProtocolFieldList == null)
                {
                    return false;
                }

                NetworkProtocolField field = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
                if (field == null)
                {
                    return false;
                }

                MemoryStream stream = new MemoryStream();
                for (int i = mCheckFieldBeginIndex; i < mNetworkProtocolFieldList.Count - 1; i++)
                {
                    byte[]? bytes;
                    if (!mNetworkProtocolFieldList[i].GetValueByte(out bytes))
                    {
                        return false;
                    }
                    if (bytes == null)
                    {
                        return false;
                    }
                    stream.Write(bytes, 0, bytes.Length);
                }

                byte[] data = stream.ToArray();
                //计算crc
                UInt32 crc32 = CRC.GetCRC32(data, 0, (uint)data.Length);
                //比较crc
                if (field.Value == null)
                {
                    return false;
                }
                // Unboxing needs the stored value to be exactly a UInt32; any other boxed type
                // throws, and the catch turns that into a failed check.
                UInt32 recvCrc32 = (UInt32)field.Value;
                if (crc32 != recvCrc32)
                {
                    return false;
                }

                return true;
            }
            catch (System.Exception ex)
            {
                WriteLogError("CheckProtocolCRC", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Uses the same field span as the CRC32 check but computes the checksum with the Ionic.Crc
        /// CRC32 class from a stream.
        /// </summary>
        public bool CheckProtocolZLibCRC32()
        {
            try
            {
                if (mNetworkProtocolFieldList == null)
                {
                    return false;
                }

                MemoryStream stream = new MemoryStream();
                for (int i = mCheckFieldBeginIndex; i < mNetworkProtocolFieldList.Count - 1; i++)
                {
                    byte[]? bytes;
                    if (!mNetworkProtocolFieldList[i].GetValueByte(out bytes))
                    {
                        return false;
                    }
                    if (bytes == null)
                    {
                        return false;
                    }
                    stream.Write(bytes, 0, bytes.Length);
                }

                Ionic.Crc.CRC32 crc = new Ionic.Crc.CRC32();
                // Writing left the stream position at its end, so it is rewound; otherwise the
                // checksum would be computed over no bytes.
                stream.Position = 0;
                UInt32 crc32 = (UInt32)crc.GetCrc32(stream);

                Object? value = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value;
                if (value == null)
                {
                    return false;
                }

                UInt32 recvCrc32 = (UInt32)value;
                if (crc32 != recvCrc32)
                {
                    return false;
                }

                return true;
            }
            catch (System.Exception ex)
            {
                WriteLogError("CheckProtocolZLibCRC32 ", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The check value is the byte-wide sum of the checked field bytes, compared with the last
        /// field's value, which must be a boxed byte.
        /// </summary>
        public bool CheckProtocolSUM()
        {
            try
            {
                if (mNetworkProtocolFieldList == null)
                {
                    return false;
                }

                NetworkProtocolField field = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
                if (field == null)
                {
                    return false;
                }

                MemoryStream stream = new MemoryStream();
                for (int i = mCheckFieldBeginIndex; i < mNetworkProtocolFieldList.Count - 1; i++)
                {
                    byte[]? bytes;
                    if (!mNetworkProtocolFieldList[i].GetValueByte(out bytes))
                    {
                        return false;
                    }
                    if (bytes == null)
                    {
                        return false;
                    }
                    stream.Write(bytes, 0, bytes.Length);
                }

                byte[] data = stream.ToArray();
                //计算crc

                byte sum = 0;
                foreach (byte b in data)
                {
                    // Byte addition wraps modulo 256. Example: 0xF0 + 0x20 = 0x110, which leaves
                    // 0x10.
                    sum += b;
                }
                //比较crc
                if (field.Value == null)
                {
                    return false;
                }
                if ((byte)field.Value != sum)
                {
                    return false;
                }

                return true;
            }
            catch (System.Exception ex)
            {
                WriteLogError("CheckProtocolCRC", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes the checksum into the last field using the same name rules as CheckProtocolCRC,
        /// storing a uint for the CRC variants and a byte for SUM, so the unboxing casts in the
        /// checks match.
        /// </summary>
        public bool SetProtocolCRC()
        {
            if (mNetworkProtocolFieldList == null)
            {
                return false;
            }

            NetworkProtocolField field = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
            if (field == null)
            {
                return false;
            }
            if (field.Name == "CRC32")
            {//crc
                uint crc32;
                if (!GetProtocolCRC32(out crc32))
                {
                    return false;
                }

                mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value = crc32;
                return true;
            }
            else if (field.Name == "ZLibCRC32")
            {//crc
                uint crc32;
                if (!GetProtocolZLibCRC32(out crc32))
                {
                    return false;
                }

                mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value = crc32;
                return true;
            }
            else if (field.Name == "SUM")
            {
                byte sum;
                if (!GetProtocolSum(out sum))
                {
                    return false;
                }

                mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value = sum;
                return true;
            }

            uint crc = 0;
            if (!GetProtocolCRC32(out crc))
            {
                return false;
            }

            mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value = crc;
            return true;
        }

        /// <summary>
        /// Computes the CRC32 over the same field span the check uses, so a frame built with it
        /// passes CheckProtocolCRC32.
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

                MemoryStream stream = new MemoryStream();
                for (int i = mCheckFieldBeginIndex; i < mNetworkProtocolFieldList.Count - 1; i++)
                {
                    byte[]? bytes;
                    if (!mNetworkProtocolFieldList[i].GetValueByte(out bytes))
                    {
                        return false;
                    }

                    if (bytes == null)
                    {
                        return false;
                    }

                    stream.Write(bytes, 0, bytes.Length);
                }

                byte[] data = stream.ToArray();
                //计算crc
                crc32 = CRC.GetCRC32(data, 0, (uint)data.Length);
                return true;
            }
            catch (System.Exception ex)
            {
                WriteLogError("GetProtocolCRC32", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Counterpart of the ZLib check, producing the value it compares against; the stream is
        /// again rewound before hashing.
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

                MemoryStream stream = new MemoryStream();
                for (int i = mCheckFieldBeginIndex; i < mNetworkProtocolFieldList.Count - 1; i++)
                {
                    byte[]? bytes;
                    if (!mNetworkProtocolFieldList[i].GetValueByte(out bytes))
                    {
                        return false;
                    }
                    if (bytes == null)
                    {
                        return false;
                    }
                    stream.Write(bytes, 0, bytes.Length);
                }

                Ionic.Crc.CRC32 crc = new Ionic.Crc.CRC32();
                stream.Position = 0;
                crc32 = (UInt32)crc.GetCrc32(stream);
                return true;
            }
            catch (System.Exception ex)
            {
                WriteLogError("GetProtocolZLibCRC32", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Counterpart of the SUM check; sum is reset to 0 on entry, so any failure returns false
        /// with sum 0.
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

                MemoryStream stream = new MemoryStream();
                for (int i = mCheckFieldBeginIndex; i < mNetworkProtocolFieldList.Count - 1; i++)
                {
                    byte[]? bytes;
                    if (!mNetworkProtocolFieldList[i].GetValueByte(out bytes))
                    {
                        return false;
                    }

                    if (bytes == null)
                    {
                        return false;
                    }

                    stream.Write(bytes, 0, bytes.Length);
                }

                byte[] data = stream.ToArray();
                //计算crc
                sum = 0;
                foreach (byte b in data)
                {
                    sum += b;
                }
                return true;
            }
            catch (System.Exception ex)
            {
                WriteLogError("GetProtocolSum", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Builds one outgoing frame: fields are reset to defaults, matched values are applied, the
        /// checksum is set, then the field bytes are concatenated into a buffer of PacketLen bytes.
        /// Buffer is only meaningful when true is returned.
        /// </summary>
        public bool OnPacket(List<String> names, List<String> titles, List<Object?> values, out byte[]? buffer)
        {
            buffer = null;
            if (mProtocolLength <= 0)
            {//长度是否有误
                GetNetworkProtocolLength();
            }
            if (mProtocolLength <= 0)
            {//协议长度小于等于0
                return false;
            }
            if (mProtocolDataLength <= 0)
            {//协议长度小于等于0
                return false;
            }

            // The array is allocated before later checks, so false may still come back with a
            // non-null, partly filled buffer.
            buffer = new byte[mProtocolLength];

            if (mNetworkProtocolFieldList == null)
            {
                return false;
            }

            for (int fieldIndex = 0; fieldIndex < mNetworkProtocolFieldList.Count; fieldIndex++)
            {
                // Resetting first means fields not named by the caller, such as the header, go out
                // with their defaults instead of values left over from the last parse.
                mNetworkProtocolFieldList[fieldIndex].SetValueDefault();
            }

            // Pairs names and values by index up to the shorter list; a name is applied only to
            // the first field with that Name, and names matching no field are skipped.
            int len = Math.Min(names.Count, values.Count);
            for (int i = 0; i < len; i++)
            {
                for(int fieldIndex = 0; fieldIndex < mNetworkProtocolFieldList.Count; fieldIndex++)
                {
                    if (mNetworkProtocolFieldList[fieldIndex].Name == names[i])
                    {
                        mNetworkProtocolFieldList[fieldIndex].Value = values[i];
                        break;
                    }
                }
            }

            // The checksum is computed after the caller's values are applied, so it covers the
            // bytes that are actually sent.
            if(!SetProtocolCRC())
            {//设置crc
                return false;
            }
            
            byte[]? values2 = null;
            len = mNetworkProtocolFieldList.Count;
            int curPos = 0;
            for (int i = 0; i < len; i++)
            {
                NetworkProtocolField? item = mNetworkProtocolFieldList[i];
                if (item == null)
                {
                    return false;
                }

                if (!item.GetValueByte(out values2))
                {
                    return false;
                }
                if (values2 == null)
                {
                    return false;
                }
                // The field bytes together must fit within PacketLen, or Array.Copy throws out of
                // this method; if they are shorter, the rest of the buffer stays zero.
                Array.Copy(values2, 0, buffer, curPos, values2.Length);
                curPos += values2.Length;
            }

            return true;
        }

        /// <summary>
        /// Linear search returning the first field whose Name matches, or null when the list is
        /// missing or has no such field.
        /// </summary>
        private NetworkProtocolField? GetNetworkProtocolFieldByName(string name)
        {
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

        /// <summary>
        /// Logs an error line tagged with a fixed class tag and the calling function's name;
        /// nothing is logged when no log manager was given.
        /// </summary>
        private void WriteLogError(String functionName, String infor)
        {
            if (mLogManager != null)
            {
                mLogManager.WriteLog(LOGTYPE.ERR, "[NetworkProtocolParserHLC][" + functionName + "]" + infor);
            }
        }

        /// <summary>
        /// Same format as the error logger but with a caller-chosen log type.
        /// </summary>
        private void WriteLog(LOGTYPE logType, String functionName, String infor)
        {
            if (mLogManager != null)
            {
                mLogManager.WriteLog(logType, "[NetworkProtocolParserHLC][" + functionName + "]" + infor);
            }
        }
    }
}
