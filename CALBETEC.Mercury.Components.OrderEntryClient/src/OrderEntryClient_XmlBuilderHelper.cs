/*
 * Turns point-of-sale receipt rows into XML strings for receive-payment, no-sale, opening-balance
 * and paid-out or paid-in receipts, and also builds item, items and gift card elements. Each
 * GetReceipt/GetReceive method creates its own XmlDocument and gives the root a default namespace
 * from a class constant. It then appends Build_Store_Info_Node and a type-specific info node, both
 * built from the same receipt row, and returns OuterXml. The builder methods take the caller's
 * XmlDocument because a node must be created by the document it is appended to. Every method logs
 * failures at DEBUG and rethrows a MercuryException.
 */
using System;
using System.Xml;

using CALBETEC.Mercury.Common;

namespace CALBETEC.Mercury.Components.OrderEntryClient
{
public partial class OrderEntryClient : MercuryComponentBase
{
  #region Build_Gift_Card_Receipt_Node
  /// <summary>
  /// Builds an unattached gift_card_receipt element for one payment row, carrying the sale id,
  /// charged amount, card number and authorization message as attributes. The caller must append
  /// the returned element to a node of the same doc.
  /// </summary>
  private XmlElement Build_Gift_Card_Receipt_Node(int saleTypeID, XmlDocument doc,
  OrderEntryWebSvc.PaymentDataSet.PaymentRow dataRow)
  {
    XmlElement xmlElement;
    try
    {

      xmlElement = doc.CreateElement("gift_card_receipt");

      XmlAttribute xmlAttribute = doc.CreateAttribute("SALE_ID");
      xmlAttribute.Value = dataRow.SALE_ID.ToString();
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("CHARGED_AMOUNT");
      // Numeric values are written with their default ToString, so the text follows the current
      // thread culture; the same holds for every amount in this file.
      xmlAttribute.Value = dataRow.AMT.ToString();
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("GIFT_CARD_NUMBER");
      // CARD_NBR is read without a null check, so a DBNull card number makes the typed row throw
      // and the failure surfaces through the catch below.
      xmlAttribute.Value = dataRow.CARD_NBR;
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("AUTHORIZATION_MESSAGE");
      // Reading REFERENCE on a null column would throw from the typed row, so a null reference is
      // written as an empty AUTHORIZATION_MESSAGE instead. The attribute is therefore present
      // whether or not a reference exists.
      if (dataRow.IsREFERENCENull())
      {
        xmlAttribute.Value = "";
      }
      else
      {
        xmlAttribute.Value = dataRow.REFERENCE;
      }
      xmlElement.Attributes.Append(xmlAttribute);

      xmlElement.Attributes.Append(xmlAttribute);
    }
    catch (Exception exc)
    {
      // Any failure, including a typed-row null read, is logged and re-raised as a
      // MercuryException with CONST_SQL_FAILURE and the original exception as its inner exception.
      Log.Write(LogLevel.DEBUG, "Error Building Gift Card Receipt Node.", exc);
      throw new MercuryException(MercuryErrorCode.CONST_SQL_FAILURE, exc);
    }

    return xmlElement;
  }


  #endregion

