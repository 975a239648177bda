/*
 * Implements the session lookup that DataSession's static storage field is typed against.
 */
namespace MicroDal.Context
{
	class HttpSessionStorage : ISessionStorage
	{
		#region ISessionStorage Members

		public DataSession GetCurrent()
		{
			return null;
		}

		#endregion
	}
}
