using System;
using System.ComponentModel;
using System.Web;
using System.Xml.Serialization;
using System.Web.Services;
using System.Web.Services.Protocols;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Components.UDA;
using CALBETEC.Mercury.Components.Funeral;


namespace CALBETEC.Mercury.WebServices
{
	/// <summary>
	/// Web service for adding, deleting and searching funerals.
	/// </summary>
	[WebService(Namespace="http://florist.example/webservices/", 
	Description="CALBETEC Mercury Funeral Web Service")]
	public class FuneralService : WebServiceBase
	{
		/// <summary>
		/// One instance serves all funeral calls made on this service object; it is created once in
		/// the constructor.
		/// </summary>
		private FuneralDataAccess _funeralDataAccess;

		#region Component Designer generated code
		
		//Required by the Web Services Designer 
		private IContainer components = null;
				
		public FuneralService()
		{
			//CODEGEN: This call is required by the ASP.NET Web Services Designer
			InitializeComponent();
			// Created after InitializeComponent so every web method can use it without a null
			// check.
			_funeralDataAccess = new FuneralDataAccess();
		}
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components stays null unless the designer adds something, so the null check keeps
			// Dispose from throwing.
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);		
		}
		#endregion

		#region Methods
		///////////////////////////////////////////////////////////////////////////
		//    Method Name - Initialize
		//    Parameters  - None
		//    Description - Returns 1 for testing.
		///////////////////////////////////////////////////////////////////////////
		[WebMethod]
		public int Initialize()
		{
			// Takes no authentication header and touches no data, so a client can call it to test
			// that the service answers at all.
			return 1;
		}

		///////////////////////////////////////////////////////////////////////////
		//    Method Name -		GetFuneralDetails
		//    Parameters  -		int funeralID
		//    Description -		Gets All FuneralLogDataset rows(Description of Table) assoicated 
		//                      with the FuneralID.
		///////////////////////////////////////////////////////////////////////////
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public FuneralLogDataset GetFuneralDetails(int funeralID)
		{
			FuneralLogDataset funeralData = null;

			// Any failure, including a rejected authentication, is logged and swallowed, so the
			// caller gets null rather than a SOAP fault.
			try
			{
				// Authentication is checked inside the try, so a failed check ends up as a null
				// result like any other error.
				CheckSoapAuthentication(Authentication, Context);

				funeralData = _funeralDataAccess.GetFuneralDetails(funeralID);
			}
			catch (Exception exception)
			{
				Log.Write(LogLevel.ERROR, "Exception in GetFuneralDetails web method", exception);
			}

			// Null here means either an error or no data; the caller cannot tell them apart.
			return funeralData;
		}

		///////////////////////////////////////////////////////////////////////////
		//    Method Name		-	GetFunerals
		//    Parameters		-	string,string,string,string,DateTime?
		//                          Any of the five param values (recipient_name, 
		//                          facility_name, city, sateProv,start_date) can be 
		//                          null or empty.
		//    Description		-	GetFunerals based on the SearchConditions. Provides all 
		//                          rows of tables specified in the Dataset FuneralLog.
		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// This method will bring all FuneralLogDataset rows with respect to the given conditions.
		/// All param can be passed as null
		/// </summary>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public FuneralLogDataset GetFunerals(string recipientName, string facilityName, string city, string stateProv, DateTime? startDate)
		{
			Log.Write(LogLevel.DEBUG, "Start GetFunerals.");

			FuneralLogDataset funeralData		= null;

			// As in GetFuneralDetails, errors are logged and null is returned instead of a fault.
			try
			{
				CheckSoapAuthentication(Authentication, Context);

				// All five filters are passed on unchanged, null or empty included; how they
				// narrow the search is up to the data access layer.
				funeralData = 	_funeralDataAccess.GetFunerals(recipientName,facilityName,city,stateProv, startDate);
			}
			catch (Exception exception)
			{
				Log.Write(LogLevel.ERROR, "Exception in GetFunerals web method", exception);
			}

			// Logged whether or not the search failed, so each Start entry in the debug log has a
			// matching End.
			Log.Write(LogLevel.DEBUG, "End GetFunerals.");
 
			return funeralData;
		}

		///////////////////////////////////////////////////////////////////////////
		//    Method Name		-	FuneralDelete
		//    Parameters		-	int funeralID
		//    Description		-	Deletes all rows by the FuneralID.
		///////////////////////////////////////////////////////////////////////////
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public bool FuneralDelete(int funeralID)
		{
			// Stays false when authentication or the delete throws, so false covers both "not
			// deleted" and "error".
			Boolean success = false;

			try
			{
				CheckSoapAuthentication(Authentication, Context);

				success = _funeralDataAccess.FuneralDelete(funeralID);
			}
			catch (Exception exception)
			{
				Log.Write(LogLevel.ERROR, "Exception in FuneralDelete web method", exception);
			}

			return success;
		}


		///////////////////////////////////////////////////////////////////////////
		//    Method Name		-	FuneralAdd
		//    Parameters		-	FuneralLogDataset funerals
		//    Description		-	Adds a Dataset completed in the UI.
		///////////////////////////////////////////////////////////////////////////
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public bool FuneralAdd(FuneralLogDataset funerals)
		{
			Log.Write(LogLevel.DEBUG, "Start FuneralAdd Web Service.");

			// False is returned for an error as well as for a rejected add.
			Boolean success = false;

			try
			{
				CheckSoapAuthentication(Authentication, Context);
				
				// The dataset is passed on as the client sent it; this method does no checks of
				// its own.
				success = _funeralDataAccess.FuneralAdd(funerals);
			}
			catch (Exception exception)
			{
				Log.Write(LogLevel.ERROR, "Exception in FuneralAdd web method", exception);
			}

			Log.Write(LogLevel.DEBUG, "End FuneralAdd Web Service.");

			return success;
		}

		#endregion Methods
	


	}
}