  #region GetReceive_Payment_Receipt_XML
  /// <summary>
  /// This will get the  Receive Payment Receipt XML string.
  /// </summary>
  /// <param name="dataRow"></param>
  /// <param name="isZOutXOut"></param>
  /// <param name="tenderedOverrideAmt"></param>
  /// <param name="changeDueOverrideAmt"></param>
  /// <returns></returns>
  private string GetReceive_Payment_Receipt_XML(OrderEntryWebSvc.POSReceiptDataSet.POSReceiptDataRow dataRow, bool isZOutXOut, decimal? tenderedOverrideAmt, decimal? changeDueOverrideAmt)
  {
    // Every failure path below rethrows, so callers get either the full XML string or an
    // exception, never this empty value.
    string result = string.Empty;

    try
    {
      XmlDocument doc;
      XmlElement xmlElement;
      XmlAttribute xmlAttribute;
      int saleID;
      OrderEntryWebSvc.PaymentDataSet dataSet;
      // Holds the positive sum of the counted payments. It starts at zero, so a sale with no
      // payment rows gives PAYMENT_AMT 0 and a BALANCE_DUE_AMT equal to NEW_BALANCE_DUE.
      decimal totalPayment = 0;

      saleID = dataRow.SALE_ID;
      // Payment rows for the sale are looked up by SALE_ID. A MercuryException raised by this
      // lookup reaches the first catch and keeps its ErrorID.
      dataSet = GetPayments(saleID);
      
      doc = new XmlDocument();
      // The root is built here, but the attributes that depend on the payment total can only be
      // appended after the loop below has run.
      xmlElement = doc.CreateElement("receive_payment_receipt");
      xmlAttribute = doc.CreateAttribute("xmlns");
      xmlAttribute.Value = XMLSCHEMA_NAMESPACE_RECEIPT_RECEIVE_PAYMENT_SCHEMA;
      xmlElement.Attributes.Append(xmlAttribute);
      xmlAttribute = doc.CreateAttribute("ACCOUNT_NUMBER");
      xmlAttribute.Value = dataRow.ACCOUNT_NUMBER;
      xmlElement.Attributes.Append(xmlAttribute);
      xmlAttribute = doc.CreateAttribute("ACCOUNT_NAME");
      xmlAttribute.Value = dataRow.ACCOUNT_NAME;
      xmlElement.Attributes.Append(xmlAttribute);
      xmlAttribute = doc.CreateAttribute("NEW_BALANCE_DUE_AMT");
      xmlAttribute.Value = dataRow.NEW_BALANCE_DUE.ToString();
      xmlElement.Attributes.Append(xmlAttribute);
      xmlAttribute = doc.CreateAttribute("TENDERED_AMT");
      // A supplied override replaces the row's stored tendered amount. For example, a
      // tenderedOverrideAmt of 40 writes 40 whatever TENDERED_AMT holds, and null falls back to
      // the row value.
      if (tenderedOverrideAmt.HasValue)
      {
        xmlAttribute.Value = tenderedOverrideAmt.ToString();
      }
      else
      {
        xmlAttribute.Value = dataRow.TENDERED_AMT.ToString();
      }

      xmlElement.Attributes.Append(xmlAttribute);
      xmlAttribute = doc.CreateAttribute("CHANGE_DUE_AMT");
      // Change due follows the same rule on its own, so either override can be given without the
      // other.
      if (changeDueOverrideAmt.HasValue)
      {
        xmlAttribute.Value = changeDueOverrideAmt.ToString();
      }
      else
      {
        xmlAttribute.Value = dataRow.CHANGE_DUE_AMT.ToString();
      }

      xmlElement.Attributes.Append(xmlAttribute);
      // Store info and the receive-payment detail node are appended before the loop. Any credit
      // card node therefore comes after them in the output order.
      xmlElement.AppendChild(Build_Store_Info_Node(doc, dataRow));
      xmlElement.AppendChild(Build_Receive_Payment_Receipt_Node(doc, dataRow, isZOutXOut));

      // Ensures at most one credit card node is added, however many credit payments the sale has.
      bool signatureReceiptFirstCC = true;
      foreach (OrderEntryWebSvc.PaymentDataSet.PaymentRow row in dataSet.Payment.Rows)
      {
        // A payment counts unless it is a credit payment whose APPROVED_IND is 0. Stored amounts
        // are negated, so cash of -50 and approved credit of -20 give totalPayment 70. A further
        // credit row of -30 with APPROVED_IND 0 adds nothing.
        if (row.PAYMENT_TYP_ID != PAYMENT_TYPE_CREDIT || row.APPROVED_IND != 0)  
        {
          totalPayment = totalPayment + (row.AMT * -1);
        }

        // The credit card node is added only when signature receipts are not suppressed and this
        // is not a Z-out/X-out print. It is triggered by the first credit row regardless of
        // APPROVED_IND, and it is built from the receipt row, not from the payment row.
        if ((dataRow.SUPPRESS_SIGNATURE_RECEIPTS_IND == 0) && (isZOutXOut == false))
        {
          if (signatureReceiptFirstCC && row.PAYMENT_TYP_ID == PAYMENT_TYPE_CREDIT)
          {
            xmlElement.AppendChild(Build_Credit_Card_Node(doc, dataRow));
            signatureReceiptFirstCC = false;
          }
        }
      }

      xmlAttribute = doc.CreateAttribute("BALANCE_DUE_AMT");
      // The balance before payment is rebuilt by adding back what was paid. With NEW_BALANCE_DUE
      // 30 and totalPayment 70, BALANCE_DUE_AMT is 100 and PAYMENT_AMT is 70.
      xmlAttribute.Value = (dataRow.NEW_BALANCE_DUE + totalPayment).ToString();
      xmlElement.Attributes.Append(xmlAttribute);
      xmlAttribute = doc.CreateAttribute("PAYMENT_AMT");

      xmlAttribute.Value = totalPayment.ToString();
      xmlElement.Attributes.Append(xmlAttribute);
      // The root is attached to the document only after all its attributes and children are in
      // place. OuterXml then serializes the whole document as one string.
      doc.AppendChild(xmlElement);
      result = doc.OuterXml;
      doc = null;
    }
    catch (MercuryException exc)
    {
      // A MercuryException from the lookup or a child builder is logged and re-wrapped with the
      // same ErrorID, so its original error code reaches the caller.
      Log.Write(LogLevel.DEBUG, "Error Building GetReceive Payment Receipt XML.", exc);
      throw new MercuryException(exc.ErrorID, exc);
    }
    catch (Exception exc)
    {
      // Any other exception is reported as CONST_SQL_FAILURE, with the original exception kept as
      // the inner exception.
      Log.Write(LogLevel.DEBUG, "Error Building GetReceive Payment Receipt XML.", exc);
      throw new MercuryException(MercuryErrorCode.CONST_SQL_FAILURE, exc);
    }
    return result;
  }
  #endregion

  #region GetReceipt_No_Sale_Schema

