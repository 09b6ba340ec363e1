using System;
using System.Xml;
using CALBETEC.Mercury.Components.OrderEntryClient.OrderEntryWebSvc;
using CALBETEC.Mercury.Common;

namespace CALBETEC.Mercury.Components.OrderEntryClient
{
  public partial class OrderEntryClient : MercuryComponentBase
  {
    #region Constants
    //Constants for Add Sale To xsd's
    private const int SALE_TYPE_POS_MANUAL_ENTRY = 6;
		internal const string XMLSCHEMA_NAMESPACE_MSG_POS_GET_PRIOR_OPENING_BALANCE_AMT_XML_RESP = "x-schema:msg_pos_get_prior_opening_balance_amt_xml_resp_schema";
    internal const string XMLSCHEMA_NAMESPACE_MSG_POS_GET_TERMINAL_LIST_XML_RESP = "x-schema:msg_pos_get_terminal_list_xml_resp_schema";
    internal const string XMLSCHEMA_NAMESPACE_MSG_AUTHORIZE_USER_XML_RESP = "x-schema:msg_authorize_user_xml_resp_schema";
    internal const string XMLSCHEMA_NAMESPACE_MSG_POS_GET_SESSION_HISTORY_XML_RESP = "x-schema:msg_pos_get_session_history_xml_resp_schema";
    internal const string XMLSCHEMA_NAMESPACE_MSG_POS_GET_SESSION_DETAIL_XML_RESP = "x-schema:msg_pos_get_session_detail_xml_resp_schema";
    internal const string XMLSCHEMA_NAMESPACE_MSG_BILL_GET_POS_MANUAL_ENTRY_XML_RESP = "x-schema:msg_bill_get_pos_manual_entry_xml_resp_schema";
    internal const string XMLSCHEMA_NAMESPACE_MSG_POS_GET_TERMINAL_XML_RESP = "x-schema:msg_pos_get_terminal_xml_resp_schema";
    internal const string XMLSCHEMA_NAMESPACE_RECEIPT_RECEIVE_PAYMENT_SCHEMA = "x-schema:receipt_receive_payment_schema";
    internal const string XMLSCHEMA_NAMESPACE_RECEIPT_NO_SALE_SCHEMA = "x-schema:receipt_no_sale_schema";
    internal const string XMLSCHEMA_NAMESPACE_RECEIPT_OPENING_BALANCE_SCHEMA = "x-schema:receipt_opening_balance_schema";
    internal const string XMLSCHEMA_NAMESPACE_RECEIPT_PAID_OUT_SCHEMA = "x-schema:receipt_paid_out_schema";
    internal const string XMLSCHEMA_NAMESPACE_SALE_RECEIPT_FROM_SERVER_SCHEMA = "x-schema:sale_receipt_from_server_schema";
    internal const string XMLSCHEMA_NAMESPACE_RECEIPT_END_OF_DAY_SCHEMA = "x-schema:receipt_end_of_day_schema";
    internal const string XMLSCHEMA_NAMESPACE_MSG_GET_SALE_XML_RESP = "x-schema:msg_get_sale_xml_resp_schema";
    internal const string XMLSCHEMA_NAMESPACE_MSG_GET_FILED_SALE_XML_RESP = "x-schema:msg_get_filed_sale_xml_resp_schema";
    internal const string XMLSCHEMA_RECEIPT_SALE_SCHEMA = "x-schema:receipt_sale_schema";
    internal const string XMLSCHEMA_NAMESPACE_MSG_GET_STANDING_ORDER_XML_RESP = "x-schema:msg_get_standing_order_xml_resp_schema";
    internal const string XMLSCHEMA_NAMESPACE_MSG_ADD_SALE_XML_RESP = "x-schema:msg_add_sale_xml_resp_schema";
    internal const string XMLSCHEMA_NAMESPACE_MSG_ADD_SALE_XML = "msg_add_sale_xml_schema";
    internal const string XMLSCHEMA_NAMESPACE_MSG_POS_ADD_TERMINAL_XML_RESP = "x-schema:msg_pos_add_terminal_xml_resp_schema";
    internal const string XMLSCHEMA_NAMESPACE_MSG_DEBIT_CARD_XML_RESP = "msg_debit_card_xml_resp_schema";
    internal const string XMLSCHEMA_NAMESPACE_GIFT_CARD_RESPONSES_XML = "msg_gift_card_responses_xml_schema";
    internal const string XMLSCHEMA_NAMESPACE_MSG_POS_ADD_TRANSACTION_XML_RESP = "x-schema:msg_pos_add_transaction_xml_resp_schema";
    internal const string XMLSCHEMA_NAMESPACE_MSG_GET_RECIPIENT_XML_RESP = "msg_get_recipient_xml_resp_schema";
    internal const string XMLSCHEMA_NAMESPACE_MSG_GET_GIFT_CARD_INFO_XML = "msg_get_unprocessed_gift_card_info_xml_resp_schema";
    internal const string ITEM_TYPE_PRODUCT = "P";
    internal const string ITEM_TYPE_TAX = "T";
    internal const string REF_TYPE_SALE_TABLE = "X";
    internal const char REF_TYPE_TICKET_TABLE = 'A';
    internal const string COMMENT_TYPE_MULTIPLE_RECIP = "MRECP";
    internal const int PAYMENT_TYPE_CREDIT = 2;
    internal const int PAYMENT_TYPE_DEBIT = 5;

