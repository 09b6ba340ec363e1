/*
 * Turns XML request strings from point-of-sale callers into calls on the order entry web service,
 * and turns the replies back into XML strings. Each public string method reads attributes from the
 * request's root element, logs a short summary, calls a typed overload or private fetcher, and
 * passes the result to a Convert...ToXML builder. Each builder writes a single root element whose
 * xmlns attribute comes from a class constant. The typed methods reject negative IDs before
 * calling the service, either through the _orderEntryService field or through
 * GetOrderEntryService(). MercuryException is rethrown with its own error code, and any other
 * exception becomes MERCURY_UNEXPECTED_ERROR. A failed login or missing end-of-day data comes back
 * as error XML rather than as an exception.
 */
using System;
using System.Xml;
using CALBETEC.Mercury.Common;

namespace CALBETEC.Mercury.Components.OrderEntryClient
{
	/// <summary>
	/// Client access used to read Order Entry WebSvc (via WebSvc)
	/// </summary>
	public partial class OrderEntryClient: MercuryComponentBase
	{
		#region Methods

		#region Prior Balance Amount
		/// <summary>
		/// Get POS Opening Balance
		/// </summary>
		/// <param name="inputXML"></param>
		/// <returns>string</returns>
		public string GetPOSPriorOpeningBalanceAmt(string inputXML)
		{
			// Until parsing succeeds the log text holds the raw request, so a malformed request is
			// logged in full. After parsing, the log text is replaced by just the terminal id.
			string logString = "InputXML: " + inputXML; 
			
			string outputXML = string.Empty;
			decimal priorBalanceAmt = (decimal).0;
			int POSTerminalID = 0;

			try
			{
				// Parse the inputXML
				XmlDocument doc = new XmlDocument();
				// Malformed XML makes LoadXml throw XmlException, which the general catch below
				// reports as MERCURY_UNEXPECTED_ERROR.
				doc.LoadXml(inputXML);
				XmlAttributeCollection parms = doc.DocumentElement.Attributes;

				// The attribute is required. If it is absent, the indexer returns null and .Value
				// throws NullReferenceException; non-numeric text throws FormatException. Both end
				// as MERCURY_UNEXPECTED_ERROR. For example, POS_TERMINAL_ID="17" gives 17.
				POSTerminalID = Convert.ToInt32(parms["POS_TERMINAL_ID"].Value);
				logString = string.Format("POS_TERMINAL_ID: {0}", POSTerminalID);

				Log.Write(LogLevel.DEBUG, "Getting POS Prior Opening Balance Amount for " + logString);
				// The int overload validates and logs on its own, so one failure is logged there
				// and logged again by this method's catch.
				priorBalanceAmt = GetPOSPriorOpeningBalanceAmt(POSTerminalID);

				// The terminal id is echoed back in the reply next to the amount, so the caller
				// can match the answer to its request.
				outputXML = ConvertPriorBalanceAmtToXML(priorBalanceAmt, POSTerminalID);
			}
			catch (MercuryException e 
			)
			{
				Log.Write( LogLevel.ERROR, "Error getting POS Prior Opening Balance Amount for " + logString, e);
				// Wrapping again with the inner ErrorID keeps the caller seeing the same error
				// code that the lower layer chose.
				throw new MercuryException( (MercuryErrorCode)e.ErrorID, e);
			}
			catch (Exception e 
			)
			{
				Log.Write( LogLevel.ERROR, "Error getting POS Prior Opening Balance Amount for " + logString, e);
				throw new MercuryException( MercuryErrorCode.MERCURY_UNEXPECTED_ERROR, e);
			}
			return outputXML;
		}


		/// <summary>
		/// Get POS Opening Balance
		/// </summary>
		/// <param name="posTerminalID"></param>
		/// <returns>decimal</returns>
		public decimal GetPOSPriorOpeningBalanceAmt(int posTerminalID)
		{
			decimal priorBalanceAmt = (decimal).0;
			string logString = string.Format( "PosTerminalID: {0}", posTerminalID);

			Log.Write( LogLevel.DEBUG, "Getting POS Prior Opening Balance Amount for " + logString);
			try
			{
				// Only negative ids are refused, and zero is passed to the service. The plain
				// Exception thrown here is caught below and reported as MERCURY_UNEXPECTED_ERROR.
				if (posTerminalID < 0)
				{
					throw new System.Exception("Invalid Termial ID, less than zero.");
				}

				// This call goes straight to the _orderEntryService field. The lookup fetchers
				// further down instead call GetOrderEntryService() and skip the call when it
				// returns null.
				priorBalanceAmt = _orderEntryService.GetPOSPriorOpeningBalanceAmt(posTerminalID);
			} 
			catch (MercuryException me) 
			{
				Log.Write( LogLevel.ERROR, "Error getting POS Prior Opening Balance Amount for " + logString, me);
				throw new MercuryException( (MercuryErrorCode)me.ErrorID, me);
			}
			catch (Exception e) 
			{
				Log.Write( LogLevel.ERROR, "Error getting POS Prior Opening Balance Amount for " + logString, e);
				throw new MercuryException( MercuryErrorCode.MERCURY_UNEXPECTED_ERROR, e);
			}
			return priorBalanceAmt;
		}

