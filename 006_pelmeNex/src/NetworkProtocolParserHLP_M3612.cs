/*
 * Parses fixed-size frames that arrive from a TCP client, either as one continuous byte stream or
 * as packets that are already split, and builds outgoing frames with the same layout. The layout
 * is mNetworkProtocolFieldList: field 0 supplies the header bytes, field 1 is the length field,
 * and the last field holds a CRC. Each receive path finds the header, reads the length field,
 * checks that value against a length worked out from the configured field sizes, loads every field
 * from the bytes and raises PacketReceived with the field names, titles and values. Only the
 * stream path also verifies the CRC, and it returns how many leading bytes can be dropped from the
 * stream buffer. The header bytes and both lengths are cached on first use, so the field list must
 * be loaded before any parsing or OnPacket call.
 */
using zenmeNo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Emit;
using System.Text;

namespace pelmeNex
{
    /// <summary>
    /// Shares field objects with the base class: parsing writes received values into those fields,
    /// and OnPacket overwrites them while building a frame, so the two should not run at the same
    /// time.
    /// </summary>
    public class NetworkProtocolParserHLP_M3612 : NetworkProtocolParser
    {
        /// <summary>
        /// Sum of FieldByteLen over every configured field, which is the full frame size; 0 means
        /// GetNetworkProtocolLength has not filled it in yet.
        /// </summary>
        private int mProtocolLength = 0;
        /// <summary>
        /// The value the length field must carry in a valid frame: mProtocolLength minus the byte
        /// sizes of the first three fields.
        /// </summary>
        private int mProtocolDataLength = 0;
        /// <summary>
        /// Cached copy of the first field's default bytes, used as the search pattern for the start
        /// of a frame; stays null until GetNetworkProtocolHeadByte succeeds.
        /// </summary>
        private byte[] mNetworkProtocolHead;

        //배열 변수 생성 및 데이터 저장 (PLC취합 프로그램팀 HLP-M3612 )
        List<float> LData = new List<float>();

        /// <summary>
        /// Assigns mLogManager; WriteLogError and WriteLog check it for null and log nothing when
        /// it is null.
        /// </summary>
        public NetworkProtocolParserHLP_M3612(string clientName, NetworkProtocolLog logManager) : base(clientName, logManager)
        {
            mLogManager = logManager;
        }


        /// <summary>
        /// IsStreamProtocol picks the path: stream parsing keeps partial data between calls, while
        /// packet parsing treats each packet as complete.
        /// </summary>
        public override bool OnParse()
        {
            
            if (IsStreamProtocol()) return StreamProtocolParser(); //일반TCP통신 
            return PacketProtocolParser();//레이저변위센서노드에서 사용 
        }

