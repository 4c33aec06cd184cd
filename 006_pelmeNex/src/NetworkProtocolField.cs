/*
 * Describes one typed field of a binary protocol and converts it between text, boxed .NET values
 * and bytes. Setting FieldTypeStr picks FieldType from a type name and resets Value to a zero of
 * that type. DefaultValueStr and ValueStr then parse text into DefaultValue and Value according to
 * FieldType, so the type must be set first. FieldByteLen gives the encoded width, derived from
 * FieldType when no positive length was configured. GetObjectValueByte encodes a value into bytes
 * and SetObjectValueByte decodes bytes at an offset back into a boxed value, with BigEndianUInt16
 * acting as a type marker that swaps the byte order of a UInt16. The byte conversion methods catch
 * exceptions and report failure as false.
 */
using System;
using System.Linq;
using System.Text;

namespace pelmeNex
{
    /// <summary>
    /// 网络协议字段类
    /// </summary>
    public class NetworkProtocolField
    {
        /// <summary>
        /// 字段名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 字段描述
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string Unit { get; set; }

        // 字段配置值

        /// <summary>
        /// 变量类型Str
        /// </summary>
        private string mFieldTypeStr;
        /// <summary>
        /// 变量类型Str
        /// </summary>
        public string FieldTypeStr
        {
            // Returns the trimmed name as it was given, keeping its original letter case; only the
            // comparisons in the setter ignore case.
            get
            {
                return mFieldTypeStr;
            }
            set
            {
                // A null name throws at the Trim call below, because nothing checks for null
                // first.
                string FieldTypeStr = value;

                FieldTypeStr = FieldTypeStr.Trim();
                // The trimmed text is stored before lowercasing, so FieldTypeStr reads back as,
                // for example, "BEUInt16" while matching uses "beuint16".
                mFieldTypeStr = FieldTypeStr;

                // Names are compared after lowercasing, so "Float", " float " and "FLOAT" all
                // select Single. A name that matches no branch keeps the stored text but leaves
                // FieldType and Value as they were.
                FieldTypeStr = FieldTypeStr.ToLower();

                if ("string" == FieldTypeStr)
                {
                    // Each branch also replaces Value with a zero of the chosen type, so changing
                    // the type discards any earlier Value. Callers that need a parsed value must
                    // set ValueStr or DefaultValueStr afterwards.
                    FieldType = typeof(String);
                    Value = "";
                    return;
                }
                else if ("byte[]" == FieldTypeStr)
                {
                    // Value is reset to an empty string here. GetObjectValueByte picks its branch
                    // by Value's runtime type, so until Value is replaced it encodes through the
                    // String branch as zero bytes.
                    FieldType = typeof(Byte[]);
                    Value = "";
                    return;
                }
                else if ("short" == FieldTypeStr)
                {
                    // "short" and "int16" both map to Int16, and the int/int32 and long/int64
                    // pairs behave the same way. Each alias in a pair gives an identical FieldType
                    // and Value.
                    FieldType = typeof(System.Int16);
                    Value = (System.Int16)0;
                    return;
                }
                else if ("int" == FieldTypeStr)
                {
                    FieldType = typeof(System.Int32);
                    Value = (System.Int32)0;
                    return;
                }
                else if ("long" == FieldTypeStr)
                {
                    FieldType = typeof(System.Int64);
                    Value = (System.Int64)0;
                    return;
                }
                else if ("float" == FieldTypeStr)
                {
                    FieldType = typeof(System.Single);
                    Value = (System.Single)0;
                    return;
                }
                else if ("double" == FieldTypeStr)
                {
                    FieldType = typeof(System.Double);
                    Value = (System.Double)0;
                    return;
                }

                else if ("byte" == FieldTypeStr)
                {
                    FieldType = typeof(System.Byte);
                    Value = (System.Byte)0;
                    return;
                }
                else if ("uint16" == FieldTypeStr)
                {
                    // Unsigned types are recognised only in the uint16/uint32/uint64 spellings;
                    // "ushort" or "uint" match nothing.
                    FieldType = typeof(UInt16);
                    Value = (UInt16)0;
                    return;
                }
                else if ("uint32" == FieldTypeStr)
                {
                    FieldType = typeof(System.UInt32);
                    Value = (System.UInt32)0;
                    return;
                }
                else if ("uint64" == FieldTypeStr)
                {
                    FieldType = typeof(System.UInt64);
                    Value = (System.UInt64)0;
                    return;
                }
                else if ("int16" == FieldTypeStr)
                {
                    FieldType = typeof(System.Int16);
                    Value = (System.Int16)0;
                    return;
                }
                else if ("int32" == FieldTypeStr)
                {
                    FieldType = typeof(System.Int32);
                    Value = (System.Int32)0;
                    return;
                }
                else if ("int64" == FieldTypeStr)
                {
                    FieldType = typeof(System.Int64);
                    Value = (System.Int64)0;
                    return;
                }
                else if ("beuint16" == FieldTypeStr)
                {
                    // FieldType holds the marker type BigEndianUInt16, but Value is a plain
                    // UInt16. The byte conversions check FieldType to decide whether to swap the
                    // two bytes.
                    FieldType = typeof(BigEndianUInt16);
                    Value = (UInt16)0;
                    return;
                }

            }
        }
        /// <summary>
        /// 变量类型
        /// </summary>
        public System.Type FieldType { get; set; }
        /// <summary>
        /// 默认值Str
        /// </summary>
        private string mDefaultValueStr;
        /// <summary>
        /// 默认值Str
        /// </summary>
        public string DefaultValueStr
        {
            // Returns the text exactly as assigned, including any 0x prefix.
            get
            {
                return mDefaultValueStr;
            }
            set
            {
                // A null value throws at the Length check. Text longer than two characters that
                // starts with 0x or 0X is read as hexadecimal. Shorter text such as "0x" falls to
                // the decimal branch and fails to parse there.
                string DefaultValueStr = value;
                // 判断DefaultValue是否以0x开头，若是，重新转换为10进制
                if (DefaultValueStr.Length > 2
                    && DefaultValueStr.Substring(0, 2).ToLower() == "0x")
                {
                    // Strips the prefix: "0x1F" becomes "1F", which the Int32 branch parses with
                    // HexNumber to 31.
                    DefaultValueStr = value.Substring(2, value.Length - 2);

                    // The stored text keeps the prefix, so the getter returns "0x1F", not "1F".
                    mDefaultValueStr = value;

                    // Every branch tests FieldType, so FieldTypeStr must be assigned before this
                    // property. If FieldType is still null, no branch matches and DefaultValue
                    // stays unchanged.
                    if (FieldType == typeof(String))
                    {
                        // A String field keeps the full text, prefix included, as its default.
                        DefaultValue = value;
                    }
                    else if (FieldType == typeof(Byte[]))
                    {
                        // Byte[] defaults are always an empty array; the text is not decoded into
                        // bytes.
                        DefaultValue = new Byte[0];
                    }
                    else if (FieldType == typeof(System.Int16))
                    {
                        System.Int16 tempValue;
                        // HexNumber parsing of a signed type reads the digits as a
                        // two's-complement bit pattern, so "0xFFFF" gives -1 for Int16 and
                        // "0x8000" gives -32768. A failed parse, such as too many digits or a
                        // non-hex character, leaves DefaultValue as it was.
                        if (System.Int16.TryParse(DefaultValueStr, System.Globalization.NumberStyles.HexNumber, null, out tempValue))
                        {
                            DefaultValue = tempValue;
                        }
                    }
                    else if (FieldType == typeof(System.Int32))
                    {
                        System.Int32 tempValue;
                        if (System.Int32.TryParse(DefaultValueStr, System.Globalization.NumberStyles.HexNumber, null, out tempValue))
                        {
                            DefaultValue = tempValue;
                        }
                    }
                    else if (FieldType == typeof(System.Int64))
                    {
                        System.Int64 tempValue;
                        if (System.Int64.TryParse(DefaultValueStr, System.Globalization.NumberStyles.HexNumber, null, out tempValue))
                        {
                            DefaultValue = tempValue;
                        }
                    }
                    else if (FieldType == typeof(System.Single))
                    {
                        System.Int64 tempValue;
                        // Hex text for a float is parsed as a 64-bit integer and then converted
                        // numerically, so "0x10" yields 16.0f. The digits are not read as an IEEE
                        // bit pattern.
                        if (System.Int64.TryParse(DefaultValueStr, System.Globalization.NumberStyles.HexNumber, null, out tempValue))
                        {
                            DefaultValue = (System.Single)tempValue;
                        }
                    }
                    else if (FieldType == typeof(System.Double))
                    {
                        System.Int64 tempValue;
                        // Uses the same integer-then-convert route as Single: "0xFF" gives 255.0.
                        if (System.Int64.TryParse(DefaultValueStr, System.Globalization.NumberStyles.HexNumber, null, out tempValue))
                        {
                            DefaultValue = (System.Double)tempValue;
                        }
                    }
                    else if (FieldType == typeof(System.Byte))
                    {
                        System.Byte tempValue;
                        // Byte accepts at most the value 0xFF: "0xFF" gives 255, while "0x100"
                        // fails and leaves DefaultValue unchanged.
                        if (System.Byte.TryParse(DefaultValueStr, System.Globalization.NumberStyles.HexNumber, null, out tempValue))
                        {
                            DefaultValue = tempValue;
                        }
                    }
                    else if (FieldType == typeof(UInt16))
                    {
                        UInt16 tempValue;
                        if (UInt16.TryParse(DefaultValueStr, System.Globalization.NumberStyles.HexNumber, null, out tempValue))
                        {
                            DefaultValue = tempValue;
                        }
                    }
                    else if (FieldType == typeof(System.UInt32))
                    {
                        System.UInt32 tempValue;
                        if (System.UInt32.TryParse(DefaultValueStr, System.Globalization.NumberStyles.HexNumber, null, out tempValue))
                        {
                            DefaultValue = tempValue;
                        }
                    }
                    else if (FieldType == typeof(System.UInt64))
                    {
                        System.UInt64 tempValue;
                        if (System.UInt64.TryParse(DefaultValueStr, System.Globalization.NumberStyles.HexNumber, null, out tempValue))
                        {
                            DefaultValue = tempValue;
                        }
                    }
                    else if (FieldType == typeof(System.Int16))
                    {
                        System.Int16 tempValue;
                        if (System.Int16.TryParse(DefaultValueStr, System.Globalization.NumberStyles.HexNumber, null, out tempValue))
                        {
                            DefaultValue = tempValue;
                        }
                    }
                    else if (FieldType == typeof(System.Int32))
                    {
                        System.Int32 tempValue;
                        if (System.Int32.TryParse(DefaultValueStr, System.Globalization.NumberStyles.HexNumber, null, out tempValue))
                        {
                            DefaultValue = tempValue;
                        }
                    }
                    else if (FieldType == typeof(System.Int64))
                    {
                        System.Int64 tempValue;
                        if (System.Int64.TryParse(DefaultValueStr, System.Globalization.NumberStyles.HexNumber, null, out tempValue))
                        {
                            DefaultValue = tempValue;
                        }
                    }
                    else if (FieldType == typeof(BigEndianUInt16))
                    {
                        UInt16 tempValue;
                        // Parses into a UInt16 through the marker's TryParse, so "0x1234" stores
                        // 4660 as a UInt16. Byte order is applied only when the value is encoded.
                        if (BigEndianUInt16.TryParse(DefaultValueStr, System.Globalization.NumberStyles.HexNumber, null, out tempValue))
                        {
                            DefaultValue = tempValue;
                        }
                    }

                }
                else
                {
                    // On the decimal path the full text is both stored and parsed.
                    mDefaultValueStr = value;

                    if (FieldType == typeof(String))
                    {
                        DefaultValue = value;
                    }
                    else if (FieldType == typeof(Byte[]))
                    {
                        DefaultValue = new Byte[0];
                    }
                    else if (FieldType == typeof(System.Int16))
                    {
                        System.Int16 tempValue;
                        // Out-of-range text such as "70000" fails for Int16 and leaves
                        // DefaultValue unchanged, which is still null if nothing set it earlier.
                        if (System.Int16.TryParse(value, out tempValue))
                        {
                            DefaultValue = tempValue;
                        }
                    }
                    else if (FieldType == typeof(System.Int32))
                    {
                        System.Int32 tempValue;
                        if (System.Int32.TryParse(value, out tempValue))
                        {
                            DefaultValue = tempValue;
                        }
                    }
                    else if (FieldType == typeof(System.Int64))
                    {
                        System.Int64 tempValue;
                        if (System.Int64.TryParse(value, out tempValue))
                        {
                            DefaultValue = tempValue;
                        }
                    }
                    else if (FieldType == typeof(System.Single))
                    {
                        System.Single tempValue;
                        // This TryParse overload uses the current culture, so the meaning of "1.5"
                        // or "1,5" depends on the machine's culture settings.
                        if (System.Single.TryParse(value, out tempValue))
                        {
                            DefaultValue = tempValue;
                        }
                    }
                    else if (FieldType == typeof(System.Double))
                    {
                        System.Double tempValue;
                        if (System.Double.TryParse(value, out tempValue))
                        {
                            DefaultValue = tempValue;
                        }
                    }
                    else if (FieldType == typeof(System.Byte))
                    {
                        System.Byte tempValue;
                        // Byte accepts 0 to 255; "-1" or "256" fails.
                        if (System.Byte.TryParse(value, out tempValue))
                        {
                            DefaultValue = tempValue;
                        }
                    }
                    else if (FieldType == typeof(UInt16))
                    {
                        UInt16 tempValue;
                        if (UInt16.TryParse(value, out tempValue))
                        {
                            DefaultValue = tempValue;
                        }
                    }
                    else if (FieldType == typeof(System.UInt32))
                    {
                        System.UInt32 tempValue;
                        if (System.UInt32.TryParse(value, out tempValue))
                        {
                            DefaultValue = tempValue;
                        }
                    }
                    else if (FieldType == typeof(System.UInt64))
                    {
                        System.UInt64 tempValue;
                        if (System.UInt64.TryParse(value, out tempValue))
                        {
                            DefaultValue = tempValue;
                        }
                    }
                    else if (FieldType == typeof(System.Int16))
                    {
                        System.Int16 tempValue;
                        if (System.Int16.TryParse(value, out tempValue))
                        {
                            DefaultValue = tempValue;
                        }
                    }
                    else if (FieldType == typeof(System.Int32))
                    {
                        System.Int32 tempValue;
                        if (System.Int32.TryParse(value, out tempValue))
                        {
                            DefaultValue = tempValue;
                        }
                    }
                    else if (FieldType == typeof(System.Int64))
                    {
                        System.Int64 tempValue;
                        if (System.Int64.TryParse(value, out tempValue))
                        {
                            DefaultValue = tempValue;
                        }
                    }
                    else if (FieldType == typeof(BigEndianUInt16))
                    {
                        UInt16 tempValue;
                        // Decimal text for the big-endian marker parses to a plain UInt16, just as
                        // in the uint16 branch.
                        if (BigEndianUInt16.TryParse(value, out tempValue))
                        {
                            DefaultValue = tempValue;
                        }
                    }

                }
            }
        }
        /// <summary>
        /// 默认值
        /// </summary>
        public Object DefaultValue { get; set; }

