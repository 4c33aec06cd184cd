/*
 * Turns raw bytes into named field lists and builds outgoing frames for a framed protocol whose
 * layout comes from the inherited field list, with a head at index 0, a length at index 1 and a
 * checksum last. OnParse reads either a continuous stream buffer or a queue of whole packets. Both
 * paths run the same chain: find the head, check the declared length, fill every field, verify the
 * checksum, then raise PacketReceived with the field names, titles and values. The fields hold the
 * last decoded values, so each frame must be fully processed before the next one is started.
 * OnPacket goes the other way, filling the same field objects from names and values and writing
 * them out as one byte array.
 */
using System;
using System.Collections.Generic;
using System.IO;

// NetworkProtocolParserHVLC
namespace lanraDor
{
    public class NetworkProtocolParserHVLC : NetworkProtocolParser
    {
        /// <summary>
        /// Full frame size in bytes: the length-field value plus 4. Set by CheckProtocolLength.
        /// </summary>
        int mProtocolLength;
        /// <summary>
        /// Raw length-field value of the frame being parsed.
        /// </summary>
        int mProtocolDataLength;
        /// <summary>
        /// Bytes left for the variable-size field once all fixed field widths are subtracted.
        /// CheckProtocolLength must set it before SetNetworkProtocolValues reads it.
        /// </summary>
        int mProtocolVarLength;
        /// <summary>
        /// Head byte pattern, loaded lazily from field 0's default value on the first search and
        /// reused afterwards.
        /// </summary>
        byte[]? mNetworkProtocolHead = null;

        public NetworkProtocolParserHVLC(string clientName, NetworkProtocolLog logManager) : base(clientName, logManager)
        {
            // Stores the log manager that WriteLog and WriteLogError check. While it is null,
            // logging does nothing.
            mLogManager = logManager;
        }

        public override bool OnParse()
        {
            // The base class decides the mode: a stream that needs resynchronising, or discrete
            // packets that must each start with the head.
            if (IsStreamProtocol())
            {
                return StreamProtocolParser();
            }
            return PacketProtocolParser();
        }

        public long GetStreamBufferLength()
        {
            // Returns 0 when no stream buffer exists.
            if (mStreamBuffer == null) { return 0; }
            return mStreamBuffer.GetLength();
        }

        private bool StreamProtocolParser()
        {
            try
            {
                if (mStreamBuffer == null) { return false; }
                byte[]? readAll;
                // Takes a copy of every byte buffered so far. Bytes are only dropped through the
                // Clear calls below, based on how many bytes the analysis consumed.
                readAll = mStreamBuffer.ReadTry(0);
                if (readAll == null) { return false; }

                int error;
                error = OnClientAnalyzeStreamProtocolData(readAll);
                bool result;
                result = false;
                // The analysis returns how many leading bytes to drop. A positive count is removed
                // and reported as progress. A negative count empties the buffer. Zero keeps the
                // bytes and waits for more data, unless more than 5000 bytes have piled up without
                // a frame, in which case the buffer is emptied to bound memory.
                if (error > 0)
                {
                    result = true;
                    mStreamBuffer.Clear(error);
                }
                else if (error < 0)
                {
                    mStreamBuffer.Clear();
                }
                else if (readAll.Length > 5000)
                {
                    // 패킷을 찾지 못하면 최대 5000 자 까지만 쌓아 놓고 클리어 한다.
                    mStreamBuffer.Clear();
                }
                return result;
            }
            catch (Exception ex)
            {
                WriteLogError("StreamProtocolParser", ex.Message);
                // Exceptions are logged and reported as no progress. The buffer is left untouched.
                return false;
            }
        }

