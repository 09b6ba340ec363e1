/*
 * Exposes point-of-sale lookups for a terminal, manual sale entries, session history and session
 * transactions as XML-string request/response operations. Each lookup has a string overload that
 * parses attributes from the request's root element, calls a typed overload, and serializes the
 * returned dataset with a private converter. The typed overload checks its arguments and queries
 * the shared _orderEntryService field. When that field is null, the typed overload returns null
 * and the string overload returns a GeneralError XML document instead of throwing. Failures at any
 * stage are logged and rethrown as MercuryException. A wrapped MercuryException keeps its original
 * error code through each rethrow.
 */
using System;
using System.Xml;
using CALBETEC.Mercury.Common;

using CALBETEC.Mercury.Components.OrderEntryClient.OrderEntryWebSvc;

namespace CALBETEC.Mercury.Components.OrderEntryClient
{
	/// <summary>
	/// Business component insulating the client from the details of order entry
	/// </summary>
	public partial class OrderEntryClient : CALBETEC.Mercury.Common.MercuryComponentBase
	{
		#region ForWebSeven

        #region private
        /// <summary>
        /// Creates a detached "marketing_answer" element owned by doc, with QUESTION_ID taken from
        /// the row's QUESTION_ID and ANSWER taken from its TEXT column. The element is not appended
        /// anywhere, so the caller must insert it into doc itself. Any failure, such as reading a
        /// null typed column, is logged and surfaced as an XMLError MercuryException.
        /// </summary>
        private XmlElement BuildGetSaleMarketingAnswerNode(System.Xml.XmlDocument doc, AnswerDataSet.GetAnswersRow dataRow)
		{
			System.Xml.XmlElement marketingAnswerNode;
			try
			{
				marketingAnswerNode = doc.CreateElement("marketing_answer");
        
				XmlAttribute questionIDAttribute = doc.CreateAttribute("QUESTION_ID");
				questionIDAttribute.Value = dataRow.QUESTION_ID.ToString();
				marketingAnswerNode.Attributes.Append(questionIDAttribute);

                XmlAttribute AnswerAttribute = doc.CreateAttribute("ANSWER");
				AnswerAttribute.Value = dataRow.TEXT.ToString();
				marketingAnswerNode.Attributes.Append(AnswerAttribute);
			}
			catch(System.Exception ex)
			{
				Log.Write(LogLevel.ERROR, "Error Building Marketing Answer Node.", ex);
				// The original exception is kept as the inner exception, so callers see the
				// XMLError code and can still reach the underlying cause.
				throw new MercuryException(MercuryErrorCode.XMLError, ex);
			}
			return marketingAnswerNode;
		}

        #endregion

	    #region public

        #region Get POS Terminal

        /// <summary>
        /// Get POSTerminal based on input xml
        /// </summary>
        /// <param name="inputXML"></param>
        /// <returns></returns>
        public string GetPOSTerminal(string inputXML)
        {
            // This starts as the whole raw request, so a failure during parsing logs exactly what
            // arrived. Once both attributes are read, it is narrowed to just those two values.
            string logData = "InputXML: " + inputXML;
            string returnXml = String.Empty;

            POSTerminalDataSet terminal = null;

            try
            {
                System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities that the
                // request refers to; parsing relies only on the string itself.
                xDoc.XmlResolver = null;
                xDoc.LoadXml(inputXML);
                // Only attributes of the root element are read. A missing HOST_NAME or NIC_ADDRESS
                // gives a null from the indexer, so the .Value access throws a
                // NullReferenceException, which the general catch below turns into GeneralError.
                System.Xml.XmlAttributeCollection attrColl = xDoc.DocumentElement.Attributes;
                string hostName = attrColl["HOST_NAME"].Value;
                string nicAddress = attrColl["NIC_ADDRESS"].Value;
                logData = String.Format("HOST_NAME: {0}, NIC_ADDRESS: {1}", hostName, nicAddress);

                Log.Write(LogLevel.DEBUG, "Getting Terminal for " + logData);
                // The typed overload already wraps its own failures as MercuryException. Those
                // land in the first catch below and keep their error code.
                terminal = GetPOSTerminal(hostName, nicAddress);

                // There are three outcomes: response XML when rows exist, RecordNotFound error XML
                // when the table is empty, and GeneralError XML when no dataset came back. None of
                // these throw; only exceptions reach the catch blocks.
                if (terminal != null)
                {
                    if (terminal.POSTerminal.Rows.Count > 0)
                    {
                        returnXml = ConvertPOSTerminalDatasetToXML(terminal);
                    }
                    else
                    {
                        // Zero rows is returned as an error document rather than thrown. This also
                        // keeps the converter, which reads Rows[0] unconditionally, from running
                        // on an empty table.
                        returnXml = MercuryErrorXML.FormatMercuryXMLError("No Records Found", (int)MercuryErrorCode.RecordNotFound);
                    }
                }
                else
                {
                    // The typed overload returns null only when _orderEntryService is null, so
                    // this branch reports an unavailable service rather than a failed query.
                    returnXml = MercuryErrorXML.FormatMercuryXMLError("POSTerminal dataset is null.", (int)MercuryErrorCode.GeneralError);
                }
            }
            catch (MercuryException ex)
            {
                // The MercuryException catch has to come before the System.Exception catch, or the
                // compiler rejects the unreachable clause. Rewrapping casts ErrorID back to the
                // enum, so the code raised further down, such as XMLError from the converter,
                // reaches the consumer unchanged.
                Log.Write(LogLevel.DEBUG, "Error getting Terminal for " + logData, ex);
                //throw Exception so that consumer can catch it
                throw new MercuryException((MercuryErrorCode)ex.ErrorID, ex);
            }
            catch (System.Exception ex)
            {
                // Reached for malformed XML from LoadXml, missing attributes, or anything else
                // that is not a MercuryException. All of these are reported as GeneralError.
                Log.Write(LogLevel.DEBUG, "Error getting Terminal for " + logData, ex);
                //throw Exception so that consumer can catch it
                throw new MercuryException(MercuryErrorCode.GeneralError, ex);            
            }

            return returnXml;
        }

