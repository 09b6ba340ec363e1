using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;

namespace CALBETEC.Mercury.WebServices
{
	/// <summary>
	/// Application events for the web services; only Application_End does any work here.
	/// </summary>
	public class Global : System.Web.HttpApplication
	{
        public const string ASP_NET_CACHE_LICENSES = "Licenses";

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public Global()
		{
			InitializeComponent();
		}	
		
		protected void Application_Start(Object sender, EventArgs e)
		{

		}
 

		protected void Session_Start(Object sender, EventArgs e)
		{

		}

		protected void Application_BeginRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_EndRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_AuthenticateRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_Error(Object sender, EventArgs e)
		{

		}

		protected void Session_End(Object sender, EventArgs e)
		{

		}

		protected void Application_End(Object sender, EventArgs e)
		{
			// At shutdown the licence list is read from the ASP.NET cache, where it lives while
			// the application runs, because that cache is discarded once the application ends.
			Licensing.LicensingList lists = (Licensing.LicensingList)Context.Cache["licensingListKey"];
			
			// Save off the licensing list to persist the change regardless
			LicenseConfiguration licenseConfig = new LicenseConfiguration();
			licenseConfig.LicensingList = lists;
			// This runs on every shutdown, whether or not any licence changed since start.
			licenseConfig.Save();

		}
			
		#region Web Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
