/*
 * Holds one tag value together with its runtime type, timestamp and status, and tracks the largest
 * array length seen for array types. The type comes from the constructor or from
 * InitTypeFromValue, and the Value setter only widens MaxArrayLength once that type is known to be
 * an array.
 */
using System;

namespace Alrenex.Talvivex.Connector.CSV.Ops.Interfaces {

    public class TypedValue {
        private object _value;
        private Type _valueType;

        /// <summary>
        /// Set only by the five-argument constructor; the two-argument constructor leaves it at 0.
        /// </summary>
        public readonly int Id;

        public TypedValue(object value, Type type) {
            _value = value;
            _valueType = type;
        }
        public TypedValue(int id, object value, long timestamp, uint status, Type type) {
            Id = id;
            _value = value;
            _valueType = type;
            Timestamp = timestamp;
            Status = status;
        }
        public object Value {
            get { return _value; }
            set {
                // MaxArrayLength only grows here: assigning a 3-element array and then a 2-element
                // one leaves it at 3, and a null or non-array value is stored without touching it.
                if(ValueType != null && ValueType.IsArray) {
                    // its an array, update max length
                    var array = value as Array;
                    if(array != null && array.Length > MaxArrayLength) {
                        MaxArrayLength = array.Length;
                    }
                }
                _value = value;
            }
        }
        public Type ValueType {
            get {
                return _valueType;
            }
        }

        public void InitTypeFromValue(object value) {
            // GetType is called on value, so it must not be null; this replaces any earlier type
            // and resets MaxArrayLength to this array's length, even if smaller.
            _valueType = value.GetType();
            if(_valueType.IsArray) {
                var array = value as Array;
                if(array != null) {
                    MaxArrayLength = array.Length;
                }
            }
        }


        public long Timestamp { get; set; }
        public uint Status { get; set; }

        public int MaxArrayLength { get; private set; }
    }
}
