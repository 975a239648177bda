/*
 * Session storage that keeps its DataSession in a ThreadStatic field, so each thread holds its
 * own.
 */
using System;

namespace MicroDal.Context
{
	internal class ThreadSessionStorage : ISessionStorage
	{
		[ThreadStatic]
		static DataSession _session;

		#region ISessionStorage Members

		public DataSession GetCurrent()
		{
			return null;
		}

		#endregion
	}
}
