using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Data;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Runtime.InteropServices;
using System.ComponentModel;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Components.Delivery;

namespace CALBETEC.Mercury.WebServices
{
	[WebService(Description="Mercury 5.1 - Delivery Processing - Address Verification Web Service",Namespace="http://webservices.example/")]
	public class AddressVerificationService : CALBETEC.Mercury.WebServices.WebServiceBase
	{
		#region Constants

		//Common constants for the Geostan and SpatialPlus Dlls
		private const int MAXIMUM_ERROR_STRING_SIZE             = 1024;

		//Constants for the Geostan Methods
		private const int MAXIMUM_ADDRESSES     				= 30;
		private const int MAXIMUM_POSTAL_CODES					= 100;
      private const int MAXIMUM_CITY_STATE                    = 100;
      private const int SIZE_OF_POSTAL_CODE                   = 12;
      private const int SIZE_OF_STATE_AND_CITY_NAME           = 50;
		#endregion

		#region Private Variables
		//Variables
		private DPAddressVerificationWebserviceBase webserviceBase;
		private System.Collections.ArrayList        MIFMIDFileNames;
      private ConfigAddressVerification           _addressConfig;
		private string _tempMIFPath;
		private System.ComponentModel.IContainer components;
		#endregion

      /// <summary>
      /// VERIFY ADDRESS Web Service
      /// </summary>
		public AddressVerificationService()
		{
			//This call is required by the Web Services Designer.
			string libInitialized = (string)Context.Cache["LibInitialized"];
			bool libInit = false;
			bool libSetup = false;
			//initialize the component
			InitializeComponent();

			// Libraries are checked again on each construction only while the cache flag is absent
			// or different. After the flag is set, VerifySetup is not called.
			if (libInitialized != "LibInitialized")
			{
				//Write an error into the log file.
				Log.Write(LogLevel.INFO, "Delivery Address Verification Web Service: Libraries NOT Initialized.");
				//Set a flag indicating that the Libraries are not initialized.
				libInit = false;
			}
			else
			{
				//Call the VerifySetup method of the GEOSTAN DLL.
				libSetup = Geostan.VerifySetup();
				if(libSetup)
				{
					//write into the log file
					Log.Write(LogLevel.DEBUG, "Delivery Address Verification Web Service: GeoStan Initialized.");
					libInit = true;
				}
				else
				{
					//write into the log file
					Log.Write(LogLevel.INFO, "Delivery Address Verification Web Service: GeoStan NOT Initialized.");
				}
				//Check if the Geostan library is initialized.
				if (libInit)
				{
					//Call the VerifySetup method of the SpatialPlus DLL.
					libSetup = SpatialPlus.VerifySetup();
					if (libSetup)
					{
						//Log
						Log.Write(LogLevel.DEBUG, "Delivery Address Verification Web Service: Spatial+ Initialized.");
						//Set a flag
						libInit = true;
					}
					else
					{
						//Log
						Log.Write(LogLevel.INFO, "Delivery Address Verification Web Service: Spatial+ NOT Initialized.");						
						//Set a flag
						libInit = false;
					}
				}
			}
			//If either of the above libraries are not initialized then
			//call InitializeLibraries() to do so.
			if(!libInit)
			{
               Log.Write(LogLevel.DEBUG, "Delivery Address Verification Web Service: Calling the InitializeLibraries() private method.");
               // Create a chunk of code that is synchronized.  This way we won't have multiple threads attempting
               // to initialize the libraries at the same time.
               bool booInitiallyOwned = true;
               bool booMultipleThreadsNotRunningInitialization = false;

               System.Threading.Mutex objMutex = new System.Threading.Mutex(booInitiallyOwned , "AddressVerification" , out booMultipleThreadsNotRunningInitialization);

               try
               {
                  if( booInitiallyOwned == false || booMultipleThreadsNotRunningInitialization == false )
                  {
                     Log.Write(LogLevel.DEBUG, "Waiting on the Geostan and SpatialPlus libraries initialization from a different thread");
                     // The named mutex lets one thread in the process initialize while the others
                     // wait.
                     objMutex.WaitOne();
                  }

                  // If the library was initialized from another call of this method
                  // on different operation in different thread
                  string lobjCachedValue = (string)Context.Cache["LibInitialized"];
                  // The cache is read again after the wait, because another thread may have
                  // finished initialization in the meantime.
                  if( lobjCachedValue != null && lobjCachedValue.Equals("LibInitialized") )
                  {
                     Log.Write(LogLevel.DEBUG, "The Geostan and SpatialPlus libraries already initialized by a diffret thread");
                     return;
               }

                  InitializeLibraries();
                  // The flag is NotRemovable with no expiry, so initialization runs once per
                  // application domain unless the cache entry is lost.
                  Context.Cache.Insert("LibInitialized" ,  "LibInitialized" , null , System.Web.Caching.Cache.NoAbsoluteExpiration , System.Web.Caching.Cache.NoSlidingExpiration , System.Web.Caching.CacheItemPriority.NotRemovable , null );
               }
               finally
               {
                  // The mutex is released on every exit, including the early return and any
                  // exception from InitializeLibraries.
                  objMutex.ReleaseMutex();
               }
			}
		}

		#region Component Designer generated code
		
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
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		#endregion

		
		#region Web Methods exposed by the service

		/// <summary>
		/// This method must be called to verify whether the input Postal Code is a valid Postal Code.
		/// The Verification Checks are:
		///		1.  The Libraries must be licensed.
		///		2.  The Libaries must be Initialized.
		///		2.	If the Country is not Default Country then blank, zero length string will be
		///			returned in the PostalCodeList() array.
		///		3.	If Country is USA and Postal Code is Blank then blank, zero length string will be
		///			returned in the PostalCodeList() array.
		///		4.	Check if the Postal Code is valid for the input Country.
		///	</summary>
		/// <param name="PostalCode">Postal Code to be Validated</param>
		/// <param name="Country">Country to be Validated</param>
		/// <returns>Array of valid Postal Codes</returns>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public ArrayList VerifyPostalCode(string postalCode, string country)
		{
			CheckSoapAuthentication(Authentication, Context);

			//Check for License
			if (!WebServiceUtil.IsModuleLicensed( this.Context, LicenseModule.AddressVerification, LicenseModule.AdvancedDelivery ) )
			{
				throw new MercurySoapException(Resources.GetString("IDLS_ErrorModuleNotLicensed"), Context);
			}
			try
			{
				TimingStart();
				this.webserviceBase	    = new DPAddressVerificationWebserviceBase();				
				bool isInvalidPostalCode = false;
				const string DEFAULT_COUNTRY    = "USA";

				//Set the country to the default country
				//The caller of the web service is NOT permitted 
				//to set the Country. Hence, hard code the Country to US.
				country			= DEFAULT_COUNTRY;

				//Set the Input Postal Code value passed from the below method.
				//It is a Trimmed version of the Upper Cased Input Postal Code.
				postalCode		= postalCode.ToUpper().Trim();

				//Fetch only the first 5 characters of the input Postal Code.
				if (postalCode.Length > 5)
				{
					postalCode = postalCode.Substring(0, 5);
				}
            else if (postalCode.Length == 4)
            {
               // Loop was hanging, so just truncate to 3 char of the postalcode.Shouldn't be too performance expensive.
               postalCode = postalCode.Substring(0, 3);
            }

				//Check if the input country is USA and 
				//input Postal Code is not Blank.
				if (country == DEFAULT_COUNTRY && postalCode != string.Empty)
				{
					#region Validate the input Postal Code
					bool isPostalCodeRejected = false;
					//Encahse IF statements logically for Data Validation

					//1.  Check if the input Postal Code contains
					//any alpha chars.
					//2.	Check if the input Postal Code is > 0
					//3.	If either of the above conditions are TRUE
					//then the input Postal Code is NOT a valid
					//Postal Code.
					for (int index = 0; index < postalCode.Length ; index++)
					{
						// Any character outside 0 to 9, including '-' or a space, rejects the
						// code.
						if ((postalCode[index] > '9') || (postalCode[index] < '0'))
						{
							isInvalidPostalCode = true;
							break;
						}
					}

					if (isInvalidPostalCode)      //Postal Code contains alpha chars.
					{
						isPostalCodeRejected = true;
					}
					else if (System.Convert.ToInt32(postalCode) <= 0)  //Input Postal Code is less than or equal to zero. This is not valid.
					{
						isPostalCodeRejected = true;
					}
					//Check if the input Postal Code is invalid
					if (isPostalCodeRejected)
					{
						//Set the error message.
						string errorStr = this.webserviceBase.GetErrorDescription(DPAddressVerificationWebserviceError.ErrorInvalidPostalCode);
						//Write the same to the log file.
						Log.Write(LogLevel.ERROR, errorStr);
						//Assign a new zero length string array.
						//Do not throw an Exception.
						return new ArrayList(0);
					}
					#endregion
				}//end if country and Postal Code

			
				//Create a New ArrayList.
				ArrayList postalCodeList	 = new ArrayList();

				//Create array of PostalCodeList Structures to hold the results.
				PostalCodeList[] pstcdList  = new PostalCodeList[MAXIMUM_POSTAL_CODES];

				//Initialize each structure
				for (int intIndex = 0; intIndex < MAXIMUM_POSTAL_CODES; intIndex++)
					pstcdList[intIndex].PostalCode = new string(' ', SIZE_OF_POSTAL_CODE);

				int numberOfRecords = 0;

				//VERIFY POSTAL CODE
				//Call the VerifyPostalCode method of the Geostan DLL.
				Log.Write(LogLevel.DEBUG, "Delivery Address Verification Web Service: Calling the VerifyPostalCode() method of the Geostan.");
				bool verifyResult = Geostan.VerifyPostalCode(postalCode, country, pstcdList, ref numberOfRecords);

				string tempPostalCode = new string(' ', SIZE_OF_POSTAL_CODE);
				if (verifyResult)
				{
					//Check to see if we have anything to process in
					//the results array.  Since it is a fixed size array
					//we cannot tell if it is emty by seeing if it is
					//null however we can tell as the array structure
					//has been initialized to space.
					
					//Check if the number of records returned is greater than zero.
					if (numberOfRecords > 0)
					{
						//Add the First Structure of the Array to the ArrayList.
						postalCodeList.Add(pstcdList[0].PostalCode.Trim());

						//Loop thru the array for values and add each one to the ArrayList
						//as long as it is different than the previous array entry.
						for (int index=1; index < numberOfRecords; ++index)
						{
							tempPostalCode = pstcdList[index].PostalCode;
							if (!tempPostalCode.Equals(pstcdList[index-1].PostalCode))
							{
								postalCodeList.Add(tempPostalCode.Trim());
							}
						} //end for
					}
					//Assigning the object variable to a new object variable instance.
					return postalCodeList;
				}
				else //Error
				{	
					//declare a variable to hold the error string
					char[] errorString = new char[MAXIMUM_ERROR_STRING_SIZE];

					//define a variable to hold the legth of the array
					int errorStringLength = MAXIMUM_ERROR_STRING_SIZE;

					//Call GetErrorString method of the geostan DLL
					verifyResult = Geostan.GetErrorString(errorString, errorStringLength);

					//create a new string using the Error String array.
					string errorDescription = new string(errorString);

					//Write into the Log File.
					Log.Write(LogLevel.ERROR, errorDescription.Trim('\0'));

					//Throw a Soap Exception with the Error Description to the clinet application.
					throw new MercurySoapException(errorDescription.Trim('\0'), Context);
				}	
			}
			catch (SoapException soapException)
			{
				throw new MercurySoapException(soapException.Message, Context, soapException);
			}
			catch (MercuryException mercuryException)
			{

				//Set the error message.
				string webServiceErrorMessage = this.webserviceBase.GetErrorDescription(DPAddressVerificationWebserviceError.ErrorVerifyPostalCode);

				//Write the same to the log file.
				Log.Write(LogLevel.ERROR, webServiceErrorMessage, mercuryException);

				throw new MercurySoapException(webServiceErrorMessage, Context,mercuryException);
			}
			catch(Exception exception)
			{            
				//Set the error message.
				string errorMessage = webserviceBase.GetErrorDescription(DPAddressVerificationWebserviceError.ErrorUnexpected);

				//Write the same to the log file.
				Log.Write(LogLevel.ERROR, errorMessage, exception);

				//Throw the Soap Exception.
				throw new MercurySoapException(errorMessage, Context,exception);
			}
			finally
			{
				TimingStop("VerifyPostalCode");
			}
		}
		