		/// <summary>
		/// Concert Prior Balance Amount to XML
		/// </summary>
		/// <param name="Amt"></param>
		/// <param name="posTerminalID"></param>
		/// <returns>string</returns>
		private string ConvertPriorBalanceAmtToXML(decimal Amt, int posTerminalID)
		{
			string ret = string.Empty;

			try
			{
				// Create the XML document containing the results
				XmlDocument rDoc = new XmlDocument();
				// The reply has the shape <pos_opening_balance xmlns="..." POS_TERMINAL_ID="17"
				// AMT="12.50"/>. A decimal keeps its scale, so 12.50m is written as "12.50", not
				// "12.5".
				XmlElement root = rDoc.CreateElement("pos_opening_balance");
				XmlAttribute xmlns = rDoc.CreateAttribute("xmlns");
				xmlns.Value = XMLSCHEMA_NAMESPACE_MSG_POS_GET_PRIOR_OPENING_BALANCE_AMT_XML_RESP;
				root.Attributes.Append(xmlns);
				// The variable named xmlns is reused for each attribute. Every CreateAttribute
				// call returns a new node, so attributes already appended are not changed.
				xmlns = rDoc.CreateAttribute("POS_TERMINAL_ID");
				xmlns.Value = posTerminalID.ToString();
				root.Attributes.Append(xmlns);
				xmlns = rDoc.CreateAttribute("AMT");
				// Written with the invariant culture, so AMT always uses "." as its separator.
				xmlns.Value = Amt.ToString(System.Globalization.CultureInfo.InvariantCulture);
				root.Attributes.Append(xmlns);

				rDoc.AppendChild(root);
				// No XmlDeclaration node is added, so OuterXml holds only the root element,
				// without an <?xml ...?> header.
				ret = rDoc.OuterXml;
				rDoc = null;
			}
			catch (Exception e)
			{
				Log.Write( LogLevel.ERROR, "Error building Prior Balance Amount return xml.", e);
				// Any failure while building the reply is reported as
				// MERCURY_DATA_ACCESS_QUERY_FAILURE, which separates it from a failure in the
				// service call.
				throw new MercuryException( MercuryErrorCode.MERCURY_DATA_ACCESS_QUERY_FAILURE, e);
			}

			return ret;
		}
		#endregion

		#region End of Day Summary
		/// <summary>
		/// Retrieve END_OF_DAY data
		/// </summary>
		/// <param name="inputXML"></param>
		/// <returns></returns>
		public string GetEndOfDaySummary(string inputXML)
		{
			string logString = "InputXML: " + inputXML;
			
			string outputXML = string.Empty;
			OrderEntryWebSvc.POSReceiptDataSet posReceiptDataSet = null;
			OrderEntryWebSvc.POSReceiptDataSet.POSReceiptDataRow posReceiptDataRow = null;
			OrderEntryWebSvc.EndOfDayCountInfoDataSet endOfDayCount = null;
			OrderEntryWebSvc.EndOfDayEmployeeInfoDataSet endOfDayEmployee = null;
			OrderEntryWebSvc.EndOfDayHourlyInfoDataSet endOfDayHourly = null;
			OrderEntryWebSvc.OpenDrawerDataDataSet openDrawerDataSet = null;

			int POSTrans = 0;
			int POSSession = 0;
			
			try
			{
				// Parse the inputXML
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(inputXML);
				XmlAttributeCollection parms = doc.DocumentElement.Attributes;

				// Both ids are optional. A missing attribute leaves the value at 0, and that 0 is
				// passed on to the fetchers unchanged.
				if(parms["POS_SESSION_ID"] != null) 
				{
					POSSession = Convert.ToInt32(parms["POS_SESSION_ID"].Value);
				}
				
				if(parms["POS_TRANSACTION_ID"] != null) 
				{	
					POSTrans = Convert.ToInt32(parms["POS_TRANSACTION_ID"].Value);
				}

				logString = string.Format("POS_TRANSACTION_ID: {0}, POS_SESSION_ID: {1}",POSTrans, POSSession);

				Log.Write(LogLevel.DEBUG, "Getting End of day summary for " + logString);
				
				// The receipt lookup uses only the session id. The transaction id is passed to the
				// count, employee and hourly lookups, and the open drawer lookup uses only the
				// session id.
				posReceiptDataSet = GetPOSReceipt(0,0,POSSession);
				endOfDayCount = GetEndOfDayCountInfo(POSTrans, POSSession);
				endOfDayEmployee = GetEndOfDayEmployeeInfo(POSTrans, POSSession);
				endOfDayHourly = GetEndOfDayHourlyInfo(POSTrans, POSSession);
				openDrawerDataSet = GetOpenDrawerData(POSSession);

				// Only the first receipt row is passed on. If there are no rows, this index
				// throws, and the request fails as MERCURY_UNEXPECTED_ERROR.
				posReceiptDataRow = (OrderEntryWebSvc.POSReceiptDataSet.POSReceiptDataRow)posReceiptDataSet.POSReceiptData.Rows[0];

				// All four datasets must be non-null to build the summary. If any one is null, the
				// caller gets an error XML string instead of an exception, so it has to inspect
				// the returned content.
				if(endOfDayCount != null && endOfDayEmployee != null && endOfDayHourly != null && openDrawerDataSet != null)
				{
					outputXML = ConvertEndOfDaySummaryToXML(POSSession, posReceiptDataRow, endOfDayCount, endOfDayEmployee, endOfDayHourly, openDrawerDataSet);
				}
				else
				{
					outputXML = MercuryErrorXML.FormatMercuryXMLError( "EndOfDayCount, EndOfDayEmployee, EndOfDayHourly, or OpenDrawer dataset is null.", (int)MercuryErrorCode.MERCURY_UNEXPECTED_ERROR);
				}
			}
			catch (MercuryException e 
				)
			{
				Log.Write( LogLevel.ERROR, "Error getting  End of Day Summary for " + logString, e);
				throw new MercuryException( (MercuryErrorCode)e.ErrorID, e);
			}
			catch (Exception e 
				)
			{
				Log.Write( LogLevel.ERROR, "Error getting  End of Day Summary for " + logString, e);
				throw new MercuryException( MercuryErrorCode.MERCURY_UNEXPECTED_ERROR, e);
			}
			return outputXML;
		}

