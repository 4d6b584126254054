/*
 * Relays log events to a single replaceable delegate: SetCallback overwrites any earlier one, and
 * OnLogMessage queues each call on the thread pool, so the sink never waits for the handler and
 * messages may arrive out of order.
 */
using Alrenex.Talvivex.Common.Interfaces;
using System;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Common.Logging
{
    public interface ILogMessageRelay
    {
        void SetCallback(OnLogMessageReceivedDelegate callback);
    }

    public delegate void OnLogMessageReceivedDelegate(
        string source,
        DateTimeOffset time,
        int level,
        string message);

    public class LoggerCallback : ILoggerCallback, ILogMessageRelay
    {
        private OnLogMessageReceivedDelegate OnLogMessageReceived;

        public void SetCallback(OnLogMessageReceivedDelegate callback)
        {
            OnLogMessageReceived = callback;
        }

        public void OnLogMessage(
            string source,
            DateTimeOffset time,
            int level,
            string message)
        {
            if (OnLogMessageReceived != null)
            {
                // The lambda rereads the field, so a handler cleared after the check is skipped.
                Task.Run(() => { OnLogMessageReceived?.Invoke(source, time, level, message); });
            }
        }
    }
}