        /// <summary>
        /// Get POSTerminal based on Hostname and NIC Address
        /// </summary>
        /// <param name="hostName"></param>
        /// <param name="nicAddress"></param>
        /// <returns></returns>
        public POSTerminalDataSet GetPOSTerminal(string hostName, string nicAddress)
        {
            // Validates the two lookup keys and forwards them to the order entry service,
            // returning that service's dataset as is. It returns null when no service is set.
            Log.Write(LogLevel.DEBUG, String.Format("Getting POS Terminal for HostName: {0}, NicAddress: {1}", hostName, nicAddress));

            POSTerminalDataSet posTerminalDataSet = null;

            try
            {
                // Only an exact empty string is rejected. A null hostName passes this check and
                // goes to the service as null. The plain Exception thrown here is caught below and
                // becomes GeneralError.
                if(hostName == String.Empty)
                {
                    throw new Exception("Invalid HostName, Empty Sting");
                }
                
                if(nicAddress == String.Empty)
                {
                    throw new Exception("Invalid NicAddress, Empty String");
                }

                // When _orderEntryService is null, the method returns null without error. Callers
                // must therefore handle a null dataset as well as an empty one.
                if (_orderEntryService != null)
                {
                    posTerminalDataSet = _orderEntryService.GetPOSTerminal(hostName, nicAddress);
                }
            }
            catch (MercuryException ex)
            {
                // A MercuryException raised by the service keeps its code. Any other exception,
                // including the argument checks above, maps to GeneralError.
                Log.Write(LogLevel.DEBUG, String.Format("Error getting POS Terminal for hostName: {0}, nicAddress: {1}", hostName, nicAddress), ex);
                //throw Exception so that consumer can catch it
                throw new MercuryException((MercuryErrorCode)ex.ErrorID, ex);
            }
            catch (System.Exception ex)
            {
                Log.Write(LogLevel.DEBUG, String.Format("Error getting POS Terminal for hostName: {0}, nicAddress: {1}", hostName, nicAddress), ex);
                //throw Exception so that consumer can catch it
                throw new MercuryException(MercuryErrorCode.GeneralError, ex);
            }

            return posTerminalDataSet;
        }


        /// <summary>
        /// Serializes only the first POSTerminal row into a single "pos_terminal" root element with
        /// attributes and no children. A null dataset yields an empty string.
        /// </summary>
        private string ConvertPOSTerminalDatasetToXML(POSTerminalDataSet dataSet)
        {
            string returnXml = string.Empty;

            try
            {
                if (dataSet != null)
                {
                    System.Xml.XmlDocument terminalRespDoc = new System.Xml.XmlDocument();
                    // The namespace is added as an ordinary attribute named xmlns, so the
                    // serialized root carries the response schema namespace even though the
                    // element itself was created without one.
                    System.Xml.XmlElement rootElement = terminalRespDoc.CreateElement("pos_terminal");
                    System.Xml.XmlAttribute xmlns = terminalRespDoc.CreateAttribute("xmlns");
                    xmlns.Value = XMLSCHEMA_NAMESPACE_MSG_POS_GET_TERMINAL_XML_RESP;
                    rootElement.Attributes.Append(xmlns);

                    // This assumes at least one row. GetPOSTerminal(string) checks Rows.Count
                    // first. Called with an empty table, the indexer throws, and the catch below
                    // reports XMLError. Any rows after the first are ignored.
                    POSTerminalDataSet.POSTerminalRow row = (POSTerminalDataSet.POSTerminalRow)dataSet.POSTerminal.Rows[0];

                    // The variable named xmlns is reused for every attribute on the root, not only
                    // the namespace declaration.
                    xmlns = terminalRespDoc.CreateAttribute("POS_TERMINAL_ID");
                    xmlns.Value = row.TERMINAL_ID.ToString();
                    rootElement.Attributes.Append(xmlns);

                    // SESSION_ID is optional: when the column is DBNull, the attribute is left out
                    // entirely rather than written empty.
                    if (!row.IsSESSION_IDNull())
                    {
                        xmlns = terminalRespDoc.CreateAttribute("POS_SESSION_ID");
                        xmlns.Value = row.SESSION_ID.ToString();
                        rootElement.Attributes.Append(xmlns);
                    }

                    xmlns = terminalRespDoc.CreateAttribute("HOST_NAME");
                    xmlns.Value = row.HOST_NAME;
                    rootElement.Attributes.Append(xmlns);

                    // Unlike the optional columns around it, NIC_ADDRESS is always emitted. A
                    // DBNull value becomes an empty string, so consumers can rely on the attribute
                    // being present.
                    xmlns = terminalRespDoc.CreateAttribute("NIC_ADDRESS");
                    if (!row.IsNIC_ADDRESSNull())
                    {
                        xmlns.Value = row.NIC_ADDRESS;
                    }
                    else
                    {
                        xmlns.Value = string.Empty;
                    }
                    rootElement.Attributes.Append(xmlns);

                    // SESSION_STORE_ID and OPENING_BALANCE_IND follow the same rule as SESSION_ID:
                    // they are omitted when null.
                    if (!row.IsSESSION_STORE_IDNull())
                    {
                        xmlns = terminalRespDoc.CreateAttribute("SESSION_STORE_ID");
                        xmlns.Value = row.SESSION_STORE_ID;
                        rootElement.Attributes.Append(xmlns);
                    }

                    if (!row.IsOPENING_BALANCE_INDNull())
                    {
                        xmlns = terminalRespDoc.CreateAttribute("OPENING_BALANCE_IND");
                        xmlns.Value = row.OPENING_BALANCE_IND;
                        rootElement.Attributes.Append(xmlns);
                    }


                    // The root is attached only after all its attributes are set. OuterXml is read
                    // from the document, so the root must be attached before that call.
                    terminalRespDoc.AppendChild(rootElement);

                    returnXml = terminalRespDoc.OuterXml;

                    terminalRespDoc = null;
                }

            }
            catch (System.Exception ex)
            {
                Log.Write(LogLevel.DEBUG, "Error building POS Terminal return xml", ex);
                // Any failure while building is surfaced as XMLError. The caller's
                // MercuryException catch then passes that code through unchanged.
                throw new MercuryException(MercuryErrorCode.XMLError, ex);
            }

            return returnXml;
 
        }