  /// <summary>
  /// This will build the Receipt doc
  /// </summary>
  /// <param name="doc"></param>
  /// <param name="dataRow"></param>
  /// <param name="isZOutXOut"></param>
  /// <returns></returns>
  private XmlElement Build_No_Sale_Receipt_Node(XmlDocument doc,
  OrderEntryWebSvc.POSReceiptDataSet.POSReceiptDataRow dataRow, bool isZOutXOut)
  {
    XmlElement xmlElement;
    try
    {

      // The element holds receipt metadata plus fixed caption text in the TITLE_ and HEADING_
      // attributes. It is returned unattached for the caller to append.
      xmlElement = doc.CreateElement("no_sale_receipt_info");

      XmlAttribute xmlAttribute = doc.CreateAttribute("NUM_COPIES");
      // NUM_COPIES is always 1 for the no-sale receipt, as it is for the other info nodes in this
      // file.
      xmlAttribute.Value = "1";
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("RECEIPT_DATETIME");
      // The "s" format writes a sortable timestamp in the pattern yyyy-MM-ddTHH:mm:ss, with no
      // culture-dependent text and no offset.
      xmlAttribute.Value = dataRow.RECEIPT_DATETIME.ToString("s");
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("TERMINAL_ID");
      xmlAttribute.Value = dataRow.TERMINAL_ID.ToString();
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("SESSION_ID");
      xmlAttribute.Value = dataRow.POS_SESSION_ID.ToString();
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("EMPLOYEE_NAME");
      xmlAttribute.Value = dataRow.EMPLOYEE_NAME;
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("PRINT_DATETIME");
      // PRINT_DATETIME is the local time at which this node is built, so it can differ from
      // RECEIPT_DATETIME, which comes from the stored row.
      xmlAttribute.Value = DateTime.Now.ToString("s");
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("PAPER_CUT_IND");
      // A Z-out or X-out print forces the paper cut indicator to "0". Otherwise the row's
      // PAPER_CUT_IND is written as its ToString text.
      if (isZOutXOut == true)
      {
        xmlAttribute.Value = "0";
      }
      else
      {
        xmlAttribute.Value = dataRow.PAPER_CUT_IND.ToString();
      }
      xmlElement.Attributes.Append(xmlAttribute);

      // Write attributes for the Title of the Page
      xmlAttribute = doc.CreateAttribute("TITLE_1");
      xmlAttribute.Value = "NO SALE";
      xmlElement.Attributes.Append(xmlAttribute);

      // Write attributes for the Non-Repeating Fields
      xmlAttribute = doc.CreateAttribute("HEADING_1");
      // The captions are literal text. In this layout, HEADING_1 through HEADING_4 caption the
      // date, time, terminal and session values set above.
      xmlAttribute.Value = "Date:";
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("HEADING_2");
      xmlAttribute.Value = "Time:";
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("HEADING_3");
      xmlAttribute.Value = "Terminal:";
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("HEADING_4");
      xmlAttribute.Value = "Session:";
      xmlElement.Attributes.Append(xmlAttribute);

      // Write attributes for the Repeating Fields
      xmlAttribute = doc.CreateAttribute("HEADING_5");
      xmlAttribute.Value = "Print Date:";
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("HEADING_6");
      xmlAttribute.Value = "Print Time:";
      xmlElement.Attributes.Append(xmlAttribute);


    }
    catch (Exception exc)
    {
      // Failures inside this builder, such as a null typed column, are logged and rethrown as
      // CONST_SQL_FAILURE.
      Log.Write(LogLevel.DEBUG, "Error Building No Sale Receipt Node.", exc);
      throw new MercuryException(MercuryErrorCode.CONST_SQL_FAILURE, exc);
    }

    return xmlElement;
  }

  /// <summary>
  /// This will get the No Sale Receipt Schema string.
  /// </summary>
  /// <param name="dataRow"></param>
  /// <param name="isZOutXOut"></param>
  /// <returns></returns>
  private string GetReceipt_No_Sale_Schema(OrderEntryWebSvc.POSReceiptDataSet.POSReceiptDataRow dataRow, bool isZOutXOut)
  {
    // Despite the Schema name, this returns the serialized no_sale_receipt document. It throws on
    // failure rather than returning this empty string.
    string result = string.Empty;

    try
    {
      // Create the doc
      XmlDocument doc = new XmlDocument();

      // The root carries only the namespace declaration; all the receipt data lives in the two
      // child elements appended below.
      XmlElement No_Sale_Receipt = doc.CreateElement("no_sale_receipt");
      XmlAttribute xmlAttribute = doc.CreateAttribute("xmlns");
      xmlAttribute.Value = XMLSCHEMA_NAMESPACE_RECEIPT_NO_SALE_SCHEMA;
      No_Sale_Receipt.Attributes.Append(xmlAttribute);

      // Store info is appended before the no-sale info node, and both are created from this doc,
      // as AppendChild requires.
      No_Sale_Receipt.AppendChild(Build_Store_Info_Node(doc, dataRow));
      No_Sale_Receipt.AppendChild(Build_No_Sale_Receipt_Node(doc, dataRow, isZOutXOut));
      doc.AppendChild(No_Sale_Receipt);

      result = doc.OuterXml;
    }
    catch (Exception exc)
    {
      Log.Write(LogLevel.DEBUG, "Error Building GetReceipt No Sale Schema.", exc);
      throw new MercuryException(MercuryErrorCode.CONST_SQL_FAILURE, exc);
    }
    return result;
  }

