namespace CALBETEC.Mercury.WebServices
{
	using System;
	using System.Collections;
	using System.Data.SqlClient;
	using System.IO;
	using System.Text;
	using System.Web;
	using System.Web.Services;
	using System.Web.Services.Protocols;
	using System.Xml;

	using Common;
	using Common.Data;
	using Common.Validation;
	using Components.UDA;
	using Components.Replication;

	/// <summary>
	/// A class that implements various web services related to Mercury during the platform migration.
	/// </summary>
	[System.Web.Services.WebService(Description="Mercury 5.1 - Cross Platform Web Service", Namespace="http://ftdi.com/webservices/")]
	public class CrossPlatform : WebServiceBase
	{
		private const string DOC_CENTER_TEMPLATE_LIST_FILENAME = "DOC.XML";

		private const string XSL_FOLDER_NAME = "xsl";
		private const string DOC_CENTER_FAX_COVER_LETTER_TYPE = "Fax Cover Letter";

		private const string DOC_CENTER_ROOT_NODE = "MDDG_DATA";
		private const string DOC_CENTER_MDDG_DOCUMENT_NODE = "MDDG_DOCUMENT";
		private const string DOC_CENTER_DOC_TYPE_NODE = "DOC_TYPE";
		private const string DOC_CENTER_DOC_NAME_NODE = "DOC_NAME";
		private const string DOC_CENTER_DOC_DESC_SHORT_NODE = "DOC_DESCRIPTION_SHORT";
		private const string DOC_CENTER_DOC_DESC_LONG_NODE = "DOC_DESCRIPTION_LONG";

		private const int DEFAULT_REPLICATE_OFFPEAK_HOUR_BEGIN = 19;
		private const int DEFAULT_REPLICATE_OFFPEAK_HOUR_END = 6;
		private const int DEFAULT_REPLICATE_ORDER_TRANSACTION_DELAY = 2000;
		private const int DEFAULT_REPLICATE_ORDER_BATCH_DELAY = 3000;
		private const int DEFAULT_REPLICATE_DBMAINT_DELAY = 2000;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private bool _inReplicationOffpeakPeriod = false;
		private bool _loadedReplicationConfiguration = false;
		private int _replicateOrderTransactionDelay = -1;
		private int _replicateOrderBatchDelay = -1;

		/// <summary>
		/// Standard web service class constructor.
		/// </summary>
		public CrossPlatform()
		{
			//CODEGEN: This call is required by the ASP.NET Web Services Designer
			InitializeComponent();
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
			if(disposing && components != null)
			{
				components.Dispose();
			}
            
			base.Dispose(disposing);
		}

		/// <summary>
		/// Strips off the underscores and file extension from the cover 
		/// letter names.
		/// </summary>
		/// <param name="coverLetterFilename">The file name of the cover letter.</param>
		/// <returns>A formatted name of the cover letter.</returns>
		private string FormatCoverLetterName(string coverLetterFilename)
		{
			string coverLetterName = coverLetterFilename.Replace("_", " ");
			// The index comes from the original name but is applied to the replaced one. This
			// works because each "_" becomes a single space and the length does not change. For
			// example, "Sales_Cover.cov" becomes "Sales Cover", and a name without a dot is only
			// de-underscored.
			int extensionIndex = coverLetterFilename.LastIndexOf(".");

			//Strip off the file extension and return
			if (extensionIndex >= 0)
			{
				coverLetterName = coverLetterName.Substring(0, extensionIndex);
			}

			return coverLetterName;
		}

