using System;
using System.Xml;
using System.ComponentModel;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Data;
using CALBETEC.Mercury.Components.Fax;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.WebServices.Util;

namespace CALBETEC.Mercury.WebServices
{
	/// <summary>
	/// Fax services for accessing fax tasks.
	/// </summary>
	[WebService(Namespace="http://fax.example/webservices/", Description="Mercury 5.1 - Fax Web Service")]
	public class Fax : WebServiceBase
	{
		private System.ComponentModel.IContainer components = null;
		//constructor
		public Fax()
		{
			InitializeComponent();
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only managed components are released, and only on an explicit Dispose, not during
			// finalization.
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);		
		}
		#endregion

		/// <summary>
		/// Create a fax record to be sent out.
		/// </summary>
		/// <param name="faxData">An object containing all data necessary to create the fax.</param>
		/// <returns>True if the fax is created, false otherwise.</returns>
		/// <remarks>If a send date is not specified, the current date/time will be used.</remarks>
		[WebMethod, SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public bool SendFax(FaxInfo faxData)
		{
			TimingStart();
			// Authentication is checked before the try, so its failures are not wrapped by the
			// catch blocks below.
			CheckSoapAuthentication(Authentication, Context);

			bool isFaxSent = false;

			try
			{
				// When the fax module is not licensed, nothing is done and false is returned
				// rather than an error.
				if (WebServiceUtil.IsModuleLicensed(Context, LicenseModule.FaxAndEmail))
				{
					//Load the xml.
					XmlDocument xml = new XmlDocument();
					// Clearing the resolver stops external entities and DTDs in client-supplied
					// merge data from being fetched while it is parsed.
					xml.XmlResolver = null;
					// Malformed or null merge data throws here, before any fax row is built, and
					// reaches the client as ERROR_UPDATING_DATA through the general catch.
					xml.LoadXml(faxData.MergeDataXML);

					FaxDataAccess dataAccess = new FaxDataAccess();
					FaxDataSet faxDataSet = dataAccess.Create();
					FaxDataSet.FAXRow faxRow = faxDataSet.FAX.NewFAXRow();
					faxRow.RECIPIENT_FAX_NUMBER = faxData.RecipientFaxNumber;
					faxRow.RECIPIENT_NAME = faxData.RecipientName;
					faxRow.SENDER_NAME = faxData.SenderName;
					faxRow.DESCRIPTION = faxData.Description;
					faxRow.REFERENCE_NUMBER = faxData.ReferenceNumber;
					faxDataSet.FAX.AddFAXRow(faxRow);

					FaxManager manager = new FaxManager();
					// DateTime.MinValue stands for "no send date given", so the overload without a
					// date is used and the current date/time applies.
					if (faxData.SendDate == DateTime.MinValue)
					{
						isFaxSent = manager.SendFax(faxDataSet, xml.DocumentElement, faxData.TemplateName,faxData.Documents);
					}
					else
					{
						isFaxSent = manager.SendFax(faxDataSet, faxData.SendDate, xml.DocumentElement, faxData.TemplateName,faxData.Documents);
					}
				}
			}
			catch (MercuryException mex)
			{
                string message = Resources.GetString("ERROR_UPDATING_DATA");
                Log.Write(LogLevel.FatalError, message, mex);
				throw new MercurySoapException(message, Context, mex);
			}
			catch(Exception ex)
			{
                // Unexpected exceptions are logged in full, but the client receives only a generic
                // UNKNOWN_ERROR with the resource message, not the original details.
                Log.Write(LogLevel.FatalError, "Unexpected error occurred.", ex);
				MercuryException mex = new MercuryException(MercuryErrorCode.UNKNOWN_ERROR);
				throw new MercurySoapException(Resources.GetString("ERROR_UPDATING_DATA"), Context, mex);
			}

			// TimingStop is skipped whenever an exception is thrown, so only successful calls are
			// timed.
			TimingStop("SendFax");
			return isFaxSent;
		}

		/// <summary>
		/// Load all current fax tasks in the database.
		/// </summary>
		/// <returns>Data set containing all data for the fax tasks.</returns>
		[WebMethod, SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public FaxDataSet LoadFaxTasks()
		{
			TimingStart();
			CheckSoapAuthentication(Authentication, Context);

			FaxDataSet faxDataSet = null;

			try
			{
				// An unlicensed module returns a null data set instead of an empty one, so callers
				// must handle null.
				if (WebServiceUtil.IsModuleLicensed(Context, LicenseModule.FaxAndEmail))
				{
					FaxDataAccess dataAccess = new FaxDataAccess();
					faxDataSet = dataAccess.Load();
				}

				TimingStop("LoadFaxTasks");
				return faxDataSet;
			}
			catch (MercuryException mex)
			{
                string message = Resources.GetString("ERROR_LOADING_DATA");
                Log.Write(LogLevel.FatalError, message, mex);
				throw new MercurySoapException(message, Context, mex);
			}
			catch(Exception ex)
			{
                Log.Write(LogLevel.FatalError, "Unexpected error occurred.", ex);
				MercuryException mex = new MercuryException(MercuryErrorCode.UNKNOWN_ERROR);
				throw new MercurySoapException(Resources.GetString("ERROR_LOADING_DATA"), Context, mex);
			}
		}
        
		/// <summary>
		/// Delete a fax with the given ID.
		/// </summary>
		/// <param name="faxID">Identifier for the fax to delete.</param>
		/// <returns>True if the fax was deleted, false otherwise.</returns>
		[WebMethod, SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public bool DeleteFax(int faxID)
		{
			TimingStart();
			CheckSoapAuthentication(Authentication, Context);

			bool isDeleted = false;
			
			try
			{
				if (WebServiceUtil.IsModuleLicensed(Context, LicenseModule.FaxAndEmail))
				{
					FaxManager manager = new FaxManager();
					isDeleted = manager.DeleteFax(faxID);
				}

				TimingStop("DeleteFax");
				return isDeleted;
			}
			catch (MercuryException mex)
			{
                string message = Resources.GetString("ERROR_DELETING_DATA");
                Log.Write(LogLevel.FatalError, message, mex);
				throw new MercurySoapException(message, Context, mex);
			}
			catch(Exception ex)
			{
                Log.Write(LogLevel.FatalError, "Unexpected error occurred.", ex);
				MercuryException mex = new MercuryException(MercuryErrorCode.UNKNOWN_ERROR);
				throw new MercurySoapException(Resources.GetString("ERROR_DELETING_DATA"), Context, mex);
			}
		}

		/// <summary>
		/// Retry sending the fax with the given ID.
		/// </summary>
		/// <param name="faxID">Identifier for the fax.</param>
		/// <returns>True if the resend was successful, false otherwise.</returns>
		[WebMethod, SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public bool RetryFax(int faxID)
		{
			TimingStart();
			CheckSoapAuthentication(Authentication, Context);

			bool isFaxResent = false;
			
			try
			{
				if (WebServiceUtil.IsModuleLicensed(Context, LicenseModule.FaxAndEmail))
				{
					FaxManager manager = new FaxManager();
					isFaxResent = manager.RetryFax(faxID);
				}

				TimingStop("RetryFax");
				return isFaxResent;
			}
			catch (MercuryException mex)
			{
                string message = Resources.GetString("ERROR_UPDATING_DATA");
                Log.Write(LogLevel.FatalError, message, mex);
				throw new MercurySoapException(message, Context, mex);
			}
			catch(Exception ex)
			{
                Log.Write(LogLevel.FatalError, "Unexpected error occurred.", ex);
				MercuryException mex = new MercuryException(MercuryErrorCode.UNKNOWN_ERROR);
				throw new MercurySoapException(Resources.GetString("ERROR_UPDATING_DATA"), Context, mex);
			}
		}

		/// <summary>
		/// Update the phone number for the fax with the given ID.
		/// </summary>
		/// <param name="faxID">Identifier for the fax.</param>
		/// <param name="faxNumber">New number to use.</param>
		/// <param name="lastUpdateDate">Original update datetime for the row.</param>
		/// <returns>The updated dataset</returns>
		[WebMethod, SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public FaxDataSet UpdateFaxNumber(int faxID, string faxNumber, DateTime lastUpdateDate)
		{
			TimingStart();
			CheckSoapAuthentication(Authentication, Context);

			FaxDataSet faxDataSet = null;
			bool isError = false;
			string errorMessage = null;
			
			try
			{
				// When unlicensed, isError stays false and the method returns null.
				if (WebServiceUtil.IsModuleLicensed(Context, LicenseModule.FaxAndEmail))
				{
					FaxDataAccess faxDataAccess = new FaxDataAccess();
					faxDataSet = faxDataAccess.Load(faxID);

					// A missing or empty FAX table means no record has this ID. The row is read
					// only after this check, so Rows[0] is never reached on an empty table.
					if (faxDataSet.FAX == null || faxDataSet.FAX.Rows.Count == 0)
					{
						Log.Write(LogLevel.FatalError, "No fax record exists for ID {0}.", faxID);
						isError = true;
						errorMessage = Resources.GetString("ERROR_NO_MATCHING_RECORD");
					}

					if (!isError)
					{
                        // Only the first row is used, since the load is by a single faxID.
                        FaxDataSet.FAXRow faxRow = (FaxDataSet.FAXRow)faxDataSet.FAX.Rows[0];
						// Both sides are compared as sortable "s" strings, which stop at whole
						// seconds, so a client timestamp that differs only in fractions of a
						// second still counts as current. Any other difference means the row
						// changed since the client loaded it, and the update is refused.
						if (faxRow.UPDATE_DATE.ToString("s") != lastUpdateDate.ToString("s"))
						{
							Log.Write(LogLevel.FatalError, "The fax record for ID {0} has been recently updated.  Your client data is stale, please refresh it and try again.", faxID);
							isError = true;
							errorMessage = Resources.GetString("ERROR_RECORD_OUT_OF_SYNCH");
						}

						if (!isError)
						{
							// Statuses 0, 1 and 2 are treated as locked: the log text describes
							// them as in process or completed, so the number is changed only for
							// any other status.
							if (faxRow.FAX_STATUS_ID == (int)FaxDataAccess.FaxStatus.Sent || faxRow.FAX_STATUS_ID == (int)FaxDataAccess.FaxStatus.Sending || faxRow.FAX_STATUS_ID == (int)FaxDataAccess.FaxStatus.InProcess)
							{
								Log.Write(LogLevel.FatalError, "The fax record for ID {0} can not be modified since it is either already in process or has already been completed.  It currently has a status of {1}.", faxID, faxRow.FAX_STATUS_ID);
								isError = true;
								errorMessage = Resources.GetString("ERROR_RECORD_LOCKED");
							}
						}

						if (!isError)
						{
							faxRow.RECIPIENT_FAX_NUMBER = faxNumber;

							// A failed save is raised as a MercuryException carrying the column
							// errors. The catch below logs it and sends it on under
							// ERROR_UPDATING_DATA.
							if (!faxDataAccess.Save(faxDataSet))
							{
								string message = "Unable to update this fax: \r\n" + MercuryDataComponentBase.RetrieveColumnErrors(faxDataSet.FAX);
								Log.Write(LogLevel.FatalError, message);
								throw new MercuryException(message, MercuryErrorCode.UNKNOWN_ERROR);
							}
						}
					}
				}
			}
			catch (MercuryException mex)
			{
                string message = Resources.GetString("ERROR_UPDATING_DATA");
                Log.Write(LogLevel.FatalError, message, mex);
				throw new MercurySoapException(message, Context, mex);
			}
			catch(Exception ex)
			{
                Log.Write(LogLevel.FatalError, "Unexpected error occurred.", ex);
				MercuryException mex = new MercuryException(MercuryErrorCode.UNKNOWN_ERROR);
				throw new MercurySoapException(Resources.GetString("ERROR_UPDATING_DATA"), Context, mex);
			}

			// Timing stops before the validation result is checked, so rejected updates are still
			// timed.
			TimingStop("UpdateFaxNumber");

            // Validation failures are held in isError and errorMessage rather than thrown inside
            // the try. This keeps them from being caught and reworded as a generic
            // ERROR_UPDATING_DATA, so the client gets the specific resource message instead.
            if (!isError)
            {
				return faxDataSet;
			}
			else
			{
				Log.Write(LogLevel.FatalError, errorMessage);
				throw new MercurySoapException(errorMessage, Context);
			}


		}
        
        /// <summary>
        /// Formats the phone number by keeping only its digits and separating
        /// the groups with '-', e.g. '(555) 123 4567' becomes '1-555-123-4567'
        /// </summary>
        /// <param name="phoneNumber">the original unformatted phone number</param>
        /// <returns>the formatted phone number</returns>
        private string FormatPhoneNumber(string phoneNumber)
        {
            //Keeps only the digits
            string formattedPhoneNumber = this.DropNonDigits(phoneNumber);

            // Only 7, 10 and 11 digit results are grouped; any other length is returned as bare
            // digits. For example, 5551234 becomes 555-1234 and 15551234567 becomes
            // 1-555-123-4567.
            if (formattedPhoneNumber.Length == 7)
            {
                formattedPhoneNumber = formattedPhoneNumber.Substring(0, 3)
                + @"-" + formattedPhoneNumber.Substring(3);
            }
            
            //Adds '1-' in front and separates the groups with '-'
            else if (formattedPhoneNumber.Length == 10)
            {
                formattedPhoneNumber = @"1-" + formattedPhoneNumber.Substring(0, 3)
                    + @"-" + formattedPhoneNumber.Substring(3, 3)
                    + @"-" + formattedPhoneNumber.Substring(6);
            }

            //Separates the groups with '-'
            else if (formattedPhoneNumber.Length == 11)
            {
                formattedPhoneNumber = formattedPhoneNumber.Substring(0, 1)
                    + @"-" + formattedPhoneNumber.Substring(1, 3)
                    + @"-" + formattedPhoneNumber.Substring(4, 3)
                    + @"-" + formattedPhoneNumber.Substring(7);
            }

            return formattedPhoneNumber;
        }

        /// <summary>
        /// Removes all non-digits from the numbers before formatting.
        /// </summary>
        /// <param name="phoneNumber">unformatted phone number</param>
        /// <returns>the digits of the phone number</returns>
        private string DropNonDigits(string phoneNumber)
        {
            string strippedNumber = string.Empty;

            // A null input yields an empty string rather than an exception.
            if (phoneNumber != null)
            {
                for (int i = 0; i < phoneNumber.Length; i++)
                {
                    // Char.IsNumber accepts any Unicode numeric character, not only ASCII 0-9.
                    if (Char.IsNumber(phoneNumber, i))
                    {
                        strippedNumber += phoneNumber.Substring(i, 1);
                    }
                }
            }

            return strippedNumber;
        }
    }
}