        #endregion

        #region Get POS Manual Entry

        /// <summary>
        /// Get POS Manual Entry based on input parameter
        /// </summary>
        /// <param name="InputXML"></param>
        /// <returns></returns>
        public string GetPOSManualEntry(string InputXML)
        {
            // The raw request is logged on failure until SALE_DATE and STORE_ID have been parsed.
            // After that, only those two values are logged.
            string logData = "InputXML: " + InputXML;
            string returnXml = String.Empty;

            POSManualEntryDataSet posManualEntryDataSet = null;

            try
            {
                System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.LoadXml(InputXML);
                System.Xml.XmlAttributeCollection attrColl = xDoc.DocumentElement.Attributes;
                // Convert.ToDateTime parses using the current culture, so the accepted SALE_DATE
                // layout depends on the host's culture settings. A missing attribute or an
                // unparseable value ends in GeneralError.
                DateTime saleDate = Convert.ToDateTime(attrColl["SALE_DATE"].Value);
                // A non-numeric STORE_ID throws a FormatException and a value outside the int
                // range throws an OverflowException; both become GeneralError in the catch below.
                int storeID = Convert.ToInt32(attrColl["STORE_ID"].Value);
                logData = String.Format("SALE_DATE: {0}, STORE_ID: {1}", saleDate, storeID);

                Log.Write(LogLevel.DEBUG, "Getting POS Manual Entry for " + logData);

                // A null dataset here means _orderEntryService was not set, as in the other
                // lookups.
                posManualEntryDataSet = GetPOSManualEntry(saleDate, storeID);

		        if(posManualEntryDataSet != null)
                {
                    // Emptiness is judged by the GetPOSSaleDetail table alone, which is also the
                    // only table the converter reads.
                    if (posManualEntryDataSet.GetPOSSaleDetail.Rows.Count > 0)
                    {
                        returnXml = ConvertPOSManualEntryDatasetToXML(posManualEntryDataSet);
                    }
                    else
                    {
                        // No matching sales comes back as RecordNotFound error XML, not an
                        // exception and not an empty root element.
                        returnXml = MercuryErrorXML.FormatMercuryXMLError("No Records Found", (int)MercuryErrorCode.RecordNotFound);
                    }
                }
                else
                {
                    returnXml = MercuryErrorXML.FormatMercuryXMLError("POSManualEntry dataset is null.", (int)MercuryErrorCode.GeneralError);
                }
            }
            catch(MercuryException ex)
            {
                // As in the terminal lookup, XMLError from the converter or a service
                // MercuryException keeps its code when rewrapped here.
                Log.Write(LogLevel.DEBUG, "Error Getting POS Manual Entry for " + logData, ex);
                //throw Exception so that consumer can catch it
                throw new MercuryException((MercuryErrorCode)ex.ErrorID, ex);
            }
            catch(System.Exception ex)
            {
                Log.Write(LogLevel.DEBUG, "Error Getting POS Manual Entry for " + logData, ex);
                //throw Exception so that consumer can catch it
                throw new MercuryException(MercuryErrorCode.GeneralError, ex);
            }

			return returnXml;
		}