		/// <summary>
		/// Processes the document list from DOC Center to find any documents that have their doc_type defined as Fax Cover Letter.  
		/// Any elements that meet this criterion are removed from the xml document and then all files found in the DOC CENTER XSL 
		/// folder that end with ".cov" are added as new document elements for further transfer to Advantage.
		/// </summary>
		/// <param name="xmlData">Reference to the xml data to transfer with the desired document center updates.</param>
		/// <param name="docCenterPath">Directory path to the website root folder for Mercury.</param>
		private void ProcessDocumentListForFaxCoverLetters(ref byte[] xmlData, string docCenterPath)
		{
			XmlDocument domTemplateList = new XmlDocument();

			Log.Write(LogLevel.Debug, "Attempting to load the DOC.XML for parsing purposes.");

			try
			{
				// Bytes above 127 decode to '?' under ASCII, and the same encoding is used when
				// the bytes are written back.
				domTemplateList.LoadXml(System.Text.Encoding.ASCII.GetString(xmlData));

				//Find any elements that are fax cover letters and then remove them.  These will be replaced
				//with a full list of all files ending with the .COV extension.
                XmlNodeList removeTemplateSections = domTemplateList.SelectNodes("/" + DOC_CENTER_ROOT_NODE + "/" + DOC_CENTER_MDDG_DOCUMENT_NODE + "[" + DOC_CENTER_DOC_TYPE_NODE + "=" + "\'" + DOC_CENTER_FAX_COVER_LETTER_TYPE + "\'" + "]");

				foreach (XmlNode removeTemplateSection in removeTemplateSections)
				{
					removeTemplateSection.ParentNode.RemoveChild(removeTemplateSection);
				}

				Log.Write(LogLevel.Debug, "Successfully parsed the DOC.XML document and removed any fax cover letter elements.");
			}
			catch (Exception ex)
			{
				//Log the error and abort the transfer
                string errorMessage = "Unable to parse DOC.XML to configure fax cover letters";
                Log.Write(LogLevel.Fatal, errorMessage, ex);
                throw new MercurySoapException(errorMessage, Context, ex);
			}

			try
			{
				Log.Write(LogLevel.Debug, "Searching for files ending with the .COV extension in order to add them to DOC.XML.");

				DirectoryInfo directoryInfo = new DirectoryInfo(docCenterPath + "\\" + XSL_FOLDER_NAME);
				FileInfo[] files = directoryInfo.GetFiles("*.cov");

				if (files.Length > 0)
				{
					Log.Write(LogLevel.Debug, "Found {0} files that end with the .COV extension.  Adding them to DOC.XML.", files.Length.ToString());

                    // A relative path from the document node selects the document element, which
                    // is only the MDDG_DATA root when it is named that way.
                    XmlNode rootNode = domTemplateList.SelectSingleNode(DOC_CENTER_ROOT_NODE);

					//Make sure the root node is still intact before adding the new elements
					if (rootNode != null)
					{
						foreach (FileInfo file in files)
						{
							string coverLetterName = FormatCoverLetterName(file.Name);

							//Create the new elements in the document
							XmlNode mddgDocumentNode = domTemplateList.CreateElement(DOC_CENTER_MDDG_DOCUMENT_NODE);
							XmlNode docTypeNode = domTemplateList.CreateElement(DOC_CENTER_DOC_TYPE_NODE);
							XmlNode docNameNode = domTemplateList.CreateElement(DOC_CENTER_DOC_NAME_NODE);
							XmlNode docDescShortNode = domTemplateList.CreateElement(DOC_CENTER_DOC_DESC_SHORT_NODE);
							XmlNode docDescLongNode = domTemplateList.CreateElement(DOC_CENTER_DOC_DESC_LONG_NODE);

							docTypeNode.InnerText = DOC_CENTER_FAX_COVER_LETTER_TYPE;
							docNameNode.InnerText = coverLetterName;
							docDescShortNode.InnerText = coverLetterName;
							docDescLongNode.InnerText = coverLetterName;

							//Build document node
							rootNode.AppendChild(mddgDocumentNode);
							mddgDocumentNode.AppendChild(docTypeNode);
							mddgDocumentNode.AppendChild(docNameNode);
							mddgDocumentNode.AppendChild(docDescShortNode);
							mddgDocumentNode.AppendChild(docDescLongNode);
						}

						Log.Write(LogLevel.Debug, "Successfully added all fax cover letter files to DOC.XML.");
					}
					else
					{
						//The document template list does not contain the correct root node to insert the new elements.
						Log.Write(LogLevel.Fatal, "The document template file does not contain the correct root element ({0}).  Not able to add any fax cover letter templates to the list.", DOC_CENTER_ROOT_NODE);
					}
				}
				else
				{
					Log.Write(LogLevel.Debug, "Did not find any files ending with the .COV extension.  Not adding any fax cover letters to the DOC.XML.");
				}

				// This line is reached only if the folder scan succeeds. If that step throws,
				// xmlData keeps the caller's original bytes, including the cover letter entries,
				// and no exception is raised.
				xmlData = System.Text.Encoding.ASCII.GetBytes(domTemplateList.InnerXml);
			}
			catch (Exception ex)
			{
				string errorMessage = "Unable to find files ending with the .COV extension.  Not adding any fax cover letter files to the document center template list.";
				Log.Write(LogLevel.Fatal, errorMessage, ex);
			}
		}