        // 字段解析值(即用户修改的值)
        public string ValueStr
        {
            // Returns the last assigned text even when parsing it failed, so ValueStr and Value
            // can disagree.
            get
            {
                return mValueStr;
            }
            set
            {
                // The raw text is stored before parsing, so it is kept even if no branch accepts
                // it.
                mValueStr = value;

                string FieldValueStr = value;
                // Unlike DefaultValueStr, there is no 0x handling here: "0x10" fails every numeric
                // TryParse and Value keeps its previous content. The branch is chosen from
                // FieldType, so FieldTypeStr must be set first.
                if (FieldType == typeof(String))
                {
                    // For a String field, a null assignment sets Value to null, which
                    // GetValueAsInt and GetObjectValueByte then report as failure.
                    Value = value;
                }
                else if (FieldType == typeof(Byte[]))
                {
                    // Byte[] fields ignore the text and get a new empty array.
                    Value = new Byte[0];
                }
                else if (FieldType == typeof(System.Int16))
                {
                    System.Int16 tempValue;
                    if (System.Int16.TryParse(FieldValueStr, out tempValue))
                    {
                        Value = tempValue;
                    }
                }
                else if (FieldType == typeof(System.Int32))
                {
                    System.Int32 tempValue;
                    if (System.Int32.TryParse(FieldValueStr, out tempValue))
                    {
                        Value = tempValue;
                    }
                }
                else if (FieldType == typeof(System.Int64))
                {
                    System.Int64 tempValue;
                    if (System.Int64.TryParse(FieldValueStr, out tempValue))
                    {
                        Value = tempValue;
                    }
                }
                else if (FieldType == typeof(System.Single))
                {
                    System.Single tempValue;
                    // Parsing here is culture-dependent in the same way as for the default value.
                    if (System.Single.TryParse(FieldValueStr, out tempValue))
                    {
                        Value = tempValue;
                    }
                }
                else if (FieldType == typeof(System.Double))
                {
                    System.Double tempValue;
                    if (System.Double.TryParse(FieldValueStr, out tempValue))
                    {
                        Value = tempValue;
                    }
                }
                else if (FieldType == typeof(System.Byte))
                {
                    System.Byte tempValue;
                    if (System.Byte.TryParse(FieldValueStr, out tempValue))
                    {
                        Value = tempValue;
                    }
                }
                else if (FieldType == typeof(UInt16))
                {
                    UInt16 tempValue;
                    if (UInt16.TryParse(FieldValueStr, out tempValue))
                    {
                        Value = tempValue;
                    }
                }
                else if (FieldType == typeof(System.UInt32))
                {
                    System.UInt32 tempValue;
                    if (System.UInt32.TryParse(FieldValueStr, out tempValue))
                    {
                        Value = tempValue;
                    }
                }
                else if (FieldType == typeof(System.UInt64))
                {
                    System.UInt64 tempValue;
                    if (System.UInt64.TryParse(FieldValueStr, out tempValue))
                    {
                        Value = tempValue;
                    }
                }
                else if (FieldType == typeof(System.Int16))
                {
                    System.Int16 tempValue;
                    if (System.Int16.TryParse(FieldValueStr, out tempValue))
                    {
                        Value = tempValue;
                    }
                }
                else if (FieldType == typeof(System.Int32))
                {
                    System.Int32 tempValue;
                    if (System.Int32.TryParse(FieldValueStr, out tempValue))
                    {
                        Value = tempValue;
                    }
                }
                else if (FieldType == typeof(System.Int64))
                {
                    System.Int64 tempValue;
                    if (System.Int64.TryParse(FieldValueStr, out tempValue))
                    {
                        Value = tempValue;
                    }
                }
                else if (FieldType == typeof(BigEndianUInt16))
                {
                    UInt16 tempValue;
                    // Stores a UInt16; FieldType still marks it as big-endian for encoding.
                    if (BigEndianUInt16.TryParse(FieldValueStr, out tempValue))
                    {
                        Value = tempValue;
                    }
                }
            }
        }
        /// <summary>
        /// 解析值
        /// </summary>
        private string mValueStr;
        /// <summary>
        /// The current boxed value. GetValueAsInt unboxes it according to FieldType and fails when
        /// its runtime type differs. GetObjectValueByte dispatches on the runtime type alone.
        /// </summary>
        public Object Value { get; set; }
        