    #endregion

    #region Private Variables

    private string _lastErrorMsg;
    private OrderEntryService _orderEntryService;

    #endregion

    #region Public

    /// <summary>
    /// Get a new ID for the passed in table.
    /// </summary>
    /// <returns>the new ID</returns>
    public int GetNewID(string tableName)
    {
      // This is built before the try so both catch blocks can log which table was asked for.
      string parms = String.Format("tableName: {0}",
                                    tableName);
      Log.Write(LogLevel.DEBUG_PLUS, "Begin GetNewID( string tableName )");
      int id = -1;

      //Call the remote web service
      //Wrap in a try to log errors
      try
      {
        OrderEntryService ss = GetOrderEntryService();

        // With no service or an empty table name, no call is made and -1 is returned. A null name
        // is not equal to String.Empty, so it is still passed to the service.
        if (ss != null && tableName != String.Empty)
            id = ss.GetNewID( tableName );
      }
      catch (MercuryException ex)
      {
        Log.Write(LogLevel.ERROR, String.Format("Error Getting New ID for {0}", parms), ex);
        // Rewrapping keeps the original Mercury error ID. Any other exception is mapped to the
        // generic code 9999 below.
        throw new MercuryException((MercuryErrorCode)ex.ErrorID, ex);
      }
      catch (Exception ex)
      {
        Log.Write(LogLevel.ERROR, String.Format("Error Getting New ID for {0}", parms), ex);
        throw new MercuryException((MercuryErrorCode)9999, ex);
      }
      Log.Write(LogLevel.DEBUG_PLUS, "End GetNewID( string tableName )");
      return id;
    }