		/// <summary>
		/// Determines whether the specified file path resolves to a location inside the specified folder.
		/// </summary>
		/// <param name="filePath">The file path to check.</param>
		/// <param name="folderPath">The folder that must contain the file.</param>
		/// <returns>True if the file path lies within the folder; false if not.</returns>
		private static bool IsPathInsideFolder(string filePath, string folderPath)
		{
			// The trailing separator keeps a sibling such as "C:\docs\xsl2\a.cov" from matching
			// the folder "C:\docs\xsl", and the length test rejects the folder itself. Both sides
			// go through GetFullPath, so ".." segments in the file name are resolved before the
			// comparison.
			string fullFolder = Path.GetFullPath(folderPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullFile = Path.GetFullPath(filePath);
			return fullFile.Length > fullFolder.Length && fullFile.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Registers the passed DOC.XML file with the UDA.
		/// </summary>
		/// <param name="filePath">The directory path that contains the list xml filename.</param>
		private void PublishTemplateListFile(string filePath)
		{
			try
			{
				Log.Write(LogLevel.Debug, "Attempting to register DOC.XML with the UDA.");

				UDA uda = new UDA();
				uda.Authentication = new Authentication();
				uda.Authentication.Username = this.Authentication.Username;
				uda.Authentication.Password = this.Authentication.Password;

				//This will update the Doc_Center.Doc_Center_Update_Log table with an entry that tells Advantage to pick it up on the next RUN_MEEC_TRANSER transfer process
				if (!uda.AddFilesToQueue(UDATransferType.DocCenterTemplateList, new string[] {filePath}, false))
				{
					Log.Write(LogLevel.Fatal, "Unable to register the Document Center Template List file with the UDA.  However, changes from Advantage have been saved successfully.");
				}
				else
				{
					Log.Write(LogLevel.Debug, "Successfully registered the DOC.XML file with the UDA.");
				}
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.Fatal, "Unable to transfer the update Document Center Template List file to Advantage.", ex);
			}
		}

		/// <summary>
		/// Load the replication configuration information for processing offpeak delays into physical
		/// local variables for faster access.
		/// </summary>
		private void LoadReplicationConfiguration()
		{
			bool useDefaultValues = false;

			try
			{
				ReplicationConfiguration replConfig;

				replConfig	= new ReplicationConfiguration();
				// A negative value from the configuration means "unset" and is replaced with the
				// default below.
				int beginHour = replConfig.OffpeakHourBegin;
				int endHour = replConfig.OffpeakHourEnd;

				_replicateOrderTransactionDelay = replConfig.OrderTransactionDelay;
				_replicateOrderBatchDelay = replConfig.OrderBatchDelay;

				if ((beginHour < 0) || (endHour < 0) || (_replicateOrderTransactionDelay < 0) || (_replicateOrderBatchDelay < 0))
				{
					// Both hours fall back together when either is negative, so a configured begin
					// is never paired with a default end.
					if ((beginHour < 0) || (endHour < 0))
					{
						beginHour = DEFAULT_REPLICATE_OFFPEAK_HOUR_BEGIN;
						endHour = DEFAULT_REPLICATE_OFFPEAK_HOUR_END;
					}
					if (_replicateOrderTransactionDelay < 0)
					{
						_replicateOrderTransactionDelay = DEFAULT_REPLICATE_ORDER_TRANSACTION_DELAY;
					}
					if (_replicateOrderBatchDelay < 0)
					{
						_replicateOrderBatchDelay = DEFAULT_REPLICATE_ORDER_BATCH_DELAY;
					}
				}
				_inReplicationOffpeakPeriod = DetermineReplicationOffpeakPeriod(beginHour, endHour);

				Log.Write(LogLevel.Info, "Replication offpeak period indicator is {0}.  Order transaction delay is {1} ms and order batch delay is {2} ms.",
					_inReplicationOffpeakPeriod, _replicateOrderTransactionDelay, _replicateOrderBatchDelay);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.Fatal, "Unable to load replication configuration information.  Assigning default values and continuing.", ex);
				useDefaultValues = true;
			}

			if (useDefaultValues)
			{
				//Load the defaults if we do not have any
				_inReplicationOffpeakPeriod = false;
				_replicateOrderTransactionDelay = DEFAULT_REPLICATE_ORDER_TRANSACTION_DELAY;
				_replicateOrderBatchDelay = DEFAULT_REPLICATE_ORDER_BATCH_DELAY;
				Log.Write(LogLevel.Error, "Set replication offpeak period indicator to false.  Set order transaction delay to {0} ms and order batch delay to {1} ms.", DEFAULT_REPLICATE_ORDER_TRANSACTION_DELAY, DEFAULT_REPLICATE_ORDER_BATCH_DELAY);
			}

			// This is set even after a failure, so the configuration is read only once per
			// instance. The offpeak flag reflects the hour of that first load and is not
			// re-evaluated on later delays.
			_loadedReplicationConfiguration = true;
		}

