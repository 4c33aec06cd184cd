/*
 * Splits incoming bytes into fixed-layout frames described by the inherited field list, where the
 * first entry holds the head bytes, the second the LEN value, the third and fourth the expected
 * identifiers and the last the CRC32. Every step reuses the same field objects as scratch space:
 * parsing writes received bytes into them with SetValueByte, the names, titles and values passed
 * to PacketReceived come from that state, and OnPacket overwrites the same objects to build a
 * frame. The stream path returns how many leading bytes to drop, so a partial frame stays
 * buffered, while the packet path judges each packet alone and requires it to start with the head.
 * The total length, the payload length and the head bytes are computed once on first use and then
 * cached.
 */
using System;
using System.Collections.Generic;
using System.IO;

using sriConfiger;
using zenmeNo;

namespace pelmeNex
{
    /// <summary>
    /// Parser bound to one client name; the field list, stream and packet buffers, PacketReceived
    /// and mLogManager it uses are not declared here and come from NetworkProtocolParser.
    /// </summary>
    public class NetworkProtocolParserHLP : NetworkProtocolParser
    {
        // fields
        private int mProtocolLength;
        /// <summary>
        /// Frame length minus the head and LEN fields, which is the value a received LEN must
        /// carry; it and mProtocolLength are filled once by GetNetworkProtocolLength, and 0 means
        /// not yet computed.
        /// </summary>
        private int mProtocolDataLength;
        /// <summary>
        /// Default bytes of the first field, loaded on the first head search; null until then.
        /// </summary>
        private byte[] mNetworkProtocolHead;

        // ctor
        public NetworkProtocolParserHLP(string clientName, NetworkProtocolLog logManager) 
            : base(clientName, logManager) 
        {
        }

        #region OnParse
        /// <summary>
        /// Picks the stream or packet parser according to IsStreamProtocol() and returns that
        /// parser's result.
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
        /// Peeks at the stream buffer with ReadTry, asks OnClientAnalyzeStreamProtocolData how many
        /// leading bytes are finished with, and drops exactly that many. Returns true only when
        /// something was dropped; it returns false when there is no buffer, ReadTry returns null,
        /// the analyzer asks to keep everything, or an exception occurs.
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

                // A count of 0 means keep every byte, for example when only part of a frame has
                // arrived or the analyzer threw.
                int clearCount = OnClientAnalyzeStreamProtocolData(data);
                if (clearCount > 0)
                {
                    mStreamBuffer.Clear(clearCount);
                }
                else if (clearCount <= 0)
                {
                    return false;
                }

