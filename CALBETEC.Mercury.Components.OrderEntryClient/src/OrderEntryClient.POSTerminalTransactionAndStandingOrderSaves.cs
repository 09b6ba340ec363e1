/*
 * Forwards point-of-sale and standing-order saves to the order entry web service held in
 * _orderEntryService, as part of the OrderEntryClient component. Each XML-taking entry point reads
 * attributes from its input document into typed values or a one-row typed dataset. It then calls a
 * typed overload that talks to the service, and on the POS paths turns the returned dataset or
 * flag back into a response XML string. Public methods log their parameters. On failure they
 * rethrow a MercuryException: one raised below keeps its error code, and any other exception
 * becomes COMPONENT_UNKNOWN_ERROR, while the private XML builders report XML_PARSING_ERROR.
 */
using System;
using System.Xml;
using CALBETEC.Mercury.Common;
using System.Resources;
using CALBETEC.Mercury.Components.OrderEntryClient.OrderEntryWebSvc;

namespace CALBETEC.Mercury.Components.OrderEntryClient
{
	/// <summary>
	/// OrderEntryClient component class.
	/// </summary>
	public partial class OrderEntryClient : MercuryComponentBase
	{
		/// <summary>
		/// Asks the service to save a terminal and returns the dataset it sends back. Only an empty
		/// hostName is rejected, and a null one passes through to the service. The rejection is
		/// thrown inside the try, so the caller receives a MercuryException with
		/// COMPONENT_UNKNOWN_ERROR, not a bare Exception. When _orderEntryService is null, no call
		/// is made and null is returned.
		/// </summary>
		public POSTerminalDataSet SavePOSTerminal(int? posTerminalID, string hostName, string nicAddress)
		{
			string parms = String.Format("Saving POS Terminal for HostName: {0}, NicAddress: {1}, POSTerminalID: {2}.",
			hostName, nicAddress, posTerminalID);
			Log.Write(LogLevel.DEBUG, String.Format("Saving POS Terminal for {0}" , parms), null);
			POSTerminalDataSet dataSet = null;

			try
			{
				if( hostName == string.Empty )
				{
					throw new Exception("Invalid HostName, Empty Sting");
				}

				if( _orderEntryService != null )
				{
					dataSet = _orderEntryService.SavePOSTerminal(posTerminalID, hostName, nicAddress);
				}
			}
			catch( MercuryException mex )
			{
				Log.Write(LogLevel.DEBUG, String.Format("Error saving POS Terminal for {0}.", parms), mex);
				// Rewrapping with the inner ErrorID keeps service-side error codes intact for the
				// caller, while still adding this layer to the exception chain.
				throw new MercuryException( (MercuryErrorCode)mex.ErrorID, mex );
			}
			catch( Exception ex )
			{
				Log.Write(LogLevel.DEBUG, String.Format("Error saving POS Terminal for {0}.", parms), ex);
				throw new MercuryException( MercuryErrorCode.COMPONENT_UNKNOWN_ERROR, ex );
			}
			Log.Write(LogLevel.DEBUG, "End SavePOSTerminal(Nullable<int> posTerminalID, string hostName, string nicAddress)", null);
			return dataSet;
		}


		/// <summary>
		/// Builds one empty pos_terminal element from the first POSTerminal row. For example,
		/// terminal 7 with session 3 gives pos_terminal with the response xmlns,
		/// POS_TERMINAL_ID="7" and POS_SESSION_ID="3". A null dataset yields an empty string. An
		/// empty POSTerminal table makes Rows[0] throw, which surfaces as XML_PARSING_ERROR.
		/// </summary>
		private string ConvertAddPOSTerminalDatasetToXML(POSTerminalDataSet dataSet)
		{
			Log.Write(LogLevel.DEBUG,"Begin ConvertAddPOSTerminalDatasetToXML(POSTerminalDataSet dataSet)", null);
			string returnValue = string.Empty;
			try
			{
				if (dataSet != null)
				{
					//Instantiate XmlDocument
					XmlDocument xmlDoc = new XmlDocument();

					XmlElement root = xmlDoc.CreateElement("pos_terminal");

					//Create and append namespace attribute
					XmlAttribute newAttr = xmlDoc.CreateAttribute("xmlns");
					// Adding xmlns as an ordinary attribute makes the serialized root declare the
					// response namespace as its default.
					newAttr.Value = XMLSCHEMA_NAMESPACE_MSG_POS_ADD_TERMINAL_XML_RESP;
					root.Attributes.Append(newAttr);	

					POSTerminalDataSet.POSTerminalRow posTerminalRow = (POSTerminalDataSet.POSTerminalRow)(dataSet.POSTerminal.Rows[0]);

					//Create and append attributes
					newAttr = xmlDoc.CreateAttribute("POS_TERMINAL_ID");
					newAttr.Value = posTerminalRow.TERMINAL_ID.ToString();
					root.Attributes.Append(newAttr);

					// Reading a null column on a typed row throws StrongTypingException, so a null
					// SESSION_ID omits the attribute instead of failing the whole response.
					if (!posTerminalRow.IsSESSION_IDNull())
					{
						newAttr = xmlDoc.CreateAttribute("POS_SESSION_ID");
						newAttr.Value = posTerminalRow.SESSION_ID.ToString();
						root.Attributes.Append(newAttr);
					}

					xmlDoc.AppendChild(root);

					returnValue = xmlDoc.OuterXml;
					//Release reference to these objects
					xmlDoc = null;
				}    
			}
			catch(Exception ex)
			{
				Log.Write(LogLevel.DEBUG,"Error building Add POS Terminal return xml",ex);
				throw new MercuryException(MercuryErrorCode.XML_PARSING_ERROR, ex);
			}
			Log.Write(LogLevel.DEBUG,"End ConvertAddPOSTerminalDatasetToXML(POSTerminalDataSet dataSet)", null);
			return returnValue;
		}
	