		/// <summary>
		/// Determines whether the current time is within the replication offpeak period.
		/// </summary>
		/// <param name="hourBegin">Hours of the day for the beginning of the period - values are 0 to 23 (i.e. 19 = 19.00 = 7.00pm)</param>
		/// <param name="hourEnd">Hours of the day for the end of the period - values are 0 to 23 (i.e. 6 = 6.00 = 6.00am)</param>
		/// <returns>True means that the current system time is within the specified offpeak period. False means
		/// that the current system time is not within the specified period.</returns>
		private bool DetermineReplicationOffpeakPeriod(int hourBegin, int hourEnd)
		{
			bool inOffpeakPeriod = false;

			int hour = DateTime.Now.Hour;

			// When the begin hour is after the end hour the period wraps midnight. With 19 and 6,
			// hours 19 to 23 and 0 to 6 count, and the end hour is inclusive, so all of 6:00 to
			// 6:59 is offpeak. Equal values cover just that one hour.
			if (hourBegin > hourEnd)
			{
				if ((hour >= hourBegin) || (hour <= hourEnd))
				{
					inOffpeakPeriod = true;
				}
			}
			else
			{
				if ((hour >= hourBegin) && (hour <= hourEnd))
				{
					inOffpeakPeriod = true;
				}
			}
			return inOffpeakPeriod;
		}

		/// <summary>
		/// Delay processing to relinquish control and allow other tasks to complete their
		/// work (i.e. the OP or other users can perform their load on the Mercury database and
		/// other external processes in Mercury can also get a chance to process).
		/// 
		/// The delay will only be performed if not inside an offpeak period (by default 7:00pm to 6:00am
		/// Mercury time).
		/// </summary>
		/// <param name="transactionDelay">Set to True when processing just one transaction (i.e. orders)
		/// or the last transaction of several others (i.e. csr work area updates). Set to False when
		/// processing the end of the entire batch of all transactions (i.e. all transactions inside the SOAP
		/// request are complete).</param>
		private void ReplicateDelay(bool transactionDelay)
		{
			if (_loadedReplicationConfiguration == false)
			{
				LoadReplicationConfiguration();
			}
			if (_inReplicationOffpeakPeriod == false)
			{
				if (transactionDelay)
				{
					// A delay of zero means no sleep at all.
					if (_replicateOrderTransactionDelay > 0)
					{
						Log.Write(LogLevel.Debug, "Adding a delay of {0} ms after completing one transaction in the replication request", _replicateOrderTransactionDelay);
						System.Threading.Thread.Sleep(_replicateOrderTransactionDelay);
					}
				}
				else
				{
					if (_replicateOrderBatchDelay > 0)
					{
						Log.Write(LogLevel.Debug, "Adding a delay of {0} ms after completing the entire replication request", _replicateOrderBatchDelay);
						System.Threading.Thread.Sleep(_replicateOrderBatchDelay);
					}
				}
			}
			DateTime dateTime = DateTime.Now;
			// This check runs whether or not the offpeak period applies. It matches 23:59 to 00:05
			// and 01:59 to 02:10 inclusive, and it adds its sleep on top of any transaction or
			// batch delay.
			if ((dateTime.Hour == 1 && dateTime.Minute == 59) || (dateTime.Hour == 2 && dateTime.Minute <= 10) || (dateTime.Hour == 23 && dateTime.Minute == 59) || (dateTime.Hour == 0 && dateTime.Minute <= 5))
			{
				//Add a delay during database maintenance and backup
				Log.Write(LogLevel.Debug, "Adding a delay of {0} ms to allow for database maintenance", DEFAULT_REPLICATE_DBMAINT_DELAY);
				System.Threading.Thread.Sleep(DEFAULT_REPLICATE_DBMAINT_DELAY);
			}
		}

