using System;
using System.Configuration;

namespace MicroDal.Context
{
    /// <summary>
    /// Used when there is no underlying HttpContext, i.e for Winforms and such
    /// </summary>
    internal class ThreadSessionStorage : ISessionStorage
    {
        /// <summary>
        /// One session per thread; the field is static, so all instances on a thread share it.
        /// </summary>
        [ThreadStatic]
        private static DataSession _session;

        /// <summary>
        /// Gets the current datasession - if none exist, initializes one.<br/>
        /// Ignores current dataset if it has been diposed.
        /// </summary>
        /// <returns>A datasession</returns>
        public DataSession GetCurrent()
        {
            // A disposed session is replaced, so callers never receive one that was already
            // disposed.
            if (_session == null || _session.IsDisposed)
            {
                _session = new DataSession(GetMicroDalConnectionName());
            }
            return _session;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~ThreadSessionStorage()
        {
            if (_session != null)
            {
                _session.Dispose();
            }
        }

        /// <summary>
        /// Tries to retrieve the name of the connection to use
        /// </summary>
        /// <returns></returns>
        private static string GetMicroDalConnectionName()
        {
            // Use config key - or first in connection section!
            var connectionStringname = ConfigurationManager.AppSettings["MicroDalConnectionName"] ?? ConfigurationManager.ConnectionStrings[0].Name;
            // An empty MicroDalConnectionName setting is not null, so it bypasses the fallback to
            // the first connection string and throws here.
            if (String.IsNullOrEmpty(connectionStringname))
            {
                throw new ConfigurationErrorsException("There should be at least one database connection configured");
            }

            return connectionStringname;
        }
    }
}