	#region SavePOSTransaction
	
		/// <summary>
		/// Parses a transaction request from the root element's attributes, saves it through the
		/// typed overload, and returns either the new transaction as XML or an error document from
		/// MercuryErrorXML. Required attributes are read through .Value directly, so a missing one
		/// throws NullReferenceException and an unparsable number throws FormatException. Both
		/// reach the caller as COMPONENT_UNKNOWN_ERROR. Optional attributes leave their nullable
		/// locals null. Business outcomes such as a failed login come back as error XML, not as
		/// exceptions.
		/// </summary>
		public string SavePOSTransaction(string inputXML)
		{
			// Stays a placeholder until every attribute has parsed, so a failure while parsing
			// logs no request content.
			string parms = "inputXML: (withheld)";

			Log.Write(LogLevel.DEBUG, "Begin SavePOSTransaction(string inputXML)", null);

			string returnXML = string.Empty;
			POSTransactionDataSet myDataSet = null;

			int terminalID;
			int? posSessionID=null;
			decimal cashAmt, checkAmt, creditPendingAmt, creditUnapprovedAmt, creditApprovedAmt,
				debitAmt, houseAmt, giftCertificateAmt, giftCardAmt;
			int posTransactionTypID;
			int? posPaidOutTypID=null;
			int empID;
			int? saleID=null;
			int storeID;
			string empLogName=string.Empty;
			byte[] empPassword=null;
			decimal? tax_1_amt=null, tax_2_amt=null;
			DateTime? zOutDate=null;

			try
			{
				XmlDocument xmlDoc = new XmlDocument();
				// With no resolver, LoadXml does not fetch external DTDs or entities that the
				// input refers to.
				xmlDoc.XmlResolver = null;
				xmlDoc.LoadXml(inputXML);
				XmlAttributeCollection xmlAttribs = xmlDoc.DocumentElement.Attributes;

				terminalID = Convert.ToInt32( xmlAttribs["POS_TERMINAL_ID"].Value );

				if (xmlAttribs["POS_SESSION_ID"] != null)
				{
					posSessionID = Convert.ToInt32( xmlAttribs["POS_SESSION_ID"].Value );
				}
				posTransactionTypID = Convert.ToInt32( xmlAttribs["POS_TRANSACTION_TYPE_ID"].Value );

				if (xmlAttribs["POS_PAID_OUT_TYPE_ID"]!=null)
				{
					posPaidOutTypID = Convert.ToInt32( xmlAttribs["POS_PAID_OUT_TYPE_ID"].Value );	
				}

				empID = Convert.ToInt32( xmlAttribs["EMP_ID"].Value );

				if (xmlAttribs["SALE_ID"] != null)
				{
					saleID = Convert.ToInt32( xmlAttribs["SALE_ID"].Value );
				}
				storeID = Convert.ToInt32( xmlAttribs["STORE_ID"].Value );

				if (xmlAttribs["EMP_LOGIN_NAME"] != null)
				{
					empLogName = xmlAttribs["EMP_LOGIN_NAME"].Value;
				}

				if (xmlAttribs["EMP_LOGIN_PASSWORD"] != null)
				{
					// The password arrives Base64-encoded and is passed on as raw bytes; text that
					// is not valid Base64 raises FormatException.
					empPassword = Convert.FromBase64String(xmlAttribs["EMP_LOGIN_PASSWORD"].Value);
				}
				else
				{
					// An absent password becomes a zero-length array, not null, so the service
					// always receives a non-null byte array.
					empPassword = Convert.FromBase64String(""); 
				}
                
				// Convert.ToDecimal and Convert.ToInt32 on strings use the current culture, so the
				// decimal separator these amounts must use depends on the host's culture settings.
				cashAmt = Convert.ToDecimal( xmlAttribs["CASH_AMT"].Value );
				checkAmt = Convert.ToDecimal( xmlAttribs["CHECK_AMT"].Value );
				creditPendingAmt = Convert.ToDecimal( xmlAttribs["CREDIT_PENDING_AMT"].Value );
				creditUnapprovedAmt = Convert.ToDecimal( xmlAttribs["CREDIT_UNAPPROVED_AMT"].Value );
				creditApprovedAmt = Convert.ToDecimal( xmlAttribs["CREDIT_APPROVED_AMT"].Value );
				debitAmt = Convert.ToDecimal( xmlAttribs["DEBIT_AMT"].Value );
				houseAmt = Convert.ToDecimal( xmlAttribs["HOUSE_AMT"].Value );
				giftCertificateAmt = Convert.ToDecimal( xmlAttribs["GIFT_CERTIFICATE_AMT"].Value );
				giftCardAmt = Convert.ToDecimal( xmlAttribs["GIFT_CARD_AMT"].Value );

				if (xmlAttribs["TAX_1_AMT"]!= null)
				{
					tax_1_amt = Convert.ToDecimal( xmlAttribs["TAX_1_AMT"].Value );
				}
				
				if (xmlAttribs["TAX_2_AMT"]!= null)
				{
					tax_2_amt = Convert.ToDecimal( xmlAttribs["TAX_2_AMT"].Value );
				}

				if (xmlAttribs["ZOUT_DATE"]!= null)
				{
					// Convert.ToDateTime is also culture-dependent, so the accepted date layout
					// follows the host's current culture.
					zOutDate = Convert.ToDateTime( xmlAttribs["ZOUT_DATE"].Value );
				}

				parms = String.Format("terminalID: {0}, posSessionID: {1}, cashAmt: {2}, checkAmt: {3}, "  +
				"creditPendingAmt: {4}, creditUnapprovedAmt: {5}, creditApprovedAmt: {6}, debitAmt: {7}, "  +
				"houseAmt: {8}, giftCertificateAmt: {9}, giftCardAmt: {10}, posTransactionTypID: {11}, "  + 
				"posPaidOutTypID: {12}, empID: {13}, saleID: {14}, storeID: {15}, empLogName: {16}, "  + 
				"empPassword: {17}, tax_1_amt: {18}, tax_2_amt: {19}, zOutDate: {20}",terminalID,
				posSessionID, cashAmt, checkAmt, creditPendingAmt, creditUnapprovedAmt, creditApprovedAmt, 
				debitAmt, houseAmt, giftCertificateAmt, giftCardAmt, posTransactionTypID, posPaidOutTypID,
				empID, saleID, storeID, empLogName, empPassword, tax_1_amt, tax_2_amt, zOutDate);

				Log.Write(LogLevel.DEBUG, String.Format("Saving POS Transaction for {0}", parms), null);

				// When _orderEntryService is null, this returns null, which lands in the "dataset
				// is null" branch below.
				myDataSet = SavePOSTransaction(terminalID, posSessionID, cashAmt, checkAmt, creditPendingAmt,
					creditUnapprovedAmt, creditApprovedAmt, debitAmt, houseAmt, giftCertificateAmt, giftCardAmt, 
					posTransactionTypID, posPaidOutTypID, empID, saleID, storeID, empLogName, empPassword, 
					tax_1_amt, tax_2_amt, zOutDate);

				// Three outcomes are told apart here. A null dataset gives COMPONENT_UNKNOWN_ERROR
				// XML, no rows gives DATABASE_SP_ERROR XML, and a row gives either the transaction
				// or a login failure.
				if( myDataSet != null )
				{
					if( myDataSet.POSTransaction.Rows.Count > 0 )
					{
						// The AUTHORIZED value is unboxed straight to int, so the column must hold
						// an Int32. A DBNull or another numeric type throws InvalidCastException,
						// which becomes COMPONENT_UNKNOWN_ERROR. Any value other than 1 is
						// answered as a failed login.
						if( (int)myDataSet.Tables[0].Rows[0]["AUTHORIZED"] == 1 )
						{
							returnXML = ConvertPOSTransactionDataSetToXML(myDataSet);
						}
						else
						{
							returnXML = MercuryErrorXML.FormatMercuryXMLError("Login Failed", (int)MercuryErrorCode.APPLICATION_LOGIN_FAILED );
						}
					}
					else
					{
						returnXML = MercuryErrorXML.FormatMercuryXMLError("No Records Found", (int)MercuryErrorCode.DATABASE_SP_ERROR);
					}
				}
				else
				{
					returnXML = MercuryErrorXML.FormatMercuryXMLError("POSTransaction dataset is null.", (int)MercuryErrorCode.COMPONENT_UNKNOWN_ERROR);
				}
			}
			catch( MercuryException mex )
			{
				Log.Write(LogLevel.DEBUG, "Error Saving POS Transaction for " + parms, mex);
				throw new MercuryException( (MercuryErrorCode)mex.ErrorID, mex );
			}
			catch( Exception ex )
			{
				Log.Write(LogLevel.DEBUG, "Error Saving POS Transaction for " + parms, ex);
				throw new MercuryException( MercuryErrorCode.COMPONENT_UNKNOWN_ERROR, ex );
			}

			Log.Write(LogLevel.DEBUG, "End SavePOSTransaction(string inputXML)", null);
			return returnXML;
		}

