/*
 * Writes errors and notices to the Windows event log under one fixed source, and turns error
 * notifications into exceptions. The static constructor registers the source if it is missing and
 * opens the log once. WriteEntry swallows its own failures, while NotifyError always throws.
 */
using System;
using System.Diagnostics;

namespace Sylarel.Interop
{
    static class Log
    {
        public const string EventSource = "Sylarel";

        static EventLog _Log;

        static Log()
        {
            try
            {
                // Creating a source needs rights the process may lack; that failure is ignored and
                // the log is still opened below.
                if (!EventLog.SourceExists(EventSource))
                    EventLog.CreateEventSource(EventSource, EventSource);
            }
            catch { }

            try
            {
                _Log = new EventLog(EventSource);
                _Log.Source = EventSource;
                // Full logs overwrite their oldest entries; the retention-days argument matters
                // only for the OverwriteOlder policy.
                _Log.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 0);
            }
            catch { }
        }

        public static void NotifyError(string message)
        {
            // Callers rely on this throwing, so code after a call to it is not reached.
            throw new ApplicationException(message);
        }

        public static void Write(Exception e)
        {
            // Full exception text with stack trace is logged only when the command line contains
            // "-debug", in any letter case.
            bool debug = Environment.CommandLine.IndexOf("-debug", StringComparison.OrdinalIgnoreCase) > -1;

            e = e.GetBaseException() ?? e;

            WriteEntry(Main.ModuleName + Environment.NewLine + (debug ? e.ToString() : e.Message), EventLogEntryType.Error);
        }

        public static void WriteEntry(string message, EventLogEntryType type)
        {
            // If the static constructor failed, _Log is null and the resulting exception is
            // swallowed here too.
            try { _Log.WriteEntry(message, type); }
            catch { }
        }
    }
}
