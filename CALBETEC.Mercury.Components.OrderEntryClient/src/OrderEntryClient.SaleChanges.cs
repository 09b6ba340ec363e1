/*
 * Carries out sale-level changes against the order entry web service: checking and reversing
 * credit cards, changing status, cancelling, refunding, deleting tickets, saving gift card
 * responses, debit cards and POS terminals. Most operations come as a pair. An XML overload parses
 * the root element's attributes or child elements into typed values and calls a typed overload.
 * The typed overload calls OrderEntryService, and for cancel, debit card and terminal saves the
 * result is turned back into an XML string. Each call gets the service fresh from
 * GetOrderEntryService, except the typed DeleteTickets and RefundSale overloads, which use the
 * _orderEntryService field. Failures are logged and rethrown as MercuryException;
 * ReverseCreditCardsForSale only logs and returns false.
 */
using System;
using System.Xml;
using CALBETEC.Mercury.Components.OrderEntryClient.OrderEntryWebSvc;
using CALBETEC.Mercury.Common;

namespace CALBETEC.Mercury.Components.OrderEntryClient
{
	/// <summary>
	/// This class is the primary class in external components/applications when it comes to retrieving
	/// and setting data from the Mercury database as it pertains to point of sale data for orders. It
	/// provides the methods for calling the order entry services.
	/// </summary>
	public partial class OrderEntryClient : MercuryComponentBase
	{
		#region OrderEntryClient Public Methods

        /// <summary>
        /// Determines if any of the given sale's credit cards are declined
        /// </summary>
        /// <param name="saleID">The SaleID to get the credit cards for</param>
        /// <returns>True if at least one of the sale's credit cards are declined</returns>
		public bool HasDeclinedCreditCards(int saleID)
		{			
			// Stays false only if the service call itself returns false; any failure leaves the
			// method by throwing instead.
			bool result = false;
			
			try {
				Log.Write(LogLevel.DEBUG, String.Format("Find if sale has declined Credit cards for SaleID: {0}", saleID));	
									
				// There is no null check on the returned service here, so a null result becomes a
				// NullReferenceException and then an APPLICATION_ERROR.
				OrderEntryService orderService = this.GetOrderEntryService();
                result = orderService.HasDeclinedCreditCards(saleID);
                			
			} catch (MercuryException me) {
				Log.Write(LogLevel.ERROR, String.Format("Error finding declined credit cards for SaleID {0}", saleID), me);				
				// A MercuryException is rethrown as a new MercuryException carrying the same
				// ErrorID and the caught exception; any other exception falls to the next catch
				// and is reported as APPLICATION_ERROR. Most methods below follow this two-tier
				// pattern.
				throw new MercuryException(me.ErrorID, me);
			} catch (Exception ex) {
				Log.Write(LogLevel.ERROR, String.Format("Error finding declined credit cards for SaleID {0}", saleID), ex);				
				throw new MercuryException(MercuryErrorCode.APPLICATION_ERROR, ex);
			}
					
			Log.Write(LogLevel.DEBUG, "End HasDeclinedCreditCards(int saleID)");			
			return result;	
		}

        /// <summary>
        /// Set the sale status of the given sale
        /// </summary>
        /// <param name="saleID">The sales ID of the sale to set the sale status for</param>
        /// <param name="saleStatus">The new sale status</param>
        public void ChangeSaleStatus(int saleID, int saleStatus)
		{
			try {
				Log.Write(LogLevel.DEBUG, String.Format("Changing sale status of SaleID: {0} to {1}", saleID, saleStatus));	
									
				OrderEntryService orderService = this.GetOrderEntryService();
                // The status code is forwarded unchecked; nothing in this method limits its range.
                orderService.ChangeSaleStatus(saleID, saleStatus);
                			
			} catch (MercuryException me) {
				Log.Write(LogLevel.ERROR, String.Format("Error changing sale status of SaleID: {0} to {1}", saleID, saleStatus), me);				
				throw new MercuryException(me.ErrorID, me);
			} catch (Exception ex) {
				Log.Write(LogLevel.ERROR, String.Format("Error changing sale status of SaleID: {0} to {1}", saleID, saleStatus), ex);				
				throw new MercuryException(MercuryErrorCode.APPLICATION_ERROR, ex);
			}
					
			Log.Write(LogLevel.DEBUG, "End ChangeSaleStatus(int saleID, int saleStatus)");			
		}

