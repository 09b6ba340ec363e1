using System;
using System.Data;
using System.Text;
using System.Web;
using System.Resources;
using System.Reflection;
using System.Web.Services;
using System.Collections;
using System.Collections.Generic;
using System.Web.Services.Protocols;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Components;
using CALBETEC.Mercury.Components.UDA;
using CALBETEC.Mercury.Components.Delivery;

namespace CALBETEC.Mercury.WebServices
{
	/// <summary>
	/// Exposes method that can perform Delivery Processing operations
	/// </summary>
	[WebService(Namespace="http://florist-pos.example/webservices/", 
		Description="Mercury 5.1 - Delivery Processing Web Service")]
	public class DPService : CALBETEC.Mercury.WebServices.WebServiceBase
	{
		#region Private Enums

		#region WSDeliveryError

		/// <summary>
		/// Specifies a list of error code corresponding to each of the exception that
		/// are catched in the exposed web services methods and rethrown with resource 
		/// specific message as error message.
        /// 
        /// Please do not change the integer values of any of the enumerations.
        /// Do not reuse the value of a removed error when adding new errors.
		/// </summary>
		private enum WSDeliveryError
		{
            #region Core functionality

			// methods
			ErrorLoadStore = 100,
			ErrorLoadStoreDetails = 101,
			ErrorLoadZone = 102,
			ErrorLoadZoneByID = 103,
			ErrorLoadZoneMIF = 104,
			ErrorLoadZoneSummaryByDate = 105,
			ErrorLoadZoneSummaryStore = 106,
			ErrorLoadZoneTypes = 107,
			ErrorLoadFailedDelivery = 108,
			ErrorLoadOrder = 109,
			ErrorLoadOrderAllStore = 110,
			ErrorLoadOrderByZone = 111,
			ErrorLoadOrderByRoutes = 112,
			ErrorLoadOrderByZonesAndRoutes = 113,
			ErrorLoadItems = 114,
			ErrorLoadRoute = 115,
			ErrorLoadRouteComplete = 116,
			ErrorLoadRouteByStore = 117,
			ErrorLoadRouteSummary = 118,
			ErrorIsRouteExists = 119,	
			ErrorLoadStop = 120,
			ErrorLoadDriver = 121,
			ErrorLoadTruck = 122,
			ErrorLoadTruckReturn = 123,
			ErrorLoadTruckStop = 124,
			ErrorLoadNoteCode = 125,
            ErrorLoadRemoteDevices = 126,

			/// <summary>
			/// Shares the integer value 121 with ErrorLoadDriver.
			/// </summary>
			ErrorLoadEmp = 121,
		
			ErrorSaveZone = 127,
			ErrorSaveTruckReturn = 128,
			ErrorSaveDeliveryStatus = 129,
			ErrorReroute = 130,
			ErrorSaveRoute = 131,
			ErrorAdvantagePresent = 132,
			ErrorDoAutoAddressVerification = 133,
			ErrorNudgeDelSvc = 134,
			ErrorLoadGPS = 135,
			ErrorInAddingToUDA = 136,
			ErrorSetUpUDAWebService = 137,
			ErrorUpdateOrder = 138,
        
            ErrorGPSLicensed = 139,
            ErrorRouteCompletedLoad = 140,
            ErrorLoadPriority = 141,
            #endregion

            /// <summary>
            /// 998 and 999 sit outside the 100-based method range, so new method errors can keep
            /// counting up from 141 without clashing.
            /// </summary>
            ErrorModuleNotLicensed = 998,
			ErrorUnexpected = 999
		}

		#endregion

		#endregion
  
		#region Private Constants

		/// <summary>
		/// the integer value assigned to show a route or stop has a 
		/// complete gps signal
		/// </summary>
		const int COMPLETED = 1;
    
		/// <summary>
		/// the integer value assigned to show a route or stop doesn't have a 
		/// complete gps signal
		/// </summary>
		const int NON_COMPLETED = 0;

		#endregion

		#region Web Service Component Designer generated code
		
		//Required by the Web Services Designer 
		private System.ComponentModel.IContainer components = null;
				
		private void InitializeComponent()
		{
		} 

	    /// <summary>
	    /// Clean up any resources being used.
	    /// </summary>
	    protected override void Dispose( bool disposing )
	    {
			// The components container is null unless the designer added something, so it is
			// disposed only when it exists.
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);		
	    }
		
		#endregion

		#region Constructors

        /// <summary>
		/// Creates an instance of the service
		/// </summary>
		public DPService() : base()
		{
			//CODEGEN: This call is required by the ASP.NET Web Services Designer
			InitializeComponent();
		}

		#endregion

		#region Web Methods

		#region Core functionality

		/// <summary>
		/// Constructs and saves the Store Data Set from the data that is contained in 
		/// Store and Main Contact Keys tables
		/// </summary>
		/// <returns>StoreDataset</returns>
		/// <exception cref="MercuryException">Thrown when the any validation or 
		/// database error occurs</exception>
		/// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public StoreDataset LoadStore()
		{
			// Authentication is checked before the licence. An unauthenticated caller never learns
			// which modules are licensed.
			CheckSoapAuthentication(Authentication, Context);

			// The licence check sits outside the try block, so its SOAP exception reaches the
			// caller as is, not re-wrapped as an unexpected error. Either StandardDelivery or
			// AdvancedDelivery satisfies it.
			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				// Timing starts inside the try block so that the finally block always has a
				// matching start to stop.
				TimingStart();
                
				// create a DataAccess object
				StoreDataAccess dataAccess = new StoreDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the Load() method of the Store Data Access class.");
					
				// call the Load method of the Store Data Access class and 
				// return the result
				return dataAccess.Load ();
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorLoadStore);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				// The current method's name is used as the timing key, so each web method is timed
				// separately.
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// Constructs and saves the Priority Data Set from the data that is contained in 
		/// Route Priority table
		/// </summary>
		/// <returns>PriorityDataSet</returns>
		/// <exception cref="MercuryException">Thrown when the any validation or 
		/// database error occurs</exception>
		/// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
 		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public PriorityDataSet LoadPriority()
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();
                
				// create a DataAccess object
				StoreDataAccess dataAccess = new StoreDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the PriorityLoad() method of the Store Data Access class.");
					