		/// <summary>
		/// Performs a basic check, verifying csr id, password and roles against
		/// the Mercury database.
		/// </summary>
		/// <returns>True if valid; false if not valid.</returns>
		[SoapHeaderAttribute("Authentication", Direction=SoapHeaderDirection.In), WebMethod()]
		public bool VerifySetup()
		{
			CheckSoapAuthentication(this.Authentication, Context);

			try
			{
				// When SBE is not licensed the verification procedure is not run, and the method
				// still returns true.
				if (WebServiceUtil.IsModuleLicensed(Context, LicenseModule.SBE))
				{
					TimingStart();
					SqlParameter returnParameter = (SqlParameter) DataAccess.CreateParameter(Database.Mercury);

					returnParameter.Direction = System.Data.ParameterDirection.Output;
					returnParameter.ParameterName = "@ReturnValue";
					returnParameter.SqlDbType = System.Data.SqlDbType.VarChar;
					// 8000 is the largest non-MAX size a VarChar parameter can have.
					returnParameter.Size = 8000;

					DataAccess.ExecuteNonQuery(
						Database.Mercury,
						System.Data.CommandType.StoredProcedure,
						"MercurySetupVerificationRequest",
						returnParameter);

					TimingStop("VerifySetup");
				}
			}
			catch (Exception ex)
			{
				// Mono's SqlException.Message repeats the server's text; the error itself is exact.
				string message = ex is SqlException ? ((SqlException)ex).Errors[0].Message : ex.Message;
				string messageText = "Unable to verify CALBETEC Mercury Setup: " + message;

				// Check to see if the message is for Authentication or CALBETEC Mercury Setup errors
				int authErr = message.IndexOf('\u00FF');
				if (authErr >= 0)
				{
					string errorDesc = message.Substring(0, authErr);
					string errorKey = message.Substring(authErr+1, message.Length-authErr-1);
					messageText = "Unable to verify CALBETEC Mercury Setup: " + errorDesc + ": ";
					messageText += errorKey;
				}
				Log.Write(LogLevel.Fatal, messageText, ex);
				throw new MercurySoapException(messageText, Context, ex);
			}
			return true;
		}