    /// <summary>
    /// Save the sale
    /// </summary>
    public string SaveSale(string addSaleXML)
    {
      // Only the length is logged, never the sale content. A null input logs as length 0.
      string parms = String.Format("addSaleXML length: {0}",
                            addSaleXML == null ? 0 : addSaleXML.Length);

      Log.Write(LogLevel.DEBUG_PLUS, "Begin SaveSale(string addSaleXML)");
      string xmlResponse = String.Empty;
      SaveSaleResp response = new SaveSaleResp();

      //Call the remote web service
      //Wrap in a try to log errors
      try
      {
        SaleDataSet saleDataSet = null;
        TicketDataSet ticketDataSet = null;
        ItemDataSet itemsDataSet = null;
        PaymentDataSet paymentsDataSet = null;
        RecipientDataSet recipientDataSet = null;
        WireTicketDataSet wireOutInfoDataSet = null;
        AnswerDataSet answersDataSet = null;
        PhonedInOrderDataSet phonedInOrderDataSet = null;
        CommentsDataSet commentsDataSet = null;

        // Convert xml to the datasets.
        bool successful = ConvertXMLToSaleDataSets( addSaleXML, ref saleDataSet, ref ticketDataSet, ref itemsDataSet, ref paymentsDataSet,
                                          ref recipientDataSet, ref wireOutInfoDataSet, ref answersDataSet, ref commentsDataSet, ref phonedInOrderDataSet );

        // A failed conversion also comes back as error XML, not as an exception.
        if (successful)
        {
          response = SaveSale(saleDataSet, ticketDataSet, itemsDataSet, paymentsDataSet, recipientDataSet, wireOutInfoDataSet,
                              answersDataSet, commentsDataSet, phonedInOrderDataSet);
          // Only a positive sale ID yields the sale XML. Zero or a negative ID is returned as
          // error XML rather than thrown, so callers must check the reply's content.
          if (response.ID > 0)
            xmlResponse = ConvertSaveSaleResponseToXML(response);
          else
            xmlResponse = MercuryErrorXML.FormatMercuryXMLError("Save sale was not successful, ID less than zero.", 9999);
        }
        else
          xmlResponse = MercuryErrorXML.FormatMercuryXMLError("Unable to convert xml to the required datasets, one of the datasets is null.", 9999);
      }
      catch (MercuryException ex)
      {
        Log.Write(LogLevel.ERROR, String.Format("Error Saving Sale for {0}", parms), ex);
        throw new MercuryException((MercuryErrorCode)ex.ErrorID, ex);
      }
      catch (Exception ex)
      {
        Log.Write(LogLevel.ERROR, String.Format("Error Saving Sale for {0}", parms), ex);
        throw new MercuryException((MercuryErrorCode)9999, ex);
      }
      Log.Write(LogLevel.DEBUG_PLUS, "End SaveSale(string addSaleXML)");
      return xmlResponse;
    }

    /// <summary>
    /// Save the sale from the datasets
    /// </summary>
    public SaveSaleResp SaveSale(SaleDataSet sale, TicketDataSet tickets, ItemDataSet items, PaymentDataSet payments,
                                 RecipientDataSet recipient, WireTicketDataSet wireOutInfo,
                                 AnswerDataSet answers, CommentsDataSet cardRecipients, PhonedInOrderDataSet phonedInOrder)
    {
      Log.Write(LogLevel.DEBUG_PLUS, "Saving Sale");
      SaveSaleResp response = new SaveSaleResp();

      //Call the remote web service
      //Wrap in a try to log errors
      try
      {
        OrderEntryService ss = GetOrderEntryService();

        // When no service is available, the default response is returned unchanged and the
        // caller's ID check decides the outcome.
        if (ss != null)
          response = ss.SaveSale(sale, tickets, items, payments, recipient, wireOutInfo, answers, cardRecipients, phonedInOrder);
      }
      catch (MercuryException ex)
      {
        Log.Write(LogLevel.ERROR, "Error Saving Sale", ex);
        throw new MercuryException((MercuryErrorCode)ex.ErrorID, ex);
      }
      catch (Exception ex)
      {
        Log.Write(LogLevel.ERROR, "Error Saving Sale for", ex);
        throw new MercuryException((MercuryErrorCode)9999, ex);
      }
      Log.Write(LogLevel.DEBUG_PLUS, "End SaveSale(string addSaleXML, ...");

      return response;
    }

    /// <summary>
    /// Completes an already saved sale and returns the same XML shape as SaveSale, or error XML
    /// when the returned ID is not positive.
    /// </summary>
    public string CompleteSaleExternally(int saleID)
    {
      string xmlResponse = String.Empty;
      SaveSaleResp response = new SaveSaleResp();

      try
      {
        response = CompleteSale(saleID);
        if (response.ID > 0)
          xmlResponse = ConvertSaveSaleResponseToXML(response);
        else
          xmlResponse = MercuryErrorXML.FormatMercuryXMLError("Complete sale was not successful, ID less than zero.", 9999);
      }
      catch (MercuryException ex)
      {
        Log.Write(LogLevel.ERROR, String.Format("Error in CompleteSaleExternally for id: {0}", saleID.ToString()), ex);
        throw new MercuryException((MercuryErrorCode)ex.ErrorID, ex);
      }
      catch (Exception ex)
      {
        Log.Write(LogLevel.ERROR, String.Format("Error in CompleteSaleExternally for id: {0}", saleID.ToString()), ex);
        throw new MercuryException((MercuryErrorCode)9999, ex);
      }

      Log.Write(LogLevel.DEBUG_PLUS, "End CompleteSaleExternally");
      return xmlResponse;
    }