		/// <summary>
		/// Cancel an existing sale with the given XML.     
		/// </summary>
		public string CancelSale(string inputXML)
		{
			// Holds the raw XML so a failure while parsing or cancelling logs the whole input; it
			// is replaced with the parsed IDs only after the cancel call returns.
			string parameters = String.Format("inputXML: {0}", inputXML);
            Log.Write(LogLevel.DEBUG, "Begin CancelSale(string inputXML)");
			string returnXML = String.Empty;
			bool cancelSaleStatus = false;

			int saleID = 0;
			int posInd = 0;
			int posTerminalID = 0;
			int posSessionID = 0;
			int deleteRecMsg = 0;

			try {
				XmlDocument doc = new XmlDocument();
				// Malformed input makes LoadXml throw XmlException, which the general catch
				// reports as APPLICATION_ERROR.
				doc.LoadXml(inputXML);

				XmlAttributeCollection attributes = doc.DocumentElement.Attributes;
				
				// All five attributes are mandatory. A missing one makes the indexer return null
				// so .Value throws, and a non-numeric value makes Convert.ToInt32 throw
				// FormatException; both end as APPLICATION_ERROR.
				saleID = Convert.ToInt32(attributes["SALE_ID"].Value);
				posInd = Convert.ToInt32(attributes["POS_IND"].Value);
				posTerminalID = Convert.ToInt32(attributes["POS_TERMINAL_ID"].Value);
				posSessionID = Convert.ToInt32(attributes["POS_SESSION_ID"].Value);
				deleteRecMsg = Convert.ToInt32(attributes["DELETE_REC_MSG"].Value);
						
				// Session ID is passed before terminal ID to match the overload's (saleID, posInd,
				// sessionID, terminalID, deleteRecMsg) order; since all are int, swapping them
				// would compile and send each value in the other's place.
				cancelSaleStatus = this.CancelSale(saleID, posInd, posSessionID, posTerminalID, deleteRecMsg);
				
				parameters = String.Format("saleID: {0}, posInd: {1}, sessionID: {2}, terminalID: {3}", saleID, posInd, posSessionID, posTerminalID);
				Log.Write(LogLevel.DEBUG, String.Format("Cancelling Sale for {0}", parameters));	
				// The boolean outcome becomes the HRESULT document, so a refused cancel still
				// returns XML rather than throwing.
				returnXML = this.ConvertCancelSaleToXML(cancelSaleStatus);
			} catch (MercuryException me) {
				Log.Write(LogLevel.ERROR, String.Format("Error Cancelling Sale for {0}", parameters), me);				
				throw new MercuryException(me.ErrorID, me);
			} catch (Exception ex) {
				Log.Write(LogLevel.ERROR, String.Format("Error Cancelling Sale for {0}", parameters), ex);				
				throw new MercuryException(MercuryErrorCode.APPLICATION_ERROR, ex);
			}
					
			Log.Write(LogLevel.DEBUG, "End CancelSale(string inputXML)");			
			return returnXML;
		}


		/// <summary>
		/// Cancel an existing sale with given cancel status and SaleID     
		/// </summary>
        public bool CancelSale(int saleID, int posInd, int sessionID, int terminalID, int deleteRecMsg)
		{
			// Built before the try so both catch blocks can log every argument, including
			// deleteRecMsg.
			string parameters = String.Format("saleID: {0}, posInd: {1}, sessionID: {2}, terminalID: {3}, deleteRecMsg: {4}", saleID, posInd, sessionID, terminalID, deleteRecMsg);
			Log.Write(LogLevel.DEBUG, "Begin CancelSale(int saleID, int posInd, int sessionID, int terminalID, int deleteRecMsg)");
			bool cancelSaleStatus = false;

			try {
					OrderEntryService orderService = this.GetOrderEntryService();

					// When no service is returned the call is skipped and false comes back, which
					// the XML overload reports as HRESULT 1, the same as a refused cancel.
					if (orderService != null) {
						cancelSaleStatus = orderService.CancelSale(saleID, posInd, sessionID, terminalID, deleteRecMsg);
                    }

			} catch (MercuryException me) {
				Log.Write(LogLevel.ERROR, String.Format("Error Cancelling Sale for {0}", parameters), me);				
				throw new MercuryException(me.ErrorID, me);
			} catch (Exception ex) {
                Log.Write(LogLevel.ERROR, String.Format("Error Cancelling Sale for {0}", parameters), ex);				
				throw new MercuryException(MercuryErrorCode.APPLICATION_ERROR, ex);
			}
					
			Log.Write(LogLevel.DEBUG, "End CancelSale(int saleID, int posInd, int sessionID, int terminalID)");			
			return cancelSaleStatus;
		}


