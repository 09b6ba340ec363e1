/*
 * Turns POS receipt data from the order entry service into XML strings for callers. The two public
 * string entry points parse attributes from the root of an input XML document and pass the IDs to
 * the integer GetPOSReceipt overload, which validates them and queries _orderEntryService. The
 * result is then either listed as BATCH/TRANSACTION elements or handed to a receipt builder chosen
 * from the first row's transaction type. Private Build_* helpers each create one XmlElement on a
 * document the caller supplies, filling attributes from a receipt or payment row. Failures are
 * logged and rethrown as MercuryException: an incoming MercuryException keeps its ErrorID, and any
 * other exception is mapped to a fixed code.
 */
using System;
using System.Xml;
using CALBETEC.Mercury.Business;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Components.OrderEntryClient.OrderEntryWebSvc;


namespace CALBETEC.Mercury.Components.OrderEntryClient
{
	public partial class OrderEntryClient : MercuryComponentBase
	{

		#region GetEODTransactionIDs

		/* Will return XML of a TransactionID for each record in the EOD staging table 
		 * ready for the EOD sync service to call and upload to Mercury. Will IN an integer for 
		 * the POS SESSION ID.
		 * For Example:
		 * <BATCH>
		 *		<TRANSACTION ID="">
		 * </BATCH>
		 */

		public string GetEODTransactionIDs(string inputXML)
		{
			// logString starts as the raw input so that a failure while parsing still logs what
			// was received; once the attributes are read it is replaced by the ID summary.
			string logString = "InputXML: " + inputXML;
			string retString = string.Empty;

			POSReceiptDataSet posReceiptDataSet = null;
			// Neither transactionID nor saleID is read from the input in this method, so both
			// reach the lookup as 0 and only POS_SESSION_ID comes from the caller.
			int transactionID = 0;
			int saleID = 0;
			int sessionID = 0;

			try
			{
				XmlDocument receiveXmlDoc = new XmlDocument();
				// Malformed input makes LoadXml throw an XmlException, which the general catch
				// below reports as CLIENT_CONNECTION_FAILED.
				receiveXmlDoc.LoadXml(inputXML);
				XmlAttributeCollection receiveAttributes = receiveXmlDoc.DocumentElement.Attributes;

				// A missing POS_SESSION_ID leaves sessionID at 0. A non-numeric value such as
				// "abc" makes Convert.ToInt32 throw a FormatException, whereas "12" gives 12.
				if(receiveAttributes["POS_SESSION_ID"] != null)
				{
					sessionID = Convert.ToInt32(receiveAttributes["POS_SESSION_ID"].Value);
				}


				logString = String.Format("POS_TRANSACTION_ID: {0}, SALE_ID: {1}, POS_SESSION_ID: {2}", transactionID, saleID, sessionID);

				//write message for info
				Log.Write(LogLevel.DEBUG, "Getting POS Receipts for " + logString);

				// Goes through the integer overload, which rejects negative IDs and returns null
				// when _orderEntryService is null; that null is handled by the else branch below.
				posReceiptDataSet = GetPOSReceipt(transactionID, saleID, sessionID);
				if(posReceiptDataSet != null)
				{
					// An empty result is not an exception: the caller gets error XML with
					// DB_NOT_FOUND in place of a BATCH document and must check for it.
					if(posReceiptDataSet.POSReceiptData.Rows.Count > 0)
					{
						retString = ConvertEODTransactionIDsToXML(posReceiptDataSet);
					}
					else
					{
						retString = MercuryErrorXML.FormatMercuryXMLError("No records found.", MercuryErrorXML.DB_NOT_FOUND);
					}

				}
				else
				{
					retString = MercuryErrorXML.FormatMercuryXMLError("POSReceipt dataset is null.", MercuryErrorXML.SERVICE_LAYER_UNEXPECTED_FAIL);
				}
			}
			catch (MercuryException me)
			{
				Log.Write(LogLevel.ERROR, "Error getting EOD TransactionIDs for " + logString, me);
				// Rewrapping with the same ErrorID keeps the original error code across layers,
				// with the caught exception as the inner one. Failures from the integer overload
				// have already been logged there, so they are logged twice.
				throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
			}
			catch (Exception e)
			{
				Log.Write(LogLevel.ERROR, "Error getting EOD TransactionIDs for " + logString, e);
				// Any other exception, including XML or number parsing failures, is reported as
				// CLIENT_CONNECTION_FAILED whatever its real cause.
				throw new MercuryException(MercuryErrorCode.CLIENT_CONNECTION_FAILED, e);
			}

			return retString;
		}