		/// <summary>
		/// Hands the values to the service without checking them and returns its dataset, or null
		/// when no service is set. Parsing, validation of required fields and turning the result
		/// into XML all happen in the string overload.
		/// </summary>
		public POSTransactionDataSet SavePOSTransaction(int terminalID, int? posSessionID, 
			decimal cashAmt, decimal checkAmt, decimal creditPendingAmt, decimal creditUnapprovedAmt, 
			decimal creditApprovedAmt, decimal debitAmt, decimal houseAmt, decimal giftCertificateAmt, 
			decimal giftCardAmt, int posTransactionTypID, int? posPaidOutTypID, int empID, int? saleID, 
			int storeID, string empLogName, byte[] empPassword, decimal? tax_1_amt, 
			decimal? tax_2_amt, DateTime? zOutDate)
		{
			string parms = string.Format("Saving POS Terminal for terminalID: {0}, posSessionID: {1}, cashAmt: {2}, checkAmt: {3}, "  +
				"creditPendingAmt: {4}, creditUnapprovedAmt: {5}, creditApprovedAmt: {6}, debitAmt: {7}, "  +
				"houseAmt: {8}, giftCertificateAmt: {9}, giftCardAmt: {10}, posTransactionTypID: {11}, "  + 
				"posPaidOutTypID: {12}, empID: {13}, saleID: {14}, storeID: {15}, empLogName: {16}, "  + 
				"empPassword: {17}, tax_1_amt: {18}, tax_2_amt: {19}, zOutDate: {20}.",terminalID,
				posSessionID, cashAmt, checkAmt, creditPendingAmt, creditUnapprovedAmt, creditApprovedAmt, 
				debitAmt, houseAmt, giftCertificateAmt, giftCardAmt, posTransactionTypID, posPaidOutTypID,
				empID, saleID, storeID, empLogName, empPassword, tax_1_amt, tax_2_amt, zOutDate);

			Log.Write(LogLevel.DEBUG, "Saving POS Trasaction for " + parms, null);
            
			POSTransactionDataSet myDataSet = null;

			try
			{
				if( _orderEntryService != null )
				{
					myDataSet = _orderEntryService.SavePOSTransaction(terminalID, posSessionID, 
						cashAmt, checkAmt, creditPendingAmt, creditUnapprovedAmt, 
						creditApprovedAmt, debitAmt, houseAmt, giftCertificateAmt, 
						giftCardAmt, posTransactionTypID, posPaidOutTypID, empID, 
						saleID, storeID, empLogName, empPassword, tax_1_amt, 
						tax_2_amt, zOutDate);
				}
			}
			catch( MercuryException mex )
			{
				Log.Write(LogLevel.DEBUG, string.Format("Error Saving POS Trasaction for {0}", parms), mex);
				throw new MercuryException( (MercuryErrorCode)mex.ErrorID, mex );
			}
			catch( Exception ex )
			{
				Log.Write(LogLevel.DEBUG, string.Format("Error Saving POS Trasaction for {0}", parms), ex);
				throw new MercuryException( MercuryErrorCode.COMPONENT_UNKNOWN_ERROR, ex );
			}
			
			Log.Write(LogLevel.DEBUG, "End SavePOSTransaction(int terminalID, ...", null);
			return myDataSet;
		}

