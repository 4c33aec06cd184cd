/*
 * Parses and builds fixed-layout frames whose byte layout is defined by the ordered field list
 * mNetworkProtocolFieldList: index 0 is the head marker, index 1 is the length field, and the last
 * field is a checksum named CRC32, BECRC32 or SUM. OnParse chooses stream mode, where one frame is
 * cut from a continuous byte buffer per call, or packet mode, where every queued packet is checked
 * on its own. Both modes run the same chain: find the head, check the length, load each field's
 * value from the bytes, verify the checksum, then raise PacketReceived with the extracted names,
 * titles and values. The field objects hold the values of whichever frame was last parsed or
 * built, so parsing and OnPacket share that state. The head bytes and frame lengths are computed
 * on first use and cached.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using PacketReceived = pelmeNex.NetworkProtocolParser.PacketReceivedDelegate;
using ErrorDataReceived = pelmeNex.NetworkProtocolParser.ErrorDataReceivedDelegate;
using System.Data;
using System;
using System.IO;

using zenmeNo;


namespace pelmeNex
{
    public class NetworkProtocolParserHLC : NetworkProtocolParser
    {
        /// <summary>
        /// Head byte pattern, taken from the default value of field 0 the first time a head search
        /// runs.
        /// </summary>
        private byte[] mNetworkProtocolHead;
        /// <summary>
        /// Total frame size in bytes, the sum of every field's FieldByteLen; zero until
        /// GetNetworkProtocolLength has run.
        /// </summary>
        private int mProtocolLength;
        /// <summary>
        /// Frame size minus the head and length fields, and the value the length field must hold.
        /// For example, head 2, length 2, payload 10 and CRC 4 bytes give 18 total and 14 here.
        /// </summary>
        private int mProtocolDataLength;

        public NetworkProtocolParserHLC(string clientName, NetworkProtocolLog logManager) : base(clientName, logManager)
        {
            mLogManager = logManager;
        }

        /// <summary>
        /// Returns true when the selected parser consumed or handled data, and false when there is
        /// nothing to do yet or a step failed.
        /// </summary>
        public override bool OnParse()
        {
            if (IsStreamProtocol())
            {
                return StreamProtocolParser();
            }

            return PacketProtocolParser();
        }

        private bool StreamProtocolParser()
        {
            try
            {
                if (mStreamBuffer == null) return false;

                // Bytes leave the stream buffer only through the Clear(endIndex) call below, so a
                // partial frame stays buffered for the next call.
                byte[] readTry = mStreamBuffer.ReadTry();
                if (readTry == null) return false;

                // The result is the number of leading bytes to discard, not a success flag.
                int endIndex = OnClientAnalyzeStreamProtocolData(readTry);

                // Zero means nothing can be dropped yet, for example when the frame is incomplete
                // with its head at offset 0. Returning false tells the caller to wait for more
                // data.
                if (endIndex > 0)
                {
                    mStreamBuffer.Clear(endIndex);
                }
                else if (endIndex <= 0)
                {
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
        /// Decides how many leading bytes the caller may discard. It returns 0 for null or short
        /// input, trims garbage when there is no head, and skips past bad or unusable frames. After
        /// a length check passes, it always returns the full frame end, even when the checksum or
        /// field extraction fails.
        /// </summary>
        private int OnClientAnalyzeStreamProtocolData(byte[]? data)
        {
            try
            {
                if (data == null) return 0;
                if (data.Length < 6) return 0;
                if (!FindNetworkProtocolHeadIndex(data, out int headIndex))
                {
                    // No head was found, so everything except the last head-length bytes is
                    // dropped, keeping a head that may be split across reads. For example, 20
                    // bytes with a 2-byte head discard 18.
                    return Math.Max(0, (data.Length - mNetworkProtocolHead.Length));
                }

                if (!CheckProtocolLength(data, headIndex, out int endIndex, out bool isLenFieldError))
                {
                    // A wrong length value skips headIndex plus the data length, for example head
                    // at 5 and data length 14 drop 19 bytes. An incomplete frame drops only the
                    // bytes before the head and keeps the head.
                    return (isLenFieldError) ? (headIndex + mProtocolDataLength) : headIndex;
                }

                if (!SetNetworkProtocolValues(data, headIndex))
                {
                    return endIndex;
                }

                if (!CheckProtocolCRC())
                {
                    // The whole buffered array is passed, not only the bad frame, with 0 as the
                    // second argument.
                    ErrorDataReceived?.Invoke(data, 0);
                    return endIndex;
                }

                if (!GetFieldNames(out List<string>? names))
                {
                    return endIndex;
                }

                if (!GetFieldTitles(out List<string>? titles))
                {
                    return endIndex;
                }

                if (!GetFields(out List<object>? values))
                {
                    return endIndex;
                }

                PacketReceived?.Invoke(mClientName, names, titles, values);

                return endIndex;
            }
            catch (Exception ex)
            {
                WriteLogError("OnClientAnalyzeStreamProtocolData", ex.Message);
                // Dropping one byte after an exception keeps the stream moving, so the same bytes
                // are not retried forever.
                return 1;
            }
        }

        private bool PacketProtocolParser()
        {
            try
            {
                if (mPacketBuffer == null) return false;

                // Every queued packet is read in one call, and each is analysed independently.
                byte[][] readTry = mPacketBuffer.Read(0, true);
                if (readTry == null) return false;

                foreach (byte[] data in readTry)
                {
                    OnClientAnalyzePacketProtocolData(data);
                }

                // Results of each packet are ignored, so this reports true whenever the read
                // returned an array.
                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("PacketProtocolParser", ex.Message);
                return false;
            }

        }

        /// <summary>
        /// Packet-mode check of a single whole packet, with no discard bookkeeping: any failed step
        /// returns false. Unlike stream mode, a checksum failure does not raise ErrorDataReceived.
        /// </summary>
        private bool OnClientAnalyzePacketProtocolData(byte[]? data)
        {
            try
            {
                if (data == null) return false;
                if (data.Length < 6) return false;
                if (!FindNetworkProtocolHeadIndex(data, out int headIndex))
                {
                    return false;
                }
                // A packet must start with the head, and leading bytes are not tolerated.
                if (headIndex != 0) return false;

                if (!CheckProtocolLength(data, headIndex, out int endIndex, out bool isLenFieldError))
                {
                    return false;
                }

                if (!SetNetworkProtocolValues(data, headIndex))
                {
                    return false;
                }

                if (!CheckProtocolCRC())
                {
                    return false;
                }

                if (!GetFieldNames(out List<string>? names))
                {
                    return false;
                }

                if (!GetFieldTitles(out List<string>? titles))
                {
                    return false;
                }

                if (!GetFields(out List<object>? values))
                {
                    return false;
                }

                // With no subscribers the null result is not equal to false, so the packet still
                // counts as handled.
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
        /// Scans each start position from 0 up to data.Length minus head length, exclusive, and
        /// returns the first full match. For example, 6 bytes with a 2-byte head test offsets 0 to
        /// 3.
        /// </summary>
        public bool FindNetworkProtocolHeadIndex(byte[] data, out int headIndex)
        {
            headIndex = 0;
            try
            {
                // The head is loaded lazily, and if it still cannot be built the search fails.
                if (mNetworkProtocolHead == null) GetNetworkProtocolHeadByte();
                if (mNetworkProtocolHead == null) return false;

                bool isValid;
                for (int i = 0; i < data.Length - mNetworkProtocolHead.Length; i++)
                {
                    isValid = true;

                    for (int j = 0; j < mNetworkProtocolHead.Length; j++)
                    {
                        if (data[i + j] != mNetworkProtocolHead[j])
                        {
                            isValid = false;
                            break;
                        }
                    }

                    if (isValid == true)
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
        /// Fails when the list is empty, field 0 is null, or its default value cannot be turned
        /// into bytes.
        /// </summary>
        private bool GetNetworkProtocolHeadByte()
        {
            if (mNetworkProtocolFieldList.Count <= 0) return false;
            NetworkProtocolField? fieldHead = mNetworkProtocolFieldList[0];
            if (fieldHead == null) return false;
            if (!fieldHead.GetDefaultValueByte(out mNetworkProtocolHead)) return false;

            return true;
        }

        /// <summary>
        /// Loads the head and length fields from data at headIndex and requires the length value to
        /// equal mProtocolDataLength. Only when the whole frame is present does it set endIndex to
        /// the frame end; otherwise endIndex stays at headIndex.
        /// </summary>
        public bool CheckProtocolLength(byte[] data, int headIndex, out int endIndex, out bool isLenFieldError)
        {
            endIndex = headIndex;
            isLenFieldError = false;

            try
            {
                // Both cached lengths are filled on first use, so either zero value means the
                // field layout is unusable.
                if (mProtocolLength <= 0) GetNetworkProtocolLength();
                if (mProtocolLength <= 0) return false;
                if (mProtocolDataLength <= 0) return false;
                if (mNetworkProtocolFieldList.Count < 2) return false;

                NetworkProtocolField? fieldHead = mNetworkProtocolFieldList[0];
                if (!fieldHead.SetValueByte(data, headIndex)) return false;
                NetworkProtocolField? fieldLength = mNetworkProtocolFieldList[1];
                if (!fieldLength.SetValueByte(data, headIndex + fieldHead.FieldByteLen)) return false;
                if (!fieldLength.GetValueAsInt(out int protocolDataLength)) return false;
                if (protocolDataLength != mProtocolDataLength)
                {
                    isLenFieldError = true;
                    return false;
                }
                // The complete frame must be present. For example, a head at 3 with an 18-byte
                // frame needs at least 21 bytes.
                if (data.Length < (mProtocolLength + headIndex)) return false;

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
        /// Requires at least the head and length fields, and recomputes both cached lengths from
        /// the current field list.
        /// </summary>
        private bool GetNetworkProtocolLength()
        {
            try
            {
                if (mNetworkProtocolFieldList.Count < 2) return false;

                mProtocolLength = 0;
                foreach (NetworkProtocolField fileds in mNetworkProtocolFieldList)
                {
                    mProtocolLength += fileds.FieldByteLen;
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
        /// Copies consecutive slices of data into each field in list order, starting at headIndex.
        /// The result of SetValueByte is not checked, so only an exception yields false.
        /// </summary>
        public bool SetNetworkProtocolValues(byte[] data, int headIndex)
        {
            try
            {
                int curIndex = headIndex;
                foreach (NetworkProtocolField fileds in mNetworkProtocolFieldList)
                {
                    fileds.SetValueByte(data, curIndex);
                    curIndex += fileds.FieldByteLen;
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
        /// The checksum kind is chosen by the last field's name, and any other name rejects the
        /// frame.
        /// </summary>
        public bool CheckProtocolCRC()
        {
            NetworkProtocolField? fieldCRC = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
            if (fieldCRC == null) return false;
            if (fieldCRC.Name == "CRC32")
            {
                return CheckProtocolCRC32();
            }
            else if (fieldCRC.Name == "BECRC32")
            {
                return CheckProtocolCRC32(true);
            }
            else if (fieldCRC.Name == "SUM")
            { 
                return CheckProtocolSUM();
            }

            return false;
        }

        /// <summary>
        /// The CRC32 covers the bytes of fields from index 2 up to the checksum field, excluding
        /// the head and length fields. For BECRC32 the stored value's bytes are reversed on
        /// little-endian hosts before comparing, so 0x11223344 becomes 0x44332211.
        /// </summary>
        public bool CheckProtocolCRC32(bool isBECRC32 = false)
        {
            try
            {
                NetworkProtocolField? fieldCRC = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
                if (fieldCRC == null) return false;

                byte[] buffer;
                MemoryStream stream = new MemoryStream();
                for (int i = 2; i < mNetworkProtocolFieldList.Count - 1; i++) 
                {
                    byte[] data;
                    if (!mNetworkProtocolFieldList[i].GetValueByte(out data)) return false;
                    if(data == null) return false;
                    stream.Write(data, 0, data.Length);
                }
                buffer = stream.ToArray();

                uint crc32 = CRC.GetCRC32(buffer, 0, (uint)buffer.Length);


                uint valueCRC = (uint)fieldCRC.Value;   

                if (isBECRC32)
                {
                    byte[] bytes = BitConverter.GetBytes(valueCRC);
                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(bytes);
                    }
                    valueCRC = BitConverter.ToUInt32(bytes, 0);
                }

                if (crc32 != valueCRC) return false;

                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("CheckProtocolCRC", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The byte sum starts at field index 3, so it skips the head, the length field and field
        /// 2, unlike the CRC range.
        /// </summary>
        public bool CheckProtocolSUM()
        {
            try
            {
                NetworkProtocolField? fieldCRC = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
                if (fieldCRC == null) return false;

                byte[] buffer;
                MemoryStream stream = new MemoryStream();
                for (int i = 3; i < mNetworkProtocolFieldList.Count - 1; i++)
                {
                    byte[] data;
                    if (!mNetworkProtocolFieldList[i].GetValueByte(out data)) return false;
                    if (data == null) return false;
                    stream.Write(data, 0, data.Length);
                }
                buffer = stream.ToArray();

                byte sum = 0;
                foreach (byte data in buffer)
                {
                    // Byte addition wraps modulo 256, so 0xF0 plus 0x20 gives 0x10.
                    sum += data;
                }

                byte valueCRC = (byte)fieldCRC.Value;

                if (valueCRC != sum) return false;

                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("CheckProtocolCRC", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Computes the CRC32 over the same field range as CheckProtocolCRC32, using the values
        /// currently held in the fields. OnPacket calls it to fill the checksum field.
        /// </summary>
        public bool GetProtocolCRC(out uint crc32)
        {
            crc32 = 0;
            try
            {
                byte[] buffer;
                MemoryStream stream = new MemoryStream();
                for (int i = 2; i < mNetworkProtocolFieldList.Count - 1; i++)
                {
                    byte[] data;
                    if (!mNetworkProtocolFieldList[i].GetValueByte(out data)) return false;
                    if (data == null) return false;
                    stream.Write(data, 0, data.Length);
                }
                buffer = stream.ToArray();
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
        /// Builds an outgoing frame: it resets every field to its default, assigns values to fields
        /// whose name matches, fills the checksum, then concatenates each field's bytes into a
        /// buffer of mProtocolLength. Exceptions are not caught here and reach the caller.
        /// </summary>
        public bool OnPacket(List<string> names, List<string> titles, List<object> values, out byte[]? buffer)
        {
            buffer = null;
            if (mProtocolLength <= 0) GetNetworkProtocolLength();
            if (mProtocolLength <= 0) return false;
            if (mProtocolDataLength <= 0) return false;

            buffer = new byte[mProtocolLength];

            for (int i = 0; i < mNetworkProtocolFieldList.Count; i++)
            {
                mNetworkProtocolFieldList[i].SetValueDefault();
            }

            // Extra entries in the longer of names or values are ignored. A name that matches no
            // field is skipped, and only the first field with a matching name is set.
            int loopCount = Math.Min(names.Count, values.Count);
            for (int i = 0; i < loopCount; i++)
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

            // This CRC is computed even when the checksum is SUM, so a failure here aborts every
            // kind of frame.
            if (!GetProtocolCRC(out uint crc32)) return false;
            NetworkProtocolField fieldCRC = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
            if (fieldCRC.Name == "SUM")
            {
                byte sum = 0;
                // The range mirrors CheckProtocolSUM, starting at index 3 and ending before the
                // checksum field, so built frames pass the same check on receipt.
                for (int i = 3; i < mNetworkProtocolFieldList.Count - 1; i++)
                {
                    if (!mNetworkProtocolFieldList[i].GetValueByte(out byte[] data) || data == null) return false;
                    foreach (byte b in data) sum += b;
                }
                fieldCRC.Value = sum;
            }
            else if (fieldCRC.Name == "BECRC32")
            {
                // The byte order is reversed to match the reversal CheckProtocolCRC32 applies when
                // it reads BECRC32.
                byte[] bytes = BitConverter.GetBytes(crc32);
                if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
                fieldCRC.Value = BitConverter.ToUInt32(bytes, 0);
            }
            else
            {
                fieldCRC.Value = crc32;
            }

            byte[]? dataByteArray = null;
            loopCount = mNetworkProtocolFieldList.Count;
            int bufferIndex = 0;
            for (int i = 0; i < loopCount; i++)
            {
                NetworkProtocolField? field = mNetworkProtocolFieldList[i];
                if (field == null) return false;
                if (!field.GetValueByte(out dataByteArray)) return false;
                if (dataByteArray == null) return false;

                // Fields are written back to back in list order. bufferIndex only advances by each
                // field's actual byte count.
                Array.Copy(dataByteArray, 0, buffer, bufferIndex, dataByteArray.Length);
                bufferIndex += dataByteArray.Length;
            }

            return true;
        }

        /// <summary>
        /// Returns the first field with the given name, or null when none matches.
        /// </summary>
        private NetworkProtocolField? GetNetworkProtocolFieldByName(string name)
        {
            foreach (NetworkProtocolField fileds in mNetworkProtocolFieldList)
            {
                if (fileds.Name == name)
                {
                    return fileds;
                }
            }

            return null;
        }

        /// <summary>
        /// Logging is skipped when no log manager was given, and messages are prefixed with the
        /// class and function name.
        /// </summary>
        private void WriteLogError(string functionName, string infor)
        {
            if (mLogManager != null)
            {
                mLogManager.WriteLog(LOGTYPE.ERR, "[NetworkProtocolParserHLC][" + functionName + "]" + infor);
            }
        }

        /// <summary>
        /// Same prefix format as WriteLogError, but the caller chooses the log type.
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
