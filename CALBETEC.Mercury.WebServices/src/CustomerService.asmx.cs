using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Components.Customer;

namespace CALBETEC.Mercury.WebServices
{
	/// <summary>
	/// CALBETEC Customer web service for the Mercury solution
	/// </summary>
	[WebService(Namespace="http://webservices.example/webservices/", 
        Description="CALBETEC Mercury Cusomter Web Service")]
    public class CustomerService : WebServiceBase
	{
		/// <summary>
		/// Every web method forwards to this data access object; it is created once per service
		/// instance.
		/// </summary>
		private CustomerDataAccess _customer;

        #region " Web Methods "

		/// <summary>
        /// Constructor of the class.
        /// </summary>
		public CustomerService()
		{
			//CODEGEN: This call is required by the ASP.NET Web Services Designer
			InitializeComponent();

			// instantiate the appropriate class. In this case, we will used the data access layer
			// class to obtain customer accounts information....
			_customer = new CustomerDataAccess();
		}

		#region Component Designer generated code
		
		//Required by the Web Services Designer 
		private System.ComponentModel.IContainer components = null;
			
		/// <summary>
		/// Left empty on purpose; the constructor creates the data access object so it does not
		/// depend on the designer.
		/// </summary>
		private void InitializeComponent()
		{
			// this method is being initialized by the designer and does not
			// belong to any functional code. We are except the customer class
			// to be initialized outside of this method, thus only the contructor
			// is defining this!		
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);		
		}
		
		#endregion

        /// <summary>
        /// Performs a Customer search with the given criteria.
        /// </summary>
        /// <param name="input">The key.</param>
        /// <param name="accountID"/>
        /// <param name="customerName"/>
        /// <param name="city"/>
        /// <param name="state"/>
        /// <param name="email"/>
        /// <param name="includeAllWithEMail"/>
        /// <param name="phone"/>
        /// <param name="contactName"/>
        /// <param name="contactPhone"/>
        /// <param name="creditCardNumEnc"/>
        /// <param name="creditCardNum"/>
        /// <param name="recipientName"/>
        /// <param name="includeAllWithStandingOrder"/>
        /// <param name="maxRows"/>
        /// <returns></returns>
		[WebMethod]
        [SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public CustomerSearchDataset CustomerSearch(string input, 
            string accountID,
            string customerName,
            string city,
            string state,
            string email,
            short? includeAllWithEMail,
            string phone,
            string contactName,
            string contactPhone,
            byte [] creditCardNumEnc,
            string creditCardNum,
            string recipientName, 
            short? includeAllWithStandingOrder, 
            short? maxRows)
        {
            CustomerSearchDataset dataSet = null;
            try
            {
                // Authentication runs before the licence check, so an unauthenticated caller gets
                // the authentication failure first.
                CheckSoapAuthentication(this.Authentication, Context);
                // make sure the customer database is licensed
                if (!WebServiceUtil.IsModuleLicensed(Context,
                    LicenseModule.CustomerDB))
                { throw new MercurySoapException(
                    Resources.GetString("IDLS_ErrorModuleNotLicensed"), Context); }

                // Timing starts only after both checks pass, yet the finally block still calls
                // TimingStop when a check throws.
                TimingStart();
                dataSet = _customer.CustomerSearch(input, 
                    accountID,
                    customerName,
                    city,
                    state,
                    email,
                    includeAllWithEMail,
                    phone,
                    contactName,
                    contactPhone,
                    creditCardNumEnc,
                    creditCardNum,
                    recipientName, 
                    includeAllWithStandingOrder, 
                    maxRows);
            }
            catch (MercurySoapException soapEx)
            {
                Log.Write(CALBETEC.Mercury.Common.LogLevel.DEBUG, 
                    "Exception in CustomerSearch web method", soapEx);
                // SOAP exceptions reach the client as they are; MercuryException and any other
                // exception are logged and reach it as a loading fault.
                throw soapEx;
            }
            catch (MercuryException mEx)
            {
                Log.Write(CALBETEC.Mercury.Common.LogLevel.DEBUG, 
                    "Exception in CustomerSearch web method", mEx);
                throw new MercurySoapException(Resources.GetString("ERROR_LOADING_DATA"), Context, mEx);
            }
            catch (Exception ex)
            {
                Log.Write(CALBETEC.Mercury.Common.LogLevel.DEBUG, 
                    "Exception in CustomerSearch web method", ex);
                throw new MercurySoapException(Resources.GetString("ERROR_LOADING_DATA"), Context, ex);
            }
            finally
            {
                TimingStop("CustomerSearch");
            }
		
            // return the results dataset
			return dataSet;
		}

		/// <summary>
		/// Merges a customer record
		/// </summary>
		/// <param name="masterID">The master account ID.</param>
		/// <param name="childIDs">The child account IDs.</param>
		/// <returns></returns>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public CustomerMergeRespDataset CustomerMerge(int masterID, int[] childIDs)
		{
			Log.Write(LogLevel.VERBOSE, "Start Customer Merge.");

			CustomerMergeRespDataset dataSet = null;

			try
			{
				// Here timing starts before authentication, unlike CustomerSearch; this method has
				// no licence check.
				TimingStart();

                CheckSoapAuthentication(this.Authentication, Context);
				// An authentication failure reaches the client as it is; any other exception is
				// logged and reaches it as an updating fault.
				dataSet = _customer.CustomerMerge(masterID, childIDs);
			}
			catch (MercurySoapException)
			{
				throw;
			}
			catch (Exception ex)
			{
				Log.Write(CALBETEC.Mercury.Common.LogLevel.DEBUG, 
					"Exception in CustomerSearch web method", ex);
				throw new MercurySoapException(Resources.GetString("ERROR_UPDATING_DATA"), Context, ex);
			}
			finally
			{
				TimingStop("CustomerMerge");
			}

			Log.Write(LogLevel.VERBOSE, "End Customer Merge.");

			return dataSet;
		}


		/// <summary>
		/// Adds a batch group
		/// </summary>
		/// <param name="values">The status code integers.</param>
		/// <returns></returns>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public int AddBatchGroup(int[] values)
		{
			Log.Write(LogLevel.VERBOSE, "Start SaveBatch.");

			// the returned value
			int batchGroupID = -1;

			try
			{
				TimingStart();

                CheckSoapAuthentication(this.Authentication, Context);
				batchGroupID = _customer.AddBatchGroup(values);
			}
			catch (Exception ex)
			{
				Log.Write(CALBETEC.Mercury.Common.LogLevel.DEBUG, 
					"Exception in SaveBatch web method.", ex);
			}
			finally
			{
				// Timed and logged under the name SaveBatch, not the web method name.
				TimingStop("SaveBatch");
			}

			Log.Write(LogLevel.VERBOSE, "End SaveBatch.");

			// return the results dataset
			return batchGroupID;
		}

        #endregion
    }
}