		/// <summary>
		/// Builds one new_pos_transaction element from the first POSTransaction row. For example,
		/// transaction 501 in session 3 with no z-out amount gives POS_TRANSACTION_ID="501" and
		/// POS_SESSION_ID="3" with no Z_OUT_AMT. A null dataset returns an empty string, and an
		/// empty table surfaces as XML_PARSING_ERROR.
		/// </summary>
		private string ConvertPOSTransactionDataSetToXML(POSTransactionDataSet dataSet)
		{
			Log.Write(LogLevel.DEBUG,"Begin ConvertPOSTransactionDataSetToXML(POSTransactionDataSet dataSet)", null);
			string returnValue = string.Empty;
			try
			{
				if (dataSet != null)
				{
					//Instantiate XmlDocument
					XmlDocument xmlDoc = new XmlDocument();

					XmlElement root = xmlDoc.CreateElement("new_pos_transaction");

					//Create and append namespace attribute
					XmlAttribute newAttr = xmlDoc.CreateAttribute("xmlns");
					newAttr.Value = XMLSCHEMA_NAMESPACE_MSG_POS_ADD_TRANSACTION_XML_RESP;
					root.Attributes.Append(newAttr);	

					POSTransactionDataSet.POSTransactionRow posTransactionRow = (POSTransactionDataSet.POSTransactionRow)(dataSet.POSTransaction.Rows[0]);

					//Create and append attributes
					newAttr = xmlDoc.CreateAttribute("POS_TRANSACTION_ID");
					// The attribute is appended even when the column is null, so the response
					// always carries POS_TRANSACTION_ID, with an empty value in that case.
					if (!posTransactionRow.IsPOS_TRANSACTION_IDNull())
					{
						newAttr.Value = posTransactionRow.POS_TRANSACTION_ID.ToString();
					}
					root.Attributes.Append(newAttr);

					newAttr = xmlDoc.CreateAttribute("POS_SESSION_ID");
					// Same rule as the transaction id: POS_SESSION_ID is always present and is
					// empty when the column is null.
					if (!posTransactionRow.IsPOS_SESSION_IDNull())
					{
						newAttr.Value = posTransactionRow.POS_SESSION_ID.ToString();
					}
					root.Attributes.Append(newAttr);

					// Z_OUT_AMT, by contrast, is left out entirely when null. The decimal is
					// written with the current culture's formatting.
					if (!posTransactionRow.IsZOUT_AMTNull())
					{
						newAttr = xmlDoc.CreateAttribute("Z_OUT_AMT");
						newAttr.Value = posTransactionRow.ZOUT_AMT.ToString();
						root.Attributes.Append(newAttr);
					}

					xmlDoc.AppendChild(root);

					returnValue = xmlDoc.OuterXml;
					//Release reference to these objects
					xmlDoc = null;
				}    
			}
			catch(Exception ex)
			{
				Log.Write(LogLevel.DEBUG,"Error building Add POS Transaction return xml",ex);
				throw new MercuryException(MercuryErrorCode.XML_PARSING_ERROR, ex);
			}
			Log.Write(LogLevel.DEBUG,"End ConvertPOSTransactionDataSetToXML(POSTransactionDataSet dataSet)", null);
			return returnValue;
		}