		/// <summary>
		/// Convert the result of the Cancel Sale method to XML that can be consumed by the UI.     
		/// </summary>
		public string ConvertCancelSaleToXML(
			bool canceled)
		{
			string parameters = String.Format("canceled: {0}", canceled);
            Log.Write(LogLevel.DEBUG, "Begin ConvertCancelSaleToXML(bool canceled)");
			string outputXML = string.Empty;
			// Starts at 1 and is lowered to 0 only for a successful cancel: canceled true gives
			// HRESULT "0", false gives "1".
			int hresultValue = 1;
						
			try 
			{
				if (canceled == true) {
					hresultValue = 0;
				}

				XmlDocument doc = new XmlDocument();
				XmlElement root = doc.CreateElement("error");
				// xmlns is appended as an ordinary attribute with the fixed value
				// x-schema:errorschema; the element itself is created with no namespace.
				XmlAttribute xmlns = doc.CreateAttribute("xmlns");
				xmlns.Value = "x-schema:errorschema";

				root.Attributes.Append(xmlns);

				XmlAttribute hresult = doc.CreateAttribute("HRESULT");
				hresult.Value = hresultValue.ToString();

				root.Attributes.Append(hresult);

				doc.AppendChild(root);

				// No XML declaration node is appended, so the string holds just the root element
				// with its xmlns and HRESULT attributes.
				outputXML = doc.OuterXml;
				doc = null;
            }
			catch(Exception e) 
			{
                Log.Write(LogLevel.ERROR, "Error Converting XML To Cancel Sale DataSet", e);
				// Build failures are reported as COULD_NOT_RETRIEVE_DOM rather than
				// APPLICATION_ERROR.
				throw new MercuryException(MercuryErrorCode.COULD_NOT_RETRIEVE_DOM, e);				
			}
			
			Log.Write(LogLevel.DEBUG, "End ConvertCancelSaleToXML(bool canceled)");

			return outputXML;
        }


        /// <summary>
        /// Reverse the fulfillment authorization cards for the given sale
        /// </summary>
        /// <param name="saleID">The Sale ID to reverse the authorization credit cards for</param>
        /// <returns>True if the authorization credit cards were reversed successfully</returns>
        public bool ReverseCreditCardsForSale(int saleID)
        {
            // Both catch blocks below only log and nothing is rethrown, so false covers a null
            // service, a false reply and any exception alike; callers cannot tell these apart.
            bool result = false;

            Log.Write(LogLevel.DEBUG, String.Format("Begin ReverseCreditCardsForSale for sale id: {0}", saleID.ToString()));

            try
            {
                OrderEntryService orderService = this.GetOrderEntryService();

                if (orderService != null)
                {
                    result = orderService.ReverseCreditCardsForSale(saleID);
                }
            }
            catch (MercuryException me)
            {
                Log.Write(LogLevel.ERROR, String.Format("Error Reversing Credit Cards for Sale: {0}", saleID.ToString()), me);
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.ERROR, String.Format("Error Reversing Credit Cards for Sale: {0}", saleID.ToString()), ex);
            }

            Log.Write(LogLevel.DEBUG, "End ReverseCreditCardsForSale");
            return result;
        }

        /// <summary>
        /// Save the Gift Card Validation/Activation responses.    
        /// </summary>
        public bool SaveGiftCardResponse(string inputXML)
        {
            string parameters = String.Format("inputXML: {0}", inputXML);
            Log.Write(LogLevel.DEBUG, "Begin SaveGiftCardResponse(string inputXML)");

            string outputXML = string.Empty;

            bool saveSaleStatus = false;
            try
            {
                // Schema validation and parsing both happen inside the conversion, before any
                // service call, so input that fails either never reaches the dataset overload.
                GiftCardResponseDataset gcResponses = ConvertXMLToGiftCardResponseDataset(inputXML);
                saveSaleStatus = this.SaveGiftCardResponse(gcResponses);
            }
            catch (MercuryException me)
            {
                Log.Write(LogLevel.ERROR, "Error Saving Gift Card Response", me);						
                throw new MercuryException(me.ErrorID, me);
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.ERROR, "Error Saving Gift Card Response", ex);						
                throw new MercuryException(MercuryErrorCode.APPLICATION_ERROR, ex);
            }
					