		/// <summary>
		/// Convert the end_of_day datasets to xml
		/// </summary>
		/// <param name="sessionID"></param>
		/// <param name="posReceiptDataRow"></param>
		/// <param name="endOfDayCount"></param>
		/// <param name="endOfDayEmployee"></param>
		/// <param name="endOfDayHourly"></param>
		/// <param name="openDrawer"></param>
		/// <returns></returns>
		private string ConvertEndOfDaySummaryToXML(int sessionID, 
			OrderEntryWebSvc.POSReceiptDataSet.POSReceiptDataRow posReceiptDataRow, 
			OrderEntryWebSvc.EndOfDayCountInfoDataSet endOfDayCount, 
			OrderEntryWebSvc.EndOfDayEmployeeInfoDataSet endOfDayEmployee, 
			OrderEntryWebSvc.EndOfDayHourlyInfoDataSet endOfDayHourly, 
			OrderEntryWebSvc.OpenDrawerDataDataSet openDrawer)
		{
			string retXML = "";
			
			try
			{
				// Create the XML document containing the results
				XmlDocument rDoc = new XmlDocument();
				// The output holds an end_of_day_receipt root with summary_info followed by
				// open_drawer_transaction_batches. The order of the AppendChild calls sets the
				// order of these elements in the output.
				XmlElement root = rDoc.CreateElement("end_of_day_receipt");
				XmlAttribute xmlns = rDoc.CreateAttribute("xmlns");
				xmlns.Value = XMLSCHEMA_NAMESPACE_RECEIPT_END_OF_DAY_SCHEMA;
				root.Attributes.Append(xmlns);

				//build summary_info
				root.AppendChild(Build_Summary_Info_Node(rDoc, sessionID, posReceiptDataRow, endOfDayCount, endOfDayEmployee, endOfDayHourly));
				//build open_drawer_transaction_batches
				root.AppendChild(Build_Open_Drawer_Transaction_Batches_Node(rDoc,openDrawer));

				rDoc.AppendChild(root);
				
				retXML = rDoc.OuterXml;
			}
			catch (MercuryException e)
			{
				Log.Write( LogLevel.ERROR, "Error Building GetReceipt End Of Day Schema.", e);
				throw new MercuryException( (MercuryErrorCode)e.ErrorID, e );
			}
			catch (Exception e)
			{
				Log.Write( LogLevel.ERROR, "Error Building GetReceipt End Of Day Schema.", e);
				throw new MercuryException( MercuryErrorCode.MERCURY_DATA_ACCESS_QUERY_FAILURE, e );
			}
			return retXML;
		}

		#endregion