  #endregion

  #region GetReceipt_Opening_Balance_Schema

  /// <summary>
  /// This will build the Opening Balance Receipt Info
  /// </summary>
  /// <param name="doc"></param>
  /// <param name="dataRow"></param>
  /// <param name="isZOutXOut"></param>
  /// <returns></returns>
  private XmlElement Build_Opening_Balance_Receipt_Info_Node(XmlDocument doc,
  OrderEntryWebSvc.POSReceiptDataSet.POSReceiptDataRow dataRow, bool isZOutXOut)
  {
    XmlElement xmlElement;
    try
    {
      // The element has the same metadata and paper-cut rules as the no-sale node, but a different
      // title and heading layout.
      xmlElement = doc.CreateElement("opening_balance_receipt_info");

      XmlAttribute xmlAttribute = doc.CreateAttribute("NUM_COPIES");
      xmlAttribute.Value = "1";
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("RECEIPT_DATETIME");
      xmlAttribute.Value = dataRow.RECEIPT_DATETIME.ToString("s");
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("TERMINAL_ID");
      xmlAttribute.Value = dataRow.TERMINAL_ID.ToString();
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("SESSION_ID");
      xmlAttribute.Value = dataRow.POS_SESSION_ID.ToString();
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("EMPLOYEE_NAME");
      xmlAttribute.Value = dataRow.EMPLOYEE_NAME;
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("PRINT_DATETIME");
      xmlAttribute.Value = DateTime.Now.ToString("s");
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("PAPER_CUT_IND");
      if (isZOutXOut == true)
      {
        xmlAttribute.Value = "0";
      }
      else
      {
        xmlAttribute.Value = dataRow.PAPER_CUT_IND.ToString();
      }
      xmlElement.Attributes.Append(xmlAttribute);

      // Write attributes for the Title of the Page
      xmlAttribute = doc.CreateAttribute("TITLE_1");
      xmlAttribute.Value = "OPENING BALANCE";
      xmlElement.Attributes.Append(xmlAttribute);

      // Write attributes for the Non-Repeating Fields
      xmlAttribute = doc.CreateAttribute("HEADING_1");
      xmlAttribute.Value = "Date:";
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("HEADING_2");
      xmlAttribute.Value = "Time:";
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("HEADING_3");
      // Here HEADING_3 captions the amount, and the terminal and session captions move to
      // HEADING_4 and HEADING_5. The same heading number can therefore mean different captions on
      // different receipt types.
      xmlAttribute.Value = "OPENING BALANCE AMOUNT";
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("HEADING_4");
      xmlAttribute.Value = "Terminal";
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("HEADING_5");
      xmlAttribute.Value = "Session:";
      xmlElement.Attributes.Append(xmlAttribute);

      // Write attributes for the Repeating Fields
      xmlAttribute = doc.CreateAttribute("HEADING_6");
      xmlAttribute.Value = "Print Date:";
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("HEADING_7");
      xmlAttribute.Value = "Print Time:";
      xmlElement.Attributes.Append(xmlAttribute);


    }
    catch (Exception exc)
    {
      // As in the other builders, any exception here is logged and turned into a MercuryException
      // with CONST_SQL_FAILURE.
      Log.Write(LogLevel.DEBUG, "Error Building Opening Balance Receipt Info Node.", exc);
      throw new MercuryException(MercuryErrorCode.CONST_SQL_FAILURE, exc);
    }

    return xmlElement;
  }

  /// <summary>
  /// This will get the Opening Balance Receipt Schema string.
  /// </summary>
  /// <param name="dataRow"></param>
  /// <param name="isZOutXOut"></param>
  /// <returns></returns>
  private string GetReceipt_Opening_Balance_Schema(OrderEntryWebSvc.POSReceiptDataSet.POSReceiptDataRow dataRow, bool isZOutXOut)
  {
    // The variable is left unassigned until the try block. The return still compiles because the
    // catch always throws, so the return is reached only after assignment.
    string result;

    try
    {
      // Create the doc
      XmlDocument doc = new XmlDocument();

      XmlElement Opening_Balance_Receipt = doc.CreateElement("opening_balance_receipt");
      XmlAttribute xmlAttribute = doc.CreateAttribute("xmlns");
      xmlAttribute.Value = XMLSCHEMA_NAMESPACE_RECEIPT_OPENING_BALANCE_SCHEMA;
      Opening_Balance_Receipt.Attributes.Append(xmlAttribute);

      // The opening balance amount is placed on the root element next to the namespace
      // declaration, not on the info node.
      xmlAttribute = doc.CreateAttribute("OPENING_BALANCE_AMT");
      xmlAttribute.Value = dataRow.OPENING_BALANCE_AMT.ToString();
      Opening_Balance_Receipt.Attributes.Append(xmlAttribute);

      Opening_Balance_Receipt.AppendChild(Build_Store_Info_Node(doc, dataRow));
      Opening_Balance_Receipt.AppendChild(Build_Opening_Balance_Receipt_Info_Node(doc, dataRow, isZOutXOut));
      doc.AppendChild(Opening_Balance_Receipt);

      result = doc.OuterXml;
    }
    catch (Exception exc)
    {
      Log.Write(LogLevel.DEBUG, "Error Building GetReceipt Opening Balance Schema.", exc);
      throw new MercuryException(MercuryErrorCode.CONST_SQL_FAILURE, exc);
    }
    return result;
  }