		/// <summary>
		/// Populates the replication tables with the specified Xml.
		/// </summary>
		/// <param name="dataBlob">
		/// Data in the format of Xml.
		/// </param>
		/// <returns>True if replication was successful; false if not</returns>
		[SoapHeaderAttribute("Authentication", Direction=SoapHeaderDirection.In), WebMethod()]
		public bool Replicate(string dataBlob, out ReplicationResult[] results) 
		{
			bool returnValue = false;

			// This is being performed in the ReplicationManager (i.e. there should not
			// be mulitple calls to the UDA for config update notifications)
			bool configUpdate = false;
			results = null;

			CheckSoapAuthentication(this.Authentication, Context);

			try
			{
				if (WebServiceUtil.IsModuleLicensed(Context, LicenseModule.SBE)) 
				{
					TimingStart();

					StringReader stringReader = null;
					XmlTextReader xmlTextReader = null;
					ArrayList replicationResults = new ArrayList();
					ReplicationManager replicationManager = new ReplicationManager();
					int numDataItems = 0;

					StringWriter stringWriter = new StringWriter ();
					XmlTextWriter xmlTextWriter = new XmlTextWriter (stringWriter);

					//Notify observers
					ConfigurationComponent.RaiseNotification(ReplicationManager.ConfigurationComponentDesc);

					stringReader = new StringReader(dataBlob);
					xmlTextReader = new XmlTextReader(stringReader);
					// A blob's items need no document type; none is read and nothing outside the blob is fetched.
					xmlTextReader.DtdProcessing = DtdProcessing.Prohibit;
					xmlTextReader.XmlResolver = null;

					xmlTextReader.WhitespaceHandling = WhitespaceHandling.None;

					// Proceed to first element
					xmlTextReader.Read();

	
					while(!xmlTextReader.EOF)
					{
						if (xmlTextReader.NodeType == XmlNodeType.Element) 
						{
							bool dataItemComplete = false;
							bool delayForDataItem = false;
							switch (xmlTextReader.Name)
							{
								case "DATA_ITEM":
									Log.Write(LogLevel.Debug, "Data Item...");
									// WriteNode copies the whole DATA_ITEM subtree and leaves the
									// reader on the node after it, so this branch needs no Read of
									// its own. Every other path must call Read, or the loop would
									// never advance.
									xmlTextWriter.WriteNode(xmlTextReader,false);

									replicationResults.Add(replicationManager.Replicate(stringWriter.GetStringBuilder().ToString(), out configUpdate, out dataItemComplete, out delayForDataItem));
									// The buffer is cleared after each item, so every call to the
									// replication manager receives exactly one DATA_ITEM.
									stringWriter.GetStringBuilder().Remove(0,stringWriter.GetStringBuilder().Length);

									if (dataItemComplete)
									{
										numDataItems++;
									}
									if (configUpdate)
									{
										//Reset the license
										Framework frameworkWebService = null;

										try
										{
											frameworkWebService = new Framework();
											frameworkWebService.Authentication = new Authentication();
											frameworkWebService.Authentication.Username = this.Authentication.Username;
											frameworkWebService.Authentication.Password = this.Authentication.Password;
											//Notify observers
											frameworkWebService.ConfigUpdateNotification(ConfigUpdateType.Licensing);
										}
										catch (Exception ex)
										{
											string message = "Error calling the framework web service ConfigUpdateNotification() method to reset the licensing.";
											Log.Write(LogLevel.Fatal, message, ex);
										}
										finally
										{
											if (frameworkWebService != null)
											{
												frameworkWebService.Dispose();
											}
										}
										// The flag is reset so that the next item only triggers a
										// licensing reset if it reports a configuration update
										// itself.
										configUpdate = false;
									}

									// Perform a delay if this transaction did not include any order items (i.e. only validate orders)
									if ((numDataItems > 1) || (delayForDataItem == true))
									{
										ReplicateDelay(true);
									}
									break;
								default:
									xmlTextReader.Read();
									break;
							}
						}
						else
						{
							xmlTextReader.Read();
						}
					}

                    //Set the return values.
                    if (replicationResults.Count == 0)
                    {
                        results = null;
                    }
                    else
                    {
                        results = new ReplicationResult[replicationResults.Count];

                        for (int i = 0; i < replicationResults.Count; i++)
                        {
                            results[i] = (ReplicationResult)replicationResults[i];
                        }

                        //Set return value as true.
                        returnValue = true;

                        // Perform a delay if this batch included any order items (i.e. a normal run)
                        if (numDataItems > 1)
                        {
                            ReplicateDelay(false);
                        }
                    }
                    TimingStop("Replicate");
                }
                else
                {
                    // An unlicensed system returns a single failure result and false instead of
                    // throwing.
                    ReplicationResult licenseResult = new ReplicationResult();
                    licenseResult.Status = ReplicationResult.ReplicationResultStatus.Failure;
                    licenseResult.SummaryResultMessage = "No Licensing exists for Replication on this Mercury System.  Please add licensing keys in Mercury Administration, and try again.";
                    licenseResult.DetailedResultMessage = "No Licensing exists for Replication on this Mercury System.  Please add licensing keys in Mercury Administration, and try again.";
                    results = new ReplicationResult[1];
                    results[0] = licenseResult;
                }
            }
            catch (Exception ex) 
            {
                // Results are cleared so a failed call never hands back partial output alongside
                // the fault.
                results = null;
                string message = "Unable to parse XML for replication.";
                Log.Write(LogLevel.Fatal, message, ex);
                throw new MercurySoapException(message, Context, ex);
            }

            return returnValue;
        }