		#region GetAuthorization
		/// <summary>
		/// GetAuthorization
		/// </summary>
		/// <param name="inputXML"></param>
		/// <returns>string</returns>
		public string GetAuthorization(string inputXML)
		{
			// The request carries a password, so the log text masks the whole input from the
			// start. The other methods log the raw request instead.
			string logString = "InputXML: ********"; 
			string outputXML = string.Empty;
			string empLoginName = string.Empty;
			string empLoginPassword = string.Empty;
			int posTransTypeID = 0;
			int empID = 0;
			int retID = 0;

			try
			{
				// Parse the inputXML
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(inputXML);
				XmlAttributeCollection parms = doc.DocumentElement.Attributes;

				// All four attributes are required. A missing one throws NullReferenceException,
				// and a non-numeric EMP_ID or POS_TRANSACTION_TYPE_ID throws FormatException. Both
				// are reported as MERCURY_UNEXPECTED_ERROR.
				empID = Convert.ToInt32(parms["EMP_ID"].Value);
				empLoginName = parms["EMP_LOGIN_NAME"].Value;
				empLoginPassword = parms["EMP_LOGIN_PASSWORD"].Value;
				posTransTypeID = Convert.ToInt32(parms["POS_TRANSACTION_TYPE_ID"].Value);

				logString = string.Format("EMP_ID: {0}, EMP_LOGIN_NAME: {1}, EMP_LOGIN_PASSWORD: {2}, POS_TRANSACTION_TYPE_ID: {3}",
					empID, 
					empLoginName,
					"********",
					posTransTypeID);

				// The result of this call becomes the AUTHORIZED attribute of the reply. The
				// result of the call below becomes EMP_ID and decides whether login failed.
				retID = GetAuthorization(empID, empLoginName, 
					empLoginPassword, posTransTypeID);



				Log.Write(LogLevel.DEBUG, "Getting Authorization for " + logString);
				empID = GetAuthorization(empID, 
										empLoginName, 
										empLoginPassword, 
										posTransTypeID);
				// A zero result means the login failed. For example, a service result of 0 gives
				// error XML with MERCURY_MSG_AUTH_USER_LOGIN_FAIL, while 42 gives <authorized
				// EMP_ID="42" .../>.
				if(empID == 0)
				{
					outputXML = MercuryErrorXML.FormatMercuryXMLError( "Login Failed", (int)MercuryErrorCode.MERCURY_MSG_AUTH_USER_LOGIN_FAIL);
				}
				else
				{
					outputXML = ConvertAuthorizationToXML(empID, retID);
				}
			}
			catch (MercuryException e 
			)
			{
				Log.Write( LogLevel.ERROR, "Error getting Authorization for " + logString, e);
				throw new MercuryException( (MercuryErrorCode)e.ErrorID, e);
			}
			catch (Exception e 
			)
			{
				Log.Write( LogLevel.ERROR, "Error getting Authorization for " + logString, e);
				throw new MercuryException( MercuryErrorCode.MERCURY_UNEXPECTED_ERROR, e);
			}
			return outputXML;
		}


		/// <summary>
		/// Get Authorization id
		/// </summary>
		/// <param name="EmpID"></param>
		/// <param name="EmpLoginName"></param>
		/// <param name="EmpLoginPassword"></param>
		/// <param name="POSTransTypeID"></param>
		/// <returns></returns>
		public int GetAuthorization(int EmpID, string EmpLoginName, string EmpLoginPassword, int POSTransTypeID)
		{
			int empID = 0;

			string logString = string.Format("EmpID: {0}, EmpLoginName: {1}, EmpLoginPassword: {2}, POSTransTypeID: {3}",EmpID, 
				EmpLoginName, "********", POSTransTypeID);

			Log.Write(LogLevel.DEBUG, "Getting Authorization for " + logString);

			try
			{
				// The checks run in order, and the first one that fails decides the message. Zero
				// ids are accepted. For the strings only "" is refused, so a null name or password
				// goes on to the service.
				if (EmpID < 0)
				{
					throw new System.Exception("Invalid Employee ID, less than zero.");
				}
				if (EmpLoginName == string.Empty)
				{
					throw new System.Exception("Invalid Loging Name, string empty.");
				}
				if (EmpLoginPassword == string.Empty)
				{
					throw new System.Exception("Invalid Password, string empty.");
				}
				if (POSTransTypeID < 0)
				{
					throw new System.Exception("Invalid POS Transaction Type, less than zero.");
				}
				
				// The caller reads this value as an employee id, and treats 0 as a failed login.
				empID = _orderEntryService.GetAuthorization(EmpID, EmpLoginName, EmpLoginPassword, POSTransTypeID);
			}
			catch (MercuryException me) 
			{
				Log.Write( LogLevel.ERROR, "Error getting Authorization for " + logString, me);
				throw new MercuryException( (MercuryErrorCode)me.ErrorID, me);
			}
			catch (Exception e) 
			{
				Log.Write( LogLevel.ERROR, "Error getting Authorization for " + logString, e);
				throw new MercuryException( MercuryErrorCode.MERCURY_UNEXPECTED_ERROR, e);
			}
			return empID;
		}

