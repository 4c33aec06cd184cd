/*
 * Describes one typed field of a network protocol message and converts its value between text,
 * boxed objects and raw bytes. Setting FieldTypeStr chooses FieldType and resets Value.
 * DefaultValueStr and ValueStr then parse text according to that FieldType, so FieldTypeStr must
 * be set first, or those parses store only the text. Encoding goes through GetObjectValueByte and
 * decoding through SetObjectValueByte, which also back the length properties and the zero, default
 * and byte-stream setters. The four BigEndian classes at the end are marker types for FieldType:
 * values of those fields are still stored as plain UInt16, Int16, UInt32 or Int32, and only the
 * byte order on the wire differs.
 */
using System;

using zenmeNo;


namespace lanraDor
{
    /// <summary>
    /// State lives in plain settable properties with no locking. The string setters have side
    /// effects on FieldType, Value and DefaultValue, so assignment order matters when an instance
    /// is built from configuration.
    /// </summary>
    public class NetworkProtocolField
    {
        public string Name { get; set; }

        public string Title { get; set; }

        public string Unit { get; set; }

        #region FieldType

        /// <summary>
        /// Holds the trimmed type name as given, keeping its original case. Matching below is
        /// case-insensitive because it works on a lowercased copy.
        /// </summary>
        private string mFieldTypeStr;
        /// <summary>
        /// 控件类型
        /// string
        /// byte[]
        /// short
        /// int
        /// long
        /// float
        /// double
        /// byte
        /// UInt16
        /// UInt32
        /// UInt64
        /// Int16
        /// Int32
        /// Int64
        /// BEUInt16
        /// BEInt16
        /// BEUInt32
        /// BEInt32
        /// </summary>
        public string FieldTypeStr
        {
            get { return mFieldTypeStr; }
            set
            {
                // A null assignment is ignored entirely, so FieldType, Value and the stored name
                // keep their previous contents.
                if (value == null)
                    return;
                string sTmp = value;
                if (sTmp == null)
                    return;
                sTmp = sTmp.Trim();
                // The stored name is updated before matching, so an unrecognized name is still
                // kept here while FieldType and Value stay as they were.
                mFieldTypeStr = sTmp;
                // Lowercasing makes " UInt16 " and "uint16" select the same branch.
                sTmp = sTmp.ToLower();
                // Each recognized name sets FieldType and replaces Value with a zero of the
                // storage type, discarding any previous value; for example "BEUInt16" gives
                // FieldType BigEndianUInt16 and Value (UInt16)0.
                if ("string" == sTmp)
                {
                    FieldType = typeof (string);
                    Value = "";
                }
                else if ("byte[]" == sTmp)
                {
                    FieldType = typeof (byte[]);
                    Value = "";
                }
                else if ("short" == sTmp)
                {
                    FieldType = typeof (short);
                    Value = (short) 0;
                }
                else if ("int" == sTmp)
                {
                    FieldType = typeof (int);
                    Value = 0;
                }
                else if ("long" == sTmp)
                {
                    FieldType = typeof (long);
                    Value = 0L;
                }
                else if ("float" == sTmp)
                {
                    FieldType = typeof (float);
                    Value = 0f;
                }
                else if ("double" == sTmp)
                {
                    FieldType = typeof (double);
                    Value = 0d;
                }
                else if ("byte" == sTmp)
                {
                    FieldType = typeof (byte);
                    Value = (byte) 0;
                }
                else if ("uint16" == sTmp)
                {
                    FieldType = typeof (UInt16);
                    Value = (UInt16) 0;
                }
                else if ("uint32" == sTmp)
                {
                    FieldType = typeof (UInt32);
                    Value = (UInt32) 0;
                }
                else if ("uint64" == sTmp)
                {
                    FieldType = typeof (UInt64);
                    Value = (UInt64) 0;
                }
                else if ("int16" == sTmp)
                {
                    FieldType = typeof (Int16);
                    Value = (Int16) 0;
                }
                else if ("int32" == sTmp)
                {
                    FieldType = typeof (Int32);
                    Value = (Int32) 0;
                }
                else if ("int64" == sTmp)
                {
                    FieldType = typeof (Int64);
                    Value = (Int64) 0;
                }
                else if ("beuint16" == sTmp)
                {
                    // Big-endian names select the marker class as FieldType but store Value as the
                    // plain primitive, which is the form GetObjectValueByte and SetObjectValueByte
                    // work with for those types.
                    FieldType = typeof (BigEndianUInt16);
                    Value = (UInt16) 0;
                }
                else if ("beint16" == sTmp)
                {
                    FieldType = typeof (BigEndianInt16);
                    Value = (Int16) 0;
                }
                else if ("beuint32" == sTmp)
                {
                    FieldType = typeof (BigEndianUInt32);
                    Value = (UInt32) 0;
                }
                else if ("beint32" == sTmp)
                {
                    FieldType = typeof (BigEndianInt32);
                    Value = (Int32) 0;
                }
            }
        }

        /// <summary>
        /// 数据类型，由mFieldTypeStr得到
        /// </summary>
        public Type FieldType { get; set; }