        //라벨 소켓 서버 바이트배열을 가공,센서값 로그로 환산
        private bool StreamProtocolParser()
        {
            // Handles at most one frame per call, because it reads the whole buffered stream and
            // analyses only from its start. A positive count is cleared from the front of the
            // buffer; zero leaves every byte in place and returns false, for example while a frame
            // is still only half received.
            try
            {
                if (mStreamBuffer == null) return false;
                byte[] reads = mStreamBuffer.ReadTry(0);
                if (reads == null) return false;
                // The count is how many bytes at the start of the buffered data are consumed,
                // whether the frame was delivered or discarded.
                int clearLength = OnClientAnalyzeStreamProtocolData(reads);
                if (clearLength > 0)
                {
                    mStreamBuffer.Clear(clearLength);
                }
                else if (clearLength <= 0)
                {
                    return false;
                }

                return true;
            }
            catch (Exception err)
            {
                WriteLogError("StreamProtocolParser", err.Message);
                return false;
            }
        }
        //데이터 구조에 맞춰 파싱 및 검증
        //송신자: PLC취합 프로그램팀 네트워크 구조체: Das>네트워크ProtocolParser>NetworkProtocol.xml
        //송수신체계: 일반 TCP 통신  
        private int OnClientAnalyzeStreamProtocolData(byte[] data)
        {
            // Every return is a count of leading bytes to discard. Returning headIndex keeps the
            // header for a retry once more bytes arrive. Returning endIndex or headIndex plus the
            // data length moves past the frame.
            try
            {
                // With no header present, all bytes are dropped except the last header-length
                // bytes, which could be the start of a header split across reads. Example: 100
                // bytes and a 4-byte header gives 96 bytes dropped, and Math.Max keeps the result
                // at 0 when the data is shorter than the header.
                if (!FindNetworkProtocolHeadIndex(data, out int headIndex))
                    return Math.Max(0, data.Length - mNetworkProtocolHead.Length);

                // On failure this passes on the clear count chosen inside
                // GetProtocolLengthFromPacketData, normally headIndex.
                if (!GetProtocolLengthFromPacketData(data, headIndex, out int protocolLen, out int protocolDataLen, out int clearLength))
                    return clearLength;

                // The frame is not complete yet, so only the bytes before the header are dropped.
                if (data.Length < (headIndex + protocolLen)) return headIndex;

                // A wrong length value skips headIndex plus the data length. A frame that is only
                // too short keeps its header and waits for more bytes.
                if (!CheckProtocolLength(data, headIndex, out int endIndex, out bool isLenFieldError))
                {
                    if (isLenFieldError) return headIndex + mProtocolDataLength;
                    return headIndex;
                }

                // From here on, any failed check still returns endIndex, so a frame that was fully
                // received is consumed and never parsed again.
                if (!SetNetworkProtocolValues(data, headIndex)) return endIndex;
                // The CRC check compares field values that SetNetworkProtocolValues loaded just
                // before, so these two calls must stay in this order.
                if (!CheckProtocolCRC()) return headIndex + mProtocolDataLength;
                //데이터 검증 코드 추가 하나라도 이상이면 결과 도출 금지
                if (!GetFieldNames(out List<string> names)) return endIndex;
                if (!GetFieldTitles(out List<string> titles)) return endIndex;
                if (!GetFields(out List<object> values)) return endIndex;

                // The listener's answer does not change the result, because both outcomes consume
                // the frame.
                if (PacketReceived?.Invoke(mClientName, names, titles, values) == false) return endIndex;

                return endIndex;
            }
            catch (Exception err)
            {
                WriteLogError("OnClientAnalyzeStreamProtocolData", err.Message);
                // After an exception the whole read block is discarded, so the same bytes cannot
                // raise it again on the next call.
                return data.Length;
            }
        }

        private bool PacketProtocolParser()
        {
            // Each packet is analysed on its own and its result is ignored, so a rejected packet
            // does not stop the rest. The method returns true whenever Read gives a non-null
            // array.
            try
            {
                if (mPacketBuffer == null) return false;
                byte[][] packets = mPacketBuffer.Read(0, true);
                if (packets == null) return false;

                foreach (byte[] p in packets)
                {
                    OnClientAnalyzePacketProtocolData(p);
                }

                return true;
            }
            catch (Exception err)
            {
                WriteLogError("PacketProtocolParser", err.Message);
                return false;
            }
        }

        //레이저변위센서노드에서 사용할 경우 정확도 필요, 24.10.09 샘플링 전 사용 가능성 낮음 
        //송신자: PLC취합 프로그램팀 네트워크 구조체: Das>네트워크ProtocolParser>NetworkProtocol.xml
        //송수신체계: 일반 TCP 통신  
        private bool OnClientAnalyzePacketProtocolData(byte[] data)
        {
            // Stricter than the stream path: the header must sit at index 0, with no search for a
            // later frame start. Type and Reserved must match their defaults, and every failure
            // simply returns false. No CRC check is made here.
            try
            {
                if (data == null) return false;
                if (data.Length < 6) return false;

                if (!FindNetworkProtocolHeadIndex(data, out int headIndex)) return false;
                // A header found later in the packet means it does not start with a frame, so the
                // packet is rejected rather than trimmed.
                if (headIndex != 0) return false;
                if (!GetProtocolLengthFromPacketData(data, headIndex, out int protocolLen, out int protocolDataLen, out _)) return false;
                if (!CheckProtocolName(data, headIndex)) return false;
                if (!CheckProtocolLength(data, headIndex, out int endIndex, out _)) return false;

                //네트워크 프로토콜별 신호를 읽어들인다. => xml 연동의 핵심 코드  24.10.09
                if (!SetNetworkProtocolValues(data, headIndex)) return false;

                //데이터 검증  
                if (!GetFieldNames(out List<string> names)) return false;
                if (!GetFieldTitles(out List<string> titles)) return false;
                if (!GetFields(out List<object> values)) return false;

                if (PacketReceived?.Invoke(mClientName, names, titles, values) == false)
                    return false;

                return true;
            }
            catch (Exception err)
            {
                WriteLogError("OnClientAnalyzePacketProtocolData", err.Message);
                return false;
            }
        }

