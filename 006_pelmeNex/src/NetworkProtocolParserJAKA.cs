/*
 * Parses and builds binary frames whose layout comes from the inherited field list: field 0 is the
 * head marker, field 1 holds a length, the middle fields are data, and the last field is a
 * checksum named CRC32, SUM or JAKA_CRC8. OnParse takes one of two paths. The stream path scans
 * the shared stream buffer for a head, decodes at most one frame per call and returns how many
 * bytes to drop. The packet path validates each already-split packet, which must begin with the
 * head. Both paths load bytes into the shared field objects, verify the checksum and pass names,
 * titles and values to PacketReceived, while OnPacket fills fields by name, computes the checksum
 * and concatenates field bytes into an outgoing frame.
 */
using zenmeNo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace pelmeNex
{
    /// <summary>
    /// Each field occupies FieldByteLen bytes in list order, so a frame's size is the sum of those
    /// lengths. The shared field objects hold the values of the last frame decoded or encoded.
    /// </summary>
    public class NetworkProtocolParserJAKA : NetworkProtocolParser
    {
        /// <summary>
        /// Head marker bytes taken from the default value of field 0; null until the first head
        /// search loads them, and kept afterwards.
        /// </summary>
        private byte[] mNetworkProtocolHead;
        /// <summary>
        /// Total frame size in bytes, summed over every field's FieldByteLen; zero or less means
        /// not yet computed.
        /// </summary>
        private int mProtocolLength;
        /// <summary>
        /// Value the length field must hold: the total minus the head and length fields. Example:
        /// fields of 2, 1, 6 and 1 bytes give 10 total and 7 here.
        /// </summary>
        private int mProtocolDataLength;
        /// <summary>
        /// Also stores the log manager in mLogManager; WriteLogError and WriteLog write only when
        /// it is non-null.
        /// </summary>
        public NetworkProtocolParserJAKA(string clientName, NetworkProtocolLog logManager) : base(clientName, logManager)
        {
            mLogManager = logManager;
        }

        /// <summary>
        /// Dispatches on IsStreamProtocol: the stream path handles at most one frame per call, the
        /// packet path drains every queued packet, and the result is that path's result.
        /// </summary>
        public override bool OnParse()
        {
            if (IsStreamProtocol() == true)
            {
                return StreamProtocolParser();
            }
            return PacketProtocolParser();
        }

        /// <summary>
        /// True means some leading bytes were removed from the stream buffer; false means none were
        /// (no buffer, no data, nothing consumable) or an exception was logged.
        /// </summary>
        private bool StreamProtocolParser()
        {
            try
            {
                if (mStreamBuffer == null)
                {
                    return false;
                }

                // The analysed bytes are removed separately by Clear(ret), only after the analysis
                // decides how many to drop.
                byte[] data = mStreamBuffer.ReadTry(0);
                if (data == null)
                {
                    return false;
                }

                DateTime nowTime = DateTime.Now;
                int ret = OnClientAnalyzeStreamProtocolData(data);

                TimeSpan ts = DateTime.Now - nowTime;
                if (ts.TotalMilliseconds > 200)
                {
                    nowTime = DateTime.Now;
                }

                // ret counts leading bytes to discard: junk before a head, a rejected frame, or a
                // delivered frame.
                if (ret > 0)
                {
                    mStreamBuffer.Clear(ret);
                }
                else if (ret <= 0)
                {
                    // Zero means too few bytes or an incomplete frame starting at offset 0; the
                    // buffer is left intact to wait for more data.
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
        /// Decodes at most one frame from the first head found and returns a discard count: 0 to
        /// wait, headIndex to drop junk before a partial frame, endIndex to drop a rejected frame,
        /// headIndex + 2 to skip a head whose following bytes do not match, or headIndex + 12 after
        /// delivery.
        /// </summary>
        private int OnClientAnalyzeStreamProtocolData(byte[] data)
        {
            try
            {

                if (data == null)
                {
                    return 0;
                }
                // Fewer than 12 buffered bytes are never analysed; they stay until more arrive.
                if (data.Length < 12)
                {
                    return 0;
                }

                // Without a head, every byte except the last head-length bytes is dropped, keeping
                // a head that may be split across reads. Example: 20 bytes and a 2-byte head
                // discard 18 and keep 2.
                if (FindNetworkProtocolHeadIndex(data, out int headIndex) == false)
                {
                    return Math.Max(0, data.Length - mNetworkProtocolHead.Length);
                }

                // The minimum counts fields, not bytes: head length plus one position per field
                // after the head. Example: head at 3, a 2-byte head and 8 fields give 3 + 2 + 8 -
                // 1 = 12; with 11 bytes buffered, the 3 bytes before the head are dropped and the
                // rest waits.
                int minReceiveLength = headIndex + mNetworkProtocolHead.Length + mNetworkProtocolFieldList.Count() - 1;
                if (minReceiveLength > data.Length)
                {
                    return headIndex;
                }

                // How far a rejected frame is discarded.
                int endIndex = minReceiveLength;

                // Loads every field from the bytes at headIndex in list order; the checks below
                // read those field values, so this must run first.
                if (SetNetworkProtocolValues(data, headIndex) == false)
                {
                    return endIndex;
                }

                // crcByte carries the locally computed CRC8 for JAKA_CRC8 frames (0 for the other
                // checksums) and is reported with the raw bytes through ErrorDataReceived before
                // the frame is dropped.
                if (CheckProtocolCRC(out byte crcByte) == false)
                {
                    ErrorDataReceived?.Invoke(data, crcByte);
                    return endIndex;
                }

                // Names, titles and values are read from the fields just loaded; failing any of
                // them drops the frame without an error event.
                if (GetFieldNames(out List<string> names) == false)
                {
                    return endIndex;
                }
                if (GetFieldTitles(out List<string> titles) == false)
                {
                    return endIndex;
                }
                if (GetFields(out List<object> values) == false)
                {
                    return endIndex;
                }

                // 可能找到了协议头，但是未取到一条完整的数据，
                if (data.Length == endIndex + 1)
                {
                    // When exactly one byte follows endIndex, it must equal the first head byte.
                    // Otherwise the frame is reported and only two bytes from the head are
                    // dropped, so the next search resumes just past this head.
                    if (mNetworkProtocolHead.Length > 0)
                    {
                        if (data[endIndex] != mNetworkProtocolHead[0])
                        {
                            ErrorDataReceived?.Invoke(data, crcByte);
                            return headIndex + 2;
                        }
                    }
                }
                else if (data.Length >= endIndex + 2)
                {
                    // With two or more following bytes, they are compared with the first two head
                    // bytes before the frame is accepted.
                    if (mNetworkProtocolHead.Length > 0)
                    {
                        if (data[endIndex] != mNetworkProtocolHead[0] && data[endIndex + 1] != mNetworkProtocolHead[1])
                        {
                            ErrorDataReceived?.Invoke(data, crcByte);
                            return headIndex + 2;
                        }
                    }
                }

                // With no handler attached, ?.Invoke yields null, which is not equal to false, so
                // the frame still counts as delivered; only an explicit false keeps the discard at
                // endIndex.
                if (PacketReceived?.Invoke(mClientName, names, titles, values) == false)
                {
                    return endIndex;
                }

                // A delivered frame is discarded as 12 bytes counted from the head, the same count
                // as the minimum buffered length checked above.
                endIndex = headIndex + 12;

                return endIndex;
            }
            catch (Exception ex)
            {
                this.WriteLogError("OnClientAnalyzeStreamProtocolData", ex.Message);
                // Dropping one byte after an exception moves the buffer forward so the same bytes
                // are not retried at the same position.
                return 1;
            }
        }

        /// <summary>
        /// Drains every packet read from the packet buffer; each is validated on its own and its
        /// result is ignored, so true only means the read succeeded.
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
                WriteLogError("PacketProtocolParser", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Unlike the stream path, a packet must begin with the head at offset 0 and pass the
        /// length-field check. Any failure rejects the packet with false, and no error event is
        /// raised.
        /// </summary>
        private bool OnClientAnalyzePacketProtocolData(byte[] data)
        {
            try
            {

                if (data == null)
                {
                    return false;
                }
                // Six bytes is the smallest packet examined.
                if (data.Length < 6)
                {
                    return false;
                }

                if (FindNetworkProtocolHeadIndex(data, out int headIndex) == false)
                {
                    return false;
                }

                if (headIndex != 0)
                {
                    return false;
                }

                // Loads only the head and length fields; the full load follows so the checksum and
                // value reads see the whole frame.
                if (CheckProtocolLength(data, headIndex, out _, out _) == false)
                {
                    return false;
                }

                if (SetNetworkProtocolValues(data, headIndex) == false)
                {
                    return false;
                }

                if (CheckProtocolCRC(out _) == false)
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

                if (PacketReceived?.Invoke(mClientName, names, titles, values) == false)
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
        /// Returns in headIndex the first position where all head bytes match (0 when nothing
        /// matches). The head is loaded lazily from field 0, and a head that cannot be loaded fails
        /// every search.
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
                // Compares byte by byte at each start position; the first match wins.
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
                WriteLogError("FindNetworkProtocolHeadIndex", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Copies field 0's default value bytes into mNetworkProtocolHead; with an empty list or a
        /// null first field the head stays null.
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
        /// Checks that the length field at headIndex holds exactly mProtocolDataLength and that
        /// data holds the whole frame. isLenFieldError separates a wrong length value from too few
        /// bytes. endIndex becomes headIndex plus the frame size only on success; for example, a
        /// 10-byte frame with its head at 4 needs at least 14 bytes and gives endIndex 14.
        /// </summary>
        public bool CheckProtocolLength(byte[] data, int headIndex, out int endIndex, out bool isLenFieldError)
        {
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

                // Head and length fields are loaded directly so the length can be checked before
                // the whole frame is loaded; the length field starts right after the head's
                // FieldByteLen bytes.
                NetworkProtocolField fieldHead = mNetworkProtocolFieldList[0];
                if (fieldHead.SetValueByte(data, headIndex) == false)
                {
                    return false;
                }

                NetworkProtocolField fieldLength = mNetworkProtocolFieldList[1];
                if (fieldLength.SetValueByte(data, headIndex + fieldHead.FieldByteLen) == false)
                {
                    return false;
                }

                if (fieldLength.GetValueAsInt(out int len) == false)
                {
                    return false;
                }

                // Any value other than the configured data length rejects the frame, so only
                // frames of the configured size pass.
                if (len != mProtocolDataLength)
                {
                    isLenFieldError = true;
                    return false;
                }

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
        /// Computes and caches the frame size and data length from FieldByteLen. With fewer than
        /// two fields both stay as they were, and callers then see a non-positive length.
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
        /// Places every field consecutively from headIndex, advancing by each FieldByteLen.
        /// SetValueByte results are not checked, so false comes back only when an exception is
        /// thrown.
        /// </summary>
        public bool SetNetworkProtocolValues(byte[] data, int headIndex)
        {
            try
            {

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
        /// Picks the checksum rule from the last field's Name; any other name fails the check.
        /// crcByte is filled only by the JAKA_CRC8 rule.
        /// </summary>
        public bool CheckProtocolCRC(out byte crcByte)
        {
            crcByte = 0;
            NetworkProtocolField field = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
            if (field == null)
            {
                return false;
            }
            if (field.Name == "CRC32")
            {
                return CheckProtocolCRC32();
            }
            else if (field.Name == "SUM")
            {
                return CheckProtocolSUM();
            }
            else if (field.Name == "JAKA_CRC8")
            {
                return CheckProtocolJAKA_CRC8(out crcByte);
            }
            return false;
        }

        /// <summary>
        /// CRC32 covers field 2 through the field before the checksum, skipping the head and length
        /// fields, concatenated as their value bytes.
        /// </summary>
        public bool CheckProtocolCRC32()
        {
            try
            {
                NetworkProtocolField field = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
                if (field == null)
                {
                    return false;
                }

                MemoryStream stream = new MemoryStream();

                byte[] fieldByte;
                for (int i = 2; i < mNetworkProtocolFieldList.Count - 1; i++)
                {
                    if (mNetworkProtocolFieldList[i].GetValueByte(out fieldByte) == false)
                    {
                        return false;
                    }
                    if (fieldByte == null)
                    {
                        return false;
                    }
                    stream.Write(fieldByte, 0, fieldByte.Length);
                }

                byte[] buffer = stream.ToArray();
                uint crc32 = CRC.GetCRC32(buffer, 0, (uint)buffer.Length);
                // The unboxing cast needs field.Value to hold a boxed uint; any other type throws
                // InvalidCastException, which the catch turns into false.
                uint actullCRC = (uint)field.Value;
                if (crc32 != actullCRC)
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
        /// SUM covers field 3 through the field before the checksum, so the first three fields are
        /// excluded.
        /// </summary>
        public bool CheckProtocolSUM()
        {
            try
            {
                NetworkProtocolField field = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
                if (field == null)
                {
                    return false;
                }

                MemoryStream stream = new MemoryStream();

                byte[] fieldByte;
                for (int i = 3; i < mNetworkProtocolFieldList.Count - 1; i++)
                {
                    if (mNetworkProtocolFieldList[i].GetValueByte(out fieldByte) == false)
                    {
                        return false;
                    }
                    if (fieldByte == null)
                    {
                        return false;
                    }
                    stream.Write(fieldByte, 0, fieldByte.Length);
                }
                byte[] buffer = stream.ToArray();
                byte sumValue = 0;
                foreach (byte d in buffer)
                {
                    // Byte addition wraps modulo 256. Example: 0x80 + 0x90 = 0x110, kept as 0x10.
                    sumValue += d;
                }

                // The cast unboxes, so Value must be a boxed byte or the catch returns false.
                if ((byte)field.Value != sumValue)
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
        /// CRC8 covers field 1 (the length field) through the field before the checksum, leaving
        /// out only the head and the checksum itself.
        /// </summary>
        public bool CheckProtocolJAKA_CRC8(out byte crcByte)
        {
            crcByte = 0;
            try
            {
                NetworkProtocolField field = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
                if (field == null)
                {
                    return false;
                }

                MemoryStream stream = new MemoryStream();

                byte[] fieldByte;
                for (int i = 1; i < mNetworkProtocolFieldList.Count - 1; i++)
                {
                    if (mNetworkProtocolFieldList[i].GetValueByte(out fieldByte) == false)
                    {
                        return false;
                    }
                    if (fieldByte == null)
                    {
                        return false;
                    }
                    stream.Write(fieldByte, 0, fieldByte.Length);
                }
                byte[] buffer = stream.ToArray();

                // The buffer length is passed as a byte, so only its low 8 bits reach the CRC
                // routine; the covered bytes must stay under 256 to be counted in full.
                byte CRCValue = CRC.MyCRC_GetCRC8(buffer, (byte)buffer.Length);
                byte actullCRC = (byte)field.Value;
                // Set before the comparison so the caller gets the computed value even on a
                // mismatch; that is the value ErrorDataReceived receives.
                crcByte = CRCValue;
                if (CRCValue != actullCRC)
                {
                    return false;
                }

                _ = buffer[buffer.Length - 1];

                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("CheckProtocolJAKA_CRC8", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Computes CRC32 over the same field range CheckProtocolCRC32 verifies, from the current
        /// field values; OnPacket uses it for encoding.
        /// </summary>
        public bool GetProtocolCRC(out uint crc32)
        {
            crc32 = 0;
            try
            {


                MemoryStream stream = new MemoryStream();

                byte[] fieldByte;
                for (int i = 2; i < mNetworkProtocolFieldList.Count - 1; i++)
                {
                    if (mNetworkProtocolFieldList[i].GetValueByte(out fieldByte) == false)
                    {
                        return false;
                    }
                    if (fieldByte == null)
                    {
                        return false;
                    }
                    stream.Write(fieldByte, 0, fieldByte.Length);
                }

                byte[] buffer = stream.ToArray();
                crc32 = CRC.GetCRC32(buffer, 0, (uint)buffer.Length);

                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("GetProtocolCRC", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Same byte range as CheckProtocolJAKA_CRC8; OnPacket uses it when the last field is
        /// JAKA_CRC8.
        /// </summary>
        private bool GetProtocolJAKA_CRC8(out byte crc8)
        {
            crc8 = 0;
            try
            {
                MemoryStream stream = new MemoryStream();

                byte[] fieldByte;
                for (int i = 1; i < mNetworkProtocolFieldList.Count - 1; i++)
                {
                    if (mNetworkProtocolFieldList[i].GetValueByte(out fieldByte) == false)
                    {
                        return false;
                    }
                    if (fieldByte == null)
                    {
                        return false;
                    }
                    stream.Write(fieldByte, 0, fieldByte.Length);
                }

                byte[] buffer = stream.ToArray();
                crc8 = CRC.MyCRC_GetCRC8(buffer, (byte)buffer.Length);

                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("GetProtocolJAKA_CRC8", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Builds one outgoing frame of exactly mProtocolLength bytes. All fields are reset to
        /// defaults first, so any field not named keeps its default, including the length field.
        /// </summary>
        public bool OnPacket(List<string> names, List<string> titles, List<object> values, out byte[] buffer)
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
            for (int i = 0; i < mNetworkProtocolFieldList.Count; i++)
            {
                mNetworkProtocolFieldList[i].SetValueDefault();
            }

            // Pairs names with values by position, up to the shorter list, and each name sets the
            // first field with that Name; unknown names are ignored. Example: names A, B, C with
            // two values set only A and B.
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

            // The checksum is computed from the values just assigned; JAKA_CRC8 gets the CRC8, and
            // every other last-field name gets the CRC32.
            NetworkProtocolField crcField = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
            if (crcField.Name == "JAKA_CRC8")
            {
                if (GetProtocolJAKA_CRC8(out byte crc8) == false)
                {
                    return false;
                }

                // Boxed as a byte, the type CheckProtocolJAKA_CRC8 unboxes when such a frame is
                // read back.
                crcField.Value = crc8;
            }
            else
            {
                if (GetProtocolCRC(out uint crc) == false)
                {
                    return false;
                }

                // Boxed as a uint, the type CheckProtocolCRC32 unboxes.
                crcField.Value = crc;
            }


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
                // Fields are copied back to back in list order, mirroring the layout
                // SetNetworkProtocolValues reads.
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
        /// Prefixes the message with a fixed tag and the function name; nothing is written when
        /// mLogManager is null.
        /// </summary>
        private void WriteLogError(string functionName, string infor)
        {
            if (mLogManager != null)
            {
                mLogManager.WriteLog(LOGTYPE.ERR, "[NetworkProtocolParserHLC][" + functionName + "]" + infor);
            }
        }
        /// <summary>
        /// Same as WriteLogError but with a caller-chosen log type.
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
