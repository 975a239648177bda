/*
 * Returns the current DataSession from a storage chosen once, when the class is first used: HTTP
 * storage if HttpContext.Current exists at that moment, otherwise thread storage, for the rest of
 * the process.
 */
using System;
using System.Web;
using MicroDal.Context;


namespace MicroDal
{
    internal static class SessionFactory
    {
        private static ISessionStorage _sessionStorage = Construct();

        //returns DataSession stored in appropriate Session context

        public static DataSession GetCurrent()
        {
            DataSession session = _sessionStorage.GetCurrent();
            // A missing session and a disposed one both surface as ObjectDisposedException.
            if (session == null || session.IsDisposed)
                throw new ObjectDisposedException("DataSession");

            return session;
        }

        private static ISessionStorage Construct()
        {
            HttpContext ctx = HttpContext.Current;
            if (ctx != null)
            {
                Tracer.WriteTrace("HTTP session storage created");
                return new HttpSessionStorage();
            }

            Tracer.WriteTrace("Thread session storage created");
            return new ThreadSessionStorage();
        }

        
    }
}
