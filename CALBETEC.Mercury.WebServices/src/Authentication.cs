using System.Web.Services;
using System.Web.Services.Protocols;

namespace CALBETEC.Mercury.WebServices
{
	/// <summary>
	/// Implements a Soap header to authenticate
	/// requests.
	/// </summary>
	public class Authentication : SoapHeader
	{
		/// <summary>
		/// Both fields are filled from the incoming SOAP header. Either one stays null when the
		/// client leaves out that element.
		/// </summary>
		private string _userName;
		private string _accessPWD;

		/// <summary>
		/// Username of MERCURY user attempting to execute a web method. 
		/// </summary>
		public string Username
		{
			get { return _userName;}
			set { _userName = value; }
		}
		/// <summary>
		/// Password of MERCURY user attempting to execute a web method.
		/// </summary>
		public string Password
		{
			get { return _accessPWD; }
			set { _accessPWD = value; }
		}
	}
}
