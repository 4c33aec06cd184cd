/*
 * Parses and builds frames whose layout is an ordered list of fields held by the base class. Field
 * 0 is the header, and its default bytes mark where a frame starts. In packet mode, field 1 is
 * checked as a length. The last field holds a check value; its Name chooses CRC16, CRC32,
 * JAKA_CRC8 or SUM. OnParse either searches a stream buffer for a header and consumes the bytes it
 * has handled, or checks whole frames from a packet buffer. A frame that passes is loaded into the
 * fields and its names, titles and values go to PacketReceived. OnPacket runs the other way,
 * turning values into frame bytes. The header bytes and the lengths are worked out on first use
 * and then kept.
 */
using sriConfiger;
using zenmeNo;
using System;
using System.Collections.Generic;
using System.IO;

namespace pelmeNex.通信协议
{
    internal class NetworkProtocolParser485_ACK: NetworkProtocolParser
    {
       
        /// <summary>
        /// Bytes that mark the start of a frame, taken from the default value of field 0 the first
        /// time a search needs them.
        /// </summary>
        private byte[] mNetworkProtocolHead = null;
        /// <summary>
        /// Total frame size in bytes, the sum of every field's FieldByteLen; a value of 0 means it
        /// has not been computed yet.
        /// </summary>
        private int mProtocolLength = 0;
        /// <summary>
        /// Frame size without fields 0 and 1, which the length field must equal; for example,
        /// fields of 2, 1, 4 and 1 bytes give a total of 8 and 5 here.
        /// </summary>
        private int mProtocolDataLength = 0;

        public NetworkProtocolParser485_ACK(string clientName,NetworkProtocolLog logManager) : base(clientName,logManager)
        {
            // Keeps the log manager for WriteLogError and WriteLog, which write nothing while it
            // is null.
            mLogManager =logManager;
        }

        /// <summary>
        /// IsStreamProtocol chooses the path: stream mode searches raw bytes for a header, while
        /// packet mode works on frames that are already separated.
        /// </summary>
        public override bool OnParse()
        {
            if (IsStreamProtocol() == true)
            {
                return StreamProtocolParser();
            }
            else //packet
            {
                return PacketProtocolParser();
            }
        }