		/// <summary>
		/// This method accepts address as input parameter, validates it and returns the valid address.
		/// This method should be called to validate and assign zone ONLY if the zone has to be assigned.
		/// This method uses the GeoStan library and the SpatialPlus library.
		/// </summary>
		/// <param name="FirmName">The FirmName to be validated</param>
		/// <param name="AddressLine1">The Address to be validated</param>
		/// <param name="AddressLine2">The Address to be validated</param>
		/// <param name="City">The City to be validated</param>
		/// <param name="State">The State to be validated</param>
		/// <param name="PostalCode">The PostalCode to be validated</param>
		/// <param name="Country">The Country to be validated</param>
		/// <param name="ZoneAssignmentOnly">If true then validation has to be done om address or else only zone has to be assigned</param>
		/// <param name="UpgradeToMostProbableMatch">If true then the address along with the potential matches will be returned or else only the address will be returned</param>
		/// <returns>A struct containing the valid address and the assigned zone</returns>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public AddressZoneAssignmentResult ValidateAddressAndAssignZone(string firmName, string addressLine1, string addressLine2, string  city, string state, string postalCode, string country, bool zoneAssignmentOnly, bool upgradeToMostProbableMatch)
		{
			CheckSoapAuthentication(Authentication, Context);

			//Check for License
			if (!WebServiceUtil.IsModuleLicensed( this.Context, LicenseModule.AddressVerification, LicenseModule.AdvancedDelivery ) )
			{
				throw new MercurySoapException(Resources.GetString("IDLS_ErrorModuleNotLicensed"), Context);
			}
			try
			{
				TimingStart();
				Log.Write(LogLevel.DEBUG,"Delivery Address Verification Web Service: ValidateAddressAndAssignZone Input Values. Firm Name is "+ firmName + ", Address Line 1 is " + addressLine1 + ", Address Line 2 is "+ addressLine2 + ", City is " + city + ", State is " + state + ", Postal Code is " + postalCode + ", Country is " + country + ", ZoneAssignmentOnly is " + Convert.ToString(zoneAssignmentOnly) + " & UpgradeToMostProbableMatch is " + Convert.ToString(upgradeToMostProbableMatch));

				//declare variables
            string inputCountry					= string.Empty;
				bool isInvalidPostalCode			= false;
				bool isPostalCodeRejected	= false;

				//Hold the country that was passed in
				inputCountry = country;

				//Uppercase and trim the input parameters
				country = country.ToUpper().Trim();
				postalCode = postalCode.ToUpper().Trim();

				//Initialize the variables
				AddressZoneAssignmentResult addressZoneAssignmentResult	= new AddressZoneAssignmentResult();
				AddressResult validatedAddressResult							= new AddressResult();

				//create an object to the web service base class
				webserviceBase	= new DPAddressVerificationWebserviceBase();

				ZoneDataset zoneDataSet										= new ZoneDataset();
				ZoneDataAccess zoneDataAccess								= new ZoneDataAccess();
				StoreDataAccess storeDataAccess								= new StoreDataAccess();

				//check if postal code is available.
				//If postal code is available then indentify country and validate that to the country selected.
				//If postal code is not available then validate based on the country selected.
				//If postal code and country is not available then get the default country and validate for the default country.
				if(postalCode.Length>=5)
				{
					// Only codes of 5 or more characters are checked. The ref argument can shorten
					// postalCode, for example "12345-6789" becomes "12345". An unrecognized
					// pattern returns an empty country, which falls through to the store default.
					country = IdentifyCountryFromPostalCode(ref postalCode);
				}
				if((country != "USA" && country != "CANADA") || country == string.Empty)
				{
					// Any country other than USA or CANADA, including blank, is replaced by the
					// store's default country.
					country							= storeDataAccess.LoadDefaultCountryOfStore();
				}

            // The following if condition will be executed if any one of the following are true
            // 1 - The postal code is invalid if the size is 5 char and numbers are not 0-9.
            // 2 - The input postal code is not greater than 0.
            if (country == "USA" && postalCode.Length == 5)
            {
               // Determine if the string has other than numbers in it.
               for (int i = 0; i < 5; i++)
               {
                  if ((postalCode[i] > '9') || (postalCode[i] < '0'))
                  {
                     isInvalidPostalCode = true;
                     break;
                  }
               }

               if (isInvalidPostalCode == true)
               {
                  isPostalCodeRejected = true;
               }
               // If the postal code is not > 0, then mark the postal code as invalid.
               else if (Convert.ToInt32(postalCode) <= 0)
               {
                  isPostalCodeRejected = true;
               }
            }

				//check if invalid postal code
				if(isPostalCodeRejected)
				{
					//Set the error message.
					string errorMessage = webserviceBase.GetErrorDescription(DPAddressVerificationWebserviceError.ErrorInvalidPostalCode);
					//Write the same to the log file.
					Log.Write(LogLevel.ERROR, errorMessage);
				
					//a specific zone assignment failure occured which is not a suitable exception of a web services failure
					//so create a unique address object that does not match anything so that some data is returned
               addressZoneAssignmentResult.AddressMatched=new MatchedAddressZoneAssignment[1];
					// A zero-length zone array is used so callers get an empty list rather than
					// null.
					addressZoneAssignmentResult.AddressMatched[0].MatchedDeliveryZone=new MatchedDeliveryZones[0]; 
					addressZoneAssignmentResult.NumberOfItems                                  =1; 
					addressZoneAssignmentResult.MatchStatus                                    =AddressMatchStatus.None;

					//update with the address passed in
					addressZoneAssignmentResult.AddressMatched[0].Address.FirmName     = firmName.Trim() ;
					addressZoneAssignmentResult.AddressMatched[0].Address.AddressLine1 = addressLine1.Trim() ;
					addressZoneAssignmentResult.AddressMatched[0].Address.AddressLine2 = addressLine2.Trim() ;
					addressZoneAssignmentResult.AddressMatched[0].Address.City         = city.Trim();
					addressZoneAssignmentResult.AddressMatched[0].Address.State        = state.Trim();
					addressZoneAssignmentResult.AddressMatched[0].Address.PostalCode   = postalCode.Trim();																					
					addressZoneAssignmentResult.AddressMatched[0].Address.Country      = inputCountry.Trim();

					//zero out the latitude and longiutde as the place could not be found
					addressZoneAssignmentResult.AddressMatched[0].Address.Latitude     = "0.0";
					addressZoneAssignmentResult.AddressMatched[0].Address.Longitude    = "0.0";

					//return the results
					return addressZoneAssignmentResult;					
				}

				//READ all the MIF and MID files from the database
				zoneDataSet			= zoneDataAccess.Load();

				//initialize the datatable
				DataView deliveryZoneView = zoneDataSet.DeliveryZoneLoad.DefaultView;
				
				//check the criteria
				deliveryZoneView.RowFilter = "ZONE_TYP_ID=2";					

				//again create an object
				MIFMIDFileNames		= new System.Collections.ArrayList(deliveryZoneView.Count);

				//loop thru
				foreach(DataRowView deliveryZoneViewRow in deliveryZoneView)
				{					
					//initialize the datarow
					ZoneDataset.DeliveryZoneLoadRow deliveryZoneRow = (ZoneDataset.DeliveryZoneLoadRow)deliveryZoneViewRow.Row;

					//check if the MIF and MID have a content
					if((!deliveryZoneRow.IsMIF_CONTENTSNull()) && deliveryZoneRow.MIF_CONTENTS.Trim() != string.Empty && (!deliveryZoneRow.IsMID_CONTENTSNull()) && deliveryZoneRow.MID_CONTENTS.Trim() != string.Empty)
					{					
						//create a temp file to work around
						_tempMIFPath	= Path.GetTempFileName();
						// GetTempFileName creates an empty ".tmp" file. It is deleted and the
						// "tmp" extension is cut off, leaving the trailing dot. The MIF and MID
						// files then share one unique stem, for example "C:\Temp\tmp3A." gives
						// "tmp3A.MIF" and "tmp3A.MID".
						System.IO.File.Delete(_tempMIFPath);
						_tempMIFPath	= _tempMIFPath.Substring(0,_tempMIFPath.Length-3);

						MIFMIDZoneID mifmidFile = new MIFMIDZoneID();
						
						//FIRST CREATE THE MIF FILE IN THE TEMP PATH
						string fileNameExtension	= _tempMIFPath + "MIF";
						mifmidFile.MIFFileName			= fileNameExtension;
					//create the MIF File
						CreateMIF_MID_Files(deliveryZoneRow.MIF_CONTENTS, fileNameExtension);
							
						//SECOND CREATE THE MID FILE IN THE TEMP PATH
						fileNameExtension			= _tempMIFPath + "MID";
						mifmidFile.MIDFileName		= fileNameExtension;
					//create the MID File
						CreateMIF_MID_Files(deliveryZoneRow.MID_CONTENTS, fileNameExtension);

						//assign the delivery zone id to the MIF/MID file
						mifmidFile.DeliveryZoneID	 = deliveryZoneRow.DELIVERY_ZONE_ID;
						mifmidFile.Code				 = deliveryZoneRow.IsCODENull()?"":deliveryZoneRow.CODE;
					   mifmidFile.PostalCode        = deliveryZoneRow.IsPOSTAL_CODENull()?"":deliveryZoneRow.POSTAL_CODE;

					   //add the MIF and MID File names that will be used to Create the Zones using Spatial+ to an ArrayList
					   //The ArrayList structure declared earlier in theis webservice
					   MIFMIDFileNames.Add(mifmidFile);							
					}//end if MIF and MID
               else 
               {
                  // A map zone missing either file's contents is left out of zone assignment
                  // rather than failing the call.
                  Log.Write(LogLevel.WARN, "The MIF and/or MID file for map delivery zone '{0}' (id = {1}) is empty.  The delivery zone will not be considered for this zone assignment.", deliveryZoneRow.DELIVERY_ZONE_NAME, deliveryZoneRow.DELIVERY_ZONE_ID);
               }
				}//end for

				//restore the datafilter as otherwise the view remains filtered as this web service uses the memory.
				//this is performance related.
				deliveryZoneView.RowFilter = string.Empty;

				//CALL THE BELOW METHOD
				if(zoneAssignmentOnly)
				{
					//set to blank as this code is not used. Not sure if this
					//code is used by anyone else so can't remove because maybe
					//expecting a zone assignment that has alternate delivery
					//zones in it...kind of wierd...but possible.
					addressZoneAssignmentResult.AddressMatched						= new MatchedAddressZoneAssignment[1];
					addressZoneAssignmentResult.AddressMatched[0].Address.FirmName		= firmName.ToUpper().Trim();
					addressZoneAssignmentResult.AddressMatched[0].Address.AddressLine1 = addressLine1.ToUpper().Trim();
					addressZoneAssignmentResult.AddressMatched[0].Address.AddressLine2 = addressLine2.ToUpper().Trim();
					addressZoneAssignmentResult.AddressMatched[0].Address.City			= city.ToUpper().Trim();
					addressZoneAssignmentResult.AddressMatched[0].Address.State		= state.ToUpper().Trim();
					addressZoneAssignmentResult.AddressMatched[0].Address.PostalCode	= postalCode.ToUpper().Trim();																					
					addressZoneAssignmentResult.AddressMatched[0].Address.Country		= inputCountry.ToUpper().Trim();
					addressZoneAssignmentResult.AddressMatched[0].Address.Latitude		= "0.0";
					addressZoneAssignmentResult.AddressMatched[0].Address.Longitude	= "0.0";

					//get the zone
					addressZoneAssignmentResult.AddressMatched[0]						= GetAssignedZone(addressZoneAssignmentResult.AddressMatched[0].Address);						
					addressZoneAssignmentResult.NumberOfItems							= 1;
					addressZoneAssignmentResult.MatchStatus								= AddressMatchStatus.None;
				}
				else
				{
					//GetValidatedAddress METHOD
					//		AND THE 
					//GetAssignedZone METHOD
					
					bool firstAddressLineHadCarriageReturn		= false;
					bool removedFirstAddressLineFromSecondLine	= false;
					string firstAddressLineToBeUsed				= null;
					StringBuilder secondAddressLineToBeUsed		= null;					

					// When line 1 contains a newline, the text before the first newline is used as
					// line 1. The rest is joined to addressLine2 with exactly one newline between
					// them. Example: "SUITE 5\n12 MAIN ST" with "" gives "SUITE 5" and "12 MAIN
					// ST\n".
					int firstLineCarriageReturnIndex = addressLine1.Trim().IndexOf('\n');
					if (firstLineCarriageReturnIndex < 0)
					{
						firstAddressLineToBeUsed	= addressLine1;
						secondAddressLineToBeUsed	= new StringBuilder(addressLine2);
					}
					else //carriage return
					{
						firstAddressLineHadCarriageReturn		= true;
						removedFirstAddressLineFromSecondLine	= true;

						//extract the last line of the address
						int startIndex			= 0;
						firstAddressLineToBeUsed = addressLine1.Trim().Substring(startIndex, firstLineCarriageReturnIndex);
										
						startIndex					= (firstLineCarriageReturnIndex + 1);
						secondAddressLineToBeUsed	= new StringBuilder(addressLine1.Trim().Substring(startIndex));

						if (!secondAddressLineToBeUsed.ToString().EndsWith("\n") && !addressLine2.StartsWith("\n"))
						{
							secondAddressLineToBeUsed.Append('\n');
						}

						secondAddressLineToBeUsed.Append(addressLine2);
					}


					//Get the Verified address.
					Log.Write(LogLevel.DEBUG, "Delivery Address Verification Web Service: Calling the private method GetValidatedAddress().");

					validatedAddressResult = GetValidatedAddress(firmName, firstAddressLineToBeUsed, secondAddressLineToBeUsed.ToString(), city, state, postalCode, country, removedFirstAddressLineFromSecondLine, upgradeToMostProbableMatch);
											
					if(validatedAddressResult.MatchStatus!=AddressMatchStatus.None)
					{

						if (firstAddressLineHadCarriageReturn == true)
						{
							// put it back the way it was
							SwapAddressLines(firstAddressLineToBeUsed , validatedAddressResult.AddressMatched);
						}
					}
					else	//address not found
					{
						//if not found, check to see if can be found by eliminating national and state delivery
						//only phonetic mathcing can be used in this case.		
						bool performNewAddressMatch=false;

						// Fallback order for USA is the line elimination (only when line 1 had a
						// newline), then a retry as CANADA. Any other country is retried once as
						// USA. If that retry also fails and line 1 had a newline, line elimination
						// runs once more.
						if(country == "USA")
						{
							if (firstAddressLineHadCarriageReturn == true)
							{
								validatedAddressResult	= PerformEliminationAddressVerification(firmName, addressLine1, addressLine2, city, state, postalCode, country, upgradeToMostProbableMatch);
							}
						
							if(validatedAddressResult.MatchStatus==AddressMatchStatus.None)
							{
								country				= "CANADA";
								performNewAddressMatch	= true;
							}
						}
						else
						{
							country				= "USA";
							performNewAddressMatch	= true;
						}
	
						if(performNewAddressMatch)
						{
							Log.Write(LogLevel.DEBUG, "Delivery Address Verification Web Service: Calling the private method GetValidatedAddress().");
							//retry with new country
							validatedAddressResult=GetValidatedAddress(firmName, firstAddressLineToBeUsed, secondAddressLineToBeUsed.ToString(), city, state, postalCode, country, removedFirstAddressLineFromSecondLine, upgradeToMostProbableMatch);

							if(validatedAddressResult.MatchStatus!=AddressMatchStatus.None)
							{
								if (firstAddressLineHadCarriageReturn == true)
								{
									// put it back the way it was
									SwapAddressLines(firstAddressLineToBeUsed , validatedAddressResult.AddressMatched);
								}
							}
							else
							{
								if (firstAddressLineHadCarriageReturn == true)
								{
									//might find more just by removing the state and national lines
									validatedAddressResult=PerformEliminationAddressVerification(firmName, addressLine1, addressLine2, city, state, postalCode, country, upgradeToMostProbableMatch);
								}
							
							}	
						}
					}

					//update the  AddressZoneAssignmentResult structure
					addressZoneAssignmentResult.MatchStatus			 = validatedAddressResult.MatchStatus;
					addressZoneAssignmentResult.NumberOfItems			 = validatedAddressResult.NumberOfItems;
					addressZoneAssignmentResult.AddressMatched			 = new MatchedAddressZoneAssignment[addressZoneAssignmentResult.NumberOfItems];
				
				
					//Copy the validated address result structure to the AddressZoneAssignmentResult structure
					for(int index=0; index<validatedAddressResult.NumberOfItems; index++)
					{
						#region Start zone assignment
						addressZoneAssignmentResult.AddressMatched[index] = GetAssignedZone(validatedAddressResult.AddressMatched[index]);
						#endregion
					}//end for
					//Always send the input country back to the caller.
					addressZoneAssignmentResult.AddressMatched[0].Address.Country = inputCountry.Trim();
				}

				return addressZoneAssignmentResult;
			}
			catch (SoapException soapException)
			{
				throw new MercurySoapException(soapException.Message, Context, soapException);
			}
			catch (MercuryException mercuryException)
			{
				//Set the error message.
				string webServiceErrorMessage = this.webserviceBase.GetErrorDescription(DPAddressVerificationWebserviceError.ErrorValidateAddressAndAssignZone);

				//Write the same to the log file.
				Log.Write(LogLevel.ERROR, webServiceErrorMessage, mercuryException);

				throw new MercurySoapException(webServiceErrorMessage, Context, mercuryException);
			}
			catch(Exception exception)
			{
				//Set the error message.
				string webServiceErrorMessage = webserviceBase.GetErrorDescription(DPAddressVerificationWebserviceError.ErrorUnexpected);

				//Write the same to the log file.
				Log.Write(LogLevel.ERROR, webServiceErrorMessage, exception);

				//throw the Soap Exception
				throw new MercurySoapException(webServiceErrorMessage, Context, exception);
			}
			finally
			{
				//We've got to remove the temp files that were created so we do not have too many 
				//hanging out.
				for (int index = 0;(MIFMIDFileNames != null) && (index < MIFMIDFileNames.Count); ++index)
				{
					string tempFile;
					MIFMIDZoneID tempObject = (MIFMIDZoneID)MIFMIDFileNames[index];

					// Removes the same MIF, MID and GSB files that map zone lookup uses. This runs
					// on every exit, including early returns and exceptions.
					tempFile = tempObject.MIFFileName.Substring(0, tempObject.MIFFileName.Length - 3) + "GSB";
					if (File.Exists(tempObject.MIFFileName))
					{
						File.Delete(tempObject.MIFFileName);
					}
					if (File.Exists(tempObject.MIDFileName))
					{
						File.Delete(tempObject.MIDFileName);
					}
					if (File.Exists(tempFile))
					{
						File.Delete(tempFile);
					}
				}
				TimingStop("ValidateAddressAndAssignZone");
			}
		}