  #endregion

  #region GetReceipt_Paid_Out_Schema


  /// <summary>
  /// This will build the Paid Out Receipt Info
  /// </summary>
  /// <param name="doc"></param>
  /// <param name="isPaidOut"></param>
  /// <param name="dataRow"></param>
  /// <param name="isZOutXOut"></param>
  /// <returns></returns>
  private XmlElement Build_Paid_Out_Receipt_Info_Node(XmlDocument doc, bool isPaidOut,
  OrderEntryWebSvc.POSReceiptDataSet.POSReceiptDataRow dataRow, bool isZOutXOut)
  {
    // The caption variables start empty and are then replaced by one of two fixed sets chosen by
    // isPaidOut.
    string HEADING_TITLE_1 = "";
    string HEADING_3 = "";
    string HEADING_4 = "";
    string HEADING_11 = "";
    XmlElement xmlElement;

    try
    {
      // With isPaidOut true the captions read PAID OUT, and with false they read PAID IN. The
      // element name stays paid_out_receipt_info either way.
      if (isPaidOut)
      {
        HEADING_TITLE_1 = "PAID OUT";
        HEADING_3 = "Paid Out Type:";  
        HEADING_4 = "Paid Out Amount:"; 
        HEADING_11 = "Paid Out Total:";
      }
      else
      {
        HEADING_TITLE_1 = "PAID IN";
        HEADING_3 = "Paid in Type:";  
        HEADING_4 = "Paid in Amount:"; 
        HEADING_11 = "Paid in Total:";
      }
      xmlElement = doc.CreateElement("paid_out_receipt_info");

      XmlAttribute xmlAttribute = doc.CreateAttribute("NUM_COPIES");
      xmlAttribute.Value = "1";
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("RECEIPT_DATETIME");
      xmlAttribute.Value = dataRow.RECEIPT_DATETIME.ToString("s");
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("TERMINAL_ID");
      xmlAttribute.Value = dataRow.TERMINAL_ID.ToString();
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("SESSION_ID");
      xmlAttribute.Value = dataRow.POS_SESSION_ID.ToString();
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("EMPLOYEE_NAME");
      xmlAttribute.Value = dataRow.EMPLOYEE_NAME;
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("PRINT_DATETIME");
      xmlAttribute.Value = DateTime.Now.ToString("s");
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("PAPER_CUT_IND");
      // The same Z-out/X-out rule as the other receipt types applies: the paper cut indicator is
      // forced to "0" during those prints.
      if (isZOutXOut == true)
      {
        xmlAttribute.Value = "0";
      }
      else
      {
        xmlAttribute.Value = dataRow.PAPER_CUT_IND.ToString();
      }
      xmlElement.Attributes.Append(xmlAttribute);

      // Write attributes for the Title of the Page
      xmlAttribute = doc.CreateAttribute("TITLE_1");
      xmlAttribute.Value = HEADING_TITLE_1;
      xmlElement.Attributes.Append(xmlAttribute);

      // Write attributes for the Non-Repeating Fields
      xmlAttribute = doc.CreateAttribute("HEADING_1");
      xmlAttribute.Value = "Date:";
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("HEADING_2");
      xmlAttribute.Value = "Time:";
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("HEADING_3");
      xmlAttribute.Value = HEADING_3;
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("HEADING_4");
      xmlAttribute.Value = HEADING_4;
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("HEADING_5");
      xmlAttribute.Value = "Terminal:";
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("HEADING_6");
      xmlAttribute.Value = "Session:";
      xmlElement.Attributes.Append(xmlAttribute);

      // Write attributes for the Repeating Fields
      xmlAttribute = doc.CreateAttribute("HEADING_7");
      xmlAttribute.Value = "Print Date:";
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("HEADING_8");
      xmlAttribute.Value = "Print Time:";
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("HEADING_9");
      // HEADING_9 and HEADING_10 take their text from the row's TAX1_LABEL and TAX2_LABEL rather
      // than from literals.
      xmlAttribute.Value = dataRow.TAX1_LABEL.ToString();
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("HEADING_10");
      xmlAttribute.Value = dataRow.TAX2_LABEL.ToString();
      xmlElement.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("HEADING_11");
      xmlAttribute.Value = HEADING_11;
      xmlElement.Attributes.Append(xmlAttribute);
    }
    catch (Exception exc)
    {
      Log.Write(LogLevel.DEBUG, "Error Building Paid Out Receipt Info Node.", exc);
      throw new MercuryException(MercuryErrorCode.CONST_SQL_FAILURE, exc);
    }
    return xmlElement;
  }

