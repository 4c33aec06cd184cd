/*
 * Turns raw bytes into fixed-length channel-data frames and serializes outgoing frames in the same
 * layout, all driven by the inherited ordered field list. The expected layout is a head field, a
 * length field and two identifier fields, then the channel data, with a checksum field named
 * CRC32, BECRC32 or SUM at the end. In stream mode OnParse peeks at the buffered bytes, finds the
 * head, checks the length, checksum and following head, then raises PacketReceived and tells the
 * buffer how many bytes to drop. In packet mode each queued packet must start with the head and
 * pass CheckProtocolName. Each parse or build overwrites the values in the shared field list, and
 * the head bytes and frame lengths are cached the first time they are needed.
 */
using zenmeNo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace pelmeNex
{
    /// <summary>
    /// Parses and builds frames whose size depends on the channel count and sample width given to
    /// the constructor.
    /// </summary>
    public class NetworkProtocolParserHLP_ChData : NetworkProtocolParser
    {
        /// <summary>
        /// Total frame size in bytes, which is the expected length-field value plus the head and
        /// length field sizes. It is 0 until GetNetworkProtocolLength succeeds.
        /// </summary>
        private int mProtocolLength;
        /// <summary>
        /// Value the length field must carry for a frame to be accepted. It covers the channel
        /// samples plus the checksum and head field sizes.
        /// </summary>
        private int mProtocolDataLength;
        /// <summary>
        /// Number of channels per frame. A value of zero or less keeps both lengths at 0, so every
        /// parse and build fails.
        /// </summary>
        private int mChNum;
        /// <summary>
        /// When true each channel sample takes 2 bytes, otherwise 4.
        /// </summary>
        private bool mIsADcountData;
        /// <summary>
        /// When true the stream parser skips the check that the next frame's head follows straight
        /// after a frame.
        /// </summary>
        private bool mIsCanFd;
        /// <summary>
        /// Head bytes, taken from the first field's default value on the first head search and
        /// reused after that.
        /// </summary>
        private byte[] mNetworkProtocolHead;

        /// <summary>
        /// Nothing is computed here. The frame lengths and head bytes are worked out on first use,
        /// so the field list may still be filled in after construction.
        /// </summary>
        public NetworkProtocolParserHLP_ChData(string clientName, NetworkProtocolLog logManager, int ChNum, bool IsADcountData, bool isCanFd = false)
            : base(clientName, logManager)
        {
            mChNum = ChNum;
            mIsADcountData = IsADcountData;
            mLogManager = logManager;
            mIsCanFd = isCanFd;
        }

        /// <summary>
        /// Picks stream or packet parsing from the inherited mode flag.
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
        /// Runs one pass over the stream buffer. True means some bytes were consumed and another
        /// pass may find more frames. False means there was no buffer or data, or the analysis
        /// asked to keep everything until more bytes arrive.
        /// </summary>
        private bool StreamProtocolParser()
        {
            try
            {
                if (mStreamBuffer == null) return false;

                // Reads the buffered bytes without removing them. Only the count returned by the
                // analysis is cleared afterwards.
                byte[] data = mStreamBuffer.ReadTry(0);
                if (data == null) return false;

                // The result is a byte count measured from the start of the buffer. It can drop
                // junk before a head, a bad frame, or a frame that was fully handled.
                int nClearLength = OnClientAnalyzeStreamProtocolData(data);
                if (nClearLength > 0)
                {
                    mStreamBuffer.Clear(nClearLength);
                }
                else if (nClearLength <= 0)
                {
                    // A count of 0 happens when the head sits at index 0 but the frame is still
                    // incomplete. Nothing is cleared, and the parser waits for more bytes.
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
        /// File sequence number shared by both dump helpers, so their file numbers interleave. Each
        /// call creates Log_N.txt with the next N.
        /// </summary>
        static int count = 0;
        const string TestLogDir = "PackLogs"; // 로그 파일을 저장할 폴더
        const string TestLogDirData = "PackLogsData"; // 로그 파일을 저장할 폴더
        /// <summary>
        /// Writes bytes to a new file in PackLogs as two-digit uppercase hex, one per line,
        /// starting at startIndex and stopping after at most 100 bytes. Any exception, including a
        /// bad index, is swallowed.
        /// </summary>
        public static void WriteHexArraysToFile(byte[] hexArrays, int startIndex)
        {
            try
            {
                Directory.CreateDirectory(TestLogDir);

                using (StreamWriter writer = new StreamWriter(Path.Combine(TestLogDir, $"Log_{count++}.txt")))
                {
                    // This local count shadows the static file counter and holds the exclusive end
                    // index. For example, with 500 bytes and startIndex 10 it writes indices 10 to
                    // 109. With 50 bytes, 50 - 11 = 39 is below 99, so it writes indices 10 to 49.
                    int count = startIndex + 100;
                    if (hexArrays.Length - (startIndex + 1) < 99)
                    {
                        count = hexArrays.Length;
                    }
                    
                    for (int i = startIndex; i < count; i++)
                    {
                        string hex = hexArrays[i].ToString("X2"); // 각 바이트를 2자리 16진수 문자열로 변환
                        writer.WriteLine(hex);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Writes each double on its own line to a new numbered file in PackLogsData, using the
        /// default number formatting. Exceptions are swallowed.
        /// </summary>
        public static void WriteHexArraysToFileData(double[] dataArr)
        {
            try
            {
                Directory.CreateDirectory(TestLogDirData);

                using (StreamWriter writer = new StreamWriter(Path.Combine(TestLogDirData, $"Log_{count++}.txt")))
                {
                    foreach (double num in dataArr)
                    {
                        writer.WriteLine(num);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Validates the first frame in the peeked bytes and returns how many leading bytes the
        /// caller should clear. The checks run in a fixed order: head, length field against
        /// available bytes, byte-sum precheck, exact expected length, field decode, checksum, then
        /// the following-head check. If any of the later steps fails, the whole frame is dropped.
        /// If an exception is thrown, the result is 1, so a single byte is skipped and the next
        /// pass tries again.
        /// </summary>
        private int OnClientAnalyzeStreamProtocolData(byte[] data)
        {
            try
            {
                int headIndex;
                if (!FindNetworkProtocolHeadIndex(data, out headIndex))
                {
                    // Without a head, it clears everything except the last head-length bytes,
                    // which may hold the start of a head that is still arriving. For example, 20
                    // bytes with a 2-byte head clears 18. If no head bytes are configured, the
                    // Length access throws and the catch returns 1.
                    return Math.Max(0, data.Length - mNetworkProtocolHead.Length);
                }

                int protocolLen;
                int protocolDataLen;
                int clearLen;
                if (!GetProtocolLengthFromPacketData(data, headIndex, out protocolLen, out protocolDataLen, out clearLen))
                {
                    // clearLen is normally headIndex, which drops only the bytes before the head.
                    // It becomes headIndex + 4 when the length field claims more bytes than are
                    // present even though a full frame's worth is already buffered.
                    return clearLen;
                }
                // The header is sound, but the frame is not complete yet. Only the bytes before
                // the head are dropped so the frame can be finished on a later pass.
                if (data.Length < headIndex + protocolLen)
                {
                    return headIndex;
                }

                // The byte sum wraps modulo 256. For example, 0xF0 + 0x20 gives 0x10. It covers
                // the frame's bytes from six past the head up to, but not including, the last
                // byte, which holds the stored sum.
                byte chkSum = 0;
                for (int i = headIndex + 6; i < (headIndex + protocolLen - 1); ++i)
                {
                    chkSum += data[i];
                }
                // The precheck only applies when the last field is named SUM. On a mismatch it
                // raises the error event with the whole buffer and skips the head plus up to 10
                // bytes, so the next head search starts past this frame's start.
                if (mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Name == "SUM" && chkSum != data[headIndex + protocolLen - 1])
                {
                    ErrorDataReceived?.Invoke(data, 0);
                    return headIndex + Math.Min(10, protocolLen);
                }

                int endIndex;
                bool isLenFieldError;
                // A length field that differs from the expected value drops headIndex +
                // mProtocolDataLength bytes. Any other failure, such as too few bytes, only drops
                // the bytes before the head.
                if (!CheckProtocolLength(data, headIndex, out endIndex, out isLenFieldError))
                {
                    if (isLenFieldError)
                    {
                        return headIndex + mProtocolDataLength;
                    }
                    return headIndex;
                }

                // From here on, endIndex, the exclusive end of the frame counted from the buffer
                // start, is returned on failure, so a frame that fails to decode or validate is
                // discarded whole.
                if (!SetNetworkProtocolValues(data, headIndex)) return endIndex;
                // Dispatches on the last field's name. A checksum field with any other name also
                // counts as a failure and raises the error event.
                if (!CheckProtocolCRC())
                {
                    ErrorDataReceived?.Invoke(data, 0); // 데이터 헤더 및 길이 만족하지만, 데이터 오류
                    return endIndex;
                }
                List<string> fieldNames;
                if (!GetFieldNames(out fieldNames)) return endIndex;
                List<string> fieldTitles;
                if (!GetFieldTitles(out fieldTitles)) return endIndex;
                List<object> fieldVaules;
                if (!GetFields(out fieldVaules)) return endIndex;

                // Outside CAN FD mode, any bytes after the frame must begin with the next frame's
                // head. If the frame ends exactly at the buffer's end, nothing is checked.
                if (!mIsCanFd)
                {
                    // With only one byte left, only the first head byte can be compared.
                    if (data.Length == endIndex + 1)
                    {
                        if (mNetworkProtocolHead.Length != 0 && data[endIndex] != mNetworkProtocolHead[0])
                        {
                            ErrorDataReceived?.Invoke(data, 0); // remained data is error
                            return headIndex + 2;
                        }
                    }
                    else if (data.Length >= endIndex + 2)
                    {
                        // With two or more bytes left, both of the first two head bytes must match
                        // when the head is at least two bytes long. On a mismatch the frame is not
                        // delivered, and only two bytes past the head are cleared so the search
                        // resumes inside it.
                        if (mNetworkProtocolHead.Length != 0 && (data[endIndex] != mNetworkProtocolHead[0] || (mNetworkProtocolHead.Length > 1 && data[endIndex + 1] != mNetworkProtocolHead[1])))
                        {
                            ErrorDataReceived?.Invoke(data, 0); // remained data is error
                            return headIndex + 2;
                        }
                    }
                }

                // Field names, titles and values come from the shared field list, which the next
                // parse will overwrite. The handler's return value is ignored in stream mode.
                PacketReceived?.Invoke(mClientName, fieldNames, fieldTitles, fieldVaules);

                // Clears every byte up to and including the frame's last byte.
                return endIndex;
            }
            catch (Exception ex)
            {
                WriteLogError("OnClientAnalyzeStreamProtocolData", ex.Message);
                // Skips one byte after an exception so a bad head position cannot block the stream
                // forever.
                return 1;
            }
        }

        /// <summary>
        /// Drains all queued packets at once and analyzes each on its own. A packet that fails is
        /// dropped silently, and true is returned whenever a batch was read.
        /// </summary>
        private bool PacketProtocolParser()
        {
            try
            {
                if (mPacketBuffer == null) return false;

                byte[][] datas = mPacketBuffer.Read(0, true);
                if (datas == null) return false;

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

        /// <summary>
        /// Checks one whole packet. Unlike stream mode it requires the head at offset 0 and the
        /// identifier-field match, and it does not run the checksum checks. It returns true only if
        /// every step passes and the handler did not return false.
        /// </summary>
        private bool OnClientAnalyzePacketProtocolData(byte[] data)
        {
            try
            {
                if (data == null) return false;
                if (data.Length < 6) return false;

                int headIndex;
                if (!FindNetworkProtocolHeadIndex(data, out headIndex))
                {
                    return false;
                }
                // A head found later in the packet rejects it, so leading junk is never skipped in
                // this mode.
                if (headIndex != 0) // no in useing mode
                {
                    return false;
                }

                int protocolLen;
                int protocolDataLen;
                int clearLen;
                if (!GetProtocolLengthFromPacketData(data, headIndex, out protocolLen, out protocolDataLen, out clearLen))
                {
                    return false;
                }

                // Needs at least four fields. With fewer, the index throws and the catch returns
                // false.
                if (!CheckProtocolName(data, headIndex)) return false;

                int endIndex;
                bool isLenFieldError;
                if (!CheckProtocolLength(data, headIndex, out endIndex, out isLenFieldError)) return false;

                if (!SetNetworkProtocolValues(data, headIndex)) return false;

                List<string> fieldNames;
                if (!GetFieldNames(out fieldNames)) return false;
                List<string> fieldTitles;
                if (!GetFieldTitles(out fieldTitles)) return false;
                List<object> fieldVaules;
                if (!GetFields(out fieldVaules)) return false;

                // With no subscribers the null-conditional gives null, which is not equal to
                // false, so the packet still counts as handled.
                if (PacketReceived?.Invoke(mClientName, fieldNames, fieldTitles, fieldVaules) == false)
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
        /// Returns the first offset where the cached head bytes match. It loads the head from the
        /// first field's default value on first use. The loop bound is strict, so a head whose last
        /// byte is the buffer's last byte is not reported.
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

                bool isHead;
                for (int i = 0; i < data.Length - mNetworkProtocolHead.Length; ++i)
                {
                    isHead = true;
                    for (int j = 0; j < mNetworkProtocolHead.Length; ++j)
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

        /// <summary>
        /// Caches the first field's default value as the head bytes. It fails for an empty list or
        /// a null first field.
        /// </summary>
        private bool GetNetworkProtocolHeadByte()
        {
            if (mNetworkProtocolFieldList.Count <= 0) return false;
            NetworkProtocolField headField = mNetworkProtocolFieldList[0];
            if (headField == null) return false;
            if (!headField.GetDefaultValueByte(out mNetworkProtocolHead)) return false;
            return true;
        }

        /// <summary>
        /// Reads the head and length fields at headIndex and reports the frame size the length
        /// field claims. clearLenght tells the stream parser how much to drop when the result is
        /// false. It is true only when the bytes after the head are at least the claimed data
        /// length.
        /// </summary>
        public bool GetProtocolLengthFromPacketData(byte[] data, int headIndex, out int protocolLen, out int protocolDataLen, out int clearLenght)
        {
            protocolLen = 0;
            protocolDataLen = 0;
            clearLenght = headIndex;
            try
            {
                if (mProtocolLength <= 0)
                {
                    GetNetworkProtocolLength();
                }
                if (mProtocolLength <= 0) return false;
                if (mProtocolDataLength <= 0) return false;

                if (mNetworkProtocolFieldList.Count < 2) return false;
                // At least one byte must follow the head and length fields. Otherwise it waits for
                // more data.
                if (data.Length <= headIndex + mNetworkProtocolFieldList[0].FieldByteLen + mNetworkProtocolFieldList[1].FieldByteLen)
                {
                    return false;
                }

                NetworkProtocolField headField = mNetworkProtocolFieldList[0];
                if (!headField.SetValueByte(data, headIndex)) return false;
                NetworkProtocolField protocolLengthField = mNetworkProtocolFieldList[1];
                if (!protocolLengthField.SetValueByte(data, headIndex + headField.FieldByteLen)) return false;
                if (!protocolLengthField.GetValueAsInt(out protocolDataLen)) return false;

                // For example, a length value of 38 with a 2-byte head and a 2-byte length field
                // gives a claimed frame size of 42.
                protocolLen = protocolDataLen + mNetworkProtocolFieldList[0].FieldByteLen + mNetworkProtocolFieldList[1].FieldByteLen;
                // This compares against the claimed data length, not the full frame size. When
                // more than a full expected frame is buffered but still fewer bytes than the
                // length field claims, the value is treated as corrupt and 4 bytes past the head
                // are skipped.
                if (data.Length < headIndex + protocolDataLen)
                {
                    if (data.Length > headIndex + mProtocolLength)
                    {
                        clearLenght = headIndex + 4;
                    }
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
        /// <summary>
        /// Accepts a frame only when the length field equals the expected value exactly and a whole
        /// expected-size frame is present. On success endIndex is the exclusive end of the frame.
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
                if (mProtocolLength <= 0 ) return false;
                if (mProtocolDataLength <= 0) return false;

                if (mNetworkProtocolFieldList.Count < 2) return false;

                NetworkProtocolField headField = mNetworkProtocolFieldList[0];
                if (!headField.SetValueByte(data, headIndex)) return false;
                NetworkProtocolField protocolLengthField = mNetworkProtocolFieldList[1];
                if (!protocolLengthField.SetValueByte(data, headIndex + headField.FieldByteLen)) return false;

                int nProtocolInnerLength;
                if (!protocolLengthField.GetValueAsInt(out nProtocolInnerLength)) return false;
                // The channel count and sample width fix the frame size, so any other length value
                // marks a bad length field rather than a short read.
                if (nProtocolInnerLength != mProtocolDataLength)
                {
                    isLenFieldError = true;
                    return false;
                }

                // Here endIndex stays at headIndex and isLenFieldError stays false, so the caller
                // keeps the frame and waits.
                if (data.Length < mProtocolLength + headIndex) return false;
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
        /// Works out both cached lengths from the channel count and sample width. For example, 8
        /// channels of 4-byte samples with a 4-byte checksum and a 2-byte head give 32 + 4 + 2 =
        /// 38. With a 2-byte length field the total is 38 + 2 + 2 = 42.
        /// </summary>
        private bool GetNetworkProtocolLength()
        {
            try
            {
                if (mNetworkProtocolFieldList.Count < 2) return false;
                mProtocolLength = 0;
                // The sample width defaults to 4 bytes and is 2 for AD count data.
                int nAdSize = 4;
                if (mChNum <= 0) return false;
                if (mIsADcountData)
                {
                    nAdSize = 2;
                }

                // The head field's size is added to the data length as well as to the total, so
                // the total counts the head size twice.
                mProtocolDataLength = mChNum * nAdSize + mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].FieldByteLen + mNetworkProtocolFieldList[0].FieldByteLen;
                mProtocolLength = mProtocolDataLength + mNetworkProtocolFieldList[0].FieldByteLen + mNetworkProtocolFieldList[1].FieldByteLen;

                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("GetNetworkProtocolLength", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads the first four fields in sequence from headIndex. It passes when the third and
        /// fourth fields equal their defaults as uint and ushort. If any value is boxed as another
        /// type, the cast throws and the result is false.
        /// </summary>
        public bool CheckProtocolName(byte[] data, int headIndex)
        {
            try
            {
                NetworkProtocolField headField = mNetworkProtocolFieldList[0];
                if (!headField.SetValueByte(data, headIndex)) return false;
                NetworkProtocolField protocolLengthField = mNetworkProtocolFieldList[1];
                if (!protocolLengthField.SetValueByte(data, headIndex + headField.FieldByteLen)) return false;
                NetworkProtocolField sp1Field = mNetworkProtocolFieldList[2];
                if (!sp1Field.SetValueByte(data, headIndex + headField.FieldByteLen + protocolLengthField.FieldByteLen)) return false;
                NetworkProtocolField sp2Field = mNetworkProtocolFieldList[3];
                if (!sp2Field.SetValueByte(data, headIndex + headField.FieldByteLen + protocolLengthField.FieldByteLen + sp1Field.FieldByteLen)) return false;

                uint nSpVal = (uint)sp1Field.DefaultValue;
                ushort nCnVal = (ushort)sp2Field.DefaultValue;
                uint nSpVal2 = (uint)sp1Field.Value;
                ushort nCoVal2 = (ushort)sp2Field.Value;
                if (nSpVal != nSpVal2) return false;
                if (nCnVal != nCoVal2) return false;

                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("CheckProtocolName", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Fills every field in list order from consecutive bytes starting at headIndex. Each
        /// field's own read result is ignored, so this fails only when an exception is thrown.
        /// </summary>
        public bool SetNetworkProtocolValues(byte[] data, int headIndex)
        {
            try
            {
                int innerIndex = headIndex;
                foreach (NetworkProtocolField field in mNetworkProtocolFieldList)
                {
                    field.SetValueByte(data, innerIndex);
                    innerIndex += field.FieldByteLen;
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
        /// Chooses the check by the last field's name: CRC32 uses host byte order, BECRC32 uses a
        /// byte-reversed value, and SUM uses an 8-bit sum. Any other name fails.
        /// </summary>
        public bool CheckProtocolCRC()
        {
            NetworkProtocolField crc32Field = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
            if (crc32Field == null) return false;

            if (crc32Field.Name == "CRC32")
            {
                return CheckProtocolCRC32();
            }
            else if (crc32Field.Name == "BECRC32")
            {
                return CheckProtocolCRC32(true);
            }
            else if (crc32Field.Name == "SUM")
            {
                return CheckProtocolSUM();
            }

            return false;
        }
        /// <summary>
        /// Computes the CRC over the byte values of every field from the third up to, but not
        /// including, the last. It compares that with the stored value, which must be a boxed uint
        /// or the unboxing throws and the result is false.
        /// </summary>
        public bool CheckProtocolCRC32(bool isBECRC32=false)
        {
            try
            {
                NetworkProtocolField crc32Field = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
                if (crc32Field == null) return false;
                MemoryStream crcStream = new MemoryStream();
                // The head and length fields are left out of the CRC input.
                for (int i = 2; i < mNetworkProtocolFieldList.Count - 1; ++i)
                {
                    byte[] fieldValue;
                    if (!mNetworkProtocolFieldList[i].GetValueByte(out fieldValue)) return false;
                    if (fieldValue == null) return false;
                    crcStream.Write(fieldValue, 0, fieldValue.Length);
                }
                byte[] crcData = crcStream.ToArray();
                uint nCRC32 = CRC.GetCRC32(crcData, 0, (uint)crcData.Length);
                uint crc32 = (uint)crc32Field.Value;
                // For BECRC32 on a little-endian host the stored value is byte-reversed before
                // comparing. For example, 0x11223344 becomes 0x44332211.
                if (isBECRC32)
                {
                    byte[] crcBytes = BitConverter.GetBytes(crc32);

                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(crcBytes);
                    }
                    crc32 = BitConverter.ToUInt32(crcBytes, 0);
                }
                if (nCRC32 != crc32)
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
        /// Adds the bytes of every field from the fourth up to, but not including, the last,
        /// wrapping modulo 256, and compares the result with the last field. That field's value
        /// must be a boxed byte, or the unboxing throws and the result is false.
        /// </summary>
        public bool CheckProtocolSUM()
        {
            try
            {
                NetworkProtocolField sumByte = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
                if (sumByte == null) return false;
                MemoryStream crcStream = new MemoryStream();
                // Starts one field later than the CRC check, so the third field is also left out
                // of the sum.
                for (int i = 3; i < mNetworkProtocolFieldList.Count - 1; ++i)
                {
                    byte[] fieldValue;
                    if (!mNetworkProtocolFieldList[i].GetValueByte(out fieldValue)) return false;
                    if (fieldValue == null) return false;
                    crcStream.Write(fieldValue, 0, fieldValue.Length);
                }
                byte[] sumData = crcStream.ToArray();

                byte nSum = 0;
                foreach (byte b in sumData)
                {
                    nSum += b;
                }

                if ((byte)sumByte.Value != nSum)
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
        /// Computes the same CRC input as CheckProtocolCRC32 from the current field values.
        /// OnPacket uses it to fill in the checksum before serializing.
        /// </summary>
        public bool GetProtocolCRC(out UInt32 crc32)
        {
            crc32 = 0;
            try
            {
                MemoryStream crcStream = new MemoryStream();
                for (int i = 2; i < mNetworkProtocolFieldList.Count - 1; ++i)
                {
                    byte[] fieldValue;
                    if (!mNetworkProtocolFieldList[i].GetValueByte(out fieldValue)) return false;
                    if (fieldValue == null) return false;
                    crcStream.Write(fieldValue, 0, fieldValue.Length);
                }
                byte[] crcData = crcStream.ToArray();
                crc32 = CRC.GetCRC32(crcData, 0, (uint)crcData.Length);

                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("GetProtocolCRC", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Builds one outgoing frame. Every field is reset to its default, named values are
        /// applied, the checksum is filled in, and all fields are written in list order. The length
        /// field is not recomputed, so it keeps its default unless a name supplies it. Titles are
        /// not used. This method has no exception handler, so any exception reaches the caller.
        /// </summary>
        public bool OnPacket(List<string> names, List<string> titles, List<object> values, out byte[] buffer)
        {
            buffer = null;
            if (mProtocolLength <= 0)
            {
                GetNetworkProtocolLength();
            }
            if (mProtocolLength <= 0) return false;
            if (mProtocolDataLength <= 0) return false;
            // The buffer is allocated before the later checks, so a false result can still leave a
            // non-null, partly filled buffer.
            buffer = new byte[mProtocolLength];
            // The reset keeps values from an earlier parse or build out of this frame.
            for (int i = 0; i < mNetworkProtocolFieldList.Count; ++i)
            {
                mNetworkProtocolFieldList[i].SetValueDefault();
            }
            // Extra names or values beyond the shorter list are ignored. Each name sets only the
            // first field with that name, and names that match no field are skipped.
            int length = Math.Min(names.Count, values.Count);
            for (int i = 0; i < length; ++i)
            {
                for (int j = 0; j < mNetworkProtocolFieldList.Count; ++j)
                {
                    if (mNetworkProtocolFieldList[j].Name == names[i])
                    {
                        mNetworkProtocolFieldList[j].Value = values[i];
                        break;
                    }
                }
            }

            UInt32 crc32;
            // The CRC is computed even when the checksum is a SUM, so a field that cannot produce
            // bytes fails the build either way.
            if (!GetProtocolCRC(out crc32)) return false;
            NetworkProtocolField chkField = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
            // The SUM covers fields from the fourth up to, but not including, the last, the same
            // range CheckProtocolSUM reads back.
            if (chkField.Name == "SUM")
            {
                byte nSum = 0;
                for (int k = 3; k < mNetworkProtocolFieldList.Count - 1; ++k)
                {
                    byte[] fieldValue;
                    if (!mNetworkProtocolFieldList[k].GetValueByte(out fieldValue)) return false;
                    if (fieldValue == null) return false;
                    foreach (byte b in fieldValue)
                    {
                        nSum += b;
                    }
                }
                chkField.Value = nSum;
            }
            else if (chkField.Name == "BECRC32")
            {
                byte[] crcBytes = BitConverter.GetBytes(crc32);
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(crcBytes);
                }
                chkField.Value = BitConverter.ToUInt32(crcBytes, 0);
            }
            else
            {
                chkField.Value = crc32;
            }
            byte[] bytes = null;
            // Fields are copied back to back from offset 0. If they total less than the buffer,
            // the tail stays zero. If they total more, Array.Copy throws.
            length = mNetworkProtocolFieldList.Count;
            int index = 0;
            for (int i = 0; i < length; ++i)
            {
                NetworkProtocolField field = mNetworkProtocolFieldList[i];
                if (field == null) return false;
                if (!field.GetValueByte(out bytes)) return false;
                if (bytes == null) return false;
                Array.Copy(bytes, 0, buffer, index, bytes.Length);
                index = index + bytes.Length;
            }

            return true;
        }

        /// <summary>
        /// Returns the first field with an exactly matching name, or null when there is none.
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
        /// Logs an error tagged with this class and the function name. It does nothing when there
        /// is no log manager.
        /// </summary>
        private void WriteLogError(string functionName, string infor)
        {
            if (mLogManager != null)
            {
                mLogManager.WriteLog(LOGTYPE.ERR, "[NetworkProtocolParserHLP_ChData][" + functionName + "]" + infor);
            }
        }

        /// <summary>
        /// Same as WriteLogError, but the caller chooses the log type.
        /// </summary>
        private void WriteLog(LOGTYPE logType, string functionName, string infor)
        {
            if (mLogManager != null)
            {
                mLogManager.WriteLog(logType, "[NetworkProtocolParserHLP_ChData][" + functionName + "]" + infor);
            }
        }
    }
}
