/*
 * Carries one tagged value between processes. A protobuf message holds an id, a timestamp, a
 * status code and a byte array whose first byte is a TypeId tag, followed by a big-endian payload.
 * Static encoders build that byte form either into a BinaryWriter or as a new array. Decoders read
 * it back from a BinaryReader, or from a ReadOnlySpan that must hold exactly one value. Instances
 * encode an object when constructed and decode lazily, caching the result. Helpers map between
 * TypeId, type names and CLR types, and coerce loose input such as list strings into the typed
 * values the encoders accept.
 */
using System;
using System.Buffers.Binary;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Iec61131ValueTypeId = Alrenex.Talvivex.Common.IPC.Contracts.DataValue.TypeId;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    /// <summary>
    /// The four ProtoMember numbers are the wire contract with other processes, so changing a
    /// number or a member type breaks peers that still use the old one. _decodedValue carries no
    /// ProtoMember attribute. An instance produced by deserialization therefore starts with no
    /// cached object and decodes value on the first GetDecodedValue call.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class DataValue
    {
        /// <summary>
        /// These numbers are written as the first byte of every encoded value and of every field
        /// definition inside a complex value, so they must stay stable. Helpers rely on ranges:
        /// Byte through UInt16 (3 to 13) count as numbers, and BooleanArray through ComplexArray
        /// (17 to 33) count as arrays. Each scalar from Boolean (2) to Guid (16) sits 15 below its
        /// array form, e.g. Int32 8 and Int32Array 23.
        /// </summary>
        public enum TypeId
        {
            /// <summary>
            /// Zero is what the lookup helpers return when no type fits. A leading 0 byte makes
            /// DecodeValueObject(BinaryReader) return null without reading further.
            /// </summary>
            Invalid = 0,
            /// <summary>
            /// Written alone, with no payload, for null input and for any object the encoders
            /// cannot map. The instance GetTypeId also reports it for a null or empty value.
            /// </summary>
            Null = 1,
            Boolean = 2,
            Byte = 3,
            SByte = 4,
            Decimal = 5,
            Double = 6,
            Single = 7,
            Int32 = 8,
            UInt32 = 9,
            Int64 = 10,
            UInt64 = 11,
            Int16 = 12,
            UInt16 = 13,
            String = 14,
            /// <summary>
            /// Payload is the 8-byte big-endian Ticks count only.
            /// </summary>
            DateTime = 15,
            Guid = 16,
            BooleanArray = 17,
            ByteArray = 18,
            SByteArray = 19,
            DecimalArray = 20,
            DoubleArray = 21,
            SingleArray = 22,
            Int32Array = 23,
            UInt32Array = 24,
            Int64Array = 25,
            UInt64Array = 26,
            Int16Array = 27,
            UInt16Array = 28,
            StringArray = 29,
            DateTimeArray = 30,
            GuidArray = 31,
            /// <summary>
            /// Each element is a complete tagged ByteArray encoding, not a bare run of bytes.
            /// </summary>
            ByteArrayArray = 32,
            ComplexArray = 33,
            /// <summary>
            /// Body layout is a 2-byte field count, a 1-byte definition flag, optional field
            /// definitions, then each field as a tagged value. WriteComplexValue writes it and
            /// DecodeComplex reads it.
            /// </summary>
            Complex = 34,
        }

        /// <summary>
        /// Cache for GetDecodedValue, where null means "not decoded yet". A value whose tag is Null
        /// decodes to null, so it is decoded again on every call. Copy does not carry this field
        /// over.
        /// </summary>
        private object _decodedValue = null;

        /// <summary>
        /// The setters are private, so within this class only the constructors and Copy assign
        /// these four properties.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public int valueId
        {
            get;
            private set;
        }

        /// <summary>
        /// Byte 0 is the TypeId tag and the rest is the payload in big-endian order. For example,
        /// Int32 258 is stored as 08 00 00 01 02. GetTypeId, IsArray and the static IsNumberType
        /// and GetTypeId(DataValue) look only at byte 0.
        /// </summary>
        [ProtoBuf.ProtoMember(2)]
        public byte[] value
        {
            get;
            private set;
        }

        [ProtoBuf.ProtoMember(3)]
        public long timestamp
        {
            get;
            private set;
        }

        [ProtoBuf.ProtoMember(4)]
        public uint statusCode
        {
            get;
            private set;
        }

        /// <summary>
        /// Used by Copy and by object initializers. It leaves value null, which GetTypeId() reports
        /// as Null.
        /// </summary>
        public DataValue()
        {
        }
        /// <summary>
        /// Stores the already encoded bytes as given, without checking the tag or the length.
        /// Problems surface only later in GetDecodedValue, where the span decoders throw
        /// InvalidDataException when a payload has the wrong size.
        /// </summary>
        public DataValue(int valueId, byte[] value, long timestamp, uint statusCode)
        {
            this.valueId = valueId;
            this.timestamp = timestamp;
            this.statusCode = statusCode;
            this.value = value;
        }

        /// <summary>
        /// Encodes with the byte-array EncodeValueObject and keeps the original object as the
        /// decoded value, so GetDecodedValue returns it without a round trip. The two can differ. A
        /// string[] holding null keeps its null here but would decode as "(null)". A byte[][] or
        /// ComplexValue, which that encoder stores as the single Null tag, is still returned as the
        /// object given.
        /// </summary>
        public DataValue(int valueId, object value, long timestamp, uint statusCode)
        {
            this.valueId = valueId;
            this.timestamp = timestamp;
            this.statusCode = statusCode;
            this.value = EncodeValueObject(value);
            _decodedValue = value;
        }
        /// <summary>
        /// Decodes lazily through DecodeValueObject(ReadOnlySpan&lt;byte&gt;), with the byte array
        /// converting implicitly to a span, and caches the result. value must therefore hold
        /// exactly one encoded value with nothing after it, because the span decoders reject
        /// trailing bytes.
        /// </summary>
        public object GetDecodedValue()
        {
            if (this._decodedValue == null)
                this._decodedValue = DecodeValueObject(this.value);

            return this._decodedValue;
        }
        /// <summary>
        /// Builds a new instance with the same id and status code and the given already-encoded
        /// bytes. The timestamp changes only when newTimestamp has a value: Copy(b) keeps the old
        /// timestamp and Copy(b, 5) sets it to 5. The decoded cache is not copied, so the copy
        /// decodes newValue on its own first call.
        /// </summary>
        public DataValue Copy(
            byte[] newValue,
            long? newTimestamp = null)
        {
            return new DataValue()
            {
                valueId = this.valueId,
                statusCode = this.statusCode,
                timestamp = newTimestamp.HasValue ? newTimestamp.Value : this.timestamp,
                value = newValue
            };
        }

        /// <summary>
        /// Reads the tag without decoding the payload. A null or empty value gives Null here,
        /// whereas the static GetTypeId(DataValue) gives Invalid for the same case. A tag byte
        /// outside the enum is cast through unchanged.
        /// </summary>
        public TypeId GetTypeId()
        {
            if (value != null && value.Length > 0)
                return (TypeId)value[0];
            return TypeId.Null;
        }

        /// <summary>
        /// Coerces a list string or a one-dimensional array into T[], converting each element with
        /// Convert.ChangeType. value must not be null, because GetType is called on it. Any other
        /// input, including a multi-dimensional array, yields null.
        /// </summary>
        public static T[] ConvertToArray<T>(object value)
        {
            Type t = value.GetType();

            if (t == typeof(string))
            {
                string input = (string)value;
                // Brackets are stripped only when both are present. With "[1;2" the first element
                // keeps its bracket, and a numeric conversion of it then throws.
                if (input.StartsWith("[") && input.EndsWith("]"))
                    input = input.Substring(1, input.Length - 2 ); // remove [ and ].

                // The separator is the current culture's list separator, e.g. "," under en-US, so
                // "[1,2,3]" becomes three ints. ChangeType also parses with the current culture.
                // An empty input, including "[]", yields one empty element: it becomes "" for
                // string and throws FormatException for numeric T.
                return input.Split(new string[] { CultureInfo.CurrentCulture.TextInfo.ListSeparator}, StringSplitOptions.None).Select(s => { return (T)Convert.ChangeType(s, typeof(T)); }).ToArray();
            }
            else if (t.IsArray)
            {
                Array ar = value as Array;
                // Only rank-1 arrays are converted, and the element types may differ from T. For
                // example, object[] {1, "2"} becomes int[] {1, 2}.
                if (ar.Rank == 1)
                {
                    T[] result = new T[ar.Length];
                    int ix = 0;
                    foreach (object o in ar)
                    {
                        result[ix] = (T)Convert.ChangeType(o, typeof(T));
                        ix++;
                    }
                    return result;
                }

            }
            return null;
        }

        /// <summary>
        /// Coerces arbitrary input into the CLR type that the encoders map to typeId, so the result
        /// can be passed on to EncodeValueObject. Scalar cases rely on Convert.ChangeType and throw
        /// its exceptions on unconvertible input. Array cases go through ConvertToArray and return
        /// null for unsupported shapes.
        /// </summary>
        public static object ConvertToType(object value, TypeId typeId)
        {
            switch (typeId)
            {
                case TypeId.Boolean:
                    {
                        double d;
                        // A numeric string counts as true when it is nonzero: "0" gives false and
                        // "2.5" gives true. Parsing uses the current culture's decimal separator.
                        if (value is string s && double.TryParse(s, out d))
                        {
                            return d != 0;
                        }
                        // Non-numeric input falls to Convert, which accepts "True" and "False"
                        // strings as well as numbers and bools.
                        return Convert.ChangeType(value, TypeCode.Boolean);
                    }

                case TypeId.Byte: return Convert.ChangeType(value, TypeCode.Byte);
                case TypeId.SByte: return Convert.ChangeType(value, TypeCode.SByte);
                case TypeId.Decimal: return Convert.ChangeType(value, TypeCode.Decimal);
                case TypeId.Double: return Convert.ChangeType(value, TypeCode.Double);
                case TypeId.Single: return Convert.ChangeType(value, TypeCode.Single);
                case TypeId.Int32: return Convert.ChangeType(value, TypeCode.Int32);
                case TypeId.UInt32: return Convert.ChangeType(value, TypeCode.UInt32);
                case TypeId.Int64: return Convert.ChangeType(value, TypeCode.Int64);
                case TypeId.UInt64: return Convert.ChangeType(value, TypeCode.UInt64);
                case TypeId.Int16: return Convert.ChangeType(value, TypeCode.Int16);
                case TypeId.UInt16: return Convert.ChangeType(value, TypeCode.UInt16);
                // Null becomes the empty string rather than null.
                case TypeId.String: return value?.ToString() ?? "";
                case TypeId.DateTime: return Convert.ChangeType(value, TypeCode.DateTime);
                case TypeId.Guid:
                    // Accepts a Guid or its string form. Any other type fails the string cast with
                    // InvalidCastException, and null fails at GetType.
                    Type valueType = value.GetType();
                    if (valueType == typeof(Guid))
                        return value;
                    else
                        return Guid.Parse((string)value);

                case TypeId.BooleanArray: return ConvertToArray<bool>(value);
                case TypeId.ByteArray: return ConvertToArray<byte>(value);
                case TypeId.SByteArray: return ConvertToArray<sbyte>(value);
                case TypeId.DecimalArray: return ConvertToArray<decimal>(value);
                case TypeId.DoubleArray: return ConvertToArray<double>(value);
                case TypeId.SingleArray: return ConvertToArray<float>(value);
                case TypeId.Int32Array: return ConvertToArray<int>(value);
                case TypeId.UInt32Array: return ConvertToArray<uint>(value);
                case TypeId.Int64Array: return ConvertToArray<long>(value);
                case TypeId.UInt64Array: return ConvertToArray<ulong>(value);
                case TypeId.Int16Array: return ConvertToArray<short>(value);
                case TypeId.UInt16Array: return ConvertToArray<ushort>(value);
                case TypeId.StringArray: return ConvertToArray<string>(value);
                case TypeId.DateTimeArray: return ConvertToArray<DateTime>(value);

                // Handled apart from ConvertToArray because Guid does not implement IConvertible,
                // so Convert.ChangeType cannot produce one. Strings are split the same way as
                // there, and each part is parsed with Guid.Parse.
                case TypeId.GuidArray:
                    {
                        Type t = value.GetType();
                        if (t == typeof(Guid[]))
                            return value;

                        string[] ar = null;

                        // The same bracket stripping and culture list separator as ConvertToArray
                        // apply to the string form.
                        if (t == typeof(string))
                        {
                            string input = value as string;
                            if (input.StartsWith("[") && input.EndsWith("]"))
                                input = input.Substring(1, input.Length - 2); // remove [ and ].

                            ar = input.Split(new string[] { CultureInfo.CurrentCulture.TextInfo.ListSeparator}, StringSplitOptions.None);
                        }
                        else
                            ar = value as string[];

                        // Any input that is neither a string nor a string[], such as an object[],
                        // leaves ar null and returns null. Guid.Parse throws on any element that
                        // is not a valid Guid.
                        if (ar != null)
                        {
                            Guid[] result = new Guid[ar.Length];
                            int ix = 0;
                            foreach (string s in ar)
                            {
                                result[ix] = Guid.Parse(s);
                                ix++;
                            }
                            return result;
                        }
                        else
                            return null;

                    }

                // Byte-array arrays and complex arrays are passed through only when they already
                // have the exact type. Nothing is converted, and any other input gives null.
                case TypeId.ByteArrayArray:
                    if (value is byte[][])
                        return value;
                    else
                        return null;

                case TypeId.ComplexArray:
                    if (value is ComplexValue[])
                        return value;
                    else
                        return null;


                case TypeId.Complex:
                    // currently no conversion from complex possible
                    return null;

                case TypeId.Invalid:
                // Invalid and every unlisted id fall back to a string array, so even an unknown
                // type yields the values as text.
                default: return ConvertToArray<string>(value);
            }
        }


        /// <summary>
        /// Exact, case-sensitive match on the enum member name. Array types use the Array suffix,
        /// so the "Int32[]" spelling from GetTypeName maps to Invalid here instead of back to
        /// Int32Array. There is no case for "Null", so it also gives Invalid, as do null and
        /// unknown names.
        /// </summary>
        public static TypeId GetTypeId(string typeName)
        {
            switch (typeName)
            {
                case "Boolean": return TypeId.Boolean;
                case "Byte": return TypeId.Byte;
                case "SByte": return TypeId.SByte;
                case "Decimal": return TypeId.Decimal;
                case "Double": return TypeId.Double;
                case "Single": return TypeId.Single;
                case "Int32": return TypeId.Int32;
                case "UInt32": return TypeId.UInt32;
                case "Int64": return TypeId.Int64;
                case "UInt64": return TypeId.UInt64;
                case "Int16": return TypeId.Int16;
                case "UInt16": return TypeId.UInt16;
                case "String": return TypeId.String;
                case "DateTime": return TypeId.DateTime;
                case "Guid": return TypeId.Guid;

                case "BooleanArray": return TypeId.BooleanArray;
                case "ByteArray": return TypeId.ByteArray;
                case "SByteArray": return TypeId.SByteArray;
                case "DecimalArray": return TypeId.DecimalArray;
                case "DoubleArray": return TypeId.DoubleArray;
                case "SingleArray": return TypeId.SingleArray;
                case "Int32Array": return TypeId.Int32Array;
                case "UInt32Array": return TypeId.UInt32Array;
                case "Int64Array": return TypeId.Int64Array;
                case "UInt64Array": return TypeId.UInt64Array;
                case "Int16Array": return TypeId.Int16Array;
                case "UInt16Array": return TypeId.UInt16Array;
                case "StringArray": return TypeId.StringArray;
                case "DateTimeArray": return TypeId.DateTimeArray;
                case "GuidArray": return TypeId.GuidArray;

                case "ByteArrayArray": return TypeId.ByteArrayArray;
                case "ComplexArray": return TypeId.ComplexArray;
                case "Complex": return TypeId.Complex;

                case "Invalid":
                default: return TypeId.Invalid;
            }
        }

        /// <summary>
        /// Display names: scalars match GetTypeId(string), while arrays use the bracketed CLR
        /// spelling, e.g. DoubleArray gives "Double[]". Null and Invalid both give "undefined".
        /// </summary>
        public static string GetTypeName(TypeId typeId)
        {
            switch (typeId)
            {
                case TypeId.Boolean: return "Boolean";
                case TypeId.Byte: return "Byte";
                case TypeId.SByte: return "SByte";
                case TypeId.Decimal: return "Decimal";
                case TypeId.Double: return "Double";
                case TypeId.Single: return "Single";
                case TypeId.Int32: return "Int32";
                case TypeId.UInt32: return "UInt32";
                case TypeId.Int64: return "Int64";
                case TypeId.UInt64: return "UInt64";
                case TypeId.Int16: return "Int16";
                case TypeId.UInt16: return "UInt16";
                case TypeId.String: return "String";
                case TypeId.DateTime: return "DateTime";
                case TypeId.Guid: return "Guid";

                case TypeId.BooleanArray: return "Boolean[]";
                case TypeId.ByteArray: return "Byte[]";
                case TypeId.SByteArray: return "SByte[]";
                case TypeId.DecimalArray: return "Decimal[]";
                case TypeId.DoubleArray: return "Double[]";
                case TypeId.SingleArray: return "Single[]";
                case TypeId.Int32Array: return "Int32[]";
                case TypeId.UInt32Array: return "UInt32[]";
                case TypeId.Int64Array: return "Int64[]";
                case TypeId.UInt64Array: return "UInt64[]";
                case TypeId.Int16Array: return "Int16[]";
                case TypeId.UInt16Array: return "UInt16[]";
                case TypeId.StringArray: return "String[]";
                case TypeId.DateTimeArray: return "DateTime[]";
                case TypeId.GuidArray: return "Guid[]";

                case TypeId.ByteArrayArray: return "Byte[][]";
                case TypeId.ComplexArray: return "Complex[]";
                case TypeId.Complex: return "Complex";

                case TypeId.Invalid:
                default: return "undefined";
            }
        }


        /// <summary>
        /// Determines the type of a Plc variable based on the variable type.
        /// Limited support: only the "standard" types are allowed. All others are returned as invalid.
        /// </summary>
        public static TypeId GetTypeId(Type valueType)
        {
            // Value types are classified by TypeCode. Type.GetTypeCode returns an enum's
            // underlying integer code, so an enum type maps to that integer TypeId. Guid, nullable
            // types and other structs report TypeCode.Object and reach the default branch.
            if (valueType.IsValueType)
            {
                TypeCode tc = Type.GetTypeCode(valueType);

                switch (tc)
                {
                    case TypeCode.Boolean: return TypeId.Boolean;
                    case TypeCode.SByte: return TypeId.SByte;
                    case TypeCode.Byte: return TypeId.Byte;
                    case TypeCode.Int16: return TypeId.Int16;
                    case TypeCode.UInt16: return TypeId.UInt16;
                    case TypeCode.Int32: return TypeId.Int32;
                    case TypeCode.UInt32: return TypeId.UInt32;
                    case TypeCode.Int64: return TypeId.Int64;
                    case TypeCode.UInt64: return TypeId.UInt64;
                    case TypeCode.Single: return TypeId.Single;
                    case TypeCode.Double: return TypeId.Double;
                    case TypeCode.String: return TypeId.String;
                    case TypeCode.DateTime: return TypeId.DateTime;
                    case TypeCode.Decimal: return TypeId.Decimal;
                    default:
                        if (valueType == typeof(Guid)) { return TypeId.Guid; }
                        else { return TypeId.Invalid; }
                }
            }
            else if (valueType.IsArray)
            {
                // The element type decides the array id. byte[][] and ComplexValue[] have element
                // TypeCode Object, so they are found in the default branch.
                Type elementType = valueType.GetElementType();
                TypeCode tc = Type.GetTypeCode(elementType);
                // Multi-dimensional arrays such as int[,] give Invalid even when the element type
                // is supported.
                if (valueType.GetArrayRank() == 1)
                {
                    switch (tc)
                    {
                        case TypeCode.Boolean: return TypeId.BooleanArray;
                        case TypeCode.SByte: return TypeId.SByteArray;
                        case TypeCode.Byte: return TypeId.ByteArray;
                        case TypeCode.Int16: return TypeId.Int16Array;
                        case TypeCode.UInt16: return TypeId.UInt16Array;
                        case TypeCode.Int32: return TypeId.Int32Array;
                        case TypeCode.UInt32: return TypeId.UInt32Array;
                        case TypeCode.Int64: return TypeId.Int64Array;
                        case TypeCode.UInt64: return TypeId.UInt64Array;
                        case TypeCode.Single: return TypeId.SingleArray;
                        case TypeCode.Double: return TypeId.DoubleArray;
                        case TypeCode.String: return TypeId.StringArray;
                        case TypeCode.DateTime: return TypeId.DateTimeArray;
                        case TypeCode.Decimal: return TypeId.DecimalArray;
                        default:
                            if (elementType == typeof(Guid)) return TypeId.GuidArray;
                            if (elementType == typeof(byte[])) return TypeId.ByteArrayArray;
                            if (elementType == typeof(ComplexValue)) return TypeId.ComplexArray;
                            else return TypeId.Invalid;
                    }
                }

                return TypeId.Invalid;
            }
            else if (valueType == typeof(string))
            {
                // Strings are reference types, so they are recognised by this comparison rather
                // than by TypeCode.
                return TypeId.String;
            }
            else if (valueType == typeof(ComplexValue))
            {
                return TypeId.Complex;
            }

            return TypeId.Invalid;
        }

        /// <summary>
        /// Ids 17 to 33 count as arrays: BooleanArray through ComplexArray, including
        /// ByteArrayArray. Complex (34) and every scalar do not. Only the tag is read through
        /// GetTypeId(), so an empty value reports Null and is not an array.
        /// </summary>
        public bool IsArray()
        {
            TypeId id = GetTypeId();
            return id >= TypeId.BooleanArray && id < TypeId.Complex;
        }

        /// <summary>
        /// Reinterprets an already decoded object as the array type for typeid using as casts. A
        /// mismatch, such as an int[] given with DoubleArray, or a scalar id gives null instead of
        /// throwing.
        /// </summary>
        public static Array ToTypedArray(TypeId typeid, object o)
        {
            return typeid switch
            {
                TypeId.BooleanArray => o as bool[],
                TypeId.SByteArray => o as sbyte[],
                TypeId.ByteArray => o as byte[],
                TypeId.Int16Array => o as short[],
                TypeId.UInt16Array => o as ushort[],
                TypeId.Int32Array => o as int[],
                TypeId.UInt32Array => o as uint[],
                TypeId.Int64Array => o as long[],
                TypeId.UInt64Array => o as ulong[],
                TypeId.SingleArray => o as float[],
                TypeId.DoubleArray => o as double[],
                TypeId.StringArray => o as string[],
                TypeId.DateTimeArray => o as DateTime[],
                TypeId.DecimalArray => o as decimal[],
                TypeId.GuidArray => o as Guid[],
                TypeId.ByteArrayArray => o as byte[][],
                TypeId.ComplexArray => o as ComplexValue[],
                _ => null,
            };
        }

        /// <summary>
        /// Each BinaryWriter encoder writes the tag byte followed by a big-endian payload, the same
        /// bytes the byte-array overload of the same name returns. Either form can therefore be
        /// decoded by either decoder family. BinaryWriter itself writes multi-byte numbers
        /// little-endian, so values are reversed or formatted with BinaryPrimitives first and
        /// handed over as raw bytes.
        /// </summary>
        public static void EncodeNull(BinaryWriter bw)
        {
            bw.Write((byte)TypeId.Null);
        }
        public static void EncodeBoolean(BinaryWriter bw, bool value)
        {
            bw.Write((byte)TypeId.Boolean);
            // True is stored as 1 and false as 0. Every decoder treats any nonzero byte as true.
            byte b = (byte)(value ? 1 : 0);
            bw.Write(b);
        }
        public static void EncodeByte(BinaryWriter bw, byte value)
        {
            bw.Write((byte)TypeId.Byte);
            bw.Write(value);
        }
        public static void EncodeSByte(BinaryWriter bw, sbyte value)
        {
            bw.Write((byte)TypeId.SByte);
            bw.Write(value);
        }
        public static void EncodeDecimal(BinaryWriter bw, decimal value)
        {
            bw.Write((byte)TypeId.Decimal);
            // decimal.GetBits yields lo, mid and hi words and a flags word holding the sign and
            // scale. Each is written as 4 big-endian bytes, 16 in all. For 1.5m the words are 15,
            // 0, 0 and 0x00010000 (scale 1), giving 00 00 00 0F, eight zero bytes, then 00 01 00
            // 00.
            foreach (int intvalue in decimal.GetBits(value))
            {
                byte[] intBytes = BitConverter.GetBytes(intvalue);
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(intBytes);
                bw.Write(intBytes);
            }
        }
        public static void EncodeDouble(BinaryWriter bw, double value)
        {
            // BitConverter returns host order, and reversing on little-endian hosts makes the 8
            // bytes big-endian. For example, 1.0 becomes 3F F0 00 00 00 00 00 00.
            byte[] bytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            bw.Write((byte)TypeId.Double);
            bw.Write(bytes);
        }
        public static void EncodeSingle(BinaryWriter bw, float value)
        {
            // Same reversal for 4-byte floats, e.g. 1.0f becomes 3F 80 00 00.
            byte[] bytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            bw.Write((byte)TypeId.Single);
            bw.Write(bytes);
        }
        public static void EncodeInt32(BinaryWriter bw, int value)
        {
            byte[] bytes = new byte[sizeof(int)];
            // BinaryPrimitives writes big-endian on any host, so no reversal is needed. For
            // example, -1 becomes FF FF FF FF.
            BinaryPrimitives.WriteInt32BigEndian(bytes, value);
            bw.Write((byte)TypeId.Int32);
            bw.Write(bytes);
        }
        public static void EncodeUInt32(BinaryWriter bw, uint value)
        {
            byte[] bytes = new byte[sizeof(uint)];
            BinaryPrimitives.WriteUInt32BigEndian(bytes, value);
            bw.Write((byte)TypeId.UInt32);
            bw.Write(bytes);
        }
        public static void EncodeInt64(BinaryWriter bw, long value)
        {
            byte[] bytes = new byte[sizeof(long)];
            BinaryPrimitives.WriteInt64BigEndian(bytes, value);
            bw.Write((byte)TypeId.Int64);
            bw.Write(bytes);
        }
        public static void EncodeUInt64(BinaryWriter bw, ulong value)
        {
            byte[] bytes = new byte[sizeof(ulong)];
            BinaryPrimitives.WriteUInt64BigEndian(bytes, value);
            bw.Write((byte)TypeId.UInt64);
            bw.Write(bytes);
        }
        public static void EncodeInt16(BinaryWriter bw, short value)
        {
            byte[] bytes = new byte[sizeof(short)];
            BinaryPrimitives.WriteInt16BigEndian(bytes, value);
            bw.Write((byte)TypeId.Int16);
            bw.Write(bytes);
        }
        public static void EncodeUInt16(BinaryWriter bw, ushort value)
        {
            byte[] bytes = new byte[sizeof(ushort)];
            BinaryPrimitives.WriteUInt16BigEndian(bytes, value);
            bw.Write((byte)TypeId.UInt16);
            bw.Write(bytes);
        }
        /// <summary>
        /// This helper and the two after it write untagged values. They are used only inside
        /// complex values, where a value's position defines its type.
        /// </summary>
        private static void WriteBoolValue(BinaryWriter bw, bool value)
        {
            byte b = (byte)(value ? 1 : 0);
            bw.Write(b);
        }
        private static void WriteUInt16Value(BinaryWriter bw, ushort value)
        {
            byte[] bytes = new byte[sizeof(ushort)];
            BinaryPrimitives.WriteUInt16BigEndian(bytes, value);
            bw.Write(bytes);
        }
        /// <summary>
        /// Writes an untagged, length-prefixed UTF-8 field name. Null is written as length 0 and so
        /// reads back as the empty string, unlike EncodeString, which writes the text "(null)".
        /// </summary>
        private static void WriteStringValue(BinaryWriter bw, string value)
        {
            if (value == null)
            {
                WriteLength(bw, 0);
            }
            else
            {
                byte[] bytes = Encoding.UTF8.GetBytes(value);
                WriteLength(bw, bytes.Length);
                bw.Write(bytes);
            }
        }
        /// <summary>
        /// Layout is tag 14, a 4-byte big-endian byte count, then the UTF-8 bytes, so "hé" becomes
        /// 0E 00 00 00 03 68 C3 A9. A null string is written as the six characters "(null)" and
        /// decodes as that text, not as null.
        /// </summary>
        public static void EncodeString(BinaryWriter bw, string value)
        {
            bw.Write((byte)TypeId.String);
            if (value == null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes("(null)");
                WriteLength(bw, bytes.Length);
                bw.Write(bytes);
            }
            else
            {
                byte[] bytes = Encoding.UTF8.GetBytes(value);
                WriteLength(bw, bytes.Length);
                bw.Write(bytes);
            }
        }
        /// <summary>
        /// Only Ticks are stored, as 8 big-endian bytes. DateTimeKind is not part of the encoding,
        /// so every decoded DateTime has Kind Unspecified.
        /// </summary>
        public static void EncodeDateTime(BinaryWriter bw, DateTime value)
        {
            bw.Write((byte)TypeId.DateTime);
            byte[] bytes = BitConverter.GetBytes(value.Ticks);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            bw.Write(bytes);
        }
        /// <summary>
        /// Guid.ToByteArray stores the first three fields little-endian, and swapping bytes 0-3,
        /// 4-5 and 6-7 puts them in textual order. For 00112233-4455-6677-8899-aabbccddeeff,
        /// ToByteArray gives 33 22 11 00 55 44 77 66 88 99 …, and the result is 00 11 22 33 44 55
        /// 66 77 88 99 …. The last eight bytes are copied unchanged. SwapGuidBytes applies the same
        /// swap when decoding.
        /// </summary>
        public static byte[] GetGuidBytes(Guid value)
        {
            byte[] bytesGuid = value.ToByteArray();
            byte[] newBytesGuid = new byte[16];
            bytesGuid.CopyTo(newBytesGuid, 0);
            newBytesGuid[0] = bytesGuid[3];
            newBytesGuid[1] = bytesGuid[2];
            newBytesGuid[2] = bytesGuid[1];
            newBytesGuid[3] = bytesGuid[0];
            newBytesGuid[4] = bytesGuid[5];
            newBytesGuid[5] = bytesGuid[4];
            newBytesGuid[6] = bytesGuid[7];
            newBytesGuid[7] = bytesGuid[6];
            return newBytesGuid;
        }
        public static void EncodeGuid(BinaryWriter bw, Guid value)
        {
            byte[] newBytesGuid = GetGuidBytes(value);
            bw.Write((byte)TypeId.Guid);
            bw.Write(newBytesGuid);
        }

        /// <summary>
        /// The byte-array encoders allocate the exact size up front, put the tag at index 0 and the
        /// payload from index 1. The result matches the BinaryWriter overloads byte for byte.
        /// EncodeNull gives one byte and EncodeBoolean gives two.
        /// </summary>
        public static byte[] EncodeNull()
        {
            return [(byte)TypeId.Null];
        }
        public static byte[] EncodeBoolean(bool value)
        {
            return [
                (byte)TypeId.Boolean,
                (byte)(value ? 1 : 0)
            ];
        }
        public static byte[] EncodeByte(byte value)
        {
            return [
                (byte)TypeId.Byte,
                value
            ];
        }
        public static byte[] EncodeSByte(sbyte value)
        {
            // The cast keeps the sbyte's bits, so -1 is stored as FF and restored to -1 by the
            // (sbyte) cast in DecodeSByte.
            return [
                (byte)TypeId.SByte,
                (byte)value
            ];
        }
        public static byte[] EncodeDecimal(decimal value)
        {
            // One tag byte plus the four 4-byte words from decimal.GetBits, 17 bytes in all.
            byte[] bytes = new byte[1 + 4 * 4];

            bytes[0] = (byte)TypeId.Decimal;
            int[] decimalBits = decimal.GetBits(value);
            int index = 1;
            foreach (int intvalue in decimalBits)
            {
                BinaryPrimitives.WriteInt32BigEndian(new Span<byte>(bytes, index, sizeof(int)), intvalue);
                index += sizeof(int);
            }

            return bytes;
        }
        public static byte[] EncodeDouble(double value)
        {
            byte[] valueBytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(valueBytes);
            byte[] bytes = new byte[1 + valueBytes.Length];
            bytes[0] = (byte)TypeId.Double;
            Array.Copy(valueBytes, 0, bytes, 1, valueBytes.Length);
            return bytes;
        }
        public static byte[] EncodeSingle(float value)
        {
            byte[] valueBytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(valueBytes);

            byte[] bytes = new byte[1 + valueBytes.Length];
            bytes[0] = (byte)TypeId.Single;
            Array.Copy(valueBytes, 0, bytes, 1, valueBytes.Length);
            return bytes;
        }
        public static byte[] EncodeInt32(int value)
        {
            // Starts as the tag followed by four zero bytes, which WriteInt32BigEndian then
            // overwrites.
            byte[] bytes = { (byte)TypeId.Int32, 0, 0, 0, 0 };
            BinaryPrimitives.WriteInt32BigEndian(new Span<byte>(bytes, 1, 4), value);
            return bytes;
        }
        public static byte[] EncodeUInt32(uint value)
        {
            byte[] bytes = { (byte)TypeId.UInt32, 0, 0, 0, 0 };
            BinaryPrimitives.WriteUInt32BigEndian(new Span<byte>(bytes, 1, 4), value);
            return bytes;
        }
        public static byte[] EncodeInt64(long value)
        {
            // Nine bytes: the tag plus 8 big-endian bytes, so long.MinValue becomes 80 followed by
            // seven 00 bytes.
            byte[] bytes = new byte[1 + 8];
            bytes[0] = (byte)TypeId.Int64;
            BinaryPrimitives.WriteInt64BigEndian(new Span<byte>(bytes, 1, 8), value);
            return bytes;
        }
        public static byte[] EncodeUInt64(ulong value)
        {
            byte[] bytes = new byte[1 + 8];
            bytes[0] = (byte)TypeId.UInt64;
            BinaryPrimitives.WriteUInt64BigEndian(new Span<byte>(bytes, 1, 8), value);
            return bytes;
        }
        public static byte[] EncodeInt16(short value)
        {
            byte[] bytes = { (byte)TypeId.Int16, 0, 0 };
            BinaryPrimitives.WriteInt16BigEndian(new Span<byte>(bytes, 1, 2), value);
            return bytes;
        }
        public static byte[] EncodeUInt16(ushort value)
        {
            byte[] bytes = { (byte)TypeId.UInt16, 0, 0 };
            BinaryPrimitives.WriteUInt16BigEndian(new Span<byte>(bytes, 1, 2), value);
            return bytes;
        }
        public static byte[] EncodeString(string value)
        {
            byte[] resultBytes;
            if (value == null)
            {
                resultBytes = Encoding.UTF8.GetBytes("(null)");
            }
            else
            {
                resultBytes = Encoding.UTF8.GetBytes(value);
            }
            // Size is tag + 4-byte length + UTF-8 byte count. The length counts bytes, not
            // characters, so "é" has length 2.
            byte[] bytes = new byte[1 + 4 + resultBytes.Length];
            bytes[0] = (byte)TypeId.String;
            Int32 length = resultBytes.Length;
            BinaryPrimitives.WriteInt32BigEndian(new Span<byte>(bytes, 1, 4), length);
            Array.Copy(resultBytes, 0, bytes, 5, resultBytes.Length);
            return bytes;
        }
        public static byte[] EncodeDateTime(DateTime value)
        {
            // Same 9-byte layout as the BinaryWriter form, but written with BinaryPrimitives
            // instead of BitConverter and a reversal.
            byte[] bytes = new byte[9];
            bytes[0] = (byte)TypeId.DateTime;
            BinaryPrimitives.WriteInt64BigEndian(new Span<byte>(bytes, 1, 8), value.Ticks);
            return bytes;
        }
        /// <summary>
        /// Seventeen bytes: the tag, then 16 bytes in GetGuidBytes order.
        /// </summary>
        public static byte[] EncodeGuid(Guid value)
        {
            byte[] newBytesGuid = GetGuidBytes(value);

            byte[] bytes = new byte[1 + newBytesGuid.Length];
            bytes[0] = (byte)TypeId.Guid;
            Array.Copy(newBytesGuid, 0, bytes, 1, newBytesGuid.Length);
            return bytes;
        }

        /// <summary>
        /// Writes a 4-byte big-endian signed length, so 300 becomes 00 00 01 2C. The decoders read
        /// it back through ReadArrayLength, which rejects negative values.
        /// </summary>
        private static void WriteLength(BinaryWriter bw, int length)
        {
            byte[] bytes = BitConverter.GetBytes(length);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            bw.Write(bytes);
        }

        #region Array value encoding
        /// <summary>
        /// Every array encoding is the tag, a 4-byte big-endian element count, then the elements
        /// back to back in their scalar payload format, without per-element tags. values must not
        /// be null. An empty array is just the tag and a zero count, 5 bytes.
        /// </summary>
        public static void EncodeBooleanArray(BinaryWriter bw, bool[] values)
        {
            bw.Write((byte)TypeId.BooleanArray);

            WriteLength(bw, values.Length);

            foreach (bool value in values)
            {
                byte b = (byte)(value ? 1 : 0);
                bw.Write(b);
            }
        }
        public static void EncodeByteArray(BinaryWriter bw, byte[] values)
        {
            bw.Write((byte)TypeId.ByteArray);

            WriteLength(bw, values.Length);
            foreach (byte value in values)
            {
                bw.Write(value);
            }
        }
        public static void EncodeSByteArray(BinaryWriter bw, sbyte[] values)
        {
            bw.Write((byte)TypeId.SByteArray);

            WriteLength(bw, values.Length);
            foreach (sbyte value in values)
            {
                bw.Write(value);
            }
        }
        /// <summary>
        /// Each element takes 16 bytes, in the same word order as EncodeDecimal.
        /// </summary>
        public static void EncodeDecimalArray(BinaryWriter bw, decimal[] values)
        {
            bw.Write((byte)TypeId.DecimalArray);

            WriteLength(bw, values.Length);
            foreach (decimal value in values)
            {
                foreach (int intvalue in decimal.GetBits(value))
                {
                    byte[] intBytes = BitConverter.GetBytes(intvalue);
                    if (BitConverter.IsLittleEndian)
                        Array.Reverse(intBytes);
                    bw.Write(intBytes);
                }
            }
        }
        public static void EncodeDoubleArray(BinaryWriter bw, double[] values)
        {
            bw.Write((byte)TypeId.DoubleArray);

            WriteLength(bw, values.Length);
            foreach (double value in values)
            {
                byte[] bytes = BitConverter.GetBytes(value);
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);
                bw.Write(bytes);
            }
        }
        public static void EncodeSingleArray(BinaryWriter bw, float[] values)
        {
            bw.Write((byte)TypeId.SingleArray);

            WriteLength(bw, values.Length);
            foreach (float value in values)
            {
                byte[] bytes = BitConverter.GetBytes(value);
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);
                bw.Write(bytes);
            }
        }
        public static void EncodeInt32Array(BinaryWriter bw, int[] values)
        {
            bw.Write((byte)TypeId.Int32Array);

            WriteLength(bw, values.Length);
            foreach (int value in values)
            {
                byte[] bytes = BitConverter.GetBytes(value);
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);
                bw.Write(bytes);
            }
        }
        public static void EncodeUInt32Array(BinaryWriter bw, uint[] values)
        {
            bw.Write((byte)TypeId.UInt32Array);

            WriteLength(bw, values.Length);
            foreach (uint value in values)
            {
                byte[] bytes = BitConverter.GetBytes(value);
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);
                bw.Write(bytes);
            }
        }
        public static void EncodeInt64Array(BinaryWriter bw, long[] values)
        {
            bw.Write((byte)TypeId.Int64Array);

            WriteLength(bw, values.Length);
            foreach (long value in values)
            {
                byte[] bytes = BitConverter.GetBytes(value);
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);
                bw.Write(bytes);
            }
        }
        public static void EncodeUInt64Array(BinaryWriter bw, ulong[] values)
        {
            bw.Write((byte)TypeId.UInt64Array);

            WriteLength(bw, values.Length);
            foreach (ulong value in values)
            {
                byte[] bytes = BitConverter.GetBytes(value);
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);
                bw.Write(bytes);
            }
        }
        public static void EncodeInt16Array(BinaryWriter bw, short[] values)
        {
            bw.Write((byte)TypeId.Int16Array);

            WriteLength(bw, values.Length);
            foreach (short value in values)
            {
                byte[] bytes = BitConverter.GetBytes(value);
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);
                bw.Write(bytes);
            }
        }
        public static void EncodeUInt16Array(BinaryWriter bw, ushort[] values)
        {
            bw.Write((byte)TypeId.UInt16Array);

            WriteLength(bw, values.Length);
            foreach (ushort value in values)
            {
                byte[] bytes = BitConverter.GetBytes(value);
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);
                bw.Write(bytes);
            }
        }
        /// <summary>
        /// Each element carries its own 4-byte byte count, so elements vary in size. {"a", null} is
        /// written as count 2, then 00 00 00 01 61, then 00 00 00 06 and the bytes of "(null)".
        /// </summary>
        public static void EncodeStringArray(BinaryWriter bw, string[] values)
        {
            bw.Write((byte)TypeId.StringArray);

            WriteLength(bw, values.Length);
            foreach (string value in values)
            {
                if (value == null)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes("(null)");
                    WriteLength(bw, bytes.Length);
                    bw.Write(bytes);
                }
                else
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(value);
                    WriteLength(bw, bytes.Length);
                    bw.Write(bytes);
                }

            }
        }
        public static void EncodeDateTimeArray(BinaryWriter bw, DateTime[] values)
        {
            bw.Write((byte)TypeId.DateTimeArray);

            WriteLength(bw, values.Length);
            foreach (DateTime value in values)
            {
                byte[] bytes = BitConverter.GetBytes(value.Ticks);
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);
                bw.Write(bytes);
            }
        }
        /// <summary>
        /// Each element takes 16 bytes in GetGuidBytes order, with no per-element tag.
        /// </summary>
        public static void EncodeGuidArray(BinaryWriter bw, Guid[] values)
        {
            bw.Write((byte)TypeId.GuidArray);

            WriteLength(bw, values.Length);
            foreach (Guid value in values)
            {

                byte[] newBytesGuid = GetGuidBytes(value);
                bw.Write(newBytesGuid);
            }
        }
        /// <summary>
        /// Unlike the other arrays, each inner array is written with its own tag 18 and length
        /// through EncodeByteArray. {{1,2}} becomes tag 32, count 1, then 18, 00 00 00 02, 01 02.
        /// That is why DecodeByteArrayArray reads elements through DecodeValueObject. Inner arrays
        /// must not be null.
        /// </summary>
        public static void EncodeByteArrayArray(BinaryWriter bw, byte[][] values)
        {
            bw.Write((byte)TypeId.ByteArrayArray);

            WriteLength(bw, values.Length);
            foreach (byte[] value in values)
            {
                EncodeByteArray(bw, value);
            }
        }
        /// <summary>
        /// Elements are written as bodies only, without the Complex tag, which matches what
        /// DecodeComplexArray expects.
        /// </summary>
        public static void EncodeComplexArray(BinaryWriter bw, ComplexValue[] values)
        {
            bw.Write((byte)TypeId.ComplexArray);

            WriteLength(bw, values.Length);
            foreach (ComplexValue value in values)
            {
                WriteComplexValue(bw, value);
            }
        }

        #endregion Array value encoding

        #region complex value encoding

        /// <summary>
        /// Tag 34 followed by the body from WriteComplexValue.
        /// </summary>
        public static void EncodeComplex(BinaryWriter bw, ComplexValue value)
        {
            bw.Write((byte)TypeId.Complex);
            WriteComplexValue(bw, value);
        }

        private static void WriteComplexValue(BinaryWriter bw, ComplexValue value)
        {
            // The field count takes two bytes. The cast keeps only the low 16 bits, so a count of
            // 65537 is stored as 1. Count() enumerates FieldValues to find it.
            ushort count = (ushort)value.FieldValues.Count();
            WriteUInt16Value(bw, count);
            // BinaryWriter.Write(bool) writes a single byte, 1 or 0, which DecodeComplex reads
            // back with DecodeBoolean to decide whether definitions follow.
            bool hasTypeDef = value.TypeDefinition != null;
            bw.Write(hasTypeDef);

            // DecodeComplex reads exactly as many definitions as the field count.
            // TypeDefinition.Fields must therefore have as many entries as FieldValues, or every
            // later byte is read out of place. Each definition is a type byte, an untagged name
            // and an optional flag.
            if (hasTypeDef)
            {
                // iterate the type definition to encode the fields
                foreach (ComplexTypeField field in value.TypeDefinition.Fields)
                {
                    bw.Write((byte)field.TypeId);
                    WriteStringValue(bw, field.Name);
                    WriteBoolValue(bw, field.IsOptional);
                }
            }


            // Field values are written as full tagged values, so a field can hold an array or
            // another complex value.
            foreach (object fieldValue in value.FieldValues)
            {
                EncodeValueObject(bw, fieldValue);
            }
        }

        #endregion complex value encoding

        #region Array value direct encoding
        /// <summary>
        /// These overloads compute the total size from the count and the element width before
        /// writing anything. The layout matches the BinaryWriter array encoders.
        /// </summary>
        public static byte[] EncodeBooleanArray(bool[] values)
        {
            // {true, false} gives the 7 bytes 17, 0, 0, 0, 2, 1, 0.
            byte[] bytes = new byte[1 + sizeof(int) + values.Length];
            bytes[0] = (byte)TypeId.BooleanArray;
            BinaryPrimitives.WriteInt32BigEndian(new Span<byte>(bytes, 1, 4), values.Length);
            int index = 1 + sizeof(int);
            foreach (bool value in values)
            {
                bytes[index] = (byte)(value ? 1 : 0);
                index++;
            }
            return bytes;
        }
        public static byte[] EncodeByteArray(byte[] values)
        {
            byte[] bytes = new byte[1 + sizeof(int) + values.Length];
            bytes[0] = (byte)TypeId.ByteArray;

            BinaryPrimitives.WriteInt32BigEndian(new Span<byte>(bytes, 1, 4), values.Length);
            // The payload bytes follow the 5-byte header unchanged.
            Array.Copy(values, 0, bytes, 5, values.Length);
            return bytes;
        }
        public static byte[] EncodeSByteArray(sbyte[] values)
        {
            byte[] bytes = new byte[1 + sizeof(int) + values.Length];
            bytes[0] = (byte)TypeId.SByteArray;

            BinaryPrimitives.WriteInt32BigEndian(new Span<byte>(bytes, 1, 4), values.Length);
            Array.Copy(values, 0, bytes, 5, values.Length);
            return bytes;
        }
        public static byte[] EncodeDecimalArray(decimal[] values)
        {
            // Sixteen bytes per decimal, so two values need 1 + 4 + 32 = 37 bytes.
            byte[] bytes = new byte[1 + sizeof(int) + 16 * values.Length];
            bytes[0] = (byte)TypeId.DecimalArray;

            BinaryPrimitives.WriteInt32BigEndian(new Span<byte>(bytes, 1, 4), values.Length);
            int index = 1 + sizeof(int);
            foreach (decimal value in values)
            {
                foreach (int intvalue in decimal.GetBits(value))
                {
                    BinaryPrimitives.WriteInt32BigEndian(new Span<byte>(bytes, index, sizeof(int)), intvalue);
                    index += sizeof(int);
                }
            }
            return bytes;
        }
        public static byte[] EncodeDoubleArray(double[] values)
        {
            // Eight bytes per double, each reversed to big-endian when copied in.
            byte[] bytes = new byte[1 + sizeof(int) + 8 * values.Length];
            bytes[0] = (byte)TypeId.DoubleArray;
            BinaryPrimitives.WriteInt32BigEndian(new Span<byte>(bytes, 1, 4), values.Length);
            int index = 1 + sizeof(int);
            foreach (double value in values)
            {
                byte[] valueBytes = BitConverter.GetBytes(value);
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(valueBytes);
                Array.Copy(valueBytes, 0, bytes, index, valueBytes.Length);
                index += valueBytes.Length;
            }
            return bytes;
        }
        public static byte[] EncodeSingleArray(float[] values)
        {
            byte[] bytes = new byte[1 + sizeof(int) + 4 * values.Length];
            bytes[0] = (byte)TypeId.SingleArray;
            BinaryPrimitives.WriteInt32BigEndian(new Span<byte>(bytes, 1, 4), values.Length);

            int index = 1 + sizeof(int);
            foreach (float value in values)
            {
                byte[] valueBytes = BitConverter.GetBytes(value);
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(valueBytes);
                Array.Copy(valueBytes, 0, bytes, index, valueBytes.Length);
                index += valueBytes.Length;
            }
            return bytes;
        }
        public static byte[] EncodeInt32Array(int[] values)
        {
            byte[] bytes = new byte[1 + sizeof(int) + 4 * values.Length];
            bytes[0] = (byte)TypeId.Int32Array;
            BinaryPrimitives.WriteInt32BigEndian(new Span<byte>(bytes, 1, 4), values.Length);
            int index = 1 + sizeof(int);
            foreach (int value in values)
            {
                BinaryPrimitives.WriteInt32BigEndian(new Span<byte>(bytes, index, sizeof(int)), value);
                index += sizeof(int);
            }
            return bytes;
        }
        public static byte[] EncodeUInt32Array(uint[] values)
        {
            byte[] bytes = new byte[1 + sizeof(int) + 4 * values.Length];
            bytes[0] = (byte)TypeId.UInt32Array;
            // The count is written as a signed Int32 here as well, matching what ReadArrayLength
            // reads.
            BinaryPrimitives.WriteInt32BigEndian(new Span<byte>(bytes, 1, 4), values.Length);
            int index = 1 + sizeof(int);
            foreach (uint value in values)
            {
                BinaryPrimitives.WriteUInt32BigEndian(new Span<byte>(bytes, index, sizeof(uint)), value);
                index += sizeof(uint);
            }
            return bytes;
        }
        public static byte[] EncodeInt64Array(long[] values)
        {
            byte[] bytes = new byte[1 + sizeof(int) + 8 * values.Length];
            bytes[0] = (byte)TypeId.Int64Array;
            BinaryPrimitives.WriteInt32BigEndian(new Span<byte>(bytes, 1, 4), values.Length);
            int index = 1 + sizeof(int);
            foreach (long value in values)
            {
                BinaryPrimitives.WriteInt64BigEndian(new Span<byte>(bytes, index, sizeof(long)), value);
                index += sizeof(long);
            }
            return bytes;
        }
        public static byte[] EncodeUInt64Array(ulong[] values)
        {
            byte[] bytes = new byte[1 + sizeof(int) + 8 * values.Length];
            bytes[0] = (byte)TypeId.UInt64Array;
            BinaryPrimitives.WriteInt32BigEndian(new Span<byte>(bytes, 1, 4), values.Length);
            int index = 1 + sizeof(int);
            foreach (ulong value in values)
            {
                BinaryPrimitives.WriteUInt64BigEndian(new Span<byte>(bytes, index, sizeof(ulong)), value);
                index += sizeof(ulong);
            }
            return bytes;
        }
        public static byte[] EncodeInt16Array(short[] values)
        {
            byte[] bytes = new byte[1 + sizeof(int) + 2 * values.Length];
            bytes[0] = (byte)TypeId.Int16Array;
            BinaryPrimitives.WriteInt32BigEndian(new Span<byte>(bytes, 1, 4), values.Length);
            int index = 1 + sizeof(int);
            foreach (short value in values)
            {
                BinaryPrimitives.WriteInt16BigEndian(new Span<byte>(bytes, index, sizeof(short)), value);
                index += sizeof(short);
            }
            return bytes;
        }
        public static byte[] EncodeUInt16Array(ushort[] values)
        {
            byte[] bytes = new byte[1 + sizeof(int) + 2 * values.Length];
            bytes[0] = (byte)TypeId.UInt16Array;
            BinaryPrimitives.WriteInt32BigEndian(new Span<byte>(bytes, 1, 4), values.Length);
            int index = 1 + sizeof(int);
            foreach (ushort value in values)
            {
                BinaryPrimitives.WriteUInt16BigEndian(new Span<byte>(bytes, index, sizeof(ushort)), value);
                index += sizeof(ushort);
            }
            return bytes;
        }
        /// <summary>
        /// Works in two passes. First it gathers and sums the UTF-8 bytes of each element so the
        /// buffer can be sized as tag + count + 4 per element + all string bytes. Then it writes
        /// each element as its length and bytes. {"ab", "c"} needs 1 + 4 + 8 + 3 = 16 bytes. Null
        /// elements are written as "(null)", as in EncodeString.
        /// </summary>
        public static byte[] EncodeStringArray(string[] values)
        {
            byte[][] resultBytesArray = new byte[values.Length][];
            int ix = 0;
            int totalStringsLength = 0;
            foreach (string value in values)
            {
                byte[] resultBytes;
                if (value == null)
                {
                    resultBytes = Encoding.UTF8.GetBytes("(null)");
                }
                else
                {
                    resultBytes = Encoding.UTF8.GetBytes(value);
                }
                resultBytesArray[ix] = resultBytes;
                totalStringsLength += resultBytes.Length;

                ix++;
            }
            byte[] bytes = new byte[1 + 4 + values.Length * 4 + totalStringsLength];
            bytes[0] = (byte)TypeId.StringArray;
            BinaryPrimitives.WriteInt32BigEndian(new Span<byte>(bytes, 1, 4), values.Length);
            int index = 1 + 4;
            foreach (byte[] resultBytes in resultBytesArray)
            {
                Int32 length = resultBytes.Length;
                BinaryPrimitives.WriteInt32BigEndian(new Span<byte>(bytes, index, 4), length);
                index += 4;
                Array.Copy(resultBytes, 0, bytes, index, length);
                index += length;
            }
            return bytes;
        }
        public static byte[] EncodeDateTimeArray(DateTime[] values)
        {
            byte[] bytes = new byte[1 + 4 + 8 * values.Length];
            bytes[0] = (byte)TypeId.DateTimeArray;
            BinaryPrimitives.WriteInt32BigEndian(new Span<byte>(bytes, 1, 4), values.Length);
            int index = 1 + 4;
            foreach (DateTime value in values)
            {
                BinaryPrimitives.WriteInt64BigEndian(new Span<byte>(bytes, index, 8), value.Ticks);
                index += 8;
            }
            return bytes;
        }
        /// <summary>
        /// Sixteen bytes per element in GetGuidBytes order, so one Guid gives 21 bytes.
        /// </summary>
        public static byte[] EncodeGuidArray(Guid[] values)
        {
            byte[] bytes = new byte[1 + 4 + 16 * values.Length];
            bytes[0] = (byte)TypeId.GuidArray;
            BinaryPrimitives.WriteInt32BigEndian(new Span<byte>(bytes, 1, 4), values.Length);
            int index = 1 + 4;
            foreach (Guid value in values)
            {

                byte[] newBytesGuid = GetGuidBytes(value);
                Array.Copy(newBytesGuid, 0, bytes, index, newBytesGuid.Length);
                index += newBytesGuid.Length;
            }
            return bytes;
        }
        #endregion Array value direct encoding

        /// <summary>
        /// Dispatches on the runtime type: null first, then value types by TypeCode, rank-1 arrays
        /// by element TypeCode, then string and ComplexValue. Everything else, including other
        /// classes, unsupported structs, arrays of other element types and multi-dimensional
        /// arrays, is written as the single Null tag. Such values therefore decode as null instead
        /// of failing.
        /// </summary>
        public static void EncodeValueObject(BinaryWriter bw, object value)
        {
            if (value == null)
            {
                EncodeNull(bw);
                return;
            }
            Type t = value.GetType();

            if (t.IsValueType)
            {
                // An enum reports its underlying TypeCode, so an enum value is written as its
                // underlying integer type.
                TypeCode tc = Type.GetTypeCode(t);

                switch (tc)
                {
                    case TypeCode.Boolean:
                        EncodeBoolean(bw, (bool)value);
                        return;
                    case TypeCode.SByte:
                        EncodeSByte(bw, (sbyte)value);
                        return;
                    case TypeCode.Byte:
                        EncodeByte(bw, (byte)value);
                        return;
                    case TypeCode.Int16:
                        EncodeInt16(bw, (short)value);
                        return;
                    case TypeCode.UInt16:
                        EncodeUInt16(bw, (ushort)value);
                        return;
                    case TypeCode.Int32:
                        EncodeInt32(bw, (int)value);
                        return;
                    case TypeCode.UInt32:
                        EncodeUInt32(bw, (uint)value);
                        return;
                    case TypeCode.Int64:
                        EncodeInt64(bw, (long)value);
                        return;
                    case TypeCode.UInt64:
                        EncodeUInt64(bw, (ulong)value);
                        return;
                    case TypeCode.Single:
                        EncodeSingle(bw, (float)value);
                        return;
                    case TypeCode.Double:
                        EncodeDouble(bw, (double)value);
                        return;
                    case TypeCode.String:
                        EncodeString(bw, (string)value);
                        return;
                    case TypeCode.DateTime:
                        EncodeDateTime(bw, (DateTime)value);
                        return;
                    case TypeCode.Decimal:
                        EncodeDecimal(bw, (decimal)value);
                        return;
                    default:
                        // Guid has TypeCode Object. Other structs, such as TimeSpan, are written
                        // as Null.
                        if (t == typeof(Guid))
                            EncodeGuid(bw, (Guid)value);
                        else
                            EncodeNull(bw);
                        return;
                }
            }
            if (t.IsArray)
            {
                if (t.GetArrayRank() == 1)
                {
                    Type elementType = t.GetElementType();
                    TypeCode tc = Type.GetTypeCode(elementType);
                    switch (tc)
                    {
                        case TypeCode.Boolean:
                            EncodeBooleanArray(bw, (bool[])value);
                            return;
                        case TypeCode.SByte:
                            EncodeSByteArray(bw, (sbyte[])value);
                            return;
                        case TypeCode.Byte:
                            EncodeByteArray(bw, (byte[])value);
                            return;
                        case TypeCode.Int16:
                            EncodeInt16Array(bw, (short[])value);
                            return;
                        case TypeCode.UInt16:
                            EncodeUInt16Array(bw, (ushort[])value);
                            return;
                        case TypeCode.Int32:
                            EncodeInt32Array(bw, (int[])value);
                            return;
                        case TypeCode.UInt32:
                            EncodeUInt32Array(bw, (uint[])value);
                            return;
                        case TypeCode.Int64:
                            EncodeInt64Array(bw, (long[])value);
                            return;
                        case TypeCode.UInt64:
                            EncodeUInt64Array(bw, (ulong[])value);
                            return;
                        case TypeCode.Single:
                            EncodeSingleArray(bw, (float[])value);
                            return;
                        case TypeCode.Double:
                            EncodeDoubleArray(bw, (double[])value);
                            return;
                        case TypeCode.String:
                            EncodeStringArray(bw, (string[])value);
                            return;
                        case TypeCode.DateTime:
                            EncodeDateTimeArray(bw, (DateTime[])value);
                            return;
                        case TypeCode.Decimal:
                            EncodeDecimalArray(bw, (decimal[])value);
                            return;
                        default:
                            // Guid arrays, byte-array arrays and complex arrays all have element
                            // TypeCode Object and are told apart here. Other element types, such
                            // as object[] holding supported values, are written as Null.
                            if (elementType == typeof(Guid))
                                EncodeGuidArray(bw, (Guid[])value);
                            else
                                if (elementType == typeof(byte[]))
                                EncodeByteArrayArray(bw, (byte[][])value);
                            else
                                 if (elementType == typeof(ComplexValue))
                                EncodeComplexArray(bw, (ComplexValue[])value);
                            else
                                EncodeNull(bw);
                            return;
                    }
                }
            }
            else if (value is string)
            {
                // Strings are reference types, so they are encoded here and not by the TypeCode
                // switch above.
                EncodeString(bw, (string)value);
                return;
            }
            else if (value is ComplexValue)
            {
                // A single complex value gets the Complex tag followed by its body.
                EncodeComplex(bw, (ComplexValue)value);
                return;
            }

            // Reached by non-array reference types other than string and ComplexValue, and by
            // arrays of rank above 1.
            EncodeNull(bw);

        }

        /// <summary>
        /// Uses the same dispatch as the writer overload but returns a new array. It has no
        /// branches for byte[][] or ComplexValue, so those come out as the single Null tag. The
        /// constructor that takes an object uses this overload.
        /// </summary>
        public static byte[] EncodeValueObject(object value)
        {
            if (value == null)
            {
                return EncodeNull();
            }
            Type t = value.GetType();

            if (t.IsValueType)
            {
                TypeCode tc = Type.GetTypeCode(t);

                switch (tc)
                {
                    case TypeCode.Boolean:
                        return EncodeBoolean((bool)value);
                    case TypeCode.SByte:
                        return EncodeSByte((sbyte)value);
                    case TypeCode.Byte:
                        return EncodeByte((byte)value);
                    case TypeCode.Int16:
                        return EncodeInt16((short)value);
                    case TypeCode.UInt16:
                        return EncodeUInt16((ushort)value);
                    case TypeCode.Int32:
                        return EncodeInt32((int)value);
                    case TypeCode.UInt32:
                        return EncodeUInt32((uint)value);
                    case TypeCode.Int64:
                        return EncodeInt64((long)value);
                    case TypeCode.UInt64:
                        return EncodeUInt64((ulong)value);
                    case TypeCode.Single:
                        return EncodeSingle((float)value);
                    case TypeCode.Double:
                        return EncodeDouble((double)value);
                    case TypeCode.String:
                        return EncodeString((string)value);
                    case TypeCode.DateTime:
                        return EncodeDateTime((DateTime)value);
                    case TypeCode.Decimal:
                        return EncodeDecimal((decimal)value);
                    default:
                        if (t == typeof(Guid))
                            return EncodeGuid((Guid)value);
                        else
                            return EncodeNull();
                }
            }
            if (t.IsArray && t.GetArrayRank() == 1)
            {
                // Only one-dimensional arrays are dispatched by element type; others end at the
                // trailing EncodeNull.
                Type elementType = t.GetElementType();
                TypeCode tc = Type.GetTypeCode(elementType);
                switch (tc)
                {
                    case TypeCode.Boolean:
                        return EncodeBooleanArray((bool[])value);
                    case TypeCode.SByte:
                        return EncodeSByteArray((sbyte[])value);
                    case TypeCode.Byte:
                        return EncodeByteArray((byte[])value);
                    case TypeCode.Int16:
                        return EncodeInt16Array((short[])value);
                    case TypeCode.UInt16:
                        return EncodeUInt16Array((ushort[])value);
                    case TypeCode.Int32:
                        return EncodeInt32Array((int[])value);
                    case TypeCode.UInt32:
                        return EncodeUInt32Array((uint[])value);
                    case TypeCode.Int64:
                        return EncodeInt64Array((long[])value);
                    case TypeCode.UInt64:
                        return EncodeUInt64Array((ulong[])value);
                    case TypeCode.Single:
                        return EncodeSingleArray((float[])value);
                    case TypeCode.Double:
                        return EncodeDoubleArray((double[])value);
                    case TypeCode.String:
                        return EncodeStringArray((string[])value);
                    case TypeCode.DateTime:
                        return EncodeDateTimeArray((DateTime[])value);
                    case TypeCode.Decimal:
                        return EncodeDecimalArray((decimal[])value);
                    default:
                        // Only Guid is recognised among element types with TypeCode Object in this
                        // overload. Every other such array becomes the Null tag.
                        if (elementType == typeof(Guid))
                            return EncodeGuidArray((Guid[])value);
                        else
                            return EncodeNull();
                }
            }
            else if (value is string)
            {
                return EncodeString((string)value);
            }
            return EncodeNull();
        }

        /// <summary>
        /// Reads one tag byte and the payload after it, leaving the reader just past this value.
        /// That positioning lets the byte-array-array and complex decoders call it repeatedly on
        /// one stream. Invalid, Null and unknown tags return null without consuming further bytes.
        /// </summary>
        public static object DecodeValueObject(BinaryReader br)
        {
            // The tag is cast without a range check, so unknown values reach the default branch.
            TypeId tid = (TypeId)br.ReadByte();
            switch (tid)
            {
                case TypeId.Boolean: return DecodeBoolean(br);
                case TypeId.SByte: return DecodeSByte(br);
                case TypeId.Byte: return DecodeByte(br);
                case TypeId.Int16: return DecodeInt16(br);
                case TypeId.UInt16: return DecodeUInt16(br);
                case TypeId.Int32: return DecodeInt32(br);
                case TypeId.UInt32: return DecodeUInt32(br);
                case TypeId.Int64: return DecodeInt64(br);
                case TypeId.UInt64: return DecodeUInt64(br);
                case TypeId.Single: return DecodeSingle(br);
                case TypeId.Double: return DecodeDouble(br);
                case TypeId.String: return DecodeString(br);
                case TypeId.DateTime: return DecodeDateTime(br);
                case TypeId.Decimal: return DecodeDecimal(br);
                case TypeId.Guid: return DecodeGuid(br);

                case TypeId.Null: return DecodeNull(br);
                case TypeId.BooleanArray: return DecodeBooleanArray(br);
                case TypeId.SByteArray: return DecodeSByteArray(br);
                case TypeId.ByteArray: return DecodeByteArray(br);
                case TypeId.Int16Array: return DecodeInt16Array(br);
                case TypeId.UInt16Array: return DecodeUInt16Array(br);
                case TypeId.Int32Array: return DecodeInt32Array(br);
                case TypeId.UInt32Array: return DecodeUInt32Array(br);
                case TypeId.Int64Array: return DecodeInt64Array(br);
                case TypeId.UInt64Array: return DecodeUInt64Array(br);
                case TypeId.SingleArray: return DecodeSingleArray(br);
                case TypeId.DoubleArray: return DecodeDoubleArray(br);
                case TypeId.StringArray: return DecodeStringArray(br);
                case TypeId.DateTimeArray: return DecodeDateTimeArray(br);
                case TypeId.DecimalArray: return DecodeDecimalArray(br);
                case TypeId.GuidArray: return DecodeGuidArray(br);
                case TypeId.ByteArrayArray: return DecodeByteArrayArray(br);
                case TypeId.ComplexArray: return DecodeComplexArray(br);
                case TypeId.Complex: return DecodeComplex(br);

                default:
                    return DecodeNull(br);
            }
        }

        /// <summary>
        /// Decodes one value that fills the whole span: bytes[0] is the tag, and each scalar
        /// decoder checks that the rest has exactly its size, throwing InvalidDataException
        /// otherwise. Tags this switch does not list go to DecodeNull, which returns null only when
        /// nothing follows the tag. An empty span throws as soon as bytes[0] is read.
        /// </summary>
        public static object DecodeValueObject(ReadOnlySpan<byte> bytes)
        {
            TypeId tid = (TypeId)bytes[0];
            switch (tid)
            {
                case TypeId.Boolean: return DecodeBoolean(bytes.Slice(1));
                case TypeId.SByte: return DecodeSByte(bytes.Slice(1));
                case TypeId.Byte: return DecodeByte(bytes.Slice(1));
                case TypeId.Int16: return DecodeInt16(bytes.Slice(1));
                case TypeId.UInt16: return DecodeUInt16(bytes.Slice(1));
                case TypeId.Int32: return DecodeInt32(bytes.Slice(1));
                case TypeId.UInt32: return DecodeUInt32(bytes.Slice(1));
                case TypeId.Int64: return DecodeInt64(bytes.Slice(1));
                case TypeId.UInt64: return DecodeUInt64(bytes.Slice(1));
                case TypeId.Single: return DecodeSingle(bytes.Slice(1));
                case TypeId.Double: return DecodeDouble(bytes.Slice(1));
                case TypeId.String: return DecodeString(bytes.Slice(1));
                case TypeId.DateTime: return DecodeDateTime(bytes.Slice(1));
                case TypeId.Decimal: return DecodeDecimal(bytes.Slice(1));
                case TypeId.Guid: return DecodeGuid(bytes.Slice(1));

                case TypeId.Null: return DecodeNull(bytes.Slice(1));
                case TypeId.BooleanArray: return DecodeBooleanArray(bytes.Slice(1));
                case TypeId.SByteArray: return DecodeSByteArray(bytes.Slice(1));
                case TypeId.ByteArray: return DecodeByteArray(bytes.Slice(1));
                case TypeId.Int16Array: return DecodeInt16Array(bytes.Slice(1));
                case TypeId.UInt16Array: return DecodeUInt16Array(bytes.Slice(1));
                case TypeId.Int32Array: return DecodeInt32Array(bytes.Slice(1));
                case TypeId.UInt32Array: return DecodeUInt32Array(bytes.Slice(1));
                case TypeId.Int64Array: return DecodeInt64Array(bytes.Slice(1));
                case TypeId.UInt64Array: return DecodeUInt64Array(bytes.Slice(1));
                case TypeId.SingleArray: return DecodeSingleArray(bytes.Slice(1));
                case TypeId.DoubleArray: return DecodeDoubleArray(bytes.Slice(1));
                case TypeId.StringArray: return DecodeStringArray(bytes.Slice(1));
                case TypeId.DateTimeArray: return DecodeDateTimeArray(bytes.Slice(1));
                case TypeId.DecimalArray: return DecodeDecimalArray(bytes.Slice(1));
                case TypeId.GuidArray: return DecodeGuidArray(bytes.Slice(1));

                default:
                    return DecodeNull(bytes.Slice(1));
            }
        }

        public static object DecodeNull(BinaryReader br)
        {
            return null;
        }
        public static object DecodeBoolean(BinaryReader br)
        {
            // Any nonzero byte reads as true.
            return br.ReadByte() != 0;
        }
        public static object DecodeByte(BinaryReader br)
        {
            return br.ReadByte();
        }
        public static object DecodeSByte(BinaryReader br)
        {
            return br.ReadSByte();
        }
        /// <summary>
        /// Reads the four big-endian words written by EncodeDecimal and rebuilds the value from lo,
        /// mid, hi and flags. The decimal(int[]) constructor throws ArgumentException when the
        /// flags word holds an invalid scale or stray bits.
        /// </summary>
        public static object DecodeDecimal(BinaryReader br)
        {
            byte[] intBytes1 = br.ReadBytes(sizeof(Int32));
            byte[] intBytes2 = br.ReadBytes(sizeof(Int32));
            byte[] intBytes3 = br.ReadBytes(sizeof(Int32));
            byte[] intBytes4 = br.ReadBytes(sizeof(Int32));

            // Reversing each word on little-endian hosts turns the big-endian bytes into host
            // order for BitConverter.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(intBytes1);
                Array.Reverse(intBytes2);
                Array.Reverse(intBytes3);
                Array.Reverse(intBytes4);
            }

            return new decimal(new int[] {
                BitConverter.ToInt32(intBytes1, 0),
                BitConverter.ToInt32(intBytes2, 0),
                BitConverter.ToInt32(intBytes3, 0),
                BitConverter.ToInt32(intBytes4, 0) });
        }
        public static object DecodeDouble(BinaryReader br)
        {
            // ReadBytes returns fewer bytes at the end of the stream, and BitConverter then throws
            // ArgumentException. The same applies to the other fixed-size BinaryReader decoders
            // that use BitConverter.
            byte[] bytes = br.ReadBytes(sizeof(double));
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);

            return BitConverter.ToDouble(bytes, 0);
        }
        public static object DecodeSingle(BinaryReader br)
        {
            byte[] bytes = br.ReadBytes(sizeof(float));
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return BitConverter.ToSingle(bytes, 0);
        }
        public static object DecodeInt32(BinaryReader br)
        {
            // BinaryPrimitives reads big-endian directly. A short read at the end of the stream
            // makes it throw ArgumentOutOfRangeException.
            return BinaryPrimitives.ReadInt32BigEndian(br.ReadBytes(sizeof(int)));
        }
        /// <summary>
        /// Gives the same value as DecodeInt32 by reversing the bytes on little-endian hosts before
        /// calling BitConverter.
        /// </summary>
        public static object DecodeInt32_deprecated(BinaryReader br)
        {
            byte[] intBytes = br.ReadBytes(sizeof(Int32));
            if (BitConverter.IsLittleEndian)
                Array.Reverse(intBytes);
            return BitConverter.ToInt32(intBytes, 0);
        }
        public static object DecodeUInt32(BinaryReader br)
        {
            byte[] bytes = br.ReadBytes(sizeof(UInt32));
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return BitConverter.ToUInt32(bytes, 0);
        }
        public static object DecodeInt64(BinaryReader br)
        {
            byte[] bytes = br.ReadBytes(sizeof(Int64));
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return BitConverter.ToInt64(bytes, 0);
        }
        public static object DecodeUInt64(BinaryReader br)
        {
            byte[] bytes = br.ReadBytes(sizeof(UInt64));
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return BitConverter.ToUInt64(bytes, 0);
        }
        public static object DecodeInt16(BinaryReader br)
        {
            byte[] bytes = br.ReadBytes(sizeof(Int16));
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return BitConverter.ToInt16(bytes, 0);
        }
        public static object DecodeUInt16(BinaryReader br)
        {
            byte[] bytes = br.ReadBytes(sizeof(UInt16));
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return BitConverter.ToUInt16(bytes, 0);
        }
        /// <summary>
        /// The length prefix goes through ReadArrayLength with element size 1. A negative length,
        /// or on a seekable stream one longer than the bytes left, throws InvalidDataException
        /// before any bytes are read.
        /// </summary>
        public static object DecodeString(BinaryReader br)
        {
            int length = ReadArrayLength(br, 1);
            byte[] bytes = br.ReadBytes(length);
            return Encoding.UTF8.GetString(bytes);
        }
        public static object DecodeDateTime(BinaryReader br)
        {
            byte[] bytes = br.ReadBytes(sizeof(Int64));
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            // new DateTime(long) throws ArgumentOutOfRangeException when the ticks fall outside
            // the DateTime range.
            return new DateTime(BitConverter.ToInt64(bytes, 0));
        }
        /// <summary>
        /// Swaps the same byte pairs as GetGuidBytes. Applying the swap twice restores the
        /// ToByteArray layout that the Guid(byte[]) constructor expects.
        /// </summary>
        private static byte[] SwapGuidBytes(byte[] bytes)
        {
            byte[] newBytesGuid = new byte[16];
            bytes.CopyTo(newBytesGuid, 0);

            newBytesGuid[0] = bytes[3];
            newBytesGuid[1] = bytes[2];
            newBytesGuid[2] = bytes[1];
            newBytesGuid[3] = bytes[0];
            newBytesGuid[4] = bytes[5];
            newBytesGuid[5] = bytes[4];
            newBytesGuid[6] = bytes[7];
            newBytesGuid[7] = bytes[6];
            return newBytesGuid;
        }
        public static object DecodeGuid(BinaryReader br)
        {
            // Reads the 16 bytes in the order GetGuidBytes wrote them.
            byte[] bytes = br.ReadBytes(16);

            if (BitConverter.IsLittleEndian)
                bytes = SwapGuidBytes(bytes);

            return new Guid(bytes);
        }

        /// <summary>
        /// A Null tag must make up the whole value, and any byte after it raises
        /// InvalidDataException.
        /// </summary>
        public static object DecodeNull(ReadOnlySpan<byte> bytes)
        {
            if (bytes.Length > 0)
            {
                throw new InvalidDataException();
            }
            return null;
        }
        public static object DecodeBoolean(ReadOnlySpan<byte> bytes)
        {
            // Like the other fixed-size span decoders, it demands the exact payload size, so a
            // value with trailing bytes is rejected rather than truncated.
            if (bytes.Length != 1)
            {
                throw new InvalidDataException();
            }
            return bytes[0] != 0;
        }
        public static object DecodeByte(ReadOnlySpan<byte> bytes)
        {
            if (bytes.Length != 1)
            {
                throw new InvalidDataException();
            }
            return bytes[0];
        }
        public static object DecodeSByte(ReadOnlySpan<byte> bytes)
        {
            if (bytes.Length != 1)
            {
                throw new InvalidDataException();
            }
            return (sbyte)bytes[0];
        }
        /// <summary>
        /// The 16 bytes are the four big-endian GetBits words, read at offsets 0, 4, 8 and 12.
        /// </summary>
        public static object DecodeDecimal(ReadOnlySpan<byte> bytes)
        {
            if (bytes.Length != 16)
            {
                throw new InvalidDataException();
            }
            return new decimal(new int[] {
                BinaryPrimitives.ReadInt32BigEndian(bytes.Slice(0, 4)),
                BinaryPrimitives.ReadInt32BigEndian(bytes.Slice(4, 4)),
                BinaryPrimitives.ReadInt32BigEndian(bytes.Slice(8, 4)),
                BinaryPrimitives.ReadInt32BigEndian(bytes.Slice(12, 4)) });
        }
        public static object DecodeDouble(ReadOnlySpan<byte> bytes)
        {
            if (bytes.Length != 8)
            {
                throw new InvalidDataException();
            }
            byte[] myBytes = bytes.ToArray();
            if (BitConverter.IsLittleEndian)
                Array.Reverse(myBytes);

            return BitConverter.ToDouble(myBytes, 0);
        }
        public static object DecodeSingle(ReadOnlySpan<byte> bytes)
        {
            if (bytes.Length != 4)
            {
                throw new InvalidDataException();
            }
            byte[] myBytes = bytes.ToArray();
            if (BitConverter.IsLittleEndian)
                Array.Reverse(myBytes);
            return BitConverter.ToSingle(myBytes, 0);
        }
        public static object DecodeInt32(ReadOnlySpan<byte> bytes)
        {
            if (bytes.Length != sizeof(Int32))
            {
                throw new InvalidDataException();
            }
            return BinaryPrimitives.ReadInt32BigEndian(bytes);
        }
        public static object DecodeUInt32(ReadOnlySpan<byte> bytes)
        {
            if (bytes.Length != sizeof(UInt32))
            {
                throw new InvalidDataException();
            }
            return BinaryPrimitives.ReadUInt32BigEndian(bytes);
        }
        public static object DecodeInt64(ReadOnlySpan<byte> bytes)
        {
            if (bytes.Length != sizeof(Int64))
            {
                throw new InvalidDataException();
            }
            return BinaryPrimitives.ReadInt64BigEndian(bytes);
        }
        public static object DecodeUInt64(ReadOnlySpan<byte> bytes)
        {
            if (bytes.Length != sizeof(UInt64))
            {
                throw new InvalidDataException();
            }
            return BinaryPrimitives.ReadUInt64BigEndian(bytes);
        }
        public static object DecodeInt16(ReadOnlySpan<byte> bytes)
        {
            if (bytes.Length != sizeof(Int16))
            {
                throw new InvalidDataException();
            }
            return BinaryPrimitives.ReadInt16BigEndian(bytes);
        }
        public static object DecodeUInt16(ReadOnlySpan<byte> bytes)
        {
            if (bytes.Length != sizeof(UInt16))
            {
                throw new InvalidDataException();
            }
            return BinaryPrimitives.ReadUInt16BigEndian(bytes);
        }
        /// <summary>
        /// Unlike the scalar decoders, it accepts bytes after the string, which lets
        /// DecodeStringArray pass the rest of its buffer. Slice throws ArgumentOutOfRangeException
        /// when the stored length is negative or runs past the span.
        /// </summary>
        public static object DecodeString(ReadOnlySpan<byte> bytes)
        {
            int length = BinaryPrimitives.ReadInt32BigEndian(bytes.Slice(0, 4));
            ReadOnlySpan<byte> strBytes = bytes.Slice(4, length);
            return Encoding.UTF8.GetString(strBytes.ToArray());
        }
        public static object DecodeDateTime(ReadOnlySpan<byte> bytes)
        {
            if (bytes.Length != sizeof(long))
            {
                throw new InvalidDataException();
            }
            return new DateTime(BinaryPrimitives.ReadInt64BigEndian(bytes));
        }
        /// <summary>
        /// Reads the bytes in GetGuidBytes order. DecodeGuidArray always passes slices of exactly
        /// 16 bytes.
        /// </summary>
        public static object DecodeGuid(ReadOnlySpan<byte> bytes)
        {
            if (BitConverter.IsLittleEndian)
            {
                byte[] newBytesGuid = SwapGuidBytes(bytes.ToArray());
                return new Guid(newBytesGuid);
            }
            else
            {
                return new Guid(bytes.ToArray());
            }
        }

        /// <summary>
        /// Reads the big-endian count and guards the allocation. A negative count throws. On a
        /// seekable stream, a count whose minimum size, count × elementSize, exceeds the bytes left
        /// throws InvalidDataException. The product is taken as a long, so even 2^31-1 elements of
        /// 16 bytes cannot overflow. elementSize is a lower bound per element: 4 for strings, which
        /// is their prefix alone, and 3 for complex values. With 100 bytes left, an Int64 count of
        /// 13 (104 bytes) is rejected. Non-seekable streams skip the size check.
        /// </summary>
        private static int ReadArrayLength(BinaryReader br, int elementSize)
        {
            int length = (int)DecodeInt32(br);
            if (length < 0)
                throw new InvalidDataException();
            Stream stream = br.BaseStream;
            if (stream.CanSeek && (long)length * elementSize > stream.Length - stream.Position)
                throw new InvalidDataException();
            return length;
        }

        /// <summary>
        /// Applies the same guard to a span that starts at the count. For an Int32Array span of 4 +
        /// 12 bytes, a count of 3 passes (12 ≤ 12) and a count of 4 fails (16 &gt; 12).
        /// </summary>
        private static int ReadArrayLength(ReadOnlySpan<byte> bytes, int elementSize)
        {
            int length = BinaryPrimitives.ReadInt32BigEndian(bytes);
            if (length < 0 || (long)length * elementSize > bytes.Length - 4L)
                throw new InvalidDataException();
            return length;
        }

        /// <summary>
        /// Each BinaryReader array decoder validates the count, allocates the result, then reads
        /// the elements in order with the matching scalar decoder. It consumes exactly the bytes
        /// the matching encoder wrote.
        /// </summary>
        public static object DecodeBooleanArray(BinaryReader br)
        {
            int length = ReadArrayLength(br, 1);
            bool[] result = new bool[length];
            int ix = 0;
            while (ix < length)
            {
                result[ix] = br.ReadByte() != 0;
                ix++;
            }
            return result;
        }

        public static object DecodeByteArray(BinaryReader br)
        {
            int length = ReadArrayLength(br, 1);
            byte[] result = new byte[length];
            int ix = 0;
            while (ix < length)
            {
                result[ix] = br.ReadByte();
                ix++;
            }
            return result;
        }
        public static object DecodeSByteArray(BinaryReader br)
        {
            int length = ReadArrayLength(br, 1);
            sbyte[] result = new sbyte[length];
            int ix = 0;
            while (ix < length)
            {
                result[ix] = br.ReadSByte();
                ix++;
            }
            return result;
        }

        public static object DecodeDecimalArray(BinaryReader br)
        {
            int length = ReadArrayLength(br, 16);
            decimal[] result = new decimal[length];
            int ix = 0;
            while (ix < length)
            {
                result[ix] = (decimal)DecodeDecimal(br);
                ix++;
            }
            return result;
        }

        public static object DecodeDoubleArray(BinaryReader br)
        {
            int length = ReadArrayLength(br, 8);
            double[] result = new double[length];
            int ix = 0;
            while (ix < length)
            {
                result[ix] = (double)DecodeDouble(br);
                ix++;
            }
            return result;
        }

        public static object DecodeSingleArray(BinaryReader br)
        {
            int length = ReadArrayLength(br, 4);
            float[] result = new float[length];
            int ix = 0;
            while (ix < length)
            {
                result[ix] = (float)DecodeSingle(br);
                ix++;
            }
            return result;
        }

        public static object DecodeInt32Array(BinaryReader br)
        {
            int length = ReadArrayLength(br, 4);
            int[] result = new int[length];
            int ix = 0;
            while (ix < length)
            {
                result[ix] = (int)DecodeInt32(br);
                ix++;
            }
            return result;
        }

        public static object DecodeUInt32Array(BinaryReader br)
        {
            int length = ReadArrayLength(br, 4);
            uint[] result = new uint[length];
            int ix = 0;
            while (ix < length)
            {
                result[ix] = (uint)DecodeUInt32(br);
                ix++;
            }
            return result;
        }

        public static object DecodeInt64Array(BinaryReader br)
        {
            int length = ReadArrayLength(br, 8);
            long[] result = new long[length];
            int ix = 0;
            while (ix < length)
            {
                result[ix] = (long)DecodeInt64(br);
                ix++;
            }
            return result;
        }

        public static object DecodeUInt64Array(BinaryReader br)
        {
            int length = ReadArrayLength(br, 8);
            ulong[] result = new ulong[length];
            int ix = 0;
            while (ix < length)
            {
                result[ix] = (ulong)DecodeUInt64(br);
                ix++;
            }
            return result;
        }

        public static object DecodeInt16Array(BinaryReader br)
        {
            int length = ReadArrayLength(br, 2);
            short[] result = new short[length];
            int ix = 0;
            while (ix < length)
            {
                result[ix] = (short)DecodeInt16(br);
                ix++;
            }
            return result;
        }

        public static object DecodeUInt16Array(BinaryReader br)
        {
            int length = ReadArrayLength(br, 2);
            ushort[] result = new ushort[length];
            int ix = 0;
            while (ix < length)
            {
                result[ix] = (ushort)DecodeUInt16(br);
                ix++;
            }
            return result;
        }

        public static object DecodeStringArray(BinaryReader br)
        {
            int length = ReadArrayLength(br, 4);
            string[] result = new string[length];
            int ix = 0;
            while (ix < length)
            {
                // Each string's own length prefix is validated again by ReadArrayLength inside
                // DecodeString.
                result[ix] = (string)DecodeString(br);
                ix++;
            }
            return result;
        }

        public static object DecodeDateTimeArray(BinaryReader br)
        {
            int length = ReadArrayLength(br, 8);
            DateTime[] result = new DateTime[length];
            int ix = 0;
            while (ix < length)
            {
                result[ix] = (DateTime)DecodeDateTime(br);
                ix++;
            }
            return result;
        }

        public static object DecodeGuidArray(BinaryReader br)
        {
            int length = ReadArrayLength(br, 16);
            Guid[] result = new Guid[length];
            int ix = 0;
            while (ix < length)
            {
                result[ix] = (Guid)DecodeGuid(br);
                ix++;
            }
            return result;
        }

        public static object DecodeByteArrayArray(BinaryReader br)
        {
            // An element size of 4 is a lower bound. Each inner element is a full tagged value
            // read by DecodeValueObject and cast to byte[], so a Null tag gives a null element and
            // any other non-byte-array tag throws InvalidCastException.
            int length = ReadArrayLength(br, 4);
            byte[][] result = new byte[length][];
            int ix = 0;
            while (ix < length)
            {
                result[ix] = (byte[])DecodeValueObject(br);
                ix++;
            }
            return result;
        }
        public static object DecodeComplexArray(BinaryReader br)
        {
            // Three bytes is the smallest complex body: the 2-byte count plus the 1-byte flag.
            // Elements have no Complex tag, matching EncodeComplexArray.
            int length = ReadArrayLength(br, 3);
            ComplexValue[] result = new ComplexValue[length];
            int ix = 0;
            while (ix < length)
            {
                result[ix] = DecodeComplex(br);
                ix++;
            }
            return result;
        }

        /// <summary>
        /// Reads the body written by WriteComplexValue in the same order: the count, the definition
        /// flag, count definitions when the flag is set, then count tagged field values. It relies
        /// on the ComplexValue and ComplexTypeDefinition constructors providing FieldValues and
        /// Fields that can be indexed from 0 to count-1.
        /// </summary>
        public static ComplexValue DecodeComplex(BinaryReader br)
        {
            // The count is unboxed as ushort and widened, so it always lies between 0 and 65535.
            int length = (ushort)DecodeUInt16(br);
            ComplexValue result = new ComplexValue(length);
            bool typeDefined = (bool)DecodeBoolean(br);
            if (typeDefined)
            {
                result.TypeDefinition = new ComplexTypeDefinition(length);
                for (int i = 0; i < length; i++)
                {
                    // The type byte is taken without validation, so any value from 0 to 255
                    // becomes the field's TypeId.
                    result.TypeDefinition.Fields[i].TypeId = (TypeId)(byte)DecodeByte(br);
                    // Names were written untagged by WriteStringValue, so DecodeString reads the
                    // length directly. A name written as null comes back as the empty string.
                    result.TypeDefinition.Fields[i].Name = (string)DecodeString(br);
                    result.TypeDefinition.Fields[i].IsOptional = (bool)DecodeBoolean(br);
                }
            }
            int ix = 0;


            while (ix < length)
            {
                // Each field is a full tagged value, so nested arrays and complex values decode
                // recursively through DecodeValueObject.
                result.FieldValues[ix] = DecodeValueObject(br);
                ix++;
            }
            return result;
        }

        #region Array value direct decoding
        /// <summary>
        /// The span array decoders receive the bytes after the tag. The count occupies bytes 0-3
        /// and elements start at offset 4, with ReadArrayLength having already checked that count ×
        /// size fits. Bytes after the last element are not examined.
        /// </summary>
        public static object DecodeBooleanArray(ReadOnlySpan<byte> bytes)
        {
            int length = ReadArrayLength(bytes, 1);
            int offset = 4;
            bool[] result = new bool[length];
            int ix = 0;
            while (ix < length)
            {
                result[ix] = bytes[offset] != 0;
                ix++;
                offset++;
            }
            return result;
        }

        public static object DecodeByteArray(ReadOnlySpan<byte> bytes)
        {
            int length = ReadArrayLength(bytes, 1);
            int offset = 4;
            byte[] result = new byte[length];
            int ix = 0;
            while (ix < length)
            {
                result[ix] = bytes[offset];
                ix++;
                offset++;
            }
            return result;
        }
        public static object DecodeSByteArray(ReadOnlySpan<byte> bytes)
        {
            int length = ReadArrayLength(bytes, 1);
            int offset = 4;
            sbyte[] result = new sbyte[length];
            int ix = 0;
            while (ix < length)
            {
                result[ix] = (sbyte)bytes[offset];
                ix++;
                offset++;
            }
            return result;
        }

        public static object DecodeDecimalArray(ReadOnlySpan<byte> bytes)
        {
            int length = ReadArrayLength(bytes, 16);
            int offset = 4;
            decimal[] result = new decimal[length];
            int ix = 0;
            while (ix < length)
            {
                // Each slice is exactly 16 bytes, so the length check in DecodeDecimal always
                // passes here, and only an invalid flags word can throw.
                result[ix] = (decimal)DecodeDecimal(bytes.Slice(offset, 16));
                ix++;
                offset += 16;
            }
            return result;
        }

        public static object DecodeDoubleArray(ReadOnlySpan<byte> bytes)
        {
            int length = ReadArrayLength(bytes, 8);
            int offset = 4;
            double[] result = new double[length];
            int ix = 0;
            while (ix < length)
            {
                result[ix] = (double)DecodeDouble(bytes.Slice(offset, 8));
                ix++;
                offset += 8;
            }
            return result;
        }

        public static object DecodeSingleArray(ReadOnlySpan<byte> bytes)
        {
            int length = ReadArrayLength(bytes, 4);
            int offset = 4;
            float[] result = new float[length];
            int ix = 0;
            while (ix < length)
            {
                result[ix] = (float)DecodeSingle(bytes.Slice(offset, 4));
                ix++;
                offset += 4;
            }
            return result;
        }

        public static object DecodeInt32Array(ReadOnlySpan<byte> bytes)
        {
            int length = ReadArrayLength(bytes, 4);
            int offset = 4;
            int[] result = new int[length];
            int ix = 0;
            while (ix < length)
            {
                result[ix] = (int)DecodeInt32(bytes.Slice(offset, 4));
                ix++;
                offset += 4;
            }
            return result;
        }

        public static object DecodeUInt32Array(ReadOnlySpan<byte> bytes)
        {
            int length = ReadArrayLength(bytes, 4);
            int offset = 4;
            uint[] result = new uint[length];
            int ix = 0;
            while (ix < length)
            {
                result[ix] = (uint)DecodeUInt32(bytes.Slice(offset, 4));
                ix++;
                offset += 4;
            }
            return result;
        }

        public static object DecodeInt64Array(ReadOnlySpan<byte> bytes)
        {
            int length = ReadArrayLength(bytes, 8);
            int offset = 4;
            long[] result = new long[length];
            int ix = 0;
            while (ix < length)
            {
                result[ix] = (long)DecodeInt64(bytes.Slice(offset, 8));
                ix++;
                offset += 8;
            }
            return result;
        }

        public static object DecodeUInt64Array(ReadOnlySpan<byte> bytes)
        {
            int length = ReadArrayLength(bytes, 8);
            int offset = 4;
            ulong[] result = new ulong[length];
            int ix = 0;
            while (ix < length)
            {
                result[ix] = (ulong)DecodeUInt64(bytes.Slice(offset, 8));
                ix++;
                offset += 8;
            }
            return result;
        }

        public static object DecodeInt16Array(ReadOnlySpan<byte> bytes)
        {
            int length = ReadArrayLength(bytes, 2);
            int offset = 4;
            short[] result = new short[length];
            int ix = 0;
            while (ix < length)
            {
                result[ix] = (short)DecodeInt16(bytes.Slice(offset, 2));
                ix++;
                offset += 2;
            }
            return result;
        }

        public static object DecodeUInt16Array(ReadOnlySpan<byte> bytes)
        {
            int length = ReadArrayLength(bytes, 2);
            int offset = 4;
            ushort[] result = new ushort[length];
            int ix = 0;
            while (ix < length)
            {
                result[ix] = (ushort)DecodeUInt16(bytes.Slice(offset, 2));
                ix++;
                offset += 2;
            }
            return result;
        }

        /// <summary>
        /// Elements vary in size, so the offset advances by each decoded string's UTF-8 byte count
        /// plus its 4-byte prefix rather than by a fixed width. For "ab" then "c", the elements
        /// start at offsets 4 and 10, and the next one would start at 15.
        /// </summary>
        public static object DecodeStringArray(ReadOnlySpan<byte> bytes)
        {
            int length = ReadArrayLength(bytes, 4);
            int offset = 4;
            string[] result = new string[length];
            for (int ix = 0; ix < length; ix++)
            {
                // DecodeString receives the whole rest of the span and reads only its own prefix
                // and bytes from it.
                string val = (string)DecodeString(bytes.Slice(offset));
                offset += Encoding.UTF8.GetByteCount(val) + 4;
                result[ix] = val;
            }
            return result;
        }

        public static object DecodeDateTimeArray(ReadOnlySpan<byte> bytes)
        {
            int length = ReadArrayLength(bytes, 8);
            int offset = 4;
            DateTime[] result = new DateTime[length];
            int ix = 0;
            while (ix < length)
            {
                result[ix] = (DateTime)DecodeDateTime(bytes.Slice(offset, 8));
                ix++;
                offset += 8;
            }
            return result;
        }

        public static object DecodeGuidArray(ReadOnlySpan<byte> bytes)
        {
            int length = ReadArrayLength(bytes, 16);
            int offset = 4;
            Guid[] result = new Guid[length];
            int ix = 0;
            while (ix < length)
            {
                result[ix] = (Guid)DecodeGuid(bytes.Slice(offset, 16));
                ix++;
                offset += 16;
            }
            return result;
        }
        #endregion Array value direct decoding

        /// <summary>
        /// Numbers are ids 3 to 13: Byte, SByte, Decimal, Double, Single and the eight integer
        /// types. Boolean (2), String (14) and every array are excluded.
        /// </summary>
        public static bool IsNumberType(DataValue.TypeId typeId)
        {
            return typeId >= DataValue.TypeId.Byte && typeId <= DataValue.TypeId.UInt16;
        }
        /// <summary>
        /// A null instance, a null value or an empty value counts as not numeric. Otherwise only
        /// the tag byte is checked and the payload is not decoded.
        /// </summary>
        public static bool IsNumberType(DataValue value)
        {
            if (value == null)
                return false;

            if (value.value == null)
                return false;

            if (value.value.Length < 1)
                return false;

            // The alias names the same TypeId enum, so it compares directly with DataValue.TypeId
            // members.
            Iec61131ValueTypeId typeId = (Iec61131ValueTypeId)value.value[0];
            return typeId >= DataValue.TypeId.Byte && typeId <= DataValue.TypeId.UInt16;
        }

        /// <summary>
        /// Static counterpart of the instance GetTypeId. It returns Invalid, not Null, for a
        /// missing instance or an empty value, and otherwise casts the tag byte unchanged.
        /// </summary>
        public static Iec61131ValueTypeId GetTypeId(DataValue value)
        {
            if (value == null || value.value == null || value.value.Length < 1)
                return DataValue.TypeId.Invalid;
            return (DataValue.TypeId)value.value[0];
        }
    }
}