		/// <summary>
		/// This method accepts Address as an input parameter, validates it and returns the valid Address.
		/// This method must be called if the Zones no longer have to be assigned.
		/// This method uses the GeoStan library and the SpatialPlus library.
		///	</summary>
		///<param name="FirmName">FirmName to be Validated</param>
		/// <param name="Address">Address to be Validated</param>
		/// <param name="City">City to be Validated</param>
		/// <param name="State">State to be Validated</param>
		/// <param name="PostalCode">PostalCode to be Validated</param>
		/// <param name="Country">Country to be Validated</param>
		/// <param name="UpgradeToMostProbableMatch">If true then the input address along with the probable matched addresses will be returned, else only input address will be returned</param>
		/// <returns>A structure containing the validated Address</returns>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public AddressResult ValidateAddress(string firmName, string addressLine1, string addressLine2, string city, string state, string postalCode,string country, bool upgradeToMostProbableMatch)
		{
			CheckSoapAuthentication(Authentication, Context);

			//Check for License
			if (!WebServiceUtil.IsModuleLicensed( this.Context, LicenseModule.AddressVerification, LicenseModule.AdvancedDelivery ) )
			{
				throw new MercurySoapException(Resources.GetString("IDLS_ErrorModuleNotLicensed"), Context);
			}
			try
			{
				TimingStart();
				//declare variables
            string inputCountry                   = string.Empty;
				bool isInvalidPostalCode				= false;
				bool isPostalCodeRejected		= false;

				//Hold the country that was passed in
				inputCountry = country;
				
				//Uppercase the input validation string and verification zone as we cannot 
				//control the input the user is given based on the stored proc select strings
				country			= country.ToUpper().Trim();
				postalCode		= postalCode.ToUpper().Trim();

				//Initialzie the variables - used .NET
				this.webserviceBase		= new DPAddressVerificationWebserviceBase();
				AddressResult addressVerificationResult	= new AddressResult();
				StoreDataAccess storeDataAccess				= new StoreDataAccess();
				//PERFORM THE VALIDATION CHECKS

				//check if postal code is available.
				//If postal code is available then indentify country and validate that to the country selected.
				//If postal code is not available then validate based on the country selected.
				//If postal code and country is not available then get the default country and validate for the default country.
				if(postalCode.Length>=5)
				{
					country = IdentifyCountryFromPostalCode(ref postalCode);
				}
				if((country != "USA" && country != "CANADA") || country == string.Empty)
				{
					country							= storeDataAccess.LoadDefaultCountryOfStore();
				}

            if (country == "USA" && postalCode.Length == 5)
            {
               // Determine if the string has other than numbers in it.
               for (int i = 0; i < 5; i++)
               {
                  if ((postalCode[i] > '9') || (postalCode[i] < '0'))
                  {
                     isInvalidPostalCode = true;
                     break;
                  }
               }

               //Postal Code contains alpha chars.
               if (isInvalidPostalCode)
               {
                  isPostalCodeRejected = true;
               }
               //Input Postal Code is less than or equal to zero. This is not valid.
               else if (Convert.ToInt32(postalCode) <= 0)
               {
                  isPostalCodeRejected = true;
               }
            }
            //Check if the input Postal Code is invalid
            if (isPostalCodeRejected)
            {

               //Set the error message.
               string errorMessage = webserviceBase.GetErrorDescription(DPAddressVerificationWebserviceError.ErrorInvalidPostalCode);
               
               //Write the same to the log file.
					Log.Write(LogLevel.ERROR, errorMessage);

					//set it to can't find unique identifier so there is some information that is returned to the caller
					addressVerificationResult.NumberOfItems					 = 1;
					addressVerificationResult.MatchStatus					 = AddressMatchStatus.None;
					addressVerificationResult.AddressMatched				 = new MatchedAddress[1];
					addressVerificationResult.AddressMatched[0].FirmName     = firmName.Trim();
					addressVerificationResult.AddressMatched[0].AddressLine1 = addressLine1.Trim() ;
					addressVerificationResult.AddressMatched[0].AddressLine2 = addressLine2.Trim() ;
					addressVerificationResult.AddressMatched[0].City         = city.Trim();
					addressVerificationResult.AddressMatched[0].State        = state.Trim();
					addressVerificationResult.AddressMatched[0].PostalCode   = postalCode.Trim();
					addressVerificationResult.AddressMatched[0].Country      = inputCountry.Trim();
					addressVerificationResult.AddressMatched[0].Latitude     = "0.0";
					addressVerificationResult.AddressMatched[0].Longitude    = "0.0";
					
					

					return addressVerificationResult;
            }
				
				// ADDRESS VALIDATION PROCESSING
				//DETERMINE IF ADDRESS LINE 2 EXISTS BY QUERYING FOR A CR IN THE FIRST ADDRESS LINE
				bool firstAddressLineHadCarriageReturn		= false;
				bool removedFirstAddressLineFromSecondLine	= false;
				string firstAddressLineToBeUsed					= null;
				StringBuilder secondAddressLineToBeUsed		= null;

				// The split works the same way as in ValidateAddressAndAssignZone: the text before
				// the first newline becomes line 1, and the rest goes in front of addressLine2.
				int firstLineCarriageReturnIndex = addressLine1.Trim().IndexOf('\n');
				if (firstLineCarriageReturnIndex < 0)
				{
					firstAddressLineToBeUsed   = addressLine1;
					secondAddressLineToBeUsed = new StringBuilder(addressLine2);
				}
				else //carriage return
				{
					firstAddressLineHadCarriageReturn		= true;
					removedFirstAddressLineFromSecondLine	= true;

					//extract the last line of the address
					int startIndex			= 0;
					firstAddressLineToBeUsed = addressLine1.Trim().Substring(startIndex, firstLineCarriageReturnIndex);
										
					startIndex					= (firstLineCarriageReturnIndex + 1);
					secondAddressLineToBeUsed = new StringBuilder(addressLine1.Trim().Substring(startIndex));

					if (!secondAddressLineToBeUsed.ToString().EndsWith("\n") && !addressLine2.StartsWith("\n"))
					{
						secondAddressLineToBeUsed.Append('\n');
					}

					secondAddressLineToBeUsed.Append(addressLine2);
				}

				#region Verification
				Log.Write(LogLevel.DEBUG, "Delivery Address Verification Web Service: Calling the private method GetValidatedAddress().");
				addressVerificationResult = GetValidatedAddress(firmName, firstAddressLineToBeUsed, secondAddressLineToBeUsed.ToString(), city, state, postalCode, country, removedFirstAddressLineFromSecondLine, upgradeToMostProbableMatch);

				//second verification only if the first attempt fails
				if(addressVerificationResult.MatchStatus!=AddressMatchStatus.None)
				{
					if (firstAddressLineHadCarriageReturn == true)  
					{
						// put it back the way it it
						SwapAddressLines(firstAddressLineToBeUsed , addressVerificationResult.AddressMatched);
					}
				}
				else
				{					
					bool canPerformNewVerification=false;

					//attempt anbother veriifcation with the opposite country if an initial match fails
					if(country=="USA")
					{
						if (firstAddressLineHadCarriageReturn == true)
						{
							addressVerificationResult=PerformEliminationAddressVerification(firmName, addressLine1, addressLine2, city, state, postalCode, country, upgradeToMostProbableMatch);
						}
						
						if(addressVerificationResult.MatchStatus==AddressMatchStatus.None)
						{
							country						= "CANADA";
							canPerformNewVerification	= true;
						}
					}
					
					if(canPerformNewVerification)
					{
						Log.Write(LogLevel.DEBUG, "Delivery Address Verification Web Service: Calling the private method GetValidatedAddress().");
						//retry with new country
						addressVerificationResult = GetValidatedAddress(firmName, firstAddressLineToBeUsed, secondAddressLineToBeUsed.ToString(), city, state, postalCode, country, removedFirstAddressLineFromSecondLine, upgradeToMostProbableMatch);

						
						if(addressVerificationResult.MatchStatus!=AddressMatchStatus.None)
						{
							if (firstAddressLineHadCarriageReturn == true)
							{
								// put it back the way it it
								SwapAddressLines(firstAddressLineToBeUsed , addressVerificationResult.AddressMatched);
							}
						}
						else
						{

							if (firstAddressLineHadCarriageReturn == true)
							{
								//might find more just by removing the state and national lines
								addressVerificationResult=PerformEliminationAddressVerification(firmName, addressLine1, addressLine2, city, state, postalCode, country, upgradeToMostProbableMatch);
							}
							
						}	
					}
				} //end if previous verfication worked
				#endregion

            //We always wnat ot send the input country back to the calling object.
            addressVerificationResult.AddressMatched[0].Country = inputCountry.Trim();
				return addressVerificationResult;
			}
			catch (SoapException soapException)
			{
				throw new MercurySoapException(soapException.Message, Context, soapException);
			}
			catch (MercuryException mercuryException)
			{
				//Set the error message.
				string webServiceErrorMessage = this.webserviceBase.GetErrorDescription(DPAddressVerificationWebserviceError.ErrorValidateAddress);

				//Write the same to the log file.
				Log.Write(LogLevel.ERROR, webServiceErrorMessage, mercuryException);

				throw new MercurySoapException(webServiceErrorMessage, Context, mercuryException);
			}
			catch(Exception exception)
			{
				//Set the error message.
				string webServiceErrorMessage = webserviceBase.GetErrorDescription(DPAddressVerificationWebserviceError.ErrorUnexpected);

				//Write the same to the log file.
				Log.Write(LogLevel.ERROR, webServiceErrorMessage, exception);

				//throw the Soap Exception
				throw new MercurySoapException(webServiceErrorMessage, Context, exception);
			}
			finally
			{
				TimingStop("ValidateAddress");
			}
		}
		