        //송신자: PLC취합 프로그램팀 네트워크 구조체: Das>네트워크ProtocolParser>NetworkProtocol.xml
        //송수신체계: 일반 TCP 통신  
        //데이터 파트 안에서, 특정 인터레이스가 시작되는 부위를 식별하여 남은 부분을 분석 (구간 나누기) 
        public bool FindNetworkProtocolHeadIndex(byte[] data, out int headIndex)
        {
            // Returns the first position where the cached header bytes match; headIndex is 0
            // whenever the result is false.
            headIndex = 0;

            try
            {
                if (mNetworkProtocolHead == null)
                {
                    // The header is loaded lazily from the field list the first time a search
                    // runs.
                    GetNetworkProtocolHeadByte();
                }
                if (mNetworkProtocolHead == null) return false;

                bool find = false;
                // Candidate start positions run from 0 up to data.Length minus the header length,
                // excluding that end value. Example: 10 bytes of data and a 4-byte header test
                // positions 0 through 5, and data no longer than the header returns false without
                // testing any position.
                for (int i = 0; i < (data.Length - mNetworkProtocolHead.Length); i++)
                {

                    // find is set again for each candidate and cleared on the first byte that
                    // differs, so after the loop it is true only if the loop stopped at a match.
                    find = true;
                    for (int j = 0; j < mNetworkProtocolHead.Length; j++)
                    {
                        if (data[i + j] != mNetworkProtocolHead[j])
                        {
                            find = false;
                            break;
                        }
                    }
                    if (find)
                    {
                        headIndex = i;
                        break;
                    }
                }
                return find;
            }
            catch (Exception err)
            {
                WriteLogError("FindNetworkProtocolHeadIndex", err.Message);
                return false;
            }
        }



        //송신자: PLC취합 프로그램팀 네트워크 구조체: Das>네트워크ProtocolParser>NetworkProtocol.xml
        //송수신체계: 일반 TCP 통신  
        private bool GetNetworkProtocolHeadByte()
        {
            // Fails when the list is empty or the first field is null, leaving the header null so
            // every search returns false.
            if (mNetworkProtocolFieldList.Count <= 0) return false;

            NetworkProtocolField field = mNetworkProtocolFieldList[0];     //PreString
            if (field == null) return false;
            if (!field.GetDefaultValueByte(out mNetworkProtocolHead)) return false;
            return true;
        }



