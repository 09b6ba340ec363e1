/*
 * Builds the XML fragments of an end-of-day (X-Out or Z-Out) receipt from a count row, and turns
 * the POS terminal list into an XML string. Build_Summary_Info_Node assembles the receipt summary.
 * It reads the first count row, then appends store info, receipt labels, cash-in-drawer and
 * register-sales elements. Employee and hourly sections follow only when their tables hold rows.
 * Every builder takes the caller's XmlDocument, because nodes can only be appended inside the
 * document that created them. The terminal path runs GetPOSTerminalList, then
 * GetPOSTerminalListData, then the service call, then ConvertPOSTerminalListDatasetToXML. Each
 * layer logs failures and rethrows them as MercuryException.
 */
#region Using Directives

using System;
using System.Xml;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Components.OrderEntryClient.OrderEntryWebSvc;

#endregion


namespace CALBETEC.Mercury.Components.OrderEntryClient
{
	public partial class OrderEntryClient : MercuryComponentBase
	{
        #region Build End Of Day Txn
        /// <summary>
        /// Flattens one count row into a single cash_register_sales element with no children and
        /// one attribute per figure. The attributes are grouped by tender: cash, credit card (CC_),
        /// debit card (DC_), gift card (GC_) and house charge, then grand totals, unapproved and
        /// pending amounts, and received payments. Anything reading this element looks attributes
        /// up by name, so renaming an attribute here changes what a reader finds.
        /// </summary>
        private XmlElement Build_Cash_Register_Sales_Node(XmlDocument doc, EndOfDayCountInfoDataSet.GetEndOfDayCountInfoRow dataRow)
        {
            // Declared outside the try so the final return compiles. Both catch blocks rethrow, so
            // that return is reached only after every attribute has been added.
            XmlElement element_cash_register_sales;
            // One variable is reused for every attribute. Each CreateAttribute call makes a new
            // node, so reassigning it after Append leaves the attribute already attached
            // unchanged.
            XmlAttribute attribute;

            try
            {
                // Created through doc so the element belongs to the caller's document.
                // XmlNode.AppendChild throws ArgumentException for a node from a different
                // document.
                element_cash_register_sales = doc.CreateElement("cash_register_sales");
                attribute = doc.CreateAttribute("CASH_SALES_COUNT");
                // Values are written with a plain ToString(), so number formatting follows the
                // current thread culture. Under a culture with a comma decimal separator, 12.5 is
                // written as "12,5". If a typed column holds DBNull and the dataset defines no
                // null replacement, the property throws, and the general catch below turns that
                // into UNCLASSIFIED_ERROR.
                attribute.Value = dataRow.CASH_SALES_COUNT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("CASH_SALES_AMT");
                attribute.Value = dataRow.CASH_SALES_AMT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("CASH_REFUND_COUNT");
                attribute.Value = dataRow.CASH_REFUND_COUNT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("CASH_REFUND_AMT");
                attribute.Value = dataRow.CASH_REFUND_AMT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("CASH_VOID_COUNT");
                attribute.Value = dataRow.CASH_VOID_COUNT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("CASH_VOID_AMT");
                attribute.Value = dataRow.CASH_VOID_AMT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("TOTAL_CASH_SALES_COUNT");
                attribute.Value = dataRow.TOTAL_CASH_SALES_COUNT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("TOTAL_CASH_SALES_AMT");
                attribute.Value = dataRow.TOTAL_CASH_SALES_AMT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("CC_SALES_COUNT");
                attribute.Value = dataRow.CC_SALES_COUNT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("CC_SALES_AMT");
                attribute.Value = dataRow.CC_SALES_AMT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("CC_REFUND_COUNT");
                attribute.Value = dataRow.CC_REFUND_COUNT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("CC_REFUND_AMT");
                attribute.Value = dataRow.CC_REFUND_AMT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("CC_VOID_COUNT");
                attribute.Value = dataRow.CC_VOID_COUNT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("CC_VOID_AMT");
                attribute.Value = dataRow.CC_VOID_AMT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("TOTAL_CC_SALES_COUNT");
                attribute.Value = dataRow.TOTAL_CC_SALES_COUNT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("TOTAL_CC_SALES_AMT");
                attribute.Value = dataRow.TOTAL_CC_SALES_AMT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("DC_SALES_COUNT");
                attribute.Value = dataRow.DC_SALES_COUNT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("DC_SALES_AMT");
                attribute.Value = dataRow.DC_SALES_AMT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("DC_REFUND_COUNT");
                attribute.Value = dataRow.DC_REFUND_COUNT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("DC_REFUND_AMT");
                attribute.Value = dataRow.DC_REFUND_AMT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("TOTAL_DC_SALES_COUNT");
                attribute.Value = dataRow.TOTAL_DC_SALES_COUNT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("TOTAL_DC_SALES_AMT");
                attribute.Value = dataRow.TOTAL_DC_SALES_AMT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                // The output attribute uses the GC_ prefix but the source columns are named
                // GIFT_CARD_*. The name written and the column read must be changed separately.
                attribute = doc.CreateAttribute("GC_SALES_COUNT");
                attribute.Value = dataRow.GIFT_CARD_SALES_COUNT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("GC_SALES_AMT");
                attribute.Value = dataRow.GIFT_CARD_SALES_AMT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("GC_REFUND_COUNT");
                attribute.Value = dataRow.GIFT_CARD_REFUND_COUNT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("GC_REFUND_AMT");
                attribute.Value = dataRow.GIFT_CARD_REFUND_AMT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("GC_VOID_COUNT");
                attribute.Value = dataRow.GIFT_CARD_VOID_COUNT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("GC_VOID_AMT");
                attribute.Value = dataRow.GIFT_CARD_VOID_AMT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("TOTAL_GC_SALES_COUNT");
                attribute.Value = dataRow.TOTAL_GIFT_CARD_SALES_COUNT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("TOTAL_GC_SALES_AMT");
                attribute.Value = dataRow.TOTAL_GIFT_CARD_SALES_AMT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HOUSE_SALES_COUNT");
                attribute.Value = dataRow.HOUSE_SALES_COUNT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HOUSE_SALES_AMT");
                attribute.Value = dataRow.HOUSE_SALES_AMT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HOUSE_REFUND_COUNT");
                attribute.Value = dataRow.HOUSE_REFUND_COUNT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HOUSE_REFUND_AMT");
                attribute.Value = dataRow.HOUSE_REFUND_AMT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HOUSE_VOID_COUNT");
                attribute.Value = dataRow.HOUSE_VOID_COUNT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HOUSE_VOID_AMT");
                attribute.Value = dataRow.HOUSE_VOID_AMT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("TOTAL_HOUSE_SALES_COUNT");
                attribute.Value = dataRow.TOTAL_HOUSE_SALES_COUNT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("TOTAL_HOUSE_SALES_AMT");
                attribute.Value = dataRow.TOTAL_HOUSE_SALES_AMT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("TOTAL_SALES_COUNT");
                attribute.Value = dataRow.TOTAL_SALES_COUNT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("TOTAL_SALES_AMT");
                attribute.Value = dataRow.TOTAL_SALES_AMT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                // From here on, several attribute names differ from their source columns. For
                // example, CREDIT_CARD_PENDING_AMT is read from CC_PENDING_AMT.
                attribute = doc.CreateAttribute("CREDIT_CARD_PENDING_AMT");
                attribute.Value = dataRow.CC_PENDING_AMT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("CREDIT_CARD_UNAPPROVED_AMT");
                attribute.Value = dataRow.CC_UNAPPROVED_AMT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("DEBIT_CARD_UNAPPROVED_AMT");
                attribute.Value = dataRow.DC_UNAPPROVED_AMT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("GIFT_CARD_UNAPPROVED_AMT");
                attribute.Value = dataRow.GIFT_CARD_UNAPPROVED_AMT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                // The source column GC_REDEEMED_AMT lands in a gift-certificate attribute, while
                // the GC_ attributes above carry gift-card columns. Do not pair attributes and
                // columns by prefix.
                attribute = doc.CreateAttribute("GIFT_CERTIFICATE_REDEEMED_AMT");
                attribute.Value = dataRow.GC_REDEEMED_AMT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                //GIFT CERT PAYMENTS
                attribute = doc.CreateAttribute("GIFT_CERT_REC_PAYMENTS_AMT");
                // The received-payment group carries per-tender amounts (gift certificate, credit,
                // debit) followed by a single overall count.
                attribute.Value = dataRow.GIFT_CERT_REC_PAYMENTS_AMT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("CREDIT_REC_PAYMENTS_AMT");
                attribute.Value = dataRow.CREDIT_REC_PAYMENTS_AMT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("DEBIT_REC_PAYMENTS_AMT");
                attribute.Value = dataRow.DEBIT_REC_PAYMENTS_AMT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("TOTAL_REC_PAYMENTS_COUNT");
                attribute.Value = dataRow.TOTAL_REC_PAYMENTS_COUNT.ToString();
                element_cash_register_sales.Attributes.Append(attribute);

            }
            catch (MercuryException me)
            {
                // The inner MercuryException's ErrorID is cast back to MercuryErrorCode, so the
                // caller sees the same code, with the original exception kept as the inner
                // exception.
                Log.Write(LogLevel.FATAL, "Error Building Cash In Drawer node.", me);
                throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.FATAL, "Error Building Cash In Drawer node.", ex);
                // Any other failure, such as a DBNull column or an XML error, is reported as
                // UNCLASSIFIED_ERROR.
                throw new MercuryException(MercuryErrorCode.UNCLASSIFIED_ERROR, ex);
            }