        /// <summary>
        /// Get POS Manual Entry based on input parameter
        /// </summary>
        /// <param name="saleDate"></param>
        /// <param name="storeID"></param>
        /// <returns></returns>
        public POSManualEntryDataSet GetPOSManualEntry(DateTime saleDate, int storeID)
        {
            // The formatted key is built once and reused in the start log and in both failure
            // logs.
            string storeIDSaleDate = String.Format("storeID: {0}, saleDate: {1}", storeID, saleDate);

            Log.Write(LogLevel.DEBUG, "Getting POS Manual Entry for " + storeIDSaleDate);

            POSManualEntryDataSet posManualEntryDataSet = null;

            try
            {
                // Only negative store IDs are rejected, so 0 is passed through to the service as a
                // valid ID. For example, a storeID of -1 throws here and becomes GeneralError.
                if (storeID < 0)
                {
                    throw new Exception("Invalid Store ID, less than 0");
                }

                if (_orderEntryService != null)
                {
                    // saleDate is forwarded as is, with no range check, so DateTime.MinValue
                    // reaches the service if that is what was parsed.
                    posManualEntryDataSet = _orderEntryService.GetPOSManualEntry(saleDate, storeID);
                }
            }
            catch (MercuryException ex)
            {
                Log.Write(LogLevel.ERROR, "Error getting POS Manual Entry for " + storeIDSaleDate, ex);
                //throw Exception so that consumer can catch it
                throw new MercuryException((MercuryErrorCode)ex.ErrorID, ex);
            }
            catch (System.Exception ex)
            {
                Log.Write(LogLevel.ERROR, "Error getting POS Manual Entry for " + storeIDSaleDate, ex);
                //throw Exception so that consumer can catch it
                throw new MercuryException(MercuryErrorCode.GeneralError, ex);
            }

            return posManualEntryDataSet;
        }

        /// <summary>
        /// Produces a "pos_manual_entry_resp" root holding one "ticket" child per GetPOSSaleDetail
        /// row, in table order. A null dataset yields an empty string.
        /// </summary>
        private string ConvertPOSManualEntryDatasetToXML(POSManualEntryDataSet dataSet)
        {
            string returnXml = string.Empty;
            string isPosted = string.Empty;

            try
            {
                if (dataSet != null)
                {
                    System.Xml.XmlDocument manualEntryRespDoc = new System.Xml.XmlDocument();
                    System.Xml.XmlElement rootElement = manualEntryRespDoc.CreateElement("pos_manual_entry_resp");
                    System.Xml.XmlAttribute xmlns = manualEntryRespDoc.CreateAttribute("xmlns");
                    xmlns.Value = XMLSCHEMA_NAMESPACE_MSG_BILL_GET_POS_MANUAL_ENTRY_XML_RESP;
                    rootElement.Attributes.Append(xmlns);

                    // An empty table still yields a root element with no children. The string
                    // overload avoids this by returning RecordNotFound first.
                    foreach (POSManualEntryDataSet.GetPOSSaleDetailRow row in dataSet.GetPOSSaleDetail)
                    {
                        System.Xml.XmlElement childElement = manualEntryRespDoc.CreateElement("ticket");
                        System.Xml.XmlAttribute posSessionIDAttribute = manualEntryRespDoc.CreateAttribute("ID");
                        // The variable named posSessionIDAttribute is reused for every ticket
                        // attribute. ID, ITEM_EXT_REF, AMT and TAX_DOLLARS are always written, so
                        // a DBNull in any of them makes the typed getter throw and the whole
                        // response fails as XMLError.
                        posSessionIDAttribute.Value = row.ID.ToString();
                        childElement.Attributes.Append(posSessionIDAttribute);

                        posSessionIDAttribute = manualEntryRespDoc.CreateAttribute("ITEM_EXT_REF");
                        posSessionIDAttribute.Value = row.ITEM_EXT_REF.ToString();
                        childElement.Attributes.Append(posSessionIDAttribute);

                        posSessionIDAttribute = manualEntryRespDoc.CreateAttribute("AMT");
                        // Amounts use the default ToString, which follows the current culture. A
                        // value of 12.5 may therefore be written as "12.5" or "12,5" depending on
                        // the host.
                        posSessionIDAttribute.Value = row.AMT.ToString();
                        childElement.Attributes.Append(posSessionIDAttribute);

                        posSessionIDAttribute = manualEntryRespDoc.CreateAttribute("TAX_DOLLARS");
                        posSessionIDAttribute.Value = row.TAX_DOLLARS.ToString();
                        childElement.Attributes.Append(posSessionIDAttribute);


                        // The flag is reset for every row. Without this, one posted row would mark
                        // all later rows as posted.
                        isPosted = "0";
                        if (!row.IsPOSTED_DATENull())
                        {
                            isPosted = "1";
                        }

                        // Despite its name, POSTED_DATE carries a flag, not a date: "1" when the
                        // row has a posted date and "0" when the column is DBNull. The date value
                        // itself is never emitted.
                        posSessionIDAttribute = manualEntryRespDoc.CreateAttribute("POSTED_DATE");
                        posSessionIDAttribute.Value = isPosted;
                        childElement.Attributes.Append(posSessionIDAttribute);

                        rootElement.AppendChild(childElement);
                    }

                    manualEntryRespDoc.AppendChild(rootElement);

                    returnXml = manualEntryRespDoc.OuterXml;

                    manualEntryRespDoc = null;
                }
            }
            catch (System.Exception ex)
            {
                Log.Write(LogLevel.DEBUG, "Error building POS Session History return xml", ex);
                throw new MercuryException(MercuryErrorCode.XMLError, ex);
            }

            return returnXml;
        }
        #endregion

        #region Get POS Session History

