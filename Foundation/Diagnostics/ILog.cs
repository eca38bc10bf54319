using System;

namespace Fensanix.Foundation.Diagnostics
{
    /// <summary>
    /// A logger named after the type that asked for it.
    /// </summary>
    public interface ILog
    {
        bool IsDebugEnabled { get; }

        void Debug(object message);
        void DebugFormat(string format, params object[] args);
        void Info(object message);
        void InfoFormat(string format, params object[] args);
        void Warn(object message);
        void Warn(object message, Exception exception);
        void WarnFormat(string format, params object[] args);
        void ErrorFormat(string format, params object[] args);
    }
}