		#endregion

		#region SavePOSSessionDrawer

		/// <summary>
		/// Reads POS_SESSION_ID, DRAWER_CASH_AMT and DRAWER_CHECK_AMT from the root element and
		/// saves them through the typed overload. It returns the boolean outcome as an error-schema
		/// document whose HRESULT is 0 on success and 1 otherwise. All three attributes are
		/// required; a missing or unparsable one throws and comes back as COMPONENT_UNKNOWN_ERROR.
		/// </summary>
		public string SavePOSSessionDrawer(string inputXML)
		{
			// Until parsing succeeds, error logs carry the raw input; after that this is replaced
			// by the three parsed values.
			string parms = string.Format("inputXML: {0}", inputXML);

			Log.Write(LogLevel.DEBUG, "Begin SavePOSSessionDrawer(string inputXML)", null);

			string returnXML = string.Empty;

			bool returnValue = false;

			// This initial -1 is never sent to the service: parsing either overwrites it or throws
			// first.
			int posSessionID = -1;
			decimal drawerCashAmt = 0.0m;
			decimal drawerCheckAmt = 0.0m;

			try
			{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.LoadXml(inputXML);
				XmlAttributeCollection xmlAttribs = xmlDoc.DocumentElement.Attributes;

				posSessionID = Convert.ToInt32( xmlAttribs["POS_SESSION_ID"].Value );
				drawerCashAmt = Convert.ToDecimal( xmlAttribs["DRAWER_CASH_AMT"].Value );
				drawerCheckAmt = Convert.ToDecimal( xmlAttribs["DRAWER_CHECK_AMT"].Value );

				parms = string.Format("POS_SESSION_ID: {0}, DRAWER_CASH_AMT: {1}, DRAWER_CHECK_AMT: {2}", posSessionID.ToString(),drawerCashAmt.ToString(), drawerCheckAmt.ToString());
				Log.Write(LogLevel.DEBUG, string.Format("Saving POS Session Drawer Info {0}", parms), null);
					
				// A false result here, including the case where no service is set, still produces
				// a response, with HRESULT 1, rather than an exception.
				returnValue = SavePOSSessionDrawer(posSessionID, drawerCashAmt, drawerCheckAmt);
				
				returnXML = ConvertSavePOSSessionDrawerToXML(returnValue);
			}
			catch( MercuryException mex )
			{
				Log.Write(LogLevel.DEBUG, "Error Saving POS Session Drawer Info for " + parms, mex);
				throw new MercuryException( (MercuryErrorCode)mex.ErrorID, mex );
			}
			catch( Exception ex )
			{
				Log.Write(LogLevel.DEBUG, "Error Saving POS Session Drawer Info for " + parms, ex);
				throw new MercuryException( MercuryErrorCode.COMPONENT_UNKNOWN_ERROR, ex );
			}

			Log.Write(LogLevel.DEBUG, "Begin SavePOSSessionDrawer(string inputXML)", null);
			return returnXML;
		}

