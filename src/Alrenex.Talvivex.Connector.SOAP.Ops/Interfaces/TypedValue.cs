/*
 * Holds a value with its runtime type and, optionally, an id, timestamp and status. It also tracks
 * the largest array length seen: InitTypeFromValue sets the type and starting length, and each
 * later assignment compares the array being replaced.
 */
using System;

namespace Alrenex.Talvivex.Connector.SOAP.Ops.Interfaces
{
    public class TypedValue
    {
        private object _value;
        private Type _valueType;
        /// <summary>
        /// Only the five-argument constructor sets Id; values built with the two-argument
        /// constructor keep 0.
        /// </summary>
        public readonly int Id;
        
        public TypedValue(object value, Type type)
        {
            _value = value;
            _valueType = type;
        }

        public TypedValue(int id, object value, long timestamp, uint status, Type type)
        { 
            Id = id;
            _value = value;
            _valueType = type;
            Timestamp = timestamp;
            Status = status;
        }

        public object Value
        {
            get 
            {
                return _value;
            }
            
            // MaxArrayLength is raised from the array being replaced, not from the incoming one.
            // For example, after InitTypeFromValue on a 3-element array it is 3; assigning a
            // 5-element array leaves it at 3, and the next assignment raises it to 5. Nothing is
            // tracked while ValueType is null or not an array type.
            set 
            {
                // Determine max array size
                if(ValueType != null && ValueType.IsArray)
                {
                    if(_value is Array existingArray)
                    {
                        if(existingArray.Length > MaxArrayLength)
                        {
                            MaxArrayLength = existingArray.Length;
                        }
                    }
                }

                _value = value;
            }
        }
        
        public Type ValueType
        {
            get
            {
                return _valueType;
            }
        }

        /// <summary>
        /// A null value throws NullReferenceException. An array resets MaxArrayLength to its own
        /// length even when that length is smaller; a non-array value leaves it unchanged.
        /// </summary>
        public void InitTypeFromValue(object value)
        {
            _valueType = value.GetType();

            if(_valueType.IsArray)
            {
                if(value is Array array)
                {
                    MaxArrayLength = array.Length;
                }
            }
        }

        public long Timestamp { get; set; }
        public uint Status { get; set; }
        public int MaxArrayLength { get; private set; }
    }
}