		/// <summary>
		/// Convert Authorization ID to XML 
		/// </summary>
		/// <param name="EmpID"></param>
		/// <param name="EmpAuthorization"></param>
		/// <returns>string</returns>
		private string ConvertAuthorizationToXML(int EmpID, int EmpAuthorization)
		{
			string ret = string.Empty;

			try
			{
				// Create the XML document containing the results
				XmlDocument rDoc = new XmlDocument();
				// The reply has the shape <authorized xmlns="..." EMP_ID="..." AUTHORIZED="..."/>,
				// with both values written as plain integers.
				XmlElement root = rDoc.CreateElement("authorized");
				XmlAttribute xmlns = rDoc.CreateAttribute("xmlns");
				xmlns.Value = XMLSCHEMA_NAMESPACE_MSG_AUTHORIZE_USER_XML_RESP;
				root.Attributes.Append(xmlns);
				xmlns = rDoc.CreateAttribute("EMP_ID");
				xmlns.Value = EmpID.ToString();
				root.Attributes.Append(xmlns);
				xmlns = rDoc.CreateAttribute("AUTHORIZED");
				xmlns.Value = EmpAuthorization.ToString();
				root.Attributes.Append(xmlns);

				rDoc.AppendChild(root);
				ret = rDoc.OuterXml;
				rDoc = null;
			}
			catch (Exception e)
			{
				Log.Write( LogLevel.ERROR, "Error building Authorizarion return xml.", e);
				throw new MercuryException( MercuryErrorCode.MERCURY_DATA_ACCESS_QUERY_FAILURE, e);
			}

			return ret;
		}
		#endregion

		#region Order lookup
		/// <summary>
		/// Gets recipient information.
		/// </summary>
		/// <param name="inputXML"></param>
		/// <returns></returns>
		public string GetRecipient(string inputXML)
		{
			// The raw request is logged until parsing succeeds. After that, only the parsed ID is
			// logged.
			string logString = "InputXML: " + inputXML; 
			string outputXML = string.Empty;
			OrderEntryWebSvc.RecipientDataSet recipient = null;

			int recipientId = 0;

			try
			{
				// Parse the inputXML
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(inputXML);
				XmlAttributeCollection parms = doc.DocumentElement.Attributes;

				// The ID attribute is required, and a missing or non-numeric value fails as
				// MERCURY_UNEXPECTED_ERROR.
				recipientId = Convert.ToInt32(parms["ID"].Value);

				logString = string.Format("ID: {0}", recipientId);

				Log.Write(LogLevel.DEBUG, "Getting Recipient for " + logString);

				recipient = GetRecipient(recipientId);

				// If no service was available, recipient is null and the converter returns an
				// empty string. In that case the caller gets "" rather than an error.
				outputXML = ConvertRecipientToXML(recipient);
			}
			catch (MercuryException me) 
			{
				Log.Write( LogLevel.ERROR, "Error getting Authorization for " + logString, me);
				throw new MercuryException( (MercuryErrorCode)me.ErrorID, me);
			}
			catch (Exception e) 
			{
				Log.Write( LogLevel.ERROR, "Error getting Authorization for " + logString, e);
				throw new MercuryException( MercuryErrorCode.MERCURY_UNEXPECTED_ERROR, e);
			}
			return outputXML;
		}


		/// <summary>
		/// Gets recipient information.
		/// </summary>
		/// <param name="recipientID">The recipients ID.</param>
		/// <returns></returns>
		private OrderEntryWebSvc.RecipientDataSet GetRecipient(int recipientID)
		{
			OrderEntryWebSvc.RecipientDataSet ret = null;
			try
			{
				if (recipientID < 0)
				{
					throw new System.Exception("Invalid Recipient ID, less than zero.");
				}
				// When GetOrderEntryService() returns null, the call is skipped and null is
				// returned without any exception. The other fetchers below follow the same
				// pattern.
				OrderEntryWebSvc.OrderEntryService service = GetOrderEntryService();
				if (service != null)
				{
					ret = service.GetRecipient(recipientID);
				}
			}
			catch (MercuryException me) 
			{
				Log.Write(LogLevel.ERROR, string.Format("Error getting Recipient for recipientID: {0}", recipientID), me);
				throw new MercuryException( (MercuryErrorCode)me.ErrorID, me);
			}
			catch (Exception e) 
			{
				Log.Write(LogLevel.ERROR, string.Format("Error getting Recipient for recipientID: {0}", recipientID), e);
				throw new MercuryException(MercuryErrorCode.MERCURY_UNEXPECTED_ERROR, e);
			}
			return ret;
		}

