/*
 * Static tracing helpers built around a TraceSource and a set of event ids. DataSession's
 * streaming Fetch calls WriteTrace once per row and WriteMessage once with the row total after the
 * rows have been fully consumed.
 */
using System.Diagnostics;

namespace MicroDal
{
	internal class Tracer
	{
		#region Events
		class EventID
		{
			public static int Trace;
			public static int StartOperation;
			public static int EndOperation;													
		}
		#endregion

		static TraceSource _trace;
		
		#region Static Methods
		
		
		public static void StartOperation(string text)	{
			
		}

		public static void EndOperation(string text)
		{
			
		}

		public static void CtorCalled(string text)
		{
			
		}

		public static void WriteMessage(string format, params object[] args)
		{
			
		}

		public static void WriteTrace(string format, params object[] args)
		{
			
		}
		#endregion


	}
}