        /// <summary>
        /// Handles at most one frame per call. Returns true only when bytes were removed from
        /// mStreamBuffer, and false when there was nothing to consume or an exception was caught.
        /// </summary>
        private bool StreamProtocolParser()
        {
            try
            {

                if (mStreamBuffer == null)
                    return false;

                byte[] data = mStreamBuffer.ReadTry(0);
                if (data == null)
                    return false;

                DateTime time0 = DateTime.Now;

                // index is the count of leading bytes that are finished with, whether the frame
                // was delivered, rejected or skipped as noise.
                int index = OnClientAnalyzeStreamProtocolData(data);

                TimeSpan span = DateTime.Now - time0;
                if(span.TotalMilliseconds > 200)
                {
                    time0 = DateTime.Now;
                }

                if(index>0)
                {
                    // Removes the handled bytes, so the next call starts after them.
                    mStreamBuffer.Clear(index);

                }
                else if(index <=0)
                {
                    // Zero means keep every byte and wait for more data, for example when there
                    // are fewer than 9 bytes, or a header sits at offset 0 without its 7 following
                    // bytes.
                    return false;
                }

                return true;

            }
            catch (Exception ex)
            {
                WriteLogError("StreamProtocolParser", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns how many leading bytes to discard: 0 to wait, only the bytes before a header, or
        /// a whole frame. Stream frames are never length-checked; their size is always the header
        /// length plus 7.
        /// </summary>
        private int OnClientAnalyzeStreamProtocolData(byte[] data)
        {
            try
            {
                if (data == null)
                    return 0;

                // Below 9 bytes nothing is tried, and the 0 result leaves the buffer as it is.
                if (data.Length < 6 + 3)
                    return 0;

                if (FindNetworkProtocolHeadIndex(data, out int headIndex) == false)
                {
                    // With no header found, all but the last header-length bytes are dropped,
                    // keeping a header that may be split across reads; for example, 20 bytes with
                    // a 2-byte header drop 18.
                    return Math.Max(0,data.Length- mNetworkProtocolHead.Length);
                }

                if (headIndex + mNetworkProtocolHead.Length + 7 > data.Length)
                {
                    // A header was found but its frame is not complete yet, so only the noise
                    // before it is dropped; for example, a header at offset 4 drops 4 bytes.
                    return headIndex;
                }

                // End of this frame: a 2-byte header at offset 3 gives 3 + 2 + 7 = 12. Every
                // outcome below consumes those 12 bytes, so a bad frame is never retried.
                int index= headIndex + mNetworkProtocolHead.Length + 7;

                if (SetNetworkProtocolValues(data,headIndex) == false)
                {
                    return index;
                }

                if (CheckProtocolCRC(out byte crcByte) == false)
                {
                    // Passes the whole buffered data and the computed check byte; only the
                    // JAKA_CRC8 path fills that byte, and the other algorithms report 0.
                    ErrorDataReceived?.Invoke(data, crcByte);
                    return index;
                }

                if(GetFieldNames(out List<string> names)==false)
                {
                    return index;
                }
                if (GetFieldTitles(out List<string> titles) == false)
                {
                    return index;
                }
                if (GetFields(out List<object> values) == false)
                {
                    return index;
                }

                
                // The handler's result does not change how much is consumed; with no handler the
                // call gives null, and the frame is dropped all the same.
                if (PacketReceived?.Invoke(mClientName,names, titles, values) == false)
                {
                   return index;
                }

                return index;

            }
            catch (Exception ex)
            {
                WriteLogError("OnClientAnalyzeStreamProtocolData", ex.Message);
                // An exception drops one byte, so the next call moves past the failing position
                // instead of repeating it.
                return 1;
            }
        }


        /// <summary>
        /// Reads all pending frames and checks each one on its own; a frame that fails is skipped
        /// and does not change the true result.
        /// </summary>
        private bool PacketProtocolParser()
        {
            try
            {

               if(mPacketBuffer== null)
               {
                    return false;
               }
               
                var frames = mPacketBuffer.Read(0, true);
                if (frames == null)
                    return false;


                foreach (byte[] item in frames)
                {
                    OnClientAnalyzePacketProtocolData(item);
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
        /// A packet frame must begin exactly with the header and pass the length check before its
        /// fields are loaded. Returns true only when every step succeeds and the handler does not
        /// return false.
        /// </summary>
        private bool OnClientAnalyzePacketProtocolData(byte[] data)
        {
            try
            {
               
                if (data == null)
                    return false;

                if (data.Length < 6)
                    return false;


                if (FindNetworkProtocolHeadIndex(data, out int headIndex) == false)
                {
                    return false;
                }

                // A header later in the packet is rejected rather than searched past.
                if(headIndex != 0)
                {
                    return false;
                }

                // endIndex and isLenFieldError are not used here; any length failure rejects the
                // frame.
                if (CheckProtocolLength(data, headIndex, out int endIndex, out bool isLenFieldError) == false)
                {
                    return false;
                }

              
                if (SetNetworkProtocolValues(data,headIndex) == false)
                {
                    return false;
                }

                if (CheckProtocolCRC(out byte crcByte) == false)
                {
                    return false;
                }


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


                if (PacketReceived?.Invoke(mClientName,names, titles, values) == false)
                {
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

        /// <summary>
        /// Returns the first offset where the header bytes match, loading the header on first use;
        /// for example, a 2-byte header at offsets 3 and 4 gives headIndex 3. Returns false, with
        /// headIndex left at 0, when no header is set up or nothing matches.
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
                    return false;


                bool find;
                for (int i = 0; i < (data.Length - mNetworkProtocolHead.Length); i++)
                {
                    find = true;

                    for (int j = 0; j < mNetworkProtocolHead.Length; j++)
                    {
                        if (data[i + j] != mNetworkProtocolHead[j])
                        {
                            find = false;
                            break;
                        }
                    }

                    if (find == true)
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
        /// Turns field 0's default value into header bytes; FindNetworkProtocolHeadIndex tries
        /// again on later calls while the header is still null.
        /// </summary>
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
        /// Checks that field 1, read right after field 0, equals mProtocolDataLength, and that data
        /// holds a whole frame from headIndex. For fields of 2, 1, 4 and 1 bytes, the length field
        /// must read 5 and data needs at least headIndex + 8 bytes. isLenFieldError is set only
        /// when the length value differs.
        /// </summary>
        public bool CheckProtocolLength(byte[] data, int headIndex, out int endIndex, out bool isLenFieldError)
        {
            //防止idea警告，传入时必须从头索引开始
            endIndex = headIndex;
            isLenFieldError = false;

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

                if (mNetworkProtocolFieldList.Count < 2)
                {
                    return false;
                }
                NetworkProtocolField aField = mNetworkProtocolFieldList[0];
                // Field 0 is loaded first because its FieldByteLen gives the position of the
                // length field.
                if (aField.SetValueByte(data, headIndex) == false)
                {
                    return false;
                }

                NetworkProtocolField sizeField = mNetworkProtocolFieldList[1];

                if (sizeField.SetValueByte(data, headIndex+aField.FieldByteLen) == false)
                {
                    return false;
                }

                //开始和长度判定
                if (sizeField.GetValueAsInt(out int len) == false)
                {
                    return false;
                }



                if (len != mProtocolDataLength)
                {
                    isLenFieldError = true;
                    return false;
                }


                if (data.Length < mProtocolLength + headIndex)
                {
                    return false;
                }

                // Points one past the frame's last byte.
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
        /// Needs at least two fields. Both results are kept and are worked out again only while
        /// mProtocolLength is not positive.
        /// </summary>
        private bool GetNetworkProtocolLength()
        {
            try
            {
                if (mNetworkProtocolFieldList.Count < 2)
                {
                    return false;
                }

                mProtocolLength = 0;

                foreach (NetworkProtocolField field in mNetworkProtocolFieldList)
                {
                    mProtocolLength += field.FieldByteLen;
                }

                mProtocolDataLength = mProtocolLength - mNetworkProtocolFieldList[0].FieldByteLen - mNetworkProtocolFieldList[1].FieldByteLen;

                return true;


            }
            catch (Exception ex)
            {
                WriteLogError("GetNetworkProtocolLength", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Lays the fields out back to back from headIndex, each reading FieldByteLen bytes at a
        /// running offset. Afterwards the fields hold this frame's values for the check and field
        /// getters. Only an exception makes this return false.
        /// </summary>
        public bool SetNetworkProtocolValues(byte[] data, int headIndex)
        {
            try
            {
                int index = headIndex;

                NetworkProtocolField field = null;

                foreach (NetworkProtocolField item in mNetworkProtocolFieldList)
                {
                    field = item;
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
        /// The last field's Name chooses the check; any other name fails. crcByte stays 0 except on
        /// the JAKA_CRC8 path.
        /// </summary>
        public bool CheckProtocolCRC(out byte crcByte)
        {
            crcByte = 0;

            NetworkProtocolField field = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
            if (field == null)
                return false;

            if (field.Name == "CRC32")
                return CheckProtocolCRC32();
            else if (field.Name == "SUM")
                return CheckProtocolSUM();
            else if (field.Name == "JAKA_CRC8")
                return CheckProtocolJAKA_CRC8(out crcByte);
            else if (field.Name == "CRC16")
                return CheckProtocolCRC16();

            return false;
        }
        
        /// <summary>
        /// Covers every field but the last, header included, with a CRC16 computed low byte first.
        /// The stored Value must be a boxed ushort, or the cast throws and false is returned.
        /// </summary>
        public bool CheckProtocolCRC16()
        {
            try
            {
                MemoryStream buffer = new MemoryStream();

                for (int i = 0; i < (mNetworkProtocolFieldList.Count-1); i++)
                {
                    if (mNetworkProtocolFieldList[i].GetValueByte(out byte[] item) == false)
                        return false;
                    if (item == null)
                        return false;

                    buffer.Write(item, 0, item.Length);
                }


                byte[] data = buffer.ToArray();
                ushort cal = CRC.GetCRC16_LowFirst(data, 0, (uint)data.Length);

                ushort crc;
                crc = (ushort)mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value;

                if (cal != crc)
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("CheckProtocolCRC ", ex.Message);
                return false;
            }

        }
        /// <summary>
        /// Covers fields 2 up to the one before last, skipping the header and length fields. The
        /// stored Value must be a boxed uint for the cast to succeed.
        /// </summary>
        public bool CheckProtocolCRC32()
        {
            try
            {
                NetworkProtocolField fieldLast = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
                if (fieldLast == null)
                    return false;

                MemoryStream buffer = new MemoryStream();

                for (int i = 2; i < (mNetworkProtocolFieldList.Count - 1); i++)
                {
                    if (mNetworkProtocolFieldList[i].GetValueByte(out byte[] item) == false)
                        return false;
                    if (item == null)
                        return false;

                    buffer.Write(item, 0, item.Length);
                }


                byte[] data = buffer.ToArray();

                //计算包后四字节与CRC32的对比
                uint cal = CRC.GetCRC32(data, 0, (uint)data.Length);

                uint crc;

                crc = (uint)fieldLast.Value;

                if (cal != crc)
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("CheckProtocolCRC", ex.Message);
                return false;
            }



        }

        /// <summary>
        /// Covers the length field up to the one before last, skipping only the header. The stored
        /// Value must be a boxed byte.
        /// </summary>
        public bool CheckProtocolJAKA_CRC8(out byte crcByte)
        {
            crcByte = 0;
            try
            {
                NetworkProtocolField fieldLast = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];

                if (fieldLast == null)
                    return false;

                MemoryStream buffer = new MemoryStream();

                for (int i = 1; i < (mNetworkProtocolFieldList.Count - 1); i++)
                {
                    if (mNetworkProtocolFieldList[i].GetValueByte(out byte[] item) == false)
                        return false;
                    if (item == null)
                        return false;

                    buffer.Write(item, 0, item.Length);
                }


                byte[] data = buffer.ToArray();

                byte cal = CRC.MyCRC_GetCRC8(data, (byte)data.Length);

                byte crc;

                crc = (byte)fieldLast.Value;

                // Set before the comparison, so a mismatch still reports the computed byte to
                // ErrorDataReceived.
                crcByte = cal;

                if (cal != crc)
                    return false;

                byte end=data[data.Length - 1];
      
                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("CheckProtocolJAKA_CRC8", ex.Message);
                return false;
            }



        }

        /// <summary>
        /// Adds up the bytes of fields 3 up to the one before last. The byte sum wraps modulo 256,
        /// so 0xF0 + 0x20 leaves 0x10. The stored Value must be a boxed byte.
        /// </summary>
        public bool CheckProtocolSUM()
        {
            try
            {
                NetworkProtocolField fieldLast = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
                if (fieldLast == null)
                    return false;

                MemoryStream buffer = new MemoryStream();

                for (int i = 3; i < (mNetworkProtocolFieldList.Count - 1); i++)
                {
                    if (mNetworkProtocolFieldList[i].GetValueByte(out byte[] item) == false)
                        return false;
                    if (item == null)
                        return false;

                    buffer.Write(item, 0, item.Length);
                }


                byte[] data = buffer.ToArray();

                byte sum = 0;
                foreach (byte b in data)
                {
                    sum += b;
                }

                if ((byte)fieldLast.Value != sum)
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("CheckProtocolCRC", ex.Message);
                return false;
            }



        }

        /// <summary>
        /// Computes a CRC32 over the same range CheckProtocolCRC32 compares, using the values the
        /// fields hold right now.
        /// </summary>
        public bool GetProtocolCRC(out uint crc32)
        {
            crc32 = 0;

            try
            {

                MemoryStream buffer = new MemoryStream();

                for (int i = 2; i < (mNetworkProtocolFieldList.Count - 1); i++)
                {
                    if (mNetworkProtocolFieldList[i].GetValueByte(out byte[] item) == false)
                        return false;
                    if (item == null)
                        return false;

                    buffer.Write(item, 0, item.Length);
                }


                byte[] data = buffer.ToArray();

                
                crc32 = CRC.GetCRC32(data, 0, (uint)data.Length);

            
                return true;

            }
            catch (Exception ex)
            {
                WriteLogError("GetProtocolCRC", ex.Message);
                return false;
            }

        }

        //将字段名称，字段值打包为网络协议帧
        public bool OnPacket(List<string> names, List<string> titles, List<object> values,out byte[] buffer)
        {
            // Resets every field to its default, then gives each value to the first field whose
            // Name matches. The check value is written to the last field, and every field is
            // serialized in order. titles is not used, and names with no matching field are
            // ignored. This overwrites the values left by the last parsed frame.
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

            // Sized from the stored field lengths; each field's bytes are copied in at a running
            // offset below.
            buffer = new byte[mProtocolLength];


            //先将所有字段赋值为默认值
            for (int i = 0; i < mNetworkProtocolFieldList.Count; i++)
            {
                mNetworkProtocolFieldList[i].SetValueDefault();
            }

            //将数据层字段赋值为实际值
            int count=Math.Min( names.Count, values.Count);
            // Pairs beyond the shorter of names and values are ignored; for example, 3 names with
            // 2 values assign 2 fields.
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

            //运算校验值并赋值
            
            if (GetProtocolCheckValue(out object crc)==false)
            {
                return false;
            }

            // Stored before serializing so that the last field's bytes carry the new check value;
            // field 0 keeps its default, which is the header.
            mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count-1].Value = crc;


            byte[] item = null;
            count=mNetworkProtocolFieldList.Count;
            int index = 0;

            for (int i = 0; i < count; i++)
            {
                NetworkProtocolField field= mNetworkProtocolFieldList[i];
                if (field == null)
                    return false;

                if (field.GetValueByte(out item) == false)
                {
                    return false;
                }

                if (item == null)
                {
                    return false;
                }

                Array.Copy(item, 0, buffer, index, item.Length);
                index += item.Length;
            }

            return true;

        }

        
        /// <summary>
        /// Uses the same start field and result type that each CheckProtocol method expects: CRC16
        /// from field 0 as ushort, JAKA_CRC8 from field 1 as byte, and SUM from field 3 as byte.
        /// Any other name falls back to CRC32 from field 2 as uint.
        /// </summary>
        private bool GetProtocolCheckValue(out object value)
        {
            value = null;
            try
            {
                NetworkProtocolField fieldLast = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
                if (fieldLast == null)
                    return false;

                int start;
                if (fieldLast.Name == "CRC16")
                    start = 0;
                else if (fieldLast.Name == "JAKA_CRC8")
                    start = 1;
                else if (fieldLast.Name == "SUM")
                    start = 3;
                else
                {
                    if (GetProtocolCRC(out uint crc32) == false)
                        return false;
                    value = crc32;
                    return true;
                }

                MemoryStream buffer = new MemoryStream();
                for (int i = start; i < (mNetworkProtocolFieldList.Count - 1); i++)
                {
                    if (mNetworkProtocolFieldList[i].GetValueByte(out byte[] item) == false || item == null)
                        return false;
                    buffer.Write(item, 0, item.Length);
                }
                byte[] data = buffer.ToArray();

                if (fieldLast.Name == "CRC16")
                    value = CRC.GetCRC16_LowFirst(data, 0, (uint)data.Length);
                else if (fieldLast.Name == "JAKA_CRC8")
                    value = CRC.MyCRC_GetCRC8(data, (byte)data.Length);
                else
                {
                    byte sum = 0;
                    foreach (byte b in data)
                        sum += b;
                    value = sum;
                }
                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("GetProtocolCheckValue", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the first field with the given Name, or null when none matches.
        /// </summary>
        private NetworkProtocolField GetNetworkProtocolFieldByName(string name)
        {
            foreach (NetworkProtocolField item in mNetworkProtocolFieldList)
            {
                if (item.Name == name)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Logs at ERR with the class and method names in brackets before the message; nothing is
        /// written without a log manager.
        /// </summary>
        private void WriteLogError(string functionName,string infor)
        {
            if(mLogManager != null)
            {
                mLogManager.WriteLog(LOGTYPE.ERR,"[NetworkProtocolParser485_ACK]["+functionName+"]" + infor);
            }
        }
        /// <summary>
        /// Uses the same format as WriteLogError, at a level the caller chooses.
        /// </summary>
        private void WriteLog(LOGTYPE logType,string functionName, string infor)
        {
            if (mLogManager != null)
            {
                mLogManager.WriteLog(logType, "[NetworkProtocolParser485_ACK][" + functionName + "]" + infor);
            }
        }


    }
}
