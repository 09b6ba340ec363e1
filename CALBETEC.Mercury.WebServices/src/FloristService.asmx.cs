using System;
using System.ComponentModel;
using System.Data;
using System.Web.Services;
using System.Web.Services.Protocols;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Components.Florist;

namespace CALBETEC.Mercury.WebServices
{
	/// <summary>
	/// Florist web service.
	/// </summary>
	[WebService(Namespace="http://webservices.example/webservices/", 
        Description="CALBETEC Mercury Florist Web Service")]
	public class FloristService : WebServiceBase
	{	
		/// <summary>
		/// One data access object per service instance serves every method below.
		/// </summary>
		private FloristDataAccess _floristDataAccess;

		/// <summary>
		/// Constructor.
		/// </summary>
		public FloristService()
		{
			_floristDataAccess = new FloristDataAccess();
		}

        #region Core Functions

		/// <summary>
		/// FloristSearch method
		/// </summary>
		/// <param name="numberOfRecords">number of records to be returned</param>
		/// <param name="type">Type of search </param>
		/// <param name="floristID">florist id search text box</param>
		/// <param name="city">city search text</param>
		/// <param name="state">state search text</param>
		/// <param name="zipCode">zip code search text</param>
		/// <param name="shopName">shop name search text</param>
		/// <param name="ownerName">owner name search text</param>
		/// <param name="phoneNumber">florist phone number search text</param>
		/// <param name="storeMin">store min search text</param>
		/// <param name="calbetecOnlyInd">calbetec only indicator to indicate calbetec or wire in only search</param>
		/// <param name="mercuryTerminalInd">indicator to indicate mercury terminal search</param>
		/// <param name="sundayDeliveryInd">indicator to indicate sunday delivery type of search</param>
		/// <param name="prodID">product id</param>
		/// <param name="prodPrice">produce price</param>
		/// <param name="facilityID"></param>
		/// <returns>returns florist search result</returns>
		/// <exception caught>Exception</exception>
		/// <exception caught>MercuryException</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public FloristSearchResponseDataset FloristSearch(
			int numberOfRecords, 
			int type, 
			string floristID, 
			string city, 
			string state,
			string zipCode, 
			string shopName, 
			string ownerName, 
			string phoneNumber, 
			int storeMin,
			short calbetecOnlyInd,
			short mercuryTerminalInd,
			short sundayDeliveryInd,
			int prodID,
			int prodPrice,
			string facilityID)
		{
			Log.Write(LogLevel.VERBOSE, "Start FloristSearch");
			FloristSearchResponseDataset floristSearchDataset = null;
			try
			{
				// Authentication is checked before the Directory licence, inside the try block.
				CheckSoapAuthentication(this.Authentication, Context);
				if (!WebServiceUtil.IsModuleLicensed(Context,
					LicenseModule.CALBETECDirectory))
				{
					// This exception, like an authentication failure, reaches the client as it is.
					throw new MercurySoapException(Resources.GetString("IDLS_ErrorModuleNotLicensed"),
						Context);
				}
				TimingStart();
				floristSearchDataset = _floristDataAccess.FloristSearch(
					numberOfRecords, 
					type, 
					floristID, 
					city, 
					state, 
					zipCode, 
					shopName, 
					ownerName, 
					phoneNumber, 
					storeMin, 
					calbetecOnlyInd, 
					mercuryTerminalInd, 
					sundayDeliveryInd,
					prodID,
					prodPrice,
					facilityID);
			}
			catch(MercurySoapException)
			{
				throw;
			}
			catch(MercuryException me)
			{             
				// The message comes from the resource file through the enum name, for example
				// IDLS_ErrorLoadFloristSearch.
				string msg = GetErrorDescription(WSFloristError.ErrorLoadFloristSearch);					   
				Log.Write(CALBETEC.Mercury.Common.LogLevel.DEBUG, msg, me);
				throw new MercurySoapException(msg, Context, me);
			}
			catch(Exception ex)
			{
				string msg = GetErrorDescription(WSFloristError.ErrorUnexpected);					   
				Log.Write(CALBETEC.Mercury.Common.LogLevel.DEBUG, msg, ex);
				throw new MercurySoapException(msg, Context, ex);
			}
			finally
			{
				// The timing label is the method's name obtained through reflection, here
				// FloristSearch.
				TimingStop(System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
			Log.Write(LogLevel.VERBOSE, "End FloristSearch");
			return floristSearchDataset;
		}


        /// <summary>
        /// This method fetches complete florist details for a given StoreId
        /// </summary>
        /// <param name="storeID">store ID of the florist</param>
        /// <returns>dataset containing complete florist details</returns>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public FloristDetailsResponseDataset GetFloristDetails(int storeID)
		{
			Log.Write(LogLevel.VERBOSE, "Start GetFloristDetails");
			// Here the checks sit outside the try, so authentication and licence failures reach
			// the client as SOAP faults.
			CheckSoapAuthentication(this.Authentication, Context);
			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.CALBETECDirectory))
			{
				throw new MercurySoapException(Resources.GetString("IDLS_ErrorModuleNotLicensed"), Context);
			}
			
			FloristDetailsResponseDataset floristDetailsDataset = null;
			try
			{
				TimingStart();
				
				// Data access failures are logged and the method returns null.
				floristDetailsDataset = _floristDataAccess.GetFloristDetails(storeID);
			}
			catch(MercuryException me)
			{
				string msg = GetErrorDescription(WSFloristError.ErrorLoadFloristDetails);					   
				Log.Write(CALBETEC.Mercury.Common.LogLevel.DEBUG, msg, me);
			}
			catch(Exception ex)
			{
				string msg = GetErrorDescription(WSFloristError.ErrorUnexpected);					   
				Log.Write(CALBETEC.Mercury.Common.LogLevel.DEBUG, msg, ex);
			}
			finally
			{
				TimingStop(System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
			Log.Write(LogLevel.VERBOSE, "End GetFloristDetails");
			return floristDetailsDataset;
		}

		/// <summary>
		/// This method updates the notes for the given florist store id
		/// </summary>
		/// <param name="storeID">the store id of the florist</param>
		/// <param name="notes">new notes for the florist</param>
		/// <returns>returns boolean to indicate success or failure</returns>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public bool UpdateNotes(string notes, int storeID)
		{
			Log.Write(LogLevel.VERBOSE, "Start UpdateNotes");
			CheckSoapAuthentication(this.Authentication, Context);
			// A licence failure throws, while any failure inside the update is logged and returns
			// false.
			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.CALBETECDirectory))
			{
				throw new MercurySoapException(Resources.GetString("IDLS_ErrorModuleNotLicensed"), Context);
			}
			bool isUpdated = false;
            try
            {
                TimingStart();
                isUpdated = _floristDataAccess.UpdateNotes(notes, storeID);
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.DEBUG, "Unable to update florist note", ex);
            }
			finally
			{
				TimingStop(System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
			Log.Write(LogLevel.VERBOSE, "End UpdateNotes");
			return isUpdated;
		}
        /// <summary>
        /// This method updates the rotation number for the given florist store id
        /// </summary>
        /// <param name="storeID">the store id of the florist</param>
        /// <returns>returns boolean to indicate success or failure</returns>
        [WebMethod]
        [SoapHeader("Authentication", Direction = SoapHeaderDirection.In)]
        public bool UpdateRotationNumber(int storeID)
        {
            Log.Write(LogLevel.VERBOSE, "Start UpdateRotationNumber");
            // Unlike the other update methods, there is no Directory licence check here.
            CheckSoapAuthentication(this.Authentication, Context);
            bool isUpdated = false;
            try
            {
                TimingStart();
                isUpdated = _floristDataAccess.UpdateRotationNumber(storeID);
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.DEBUG, "Unable to update florist rotation number", ex);
            }
            finally
            {
                TimingStop(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            Log.Write(LogLevel.VERBOSE, "End UpdateRotationNumber");
            return isUpdated;
        }
		/// <summary>
		/// This methos update the status for the given florist store id
		/// </summary>
		/// <param name="statusCode">new status code of the florist</param>
		/// <param name="storeID">store id of the florist</param>
		/// <returns>returns boolean indicating success or failure</returns>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public bool UpdateFloristStatus(int statusCode, int storeID)
		{
			Log.Write(LogLevel.VERBOSE, "Start UpdateFloristStatus");
			CheckSoapAuthentication(this.Authentication, Context);
			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.CALBETECDirectory))
			{
				throw new MercurySoapException(Resources.GetString("IDLS_ErrorModuleNotLicensed"), Context);
			}
			
			bool isUpdated = false;
			try
			{
				TimingStart();
				isUpdated = _floristDataAccess.UpdateFloristStatus(statusCode, storeID);
			}
            catch (Exception ex)
            {
                // The log text speaks of preference code although the method updates status.
                Log.Write(LogLevel.DEBUG, "Unable to update florist preference code", ex);
            }
			finally
			{
				TimingStop(System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
			Log.Write(LogLevel.VERBOSE, "End UpdateFloristStatus");
			return isUpdated;
		}

		/// <summary>
		/// This method fetches the wire service product
		/// </summary>
		/// <param name="productCode">product code to get the wire service products</param>
		/// <returns>returns dataset containing the wire service products</returns>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		 public WireServiceProductsResponseDataset GetWireServiceProducts(string productCode)
		{
			Log.Write(LogLevel.VERBOSE, "Start GetWireServiceProducts");
			CheckSoapAuthentication(this.Authentication, Context);
			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.CALBETECDirectory))
			{
				throw new MercurySoapException(Resources.GetString("IDLS_ErrorModuleNotLicensed"), Context);
			}
			
			WireServiceProductsResponseDataset wireServiceProductsDataset = null;
			try
			{
				TimingStart();
				wireServiceProductsDataset = _floristDataAccess.GetWireServiceProducts(productCode);
			}
            catch (Exception ex)
            {
                Log.Write(LogLevel.DEBUG, "Unable to get wire service products", ex);
            }
			finally
			{
				TimingStop(System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
			Log.Write(LogLevel.VERBOSE, "End GetWireServiceProducts");
			return wireServiceProductsDataset;
		}

		#endregion


		#region Private methods

        /// <summary>
        /// The numeric values are not used; GetErrorDescription looks up resources by member name.
        /// </summary>
        private enum WSFloristError : int
		{
			ErrorLoadFloristSearch = 100,
			ErrorLoadFloristDetails = 101,
			ErrorLoadFloristProducts = 102,
			ErrorLoadStoreComments = 103,
			ErrorModuleNotLicensed = 998,
			ErrorUnexpected = 999
		}

		/// <summary>
		/// Returns the string for the given WebServiceError
		/// </summary>
		/// <param name="errorCode">WebServiceError</param>
		/// <returns></returns>
		private string GetErrorDescription(WSFloristError errorCode)
		{string resourceKeyStr = "";
			string errorDesc = "";
                  
			// Looks up the CommonStrings resource in this class's namespace inside the executing
			// assembly.
			System.Resources.ResourceManager rm = new System.Resources.ResourceManager(this.GetType().Namespace + ".CommonStrings",
				System.Reflection.Assembly.GetExecutingAssembly()); 
			
			try
			{
				// An undefined value such as a cast integer gets a fixed text instead of a lookup.
				if(Enum.IsDefined(typeof(WSFloristError), errorCode))
				{
					resourceKeyStr = "IDLS_"+Enum.GetName(typeof(WSFloristError), errorCode);
					// ResourceManager returns null for a missing key, so the caller may log a null
					// message.
					errorDesc = rm.GetString(resourceKeyStr);
				}
				else
				{
					errorDesc = "Resource not found.";
					Log.Write(CALBETEC.Mercury.Common.LogLevel.DEBUG, errorDesc);
				}
			}
			catch(Exception ex)
			{
				// A resource lookup failure falls back to the common unknown-error text, so this
				// method never throws.
				errorDesc = MercuryException.GetErrorDescription(MercuryErrorCode.UnknownError);

				Log.Write(CALBETEC.Mercury.Common.LogLevel.DEBUG, errorDesc, ex);
			}
			return errorDesc;
		}

		#endregion
	}
}
