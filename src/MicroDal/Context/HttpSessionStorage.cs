/*
 * Returns the request's DataSession, which DataSessionHttpModule creates on demand in HttpContext
 * items.
 */
using System.Web;

namespace MicroDal.Context
{
    internal class HttpSessionStorage : ISessionStorage
    {
        public DataSession GetCurrent()
        {
            return DataSessionHttpModule.GetCurrentSession();
        }
    }
}
