/*
 * Splits received bytes into protocol frames, checks them and hands their decoded fields to
 * PacketReceived, and also builds outgoing frames. A frame is the fields of
 * mNetworkProtocolFieldList laid end to end. Field 0 is a fixed head pattern. Field 1 is a length
 * that must equal the byte count of the fields after it. Fields 2 and 3 are codes compared with
 * their defaults. The last field is a CRC32 over fields 2 up to the one before it. Stream input is
 * searched for the head, and the analysis returns how many buffered bytes to drop; packet input
 * must start with the head.
 */
using System;
using System.Collections.Generic;
using static pelmeNex.NetworkProtocolParser;
using System.IO;

namespace pelmeNex
{
    /// <summary>
    /// Every check stores parsed bytes in the shared field objects of mNetworkProtocolFieldList, so
    /// later steps such as the CRC check read the values left by earlier ones, and the order of the
    /// steps matters.
    /// </summary>
    public class NetworkProtocolParserHLPC : NetworkProtocolParser
    {
        /// <summary>
        /// Total frame size: the sum of every field's FieldByteLen. It is computed on first use and
        /// stays 0 while it is unknown.
        /// </summary>
        private int mProtocolLength;
        /// <summary>
        /// Frame size minus the head and length fields, which is the value the length field must
        /// carry; e.g. fields of 2, 2, 4, 2, 8 and 4 bytes give 22 total and 18 here.
        /// </summary>
        private int mProtocolDataLength;
        /// <summary>
        /// Byte pattern that marks the start of a frame, taken from field 0's default value the
        /// first time a search runs.
        /// </summary>
        private byte[]? mNetworkProtocolHead;

        public NetworkProtocolParserHLPC(string clientName, NetworkProtocolLog logManager) : base(clientName, logManager)
        {
            // Sets the log manager again after the base constructor; every log write here checks
            // it for null.
            this.mLogManager = logManager;
        }

        public override bool OnParse()
        {
            // Which path runs depends on the base class: a continuous byte stream that may split
            // or join frames, or separate packets that should each hold one frame.
            if (IsStreamProtocol())
            {
                return StreamProtocolParser();
            }
            else
            {
                return PacketProtocolParser();
            }
        }