		/// <summary>
		/// This Method Must be called to Obtain City/State details for the input Postal Code.
		/// The Verification Checks are:
		///		1.  The Libraries must be licensed.
		///		2.  The Libaries must be Initialized.
		///		2.	If the Country is not Default Country then blank, zero length string will be
		///			returned in the PostalCodeList() array.
		///		3.	If Country is USA and Postal Code is Blank then blank, zero length string will be
		///			returned in the PostalCodeList() array.
		///		4.	Check if the Postal Code is valid for the input Country.
		///	</summary>
		/// <param name="PostalCode">Postal Code</param>
		/// <param name="Country">Country</param>
		/// <returns>Description of City And State</returns>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public CityState[] GetCityStateByPostalCode(string postalCode, string country)
		{
			CheckSoapAuthentication(Authentication, Context);

			//Check for License
			if (!WebServiceUtil.IsModuleLicensed( this.Context, LicenseModule.AddressVerification, LicenseModule.AdvancedDelivery ) )
			{
				throw new MercurySoapException(Resources.GetString("IDLS_ErrorModuleNotLicensed"), Context);
			}

			try
			{
				TimingStart();
				bool isInvalidPostalCode       = false;
				const string DEFAULT_COUNTRY   = "USA";

				//Set the country to the default country
				//The caller of the web service is NOT permitted 
				//to set the Country. Hence, hard code the Country to US.
				country = DEFAULT_COUNTRY;

				//Set the Input Postal Code value passed from the below method.
				//It is a Trimmed version of the Upper Cased Input Postal Code.
				postalCode = postalCode.ToUpper().Trim();

				//Initialize the variable DPAddressVerificationWebserviceBase
				this.webserviceBase	    = new DPAddressVerificationWebserviceBase();				

				//Fetch only the first 5 characters of the input Postal Code.
				if (postalCode.Length > 5)
            {
               postalCode = postalCode.Substring(0, 5);

            }
            else if (postalCode.Length == 4)
            {
               // Execution path gets trapped in loop - so truncated to 3 char. Shouldn't be too large a perf issue.
               postalCode = postalCode.Substring(0, 3);
            }

				//Check if the input country is USA and 
				//input Postal Code is not Blank.
				if (country == DEFAULT_COUNTRY && postalCode != string.Empty)
				{
					#region Validate the input Postal Code
					bool booInvalidPostalCode = false;
					//Encahse IF statements logically for Data Validation
					
					//1.  Check if the input Postal Code contains
					//any alpha chars.
					//2.	Check if the input Postal Code is > 0
					//3.	If either of the above conditions are TRUE
					//then the input Postal Code is NOT a valid
					//Postal Code.
					for (int index = 0; index < postalCode.Length ; index++)
					{
						if ((postalCode[index] > '9') || (postalCode[index] < '0'))
						{					
							booInvalidPostalCode = true;
							break;
						}
					}
					if (booInvalidPostalCode)       //Postal Code contains alpha chars.
					{
						isInvalidPostalCode = true;
					}
					else if (System.Convert.ToInt32(postalCode) <= 0)  //Input Postal Code is less than or equal to zero. This is not valid.
					{
						isInvalidPostalCode = true;
					}
					//Check if the input Postal Code is invalid
					if (isInvalidPostalCode)
					{
						//Set the error message.
						string errorStr = this.webserviceBase.GetErrorDescription(DPAddressVerificationWebserviceError.ErrorInvalidPostalCode);

						//Write the same to the log file.
						Log.Write(LogLevel.ERROR, errorStr);

						//Assign a new zero length string array.
						//Do not throw an Exception.
						return new CityState[0];
					}
					#endregion
				}//end if country and Postal Code

				//Create array of structures to hold the results.
				CityState[] cityDescArray	= new CityState[MAXIMUM_CITY_STATE];

				//Initialize each structure
				for (int intIndex = 0; intIndex < MAXIMUM_CITY_STATE; intIndex++)
				{
					// City and state fields are padded to 50 characters and the postal code to 12
					// before the library call.
					cityDescArray[intIndex].CityName    = new string(' ', SIZE_OF_STATE_AND_CITY_NAME);
					cityDescArray[intIndex].StateName   = new string(' ', SIZE_OF_STATE_AND_CITY_NAME);
					cityDescArray[intIndex].PostalCode  = new string(' ', SIZE_OF_POSTAL_CODE);
				}

				//Call GetCityState method of the geostan DLL.
				int numberOfRecords = 0;
				Log.Write(LogLevel.DEBUG, "Delivery Address Verification Web Service: Calling the GetCityState() method of the Geostan.");
				bool verifyResult = Geostan.GetCityState(postalCode, country, cityDescArray, ref numberOfRecords);

				//Initialize all variables.
				string tempPostalCode		  = new string(' ', SIZE_OF_POSTAL_CODE);
				string tempCityName			  = new string(' ', SIZE_OF_STATE_AND_CITY_NAME);
				string tempStateName		  = new string(' ', SIZE_OF_STATE_AND_CITY_NAME);

				if (verifyResult)
				{
					//Create temporary array to hold the local results;
					//Copy to these arrays before copying them to the results
					//array
					CityState[] tempArray = new CityState[numberOfRecords];

					//Check to see if we have anything to process in
					//the results array.  Since it is a fixed size array
					//we cannot tell if it is emty by seeing if it is
					//null however we can tell as the array structure
					//has been initialized to space.

					//Check if the count of the input Postal Code is greater than 0.
					if (numberOfRecords > 0)
					{
						//populating the temp array with the first set of data
						tempArray[0].CityName		= cityDescArray[0].CityName;
						tempArray[0].StateName		= cityDescArray[0].StateName;
						tempArray[0].PostalCode		= cityDescArray[0].PostalCode;

                  // Only consecutive rows with the same city, state and postal code are merged.
                  // The kept rows are packed to the front of tempArray.
                  int index = 1;
						//Loop thru the array for values.
						for (int readIndex = index; readIndex < numberOfRecords; ++readIndex)
						{
							//Get the individual values of the array.
							tempCityName		= cityDescArray[readIndex].CityName;
							tempStateName		= cityDescArray[readIndex].StateName;
							tempPostalCode	= cityDescArray[readIndex].PostalCode;

							//Check that the current Index value of the array is not the same as 
							//the previous index value of the array.
							if (!tempPostalCode.Equals(cityDescArray[readIndex-1].PostalCode) 
								|| !tempStateName.Equals(cityDescArray[readIndex-1].StateName) 
								|| !tempCityName.Equals(cityDescArray[readIndex-1].CityName))
							{
								tempArray[index].CityName		= tempCityName;
								tempArray[index].StateName		= tempStateName;
								tempArray[index].PostalCode	= tempPostalCode;
								index++;
							}
						} //end for
						numberOfRecords=index;
					}

					//Create the return results array
					CityState[] returnResultsArray	= new CityState[numberOfRecords];

               //Copy the temporary array contents to the return results.
					for (int index = 0; index < numberOfRecords; ++index)
					{
						returnResultsArray[index].CityName		= tempArray[index].CityName.Trim();
						returnResultsArray[index].StateName	= tempArray[index].StateName.Trim();
						returnResultsArray[index].PostalCode	= tempArray[index].PostalCode.Trim();
					}
					return returnResultsArray;
				}
				else	//error returned from Geostan
				{
					//declare a variable to hold the error string:
					char[] errorString = new char[MAXIMUM_ERROR_STRING_SIZE];

					//define a variable to hold the legth of the array
					int errorStringLength = MAXIMUM_ERROR_STRING_SIZE;

					//Call GetErrorString method of the geostan DLL
					verifyResult = Geostan.GetErrorString(errorString, errorStringLength);

					//create a new string using the Error String array.
					string errorDescription = new string(errorString);

					//Write into the Log File.
					Log.Write(LogLevel.ERROR, errorDescription.Trim('\0'));

					//Throw a Soap Exception with the Error Description to the clinet application.
					throw new MercurySoapException(errorDescription.Trim('\0'), Context);
				}
			}
			catch (SoapException soapException)
			{
				throw new MercurySoapException(soapException.Message, Context, soapException);
			}
			catch (MercuryException mercuryException)
			{

				//Set the error message.
				string webServiceErrorMessage = this.webserviceBase.GetErrorDescription(DPAddressVerificationWebserviceError.ErrorGetCityStateByPostalCode);

				//Write the same to the log file.
				Log.Write(LogLevel.ERROR, webServiceErrorMessage, mercuryException);

				throw new MercurySoapException(webServiceErrorMessage, Context, mercuryException);
			}
			catch(Exception exception)
			{
				//Set the error message.
				string webServiceErrorMessage = webserviceBase.GetErrorDescription(DPAddressVerificationWebserviceError.ErrorUnexpected);

				//Write the same to the log file.
				Log.Write(LogLevel.ERROR, webServiceErrorMessage, exception);

				//Throw the Soap Exception.
				throw new MercurySoapException(webServiceErrorMessage, Context, exception);
			}
			finally
			{
				TimingStop("GetCityStateByPostalCode");
			}
		}
			#endregion

