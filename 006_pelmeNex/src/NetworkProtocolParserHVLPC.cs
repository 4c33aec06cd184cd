/*
 * Parses and builds frames whose layout comes from mNetworkProtocolFieldList, where one string
 * field can vary in length. The receive paths follow the same chain of checks as the fixed-size
 * parser, but the frame size is taken from each frame's length field. CheckProtocolLength stores
 * that value and derives the total length and the string field's byte count from it, and
 * SetNetworkProtocolValues uses that count. CheckProtocolLength must therefore run on a frame
 * before SetNetworkProtocolValues. The CRC covers the fields from index 2 through the
 * second-to-last and is compared without any byte reversal. OnPacket works out the frame size from
 * the variable value, then fills in the length field and the CRC.
 */
using zenmeNo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace pelmeNex
{
    /// <summary>
    /// Per-frame lengths are kept in instance fields, so one frame must be parsed completely before
    /// the next one starts.
    /// </summary>
    public class NetworkProtocolParserHVLPC : NetworkProtocolParser
    {
        /// <summary>
        /// Total byte count of the most recently checked frame: its length value plus 6.
        /// </summary>
        private int mProtocolLength = 0;
        /// <summary>
        /// The length value read from the most recently checked frame.
        /// </summary>
        private int mProtocolDataLength = 0;
        /// <summary>
        /// Bytes given to the string field: mProtocolLength minus the summed FieldByteLen of all
        /// fields. Example: a total of 26 and field sizes summing to 18 give 8.
        /// </summary>
        private int mProtocolVarLength = 0;
        /// <summary>
        /// Cached default bytes of the first field, used to find where a frame starts.
        /// </summary>
        private byte[] mNetworkProtocolHead;

        /// <summary>
        /// Assigns mLogManager for the local logging helpers, which do nothing when it is null.
        /// </summary>
        public NetworkProtocolParserHVLPC(string clientName, NetworkProtocolLog logManager) : base(clientName, logManager)
        {
            mLogManager = logManager;
        }

        /// <summary>
        /// IsStreamProtocol selects incremental stream parsing or whole-packet parsing.
        /// </summary>
        public override bool OnParse() {
            return IsStreamProtocol() ? StreamProtocolParser() : PacketProtocolParser(); //각각 다른 통신모듈로 실행될 수 있도록 if문으로 조건 달음  24.08.07 변경 

        }

        //송신자: 바코드리더 핸디 네트워크 구조체 : Das>Classes>NetworkProtoc.xml 
        //송수신체계: 일반 TCP 통신  
        //핸디바코드리더 파서  
        private bool StreamProtocolParser()
        {
            // Unlike the fixed-size parser, a zero count still returns true. A positive count
            // clears that many leading bytes, and a negative one empties the buffer.
            try
            {
                if (mStreamBuffer == null) return false;
                byte[] reads = mStreamBuffer.ReadTry(0);
                if (reads == null) return false;
                int clearLength = OnClientAnalyzeStreamProtocolData(reads);
                if (clearLength > 0)
                {
                    mStreamBuffer.Clear(clearLength);
                }
                else if (clearLength < 0)
                {
                    // Called with no argument, Clear empties the whole stream buffer.
                    mStreamBuffer.Clear();
                }

                return true;
            }
            catch (Exception err)
            {
                WriteLogError("StreamProtocolParser", err.Message);
                return false;
            }
        }

        //송신자: 바코드리더 핸디 네트워크 구조체 : Das>Classes>NetworkProtoc.xml 
        //송수신체계: 일반 TCP 통신  
        private int OnClientAnalyzeStreamProtocolData(byte[] data)
        {
            // Every return is a count of leading bytes to drop. headIndex keeps a possible frame
            // for a retry once more bytes arrive, while endIndex and headIndex plus protocolLen
            // skip past a frame.
            try
            {
                //find head index
                if (!FindNetworkProtocolHeadIndex(data, out int headIndex)) return Math.Max(0, data.Length - mNetworkProtocolHead.Length);

                // The length field is not readable yet, or the frame is incomplete, so only the
                // bytes before the header are dropped.
                if (!GetProtocolLengthFromPacketData(data, headIndex, out int protocolLen, out int protocolDataLen)) return headIndex;
                
                // A wrong Type or Reserved value skips the whole span that the length field gives.
                if (!CheckProtocolName(data, headIndex)) return headIndex + protocolLen;

                // A failed length check keeps the header, since it fails only when bytes are
                // missing or the fields cannot be read.
                if (!CheckProtocolLength(data, headIndex, out int endIndex, out bool isLenFieldError))
                {
                    if (isLenFieldError) return headIndex + mProtocolDataLength;
                    return headIndex;
                }

                if (!SetNetworkProtocolValues(data, headIndex)) return endIndex;

                // A CRC mismatch consumes the frame, so the same bytes are not checked again.
                if (!CheckProtocolCRC()) return endIndex;

                if (!GetFieldNames(out List<string> names)) return endIndex;
                if (!GetFieldTitles(out List<string> titles)) return endIndex;
                if (!GetFields(out List<object> values)) return endIndex;

                // The frame is consumed whatever the listener returns.
                if (PacketReceived?.Invoke(mClientName, names, titles, values) == false) return endIndex;


                return endIndex;
            }
            catch (Exception err)
            {
                WriteLogError("OnClientAnalyzeStreamProtocolData", err.Message);
                // After an exception one byte is dropped, so the next call starts one byte later
                // instead of repeating the same failure forever.
                return 1;
            }
        }

        //송신자: 바코드리더 핸디 네트워크 구조체 : Das>Classes>NetworkProtoc.xml 
        //송수신체계: 일반 TCP 통신  
        private bool PacketProtocolParser()
        {
            // Every packet is analysed on its own and its result is ignored, so one bad packet
            // does not block the others.
            try
            {
                if (mPacketBuffer == null) return false;
                byte[][] packets = mPacketBuffer.Read(0,true);
                if (packets == null) return false;

                foreach (byte[] p in packets)
                {
                    OnClientAnalyzePacketProtocolData(p);
                }

                return true;
            }
            catch (Exception err)
            {
                WriteLogError("PacketProtocolParser ", err.Message);
                return false;
            }
        }

        //송신자: 바코드리더 핸디 네트워크 구조체 : Das>Classes>NetworkProtoc.xml 
        //송수신체계: 일반 TCP 통신  
        private bool OnClientAnalyzePacketProtocolData(byte[] data)
        {
            // The header must be at index 0, and any failed check rejects the whole packet. Unlike
            // the fixed-size parser, this path also verifies the CRC.
            try
            {

                if (data == null) return false;
                if (data.Length < 6) return false;

                if (!FindNetworkProtocolHeadIndex(data, out int headIndex)) return false;
                if (headIndex != 0) return false;
                if (!GetProtocolLengthFromPacketData(data, headIndex, out int protocolLen, out int protocolDataLen)) return false;
                if (!CheckProtocolName(data, headIndex)) return false;
                // This call must come before SetNetworkProtocolValues because it sets
                // mProtocolVarLength for this packet.
                if (!CheckProtocolLength(data, headIndex, out _, out _)) return false;

                if (!SetNetworkProtocolValues(data, headIndex)) return false;
                if (!CheckProtocolCRC()) return false;

                if (!GetFieldNames(out List<string> names)) return false;
                if (!GetFieldTitles(out List<string> titles)) return false;
                if (!GetFields(out List<object> values)) return false;

                if (PacketReceived?.Invoke(mClientName, names, titles, values) == false)
                    return false;

                return true;
            }
            catch (Exception err)
            {
                WriteLogError("OnClientAnalyzePacketProtocolData ", err.Message);
                return false;
            }
        }


        //송신자: 바코드리더 핸디 네트워크 구조체 : Das>Classes>NetworkProtoc.xml 
        //송수신체계: 일반 TCP 통신  
        //데이터 파트 안에서, 특정 인터레이스가 시작되는 부위를 식별하여 남은 부분을 분석 (구간 나누기)
        public bool FindNetworkProtocolHeadIndex(byte[] data, out int headIndex)
        {
            // Returns the first position where the header matches; headIndex is 0 whenever the
            // result is false.
            headIndex = 0;
            try
            {
                if (mNetworkProtocolHead == null)
                {
                    GetNetworkProtocolHeadByte();
                }
                if (mNetworkProtocolHead == null) return false;

                bool find = false;
                // Start positions run from 0 up to data.Length minus the header length, excluding
                // that end value; when the data is no longer than the header, nothing is tested
                // and the result is false.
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
                WriteLogError("FindNetworkProtocolHeadIndex ", err.Message);
                return false;
            }
        }

        //송신자: 바코드리더 핸디 네트워크 구조체 : Das>Classes>NetworkProtoc.xml 
        //송수신체계: 일반 TCP 통신  
        private bool GetNetworkProtocolHeadByte()
        {
            // The header is the first field's default bytes; if the list is empty or that field is
            // null, the header stays null and searches fail.
            if (mNetworkProtocolFieldList.Count <= 0) return false;

            NetworkProtocolField field = mNetworkProtocolFieldList[0];     //PreString
            if (field == null) return false;
            if (!field.GetDefaultValueByte(out mNetworkProtocolHead)) return false;
            return true;
        }

        
        //송신자: 바코드리더 핸디 네트워크 구조체 : Das>Classes>NetworkProtoc.xml 
        //송수신체계: 일반 TCP 통신  
        //전체 길이를 구하려면 2byte 길이만 구하면 됨.. 꼬리부분부터 체크해 검증.      
        public bool GetProtocolLengthFromPacketData(byte[] data, int headIndex, out int protocolLen, out int protocolDataLen)
        {
            // Unlike the fixed-size parser, no cached length is needed, because everything comes
            // from the frame's own length field. Example: field sizes 4 and 2 with a length value
            // of 20 give protocolLen 26.
            protocolLen = 0;
            protocolDataLen = 0;
            try
            {
                if (mNetworkProtocolFieldList.Count < 2) return false; //네트워크 프로토콜 파일의 필드가 2개 미만이면 false 


                // There must be at least one byte after the header and length field before they
                // are parsed.
                if (data.Length <= headIndex + mNetworkProtocolFieldList[0].FieldByteLen + mNetworkProtocolFieldList[1].FieldByteLen)
                    return false;

                NetworkProtocolField field1 = mNetworkProtocolFieldList[0];     //PreString
                if (!field1.SetValueByte(data, headIndex)) return false;
                NetworkProtocolField field2 = mNetworkProtocolFieldList[1];     //PaketLength
                if (!field2.SetValueByte(data, headIndex + field1.FieldByteLen)) return false;



                if (!field2.GetValueAsInt(out protocolDataLen)) return false;

                //전체 패킷 길이는 header + (protocolLen) + tail
                protocolLen = protocolDataLen + mNetworkProtocolFieldList[0].FieldByteLen + mNetworkProtocolFieldList[1].FieldByteLen ;

                // Completeness is checked against headIndex plus the length value only.
                if (data.Length < (headIndex + protocolDataLen)) return false;

                return true;
            }
            catch (Exception err)
            {
                WriteLogError("GetProtocolLengthFromPacketData ", err.Message);
                return false;
            }
        }

        //송신자: 바코드리더 핸디 네트워크 구조체 : Das>Classes>NetworkProtoc.xml 
        //송수신체계: 일반 TCP 통신 
        public bool CheckProtocolLength(byte[] data, int headIndex, out int endIndex, out bool isLenFieldError)
        {
            // Needs headIndex + packetLen + 6 bytes. It then stores packetLen, the total length
            // and the variable byte count for the rest of this frame's parsing. Example: packetLen
            // 20 and headIndex 3 need 29 bytes and give mProtocolLength 26 and endIndex 29.
            endIndex = headIndex;
            isLenFieldError = false;
            try
            {
                if (mNetworkProtocolFieldList.Count < 2) return false;

                NetworkProtocolField field1 = mNetworkProtocolFieldList[0];     //PreString
                if (!field1.SetValueByte(data, headIndex)) return false;
                NetworkProtocolField field2 = mNetworkProtocolFieldList[1];     //PaketLength
                if (!field2.SetValueByte(data, headIndex + field1.FieldByteLen)) return false;

                if (!field2.GetValueAsInt(out int packetLen)) return false;


                // With too few bytes, the return happens before any stored length is changed, so
                // values from the previous frame stay in place.
                if (data.Length < (packetLen + 6 + headIndex)) return false;


                // These instance values are overwritten for every frame checked, and
                // SetNetworkProtocolValues reads them afterwards.
                mProtocolDataLength = packetLen;


                mProtocolLength = packetLen + 6;   //win(==6), lnx(==6)

                //길이 체크  24.08.07 변경 
                int fieldLenSum = 0;
                foreach (NetworkProtocolField field in mNetworkProtocolFieldList)  //SYN + PKtLen을 제외하고 나머지 바이트 길이를 계산
                {
                    fieldLenSum += field.FieldByteLen;  //가변 필드에 문자열 형태로 들어가면 배열형태로 변함. 이때 10바이트 들어간 string[] 이면 10바이트를 찍음 (size = 10)  24.09.05 확인 
                }

                //가변필드의 byte수    24.08.07 변경 
                mProtocolVarLength = mProtocolLength - fieldLenSum;

                // endIndex is the same total as mProtocolLength, offset by where the header was
                // found.
                endIndex = headIndex + packetLen + 6;  //win(6), lnx(6) 
                return true;
            }
            catch (Exception err)
            {
                WriteLogError("CheckProtocolLength ", err.Message);
                return false;
            }
        }

        //송신자: 바코드리더 핸디 네트워크 구조체 : Das>Classes>NetworkProtoc.xml 
        //송수신체계: 일반 TCP 통신  
        // 각 프로토콜마다 naem하고 type 이름을 다르게 줌으로서 구분가능... 
        public bool CheckProtocolName(byte[] data, int headIndex)
        {
            // Reads the first four fields in order and requires Type and Reserved to equal their
            // defaults. The unboxing casts need boxed uint and ushort values, or they throw and
            // the method returns false.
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
                WriteLogError("CheckProtocolName ", err.Message);
                return false;
            }
        }

        //송신자: 바코드리더 핸디 네트워크 구조체 : Das>Classes>NetworkProtoc.xml 
        //송수신체계: 일반 TCP 통신  
        //패킷을 사용 목적에 맞게 정의해서 바이트단위 순서에 맞춰 나열함 24.10.09
        //프로토콜에서 문자열 필드를 찾으면, 가변길이 문자열로 프로토콜 구성 
        public bool SetNetworkProtocolValues(byte[] data, int headIndex)
        {
            // String-typed fields take mProtocolVarLength bytes, and all other fields take
            // FieldByteLen. A negative variable length makes the array allocation throw, which is
            // caught and returned as false.
            try
            {
                int dataIndex = headIndex;
                foreach (NetworkProtocolField field in mNetworkProtocolFieldList)
                {
                    // Each string-typed field takes the same variable byte count.
                    if (field.FieldType == typeof(string))
                    {
                        byte[] vardata = new byte[mProtocolVarLength];
                        Array.Copy(data, dataIndex, vardata, 0, mProtocolVarLength);
                        field.SetStringValueByte(vardata, 0);
                        dataIndex += mProtocolVarLength;
                    }
                    else
                    {
                        field.SetValueByte(data, dataIndex);
                        dataIndex += field.FieldByteLen;
                    }
                }
                return true;
            }
            catch (Exception err)
            {
                WriteLogError("SetNetworkProtocolValues ", err.Message);
                return false;
            }
        }



        //송신자: 바코드리더 핸디 네트워크 구조체 : Das>Classes>NetworkProtoc.xml 
        //송수신체계: 일반 TCP 통신  
        public bool CheckProtocolCRC()
        {
            // The checksum covers the value bytes of the fields from index 2 through the
            // second-to-last field and is compared directly with the last field's value.
            try
            {
                MemoryStream mem = new MemoryStream();
                for (int fieldIndex = 2; fieldIndex < mNetworkProtocolFieldList.Count - 1; fieldIndex++)
                {
                    if (!mNetworkProtocolFieldList[fieldIndex].GetValueByte(out byte[] value)) return false;
                    if (value == null) return false;
                    mem.Write(value, 0, value.Length);
                }

                byte[] data = mem.ToArray();
                uint calcCRC = CRC.GetCRC32(data, 0, (uint)data.Length);

                // The unboxing cast needs the last field's value to be a boxed uint; otherwise it
                // throws and false is returned.
                uint pktCRC = (uint)mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value;

                if (calcCRC != pktCRC) return false;

                return true;
            }
            catch (Exception err)
            {
                WriteLogError("CheckProtocolCRC ", err.Message);
                return false;
            }
        }

        //송신자: 바코드리더 핸디 네트워크 구조체 : Das>Classes>NetworkProtoc.xml 
        //송수신체계: 일반 TCP 통신  
        public bool GetProtocolCRC(out uint crc32)
        {
            // Covers the same field range as CheckProtocolCRC, so a CRC written by OnPacket passes
            // that check unchanged.
            crc32 = 0;
            try
            {
                MemoryStream mem = new MemoryStream();
                for (int fieldIndex = 2; fieldIndex < mNetworkProtocolFieldList.Count - 1; fieldIndex++)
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
                WriteLogError("GetProtocolCRC ", err.Message);
                return false;
            }
        }

        //송신자: 바코드리더 핸디 네트워크 구조체 : Das>Classes>NetworkProtoc.xml 
        //송수신체계: 일반 TCP 통신  
        public bool OnPacket(List<string> names, List<string> titles, List<object> values, out byte[] buffer)
        {
            // Builds a frame sized by the fixed field sizes plus the length of the variable value,
            // which must appear among the named inputs.
            buffer = null;
            try
            {
                // Names, titles and values must be parallel lists of the same length.
                if (names.Count != titles.Count || names.Count != values.Count) return false;

                //가변 필드 알아내기
                string varFieldName = "";
                foreach (NetworkProtocolField field in mNetworkProtocolFieldList)
                {
                    // The first field of type string or byte[] is treated as the variable field;
                    // with none, no frame is built.
                    if (field.FieldType == typeof(string) || field.FieldType == typeof(byte[]))
                    {
                        varFieldName = field.Name;
                        break;
                    }
                }
                if (varFieldName == "") return false;


                //입력 변수에서 가변 필드가 몇개 인지 알아내기
                int vFieldIndex = -1;
                // If the variable field's name is missing from the input, vFieldIndex stays −1 and
                // values[−1] throws, which is caught and returned as false.
                for (int fieldIndex = 0; fieldIndex < names.Count; fieldIndex++)
                {
                    if (names[fieldIndex] == varFieldName)
                    {
                        vFieldIndex = fieldIndex;
                        break;
                    }
                }

                object varFieldvalue = values[vFieldIndex];
                int varLength = 0;
                // A string counts its characters and a byte[] counts its bytes; any other value
                // type rejects the request.
                if (varFieldvalue.GetType() == typeof(string))
                {
                    varLength = (varFieldvalue as string).Length;
                }
                else if (varFieldvalue.GetType() == typeof(byte[]))
                {
                    varLength = (varFieldvalue as byte[]).Length;
                }
                else
                {
                    return false;
                }
                //packet 전체 길이 계산
                int fixedFieldLen = 0;
                // packetLength is the summed configured sizes plus varLength. Example: sizes
                // summing to 22 and a 8-character value give 30.
                foreach (NetworkProtocolField field in mNetworkProtocolFieldList)
                {
                    fixedFieldLen += field.FieldByteLen;
                }
                int packetLength = fixedFieldLen + varLength;
                if (packetLength <= 0) return false;
                //패킷 변수 생성
                buffer = new byte[packetLength];


                
                //모두 기본값으로  변경
                for (int fieldIndex = 0; fieldIndex < mNetworkProtocolFieldList.Count; fieldIndex++)
                {
                    // Resetting first keeps values from earlier frames out of fields the caller
                    // did not name.
                    mNetworkProtocolFieldList[fieldIndex].SetValueDefault();
                }
                //초기화
                int minValues = Math.Min(names.Count, values.Count);
                // Each input name sets the first field with that name, and unmatched names are
                // ignored.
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




                //packetLength 대입하기  
                int pktLen = packetLength - mNetworkProtocolFieldList[0].FieldByteLen - mNetworkProtocolFieldList[1].FieldByteLen;  //패킷 전체 길이 - syn - packetlen byte 길이 를 뺀 만큼 있으면 된다. 
                // The length value is the frame size minus the first two field sizes. Example: a
                // 30-byte frame with sizes 4 and 2 gets 24.
                mNetworkProtocolFieldList[1].ValueStr = pktLen.ToString();
                //CRC 계산해서 대입


                if (!GetProtocolCRC(out uint crc32)) return false;
                // Stored without byte reversal, matching this class's CheckProtocolCRC.
                mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value = crc32;



                //버퍼로 변경
                byte[] fieldBuffer = null;
                int fieldCountMax = mNetworkProtocolFieldList.Count;
                int bulterIndex = 0;
                // Fields are copied back to back in list order, the same order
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
            catch (Exception err)
            {
                WriteLogError("OnPacket ", err.Message);
                return false;
            }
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


        //송신자: 바코드리더 핸디 네트워크 구조체 : Das>Classes>NetworkProtoc.xml 
        //송수신체계: 일반 TCP 통신  
        //로그기록 
        private void WriteLogError(string functionName, string infor)
        {
            // Writes an ERR entry prefixed with the class and method name.
            if (mLogManager != null)
            {
                mLogManager.WriteLog(LOGTYPE.ERR, "[NetworkProtocolParserHVLPC][" + functionName+"]" +infor);
            }
        }

        /// <summary>
        /// Same as WriteLogError, but the caller picks the log type.
        /// </summary>
        private void WriteLog(LOGTYPE logType, string functionName, string infor)
        {
            if (mLogManager != null)
            {
                mLogManager.WriteLog(logType, "[NetworkProtocolParserHVLPC][" + functionName+"]"+infor);
            }
        }

    }
}