				// call the LoadPriority method of the Store Data Access class and 
				// return the result
				return dataAccess.LoadPriority();
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorLoadPriority);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

		
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public StoreDetailsDataset LoadMainStore()
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();
                
				// create a DataAccess object
				StoreDataAccess dataAccess = new StoreDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the LoadMain() method of the Store Data Access class.");
					
				// call the LoadMain method of the Store Data Access class and 
				// return the result
				return dataAccess.LoadMain();
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorLoadStore);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}
        
        /// <summary>
		/// Constructs and saves the Store Details Data Set from the data that is contained in 
		/// Store and Main Contact Keys tables for the specified Store Id
		/// </summary>
		/// <param name="storeId">int - Store Identifier</param>
		/// <returns>StoreDetailsDataset</returns>
		/// <exception cref="MercuryException">Thrown when the any validation or 
		/// database error occurs</exception>
        /// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public StoreDetailsDataset LoadStoreDetails(int storeId)
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();
                
				// create a DataAccess object
				StoreDataAccess dataAccess = new StoreDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the Load() method of the Store Data Access class.");
					
				// call the Load method of the Store Data Access class and 
				// return the result
				return dataAccess.Load (storeId);
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorLoadStoreDetails);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

        /// <summary>
        /// Constructs and saves the Zone Data Set from the data that is contained in 
        /// Delivery Zone and Route tables
        /// </summary>
        /// <returns>ZoneDataset</returns>
        /// <exception cref="MercuryException">Thrown when the any validation or 
        /// database error occurs</exception>
        /// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public ZoneDataset LoadZone()
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();

				// create a DataAccess object
				ZoneDataAccess dataAccess = new ZoneDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the Load() method of the Zone Data Access class.");
					
				// call the Load method of the Zone Data Access class and 
				// return the result
				return dataAccess.Load ();
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorLoadZone);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

        /// <summary>
        /// Constructs and saves the Zone Data Set from the data that is contained in 
        /// Delivery Zone and Route tables for the specified zones collection
        /// </summary>
        /// <param name="zones">ArrayList of zone names collection</param>
        /// <returns>ZoneDataset</returns>
        /// <exception cref="MercuryException">Thrown when the any validation or 
        /// database error occurs</exception>
        /// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public ZoneDataset LoadZoneByID(ArrayList zones)
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();

				// create a DataAccess object
				ZoneDataAccess dataAccess = new ZoneDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the Load() method of the Zone Data Access class.");
					
				// call the Load method of the Zone Data Access class and 
				// return the result
				return dataAccess.Load (zones);
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorLoadZoneByID);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

        /// <summary>
        /// Constructs and saves the Zone MIF Data Set from the data that is contained in 
        /// Zone Jump and Route tables for the specified zones collection
        /// </summary>
        /// <param name="zones">ArrayList of Zone names collection</param>
        /// <returns>ZoneMIFDataset</returns>
        /// <exception cref="MercuryException">Thrown when the any validation or 
        /// database error occurs</exception>
        /// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public ZoneMIFDataset LoadZoneMIF(ArrayList zones)
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();

				// create a DataAccess object
				ZoneDataAccess dataAccess = new ZoneDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the LoadMIF() method of the Zone Data Access class.");
					
				// call the LoadMIF method of the Zone Data Access class and 
				// return the result
				return dataAccess.LoadMIF (zones);
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorLoadZoneMIF);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}
		
		/// <summary>
		/// Finds a count for Domestic and International orders that are not assigned 
		/// for a given date
		/// </summary>
		/// <param name="date">Order Delivery Date</param>
		/// <param name="priorityIDList">Priority ID List</param>
		/// <returns>ZoneSummaryDataset</returns>
        /// <exception cref="MercuryException">Thrown when the any validation or 
        /// database error occurs</exception>
        /// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public ZoneSummaryDataset LoadZoneSummaryByDate(DateTime date, 
			string priorityIDList)
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();

				// create a DataAccess object
				ZoneDataAccess dataAccess = new ZoneDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the LoadZoneSummary() method of the Zone Data Access class.");
					
				// call the LoadZoneSummary method of the Zone Data Access class and 
				// return the result
				return dataAccess.LoadZoneSummary (date,priorityIDList);
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorLoadZoneSummaryByDate);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// Calculates a count of Domestic and International orders that are not assigned to any route 
		/// in the selected store and for a given date.If storeId is -1, then Priority ID is not 
		/// included in the query 
		/// </summary>
		/// <param name="date">Order Delivery Date</param>
		/// <param name="storeId">Store Identifier</param>
		/// <param name="priorityIDList">Priority ID List</param>
		/// <returns>ZoneSummaryDataset</returns>
        /// <exception cref="MercuryException">Thrown when the any validation or 
        /// database error occurs</exception>
        /// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
        [WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public ZoneSummaryDataset LoadZoneSummaryStore(DateTime date, int storeId, 
			string priorityIDList)
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();

				// create a DataAccess object
				ZoneDataAccess dataAccess = new ZoneDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the LoadZoneSummary() method of the Zone Data Access class.");
					
				// call the LoadZoneSummary method of the Zone Data Access class and 
				// return the result
				return dataAccess.LoadZoneSummary (date,storeId,priorityIDList);
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorLoadZoneSummaryStore);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

        /// <summary>
        /// Constructs and saves the Zone Type Data Set from the data that is contained in 
        /// Delivery Zone Type table
        /// </summary>
        /// <returns>ZoneTypeDataset</returns>
        /// <exception cref="MercuryException">Thrown when the any validation or 
        /// database error occurs</exception>
        /// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public ZoneTypeDataset LoadZoneType()
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();

				// create a DataAccess object
				ZoneDataAccess dataAccess = new ZoneDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the LoadZoneType() method of the Zone Data Access class.");
					
				// call the LoadZoneType method of the Zone Data Access class and 
				// return the result
				return dataAccess.LoadZoneType ();
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorLoadZoneTypes);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// Constructs and saves the Failed Order Data Set from the data that is contained in 
		/// Delivery Failed Order table created before 48 hours from the current date 
		/// </summary>
		/// <returns>FailedOrderDataset</returns>
        /// <exception cref="MercuryException">Thrown when the any validation or 
        /// database error occurs</exception>
        /// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public FailedOrderDataset LoadFailedDelivery()
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();

				// create a DataAccess object
				RouteDataAccess dataAccess = new RouteDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the LoadFailedDelivery() method of the Route Data Access class.");
					
				// call the LoadFailedDelivery method of the Route Data Access class and 
				// return the result
				return dataAccess.LoadFailedDelivery ();
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorLoadFailedDelivery);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

        /// <summary>
        /// Constructs and saves the Order Data Set from the data that is contained in 
        /// Order and related tables for the specified delivery date, store and order
        /// </summary>
        /// <param name="deliveryDate">Delivery Date</param>
        /// <param name="storeId">Store Identifier</param>
        /// <param name="orderId">Order Identifier</param>
        /// <returns>OrderDataset</returns>
        /// <exception cref="MercuryException">Thrown when the any validation or 
        /// database error occurs</exception>
        /// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public OrderDataset LoadOrder(DateTime deliveryDate, int storeId, 
			string orderId)
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();

				// create a DataAccess object
				OrderDataAccess dataAccess = new OrderDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the Load() method of the Order Data Access class.");
					
				// call the Load method of the Order Data Access class and 
				// return the result
				return dataAccess.Load (deliveryDate,storeId,orderId);
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorLoadOrder);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

        /// <summary>
		/// Constructs and saves the Order Data Set from the data that is contained in 
		/// Order and related tables for the specified zones collection, delivery date 
		/// and store
		/// </summary>
		/// <param name="zones">Zones Collection</param>
		/// <param name="deliveryDate">Delivery Date</param>
		/// <param name="storeId">Store Identifier</param>
		/// <param name="designedOrders">designedOrders flag</param>
		/// <param name="priorityIDList">Priority ID List</param>
		/// <returns>OrderDataset</returns>
        /// <exception cref="MercuryException">Thrown when the any validation or 
        /// database error occurs</exception>
        /// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public OrderDataset LoadOrderByZone(ArrayList zones, DateTime deliveryDate, 
			int storeId, bool designedOrders,string priorityIDList)
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();

				// create a DataAccess object
				OrderDataAccess dataAccess = new OrderDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the Load() method of the Order Data Access class.");
					
				// call the Load method of the Order Data Access class and 
				// return the result
				return dataAccess.Load(zones, deliveryDate, 
					storeId, designedOrders, priorityIDList);
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorLoadOrderByZone);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

        /// <summary>
		/// Constructs and saves the Order Data Set from the data that is contained in 
		/// Order and related tables for the specified orders
		/// </summary>
		/// <param name="orders">Order Id's</param>
		/// <param name="deliveryDate">Delivery Date</param>
		/// <param name="storeId">Store Identifier</param>
		/// <param name="designedOrders">designedOrders flag</param>
		/// <returns>OrderDataset</returns>
        /// <exception cref="MercuryException">Thrown when the any validation or 
        /// database error occurs</exception>
        /// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public OrderDataset LoadOrderByOrderList(string orders, DateTime deliveryDate, 
			int storeId, bool designedOrders)
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();

				// create a DataAccess object
				OrderDataAccess dataAccess = new OrderDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the Load() method of the Order Data Access class.");
					
				// call the Load method of the Order Data Access class and 
				// return the result
				return dataAccess.Load(orders, deliveryDate, 
					storeId, designedOrders);
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorLoadOrderByZone);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// Constructs and saves the Order Data Set from the data that is contained in 
		/// Order and related tables for the specified zones collection and delivery date
		/// </summary>
		/// <param name="zones">Zones Collection</param>
		/// <param name="deliveryDate">Delivery Date</param>
		/// <param name="designedOrders">designedOrders flag</param>
		/// <param name="priorityIDList">Priority ID List</param>
		/// <returns>OrderDataset</returns>
        /// <exception cref="MercuryException">Thrown when the any validation or 
        /// database error occurs</exception>
        /// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public OrderDataset LoadOrderAllStore(ArrayList zones, DateTime deliveryDate, 
			bool designedOrders, string priorityIDList)
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();

				// create a DataAccess object
				OrderDataAccess dataAccess = new OrderDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the Load() method of the Order Data Access class.");
					
				// call the Load method of the Order Data Access class and 
				// return the result
				return dataAccess.Load (zones,deliveryDate,designedOrders,priorityIDList);
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorLoadOrderAllStore);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

        /// <summary>
        /// Constructs and saves the Order Data Set from the data that is contained in 
        /// Order and related tables for the specified collection of routes, zones, delivery date and store        
        /// </summary>
        /// <param name="zone">ArrayList of zones collection</param>
        /// <param name="deliveryDate">DateTime - Delivery Date</param>
        /// <param name="storeId">int - Store Identifier</param>
        /// <param name="routeList">Route Identifiers collection</param>
        /// <returns>OrderDataset</returns>
        /// <exception cref="MercuryException">Thrown when the any validation or 
        /// database error occurs</exception>
        /// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public OrderDataset LoadOrderByZonesAndRoutes(ArrayList zone, 
			DateTime deliveryDate, 
			int storeId,ArrayList routeList)
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();

				// create a DataAccess object
				OrderDataAccess dataAccess = new OrderDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the Load() method of the Order Data Access class.");
					
				// call the Load method of the Order Data Access class and 
				// return the result
				return dataAccess.Load (zone,deliveryDate,storeId,routeList,0);
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorLoadOrderByZonesAndRoutes);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

        /// <summary>
		/// Constructs and saves the Order Data Set from the data that is contained in 
		/// Order and related tables for the specified collection of routes, delivery date and store		
		/// </summary>
		/// <param name="routeList">Route Identifiers collection</param>
		/// <param name="deliveryDate">DateTime - Delivery Date</param>
		/// <param name="storeId">int - Store Identifier</param>
		/// <returns>OrderDataset</returns>
        /// <exception cref="MercuryException">Thrown when the any validation or 
        /// database error occurs</exception>
        /// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public OrderDataset LoadOrderByRoutes (ArrayList routeList, 
			DateTime deliveryDate, 
			int storeId)
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();

				// create a DataAccess object
				OrderDataAccess dataAccess = new OrderDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the Load() method of the Order Data Access class.");
					
				// call the Load method of the Order Data Access class and 
				// return the result
				return dataAccess.Load (routeList,deliveryDate,storeId,1);
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorLoadOrderByRoutes);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// Constructs and saves Item Data Set from the data that is contained 
		/// in Item table for the specified invoice numbers
		/// </summary>
		/// <param name="invoiceList">Invoice Numbers</param>
		/// <returns>ItemDataset</returns>
        /// <exception cref="MercuryException">Thrown when the any validation or 
        /// database error occurs</exception>
        /// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public ItemDataset LoadItems (ArrayList invoiceList)
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();

				// create a DataAccess object
				OrderDataAccess dataAccess = new OrderDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the LoadItems() method of the Order Data Access class.");
					
				// call the LoadItems method of the Order Data Access class and 
				// return the result
				return dataAccess.LoadItems (invoiceList);
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorLoadItems);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

        /// <summary>
        /// Constructs and saves the Route Data Set from the data that is contained in 
        /// Route and related tables for the specified collection of zone names
        /// </summary>
        /// <param name="routes">ArrayList of zone names</param>
        /// <returns>RouteDataset</returns>
        /// <exception cref="MercuryException">Thrown when the any validation or 
        /// database error occurs</exception>
        /// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public RouteDataset LoadRoute (ArrayList routes)
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();

				// create a DataAccess object
				RouteDataAccess dataAccess = new RouteDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the Load() method of the Route Data Access class.");
					
				// call the Load method of the Route Data Access class and 
				// return the result
				return dataAccess.Load (routes);
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorLoadRoute);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

        /// <summary>
        /// Constructs and saves the Route Data Set from the data that is contained in 
        /// Route and related tables for the specified collection of zone numbers
        /// </summary>
        /// <param name="routes">ArrayList of zone numbers</param>
        /// <param name="completeInd">QA Complete indicator</param>
        /// <returns>RouteDataset</returns>
        /// <exception cref="MercuryException">Thrown when the any validation or 
        /// database error occurs</exception>
        /// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public RouteDataset LoadCompletedRoutes (ArrayList routes, int completeInd)
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();

				// create a DataAccess object
				RouteDataAccess dataAccess = new RouteDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the Load() method of the Route Data Access class.");
					
				// call the Load method of the Route Data Access class and 
				// return the result
				return dataAccess.Load (routes,completeInd);

			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorLoadRouteComplete);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

        /// <summary>
        /// Constructs and saves the Route Data Set from the data that is contained in 
        /// Route and related tables for the specified store and delivery date
        /// </summary>
        /// <param name="storeId">int - Store Identifier</param>
        /// <param name="deliveryDate">DateTime - delivery date</param>
        /// <returns>RouteDataset</returns>
        /// <exception cref="MercuryException">Thrown when the any validation or 
        /// database error occurs</exception>
        /// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public RouteDataset LoadRouteByStore (int storeId, 
			DateTime deliveryDate)
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();

				// create a DataAccess object
				RouteDataAccess dataAccess = new RouteDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the Load() method of the Route Data Access class.");
					
				// call the Load method of the Route Data Access class and 
				// return the result
				return dataAccess.Load (storeId,deliveryDate);
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorLoadRouteByStore);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}
        
        /// <summary>
		/// Constructs and saves the Route Summary Data Set from the data 
		/// that is contained in Route and related tables for the specified store,
		/// delivery date and order number
		/// </summary>
		/// <param name="storeId">int - Store Identifier</param>
		/// <param name="date">Delivery Date</param>
		/// <param name="orderNumber">Order Number</param>
		/// <returns>RouteSummaryDataset</returns>
        /// <exception cref="MercuryException">Thrown when the any validation or 
        /// database error occurs</exception>
        /// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public RouteSummaryDataset LoadSavedRouteSummary(int storeId, 
			DateTime date, string orderNumber)
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}
            // Completed indicator 0 selects saved route summaries. The licence is checked here
            // because the shared helper does not check it.
            return LoadRouteSummary(storeId, date, orderNumber, 0);
		}

		/// <summary>
		/// Constructs and saves the Route Summary Data Set from the data 
		/// that is contained in Route and related tables for the specified store
		/// and delivery date
		/// </summary>
		/// <param name="storeId">int - Store Identifier</param>
		/// <param name="date">Delivery Date</param>
		/// <returns>RouteSummaryDataset</returns>
        /// <exception cref="MercuryException">Thrown when the any validation or 
        /// database error occurs</exception>
        /// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public RouteSummaryDataset LoadInProgressRouteSummary(int storeId, 
			DateTime date)
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

            // Completed indicator 1 selects routes in progress. An empty order number is passed
            // because this variant has no order filter.
            return LoadRouteSummary(storeId, date, string.Empty, 1);
		}

		/// <summary>
		/// Constructs and saves the Route Stop Data Set from the data 
		/// that is contained in Route and related tables for the 
		/// specified routes collection
		/// </summary>
		/// <param name="routes">Routes Collection</param>
		/// <returns>RouteStopDataset</returns>
        /// <exception cref="MercuryException">Thrown when the any validation or 
        /// database error occurs</exception>
        /// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public RouteStopDataset LoadStop (ArrayList routes)
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();

				// create a DataAccess object
				RouteDataAccess dataAccess = new RouteDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the LoadStops() method of the Route Data Access class.");
					
				// call the LoadStops method of the Route Data Access 
				// class and return the result
				return dataAccess.LoadStops (routes);
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorLoadStop);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

        /// <summary>
        /// Constructs and saves the Tax Code Data Set from the data 
        /// that is contained in Delivery Zone, Zone Type and Route and
        /// related tables
        /// </summary>
        /// <returns>DataSet</returns>
        /// <exception cref="MercuryException">Thrown when the any validation or 
        /// database error occurs</exception>
        /// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
        [WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public DataSet GetTaxCodeList()
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();

				// create a DataAccess object
				ZoneDataAccess dataAccess = new ZoneDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the GetTaxCodeList() method of the Zone Data Access class.");
					
				// call the GetTaxCodeList method of the Zone Data Access 
				// class and return the result
				return dataAccess.GetTaxCodeList ();
			}
			catch (MercuryException MercEx)
			{
				// set the generic error message that is to be returned to 
				// the user
				string errorDescription = "Error occurred while retrieving Tax Codes from database.";
				
				// log the exception
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// Constructs and saves the Driver Employee Data Set from the data 
		/// that is contained in Delivery Driver and related tables
		/// </summary>
		/// <returns>DriverEmpDataset</returns>
        /// <exception cref="MercuryException">Thrown when the any validation or 
        /// database error occurs</exception>
        /// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public DriverEmpDataset LoadDriver ()
		{
			
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();

				// create a DataAccess object
				DriverDataAccess dataAccess = new DriverDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the Load() method of the Driver Data Access class.");
					
				// call the DriverEmpLoad method of the Driver Data Access class and 
				// return the result
				return dataAccess.DriverEmpLoad ();
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorLoadDriver);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// Constructs and saves the Employee Data Set from the data 
		/// that is contained in Employee and related tables
		/// </summary>
		/// <returns>EmpDataset</returns>
        /// <exception cref="MercuryException">Thrown when the any validation or 
        /// database error occurs</exception>
        /// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public EmpDataset LoadEmp ()
		{
			
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();

				// create a DataAccess object
				DriverDataAccess dataAccess = new DriverDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the LoadEmp() method of the Driver Data Access class.");
					
				// call the LoadEmp method of the Driver Data Access class and 
				// return the result
				return dataAccess.LoadEmp ();
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorLoadDriver);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// Constructs and saves the Truck Data Set from the data 
		/// that is contained in Delivery Truck table
		/// </summary>
		/// <returns>TruckDataset</returns>
        /// <exception cref="MercuryException">Thrown when the any validation or 
        /// database error occurs</exception>
        /// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public TruckDataset LoadTruck ()
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();

				// create a DataAccess object
				TruckDataAccess dataAccess = new TruckDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the Load() method of the Truck Data Access class.");
					
				// call the Load method of the Truck Data Access class and 
				// return the result
				return dataAccess.Load ();
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorLoadTruck);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// Constructs and saves the Truck Return Data Set from the data 
		/// that is contained in Truck Return table for the specified 
		/// date, store and order number
		/// </summary>
		/// <param name="storeId">Store Id</param>
		/// <param name="date">Order Date</param>
		/// <param name="orderNumber">Order Number</param>
		/// <returns>TruckReturnDataset</returns>
        /// <exception cref="MercuryException">Thrown when the any validation or 
        /// database error occurs</exception>
        /// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public TruckReturnDataset LoadTruckReturn (int storeId, DateTime date, 
			string orderNumber)
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();

				// create a DataAccess object
				TruckDataAccess dataAccess = new TruckDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the LoadTruckReturn() method of the Truck Data Access class.");
					
				// call the LoadTruckReturn method of the Truck Data Access class 
				// and return the result
				return dataAccess.LoadTruckReturn (date,storeId,orderNumber);
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorLoadTruckReturn);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// Constructs and saves the Truck Stop Data Set from the data 
		/// that is contained in Truck Stop table for the specified route
		/// </summary>
		/// <param name="route">Route</param>
		/// <returns>TruckStopDataset</returns>
        /// <exception cref="MercuryException">Thrown when the any validation or 
        /// database error occurs</exception>
        /// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public TruckStopDataset LoadTruckStop (int route)
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();

				// create a DataAccess object
				TruckDataAccess dataAccess = new TruckDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the LoadStops() method of the Truck Data Access class.");
					
				// call the LoadStops method of the Truck Data Access class and 
				// return the result
				return dataAccess.LoadStops (route);
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorLoadTruckStop);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// Constructs and saves the Note Code Data Set from the data 
		/// that is contained in Note Codes table
		/// </summary>
		/// <returns>NoteCodeDataset</returns>
        /// <exception cref="MercuryException">Thrown when the any validation or 
        /// database error occurs</exception>
        /// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public NoteCodeDataset LoadNoteCodes()
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();

				// create a DataAccess object
				OrderDataAccess dataAccess = new OrderDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the LoadNoteCodes() method of the Order Data Access class.");
					
				// call the LoadNoteCodes method of the Order Data Access class and 
				// return the result
				return dataAccess.LoadNoteCodes ();
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorLoadNoteCode);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

        /// <summary>
        /// Returns no remote device data
        /// </summary>
        /// <returns>null</returns>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public RemoteDeviceDataset LoadRemoteDevices()
		{
            // This returns null without checking authentication or licence.
            return null;
		}

        /// <summary>
        /// Checks for the existence of a route in RouteHeader table for the given delivery date and route name
        /// </summary>
        /// <param name="deliveryDate">DateTime - Delivery Date</param>
        /// <param name="routeName">string - Route Name</param>
        /// <returns>A boolean value indicates the existence of route name in the RouteHeader table</returns>
        /// <exception cref="MercuryException">Thrown when the any validation or 
		/// database error occurs</exception>
        /// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
        [WebMethod]
        [SoapHeader("Authentication", Direction = SoapHeaderDirection.In)]
        public Boolean IsRouteExists(DateTime deliveryDate,string routeName)
        {
            CheckSoapAuthentication(this.Authentication, Context);

            if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery, LicenseModule.AdvancedDelivery))
            {
                string errorDescription = GetErrorDescription(WSDeliveryError.ErrorModuleNotLicensed);
                throw new MercurySoapException(errorDescription, Context);
            }

            try
            {
                TimingStart();

                // create a DataAccess object
                RouteDataAccess dataAccess = new RouteDataAccess();
                Log.Write(LogLevel.INFORMATION, "Delivery Web Service: Calling the IsRouteExists() method of the Route Data Access class.");

                // call the IsRouteExists method of the Route Data Access class and 
                // return the result
                return dataAccess.IsRouteExists(deliveryDate, routeName);
            }
            catch (MercuryException MercEx)
            {
                // log the exception
                string errorDescription = GetErrorDescription
                    (WSDeliveryError.ErrorIsRouteExists);
                Log.Write(LogLevel.ERROR, errorDescription, MercEx);

                // rethrow a soap exception with the resource specific error
                // to the caller
                throw new MercurySoapException(errorDescription,
                    Context, MercEx);
            }
            catch (Exception ex)
            {
                // log the exception
                string errorDescription = GetErrorDescription(WSDeliveryError.ErrorUnexpected);
                Log.Write(LogLevel.ERROR, errorDescription, ex);

                // rethrow a soap exception with the resource specific error
                // to the caller
                throw new MercurySoapException(errorDescription,
                    Context, ex);
            }
            finally
            {
                TimingStop(MethodInfo.GetCurrentMethod().Name);
            }
        }

		#endregion

		#region Save methods

        /// <summary>
        /// Imports incoming and outgoing jumps for selected zones into the 
		/// Zone Jumps and Route Jumps tables
        /// </summary>
        /// <param name="zoneDataSet">ZoneDataset</param>
        /// <param name="overwrite">overwrite flag</param>
        /// <exception cref="MercuryException">Thrown when the any validation or 
        /// database error occurs</exception>
        /// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
        [WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public void SaveZone (ref ZoneDataset zoneDataSet,bool overwrite)
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();
				// This stays null when Advantage is absent. That skips both the GetChanges copy
				// and the notification further down.
				ZoneDataset changedDs = null;
				// The changed rows are copied before Save runs, while the rows still carry their
				// Added, Deleted and Modified state. Reading them after the save would not be
				// certain to see that state. GetChanges returns null when no row matches.
				if (WebServiceUtil.IsAdvantagePresent())
				{
					//get the only added, deleted and modified rows in order to generate UDA request
					changedDs  = (ZoneDataset) zoneDataSet.GetChanges
						(DataRowState.Added|DataRowState.Deleted|DataRowState.Modified);
				}
				// create a DataAccess object
				ZoneDataAccess dataAccess = new ZoneDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the Save() method of the Zone Data Access class.");
					
				// call the Save method of the Zone Data Access class
				dataAccess.Save (zoneDataSet, overwrite);
                // The Advantage notification runs in its own try block. A failure here is logged
                // and swallowed, so a zone save that already succeeded is still reported as a
                // success to the caller.
                try
                {
                    // The notification is sent only when at least one row was added, deleted or
                    // modified.
                    if (changedDs != null)
                    {
                        // Advantage presence is checked a second time before sending.
                        if (WebServiceUtil.IsAdvantagePresent())
                        {
                            Log.Write(LogLevel.INFORMATION, "New zones have been added, sending a notification to Advantage through UDA");
                        //send a notification to Advantage through UDA
                            SendStatusToAdvantage(1);
                        }
                     }
                }
                 catch (MercuryException mE)
                 {
                    // log the exception
                    string errorDescription = GetErrorDescription (WSDeliveryError.ErrorInAddingToUDA);
                    Log.Write (LogLevel.ERROR, errorDescription, mE);
                   //swallow the exception as this call shouldn't affect the original save call.
                   // no need to throw an exception to the client.
                }       
				catch (Exception ex)
				{
					// log the exception
					string errorDescription = GetErrorDescription(WSDeliveryError.ErrorUnexpected);
					Log.Write(LogLevel.ERROR, errorDescription, ex);
					//swallow the exception as this call shouldn't affect the original save call.
				}



			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorSaveZone);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// Updates data in Delivery Route, Route Change and Route Detail tables
		/// </summary>
		/// <param name="routeDataSet">RouteDataset</param>
		/// <param name="stopDataSet">RouteStopDataset</param>
		/// <param name="overwrite">overwrite flag</param>
		/// <exception cref="MercuryException">Thrown when the any validation or 
		/// database error occurs</exception>
		/// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public void SaveRoute (ref RouteDataset routeDataSet, ref RouteStopDataset stopDataSet, 
			bool overwrite)
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();
				// get the only added and deleted rows in order to generate UDA request
				RouteStopDataset changedDs = (RouteStopDataset)stopDataSet.GetChanges
					(DataRowState.Added);
				// Added rows are taken first. Deleted rows are used only if nothing was added, and
				// Modified rows only if neither was found. The result holds rows of one state only
				// and is not used below.
				if(changedDs == null)
				{
					changedDs = (RouteStopDataset)stopDataSet.GetChanges(DataRowState.Deleted);
				}
				if(changedDs == null)
				{
					changedDs = (RouteStopDataset)stopDataSet.GetChanges(DataRowState.Modified);
				}


				// create a DataAccess object
				RouteDataAccess dataAccess = new RouteDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the Save() method of the Route Data Access class.");
					
				// call the Save method of the Route Data Access class
				dataAccess.Save (routeDataSet, stopDataSet, overwrite);
				// Changes are accepted only when neither dataset reports row errors. The ref
				// datasets then travel back to the caller with their error rows and pending state
				// intact, so the caller can see what failed.
				if(!routeDataSet.HasErrors && !stopDataSet.HasErrors)
				{
					// accept changes only if there are no errors
					routeDataSet.AcceptChanges();
					stopDataSet.AcceptChanges();
				}

                // The notification is sent whenever Advantage is present, whether or not any rows
                // changed. Its failure is logged and never reaches the caller.
                try
                {
                    if (WebServiceUtil.IsAdvantagePresent())
                    {
                        Log.Write(LogLevel.INFORMATION, "The delivery status has been changed, sending a notification to Advantage through UDA");
                        //send a notification to Advantage through UDA
                        SendSystemUpdateStatusToAdvantage(1);
                    }
                }
                catch (MercuryException mE)
                {
                    string errorDescription = GetErrorDescription(WSDeliveryError.ErrorInAddingToUDA);
                    Log.Write(LogLevel.ERROR, errorDescription, mE);
                //swallow the exception as this call shouldn't affect the original save call.
                // no need to throw an exception to the client.
                }
				catch(Exception ex)
				{
					// log the exception
					Log.Write (LogLevel.ERROR, MercuryException.GetErrorDescription
						(MercuryErrorCode.UNEXPECTED), ex);
				}
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorSaveRoute);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// Updates Delivery Route Truck Return table
		/// </summary>
		/// <param name="truckReturn">TruckReturnDataset</param>
		/// <param name="overwrite">overwrite flag</param>
		/// <exception cref="MercuryException">Thrown when the any validation or 
		/// database error occurs</exception>
		/// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public void SaveTruckReturn (ref TruckReturnDataset truckReturn, 
			bool overwrite)
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();
				// get the only modified rows in order to generate UDA request
				TruckReturnDataset changedDs = (TruckReturnDataset)truckReturn.GetChanges
					(DataRowState.Modified);

				// create a DataAccess object
				TruckDataAccess dataAccess = new TruckDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the SaveTruckReturn() method of the Truck Data Access class.");
					
				// call the SaveTruckReturn method of the Truck Data Access class
				dataAccess.SaveTruckReturn (truckReturn, overwrite);
                try
                {
                    // No Advantage notification is sent when no row was modified. GetChanges
                    // returned null in that case.
                    if (changedDs != null)
                    {
                        if (WebServiceUtil.IsAdvantagePresent())
                        {
                            Log.Write(LogLevel.INFORMATION, "The Truck Return status has been changed, sending a notification to Advantage through UDA");
                            //send a notification to Advantage through UDA
                            SendSystemUpdateStatusToAdvantage(1);
                        }
                    }
                }
                catch (MercuryException mE)
                {
                    string errorDescription = GetErrorDescription(WSDeliveryError.ErrorInAddingToUDA);
                    Log.Write(LogLevel.ERROR, errorDescription, mE);
                 // swallow the exception as this call shouldn't affect the original save call.
                    // no need to throw an exception to the client.
                }
				catch(Exception ex)
				{
					// log the exception
					Log.Write (LogLevel.ERROR, MercuryException.GetErrorDescription
						(MercuryErrorCode.UNEXPECTED), ex);
				}
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorSaveTruckReturn);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// Updates Delivery Route Truck Stop table
		/// </summary>
		/// <param name="deliveryStatus">TruckStopDataset</param>
		/// <param name="overwrite">overwrite flag</param>
		/// <exception cref="MercuryException">Thrown when the any validation or 
		/// database error occurs</exception>
		/// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public void SaveDeliveryStatus(ref TruckStopDataset deliveryStatus, 
			bool overwrite)
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();
				// get the only modified rows in order to generate UDA request
				TruckStopDataset changedDs = (TruckStopDataset)deliveryStatus.GetChanges
					(DataRowState.Modified);

				// create a DataAccess object
				OrderDataAccess dataAccess = new OrderDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the SavedDeliveryStatus() method of the Order Data Access class.");
					
				// call the SavedDeliveryStatus method of the Order Data Access class
				dataAccess.SavedDeliveryStatus (deliveryStatus, overwrite);
                // The Advantage notification and the delivery-service nudge have separate try
                // blocks, so a failure of the first does not stop the second.
                try
                {
                    if (changedDs != null)
                    {
                        if (WebServiceUtil.IsAdvantagePresent())
                    {
                        Log.Write(LogLevel.INFORMATION, "The delivery status has been changed, sending a notification to Advantage through UDA");
                        //send a notification to Advantage through UDA
                        SendSystemUpdateStatusToAdvantage(1);
                    }
                    }
                }
                catch (MercuryException mE)
                {
                    string errorDescription = GetErrorDescription(WSDeliveryError.ErrorInAddingToUDA);
                    Log.Write(LogLevel.ERROR, errorDescription, mE);
                 //swallow the exception as this call shouldn't affect the original save call.
                    // no need to throw an exception to the client.
                }
				catch (Exception ex)
				{
					// log the exception
					Log.Write (LogLevel.ERROR, MercuryException.GetErrorDescription
						(MercuryErrorCode.UNEXPECTED), ex);
				}

				// The delivery service is nudged only after the status save has returned without
				// error. Its failure is logged and swallowed.
				try
				{
					if (changedDs != null)
					{
						// notify the delivery service
						this.NudgeDeliveryService();
					}
				}
				catch (MercuryException mE)
				{
					string errorDescription = GetErrorDescription(WSDeliveryError.ErrorNudgeDelSvc);
					Log.Write(LogLevel.ERROR, errorDescription, mE);
					//swallow the exception as this call shouldn't affect the original save call.
					// no need to throw an exception to the client.
				}
				catch (Exception ex)
				{
					string errorDescription = GetErrorDescription(WSDeliveryError.ErrorUnexpected);
					Log.Write(LogLevel.ERROR, errorDescription, ex);
					//swallow the exception as this call shouldn't affect the original save call.
					// no need to throw an exception to the client.
				}
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorSaveDeliveryStatus);

				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

        /// <summary>
		/// Updates Delivery Route Failed Order table with new route number
		/// and may also update the Order and Route Detail tables. This happens 
		/// when the change flag in DeliveryIDInfo table is 1.
		/// </summary>
		/// <param name="failedOrderDataSet">FailedOrderDataset</param>
		/// <param name="overwrite">overwrite flag</param>
		/// <exception cref="MercuryException">Thrown when the any validation or 
		/// database error occurs</exception>
		/// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public void Reroute(ref FailedOrderDataset failedOrderDataSet, 
			bool overwrite)
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();
				// get the only modified rows in order to generate UDA request
				FailedOrderDataset changedDs = (FailedOrderDataset)failedOrderDataSet.GetChanges
					(DataRowState.Modified);

				// create a DataAccess object
				RouteDataAccess dataAccess = new RouteDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the Reroute() method of the Route Data Access class.");
					
				// call the Reroute method of the Route Data Access class
				dataAccess.Reroute (failedOrderDataSet,overwrite);
                try
                {
                    if (changedDs != null)
                    {
                        if (WebServiceUtil.IsAdvantagePresent())
                    {
                        Log.Write(LogLevel.INFORMATION, "The delivery status has been changed, sending a notification to Advantage through UDA");
                        //send a notification to Advantage through UDA
                        SendSystemUpdateStatusToAdvantage(1);
                    }
                    }
                }
                catch (MercuryException mE)
                {
                    string errorDescription = GetErrorDescription(WSDeliveryError.ErrorInAddingToUDA);
                    Log.Write(LogLevel.ERROR, errorDescription, mE);
                 // swallow the exception as this call shouldn't affect the original save call.
                    // no need to throw an exception to the client.
                }
				catch (Exception ex)
				{
					// log the exception
					Log.Write (LogLevel.ERROR, MercuryException.GetErrorDescription
						(MercuryErrorCode.UNEXPECTED), ex);
				}

				// Rerouted orders also nudge the delivery service, independently of whether the
				// Advantage notification succeeded.
				try
				{
					if (changedDs != null)
					{
						// notify the delivery service
						this.NudgeDeliveryService();
					}
				}
				catch (MercuryException mE)
				{
					string errorDescription = GetErrorDescription(WSDeliveryError.ErrorNudgeDelSvc);
					Log.Write(LogLevel.ERROR, errorDescription, mE);
					//swallow the exception as this call shouldn't affect the original save call.
					// no need to throw an exception to the client.
				}
				catch (Exception ex)
				{
					string errorDescription = GetErrorDescription(WSDeliveryError.ErrorUnexpected);
					Log.Write(LogLevel.ERROR, errorDescription, ex);
					//swallow the exception as this call shouldn't affect the original save call.
					// no need to throw an exception to the client.
				}
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorReroute);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}
		#endregion

		#region Notification methods

		/// <summary>
		/// Kept for compatibility; sends nothing
		/// </summary>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public void SendNewZoneNotification()
		{
		}

		/// <summary>
		/// Kept for compatibility; sends nothing
		/// </summary>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public void SendNewRouteNotification()
		{
		}

		/// <summary>
		/// Notifies the delivery service
		/// </summary>
		/// <returns>true if the delivery service was notified</returns>
		/// <exception cref="MercuryException">Thrown when the any validation or 
		/// database error occurs</exception>
		/// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public bool NotifyDelivery()
		{
			CheckSoapAuthentication(this.Authentication, Context);

			// This method is gated by the FaxAndEmail licence module, unlike the delivery methods,
			// which need StandardDelivery or AdvancedDelivery.
			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.FaxAndEmail))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();
				// This passes through the nudge result, which is always true when no exception is
				// thrown.
				return this.NudgeDeliveryService();
			}
			catch (MercuryException MercEx)
			{
				// A MercuryException is logged with its own message and rethrown unchanged, not
				// translated into a resource-specific SOAP error.
				Log.Write (LogLevel.ERROR,MercEx.Message, MercEx);
				throw (MercEx);
			}
			catch(Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);

				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

		#endregion

		/// <summary>
		/// Checks for the availabily of Advantage
		/// </summary>
		/// <returns>True or throws an error</returns>
		/// <exception cref="MercuryException">Thrown when the any validation or 
		/// database error occurs</exception>
		/// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public bool IsAdvantagePresent()
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,
				LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();
				return WebServiceUtil.IsAdvantagePresent();
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorAdvantagePresent);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// Checks whether the Auto Address Verification is enabled or disabled
		/// </summary>
		/// <returns>True if enabled or False if disabled</returns>
		/// <exception cref="MercuryException">Thrown when the any validation or 
		/// database error occurs</exception>
		/// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public bool DoAutoAddressVerification()
		{
			CheckSoapAuthentication(this.Authentication, Context);

			// No delivery licence check happens before this block. An unlicensed installation gets
			// false rather than a SOAP fault.
			try
			{
				TimingStart();
				// Check whether Address Verification is licensed
				if(!WebServiceUtil.IsModuleLicensed (Context, LicenseModule.AddressVerification,
					LicenseModule.AdvancedDelivery))
				{
					return false;
				}

				// Get the auto address verification setting
				ConfigAddressVerification config = new ConfigAddressVerification();
				return config.AutoAddressVerification;
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorDoAutoAddressVerification);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// Checks whether the GPS Device is licensed or not.
		/// </summary>
		/// <returns>True if enabled or False if disabled</returns>
		/// <exception cref="MercuryException">Thrown when the any validation or 
		/// database error occurs</exception>
		/// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public bool IsGPSDeviceLicensed()
		{
			CheckSoapAuthentication(this.Authentication, Context);

			try
			{
				TimingStart();

				// Check whether GPS Device is licensed
				if(!WebServiceUtil.IsModuleLicensed (Context, LicenseModule.GPSDevice))
				{
					return false;
				}

				return true;
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorGPSLicensed);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}
		/// <summary>
		/// returns the set of routes which are marked as complete
		/// </summary>
		/// <returns>	
		/// <para>Declaration: RouteCompletedDataSet RouteCompletedLoad();</para>
		/// </returns>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public RouteCompletedDataSet RouteCompletedLoad()
		{
			CheckSoapAuthentication(this.Authentication, Context);

			try
			{
				TimingStart();
				// Unlike the other methods, this licence check sits inside the try block. The
				// exception it throws passes through the catch handlers below, which let it
				// reach the caller unchanged.
				if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.GPSDevice))
				{
					string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
					throw new MercurySoapException(errorDescription, Context);
				}
				// create a DataAccess object
				RouteDataAccess dataAccess = new RouteDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the RouteCompletedLoad() method of the Route Data Access class.");
					
				// call the RouteCompletedLoad method of the Route Data Access class and 
				// return the result
				return dataAccess.RouteCompletedLoad ();
			}
			catch (MercurySoapException)
			{
				throw;
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorRouteCompletedLoad);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);

				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// Loads the GPS data for the set of routes.
		/// </summary>
		/// <param name="routes">ArrayList - A collection of zone numbers</param>
		/// <returns>GPSDataset</returns>
		/// <exception cref="MercuryException">Thrown when the any validation or 
		/// database error occurs</exception>
		/// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public GPSDataset LoadGPSData (ArrayList routes)
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();

				// create a DataAccess object
				RouteDataAccess dataAccess = new RouteDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the LoadGPS() method of the Route Data Access class.");
					
				// call the LoadGPS method of the Route Data Access class and 
				// return the result
                return dataAccess.LoadGPS(routes);
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorLoadGPS);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}


		/// <summary>
		/// Modifies route and ticket data for the selected route based on the value of modifyData
		/// </summary>
		/// <param name="routeID">int - Identifies the selected route</param>
		/// <param name="modifyData">bool - if true, it means route is not complete 
		/// than it modifies route and ticket data</param>
		/// <returns>true if data is modified</returns>
		/// <exception cref="MercuryException">Thrown when the any validation or 
		/// database error occurs</exception>
		/// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public bool ModifyRouteAndTicketStatus(int routeID,bool modifyData)
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();

				// create a DataAccess object
				RouteDataAccess dataAccess = new RouteDataAccess ();
			    // The log text names LoadGPS, but the call below is ModifyRouteAndTicketStatus.
			    Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the LoadGPS() method of the Route Data Access class.");
					
				// call the ModifyRouteAndTicketStatus method of the Route Data Access class and 
				// return the result
				return dataAccess.ModifyRouteAndTicketStatus(routeID,modifyData);
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = "Delivery Web Service:ModifyRouteAndTicketStatus:Error modifying route and ticket status.";
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// Constructs and saves the Order Data Set from the data that is contained in 
		/// Order and Product tables
		/// </summary>
		/// <param name="orders">Order Data Set</param>
		/// <param name="overwrite">overwrite flag</param>
		/// <returns>OrderDataset</returns>
		/// <exception cref="MercuryException">Thrown when the any validation or 
		/// database error occurs</exception>
		/// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public OrderDataset UpdateOrderData (ref OrderDataset orders, bool overwrite)
		{
			CheckSoapAuthentication(this.Authentication, Context);

			if (!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.StandardDelivery,
				LicenseModule.AdvancedDelivery))
			{
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorModuleNotLicensed);
				throw new MercurySoapException(errorDescription, Context);
			}

			try
			{
				TimingStart();
				
				// get the only modified rows in order to generate UDA request
				OrderDataset changedDs  = (OrderDataset) orders.GetChanges(DataRowState.Modified);

				// create a DataAccess object
				OrderDataAccess dataAccess = new OrderDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the UpdateOrderDetails() method of the Order Data Access class.");
					
				// call the Update method of the Order Data Access class
				dataAccess.UpdateOrderData (orders, overwrite);
                try
                {
                    if (changedDs != null)
                    {
                        if (WebServiceUtil.IsAdvantagePresent())
                    {
                        Log.Write(LogLevel.INFORMATION, "The delivery status has been changed, sending a notification to Advantage through UDA");
                            //send a notification to Advantage through UDA
                            SendSystemUpdateStatusToAdvantage(1);
                    }
                }
                }
                catch (MercuryException mE)
                {
                    string errorDescription = GetErrorDescription(WSDeliveryError.ErrorInAddingToUDA);
                    Log.Write(LogLevel.ERROR, errorDescription, mE);
                    //swallow the exception as this call shouldn't affect the original save call.
                    // no need to throw an exception to the client.
                }
				catch (Exception ex)
				{
					// log the exception
					Log.Write (LogLevel.ERROR, MercuryException.GetErrorDescription
						(MercuryErrorCode.UNEXPECTED), ex);
				}

				// The same ref dataset is also returned, so callers that ignore the ref parameter
				// still get the updated data.
				return orders;
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorUpdateOrder);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

		#endregion

		#region Utility methods

		/// <summary>
		/// Constructs and saves the Route Summary Data Set from the data 
		/// that is contained in Route and related tables for the specified store
		/// delivery date and order number
		/// </summary>
		/// <param name="storeId">int - Store Identifier</param>
		/// <param name="date">Delivery Date</param>
		/// <param name="orderNumber">Order Number</param>
		/// <param name="completedInd">Completed indicator</param>
		/// <returns>RouteSummaryDataset</returns>
        /// <exception cref="MercuryException">Thrown when the any validation or 
        /// database error occurs</exception>
        /// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		private RouteSummaryDataset LoadRouteSummary(int storeId, 
			DateTime date, string orderNumber, int completedInd)
		{
			// This helper is called only after the public method has checked authentication and
			// licence. Its timing entry is recorded under "LoadRouteSummary", not under the
			// calling web method's name.
			try
			{
				TimingStart();

				// create a DataAccess object
				RouteDataAccess dataAccess = new RouteDataAccess ();
                Log.Write (LogLevel.INFORMATION,"Delivery Web Service: Calling the LoadRouteSummary() method of the Route Data Access class.");
					
				// call the LoadRouteSummary method of the Route Data Access 
				// class and return the result
				return dataAccess.LoadRouteSummary (date,storeId,orderNumber,
					completedInd);
			}
			catch (MercuryException MercEx)
			{
				// log the exception
				string errorDescription = GetErrorDescription 
					(WSDeliveryError.ErrorLoadRouteSummary);
				Log.Write (LogLevel.ERROR, errorDescription, MercEx);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch (Exception ex)
			{
				// log the exception
				string errorDescription = GetErrorDescription (WSDeliveryError.ErrorUnexpected);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
				
				// rethrow a soap exception with the resource specific error
				// to the caller
				throw new MercurySoapException(errorDescription, 
					Context, ex);
			}
			finally
			{
				TimingStop(MethodInfo.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// get the error description from the resource file
		/// </summary>
		/// <param name="errorCode">error code to be matched with the .resx file</param>
		/// <returns>error description for the passed error code</returns>
		private string GetErrorDescription (WSDeliveryError errorCode)
		{
			string resourceKey = "";
			string errorDescription = "";
			
			// The resource base name is built from this class's namespace plus ".CommonStrings".
			// Moving the class to another namespace changes the lookup, and every description then
			// comes back empty or as the unexpected-error text.
			ResourceManager resourceManager = new ResourceManager
				(this.GetType ().Namespace + ".CommonStrings", Assembly.GetExecutingAssembly ());
			
			try
			{
				//Get the corresponding error description
				if (Enum.IsDefined (typeof (WSDeliveryError), errorCode))
				{
					// The key is "IDLS_" followed by the enum member's name. For example,
					// ErrorLoadZone gives "IDLS_ErrorLoadZone". Renaming a member therefore breaks
					// its resource lookup even though the integer value stays the same.
					resourceKey = "IDLS_" + Enum.GetName (typeof (WSDeliveryError), 
						errorCode).ToString ();
					// ResourceManager.GetString returns null when the key is missing from the
					// resources, so the caller may receive a null description.
					errorDescription = resourceManager.GetString (resourceKey);
				}
				else
				{
					errorDescription = "Resource not found.";
					Log.Write (LogLevel.ERROR, errorDescription);
				}
			}
			catch(Exception ex)
			{
				errorDescription = MercuryException.GetErrorDescription (MercuryErrorCode.UNEXPECTED);
				Log.Write (LogLevel.ERROR, errorDescription, ex);
			}

			return errorDescription;
		}

		/// <summary>
		/// Notifies the delivery service
		/// </summary>
		/// <returns>true if the delivery service was notified</returns>
		private bool NudgeDeliveryService()
		{
			try
			{
				// Get the app config values
				GeneralSystemConfiguration gSysConfig = new GeneralSystemConfiguration();

				string url = "tcp://localhost:" + gSysConfig.DeliveryServiceNudgePort + "/"
					+ gSysConfig.DeliveryServiceNudgeObjectURI;
				Log.Write (LogLevel.DEBUG, "Getting remote object IDPNudge at URL: " + url);
				// Activator.GetObject only builds a proxy and does not contact the service. A
				// missing or stopped service first shows up as an exception from Nudge() on the
				// next line.
				IDPNudge idPNudge = (IDPNudge)Activator.GetObject(typeof(IDPNudge), 
					url);
				idPNudge.Nudge();
				// True is returned only after Nudge() completes. Every failure is rethrown as a
				// SOAP exception, so this method never returns false.
				return true;
			}
			catch (MercuryException MercEx)
			{
				string errorDescription = GetErrorDescription(WSDeliveryError.ErrorNudgeDelSvc);
				Log.Write(LogLevel.ERROR, errorDescription, MercEx);
				// The error is wrapped as a SOAP exception here. Callers inside save methods catch
				// and log it so that a failed nudge does not undo or fail the save.
				throw new MercurySoapException(errorDescription, 
					Context, MercEx);
			}
			catch(Exception ex)
			{
				string errorDescription = GetErrorDescription(WSDeliveryError.ErrorUnexpected);
				Log.Write(LogLevel.ERROR, errorDescription, ex);
				throw new MercurySoapException(errorDescription, Context, ex);
			}
		}

		/// <summary>
		/// Sends a notification to Advantage via UDA
		/// </summary>
		/// <param name="refID"> Common table's reference id</param>
		/// <exception cref="MercuryException">Thrown when the any validation or 
		/// database error occurs</exception>
		/// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		private void SendStatusToAdvantage(int refID)
		{
			try
			{
                Log.Write(LogLevel.INFORMATION, "Sending notification to Advantage through UDA");
				// Each notification builds a new UDA client with fixed system credentials. The
				// false argument and the reference id are passed unchanged to AddToQueue.
				UDA objUDA = this.SetUpService();
				// A false result from AddToQueue is only logged at information level and does not
				// throw. Callers therefore cannot tell that the queue refused the notification.
				if(objUDA.AddToQueue(UDATransferType.DELIVERYSTATUS, refID, false) == true)
				{
					Log.Write(LogLevel.INFORMATION, "Status sent to Advantage");
				}
				else
				{
					Log.Write(LogLevel.INFORMATION, "Error in sending status to Advantage");
				}
			}
			catch (MercuryException MercEx)
			{
				string errorDescription = GetErrorDescription(
					WSDeliveryError.ErrorInAddingToUDA);
				Log.Write(LogLevel.ERROR, errorDescription, MercEx);
				
				// The exception is rethrown as a MercuryException so that callers'
				// MercuryException handlers log it as an ErrorInAddingToUDA failure.
				throw new MercuryException(errorDescription, MercEx);
				
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.ERROR, 
					MercuryException.GetErrorDescription(
					MercuryErrorCode.UNEXPECTED), ex);
				
				throw new MercuryException(MercuryErrorCode.UNEXPECTED, ex);
			}
		}

		/// <summary>
		/// Sends a notification to Advantage via UDA
		/// </summary>
		/// <param name="refID"> Common table's reference id</param>
		/// <exception cref="MercuryException">Thrown when the any validation or 
		/// database error occurs</exception>
		/// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		private void SendSystemUpdateStatusToAdvantage(int refID)
		{
			try
			{
				Log.Write(LogLevel.INFORMATION, "Sending delivery status change notification to Advantage through UDA");
				UDA objUDA = this.SetUpService();
				// This uses the SYSTEMUPDATE transfer type. SendStatusToAdvantage uses
				// DELIVERYSTATUS, and SaveZone is its only caller.
				if(objUDA.AddToQueue(UDATransferType.SYSTEMUPDATE, refID, false) == true)
				{
					Log.Write(LogLevel.INFORMATION, "Status sent to Advantage");
				}
				else
				{
					Log.Write(LogLevel.INFORMATION, "Error in sending status to Advantage");
				}
			}
			catch (MercuryException MercEx)
			{
				string errorDescription = GetErrorDescription(
					WSDeliveryError.ErrorInAddingToUDA);
				Log.Write(LogLevel.ERROR, errorDescription, MercEx);
				
				throw new MercuryException(errorDescription, MercEx);
				
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.ERROR, 
					MercuryException.GetErrorDescription(
					MercuryErrorCode.UNEXPECTED), ex);
				
				throw new MercuryException(MercuryErrorCode.UNEXPECTED, ex);
			}
		}

		/// <summary>
		/// Sets up a UDA web Service
		/// </summary>
		/// <returns>A populated UDA web Service object</returns>
		/// <exception cref="MercuryException">Thrown when the any validation or 
		/// database error occurs</exception>
		/// <exception cref="Exception">Thrown when any unexpected error occurs</exception>
		private UDA SetUpService()
		{
			try
			{
                Log.Write(LogLevel.INFORMATION, "Setting up the UDA Service");
				// The configuration object is created but not read in this method.
				GeneralSystemConfiguration gSysConfig = new GeneralSystemConfiguration();
				UDA objUDA = new UDA();

				Authentication objAuthentication = new Authentication();
				objAuthentication.Username = "SQUID_SYSTEM";
				objAuthentication.Password = "<UDA_WEBSERVICE_PASSWORD>";
				objUDA.Authentication = objAuthentication;

				return objUDA;
			}
			catch (MercuryException MercEx)
			{
				string errorDescription = GetErrorDescription(
					WSDeliveryError.ErrorSetUpUDAWebService);
				Log.Write(LogLevel.ERROR, errorDescription, MercEx);
				
				throw new MercuryException(errorDescription, MercEx);
				
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.ERROR, 
					MercuryException.GetErrorDescription(
					MercuryErrorCode.UNEXPECTED), ex);
				
				throw new MercuryException(MercuryErrorCode.UNEXPECTED, ex);
			}
		}
		#endregion
	}
}