        //송신자: PLC취합 프로그램팀 네트워크 구조체: Das>네트워크ProtocolParser>NetworkProtocol.xml
        //송수신체계: 일반 TCP 통신  
        //전체 길이를 구하려면 2byte 길이만 구하면 됨.. 꼬리부분부터 체크해 검증. 
        public bool GetProtocolLengthFromPacketData(byte[] data, int headIndex, out int protocolLen, out int protocolDataLen, out int clearLenght)
        {
            // Reads field 0 and the length field at headIndex, then returns the length value as
            // protocolDataLen and protocolLen as that value plus the byte sizes of those two
            // fields. Example: sizes 4 and 2 with a length value of 14 give 20. clearLenght starts
            // at headIndex, so by default only the bytes before the header are dropped.
            protocolLen = 0;
            protocolDataLen = 0;
            clearLenght = headIndex;
            try
            {
                if (mProtocolLength <= 0)
                {
                    // The cached lengths are computed from the field list the first time they are
                    // needed.
                    GetNetworkProtocolLength();
                }
                if (mProtocolLength <= 0) return false;

                if (mProtocolDataLength <= 0) return false;
                if (mNetworkProtocolFieldList.Count < 2) return false;




                // The data must extend at least one byte past the header and length field before
                // they are read.
                if (data.Length <= headIndex + mNetworkProtocolFieldList[0].FieldByteLen + mNetworkProtocolFieldList[1].FieldByteLen)
                    return false;

                NetworkProtocolField field1 = mNetworkProtocolFieldList[0];     //PreString
                if (!field1.SetValueByte(data, headIndex)) return false;
                NetworkProtocolField field2 = mNetworkProtocolFieldList[1];     //PaketLength
                if (!field2.SetValueByte(data, headIndex + field1.FieldByteLen)) return false;

                if (!field2.GetValueAsInt(out protocolDataLen)) return false;


                protocolLen = protocolDataLen + mNetworkProtocolFieldList[0].FieldByteLen + mNetworkProtocolFieldList[1].FieldByteLen;

                // The completeness test compares against headIndex plus protocolDataLen, not plus
                // protocolLen.
                if (data.Length < (headIndex + protocolDataLen))
                {
                    // When the data already holds more than a full frame but the length value asks
                    // for even more, 4 bytes past the header start are dropped so the next search
                    // starts after it. Example: headIndex 10 gives a clear count of 14.
                    if (data.Length > (headIndex + mProtocolLength))
                    {
                        clearLenght = headIndex + 4;
                    }

                    return false;
                }

                return true;
            }
            catch (Exception err)
            {
                WriteLogError("GetProtocolLengthFromPacketData", err.Message);
                return false;
            }

        }
        //송신자: PLC취합 프로그램팀 네트워크 구조체: Das>네트워크ProtocolParser>NetworkProtocol.xml
        //송수신체계: 일반 TCP 통신 
        public bool CheckProtocolLength(byte[] data, int headIndex, out int endIndex, out bool isLenFieldError)
        {
            // Frames have one fixed size: the length value must equal mProtocolDataLength exactly,
            // and endIndex becomes headIndex plus mProtocolLength. isLenFieldError marks a wrong
            // length value, as opposed to data that is still too short. Example: headIndex 5 and a
            // 24-byte frame need 29 bytes and give endIndex 29.
            endIndex = headIndex;
            isLenFieldError = false;
            try
            {
                if (mProtocolLength <= 0)
                {
                    GetNetworkProtocolLength();
                }
                if (mProtocolLength <= 0) return false;

                if (mProtocolDataLength <= 0) return false;
                if (mNetworkProtocolFieldList.Count < 2) return false;

                NetworkProtocolField field1 = mNetworkProtocolFieldList[0];     //PreString
                if (!field1.SetValueByte(data, headIndex)) return false;
                NetworkProtocolField field2 = mNetworkProtocolFieldList[1];     //PaketLength
                if (!field2.SetValueByte(data, headIndex + field1.FieldByteLen)) return false;

                if (!field2.GetValueAsInt(out int packetLen)) return false;
                // A mismatch means these bytes cannot be a frame of this layout, so the caller
                // skips ahead instead of waiting.
                if (packetLen != mProtocolDataLength)
                {
                    isLenFieldError = true;
                    return false;
                }
                if (data.Length < (mProtocolLength + headIndex)) return false;

                endIndex = headIndex + mProtocolLength;
                return true;
            }
            catch (Exception err)
            {
                WriteLogError("CheckProtocolLength", err.Message);
                return false;
            }

        }


        //송신자: PLC취합 프로그램팀 네트워크 구조체: Das>네트워크ProtocolParser>NetworkProtocol.xml
        //송수신체계: 일반 TCP 통신 
        // 검증대상 PreString+Protocol Length +Type+PaketLength +CheckSum
        private bool GetNetworkProtocolLength()
        {
            // Sums FieldByteLen over all fields, then subtracts the first three sizes to get the
            // expected length value. Example: sizes 4, 2, 4, 2, 8 and 4 give a total of 24 and a
            // data length of 24 − 4 − 2 − 4 = 14.
            try
            {
                if (mNetworkProtocolFieldList.Count < 2) return false;
                //패킷 길이  고정길이 + 가변길이
                mProtocolLength = 0;
                foreach (NetworkProtocolField field in mNetworkProtocolFieldList)
                {
                    mProtocolLength += field.FieldByteLen;
                }

                mProtocolDataLength = mProtocolLength - mNetworkProtocolFieldList[0].FieldByteLen - mNetworkProtocolFieldList[1].FieldByteLen - mNetworkProtocolFieldList[2].FieldByteLen;

                return true;
            }
            catch (Exception err)
            {
                WriteLogError("GetNetworkProtocolLength", err.Message);
                return false;
            }

        }
        //송신자: PLC취합 프로그램팀 네트워크 구조체: Das>네트워크ProtocolParser>NetworkProtocol.xml
        //송수신체계: 일반 TCP 통신 
        public bool CheckProtocolName(byte[] data, int headIndex)
        {
            // Loads the first four fields in order and compares the third and fourth with their
            // configured defaults. The unboxing casts need those values to be boxed uint and
            // ushort; any other type throws, and the exception is caught and returned as false.
            try
            {
                NetworkProtocolField field1 = mNetworkProtocolFieldList[0];     //PreString
                if (!field1.SetValueByte(data, headIndex)) return false;
                NetworkProtocolField field2 = mNetworkProtocolFieldList[1];     //PaketLength
                if (!field2.SetValueByte(data, headIndex + field1.FieldByteLen)) return false;
                NetworkProtocolField field3 = mNetworkProtocolFieldList[2];     //Type
                if (!field3.SetValueByte(data, headIndex + field1.FieldByteLen + field2.FieldByteLen)) return false;
                NetworkProtocolField field4 = mNetworkProtocolFieldList[3];     //Reserved
                if (!field4.SetValueByte(data, headIndex + field1.FieldByteLen + field2.FieldByteLen + field3.FieldByteLen)) return false;

                uint type1 = (uint)field3.DefaultValue;
                ushort reserv1 = (ushort)field4.DefaultValue;
                uint type2 = (uint)field3.Value;
                ushort reserve2 = (ushort)field4.Value;

                if (type1 != type2) return false;
                if (reserv1 != reserve2) return false;

                return true;
            }
            catch (Exception err)
            {
                WriteLogError("CheckProtocolName", err.Message);
                return false;
            }

        }

