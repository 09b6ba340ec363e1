/*
 * Exposes a SOAP facility search that forwards its paging, search-text and type-flag arguments
 * unchanged to FacilityDataAccess. Timing starts first, and authentication is then checked inside
 * the try block. A MercurySoapException passes through unchanged, while any other error is logged
 * and wrapped with a localized loading message.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Reflection;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Components.Florist;

namespace CALBETEC.Mercury.WebServices 
{
	/// <summary>
	/// Summary description for Facility.  Provides access to facility data.
	/// </summary>
    [WebService(Description="CALBETEC Mercury Facility Web Service", Namespace="http://florist-services.example/webservices/")]
	public class Facility: WebServiceBase
    {
		/// <summary>
		/// Created in the constructor and used by every call on this service instance.
		/// </summary>
		private FacilityDataAccess _facilityDataAccess;

        public Facility()
        {
			//CODEGEN: This call is required by the ASP.NET Web Services Designer
			InitializeComponent();
            _facilityDataAccess = new FacilityDataAccess();
        }

		#region Component Designer generated code
		
		//Required by the Web Services Designer 
		private void InitializeComponent(){}
		#endregion

		#region Web Service Methods

        [WebMethod]
        [SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
        public FacilitySearchDataSet FacilitySearch(
            int SearchType,	
            int startRecord,
            int numberOfRecords,	
            string SearchPrimary,	
            string SearchSecondary, 	
            int nursingInd,
            int funeralInd,
			int hospitalInd
        )
        {
            FacilitySearchDataSet ds=null;
            try
            {
                TimingStart();
                // Authentication runs inside the try block, after TimingStart. A failure is
                // therefore still timed by the finally block, and it reaches the caller through
                // the MercurySoapException catch.
                CheckSoapAuthentication(Authentication, Context);
                Log.Write(LogLevel.Debug, "Facilities Webservice: Calling the FacilitySearch method.");
                // Arguments are forwarded in the order they were declared, and no range or null
                // checks are made here.
                ds = _facilityDataAccess.FacilitySearch(
                    SearchType,	
                    startRecord,
                    numberOfRecords,
                    SearchPrimary, 
                    SearchSecondary,
                    nursingInd,
                    funeralInd,
					hospitalInd
                    );
            }
			catch (MercurySoapException)
			{
				// This catch must come before the broader catches. It rethrows exceptions already
				// shaped for SOAP, such as an authentication failure, so they are not wrapped a
				// second time.
				throw;
			}
			catch (MercuryException mfe)
			{
				Log.Write(LogLevel.Error, "Error getting facilities from Facility search", mfe);
				throw new MercurySoapException(Resources.GetString("ERROR_LOADING_DATA"), Context, mfe);
			}
			catch(Exception ex)
			{
				Log.Write(LogLevel.Error, "Error getting facilities from Facility search", ex);
				throw new MercurySoapException(Resources.GetString("ERROR_LOADING_DATA"), Context, ex);
			}
			finally
			{
				// Timing stops on every path, and the entry is recorded under the name
				// FacilitySearch.
				TimingStop(MethodBase.GetCurrentMethod().Name);
			}
            return ds;
        }
		#endregion
	}
}
