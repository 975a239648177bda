/*
 * Static wrapper over a TraceSource named "MicroDal" that writes operation, message, parameter and
 * exception events with fixed event ids; what appears depends on the switch and listeners
 * configured for that source.
 */
using System;
using System.Diagnostics;

namespace MicroDal
{
    internal class Tracer
    {
        private static TraceSource _trace = new TraceSource("MicroDal");
        
        private class EventID
        {
            public static int Trace = 0;
            public static int StartOperation = 1;
            public static int EndOperation = 2;
            public static int UnhandledException = 3;
            public static int Exception = 4;
        }

        public static void StartOperation(string text)
        {
            _trace.TraceEvent(TraceEventType.Information, EventID.StartOperation, text);
        }

        public static void EndOperation(string text)
        {
            _trace.TraceEvent(TraceEventType.Information, EventID.EndOperation, text);
        }

        public static void CtorCalled(string text)
        {
            _trace.TraceEvent(TraceEventType.Verbose, EventID.Trace, text);
        }

        /// <summary>
        /// Logged at Information level, so it appears at a lower switch level than WriteTrace's
        /// Verbose output.
        /// </summary>
        public static void WriteMessage(string format, params object[] args)
        {
            _trace.TraceEvent(TraceEventType.Information, EventID.Trace, format, args);
        }

        public static void WriteTrace(string format, params object[] args)
        {
            _trace.TraceEvent(TraceEventType.Verbose, EventID.Trace, format, args);
        }

        public static void WriteParametersIfVerbose(object[] parameters)
        {
            // SourceLevels.All is -1 and Verbose is 31, so the numeric comparison alone would miss
            // All; the second test covers it.
            if(_trace.Switch.Level >= SourceLevels.Verbose || _trace.Switch.Level == SourceLevels.All)
            {
                if(parameters != null && parameters.Length > 0)
                {
                    foreach (var item in parameters)
                    {
                        // One Verbose event per parameter, each formatted with "{0}" so its string
                        // form is written as-is.
                        _trace.TraceEvent(TraceEventType.Verbose, EventID.Trace, "{0}", item);
                    }
                }
            }
        }

        public static void WriteException(Exception ex)
        {
            // TraceData hands the exception object itself to the listeners rather than a formatted
            // message.
            _trace.TraceData(TraceEventType.Error, EventID.UnhandledException, ex);
        }
    }
}