        private bool StreamProtocolParser()
        {
            try
            {
                // ReadTry reads without removing; bytes are dropped only through the Clear calls,
                // once the analysis has said how many to drop.
                if (mStreamBuffer == null) return false;
                byte[]? data = mStreamBuffer.ReadTry();
                if (data == null) return false;

                int popSize = OnClientAnalyzeStreamProtocolData(data);
                // A positive count drops that many bytes from the front. A count of 0 keeps
                // everything, so a partial frame waits for more data.
                if (popSize > 0)
                {
                    mStreamBuffer.Clear(popSize);
                }
                else if(popSize < 0)
                {
                    mStreamBuffer.Clear();
                }
                // Returns true even when nothing was dropped or no frame was found; only a missing
                // buffer, no data or an exception give false.
                return true;
            }
            catch (Exception e)
            {
                WriteLogError("StreamProtocolParser", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the number of leading bytes the stream buffer may drop, rather than success or
        /// failure. Each way out picks how far to skip so that a later call starts at the next
        /// possible head.
        /// </summary>
        private int OnClientAnalyzeStreamProtocolData(byte[] data)
        {
            try
            {
                if (!FindNetworkProtocolHeadIndex(data, out int headIndex))
                {
                    // With no head found, all but the last head-length bytes are dropped, since
                    // those may be the start of a head that is split across reads; e.g. 100 bytes
                    // and a 4-byte head drop 96 and keep 4.
                    return Math.Max(0,data.Length - this.mNetworkProtocolHead!.Length); 
                }

                if (!GetProtocolLengthFromPacketData(data, headIndex, out int protocolLen, out int dataLen))
                {
                    // The head and length fields are not all there yet, so only the junk before
                    // the head is dropped, and the frame is read again once more bytes arrive.
                    return headIndex;
                }

                if (!CheckProtocolName(data, headIndex))
                {
                    // The codes do not match, so the frame is skipped by the size its length field
                    // claims: head, length field and data.
                    return headIndex + protocolLen;
                }

                if (!CheckProtocolLength(data, headIndex, out int endIndex, out bool isLenFieldError))
                {
                    // A wrong length value skips the head plus the configured data length.
                    // Otherwise the frame is only incomplete, so it is kept from its head on.
                    if (isLenFieldError)
                        return headIndex + mProtocolDataLength;
                    else
                        return headIndex;
                }

                // From here the whole frame is known to be present, so every failure, like
                // success, drops exactly the frame through endIndex.
                if (!SetNetworkProtocolValues(data, headIndex))
                {
                    return endIndex;
                }

                if (!CheckProtocolCRC())
                {
                    return endIndex;
                }

                if (!GetFieldNames(out List<string> names))
                {
                    return endIndex;
                }

                if (!GetFieldTitles(out List<string> titles))
                {
                    return endIndex;
                }

                if (!GetFields(out List<object> values))
                {
                    return endIndex;
                }

                if (this.PacketReceived != null)
                {
                    // The handler's answer changes nothing here: the frame is consumed either way.
                    if (!this.PacketReceived(this.mClientName, names, titles, values))
                    {
                        return endIndex;
                    }
                }

                return endIndex;
            }
            catch (Exception e)
            {
                WriteLogError("OnClientAnalyzeStreamProtocolData", e.Message);
                // After an exception one byte is dropped, so the next call searches again from the
                // following byte instead of failing on the same data forever.
                return 1;
            }
        }

        private bool PacketProtocolParser()
        {
            try
            {
                if (mPacketBuffer == null) return false;
                byte[][]? datas = mPacketBuffer.Read();
                if (datas == null) return false;
                // The result for each packet is ignored, so one bad packet does not stop the
                // others, and the method still returns true.
                foreach (byte[] data in datas)
                    OnClientAnalyzePacketProtocolData(data);
                return true;
            }
            catch (Exception e)
            {
                WriteLogError("PacketProtocolParser", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs the same checks as the stream path but only accepts or rejects: there is no
        /// resyncing, and the frame must start at byte 0.
        /// </summary>
        private bool OnClientAnalyzePacketProtocolData(byte[] data)
        {
            try
            {
                if (data == null) return false;
                if (data.Length < 6) return false;

                if (!FindNetworkProtocolHeadIndex(data, out int headIndex)) return false;
                // A packet must begin with the head; a head found later in the packet means it is
                // rejected.
                if (headIndex != 0) return false;

                if (!GetProtocolLengthFromPacketData(data, headIndex, out int protocolLen, out int dataLen)) return false;

                if (!CheckProtocolName(data, headIndex)) return false;

                if (!CheckProtocolLength(data, headIndex, out int endIndex, out bool isLenFieldError)) return false;

                if (!SetNetworkProtocolValues(data, headIndex)) return false;

                if (!CheckProtocolCRC()) return false;

                if (!GetFieldNames(out List<string> names)) return false;

                if (!GetFieldTitles(out List<string> titles)) return false;

                if (!GetFields(out List<object> values)) return false;

                // A missing handler counts as success; only an explicit false from the handler
                // rejects the packet.
                if (this.PacketReceived?.Invoke(this.mClientName, names, titles, values) == false)                
                    return false;

                return true;
            }
            catch(Exception e)
            {
                WriteLogError("OnClientAnalyzePacketProtocolData", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the first position where the head pattern matches, using a simple byte-by-byte
        /// compare at each start position.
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

                if (mNetworkProtocolHead == null) return false;

                // Start positions run up to data.Length minus head length minus 1, so a match
                // needs at least one byte after the head; e.g. 6 bytes and a 2-byte head try
                // positions 0 to 3.
                for (int i = 0; i < data.Length - mNetworkProtocolHead.Length; i++)
                {
                    bool findIndex = true;
                    for (int k = 0; k < mNetworkProtocolHead.Length; k++)
                    {
                        if (data[i + k] != mNetworkProtocolHead[k])
                        {
                            findIndex = false;
                            break;
                        }
                    }
                    if (findIndex)
                    {
                        headIndex = i;
                        return true;
                    }
                }
                return false;
            }
            catch(Exception e)
            {
                WriteLogError("FindNetworkProtocolHeadIndex", e.Message);
                return false;
            }
        }

        private bool GetNetworkProtocolHeadByte()
        {
            if (mNetworkProtocolFieldList.Count <= 0) return false;
            // The head pattern is field 0's default value, so the frame layout decides the sync
            // bytes.
            NetworkProtocolField? headField = mNetworkProtocolFieldList[0];
            if (headField == null) return false;
            if (!headField.GetDefaultValueByte(out this.mNetworkProtocolHead)) return false;
            return true;
        }

        /// <summary>
        /// Reads the length field and works out the full frame size it claims, without comparing it
        /// with the configured layout. E.g. a 2-byte head, a 2-byte length and a value of 20 give
        /// protocolDataLen 20 and protocolLen 24.
        /// </summary>
        public bool GetProtocolLengthFromPacketData(byte[] data, int headIndex, out int protocolLen, out int protocolDataLen)
        {
            protocolLen = 0;
            protocolDataLen = 0;

            try
            {
                if (mProtocolLength <= 0)
                {
                    GetNetworkProtocolLength();
                }

                if (mProtocolLength <= 0) return false;
                if (mProtocolDataLength <= 0) return false;

                if (mNetworkProtocolFieldList.Count < 2) return false;

                // Needs at least one byte past the head and length fields before it parses them,
                // so it never reads past the end of the data.
                if(data.Length <= (headIndex + mNetworkProtocolFieldList[0].FieldByteLen + mNetworkProtocolFieldList[1].FieldByteLen))
                    return false;

                NetworkProtocolField? headField = mNetworkProtocolFieldList[0];
                // This writes into the shared head and length field objects as a side effect.
                if (!headField.SetValueByte(data, headIndex)) return false;

                NetworkProtocolField lenField = mNetworkProtocolFieldList[1];
                if (!lenField.SetValueByte(data, headIndex + headField.FieldByteLen)) return false;
                if (!lenField.GetValueAsInt(out protocolDataLen)) return false;

                protocolLen = protocolDataLen + mNetworkProtocolFieldList[0].FieldByteLen + mNetworkProtocolFieldList[1].FieldByteLen;

                // Only checks against headIndex plus the data length, not the full frame;
                // CheckProtocolLength later checks the full size.
                if (data.Length < headIndex + protocolDataLen) return false;

                return true;
            }
            catch (Exception e)
            {
                WriteLogError("GetProtocolLengthFromPacketData", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Succeeds only when the length field equals the configured data length and the whole
        /// frame is in the data; endIndex is then the first byte after the frame. isLenFieldError
        /// tells a wrong length value apart from a frame that is simply incomplete.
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

                if(mProtocolDataLength <= 0)
                {
                    return false;
                }

                if (mNetworkProtocolFieldList.Count < 2) return false;
                NetworkProtocolField? headField = mNetworkProtocolFieldList[0];
                if (!headField.SetValueByte(data, headIndex)) return false;

                NetworkProtocolField lenField = mNetworkProtocolFieldList[1];
                if (!lenField.SetValueByte(data, headIndex + headField.FieldByteLen)) return false;
                
                if(!lenField.GetValueAsInt(out int dataLen)) return false;

                // A frame with a fixed layout must carry the configured data length; any other
                // value is treated as a bad length field.
                if (dataLen != mProtocolDataLength)
                {
                    isLenFieldError = true;
                    endIndex = headIndex + mProtocolLength;
                    return false;
                }

                if (data.Length < mProtocolLength + headIndex)
                {                    
                    return false;
                }

                endIndex = headIndex + mProtocolLength;
                return true;
            }
            catch (Exception e)
            {
                WriteLogError("CheckProtocolLength", e.Message);
                return false;
            }
        }

        private bool GetNetworkProtocolLength()
        {
            try
            {
                if (mNetworkProtocolFieldList.Count < 2)
                    return false;

                this.mProtocolLength = 0;
                foreach (NetworkProtocolField field in mNetworkProtocolFieldList)
                {
                    mProtocolLength += field.FieldByteLen; // length
                }

                // A layout of only head and length fields gives 0, and every caller rejects 0.
                mProtocolDataLength = mProtocolLength - mNetworkProtocolFieldList[0].FieldByteLen - mNetworkProtocolFieldList[1].FieldByteLen;

                return true;
            }
            catch (Exception e)
            {
                WriteLogError("GetNetworkProtocolLength", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Needs at least four fields. Fields 2 and 3 are parsed from the data and compared with
        /// their defaults; the boxed values must be exactly UInt32 and UInt16, or unboxing throws
        /// and the catch returns false.
        /// </summary>
        public bool CheckProtocolName(byte[] data, int headIndex)
        {
            try
            {
                NetworkProtocolField? headField = mNetworkProtocolFieldList[0];
                if (!headField.SetValueByte(data, headIndex)) return false;

                NetworkProtocolField lenField = mNetworkProtocolFieldList[1];
                if (!lenField.SetValueByte(data, headIndex + headField.FieldByteLen)) return false;

                NetworkProtocolField appCode = mNetworkProtocolFieldList[2];
                if (!appCode.SetValueByte(data, headIndex + headField.FieldByteLen + lenField.FieldByteLen)) return false;

                NetworkProtocolField codeField = mNetworkProtocolFieldList[3];
                if (!codeField.SetValueByte(data, headIndex + headField.FieldByteLen + lenField.FieldByteLen + appCode.FieldByteLen)) return false;

                UInt32 appCodeVal = (UInt32)appCode.DefaultValue!;
                UInt16 codeCodeVal = (UInt16)codeField.DefaultValue!;

                UInt32 appCodeVal2 = (UInt32)appCode.Value!;
                UInt16 codeCodeVal2 = (UInt16)codeField.Value!;

                if (appCodeVal != appCodeVal2) return false;
                if (codeCodeVal != codeCodeVal2) return false;

                return true;
            }
            catch (Exception e)
            {
                WriteLogError("CheckProtocolName", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Parses every field in order from headIndex, each one starting where the last ended. The
        /// results of SetValueByte are not checked, so CheckProtocolLength must already have
        /// confirmed that the frame fits.
        /// </summary>
        public bool SetNetworkProtocolValues(byte[] data, int headIndex)
        {
            try
            {
                int pos = headIndex;
                foreach (NetworkProtocolField field in mNetworkProtocolFieldList)
                {
                    field.SetValueByte(data, pos);
                    pos += field.FieldByteLen;
                }

                return true;
            }
            catch (Exception e)
            {
                WriteLogError("SetNetworkProtocolValues", e.Message);
                return false;
            }
        }

        public bool CheckProtocolCRC()
        {
            try
            {
                MemoryStream crcData = new MemoryStream();
                // The CRC covers the bytes of fields 2 up to the one before the last, leaving out
                // the head, the length field and the CRC field.
                for(int i = 2; i < mNetworkProtocolFieldList.Count-1; i++)
                {
                    if (!mNetworkProtocolFieldList[i].GetValueByte(out byte[]? d)) return false;
                    if (d == null) return false;
                    crcData.Write(d, 0, d.Length);
                }

                byte[] buff = crcData.ToArray();

                UInt32 calcValue;

                calcValue = zenmeNo.CRC.GetCRC32(buff, Convert.ToUInt32(0), Convert.ToUInt32(buff.Length));

                // The CRC field is unboxed as UInt32; any other boxed type throws and is logged as
                // a failed check.
                UInt32 fieldValue = (UInt32)mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value!;

                if (calcValue != fieldValue) return false;

                return true;
            }
            catch (Exception e)
            {
                WriteLogError("CheckProtocolCRC", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Works out the same CRC32 as CheckProtocolCRC from the values now in the fields, without
        /// comparing it; OnPacket uses it to fill in the CRC of an outgoing frame.
        /// </summary>
        public bool GetProtocolCRC(out UInt32 crc32)
        {
            crc32 = 0;
            try
            {
                MemoryStream crcData = new MemoryStream();
                for (int i = 2; i < mNetworkProtocolFieldList.Count-1; i++)
                {
                    NetworkProtocolField field = mNetworkProtocolFieldList[i];
                    if (!field.GetValueByte(out byte[]? d)) return false;
                    if (d == null) return false;
                    crcData.Write(d,0,d.Length);
                }

                
                byte[] buff = crcData.ToArray();
                crc32 = zenmeNo.CRC.GetCRC32(buff, Convert.ToUInt32(0), Convert.ToUInt32(buff.Length));

                return true;
            }
            catch(Exception e)
            {
                WriteLogError("GetProtocolCRC", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Builds one outgoing frame: every field is reset to its default, the named values are
        /// written in, the CRC is set, and then all field bytes are joined together. The buffer is
        /// created before the fields are written, so a false return can still leave it non-null and
        /// only partly filled.
        /// </summary>
        public bool OnPacket(List<string> names, List<string> titles, List<object> values, out byte[]? buffer)
        {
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

            buffer = new byte[mProtocolLength];

            {
                for (int k = 0; k < mNetworkProtocolFieldList.Count; k++)
                {
                    mNetworkProtocolFieldList[k].SetValueDefault();
                }

                // Names and values are paired by index, and pairs past the shorter list are
                // ignored. Each value goes to the first field with that name, and a name that
                // matches no field is skipped.
                int cnt = Math.Min(names.Count, values.Count);
                for (int i = 0; i < cnt; i++)
                {
                    for (int k = 0; k < mNetworkProtocolFieldList.Count; k++)
                    {
                        if (mNetworkProtocolFieldList[k].Name == names[i])
                        {
                            mNetworkProtocolFieldList[k].Value = values[i];
                            break;
                        }
                    }
                }

                // The CRC has to be computed after the values are assigned, because it covers
                // their bytes.
                if (!GetProtocolCRC(out uint crc32)) return false;
                mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value = crc32;

                byte[]? d = null;

                int fieldCnt = mNetworkProtocolFieldList.Count;
                int pos = 0;
                for (int i = 0; i < fieldCnt; i++)
                {
                    NetworkProtocolField? protocolField = mNetworkProtocolFieldList[i];
                    if (protocolField == null) return !true;

                    if (!protocolField.GetValueByte(out d)) return false;
                    if (d == null) return false;

                    // The buffer size comes from FieldByteLen, so each field's bytes must be no
                    // longer than that or the copy throws; this method has no catch.
                    Array.Copy(d, 0, buffer, pos, d.Length);
                    pos += d.Length;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the first field with the given name, or null when none matches.
        /// </summary>
        private NetworkProtocolField? GetNetworkProtocolFieldByName(string name)
        {
            foreach (NetworkProtocolField field in mNetworkProtocolFieldList)
            {
                if (field.Name == name) return field;
            }

            return null;
        }

        private void WriteLogError(string functionName, string infor)
        {
            // Puts the class and method name in brackets before the message; nothing is written
            // when no log manager is set.
            if(this.mLogManager != null)
                this.mLogManager.WriteLog(LOGTYPE.ERR, "[NetworkProtocolParserHLPC][" + functionName + "]" + infor);
        }

        private void WriteLog(LOGTYPE logType, string functionName, string infor)
        {
            if (this.mLogManager != null)
                this.mLogManager.WriteLog(logType, "[NetworkProtocolParserHLPC][" + functionName + "]" + infor);
        }
    }
}