		/// <summary>
		/// Converts recipient data to xml.
		/// </summary>
		/// <param name="recipient">The recipient.</param>
		/// <returns></returns>
		private string ConvertRecipientToXML(OrderEntryWebSvc.RecipientDataSet recipient)
		{
			string ret = string.Empty;

			try
			{
				// A null dataset produces an empty string instead of an empty <recipient/>
				// element.
				if (recipient != null)
				{
					// Create the XML document containing the results
					XmlDocument rDoc = new XmlDocument();
					XmlElement root = rDoc.CreateElement("recipient");
					XmlAttribute xmlns = rDoc.CreateAttribute("xmlns");
					xmlns.Value = XMLSCHEMA_NAMESPACE_MSG_GET_RECIPIENT_XML_RESP;
					root.Attributes.Append(xmlns);

					int recipID;
					XmlElement recipientFields;

					// Each row in the Recipient table becomes one recipient_fields child, in row
					// order.
					foreach (OrderEntryWebSvc.RecipientDataSet.RecipientRow recipientRow in recipient.Recipient)
					{
						recipID = recipientRow.ID;
						recipientFields = rDoc.CreateElement("recipient_fields");

						// A row whose ID is 0 or less still adds a recipient_fields element, but
						// that element has no attributes.
						if (recipID > 0)
						{
							xmlns = rDoc.CreateAttribute("ID");
							xmlns.Value = recipientRow.ID.ToString();
							recipientFields.Attributes.Append(xmlns);
							xmlns = rDoc.CreateAttribute("NAME");
							xmlns.Value = recipientRow.NAME;
							recipientFields.Attributes.Append(xmlns);
							xmlns = rDoc.CreateAttribute("DIRECT_MARKET_IND");
							xmlns.Value = recipientRow.DIRECT_MARKET.ToString();
							recipientFields.Attributes.Append(xmlns);
							// Each optional column is tested with its Is...Null method. A null
							// value leaves the attribute out rather than writing it empty, so the
							// reader has to treat these attributes as optional.
							if (!recipientRow.IsADDRESSNull())
							{
								xmlns = rDoc.CreateAttribute("ADDRESS");
								xmlns.Value = recipientRow.ADDRESS;
								recipientFields.Attributes.Append(xmlns);
							}
							if (!recipientRow.IsCITYNull())
							{
								xmlns = rDoc.CreateAttribute("CITY");
								xmlns.Value = recipientRow.CITY;
								recipientFields.Attributes.Append(xmlns);
							}
							if (!recipientRow.IsSTATE_PROVNull())
							{
								xmlns = rDoc.CreateAttribute("STATE_PROV");
								xmlns.Value = recipientRow.STATE_PROV;
								recipientFields.Attributes.Append(xmlns);
							}
							if (!recipientRow.IsCOUNTRYNull())
							{
								xmlns = rDoc.CreateAttribute("COUNTRY");
								xmlns.Value = recipientRow.COUNTRY;
								recipientFields.Attributes.Append(xmlns);
							}
							if (!recipientRow.IsPOSTAL_CODENull())
							{
								xmlns = rDoc.CreateAttribute("POSTAL_CODE");
								xmlns.Value = recipientRow.POSTAL_CODE;
								recipientFields.Attributes.Append(xmlns);
							}
							if (!recipientRow.IsVERIFIED_INDNull())
							{
								xmlns = rDoc.CreateAttribute("VERIFIED_IND");
								xmlns.Value = recipientRow.VERIFIED_IND.ToString();
								recipientFields.Attributes.Append(xmlns);
							}
							if (!recipientRow.IsLATITUDENull())
							{
								xmlns = rDoc.CreateAttribute("LATITUDE");
								xmlns.Value = recipientRow.LATITUDE;
								recipientFields.Attributes.Append(xmlns);
							}
							if (!recipientRow.IsLONGITUDENull())
							{
								xmlns = rDoc.CreateAttribute("LONGITUDE");
								xmlns.Value = recipientRow.LONGITUDE;
								recipientFields.Attributes.Append(xmlns);
							}
							if (!recipientRow.IsFIRM_NAMENull())
							{
								//FIRM_NAME
								xmlns = rDoc.CreateAttribute("FIRM_NAME");
								xmlns.Value = recipientRow.FIRM_NAME;
								recipientFields.Attributes.Append(xmlns);
							}
							if (!recipientRow.IsPHONENull())
							{
								xmlns = rDoc.CreateAttribute("PHONE");
								// Only the parentheses are removed, and spaces and dashes stay.
								// For example, "(555) 010-0199" becomes "555 010-0199".
								xmlns.Value = recipientRow.PHONE.Replace("(","").Replace(")","");
								recipientFields.Attributes.Append(xmlns);
							}
						}

						root.AppendChild(recipientFields);

					}
					rDoc.AppendChild(root);
					ret = rDoc.OuterXml;
					rDoc = null;
				}
			}
			catch (Exception e)
			{
				Log.Write(LogLevel.DEBUG, "Error building Get Recipient return xml", e);
				// Any failure while building the XML is reported to the caller as
				// MERCURY_DATA_ACCESS_QUERY_FAILURE.
				throw new MercuryException( MercuryErrorCode.MERCURY_DATA_ACCESS_QUERY_FAILURE, e);
			}

			return ret;
		}

