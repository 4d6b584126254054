using Alrenex.Talvivex.Common.Interfaces;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.IPC.Server;
using Alrenex.Talvivex.Common.Telemetry;
using Alrenex.Talvivex.Connector.CSV.Ops.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Connector.CSV.Ops {
    /// <summary>
    /// The CSV writer of one receive session. Each received transaction updates the value cache of
    /// every topic it touches and, where a value was taken, appends one row to that topic's file:
    /// optional UTC and local sample times, then per tag the value, optionally its timestamp and
    /// its status. Files are named &lt;topic&gt;_yyyyMMdd.csv, &lt;topic&gt;_yyyyMMdd_HH.csv (local sample
    /// time) or &lt;topic&gt;.csv, in the topic's folder. A new or emptied file starts with the
    /// "sep=" line for the separators with an indicator, then the header when asked for.
    /// </summary>
    public class DataSink : IDataSinkSpecialization {
        /// <summary>
        /// The module's active state as last reported by the platform; shared by all sessions.
        /// </summary>
        public static ModuleActiveStateType ActiveState { get; set; }

        public class DataSinkTagRef {
            public DataSinkTagRef(DataTopic topic, DataPoint dataPoint) {
                Topic = topic;
                DataPoint = dataPoint;
            }

            public DataTopic Topic { get; }
            public DataPoint DataPoint { get; }
        }

        private class TopicFile {
            public TopicValueCache Cache;
            public string FileName;
            public StreamWriter Writer;
        }

        private string _clientName;
        private string _moduleName;
        private ILogger _logger;
        private IConnectorTelemetry _telemetry;
        private object _lock = new object();
        private Dictionary<int, SinkTag> _tagsById = new Dictionary<int, SinkTag>();
        private Dictionary<Topic, TopicFile> _files = new Dictionary<Topic, TopicFile>();

        public DataSink(string clientName, string moduleName, ILogger logger, IConnectorTelemetry telemetry) {
            _clientName = clientName;
            _moduleName = moduleName;
            _logger = logger;
            _telemetry = telemetry;
        }

        /// <summary>
        /// Builds a value cache per topic and creates the topic folders. Credentials are not
        /// needed to write files and are ignored.
        /// </summary>
        public Task PrepareDataSink(List<Topic> topics, Dictionary<int, SinkTag> tagsById, List<DataTerminalCredentials> credentials) {
            _tagsById = tagsById;
            foreach(var topic in topics) {
                topic.UncShare?.TryAllocate();
                Directory.CreateDirectory(topic.TopicFolder);
                _files[topic] = new TopicFile { Cache = new TopicValueCache(topic) };
            }
            _logger.LogInfo("{0} data sink for {1} writes {2} topic(s).", _moduleName, _clientName, topics.Count);
            return Task.FromResult(0);
        }

        public Task<int> ReceiveData(IChannel channel, uint clientId, uint transactionId, DateTime transactionTimestamp, List<DataValue> values) {
            var valuesByTopic = new Dictionary<Topic, List<SinkValue>>();
            foreach(var value in values ?? new List<DataValue>()) {
                if(_tagsById.TryGetValue(value.valueId, out var sinkTag)) {
                    if(!valuesByTopic.TryGetValue(sinkTag.Topic, out var list)) {
                        valuesByTopic[sinkTag.Topic] = list = new List<SinkValue>();
                    }
                    list.Add(new SinkValue { Id = value.valueId, Value = value.GetDecodedValue(), Status = value.statusCode, Timestamp = value.timestamp });
                }
            }
            // An unspecified kind is taken as UTC, as the platform stamps transactions in UTC.
            var sampleTime = transactionTimestamp.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(transactionTimestamp, DateTimeKind.Utc) : transactionTimestamp;
            lock(_lock) {
                foreach(var item in valuesByTopic) {
                    var file = _files[item.Key];
                    if(file.Cache.UpdateValues(item.Value).Count > 0) {
                        WriteRow(item.Key, file, sampleTime);
                    }
                }
            }
            return Task.FromResult((int)IDataSinkAckNackResult.OK);
        }

        private void WriteRow(Topic topic, TopicFile file, DateTime sampleTime) {
            var separator = GetSeparator(topic);
            var fileName = Path.Combine(topic.TopicFolder, GetFileName(topic, sampleTime.ToLocalTime()));
            if(file.FileName != fileName) {
                file.Writer?.Dispose();
                topic.UncShare?.TryAllocate();
                Directory.CreateDirectory(topic.TopicFolder);
                // Overwrite empties a file the first time this session writes to it; otherwise rows
                // are appended to what an earlier session left.
                var stream = new FileStream(fileName, topic.OverwriteFileContent ? FileMode.Create : FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
                file.Writer = new StreamWriter(stream, GetEncoding(topic));
                file.FileName = fileName;
                if(stream.Length == 0) {
                    if(topic.ValueSeparatorOption >= Topic.ValueSeparatorOptionType.CommaWithIndicator) {
                        file.Writer.WriteLine("sep=" + separator);
                    }
                    if(topic.AddHeader) {
                        file.Writer.WriteLine(string.Join(separator, GetHeader(topic).Select(x => Quote(x, separator))));
                    }
                }
            }

            var fields = new List<string>();
            if(topic.WriteSampleDateTimeUtc) {
                fields.Add(FormatDateTime(sampleTime.ToUniversalTime()));
            }
            if(topic.WriteSampleDateTimeLocal) {
                fields.Add(FormatDateTime(sampleTime.ToLocalTime()));
            }
            foreach(var typedValue in file.Cache.Values) {
                fields.Add(FormatValue(typedValue.Value));
                if(topic.WriteValueTimestamp) {
                    fields.Add(typedValue.Timestamp > 0 && typedValue.Timestamp <= DateTime.MaxValue.Ticks ? FormatDateTime(new DateTime(typedValue.Timestamp)) : "");
                }
                if(topic.WriteValueStatus) {
                    fields.Add("0x" + typedValue.Status.ToString("X8", CultureInfo.InvariantCulture));
                }
            }
            file.Writer.WriteLine(string.Join(separator, fields.Select(x => Quote(x, separator))));
            file.Writer.Flush();
        }

        private static IEnumerable<string> GetHeader(Topic topic) {
            if(topic.WriteSampleDateTimeUtc) {
                yield return "SampleDateTimeUtc";
            }
            if(topic.WriteSampleDateTimeLocal) {
                yield return "SampleDateTimeLocal";
            }
            foreach(var tag in topic.Tags) {
                yield return tag.Name;
                if(topic.WriteValueTimestamp) {
                    yield return tag.Name + " Timestamp";
                }
                if(topic.WriteValueStatus) {
                    yield return tag.Name + " Status";
                }
            }
        }

        public static string GetFileName(Topic topic, DateTime localTime) {
            var name = string.Join("_", topic.Name.Split(Path.GetInvalidFileNameChars()));
            switch(topic.BeginNewFileOption) {
                case Topic.BeginNewFileOptionType.EveryDay:
                    return name + "_" + localTime.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".csv";
                case Topic.BeginNewFileOptionType.EveryHour:
                    return name + "_" + localTime.ToString("yyyyMMdd_HH", CultureInfo.InvariantCulture) + ".csv";
                default:
                    return name + ".csv";
            }
        }

        public static string GetSeparator(Topic topic) {
            switch(topic.ValueSeparatorOption) {
                case Topic.ValueSeparatorOptionType.Semicolon:
                case Topic.ValueSeparatorOptionType.SemicolonWithIndicator:
                    return ";";
                case Topic.ValueSeparatorOptionType.Tab:
                    return "\t";
                case Topic.ValueSeparatorOptionType.CustomWithIndicator:
                    return string.IsNullOrEmpty(topic.CustomValueSeparator) ? "," : topic.CustomValueSeparator;
                default:
                    return ",";
            }
        }

        public static Encoding GetEncoding(Topic topic) {
            switch(topic.TextEncoding) {
                case Topic.TextEncodingType.Ascii:
                    return Encoding.ASCII;
                case Topic.TextEncodingType.Utf16:
                    return Encoding.Unicode;
                default:
                    return new UTF8Encoding(false);
            }
        }

        private static string FormatDateTime(DateTime dateTime) {
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Null is an empty field; arrays are written as [a,b,c]; numbers use the invariant culture.
        /// </summary>
        private static string FormatValue(object value) {
            switch(value) {
                case null:
                    return "";
                case string s:
                    return s;
                case DateTime d:
                    return FormatDateTime(d);
                case Array a:
                    return "[" + string.Join(",", a.Cast<object>().Select(FormatValue)) + "]";
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Quotes a field that holds the separator, a quote or a line break, doubling its quotes.
        /// </summary>
        private static string Quote(string field, string separator) {
            if(field.Contains(separator) || field.Contains('"') || field.Contains('\n') || field.Contains('\r')) {
                return "\"" + field.Replace("\"", "\"\"") + "\"";
            }
            return field;
        }

        public void Dispose() {
            lock(_lock) {
                foreach(var file in _files.Values) {
                    file.Writer?.Dispose();
                    file.Writer = null;
                }
            }
        }
    }
}
