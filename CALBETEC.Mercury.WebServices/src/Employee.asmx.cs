using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Reflection;

using System.Web;
using System.Web.Caching;
using System.Web.Services;
using System.Web.Services.Protocols;

using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Content;
using CALBETEC.Mercury.Components.Common;
using CALBETEC.Mercury.Components.Employee;
using CALBETEC.Mercury.Components.Marketing; 


namespace CALBETEC.Mercury.WebServices
{
	/// <summary>
	/// Employee Service, a web service is designed to run without a Windows UI
	/// </summary>
    [WebService(Namespace = "http://calbetec.example/webservices/",
                     Description = "CALBETEC Mercury Employee Web Service")]
    public class Employee : WebServiceBase
    {
        #region Variables
        private EmployeeDataAccess _employeeDataAccess;        
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor instantiates the <see cref="EmployeeDataAccess"/> object.
        /// </summary>
        public Employee()
        {
            InitializeComponent();
            _employeeDataAccess = new EmployeeDataAccess();
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        }
        #endregion

		#region WebServices
        /// <summary>
        /// EmployeeSearch returns an Employee Record based on search string and number of records to be returned.
        /// </summary>
        /// <param name="EmployeeSearchString"></param>
        /// <param name="TopN"></param>
        /// <returns>The matching employees, or null if the search failed.</returns>
        [WebMethod,
        SoapHeader("Authentication", Direction = SoapHeaderDirection.In)
        ]
        
        public EmployeeDataSet EmployeeSearch(string EmployeeSearchString, int TopN)
        {
            // Unlike Billing, failures are only logged and swallowed. The client receives a null
            // result instead of a SOAP fault, and that includes a failed authentication, since the
            // catch for Exception also takes it.
            EmployeeDataSet ds = null;
            try
            {
                // Timing starts before authentication, so rejected calls are timed too. TimingStop
                // in the finally block runs on every path.
                TimingStart();
                CheckSoapAuthentication(Authentication, Context);

                Log.Write(LogLevel.DEBUG, "Employee Search Webservice: Calling the EmployeeSearch method.");

                // The search string and TopN go to the data layer as received, with no checks
                // here.
                ds = _employeeDataAccess.EmployeeSearch(EmployeeSearchString, TopN);
            }
            catch (MercuryException mEx)
            {
                Log.Write(LogLevel.ERROR, "Error loading employee search list", mEx);

            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.ERROR, "Error loading employee search list", ex);
            }
            finally
            {
                TimingStop(MethodBase.GetCurrentMethod().Name);
            }
            return ds;
        }
		#endregion
    }
}