        /// <summary>
        /// Get POS Session History based on input parameter.
        /// </summary>
        /// <param name="inputXML"></param>
        /// <returns></returns>
        public string GetPOSSessionHistory(string inputXML)
        {
            // The raw request is logged on failure until the optional attributes have been parsed.
            string logData = "InputXML: " + inputXML;
            string returnXml = String.Empty;

            POSSessionHistoryDataSet posSessionHistoryDataSet = null;

            try
            {
                System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.LoadXml(inputXML);
                System.Xml.XmlAttributeCollection attrColl = xDoc.DocumentElement.Attributes;
                // An absent POS_SESSION_ID leaves sessionID at 0. The typed overload then treats 0
                // as a date-range query instead of a single-session query.
                int sessionID = 0;
                if (attrColl["POS_SESSION_ID"] != null)
                {
                    sessionID = Convert.ToInt32(attrColl["POS_SESSION_ID"].Value);
                }
                // Each absent date attribute yields null rather than a default DateTime. The line
                // below reaches the same result for DATE_TO with an if block.
                DateTime? dateFrom = attrColl["DATE_FROM"] != null ? Convert.ToDateTime(attrColl["DATE_FROM"].Value) : (DateTime?)null;
                DateTime? dateTo = null;
                if(attrColl["DATE_TO"] != null)
                {
                    dateTo = Convert.ToDateTime(attrColl["DATE_TO"].Value);
                }

                logData = String.Format("POS_SESSION_ID: {0}, DATE_FROM: {1}, DATE_TO: {2}", sessionID, dateFrom, dateTo);

                Log.Write(LogLevel.DEBUG, "Getting POS Session History for " + logData);

                // The three values go to the typed overload, which applies the session-or-dates
                // rule before any service call.
                posSessionHistoryDataSet = GetPOSSessionHistory(sessionID, dateFrom, dateTo);
                if (posSessionHistoryDataSet != null)
                {
                    // Emptiness is judged by the GetPosSessionHistory table, which is also the
                    // table the converter iterates.
                    if (posSessionHistoryDataSet.GetPosSessionHistory.Rows.Count > 0)
                    {
                        returnXml = ConvertPOSSessionHistoryDatasetToXML(posSessionHistoryDataSet);
                    }
                    else
                    {
                        returnXml = MercuryErrorXML.FormatMercuryXMLError("No Records Found", (int)MercuryErrorCode.RecordNotFound);
                    }
                }
                else
                {
                    returnXml = MercuryErrorXML.FormatMercuryXMLError("POSSessionHistory dataset is null.", (int)MercuryErrorCode.GeneralError);
                }
            }
            catch(MercuryException ex)
            {
                Log.Write(LogLevel.ERROR, "Error Getting POS Session History for " + logData, ex);
                //throw Exception so that consumer can catch it
                throw new MercuryException((MercuryErrorCode)ex.ErrorID, ex);
            }
            catch (System.Exception ex)
            {
                Log.Write(LogLevel.ERROR, "Error Getting POS Session History for " + logData, ex);
                //throw Exception so that consumer can catch it
                throw new MercuryException(MercuryErrorCode.GeneralError, ex);
            }

            return returnXml;
        }

        /// <summary>
        /// Get POS Session History based on the input parameters, session ID, From date and To date
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="dateFrom"></param>
        /// <param name="dateTo"></param>
        /// <returns></returns>
        public POSSessionHistoryDataSet GetPOSSessionHistory(int sessionID, DateTime? dateFrom, DateTime? dateTo)
        {
            // Checks the session ID and date combination, then forwards all three values to the
            // service, returning null when no service is set.
            Log.Write(LogLevel.DEBUG, String.Format("Getting POS Session History for sessionID: {0}, dateFrom: {1}, dateTo: {2}", sessionID, dateFrom, dateTo));

            POSSessionHistoryDataSet posSessionHistoryDataSet = null;

            try
            {
                // Negative IDs are rejected outright. 0 is allowed and means no specific session
                // was requested.
                if (sessionID < 0)
                {
                    throw new Exception("Invalid Session ID, less than zero.");
                }

                // With sessionID 0, a date equal to DateTime.MinValue is rejected. A null date
                // does not equal MinValue, so a request with ID 0 and both dates absent passes
                // this check and goes to the service with two nulls. A nonzero ID skips the date
                // check entirely.
                if (sessionID == 0 && (dateFrom == DateTime.MinValue || dateTo == DateTime.MinValue))
                {
                    throw new Exception("Invalid parameters, session ID is zero and Dates are default values.");
                }


                // Open-ended ranges are possible, because either date can reach the service as
                // null.
                if (_orderEntryService != null)
                {
                    posSessionHistoryDataSet = _orderEntryService.GetPOSSessionHistory(sessionID, dateFrom, dateTo);
                }
            }
            catch (MercuryException ex)
            {
                Log.Write(LogLevel.ERROR, String.Format("Error Getting POS Session History for sessionID: {0}, dateFrom: {1}, dateTo: {2}", sessionID, dateFrom, dateTo), ex);
                //throw Exception so that consumer can catch it
                throw new MercuryException((MercuryErrorCode)ex.ErrorID, ex);
            }
            catch (System.Exception ex)
            {
                Log.Write(LogLevel.ERROR, String.Format("Error Getting POS Session History for sessionID: {0}, dateFrom: {1}, dateTo: {2}", sessionID, dateFrom, dateTo), ex);
                //throw Exception so that consumer can catch it
                throw new MercuryException(MercuryErrorCode.GeneralError, ex);
            }

            return posSessionHistoryDataSet;
        }