		/// <summary>
		/// Gets credit card payments for a sale.
		/// </summary>
		/// <param name="saleID">The sales ID.</param>
		/// <returns></returns>
		private OrderEntryWebSvc.CreditCardPaymentDataSet GetCreditCardPayments(int saleID)
		{
			OrderEntryWebSvc.CreditCardPaymentDataSet ret = null;
			try
			{
                // A negative sale id is refused here before any service call, and zero is passed
                // through.
                if (saleID < 0)
				{
					throw new System.Exception("Invalid Sale ID, less than zero.");
				}
				OrderEntryWebSvc.OrderEntryService service = GetOrderEntryService();
				if (service != null)
				{
					ret = service.GetCreditCardPayments(saleID);
				}
			}
			catch (MercuryException me) 
			{
				Log.Write(LogLevel.ERROR, string.Format("Error getting Credit Card Payments for saleID {0}",saleID), me);
				throw new MercuryException( (MercuryErrorCode)me.ErrorID, me);
			}
			catch (Exception e) 
			{
                Log.Write(LogLevel.ERROR, string.Format("Error getting Credit Card Payments for saleID {0}", saleID), e);
				throw new MercuryException(MercuryErrorCode.MERCURY_UNEXPECTED_ERROR, e);
			}
			return ret;
		}
		/// <summary>
		/// Gets the tickets for a sale.
		/// </summary>
		/// <param name="saleID">The sales ID.</param>
		/// <returns></returns>
		private OrderEntryWebSvc.TicketDataSet GetTickets(int saleID)
		{
			OrderEntryWebSvc.TicketDataSet ret = null;
			try
			{
				if (saleID < 0)
				{
					throw new System.Exception("Invalid Sale ID, less than zero.");
				}
				OrderEntryWebSvc.OrderEntryService service = GetOrderEntryService();
				if (service != null)
				{
					ret = service.GetTickets(saleID);
				}
			}
			catch (MercuryException me) 
			{
				Log.Write(LogLevel.ERROR, string.Format("Error getting Tickets for Sale ID: {0}",saleID), me);
				throw new MercuryException( (MercuryErrorCode)me.ErrorID, me);
			}
			catch (Exception e) 
			{
				Log.Write(LogLevel.ERROR, string.Format("Error getting Tickets for Sale ID: {0}",saleID), e);
				throw new MercuryException(MercuryErrorCode.MERCURY_UNEXPECTED_ERROR, e);
			}
			return ret;
		}

		/// <summary>
		/// Gets answers information.
		/// </summary>
		/// <param name="indvOrgID">The individual or organization ID.</param>
		/// <param name="indvOrgTypCD">The individual or organization type code.</param>
		/// <returns></returns>
		private OrderEntryWebSvc.AnswerDataSet GetAnswers(int indvOrgID, string indvOrgTypCD)
		{
			OrderEntryWebSvc.AnswerDataSet ret = null;
			try
			{
				if (indvOrgID < 0)
				{
					throw new System.Exception("Invalid IndvOrgID, less than zero.");
				}
				// Only the empty string is refused for the type code, so a null code goes on to
				// the service.
				if (indvOrgTypCD == string.Empty)
				{
					throw new System.Exception("Invalid IndvOrgTypCD, string empty.");
				}
				OrderEntryWebSvc.OrderEntryService service = GetOrderEntryService();
				if (service != null)
				{
					ret = service.GetAnswers(indvOrgID, indvOrgTypCD);
				}
			}
			catch (MercuryException me) 
			{
				Log.Write(LogLevel.ERROR, string.Format("Error getting Answers for indvOrgID: {0}, indvOrgTypCD: {1}",indvOrgID, indvOrgTypCD), me);
				throw new MercuryException( (MercuryErrorCode)me.ErrorID, me);
			}
			catch (Exception e) 
			{
				Log.Write(LogLevel.ERROR, string.Format("Error getting Answers for indvOrgID: {0}, indvOrgTypCD: {1}",indvOrgID, indvOrgTypCD), e);
				throw new MercuryException(MercuryErrorCode.MERCURY_UNEXPECTED_ERROR, e);
			}
			return ret;
		}