		/// <summary>
		/// Rejects only negative session ids, so 0 is accepted. The rejection is thrown inside the
		/// try and reaches the caller as COMPONENT_UNKNOWN_ERROR. With no service set, the method
		/// returns false without calling anything.
		/// </summary>
		public bool SavePOSSessionDrawer(int posSessionID, decimal drawerCashAmt, 
			decimal drawerCheckAmt)
		{
			string parms = string.Format("Saving POS Session Drawer for POS_SESSION_ID: {0}, DRAWER_CASH_AMT: {1}, " + 
				"DRAWER_CHECK_AMT: {2}.",posSessionID.ToString(), drawerCashAmt.ToString(), drawerCheckAmt.ToString());

			Log.Write(LogLevel.DEBUG, string.Format("Saving POS Session Drawer for {0}" , parms), null);
			bool returnValue = false;

			try
			{
				if (posSessionID < 0 )
				{
					throw new Exception("Invalid POS Session ID, Less than 0");
				}

				if( _orderEntryService != null )
				{
					returnValue = _orderEntryService.SavePOSSessionDrawer(posSessionID, drawerCashAmt, drawerCheckAmt);
				}
			}
			catch( MercuryException mex )
			{
				Log.Write(LogLevel.DEBUG, string.Format("Error saving POS Session Drawer for {0}." , parms), mex);
				throw new MercuryException( (MercuryErrorCode)mex.ErrorID, mex );
			}
			catch( Exception ex )
			{
				Log.Write(LogLevel.DEBUG, string.Format("Error saving POS Session Drawer for {0}." , parms), ex);
				throw new MercuryException( MercuryErrorCode.COMPONENT_UNKNOWN_ERROR, ex );
			}
			Log.Write(LogLevel.DEBUG, "End SavePOSSessionDrawer", null);
			return returnValue;
		}


		/// <summary>
		/// Serializes one element whose HRESULT encodes the flag. For example, a successful save
		/// gives an error element with xmlns="x-schema:errorschema" and HRESULT="0", and a failed
		/// one gives HRESULT="1". The element is named error in both cases, so readers of the
		/// response must check HRESULT, not the element name.
		/// </summary>
		private string ConvertSavePOSSessionDrawerToXML(bool savedDrawer)
		{
			Log.Write(LogLevel.DEBUG,"Begin ConvertSavePOSSessionDrawerToXML", null);

			string returnValue = string.Empty;

			// Starts at the failure code and drops to 0 only when the drawer was saved.
			int resultValue = 1;
			
			try
            {
			    if( savedDrawer )
			    {
			        resultValue=0;
			    }

				//Instantiate XmlDocument
				XmlDocument xmlDoc = new XmlDocument();
			
				XmlElement root = xmlDoc.CreateElement("error");

				//Create and append namespace attribute
				XmlAttribute newAttr = xmlDoc.CreateAttribute("xmlns");
				newAttr.Value = "x-schema:errorschema";
				root.Attributes.Append(newAttr);
			
				//Create and append attributes
				newAttr = xmlDoc.CreateAttribute("HRESULT");
				newAttr.Value = resultValue.ToString();
				root.Attributes.Append(newAttr);

				xmlDoc.AppendChild(root);

				returnValue = xmlDoc.OuterXml;
				//Release reference to these objects
				xmlDoc = null;
            }
			catch(Exception ex)
			{
				Log.Write(LogLevel.ERROR,"Error in ConvertSavePOSSessionDrawerToXML ",ex);
				throw new MercuryException(MercuryErrorCode.XML_PARSING_ERROR, ex);
			}
			Log.Write(LogLevel.DEBUG,"End ConvertSavePOSSessionDrawerToXML(bool savedDrawer)", null);
			return returnValue;
		}

		#endregion

		#region SaveStandingOrderTemplate