        /// <summary>
        /// Produces a "pos_sessions" root with one "pos_session" child per history row. Four
        /// attributes are always present; the others appear only when their columns are not DBNull.
        /// </summary>
        private string ConvertPOSSessionHistoryDatasetToXML(POSSessionHistoryDataSet dataSet)
        {
            string returnXml = string.Empty;

            try
            {
                if (dataSet != null)
                {
                    System.Xml.XmlDocument sessionHistoryRespDoc = new System.Xml.XmlDocument();
                    System.Xml.XmlElement rootElement = sessionHistoryRespDoc.CreateElement("pos_sessions");
                    System.Xml.XmlAttribute xmlns = sessionHistoryRespDoc.CreateAttribute("xmlns");
                    xmlns.Value = XMLSCHEMA_NAMESPACE_MSG_POS_GET_SESSION_HISTORY_XML_RESP;
                    rootElement.Attributes.Append(xmlns);

                    // Rows are emitted in table order. An empty table gives a bare root, which the
                    // string overload avoids by returning RecordNotFound first.
                    foreach (POSSessionHistoryDataSet.GetPosSessionHistoryRow row in dataSet.GetPosSessionHistory)
                    {
                        System.Xml.XmlElement childElement = sessionHistoryRespDoc.CreateElement("pos_session");

                        System.Xml.XmlAttribute posSessionIDAttribute = sessionHistoryRespDoc.CreateAttribute("ID");
                        posSessionIDAttribute.Value = row.ID.ToString();
                        childElement.Attributes.Append(posSessionIDAttribute);

                        posSessionIDAttribute = sessionHistoryRespDoc.CreateAttribute("POS_TERMINAL_ID");
                        posSessionIDAttribute.Value = row.POS_TERMINAL_ID.ToString();
                        childElement.Attributes.Append(posSessionIDAttribute);

                        // OPENING_BALANCE_AMT and OPENING_BALANCE_DATETIME are written
                        // unconditionally, so a DBNull in either makes the typed getter throw and
                        // the response fails as XMLError.
                        posSessionIDAttribute = sessionHistoryRespDoc.CreateAttribute("OPENING_BALANCE_AMT");
                        posSessionIDAttribute.Value = row.OPENING_BALANCE_AMT.ToString();
                        childElement.Attributes.Append(posSessionIDAttribute);

                        posSessionIDAttribute = sessionHistoryRespDoc.CreateAttribute("OPENING_BALANCE_DATETIME");
                        // The "s" format gives a culture-independent sortable yyyy-MM-ddTHH:mm:ss
                        // string with no time-zone offset, unlike the amounts, which follow the
                        // current culture.
                        posSessionIDAttribute.Value = row.OPENING_BALANCE_DATETIME.ToString("s");
                        childElement.Attributes.Append(posSessionIDAttribute);

                        // From here on, each closing and drawer value and each GL export reference
                        // is optional, so an open session with no Z-out or drawer count still
                        // serializes cleanly.
                        if (!row.IsZ_OUT_AMTNull())
                        {
                            posSessionIDAttribute = sessionHistoryRespDoc.CreateAttribute("Z_OUT_AMT");
                            posSessionIDAttribute.Value = row.Z_OUT_AMT.ToString();
                            childElement.Attributes.Append(posSessionIDAttribute);
                        }

                        if (!row.IsZ_OUT_DATETIMENull())
                        {
                            posSessionIDAttribute = sessionHistoryRespDoc.CreateAttribute("Z_OUT_DATETIME");
                            posSessionIDAttribute.Value = row.Z_OUT_DATETIME.ToString("s");
                            childElement.Attributes.Append(posSessionIDAttribute);
                        }

                        if (!row.IsDRAWER_CASH_AMTNull())
                        {
                            posSessionIDAttribute = sessionHistoryRespDoc.CreateAttribute("DRAWER_CASH_AMT");
                            posSessionIDAttribute.Value = row.DRAWER_CASH_AMT.ToString();
                            childElement.Attributes.Append(posSessionIDAttribute);
                        }

                        if (!row.IsDRAWER_CHECK_AMTNull())
                        {
                            posSessionIDAttribute = sessionHistoryRespDoc.CreateAttribute("DRAWER_CHECK_AMT");
                            posSessionIDAttribute.Value = row.DRAWER_CHECK_AMT.ToString();
                            childElement.Attributes.Append(posSessionIDAttribute);
                        }

                        if (!row.IsDRAWER_COUNT_DATETIMENull())
                        {
                            posSessionIDAttribute = sessionHistoryRespDoc.CreateAttribute("DRAWER_COUNT_DATETIME");
                            posSessionIDAttribute.Value = row.DRAWER_COUNT_DATETIME.ToString("s");
                            childElement.Attributes.Append(posSessionIDAttribute);
                        }

                        if (!row.IsGL_EXPORT_IDNull())
                        {
                            posSessionIDAttribute = sessionHistoryRespDoc.CreateAttribute("GL_EXPORT_ID");
                            posSessionIDAttribute.Value = row.GL_EXPORT_ID.ToString();
                            childElement.Attributes.Append(posSessionIDAttribute);
                        }

                        if (!row.IsOVERAGE_GL_EXPORT_IDNull())
                        {
                            posSessionIDAttribute = sessionHistoryRespDoc.CreateAttribute("OVERAGE_GL_EXPORT_ID");
                            posSessionIDAttribute.Value = row.OVERAGE_GL_EXPORT_ID.ToString();
                            childElement.Attributes.Append(posSessionIDAttribute);
                        }

                        if (!row.IsGL_EXPORT_QB_IDNull())
                        {
                            posSessionIDAttribute = sessionHistoryRespDoc.CreateAttribute("GL_EXPORT_QB_ID");
                            posSessionIDAttribute.Value = row.GL_EXPORT_QB_ID.ToString();
                            childElement.Attributes.Append(posSessionIDAttribute);
                        }

                        // Each session element is attached only after all of its attributes are
                        // set. The root joins the document after the loop.
                        rootElement.AppendChild(childElement);
                    }

                    sessionHistoryRespDoc.AppendChild(rootElement);

                    returnXml = sessionHistoryRespDoc.OuterXml;

                    sessionHistoryRespDoc = null;
                }
            }
            catch (System.Exception ex)
            {
                Log.Write(LogLevel.DEBUG, "Error building POS Session History return xml", ex);
                throw new MercuryException(MercuryErrorCode.XMLError, ex);
            }

            return returnXml;
        }
        #endregion