        /// <summary>
        /// 打包后的长度，对UniCode、字节串来说，打包后、解包后的长度是不一样的
        /// </summary>
        public int FieldPackByteLen
        {
            get
            {
                // Text and byte-array fields have no fixed width, so their length is measured by
                // encoding the current Value; for a string this is the Encoding.Default byte
                // count, e.g. "abc" gives 3 under an ASCII-compatible encoding. A null Value or an
                // encoding failure yields 0.
                if (FieldType == typeof (string)
                    || FieldType == typeof (byte[]))
                {
                    Byte[] data;
                    if (!GetValuePackByte(out data))
                        return 0;
                    if (data == null)
                        return 0;
                    return data.Length;
                }
                else
                    return FieldByteLen;
            }
        }

        /// <summary>
        /// 值不打包，而是这个值的字节串长度
        /// </summary>
        public int FieldValueByteLen
        {
            get
            {
                // Same measurement as FieldPackByteLen but through GetValueByte; since
                // GetValuePackByte forwards to GetValueByte, both properties return the same
                // number.
                if (FieldType == typeof (string)
                    || FieldType == typeof (byte[]))
                {
                    Byte[] data;
                    if (!GetValueByte(out data))
                        return 0;
                    if (data == null)
                        return 0;
                    return data.Length;
                }
                else
                    return FieldByteLen;
            }
        }

        /// <summary>
        /// Cached or explicitly assigned width in bytes, where zero or less means derive it from
        /// FieldType. A positive value also fixes the decoded length of byte-array fields in
        /// SetObjectValueByte and the buffer size in SetValueZero.
        /// </summary>
        private int mFieldByteLen;

        /// <summary>
        /// 字符串、字节串打包后的长度，其他的则是非打包长度(无意义)
        /// </summary>
        public int FieldByteLen
        {
            get
            {
                // A positive cached or assigned width wins over the type table, so assigning
                // FieldByteLen = 6 on an int field makes this return 6, not 4.
                if (mFieldByteLen > 0)
                    return mFieldByteLen;
                else
                {
                    // The computed width is cached in mFieldByteLen and is not reset by
                    // FieldTypeStr, so a field read once as "int" still reports 4 after being
                    // switched to "short". Strings and byte arrays get 0, which is not positive,
                    // so they recompute on every read; an unknown FieldType leaves mFieldByteLen
                    // as it was.
                    if (FieldType == typeof (string))
                        mFieldByteLen = 0;
                    else if (FieldType == typeof (byte[]))
                        mFieldByteLen = 0;
                    else if (FieldType == typeof (short))
                        mFieldByteLen = 2;
                    else if (FieldType == typeof (int))
                        mFieldByteLen = 4;
                    else if (FieldType == typeof (long))
                        mFieldByteLen = 8;
                    else if (FieldType == typeof (float))
                        mFieldByteLen = 4;
                    else if (FieldType == typeof (double))
                        mFieldByteLen = 8;
                    else if (FieldType == typeof (byte))
                        mFieldByteLen = 1;
                    else if (FieldType == typeof (UInt16))
                        mFieldByteLen = 2;
                    else if (FieldType == typeof (UInt32))
                        mFieldByteLen = 4;
                    else if (FieldType == typeof (UInt64))
                        mFieldByteLen = 8;
                    else if (FieldType == typeof (Int16))
                        mFieldByteLen = 2;
                    else if (FieldType == typeof (Int32))
                        mFieldByteLen = 4;
                    else if (FieldType == typeof (Int64))
                        mFieldByteLen = 8;
                    else if (FieldType == typeof (BigEndianUInt16))
                        mFieldByteLen = 2;
                    else if (FieldType == typeof (BigEndianInt16))
                        mFieldByteLen = 2;
                    else if (FieldType == typeof (BigEndianUInt32))
                        mFieldByteLen = 4;
                    else if (FieldType == typeof (BigEndianInt32))
                        mFieldByteLen = 4;
                    return mFieldByteLen;
                }
            }
            // Assigning 0 or a negative number clears the override, so the next read recomputes
            // from FieldType; the override and the cache share this one field.
            set { mFieldByteLen = value; }
        }

        /// <summary>
        /// Raw default text as last assigned, including any 0x prefix, even when parsing it failed.
        /// </summary>
        private string mDefaultValueStr;