        //송신자: PLC취합 프로그램팀 네트워크 구조체: Das>네트워크ProtocolParser>NetworkProtocol.xml
        //송수신체계: 일반 TCP 통신 
        //패킷을 사용 목적에 맞게 정의해서 바이트단위 순서에 맞춰 나열함 24.10.09
        public bool SetNetworkProtocolValues(byte[] data, int headIndex)
        {
            // Loads each field from consecutive offsets that start at headIndex, and ignores what
            // each SetValueByte call returns. The values stay in the shared field objects, where
            // CheckProtocolCRC and OnPacket later read them.
            try
            {
                int dataIndex = headIndex;
                foreach (NetworkProtocolField field in mNetworkProtocolFieldList)
                {
                    field.SetValueByte(data, dataIndex);
                    dataIndex += field.FieldByteLen;
                }

                return true;
            }
            catch (Exception err)
            {
                WriteLogError("SetNetworkProtocolValues", err.Message);
                return false;
            }
        }



        //송신자: PLC취합 프로그램팀 네트워크 구조체: Das>네트워크ProtocolParser>NetworkProtocol.xml
        //송수신체계: 일반 TCP 통신 
        //데이터 검증 
        public bool CheckProtocolCRC()
        {
            // Joins the value bytes of the fields from index 3 through the second-to-last field
            // and computes a checksum over them with CRC.GetCRC32; the last field holds the
            // received CRC.
            try
            {
                MemoryStream mem = new MemoryStream();
                for (int fieldIndex = 3; fieldIndex < mNetworkProtocolFieldList.Count - 1; fieldIndex++)
                {
                    if (!mNetworkProtocolFieldList[fieldIndex].GetValueByte(out byte[] value)) return false;
                    if (value == null) return false;
                    mem.Write(value, 0, value.Length);
                }

                byte[] data = mem.ToArray();
                uint calcCRC = CRC.GetCRC32(data, 0, (uint)data.Length);

                // On little-endian hosts the received value is byte-reversed before the
                // comparison. Example: 0x11223344 becomes 0x44332211.
                uint pktCRC = (uint)mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value;
                byte[] bytes = BitConverter.GetBytes(pktCRC);
                if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
                pktCRC = BitConverter.ToUInt32(bytes, 0);

                if (calcCRC != pktCRC) return false;

                return true;
            }
            catch (Exception err)
            {
                WriteLogError("CheckProtocolCRC", err.Message);
                return false;
            }
        }

        //송신자: PLC취합 프로그램팀 네트워크 구조체: Das>네트워크ProtocolParser>NetworkProtocol.xml
        //송수신체계: 일반 TCP 통신  
        public bool GetProtocolCRC(out uint crc32)
        {
            // Covers the same field range as CheckProtocolCRC but returns the value without
            // reversing it; OnPacket does the reversal.
            crc32 = 0;
            try
            {
                MemoryStream mem = new MemoryStream();
                for (int fieldIndex = 3; fieldIndex < mNetworkProtocolFieldList.Count - 1; fieldIndex++)
                {
                    if (!mNetworkProtocolFieldList[fieldIndex].GetValueByte(out byte[] value)) return false;
                    if (value == null) return false;
                    mem.Write(value, 0, value.Length);
                }

                byte[] data = mem.ToArray();
                crc32 = CRC.GetCRC32(data, 0, (uint)data.Length);
                return true;
            }
            catch (Exception err)
            {
                WriteLogError("GetProtocolCRC", err.Message);
                return false;
            }
        }