		/// <summary>
		/// Converts the EOD TransactionIDs from the stored procedure call to XML.
		/// </summary>
		private string ConvertEODTransactionIDsToXML(POSReceiptDataSet dataSet)
		{
			string retString = string.Empty;

			// Create XML Document.
			try 
			{
				// The output has one TRANSACTION element per row, in table order. For example,
				// rows with POS_TRANSACTION_ID 101 and 102 give <BATCH><TRANSACTION ID="101"
				// /><TRANSACTION ID="102" /></BATCH>, with no XML declaration.
				XmlDocument xmlDoc = new XmlDocument();

				// Create, Put Together And Load XML.
				XmlElement batch = xmlDoc.CreateElement("BATCH");

				XmlElement transaction;
				XmlAttribute transactionAttribute;

				// Rows are not de-duplicated, so a transaction ID that appears twice produces two
				// identical TRANSACTION elements.
				foreach(POSReceiptDataSet.POSReceiptDataRow dataRow in dataSet.POSReceiptData)
				{
					transaction = xmlDoc.CreateElement("TRANSACTION");
					transactionAttribute = xmlDoc.CreateAttribute("ID");
					transactionAttribute.Value = dataRow.POS_TRANSACTION_ID.ToString();
					transaction.Attributes.Append(transactionAttribute);

					batch.AppendChild(transaction);
				}

				// Elements created by the document belong to no tree until they are appended;
				// without attaching batch as the root, OuterXml would be empty.
				xmlDoc.AppendChild(batch);
				retString = xmlDoc.OuterXml;

				//clean up
				xmlDoc = null;

			} //end root node try
			catch(Exception e)
			{
				// This shouldn't happen.
				Log.Write(LogLevel.ERROR, "Error createing EOD SaleID xml.", e);
				// Any failure here comes from building XML over already loaded rows, so it is
				// reported as SERVICE_UNSPECIFIED_ERROR, not as a connection failure.
				throw new MercuryException(MercuryErrorCode.SERVICE_UNSPECIFIED_ERROR, e);
			}

			return retString;
		}
		#endregion

		#region GetPOSReceipt

		/* Will return XML of the POSReceipt for a SaleID. Will IN an integer for the 
		 * transactionID, saleId and sessionID.
		 */
		public string GetPOSReceipt(string inputXML)
		{
			string logString = "InputXML: " + inputXML;
			string retString = string.Empty;

			POSReceiptDataSet posReceiptDataSet = null;
			int transactionID = 0;
			int saleID = 0;
			int sessionID = 0;
			// The override amounts are nullable so that an absent attribute stays distinct from an
			// explicit zero. They are passed untouched to the payment receipt builder and not used
			// for any other receipt.
			Decimal? tenderedOverrideAmt = null;
			Decimal? changeDueOverrideAmt = null;
			bool isZOutXOut = false;

			try
			{
				XmlDocument receiveXmlDoc = new XmlDocument();
				receiveXmlDoc.LoadXml(inputXML);
				XmlAttributeCollection receiveAttributes = receiveXmlDoc.DocumentElement.Attributes;

				// Each ID attribute is optional and defaults to 0 when absent; zero passes the
				// validation in the integer overload.
				if(receiveAttributes["POS_TRANSACTION_ID"] != null)
				{
					transactionID = Convert.ToInt32(receiveAttributes["POS_TRANSACTION_ID"].Value);
				}

				if(receiveAttributes["SALE_ID"] != null)
				{
					saleID = Convert.ToInt32(receiveAttributes["SALE_ID"].Value);
				}

				if(receiveAttributes["POS_SESSION_ID"] != null)
				{
					sessionID = Convert.ToInt32(receiveAttributes["POS_SESSION_ID"].Value);
				}

				if(receiveAttributes["Z_OUT_X_OUT"] != null)
				{
					// The flag is parsed as an integer first. "0" gives false and any non-zero
					// value such as "1" or "2" gives true, while "true" throws a FormatException.
					isZOutXOut = Convert.ToBoolean(Convert.ToInt32(receiveAttributes["Z_OUT_X_OUT"].Value));
				}

				if(receiveAttributes["TENDERED_OVERRIDE_AMT"] != null)
				{
					// Convert.ToDecimal parses with the current thread culture, so "12.50" gives
					// 12.50m only where the period is the decimal separator.
					tenderedOverrideAmt = Convert.ToDecimal(receiveAttributes["TENDERED_OVERRIDE_AMT"].Value);
				}

				if(receiveAttributes["CHANGE_DUE_OVERRIDE_AMT"] != null)
				{
					changeDueOverrideAmt = Convert.ToDecimal(receiveAttributes["CHANGE_DUE_OVERRIDE_AMT"].Value);
				}

				// Only the three IDs go into the log text; the override amounts and the
				// Z_OUT_X_OUT flag are not recorded.
				logString = String.Format("POS_TRANSACTION_ID: {0}, SALE_ID: {1}, POS_SESSION_ID: {2}", transactionID, saleID, sessionID);

				//write message for info
				Log.Write(LogLevel.DEBUG, "Getting POS Receipts for " + logString);

				posReceiptDataSet = GetPOSReceipt(transactionID, saleID, sessionID);

				if(posReceiptDataSet != null)
				{
					if(posReceiptDataSet.POSReceiptData.Rows.Count > 0)
					{
						// Only the first row of POSReceiptData decides the receipt type in the
						// converter, even when the lookup returns several rows.
						retString = ConvertPOSReceiptDatasetToXML(posReceiptDataSet, isZOutXOut, tenderedOverrideAmt, changeDueOverrideAmt);
					}
					else
					{
						// As in GetEODTransactionIDs, an empty result comes back as DB_NOT_FOUND
						// error XML, not as an exception.
						retString = MercuryErrorXML.FormatMercuryXMLError("No Records Found", MercuryErrorXML.DB_NOT_FOUND);
					}
				}
				else
				{
					retString = MercuryErrorXML.FormatMercuryXMLError("POSReceipt dataset is null.", MercuryErrorXML.SERVICE_LAYER_UNEXPECTED_FAIL);
				}
			}
			catch (MercuryException me)
			{
				Log.Write(LogLevel.ERROR, "Error getting POS Receipts for " + logString, me);
				throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
			}
			catch (Exception e)
			{
				Log.Write(LogLevel.ERROR, "Error getting POS Receipts for " + logString, e);
				// Parsing errors and any other non-Mercury failures all surface as
				// CLIENT_CONNECTION_FAILED.
				throw new MercuryException(MercuryErrorCode.CLIENT_CONNECTION_FAILED, e);
			}

			return retString;
		}