        #region Get POS Session Detail

        /// <summary>
        /// Get POS Session Detail based on inut XML.
        /// </summary>
        /// <param name="inputXML"></param>
        /// <returns></returns>
        public string GetPOSSessionDetail(string inputXML)
        {
            // The raw request is logged on failure until POS_SESSION_ID has been read.
            string logData = "InputXML: " + inputXML;
            string returnXml = String.Empty;

            POSSessionDetailDataSet posSessionDetailDataSet = null;

            try
            {
                System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.LoadXml(inputXML);
                System.Xml.XmlAttributeCollection attrColl = xDoc.DocumentElement.Attributes;
                // POS_SESSION_ID is required here, unlike in the history lookup. If it is absent,
                // the .Value access throws and the caller gets GeneralError.
                int sessionID = Convert.ToInt32(attrColl["POS_SESSION_ID"].Value) ;

                logData = String.Format("POS_SESSION_ID: {0}", sessionID);

                Log.Write(LogLevel.DEBUG, "Getting POS Session Detail for " + logData);
                // The typed overload rejects negative IDs and returns null when no service is set.
                posSessionDetailDataSet = GetPOSSessionDetail(sessionID);

                if (posSessionDetailDataSet != null)
                {
                    // Emptiness is judged by the GetPosTransactions table, so a session with no
                    // transactions returns RecordNotFound.
                    if (posSessionDetailDataSet.GetPosTransactions.Rows.Count > 0)
                    {
                        returnXml = ConvertPOSSessionDetailDatasetToXML(posSessionDetailDataSet);
                    }
                    else
                    {
                        returnXml = MercuryErrorXML.FormatMercuryXMLError("No Records Found", (int)MercuryErrorCode.RecordNotFound);
                    }
                }
                else
                {
                    returnXml = MercuryErrorXML.FormatMercuryXMLError("POSSessionDetail dataset is null.", (int)MercuryErrorCode.GeneralError);
                }
            }
            catch(MercuryException ex)
            {
                Log.Write(LogLevel.ERROR, "Error Getting POS Session Detail for " + logData, ex);
                //throw Exception so that consumer can catch it
                throw new MercuryException((MercuryErrorCode)ex.ErrorID, ex);
            }
            catch(System.Exception ex)
            {
                Log.Write(LogLevel.ERROR, "Error Getting POS Session Detail for " + logData, ex);
                //throw Exception so that consumer can catch it
                throw new MercuryException(MercuryErrorCode.GeneralError, ex);
            }

			return returnXml;
		}

        /// <summary>
        /// Get POS Session Detail based on session ID
        /// </summary>
        /// <param name="sessionID"></param>
        /// <returns></returns>
        public POSSessionDetailDataSet GetPOSSessionDetail(int sessionID)
        {
            // Checks the session ID and returns the service's transaction dataset, or null when
            // _orderEntryService is not set.
            string logData = String.Format("SessionID: {0}", sessionID);

            Log.Write(LogLevel.DEBUG, "Getting POS Settion Detail for " + logData);

            POSSessionDetailDataSet posSessionDetailDataSet = null;

            try
            {
                // Only negative IDs are rejected. Unlike the history lookup, 0 has no special
                // meaning here and is passed to the service as an ordinary session ID.
                if (sessionID < 0)
                {
                    throw new Exception("Invalid Session ID, less than zero.");
                }

                if (_orderEntryService != null)
                {
                    posSessionDetailDataSet = _orderEntryService.GetPOSSessionDetail(sessionID);
                }
            }
            catch (MercuryException ex)
            {
                Log.Write(LogLevel.ERROR, "Error gettting POS Session Detail for " + logData, ex);
                //throw Exception so that consumer can catch it
                throw new MercuryException((MercuryErrorCode)ex.ErrorID, ex);
            }
            catch (System.Exception ex)
            {
                Log.Write(LogLevel.ERROR, "Error gettting POS Session Detail for " + logData, ex);
                //throw Exception so that consumer can catch it
                throw new MercuryException(MercuryErrorCode.GeneralError, ex);
            }

            return posSessionDetailDataSet;
        }