                return true;
            }
            catch (Exception excp)
            {
                WriteLogError("StreamProtocolParser", excp.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the number of bytes at the front of data that can be discarded, not the frame
        /// itself; each failure picks a count that keeps bytes that might still form a frame and
        /// skips bytes that cannot.
        /// </summary>
        private int OnClientAnalyzeStreamProtocolData(byte[] data)
        {
            try
            {
                // 1) 데이터 내에, 프로토콜 첫번째 데이터 알아내기
                int headIndex;
                if (!FindNetworkProtocolHeadIndex(data, out headIndex))
                {
                    // Keeps the last mNetworkProtocolHead.Length bytes so a head split across
                    // reads can still be found: with 50 bytes and a 4-byte head, 46 are dropped
                    // and 4 kept.
                    return System.Math.Max(0, data.Length - mNetworkProtocolHead.Length); // 검색 범위를, 프로토콜 첫번째 바이트 수 보다 더 큰만큼으로 한정하기
                }

                // 2) 설정파일에서 읽은 프로토콜 길이 알아내기
                int protocolLength, protocolDataLength;
                if (!GetProtocolLengthFromPacketData(data, headIndex, out protocolLength, out protocolDataLength))
                {
                    // LEN could not be read or the data is still too short, so only the bytes
                    // before the head are dropped and the frame is tried again once more bytes
                    // arrive.
                    return headIndex;
                }

                // 3) 프로토콜 맨 앞의 프로토콜명 체크
                if (!CheckProtocolName(data, headIndex))
                {
                    // The identifiers do not match, so the whole span claimed by the received LEN
                    // is skipped: with a 4-byte head, a 2-byte LEN field and LEN 24, 30 bytes from
                    // the head are dropped.
                    return headIndex + protocolLength;
                }

                // 4) 수신한 데이터로부터, 프로토콜 필드의 값들을 추출 시도 후, 사이즈를 넉넉하게 담은 LEN과, 필드 설정 길이가 서로 맞는지 체크
                int endIndexForClear;
                bool isLenFieldError;
                if (!CheckProtocolLength(data, headIndex, out endIndexForClear, out isLenFieldError))
                {
                    if (isLenFieldError)
                    {
                        // A LEN that disagrees with the configured payload length drops headIndex
                        // + mProtocolDataLength bytes; any other failure keeps the head for
                        // another try.
                        return headIndex + mProtocolDataLength;
                    }
                    return headIndex;
                }

                // 5) 프로토콜 내의 값들을 필드에 저장 시도
                if (!SetNetworkProtocolValues(data, headIndex))
                {
                    // The frame has passed every length and identifier check by now, so each later
                    // failure still returns endIndexForClear and the frame is dropped rather than
                    // parsed again.
                    return endIndexForClear;
                }

                // 6) 프로토콜 내에, 모든 필드의 이름 추출
                List<String> names;
                if (!GetFieldNames(out names))
                {
                    return endIndexForClear;
                }

                // 7) 프로토콜 내에, 모든 필드의 타이틀 추출
                List<String> titles;
                if (!GetFieldTitles(out titles))
                {
                    return endIndexForClear;
                }

                // 8) 프로토콜 내에, 모든 필드의 데이터들의 값 추출
                List<object> values;
                if (!GetFields(out values))
                {
                    return endIndexForClear;
                }

                // 최종) 이벤트 발생
                PacketReceived?.Invoke(mClientName, names, titles, values);

                // Returned whether or not a listener is attached and whatever it returns; the
                // frame ends at headIndex + mProtocolLength.
                return endIndexForClear;
            }
            catch (Exception excp)
            {
                WriteLogError("OnClientAnalyzeStreamProtocolData", excp.Message);
                // One byte is dropped, so the same bytes are not analyzed again.
                return 1;
            }
        }

        /// <summary>
        /// Drains every queued packet in one call and analyzes each on its own; the per-packet
        /// results are ignored, so true only means packets were read.
        /// </summary>
        private bool PacketProtocolParser()
        {
            try
            {
                if (mPacketBuffer == null)
                {
                    return false;
                }

                byte[][] netData = mPacketBuffer.Read(0, true); // 패킷일 경우에는 읽어줘야 지워짐(마치 Tcp_Stream => Read 하면, 그 데이터가 "자동삭제" 되는것 처럼)
                if (netData == null)
                {
                    return false;
                }

                foreach (byte[] data in netData)
                {
                    // A packet that fails analysis is not kept for another try.
                    OnClientAnalyzePacketProtocolData(data);
                }
                return true;

            }
            catch (Exception excp)
            {
                WriteLogError("PacketProtocolParser", excp.Message);
                return false;
            }
        }

        /// <summary>
        /// Validates one complete packet and, unlike the stream path, returns false at the first
        /// failure instead of a byte count, since the packet has already left the buffer.
        /// </summary>
        private bool OnClientAnalyzePacketProtocolData(byte[] data)
        {
            try
            {
                if (data == null)
                {
                    return false; 
                }
                if (data.Length < 6) // 프로토콜 최소 길이
                {
                    return false;
                }

                // 1) 데이터 내에, 프로토콜 헤드 데이터 알아내기 
                int headIndex;
                if (!FindNetworkProtocolHeadIndex(data, out headIndex))
                {
                    return false;
                }
                // The packet must begin with the head; any bytes before it reject the whole
                // packet.
                if (headIndex != 0)
                {
                    return false;
                }

                // 2) 설정파일에서 읽은 프로토콜 길이 알아내기
                int protocolLength, protocolDataLength; // protocolDataLength 는 LEN 필드가 나옴
                if (!GetProtocolLengthFromPacketData(data, headIndex, out protocolLength, out protocolDataLength))
                {
                    return false;
                }

                // 3) 프로토콜 맨 앞의 프로토콜명 체크
                if (!CheckProtocolName(data, headIndex))
                {
                    return false;
                }

                // 4) 프로토콜 내에, Network Order로 설정된 정수에서, LEN에 표시된 byteLen 만큼 같이 체크하는 기능
                int endIndexForClear;
                bool isLenFieldError;
                // Here a LEN that differs from the configured payload length and a packet shorter
                // than mProtocolLength are both rejections.
                if (!CheckProtocolLength(data, headIndex, out endIndexForClear, out isLenFieldError))
                {
                    return false;
                }

                // 5) 프로토콜 내의 값들을 필드에 저장 시도
                if (!SetNetworkProtocolValues(data, headIndex))
                {
                    return false;
                }

                // 6) 프로토콜 내에, 모든 필드의 이름 추출
                List<String> names;
                if (!GetFieldNames(out names))
                {
                    return false;
                }

                // 7) 프로토콜 내에, 모든 필드의 타이틀 추출
                List<String> titles;
                if (!GetFieldTitles(out titles))
                {
                    return false;
                }

                // 8) 프로토콜 내에, 모든 필드의 데이터들의 값 추출
                List<object> values;
                if (!GetFields(out values))
                {
                    return false;
                }

                // 최종) 이벤트 발생
                if (PacketReceived?.Invoke(mClientName, names, titles, values) == false)
                {
                    // Only an attached listener that returns false causes a failure; with no
                    // listener the null-conditional gives null, and null == false is false, so the
                    // packet counts as handled.
                    return false;
                }

                return true;
            }
            catch (Exception excp)
            {
                WriteLogError("OnClientAnalyzePacketProtocolData", excp.Message);
                return false;
            }
        }

    #endregion

        #region sub-functions

        // 1) 데이터 내에, 프로토콜 첫번째 데이터를 "검색"함
        public bool FindNetworkProtocolHeadIndex(byte[] data, out int headIndex)
        {
            // headIndex is 0 on every false return, so callers must check the result, not the
            // index.
            headIndex = 0;

            try
            {
                if (mNetworkProtocolHead == null)
                {
                    // The head bytes come from the first field's default value on first use and
                    // are then cached.
                    GetNetworkProtocolHeadByte();
                }

                if (mNetworkProtocolHead == null)
                {
                    // With no head bytes configured nothing can match.
                    return false;
                }

                bool match;
                // Candidate starts run from 0 to data.Length - head.Length - 1, so at least one
                // byte must follow a match: with 10 bytes and a 4-byte head, starts 0 to 5 are
                // tried.
                for (int i = 0; i < data.Length - mNetworkProtocolHead.Length; i++)
                {
                    match = true;
                    for (int j = 0; j < mNetworkProtocolHead.Length; j++)
                    {
                        if (data[i + j] != mNetworkProtocolHead[j])
                        {
                            match = false;
                            break;
                        }
                    }
                    if (match)
                    {
                        // The earliest match is returned.
                        headIndex = i;
                        return true;
                    }
                }

                // NOT FOUND
                return false;
            }
            catch (Exception excp)
            {
                WriteLogError("FindNetworkProtocolHeadIndex", excp.Message);
                return false;
            }
        }

        /// <summary>
        /// Loads mNetworkProtocolHead from the first field's default value; its caller ignores the
        /// result and checks mNetworkProtocolHead for null instead.
        /// </summary>
        private bool GetNetworkProtocolHeadByte()
        {
            if (mNetworkProtocolFieldList.Count <= 0)
            {
                return false;
            }

            NetworkProtocolField networkProtocolField = mNetworkProtocolFieldList[0];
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

        /// <summary>
        /// 2) 데이터 내에, 헤드 지점으로부터, 프로토콜 1개의 다음 2개의 필드 크기값들을 더한 길이 알아내기
        /// </summary>
        public bool GetProtocolLengthFromPacketData(byte[] data, int headIndex, out int protocolLen, out int protocolDataLen)
        {
            // Both outputs stay 0 on an early false return.
            protocolLen = 0;
            protocolDataLen = 0;

            try
            {
                // 1) 프로토콜 필드 내에, 길이 체크 필드가 있을 경우의 특별 처리를 위한 사항(길이값이 적힌 필드도, 크기값에 포함)
                if (mProtocolLength <= 0)
                {
                    // The lengths are computed once from the field list; if that fails,
                    // mProtocolLength stays 0 and the method returns false.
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
                // The data must be strictly longer than headIndex plus the head and LEN field
                // sizes: a 4-byte head and a 2-byte LEN field at index 10 need at least 17 bytes.
                if (data.Length <= headIndex + mNetworkProtocolFieldList[0].FieldByteLen + mNetworkProtocolFieldList[1].FieldByteLen)
                {
                    return false;
                }

                NetworkProtocolField networkProtocolField = mNetworkProtocolFieldList[0]; // 프로토콜 헤드 필드
                // Parsing overwrites the shared field objects' values, and later steps parse the
                // same offsets again.
                if (!networkProtocolField.SetValueByte(data, headIndex))
                {
                    return false;
                }
                NetworkProtocolField networkProtocolField2 = mNetworkProtocolFieldList[1]; // 프로토콜 length 정보 필드
                if (!networkProtocolField2.SetValueByte(data, headIndex + networkProtocolField.FieldByteLen))
                {
                    return false;
                }
                if (!networkProtocolField2.GetValueAsInt(out protocolDataLen))
                {
                    return false;
                }
                // Total frame size claimed by the received LEN: LEN 24 with a 4-byte head and a
                // 2-byte LEN field gives 30.
                protocolLen = protocolDataLen + mNetworkProtocolFieldList[0].FieldByteLen + mNetworkProtocolFieldList[1].FieldByteLen;
                if (data.Length < (headIndex + protocolLen))
                {
                    return false;
                }

                return true;
            }
            catch (Exception excp)
            {
                WriteLogError("GetProtocolLengthFromPacketData", excp.Message);
                return false;
            }
        }

        /// <summary>
        /// 2.5) 데이터 내에, 프로토콜 내에, Network Order로 설정된 정수에서, LEN에 표시된 byteLen 만큼 같이 체크하는 기능
        /// </summary>
        public bool CheckProtocolLength(byte[] data, int headIndex, out int endIndex, out bool isLenFieldError)
        {
            // endIndex stays at headIndex on every false return, and isLenFieldError becomes true
            // only when the received LEN disagrees with the configured payload length.
            endIndex = headIndex;
            isLenFieldError = false;

            try
            {
                // 1) 프로토콜 필드 내에, 길이 체크 필드가 있을 경우의 특별 처리를 위한 사항(길이값이 적힌 필드도, 크기값에 포함)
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

                NetworkProtocolField networkProtocolField = mNetworkProtocolFieldList[0]; // 프로토콜 헤드 필드
                if (!networkProtocolField.SetValueByte(data, headIndex))
                {
                    return false;
                }
                NetworkProtocolField networkProtocolField2 = mNetworkProtocolFieldList[1]; // 프로토콜 length 정보 필드
                if (!networkProtocolField2.SetValueByte(data, headIndex + networkProtocolField.FieldByteLen))
                {
                    return false;
                }

                int protocolDataLen;
                if (!networkProtocolField2.GetValueAsInt(out protocolDataLen))
                {
                    return false;
                }
                // The received LEN must equal the configured payload length: with fields of 4, 2,
                // 4, 2, 16 and 4 bytes, the total is 32 and LEN must be 26.
                if (protocolDataLen != mProtocolDataLength)
                {
                    isLenFieldError = true;
                    return false;
                }

                // The whole configured frame must be present; the fixed size, not the received
                // LEN, decides where the frame ends.
                if (data.Length < (mProtocolLength + headIndex))
                {
                    return false;
                }

                endIndex = headIndex + mProtocolLength;
                return true;
            }
            catch (Exception excp)
            {
                WriteLogError("CheckProtocolLength", excp.Message);
                return false;
            }
        }

        /// <summary>
        /// Sums every field's FieldByteLen into the frame length and subtracts the head and LEN
        /// fields to get the payload length. Callers only call it while mProtocolLength &lt;= 0, so
        /// a list holding just the head and LEN fields gives a payload of 0, and every caller then
        /// returns false.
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
                foreach (NetworkProtocolField networkProtocolField in mNetworkProtocolFieldList)
                {
                    mProtocolLength += networkProtocolField.FieldByteLen;
                }

                mProtocolDataLength = mProtocolLength - mNetworkProtocolFieldList[0].FieldByteLen - mNetworkProtocolFieldList[1].FieldByteLen;

                return true;
            }
            catch (Exception excp)
            {
                WriteLogError("GetNetworkProtocolLength", excp.Message);
                return false;
            }

        }

        /// <summary>
        /// 3) 프로토콜 맨 앞의 프로토콜명 체크
        /// </summary>
        public bool CheckProtocolName(byte[] data, int headIndex)
        {
            try
            {
                // Parses the first four fields from consecutive offsets and compares the third and
                // fourth with their defaults, so the list needs at least four fields.
                NetworkProtocolField networkProtocolField = mNetworkProtocolFieldList[0]; // 프로토콜 헤드 필드
                if (!networkProtocolField.SetValueByte(data, headIndex))
                {
                    return false;
                }
                NetworkProtocolField networkProtocolField2 = mNetworkProtocolFieldList[1]; // 프로토콜 length 정보 필드
                if (!networkProtocolField2.SetValueByte(data, headIndex + networkProtocolField.FieldByteLen))
                {
                    return false;
                }

                NetworkProtocolField networkProtocolField3 = mNetworkProtocolFieldList[2]; // 프로토콜 ID
                if (!networkProtocolField3.SetValueByte(data, headIndex + networkProtocolField.FieldByteLen + networkProtocolField2.FieldByteLen))
                {
                    return false;
                }

                NetworkProtocolField networkProtocolField4 = mNetworkProtocolFieldList[3]; // 프로토콜 ID
                if (!networkProtocolField4.SetValueByte(data, headIndex + networkProtocolField.FieldByteLen + networkProtocolField2.FieldByteLen + networkProtocolField3.FieldByteLen))
                {
                    return false;
                }

                uint id1 = (uint)networkProtocolField3.DefaultValue; // 표준 프로토콜 ID
                ushort id2 = (ushort)networkProtocolField4.DefaultValue; // 표준 프로토콜 ID

                uint dataId1 = (uint)networkProtocolField3.Value; // 실제 수신한 데이터 ID
                ushort dataId2 = (ushort)networkProtocolField4.Value; // 실제 수신한 데이터 ID

                // Both identifiers must match exactly; either mismatch rejects the frame.
                if (id1 != dataId1)
                {
                    return false;
                }
                if (id2 != dataId2)
                {
                    return false; 
                }

                return true;
            }
            catch (Exception excp)
            {
                WriteLogError("CheckProtocolName", excp.Message);
                return false;
            }
        }

        /// <summary>
        /// 4) 프로토콜 내의 값들을 필드에 저장 시도
        /// </summary>
        public bool SetNetworkProtocolValues(byte[] data, int headIndex)
        {
            try
            {
                // Lays the fields back to back from headIndex in list order; failures of
                // SetValueByte are ignored, so true only means no exception was thrown.
                int index = headIndex;
                foreach (NetworkProtocolField networkProtocolField in mNetworkProtocolFieldList)
                {
                    networkProtocolField.SetValueByte(data, index);
                    index += networkProtocolField.FieldByteLen;
                }

                return true;
            }
            catch (Exception excp)
            {
                WriteLogError("SetNetworkProtocolValues", excp.Message);
                return false;
            }
        }

        /// <summary>
        /// Hashes the joined bytes of the fields between the LEN field and the last field, in list
        /// order, and compares the CRC32 with the last field's value: with six fields, fields 2, 3
        /// and 4 are hashed and field 5 holds the checksum.
        /// </summary>
        public bool CheckProtocolCRC()
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                byte[] data;
                for (int i = 2; i < mNetworkProtocolFieldList.Count - 1; i++) // index 2 부터, 마지막 제외하는 고정 CRC 필드
                {
                    byte[] bytes;
                    if (!mNetworkProtocolFieldList[i].GetValueByte(out bytes))
                    {
                        return false;
                    }
                    if (bytes == null)
                    {
                        return false;
                    }

                    ms.Write(bytes, 0, bytes.Length);
                }

                data = ms.ToArray();

                uint crc32 = CRC.GetCRC32(data, 0, (uint)data.Length);
                uint crc32Value = (uint)mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value;
                if (crc32 != crc32Value)
                {
                    return false;
                }

                return true;
            }
            catch (Exception excp)
            {
                WriteLogError("CheckProtocolCRC", excp.Message);
                return false;
            }
        }