		#region Private Methods
		
		private AddressResult PerformEliminationAddressVerification(string firmName, string addressLine1, string addressLine2, string city, string state, string postalCode, string country, bool upgradeToMostProbableMatch)
		{
			//NOTE - THIS EFFECTIVELY STRIPS OUT LINES AND TRIES TO MATCH ON DIMINISHING ADDRESS
			//MEANING LAST THING MATCHED COULD BE THE IF WE ARE UNSUCCESSFUL ON THE LAST LINE.
			//SO.....WE SHOULD TELL THEM THAT WE WERE NOT ABLE TO MATCH THEIR STATE, ETC, BUT
			//THE CITY MATCHED.  WHICH MAY BE A GOOD CLUE, BUT THEY ASKED FOR THIS >:D	
 			
			//split the address addresslines ad diminish
			string[] carriageReturnToken = addressLine1.Trim().Split('\n');

			ArrayList removedLines		= new ArrayList();
			string remainingAddressLine1		= addressLine1.Trim();
			AddressResult addressResult	= new AddressResult();

			// Leading lines of line 1 are dropped one at a time and the remainder is re-verified.
			// For "A\nB\nC" this tries "B\nC", then "C". The loop stops at the first result with
			// more than one item, and the dropped lines are put back in front of line 1 of items 1
			// and up.
			for(int index=0; index<carriageReturnToken.Length-1; index++)
			{
				removedLines.Add(carriageReturnToken[index] + "\n");

				int indexOfRemoved=remainingAddressLine1.IndexOf((string)removedLines[index]);
				if(indexOfRemoved<0)
				{
					// Stops if the accumulated dropped line is no longer found in the trimmed
					// remainder.
					break;
				}

				remainingAddressLine1=remainingAddressLine1.Remove(indexOfRemoved, ((string)removedLines[index]).Length);

				addressResult=GetValidatedAddress(firmName, remainingAddressLine1, addressLine2, city, state, postalCode, country, false, upgradeToMostProbableMatch);
					
				if(addressResult.NumberOfItems>1)
				{
					for (int addressListIndex = 1; addressListIndex < addressResult.NumberOfItems; addressListIndex++)
					{
						string tempAddressLine	= string.Empty;

						for(int removedLineCount=0; removedLineCount<removedLines.Count; removedLineCount++)
						{
							tempAddressLine	= tempAddressLine + (string)removedLines[removedLineCount];
						}
								
						addressResult.AddressMatched[addressListIndex].AddressLine1=tempAddressLine.ToUpper() + addressResult.AddressMatched[addressListIndex].AddressLine1;
					}
					break;
				}
					
				//keep trying to match, except return the original address so they get sent all candidates
			}//end for

			// The first entry always carries the caller's full original line 1. The other entries
			// keep their rebuilt lines.
			addressResult.AddressMatched[0].AddressLine1 =  addressLine1;

			return addressResult;
		}