        /// <summary>
        /// 默认值
        /// </summary>
        public string DefaultValueStr
        {
            get { return mDefaultValueStr; }
            // Parsing depends on FieldType, so this setter must run after FieldTypeStr; while
            // FieldType is still null no branch matches and only the text is stored.
            set
            {
                // Null is ignored, leaving both the text and DefaultValue unchanged.
                if (value == null)
                    return;
                string sTmp = value;
                if (sTmp == null)
                    return;
                // A "0x" or "0X" prefix followed by at least one character selects hexadecimal
                // parsing of the rest. The bare string "0x" has length 2 and falls to the decimal
                // branch, where numeric parses fail.
                if (sTmp.Length > 2 && sTmp.Substring(0, 2).ToLower() == "0x")
                {
                    // sTmp drops the two prefix characters, e.g. "0x1F" becomes "1F", which
                    // HexNumber parses to 31 for an int field.
                    sTmp = value.Substring(2, value.Length - 2);
                    mDefaultValueStr = value;

                    // String fields keep the full text including the prefix, and byte-array fields
                    // always get an empty array whatever the text is.
                    if (FieldType == typeof (string))
                        DefaultValue = value;
                    else if (FieldType == typeof (byte[]))
                        DefaultValue = new byte[0];
                    else if (FieldType == typeof (short))
                    {
                        Int16 value2;
                        // HexNumber parsing into a signed type reads the digits as a
                        // two's-complement bit pattern, so "0xFFFF" on a short field yields -1.
                        // Invalid or overflowing digits leave DefaultValue at its previous value.
                        if (Int16.TryParse(sTmp, System.Globalization.NumberStyles.HexNumber, null,out value2))
                            DefaultValue = value2;
                    }
                    else if (FieldType == typeof (int))
                    {
                        Int32 value2;
                        if (Int32.TryParse(sTmp, System.Globalization.NumberStyles.HexNumber, null, out value2))
                            DefaultValue = value2;
                    }
                    else if(FieldType == typeof (long))
                    {
                        Int64 value2;
                        if (Int64.TryParse(sTmp, System.Globalization.NumberStyles.HexNumber, null, out value2))
                            DefaultValue = value2;
                    }
                    else if (FieldType == typeof(float))
                    {
                        // Hex text for float and double is parsed as a 64-bit integer and then
                        // converted numerically, so "0x10" gives 16.0, not the floating-point
                        // value whose bits are 0x10.
                        Int64 value2;
                        if (Int64.TryParse(sTmp, System.Globalization.NumberStyles.HexNumber, null, out value2))
                            DefaultValue = (float)value2;
                    }
                    else if (FieldType == typeof(double))
                    {
                        Int64 value2;
                        if (Int64.TryParse(sTmp, System.Globalization.NumberStyles.HexNumber, null, out value2))
                            DefaultValue = (double)value2;
                    }
                    else if (FieldType == typeof(byte))
                    {
                        byte value2;
                        if (byte.TryParse(sTmp, System.Globalization.NumberStyles.HexNumber, null, out value2))
                            DefaultValue = value2;
                    }
                    else if (FieldType == typeof(UInt16))
                    {
                        UInt16 value2;
                        if (UInt16.TryParse(sTmp, System.Globalization.NumberStyles.HexNumber, null, out value2))
                            DefaultValue = value2;
                    }
                    else if (FieldType == typeof(UInt32))
                    {
                        UInt32 value2;
                        if (UInt32.TryParse(sTmp, System.Globalization.NumberStyles.HexNumber, null, out value2))
                            DefaultValue = value2;
                    }
                    else if (FieldType == typeof(UInt64))
                    {
                        UInt64 value2;
                        if (UInt64.TryParse(sTmp, System.Globalization.NumberStyles.HexNumber, null, out value2))
                            DefaultValue = value2;
                    }
                    else if (FieldType == typeof(Int16))
                    {
                        Int16 value2;
                        if (Int16.TryParse(sTmp, System.Globalization.NumberStyles.HexNumber, null, out value2))
                            DefaultValue = value2;
                    }
                    else if (FieldType == typeof(Int32))
                    {
                        Int32 value2;
                        if (Int32.TryParse(sTmp, System.Globalization.NumberStyles.HexNumber, null, out value2))
                            DefaultValue = value2;
                    }
                    else if (FieldType == typeof(Int64))
                    {
                        Int64 value2;
                        if (Int64.TryParse(sTmp, System.Globalization.NumberStyles.HexNumber, null, out value2))
                            DefaultValue = value2;
                    }
                    else if(FieldType == typeof(BigEndianUInt16))
                    {
                        // The marker classes forward to the matching primitive TryParse, so the
                        // result is stored as a plain UInt16, matching how Value is stored for
                        // big-endian fields.
                        UInt16 value2;
                        if (BigEndianUInt16.TryParse(sTmp, System.Globalization.NumberStyles.HexNumber, null, out value2))
                            DefaultValue = value2;
                    }
                    else if (FieldType == typeof(BigEndianInt16))
                    {
                        Int16 value2;
                        if (BigEndianInt16.TryParse(sTmp, System.Globalization.NumberStyles.HexNumber, null, out value2))
                            DefaultValue = value2;
                    }
                    else if (FieldType == typeof(BigEndianUInt32))
                    {
                        UInt32 value2;
                        if (BigEndianUInt32.TryParse(sTmp, System.Globalization.NumberStyles.HexNumber, null, out value2))
                            DefaultValue = value2;
                    }
                    else if (FieldType == typeof(BigEndianInt32))
                    {
                        Int32 value2;
                        if (BigEndianInt32.TryParse(sTmp, System.Globalization.NumberStyles.HexNumber, null, out value2))
                            DefaultValue = value2;
                    }
                }
                else
                {
                    // Decimal path: text is parsed by the primitives' TryParse with the current
                    // culture's number format. A failed parse leaves DefaultValue unchanged while
                    // mDefaultValueStr already holds the new text.
                    mDefaultValueStr = value;
                    if (FieldType == typeof (string))
                        DefaultValue = value;
                    else if (FieldType == typeof (byte[]))
                        DefaultValue = new byte[0];
                    else if (FieldType == typeof (short))
                    {
                        Int16 value2;
                        if (Int16.TryParse(value,out value2))
                            DefaultValue = value2;
                    }
                    else if (FieldType == typeof (int))
                    {
                        Int32 value2;
                        if (Int32.TryParse(value, out value2))
                            DefaultValue = value2;
                    }
                    else if (FieldType == typeof (long))
                    {
                        Int64 value2;
                        if (Int64.TryParse(value, out value2))
                            DefaultValue = value2;
                    }
                    else if (FieldType == typeof(float))
                    {
                        // The decimal separator comes from the current culture, so the same text
                        // can parse differently on machines with different regional settings.
                        float value2;
                        if (float.TryParse(value, out value2))
                            DefaultValue = value2;
                    }
                    else if (FieldType == typeof(double))
                    {
                        double value2;
                        if (double.TryParse(value, out value2))
                            DefaultValue = value2;
                    }
                    else if (FieldType == typeof(byte))
                    {
                        byte value2;
                        if (byte.TryParse(value, out value2))
                            DefaultValue = value2;
                    }
                    else if (FieldType == typeof(UInt16))
                    {
                        UInt16 value2;
                        if (UInt16.TryParse(value, out value2))
                            DefaultValue = value2;
                    }
                    else if (FieldType == typeof(UInt32))
                    {
                        UInt32 value2;
                        if (UInt32.TryParse(value, out value2))
                            DefaultValue = value2;
                    }
                    else if (FieldType == typeof(UInt64))
                    {
                        UInt64 value2;
                        if (UInt64.TryParse(value, out value2))
                            DefaultValue = value2;
                    }
                    else if (FieldType == typeof(Int16))
                    {
                        Int16 value2;
                        if (Int16.TryParse(value, out value2))
                            DefaultValue = value2;
                    }
                    else if (FieldType == typeof(Int32))
                    {
                        Int32 value2;
                        if (Int32.TryParse(value, out value2))
                            DefaultValue = value2;
                    }
                    else if (FieldType == typeof(Int64))
                    {
                        Int64 value2;
                        if (Int64.TryParse(value, out value2))
                            DefaultValue = value2;
                    }
                    else if (FieldType == typeof(BigEndianUInt16))
                    {
                        UInt16 value2;
                        if (BigEndianUInt16.TryParse(value, out value2))
                            DefaultValue = value2;
                    }
                    else if (FieldType == typeof(BigEndianInt16))
                    {
                        Int16 value2;
                        if (BigEndianInt16.TryParse(value, out value2))
                            DefaultValue = value2;
                    }
                    else if (FieldType == typeof(BigEndianUInt32))
                    {
                        UInt32 value2;
                        if (BigEndianUInt32.TryParse(value, out value2))
                            DefaultValue = value2;
                    }
                    else if (FieldType == typeof(BigEndianInt32))
                    {
                        Int32 value2;
                        if (BigEndianInt32.TryParse(value, out value2))
                            DefaultValue = value2;
                    }
                }
            }
        }

