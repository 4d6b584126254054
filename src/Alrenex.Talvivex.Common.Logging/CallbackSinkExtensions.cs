/*
 * Registers CallbackSink as a Serilog configuration extension, so WriteTo.CallbackSink(callback,
 * name) attaches the sink; an omitted format provider is passed to it as null for message
 * rendering.
 */
using Alrenex.Talvivex.Common.Interfaces;
using Serilog;
using Serilog.Configuration;
using Serilog.Events;
using System;

namespace Alrenex.Talvivex.Common.Logging
{
    public static class CallbackSinkExtensions
    {
        public static LoggerConfiguration CallbackSink(
            this LoggerSinkConfiguration loggerConfiguration,
            ILoggerCallback loggerCallback,
            string name,
            IFormatProvider formatProvider = null)
        {
            return loggerConfiguration.Sink(new CallbackSink(formatProvider, loggerCallback, name));
        }
    }
}
