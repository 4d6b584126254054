using Alrenex.Talvivex.Common.Interfaces;
using Serilog.Core;
using Serilog.Events;
using System;

namespace Alrenex.Talvivex.Common.Logging
{
    /// <summary>
    /// Forwards each log event to an ILoggerCallback under a fixed source name; a null callback
    /// makes the sink a no-op.
    /// </summary>
    public class CallbackSink : ILogEventSink
    {
        private readonly IFormatProvider _formatProvider;
        private ILoggerCallback _callback;
        private string _name;

        public CallbackSink(IFormatProvider formatProvider, ILoggerCallback callback, string name)
        {
            _formatProvider = formatProvider;
            _callback = callback;
            _name = name;
        }

        public void Emit(LogEvent logEvent)
        {
            if (_callback == null)
                return;

            // Serilog levels start at Verbose = 0, so subtracting one maps Debug to 0, Information
            // to 1, and Verbose to -1. The message is rendered with the stored format provider.
            _callback.OnLogMessage(_name, logEvent.Timestamp, (int)logEvent.Level - 1, logEvent.RenderMessage(_formatProvider));
        }
    }
}
