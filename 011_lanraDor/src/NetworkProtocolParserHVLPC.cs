/*
 * Parses and builds binary frames whose layout comes from the base class's ordered field list: a
 * head marker (the first field's default bytes), a length field, name and version fields,
 * fixed-width fields, one variable-width string or byte[] field, and a checksum as the last field.
 * OnParse reads either a byte stream, where frames must be found, checked and trimmed from the
 * buffer, or discrete packets that must each start with the head. Both paths run the same steps in
 * order: locate head, read length, check name and version, size the variable field, load every
 * field, verify the checksum, then collect names, titles and values and raise PacketReceived. The
 * field objects are shared state: each step overwrites their values, so the steps only work in
 * this order for one frame at a time. OnPacket goes the other way, filling the fields from named
 * values, setting length and checksum, and concatenating their bytes.
 */
using zenmeNo;

namespace lanraDor;

public class NetworkProtocolParserHVLPC : NetworkProtocolParser
{
    /// <summary>
    /// Whole frame size, set by CheckProtocolLength as the length-field value plus 6.
    /// </summary>
    private int mProtocolLength;
    /// <summary>
    /// Value read from the length field of the frame being parsed.
    /// </summary>
    private int mProtocolDataLength;
    /// <summary>
    /// Byte width of the variable string or byte[] field: frame size minus the summed FieldByteLen
    /// of all fields. SetNetworkProtocolValues depends on it, so CheckProtocolLength must run first
    /// for each frame.
    /// </summary>
    private int mProtocolVarLength;
    /// <summary>
    /// Cached default bytes of the first field, used as the sync pattern; loaded lazily on first
    /// use.
    /// </summary>
    private byte[] mNetworkProtocolHead;

    /// <summary>
    /// Passes the name and log to the base and also stores the log here for WriteLogError and
    /// WriteLog.
    /// </summary>
    public NetworkProtocolParserHVLPC(string clientName,NetworkProtocolLog logManager) : base(clientName,logManager)
    {
        mLogManager = logManager;
    }

