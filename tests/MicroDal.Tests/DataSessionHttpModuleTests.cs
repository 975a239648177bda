/*
 * Checks that DataSessionHttpModule.GetCurrentSession gives out one session per HttpContext, using
 * the connection configured for a hosted ASP.NET application. The xunit fact builds that
 * application and calls into a Requests object that lives there. The checks run inside the hosted
 * domain, where HttpContext.Current is swapped to fake requests and then put back.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using MicroDal.Context;
using Xunit;

namespace MicroDal.Tests
{
    public class DataSessionHttpModuleTests
    {
        /// <summary>
        /// Runs in the ASP.NET application that ApplicationHost makes over web/, with web/web.config and web/bin
        /// </summary>
        public class Requests : MarshalByRefObject
        {
            /// <summary>
            /// Each call builds a separate HttpContext over a SimpleWorkerRequest whose output is
            /// discarded, so two calls look like two requests.
            /// </summary>
            private static HttpContext NewRequest()
            {
                return new HttpContext(new SimpleWorkerRequest("Default.ashx", "", TextWriter.Null));
            }

            public void OneSessionPerRequestFromConfig()
            {
                // Saved so the finally block can put back whatever context the hosting thread had.
                var outside = HttpContext.Current;
                try
                {
                    HttpContext.Current = NewRequest();
                    var first = DataSessionHttpModule.GetCurrentSession();
                    Assert.Same(first, DataSessionHttpModule.GetCurrentSession());
                    Assert.Equal(3L, first.FetchScalar<long>("SELECT 1 + 2"));

                    HttpContext.Current = NewRequest();
                    var second = DataSessionHttpModule.GetCurrentSession();
                    // A new context must get a new session, while repeated calls on that context
                    // still return the same one.
                    Assert.NotSame(first, second);
                    Assert.Same(second, DataSessionHttpModule.GetCurrentSession());
                }
                catch (Exception e)
                {
                    // xunit's assertion exceptions do not cross application domains
                    throw new InvalidOperationException(e.Message);
                }
                finally
                {
                    HttpContext.Current = outside;
                }
            }
        }

        [Fact]
        public void OneSessionPerRequestFromConfig()
        {
            // Requests derives from MarshalByRefObject, so the returned object is a proxy and the
            // call below runs in the hosted domain.
            var requests = (Requests)ApplicationHost.CreateApplicationHost(typeof(Requests), "/", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "web"));
            requests.OneSessionPerRequestFromConfig();
        }
    }
}