		/// <summary>
		/// Returns the typed dataset unchanged from the service. Both string entry points call this
		/// overload, and it is the only place in this code that reaches _orderEntryService.
		/// </summary>
		public POSReceiptDataSet GetPOSReceipt(int transactionID, int saleID, int sessionID)
		{
			string logString = String.Format("transactionID: {0}, saleID: {1}, sessionID: {2}", transactionID, saleID, sessionID);
			POSReceiptDataSet posReceiptDataSet = null;

			//validate
			try
			{
				// Negative IDs are rejected with a plain Exception, which the general catch below
				// turns into CLIENT_CONNECTION_FAILED; zero is accepted for all three IDs.
				if(transactionID < 0)
				{
					throw new Exception("Invalid Transaction ID, less than zero.");
				}
				if(saleID < 0)
				{
					throw new Exception("Invalid Sale ID, less than zero.");
				}
				if(sessionID < 0)
				{
					throw new Exception("Invalid Session ID, less than zero.");
				}

				// When no service instance is set, the method returns null without raising an
				// error; the string callers turn that null into SERVICE_LAYER_UNEXPECTED_FAIL
				// error XML.
				if(_orderEntryService != null)
				{
					posReceiptDataSet = _orderEntryService.GetPOSReceipt(transactionID, saleID, sessionID);
				}

			}
			catch (MercuryException me)
			{
				Log.Write(LogLevel.ERROR, "Error getting POS Receipts for " + logString, me);
				// A MercuryException raised by the service keeps its ErrorID when it is rewrapped.
				throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
			}
			catch (Exception e)
			{
				Log.Write(LogLevel.ERROR, "Error getting POS Receipts for " + logString, e);
				throw new MercuryException(MercuryErrorCode.CLIENT_CONNECTION_FAILED, e);
			}

			return posReceiptDataSet;
		}