    public override bool OnParse()
    {
        // The base class decides the mode; stream mode has to search for frame boundaries, packet
        // mode treats each buffer entry as one frame.
        if(IsStreamProtocol())
            return StreamProtocolParser();
       
        
        return PacketProtocolParser();
       
    }
    //
    // StreamProtocol Type
    //
    private bool StreamProtocolParser()
    {
        try
        {
            // No stream buffer or nothing to read yields false, meaning no work was done this
            // call.
            if(mStreamBuffer == null)
                return false;

            var data = mStreamBuffer.ReadTry();
            if(data == null)
                return false;
            // The analyzer returns how many leading bytes can be dropped; 0 means keep everything
            // and wait for more data.
            int parsedPos = OnClientAnalyzeStreamProtocolData(data);
            if(parsedPos > 0)
            {
                mStreamBuffer.Clear(parsedPos);
            }else if(parsedPos < 0)
            {
                mStreamBuffer.Clear();
            }
            // Returns true even when nothing was consumed, because an incomplete frame is not an
            // error.
            return true;

        }catch(Exception ex)
        {
            WriteLogError("StreamProtocolParser", ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Handles at most one frame per call, starting from the first head found, and returns the
    /// count of leading bytes to discard.
    /// </summary>
    private int OnClientAnalyzeStreamProtocolData(byte[] data)
    {
        try
        {
            if(mNetworkProtocolHead == null)
                GetNetworkProtocolHeadByte();

            // Without a head pattern no frame can ever be found, so all buffered bytes are
            // discarded.
            if(mNetworkProtocolHead == null)
                return data.Length;

            int headIndex;
            if(!FindNetworkProtocolHeadIndex(data, out headIndex))
            {
                // Keeps the last head-length bytes in case a head is split across reads. Example:
                // 100 bytes with a 4-byte head and no match returns 96, leaving 4 bytes.
                return Math.Max(0, data.Length - mNetworkProtocolHead.Count());
            }

            int protocolLen;
            int protocolDataLen;
            bool bError;
            if(!GetProtocolLengthFromPacketData(data, headIndex, out protocolLen, out protocolDataLen, out bError))
            {
                // A length field that failed to load, convert or match its fixed default means
                // this head is not a real frame start, so the bytes up to the end of the head are
                // dropped and the next search starts after it.
                if (bError)
                {
                    // Field{1365, 1366,}長度錯誤，發送端就填入錯誤，不會再來的封包了
                    return headIndex + mNetworkProtocolHead.Count();

                }
                    
                // Otherwise the frame is only incomplete: bytes before the head are dropped and
                // the head is kept until more data arrives.
                return headIndex;
            }
               
            
            
            // A name or version that differs from the configured defaults skips the whole frame as
            // given by its length field.
            if(!CheckProtocolName(data, headIndex))
                return headIndex + protocolLen;

            bool isLenFieldError = false;
            int endIndex;
            if(!CheckProtocolLength(data, headIndex, out endIndex, out isLenFieldError))
            {
                if (isLenFieldError)
                {
                    // Field{1365, 1366,}長度錯誤，發送端就填入錯誤，不會再來的封包了
                    return headIndex + mProtocolDataLength;
                }
                // The frame is not fully buffered yet; drop only the bytes before the head.
                return headIndex;
            }
                
            

            // From here the frame boundary is known, so any later failure discards exactly this
            // frame by returning endIndex.
            if(!SetNetworkProtocolValues(data, headIndex))
                return endIndex;
                
            if(!CheckProtocolCRC())
                return endIndex;

            List<string> names;
            if(!GetFieldNames(out names))
                return endIndex;

            List<string> titles;
            if(!GetFieldTitles(out titles))
                return endIndex;

            List<object> values;
            if(!GetFields(out values))
                return endIndex;


            // The handler's result is cast to bool but both outcomes return endIndex, so the frame
            // counts as consumed either way.
            if(PacketReceived != null)
            {
                // 打包一整包
                if(!(bool)PacketReceived.Invoke(mClientName, names, titles, values))
                    return endIndex;
            }
               
            return endIndex;

            

           

        }catch(Exception ex)
        {
            // Any exception discards the whole buffered chunk so one bad frame cannot block
            // parsing.
            WriteLogError("OnClientAnalyzeStreamProtocolData", ex.Message);
            return data.Length;
        }
    }

    //
    // PacketProtocol Type
    //
    private bool PacketProtocolParser()
    {
        try
        {
            if(mPacketBuffer == null)
                return false;

            // Each array returned by Read is parsed as one frame; results of individual frames are
            // not checked.
            byte[][] packets = mPacketBuffer.Read();
            if(packets == null)
                return false;

            foreach(var data in packets)
            {
                OnClientAnalyzePacketProtocolData(data);

                // 紀錄連線狀態
                if(mParsedTotalByteCount == 0)
                {
                    mParsedBeginReceivedDateTime = DateTime.Now;
                }
                mParsedTotalByteCount += data.Length;
                var sp = DateTime.Now - mParsedBeginReceivedDateTime;
                mParsedAvgSpeed = mParsedTotalByteCount / sp.TotalSeconds;
                
            }
            return true;

        }catch(Exception ex)
        {
            WriteLogError("PacketProtocolParser ", ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Same checks as the stream path, but any failure just rejects the packet, since nothing needs
    /// trimming.
    /// </summary>
    private bool OnClientAnalyzePacketProtocolData(byte[] data)
    {
        try
        {

            

            if(data == null) return false;
            // Frames shorter than 6 bytes are rejected before searching.
            if(data.Length < 6) return false;

            int headIndex;
            if(!FindNetworkProtocolHeadIndex(data, out headIndex))
                return false;


            // The head must sit at index 0; a packet with leading bytes before the head is
            // rejected.
            if(headIndex != 0)
                return false;
            
            int protocolLen;
            int protocolDataLen;
            bool bError;
            if (!GetProtocolLengthFromPacketData(data, headIndex, out protocolLen, out protocolDataLen, out bError))
                return false;

            if (!CheckProtocolName(data, headIndex))
                return false;

            if (!CheckProtocolName(data, headIndex))
                return false;

            int endIndex;
            if (!CheckProtocolLength(data, headIndex, out endIndex, out bError))
            {
                return false;
            }

            if (!SetNetworkProtocolValues(data, headIndex))
                return false;

            if(!CheckProtocolCRC())
                return false;


            List<string> names;
            if(!GetFieldNames(out names))
                return false;

            List<string> titles;
            if(!GetFieldTitles(out titles))
                return false;

            List<object> values;
            if(!GetFields(out values))
                return false;

  
            // With no handler the null-conditional gives null, which is not false, so the packet
            // still counts as parsed.
            if(PacketReceived?.Invoke(mClientName, names, titles, values) == false)
                return false;

           

            

            return true;

        }catch(Exception ex)
        {
            WriteLogError("OnClientAnalyzePacketProtocolData ", ex.Message);
        }
        return false;
    }

    /// <summary>
    /// Naive search that returns the first match. Positions from 0 up to data.Length minus head
    /// length minus 1 are tried, so a head must be followed by at least one byte; empty or too
    /// short data gives false.
    /// </summary>
    public bool FindNetworkProtocolHeadIndex(byte[] data, out int headIndex)
    {
        headIndex = 0;
        try
        {

            if (mNetworkProtocolHead == null)
                GetNetworkProtocolHeadByte();

            if (mNetworkProtocolHead == null) return false;

            bool bMatch;
            for (int i = 0; i < data.Length - mNetworkProtocolHead.Length; i++)
            {
                bMatch = true;
                for(int j = 0; j < mNetworkProtocolHead.Length; j++)
                {
                    if (data[i + j] != mNetworkProtocolHead[j])
                    {
                        bMatch = false;
                        break;
                    }
                        
                }
                if(bMatch)
                {
                    headIndex = i;
                    return true;
                }

            }
            return false;
        }catch(Exception ex)
        {

            WriteLogError("FindNetworkProtocolHeadIndex ", ex.Message);
        }
        return false;

    }

    /// <summary>
    /// Takes the first field's default value bytes as the head pattern; returns false when the list
    /// is null or empty or the first entry is null.
    /// </summary>
    private bool GetNetworkProtocolHeadByte()
    {
        if (mNetworkProtocolFieldList == null) return false;

        if(mNetworkProtocolFieldList.Count <= 0)
            return false;

        var field = mNetworkProtocolFieldList[0];
        if(field == null) return false;

        if (!field.GetDefaultValueByte(out mNetworkProtocolHead))
            return false;
        else
            return true;

    }

    /// <summary>
    /// Reads the head and length fields at headIndex. Returns false with isLenFieldError set when
    /// the value cannot be loaded or converted, and false without it when the data is merely too
    /// short.
    /// </summary>
    public bool GetProtocolLengthFromPacketData(byte[] data, int headIndex, out int protocolLen, out int protocolDataLen, out bool isLenFieldError)
    {
        protocolLen = protocolDataLen = 0;
        isLenFieldError = false;
        try
        {
            if(mNetworkProtocolFieldList == null) return false;

            if(mNetworkProtocolFieldList.Count < 2)
                return false;

            // The data must extend past the head and length fields, otherwise the length cannot be
            // read yet.
            if(data.Length <= headIndex + mNetworkProtocolFieldList[0].FieldByteLen + mNetworkProtocolFieldList[1].FieldByteLen )
                return false;

            var field1 = mNetworkProtocolFieldList[0];
            if(!field1.SetValueByte(data, headIndex))
            {
                isLenFieldError = true;
                return false;
            }
                
            var field2 = mNetworkProtocolFieldList[1];
            if(!field2.SetValueByte(data, headIndex + field1.FieldByteLen))
            {
                isLenFieldError = true;
                return false;
            }
                
            if(!field2.GetValueAsInt(out protocolDataLen))
            {
                //例外狀況，封包結尾不見時，封包內容為 - 56 88 81 CB 9E 00 03 6F 7B DB 4F 8E
                //其中 00 03為protocolDataLen
                isLenFieldError = true;
                return false;
            }

            // A nonzero default on the length field fixes the data length; any other value read is
            // treated as a length error.
            UInt16 defaultProtocolDataLen = Convert.ToUInt16(field2.DefaultValue);

            if(defaultProtocolDataLen != 0 && defaultProtocolDataLen != protocolDataLen)
            {
                isLenFieldError = true;
                return false;
            }
            
                


            // protocolLen = protocolDataLen + HeadSize + ProtocolLenSize
            protocolLen = protocolDataLen + mNetworkProtocolFieldList[0].FieldByteLen + mNetworkProtocolFieldList[1].FieldByteLen;

            // The frame is not complete yet; this is not an error, so isLenFieldError stays false.
            if(data.Length < headIndex + protocolLen)
                return false;

            return true;

        }catch (Exception ex)
        {
            WriteLogError("GetProtocolLengthFromPacketData ", ex.Message);
        }
        return false;   
    }

    /// <summary>
    /// Rereads head and length, then sets the length members and endIndex. endIndex stays headIndex
    /// on any failure; isLenFieldError is only ever set to false here.
    /// </summary>
    public bool CheckProtocolLength(byte[] data, int headIndex, out int endIndex, out bool isLenFieldError)
    {
        endIndex = headIndex;
        isLenFieldError = false;
        try
        {
            if(mNetworkProtocolFieldList == null) return false;
            if(mNetworkProtocolFieldList.Count < 2)
                return false;

            var head = mNetworkProtocolFieldList[0];
            if(!head.SetValueByte(data, headIndex))
                return false;
            var len = mNetworkProtocolFieldList[1];
            if(!len.SetValueByte(data, headIndex + head.FieldByteLen))
                return false;
            
            
            int protocolDataLen;
            if(!len.GetValueAsInt(out protocolDataLen))
            {
                
                return false;
            }

            // total length
            if(data.Length < protocolDataLen + 6 + headIndex)
                return false;

            mProtocolDataLength = protocolDataLen;
            mProtocolLength = protocolDataLen + 6;
            int fieldLen = 0;
            foreach(var field in mNetworkProtocolFieldList)
            {
                fieldLen += field.FieldByteLen;
            }
            // Example: data length 30 gives frame 36; if the fields' FieldByteLen sum to 26, the
            // variable field gets 10 bytes.
            mProtocolVarLength = mProtocolLength - fieldLen;
            endIndex = headIndex + protocolDataLen + 6;

            return true;



        }catch(Exception ex)
        {
            WriteLogError("CheckProtocolLength ", ex.Message);
        }
        return false;
    }

    /// <summary>
    /// Loads fields 0 to 3 at consecutive offsets and requires fields 2 and 3 to equal their
    /// defaults.
    /// </summary>
    public bool CheckProtocolName(byte[] data, int headIndex)
    {
        try
        {
            if(mNetworkProtocolFieldList == null) return false;

            var head = mNetworkProtocolFieldList[0];
            if(!head.SetValueByte(data, headIndex))
                return false;
            var len = mNetworkProtocolFieldList[1];
            if(!len.SetValueByte(data, headIndex + head.FieldByteLen))
                return false;
            var name = mNetworkProtocolFieldList[2];
            if(!name.SetValueByte(data, headIndex +  head.FieldByteLen + len.FieldByteLen))
                return false;
            var ver = mNetworkProtocolFieldList[3];
            if(!ver.SetValueByte(data, headIndex +  head.FieldByteLen + len.FieldByteLen + name.FieldByteLen))
                return false;

            if(name.DefaultValue == null) return false;
            if(ver.DefaultValue == null) return false;
            if(name.Value == null) return false;
            if(ver.Value == null) return false;

            // Unboxing casts require field 2 to hold a uint and field 3 a ushort; any other stored
            // type throws and the catch returns false.
            var nameDefault = (uint)name.DefaultValue;
            var verDefault = (ushort)ver.DefaultValue;
            var nameData = (uint)name.Value;
            var verData = (ushort)ver.Value;

            if(nameDefault != nameData)
                return false;

            if(verDefault != verData)
                return false;

            return true;


        }catch(Exception ex)
        {
            WriteLogError("CheckProtocolName ", ex.Message);
        }
        return false;
    }

    /// <summary>
    /// Loads every field in list order from headIndex. String and byte[] fields take
    /// mProtocolVarLength bytes copied into their own array; other fields read FieldByteLen bytes
    /// in place.
    /// </summary>
    public bool SetNetworkProtocolValues(byte[] data, int headIndex)
    {
        try
        {
            if(mNetworkProtocolFieldList == null) return false;

            int parsedIndex = headIndex;
            foreach(var field in mNetworkProtocolFieldList)
            {
                if(field.FieldType == typeof(string))
                {
                    var newData = new byte[mProtocolVarLength];
                    // Array.Copy throws if the variable field runs past the data, which the catch
                    // turns into false.
                    Array.Copy(data, parsedIndex, newData, 0, mProtocolVarLength);
                    field.SetStringValueByte(newData, 0);
                    parsedIndex += mProtocolVarLength;
                }else if(field.FieldType == typeof(byte[]))
                {
                    var newData = new byte[mProtocolVarLength];
                    Array.Copy(data, parsedIndex, newData, 0, mProtocolVarLength);
                    field.SetValueByte(newData, 0);
                    parsedIndex += mProtocolVarLength;
                }
                else
                {
                    field.SetValueByte(data, parsedIndex);
                    parsedIndex += field.FieldByteLen;
                }
            }

            return true;



        }catch(Exception ex)
        {
            WriteLogError("SetNetworkProtocolValues ", ex.Message);
        }
        return false;

    }

    /// <summary>
    /// Picks the checksum by the last field's Name; any unrecognised name falls back to CRC32, the
    /// same choice SetProtocolCRC makes when building.
    /// </summary>
    public bool CheckProtocolCRC()
    {
        if(mNetworkProtocolFieldList == null) return false;
        
        var field = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
        if(field == null) return false;

        
        if(field.Name == "CRC32")
            return CheckProtocolCRC32();
        else if(field.Name == "ZLibCRC32")
            return CheckProtocolZLibCRC32();
        else if(field.Name == "SUM")
            return CheckProtocolSUM();

        return CheckProtocolCRC32();

    }

    /// <summary>
    /// Concatenates value bytes of fields from mCheckFieldBeginIndex up to but not including the
    /// checksum field, then compares CRC.GetCRC32 of them with the checksum field's value.
    /// </summary>
    public bool CheckProtocolCRC32()
    {
        try
        {
            if(mNetworkProtocolFieldList == null) return false;

            var ms = new MemoryStream();
            for(int i = this.mCheckFieldBeginIndex; i < mNetworkProtocolFieldList.Count - 1; i++)
            {
                byte[] data;
                if(!mNetworkProtocolFieldList[i].GetValueByte(out data))
                    return false;

                if(data == null) return false;
                ms.Write(data, 0, data.Length);
            }

            var msArray = ms.ToArray();
            uint crc1 = CRC.GetCRC32(msArray, 0, (uint)msArray.Length);
            
            var data1 = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value;
            if(data1 == null) return false;
            // The checksum field must hold a boxed uint; another type throws and gives false.
            uint crc2 = (uint)data1;
            
            if(crc1 != crc2) return false;
            return true;
        }catch(Exception ex)
        {
            WriteLogError("CheckProtocolCRC ", ex.Message);
        }
        return false;
    }

    public bool CheckProtocolZLibCRC32()
    {
        try
        {
            if(mNetworkProtocolFieldList == null) return false;

            var ms = new MemoryStream();
            for(int i = this.mCheckFieldBeginIndex; i < mNetworkProtocolFieldList.Count - 1; i++)
            {
                byte[] data;
                if(!mNetworkProtocolFieldList[i].GetValueByte(out data))
                    return false;

                if(data == null) return false;
                ms.Write(data, 0, data.Length);
            }

            // Uses the Ionic CRC32 class on the same byte range as CheckProtocolCRC32.
            var crc = new Ionic.Crc.CRC32();
            // Writing leaves the stream at its end, so the position is reset or the CRC would be
            // computed over no bytes.
            ms.Position = 0;
            uint crc1 = (uint)crc.GetCrc32(ms);
            
            var data1 = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value;
            if(data1 == null) return false;
            uint crc2 = (uint)data1;
            
            if(crc1 != crc2) return false;
            return true;
        }catch(Exception ex)
        {
            WriteLogError("CheckProtocolCRC ", ex.Message);
        }
        return false;
    }

    /// <summary>
    /// Adds all covered bytes in a byte, which wraps modulo 256. Example: 0xF0 plus 0x20 gives
    /// 0x10.
    /// </summary>
    public bool CheckProtocolSUM()
    {
        try
        {

            if(mNetworkProtocolFieldList == null) return false;

            var field = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
            if(field == null) return false;
            

            var ms = new MemoryStream();
            for(int i = this.mCheckFieldBeginIndex; i < mNetworkProtocolFieldList.Count - 1; i++)
            {
                byte[] data;
                if(!mNetworkProtocolFieldList[i].GetValueByte(out data))
                    return false;

                if(data == null) return false;
                ms.Write(data, 0, data.Length);
            }


            byte[] bufs = ms.ToArray();
            byte sum = 0;
            foreach(byte v in bufs)
            {
                sum += v;
            }
            
            if(field.Value == null) return false;
            // The checksum field must hold a boxed byte for this comparison.
            if((byte)field.Value != sum) return false;
            return true;
        }catch(Exception ex)
        {
            WriteLogError("CheckProtocolCRC", ex.Message);
        }
        return false;

    }

    /// <summary>
    /// Mirrors CheckProtocolCRC: computes the checksum over the current field values and stores it
    /// in the last field, a uint for the CRC kinds and a byte for SUM.
    /// </summary>
    public bool SetProtocolCRC()
    {
        if(mNetworkProtocolFieldList == null) return false;

        var field = mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1];
        if(field == null) return false;

        if(field.Name == "CRC32")
        {
            uint crc32;
            if(!GetProtocolCRC32(out crc32))
                return false;

            mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value = crc32;  
            return true;
        }else if(field.Name == "ZLibCRC32")
        {
            uint crc32;
            if(!GetProtocolZLibCRC32(out crc32))
                return false;

            mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value = crc32;  
            return true;
        }
        else if (field.Name == "SUM")
        {
            byte sum;
            if(!GetProtocolSum(out sum))
                return false;

            mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value = sum;  
            return true;
        }
        
        // Default CRC32
        uint defaultCrc;
        if(!GetProtocolCRC32(out defaultCrc))
            return false;
        mNetworkProtocolFieldList[mNetworkProtocolFieldList.Count - 1].Value = defaultCrc;  
        return true;




    }

    /// <summary>
    /// Covers the same field range as CheckProtocolCRC32, so a frame built with this value verifies
    /// on receipt.
    /// </summary>
    public bool GetProtocolCRC32(out uint crc32)
    {
        crc32 = 0;
        try
        {
            if(mNetworkProtocolFieldList == null) return false;

            var ms = new MemoryStream();
            for(int i = this.mCheckFieldBeginIndex; i < mNetworkProtocolFieldList.Count - 1; i++)
            {
                byte[] data;
                if(!mNetworkProtocolFieldList[i].GetValueByte(out data))
                    return false;

                if(data == null) return false;
                ms.Write(data, 0, data.Length);
            }

            var bufs = ms.ToArray();
            crc32 = CRC.GetCRC32(bufs, 0, (uint)bufs.Length);
            return true;

        }catch(Exception ex)
        {
            WriteLogError("GetProtocolCRC32", ex.Message);
        }

        return false;

    }

    /// <summary>
    /// Ionic CRC32 over the same field range; the stream position is reset before reading.
    /// </summary>
    public bool GetProtocolZLibCRC32(out uint crc32)
    {
        crc32 = 0;
        try
        {
            if(mNetworkProtocolFieldList == null) return false;

            var ms = new MemoryStream();
            for(int i = this.mCheckFieldBeginIndex; i < mNetworkProtocolFieldList.Count - 1; i++)
            {
                byte[] data;
                if(!mNetworkProtocolFieldList[i].GetValueByte(out data))
                    return false;

                if(data == null) return false;
                ms.Write(data, 0, data.Length);
            }

            var crc = new Ionic.Crc.CRC32();
            ms.Position = 0;
            crc32 = (uint)crc.GetCrc32(ms);
            return true;

        }catch(Exception ex)
        {
            WriteLogError("GetProtocolZLibCRC32", ex.Message);
        }

        return false;

    }


    /// <summary>
    /// Byte sum over the same field range as CheckProtocolSUM, wrapping modulo 256.
    /// </summary>
    public bool GetProtocolSum(out byte sum)
    {
        sum = 0;
        try
        {
            if(mNetworkProtocolFieldList == null) return false;

            var ms = new MemoryStream();
            for(int i = this.mCheckFieldBeginIndex; i < mNetworkProtocolFieldList.Count - 1; i++)
            {
                byte[] data;
                if(!mNetworkProtocolFieldList[i].GetValueByte(out data))
                    return false;

                if(data == null) return false;
                ms.Write(data, 0, data.Length);
            }

            var bufs = ms.ToArray();
            sum = 0;
            foreach( byte b in bufs)
                sum += b;

            return true;

        }catch(Exception ex)
        {
            WriteLogError("GetProtocolSum", ex.Message);
        }

        return false;

    }


    /// <summary>
    /// Builds one frame from parallel name, title and value lists, which must all have the same
    /// count. Titles are only used for that count check.
    /// </summary>
    public bool OnPacket(List<string> names, List<string> titles, List<object> values, out byte[] buffer)
    {
        buffer = null;
        try
        {
            if(names.Count != titles.Count || names.Count != values.Count)
                return false;

            string varNameOfData = "";
            if(mNetworkProtocolFieldList == null) return false;
            // The first string or byte[] field in the list is taken as the variable field whose
            // value sets the frame size.
            foreach(var field in mNetworkProtocolFieldList)
            {
                if(field.Name == null)continue;

                if(field.FieldType == typeof(string) || field.FieldType == typeof(byte[]))
                {
                    varNameOfData = field.Name;
                    break;
                }
            }
            

            if (varNameOfData == "") return false;
            var index = -1;
            for(int i = 0; i < names.Count; ++i)
            {
                if (names[i] == varNameOfData)
                {
                    index = i;
                    break;
                }
            }
            

            // If no name matches, index stays -1, the indexer throws, and the catch returns false.
            var valueOfData = values[index];

            int varDataByteLen = 0;
            if(valueOfData.GetType() == typeof(string))
            {
                if(valueOfData is string ss)
                {
                    // For a string the character count is used as the byte length.
                    varDataByteLen = ss.Length;
                }else{
                    varDataByteLen = 0;
                }
                
            }else if(valueOfData.GetType() == typeof(byte[]))
            {
                if(valueOfData is byte[] ss)
                {
                    varDataByteLen = ss.Length;
                }else{
                    varDataByteLen = 0;
                }
            }else
            {
                return false;
            }

            // 計算固定欄位大小
            int fieldByteLen = 0;
            foreach(var field in mNetworkProtocolFieldList)
            {
                fieldByteLen += field.FieldByteLen;
            }

            // Frame size is the summed fixed widths plus the variable value's length.
            int totalByteLen = fieldByteLen + varDataByteLen;

            if (totalByteLen <= 0) return false;



            // 建立封包
            buffer = new byte[totalByteLen];

            // 初始化值
            for(int i = 0; i < mNetworkProtocolFieldList.Count; i++)
            {
                // Resetting to defaults first means fields absent from names, such as the head,
                // name and version, get their configured values.
                mNetworkProtocolFieldList[i].SetValueDefault();
            }

            var fieldCount = Math.Min(names.Count, values.Count);
            for(int i = 0; i < fieldCount; i++)
            {
                for(int j = 0; j < mNetworkProtocolFieldList.Count; j++)
                {
                    // Each name sets the first field with that name; names matching no field are
                    // ignored.
                    if(mNetworkProtocolFieldList[j].Name == names[i])
                    {
                        mNetworkProtocolFieldList[j].Value = values[i];
                        break;
                    }
                }
            }

            // 設定長度值
            int dataLen = totalByteLen - mNetworkProtocolFieldList[0].FieldByteLen - mNetworkProtocolFieldList[1].FieldByteLen;
            mNetworkProtocolFieldList[1].ValueStr = dataLen.ToString();

            // CRC 合成位置
            if(!SetProtocolCRC())
                return false;


            // 最後合併
            byte[] bufTmp = null;
            fieldCount = mNetworkProtocolFieldList.Count;
            int writeIndex = 0;
            for(int i = 0; i < fieldCount; i++)
            {
                var field = mNetworkProtocolFieldList[i];
                if(field == null) return false;

                if(!field.GetValueByte(out bufTmp))
                    return false;

                if(bufTmp == null) return false;

                // Field bytes are written back to back; if they exceed the preallocated size,
                // Array.Copy throws and the catch returns false.
                Array.Copy(bufTmp, 0, buffer, writeIndex, bufTmp.Length);
                writeIndex = writeIndex + bufTmp.Length;
            }

            return true;







        }catch(Exception ex)
        {
            WriteLogError("OnPacket ", ex.Message);
        }
        return false;

    }




    /// <summary>
    /// Returns the first field with the given name, or null when none matches or the list is null.
    /// </summary>
    private NetworkProtocolField? GetNetworkProtocolFieldByName(string name)
    {
        if(mNetworkProtocolFieldList == null) return null;
        foreach(var field in mNetworkProtocolFieldList)
        {
            if(field.Name == name)
                return field;
        }
        return null;
    }

    /// <summary>
    /// Prefixes messages with the class and function names in brackets; does nothing without a log
    /// manager.
    /// </summary>
    void WriteLogError(string functionName, string infor)
    {
        if(mLogManager != null)
        {
            mLogManager.WriteLog(LOGTYPE.ERR, "[NetworkProtocolParserHVLPC]["+functionName+"]"+infor);
        }
    }

    /// <summary>
    /// Same format as WriteLogError but with a caller-chosen log type.
    /// </summary>
    void WriteLog(LOGTYPE logType, string functionName, string infor)
    {
        if(mLogManager != null)
        {
            mLogManager.WriteLog(logType, "[NetworkProtocolParserHVLPC]["+functionName+"]"+infor);
        }
    }

}