    /// <summary>
    /// Asks the service to complete the sale and returns its raw response without converting it.
    /// </summary>
    public SaveSaleResp CompleteSale(int saleID)
    {
      Log.Write(LogLevel.DEBUG_PLUS, String.Format("Completing Sale Externally for id: {0}", saleID.ToString())); 
      SaveSaleResp response = new SaveSaleResp();

      //Call the remote web service
      //Wrap in a try to log errors
      try
      {
        OrderEntryService ss = GetOrderEntryService();

        // The service reference is not checked here. A null service raises an exception that the
        // general catch reports as code 9999.
        response = ss.CompleteSale(saleID);
      }
      catch (MercuryException ex)
      {
        Log.Write(LogLevel.ERROR, String.Format("Error Completing Sale Externally for id: {0}", saleID.ToString()), ex);
        throw new MercuryException((MercuryErrorCode)ex.ErrorID, ex);
      }
      catch (Exception ex)
      {
        Log.Write(LogLevel.ERROR, String.Format("Error Completing Sale Externally for id: {0}", saleID.ToString()), ex);
        throw new MercuryException((MercuryErrorCode)9999, ex);
      }
      Log.Write(LogLevel.DEBUG_PLUS, "End SaveSale(string addSaleXML, ...");

      return response;
    }

    #endregion
    
    #region Private