        // 리턴값 : 파싱이 정상 완료한 데이타 개수 계산해서 리턴 
        private int OnClientAnalyzeStreamProtocolData(byte[] data)
        {
            // Decodes at most one frame from the start of the buffered bytes. The return value is
            // the byte count the caller should discard: the frame end after a frame is handled or
            // rejected, the offset of the head while more data is awaited, or small skips to
            // resynchronise.
            try
            {
                if (data.Length > 60)
                {
                    WriteLog(LOGTYPE.INFO, "OnClientAnalyzeStreamProtocolData", "dataLenght=" + data.Length.ToString());
                }

                if (data == null) { return 0; }

                // Fewer than 6 bytes can't hold a useful frame, so nothing is consumed and the
                // caller waits.
                if (data.Length < 6) { return 0; }

                int headIndex;
                if (FindNetworkProtocolHeadIndex(data, out headIndex) == false)
                {
                    // No head found, so everything is dropped except the last head-length bytes,
                    // which may be the start of a head split across reads. Example: 100 bytes with
                    // a 2-byte head gives 98 dropped and 2 kept.
                    return Math.Max( 0, data.Length - mNetworkProtocolHead!.Length);
                }

                int endIndex;
                bool isLenFieldError;
                if (CheckProtocolLength(data, headIndex, out endIndex, out isLenFieldError) == false)
                {
                    if (isLenFieldError)
                    {
                        // The declared length exceeds the maximum, so the head is treated as
                        // false. Skipping 2 bytes past its start lets the next search find a later
                        // head.
                        return headIndex + 2;
                    }
                    // The frame is incomplete. Garbage before the head is dropped and the head is
                    // kept until the rest arrives. With the head at 0 this returns 0 and nothing
                    // is removed.
                    return headIndex;
                }

                // From here the whole frame is present. Any decode or checksum failure drops
                // exactly that frame by returning its end.
                if (SetNetworkProtocolValues(data, headIndex) == false) { return endIndex; }

                if (CheckProtocolCRC() == false) { return endIndex; }

                List<string> names;
                if (GetFieldNames(out names) == false) { return endIndex; }

                List<string> titles;
                if (GetFieldTitles(out titles) == false) { return endIndex; }

                List<object> values;
                if (GetFields(out values) == false) { return endIndex; }

                // With no subscriber, the null-conditional call yields null, which is not false,
                // so parsing still counts as complete.
                if (PacketReceived?.Invoke(mClientName, names, titles, values) == false)
                {
                    return endIndex;
                }

                return endIndex;
            }
            catch (Exception ex)
            {
                WriteLogError("OnClientAnalyzeStreamProtocolData", ex.Message);
                // An exception skips a single byte, so the next call retries one position later
                // instead of failing on the same bytes forever.
                return 1;
            }
        }