		/// <summary>
		/// Private Method GetValidatedAddress() gets the Address to be Validated as an input.
		/// This private method uses the GeoStan library and the SpatialPlus library.
		/// </summary>
		/// <param name="FirmName">The firm mname to be validated</param>
		/// <param name="AddressLine1">The line of adderss to be validated</param>
		/// <param name="AddressLine2">Second line of address to be validated</param>
		/// <param name="City">The city to be validated</param>
		/// <param name="State">The state to be validated</param>
		/// <param name="PostalCode">Postal Code to be validated</param>
		/// <param name="Country">The country to be validated</param>
		/// <param name="maintainExtraAddressLines">To indicate if extra address line has to be maintainedit</param>
		/// <param name="upgradeToMostProbableMatch">If the address and probable addresses has to be returned or else only the address has to be returned</param>
		/// <returns>A struct containing the validated address result</returns>
		private AddressResult GetValidatedAddress(string firmName, string addressLine1, string addressLine2, string city, string state, string postalCode, string country, bool maintainExtraAddressLines, bool upgradeToMostProbableMatch)
		{
			//lets instantiate the whole thing so we are not dealing with an odd combonation
			AddressResult firstVerificationPhaseResult	= new AddressResult();
			AddressResult addressVerificationResult		= new AddressResult();
			AddressTemporaryResult getAddressResult;
			
			try
			{
				//instantiate and initialize the Address Structure arrays
				getAddressResult = new AddressTemporaryResult();

				//now we tell it that we expect to handle it through a pointer instead of
				//as a reference type
				MatchedAddress[] matchedAddressPtr = new MatchedAddress[MAXIMUM_ADDRESSES];
				// Every string field is pre-filled with spaces to a fixed width (50, 1000, 12 or
				// 20 characters) before it is marshaled into the block. The padding is trimmed
				// again when results are copied out.
				for(int index=0; index < MAXIMUM_ADDRESSES; index++)
				{
					matchedAddressPtr[index].FirmName     = new string(' ', SIZE_OF_STATE_AND_CITY_NAME);
					matchedAddressPtr[index].AddressLine1 = new string(' ', 1000);
					matchedAddressPtr[index].AddressLine2 = new string(' ', 1000);
					matchedAddressPtr[index].City         = new string(' ', SIZE_OF_STATE_AND_CITY_NAME);
					matchedAddressPtr[index].State        = new string(' ', SIZE_OF_STATE_AND_CITY_NAME);
					matchedAddressPtr[index].PostalCode   = new string(' ', SIZE_OF_POSTAL_CODE);
					matchedAddressPtr[index].Country      = new string(' ', SIZE_OF_STATE_AND_CITY_NAME);
					matchedAddressPtr[index].Latitude     = new string(' ', 20);
					matchedAddressPtr[index].Longitude    = new string(' ', 20);
				}

				//assume we are using unmanged C++ and filling up a struct with values that
				//a fixed length			
				IntPtr addressBlockPointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(matchedAddressPtr[0]) * MAXIMUM_ADDRESSES);

				//copy this structure to the block memory.  Why are we doing this?  Well we are 
				//emulating the expectation of the unmanaged C++ client that is going to use this
				//web service.  What do we want them to do?  We want them to provide us with a pointer
				//so that we can do the same thing we do in .NET.  Unfortunately we have to emulate this
				//so that we don't break the current usage of the web service.  Sorry, but we are stuck
				//in the middle of an unmanaged code world.  I have yet to figure out how to set up the 
				//geostan library so that it can export proper memory pointers so that we don't hvae to
				//do this.  The memory set below is based on the MAXIMUM_ADDRESSES we can handle.  If this
				//tool is used pout in the real World then the MAXIUMUM_ADDRESSES should be adjusted based
				//upon the expectation of how many matchings made for a given address.
				IntPtr tempAddressBlockPointer = addressBlockPointer;
				// This second cursor is kept at the block start so the error path's cleanup loop can
				// walk all 30 slots. The fill loop above only moves tempAddressBlockPointer.
				IntPtr structureSizeLocationPointer = addressBlockPointer;
				for (int index = 0; index < MAXIMUM_ADDRESSES; index++)
				{
					//copy the chunk into the address locaiton fromt he structure
					Marshal.StructureToPtr(matchedAddressPtr[index], tempAddressBlockPointer, false);
					// Advance to the next slot in the block. Each slot is exactly
					// Marshal.SizeOf(MatchedAddress) bytes, so the 30 slots sit back to back.
					tempAddressBlockPointer = (IntPtr)((Int64)tempAddressBlockPointer + Marshal.SizeOf(matchedAddressPtr[index]));
				}

				getAddressResult.AddressMatched = addressBlockPointer;

				

				
				//FIRST LET'S TRY TO FIND A MATCH, NOT IGNORING THE STREET, CITY OR STATE OR THE UNIT OR
				//STREET PREFIX.
				Log.Write(LogLevel.DEBUG, "Delivery Address Verification Web Service: Calling the GetValidatedAddress() method of Geostan.");
				bool verifyResult = Geostan.GetValidatedAddress(firmName, addressLine1, addressLine2, city, state, postalCode, country, maintainExtraAddressLines, upgradeToMostProbableMatch, ref getAddressResult);
				if (!verifyResult)
				{
					char[] errorString = new char[MAXIMUM_ERROR_STRING_SIZE];
					int errorStringLength = MAXIMUM_ERROR_STRING_SIZE;
					verifyResult = Geostan.GetErrorString(errorString, errorStringLength);
					string errorDescription = new string(errorString);

					//Write into the Log File.
					Log.Write(LogLevel.ERROR, errorDescription.Trim('\0'));

					//now free all the pointers so we don't have a memory leak :)
					for (int index = 0; index < MAXIMUM_ADDRESSES; index++)
					{
						//the following is the DestroyStructure call, we would have to marshal
						//in all of the data into .NET format, then destroy the structure and
						//then marshal it back to the unmanaged code so that they wouldn't have
						//any usage errors later.  This might need to be changed in the future
						//if you want to expose the pointer, but for now this is the safest way
						//to go with the existing code.
						Marshal.DestroyStructure(structureSizeLocationPointer, typeof(MatchedAddress));
						structureSizeLocationPointer = (IntPtr)((Int64)structureSizeLocationPointer + Marshal.SizeOf(matchedAddressPtr[index]));
					}


					//see if we previously instantiated the pointer
					if (addressBlockPointer != IntPtr.Zero)
					{
						//clean up the memory - make the program happy :)
						Marshal.FreeCoTaskMem(addressBlockPointer);
					}

					//Throw a Soap Exception with the Error Description to the client application.
					throw new MercurySoapException(errorDescription.Trim('\0'), Context);
				}
				
				//Holds the pointer to the matched address.
				//There are two pointers, just because...well the first original one will
				//be dereferenced at the end of the above marhaling of the addresses
				IntPtr matchedAddressPointer = getAddressResult.AddressMatched;
				// The start of the returned block is kept apart because matchedAddressPointer is
				// advanced in the copy loop below. FreeCoTaskMem needs the original address.
				IntPtr freeMemoryAllocationPointer = getAddressResult.AddressMatched;

				firstVerificationPhaseResult.MatchStatus							= getAddressResult.MatchStatus;
				addressVerificationResult.MatchStatus							= firstVerificationPhaseResult.MatchStatus;
				firstVerificationPhaseResult.NumberOfItems						= getAddressResult.NumberOfItems;
				firstVerificationPhaseResult.AddressMatched						= new MatchedAddress[firstVerificationPhaseResult.NumberOfItems];
				bool[] validAddressTracker											= new bool[firstVerificationPhaseResult.NumberOfItems];
											
				//now we do a verificaiton of the possible addresses
				GetAddress[] getAddressArray									= new GetAddress[getAddressResult.NumberOfItems];
				
				//initialize each structure and copy the values from the intialized structures
				//to the structures that have the proper values set within the sturctures
				for (int index=0; index<getAddressResult.NumberOfItems; index++)
				{
					getAddressArray[index] = new GetAddress();
					Marshal.PtrToStructure(matchedAddressPointer, getAddressArray[index]);

					//dereference memory pointer
					Marshal.DestroyStructure(matchedAddressPointer, typeof(GetAddress));

					//prep for next pass in case of multiple
					matchedAddressPointer = (IntPtr)((Int64)matchedAddressPointer + Marshal.SizeOf(getAddressArray[index]));

					//Copy the results from the Structure to the State variables.
					firstVerificationPhaseResult.AddressMatched[index].FirmName      = getAddressArray[index].FirmName;
					firstVerificationPhaseResult.AddressMatched[index].AddressLine1	= getAddressArray[index].AddressLine1;
					firstVerificationPhaseResult.AddressMatched[index].AddressLine2	= getAddressArray[index].AddressLine2;
					firstVerificationPhaseResult.AddressMatched[index].City          = getAddressArray[index].City;
					firstVerificationPhaseResult.AddressMatched[index].State         = getAddressArray[index].State;
					firstVerificationPhaseResult.AddressMatched[index].PostalCode    = getAddressArray[index].PostalCode;
					firstVerificationPhaseResult.AddressMatched[index].Country       = getAddressArray[index].Country;
					firstVerificationPhaseResult.AddressMatched[index].Latitude      = getAddressArray[index].Latitude;
					firstVerificationPhaseResult.AddressMatched[index].Longitude     = getAddressArray[index].Longitude;

					//Special case for Canadian HEADER/ADDRESS logic.  This gets part of the answer 
					//because they want to have the address placed at the bottom of the address
					//viewer area not at the top like the USA.  The viewer splits on the carriage
					//return and the last token is put in the bottom panel of the viewer.  Up to three
					//addresses are returned in the array.  Each time a match fails we then break and the next address 
					//matching area starts.  At that time we switch locations if necessary.  The zero
					//indexed matched address does not have this problem so we just copy it locaiton, but 
					//all of our additional ones have to be switched in description locaiton.  In this 
					//case only the first line has to be switched.
					if (( firstVerificationPhaseResult.NumberOfItems == 2 ) &&
						(firstVerificationPhaseResult.AddressMatched[index].Country == "CANADA"))
					{
						// The Canadian line swap applies only when exactly two items come back and
						// the first match's line 1 has more than one line. Entry 0 is left as it
						// is. For the other entry, line 2 moves above line 1 and line 2 is
						// cleared.
						string[] carriageReturnToken = firstVerificationPhaseResult.AddressMatched[0].AddressLine1.Split('\n');

						if ((carriageReturnToken.Length>1) && (index != 0))
						{
							firstVerificationPhaseResult.AddressMatched[index].AddressLine1 = getAddressArray[index].AddressLine2.Trim() + '\n' + getAddressArray[index].AddressLine1.Trim();
							firstVerificationPhaseResult.AddressMatched[index].AddressLine2 = string.Empty;
						}
					}
				}//end for


				//ZERO OUT THE STRUCTURES COPIED INTO THE ALLOCATED BLOCK
				// The copy loop above already destroyed the slots it read, so only the slots after
				// them are destroyed here.
				structureSizeLocationPointer = matchedAddressPointer;
				for (int index = getAddressResult.NumberOfItems; index < MAXIMUM_ADDRESSES; index++)
				{
					Marshal.DestroyStructure(structureSizeLocationPointer, typeof(MatchedAddress));						
					structureSizeLocationPointer = (IntPtr)((Int64)structureSizeLocationPointer + Marshal.SizeOf(matchedAddressPtr[index]));
				}

				if (freeMemoryAllocationPointer != IntPtr.Zero)
				{
					//FREE THE ALLOCATED MEMORY
					Marshal.FreeCoTaskMem(freeMemoryAllocationPointer);

				}

				for(int index=0; index<firstVerificationPhaseResult.NumberOfItems; index++)
				{
					validAddressTracker[index]=true;
				}

				// Duplicate removal starts at index 1, so entry 0 is always kept and is never
				// compared. Among the later entries, the first of each identical group is kept.
				// Example: [A, B, B, C] gives tracker [T, T, F, T] and 3 results.
				for(int index=1; index<firstVerificationPhaseResult.NumberOfItems-1; index++)
				{
					if(validAddressTracker[index])
					{
						for(int compareIndex=index+1; compareIndex<firstVerificationPhaseResult.NumberOfItems; compareIndex++)
						{
							if(CompareAddresses(firstVerificationPhaseResult.AddressMatched[index],firstVerificationPhaseResult.AddressMatched[compareIndex]))
							{
								validAddressTracker[compareIndex]=false;
							}
						}

					}

				}

				//initialize structure for second go at the answer
				for(int index=0; index<firstVerificationPhaseResult.NumberOfItems; index++)
				{
					if(validAddressTracker[index])
					{
						addressVerificationResult.NumberOfItems++;
					}
				}

				// NumberOfItems starts at 0 in a new AddressResult, so after the count loop it
				// equals the number of entries still marked true.
				addressVerificationResult.AddressMatched			= new MatchedAddress[addressVerificationResult.NumberOfItems];


				//initialize structure for second go at the answer
				int addressCounter=0;
				for(int inputIndex=0; inputIndex<firstVerificationPhaseResult.NumberOfItems; inputIndex++)
				{
					if(validAddressTracker[inputIndex])
					{
						addressVerificationResult.AddressMatched[addressCounter].FirmName      = firstVerificationPhaseResult.AddressMatched[inputIndex].FirmName.Trim();
						// Results are trimmed here to strip the fixed-width padding from the
						// marshaled strings.
						addressVerificationResult.AddressMatched[addressCounter].AddressLine1	= firstVerificationPhaseResult.AddressMatched[inputIndex].AddressLine1.Trim();
						addressVerificationResult.AddressMatched[addressCounter].AddressLine2	= firstVerificationPhaseResult.AddressMatched[inputIndex].AddressLine2.Trim();
						addressVerificationResult.AddressMatched[addressCounter].City          = firstVerificationPhaseResult.AddressMatched[inputIndex].City.Trim();
						addressVerificationResult.AddressMatched[addressCounter].State         = firstVerificationPhaseResult.AddressMatched[inputIndex].State.Trim();
						addressVerificationResult.AddressMatched[addressCounter].PostalCode    = firstVerificationPhaseResult.AddressMatched[inputIndex].PostalCode.Trim();
						addressVerificationResult.AddressMatched[addressCounter].Country       = firstVerificationPhaseResult.AddressMatched[inputIndex].Country.Trim();
						addressVerificationResult.AddressMatched[addressCounter].Latitude      = firstVerificationPhaseResult.AddressMatched[inputIndex].Latitude.Trim();
						addressVerificationResult.AddressMatched[addressCounter].Longitude     = firstVerificationPhaseResult.AddressMatched[inputIndex].Longitude.Trim();
						addressCounter++;
					}

				}
				
			}
			catch (SoapException soapException)
			{
				throw new MercurySoapException(soapException.Message, Context, soapException);
			}
			catch(Exception exception)
			{
				string errorMessage = "";

				//Get the latest error from the Resource File for this webservice.
				errorMessage = MercuryException.GetErrorDescription(MercuryErrorCode.Unknown);

				//Write the Exception in the Log.
				Log.Write(LogLevel.ERROR, errorMessage, exception);
				
				//Throw the Exception
				throw new MercurySoapException(errorMessage, Context, exception);
			}
			return addressVerificationResult;
		}//end GetValidatedAddress

