using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;

using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Components.Email;

namespace CALBETEC.Mercury.WebServices
{
	[WebService(Namespace="http://florist.example/webservices/", Description="Mercury 5.1 - Email Web Service")]
	public class Email : WebServiceBase
	{
        private const string DOC_CENTER_XSL_PATH = @"DocCenter\xsl\";
        private const string DOC_CENTER_XSL_EXT = ".xsl";
		public Email()
		{
			InitializeComponent();
		}

		#region Component Designer generated code
		
		//Required by the Web Services Designer 
		private IContainer components = null;
				
		private void InitializeComponent()
		{
		}

		private static bool IsInFolder(string baseFolder, string path)
		{
			string fullBase = System.IO.Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
			// Adding a trailing separator makes the prefix test match whole folder names. Without
			// it, a base of "C:\App\xsl" would also accept "C:\App\xslOther\a.xsl".
			if (!fullBase.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
			{
				fullBase += System.IO.Path.DirectorySeparatorChar;
			}
			// GetFullPath resolves ".." segments first, so a template name such as "..\..\x.xsl"
			// is judged by where it really points, not by how it is spelled.
			string fullPath = System.IO.Path.GetFullPath(path);
			return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
		}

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
        /// This method adds and sends a new email or fax to the component services.
        /// If there is a "SendDate" in the dto (for schedule sending), the dto has to be set for 
        /// database consumption.
        /// Else this function is just a pass thru.
        /// </summary>
        /// <param name="emailData">EmailInfo</param>
        /// <returns>bool</returns>
		[WebMethod]
		[SoapHeader("Authentication",Direction=SoapHeaderDirection.In)]
        public bool SendEmail(EmailInfo emailData)
        {
            TimingStart();
			Log.Write(LogLevel.DEBUG, "Email.asmx::SendEmail is checking Authentication for caller.");
			CheckSoapAuthentication(this.Authentication, Context);
			bool retVal = false;
            try
            {
                // When the module is not licensed, nothing is sent and false is returned, with no
                // error.
                if(WebServiceUtil.IsModuleLicensed(Context,LicenseModule.FaxAndEmail)) 
                {
                    Log.Write(LogLevel.DEBUG, "Email.asmx::SendEmail FaxAndEmail Module is licensed.  Loading XML data for Email Dataset...");

                    // Merge Data Paramater [merge data]
                    XmlDocument MergeData = new XmlDocument();
                    // With no resolver, external DTDs and entities in the caller-supplied merge
                    // XML are not fetched.
                    MergeData.XmlResolver = null;
                    MergeData.LoadXml(emailData.MergeDataXML);	

                    // Create Email DataSet
                    EmailDataAccess eda = new EmailDataAccess();
                    EmailDataSet ds = eda.Create();
                    EmailDataSet.EMAILRow r = ds.EMAIL.NewEMAILRow();
                
                    // Email Recipient Information
                    r.RECIPIENT_ADDRESS = emailData.RecipientEmailAddress;     
                    r.RECIPIENT_NAME = emailData.RecipientName;

                    // Sender (From) Information
                    r.SENDER_ADDRESS = emailData.SenderEmailAddress;     
                    r.FROM_ALIAS = emailData.SenderEmailAlias;

                    // Email Subject
                    string tmpSubject = string.Empty;
                    // The trimmed value is used only to test for blank input. When a subject is
                    // given, it is stored untrimmed.
                    tmpSubject = emailData.Subject.Trim();
                    if (tmpSubject.Length>0)
                    {
                        r.SUBJECT = emailData.Subject;
                    }
                    else
                    {
                        // Merge Template Paramater [template name].
                        // Error Check for Document Center file extension. .XSL
                        string templateFileName = string.Empty;
                        templateFileName = emailData.TemplateName.ToString();
                        // Names that already end in ".xsl" are used as given. Any other name gets
                        // the extension appended, so "Invoice" becomes
                        // "<app>DocCenter\xsl\Invoice.xsl".
                        if (templateFileName.EndsWith(DOC_CENTER_XSL_EXT)) 
                        {	
                            // Doc Center Templates
                            templateFileName = LocalConfiguration.GetMercuryApplicationPath() + DOC_CENTER_XSL_PATH + templateFileName;
                        }
                        else
                        {
                            // System Letters Templates (and most all others)
                            templateFileName = LocalConfiguration.GetMercuryApplicationPath() + DOC_CENTER_XSL_PATH + templateFileName + DOC_CENTER_XSL_EXT;
                        }

                        Log.Write(LogLevel.DEBUG, "templateFileName value [{0}]", templateFileName);
                        // This check comes after the path is built and before any file access, so
                        // no template outside DocCenter\xsl is ever opened.
                        if (!IsInFolder(LocalConfiguration.GetMercuryApplicationPath() + DOC_CENTER_XSL_PATH, templateFileName))
                        {
                            Log.Write(LogLevel.ERROR, "An error occurred in MergeDocument method the XSL file is outside the template folder [{0}]", templateFileName);
                            throw new MercuryException("Unable to execute a merge document the XSL file is not in the template folder.");
                        }
                        if (!System.IO.File.Exists(templateFileName))
                        {
                            Log.Write(LogLevel.ERROR, "An error occurred in MergeDocument method the XSL file missing [{0}]", templateFileName);
                            throw new MercuryException("Unable to execute a merge document the XSL file missing.");
                        }

                        // Initialize Strings
                        string tmpEmailSubject = string.Empty;

                        // Create XmlDocument
                        XmlDocument xslDoc = new XmlDocument();
                        // The template is also loaded without resolving external references.
                        xslDoc.XmlResolver = null;

                        // Load the contents of an xml or xslt file
                        xslDoc.Load(templateFileName);

                        // Edit the XML Nodes
                        XmlNode root = xslDoc.DocumentElement;
                        // The subject comes from the template's html/head/title element. This path
                        // is searched from the document root, so the title can sit anywhere under
                        // an html element. A template without one leaves the subject unset.
                        XmlNode node = root.SelectSingleNode("//html/head/title");
                        if (node != null)
                        {
                            tmpEmailSubject = node.InnerText;
                        }

                        // Check for Subject
                        if (tmpEmailSubject.Length > 0)
                        {
                            r.SUBJECT = tmpEmailSubject;
                        }
                    }

                    // (CC) Carbon Copy Email Addresses
                    r.CC_ADDRESS = emailData.CCEmailAddress;

                    // (BCC) Blind Carbon Copy Email Addresses
                    r.BCC_ADDRESS = emailData.BCCEmailAddress;

                    // Email Description
                    r.DESCRIPTION = emailData.Description;

                    // Reference Number
                    r.REFERENCE_NUMBER = emailData.ReferenceNumber;

                    // Add new Row to DataSet
                    ds.EMAIL.AddEMAILRow(r);

                    // Email Manager
                    EmailManager em = new EmailManager();

                    // Send Email Now or Schedule for (Later)
                    if(emailData.SendDate == System.DateTime.MinValue) 
                    {
                        Log.Write(LogLevel.DEBUG, "Email.asmx::SendEmail::Sending Email NOW...");
                        retVal = em.SendEmail(ds, MergeData.DocumentElement, emailData.TemplateName, emailData.Attachments);
                    }
                    else
                    {
                        Log.Write(LogLevel.DEBUG, "Email.asmx::SendEmail::Adding Email to Schedule Queue...");
                        retVal = em.SendEmail(ds, emailData.SendDate, MergeData.DocumentElement, emailData.TemplateName, emailData.Attachments);
                    }
                }
            }
            catch(MercuryException ex) 
            {
                throw new MercurySoapException(Resources.GetString("ERROR_UPDATING_DATA"), Context, ex);
            } 
            catch(Exception ex) 
            {
                Log.Write(LogLevel.ERROR, "Unexpected error occured.", ex);
                MercuryException mex = new MercuryException(MercuryErrorCode.UnknownError);
                throw new MercurySoapException(Resources.GetString("ERROR_UPDATING_DATA"), Context, mex);
            }
            // Timing is recorded only on success, because every failure path throws before this
            // line.
            TimingStop("SendEmail");	
			return retVal;
        }
		

		/// <summary>
		/// This method is used to load any email records that need to be processed.
		/// </summary>
		/// <returns>A data set that can be used to populate the email job queue.</returns>
		[WebMethod]
		[SoapHeader("Authentication",Direction=SoapHeaderDirection.In)]
		public EmailDataSet LoadEmailJobs()
		{
            TimingStart();
			CheckSoapAuthentication(this.Authentication, Context);
			EmailDataSet ds = null;
            EmailDataAccess eda = null;
			try
			{
                // When the module is not licensed, null is returned instead of a data set.
                if(WebServiceUtil.IsModuleLicensed(Context,LicenseModule.FaxAndEmail)) 
                {
                    eda = new EmailDataAccess();
                    ds = eda.Load();
                }
                TimingStop("LoadEmailJobs");
                return ds;
			} 
			catch(MercuryException ex) 
			{
				throw new MercurySoapException(Resources.GetString("ERROR_LOADING_DATA"), Context, ex);
			} 
			catch(Exception ex) 
			{
				Log.Write(LogLevel.ERROR, "Unexpected error occured.", ex);
				MercuryException mex = new MercuryException(MercuryErrorCode.UnknownError);
				throw new MercurySoapException(Resources.GetString("ERROR_LOADING_DATA"), Context, mex);
			}
		}


        /// <summary>
        /// This method deletes an email from the database.
        /// </summary>
        /// <param name="emailID">Email ID</param>
        /// <returns>true/false</returns>
        [WebMethod]
        [SoapHeader("Authentication",Direction=SoapHeaderDirection.In)]
        public bool DeleteEmail(
            int emailID)
        {
            TimingStart();
			CheckSoapAuthentication(this.Authentication, Context);
            bool retVal = false;
            try
            {
                // When the module is not licensed, nothing is deleted and false is returned.
                if(WebServiceUtil.IsModuleLicensed(Context,LicenseModule.FaxAndEmail)) 
                {
                    EmailManager em = new EmailManager();
                    retVal = em.DeleteEmail(emailID);   
                }
                TimingStop("DeleteEmail");	
                return retVal;
            } 
            catch(MercuryException ex) 
            {
                throw new MercurySoapException(Resources.GetString("ERROR_DELETING_DATA"), Context, ex);
            } 
            catch(Exception ex) 
            {
                Log.Write(LogLevel.ERROR, "Unexpected error occured.", ex);
                MercuryException mex = new MercuryException(MercuryErrorCode.UnknownError);
                throw new MercurySoapException(Resources.GetString("ERROR_DELETING_DATA"), Context, mex);
            }
        }


        /// <summary>
        /// This method is also used to retrigger an email for reprocessing.
        /// </summary>
        /// <param name="emailID">Email ID (int)</param>
        /// <returns>true/false</returns>
        [WebMethod]
        [SoapHeader("Authentication",Direction=SoapHeaderDirection.In)]
        public bool RetryEmail(
            int emailID)
        {
            TimingStart();
			CheckSoapAuthentication(this.Authentication, Context);
			bool retVal = false;
            try
            {
                // When the module is not licensed, nothing is retried and false is returned.
                if(WebServiceUtil.IsModuleLicensed(Context,LicenseModule.FaxAndEmail)) 
                {
                    EmailManager em = new EmailManager();
                    retVal = em.RetryEmail(emailID);   
                }
                TimingStop("RetryEmail");	
                return retVal;
            } 
            catch(MercuryException ex) 
            {
                throw new MercurySoapException(Resources.GetString("ERROR_UPDATING_DATA"), Context, ex);
            } 
            catch(Exception ex) 
            {
                Log.Write(LogLevel.ERROR, "Unexpected error occured.", ex);
                MercuryException mex = new MercuryException(MercuryErrorCode.UnknownError);
                throw new MercurySoapException(Resources.GetString("ERROR_UPDATING_DATA"), Context, mex);
            }
        }


        /// <summary>
        /// This method is used to update an email address given the emailID and the updateDate.
        /// Both of these arguments exist in an EmailDataSet.EMAILRow already.  The updateDate
        /// is used primarily to ensure that an email that has been recently modified isn't updated
        /// if a user deletes is working with stale email data.
        /// </summary>
        /// <param name="emailID">ID for the email that should be updated.</param>
        /// <param name="recipientAddress">The new email address.</param>
        /// <param name="updateDate">The date that will be compared with the database for concurrency checking.</param>
        /// <returns>An email data set.</returns>
        [WebMethod]
        [SoapHeader("Authentication",Direction=SoapHeaderDirection.In)]
        public EmailDataSet UpdateEmailAddress(
            int emailID,
            string recipientAddress,
            DateTime updateDate)
        {
            TimingStart();
			CheckSoapAuthentication(this.Authentication, Context);
			EmailDataSet ds = null;
			bool error = false;
			string errorMessage = null;
            try
            {
                if(WebServiceUtil.IsModuleLicensed(Context,LicenseModule.FaxAndEmail)) 
                {
                    EmailDataAccess eda = new EmailDataAccess();
                    ds = eda.LoadByEmailID(emailID);
					// An unknown ID yields an empty table, not an exception, so it is turned into
					// a "no matching record" error.
					if ( ds.EMAIL == null || ds.EMAIL.Rows.Count == 0 )
					{
						Log.Write(LogLevel.ERROR, "No email record exists for id {0}.", emailID);
						error = true;
						errorMessage = Resources.GetString("ERROR_NO_MATCHING_RECORD");
					}
					// Each check runs only while no earlier check has failed, so the first failure
					// decides the message: missing record, then stale data, then locked status.
					if ( !error )
					{
						EmailDataSet.EMAILRow row = (EmailDataSet.EMAILRow) ds.EMAIL.Rows[0];
						// Both dates are compared as "s" sortable strings, so only year through
						// seconds must match. Fractional seconds and DateTimeKind are ignored, so
						// 10:15:30.120 and 10:15:30.870 count as equal.
						if ( row.UPDATE_DATE.ToString("s") != updateDate.ToString("s") )
						{
							Log.Write(LogLevel.ERROR, "The email record for id {0} has been recently updated.  Your client data is stale, please refresh it and try again.", emailID);
							error = true;
							errorMessage = Resources.GetString("ERROR_RECORD_OUT_OF_SYNCH");
						}
						if ( !error )
						{
							// Emails in Pending or Unknown status are rejected as locked, and
							// their address is never changed.
							if ( row.EMAIL_STATUS_ID == (int) EmailDataAccess.EmailStatus.Pending ||
								row.EMAIL_STATUS_ID == (int) EmailDataAccess.EmailStatus.Unknown )
							{
								Log.Write(LogLevel.ERROR, "The email record for id {0} can not be modified since it is either already pending or has already been completed.  It currently has a status of {1}.", emailID, row.EMAIL_STATUS_ID);
								error = true;
								errorMessage = Resources.GetString("ERROR_RECORD_LOCKED");
							}
						}
						if ( !error )
						{
							// Only the recipient address changes. The row keeps the values loaded
							// above, so the save writes back the same record that was checked.
							row.RECIPIENT_ADDRESS = recipientAddress;
							if ( !eda.Save(ds) )
							{
								// When Save returns false, the column errors on the table are
								// gathered into the exception text so the reason reaches the log.
								string errors = "Unable to update this email: \r\n" + MercuryDataComponentBase.RetrieveColumnErrors(ds.EMAIL);
								throw new MercuryException(errors, MercuryErrorCode.UnknownError);
							}
						}
					}
                }
			} 
            catch(MercuryException ex) 
            {
                throw new MercurySoapException(Resources.GetString("ERROR_UPDATING_DATA"), Context, ex);
            } 
            catch(Exception ex) 
            {
                Log.Write(LogLevel.ERROR, "Unexpected error occured.", ex);
                MercuryException mex = new MercuryException(MercuryErrorCode.UnknownError);
                throw new MercurySoapException(Resources.GetString("ERROR_UPDATING_DATA"), Context, mex);
            }
			TimingStop("UpdateEmailAddress");
			// The returned data set holds the updated row as saved.
			if ( !error )
			{
				return ds;
			}
			// Validation failures are thrown here, outside the try, so the caller gets the
			// specific message (no record, stale, locked) instead of having it replaced by the
			// generic ERROR_UPDATING_DATA wrapper.
			throw new MercurySoapException(errorMessage, Context);
        }  
	}
}
