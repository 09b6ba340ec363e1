/*
 * Serves two SOAP web methods that return billing statement data, one by store and one by batch.
 * Each checks the caller's Authentication header and the Billing module license before calling the
 * BillingDataAccess object. Failures are logged and rethrown as MercurySoapException. The message
 * comes from GetErrorDescription, which maps a WSBillingError value to a localized resource
 * string.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;

using CALBETEC.Mercury.Components.Billing;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Content;
using CALBETEC.Mercury.Components.Common;

namespace CALBETEC.Mercury.WebServices
{
	/// <summary>
	/// Billing web service.
	/// </summary>
	[WebService(Namespace="http://calbetec.example/webservices/",
		Description="CALBETEC Mercury Billing Web Service")]
	public class Billing : WebServiceBase
	{
		#region Variables
		private BillingDataAccess _billingDataAccess;
		/// <summary>
		/// Each member's name forms a resource key: ErrorLoadStatementBatches looks up
		/// "IDLS_ErrorLoadStatementBatches". Renaming a member therefore changes which string is
		/// found.
		/// </summary>
		private enum WSBillingError           
		{     
			ErrorLoadStatementBatches=100,
			ErrorLoadStatementsInBatch=101,
			ErrorModuleNotLicensed=998,
			ErrorUnexpected=999
		};
		#endregion

		#region Constructors
		/// <summary>
		/// Instantiate BillingDataAccess Class
		/// </summary>
		public Billing()
		{
			_billingDataAccess = new BillingDataAccess();
		}
		#endregion

		#region WebMethods
		/// <summary>
		/// Retrieves statement batches from DB given a store ID
		/// </summary>
		/// <param name="storeID"></param>
		/// <returns></returns>
		[WebMethod,
		SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public StatementBatchesDataSet GetStatementBatches(int storeID)
		{
			Log.Write(LogLevel.DEBUG, "Start GetStatementBatches");
            StatementBatchesDataSet ds = null;
			try
			{
				// Throws MercurySoapException when the header is missing or the credentials are
				// rejected, which ends the call before any data is read.
				CheckSoapAuthentication(Authentication, Context);
                
				if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.Billing))
				{
					string errorDescription = GetErrorDescription(WSBillingError.ErrorModuleNotLicensed);
					throw new MercurySoapException(errorDescription, Context);
				}                                

				TimingStart();
                ds = _billingDataAccess.GetStatementBatches(storeID);
			}
			catch (MercurySoapException)
			{
				// Rethrows authentication and license errors unchanged. Without this clause, the
				// general Exception handler below would relabel them as ErrorUnexpected.
				throw;
			}
			catch (MercuryException mEx)
			{
				// A MercuryException here comes from the data layer, so it gets the batch-specific
				// message rather than the generic one.
				string errorDescription = GetErrorDescription(WSBillingError.ErrorLoadStatementBatches);
				Log.Write(LogLevel.ERROR, errorDescription, mEx);				
				throw new MercurySoapException(errorDescription, Context, mEx);
			}
			catch (Exception ex)
			{
				string errorDescription = GetErrorDescription(WSBillingError.ErrorUnexpected);
				Log.Write(LogLevel.ERROR, errorDescription, ex);				
				throw new MercurySoapException(errorDescription, Context, ex);
			}
			finally
			{
				// Runs on success and on every exception path, so the timing call is always paired
				// with TimingStart.
				TimingStop(MethodBase.GetCurrentMethod().Name);
			}
			// Reached only on success, because every catch block rethrows.
			Log.Write(LogLevel.DEBUG, "End GetStatementBatches");
			return ds;
		}

		/// <summary>
		/// Retrieves statements in batch from DB
		/// </summary>
		/// <param name="batchID"></param>
		/// <param name="maxRows"></param>
		/// <returns></returns>
		[WebMethod,
		SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public StatementsInBatchDataSet GetStatementsInBatch(int batchID, int maxRows)
		{
			Log.Write(LogLevel.DEBUG, "Start GetStatementsInBatch");

			// Here the authentication and license checks sit outside the try. Their exceptions
			// therefore propagate without being logged, wrapped or passed through TimingStop.
			CheckSoapAuthentication(Authentication, Context);
				
			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.Billing))
			{
				string errorDescription = GetErrorDescription(WSBillingError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			StatementsInBatchDataSet ds = null;
			try
			{
				TimingStart();
				// The maxRows value is passed through unchanged; any limiting is left to the
				// data-access layer.
				ds = _billingDataAccess.GetStatementsInBatch(batchID, maxRows);
			}
			catch (MercuryException mEx)
			{
				string errorDescription = GetErrorDescription(WSBillingError.ErrorLoadStatementsInBatch);
				Log.Write(LogLevel.ERROR, errorDescription, mEx);				
				throw new MercurySoapException(errorDescription, Context, mEx);
			}
			catch (Exception ex)
			{
				string errorDescription = GetErrorDescription(WSBillingError.ErrorUnexpected);
				Log.Write(LogLevel.ERROR, errorDescription, ex);				
				throw new MercurySoapException(errorDescription, Context, ex);
			}
			finally
			{
				TimingStop(MethodBase.GetCurrentMethod().Name);
			}
			Log.Write(LogLevel.DEBUG, "End GetStatementsInBatch");
			return ds;
		}
		#endregion	  

		#region Methods
		private string GetErrorDescription(WSBillingError errorCode)
		{
			string errorCodeName = "";
			string errorCodeDescription = "";
			// A new ResourceManager is built on every call, reading Namespace + ".CommonStrings"
			// from the executing assembly.
			ResourceManager resMgr = new ResourceManager(this.GetType().Namespace + ".CommonStrings", 
				System.Reflection.Assembly.GetExecutingAssembly());
      
			try
			{            
				// Guards against a cast such as (WSBillingError)5 that names no member.
				// Enum.GetName would return null for such a value.
				if (Enum.IsDefined(typeof(WSBillingError), errorCode))
				{                
					errorCodeName = "IDLS_" + Enum.GetName(typeof(WSBillingError), errorCode);
					// ResourceManager.GetString returns null when the key is absent, so a missing
					// entry yields a null description rather than an exception.
					errorCodeDescription = resMgr.GetString(errorCodeName);
				}
				else
				{
					//This should never happen
					errorCodeDescription = "Resource not found.";
					Log.Write(LogLevel.ERROR, errorCodeDescription);
				}
			}
			catch (Exception ex)
			{
				// Any failure while loading resources falls back to the generic system-failure
				// text, so the caller still receives a message.
				errorCodeDescription = MercuryException.GetErrorDescription(MercuryErrorCode.SYSTEM_FAILURE);
				Log.Write(LogLevel.ERROR, errorCodeDescription, ex);
			}
      
			return errorCodeDescription;
		}
		#endregion
	}
}
