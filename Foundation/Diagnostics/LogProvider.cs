/*
 * Each logger formats its message, tags it with a level and the requesting type's full name, and
 * hands the line to Trace.WriteLine, so output goes to whatever trace listeners the process has.
 * Every GetLogger call builds a new logger; only the name is kept.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace Fensanix.Foundation.Diagnostics
{
    /// <summary>
    /// Hands out loggers that write each line with its level through System.Diagnostics.Trace.
    /// </summary>
    public static class LogProvider
    {
        public static ILog GetLogger(Type type)
        {
            // A null type throws ArgumentNullException here rather than a NullReferenceException
            // on FullName.
            Validate.IsNotNull(type, "type");
            return new TraceLog(type.FullName);
        }

        private class TraceLog : ILog
        {
            private readonly string m_name;

            public TraceLog(string name)
            {
                m_name = name;
            }

            public bool IsDebugEnabled
            {
                // No level is ever filtered out, so callers that guard debug output with this flag
                // always build it.
                get { return true; }
            }

            public void Debug(object message) { Write("DEBUG", message); }
            public void DebugFormat(string format, params object[] args) { Write("DEBUG", Format(format, args)); }
            public void Info(object message) { Write("INFO", message); }
            public void InfoFormat(string format, params object[] args) { Write("INFO", Format(format, args)); }
            public void Warn(object message) { Write("WARN", message); }
            /// <summary>
            /// The exception is appended through its ToString, so the line carries its type,
            /// message and stack trace.
            /// </summary>
            public void Warn(object message, Exception exception) { Write("WARN", message + " " + exception); }
            public void WarnFormat(string format, params object[] args) { Write("WARN", Format(format, args)); }
            public void ErrorFormat(string format, params object[] args) { Write("ERROR", Format(format, args)); }

            private static string Format(string format, object[] args)
            {
                return string.Format(CultureInfo.InvariantCulture, format, args);
            }

            private void Write(string level, object message)
            {
                // Example: Info("Started") from Program writes "INFO
                // Fensanix.Foundation.Wwf.Example.Program -- Started"; the invariant culture keeps
                // formatted numbers the same on every machine.
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} {1} -- {2}", level, m_name, message));
            }
        }
    }
}