		/// <summary>
		/// Converts the POSReceiptDataSet to XML.
		/// </summary>
		private string ConvertPOSReceiptDatasetToXML(POSReceiptDataSet dataSet, bool isZOutXOut, Decimal? tenderedOverrideAmt, Decimal? changeDueOverrideAmt)
		{
			string retString = "";
			// Rows[0] is read outside the try block, so the precondition of at least one row is
			// enforced by the callers' row count checks, not here.
			POSReceiptDataSet.POSReceiptDataRow dataRow = (POSReceiptDataSet.POSReceiptDataRow)dataSet.POSReceiptData.Rows[0];

			int transactionTypeID = dataRow.POS_TRANSACTION_TYP_ID;

			//get sale data
			try 
			{
				switch (transactionTypeID)
				{
						//Finalized EOD Sales (2, 3) & Suspended EOD Sales (1,4)
					case (int)TransactionType.EOD_FINALIZED_SALE:
					case (int)TransactionType.EOD_FINALIZED_REFUND:
					case (int)TransactionType.EOD_SUSPENDED_SALE:
					case (int)TransactionType.EOD_SUSPENDED_REFUND:

						// For the four EOD sale and refund types, Receive and Payment sales get
						// the payment receipt, which receives the tendered and change-due
						// overrides. Every other sale type goes to the server schema builder,
						// which gets only the Z-out/X-out flag.
						if(dataRow.SALE_TYPE_ID == (int)DalConstants.SALE_TYPE_RECEIVE || dataRow.SALE_TYPE_ID == (int)DalConstants.SALE_TYPE_PAYMENT)
						{
							retString = GetReceive_Payment_Receipt_XML(dataRow, isZOutXOut, tenderedOverrideAmt, changeDueOverrideAmt);
						}
						else
						{
							retString = GetSale_Receipt_From_Server_Schema(dataRow, isZOutXOut);
						}
						break;

						//Opening Balance
					case (int)TransactionType.OPENING_BALANCE:
						// The opening balance, no sale and paid out receipts each take the row and
						// the Z-out/X-out flag, with no override amounts.
						retString = GetReceipt_Opening_Balance_Schema(dataRow, isZOutXOut);
						break;

						//No Sale
					case (int)TransactionType.NO_SALE:
						retString = GetReceipt_No_Sale_Schema(dataRow, isZOutXOut);
						break;

						//Paid in/Paid out
					case (int)TransactionType.PAID_OUT:
						retString = GetReceipt_Paid_Out_Schema(dataRow, isZOutXOut);
						break;

						//Paid in/Paid out
					case (int)TransactionType.PAID_IN:
						break;

					case (int)TransactionType.CASHIER_EOD:
						break;

					case (int)TransactionType.MANAGER_EOD:
						break;
				}

			}
			catch (MercuryException me)
			{
				Log.Write(LogLevel.ERROR, "Error building POS Receipt return root xml.", me);
				throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
			}
			catch (Exception e)
			{
				Log.Write(LogLevel.ERROR, "Error building POS Receipt return root xml.", e);
				// Failures inside the receipt builders that are not MercuryException map to
				// SERVICE_UNSPECIFIED_ERROR, unlike the entry points, which use
				// CLIENT_CONNECTION_FAILED.
				throw new MercuryException(MercuryErrorCode.SERVICE_UNSPECIFIED_ERROR, e);
			}

			return retString;
		}