		/// <summary>
		///     This method builds the StandingOrderDataSet object from the input
		///     XML string.
		/// </summary>
		/// <param name="inputXML"></param>
		public bool SaveStandingOrderTemplate(string inputXML) 
		{
			// Maps fields from the input into one StandingOrderTemplate row. From the root it
			// takes STANDING_ORDER_ID, CUST_ID and STORE_ID; from the first ticket,
			// DELIVERY_ZONE_ID; from the first recipient, NAME; and from the first payment,
			// PAYMENT_TYPE_ID and AMT. It then returns the service's flag. Until the row is built,
			// error logs carry the full input XML.
			string parms = "InputXML: " + inputXML;

			bool returnValue = false;

			StandingOrderDataSet standingOrder = new StandingOrderDataSet();

			// The row is created before parsing but added to the table only after every field is
			// set, so a parse failure never reaches the service.
			StandingOrderDataSet.StandingOrderTemplateRow sotr = standingOrder.StandingOrderTemplate.NewStandingOrderTemplateRow();

			try
			{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;

				XmlNodeList xmlNodeList = null;

				xmlDoc.LoadXml(inputXML);
						
				XmlAttributeCollection xmlAttribs = xmlDoc.DocumentElement.Attributes;

				sotr.ID = Convert.ToInt32( xmlAttribs["STANDING_ORDER_ID"].Value );
				sotr.CUST_ID = Convert.ToInt32( xmlAttribs["CUST_ID"].Value );
				sotr.STORE_ID = Convert.ToInt32( xmlAttribs["STORE_ID"].Value );

				// TICKET section
				xmlNodeList = xmlDoc.GetElementsByTagName("ticket");
				// GetElementsByTagName searches the whole document in document order, so the first
				// ticket element anywhere is used. With no ticket, the indexer returns null and
				// reading Attributes throws NullReferenceException, which surfaces as
				// COMPONENT_UNKNOWN_ERROR. The same holds for payment, so both elements are
				// required.
				xmlAttribs = xmlNodeList[0].Attributes;
		
				sotr.DELIVERY_ZONE_ID = Convert.ToInt32( xmlAttribs["DELIVERY_ZONE_ID"].Value );

				//RECIPIENT section
				xmlNodeList = xmlDoc.GetElementsByTagName("recipient");

				// A recipient element is optional. Without one, the name becomes an empty string.
				// With a recipient that lacks NAME, the column stays null, which is why the log
				// below checks IsRECIPIENT_NAMENull.
				if( xmlNodeList.Count > 0 )
				{
					xmlAttribs = xmlNodeList[0].Attributes;
					if (xmlAttribs["NAME"] != null)
					{
						sotr.RECIPIENT_NAME = xmlAttribs["NAME"].Value;
					}
				}
				else
				{
					sotr.RECIPIENT_NAME = "";
				}

				//PAYMENT section
				xmlNodeList = xmlDoc.GetElementsByTagName("payment");
				xmlAttribs = xmlNodeList[0].Attributes;

				sotr.PAYMENT_TYP_ID = Convert.ToInt32( xmlAttribs["PAYMENT_TYPE_ID"].Value );
                
				sotr.SALE_AMT = Convert.ToDecimal( xmlAttribs["AMT"].Value );

				// The input document is stored unchanged as the template, not rebuilt from the
				// parsed fields.
				sotr.ORDER_TEMPLATE = inputXML;

				standingOrder.StandingOrderTemplate.AddStandingOrderTemplateRow(sotr);

				parms = String.Format("StandingOrderID: {0}, CustID: {1}, StoreID: {2}, RecipientName: {3}, Sale_Amt: {4}, Payment_Typ_ID: {5}, Delivery_Zone_ID: {6}, OrderTemplate: {7}.",
				sotr.ID, sotr.CUST_ID, sotr.STORE_ID, sotr.IsRECIPIENT_NAMENull() ? "" : sotr.RECIPIENT_NAME, sotr.SALE_AMT, sotr.PAYMENT_TYP_ID, sotr.DELIVERY_ZONE_ID, sotr.ORDER_TEMPLATE);

				Log.Write(LogLevel.DEBUG, "Save Standing Order ID for " + parms , null);

				returnValue = SaveStandingOrderTemplate(standingOrder);
			}
			catch( MercuryException mex )
			{
				Log.Write(LogLevel.ERROR, string.Format("Error Saving Standing Order Template for {0}", parms ), mex);
				throw new MercuryException( (MercuryErrorCode)mex.ErrorID, mex );
			}
			catch( Exception ex )
			{
				Log.Write(LogLevel.ERROR, string.Format("Error Saving Standing Order Template for {0}", parms ), ex);
				throw new MercuryException( MercuryErrorCode.COMPONENT_UNKNOWN_ERROR, ex );
			}
			return returnValue;
		}