  /// <summary>
  /// This will get the Paid Out Receipt Schema string.
  /// </summary>
  /// <param name="dataRow"></param>
  /// <param name="isZOutXOut"></param>
  /// <returns></returns>
  private string GetReceipt_Paid_Out_Schema(OrderEntryWebSvc.POSReceiptDataSet.POSReceiptDataRow dataRow, bool isZOutXOut)
  {
    // A caller never receives this empty value, because every failure path below throws.
    string result = "";

    try
    {
      bool isPaidOut = false;
      // The sign of PAID_OUT_AMT selects the receipt kind: a negative amount means paid out, while
      // zero or a positive amount means paid in.
      if (dataRow.PAID_OUT_AMT < 0)
      {
        isPaidOut = true;
      }

      // Create the doc
      XmlDocument doc = new XmlDocument();

      XmlElement Paid_Out_Receipt = doc.CreateElement("paid_out_receipt");
      XmlAttribute xmlAttribute = doc.CreateAttribute("xmlns");
      xmlAttribute.Value = XMLSCHEMA_NAMESPACE_RECEIPT_PAID_OUT_SCHEMA;
      Paid_Out_Receipt.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("PAID_OUT_DESC");
      xmlAttribute.Value = dataRow.PAID_OUT_DESC;
      Paid_Out_Receipt.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("PAID_OUT_AMT");
      // Paid-out amounts are negated so the receipt shows positive figures. PAID_OUT_AMT -25 with
      // tax amounts -1.5 and -0.5 writes 25, 1.5 and 0.5. The taxes follow the sign decision made
      // on PAID_OUT_AMT, not their own signs. Paid-in values are written unchanged.
      if (isPaidOut)
      {
        xmlAttribute.Value = (dataRow.PAID_OUT_AMT * -1).ToString();
      }
      else
      {
        xmlAttribute.Value = dataRow.PAID_OUT_AMT.ToString();
      }
      Paid_Out_Receipt.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("TAX_1_AMT");
      if (isPaidOut)
      {
        xmlAttribute.Value = (dataRow.PAIDOUT_TAX_1_AMT * -1).ToString();
      }
      else
      {
        xmlAttribute.Value = dataRow.PAIDOUT_TAX_1_AMT.ToString();
      }
      Paid_Out_Receipt.Attributes.Append(xmlAttribute);

      xmlAttribute = doc.CreateAttribute("TAX_2_AMT");
      if (isPaidOut)
      {
        xmlAttribute.Value = (dataRow.PAIDOUT_TAX_2_AMT * -1).ToString();
      }
      else
      {
        xmlAttribute.Value = dataRow.PAIDOUT_TAX_2_AMT.ToString();
      }
      Paid_Out_Receipt.Attributes.Append(xmlAttribute);

      Paid_Out_Receipt.AppendChild(Build_Store_Info_Node(doc, dataRow));
      // isPaidOut is passed on so the captions in the info node match the direction of the amounts
      // written above.
      Paid_Out_Receipt.AppendChild(Build_Paid_Out_Receipt_Info_Node(doc, isPaidOut, dataRow, isZOutXOut));
      doc.AppendChild(Paid_Out_Receipt);

      result = doc.OuterXml;
    }
    catch (Exception exc)
    {
      Log.Write(LogLevel.DEBUG, "Error Building GetReceipt Paid Out Schema.", exc);
      throw new MercuryException(MercuryErrorCode.CONST_SQL_FAILURE, exc);
    }
    return result;
  }
  #endregion

	#region New Build_Items_Node/Build_Item_Node methods

