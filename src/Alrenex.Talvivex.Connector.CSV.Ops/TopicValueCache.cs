/*
 * Keeps the latest value of each tag of a Topic, with one TypedValue slot per tag in tag order,
 * and filters incoming sink values by status according to the topic's write options. The
 * constructor builds a map from tag Id to slot index alongside the slot list. UpdateValues looks
 * up each incoming value through that map and writes into the matching slot. Values and
 * TagIdToValueIndex return the live list and map held by the cache.
 */
using Alrenex.Talvivex.Connector.CSV.Ops.Interfaces;
using System;
using System.Collections.Generic;

namespace Alrenex.Talvivex.Connector.CSV.Ops {
    public class TopicValueCache {
        protected Topic _topic;
        protected List<TypedValue> _valueCache;
        protected string _queryString;


        public TopicValueCache(Topic topic) {
            _topic = topic;
            TagIdToValueIndex = new Dictionary<int, int>();
            _valueCache = new List<TypedValue>();
            var index = 0;
            foreach(var tag in _topic.Tags) {
                // Dictionary.Add throws on a repeated key, so a topic with two tags sharing an Id
                // fails construction.
                TagIdToValueIndex.Add(tag.Id, index);
                // Slots start with a null value and a null type, so each slot's type is learned
                // from the first non-null value it receives.
                _valueCache.Add(new TypedValue(tag.Id, null, 0, 0, null));
                index++;
            }
        }

        public Topic Topic {
            get {
                return _topic;
            }
        }

        public Topic.WriteValueOptionType WriteUncertainValueOption => _topic.WriteUncertainValueOption;
        public Topic.WriteValueOptionType WriteBadValueOption => _topic.WriteBadValueOption;
        public virtual bool ShouldWriteSampleDateTimeUtc => _topic.WriteSampleDateTimeUtc;
        public virtual bool ShouldWriteValueTimestamp => _topic.WriteValueTimestamp;
        public virtual bool ShouldWriteValueStatus => _topic.WriteValueStatus;

        public Dictionary<int, int> TagIdToValueIndex { get; protected set; }


        /// <summary>
        /// Values with an unknown tag Id are ignored. Only the latest value per tag is kept, so a
        /// later entry in the list overwrites an earlier one for the same tag. Returns the values
        /// that were taken.
        /// </summary>
        public virtual List<SinkValue> UpdateValues(List<SinkValue> values) {
            var updated = new List<SinkValue>();
            foreach(var sinkValue in values) {
                var tagId = sinkValue.Id;
                // Values whose Id is not a tag of this topic are skipped without error.
                if(TagIdToValueIndex.TryGetValue(tagId, out var index)) {
                    var typedValue = _valueCache[index];
                    // Good values are always taken as they are; uncertain ones are taken as they
                    // are only when the uncertain option is WriteValue.
                    if(SinkValue.IsGoodValue(sinkValue.Status) || (SinkValue.IsUncertainValue(sinkValue.Status) && _topic.WriteUncertainValueOption == Topic.WriteValueOptionType.WriteValue)) {
                        typedValue.Value = sinkValue.Value;
                        typedValue.Status = sinkValue.Status;
                        typedValue.Timestamp = sinkValue.Timestamp;

                        // The type is fixed by the first non-null value; later values of another
                        // type do not change it.
                        if(typedValue.ValueType == null && sinkValue.Value != null) {
                            typedValue.InitTypeFromValue(sinkValue.Value);
                        }
                        // A value is reported only once its slot has a type, so a first null value
                        // updates the slot but is left out of the result.
                        if(typedValue.ValueType != null) {
                            // The result holds the incoming SinkValue rather than the stored one,
                            // so in the WriteNull branches it still carries the original value.
                            updated.Add(sinkValue);
                        }
                    } else if(SinkValue.IsUncertainValue(sinkValue.Status) && _topic.WriteUncertainValueOption == Topic.WriteValueOptionType.WriteNull) {
                        typedValue.Value = null;
                        typedValue.Status = sinkValue.Status;
                        typedValue.Timestamp = sinkValue.Timestamp;

                        if(typedValue.ValueType == null && sinkValue.Value != null) {
                            typedValue.InitTypeFromValue(sinkValue.Value);
                        }
                        if(typedValue.ValueType != null) {
                            updated.Add(sinkValue);
                        }
                    } else if(SinkValue.IsBadValue(sinkValue.Status) && _topic.WriteBadValueOption == Topic.WriteValueOptionType.WriteNull) {
                        typedValue.Value = null;
                        typedValue.Status = sinkValue.Status;
                        typedValue.Timestamp = sinkValue.Timestamp;

                        if(typedValue.ValueType == null && sinkValue.Value != null) {
                            typedValue.InitTypeFromValue(sinkValue.Value);
                        }
                        if(typedValue.ValueType != null) {
                            updated.Add(sinkValue);
                        }
                    }

                }
            }
            return updated;
        }

        public List<TypedValue> Values {
            get {
                return _valueCache;
            }
        }
    }
}