    /// <summary>
    /// Convert the response from the save sale to xml response
    /// </summary>
    private string ConvertSaveSaleResponseToXML(SaveSaleResp response)
    {
      string responseXML = String.Empty;
      Log.Write(LogLevel.DEBUG_PLUS, "Begin ConvertSaveSaleResponseToXML( SaveSaleResponse response )");

      try
      {
        XmlDocument ns = new XmlDocument();

        XmlElement ne = ns.CreateElement("sale");
        // The namespace is added as a plain attribute holding the x-schema value. The serialized
        // root therefore reads <sale xmlns="x-schema:msg_add_sale_xml_resp_schema" ID="...">.
        XmlAttribute att = ns.CreateAttribute("xmlns");
        att.Value = XMLSCHEMA_NAMESPACE_MSG_ADD_SALE_XML_RESP;
        ne.Attributes.Append(att);

        att = ns.CreateAttribute("ID");
        att.Value = response.ID.ToString();
        ne.Attributes.Append(att);

        // The attribute is omitted when the transaction ID is zero or negative. For example, 0
        // produces no POS_TRANSACTION_ID at all.
        if (response.POSTransactionID > 0)
        {
          att = ns.CreateAttribute("POS_TRANSACTION_ID");
          att.Value = response.POSTransactionID.ToString();
          ne.Attributes.Append(att);
        }

        // RESPONSE is written only for positive values, so a zero response code never reaches the
        // till.
        if (response.Response > 0)
        {
          att = ns.CreateAttribute("RESPONSE");
          att.Value = response.Response.ToString();
          ne.Attributes.Append(att);
        }

        // The attribute is written only when the flag is true, so its value is always "1". The
        // till reads a missing attribute as "not required".
        if (response.isCreditCardProcessingRequired)
        {
          att = ns.CreateAttribute("IS_CREDIT_CARD_PROCESSING_REQUIRED");
          att.Value = response.isCreditCardProcessingRequired ? "1" : "0";
          ne.Attributes.Append(att);
        }

        // The same rule applies here: the attribute is present only as "1", and absence means
        // debit processing is not required.
        if (response.isDebitCardProcessingRequired)
        {
          att = ns.CreateAttribute("IS_DEBIT_CARD_PROCESSING_REQUIRED");
          att.Value = response.isDebitCardProcessingRequired ? "1" : "0";
          ne.Attributes.Append(att);
        }

        ns.AppendChild(ne);

        //Add the ticket ids back to the response xml
        if (response.ticketIDsForPrintingXML != null && response.ticketIDsForPrintingXML != String.Empty)
        {
          XmlElement tickets = ns.CreateElement("tickets");
          XmlDocument ticketDoc = new XmlDocument();
          // Resolving is switched off, so a DOCTYPE or external reference in the server's ticket
          // string is not fetched or expanded while parsing.
          ticketDoc.XmlResolver = null;
          ticketDoc.LoadXml(response.ticketIDsForPrintingXML);
          // Each child of the first node becomes one ticket element. Every child must carry an ID
          // attribute; without one, the lookup throws and the catch below turns it into error code
          // 9.
          XmlNode ticketNode = ticketDoc.FirstChild;

          foreach (XmlNode item in ticketNode.ChildNodes)
          {
            XmlElement ticket = ns.CreateElement("ticket");
            XmlAttribute ticketAtt = ns.CreateAttribute("ID");
            ticketAtt.Value = item.Attributes["ID"].Value;
            ticket.Attributes.Append(ticketAtt);
            tickets.AppendChild(ticket);
          }
          //Append the child to the doc.
          ne.AppendChild(tickets);
        }

        //Add the credit card responses back to the response xml
        if (response.creditCardResponsesXML != null && response.creditCardResponsesXML != String.Empty)
        {
          XmlElement creditCardResponses = ns.CreateElement("CreditCardResponses");
          XmlDocument creditCardResponsesDoc = new XmlDocument();
          // Resolving is switched off, so a DOCTYPE or external reference in the server's card
          // response string is not fetched or expanded while parsing.
          creditCardResponsesDoc.XmlResolver = null;
          creditCardResponsesDoc.LoadXml(response.creditCardResponsesXML);
          XmlNode creditCardResponsesNode = creditCardResponsesDoc.FirstChild;

          // Each child of the first node becomes one Response element. ID, ITEM_NUM and ACTION_CD
          // are read unconditionally, so a child missing any of them ends the whole conversion
          // with error code 9.
          foreach (XmlNode item in creditCardResponsesNode.ChildNodes)
          {
            XmlElement creditCardResponse = ns.CreateElement("Response");

            XmlAttribute itemAtt = ns.CreateAttribute("ID");
            itemAtt.Value = item.Attributes["ID"].Value;
            creditCardResponse.Attributes.Append(itemAtt);

            itemAtt = ns.CreateAttribute("ITEM_NUM");
            itemAtt.Value = item.Attributes["ITEM_NUM"].Value;
            creditCardResponse.Attributes.Append(itemAtt);

            itemAtt = ns.CreateAttribute("ACTION_CD");
            itemAtt.Value = item.Attributes["ACTION_CD"].Value;
            creditCardResponse.Attributes.Append(itemAtt);

            // AVS_CD is the only optional attribute. It is copied only when the server sent it, so
            // the till must treat its absence as normal.
            if (item.Attributes["AVS_CD"] != null)
            {
              itemAtt = ns.CreateAttribute("AVS_CD");
              itemAtt.Value = item.Attributes["AVS_CD"].Value;
              creditCardResponse.Attributes.Append(itemAtt);
            }

            //Append the child to the doc.
            creditCardResponses.AppendChild(creditCardResponse);

          }
          //Append the child to the doc.
          ne.AppendChild(creditCardResponses);
        }

        // No XML declaration was added, so the string starts directly with the sale element.
        responseXML = ns.OuterXml;

        ns = null;
      }
      catch (Exception ex)
      {
        Log.Write(LogLevel.ERROR, "Error building Save Sale return xml", ex);
        // Any failure while building the reply, including a malformed server string, is reported
        // as code 9 rather than 9999.
        throw new MercuryException((MercuryErrorCode)9, ex);
      }

      Log.Write(LogLevel.DEBUG_PLUS, "End ConvertSaveSaleResponseToXML( SaveSaleResponse response )");
      return responseXML;
    }

    #endregion

  }
}