        /// <summary>
        /// 默认值
        /// </summary>
        public Object DefaultValue { get; set; }

        /// <summary>
        /// Encodes DefaultValue with the same rules as the live value, including big-endian
        /// reversal driven by FieldType. A null default, never set or never successfully parsed,
        /// returns false with data null.
        /// </summary>
        public bool GetDefaultValueByte(out Byte[] data)
        {
            if (DefaultValue == null)
            {
                data = null;
                return false;
            }
            return GetObjectValueByte(DefaultValue, out data);
        }

        /// <summary>
        /// Text last assigned to ValueStr. It is not updated when Value changes by other means, so
        /// the two can disagree.
        /// </summary>
        private string mValueStr;

        /// <summary>
        /// 值的字符串结果
        /// </summary>
        public string ValueStr
        {
            get { return mValueStr; }
            set
            {
                // The text is stored before the null check, so assigning null clears ValueStr but
                // leaves Value as it was.
                mValueStr = value;
                if (value == null)
                    return;
                // Unlike DefaultValueStr there is no 0x handling here: "0x10" fails every numeric
                // parse and Value keeps its previous content.
                if (FieldType == typeof (string))
                    Value = value;
                else if (FieldType == typeof (byte[]))
                    Value = new byte[0];
                else if (FieldType == typeof (short))
                {
                    Int16 value2;
                    if (Int16.TryParse(value, out value2))
                        Value = value2;
                }
                else if (FieldType == typeof (int))
                {
                    Int32 value2;
                    if (Int32.TryParse(value, out value2))
                        Value = value2;
                }
                else if (FieldType == typeof(long))
                {
                    Int64 value2;
                    if (Int64.TryParse(value, out value2))
                        Value = value2;
                }
                else if (FieldType == typeof(float))
                {
                    float value2;
                    if (float.TryParse(value, out value2))
                        Value = value2;
                }
                else if (FieldType == typeof(double))
                {
                    double value2;
                    if (double.TryParse(value, out value2))
                        Value = value2;
                }
                else if (FieldType == typeof(byte))
                {
                    byte value2;
                    if (byte.TryParse(value, out value2))
                        Value = value2;
                }
                else if (FieldType == typeof(UInt16))
                {
                    UInt16 value2;
                    if (UInt16.TryParse(value, out value2))
                        Value = value2;
                }
                else if (FieldType == typeof(UInt32))
                {
                    UInt32 value2;
                    if (UInt32.TryParse(value, out value2))
                        Value = value2;
                }
                else if (FieldType == typeof(UInt64))
                {
                    UInt64 value2;
                    if (UInt64.TryParse(value, out value2))
                        Value = value2;
                }
                else if (FieldType == typeof(Int16))
                {
                    Int16 value2;
                    if (Int16.TryParse(value, out value2))
                        Value = value2;
                }
                else if (FieldType == typeof(Int32))
                {
                    Int32 value2;
                    if (Int32.TryParse(value, out value2))
                        Value = value2;
                }
                else if (FieldType == typeof(Int64))
                {
                    Int64 value2;
                    if (Int64.TryParse(value, out value2))
                        Value = value2;
                }
                else if (FieldType == typeof(BigEndianUInt16))
                {
                    UInt16 value2;
                    if (BigEndianUInt16.TryParse(value, out value2))
                        Value = value2;
                }
                else if (FieldType == typeof(BigEndianInt16))
                {
                    Int16 value2;
                    if (BigEndianInt16.TryParse(value, out value2))
                        Value = value2;
                }
                else if (FieldType == typeof(BigEndianUInt32))
                {
                    UInt32 value2;
                    if (BigEndianUInt32.TryParse(value, out value2))
                        Value = value2;
                }
                else if (FieldType == typeof(BigEndianInt32))
                {
                    Int32 value2;
                    if (BigEndianInt32.TryParse(value, out value2))
                        Value = value2;
                }
            }
        }
        /// <summary>
        /// 可以动态赋值，以方便控件
        /// </summary>
        public Object Value { get; set; }