	/// <summary>
	/// Builds item_receipt_info, which holds sale metadata, the row's trailer text and captions for
	/// the order, the subtotals and each tender type. It contains no item lines; those are separate
	/// item elements.
	/// </summary>
	private XmlElement Build_Item_Receipt_Info_Node(XmlDocument doc,
	OrderEntryWebSvc.POSReceiptDataSet.POSReceiptDataRow dataRow, bool isZOutXOut)
	{
		XmlElement xmlElement;
		try
		{
			xmlElement = doc.CreateElement("item_receipt_info");

			XmlAttribute xmlAttribute = doc.CreateAttribute("NUM_COPIES");
			xmlAttribute.Value = "1";
			xmlElement.Attributes.Append(xmlAttribute);

			xmlAttribute = doc.CreateAttribute("RECEIPT_DATETIME");
			xmlAttribute.Value = dataRow.RECEIPT_DATETIME.ToString("s");
			xmlElement.Attributes.Append(xmlAttribute);

			xmlAttribute = doc.CreateAttribute("TERMINAL_ID");
			xmlAttribute.Value = dataRow.TERMINAL_ID.ToString();
			xmlElement.Attributes.Append(xmlAttribute);

			xmlAttribute = doc.CreateAttribute("SESSION_ID");
			xmlAttribute.Value = dataRow.POS_SESSION_ID.ToString();
			xmlElement.Attributes.Append(xmlAttribute);

			xmlAttribute = doc.CreateAttribute("EMPLOYEE_NAME");
			xmlAttribute.Value = dataRow.EMPLOYEE_NAME;
			xmlElement.Attributes.Append(xmlAttribute);

			xmlAttribute = doc.CreateAttribute("PRINT_DATETIME");
			xmlAttribute.Value = DateTime.Now.ToString("s");
			xmlElement.Attributes.Append(xmlAttribute);

			xmlAttribute = doc.CreateAttribute("PAPER_CUT_IND");
			if (isZOutXOut == true)
			{
				xmlAttribute.Value = "0";
			}
			else
			{
				xmlAttribute.Value = dataRow.PAPER_CUT_IND.ToString();
			}
			xmlElement.Attributes.Append(xmlAttribute);

			xmlAttribute = doc.CreateAttribute("TRAILER");
			// TRAILER copies RECEIPT_TRAILER as-is. Among the info nodes in this file, only this
			// one writes a trailer.
			xmlAttribute.Value = dataRow.RECEIPT_TRAILER;
			xmlElement.Attributes.Append(xmlAttribute);

			// Write attributes for the Non-Repeating Fields
			xmlAttribute = doc.CreateAttribute("HEADING_1");
			xmlAttribute.Value = "Date:";
			xmlElement.Attributes.Append(xmlAttribute);

			xmlAttribute = doc.CreateAttribute("HEADING_2");
			xmlAttribute.Value = "Time:";
			xmlElement.Attributes.Append(xmlAttribute);

			xmlAttribute = doc.CreateAttribute("HEADING_3");
			xmlAttribute.Value = "Order Number:";
			xmlElement.Attributes.Append(xmlAttribute);

			xmlAttribute = doc.CreateAttribute("HEADING_4");
			xmlAttribute.Value = "Qty";
			xmlElement.Attributes.Append(xmlAttribute);

			xmlAttribute = doc.CreateAttribute("HEADING_5");
			xmlAttribute.Value = "Description";
			xmlElement.Attributes.Append(xmlAttribute);

			xmlAttribute = doc.CreateAttribute("HEADING_6");
			xmlAttribute.Value = "Price";
			xmlElement.Attributes.Append(xmlAttribute);

			xmlAttribute = doc.CreateAttribute("HEADING_7");
			xmlAttribute.Value = "Discount";
			xmlElement.Attributes.Append(xmlAttribute);

			xmlAttribute = doc.CreateAttribute("HEADING_8");
			xmlAttribute.Value = "Sub Total:";
			xmlElement.Attributes.Append(xmlAttribute);

			xmlAttribute = doc.CreateAttribute("HEADING_9");
			xmlAttribute.Value = "Delivery Charges:";
			xmlElement.Attributes.Append(xmlAttribute);

			xmlAttribute = doc.CreateAttribute("HEADING_10");
			xmlAttribute.Value = "Relay Charges:";
			xmlElement.Attributes.Append(xmlAttribute);

			// The tax captions use named attributes filled from the row. No HEADING_11 is written
			// between HEADING_10 and HEADING_12.
			xmlAttribute = doc.CreateAttribute("SALES_TAX_1_LABEL");
			xmlAttribute.Value = dataRow.TAX1_LABEL;
			xmlElement.Attributes.Append(xmlAttribute);

			xmlAttribute = doc.CreateAttribute("SALES_TAX_2_LABEL");
			xmlAttribute.Value = dataRow.TAX2_LABEL;
			xmlElement.Attributes.Append(xmlAttribute);

			xmlAttribute = doc.CreateAttribute("HEADING_12");
      xmlAttribute.Value = "Total Amount Due:";
			xmlElement.Attributes.Append(xmlAttribute);

			xmlAttribute = doc.CreateAttribute("HEADING_13");
      xmlAttribute.Value = "Cash Tendered:";
			xmlElement.Attributes.Append(xmlAttribute);

			xmlAttribute = doc.CreateAttribute("HEADING_14");
			xmlAttribute.Value = "Check Tendered:";
			xmlElement.Attributes.Append(xmlAttribute);

			xmlAttribute = doc.CreateAttribute("HEADING_15");
      xmlAttribute.Value = "Gift Certs Tendered:";
			xmlElement.Attributes.Append(xmlAttribute);

			xmlAttribute = doc.CreateAttribute("HEADING_16");
      xmlAttribute.Value = "CC Tendered:";
			xmlElement.Attributes.Append(xmlAttribute);

			xmlAttribute = doc.CreateAttribute("HEADING_17");
			xmlAttribute.Value = "Charge to House:";
			xmlElement.Attributes.Append(xmlAttribute);

			xmlAttribute = doc.CreateAttribute("HEADING_18");
			xmlAttribute.Value = "Change Due:";
			xmlElement.Attributes.Append(xmlAttribute);

			// Write attributes for the Repeating Fields
			xmlAttribute = doc.CreateAttribute("HEADING_19");
			xmlAttribute.Value = "Terminal:";
			xmlElement.Attributes.Append(xmlAttribute);

			xmlAttribute = doc.CreateAttribute("HEADING_20");
			xmlAttribute.Value = "Session:";
			xmlElement.Attributes.Append(xmlAttribute);

			xmlAttribute = doc.CreateAttribute("HEADING_21");
			xmlAttribute.Value = "Print Date:";
			xmlElement.Attributes.Append(xmlAttribute);

			xmlAttribute = doc.CreateAttribute("HEADING_22");
			xmlAttribute.Value = "Print Time:";
			xmlElement.Attributes.Append(xmlAttribute);

			// The debit and gift card captions are written as HEADING_23 and HEADING_24, after the
			// print date and time captions.
			xmlAttribute = doc.CreateAttribute("HEADING_23");
			xmlAttribute.Value = "Debit Tendered:";
			xmlElement.Attributes.Append(xmlAttribute);

			xmlAttribute = doc.CreateAttribute("HEADING_24");
      xmlAttribute.Value = "Gift Card Tendered:";
			xmlElement.Attributes.Append(xmlAttribute);
		}
		catch (Exception exc)
		{
			// Errors are logged and rethrown as CONST_SQL_FAILURE, matching the other info-node
			// builders.
			Log.Write(LogLevel.DEBUG, "Error Building Item Receipt Info Node.", exc);
			throw new MercuryException(MercuryErrorCode.CONST_SQL_FAILURE, exc);
		}
		return xmlElement;
	}