		//Build Receive_Payment_Receipt_XML
		private XmlElement Build_Receive_Payment_Receipt_Node(XmlDocument doc, POSReceiptDataSet.POSReceiptDataRow dataRow, bool isZOutXOut)
		{
			XmlElement receive_payment_receipt_info_node;
			XmlAttribute attrib;
			// The current local time is read once here for the two balance headings.
			// PRINT_DATETIME reads DateTime.Now again later, so the heading date and the print
			// time can fall on different days near midnight.
			DateTime today = System.DateTime.Now;
			string date = today.ToString("MM/dd/yy");

			// The balance headings embed today's date as a two-digit month/day/year string, not
			// the receipt's RECEIPT_DATETIME.
			string balance_due_heading = "Balance Due (" + date +"):";
			string new_balance_due_heading = "New Balance Due (" + date +"):";

			try
			{
				receive_payment_receipt_info_node = doc.CreateElement("receive_payment_receipt_info");

				// NUM_COPIES is fixed at "1" for payment receipts, whereas the credit and gift
				// card info nodes take the copy count from the row.
				attrib = doc.CreateAttribute("NUM_COPIES");
				attrib.Value = "1";
				receive_payment_receipt_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("RECEIPT_DATETIME");
				// The "s" format gives a sortable local timestamp of the form yyyy-MM-ddTHH:mm:ss,
				// with no time zone offset.
				attrib.Value = dataRow.RECEIPT_DATETIME.ToString("s");
				receive_payment_receipt_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("TERMINAL_ID");
				attrib.Value = dataRow.TERMINAL_ID.ToString();
				receive_payment_receipt_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("SESSION_ID");
				attrib.Value = dataRow.POS_SESSION_ID.ToString();
				receive_payment_receipt_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("EMPLOYEE_NAME");
				attrib.Value = dataRow.EMPLOYEE_NAME;
				receive_payment_receipt_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("PRINT_DATETIME");
				attrib.Value = System.DateTime.Now.ToString("s");
				receive_payment_receipt_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("PAPER_CUT_IND");
				// During a Z-out or X-out, the paper cut indicator is forced to "0" and the row's
				// PAPER_CUT_IND is ignored.
				if(isZOutXOut)
				{
					attrib.Value = "0";
				}
				else
				{
					attrib.Value = dataRow.PAPER_CUT_IND.ToString();
				}
				receive_payment_receipt_info_node.Attributes.Append(attrib);

				// TRAILER is left off entirely when the column is null, so a consumer sees a
				// missing attribute rather than an empty one.
				if(!dataRow.IsRECEIPT_TRAILERNull())
				{
					attrib = doc.CreateAttribute("TRAILER");
					attrib.Value = dataRow.RECEIPT_TRAILER;
					receive_payment_receipt_info_node.Attributes.Append(attrib);
				}

				// TITLE_1 and HEADING_1 through HEADING_13 are fixed label strings; only HEADING_5
				// and HEADING_7 change, because they carry the current date.
				attrib = doc.CreateAttribute("TITLE_1");
				attrib.Value = "PAYMENT";
				receive_payment_receipt_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_1");
				attrib.Value = "Date:";
				receive_payment_receipt_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_2");
				attrib.Value = "Time:";
				receive_payment_receipt_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_3");
				attrib.Value = "Account Number:";
				receive_payment_receipt_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_4");
				attrib.Value = "Account Name:";
				receive_payment_receipt_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_5");
				attrib.Value = balance_due_heading;
				receive_payment_receipt_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_6");
				attrib.Value = "Payment Amount:";
				receive_payment_receipt_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_7");
				attrib.Value = new_balance_due_heading;
				receive_payment_receipt_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_8");
				attrib.Value = "Amount Tendered:";
				receive_payment_receipt_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_9");
				attrib.Value = "Change Due:";
				receive_payment_receipt_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_10");
				attrib.Value = "Terminal:";
				receive_payment_receipt_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_11");
				attrib.Value = "Session:";
				receive_payment_receipt_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_12");
				attrib.Value = "Print Date:";
				receive_payment_receipt_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_13");
				attrib.Value = "Print Time:";
				receive_payment_receipt_info_node.Attributes.Append(attrib);
			}
			catch (Exception e)
			{
				Log.Write(LogLevel.ERROR, "Error Building Receive Payment Receipt Node.", e);
				throw new MercuryException(MercuryErrorCode.SERVICE_UNSPECIFIED_ERROR, e);
			}

			return receive_payment_receipt_info_node;
		}
		private XmlElement Build_Store_Info_Node(XmlDocument doc, POSReceiptDataSet.POSReceiptDataRow dataRow)
		{
			XmlElement store_info_node;
			XmlAttribute attrib;

			try
			{
				store_info_node = doc.CreateElement("store_info");

				// STORE_NAME is always written. Each other store attribute is added only when its
				// column is not null, so an absent attribute stands for a null column.
				attrib = doc.CreateAttribute("STORE_NAME");
				attrib.Value = dataRow.STORE_NAME;
				store_info_node.Attributes.Append(attrib);

				if(!dataRow.IsSTORE_ADDRESSNull())
				{
					attrib = doc.CreateAttribute("STORE_ADDRESS");
					attrib.Value = dataRow.STORE_ADDRESS;
					store_info_node.Attributes.Append(attrib);
				}
				if(!dataRow.IsSTORE_CITYNull())
				{
					attrib = doc.CreateAttribute("STORE_CITY");
					attrib.Value = dataRow.STORE_CITY;
					store_info_node.Attributes.Append(attrib);
				}
				if(!dataRow.IsSTORE_STATE_PROVNull())
				{
					attrib = doc.CreateAttribute("STORE_STATE_PROV");
					attrib.Value = dataRow.STORE_STATE_PROV;
					store_info_node.Attributes.Append(attrib);
				}
				if(!dataRow.IsSTORE_POSTAL_CODENull())
				{
					attrib = doc.CreateAttribute("STORE_POSTAL_CODE");
					attrib.Value = dataRow.STORE_POSTAL_CODE;
					store_info_node.Attributes.Append(attrib);
				}
				if(!dataRow.IsSTORE_PHONENull())
				{
					attrib = doc.CreateAttribute("STORE_PHONE");
					attrib.Value = dataRow.STORE_PHONE;
					store_info_node.Attributes.Append(attrib);
				}
				if(!dataRow.IsGST_TAX_IDNull())
				{
					attrib = doc.CreateAttribute("GST_TAX_ID");
					attrib.Value = dataRow.GST_TAX_ID;
					store_info_node.Attributes.Append(attrib);
				}
			}
			catch (Exception e)
			{
				Log.Write(LogLevel.ERROR, "Error Building Store Info Node.", e);
				throw new MercuryException(MercuryErrorCode.SERVICE_UNSPECIFIED_ERROR, e);
			}

			return store_info_node;
		}

