<%@ WebHandler Language="C#" Class="QueryHandler" %>

using System.Web;
using MicroDal;

/// <summary>
/// Runs a query on DataSession.Current, the session that DataSessionHttpModule keeps for this request
/// </summary>
public class QueryHandler : IHttpHandler
{
    public bool IsReusable
    {
        get { return true; }
    }

    public void ProcessRequest(HttpContext context)
    {
        var version = DataSession.Current.FetchScalar<string>("SELECT sqlite_version()");

        context.Response.ContentType = "text/plain";
        context.Response.Write("SQLite " + version + "\n");
    }
}
