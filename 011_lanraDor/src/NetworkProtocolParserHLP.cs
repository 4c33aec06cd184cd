/*
 * Splits incoming bytes into fixed-length messages and builds outgoing messages, using one ordered
 * field list held by the base class as the layout for both. In stream mode the whole buffer is
 * scanned for the head pattern, which is the default bytes of field 0. The length field (field 1)
 * and the task and name codes (fields 2 and 3) are then checked, and the returned count tells the
 * caller how many leading bytes to drop. In packet mode each packet must start with the head, and
 * a packet that fails a check is skipped. Every check works by decoding bytes into the shared
 * field objects, and the total length, data length and head pattern are cached lazily, so later
 * steps read whatever the last call stored. Checksums cover fields from mCheckFieldBeginIndex up
 * to, but not including, the last field, which holds the CRC32 or SUM value.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace lanraDor;

/// <summary>
/// Field positions are fixed: index 0 is the head, 1 the length, 2 the task code, 3 the name code,
/// and the last field is the checksum. The methods below index the list directly and assume this
/// layout.
/// </summary>
public class NetworkProtocolParserHLP : NetworkProtocolParser
{
    #region define
    /// <summary>
    /// Byte count of a whole message, the sum of every field's FieldByteLen; a value of zero or
    /// less means it has not been computed yet and triggers GetNetworkProtocolLength.
    /// </summary>
    private int mProtocolLength;
    /// <summary>
    /// Bytes that follow the head and length fields; a received length field must equal this
    /// exactly. Example: fields of 1, 2, 4, 2 and 12 bytes give 21 in total and 18 here.
    /// </summary>
    private int mProtocolDataLength;
    /// <summary>
    /// Byte pattern searched for at the start of a message, taken from field 0's default value; it
    /// stays null until GetNetworkProtocolHeadByte succeeds and is never refreshed after that.
    /// </summary>
    private byte[] mNetworkProtocolHead;
    #endregion
    #region Method(public)
    /// <summary>
    /// Nothing is computed here; the lengths and head pattern are filled in lazily the first time a
    /// parse or build needs them.
    /// </summary>
    public NetworkProtocolParserHLP(string clientName, NetworkProtocolLog logManager) : base(clientName, logManager)
    {
    }
    public override bool OnParse()
    {
        // IsStreamProtocol chooses between the byte-stream buffer and the per-packet buffer, and
        // only one of them is consumed per call.
        if (IsStreamProtocol())
        {
            return StreamProtocolParser();
        }
        return PacketProtocolParser();
    }
    #endregion
    #region Method(private)
    // 스트림 프로토콜 파서
    private bool StreamProtocolParser()
    {
        // Handles at most one message per call. The analyzer returns how many leading bytes may be
        // discarded; zero drops nothing, so the next call sees the same bytes plus any that have
        // arrived since.
        try
        {
            if (mStreamBuffer == null)
            {
                return false;
            }
            // Offset zero is passed, so analysis always starts at the front of the buffer.
            byte[]? data = mStreamBuffer.ReadTry(0);
            if (data == null)
            {
                return false;
            }
            int readLen = OnClientAnalyzeStreamProtocolData(data);
            if (readLen > 0)
            {
                // A positive count is handed to Clear, so bytes before the next candidate head, or
                // a whole consumed or rejected message, are not examined again.
                mStreamBuffer.Clear(readLen);
            }
            else if (readLen < 0)
            {
                mStreamBuffer.Clear();
            }
            // Returns true even when nothing was consumed; false only reports a missing buffer, no
            // data or an exception.
            return true;
        }
        catch (Exception ex)
        {
            WriteLogError("StreamProtocolParser", ex.Message);
            return false;
        }
    }
    // 스트림 프로토콜 데이터 분석
    private int OnClientAnalyzeStreamProtocolData(byte[] data)
    {
        // Returns a count of leading bytes the caller may discard, chosen so that a partial
        // message is kept for later while garbage or rejected frames are skipped. Every branch
        // returns zero or more. Worked case with a 1-byte head, a 2-byte length field and 18 data
        // bytes: a head found at 5 that passes every check gives 5 + 21 = 26.
        try
        {
            if (mNetworkProtocolHead == null)
            {
                GetNetworkProtocolHeadByte();
            }
            if (mNetworkProtocolHead == null)
            {
                // Without a head pattern nothing can be recognised, so nothing is discarded.
                return 0;
            }
            // 프로토콜 헤더 위치 찾기
            int headIndex;
            if (!FindNetworkProtocolHeadIndex(data, out headIndex))
            {
                // Keeps the last head-length bytes in case a head is split across reads. Example:
                // 10 bytes with a 2-byte head discards 8 and keeps 2.
                return Math.Max(0, data.Length - mNetworkProtocolHead.Length);
            }
            //프로토콜 정보 추출
            int protocolLen, protoclDataLen;
            if (!GetProtocolLengthFromPacketData(data, headIndex, out protocolLen, out protoclDataLen))
            {
                // Too few bytes yet, so only the bytes before the head are dropped and the frame
                // is examined again once more data arrives.
                return headIndex;
            }
            // 프로토콜 이름 확인
            if (!CheckProtocolName(data, headIndex))
            {
                // Wrong task or name code: the frame is skipped using the length it declares, so a
                // message of another kind and size is jumped over in one step.
                return headIndex + protocolLen;
            }
            // 프로토콜 길이 확인
            int protocolEndIndex;
            bool isLenFieldError;
            if (!CheckProtocolLength(data, headIndex, out protocolEndIndex, out isLenFieldError))
            {
                // A length value that differs from the fixed data length is skipped as headIndex +
                // mProtocolDataLength. Example: a head at 3 with a data length of 18 discards 21
                // bytes.
                if (isLenFieldError)
                {
                    return headIndex + mProtocolDataLength;
                }
                // The length value is right but the buffer is still short of mProtocolLength
                // bytes, so the frame is kept and waits.
                return headIndex;
            }
            // 프로토콜 필드값 설정
            if (!SetNetworkProtocolValues(data, headIndex))
            {
                return protocolEndIndex;
            }
            // The frame has passed every check by this point, so getter failures or a false from
            // the listener still consume it; every branch from here returns protocolEndIndex.
            List<string> names;
            if (!GetFieldNames(out names))
            {
                return protocolEndIndex;
            }
            List<string> titles;
            if (!GetFieldTitles(out titles))
            {
                return protocolEndIndex;
            }
            List<object> values;
            if (!GetFields(out values))
            {
                return protocolEndIndex;
            }
            // The call is null-conditional, so with no subscriber the message is decoded and then
            // dropped.
            if (PacketReceived?.Invoke(mClientName, names, titles, values) == false)
            {
                return protocolEndIndex;
            }
            return protocolEndIndex;
        }
        catch (Exception ex)
        {
            WriteLogError("OnClientAnalyzeStreamProtocolData", ex.Message);
            // After an exception nothing is discarded, so the same bytes are tried again on the
            // next call.
            return 0;
        }
    }
    
    // 패킷 프로토콜 파서
    private bool PacketProtocolParser()
    {
        // Reads every queued packet at once and analyzes each one on its own. A rejected packet is
        // dropped without affecting the others, and per-packet results are not reported.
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
        catch (Exception ex)
        {
            WriteLogError("PacketProtocolParser", ex.Message);
            return false;
        }
    }
    // 패킷 프로토콜 분석
    private bool OnClientAnalyzePacketProtocolData(byte[] data)
    {
        // Runs the same checks as the stream path, but each packet is a self-contained unit. Any
        // failure simply returns false, because there are no leftover bytes to skip or keep.
        try
        {
            if (data == null)
            {
                return false;
            }
            // Six bytes is the minimum accepted before any field work is done.
            if (data.Length < 6)
            {
                return false;
            }
            // 프로토콜 헤더 위치 찾기
            int headIndex;
            if (!FindNetworkProtocolHeadIndex(data, out headIndex))
            {
                return false;
            }
            // Bytes before the head reject the packet rather than being skipped.
            if (headIndex != 0)
            {
                return false;
            }
            //프로토콜 정보 추출
            int protocolLen, protoclDataLen;
            if (!GetProtocolLengthFromPacketData(data, headIndex, out protocolLen, out protoclDataLen))
            {
                return false;
            }
            // 프로토콜 이름 확인
            if (!CheckProtocolName(data, headIndex))
            {
                return false;
            }
            // 프로토콜 길이 확인
            int protocolEndIndex;
            bool isLenFieldError;
            // Bytes beyond mProtocolLength are never read and are ignored.
            if (!CheckProtocolLength(data, headIndex, out protocolEndIndex, out isLenFieldError))
            {
                return false;
            }
            // 프로토콜 필드값 설정
            if (!SetNetworkProtocolValues(data, headIndex))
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
            List<object> values;
            if (!GetFields(out values))
            {
                return false;
            }
            if (PacketReceived?.Invoke(mClientName, names, titles, values) == false)
            {
                return false;
            }
            // True only when every step succeeded and the listener, if there is one, did not
            // return false.
            return true;
        }
        catch (Exception ex)
        {
            WriteLogError("OnClientAnalyzePacketProtocolData", ex.Message);
            return false;
        }
    }
    // 데이터에서 프로토콜 헤더 찾기
    public bool FindNetworkProtocolHeadIndex(byte[] data, out int headIndex)
    {
        // Scans naively and returns the first offset where every head byte matches. Start
        // positions run from 0 to data.Length minus the head length minus 1, so a head must be
        // followed by at least one byte; with 5 bytes and a 2-byte head, offsets 0, 1 and 2 are
        // tried.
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
            bool isHead;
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
    // 프로토콜 리스트에서 헤더 바이트 설정
    private bool GetNetworkProtocolHeadByte()
    {
        // GetDefaultValueByte writes straight into mNetworkProtocolHead, so the pattern is cached
        // for all later calls. Callers ignore this return value and test the field for null
        // instead.
        if (mNetworkProtocolFieldList == null)
        {
            return false;
        }
        if (mNetworkProtocolFieldList.Count <= 0)
        {
            return false;
        }
        NetworkProtocolField? networkProtocolField = mNetworkProtocolFieldList[0];
        if (networkProtocolField == null)
        {
            return false;
        }
        if (!networkProtocolField.GetDefaultValueByte(out mNetworkProtocolHead))
        {
            return false;
        }
        return true;
    }
    // 패킷 데이터에서 프로토콜 길이 추출
    public bool GetProtocolLengthFromPacketData(byte[] data, int headIndex, out int protocolLen, out int protocolDataLen)
    {
        // Reads the declared data length from field 1 without comparing it to the fixed layout,
        // and the stream path uses it to size a skip. protocolLen adds back the head and length
        // field sizes; a 1-byte head and a 2-byte length holding 18 give 21.
        protocolLen = 0;
        protocolDataLen = 0;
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
            // Requires at least one byte past the head and length fields, so the length field lies
            // wholly inside data before it is decoded.
            if (data.Length <= headIndex + mNetworkProtocolFieldList[0].FieldByteLen + mNetworkProtocolFieldList[1].FieldByteLen)
            {
                return false;
            }
            // 프로토콜 길이 추출 헤더(1Byte), 길이(2Byte)
            NetworkProtocolField length1Field = mNetworkProtocolFieldList[0];
            // SetValueByte stores the bytes in the shared field objects, so these fields keep the
            // received values after this call returns.
            if (!length1Field.SetValueByte(data, headIndex))
            {
                return false;
            }
            NetworkProtocolField length2Field = mNetworkProtocolFieldList[1];
            if (!length2Field.SetValueByte(data, headIndex + length1Field.FieldByteLen))
            {
                return false;
            }
            if (!length2Field.GetValueAsInt(out protocolDataLen))
            {
                return false;
            }
            protocolLen = protocolDataLen + mNetworkProtocolFieldList[0].FieldByteLen + mNetworkProtocolFieldList[1].FieldByteLen;
            // This bound leaves out the head and length field sizes; the full-size check is made
            // later by CheckProtocolLength.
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
    // 프로토콜 길이 확인
    public bool CheckProtocolLength(byte[] data, int headIndex, out int endIndex, out bool isLenFieldError)
    {
        // Confirms that the frame declares exactly the configured data length and that the whole
        // fixed-size message is present, then points endIndex one past its last byte.
        // isLenFieldError marks a wrong length value, which lets the stream caller skip the frame.
        // Otherwise the message is treated as incomplete and the caller waits.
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
            if (mNetworkProtocolFieldList == null)
            {
                return false;
            }
            if (mNetworkProtocolFieldList.Count < 2)
            {
                return false;
            }
            // 프로토콜 길이 추출 헤더(1Byte), 길이(2Byte)
            NetworkProtocolField length1Field = mNetworkProtocolFieldList[0];
            if (!length1Field.SetValueByte(data, headIndex))
            {
                return false;
            }
            NetworkProtocolField length2Field = mNetworkProtocolFieldList[1];
            if (!length2Field.SetValueByte(data, headIndex + length1Field.FieldByteLen))
            {
                return false;
            }
            int dataLength;
            if (!length2Field.GetValueAsInt(out dataLength))
            {
                return false;
            }
            if (dataLength != mProtocolDataLength)
            {
                isLenFieldError = true;
                return false;
            }
            // Example: with mProtocolLength 21 and a head at 5, data needs at least 26 bytes and
            // endIndex becomes 26.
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
    /// Computes both cached lengths from the field list. It runs only while mProtocolLength is zero
    /// or less, so later changes to field sizes are not picked up. A list with fewer than two
    /// fields leaves both lengths at zero, and every caller then fails.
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

    // 프로종로 이름 확인
    public bool CheckProtocolName(byte[] data, int headIndex)
    {
        // Decodes fields 0 to 3 at consecutive offsets and compares the task code (field 2) and
        // name code (field 3) with their defaults. The casts require the default and received
        // values to be a boxed uint and a boxed ushort. Any other type, or a list with fewer than
        // four fields, throws inside the try and is logged and reported as false.
        try
        {
            if (mNetworkProtocolFieldList == null)
            {
                return false;
            }
            NetworkProtocolField field;
            // 해더
            field = mNetworkProtocolFieldList[0];
            if (!field.SetValueByte(data, headIndex))
            {
                return false;
            }
            // 길이
            NetworkProtocolField field2 = mNetworkProtocolFieldList[1];
            if (!field2.SetValueByte(data, headIndex + field.FieldByteLen))
            {
                return false;
            }
            // 업무
            NetworkProtocolField field3 = mNetworkProtocolFieldList[2];
            if (field3 == null)
            {
                return false;
            }
            if (!field3.SetValueByte(data, headIndex + field.FieldByteLen + field2.FieldByteLen))
            {
                return false;
            }
            // 이름
            NetworkProtocolField field4 = mNetworkProtocolFieldList[3];
            if (field4 == null)
            {
                return false;
            }
            if (!field4.SetValueByte(data, headIndex + field.FieldByteLen + field2.FieldByteLen + field3.FieldByteLen))
            {
                return false;
            }
            // 업무명 확인
            if (field3.DefaultValue == null)
            {
                return false;
            }
            if (field4.DefaultValue == null)
            {
                return false;
            }
            if (field3.Value == null)
            {
                return false;
            }
            if (field4.Value == null)
            {
                return false;
            }
            uint defaultTaskName = (uint)field3.DefaultValue;
            ushort defaultProtocolName = (ushort)field4.DefaultValue;
            uint taskName = (uint)field3.Value;
            ushort protocolName = (ushort)field4.Value;
            if (defaultTaskName != taskName)
            {
                return false;
            }
            if (defaultProtocolName != protocolName)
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
    // 프로토콜 필드 값 설정
    public bool SetNetworkProtocolValues(byte[] data, int headIndex)
    {
        // Decodes every field in order, each one starting right after the previous one. Per-field
        // failures are ignored and the method returns true unless an exception occurs, so callers
        // cannot tell a partly decoded message from a full one.
        try
        {
            if (mNetworkProtocolFieldList == null)
            {
                return false;
            }
            int index = headIndex;
            foreach (NetworkProtocolField networkProtocolField in mNetworkProtocolFieldList)
            {
                networkProtocolField.SetValueByte(data, index);
                index += networkProtocolField.FieldByteLen;
            }
            return true;
        }
        catch (Exception ex)
        {
            WriteLogError("SetNetworkProtocolValues", ex.Message);
            return false;
        }
    }

    // 프로토콜 CRC확인
    public bool CheckProtocolCRC()
    {
        // Picks the checksum kind from the last field's name, and any other name falls back to
        // CRC32. It compares against values already stored in the fields, so
        // SetNetworkProtocolValues or OnPacket must run first. An empty list makes the index
        // throw, and there is no try block here.
        if (mNetworkProtocolFieldList == null)
        {
            return false;
        }
        // 마지막 필드
        NetworkProtocolField field = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
        if (field == null)
        {
            return false;
        }
        // CRC 필드
        if (field.Name == "CRC32")
        {
            return CheckProtocolCRC32();
        }
        if (field.Name == "ZLibCRC32")
        {
            return CheckProtocolZLibCRC32();
        }
        if (field.Name == "SUM")
        {
            return CheckProtocolSUM();
        }
        return CheckProtocolCRC32();
    }
    /// <summary>
    /// Concatenates the value bytes of each field from mCheckFieldBeginIndex up to the one before
    /// last, computes GetCRC32 over them and compares the result with the last field's value, which
    /// must be a boxed uint.
    /// </summary>
    public bool CheckProtocolCRC32()
    {
        try
        {
            if (mNetworkProtocolFieldList == null)
            {
                return false;
            }
            //프로토콜 데이터 추출
            MemoryStream stream = new MemoryStream();
            for (int i = mCheckFieldBeginIndex; i < mNetworkProtocolFieldList.Count - 1; i++)
            {
                byte[]? buffer;
                if (!mNetworkProtocolFieldList[i].GetValueByte(out buffer))
                {
                    return false;
                }
                if (buffer == null)
                {
                    return false;
                }
                stream.Write(buffer, 0, buffer.Length);
            }
            //CRC계산값과 수신값 비교
            byte[] protocolData = stream.ToArray();
            uint crc = zenmeNo.CRC.GetCRC32(protocolData, 0, (uint)protocolData.Length);
            object? value = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value;
            if (value == null)
            {
                return false;
            }
            uint recvCRC = (uint)value;
            if (crc != recvCRC)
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
    /// Covers the same byte range as CheckProtocolCRC32 but hashes it with DotNetZip's CRC32 class,
    /// reading from the stream.
    /// </summary>
    public bool CheckProtocolZLibCRC32()
    {
        try
        {
            if (mNetworkProtocolFieldList == null)
            {
                return false;
            }
            //프로토콜 데이터 추출
            MemoryStream stream = new MemoryStream();
            for (int i = mCheckFieldBeginIndex; i < mNetworkProtocolFieldList.Count - 1; i++)
            {
                byte[]? buffer;
                if (!mNetworkProtocolFieldList[i].GetValueByte(out buffer))
                {
                    return false;
                }
                if (buffer == null)
                {
                    return false;
                }
                stream.Write(buffer, 0, buffer.Length);
            }

            Ionic.Crc.CRC32 cRC32 = new Ionic.Crc.CRC32();
            // Writing leaves the stream positioned at its end; without this rewind GetCrc32 would
            // read nothing.
            stream.Position = 0;
            // GetCrc32 returns an int; the cast keeps the same bit pattern as a uint so it can be
            // compared with the received value.
            uint crc = (uint)cRC32.GetCrc32(stream);
            object? value = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value;
            if (value == null)
            {
                return false;
            }
            uint recvCRC = (uint)value;
            if (crc != recvCRC)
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
    /// Adds every covered byte into a byte, so the total wraps modulo 256 in the default unchecked
    /// context; for example, 0xF0 + 0x20 leaves 0x10. The last field's value must be a boxed byte.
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
            //프로토콜 데이터 추출
            MemoryStream stream = new MemoryStream();
            for (int i = mCheckFieldBeginIndex; i < mNetworkProtocolFieldList.Count - 1; i++)
            {
                byte[]? buffer;
                if (!mNetworkProtocolFieldList[i].GetValueByte(out buffer))
                {
                    return false;
                }
                if (buffer == null)
                {
                    return false;
                }
                stream.Write(buffer, 0, buffer.Length);
            }
            //SUM계산값과 수신값 비교
            byte[] protocolData = stream.ToArray();
            byte sum = 0;
            foreach (byte b in protocolData)
            {
                sum += b;
            }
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
        catch (Exception ex)
        {
            WriteLogError("CheckProtocolCRC", ex.Message);
            return false;
        }
    }
    // 프로토콜 CRC 설정
    public bool SetProtocolCRC()
    {
        // Computes the checksum named by the last field and stores it there, as a uint for the
        // CRC32 kinds and a byte for SUM, matching the casts the check methods use. It must run
        // after every covered field holds its final value.
        if (mNetworkProtocolFieldList == null)
        {
            return false;
        }
        // 마지막 필드
        NetworkProtocolField field = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
        if (field == null)
        {
            return false;
        }
        // CRC 필드
        if (field.Name == "CRC32")
        {
            uint crc;
            if (GetProtocolCRC32(out crc) == false)//input crc
            {
                return false;
            }
            mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value = crc;
            return true;
        }
        if (field.Name == "ZLibCRC32")
        {
            uint crc;
            if (GetProtocolZLibCRC32(out crc) == false)//input crc
            {
                return false;
            }
            mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value = crc;
            return true;
        }
        if (field.Name == "SUM")
        {
            byte sum;
            if (GetProtocolSum(out sum) == false)
            {
                return false;
            }
            mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value = sum;
            return true;
        }
        // Any other last-field name falls back to the CRC32 routine, mirroring CheckProtocolCRC.
        uint defaultCrc;
        if (GetProtocolCRC32(out defaultCrc) == false)//input crc
        {
            return false;
        }
        mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value = defaultCrc;
        return true;
    }
    /// <summary>
    /// Computes the CRC of the current field values over the same range as the check, without
    /// comparing it to anything.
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
            //프로토콜 데이터 추출
            MemoryStream stream = new MemoryStream();
            for (int i = mCheckFieldBeginIndex; i < mNetworkProtocolFieldList.Count - 1; i++)
            {
                byte[]? buffer;
                if (!mNetworkProtocolFieldList[i].GetValueByte(out buffer))
                {
                    return false;
                }
                if (buffer == null)
                {
                    return false;
                }
                stream.Write(buffer, 0, buffer.Length);
            }
            byte[] protocolData = stream.ToArray();
            //CRC계산값 계산함
            crc32 = zenmeNo.CRC.GetCRC32(protocolData, 0, (uint)protocolData.Length);
            return true;
        }
        catch (Exception ex)
        {
            WriteLogError("GetProtocolCRC32", ex.Message);
            return false;
        }
    }
    /// <summary>
    /// DotNetZip variant of GetProtocolCRC32, covering the same range.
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
            //프로토콜 데이터 추출
            MemoryStream stream = new MemoryStream();
            for (int i = mCheckFieldBeginIndex; i < mNetworkProtocolFieldList.Count - 1; i++)
            {
                byte[]? buffer;
                if (!mNetworkProtocolFieldList[i].GetValueByte(out buffer))
                {
                    return false;
                }
                if (buffer == null)
                {
                    return false;
                }
                stream.Write(buffer, 0, buffer.Length);
            }
            Ionic.Crc.CRC32 cRC32 = new Ionic.Crc.CRC32();
            // The rewind is required here for the same reason as in the check method.
            stream.Position = 0;
            crc32 = (uint)cRC32.GetCrc32(stream);
            return true;
        }
        catch (Exception ex)
        {
            WriteLogError("GetProtocolZLibCRC32", ex.Message);
            return false;
        }
    }
    /// <summary>
    /// Computes the wrapping byte sum over the same range as CheckProtocolSUM.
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
            //프로토콜 데이터 추출
            MemoryStream stream = new MemoryStream();
            for (int i = mCheckFieldBeginIndex; i < mNetworkProtocolFieldList.Count - 1; i++)
            {
                byte[]? buffer;
                if (!mNetworkProtocolFieldList[i].GetValueByte(out buffer))
                {
                    return false;
                }
                if (buffer == null)
                {
                    return false;
                }
                stream.Write(buffer, 0, buffer.Length);
            }
            //SUM계산값 계산함
            byte[] protocolData = stream.ToArray();
            sum = 0;
            foreach (byte b in protocolData)
            {
                sum += b;
            }
            return true;
        }
        catch (Exception ex)
        {
            WriteLogError("GetProtocolSum", ex.Message);
            return false;
        }
    }

    // 실제 전문 구성
    public bool OnPacket(List<string> names, List<string> titles, List<object> values, out byte[]? buffer)
    {
        // Resets every field to its default and overwrites each field named in names with the
        // value at the same index. It then stores the checksum and writes each field's bytes back
        // to back into a buffer of mProtocolLength bytes. titles is never read. Pairs beyond the
        // shorter of names and values are ignored, unknown names are skipped, and a repeated name
        // keeps the later value. The length field keeps its default unless a pair sets it.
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
        // The buffer is created before the remaining checks, so buffer can be non-null even when
        // the method returns false.
        buffer = new byte[mProtocolLength];
        if (mNetworkProtocolFieldList == null)
        {
            return false;
        }
        for (int i = 0; i < mNetworkProtocolFieldList.Count; i++)
        {
            // The fields are shared with parsing, so this reset keeps values from a previously
            // parsed or built message out of this one.
            mNetworkProtocolFieldList[i].SetValueDefault();
        }
        int lineMin = Math.Min(names.Count, values.Count);
        for (int i = 0; i < lineMin; i++)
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
        // Runs only after all values are assigned, so the checksum covers the final bytes.
        if (!SetProtocolCRC())
        {
            return false;
        }
        byte[]? buf = null;
        lineMin = mNetworkProtocolFieldList.Count;
        int index = 0;
        for (int i = 0; i < lineMin; i++)
        {
            NetworkProtocolField field = mNetworkProtocolFieldList[i];
            if (field == null)
            {
                return false;
            }
            if (!field.GetValueByte(out buf))
            {
                return false;
            }
            if (buf == null)
            {
                return false;
            }
            // There is no try block here, so a field whose bytes run past mProtocolLength makes
            // Array.Copy throw to the caller.
            Array.Copy(buf, 0, buffer, index, buf.Length);
            index += buf.Length;
        }
        return true;
    }
    // 이름으로 필드 가져오기
    private NetworkProtocolField? GetNetworkProtocolFieldByName(string name)
    {
        // Linear search returning the first field with exactly this name, or null when none
        // matches or the list is missing.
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
    #endregion
    #region Log
    /// <summary>
    /// Errors go to the log manager with the class and method name prefixed; with no log manager
    /// they are dropped.
    /// </summary>
    private void WriteLogError(string functionName, string infor)
    {
        if (mLogManager != null)
        {
            mLogManager.WriteLog(LOGTYPE.ERR, "[NetworkProtocolParserHLP][" + functionName + "]" + infor);
        }
    }
    /// <summary>
    /// Same as WriteLogError, but the caller chooses the log type.
    /// </summary>
    private void WriteLog(LOGTYPE logType, string functionName, string infor)
    {
        if (mLogManager != null)
        {
            mLogManager.WriteLog(logType, "[NetworkProtocolParserHLP][" + functionName + "]" + infor);
        }
    }
    #endregion
}