            Log.Write(LogLevel.DEBUG, "End SaveGiftCardResponse(string inputXML)");			
            return saveSaleStatus;
        }

        /// <summary>
        /// Saves gift card responses
        /// </summary>
        /// <param name="gcResponses">Response message</param>
        /// <returns>True if response was saved</returns>
        public bool SaveGiftCardResponse(GiftCardResponseDataset gcResponses)
        {
            Log.Write(LogLevel.DEBUG, "Begin SaveGiftCardResponse(parameterized)");
            bool saveSaleStatus = false;

            try
            {
                OrderEntryService orderService = this.GetOrderEntryService();

                if (orderService != null)
                {
                    // The dataset is sent as built; one with no rows, from input with no response
                    // elements, is still forwarded.
                    saveSaleStatus = orderService.SaveGiftCardResponse(gcResponses);
                }

            }
            catch (MercuryException me)
            {
                Log.Write(LogLevel.ERROR, "Error Saving Gift Card Response", me);						
                throw new MercuryException(me.ErrorID, me);
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.ERROR, "Error Saving Gift Card Response", ex);						
                throw new MercuryException(MercuryErrorCode.APPLICATION_ERROR, ex);
            }

            Log.Write(LogLevel.DEBUG, "End SaveGiftCardResponse(parameterized)");			
            return saveSaleStatus;
        }

        /// <summary>
        /// Convert given message to a Gift Card Response dataset
        /// </summary>
        /// <param name="inputXML">Message xml</param>
        /// <returns>Gift Card Response dataset</returns>
        private GiftCardResponseDataset ConvertXMLToGiftCardResponseDataset(string inputXML)
        {
            // Validate the XML using XMLSchema.
            Validation.ValidateXML(XMLSCHEMA_NAMESPACE_GIFT_CARD_RESPONSES_XML, inputXML);

            // This method has no catch of its own: schema, parse and conversion errors propagate
            // to SaveGiftCardResponse(string), which wraps them.
            GiftCardResponseDataset gcRespsSet =
                new GiftCardResponseDataset();
            
            GiftCardResponseDataset.GiftCardResponsesRow giftCardRespsRow;

            // Initiate the doc. 
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(inputXML);

            // Now convert it to a gift card response dataset.
            XmlAttributeCollection gcAttr;
            // GetElementsByTagName matches response elements at any depth, in document order; each
            // becomes one row, and with none the dataset comes back empty.
            XmlNodeList xnl = doc.GetElementsByTagName("response");

            foreach (XmlNode node in xnl)
            {                    
                giftCardRespsRow = gcRespsSet.GiftCardResponses.NewGiftCardResponsesRow();

                gcAttr = node.Attributes;
                // SALE_ID is read as Int64 while SAVED_ITEM_NUM is read as Int16 and stored in
                // ITEM_NUM. SAVED_ITEM_NUM="3" gives ITEM_NUM 3, but a value above 32767 throws
                // OverflowException.
                giftCardRespsRow.SALE_ID = Convert.ToInt64(gcAttr["SALE_ID"].Value);
                giftCardRespsRow.ITEM_NUM = Convert.ToInt16(gcAttr["SAVED_ITEM_NUM"].Value);
                // GIFT_CARD_NUMBER and STATUS are kept as text; any of the four attributes missing
                // throws when .Value is read.
                giftCardRespsRow.GIFT_CARD_NUMBER = gcAttr["GIFT_CARD_NUMBER"].Value;
                giftCardRespsRow.STATUS = Convert.ToString(gcAttr["STATUS"].Value);

                // The row joins the table only after all four columns are set, so a failing
                // attribute leaves no partial row behind.
                gcRespsSet.GiftCardResponses.AddGiftCardResponsesRow(giftCardRespsRow);
            }
            
            return gcRespsSet;
        }

        /// <summary>
        /// Remove all gift card designer IDs associated with an order
        /// </summary>
        /// <param name="saleID">The Sale ID of the order</param>
        /// <returns>True if the designer IDs are successfully removed</returns>
        public bool RemoveGiftCardDesignerIDs(int saleID)
        {
            Log.Write(LogLevel.DEBUG, "Begin RemoveGiftCardDesignerIDs");
            bool removeGiftCardIDStatus = false;

            try
            {
                OrderEntryService orderService = this.GetOrderEntryService();

                if (orderService != null)
                {
                    // Returns false without calling when no service is available; otherwise the
                    // service reply is passed back unchanged.
                    removeGiftCardIDStatus = orderService.RemoveGiftCardDesignerIDs(saleID);
                }

            }
            catch (MercuryException me)
            {
                Log.Write(LogLevel.ERROR, "Error Removing Gift Card Designer IDs", me);
                throw new MercuryException(me.ErrorID, me);
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.ERROR, "Error Removing Gift Card Designer IDs", ex);
                throw new MercuryException(MercuryErrorCode.APPLICATION_ERROR, ex);
            }

            Log.Write(LogLevel.DEBUG, "End RemoveGiftCardDesignerIDs");
            return removeGiftCardIDStatus;
        }

		/// <summary>
		/// Saves the given XML as a failed payment debit card.
		/// The XML is a single row representing a debit card.
		/// </summary>
		public string SaveDebitCard(string inputXML)
		{
			// Holds the raw XML until the two values are parsed, then only saleID and
			// approvalCode, so later failures log those instead of the input.
			string parameters = String.Format("inputXML: {0}", inputXML);
			Log.Write(LogLevel.DEBUG, "Begin SaveDebitCard(string inputXML)");
			string returnXML = string.Empty;
			bool saveStatus = false;

			try 
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(inputXML);
				XmlAttributeCollection attributes = doc.DocumentElement.Attributes;
				
				// These attribute names are camelCase, unlike the upper-case names parsed
				// elsewhere in this file; lookups are case-sensitive, so SALE_ID would not match
				// and would throw.
				int	saleID			= Convert.ToInt32(attributes["saleID"].Value);
				string approvalCode = Convert.ToString(attributes["approvalCode"].Value);
						
				parameters = String.Format("saleID: {0}, approvalCode: {1}", saleID, approvalCode);

				Log.Write(LogLevel.DEBUG, String.Format("Saving Debit Card for {0}", parameters));	
				saveStatus = this.SaveDebitCard(saleID, approvalCode);
				
				// A false save does not throw: it returns a Mercury error document with
				// APPLICATION_ERROR, so callers must inspect the XML to tell success from failure.
				if (saveStatus == true)
				{
					returnXML = ConvertDebitCardResponseToXML(saveStatus);
				}
				else
				{
					returnXML = MercuryErrorXML.FormatMercuryXMLError("Error Saving Debit Card with " + parameters, (int)MercuryErrorCode.APPLICATION_ERROR);
				}
            }
			catch (MercuryException me) {
				Log.Write(LogLevel.ERROR, "Error Saving Debit Card for " + parameters, me);				
				throw new MercuryException(me.ErrorID, me);
			} catch (Exception ex) {
				Log.Write(LogLevel.ERROR, "Error Saving Debit Card for " + parameters, ex);				
				throw new MercuryException(MercuryErrorCode.APPLICATION_ERROR, ex);
			}
					
			Log.Write(LogLevel.DEBUG, "End SaveDebitCard(string inputXML)");			

			return returnXML;
		}

		/// <summary>
		/// Saves the a debit card payment row in the sale payments table.
		/// </summary>
		public bool SaveDebitCard(int saleID, string approvalCode)
		{
			bool saveStatus = false;				
			string parameters = String.Format("saleID: {0}, approvalCode: {1}", saleID, approvalCode);
			Log.Write(LogLevel.DEBUG, String.Format("Saving Debit Card for {0}", parameters));	

			try
			{
				OrderEntryService orderService = this.GetOrderEntryService();

				if (orderService != null)
				{
					// A null service skips the call and yields false, which the XML overload turns
					// into its error document.
					saveStatus = orderService.SaveDebitCard(saleID, approvalCode);
				}
			}
			catch (MercuryException me) {
				Log.Write(LogLevel.ERROR, String.Format("Error Saving Debit Card for {0}", parameters), me);				
				throw new MercuryException(me.ErrorID, me);
			} catch (Exception ex) {
				Log.Write(LogLevel.ERROR, String.Format("Error Saving Debit Card for {0}", parameters), ex);				
				throw new MercuryException(MercuryErrorCode.APPLICATION_ERROR, ex);
			}
					
			Log.Write(LogLevel.DEBUG, "End SaveDebitCard(int saleID, string approvalCode)");			
			return saveStatus;
		}

		/// <summary>
		/// Builds the Save Debit Card response xml from the given success flag.
		/// </summary>
		private string ConvertDebitCardResponseToXML(bool Success)
		{
			Log.Write(LogLevel.DEBUG, "Begin ConvertDebitCardResponseToXML(bool Success)");
			string outputXML = string.Empty;
			
			try 
			{
				XmlDocument doc = new XmlDocument();
				// The result is a debit_card_resp root, carrying the response schema namespace as
				// xmlns, with one debit_card_resp_fields child holding the Success attribute.
				XmlElement root = doc.CreateElement("debit_card_resp");
				XmlAttribute xmlns = doc.CreateAttribute("xmlns");
				xmlns.Value = XMLSCHEMA_NAMESPACE_MSG_DEBIT_CARD_XML_RESP;

				root.Attributes.Append(xmlns);
				XmlElement debit_card_resp_fields = doc.CreateElement("debit_card_resp_fields");
				
				XmlAttribute Attribute = doc.CreateAttribute("Success");
				// bool.ToString gives "True" or "False" with a capital letter; SaveDebitCard calls
				// this only after a true save, so from there the value is "True".
				Attribute.Value = Success.ToString();
				debit_card_resp_fields.Attributes.Append(Attribute);

				root.AppendChild(debit_card_resp_fields);
				doc.AppendChild(root);

				outputXML = doc.OuterXml;
				doc = null;
			}
			catch(Exception e) 
			{
				// Build failures are reported as COULD_NOT_RETRIEVE_DOM.
				Log.Write(LogLevel.DEBUG, "Error building Save Debit Card return xml", e);
				throw new MercuryException(MercuryErrorCode.COULD_NOT_RETRIEVE_DOM, e);				
			}
			Log.Write(LogLevel.DEBUG, "End ConvertDebitCardResponseToXML(bool Success)");
			return outputXML;
		}

		/// <summary>
		/// Deletes multiple tickets with a collection of ID's.
		/// </summary>
		public bool DeleteTickets(string inputXML)
		{
			string parameters = String.Format("inputXML: {0}", inputXML);
			Log.Write(LogLevel.DEBUG, "Begin DeleteTickets(string inputXML)");
			bool returnStatus = false;

			try 
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(inputXML);
				// ChildNodes holds every direct child of the root, and the foreach casts each to
				// XmlElement. A comment or text child throws InvalidCastException, while
				// whitespace between elements is not loaded under LoadXml's default settings.
				XmlNodeList tickets = doc.DocumentElement.ChildNodes;

				// Sized from the child count so each child fills one slot in order; an empty root
				// yields an empty array that is still passed on.
				int[] ticketIDs = new int[tickets.Count];

				int i = 0;
				foreach(XmlElement ticket in tickets)
				{
					// A missing ID attribute makes GetNamedItem return null and .Value throw. For
					// example, <tickets><t ID="7"/><t ID="9"/></tickets> gives [7, 9]; the child
					// element names are not checked.
					ticketIDs[i] = Convert.ToInt32(ticket.Attributes.GetNamedItem("ID").Value);
					parameters += string.Format("TicketID: {0}, ", ticketIDs[i]);
					++i;
				}						

				// The running list of IDs is replaced by the count before the call, so a failure
				// inside DeleteTickets(int[]) logs only how many tickets there were.
				parameters = string.Format("ticketIDs[].Length: {0}", ticketIDs.Length);

				Log.Write(LogLevel.DEBUG, "Getting End of day summary for " + parameters);	
				returnStatus = DeleteTickets(ticketIDs);
			}
			catch (MercuryException me) {
				Log.Write(LogLevel.ERROR, "Error deleting tickets for " + parameters, me);				
				throw new MercuryException(me.ErrorID, me);
			} catch (Exception ex) {
				Log.Write(LogLevel.ERROR, "Error deleting tickets for " + parameters, ex);				
				throw new MercuryException(MercuryErrorCode.APPLICATION_ERROR, ex);
			}
					
			Log.Write(LogLevel.DEBUG, "End DeleteTickets(string inputXML)");			

			return returnStatus;
		}


		/// <summary>
		/// Deletes multiple tickets with a collection of ID's.
		/// </summary>
		public bool DeleteTickets(
			int[] ticketIDs)
		{
			// Length is read before the try, so a null array throws NullReferenceException
			// straight to the caller with no MercuryException wrapping.
			string parameters = String.Format("ticketIDs[].Length: {0}", ticketIDs.Length);
			Log.Write(LogLevel.DEBUG, String.Format("Deleting Tickets for {0}", parameters));	
			bool returnStatus = false;

			try
			{
				// Goes through the _orderEntryService field rather than GetOrderEntryService, with
				// no null check; a null field surfaces as APPLICATION_ERROR.
				returnStatus = _orderEntryService.DeleteTickets(ticketIDs);
			}
			catch (MercuryException me) {
				Log.Write(LogLevel.ERROR, String.Format("Error deleting tickets for {0}", parameters), me);				
				throw new MercuryException(me.ErrorID, me);
			} catch (Exception ex) {
				Log.Write(LogLevel.ERROR, String.Format("Error deleting tickets for {0}", parameters), ex);				
				throw new MercuryException(MercuryErrorCode.APPLICATION_ERROR, ex);
			}
					
			Log.Write(LogLevel.DEBUG, "End DeleteTickets(int[] ticketIDs)");			
			return returnStatus;
		}

		/// <summary>
		/// Refunds a Sale
		/// </summary>
		public bool RefundSale(string inputXML)
		{

			string parameters = String.Format("inputXML: {0}", inputXML);
			Log.Write(LogLevel.DEBUG, "Begin RefundSale(string inputXML)");
			bool returnStatus = false;

			try 
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(inputXML);  
				XmlAttributeCollection attributes = doc.DocumentElement.Attributes;
				// Finds ticket elements at any depth below the root, not only direct children.
				XmlNodeList tickets = doc.DocumentElement.GetElementsByTagName("ticket");

				// Both sale IDs come from root attributes and are required; a missing one throws
				// when .Value is read.
				int originalSaleID = Convert.ToInt32(attributes["ORIGINAL_SALE_ID"].Value);
				int refundSaleID = Convert.ToInt32(attributes["REFUND_SALE_ID"].Value);

				int[] ticketIDs = new int[tickets.Count];
				int[] ticketPositions = new int[tickets.Count];
				
				int i = 0;
                parameters = string.Format("OriginalSaleID: {0}, RefundSaleID: {1}, ", originalSaleID, refundSaleID);
				foreach(XmlElement ticket in tickets)
				{
					// GetAttribute returns an empty string for a missing attribute, and
					// Convert.ToInt32 of that throws FormatException. The arrays stay
					// index-aligned: <ticket ID="5" POSITION="2"/> as the first ticket puts 5 in
					// ticketIDs[0] and 2 in ticketPositions[0].
					ticketIDs[i] = Convert.ToInt32(ticket.GetAttribute("ID"));
					ticketPositions[i] = Convert.ToInt32(ticket.GetAttribute("POSITION"));                                        
                
                    parameters += string.Format("[TicketID: {0}, Position: {1}], ", ticketIDs[i], ticketPositions[i]);
                    ++i;
				}							

				Log.Write(LogLevel.DEBUG, "Getting End of day summary for " + parameters);	
				// The typed overload's range checks throw plain Exception, which the general catch
				// here turns into APPLICATION_ERROR.
				returnStatus = RefundSale(originalSaleID, refundSaleID, ticketIDs, ticketPositions);
			}
			catch (MercuryException me) {
				Log.Write(LogLevel.ERROR, "Error refunding tickets for " + parameters, me);				
				throw new MercuryException(me.ErrorID, me);
			} catch (Exception ex) {
				Log.Write(LogLevel.ERROR, "Error refunding tickets for " + parameters, ex);				
				throw new MercuryException(MercuryErrorCode.APPLICATION_ERROR, ex);
			}
					
			Log.Write(LogLevel.DEBUG, "End RefundSale(string inputXML)");			

			return returnStatus;
		}

		/// <summary>
		/// Refunds a sale
		/// </summary>
		public bool RefundSale(
			int originalSaleID, 
			int refundSaleID, 
			int[] ticketIDs,
			int[] ticketPositions)
		{
			// Reading both Length values outside the try means a null array throws
			// NullReferenceException directly to the caller.
			string parameters = String.Format("originalSaleID: {0}, refundSaleID: {1}, ticketIDs[].Length: {2}, ticketPositions[].Length: {3}"
				,  originalSaleID, refundSaleID, ticketIDs.Length,  ticketPositions.Length);
			Log.Write(LogLevel.DEBUG, String.Format("Refunding Sale for {0}", parameters));	

			bool returnStatus = false;

			// These checks run before the try, so a direct caller gets a plain Exception rather
			// than a MercuryException. Zero and negative values are rejected, while empty arrays
			// pass.
			if (originalSaleID <= 0) {
				throw new Exception("Invalid Original Sale ID. (Less than 1)");
			}
			
			if (refundSaleID <= 0) {
				throw new Exception("Invalid Refund Sale ID. (Less than 1)");
			}

			foreach (int ticketID in ticketIDs) {
				if (ticketID <= 0) {
					throw new Exception("Invalid Ticket ID. (Less than 1)");
				}
			}

			// Checked after every ticket ID, so an invalid ID is reported first even when a
			// position is also invalid. Positions [1, 0] pass the first value and throw on the
			// second.
			foreach (int ticketPosition in ticketPositions) {
				if (ticketPosition <= 0) {
					throw new Exception("Invalid Ticket Position. (Less than 1)");
				}
			}
			
			try
			{
				// Uses the _orderEntryService field directly, like DeleteTickets(int[]).
				returnStatus = _orderEntryService.RefundSale(originalSaleID, refundSaleID, ticketIDs, ticketPositions);
			}
			catch (MercuryException me) {
				Log.Write(LogLevel.ERROR, String.Format("Error Refunding Sale for {0}", parameters), me);				
				throw new MercuryException(me.ErrorID, me);
			} catch (Exception ex) {
				Log.Write(LogLevel.ERROR, String.Format("Error Refunding Sale for {0}", parameters), ex);				
				throw new MercuryException(MercuryErrorCode.APPLICATION_ERROR, ex);
			}
					
			Log.Write(LogLevel.DEBUG, "End RefundSale(int originalSaleID, int refundSaleID, int[] ticketIDs, int[] ticketPositions)");			
			return returnStatus;
		}



		/// <summary>
		/// Saves the POS Terminal details.
		/// </summary>
		public string SavePOSTerminal(string inputXML)
		{
			string parameters = String.Format("inputXML: {0}", inputXML);
			Log.Write(LogLevel.DEBUG, "Begin SavePOSTerminal(string inputXML)");
			string returnXML = string.Empty;
			POSTerminalDataSet dataSet = null;

			string hostName = string.Empty;
			string nicAddress = string.Empty;
			// Nullable so that input without POS_TERMINAL_ID can be forwarded as null rather than
			// as 0.
			int? posTerminalID = null;

			try 
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(inputXML);
				XmlAttributeCollection attributes = doc.DocumentElement.Attributes;
				
				// HOST_NAME and NIC_ADDRESS are required and throw if missing; only
				// POS_TERMINAL_ID is tested for presence first.
				hostName = attributes["HOST_NAME"].Value;
				nicAddress = attributes["NIC_ADDRESS"].Value;
				if(attributes["POS_TERMINAL_ID"] != null)
					posTerminalID = Convert.ToInt32(attributes["POS_TERMINAL_ID"].Value);
										
				
				// A null terminal ID formats as empty text, giving "POS_TERMINAL_ID: " with
				// nothing after it.
				parameters = string.Format("HOST_NAME: {0}, NIC_ADDRESS: {1}, POS_TERMINAL_ID: {2}", hostName, nicAddress, posTerminalID );

				Log.Write(LogLevel.DEBUG, String.Format("Saving Terminal for {0}", parameters));	
				dataSet = SavePOSTerminal(posTerminalID, hostName, nicAddress);
				
				// There are three outcomes: a null dataset gives an APPLICATION_ERROR document, an
				// empty POSTerminal table gives DB_NOT_FOUND, and at least one row is converted to
				// the terminal XML.
				if (dataSet != null)
				{
					if(dataSet.POSTerminal.Rows.Count > 0)
					{
						returnXML = ConvertAddPOSTerminalDatasetToXML(dataSet);	
					}
					else
					{
						returnXML = MercuryErrorXML.FormatMercuryXMLError("No Records Found", MercuryErrorXML.DB_NOT_FOUND);	
					}

				}
				else
				{
					returnXML = MercuryErrorXML.FormatMercuryXMLError("POSTerminal dataset is null.", (int)MercuryErrorCode.APPLICATION_ERROR);
				}
			}
			catch (MercuryException me) {
				Log.Write(LogLevel.DEBUG, "Error Saving Terminal for " + parameters, me);				
				throw new MercuryException(me.ErrorID, me);
			} catch (Exception ex) {
				Log.Write(LogLevel.DEBUG, "Error Saving Terminal for " + parameters, ex);				
				throw new MercuryException(MercuryErrorCode.APPLICATION_ERROR, ex);
			}
					
			Log.Write(LogLevel.DEBUG, "Begin SavePOSTerminal(string inputXML)");			

			return returnXML;
		}
		#endregion
	}
}