		/// <summary>
		///     This method handles the calls to the web service that in turn will
		///     call the STP for saving standing orders.
		/// </summary>
		/// <param name="standingOrder"></param>
		public bool SaveStandingOrderTemplate(StandingOrderDataSet standingOrder) 
		{
			bool returnValue = false;
  
			try
			{
				// This calls _orderEntryService without a null check, so an unset service raises
				// NullReferenceException. That is reported as COMPONENT_UNKNOWN_ERROR instead of a
				// false result.
				returnValue = _orderEntryService.SaveStandingOrderTemplate( standingOrder );
			}
			catch( MercuryException mex )
			{
				Log.Write(LogLevel.ERROR, "Error Saving Standing Order Template.", mex);
				throw new MercuryException( (MercuryErrorCode)mex.ErrorID, mex );
			}
			catch( Exception ex )
			{
				Log.Write(LogLevel.ERROR, "Error Saving Standing Order Template.", ex);
				throw new MercuryException( MercuryErrorCode.COMPONENT_UNKNOWN_ERROR, ex );
			}

			return returnValue;
		}

		#endregion

		#region SaveStandingOrderSchedule

		/// <summary>
		///     This method builds the StandingOrderDataSet object from the input
		///     XML string.
		/// </summary>
		/// <param name="inputXML"></param>
		public int SaveStandingOrderSchedule(string inputXML) 
		{
			// Fills one StandingOrderGetSchedulerData row from the root element's attributes and
			// returns the int produced by the dataset overload. Dates go through
			// Convert.ToDateTime, so their format follows the current culture. DELIVERY_DATES is
			// kept as the raw attribute text.
			string parms = "InputXML: " + inputXML;
			int returnValue = -1;
			StandingOrderScheduleDataSet standingOrderSchedule = new StandingOrderScheduleDataSet();
			StandingOrderScheduleDataSet.StandingOrderGetSchedulerDataRow sosr = standingOrderSchedule.StandingOrderGetSchedulerData.NewStandingOrderGetSchedulerDataRow();
			try
			{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;

				xmlDoc.LoadXml(inputXML);
				XmlAttributeCollection xmlAttribs = xmlDoc.DocumentElement.Attributes;

				if (xmlAttribs["STANDING_ORDER_ID"] != null)
				{
					sosr.ID = Convert.ToInt32( xmlAttribs["STANDING_ORDER_ID"].Value );
				}
				if (xmlAttribs["CUST_ID"]!= null)
				{
					sosr.CUST_ID = Convert.ToInt32( xmlAttribs["CUST_ID"].Value );
				}
				if (xmlAttribs["STORE_ID"] != null)
				{
					sosr.STORE_ID = Convert.ToInt32( xmlAttribs["STORE_ID"].Value );
				}
				sosr.ID = Convert.ToInt32( xmlAttribs["ID"].Value );
				sosr.CUST_ID = Convert.ToInt32( xmlAttribs["CUST_ID"].Value );
				sosr.STORE_ID = Convert.ToInt32( xmlAttribs["STORE_ID"].Value );
				sosr.START_DATE = Convert.ToDateTime( xmlAttribs["START_DATE"].Value );
				sosr.END_DATE = Convert.ToDateTime( xmlAttribs["END_DATE"].Value );
				// The RECURRENCE_IND column is filled from the attribute named REOCCURENCE_IND and
				// narrowed to Int16, so a number outside that range throws OverflowException.
				sosr.RECURRENCE_IND = Convert.ToInt16( xmlAttribs["REOCCURENCE_IND"].Value );
				sosr.DAY_OF_WEEK_ID = Convert.ToInt32( xmlAttribs["DAY_OF_WEEK_ID"].Value );
				sosr.DELIVERY_DATES = Convert.ToString( xmlAttribs["DELIVERY_DATES"].Value );
                
				// The row joins the table only after every field has parsed, so a failure above
				// sends nothing to the service.
				standingOrderSchedule.StandingOrderGetSchedulerData.AddStandingOrderGetSchedulerDataRow(sosr);

				parms = String.Format("StandingOrderID: {0}, CustID: {1}, StoreID: {2}, StartDate: {3}, EndDate: {4}, ReCurrenceInd: {5}, Day of the week ind: {6}, Delivery Dates: {7}.",
					sosr.ID, sosr.CUST_ID, sosr.STORE_ID, sosr.START_DATE, sosr.END_DATE, sosr.RECURRENCE_IND, sosr.DAY_OF_WEEK_ID, sosr.DELIVERY_DATES);

				Log.Write(LogLevel.DEBUG, "Save Standing Order ID for " + parms , null);

				returnValue = SaveStandingOrderSchedule(standingOrderSchedule);
			}
			catch( MercuryException mex )
			{
				Log.Write(LogLevel.ERROR, string.Format("Error Saving Standing Order Schedule for {0}", parms ), mex);
				throw new MercuryException( (MercuryErrorCode)mex.ErrorID, mex );
			}
			catch( Exception ex )
			{
				Log.Write(LogLevel.ERROR, string.Format("Error Saving Standing Order Schedule for {0}", parms ), ex);
				throw new MercuryException( MercuryErrorCode.COMPONENT_UNKNOWN_ERROR, ex );
			}
			return returnValue;
		}

		#endregion

	}
}