        /// <summary>
        /// Produces a "pos_transactions" root with one "pos_transaction" child per
        /// GetPosTransactions row. Several column names are spelled out differently in the output
        /// attribute names.
        /// </summary>
        private string ConvertPOSSessionDetailDatasetToXML(POSSessionDetailDataSet dataSet)
        {
            string returnXml = string.Empty;

            try
            {
                if (dataSet != null)
                {
                    System.Xml.XmlDocument sessionDetailRespDoc = new System.Xml.XmlDocument();
                    System.Xml.XmlElement rootElement = sessionDetailRespDoc.CreateElement("pos_transactions");
                    System.Xml.XmlAttribute xmlns = sessionDetailRespDoc.CreateAttribute("xmlns");
                    xmlns.Value = XMLSCHEMA_NAMESPACE_MSG_POS_GET_SESSION_DETAIL_XML_RESP;
                    rootElement.Attributes.Append(xmlns);

                    // Rows are emitted in table order. ID, POS_SESSION_ID, the transaction type,
                    // the three amounts, EMP_ID and STORE_ID are always written, so a DBNull in
                    // any of them fails the whole response as XMLError.
                    foreach (POSSessionDetailDataSet.GetPosTransactionsRow row in dataSet.GetPosTransactions)
                    {
                        System.Xml.XmlElement childElement = sessionDetailRespDoc.CreateElement("pos_transaction");

                        System.Xml.XmlAttribute posSessionIDAttribute = sessionDetailRespDoc.CreateAttribute("ID");
                        posSessionIDAttribute.Value = row.ID.ToString();
                        childElement.Attributes.Append(posSessionIDAttribute);

                        posSessionIDAttribute = sessionDetailRespDoc.CreateAttribute("POS_SESSION_ID");
                        posSessionIDAttribute.Value = row.POS_SESSION_ID.ToString();
                        childElement.Attributes.Append(posSessionIDAttribute);
 
                        // The column POS_TRANSACTION_TYP_ID is published as
                        // POS_TRANSACTION_TYPE_ID. Consumers depend on the attribute name, so
                        // renaming either side changes the response contract.
                        posSessionIDAttribute = sessionDetailRespDoc.CreateAttribute("POS_TRANSACTION_TYPE_ID");
                        posSessionIDAttribute.Value = row.POS_TRANSACTION_TYP_ID.ToString();
                        childElement.Attributes.Append(posSessionIDAttribute);

                        // A paid-out type is present only for some transactions, so this attribute
                        // is omitted when null. The column POS_PAID_OUT_TYP_ID is published as
                        // POS_PAID_OUT_TYPE_ID.
                        if (!row.IsPOS_PAID_OUT_TYP_IDNull())
                        {
                            posSessionIDAttribute = sessionDetailRespDoc.CreateAttribute("POS_PAID_OUT_TYPE_ID");
                            posSessionIDAttribute.Value = row.POS_PAID_OUT_TYP_ID.ToString();
                            childElement.Attributes.Append(posSessionIDAttribute);
                        }
                        
                        posSessionIDAttribute = sessionDetailRespDoc.CreateAttribute("CASH_AMT");
                        posSessionIDAttribute.Value = row.CASH_AMT.ToString();
                        childElement.Attributes.Append(posSessionIDAttribute);

                        posSessionIDAttribute = sessionDetailRespDoc.CreateAttribute("CHECK_AMT");
                        posSessionIDAttribute.Value = row.CHECK_AMT.ToString();
                        childElement.Attributes.Append(posSessionIDAttribute);

                        posSessionIDAttribute = sessionDetailRespDoc.CreateAttribute("CASH_CHECK_AMT");
                        posSessionIDAttribute.Value = row.CASH_CHECK_AMT.ToString();
                        childElement.Attributes.Append(posSessionIDAttribute);

                        posSessionIDAttribute = sessionDetailRespDoc.CreateAttribute("EMP_ID");
                        posSessionIDAttribute.Value = row.EMP_ID.ToString();
                        childElement.Attributes.Append(posSessionIDAttribute);

                        // SALE_ID and SALE_TYPE_ID are optional and appear only for transactions
                        // tied to a sale. SALE_TYP_ID is published as SALE_TYPE_ID.
                        if (!row.IsSALE_IDNull())
                        {
                            posSessionIDAttribute = sessionDetailRespDoc.CreateAttribute("SALE_ID");
                            posSessionIDAttribute.Value = row.SALE_ID.ToString();
                            childElement.Attributes.Append(posSessionIDAttribute);
                        }

                        if (!row.IsSALE_TYP_IDNull())
                        {
                            posSessionIDAttribute = sessionDetailRespDoc.CreateAttribute("SALE_TYPE_ID");
                            posSessionIDAttribute.Value = row.SALE_TYP_ID.ToString();
                            childElement.Attributes.Append(posSessionIDAttribute);
                        }

                        // STORE_ID is written last for every transaction, so attribute order in
                        // the output follows the order of these blocks.
                        posSessionIDAttribute = sessionDetailRespDoc.CreateAttribute("STORE_ID");
                        posSessionIDAttribute.Value = row.STORE_ID.ToString();
                        childElement.Attributes.Append(posSessionIDAttribute);

                        rootElement.AppendChild(childElement);
                    }

                    // The root is attached once all transaction children are in place, and the
                    // whole document is then serialized through OuterXml.
                    sessionDetailRespDoc.AppendChild(rootElement);

                    returnXml = sessionDetailRespDoc.OuterXml;

                    sessionDetailRespDoc = null;
                }
            }
            catch (System.Exception ex)
            {
                Log.Write(LogLevel.DEBUG, "Error building POS Session Detail return xml.", ex);
                throw new MercuryException(MercuryErrorCode.XMLError, ex);
            }

            return returnXml;
        }
        #endregion
        #endregion
        #endregion
    }
}
