/*
 * Receives an authenticated SOAP call carrying an integer code and signals the CP2 communication
 * pool with the matching nudge type. The call starts timing, checks the authentication header,
 * maps the code in a switch, and then stops timing under the method's name. Any failure inside the
 * try block is logged and rethrown as a SOAP exception.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;

using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Components;

namespace CALBETEC.Mercury.WebServices
{
    [System.Web.Services.WebService(Namespace = "http://webservices.example/", Description = "Mercury 5.1 - CP2GenericInternetProtocol Web Service")]
    public class CP2GenericInternetProtocol : WebServiceBase
    {
        private System.ComponentModel.IContainer components;

        public CP2GenericInternetProtocol()
        {
            InitializeComponent();
        }
        #region Component Designer generated code
        private void InitializeComponent()
        {
        }
        protected override void Dispose(bool disposing)
        {
            // The null check matters because InitializeComponent assigns nothing, so components
            // stays null.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
        /// <summary>
        /// Nudges the CP2 communication pool.
        /// 0 = catalog request, 1 = generic payload request.
        /// </summary>
        [WebMethod, System.Web.Services.Protocols.SoapHeader("Authentication", Direction = SoapHeaderDirection.In)]
        public void CP2InternetNotification(int genericInternetMethod)
        {
            TimingStart();
            // This check runs before the try block, so an authentication failure is not logged or
            // wrapped here.
            CheckSoapAuthentication(this.Authentication, Context);
            string errorText;
            
            try
            {
                // Any other value matches no case, so nothing is nudged, yet timing still stops
                // normally.
                switch (genericInternetMethod)
                {
                    case 0:
                        NudgeUtil.NudgeCommPool2(CP2NudgeType.CatalogRequest);
                        break;
                    case 1:
                        NudgeUtil.NudgeCommPool2(CP2NudgeType.GenericPayloadRequest);
                        break;
                }
                // This stop is skipped when a nudge throws.
                TimingStop("CP2InternetNotification");
            }
            catch (Exception ex)
            {
                errorText = "Error requesting a CP2 internet notification.";
                Log.Write(LogLevel.ERROR, errorText, ex);
                throw new MercurySoapException(errorText, Context, ex);
            }
        }
    }
}