        /// <summary>
        /// Covers the same byte range as CheckProtocolCRC, using whatever values the fields hold
        /// now; crc32 stays 0 on failure.
        /// </summary>
        public bool GetProtocolCRC(out uint crc32)
        {
            crc32 = 0;

            try
            {
                MemoryStream ms = new MemoryStream();
                byte[] data;
                for (int i = 2; i < mNetworkProtocolFieldList.Count - 1; i++) // index 2 부터, 마지막 제외하는 고정 CRC 필드
                {
                    byte[] bytes;
                    if (!mNetworkProtocolFieldList[i].GetValueByte(out bytes))
                    {
                        return false;
                    }
                    if (bytes == null)
                    {
                        return false;
                    }

                    ms.Write(bytes, 0, bytes.Length);
                }

                data = ms.ToArray();

                crc32 = CRC.GetCRC32(data, 0, (uint)data.Length);

                return true;
            }
            catch (Exception excp)
            {
                WriteLogError("GetProtocolCRC", excp.Message);
                return false;
            }
        }
        #endregion

        #region OnPacket
        /// <summary>
        /// Builds one frame of mProtocolLength bytes by setting field values by name, stamping the
        /// CRC32 into the last field and writing every field's bytes in list order.
        /// </summary>
        public bool OnPacket(List<String> names, List<String> titles, List<object> values, out byte[] buffer)
        {
            buffer = null;

            // 1) 프로토콜 필드 내에, 길이 체크 필드가 있을 경우의 특별 처리를 위한 사항(길이값이 적힌 필드도, 크기값에 포함)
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

            // buffer is non-null from here, so a false return after this point hands back a partly
            // filled array rather than null.
            buffer = new byte[mProtocolLength];

            for (int i = 0; i < mNetworkProtocolFieldList.Count; i++) // 2) 모든 필드에 Default 값 설정
            {
                // Resetting to defaults first means any field not named below, including the LEN
                // and identifier fields, is sent with its default value.
                mNetworkProtocolFieldList[i].SetValueDefault();
            }

            // Entries beyond the shorter list are ignored: 3 names with 2 values set only the
            // first two.
            int count = System.Math.Min(names.Count, values.Count); // 3) 사용자가 리스트로 입력한 필드의 값 설정
            for (int i = 0; i < count; i++)
            {
                for (int j = 0; j < mNetworkProtocolFieldList.Count; j++) // 3) 사용자가 리스트로 입력한 필드의 값 설정
                {
                    // Each name sets the first field with that name; a name that matches no field
                    // is skipped, and a repeated name lets the later value win.
                    if (mNetworkProtocolFieldList[j].Name == names[i])
                    {
                        mNetworkProtocolFieldList[j].Value = values[i];
                        break;
                    }
                }
            }

            uint crc; // 4) CRC 계산 목적으로 임시 바이트 생성
            if (!GetProtocolCRC(out crc))
            {
                return false;
            }
            // The checksum covers the values set above, so it must be computed after them and
            // stored before the fields are written out.
            mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value = crc; // CRC 값도, 입력 필드에 넣기

            byte[] bytes = null; // 5) 스트림 버퍼에 복사
            count = mNetworkProtocolFieldList.Count;
            int index = 0;
            NetworkProtocolField networkProtocolField;

            for (int i = 0; i < count; i++)
            {
                networkProtocolField = mNetworkProtocolFieldList[i];
                if (networkProtocolField == null)
                {
                    return false;
                }

                if (!networkProtocolField.GetValueByte(out bytes))
                {
                    return false;
                }
                if (bytes == null)
                {
                    return false;
                }

                // OnPacket has no try block, so if the fields' bytes add up to more than
                // mProtocolLength, Array.Copy throws to the caller.
                Array.Copy(bytes, 0, buffer, index, bytes.Length);
                index += bytes.Length;
            }

            return true;
        }
        

        #endregion

        #region private functions

        /// <summary>
        /// Linear search that returns the first field whose Name equals name, or null when none
        /// does.
        /// </summary>
        private NetworkProtocolField GetNetworkProtocolFieldByName(String name)
        {
            foreach (NetworkProtocolField networkProtocolField in mNetworkProtocolFieldList)
            {
                if (networkProtocolField.Name == name)
                {
                    return networkProtocolField;
                }
            }

            return null;
        }

        #endregion

        #region log
        /// <summary>
        /// Prefixes the class and function names and logs the text as an error; nothing is written
        /// when mLogManager is null.
        /// </summary>
        private void WriteLogError(String functionName, String infor)
        {
            if (mLogManager != null)
            {
                mLogManager.WriteLog(LOGTYPE.ERR, "[NetworkProtocolParserHLP][" + functionName + "]" + infor);
            }
        }

        /// <summary>
        /// Uses the same message format as WriteLogError, with the log type chosen by the caller.
        /// </summary>
        private void WriteLog(LOGTYPE logType, String functionName, String infor)
        {
            if (mLogManager != null)
            {
                mLogManager.WriteLog(logType, "[NetworkProtocolParserHLP][" + functionName + "]" + infor);
            }
        }

        #endregion
    }
}