        /// <summary>
        /// 将值转换为int型值，转换失败则返回false
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool GetValueAsInt(out int value)
        {
            // value is preset to 0, so every false return, including exceptions from parsing or
            // unboxing, reports 0.
            value = 0;
            try
            {
                // A null Value returns false with value 0.
                if (Value == null)
                    return false;

                // Each branch unboxes to the exact storage type, so Value must hold that type. An
                // int stored in a short field throws InvalidCastException, which is caught and
                // reported as false; text that int.Parse rejects is handled the same way.
                if (FieldType == typeof(string))
                    value = int.Parse((string)Value);
                else if (FieldType == typeof(byte[]))
                    value = 0;
                else if (FieldType == typeof(short))
                    value = (Int16)Value;
                else if (FieldType == typeof(int))
                    value = (Int32)Value;
                else if (FieldType == typeof(long))
                    value = (int)(Int64)Value;
                else if (FieldType == typeof(float))
                    value = (int)(float)Value;
                else if (FieldType == typeof(double))
                    value = (int)(double)Value;
                else if (FieldType == typeof(byte))
                    value = (byte)Value;
                else if (FieldType == typeof(UInt16))
                    value = (UInt16)Value;
                else if (FieldType == typeof(UInt32))
                    value = (int)(UInt32)Value;
                else if (FieldType == typeof(UInt64))
                    value = (int)(UInt64)Value;
                else if (FieldType == typeof(Int16))
                    value = (Int16)Value;
                else if (FieldType == typeof(Int32))
                    value = (Int32)Value;
                else if (FieldType == typeof(Int64))
                    value = (int)(Int64)Value;
                else if (FieldType == typeof(BigEndianUInt16))
                    value = (UInt16)Value;
                else if (FieldType == typeof(BigEndianInt16))
                    value = (Int16)Value;
                else if (FieldType == typeof(BigEndianUInt32))
                    value = (int)(UInt32)Value;
                else if (FieldType == typeof(BigEndianInt32))
                    value = (Int32)Value;
                // Reached for byte-array fields and for any FieldType not listed, both of which
                // report success with 0. In the default unchecked context wider integers keep
                // their low 32 bits, so a long 4294967297 gives 1 and a UInt32 4294967295 gives
                // -1.
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool GetValuePackByte(out byte[] data)
        {
            // Packing applies no extra transformation and yields exactly the bytes GetValueByte
            // produces.
            return GetValueByte(out data);
        }

        public bool GetValueByte(out byte[] data)
        {
            // Encodes the live Value; its runtime type picks the conversion, and FieldType only
            // decides big-endian reversal.
            return GetObjectValueByte(Value, out data);
        }


        /// <summary>
        /// 将值赋值为0，不是把内存清零
        /// </summary>
        public bool SetValueZero()
        {
            // Text fields are set to the empty string directly, without going through a byte
            // buffer.
            if (FieldType == typeof(string))
            {
                Value = "";
                return true;
            }

            // Other types get their zero by decoding a zero-filled buffer of FieldByteLen bytes,
            // so the result has the exact storage type SetObjectValueByte produces, e.g. (UInt16)0
            // for a BigEndianUInt16 field. A variable-length byte-array field gets an empty array;
            // with a positive override it gets that many zero bytes.
            byte[] data = new byte[FieldByteLen];
            Array.Clear(data,0,FieldByteLen);
            object objValue;
            // An unknown FieldType, or a width override smaller than the type needs, makes the
            // decode fail, and Value is left unchanged.
            if (!SetObjectValueByte(data, 0, FieldType, out objValue))
                return false;
            if (objValue == null)
                return false;
            Value = objValue;
            return true;
        }

        /// <summary>
        /// 将值赋为默认值
        /// </summary>
        /// <returns></returns>
        public bool SetValueDefault()
        {
            // Assigns the same object as DefaultValue, so for byte-array fields both properties
            // refer to one array and changing its contents through Value also changes the default.
            // A null default makes Value null and still returns true.
            Value = DefaultValue;
            return true;
        }

        /// <summary>
        /// 从数据字节流中复制值
        /// </summary>
        /// <param name="data"></param>
        /// <param name="startIndex"></param>
        /// <returns></returns>
        public bool SetValueByte(Byte[] data, int startIndex)
        {
            // Decodes according to FieldType. On failure Value is left untouched, so callers
            // should check the result before trusting Value.
            Object value;
            if (!SetObjectValueByte(data, startIndex, FieldType, out value))
                return false;
            Value = value;
            return true;
        }

        /// <summary>
        /// 从数据字节流中复制值,与SetValueByte的区别是，charactor用来接收整个剩下的字符，如果混了中文会有问题
        /// </summary>
        /// <param name="data"></param>
        /// <param name="startIndex"></param>
        /// <returns></returns>
        public bool SetStringValueByte(Byte[] data, int startIndex=0)
        {
            // Only text fields succeed here; for any other FieldType the call returns false and
            // Value is unchanged. Given the bytes "AB", 0, "CD" from index 0, this path yields all
            // five characters including the NUL, whereas SetValueByte yields "AB".
            Object value;
            if (!SetObjectStringValueByte(data, startIndex, FieldType, out value))
                return false;
            Value = value;
            return true;
        }


        /// <summary>
        /// 将具有本域数据类型的对象转换为字节串
        /// </summary>
        /// <param name="objectValue"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool GetObjectValueByte(Object objectValue, out Byte[] data)
        {
            // data starts null, so every failure path, including exceptions inside the try,
            // reports null.
            data = null;
            try
            {
                if (objectValue == null)
                    return false;
                // The branch is chosen by the runtime type of objectValue, not by FieldType, so an
                // int stored in a short field encodes to 4 bytes.
                if (objectValue.GetType() == typeof (string))
                {
                    string str = objectValue as string;
                    if (str == null)
                        return false;
                    // Text is encoded with Encoding.Default, which depends on the platform and
                    // machine, so non-ASCII text can produce different bytes and lengths on
                    // different systems.
                    data = System.Text.Encoding.Default.GetBytes(str);
                    return true;
                }
                if (objectValue.GetType() == typeof (byte[]))
                {
                    // The array itself is returned, not a copy, so writing into data modifies the
                    // Value or DefaultValue it came from.
                    data = (Byte[])objectValue;
                    return true;
                }
                if (objectValue.GetType() == typeof (short))
                {
                    // BitConverter writes in host byte order; on a little-endian host
                    // Array.Reverse turns that into network order, so (short)0x1234 becomes {0x12,
                    // 0x34} for a BigEndianInt16 field and stays {0x34, 0x12} otherwise.
                    data = BitConverter.GetBytes((short)objectValue);
                    if (FieldType == typeof(BigEndianInt16))
                        Array.Reverse(data);
                    return true;
                }
                if (objectValue.GetType() == typeof (int))
                {
                    data = BitConverter.GetBytes((int)objectValue);
                    if (FieldType == typeof(BigEndianInt32))
                        Array.Reverse(data);
                    return true;
                }
                // long, float, double and UInt64 values are always written in host byte order,
                // since no big-endian field type is 8 bytes wide.
                if (objectValue.GetType() == typeof (long))
                {
                    data = BitConverter.GetBytes((long)objectValue);
                    return true;
                }
                if (objectValue.GetType() == typeof (float))
                {
                    data = BitConverter.GetBytes((float) objectValue);
                    return true;
                }
                if (objectValue.GetType() == typeof (double))
                {
                    data = BitConverter.GetBytes((double)objectValue);
                    return true;
                }
                if (objectValue.GetType() == typeof(byte))
                {
                    // A single byte needs no ordering.
                    data = new byte[1];
                    data[0] = (byte) objectValue;
                    return true;
                }
                if (objectValue.GetType() == typeof(UInt16))
                {
                    data = BitConverter.GetBytes((UInt16)objectValue);
                    if (FieldType == typeof(BigEndianUInt16))
                        Array.Reverse(data);
                    return true;
                }
                if (objectValue.GetType() == typeof(UInt32))
                {
                    data = BitConverter.GetBytes((UInt32)objectValue);
                    if (FieldType == typeof(BigEndianUInt32))
                        Array.Reverse(data);
                    return true;
                }
                if (objectValue.GetType() == typeof(UInt64))
                {
                    data = BitConverter.GetBytes((UInt64)objectValue);
                    return true;
                }
                if (objectValue.GetType() == typeof (Int16))
                {
                    data = BitConverter.GetBytes((Int16) objectValue);
                    return true;
                }
                if (objectValue.GetType() == typeof (Int32))
                {
                    data = BitConverter.GetBytes((Int32) objectValue);
                    return true;
                }
                if (objectValue.GetType() == typeof (Int64))
                {
                    data = BitConverter.GetBytes((Int64) objectValue);
                    return true;
                }

                if (objectValue.GetType() == typeof (BigEndianUInt16))
                {
                    data = BitConverter.GetBytes((UInt16)objectValue);
                    return true;
                }
                if (objectValue.GetType() == typeof(BigEndianInt16))
                {
                    data = BitConverter.GetBytes((Int16)objectValue);
                    return true;
                }
                if (objectValue.GetType() == typeof(BigEndianUInt32))
                {
                    data = BitConverter.GetBytes((UInt32)objectValue);
                    return true;
                }
                if (objectValue.GetType() == typeof(BigEndianInt32))
                {
                    data = BitConverter.GetBytes((Int32)objectValue);
                    return true;
                }
                return false;
            }
            catch
            {
                // Any exception during encoding is reported as false with data null.
                return false;
            }
        }

        /// <summary>
        /// 从数据字节流中复制值，返回为传进去的数据类型
        /// </summary>
        /// <param name="data">字节流</param>
        /// <param name="startIndex">开始复制的地方</param>
        /// <param name="type">要创建的类型</param>
        /// <param name="objectValue">复制后值，类型为传进去的数据类型</param>
        /// <returns></returns>
        public bool SetObjectValueByte(Byte[] data, int startIndex, Type type, out Object objectValue)
        {
            // objectValue starts null, so every false return, including caught exceptions for an
            // out-of-range startIndex or a too-short buffer, leaves it null.
            objectValue = null;
            try
            {
                if (data == null)
                    return false;
                if (type == null)
                    return false;
                // Text is read as the run of printable ASCII bytes, 32 to 126, starting at
                // startIndex, and stops at the first other byte, so a NUL terminator or trailing
                // binary data is excluded; {0x41, 0x42, 0x00, 0x43} gives "AB". A non-printable
                // first byte gives the empty string and still returns true.
                if (type == typeof (string))
                {
                    int nAsciiLen = 0;
                    for (int i = startIndex; i < data.Length; i++)
                    {
                        if (data[i] < 32 || data[i] > 126)
                            break;
                        nAsciiLen++;
                    }
                    objectValue=System.Text.Encoding.Default.GetString(data, startIndex, nAsciiLen);
                    return true;
                }
                if (type == typeof (Byte[]))
                {
                    // With no positive width set, a byte-array field takes everything from
                    // startIndex to the end of data.
                    if (mFieldByteLen <= 0)
                    {
                        byte[] byteValue = new byte[data.Length - startIndex];
                        Array.Copy(data, startIndex, byteValue, 0, data.Length - startIndex);
                        objectValue = byteValue;
                    }
                    else
                    {
                        // With a positive width the result always has exactly that length, and if
                        // fewer bytes remain the tail stays zero; for example width 4, a 6-byte
                        // buffer and startIndex 4 copy two bytes and leave two zeros. The width is
                        // this instance's mFieldByteLen whatever type was passed.
                        byte[] byteValue = new byte[mFieldByteLen];
                        Array.Copy(data, startIndex, byteValue, 0, Math.Min(data.Length - startIndex, mFieldByteLen));
                        objectValue = byteValue;
                    }
                    return true;
                }
                if (type == typeof (short))
                {
                    // Fixed-width types are read in host byte order and throw, caught below, when
                    // fewer bytes remain than the type needs.
                    objectValue = BitConverter.ToInt16(data, startIndex);
                    return true;
                }
                if (type == typeof (int))
                {
                    objectValue = BitConverter.ToInt32(data, startIndex);
                    return true;
                }
                if (type == typeof (long))
                {
                    objectValue = BitConverter.ToInt64(data, startIndex);
                    return true;
                }
                if (type == typeof (float))
                {
                    objectValue = BitConverter.ToSingle(data, startIndex);
                    return true;
                }
                if (type == typeof (double))
                {
                    objectValue = BitConverter.ToDouble(data, startIndex);
                    return true;
                }
                if (type == typeof (byte))
                {
                    objectValue = data[startIndex];
                    return true;
                }
                if (type == typeof(UInt16))
                {
                    objectValue = BitConverter.ToUInt16(data, startIndex);
                    return true;
                }
                if (type == typeof(UInt32))
                {
                    objectValue = BitConverter.ToUInt32(data, startIndex);
                    return true;
                }
                if (type == typeof(UInt64))
                {
                    objectValue = BitConverter.ToUInt64(data, startIndex);
                    return true;
                }
                if (type == typeof (Int16))
                {
                    objectValue = BitConverter.ToInt16(data, startIndex);
                    return true;
                }
                if (type == typeof (Int32))
                {
                    objectValue = BitConverter.ToInt32(data, startIndex);
                    return true;
                }
                if (type == typeof (Int64))
                {
                    objectValue = BitConverter.ToInt64(data, startIndex);
                    return true;
                }
                if (type == typeof (BigEndianUInt16))
                {
                    // Big-endian types copy their 2 or 4 bytes out, reverse them and convert, so
                    // on a little-endian host {0x12, 0x34} decodes to 0x1234. The result is the
                    // plain primitive, not the marker class.
                    Byte[] newData = new byte[2];
                    Array.Copy(data, startIndex, newData, 0, 2);
                    Array.Reverse(newData);
                    objectValue = BitConverter.ToUInt16(newData, 0);
                    return true;
                }
                if (type == typeof (BigEndianInt16))
                {
                    Byte[] newData = new byte[2];
                    Array.Copy(data, startIndex, newData, 0, 2);
                    Array.Reverse(newData);
                    objectValue = BitConverter.ToInt16(newData, 0);
                    return true;
                }
                if (type == typeof (BigEndianUInt32))
                {
                    Byte[] newData = new byte[4];
                    Array.Copy(data, startIndex, newData, 0, 4);
                    Array.Reverse(newData);
                    objectValue = BitConverter.ToUInt32(newData, 0);
                    return true;
                }
                if (type == typeof (BigEndianInt32))
                {
                    Byte[] newData = new byte[4];
                    Array.Copy(data, startIndex, newData, 0, 4);
                    Array.Reverse(newData);
                    objectValue = BitConverter.ToInt32(newData, 0);
                    return true;
                }
                // Any type outside the supported list returns false with objectValue still null.
                return false;
            }
            catch
            {
                // Exceptions from BitConverter or Array.Copy on a short buffer or a bad startIndex
                // end here as false.
                return false;
            }
        }

        /// <summary>
        /// 从数据字节流中复制值，返回为传进去的数据类型
        /// </summary>
        /// <param name="data">字节流</param>
        /// <param name="startIndex">开始复制的地方</param>
        /// <param name="type">要创建的类型</param>
        /// <param name="objectValue">复制后值，类型为传进去的数据类型</param>
        /// <returns></returns>
        public bool SetObjectStringValueByte(Byte[] data, int startIndex, Type type, out Object objectValue)
        {
            objectValue = null;
            try
            {
                if (data == null)
                    return false;
                if (type == null)
                    return false;
                if (type == typeof (string))
                {
                    // Decodes every byte from startIndex to the end with Encoding.Default, control
                    // characters included. A startIndex equal to data.Length gives the empty
                    // string, and a larger one throws and returns false.
                    objectValue = System.Text.Encoding.Default.GetString(data, startIndex, data.Length - startIndex);
                    return true;
                }
                // Non-text types are not handled by this path.
                return false;
            }
            catch
            {
                return false;
            }
        }

        #endregion

    }

    #region 用于可视化界面编辑的类型

    /// <summary>
    /// Marker type selected as FieldType for a 16-bit unsigned field that is big-endian on the
    /// wire. It holds no data, and its TryParse overloads forward to UInt16 so the parsing code can
    /// treat it like the primitives.
    /// </summary>
    public class BigEndianUInt16
    {
        static public bool TryParse(string s, out UInt16 result)
        {
            return UInt16.TryParse(s, out result);
        }
        /// <summary>
        /// This style overload is the one DefaultValueStr calls for 0x-prefixed hex text.
        /// </summary>
        static public bool TryParse(string s, System.Globalization.NumberStyles style, System.IFormatProvider provider, out UInt16 result)
        {
            return UInt16.TryParse(s, style, provider, out result);
        }
    }
    /// <summary>
    /// Marker type for a 32-bit unsigned big-endian field; parsing forwards to UInt32.
    /// </summary>
    public class BigEndianUInt32
    {
        static public bool TryParse(string s, out UInt32 result)
        {
            return UInt32.TryParse(s, out result);
        }
        static public bool TryParse(string s, System.Globalization.NumberStyles style, System.IFormatProvider provider, out UInt32 result)
        {
            return UInt32.TryParse(s, style, provider, out result);
        }
    }
    /// <summary>
    /// Marker type for a 16-bit signed big-endian field; parsing forwards to Int16, so hex "FFFF"
    /// gives -1.
    /// </summary>
    public class BigEndianInt16
    {
        static public bool TryParse(string s, out Int16 result)
        {
            return Int16.TryParse(s, out result);
        }
        static public bool TryParse(string s, System.Globalization.NumberStyles style, System.IFormatProvider provider, out Int16 result)
        {
            return Int16.TryParse(s, style, provider, out result);
        }
    }
    /// <summary>
    /// Marker type for a 32-bit signed big-endian field; parsing forwards to Int32.
    /// </summary>
    public class BigEndianInt32
    {
        static public bool TryParse(string s, out Int32 result)
        {
            return Int32.TryParse(s, out result);
        }
        static public bool TryParse(string s, System.Globalization.NumberStyles style, System.IFormatProvider provider, out Int32 result)
        {
            return Int32.TryParse(s, style, provider, out result);
        }
    }

    #endregion
}