        //송신자: PLC취합 프로그램팀 네트워크 구조체: Das>네트워크ProtocolParser>NetworkProtocol.xml
        //송수신체계: 일반 TCP 통신  
        public bool OnPacket(List<string> names, List<string> titles, List<object> values, out byte[] buffer)
        {
            // Builds a frame of exactly mProtocolLength bytes from the given names and values;
            // titles are not read.
            buffer = null;
            if (mProtocolLength <= 0)
            {
                GetNetworkProtocolLength();
            }
            if (mProtocolLength <= 0) return false;
            if (mProtocolDataLength <= 0) return false;

            // The buffer size comes from the configured field sizes, so a field whose value bytes
            // run past it makes Array.Copy throw.
            buffer = new byte[mProtocolLength];

            //모두 기본값으로  변경
            for (int fieldIndex = 0; fieldIndex < mNetworkProtocolFieldList.Count; fieldIndex++)
            {
                // Resetting first means fields not named in the input send their defaults, not
                // values left over from the last parsed frame.
                mNetworkProtocolFieldList[fieldIndex].SetValueDefault();
            }
            //초기화
            int minValues = Math.Min(names.Count, values.Count);
            // Each name sets the first field with that name. Names with no matching field are
            // ignored, and extra names or values past the shorter list are dropped.
            for (int fieldIndex = 0; fieldIndex < minValues; fieldIndex++)
            {
                //필드 값 대입
                for (int protocolFieldIndex = 0; protocolFieldIndex < mNetworkProtocolFieldList.Count; protocolFieldIndex++)
                {
                    if (mNetworkProtocolFieldList[protocolFieldIndex].Name == names[fieldIndex])
                    {
                        mNetworkProtocolFieldList[protocolFieldIndex].Value = values[fieldIndex];
                        break;
                    }
                }
            }
            //CRC 계산해서 대입
            if (!GetProtocolCRC(out uint crc32)) return false;
            // The reversal matches CheckProtocolCRC, so a frame built here passes that check when
            // it is received.
            byte[] crcBytes = BitConverter.GetBytes(crc32);
            if (BitConverter.IsLittleEndian) Array.Reverse(crcBytes);
            mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value = BitConverter.ToUInt32(crcBytes, 0);

            //버퍼로 변경
            byte[] fieldBuffer = null;
            int fieldCountMax = mNetworkProtocolFieldList.Count;
            int bulterIndex = 0;
            // Fields are copied back to back in list order, which is the same order
            // SetNetworkProtocolValues reads them.
            for (int fieldIndex = 0; fieldIndex < fieldCountMax; fieldIndex++)
            {
                NetworkProtocolField field = mNetworkProtocolFieldList[fieldIndex];
                if (field == null) return false;
                if (!field.GetValueByte(out fieldBuffer)) return false;
                if (fieldBuffer == null) return false;

                Array.Copy(fieldBuffer, 0, buffer, bulterIndex, fieldBuffer.Length);
                bulterIndex += fieldBuffer.Length;
            }

            return true;

        }




        /// <summary>
        /// Linear search that returns the first field with that exact name, or null.
        /// </summary>
        private NetworkProtocolField GetNetworkProtocolFieldByName(string name)
        {
            foreach (NetworkProtocolField field in mNetworkProtocolFieldList)
            {
                if (field.Name == name) return field;
            }
            return null;
        }



        //송신자: PLC취합 프로그램팀 네트워크 구조체: Das>네트워크ProtocolParser>NetworkProtocol.xml
        //송수신체계: 일반 TCP 통신  
        //로그기록 
        private void WriteLogError(string functionName, string infor)
        {
            // Writes an ERR entry prefixed with the class and method name.
            if (mLogManager != null)
            {
                mLogManager.WriteLog(LOGTYPE.ERR, "[NetworkProtocolParserHLP_M3612][" + functionName + "]" + infor);
            }
        }

        /// <summary>
        /// Same as WriteLogError, but the caller picks the log type.
        /// </summary>
        private void WriteLog(LOGTYPE logType, string functionName, string infor)
        {
            if (mLogManager != null)
            {
                mLogManager.WriteLog(logType, "[NetworkProtocolParserHLP_M3612][" + functionName + "]" + infor);
            }
        }
    }
}