	/// <summary>
	/// This method builds Item Nodes - instanced as <Order/Sale> type.
	/// </summary>
	/// <param name="doc"></param>
	/// <param name="dataRow"></param>
	/// <returns></returns>
	private XmlElement Build_Item_Node(XmlDocument doc, OrderEntryWebSvc.ItemDataSet._ItemRow dataRow)
	{
		XmlElement xmlElement;
		try
		{
			// Creates one unattached item element per item row, with quantity, description and
			// unit price AMT.
			xmlElement = doc.CreateElement("item");

			XmlAttribute xmlAttribute = doc.CreateAttribute("QTY");
			xmlAttribute.Value = dataRow.QUANTITY.ToString();
			xmlElement.Attributes.Append(xmlAttribute);

			xmlAttribute = doc.CreateAttribute("DESC");
			xmlAttribute.Value = dataRow.DESCRIPTION;
			xmlElement.Attributes.Append(xmlAttribute);

			xmlAttribute = doc.CreateAttribute("AMT");
			xmlAttribute.Value = dataRow.BASE_PRICE.ToString();
			xmlElement.Attributes.Append(xmlAttribute);

			// DISCOUNT_AMT is the gap between the line amount and unit price times quantity, and
			// it is written only when that gap is nonzero. For example, BASE_PRICE 10, QUANTITY 3
			// and LINE_ITEM_AMT 27 give -3, while LINE_ITEM_AMT 30 leaves the attribute out. A
			// line above base price gives a positive value.
			if (dataRow.LINE_ITEM_AMT - (dataRow.BASE_PRICE * dataRow.QUANTITY) != 0)
			{
				xmlAttribute = doc.CreateAttribute("DISCOUNT_AMT");
				xmlAttribute.Value = (dataRow.LINE_ITEM_AMT - (dataRow.BASE_PRICE * dataRow.QUANTITY)).ToString();
				xmlElement.Attributes.Append(xmlAttribute);
			}
		}
		catch (Exception exc)
		{
			// This MercuryException is caught again by Build_Items_Node, which keeps its ErrorID
			// when it rethrows.
			Log.Write(LogLevel.DEBUG, "Error Building Item Node.", exc);
			throw new MercuryException(MercuryErrorCode.CONST_SQL_FAILURE, exc);
		}
		return xmlElement;

	}

	/// <summary>
	/// This function will add the Item Node to the Items Node
	/// </summary>
	/// <param name="doc"></param>
	/// <param name="itemRows"></param>
	/// <param name="dataRow"></param>
	/// <returns></returns>
	private XmlElement Build_Items_Node(XmlDocument doc,
	OrderEntryWebSvc.ItemDataSet._ItemRow[] itemRows, OrderEntryWebSvc.POSReceiptDataSet.POSReceiptDataRow dataRow)
	{
		XmlElement xmlElement;

		try
		{
			int sale_id = dataRow.SALE_ID;
			// An empty itemRows array yields an empty items element. A null array throws and
			// surfaces as CONST_SQL_FAILURE.
			xmlElement = doc.CreateElement("items");

			if (itemRows.Length > 0)
			{
				// Add each row
				foreach (OrderEntryWebSvc.ItemDataSet._ItemRow theAddOn in itemRows)
				{
					// Children are appended in array order, so the output order of the lines is
					// the order the caller supplies.
					xmlElement.AppendChild(Build_Item_Node(doc, theAddOn));
				}
			}
		}
		catch (MercuryException exc)
		{
			// A MercuryException from Build_Item_Node has already been logged there. It is logged
			// again here and re-wrapped with the same ErrorID.
			Log.Write(LogLevel.DEBUG, "Error Building Items Node.", exc);
			throw new MercuryException(exc.ErrorID, exc);
		}
		catch (Exception exc)
		{
			Log.Write(LogLevel.DEBUG, "Error Building Items Node.", exc);
			// Any other failure, such as a null array, becomes a MercuryException with
			// CONST_SQL_FAILURE.
			throw new MercuryException(MercuryErrorCode.CONST_SQL_FAILURE, exc);
		}

		return xmlElement;
	}

	#endregion

}
}