		/// <summary>
		/// This is a private method.  This method gets the address and loops thru the SpatialPlus 
		/// library and finds the zone within which this address falls in.
		/// </summary>
		/// <param name="address">Address object</param>
		/// <returns>matched address zone assignment</returns>
		private MatchedAddressZoneAssignment GetAssignedZone(MatchedAddress address)
		{
			MatchedAddressZoneAssignment zoneAssignmentResult;
			ZoneDataAccess zoneDataAccess	 = new ZoneDataAccess();
			ZoneTypeDataset zoneTypeDS		 = new ZoneTypeDataset();
			ZoneDataset zoneDS				 = new ZoneDataset();
			ArrayList matchedZoneArrayList	 = new ArrayList();
			MatchedDeliveryZones zoneResult = new MatchedDeliveryZones();
				
			//may not get an answer, so initialize
			string errorMessage = "";
			try
			{
				zoneAssignmentResult = new MatchedAddressZoneAssignment();

				if (address.Latitude == string.Empty)
				{
					address.Latitude = "   0.00000";
				}
				if (address.Longitude == string.Empty)
				{
					address.Longitude = "   0.00000";
				}

            zoneAssignmentResult.Address.FirmName = address.FirmName.Trim();
            zoneAssignmentResult.Address.AddressLine1 = address.AddressLine1.Trim();
            zoneAssignmentResult.Address.AddressLine2 = address.AddressLine2.Trim();
				zoneAssignmentResult.Address.City		  = address.City.Trim();
				zoneAssignmentResult.Address.State		  = address.State.Trim();
				zoneAssignmentResult.Address.PostalCode	= address.PostalCode.Trim();
				zoneAssignmentResult.Address.Country		  = address.Country.Trim();
				zoneAssignmentResult.Address.Latitude		  = address.Latitude.Trim();
				zoneAssignmentResult.Address.Longitude		  = address.Longitude.Trim();
				zoneAssignmentResult.NumberOfItems			  = 0;

				// Degrees are scaled to whole millionths for SpatialPlus. For example, "43.651070"
				// becomes 43651070 and "-79.347015" becomes -79347015. A blank coordinate was
				// replaced above with "   0.00000", which parses to 0.
				int latitude		  = System.Convert.ToInt32((Convert.ToDouble(address.Latitude))*1000000.0);
				int longitude		  = System.Convert.ToInt32((Convert.ToDouble(address.Longitude))*1000000.0);
				Log.Write(LogLevel.DEBUG, "Delivery Address Verification Web Service: Calling the LoadZoneType() method of the Zone Data Access.");
				zoneTypeDS			= zoneDataAccess.LoadZoneType();
				Log.Write(LogLevel.DEBUG, "Delivery Address Verification Web Service: Calling the Load() method of the Zone Data Access.");
				zoneDS				= zoneDataAccess.Load();

				for (int index=0; index < zoneTypeDS.DeliveryZoneTypeLoad.Rows.Count; index++)
				{
					//check what the selected type is
					if (zoneTypeDS.DeliveryZoneTypeLoad[index].ID == ((int)CALBETEC.Mercury.Components.Delivery.ZoneType.POLITICAL))
					{
						//reread from view to avoid using the locked field
						DataView deliveryZoneLoadPolitical = zoneDS.DeliveryZoneLoad.DefaultView;

                  // Political zones match only on the exact text of the coordinates, not on
                  // numeric value. Single quotes are doubled so the values stay valid inside the
                  // DataView filter expression.
                  deliveryZoneLoadPolitical.RowFilter = "LONGITUDE = '" + address.Longitude.Replace("'", "''") + "' AND LATITUDE = '" + address.Latitude.Replace("'", "''") + "'";
						
						foreach(DataRowView deliveryZoneRecord in deliveryZoneLoadPolitical)
						{
							//Copy the value of the Active Zone ID to an Integer variable.
							ZoneDataset.DeliveryZoneLoadRow deliveryZoneRow = (ZoneDataset.DeliveryZoneLoadRow)deliveryZoneRecord.Row;
							zoneResult.ZoneID								= deliveryZoneRow.DELIVERY_ZONE_ID;
							zoneResult.ZoneCode								= deliveryZoneRow.IsCODENull()?"":deliveryZoneRow.CODE;
							zoneResult.ZonePostalCode						= deliveryZoneRow.IsPOSTAL_CODENull()?"":deliveryZoneRow.POSTAL_CODE;
							zoneAssignmentResult.NumberOfItems				= zoneAssignmentResult.NumberOfItems + 1;
							matchedZoneArrayList.Add(zoneResult);
						}

						// The filter is cleared because DefaultView is shared with the postal
						// branch and with later calls.
						deliveryZoneLoadPolitical.RowFilter = string.Empty;
					}
					else if (zoneTypeDS.DeliveryZoneTypeLoad[index].ID == ((int)CALBETEC.Mercury.Components.Delivery.ZoneType.ZIP))
					{

						// Map zones are skipped when either scaled coordinate is 0, which covers
						// the blank and "0.0" placeholders.
						if ((latitude != 0) && (longitude != 0))
						{
							// This loop relies on MIFMIDFileNames having been filled by
							// ValidateAddressAndAssignZone. If the list is null, the exception is
							// caught below and an assignment with no zones is returned.
							for (int mifmidFileIndex = 0; mifmidFileIndex < MIFMIDFileNames.Count; mifmidFileIndex ++)
							{
								MIFMIDZoneID mifmidFile = (MIFMIDZoneID)MIFMIDFileNames[mifmidFileIndex];

								//required to remove the GSB file that Big Sky Utilities generates during zone assigment.
								string tempFile;

								// The GSB file shares the MIF file's stem with the 3-character
								// extension replaced. It is deleted before each lookup so a file
								// left from an earlier call is not reused.
								tempFile = mifmidFile.MIFFileName.Substring(0, mifmidFile.MIFFileName.Length - 3) + "GSB";
								if (File.Exists(tempFile))
								{
									File.Delete(tempFile);
								}

								//Call the GetMatchedZone method of the SpatialPlus library.
								int count = SpatialPlus.GetMatchedZone(mifmidFile.MIFFileName, 
																				  latitude,
																				  longitude);
								//check if a zone was found
								if (count == 1)   //found, put into array list and return
								{
									// A count of 1 means the point lies inside this map zone, and
									// 0 means it does not. Any other value is an error and is
									// raised as a SOAP exception.
									zoneResult.ZoneID = mifmidFile.DeliveryZoneID;
									zoneResult.ZoneCode = mifmidFile.Code;
									zoneResult.ZonePostalCode = mifmidFile.PostalCode;
									zoneAssignmentResult.NumberOfItems  = zoneAssignmentResult.NumberOfItems + 1;
									matchedZoneArrayList.Add(zoneResult);
								}//end if found	
								else if (count != 0)	//error (0 is not found), throw exception
								{
									//Declare a character array of size 1024.
									char[] errorString			 = new char[MAXIMUM_ERROR_STRING_SIZE];

									int errorStringLength  = MAXIMUM_ERROR_STRING_SIZE;

									//throw the error
									SpatialPlus.GetErrorString(errorString, errorStringLength);

									//Create a new string variable using the above character array.
									string errorDescription		 = new string(errorString);
									Log.Write(LogLevel.ERROR, errorDescription.Trim('\0'));
									throw new MercurySoapException(errorDescription.Trim('\0'), Context);
								}//end else

							}//end for
						}//end if
					}//end if else for
					else if ((zoneTypeDS.DeliveryZoneTypeLoad[index].ID == ((int) CALBETEC.Mercury.Components.Delivery.ZoneType.POSTAL)) && (address.PostalCode != string.Empty))
					{
						DataView deliveryZoneLoadPostal = zoneDS.DeliveryZoneLoad.DefaultView;
						// Only active postal-code zones (type 3) are scanned. Each zone's list is
						// comma separated, and the first matching entry adds that zone once.
						deliveryZoneLoadPostal.RowFilter = "ZONE_TYP_ID = '3' AND ACTIVE_IND = 1";
						foreach (DataRowView deliveryZoneRecord in deliveryZoneLoadPostal)
						{
							ZoneDataset.DeliveryZoneLoadRow deliveryZoneRow = (ZoneDataset.DeliveryZoneLoadRow)deliveryZoneRecord.Row;

							//Get the Post Code List Column from the DZT table.
							if (!deliveryZoneRow.IsZONE_POSTAL_CODE_LISTNull())
							{
								//If Postcode List is not null then Split the postalcodes in the PostCode List.
								string[] postalCodeList	  = deliveryZoneRow.ZONE_POSTAL_CODE_LIST.Split(',');
								//For each item in the Post Code List.
								foreach (string zonePostalCode in postalCodeList)
								{
									// For USA addresses, only the first 5 characters of the postal
									// code are compared. A code shorter than 5 characters matches
									// no postal zone.
									if ((address.Country.ToUpper() == "USA") && (address.PostalCode.Length >= 5) &&
										(zonePostalCode == address.PostalCode.Substring(0, 5)))
									{
										zoneResult.ZoneID = deliveryZoneRow.DELIVERY_ZONE_ID;
										zoneResult.ZoneCode = deliveryZoneRow.IsCODENull()?"":deliveryZoneRow.CODE;
										zoneResult.ZonePostalCode = deliveryZoneRow.IsPOSTAL_CODENull()?"":deliveryZoneRow.POSTAL_CODE;
										zoneAssignmentResult.NumberOfItems = zoneAssignmentResult.NumberOfItems + 1;
										matchedZoneArrayList.Add(zoneResult);
										break;
									}
									else if ((address.Country.ToUpper() == "CANADA") && (CompareCanadianPostalCodes(zonePostalCode.ToUpper(), address.PostalCode.ToUpper())))
									{
										zoneResult.ZoneID = deliveryZoneRow.DELIVERY_ZONE_ID;
										zoneResult.ZoneCode = deliveryZoneRow.IsCODENull()?"":deliveryZoneRow.CODE;
										zoneResult.ZonePostalCode = deliveryZoneRow.IsPOSTAL_CODENull()?"":deliveryZoneRow.POSTAL_CODE;
										zoneAssignmentResult.NumberOfItems = zoneAssignmentResult.NumberOfItems + 1;
										matchedZoneArrayList.Add(zoneResult);
										break;
									}

								}
							}
						}
					}//end else
				} // end for

				// Zones are returned in the order found: political first, then map, then postal,
				// following the order of the zone type rows.
				zoneAssignmentResult.MatchedDeliveryZone = new MatchedDeliveryZones[matchedZoneArrayList.Count];
				int zone = 0;
				foreach(MatchedDeliveryZones zoneItem in matchedZoneArrayList)
				{
					zoneAssignmentResult.MatchedDeliveryZone[zone] = zoneItem;
					zone++;
				}
				return zoneAssignmentResult;
			}//end try
			catch (SoapException soapException)		
			{
				throw new MercurySoapException(soapException.Message, Context, soapException);
			}
			catch (Exception exception)
			{
				//get the error message from the resource file
				errorMessage = MercuryException.GetErrorDescription(MercuryErrorCode.Unknown);

				//write the exception in the log file
				Log.Write(LogLevel.ERROR, errorMessage, exception);

				//create and return an empty matched address descriptor.
				MatchedAddressZoneAssignment noMatchedAddressZoneAssignment = new MatchedAddressZoneAssignment();
				// Any failure other than a SOAP exception is logged and swallowed. The caller gets
				// the input address with no zones and a zone count of 0.
				noMatchedAddressZoneAssignment.Address = address;
				return noMatchedAddressZoneAssignment;
			}

		}//end GetAssignedZone
		
