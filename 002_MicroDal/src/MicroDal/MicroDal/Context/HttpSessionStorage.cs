namespace MicroDal.Context
{
	class HttpSessionStorage : ISessionStorage
	{
		#region ISessionStorage Members

		public DataSession GetCurrent()
		{
			DataSession retVal = default(DataSession);
			return retVal;
		}

		#endregion
	}
}