		private XmlElement Build_Credit_Card_Node(XmlDocument doc, POSReceiptDataSet.POSReceiptDataRow dataRow)
		{
			XmlElement credit_card_node;

			try
			{
				// The info element is appended before the receipts element, so the shared headings
				// come first among credit_card's children.
				credit_card_node = doc.CreateElement("credit_card");
				credit_card_node.AppendChild(Build_Credit_Card_Receipt_Info_Node(doc, dataRow));
				credit_card_node.AppendChild(Build_Credit_Card_Receipts_Node(doc, dataRow));

			}
			catch (Exception e)
			{
				Log.Write(LogLevel.ERROR, "Error Building Credit Card Node.", e);
				throw new MercuryException(MercuryErrorCode.SERVICE_UNSPECIFIED_ERROR, e);
			}

			return credit_card_node;
		}
		private XmlElement Build_Credit_Card_Receipt_Info_Node(XmlDocument doc, POSReceiptDataSet.POSReceiptDataRow dataRow)
		{
			string receipt_order_number_heading = "";
			XmlElement credit_card_info_node;
			XmlAttribute attrib;

			try
			{
				// Payment and Receive sales show "PAYMENT" as HEADING_3 in place of the order
				// number label. This matches the SUPPRESS_ORDER_NUMBER_IND of "1" that
				// Build_Credit_Card_Receipt_Node sets for the same two sale types.
				if(dataRow.SALE_TYPE_ID == (int)DalConstants.SALE_TYPE_PAYMENT || dataRow.SALE_TYPE_ID == (int)DalConstants.SALE_TYPE_RECEIVE)
				{
					receipt_order_number_heading = "PAYMENT";
				}
				else
				{
					receipt_order_number_heading = "Order Number:";
				}

				credit_card_info_node = doc.CreateElement("credit_card_receipt_info");

				attrib = doc.CreateAttribute("NUM_COPIES");
				// The copy count comes from NUM_CREDIT_CARD_RECEIPTS on the receipt row, not from
				// a fixed value.
				attrib.Value = dataRow.NUM_CREDIT_CARD_RECEIPTS.ToString();
				credit_card_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("RECEIPT_DATETIME");
				attrib.Value = dataRow.RECEIPT_DATETIME.ToString("s");
				credit_card_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("TERMINAL_ID");
				attrib.Value = dataRow.TERMINAL_ID.ToString();
				credit_card_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("SESSION_ID");
				attrib.Value = dataRow.POS_SESSION_ID.ToString();
				credit_card_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("EMPLOYEE_NAME");
				attrib.Value = dataRow.EMPLOYEE_NAME;
				credit_card_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("PRINT_DATETIME");
				attrib.Value = System.DateTime.Now.ToString("s");
				credit_card_info_node.Attributes.Append(attrib);

				// Unlike the payment receipt node, TRAILER is written here without a null check on
				// RECEIPT_TRAILER.
				attrib = doc.CreateAttribute("TRAILER");
				attrib.Value = dataRow.RECEIPT_TRAILER;
				credit_card_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_1");
				attrib.Value = "Date:";
				credit_card_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_2");
				attrib.Value = "Time:";
				credit_card_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_3");
				attrib.Value = receipt_order_number_heading;
				credit_card_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_4");
				attrib.Value = "Charged Amount:";
				credit_card_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_5");
				attrib.Value = "Name on Card:";
				credit_card_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_6");
				attrib.Value = "CC #:";
				credit_card_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_7");
				attrib.Value = "Signature:";
				credit_card_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_8");
				attrib.Value = "Terminal:";
				credit_card_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_9");
				attrib.Value = "Session:";
				credit_card_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_10");
				attrib.Value = "Print Date:";
				credit_card_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_11");
				attrib.Value = "Print Time:";
				credit_card_info_node.Attributes.Append(attrib);
			}
			catch (Exception e)
			{
				Log.Write(LogLevel.ERROR, "Error Building Credit Card Receipt Info Node.", e);
				throw new MercuryException(MercuryErrorCode.SERVICE_UNSPECIFIED_ERROR, e);
			}
			return credit_card_info_node;
		}
		private XmlElement Build_Credit_Card_Receipts_Node(XmlDocument doc, POSReceiptDataSet.POSReceiptDataRow dataRow)
		{
			XmlElement credit_card_receipts_node;
			int saleID = 0;
			int sale_type_id = 0;
			CreditCardPaymentDataSet credit_card_payments = null;

			try
			{
				// SALE_ID selects the payments to fetch, and SALE_TYPE_ID is passed to each child
				// receipt so that it can set SUPPRESS_ORDER_NUMBER_IND.
				saleID = dataRow.SALE_ID;
				sale_type_id = dataRow.SALE_TYPE_ID;

				//get credit card payments
				credit_card_payments = GetCreditCardPayments(saleID);

				credit_card_receipts_node = doc.CreateElement("credit_card_receipts");
			
				foreach(CreditCardPaymentDataSet.GetCreditCardPaymentsRow creditCardRow in credit_card_payments.GetCreditCardPayments.Rows)
				{
					// A receipt is built only for payments whose action code is null or exactly
					// "AP"; any other code is skipped. If no payment qualifies, the
					// credit_card_receipts element stays empty.
					if(creditCardRow.IsACTION_CDNull() || creditCardRow.ACTION_CD == "AP")
					{
						credit_card_receipts_node.AppendChild(Build_Credit_Card_Receipt_Node(sale_type_id, doc, creditCardRow));
					}
				}
			}
			catch (MercuryException me)
			{
				Log.Write(LogLevel.ERROR, "Error Building Credit Card Receipts Node.", me);
				// A MercuryException from fetching the payments keeps its ErrorID; any other
				// failure becomes SERVICE_UNSPECIFIED_ERROR.
				throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
			}
			catch (Exception e)
			{
				Log.Write(LogLevel.ERROR, "Error Building Credit Card Receipts Node.", e);
				throw new MercuryException(MercuryErrorCode.SERVICE_UNSPECIFIED_ERROR, e);
			}

			return credit_card_receipts_node;
		}
		private XmlElement Build_Credit_Card_Receipt_Node(int saleTypeID, XmlDocument doc, CreditCardPaymentDataSet.GetCreditCardPaymentsRow dataRow)
		{
			XmlElement credit_card_receipt_node;
			XmlAttribute attrib;

			try
			{
				credit_card_receipt_node = doc.CreateElement("credit_card_receipt");

				attrib = doc.CreateAttribute("SALE_ID");
				attrib.Value = dataRow.SALE_ID.ToString();
				credit_card_receipt_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("CHARGED_AMOUNT");
				attrib.Value = dataRow.CHARGE_AMT.ToString();
				credit_card_receipt_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("CREDIT_CARD_NUMBER");
				attrib.Value = dataRow.CREDIT_CARD_NBR;
				credit_card_receipt_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("NAME_ON_CREDIT_CARD");
				attrib.Value = dataRow.CARDHOLDER_NAME;
				credit_card_receipt_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("AUTHORIZATION_MESSAGE");
				// A null action code becomes an empty AUTHORIZATION_MESSAGE. Because of the filter
				// in Build_Credit_Card_Receipts_Node, the value here is either "AP" or empty.
				if(dataRow.IsACTION_CDNull())
				{
					attrib.Value = "";
				}
				else
				{
					attrib.Value = dataRow.ACTION_CD;
				}
				credit_card_receipt_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("SUPPRESS_ORDER_NUMBER_IND");
				// "1" is written for Payment and Receive sales and "0" for all other sale types,
				// in line with the HEADING_3 choice in the credit card info node.
				if(saleTypeID == (int)DalConstants.SALE_TYPE_PAYMENT || saleTypeID == (int)DalConstants.SALE_TYPE_RECEIVE)
				{
					attrib.Value = "1";
				}
				else
				{
					attrib.Value = "0";
				}
				credit_card_receipt_node.Attributes.Append(attrib);
			}
			catch (Exception e)
			{
				Log.Write(LogLevel.ERROR, "Error Building Credit Card Receipt Node.", e);
				throw new MercuryException(MercuryErrorCode.SERVICE_UNSPECIFIED_ERROR, e);
			}

			return credit_card_receipt_node;
		}

