/*
 * Exposes SOAP operations that search for credit card transactions and delete one by ID. Each
 * operation logs its start, validates the SOAP authentication header, checks a license module, and
 * then calls CreditCardDataAccess between TimingStart and TimingStop. Data access errors are
 * logged and rethrown as MercurySoapException with a localized message, which keeps the cause.
 * Each service instance creates its own data access object in the constructor.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Text;
using System.Reflection;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Components.CreditCard;

namespace CALBETEC.Mercury.WebServices 
{
	/// <summary>
	/// Summary description for CreditCard.
	/// </summary>
	[WebService(Description="CALBETEC Mercury CreditCard Web Service", Namespace="http://florist-services.example/webservices/")]
	public class CreditCard : WebServiceBase
	{
        
        /// <summary>
        /// Created once per service instance and used by every web method of that instance.
        /// </summary>
        private CreditCardDataAccess _creditCardDataAccess;

		public CreditCard() 
		{
            _creditCardDataAccess = new CreditCardDataAccess();
		}

        #region Web methods
        [WebMethod]
        [SoapHeader("Authentication", Direction = SoapHeaderDirection.In)]
        public CALBETEC.Mercury.Components.CreditCard.CreditCardSearchResponseDataset UnsettledCreditCardSearch(long storeID, bool? approvedInd, int maxRows)
        {
            Log.Write(LogLevel.Debug, "Start UnsettledCreditCardSearch");
            // Authentication and licensing run before the try block. Their exceptions therefore
            // reach the caller without being logged or wrapped, and timing is neither started nor
            // stopped.
            CheckSoapAuthentication(Authentication, Context);
            if(!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.CreditCardDialup))
            {
                throw new MercurySoapException(Resources.GetString("IDLS_ErrorModuleNotLicensed"), Context);
            }
            CALBETEC.Mercury.Components.CreditCard.CreditCardSearchResponseDataset creditCardResponseDataSet=null;
            try
            {
                TimingStart();
                // approvedInd is nullable and is passed through unchanged, so the data access
                // layer decides how null is treated.
                creditCardResponseDataSet = _creditCardDataAccess.UnsettledCreditCardSearch(storeID, approvedInd, maxRows);                
            }
            catch (MercuryException mfe)
            {
                // MercuryException and any other exception get the same client message and differ
                // only in the logged text.
                Log.Write(LogLevel.Error, "Unable to get unsettled credit card transactions", mfe);
                throw new MercurySoapException(Resources.GetString("ERROR_LOADING_DATA"), Context, mfe);
            }
            catch(Exception e)
            {
                Log.Write(LogLevel.Error, "Unexpected error", e);
                throw new MercurySoapException(Resources.GetString("ERROR_LOADING_DATA"), Context, e);
            }
            finally
            {
                // The finally block stops timing whether the search succeeds or throws. The name
                // recorded is the current method's name, here UnsettledCreditCardSearch.
                TimingStop(MethodBase.GetCurrentMethod().Name);
            }

            // The end log line and the return run only on success, because every failure path
            // throws.
            Log.Write(LogLevel.Debug, "End UnsettledCreditCardSearch");
            return creditCardResponseDataSet;

        }

        [WebMethod]
        [SoapHeader("Authentication", Direction = SoapHeaderDirection.In)]
        public CALBETEC.Mercury.Components.CreditCard.CreditCardSearchResponseDataset CreditCardSearch(byte[] encryptedBuf, int maxRows)
        {
            Log.Write(LogLevel.Debug, "Start CreditCardSearch");
            CheckSoapAuthentication(Authentication, Context);
            if(!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.CreditCardDialup))
            {
                throw new MercurySoapException(Resources.GetString("IDLS_ErrorModuleNotLicensed"), Context);
            }
            CALBETEC.Mercury.Components.CreditCard.CreditCardSearchResponseDataset creditCardResponseDataSet=null;
            try
            {
                TimingStart();
                // The encrypted buffer is passed through as received, and interpreting it is left
                // to CreditCardDataAccess.
                creditCardResponseDataSet = _creditCardDataAccess.CreditCardSearch(encryptedBuf, maxRows);                
            }
            catch (MercuryException mfe)
            {
                // Data access failures are logged and rethrown with the generic loading message,
                // so clients never see the inner exception text directly.
                Log.Write(LogLevel.Error, "Unable to get credit card transactions", mfe);
                throw new MercurySoapException(Resources.GetString("ERROR_LOADING_DATA"), Context, mfe);
            }
            catch(Exception e)
            {
                Log.Write(LogLevel.Error, "Unexpected error", e);
                throw new MercurySoapException(Resources.GetString("ERROR_LOADING_DATA"), Context, e);
            }
            finally
            {
                TimingStop(MethodBase.GetCurrentMethod().Name);
            }

            Log.Write(LogLevel.Debug, "End CreditCardSearch");
            return creditCardResponseDataSet;
        }

        
        [WebMethod]
        [SoapHeader("Authentication", Direction = SoapHeaderDirection.In)]
        public bool DeleteCreditCardTransaction (int creditCardID)
        {
            Log.Write(LogLevel.Debug, "Start DeleteCreditCardTransaction");
            CheckSoapAuthentication(Authentication, Context);
           	// Deletion is gated on the CALBETECDirectory license module.
           	if(!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.CALBETECDirectory))
            {
                throw new MercurySoapException(Resources.GetString("IDLS_ErrorModuleNotLicensed"), Context);
            }
            bool success = false;
            try
            {
                TimingStart();
                // The returned flag comes straight from the data access layer and is passed back
                // to the client unchanged.
                success = _creditCardDataAccess.DeleteCreditCardTransaction(creditCardID);
            }
            catch (Exception e)
            {
                Log.Write(LogLevel.Error, "Unable to delete credit card transaction", e);
                throw new MercurySoapException(Resources.GetString("ERROR_DELETING_DATA"), Context, e);
            }
            finally
            {
                TimingStop(MethodBase.GetCurrentMethod().Name);
            }
            Log.Write(LogLevel.Debug, "End DeleteCreditCardTransaction");
            return success;
        }
        #endregion
   }
}