            return element_cash_register_sales;
        }

        /// <summary>
        /// Builds the cash_in_drawer element with twelve attributes. They cover the opening
        /// balance, cash sales and received payments each split into check and currency, the
        /// expected total, counted drawer cash and checks, paid-outs, and over/under. Every value
        /// is copied as stored. No arithmetic happens here, so OVER_UNDER_AMT is whatever the row
        /// holds and is not recomputed from DRAWER_TOTAL and TOTAL_CASH_IN_DRAWER.
        /// </summary>
        private XmlElement Build_Cash_In_Drawer_Node(XmlDocument doc, EndOfDayCountInfoDataSet.GetEndOfDayCountInfoRow dataRow)
        {
            XmlElement element_cash_in_drawer;
            XmlAttribute attribute;

            try
            {
                element_cash_in_drawer = doc.CreateElement("cash_in_drawer");

                attribute = doc.CreateAttribute("OPENING_BALANCE_AMT");
                attribute.Value = dataRow.OPENING_BALANCE_AMT.ToString();
                element_cash_in_drawer.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("CASH_SALES_CHECK_AMT");
                attribute.Value = dataRow.CASH_SALES_CHECK_AMT.ToString();
                element_cash_in_drawer.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("CASH_SALES_CURRENCY_AMT");
                attribute.Value = dataRow.CASH_SALES_CURRENCY_AMT.ToString();
                element_cash_in_drawer.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("REC_PAYMENTS_CHECK_AMT");
                attribute.Value = dataRow.REC_PAYMENTS_CHECK_AMT.ToString();
                element_cash_in_drawer.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("REC_PAYMENTS_CURRENCY_AMT");
                attribute.Value = dataRow.REC_PAYMENTS_CURRENCY_AMT.ToString();
                element_cash_in_drawer.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("TOTAL_CASH_IN_DRAWER_AMT");
                // The attribute name adds an _AMT suffix that the source column
                // TOTAL_CASH_IN_DRAWER lacks.
                attribute.Value = dataRow.TOTAL_CASH_IN_DRAWER.ToString();
                element_cash_in_drawer.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("DRAWER_CASH_AMT");
                attribute.Value = dataRow.DRAWER_CASH_AMT.ToString();
                element_cash_in_drawer.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("DRAWER_CHECK_AMT");
                attribute.Value = dataRow.DRAWER_CHECK_AMT.ToString();
                element_cash_in_drawer.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("DRAWER_TOTAL");
                attribute.Value = dataRow.DRAWER_TOTAL.ToString();
                element_cash_in_drawer.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("PAID_OUT_COUNT");
                // The output uses the singular PAID_OUT_ while the columns are PAID_OUTS_. Keep
                // this mapping if either side is renamed.
                attribute.Value = dataRow.PAID_OUTS_COUNT.ToString();
                element_cash_in_drawer.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("PAID_OUT_AMT");
                attribute.Value = dataRow.PAID_OUTS_AMT.ToString();
                element_cash_in_drawer.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("OVER_UNDER_AMT");
                attribute.Value = dataRow.OVER_UNDER_AMT.ToString();
                element_cash_in_drawer.Attributes.Append(attribute);
            }
            catch (MercuryException me)
            {
                Log.Write(LogLevel.FATAL, "Error Building Cash In Drawer node.", me);
                throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.FATAL, "Error Building Cash In Drawer node.", ex);
                throw new MercuryException(MercuryErrorCode.UNCLASSIFIED_ERROR, ex);
            }