		private XmlElement Build_Gift_Card_Node(XmlDocument doc, POSReceiptDataSet.POSReceiptDataRow dataRow)
		{
			XmlElement gift_card_node;

			try
			{
				gift_card_node = doc.CreateElement("gift_card");
			}
			catch (Exception e)
			{
				Log.Write(LogLevel.ERROR, "Error Building Gift Card Node.", e);
				throw new MercuryException(MercuryErrorCode.SERVICE_UNSPECIFIED_ERROR, e);
			}

			return gift_card_node;
		}
		private XmlElement Build_Gift_Card_Receipt_Info_Node(XmlDocument doc, POSReceiptDataSet.POSReceiptDataRow dataRow)
		{
			string receipt_order_number_heading = "";
			XmlElement gift_card_info_node;
			XmlAttribute attrib;

			try
			{
				// Payment and Receive sales use "PAYMENT" as HEADING_3, in the same way as the
				// credit card info node.
				if(dataRow.SALE_TYPE_ID == (int)DalConstants.SALE_TYPE_PAYMENT || dataRow.SALE_TYPE_ID == (int)DalConstants.SALE_TYPE_RECEIVE)
				{
					receipt_order_number_heading = "PAYMENT";
				}
				else
				{
					receipt_order_number_heading = "Order Number:";
				}

				gift_card_info_node = doc.CreateElement("gift_card_receipt_info");

				attrib = doc.CreateAttribute("NUM_COPIES");
				// The copy count comes from NUM_GIFT_CARD_RECEIPTS on the receipt row. The labels
				// match the credit card info node except that HEADING_6 reads "GC #:".
				attrib.Value = dataRow.NUM_GIFT_CARD_RECEIPTS.ToString();
				gift_card_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("RECEIPT_DATETIME");
				attrib.Value = dataRow.RECEIPT_DATETIME.ToString("s");
				gift_card_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("TERMINAL_ID");
				attrib.Value = dataRow.TERMINAL_ID.ToString();
				gift_card_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("SESSION_ID");
				attrib.Value = dataRow.POS_SESSION_ID.ToString();
				gift_card_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("EMPLOYEE_NAME");
				attrib.Value = dataRow.EMPLOYEE_NAME;
				gift_card_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("PRINT_DATETIME");
				attrib.Value = System.DateTime.Now.ToString("s");
				gift_card_info_node.Attributes.Append(attrib);

				// As in the credit card info node, TRAILER is assigned from RECEIPT_TRAILER with
				// no null check.
				attrib = doc.CreateAttribute("TRAILER");
				attrib.Value = dataRow.RECEIPT_TRAILER;
				gift_card_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_1");
				attrib.Value = "Date:";
				gift_card_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_2");
				attrib.Value = "Time:";
				gift_card_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_3");
				attrib.Value = receipt_order_number_heading;
				gift_card_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_4");
				attrib.Value = "Charged Amount:";
				gift_card_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_5");
				attrib.Value = "Name on Card:";
				gift_card_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_6");
				attrib.Value = "GC #:";
				gift_card_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_7");
				attrib.Value = "Signature:";
				gift_card_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_8");
				attrib.Value = "Terminal:";
				gift_card_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_9");
				attrib.Value = "Session:";
				gift_card_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_10");
				attrib.Value = "Print Date:";
				gift_card_info_node.Attributes.Append(attrib);

				attrib = doc.CreateAttribute("HEADING_11");
				attrib.Value = "Print Time:";
				gift_card_info_node.Attributes.Append(attrib);
			}
			catch (Exception e)
			{
				Log.Write(LogLevel.ERROR, "Error Building Gift Card Receipt Info Node.", e);
				throw new MercuryException(MercuryErrorCode.SERVICE_UNSPECIFIED_ERROR, e);
			}

			return gift_card_info_node;
		}
		private XmlElement Build_Gift_Card_Receipts_Node(XmlDocument doc, PaymentDataSet giftCardPayments, POSReceiptDataSet.POSReceiptDataRow dataRow)
		{
			XmlElement gift_card_receipts_node;
			int saleID = 0;
			int sale_type_id = 0;

			try
			{
				// The sale type is read from the receipt row and passed to each child receipt. The
				// payments themselves come from the caller, not from a lookup here.
				saleID = dataRow.SALE_ID;
				sale_type_id = dataRow.SALE_TYPE_ID;

				gift_card_receipts_node = doc.CreateElement("gift_card_receipts");
			
				// Unlike the credit card receipts, no action code filter is applied, so every row
				// in giftCardPayments.Payment produces one gift card receipt, in table order.
				foreach(PaymentDataSet.PaymentRow paymentRow in giftCardPayments.Payment.Rows)
				{
					gift_card_receipts_node.AppendChild(Build_Gift_Card_Receipt_Node(sale_type_id,doc, paymentRow));
				}
			}
			catch (MercuryException me)
			{
				Log.Write(LogLevel.ERROR, "Error Building Gift Card Receipts Node.", me);
				// A MercuryException raised while building a child receipt keeps its ErrorID; any
				// other failure is reported as SERVICE_UNSPECIFIED_ERROR.
				throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
			}
			catch (Exception e)
			{
				Log.Write(LogLevel.ERROR, "Error Building Gift Card Receipts Node.", e);
				throw new MercuryException(MercuryErrorCode.SERVICE_UNSPECIFIED_ERROR, e);
			}

			return gift_card_receipts_node;
		}
		#endregion
	}
}
