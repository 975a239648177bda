using System.Collections.Generic;
using System.Diagnostics;

// Runs the tests one at a time: DataSession.Current, HttpContext.Current and the mapper cache are shared
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MicroDal.Tests
{
    /// <summary>
    /// Keeps what the "MicroDal" TraceSource writes, as registered in App.config
    /// </summary>
    public class RecordingTraceListener : TraceListener
    {
        public static readonly List<string> Lines = new List<string>();

        public override void Write(string message)
        {
            // Lines is static and shared, so writes are locked against concurrent tracing.
            lock (Lines)
                Lines.Add(message);
        }

        public override void WriteLine(string message)
        {
            // TraceEvent writes the header through Write and the text through WriteLine, so each
            // event adds two entries.
            Write(message);
        }
    }
}
