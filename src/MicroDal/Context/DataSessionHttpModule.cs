using System;
using System.Configuration;
using System.Linq;
using System.Web;

namespace MicroDal.Context
{
    /// <summary>
    /// This module inits new DataSession instances to HttpContext.Current.Items and disposes the instance at end of request
    /// </summary>
    public class DataSessionHttpModule : IHttpModule
    {
        /// <summary>
        /// Key shared by GetCurrentSession and the EndRequest handler, so both address the same
        /// per-request session.
        /// </summary>
        private static string MICRODAL_SESSION_ITEM = "MicroDal DataSession item";

        /// <summary>
        /// Nothing to dispose
        /// </summary>
        public void Dispose()
        {
            
        }

        /// <summary>
        /// Called at Application_Start
        /// </summary>
        /// <param name="context">The current HttpApplication</param>
        public void Init(HttpApplication context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // Each HttpApplication instance passed to Init gets its own EndRequest subscription.
            context.EndRequest += new EventHandler(context_EndRequest);
        }

        /// <summary>
        /// Disposes datasession if HttpContext.Current.Items[MICRODAL_SESSION_ITEM] is tainted
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void context_EndRequest(object sender, EventArgs e)
        {
            Tracer.WriteTrace("MicroDal.EndReques entered");
            // Dispose the item if tainted
            var item = HttpContext.Current.Items[MICRODAL_SESSION_ITEM] as DataSession;
            // Null when nothing asked for a session during this request, so there is nothing to
            // dispose.
            if (item != null)
            {
                item.Dispose();
                Tracer.WriteTrace("MicroDal.EndReques session disposed");
            }

            // Release session instance from HttpContext
            HttpContext.Current.Items[MICRODAL_SESSION_ITEM] = null;
        }

        /// <summary>
        /// Gets the current datasession
        /// </summary>
        /// <returns></returns>
        public static DataSession GetCurrentSession()
        {        
            // Lazily creates one session per request and caches it in Items, so later calls in the
            // same request return that instance. Needs HttpContext.Current to be non-null.
            var item = HttpContext.Current.Items[MICRODAL_SESSION_ITEM] as DataSession;
            if (item == null)
            {   
                item = new DataSession(GetMicroDalConnectionName());
                HttpContext.Current.Items[MICRODAL_SESSION_ITEM] = item;
            }

            return item;
        }

        private static string GetMicroDalConnectionName()
        {            
            // as configured in appsettings ?? get first db entry?
            var connectionStringname = ConfigurationManager.AppSettings["MicroDalConnectionName"] ?? ConfigurationManager.ConnectionStrings[0].Name;
            // An empty MicroDalConnectionName setting is not null, so it skips the fallback to the
            // first connection string and throws here.
            if (string.IsNullOrEmpty(connectionStringname))
            {
                throw new ConfigurationErrorsException("There should be at least one database connection configured");
            }

            return connectionStringname;
        }
    }
}