        /// <summary>
        /// Saves the specified files into the document center folders.
        /// </summary>
        /// <param name="files">
        /// The files to transfer.
        /// </param>
        /// <returns>True if the transfer was successful; false if not</returns>
        [SoapHeaderAttribute("Authentication", Direction=SoapHeaderDirection.In), WebMethod()]
		public bool TransferFiles(TransferFile[] files) 
		{
			CheckSoapAuthentication(this.Authentication, Context);
			try
			{
				if (WebServiceUtil.IsModuleLicensed(Context, LicenseModule.SBE))
				{
					TimingStart();
					GeneralSystemConfiguration systemConfiguration = new GeneralSystemConfiguration();
					if (files.Length == 0)
					{
						Log.Write(LogLevel.Info, "No files to transfer.  Transfer Failed");
						return false;
					}
					string mercuryPath = LocalConfiguration.GetMercuryApplicationPath();
					// A path shorter than four characters is treated as not configured.
					if (mercuryPath.Length < 4)
					{
						Log.Write(LogLevel.Info, "No directory path supplied.");
						return false;
					}
					if (!mercuryPath.EndsWith("\\"))
						mercuryPath += "\\";
					mercuryPath += systemConfiguration.DocCenterFolderName; 

					// Files are processed in array order, and each one's CRC must match before
					// anything is written for it.
					foreach(TransferFile file in files) 
					{
						// Null entries are skipped without failing the transfer. A null array
						// throws and surfaces as a SOAP exception.
						if (file == null)
							continue;
					
						// Check CRC
						CRC32 crc32 = new CRC32();
						UInt32 calculatedCrcValue = crc32.Compute(file.Data);
						if (file.CRC != calculatedCrcValue)
						{
							Log.Write(LogLevel.Info, "Failed CRC Check.  Transfer Failed.");
							// Returning here leaves every earlier file in the array already
							// written.
							return false;
						}
						string fileName = file.Name;
						string folderName;
						switch (file.Type)
						{
							case TransferFile.TransferFileType.Normal:
								folderName = "";
								break;
							case TransferFile.TransferFileType.Image:
								folderName = "images";
								break;
							// Any file type outside these four stops the whole transfer.
							case TransferFile.TransferFileType.Template:
								folderName = "template";
								break;
							case TransferFile.TransferFileType.XSL:
								folderName = XSL_FOLDER_NAME;
								break;
							default:
								Log.Write(LogLevel.Info, "Unknown file type of " + file.Type + ".  Transfer Failed.");
								return false;
						}
						StringBuilder path = new StringBuilder(300);
						path.Append(mercuryPath);
						if (folderName.Length > 0)
						{
							path.Append("\\");
							path.Append(folderName);
						}
						string filePath = path.ToString();
						// A missing target folder is created rather than treated as an error.
						if (!Directory.Exists(filePath))
						{
							Log.Write(LogLevel.Info, "Directory " + filePath + " does not exist.  Creating directory");
							Directory.CreateDirectory(filePath);
						}
						string folderPath = filePath;
						path.Append("\\");
						path.Append(fileName);
						filePath = path.ToString();
						if (!IsPathInsideFolder(filePath, folderPath))
						{
							Log.Write(LogLevel.Info, "File name " + fileName + " is not within the target directory.  Transfer Failed.");
							return false;
						}
						// File.OpenWrite does not truncate, so deleting first keeps a shorter new
						// file from leaving the tail of a longer old one behind.
						File.Delete(filePath);
						FileStream fs = File.OpenWrite(filePath);
						try
						{
                            //QE-897 -- Back-port enhancement for processing down the list that UDA attempts to create to see if there are
                            //any fax cover letters to add.  Pass the directory information so that I don't need to calculate again.
                            if ((file.Type == TransferFile.TransferFileType.Normal) && (fileName.ToUpper() == DOC_CENTER_TEMPLATE_LIST_FILENAME))
                            {
                                // The data is passed by ref so that the bytes written below are
                                // the rewritten list, not the uploaded one. The path passed is the
                                // doc center folder, which already includes DocCenterFolderName.
                                ProcessDocumentListForFaxCoverLetters(ref file.Data, mercuryPath);
                            }
                            fs.Write(file.Data, 0, file.Data.Length);
							Log.Write(LogLevel.Info, "File contents saved.");
						}
						finally
						{
							fs.Close();
							Log.Write(LogLevel.Info, "File " + fs.Name + " closed");
						}

                        //If this is DOC.XML then register it with the UDA so it appears as an OpsAdmin file to send to Advantage
                        if ((file.Type == TransferFile.TransferFileType.Normal) && (fileName.ToUpper() == DOC_CENTER_TEMPLATE_LIST_FILENAME))
                        {
                            // Registration happens only after the stream is closed, so the UDA
                            // always sees the complete file. A registration failure is only
                            // logged, and the file stays saved.
                            PublishTemplateListFile(filePath);
                        }
					}
					TimingStop("TransferFiles");
				}
			}
			catch (Exception ex)
			{
				string message = "Unable to transfer files";
				Log.Write(LogLevel.Fatal, message, ex);
				throw new MercurySoapException(message, Context, ex);
			}
			return true;
		}



