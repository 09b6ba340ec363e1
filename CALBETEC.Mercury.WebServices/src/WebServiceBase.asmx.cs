using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Net.Mail;
using System.Net.Mime;
using System.Resources;
using System.Web;
using System.Web.UI;
using System.Web.Caching;
using System.Web.Security;
using System.Web.Services;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Processing;


namespace CALBETEC.Mercury.WebServices
{
	/// <summary>
	/// Base class for the web services.
	/// </summary>
	public abstract class WebServiceBase : System.Web.Services.WebService
	{
		
        #region Constructors
        /// <summary>
        /// Instantiate the Log with the type
        /// of the web service so that all
        /// messages will refer to this as the
        /// log instance.
        /// </summary>
		public WebServiceBase()
		{
            // The log is created first because the catch below writes to it.
            _log = new Log(this.GetType());
            try
            {
                // Resource Manager Instance
                this._resourceMgr = new ResourceManager(this.GetType().Namespace + ".CommonStrings", this.GetType().Assembly);
                // Constructing a ResourceManager does not open the resource set. A missing
                // CommonStrings set therefore shows up later, from GetString, rather than in this
                // catch.
                this._isResourcesAvailable = true;
            }
            catch (Exception ex)
            {
                _log.Write(LogLevel.WARN, "Unable to load resources into resource manager for {0}.", ex, new object[] { this.GetType().ToString() });

            }

		}
        #endregion

        #region Variables
        private Log _log;
        private ResourceManager _resourceMgr;
        private bool _isResourcesAvailable;
        /// <summary>
        /// SOAP header credentials of the caller.
        /// </summary>
        public Authentication Authentication;
        #endregion

        #region Properties
        /// <summary>
        /// Gets a reference to the Common Library <see cref="Log"/>.
        /// </summary>
        protected Log Log
        {
            get { return this._log; }
        }

		/// <summary>
		/// When inheriting classes access the Resource properties 
		/// the constructor for that class creates the Resource Manager
		/// pointing to the resources file -
		/// .GetType().Namespace + ".CommonStrings".
		/// In this way website strings are global to the website's virtual directory.
		/// </summary>
        /// <exception cref="MercuryException"></exception>
		protected ResourceManager Resources
		{
            get
            {
                // When construction failed, callers get a MercuryException rather than a null
                // manager.
                if (_isResourcesAvailable)
                {
                    return this._resourceMgr;
                }
                throw new MercuryException("Resources are not available for this assembly.");
            }
		}
        #endregion

        #region Methods
        #region Protected
        /// <summary>
        /// Checks username/password. The SQL authentication function throws MercuryException which
        /// is translated into a SOAP exception.
        /// </summary>
        /// <param name="authentication"></param>
        /// <param name="context"></param>
        /// <returns> the user id if login was successful. </returns>
        /// <exception cref="MercurySoapException"></exception>
        protected int CheckSoapAuthentication(Authentication authentication, HttpContext context)
        {
            int result = 0;
            // A missing header is rejected before any database call. The message comes from
            // Resources, so a resource failure here surfaces as MercuryException instead.
            if (authentication == null)
            {
                this.Log.Write(LogLevel.DEBUG, "No SOAP authentication credentials provided in the header.");
                throw new MercurySoapException(Resources.GetString("INVALID_SOAP_CREDENTIALS"),
                                               context,
                                               new MercuryException(MercuryErrorCode.INVALID_SOAP_CREDENTIALS));
            }


            this.Log.Write(LogLevel.DEBUG, "Authenticating SOAP Header credentials.  Header username is {0}.", authentication.Username);

            try
            {
                // Backward Compatibility: the system login, whose password is the Mercury setting General/SystemPassword
                //Check Authentication
                if (String.Equals(authentication.Username, "SQUID_SYSTEM", StringComparison.OrdinalIgnoreCase) && authentication.Password != null &&
                    authentication.Password.Equals(LocalConfiguration.GetMercurySetting(MercurySettingType.Machine, "General", "SystemPassword", null)))
                    return 9999;

                // AuthenticateUser wraps every failure, including wrong credentials, in
                // MercuryException. The catch turns that into the invalid-credentials SOAP fault.
                result = WebServiceUtil.AuthenticateUser(authentication.Username, authentication.Password);
            }
            catch (MercuryException ex)
            {
                // Got an exception, this login is invalid
                throw new MercurySoapException(Resources.GetString("INVALID_SOAP_CREDENTIALS"),
               context, ex);
            }
            return result;
        }
        /// <summary>
        /// Start timing an operation
        /// </summary>
        /// <returns> token to pass into TimingStop </returns>
        protected int TimingStart()
        {
            // we don't want the application to use this function without it working by default, 
            // but we need the ability to destroy this class anyway.
            return int.MinValue;
        }

        /// <summary>
        /// Stop timing an operation
        /// </summary>
        protected void TimingStop(int id, string label)
        { 
            // we don't want the application to use this function without it working by default, 
            // but we need the ability to destroy this class anyway.
        }
        /// <summary>
        /// Stop timing an operation using whatever timer was invoked before.
        /// </summary>
        protected void TimingStop(string label)
        {
            // we don't want the application to use this function without it working by default, 
            // but we need the ability to destroy this class anyway.
        }

        #region Timings
        private Hashtable _timings = new Hashtable();
        #endregion 
        #endregion 
        #endregion
	}
}