            return element_cash_in_drawer;
        }

        /// <summary>
        /// Builds the end_of_day_receipt_info header element. It holds print settings, the
        /// receipt's identity (transaction time, terminal, session, employee, print time) and a
        /// fixed set of label strings, TITLE_1 to TITLE_10 and HEADING_1 to HEADING_43. Apart from
        /// the identity values, only TITLE_6 depends on the data.
        /// </summary>
        private XmlElement Build_End_Of_Day_Receipt_Info_Node(XmlDocument doc, int sessionID, EndOfDayCountInfoDataSet.GetEndOfDayCountInfoRow dataRow)
        {
            // Both branches below overwrite this, so the initial empty value never reaches the
            // output.
            string xOutZOut = ""; 
            XmlElement element_summary_info;
            XmlAttribute attribute;

            try
            {
                // Only TransactionTypeEnum.X_Out yields "X-Out". Every other transaction type,
                // including values this code does not expect, is labelled "Z-Out".
                if (dataRow.POS_TRANSACTION_TYP_ID == (int)TransactionTypeEnum.X_Out)
                {
                    xOutZOut = "X-Out";
                }
                else
                {
                    xOutZOut = "Z-Out";
                }

                element_summary_info = doc.CreateElement("end_of_day_receipt_info");
                
                // NUM_COPIES and PAPER_CUT_IND are fixed at "1" here rather than read from the
                // row.
                attribute = doc.CreateAttribute("NUM_COPIES");
                attribute.Value = "1";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("RECEIPT_DATETIME");
                // The "s" format gives the culture-independent sortable pattern
                // yyyy-MM-ddTHH:mm:ss, with no time-zone offset.
                attribute.Value = dataRow.TRANSACTION_DATETIME.ToString("s");
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("TERMINAL_ID");
                attribute.Value = dataRow.TERMINAL_ID.ToString();
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("SESSION_ID");
                // Taken from the sessionID parameter. The row is not consulted for the session, so
                // the caller decides which session the receipt shows.
                attribute.Value = sessionID.ToString();
                element_summary_info.Attributes.Append(attribute);

				attribute = doc.CreateAttribute("EMPLOYEE_NAME");
				// Assigned directly from the typed row. A DBNull name throws unless the dataset
				// supplies a replacement, and that ends as UNCLASSIFIED_ERROR. Characters such as
				// & or < are escaped when the document is serialized.
				attribute.Value = dataRow.EMP_NAME;
				element_summary_info.Attributes.Append(attribute);
				
				attribute = doc.CreateAttribute("PRINT_DATETIME");
				// Uses the local clock when the receipt is built, separate from RECEIPT_DATETIME.
				// Building the same row twice changes only this value.
				attribute.Value = DateTime.Now.ToString("s");
				element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("PAPER_CUT_IND");
                attribute.Value = "1";
                element_summary_info.Attributes.Append(attribute);

                // The TITLE_n and HEADING_n attributes are looked up by name, not by their text.
                // Add new labels under the next free number instead of renumbering existing ones.
                attribute = doc.CreateAttribute("TITLE_1");
                attribute.Value = "Total Cash In Drawer";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("TITLE_2");
                attribute.Value = "Total Cash Register Sales";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("TITLE_3");
                attribute.Value = "Employee Totals";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("TITLE_4");
                attribute.Value = "Sales By Hour";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("TITLE_5");
                attribute.Value = "Drawer Open Report";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("TITLE_6");
                // This is the only title computed from the data, set from the transaction-type
                // check above.
                attribute.Value = xOutZOut;
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("TITLE_7");
                attribute.Value = "Cash Count";
                element_summary_info.Attributes.Append(attribute);
                
                attribute = doc.CreateAttribute("TITLE_8");
                attribute.Value = "Total Cash Count";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("TITLE_9");
                attribute.Value = "Over/Under";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("TITLE_10");
                attribute.Value = "POS Receive Payments";
                element_summary_info.Attributes.Append(attribute);

                // Some heading texts repeat under different numbers (Checks, Currency, QTY,
                // AMOUNT). Each number is a separate attribute and is read independently.
                attribute = doc.CreateAttribute("HEADING_1");
                attribute.Value = "Opening Balance";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_2");
                attribute.Value = "Cash Sales";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_3");
                attribute.Value = "Checks";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_4");
                attribute.Value = "Currency";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_5");
                attribute.Value = "Receive Payments";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_6");
                attribute.Value = "Checks";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_7");
                attribute.Value = "Currency";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_8");
                attribute.Value = "Total Cash In Drawer";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_9");
                attribute.Value = "Sales";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_10");
                attribute.Value = "Refunds";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_11");
                attribute.Value = "Voids";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_12");
                attribute.Value = "Cash";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_13");
                attribute.Value = "Total Cash Sales";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_14");
                attribute.Value = "Credit Card";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_15");
                attribute.Value = "Total CC Sales";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_16");
                attribute.Value = "House Charge";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_17");
                attribute.Value = "Total Charge Sales";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_18");
                attribute.Value = "Total Sales";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_19");
                attribute.Value = "Credit Card Pending";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_20");
                attribute.Value = "Credit Card Unapproved";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_21");
                attribute.Value = "Gift Certificates Redeemed";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_22");
                attribute.Value = "Paid Outs/Ins";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_23");
                attribute.Value = "Receive Payments";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_24");
                attribute.Value = "EMPLOYEE";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_25");
                attribute.Value = "QTY";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_26");
                attribute.Value = "AMOUNT";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_27");
                attribute.Value = "QTY";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_28");
                attribute.Value = "AMOUNT";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_29");
                attribute.Value = "Terminal:";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_30");
                attribute.Value = "Session:";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_31");
                attribute.Value = "Print Date:";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_32");
                attribute.Value = "Print Time:";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_33");
                attribute.Value = "Debit Card";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_34");
                attribute.Value = "Total Debit Sales";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_35");
                attribute.Value = "Debit Card Unapproved";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_36");
                attribute.Value = "Currency Count";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_37");
                attribute.Value = "Check Count";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_38");
                attribute.Value = "Total Payments";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_39");
                attribute.Value = "Gift Certificate";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_40");
                attribute.Value = "Cash & Check";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_19");
                attribute.Value = "Credit Card Pending";
                element_summary_info.Attributes.Append(attribute);

                // The gift-card headings take the next free numbers after HEADING_40, so they sit
                // out of visual order next to the credit and debit headings.
                attribute = doc.CreateAttribute("HEADING_41");
                attribute.Value = "Gift Card";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_42");
                attribute.Value = "Total GC Sales";
                element_summary_info.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_43");
                attribute.Value = "Gift Card Unapproved";
                element_summary_info.Attributes.Append(attribute);

            }
            catch (MercuryException me)
            {
                Log.Write(LogLevel.FATAL, "Error Building End of Day Receipt info node.", me);
                throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.FATAL, "Error Building End of Day Receipt info node.", ex);
                throw new MercuryException(MercuryErrorCode.UNCLASSIFIED_ERROR, ex);
            }

            return element_summary_info;
        }

        /// <summary>
        /// Assembles the summary_info element. Its children come in a fixed order: store info,
        /// receipt info, cash in drawer, register sales, then the optional employee and hourly
        /// sections. Only the first row of the count table is used, and any further rows are
        /// ignored. posReceiptDataRow feeds only the store info builder.
        /// </summary>
        private XmlElement Build_Summary_Info_Node(XmlDocument doc, 
            int sessionID,
            POSReceiptDataSet.POSReceiptDataRow posReceiptDataRow,
            EndOfDayCountInfoDataSet endOfDayCount,
            EndOfDayEmployeeInfoDataSet endOfDayEmployee,
            EndOfDayHourlyInfoDataSet endOfDayHourly)
        {
            XmlElement element_summary_info;
            // This read happens before the try, so an empty count table throws
            // IndexOutOfRangeException straight to the caller, unlogged and unwrapped. An invalid
            // row type fails the cast in the same way.
            EndOfDayCountInfoDataSet.GetEndOfDayCountInfoRow dataRow = (EndOfDayCountInfoDataSet.GetEndOfDayCountInfoRow)endOfDayCount.GetEndOfDayCountInfo.Rows[0];

            try
            {
                element_summary_info = doc.CreateElement("summary_info");
                // Each sub-builder already logs its own failures and rethrows a MercuryException.
                // The first catch below logs it again and rewraps it with the same error code, so
                // one fault produces a log entry at each level.
                element_summary_info.AppendChild(Build_Store_Info_Node(doc, posReceiptDataRow));
                element_summary_info.AppendChild(Build_End_Of_Day_Receipt_Info_Node(doc, sessionID, dataRow));
                element_summary_info.AppendChild(Build_Cash_In_Drawer_Node(doc, dataRow));
                element_summary_info.AppendChild(Build_Cash_Register_Sales_Node(doc, dataRow));

                // With no employee rows, the employee section is left out entirely rather than
                // emitted empty.
                if (endOfDayEmployee.GetEndOfDayEmployeeInfo.Rows.Count > 0)
                {
                    element_summary_info.AppendChild(Build_Summary_By_Employee_Node(doc, endOfDayEmployee));   
                }

                // Likewise, an empty hourly table omits the hourly section.
                if (endOfDayHourly.GetEndOfDayHourlyInfo.Rows.Count > 0)
                {
                    element_summary_info.AppendChild(Build_Summary_By_Hour_Node(doc, endOfDayHourly));
                }
            }
            catch (MercuryException me)
            {
                Log.Write(LogLevel.FATAL, "Error Building Summary info node.", me);
                throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.FATAL, "Error Building Summary info node.", ex);
                throw new MercuryException(MercuryErrorCode.UNCLASSIFIED_ERROR, ex);
            }

            return element_summary_info;
        }

        #endregion

        #region POS Terminals 
       /// <summary>
	/// Gets list of POS Terminals.
	/// </summary>
        /// <returns>String of POS Terminal list in XML format.</returns>
        public string GetPOSTerminalList()
        {
            // The method always returns a string, with three outcomes. It is the terminal XML when
            // there are rows, an error-XML string with DB_NOT_FOUND when the set is empty, or an
            // error-XML string with SERVICE_LAYER_UNEXPECTED_FAIL when the set is null. Callers
            // must parse the result to tell success from these cases, while exceptions are still
            // thrown.
            string POSTerminalListXMLString = string.Empty;
            POSTerminalDataSet POSTerminalList = null;

            try 
            {
                // Failures here have already been logged and wrapped by GetPOSTerminalListData.
                // The catches below log them again and rewrap them.
                POSTerminalList = GetPOSTerminalListData();

                if(POSTerminalList != null)
                {
                    if(POSTerminalList.POSTerminal.Rows.Count > 0)
                    {
                        POSTerminalListXMLString = ConvertPOSTerminalListDatasetToXML(POSTerminalList);
                    }
                    else
                    {
                        // Zero terminals is reported as a not-found error string, not as an empty
                        // pos_terminals element.
                        POSTerminalListXMLString = MercuryErrorXML.FormatMercuryXMLError("No Records Found", MercuryErrorXML.DB_NOT_FOUND);
                    }
                }
                else
                {
                    // A null data set from the service becomes an error string rather than an
                    // exception.
                    POSTerminalListXMLString = MercuryErrorXML.FormatMercuryXMLError("POSTerminalList dataset is null.", MercuryErrorXML.SERVICE_LAYER_UNEXPECTED_FAIL);
                }

            }
            catch (MercuryException me)
            {
                Log.Write(LogLevel.FATAL, "Error gettting POS Terminal list", me);
                throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.FATAL, "Error gettting POS Terminal list", ex);
                // Here, non-Mercury exceptions map to UNKNOWN_ERROR, whereas the XML builders in
                // this file use UNCLASSIFIED_ERROR.
                throw new MercuryException(MercuryErrorCode.UNKNOWN_ERROR, ex);
            }

            return POSTerminalListXMLString;
        }

        /// <summary>
        /// Gets POS Terminal list from datasource.
        /// </summary>
        public POSTerminalDataSet GetPOSTerminalListData()
        {
             // Whatever the service returns, including null, is passed back unchanged.
             // GetPOSTerminalList handles the null case.
             POSTerminalDataSet terminalDataSet = null;

            try 
            {
                // Each call goes to _orderEntryService. Nothing here caches the result.
                terminalDataSet = _orderEntryService.GetPOSTerminalList();
            }
            catch (MercuryException me)
            {
                Log.Write(LogLevel.FATAL, "Error getting POS Terminal list", me);
                throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.FATAL, "Error getting POS Terminal list", ex);
                throw new MercuryException(MercuryErrorCode.UNKNOWN_ERROR, ex);
            }

            return terminalDataSet;
        }
	
        /// <summary>
        /// Serializes the terminal set into a pos_terminals root with one pos_terminal child per
        /// row, in the table's row order. It returns an empty string when dataSet is null.
        /// </summary>
        private string ConvertPOSTerminalListDatasetToXML(POSTerminalDataSet dataSet)
        {
            string returnXml = string.Empty;

            try
            {
                if(dataSet != null)
                {

                    XmlDocument doc = new XmlDocument();
                    XmlElement element_posTerminalList = doc.CreateElement("pos_terminals");
                    // The namespace comes from the
                    // XMLSCHEMA_NAMESPACE_MSG_POS_GET_TERMINAL_LIST_XML_RESP constant and is
                    // written as an xmlns attribute on the root element.
                    XmlAttribute attribute = doc.CreateAttribute("xmlns");
                    attribute.Value = XMLSCHEMA_NAMESPACE_MSG_POS_GET_TERMINAL_LIST_XML_RESP;
                    element_posTerminalList.Attributes.Append(attribute);
		
                    XmlElement element_posTerminal;

                    // Loop throught resultset and build xml document.
                    foreach(POSTerminalDataSet.POSTerminalRow posTerminal in dataSet.POSTerminal)
                    {
                        element_posTerminal = doc.CreateElement("pos_terminal");

                        attribute = doc.CreateAttribute("POS_TERMINAL_ID");
                        attribute.Value = posTerminal.TERMINAL_ID.ToString();
                        element_posTerminal.Attributes.Append(attribute);

                        // When SESSION_ID is null, POS_SESSION_ID is left out entirely. A reader
                        // must treat a missing attribute as "no session", which differs from how
                        // NIC_ADDRESS is handled below.
                        if(!posTerminal.IsSESSION_IDNull())
                        {
                            attribute = doc.CreateAttribute("POS_SESSION_ID");
                            attribute.Value = posTerminal.SESSION_ID.ToString();
                            element_posTerminal.Attributes.Append(attribute);
                        }

                        attribute = doc.CreateAttribute("HOST_NAME");
                        // HOST_NAME has no null check. A DBNull value throws from the typed
                        // accessor, and the whole list fails with UNCLASSIFIED_ERROR instead of
                        // skipping that terminal.
                        attribute.Value = posTerminal.HOST_NAME;
                        element_posTerminal.Attributes.Append(attribute);

                        attribute = doc.CreateAttribute("NIC_ADDRESS");
                        // NIC_ADDRESS is always present. A null address is written as an empty
                        // string, so readers see NIC_ADDRESS="" rather than a missing attribute.
                        if(!posTerminal.IsNIC_ADDRESSNull())
                        {
                            attribute.Value = posTerminal.NIC_ADDRESS;
                        }
                        else
                        {
                            attribute.Value = string.Empty;
                        }
                        element_posTerminal.Attributes.Append(attribute);

                        element_posTerminalList.AppendChild(element_posTerminal);
                    }

                    // The root is attached once, after all children are built, so the document has
                    // exactly one root element.
                    doc.AppendChild(element_posTerminalList);
                    // OuterXml includes no XML declaration, because none was added to the
                    // document.
                    returnXml = doc.OuterXml;
                    doc = null;
                }
            }
            catch (Exception ex)   
            {
                // This catch takes every exception, MercuryException included, and logs at
                // EMERGENCY. Any Mercury error code raised inside is therefore replaced by
                // UNCLASSIFIED_ERROR.
                Log.Write(LogLevel.EMERGENCY, "Error building POS Terminal List return xml.", ex);
                throw new MercuryException(MercuryErrorCode.UNCLASSIFIED_ERROR, ex);
            }

            // Empty only when dataSet was null. GetPOSTerminalList calls this method only with a
            // non-null set that has rows.
            return returnXml;
        }
        #endregion



	}


	

}