		[SoapHeaderAttribute("Authentication", Direction=SoapHeaderDirection.In), WebMethod()]
		public bool CreateReport(ReportType reportType, out byte[] report, out int columnSize)
		{
			// The report width is fixed at 80 and does not depend on the data.
			columnSize = 80;
			report = null;
			string stringResult = "";

			CheckSoapAuthentication(this.Authentication, Context);

			MercuryDataTransaction sqlTransaction = null;
			try 
			{
				TimingStart();

				System.Data.DataSet ds = new System.Data.DataSet();

				switch(reportType)
				{
					case ReportType.MergedEmployees:

						ds = DataAccess.ExecuteDataset(
							Database.Mercury,
							System.Data.CommandType.StoredProcedure,
							"ReplicationReportEmployee");

						break;

					case ReportType.MergedProducts:

						ds = DataAccess.ExecuteDataset(
							Database.Mercury, 
							System.Data.CommandType.StoredProcedure,
							"ReplicationReportProduct");

						break;

					case ReportType.MergedTaxCodes:

						ds = DataAccess.ExecuteDataset(
							Database.Mercury, 
							System.Data.CommandType.StoredProcedure,
							"ReplicationReportTaxCode");

						break;

					case ReportType.MergedCustomerCategories:

						ds = DataAccess.ExecuteDataset(
							Database.Mercury, 
							System.Data.CommandType.StoredProcedure,
							"ReplicationReportCustomerCategory");

						break;

					case ReportType.ConvertedSales:
						// Only this report runs inside a transaction, so reading the statistics
						// and truncating them commit together.
						sqlTransaction = new MercuryDataTransaction(Database.Mercury);

						ds = DataAccess.ExecuteDataset(
							sqlTransaction,
							System.Data.CommandType.StoredProcedure, 
							"ReplicationReportConvertedSales");

						break;
				}
	
				// An unmatched report type leaves the DataSet with no tables, so this line throws
				// and the caller receives a SOAP fault.
				foreach (System.Data.DataRow row in ds.Tables[0].Rows)
				{
					foreach (System.Data.DataColumn column in ds.Tables[0].Columns)
					{

						// Every cell is written on its own line, with nothing separating one row
						// from the next.
						stringResult = stringResult + row[column].ToString() + System.Environment.NewLine;

					}
				}

				report = Encoding.ASCII.GetBytes(stringResult);
		
				// Delete reporting statistical tables
				if (reportType == ReportType.ConvertedSales)
				{
					if (sqlTransaction != null)
					{
						DataAccess.ExecuteNonQuery(
							sqlTransaction, 
							System.Data.CommandType.Text, 
							"truncate table calbetec.REPL_STATS_FAILED");

						DataAccess.ExecuteNonQuery(
							sqlTransaction, 
							System.Data.CommandType.Text, 
							"truncate table calbetec.REPL_STATS_TOTALS");

						// The transaction is cleared after commit so the finally block does not
						// dispose it a second time.
						sqlTransaction.Commit();
						sqlTransaction.Dispose();
						sqlTransaction = null;
					}
					else
					{
						Log.Write(LogLevel.Fatal, "A database transaction does not exist in order to purge replication sale statistics after generating a report.  The purge has been skipped.");
					}
				}
				else
				{
					if (sqlTransaction != null)
					{
						Log.Write(LogLevel.Fatal, "A database transaction has been created unexpectedly.  Rolling back the transaction and disposing.");
						sqlTransaction.Rollback();
						sqlTransaction.Dispose();
						sqlTransaction = null;
					}
				}

				TimingStop("CreateReport");
			}
			catch (Exception ex) 
			{
				string message = "Unable to create a report.";
				Log.Write(LogLevel.Fatal, message, ex);
				throw new MercurySoapException(message, Context, ex);
			}
			finally
			{
				// A transaction left by a failure is rolled back and its connection closed.
				if (sqlTransaction != null)
				{
					sqlTransaction.Dispose();
				}
			}

			return true;
		}
	}
}