		/// <summary>
		/// Gets items for a ticket.
		/// </summary>
		/// <param name="ticketID">The ticket ID.</param>
		/// <returns></returns>
		private OrderEntryWebSvc.ItemDataSet GetItems(int ticketID)
		{
			OrderEntryWebSvc.ItemDataSet ret = null;
			try
			{
				if (ticketID < 0)
				{
					throw new System.Exception("Invalid Ticket ID, less than zero.");
				}
				OrderEntryWebSvc.OrderEntryService service = GetOrderEntryService();
				if (service != null)
				{
					// This lookup is keyed by ticket. GetItemsPerSale below returns the same
					// ItemDataSet type, keyed by sale.
					ret = service.GetItems(ticketID);
				}
			}
			catch (MercuryException me) 
			{
				Log.Write(LogLevel.ERROR, string.Format("Error getting Items for Ticket: {0}",ticketID), me);
				throw new MercuryException( (MercuryErrorCode)me.ErrorID, me);
			}
			catch (Exception e) 
			{
				Log.Write(LogLevel.ERROR, string.Format("Error getting Items for Ticket: {0}",ticketID), e);
				throw new MercuryException(MercuryErrorCode.MERCURY_UNEXPECTED_ERROR, e);
			}
			return ret;
		}
		/// <summary>
		/// Gets items for a sale.
		/// </summary>
		/// <param name="saleID">The sales ID.</param>
		/// <returns></returns>
		private OrderEntryWebSvc.ItemDataSet GetItemsPerSale(int saleID)
		{
			OrderEntryWebSvc.ItemDataSet ret = null;
			try
			{
				if (saleID < 0)
				{
					throw new System.Exception("Invalid Sale ID, less than zero.");
				}
				OrderEntryWebSvc.OrderEntryService service = GetOrderEntryService();
				if (service != null)
				{
					// This lookup is keyed by sale, which separates it from GetItems, which takes
					// a ticket id.
					ret = service.GetItemsPerSale(saleID);
				}
			}
			catch (MercuryException me) 
			{
				Log.Write(LogLevel.ERROR, string.Format("Error getting Items for Sale: {0}", saleID), me);
				throw new MercuryException( (MercuryErrorCode)me.ErrorID, me);
			}
			catch (Exception e) 
			{
				Log.Write(LogLevel.ERROR, string.Format("Error getting Items for Sale: {0}", saleID), e);
				throw new MercuryException(MercuryErrorCode.MERCURY_UNEXPECTED_ERROR, e);
			}
			return ret;
		}


		/// <summary>
		/// Gets recipient address.
		/// </summary>
		/// <param name="recipientID">The recipients ID.</param>
		/// <returns></returns>
		private OrderEntryWebSvc.AddressDataSet GetAddress(int recipientID, string indvOrgTypCD)
		{
			OrderEntryWebSvc.AddressDataSet ret = null;
			try
			{
				// Only the recipient id is checked here. Unlike GetAnswers, this method passes
				// indvOrgTypCD to the service without testing it.
				if (recipientID < 0)
				{
					throw new System.Exception("Invalid Recipient ID, less than zero.");
				}
				OrderEntryWebSvc.OrderEntryService service = GetOrderEntryService();
				if (service != null)
				{
					ret = service.GetAddress(recipientID, indvOrgTypCD);
				}
			}
			catch (MercuryException me) 
			{
				Log.Write(LogLevel.ERROR, string.Format("Error getting Recipient Address for recipientID: {0}", recipientID), me);
				throw new MercuryException( (MercuryErrorCode)me.ErrorID, me);
			}
			catch (Exception e) 
			{
				Log.Write(LogLevel.ERROR, string.Format("Error getting Recipient Address for recipientID: {0}",recipientID), e);
				throw new MercuryException(MercuryErrorCode.MERCURY_UNEXPECTED_ERROR, e);
			}
			return ret;
		}

		/// <summary>
		/// Gets recipient phone number.
		/// </summary>
		/// <param name="recipientID">The recipients ID.</param>
		/// <returns></returns>
		private OrderEntryWebSvc.PhoneDataSet GetPhone(int recipientID, string indvOrgTypCD)
		{
			OrderEntryWebSvc.PhoneDataSet ret = null;
			try
			{
				// The checks match GetAddress: a negative recipient id is refused, and the type
				// code is passed on without being checked.
				if (recipientID < 0)
				{
					throw new System.Exception("Invalid Recipient ID, less than zero.");
				}
				OrderEntryWebSvc.OrderEntryService service = GetOrderEntryService();
				if (service != null)
				{
					ret = service.GetPhone(recipientID, indvOrgTypCD);
				}
			}
			catch (MercuryException me) 
			{
				Log.Write(LogLevel.ERROR, string.Format("Error getting Phone number for recipientID: {0}",recipientID), me);
				throw new MercuryException( (MercuryErrorCode)me.ErrorID, me);
			}
			catch (Exception e) 
			{
				Log.Write(LogLevel.ERROR, string.Format("Error getting Phone number for recipientID: {0}",recipientID), e);
				throw new MercuryException(MercuryErrorCode.MERCURY_UNEXPECTED_ERROR, e);
			}
			return ret;
		}


		#endregion


		#endregion
	}
	
}