        /// <summary>
        /// Converts Value to int by unboxing it as the type that FieldType names. Returns false,
        /// with the output 0, if Value is null or any cast or parse throws. A FieldType that
        /// matches no branch still returns true with 0.
        /// </summary>
        public bool GetValueAsInt(out int value)
        {
            value = 0;
            try
            {
                if (Value == null)
                    return false;

                if (FieldType == typeof(String))
                {
                    // String values are parsed as integers: "42" gives 42, while "4.2" or "abc"
                    // throw, so the method returns false.
                    value = int.Parse((string)(Value));
                }
                else if (FieldType == typeof(Byte[]))
                {
                    // Byte arrays always report 0 with success.
                    value = 0;
                }
                else if (FieldType == typeof(System.Int16))
                {
                    // Unboxing needs the exact type: if Value holds an Int32 while FieldType is
                    // Int16, this cast throws and the method returns false.
                    value = (Int16)Value;
                }
                else if (FieldType == typeof(System.Int32))
                {
                    value = (Int32)Value;
                }
                else if (FieldType == typeof(System.Int64))
                {
                    // In the default unchecked context, narrowing wraps out-of-range values:
                    // 4294967297L becomes 1.
                    value = (int)((Int64)Value);
                }
                else if (FieldType == typeof(System.Single))
                {
                    // Casting to int truncates toward zero: 3.9f gives 3 and -3.9f gives -3.
                    value = (int)((Single)Value);
                }
                else if (FieldType == typeof(System.Double))
                {
                    value = (int)((Double)Value);
                }
                else if (FieldType == typeof(System.Byte))
                {
                    value = (Byte)Value;
                }
                else if (FieldType == typeof(UInt16))
                {
                    value = (UInt16)Value;
                }
                else if (FieldType == typeof(System.UInt32))
                {
                    // Values above int.MaxValue wrap to negatives: 4294967295 becomes -1.
                    value = (int)((System.UInt32)Value);
                }
                else if (FieldType == typeof(System.UInt64))
                {
                    value = (int)((System.UInt64)Value);
                }
                else if (FieldType == typeof(System.Int16))
                {
                    value = (System.Int16)Value;
                }
                else if (FieldType == typeof(System.Int32))
                {
                    value = (System.Int32)Value;
                }
                else if (FieldType == typeof(System.Int64))
                {
                    value = (int)((System.Int64)Value);
                }
                else if (FieldType == typeof(BigEndianUInt16))
                {
                    // The big-endian marker unboxes the stored UInt16, so any value from 0 to
                    // 65535 fits in an int without loss.
                    value = (UInt16)Value;
                }
                return true;

            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 字段字节长度
        /// </summary>
        private int mFieldByteLen;
        /// <summary>
        /// 字段打包时总的字节长度
        /// </summary>
        public int FieldPackByteLen
        {
            // For String and Byte[] the length is measured by encoding Value, because FieldByteLen
            // derives 0 for these types. For example, a String Value "ABC" gives 3. An encoding
            // failure or a null Value gives 0. Other types use FieldByteLen, which may be a
            // configured length rather than the type's natural size.
            get
            {
                if (FieldType == typeof(String) || FieldType == typeof(Byte[]))
                {
                    Byte[] dataByte;
                    // GetValuePackByte just calls GetValueByte, so this property and
                    // FieldValueByteLen give the same results.
                    if (GetValuePackByte(out dataByte) == false)
                    {
                        return 0;
                    }
                    if (dataByte == null)
                    {
                        return 0;
                    }
                    return dataByte.Length;
                }
                else
                {
                    return FieldByteLen;
                }
            }
        }
        /// <summary>
        /// 字段解析后的总的字节长度
        /// </summary>
        public int FieldValueByteLen
        {
            // Follows the same rule as FieldPackByteLen but measures through GetValueByte
            // directly.
            get
            {
                if (FieldType == typeof(String) || FieldType == typeof(Byte[]))
                {
                    Byte[] dataByte;
                    if (GetValueByte(out dataByte) == false)
                    {
                        return 0;
                    }
                    if (dataByte == null)
                    {
                        return 0;
                    }
                    return dataByte.Length;
                }
                else
                {
                    return FieldByteLen;
                }
            }
        }
        /// <summary>
        /// 字段字节长度
        /// </summary>
        public int FieldByteLen
        {
            // A positive stored length wins, so a configured Length overrides the type's natural
            // size. For example, Length 4 on an Int16 field makes FieldByteLen 4 while encoding
            // still produces 2 bytes. Otherwise the width is derived from FieldType and cached.
            get
            {
                if (mFieldByteLen > 0)
                {
                    return mFieldByteLen;
                }

                if (FieldType == typeof(String))
                {
                    // String and Byte[] derive 0, which is not positive, so the check above never
                    // caches it and this chain runs again on each read.
                    mFieldByteLen = 0;
                }
                else if (FieldType == typeof(Byte[]))
                {
                    mFieldByteLen = 0;
                }
                else if (FieldType == typeof(System.Int16))
                {
                    mFieldByteLen = 2;
                }
                else if (FieldType == typeof(System.Int32))
                {
                    mFieldByteLen = 4;
                }
                else if (FieldType == typeof(System.Int64))
                {
                    mFieldByteLen = 8;
                }
                else if (FieldType == typeof(System.Single))
                {
                    mFieldByteLen = 4;
                }
                else if (FieldType == typeof(System.Double))
                {
                    mFieldByteLen = 8;
                }
                else if (FieldType == typeof(System.Byte))
                {
                    mFieldByteLen = 1;
                }
                else if (FieldType == typeof(UInt16))
                {
                    mFieldByteLen = 2;
                }
                else if (FieldType == typeof(System.UInt32))
                {
                    mFieldByteLen = 4;
                }
                else if (FieldType == typeof(System.UInt64))
                {
                    mFieldByteLen = 8;
                }
                else if (FieldType == typeof(System.Int16))
                {
                    mFieldByteLen = 2;
                }
                else if (FieldType == typeof(System.Int32))
                {
                    mFieldByteLen = 4;
                }
                else if (FieldType == typeof(System.Int64))
                {
                    mFieldByteLen = 8;
                }
                else if (FieldType == typeof(BigEndianUInt16))
                {
                    mFieldByteLen = 2;
                }


                // With FieldType null or unmatched, no branch assigns, so the stored value is
                // returned unchanged. That value is 0 for a field whose length was never set.
                return mFieldByteLen;
            }
            // Setting 0 or a negative value does not fix the length; the getter then derives it
            // from FieldType instead.
            set
            {
                mFieldByteLen = value;
            }
        }

        /// <summary>
        /// 默认值转byte
        /// </summary>
        public bool GetDefaultValueByte(out Byte[] data)
        {
            // Encodes DefaultValue by the same rules as Value. Returns false when no default was
            // parsed and DefaultValue is still null.
            return GetObjectValueByte(DefaultValue, out data);
        }

        /// <summary>
        /// 解析值转byte
        /// </summary>
        public bool GetValueByte(out Byte[] data)
        {
            // Value is whatever ValueStr, SetValueByte, SetValueZero or SetValueDefault last
            // produced, and its runtime type selects the encoding.
            return GetObjectValueByte(Value, out data);
        }


        /// <summary>
        /// 设置为0
        /// </summary>
        public bool SetValueZero()
        {
            // String fields become the empty string without going through byte decoding.
            if (FieldType == typeof(String))
            {
                Value = "";
                return true;
            }
            else
            {
                // Builds FieldByteLen zero bytes and decodes them with the field's own type, so
                // the zero has the boxed type that FieldType expects, such as a UInt16 0 for the
                // big-endian marker. If FieldByteLen is smaller than the type needs, such as a
                // configured Length of 2 on an Int32 field, decoding fails, false is returned and
                // Value stays unchanged. Byte[] fields with no configured length get an empty
                // array.
                Byte[] dataByte = new Byte[FieldByteLen];
                Array.Clear(dataByte, 0, FieldByteLen);
                Object objectData;
                if(SetObjectValueByte(dataByte, 0, FieldType, out objectData) == false)
                {
                    return false;
                }
                Value = objectData;
                return true;
            }
        }
        /// <summary>
        /// 设置为默认值
        /// </summary>
        public bool SetValueDefault()
        {
            // Assigns the same object as DefaultValue. For Byte[] defaults, both properties then
            // refer to one array instance. A null DefaultValue makes Value null, and the method
            // still returns true.
            Value = DefaultValue;
            return true;
        }

        /// <summary>
        /// 解析byte
        /// </summary>
        public bool SetValueByte(Byte[] data, int startIndex)
        {
            // Decodes a value of FieldType from data at startIndex. For fixed-width types the
            // bytes from startIndex onward must cover the type's size, or false is returned.
            // String reads stop at the first non-printable byte, and Byte[] takes everything to
            // the end of data. Value is left untouched on failure.
            Object objectData;
            if (SetObjectValueByte(data, startIndex, FieldType, out objectData) == false)
            {
                return false;
            }
            Value = objectData;
            return true;
        }

        /// <summary>
        /// 解析字符串byte
        /// </summary>
        public bool SetStringValueByte(Byte[] data, int startIndex = 0)
        {
            // Unlike SetValueByte, a String field here takes every byte from startIndex to the
            // end, including control characters and zeros. Any other FieldType returns false.
            Object objectData;
            if (SetObjectStringValueByte(data, startIndex, FieldType, out objectData) == false)
            {
                return false;
            }
            Value = objectData;
            return true;
        }

        /// <summary>
        /// 获取打包byte
        /// </summary>
        public bool GetValuePackByte(out Byte[] data)
        {
            // Packing uses exactly the bytes of GetValueByte, with no padding to FieldByteLen.
            return GetValueByte(out data);
        }

        /// <summary>
        /// Encodes a boxed value by its runtime type rather than by FieldType, so it also serves
        /// DefaultValue. The only use of FieldType is the byte swap for the big-endian marker.
        /// Returns false with data null for a null value or a runtime type that no branch handles.
        /// </summary>
        public bool GetObjectValueByte(Object objectValue, out Byte[] data)
        {
            data = null;
            try
            {

                if (objectValue == null)
                    return false;

                if (objectValue.GetType() == typeof(String))
                {
                    // Encoding.Default depends on the runtime: it is the system ANSI code page on
                    // .NET Framework and UTF-8 on .NET Core. Non-ASCII text can therefore produce
                    // different byte counts.
                    data = System.Text.Encoding.Default.GetBytes(objectValue as string);
                    return true;
                }
                else if (objectValue.GetType() == typeof(Byte[]))
                {
                    // Returns the same array instance as the value, so writing into data changes
                    // the value itself.
                    data = (Byte[])(objectValue);
                    return true;
                }
                else if (objectValue.GetType() == typeof(System.Int16))
                {
                    // BitConverter writes in the host's byte order (see
                    // BitConverter.IsLittleEndian); only the big-endian marker below is reordered.
                    data = BitConverter.GetBytes((System.Int16)(objectValue));
                    return true;
                }
                else if (objectValue.GetType() == typeof(System.Int32))
                {
                    data = BitConverter.GetBytes((System.Int32)(objectValue));
                    return true;
                }
                else if (objectValue.GetType() == typeof(System.Int64))
                {
                    data = BitConverter.GetBytes((System.Int64)(objectValue));
                    return true;
                }
                else if (objectValue.GetType() == typeof(System.Single))
                {
                    data = BitConverter.GetBytes((System.Single)(objectValue));
                    return true;
                }
                else if (objectValue.GetType() == typeof(System.Double))
                {
                    data = BitConverter.GetBytes((System.Double)(objectValue));
                    return true;
                }
                else if (objectValue.GetType() == typeof(System.Byte))
                {
                    data = new Byte[1];
                    data[0] = (System.Byte)(objectValue);
                    return true;
                }
                else if (objectValue.GetType() == typeof(UInt16))
                {
                    // A UInt16 is swapped only when this field's FieldType is the big-endian
                    // marker. On a little-endian host, 0x1234 encodes as 34 12 and is reversed to
                    // 12 34. A uint16 field keeps host order.
                    data = BitConverter.GetBytes((UInt16)(objectValue));
                    if (FieldType == typeof(BigEndianUInt16))
                    {
                        // 高低位调换
                        Array.Reverse(data);
                    }
                    return true;
                }
                else if (objectValue.GetType() == typeof(System.UInt32))
                {
                    data = BitConverter.GetBytes((System.UInt32)(objectValue));
                    return true;
                }
                else if (objectValue.GetType() == typeof(System.UInt64))
                {
                    data = BitConverter.GetBytes((System.UInt64)(objectValue));
                    return true;
                }
                else if (objectValue.GetType() == typeof(System.Int16))
                {
                    data = BitConverter.GetBytes((System.Int16)(objectValue));
                    return true;
                }
                else if (objectValue.GetType() == typeof(System.Int32))
                {
                    data = BitConverter.GetBytes((System.Int32)(objectValue));
                    return true;
                }
                else if (objectValue.GetType() == typeof(System.Int64))
                {
                    data = BitConverter.GetBytes((System.Int64)(objectValue));
                    return true;
                }
                else if (objectValue.GetType() == typeof(BigEndianUInt16))
                {
                    data = BitConverter.GetBytes((UInt16)(objectValue));
                    return true;
                }

                // A runtime type with no branch, such as sbyte or decimal, ends here as a failure.
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Decodes one value of the given type from data at startIndex into a boxed object of the
        /// runtime type that GetObjectValueByte accepts, so the fixed-width types round-trip.
        /// Returns false for null data or an unhandled type. It also returns false when the offset
        /// or the remaining length is too small, because the BitConverter or Array call then throws
        /// and the catch converts that to false.
        /// </summary>
        public bool SetObjectValueByte(Byte[] data, int startIndex, System.Type type, out Object objectValue)
        {
            objectValue = null;

            try
            {
                if (data == null)
                    return false;

                if (type == typeof(String))
                {
                    // 改为只获取可读区域
                    int objectDataLen = 0;
                    // Counts consecutive printable ASCII bytes (space through tilde) from
                    // startIndex and stops at the first other byte, so padded or zero-terminated
                    // text yields just the text: bytes 41 42 00 43 give "AB". A startIndex equal
                    // to data.Length gives an empty string. A larger startIndex makes GetString
                    // throw, so the method returns false.
                    for(int i=startIndex; i<data.Length; i++)
                    {
                        if (data[i] >= 0x20 && data[i] <= 0x7E)
                        {
                            objectDataLen++;
                        }
                        else
                        {
                            break;
                        }
                    }
                    objectValue = System.Text.Encoding.Default.GetString(data, startIndex, objectDataLen);
                    return true;
                }
                else if (type == typeof(Byte[]))
                {
                    // Copies everything from startIndex to the end, so the result length is
                    // data.Length - startIndex regardless of FieldByteLen. A startIndex past the
                    // end makes the size negative, the allocation throws and the method returns
                    // false.
                    Byte[] datax = new Byte[data.Length - startIndex];
                    Array.Copy(data, startIndex, datax, 0, data.Length - startIndex);
                    objectValue = datax;
                    return true;
                }
                else if (type == typeof(System.Int16))
                {
                    // BitConverter reads in host byte order and throws if fewer than 2 bytes
                    // remain after startIndex.
                    objectValue = BitConverter.ToInt16(data, startIndex);
                    return true;
                }
                else if (type == typeof(System.Int32))
                {
                    objectValue = BitConverter.ToInt32(data, startIndex);
                    return true;
                }
                else if (type == typeof(System.Int64))
                {
                    objectValue = BitConverter.ToInt64(data, startIndex);
                    return true;
                }
                else if (type == typeof(System.Single))
                {
                    objectValue = BitConverter.ToSingle(data, startIndex);
                    return true;
                }
                else if (type == typeof(System.Double))
                {
                    objectValue = BitConverter.ToDouble(data, startIndex);
                    return true;
                }
                else if (type == typeof(System.Byte))
                {
                    // Reads the single byte at startIndex; an index outside the array throws, so
                    // false is returned.
                    objectValue = data[startIndex];
                    return true;
                }
                else if (type == typeof(UInt16))
                {
                    // Plain uint16 fields decode in host order, unlike the big-endian marker
                    // below.
                    objectValue = BitConverter.ToUInt16(data, startIndex);
                    return true;
                }
                else if (type == typeof(System.UInt32))
                {
                    objectValue = BitConverter.ToUInt32(data, startIndex);
                    return true;
                }
                else if (type == typeof(System.UInt64))
                {
                    objectValue = BitConverter.ToUInt64(data, startIndex);
                    return true;
                }
                else if (type == typeof(System.Int16))
                {
                    objectValue = BitConverter.ToInt16(data, startIndex);
                    return true;
                }
                else if (type == typeof(System.Int32))
                {
                    objectValue = BitConverter.ToInt32(data, startIndex);
                    return true;
                }
                else if (type == typeof(System.Int64))
                {
                    objectValue = BitConverter.ToInt64(data, startIndex);
                    return true;
                }
                else if (type == typeof(BigEndianUInt16))
                {
                    // 高低位调换
                    Byte[] tempByte = new Byte[2];
                    // Takes exactly two bytes, reverses them and reads them in host order, which
                    // gives a big-endian read on a little-endian host. For example, bytes 12 34
                    // become 34 12 and read as 0x1234 = 4660. The result is a plain UInt16,
                    // matching how Value stores this type.
                    Array.Copy(data, startIndex, tempByte, 0, 2);
                    Array.Reverse(tempByte);
                    objectValue = BitConverter.ToUInt16(tempByte, 0);
                    return true;
                }

                // Null or unmatched types end here with false.
                return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Decodes text without the printable-character filter of SetObjectValueByte. All bytes
        /// from startIndex to the end go to Encoding.Default, so embedded zeros and control bytes
        /// stay in the string. Only String is handled; other types, null data or a startIndex past
        /// the end return false.
        /// </summary>
        public bool SetObjectStringValueByte(Byte[] data, int startIndex, System.Type type, out Object objectValue)
        {
            objectValue = null;

            try
            {
                if (data == null)
                    return false;

                if (type == typeof(String))
                {
                    objectValue = System.Text.Encoding.Default.GetString(data, startIndex, data.Length - startIndex);
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

    }

    /// <summary>
    /// 大端序UInt16类型标记
    /// </summary>
    public class BigEndianUInt16
    {
        // 重载 TryParse 方法以允许字符串到值类型转换
        public static bool TryParse(string s, out ushort result)
        {
            // 默认情况下，ushort.TryParse 可以直接转换
            return ushort.TryParse(s, out result);
        }

        // 重载 TryParse 方法以允许字符串到值类型转换，带有 NumberStyles 参数
        public static bool TryParse(string s, System.Globalization.NumberStyles style, IFormatProvider provider, out ushort result)
        {
            // 默认情况下，ushort.TryParse 可以直接进行相同类型的转换
            return ushort.TryParse(s, style, provider, out result);
        }
    }
}