		private void InitializeLibraries()
		{
			string errorStr			= string.Empty;
			bool result		= false;

			try
			{
				Log.Write(LogLevel.DEBUG, "Delivery Address Verification Web Service: Calling the Initialize() method of the Geostan library.");
				       
            _addressConfig = new ConfigAddressVerification();

            // A value of "0" for the license file or dataset path, or 0 for the password, means
            // the setting is treated as not configured.
            if (   _addressConfig.CentrusLicenseFile == "0"       
                || _addressConfig.CentrusDatasetPath == "0"       
                || _addressConfig.CentrusLicensePassword == 0     )
            {
               //set the error string
               errorStr = new DPAddressVerificationWebserviceBase().GetErrorDescription(DPAddressVerificationWebserviceError.ErrorInitializingLibraries);

               //write the error string into the log file
               Log.Write(LogLevel.ERROR, errorStr);

               //throw a soap exception
               throw new MercurySoapException(errorStr, Context);
            }            

        
				// load the value from the configuration File, make this loadable so we can change it in case it gets corrupted
				Log.Write(LogLevel.DEBUG, "Delivery Address Verification Web Service: Calling the Initialize() method of the Geostan library.");
				// GeoStan must initialize before SpatialPlus. A GeoStan failure throws before
				// SpatialPlus is touched.
				result =Geostan.Initialize(_addressConfig.CentrusLicensePassword, _addressConfig.CentrusLicenseFile, _addressConfig.CentrusDatasetPath);
				if (!result)
				{
					//declare a variable to hold the error string
					char[] errorString    = new char[MAXIMUM_ERROR_STRING_SIZE];

					//define a variable to hold the legth of the array
					int errorStringLength = MAXIMUM_ERROR_STRING_SIZE;

					//call getErrorString method of the geostan DLL
					Geostan.GetErrorString(errorString, errorStringLength);

					//create a new string using the Error String array
					string errorDescription = new string(errorString);

					//write into the Log File
					Log.Write(LogLevel.ERROR, errorDescription.Trim('\0'));

					//throw a Soap Exception with the Error Description 
					//to the client application
					throw new MercurySoapException(errorDescription.Trim('\0'), Context);
				}

				//Set the Result to False.
				//Re-Initialize the result variable to FALSE.
				result							  = false;
				//Call the SpatialPlus Initialize method.
				Log.Write(LogLevel.DEBUG, "Delivery Address Verification Web Service: Calling the Initialize() method of the SpatialPlus library.");
				result = SpatialPlus.Initialize(_addressConfig.CentrusLicensePassword, _addressConfig.CentrusLicenseFile);
				if(!result)
				{
					//Declare a character array of size 1024.
					char[] errorString = new char[MAXIMUM_ERROR_STRING_SIZE];

					int errorStringLength = MAXIMUM_ERROR_STRING_SIZE;

					//Call the GetErrorString method of the SpatialPlus DLL.
					SpatialPlus.GetErrorString(errorString, errorStringLength);

					//Create a new string variable using the above character array.
					string errorDescription		 = new string(errorString);
					Log.Write(LogLevel.ERROR, errorDescription.Trim('\0'));

					//throw a SOAP exception with the error description to the client application.
					throw new MercurySoapException(errorDescription.Trim('\0'), Context);						
				}
			}//end try
			catch(SoapException soapException)
			{
				throw new MercurySoapException(soapException.Message, Context, soapException);
			}
			catch(Exception exception)
			{
				// Other errors are logged and thrown as well, so the constructor does not mark the
				// libraries initialized and the next construction initializes them again.
				errorStr = MercuryException.GetErrorDescription(MercuryErrorCode.Unknown);

				//write the Exception in to the log file
				Log.Write(LogLevel.ERROR, errorStr, exception);

				throw new MercurySoapException(errorStr, Context, exception);
			}
			//No Finally block as we do not require a Clean up.

		}

		private void CreateMIF_MID_Files(string fileContents, string fileName)
		{

			try
			{
				//Create the MIF File,
				if (System.IO.File.Exists(fileName))
				{
					Log.Write(LogLevel.DEBUG, "Delivery Address Verification Web Service: MIF/MID File already exists. Therefore, delete the existing file.");
					System.IO.File.Delete(fileName);
				}

				// A failed write is logged, not thrown. The zone is still listed, and its map
				// lookup may then fail or find nothing.
				StreamWriter mifMidWriter = new StreamWriter(fileName);
				//write the contents into the file
				
				mifMidWriter.Write(fileContents);
				mifMidWriter.Flush();
				mifMidWriter.Close();

				//set the writer object to null
				mifMidWriter = null;
			}//end try
			catch (Exception exception)
			{
				//get the error message from the resource file
				string errorMessage = MercuryException.GetErrorDescription(MercuryErrorCode.Unknown);

				//write the exception in the log file
				Log.Write(LogLevel.ERROR, errorMessage, exception);
			}
		}

		private bool CompareAddresses(MatchedAddress addressOne, MatchedAddress addressTwo)
		{
			// Two addresses are equal only when all nine fields match after trimming. Case
			// matters.
			if( addressOne.FirmName.Trim()     == addressTwo.FirmName.Trim()     &&
				 addressOne.AddressLine1.Trim() == addressTwo.AddressLine1.Trim() &&
				 addressOne.AddressLine2.Trim() == addressTwo.AddressLine2.Trim() &&
				 addressOne.City.Trim()         == addressTwo.City.Trim()         &&
				 addressOne.State.Trim()        == addressTwo.State.Trim()        &&
				 addressOne.PostalCode.Trim()   == addressTwo.PostalCode.Trim()   &&
				 addressOne.Country.Trim()      == addressTwo.Country.Trim()      &&
				 addressOne.Latitude.Trim()     == addressTwo.Latitude.Trim()     &&
				 addressOne.Longitude.Trim()    == addressTwo.Longitude.Trim())
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// This is a private method that identifies the country (USA/CANADA) based 
		/// upon the length of the input Postal Code
		/// </summary>
		/// <param name="postalCode">postal code as a ref parameter</param>
		/// <returns>the country corresponding to the passed postal code</returns>
		private string IdentifyCountryFromPostalCode(ref string postalCode)
		{
			string country = string.Empty;
			bool isValidPostalCode = false;

			//Check for correct Postal Code.
			//Check for the first occurence of the length of 5 with ZIP code:
			//a) Postal code should have the length of 5.
			//b) Only numerals are acceptable
			for (int index = 0; index < 5; index++)
			{
				// Five leading digits mean USA, and the code is cut to 5 characters.
				if ((postalCode[index] <= '9') && (postalCode[index] >= '0'))
				{					
					isValidPostalCode = true;
				}
				else
				{
					isValidPostalCode = false;
					break;
				}
			}


			if (isValidPostalCode)
			{
				country = "USA";				
				postalCode = postalCode.Substring(0, 5);
			}
			else
			{
				//Check for the second occurrence of the length of 6 with CANADA code:
				//a) First character should be a character
				//b) Second character should be a numeral
				//c) Third character should be a character
				//d) Fourth character should be a numeral
				//e) Fifth character should be a character
				//f) Sixth character should be a numeral
				for (int index = 0; index <= 5; index+=2)
				{
					if ((index + 1 < postalCode.Length) && ((postalCode[index] > '9') || (postalCode[index] < '0')))
					{
						if ((postalCode[index + 1] <= '9') && (postalCode[index + 1] >= '0'))  
						{
							isValidPostalCode = true;
						}
						else
						{
							isValidPostalCode = false;
							break;
						}
					}
					else
					{
						isValidPostalCode = false;
                  break;
					}
				}

				if (isValidPostalCode)
				{
					country			= "CANADA";
					postalCode		= postalCode.Substring(0, 6);					
				}
            else
            {
               //Check for the third occurrence of the length of 6 with CANADA code:
               //a) First character should be a character
               //b) Second character should be a numeral
               //c) Third character should be a character
               //d) Fourth character should be a blank
               //e) Fifth character should be numeral
               //f) Sixth character should be a character
               //Seventh character should be a number
               if ((postalCode.Length >= 7) && ((postalCode[0] > '9') || (postalCode[0] < '0')))
               {
                  if ((postalCode[1] <= '9') && (postalCode[1] >= '0'))  
                  {
                     if ((postalCode[2] > '9') || (postalCode[2] < '0'))       
                     {
                        if (postalCode[3] == ' ')
                        {
                           if ((postalCode[4] <= '9') && (postalCode[4] >= '0'))  
                           {
                              if ((postalCode[5] > '9') || (postalCode[5] < '0'))       
                              {
                                 if ((postalCode[6] <= '9') && (postalCode[6] >= '0'))  
                                 {
                                    country			= "CANADA";
                                    postalCode		= postalCode.Substring(0, 7); 
                                 }
                              }
                           }
                        }
                     }
                  }
               }
            }
			}
			return country;
		}

		/// <summary>
		/// This method compares two Canadian postal code values.  One of the values is
		/// the zone value and the other is derived from the target address.  Therefore,
		/// we have to solve the various problems of space and case in the comparison.
		/// </summary>
		/// <param name="zonePostalCode">the postal code stored against the zone</param>
		/// <param name="addressPostalCode">the postal code stored against the target address</param>
		/// <returns>true if they point to the same address, else false</returns>
		private bool CompareCanadianPostalCodes(string zonePostalCode, string addressPostalCode)
		{
			bool match = false;
			//need to have two intexes, because it is possible that same behavior will
			//not be returned from Canada and USA.  Someplace they expect a space, someplace
			//they do not.
			int zoneIndex			 = 0;
			int addressPostalIndex = 0;

			//first do a more efficient search that compares all the values with no moving
			//of context
			//get check the easiest case, that they are the same length and exactly the same
			//contents as strings.
			if ((zonePostalCode.Length == 6) && (addressPostalCode.Length == 6))
			{
				//good enough for me, these things must be exactly the same as
				//the case of A vs. A doesn't matter
				if (zonePostalCode == addressPostalCode)
				{
					match = true;
				}
			}
			else
			{
				//now we have to relax things a bit to allow for the possibility of a space being included
				if ((zonePostalCode.Length >= 6) && (addressPostalCode.Length >= 6))
				{	
					// Longer strings are compared only up to the last character of the code.
					// Anything after it is ignored.
					if ((zonePostalCode[0] == addressPostalCode[0]) &&
						 (zonePostalCode[1] == addressPostalCode[1]) &&
						 (zonePostalCode[2] == addressPostalCode[2]))
					{
						//they compare at this level at which point we want to
						//test for the space in the lenght
						if (zonePostalCode[3] == ' ')
						{
							zoneIndex = 1;
						}

						if (addressPostalCode[3] == ' ')
						{
							addressPostalIndex = 1;
						}

						if ((zonePostalCode[3 + zoneIndex]   == addressPostalCode[3 + addressPostalIndex]) &&
							 (zonePostalCode[4 + zoneIndex]   == addressPostalCode[4 + addressPostalIndex]) &&
							 (zonePostalCode[5 + zoneIndex]   == addressPostalCode[5 + addressPostalIndex]))
						{
							match = true;
						}
					}
				}
			}

			return match;
		}//end CompareCanadianPostalCodes


		private void SwapAddressLines(string originalAddressLine1, MatchedAddress[]  matchingAddresses)
		{
			// this is a safty precaution in case a user passes crap to this method
				originalAddressLine1 = originalAddressLine1.Trim();

				string tempAddress = null;
				char[] sep= {' ' , ','};
                
				bool matchFound = false;

				// create an argument array to get the individual items in the address
				string[] firstAddressParts = originalAddressLine1.Split(sep);

				// For each candidate, the lines are swapped when any non-empty word of the
				// original line 1 appears inside the candidate's trimmed line 2. Words are split
				// on spaces and commas, and matching is by substring, so "5" matches inside "15".
				for (int i = 0 ; i < matchingAddresses.Length ; i++)
				{
					matchFound = false;

					// for each word of the address check to see if it is included in the address
					foreach (string part in firstAddressParts)
					{
						// if it is included then they were swapped somewhere in the
						// abyss of time so swap them
						if ( matchingAddresses [i].AddressLine2.Trim().Contains(part) == true  && part.Length > 0)
						{
							matchFound = true;
							break;
						}
					}

					// if a match was found then swap it
					if (matchFound == true)
					{
						tempAddress = matchingAddresses [i].AddressLine2;
						matchingAddresses [i].AddressLine2 = matchingAddresses[i].AddressLine1;
						matchingAddresses [i].AddressLine1 = tempAddress;				
					}
				}
		}
		#endregion



	}
}
