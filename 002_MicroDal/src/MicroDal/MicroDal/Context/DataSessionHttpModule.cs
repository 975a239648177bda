using System;
using System.Web;
using System.Diagnostics.Contracts;

namespace MicroDal.Context
{
	/// <summary>
	/// ASP.NET creates this module only when it is registered in the web configuration; Init then
	/// receives the application instance.
	/// </summary>
	public class DataSessionHttpModule : IHttpModule
	{
		static string MICRODAL_SESSION_ITEM = "-MD.SESSION-";
		static string MICRODAL_CONNECTION_NAME = "-MD.CONN-";

		public void Dispose(){

		}

		public void Init(HttpApplication context) {

		}


		/// <summary>
		/// close the DataSession at the end of the HttpRequest
		/// </summary>
		void context_EndRequest(object sender, EventArgs e) {

		}

		/// <summary>
		/// Gets the current session associated with this HttpContext
		/// </summary>
		public static DataSession CurrentSession
		{
			get {
				
				return null;
			}
		}
	}
}