        private bool PacketProtocolParser()
        {
            try
            {
                if (mPacketBuffer == null) { return false; }

                byte[][]? data;
                // Each array in the result is treated as one independent packet.
                data = mPacketBuffer.Read(0, true);
                if (data == null) { return false; }

                foreach (var item in data)
                {
                    // A bad packet is skipped without stopping the others. The batch is reported
                    // as handled as long as something was read.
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
        /// Strict form of the stream analysis for packet mode. No resynchronisation is attempted:
        /// the head must sit at offset 0 and the whole frame must be present, otherwise the packet
        /// is rejected.
        /// </summary>
        private bool OnClientAnalyzePacketProtocolData(byte[] data)
        {
            try
            {
                if (data == null) { return false; }

                if (data.Length < 6) { return false; }

                int headIndex;
                if (FindNetworkProtocolHeadIndex(data, out headIndex) == false) { return false; }
                // A head found later in the packet means leading junk, and that is rejected rather
                // than skipped.
                if (headIndex != 0) { return false; }
                int endIndex;
                bool isLenFieldError;
                if (CheckProtocolLength(data, headIndex, out endIndex, out isLenFieldError) == false) { return false; }

                if (SetNetworkProtocolValues(data, headIndex) == false) { return false; }

                if (CheckProtocolCRC() == false) { return false; }

                List<string> names;
                if (GetFieldNames(out names) == false) { return false; }

                List<string> titles;
                if (GetFieldTitles(out titles) == false) { return false; }

                List<object> values;
                if (GetFields(out values) == false) { return false; }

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


        // 프로토콜 헤드 찾기 
        public bool FindNetworkProtocolHeadIndex(byte[] data, out int headIndex)
        {
            // Searches the bytes in order and returns the first offset where every head byte
            // matches. headIndex stays 0 when nothing matches.
            headIndex = 0;
            try
            {
                // The head pattern is built once on demand. If the field list or the default value
                // isn't available yet, the search fails and a later call tries again.
                if (mNetworkProtocolHead == null) { GetNetworkProtocolHeadByte(); }
                if (mNetworkProtocolHead == null) { return false; }

                for (int i = 0; i < data.Length - mNetworkProtocolHead.Length; i++)
                {
                    bool isFind;
                    isFind = true;
                    for (int j = 0; j < mNetworkProtocolHead.Length; j++)
                    {
                        // Stops comparing at the first mismatch and moves on to the next starting
                        // offset.
                        if (data[i + j] != mNetworkProtocolHead[j])
                        {
                            isFind = false;
                            break;
                        }
                    }
                    if (isFind == true)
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


        private bool GetNetworkProtocolHeadByte()
        {
            // Requires at least one field, since field 0 defines the head.
            if (mNetworkProtocolFieldList == null) { return false; }
            if (mNetworkProtocolFieldList.Count <= 0) { return false; }

            NetworkProtocolField? headValue;
            headValue = mNetworkProtocolFieldList[0];
            if (headValue == null) { return false; }

            // The out argument writes straight into the cached head field, so a failed lookup can
            // still leave whatever value it produced there.
            if (headValue.GetDefaultValueByte(out mNetworkProtocolHead) == false) { return false; }
            return true;
        }


        /// <summary>
        /// Validates the length field at headIndex and derives the frame sizes. It returns false
        /// both for a length that is too large (flagged through isLenFieldError) and for data that
        /// is still too short, which lets callers tell "skip" from "wait".
        /// </summary>
        public bool CheckProtocolLength(byte[] data, int headIndex, out int endIndex, out bool isLenFieldError)
        {
            endIndex = headIndex;
            isLenFieldError = false;
            try
            {
                if (mNetworkProtocolFieldList == null) { return false; }
                // Needs both the head field (0) and the length field (1).
                if (mNetworkProtocolFieldList.Count < 2) { return false; }

                // Head 값 
                NetworkProtocolField? headValue;
                headValue = mNetworkProtocolFieldList[0];
                if (headValue == null) { return false; }
                // Decodes the head at its found offset so that the length field can be located
                // right after it.
                if (headValue.SetValueByte(data, headIndex) == false) { return false; }

                NetworkProtocolField? lenFieldValue;
                lenFieldValue = mNetworkProtocolFieldList[1]; // 길이 정보가 있는 필드 
                if (lenFieldValue == null) { return false; }
                // The length field begins immediately after the head's fixed width.
                if (lenFieldValue.SetValueByte(data, headIndex + headValue.FieldByteLen) == false) { return false; }

                int lenFieldValueInt;
                if (lenFieldValue.GetValueAsInt(out lenFieldValueInt) == false) { return false; }

                // 패킷 길이가 최대값을 초과하면 프로토콜 에러처리 
                if (lenFieldValueInt > mPackageLengthMax)
                {
                    // A length above mPackageLengthMax marks this head as a false match, not as a
                    // frame to wait for.
                    isLenFieldError = true;
                    return false;
                }

                // The frame isn't complete yet. Example: head at 3 with length 10 needs at least
                // 17 bytes.
                if (data.Length < (lenFieldValueInt + 4 + headIndex)) { return false; }

                mProtocolDataLength = lenFieldValueInt;
                mProtocolLength = lenFieldValueInt + 4; // len 필드의 길이는 Data+ CrC 만 계산하므로, PreFiex(n) + Len(2) + LenFIeld 의 실제 크기를 더해준다.

                //  전체 프로토콜 중, 고정 길이를 차감하여 가변 길이 계산 
                int fixProtocolLength;
                fixProtocolLength = 0;
                // Sums the fixed widths of all fields. Variable fields contribute their declared
                // width, which is 0 for a zero-width byte array.
                foreach (NetworkProtocolField field in mNetworkProtocolFieldList)
                {
                    fixProtocolLength += field.FieldByteLen;
                }
                // Example: length 10 gives a frame of 14 bytes. If the fixed widths total 8, the
                // variable field gets 6 bytes.
                mProtocolVarLength = mProtocolLength - fixProtocolLength;

                // The exclusive end of the frame in data, used by callers as the number of bytes
                // to discard.
                endIndex = headIndex + lenFieldValueInt + 4;
                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("CheckProtocolLength", ex.Message);
                return false;
            }
        }


        /// <summary>
        /// Walks the fields in list order and decodes each from consecutive bytes starting at the
        /// head. It relies on mProtocolVarLength from the latest CheckProtocolLength call.
        /// </summary>
        public bool SetNetworkProtocolValues(byte[] data, int headIndex)
        {
            try
            {
                if (mNetworkProtocolFieldList == null) { return false; }
                int byteSetIndex;
                byteSetIndex = headIndex;
                foreach (NetworkProtocolField value in mNetworkProtocolFieldList)
                {
                    // String fields always take the variable-length slice, whatever width they
                    // declare. The slice is copied out so the field sees only its own bytes.
                    if (value.FieldType == typeof(string))
                    {
                        byte[] strBuffer;
                        strBuffer = new byte[mProtocolVarLength];
                        Array.Copy(data, byteSetIndex, strBuffer, 0, mProtocolVarLength);
                        value.SetStringValueByte(strBuffer, 0);
                        byteSetIndex += mProtocolVarLength;
                        continue;
                    }
                    // A byte-array field with zero width is also variable-sized. A byte-array
                    // field with a nonzero width is read like any fixed field.
                    if ((value.FieldType == typeof(byte[])) && (value.FieldByteLen == 0))
                    {
                        byte[] byteBuffer;
                        byteBuffer = new byte[mProtocolVarLength];
                        Array.Copy(data, byteSetIndex, byteBuffer, 0, mProtocolVarLength);
                        value.SetValueByte(byteBuffer, 0);
                        byteSetIndex += mProtocolVarLength;
                        continue;
                    }
                    // Fixed fields read in place and advance the offset by their width, so their
                    // order in the list must match the wire order.
                    value.SetValueByte(data, byteSetIndex);
                    byteSetIndex += value.FieldByteLen;
                }
                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("SetNetworkProtocolValues ", ex.Message);
                return false;
            }
        }


        // CRC32 or ZLibCRC32 or SUM 값을 계산한다. 
        public bool CheckProtocolCRC()
        {
            // The checksum kind is chosen by the name of the last field. Any unrecognised name
            // falls back to CRC32.
            if (mNetworkProtocolFieldList == null) { return false; }
            NetworkProtocolField? lastField;
            lastField = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
            if (lastField == null) { return false; }
            if (lastField.Name == "CRC32") { return CheckProtocolCRC32(); }
            else if (lastField.Name == "ZLibCRC32") { return CheckProtocolZLibCRC32(); }
            else if (lastField.Name == "SUM") { return CheckProtocolSUM(); }
            return CheckProtocolCRC32();
        }


        /// <summary>
        /// Recomputes the CRC32 over the encoded bytes of every field from mCheckFieldBeginIndex up
        /// to, but not including, the last field, then compares it with the received value in the
        /// last field.
        /// </summary>
        public bool CheckProtocolCRC32()
        {
            try
            {
                if (mNetworkProtocolFieldList == null) { return false; }

                NetworkProtocolField? lastField;
                lastField = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
                if (lastField == null) { return false; }

                MemoryStream dataStream;
                dataStream = new MemoryStream();
                for (int i = mCheckFieldBeginIndex; i < mNetworkProtocolFieldList.Count - 1; i++)
                {
                    byte[]? fieldData;
                    if (mNetworkProtocolFieldList[i].GetValueByte(out fieldData) == false) { return false; }
                    if (fieldData == null) { return false; }
                    dataStream.Write(fieldData, 0, fieldData.Length);
                }
                byte[] buf;
                buf = dataStream.ToArray();

                uint crc32;
                crc32 = zenmeNo.CRC.GetCRC32(buf, 0, (uint)buf.Length);

                if (lastField.Value == null) { return false; }
                // Unboxing needs the stored value to be a boxed uint exactly. Any other type
                // throws, and the catch turns that into false.
                uint lastValue2 = (uint)lastField.Value;
                if (crc32 != lastValue2) { return false; }
                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("CheckProtocolCRC", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Same coverage as CheckProtocolCRC32, but the checksum comes from the DotNetZip CRC32
        /// class, which reads a stream.
        /// </summary>
        public bool CheckProtocolZLibCRC32()
        {
            try
            {
                if (mNetworkProtocolFieldList == null) { return false; }
                MemoryStream dataStream;
                dataStream = new MemoryStream();
                for (int i = mCheckFieldBeginIndex; i < mNetworkProtocolFieldList.Count - 1; i++)
                {
                    byte[]? fieldData;
                    if (mNetworkProtocolFieldList[i].GetValueByte(out fieldData) == false) { return false; }
                    if (fieldData == null) { return false; }
                    dataStream.Write(fieldData, 0, fieldData.Length);
                }

                Ionic.Crc.CRC32 crc32;
                crc32 = new Ionic.Crc.CRC32();
                // Writing left the stream position at the end. Without rewinding, the CRC would be
                // taken over no bytes.
                dataStream.Position = 0;
                uint crc32Value;
                crc32Value = (uint)crc32.GetCrc32(dataStream);

                var lastValue = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value;
                if (lastValue == null) { return false; }

                uint lastValue3;
                lastValue3 = (uint)lastValue;
                if (crc32Value != lastValue3)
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
        /// An additive checksum over the same field range, compared with a one-byte value stored in
        /// the last field.
        /// </summary>
        public bool CheckProtocolSUM()
        {
            try
            {
                if (mNetworkProtocolFieldList == null) { return false; }

                NetworkProtocolField? lastField;
                lastField = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
                if (lastField == null) { return false; }

                MemoryStream dataStream;
                dataStream = new MemoryStream();
                for (int i = mCheckFieldBeginIndex; i < mNetworkProtocolFieldList.Count - 1; i++)
                {
                    byte[]? fieldData;
                    if (mNetworkProtocolFieldList[i].GetValueByte(out fieldData) == false) { return false; }
                    if (fieldData == null) { return false; }
                    dataStream.Write(fieldData, 0, fieldData.Length);
                }

                byte[] buf;
                buf = dataStream.ToArray();

                byte sum;
                sum = 0;
                foreach (var item in buf)
                {
                    // Byte addition wraps modulo 256. Example: 0xF0 + 0x20 gives 0x10.
                    sum += item;
                }

                if (lastField.Value == null) { return false; }

                // The stored value must be a boxed byte for this unboxing to succeed. Otherwise
                // the catch returns false.
                if ((byte)lastField.Value != sum) { return false; }

                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("CheckProtocolCRC", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Outgoing counterpart of CheckProtocolCRC. It computes the checksum chosen by the last
        /// field's name over the current field values and stores it in that last field. Any other
        /// field it covers must already hold its final value.
        /// </summary>
        public bool SetProtocolCRC()
        {
            if (mNetworkProtocolFieldList == null) { return false; }
            NetworkProtocolField? lastField;
            lastField = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
            if (lastField == null) { return false; }

            if (lastField.Name == "CRC32")
            {
                UInt32 crc32;
                if (GetProtocolCRC32(out crc32) == false) { return false; }
                // Stores the checksum as a uint, the type the verification path unboxes.
                mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value = crc32;
                return true;
            }
            if (lastField.Name == "ZLibCRC32")
            {
                UInt32 crc32;
                if (GetProtocolZLibCRC32(out crc32) == false) { return false; }
                mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value = crc32;
                return true;
            }
            if (lastField.Name == "SUM")
            {
                byte sum;
                if (GetProtocolSum(out sum) == false) { return false; }
                // Stores the sum as a byte, matching the unboxing done in CheckProtocolSUM.
                mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value = sum;
                return true;
            }
            else
            {
                UInt32 crc32;
                if (GetProtocolCRC32(out crc32) == false) { return false; }
                mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value = crc32;
                return true;
            }
        }

        /// <summary>
        /// Computes the CRC32 that CheckProtocolCRC32 expects, over the same field range, without
        /// comparing it to anything.
        /// </summary>
        public bool GetProtocolCRC32(out UInt32 crc32)
        {
            crc32 = 0;
            try
            {
                if (mNetworkProtocolFieldList == null) { return false; }
                // 프로토콜 데이타 영역(CRC 이전 데이타)에 대해서 CRC 계산 
                MemoryStream dataStream;
                // The encoded bytes of each covered field are concatenated in list order, so the
                // result depends on the field order.
                dataStream = new MemoryStream();
                for (int i = mCheckFieldBeginIndex; i < mNetworkProtocolFieldList.Count - 1; i++)
                {
                    byte[]? fieldData;
                    if (mNetworkProtocolFieldList[i].GetValueByte(out fieldData) == false) { return false; }
                    if (fieldData == null) { return false; }
                    dataStream.Write(fieldData, 0, fieldData.Length);
                }
                byte[] buf;
                buf = dataStream.ToArray();

                crc32 = zenmeNo.CRC.GetCRC32(buf, 0, (uint)buf.Length);
                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("GetProtocolCRC32", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Produces the value CheckProtocolZLibCRC32 compares against, using the same stream-based
        /// DotNetZip CRC.
        /// </summary>
        public bool GetProtocolZLibCRC32(out UInt32 crc32)
        {
            crc32 = 0;
            try
            {
                if (mNetworkProtocolFieldList == null) { return false; }
                // 프로토콜 데이타 영역(CRC 이전 데이타)에 대해서 CRC 계산 
                MemoryStream dataStream;
                dataStream = new MemoryStream();
                for (int i = mCheckFieldBeginIndex; i < mNetworkProtocolFieldList.Count - 1; i++)
                {
                    byte[]? fieldData;
                    if (mNetworkProtocolFieldList[i].GetValueByte(out fieldData) == false) { return false; }
                    if (fieldData == null) { return false; }
                    dataStream.Write(fieldData, 0, fieldData.Length);
                }

                Ionic.Crc.CRC32 crc32Instance;
                crc32Instance = new Ionic.Crc.CRC32();
                // Rewinds so that GetCrc32 reads the bytes just written.
                dataStream.Position = 0;
                crc32 = (uint)crc32Instance.GetCrc32(dataStream);
                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("GetProtocolZLibCRC32", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Produces the wrapping byte sum that CheckProtocolSUM compares against.
        /// </summary>
        public bool GetProtocolSum(out byte sum)
        {
            sum = 0;
            try
            {
                if (mNetworkProtocolFieldList == null) { return false; }
                // 프로토콜 데이타 영역(CRC 이전 데이타)에 대해서 SUM 계산 
                MemoryStream dataStream;
                dataStream = new MemoryStream();
                for (int i = mCheckFieldBeginIndex; i < mNetworkProtocolFieldList.Count - 1; i++)
                {
                    byte[]? fieldData;
                    if (mNetworkProtocolFieldList[i].GetValueByte(out fieldData) == false) { return false; }
                    if (fieldData == null) { return false; }
                    dataStream.Write(fieldData, 0, fieldData.Length);
                }
                byte[] buf;
                buf = dataStream.ToArray();

                sum = 0;
                foreach (var item in buf)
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

        // 타 프로세스에서 Protocol 정보 전달 받음 -> buffer 생성
        public bool OnPacket(List<string> names, List<string> titles, List<object> values, out byte[]? buffer)
        {
            // Encodes one frame from parallel lists of names, titles and values. Titles only take
            // part in the count check. The result is the concatenation of every field's bytes,
            // with the length and checksum filled in automatically.
            buffer = null;
            try
            {
                if (mNetworkProtocolFieldList == null) { return false; }

                // Protocol Data와 Variable PreFix 길이 알기 위해, VariableLen 이 존재하는 Name 탐색
                if (names.Count != titles.Count || names.Count != values.Count) { return false; }

                // The first string or byte-array field in the list is taken as the variable-size
                // field. Its incoming value sets the frame size.
                string preFixFieldName = "";
                foreach (var field in mNetworkProtocolFieldList)
                {

                    if (field.Name != null)
                    {
                        if (field.FieldType == typeof(string) || field.FieldType == typeof(byte[]))
                        {
                            preFixFieldName = field.Name;
                            break;
                        }
                    }
                }
                if (preFixFieldName == "") { return false; }

                // 탐색개수에 따른 Variable Protocol Data의 개수 선택 
                int nameIndex;
                // Finds the first entry whose name matches the variable field. If none matches,
                // indexing with -1 below throws, and the catch returns false.
                nameIndex = -1;
                for (int i = 0; i < names.Count; i++)
                {
                    if (names[i] == preFixFieldName)
                    {
                        nameIndex = i;
                        break;
                    }
                }

                object value;
                value = values[nameIndex];

                int varDataLen;
                varDataLen = 0;
                // The exact runtime type is compared, so values of other types (even derived ones)
                // are refused.
                if (value.GetType() == typeof(string))
                {
                    var strValue = value as string;
                    varDataLen = (strValue != null) ? strValue.Length : 0;
                }
                else if (value.GetType() == typeof(byte[]))
                {
                    byte[]? byteValue = value as byte[];
                    varDataLen = (byteValue != null) ? byteValue.Length : 0;
                }
                else
                {
                    return false;
                }

                // 전체 데이타 길이 계산
                int totalDataLen;
                // Frame size is the sum of the fixed widths plus the variable data. Example: fixed
                // widths of 12 with 5 bytes of data give 17.
                totalDataLen = 0;
                foreach (var field in mNetworkProtocolFieldList)
                {
                    totalDataLen += field.FieldByteLen;
                }
                totalDataLen = totalDataLen + varDataLen;
                if (totalDataLen <= 0) { return false; }

                buffer = new byte[totalDataLen];

                for (int i = 0; i < mNetworkProtocolFieldList.Count; i++)
                {
                    // Every field is reset first, so fields the caller doesn't name keep their
                    // defaults rather than values from an earlier frame.
                    mNetworkProtocolFieldList[i].SetValueDefault();
                }

                int count;
                count = Math.Min(names.Count, values.Count);
                // Values are matched by name to the first field with that name. Names matching no
                // field are ignored.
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

                int packLen;
                // The length field counts everything after the head and the length field itself.
                // Example: 17 bytes total with a 2-byte head and a 2-byte length field gives 13.
                packLen = totalDataLen - mNetworkProtocolFieldList[0].FieldByteLen - mNetworkProtocolFieldList[1].FieldByteLen;
                // The length is written as text and must be set before the checksum, because the
                // checksum is computed from the current field values.
                mNetworkProtocolFieldList[1].ValueStr = packLen.ToString();
                if (SetProtocolCRC() == false) { return false; }


                // 바이트 변환 
                byte[]? bufferField;
                // Serialises fields in list order. Each field's encoded size decides where the
                // next one starts.
                bufferField = null;
                count = mNetworkProtocolFieldList.Count;
                int byteIndex;
                byteIndex = 0;
                for (int i = 0; i < count; i++)
                {
                    NetworkProtocolField? field;
                    field = mNetworkProtocolFieldList[i];
                    if (field == null) { return false; }
                    if (field.GetValueByte(out bufferField) == false) { return false; }

                    if (bufferField == null) { return false; }
                    // A field that encodes to more bytes than its declared width would run past
                    // the end of buffer and throw, which the catch turns into false.
                    Array.Copy(bufferField, 0, buffer, byteIndex, bufferField.Length);
                    byteIndex += bufferField.Length;
                }

                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("OnPacket ", ex.Message);
                return false;
            }
        }


        /// <summary>
        /// Returns the first field with the given name, or null when the list is missing or has no
        /// match.
        /// </summary>
        private NetworkProtocolField? GetNetworkProtocolFieldByName(string name)
        {
            if (mNetworkProtocolFieldList == null) { return null; }

            foreach (NetworkProtocolField field in mNetworkProtocolFieldList)
            {
                if (field.Name == name) { return field; }
            }
            return null;
        }

        void WriteLogError(string functionName, string infor)
        {
            if (mLogManager != null)
            {
                // Error entries are prefixed with a fixed tag and the function name so they can be
                // found in a shared log.
                mLogManager.WriteLog(LOGTYPE.ERR, "[NetworkProtocolParserHLC][" + functionName + "]" + infor);
            }
        }

        void WriteLog(LOGTYPE logType, string functionName, string infor)
        {
            if (mLogManager != null)
            {
                // Same prefix format as the error path, but with the log level chosen by the
                // caller.
                mLogManager.WriteLog(logType, "[NetworkProtocolParserHLC][" + functionName + "]" + infor);
            }
        }
    }
}
