/*
 * Builds the XML fragments and the complete sale-receipt document for a point-of-sale receipt,
 * reading sale, payment, ticket and item data through the class's data-access helpers.
 * GetSale_Receipt_From_Server_Schema is the entry point here. It creates one XmlDocument and asks
 * the store, item-receipt, credit-card, house-charge and gift-card builders for elements in that
 * same document. It then attaches them under a sale_receipt root and returns the serialized text.
 * Every builder is handed the shared XmlDocument because a node created by one document cannot be
 * appended into another. The open-drawer and end-of-day builders follow the same pattern, nesting
 * one child element per data row, and every builder logs a failure and rethrows it as
 * MercuryException, keeping an inner MercuryException's error code and using DataAccessError for
 * anything else.
 */
using System;
using System.Data;
using System.Xml.XPath;
using System.Web;
using System.Xml;
using System.Xml.Xsl;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Components;
using CALBETEC.Mercury.Components.OrderEntryClient.OrderEntryWebSvc;

namespace CALBETEC.Mercury.Components.OrderEntryClient
{
    public partial class OrderEntryClient : MercuryComponentBase
    {
        #region Local Methods

        /// <summary>
        /// Build the item receipt for the XML that will be sent to the O/E component.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="dataRow"></param>
        /// <param name="isZOutXOut"></param>
        /// <returns></returns>
        private XmlElement Build_Item_Receipt_Node(XmlDocument doc, POSReceiptDataSet.POSReceiptDataRow dataRow, bool isZOutXOut)
        {
            // Returns an item_receipt element whose attributes hold the sale totals, tenders,
            // change and any status banner, followed by an info child and, when product rows
            // exist, an items child. The element is assigned only inside the try block and every
            // catch rethrows, so the final return is reached only after a successful build.
            XmlElement element;
            XmlAttribute attribute;
            // These flags let the delivery and relay attributes be omitted entirely when no
            // matching item rows exist, instead of being written as zero.
            bool hasDeliveryCharges = false;
            bool hasRelayCharges = false;
            decimal ticketAmt = 0.0M;
            decimal subtotal = 0.0M;
            decimal deliveryCharges = 0.0M;
            decimal relayCharges = 0.0M;
            decimal totalAmtDue = 0.0M;
            try
            {
                // True only when the sale status equals CancelledVoided; later it is combined with
                // the transaction type to decide whether a cancelled or voided banner is written.
                bool isSaleStatusVoided = (dataRow.SALE_STATUS_ID == (int)SaleStatusEnum.CancelledVoided) ? true : false;
                int saleID = dataRow.SALE_ID;
                int posTransactionTypeID = dataRow.POS_TRANSACTION_TYP_ID;
                // Payments, tickets and items are looked up separately by sale id; their results
                // are used only within this method.
                PaymentDataSet payments = GetPayments(saleID);
                TicketDataSet tickets = GetTickets(saleID);
                ItemDataSet items = GetItemsPerSale(saleID);
                // These are column names, not values: they are spliced into the DataTable.Select
                // filter string further down so the filter follows the typed dataset's column
                // names.
                string productStatementID = items._Item.PRODUCT_STATEMENT_CATEGORY_IDColumn.ColumnName;
                string itemType = items._Item.ITEM_TYPColumn.ColumnName;

                // Splits item amounts by category for product rows. Example: product rows in
                // category 1 for 20.00, category 4 for 5.00 and category 3 for 3.00, plus a
                // non-product row for 2.00, give subtotal 20.00, deliveryCharges 5.00,
                // relayCharges 3.00 and totalAmtDue 30.00.
                foreach (ItemDataSet._ItemRow item in items._Item)
                {
                    if (item.PRODUCT_STATEMENT_CATEGORY_ID != 3 && item.PRODUCT_STATEMENT_CATEGORY_ID != 4 && item.ITEM_TYP == ITEM_TYPE_PRODUCT)
                    {
                        subtotal = subtotal + item.LINE_ITEM_AMT;
                    }
                    else if (item.PRODUCT_STATEMENT_CATEGORY_ID == 4 && item.ITEM_TYP == ITEM_TYPE_PRODUCT)
                    {
                        hasDeliveryCharges = true;
                        deliveryCharges = deliveryCharges + item.LINE_ITEM_AMT;
                    }
                    else if (item.PRODUCT_STATEMENT_CATEGORY_ID == 3 && item.ITEM_TYP == ITEM_TYPE_PRODUCT)
                    {
                        hasRelayCharges = true;
                        relayCharges = relayCharges + item.LINE_ITEM_AMT;
                    }
                    // Runs for every row whatever its type or category, so TOTAL_AMOUNT_DUE also
                    // includes amounts kept out of the subtotal and the two charge buckets. The
                    // tax amounts come from dataRow and are not added here.
                    totalAmtDue = totalAmtDue + item.LINE_ITEM_AMT;
                }
                // Net ticket amount for the sale; only its sign is used, to detect a refund.
                foreach (TicketDataSet.TicketRow ticket in tickets.Ticket)
                {
                    ticketAmt = ticketAmt + ticket.AMT;
                }

                #region item_receipt_info node
                // A net negative ticket amount marks the receipt as a refund; a total of exactly
                // zero does not.
                bool isRefundTicket = (ticketAmt < 0) ? true : false;

                // Item Receipt
                element = doc.CreateElement("item_receipt");
                attribute = doc.CreateAttribute("SALE_ID");
                attribute.Value = dataRow.SALE_ID.ToString();
                element.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("SUB_TOTAL");
                // decimal.ToString() without a format uses the current thread culture and keeps
                // the value's stored scale, so 20.50M is written with two decimals.
                attribute.Value = subtotal.ToString();
                element.Attributes.Append(attribute);

                // DELIVERY_CHARGES and RELAY_CHARGES appear only when at least one item row fell
                // into their category, even if those rows sum to zero.
                if (hasDeliveryCharges)
                {
                    attribute = doc.CreateAttribute("DELIVERY_CHARGES");
                    attribute.Value = deliveryCharges.ToString();
                    element.Attributes.Append(attribute);
                }

                if (hasRelayCharges)
                {
                    attribute = doc.CreateAttribute("RELAY_CHARGES");
                    attribute.Value = relayCharges.ToString();
                    element.Attributes.Append(attribute);
                }

                // Both tax attributes are always written, taken directly from the receipt row.
                attribute = doc.CreateAttribute("SALES_TAX_1");
                attribute.Value = dataRow.TAX_1_AMT.ToString();
                element.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("SALES_TAX_2");
                attribute.Value = dataRow.TAX_2_AMT.ToString();
                element.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("TOTAL_AMOUNT_DUE");
                attribute.Value = totalAmtDue.ToString();
                element.Attributes.Append(attribute);

                {
                    // Running totals per tender type; each case below rewrites its attribute after
                    // every matching payment row.
                    decimal cashPayment = 0.0M;
                    decimal checkPayment = 0.0M;
                    decimal giftCertPayment = 0.0M;
                    decimal ccPayment = 0.0M;
                    decimal debitPayment = 0.0M;
                    decimal housePayment = 0.0M;
                    decimal giftCardPayment = 0.0M;
                    decimal changeDue = 0.0M;

                    // XmlAttributeCollection.Append replaces an existing attribute of the same
                    // name and moves it to the end, so each tender attribute ends up holding the
                    // full running total for its type. Example: cash rows of 50.00 and 20.00 leave
                    // one CASH_TENDERED of 70.00. A payment type with no rows gets no attribute,
                    // and type ids not listed in the switch are ignored.
                    foreach (PaymentDataSet.PaymentRow paymentRow in payments.Payment)
                    {
                        switch (paymentRow.PAYMENT_TYP_ID)
                        {
                            case (int)PAYMENT_METHOD.CASH:
                                // A negative cash row is treated as change given back. Its amount
                                // is negated into changeDue and not added to CASH_TENDERED.
                                // Example: cash rows 50.00 and -12.50 give CASH_TENDERED 50.00 and
                                // CHANGE_DUE 12.50. changeDue is assigned, not summed, so with
                                // several negative cash rows the last one read sets the value.
                                if (paymentRow.AMT < 0)
                                {
                                    changeDue = paymentRow.AMT * -1;
                                }
                                else
                                {
                                    cashPayment = cashPayment + paymentRow.AMT;
                                    attribute = doc.CreateAttribute("CASH_TENDERED");
                                    attribute.Value = cashPayment.ToString();
                                    element.Attributes.Append(attribute);
                                }

                                break;

                            case (int)PAYMENT_METHOD.CHECK:
                                checkPayment = checkPayment + paymentRow.AMT;
                                attribute = doc.CreateAttribute("CHECK_TENDERED");
                                attribute.Value = checkPayment.ToString();
                                element.Attributes.Append(attribute);
                                break;

                            case (int)PAYMENT_METHOD.GIFT_CERT:
                                giftCertPayment = giftCertPayment + paymentRow.AMT;
                                attribute = doc.CreateAttribute("GIFT_CERTS_TENDERED");
                                attribute.Value = giftCertPayment.ToString();
                                element.Attributes.Append(attribute);
                                break;

                            case (int)PAYMENT_METHOD.CREDIT:
                                ccPayment = ccPayment + paymentRow.AMT;
                                attribute = doc.CreateAttribute("CC_TENDERED");
                                attribute.Value = ccPayment.ToString();
                                element.Attributes.Append(attribute);
                                break;

                            case (int)PAYMENT_METHOD.DEBIT:
                                debitPayment = debitPayment + paymentRow.AMT;
                                attribute = doc.CreateAttribute("DEBIT_TENDERED");
                                attribute.Value = debitPayment.ToString();
                                element.Attributes.Append(attribute);
                                break;

                            case (int)PAYMENT_METHOD.HOUSE:
                                housePayment = housePayment + paymentRow.AMT;
                                attribute = doc.CreateAttribute("CHARGE_TO_HOUSE");
                                attribute.Value = housePayment.ToString();
                                element.Attributes.Append(attribute);
                                break;

                            case (int)PAYMENT_METHOD.GIFT_CARD:
                                giftCardPayment = giftCardPayment + paymentRow.AMT;
                                attribute = doc.CreateAttribute("GIFT_CARDS_TENDERED");
                                attribute.Value = giftCardPayment.ToString();
                                element.Attributes.Append(attribute);
                                break;
                        }
                    }
                    // Unlike the tender attributes, CHANGE_DUE is always written, as 0 when no
                    // negative cash row exists.
                    attribute = doc.CreateAttribute("CHANGE_DUE");
                    attribute.Value = changeDue.ToString();
                    element.Attributes.Append(attribute);

                    // && binds tighter than ||, so the banner is written when the transaction type
                    // is cancelled or voided and the sale status is CancelledVoided, or whenever
                    // the ticket total is negative. A cancelled or voided transaction with any
                    // other sale status and a non-negative ticket total gets no banner.
                    if ((posTransactionTypeID == (int)TRANSACTION_TYPE.CANCELLED || posTransactionTypeID == (int)TRANSACTION_TYPE.VOIDED) && isSaleStatusVoided != false
                        || isRefundTicket == true)
                    {
                        attribute = doc.CreateAttribute("CANCELLED_STATUS_MSG");
                        // Refund is checked first, so a negative ticket total shows ***REFUND***
                        // even on a cancelled or voided transaction; otherwise the transaction
                        // type chooses between the two remaining texts.
                        if (isRefundTicket)
                        {
                            attribute.Value = "***REFUND***";
                        }
                        else if (posTransactionTypeID == (int)TRANSACTION_TYPE.CANCELLED)
                        {
                            attribute.Value = "***CANCELLED***";
                        }
                        else
                        {
                            attribute.Value = "***VOIDED***";
                        }
                        element.Attributes.Append(attribute);
                    }

                    /**********************************************************
                    ** Build item receipt info and items nodes
                    ***********************************************************/
                    element.AppendChild(Build_Item_Receipt_Info_Node(doc, dataRow, isZOutXOut));

                    {
                        // DataTable.Select filter in DataColumn expression syntax: category
                        // neither 3 nor 4 and item type equal to the literal 'P', built from the
                        // column names read earlier.
                        string query = productStatementID + " <> 3 AND " + productStatementID + " <> 4 AND " + itemType + " = 'P'";
                        // The cast to the typed array works because a typed table's Select creates
                        // its result array with the table's own row type.
                        ItemDataSet._ItemRow[] itemRows = (ItemDataSet._ItemRow[])items._Item.Select(query);
                        // When no row matches, the items child is left out instead of being
                        // appended empty.
                        if (itemRows.Length > 0)
                        {
                            element.AppendChild(Build_Items_Node(doc, itemRows, dataRow));
                        }
                    }

                    #endregion
                }
            }
            catch (MercuryException me)
            {
                // Rewrapping keeps the inner error code while adding this method's log entry; the
                // same pattern repeats in the other builders.
                Log.Write(LogLevel.ERROR, "Error Building Item Receipt Node.", me);
                throw new MercuryException((MercuryErrorCode)me.ErrorID, me);

            }
            catch (Exception e)
            {
                Log.Write(LogLevel.ERROR, "Error Building Item Receipt Node.", e);
                // Any other failure, including an exception from the data lookups, reaches callers
                // as DataAccessError.
                throw new MercuryException(MercuryErrorCode.DataAccessError, e);
            }
            return element;
        }


        /// <summary>
        /// Build the House Charge Receipts, house_charge_receipt_info and house_charge nodes
        /// for the XML that will be sent to the O/E component.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="paymentRow"></param>
        /// <param name="dataRow"></param>
        /// <returns></returns>
        private XmlElement Build_House_Charge_Receipts_Node(XmlDocument doc, PaymentDataSet.PaymentRow paymentRow, POSReceiptDataSet.POSReceiptDataRow dataRow)
        {
            try
            {
                // Copies the account fields off the receipt row so the per-payment builder takes
                // only plain values; each call yields one house_charge_receipt element for the
                // given payment row.
                int saleTypeID = dataRow.SALE_TYPE_ID;
                string accountName = dataRow.ACCOUNT_NAME;
                string accountNum = dataRow.ACCOUNT_NUMBER;
                return Build_House_Charge_Receipt_Node(doc, saleTypeID, accountName, accountNum, paymentRow);
            }
            catch (MercuryException me)
            {
                Log.Write(LogLevel.ERROR, "Error Building House Charge Receipts.", me);
                throw new MercuryException((MercuryErrorCode)me.ErrorID, me);

            }
            catch (Exception e)
            {
                Log.Write(LogLevel.ERROR, "Error Building House Charge Receipts Node.", e);
                throw new MercuryException(MercuryErrorCode.DataAccessError, e);
            }
        }

        /// <summary>
        /// Build the House Charge Receipts, house_charge_receipt_info node
        /// for the XML that will be sent to the O/E component.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="dataRow"></param>
        /// <returns></returns>
        private XmlElement Build_House_Charge_Receipt_Info_Node(XmlDocument doc, POSReceiptDataSet.POSReceiptDataRow dataRow)
        {
            // Builds the header shared by all house-charge receipts of a sale. It holds the copy
            // count, the receipt and print times, terminal, session, employee and trailer, plus
            // eleven fixed label strings, HEADING_1 to HEADING_11, for the printed layout. Only a
            // general catch exists, so even a MercuryException leaves this method as
            // DataAccessError.
            XmlElement element;
            try
            {
                element = doc.CreateElement("house_charge_receipt_info");
                XmlAttribute attribute = doc.CreateAttribute("NUM_COPIES");
                attribute.Value = dataRow.NUM_HOUSE_RECEIPTS.ToString();
                element.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("RECEIPT_DATETIME");
                // The "s" format writes the sortable pattern, date and time separated by T with no
                // time-zone suffix, from the value as stored in the row.
                attribute.Value = dataRow.RECEIPT_DATETIME.ToString("s");
                element.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("TERMINAL_ID");
                attribute.Value = dataRow.TERMINAL_ID.ToString();
                element.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("SESSION_ID");
                attribute.Value = dataRow.POS_SESSION_ID.ToString();
                element.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("EMPLOYEE_NAME");
                attribute.Value = dataRow.EMPLOYEE_NAME;
                element.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("PRINT_DATETIME");
                // Print time is the local clock of the machine building the XML at the moment of
                // the call, not a value from the data.
                attribute.Value = DateTime.Now.ToString("s");
                element.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("TRAILER");
                attribute.Value = dataRow.RECEIPT_TRAILER;
                element.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_1");
                attribute.Value = "Date:";
                element.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_2");
                attribute.Value = "Time:";
                element.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_3");
                attribute.Value = "Order Number:";
                element.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_4");
                attribute.Value = "Charge to House:";
                element.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_5");
                attribute.Value = "Name on Account:";
                element.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_6");
                attribute.Value = "House Account #:";
                element.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_7");
                attribute.Value = "Signature";
                element.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_8");
                attribute.Value = "Terminal:";
                element.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_9");
                attribute.Value = "Session:";
                element.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_10");
                attribute.Value = "Print Date:";
                element.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HEADING_11");
                attribute.Value = "Print Time:";
                element.Attributes.Append(attribute);



            }
            catch (Exception e)
            {
                Log.Write(LogLevel.ERROR, "Error Building House Charge Receipt Info Node.", e);
                throw new MercuryException(MercuryErrorCode.DataAccessError, e);
            }
            return element;
        }
        /// <summary>
        /// Build the House Charge Receipts, house_charge_receipt node
        /// for the XML that will be sent to the O/E component.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="saleTypeID"></param>
        /// <param name="accountName"></param>
        /// <param name="accountNum"></param>
        /// <param name="paymentDataRow"></param>
        /// <returns></returns>
        private XmlElement Build_House_Charge_Receipt_Node(XmlDocument doc, int saleTypeID, string accountName, string accountNum
                                                           , PaymentDataSet.PaymentRow paymentDataRow)
        {
            // Describes one house-account payment. Its sale id and amount come from the payment
            // row, and the account name and number come from the caller.
            XmlElement element;
            try
            {
                element = doc.CreateElement("house_charge_receipt");
                XmlAttribute attribute = doc.CreateAttribute("SALE_ID");
                attribute.Value = paymentDataRow.SALE_ID.ToString();
                element.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("CHARGE_TO_HOUSE");
                // This is the amount of this single payment row, not a sum, so several house
                // payments produce several elements.
                attribute.Value = paymentDataRow.AMT.ToString();
                element.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("NAME_ON_ACCOUNT");
                attribute.Value = accountName;
                element.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HOUSE_ACCOUNT_NUMBER");
                attribute.Value = accountNum;
                element.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("SUPPRESS_ORDER_NUMBER_IND");
                // Sale types PAYMENT and REFUND set the indicator to "1" and every other type
                // writes "0", so the attribute is always present.
                if (saleTypeID == (int)SALE_TYPE.PAYMENT || saleTypeID == (int)SALE_TYPE.REFUND)
                {
                    attribute.Value = "1";
                }
                else
                {
                    attribute.Value = "0";
                }
                element.Attributes.Append(attribute);
            }
            catch (Exception e)
            {
                Log.Write(LogLevel.ERROR, "Error Building House Charge Receipt Node.", e);
                throw new MercuryException(MercuryErrorCode.DataAccessError, e);
            }
            return element;
        }
        /// <summary>
        /// Build the House Charge node
        /// for the XML that will be sent to the O/E component.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="housePayments"></param>
        /// <param name="dataRow"></param>
        /// <returns></returns>
        private XmlElement Build_House_Charge_Node(XmlDocument doc, PaymentDataSet housePayments, POSReceiptDataSet.POSReceiptDataRow dataRow)
        {
            // Wraps one house_charge_receipt per row of housePayments under house_charge_receipts,
            // in row order; an empty table yields an empty element. No payment-type check happens
            // here, because the caller passes a dataset already filtered to house payments.
            XmlElement element;
            try
            {
                element = doc.CreateElement("house_charge_receipts");
                foreach (PaymentDataSet.PaymentRow paymentRow in housePayments.Payment)
                {
                    element.AppendChild(Build_House_Charge_Receipts_Node(doc, paymentRow, dataRow));
                }
            }
            catch (MercuryException me)
            {
                Log.Write(LogLevel.ERROR, "Error Building House Charge Node.", me);
                throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
            }
            catch (Exception e)
            {
                Log.Write(LogLevel.ERROR, "Error Building House Charge Node.", e);
                throw new MercuryException(MercuryErrorCode.DataAccessError, e);
            }
            return element;
        }

        /// <summary>
        /// Build the XML for the receipt info that will be used in printing the receipt
        /// that when on the server.
        /// </summary>
        /// <param name="dataRow"></param>
        /// <param name="isZOutXOut"></param>
        /// <returns></returns>
        private string GetSale_Receipt_From_Server_Schema(POSReceiptDataSet.POSReceiptDataRow dataRow, bool isZOutXOut)
        {
            string xml = "";
            // These flags decide which optional sections follow the item receipt; all of them stay
            // false for Z-out/X-out receipts and for cancelled or voided transactions.
            bool doesHaveCreditCardPayment = false;
            bool doesHaveHousePayment = false;
            bool doesHaveGiftCardPayment = false;
            // IN-35
            bool doesHaveWireInTicket = false;

            try
            {
                // For returning payments
                PaymentDataSet payments = GetPayments(dataRow.SALE_ID);
                // IN-35
                TicketDataSet tickets = GetTickets(dataRow.SALE_ID);
                // True when at least one ticket has WIRE_IN_IND = 1. Such sales get no
                // house-charge or gift-card section even when those payments exist.
                doesHaveWireInTicket = (tickets.Ticket.Select(tickets.Ticket.WIRE_IN_INDColumn.ColumnName +" = 1").Length > 0);
                // Every builder below receives this document, because XmlNode.AppendChild rejects
                // a node created by a different XmlDocument.
                XmlDocument doc = new XmlDocument();
                XmlElement element = doc.CreateElement("sale_receipt");
                // The schema namespace is written as an ordinary xmlns attribute on the root; the
                // child elements are created without a namespace URI.
                XmlAttribute attribute = doc.CreateAttribute("xmlns");
                attribute.Value = XMLSCHEMA_RECEIPT_SALE_SCHEMA;
                element.Attributes.Append(attribute);
                // Child order is fixed here: store info first, then the item receipt, then the
                // credit-card, house-charge and gift-card sections as flagged.
                element.AppendChild(Build_Store_Info_Node(doc, dataRow));
                element.AppendChild(Build_Item_Receipt_Node(doc, dataRow, isZOutXOut));


                // Optional sections are considered only when isZOutXOut is false and the
                // transaction type is neither cancelled nor voided.
                if (!isZOutXOut && dataRow.POS_TRANSACTION_TYP_ID != (int)TRANSACTION_TYPE.CANCELLED
                    && dataRow.POS_TRANSACTION_TYP_ID != (int)TRANSACTION_TYPE.VOIDED)
                {
                    foreach (PaymentDataSet.PaymentRow paymentRow in payments.Payment)
                    {
                        // Only credit payments with PROCESSED_IND equal to 1 trigger the
                        // credit-card section, and any single such row is enough.
                        if (paymentRow.PAYMENT_TYP_ID == (int)PAYMENT_METHOD.CREDIT && paymentRow.PROCESSED_IND == 1)
                        {
                            doesHaveCreditCardPayment = true;
                        }

                        // IN-35, not to display House Receipt if it's a wire in order
                        if (paymentRow.PAYMENT_TYP_ID == (int)PAYMENT_METHOD.HOUSE && doesHaveWireInTicket == false)
                        {
                            doesHaveHousePayment = true;
                        }
                        // IN-35, not to display Gift Card Receipt if it's a wire in order
                        if (paymentRow.PAYMENT_TYP_ID == (int)PAYMENT_METHOD.GIFT_CARD && doesHaveWireInTicket == false)
                        {
                            doesHaveGiftCardPayment = true;
                        }
                    
                    
                    
                    }

                }

                if (doesHaveCreditCardPayment)
                {
                    // The credit-card builder receives the receipt row, not the payment rows.
                    XmlNode node = Build_Credit_Card_Node(doc, dataRow);
                    element.AppendChild(node);
                }

                if (doesHaveHousePayment)
                {
                    // The filter embeds the enum's numeric value as a literal in DataTable.Select
                    // syntax.
                    string query = String.Format("PAYMENT_TYP_ID = {0}", (int)PAYMENT_METHOD.HOUSE);
                    PaymentDataSet.PaymentRow[] rows = (PaymentDataSet.PaymentRow[])payments.Payment.Select(query);
                    // DataSet.Merge copies the selected rows into a fresh dataset, so the
                    // house-charge builder can enumerate just those payments through the typed
                    // Payment table.
                    PaymentDataSet housePayments = new PaymentDataSet();
                    housePayments.Merge(rows);

                    // House Charge Receipts header
                    XmlElement houseChargeElement = doc.CreateElement("house_charge");
                    // The info header is appended before the receipt list, giving house_charge
                    // containing house_charge_receipt_info and then house_charge_receipts.
                    houseChargeElement.AppendChild(Build_House_Charge_Receipt_Info_Node(doc, dataRow));
                    houseChargeElement.AppendChild(Build_House_Charge_Node(doc, housePayments, dataRow));


                    element.AppendChild(houseChargeElement);
                }

                // For Gift_Card_Receipts header
                if (doesHaveGiftCardPayment)
                {
                    // Filtering works the same way as for house payments. Here, though, the
                    // section element itself comes from Build_Gift_Card_Node, and the info and
                    // receipts nodes are appended inside it.
                    string query = String.Format("PAYMENT_TYP_ID = {0}", (int)PAYMENT_METHOD.GIFT_CARD);
                    PaymentDataSet.PaymentRow[] rows = (PaymentDataSet.PaymentRow[])payments.Payment.Select(query);
                    PaymentDataSet giftCardPayments = new PaymentDataSet();
                    giftCardPayments.Merge(rows);

                    XmlNode node = Build_Gift_Card_Node(doc, dataRow);
                    node.AppendChild(Build_Gift_Card_Receipt_Info_Node(doc, dataRow));
                    node.AppendChild(Build_Gift_Card_Receipts_Node(doc, giftCardPayments, dataRow));
                    element.AppendChild(node);
                }
               
                // The root is attached only after all its children are built; OuterXml then
                // serializes the document, with no XML declaration since none was added.
                doc.AppendChild(element);
                xml = doc.OuterXml;
            }
            catch (MercuryException me)
            {
                Log.Write(LogLevel.ERROR, "Error Building GetSale Receipt From Server Schema.", me);
                throw new MercuryException((MercuryErrorCode)me.ErrorID, me);

            }
            catch (Exception e)
            {
                Log.Write(LogLevel.ERROR, "Error Building GetSale Receipt From Server Schema.", e);
                throw new MercuryException(MercuryErrorCode.DataAccessError, e);
            }
            // Reached only on success, because every catch rethrows.
            return xml;
        }


        /// <summary>
        /// Describes one open-drawer event: transaction type id, transaction time in the "s" format
        /// and employee name.
        /// </summary>
        private XmlElement Build_Open_Drawer_Transaction_Node(XmlDocument doc, OpenDrawerDataDataSet.GetOpenDrawerDataRow dataRow)
        {
            XmlElement element;
            try
            {
                element = doc.CreateElement("open_drawer_transaction");
                XmlAttribute attribute = doc.CreateAttribute("POS_TRANSACTION_TYPE_ID");
                attribute.Value = dataRow.POS_TRANSACTION_TYP_ID.ToString();
                element.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("TRANSACTION_DATETIME");
                attribute.Value = dataRow.TRANSACTION_DATETIME.ToString("s");
                element.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("EMP_NAME");
                attribute.Value = dataRow.NAME;
                element.Attributes.Append(attribute);
            }
            catch (MercuryException me)
            {
                Log.Write(LogLevel.ERROR, "Error Building Open Drawer Transaction batch node.", me);
                throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
            }
            catch (Exception e)
            {
                Log.Write(LogLevel.ERROR, "Error Building Open Drawer Transaction batch node.", e);
                throw new MercuryException(MercuryErrorCode.DataAccessError, e);
            }
            return element;
        }

        /// <summary>
        /// Adds one open_drawer_transaction per row of the GetOpenDrawerData table, in table order;
        /// an empty table gives an empty batch element.
        /// </summary>
        private XmlElement Build_Open_Drawer_Transaction_Batch_Node(XmlDocument doc, OpenDrawerDataDataSet dataSet)
        {
            XmlElement element;
            try
            {
                element = doc.CreateElement("open_drawer_transaction_batch");
                foreach (OpenDrawerDataDataSet.GetOpenDrawerDataRow dataRow in dataSet.GetOpenDrawerData.Rows)
                {
                    element.AppendChild(Build_Open_Drawer_Transaction_Node(doc, dataRow));
                }
            }
            catch (MercuryException me)
            {
                Log.Write(LogLevel.ERROR, "Error Building Open Drawer Transaction batch node.", me);
                throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
            }
            catch (Exception e)
            {
                Log.Write(LogLevel.ERROR, "Error Building Open Drawer Transaction batch node.", e);
                throw new MercuryException(MercuryErrorCode.DataAccessError, e);
            }
            return element;
        }


        /// <summary>
        /// Always wraps exactly one batch, which holds every row of the dataset.
        /// </summary>
        private XmlElement Build_Open_Drawer_Transaction_Batches_Node(XmlDocument doc, OpenDrawerDataDataSet dataSet)
        {
            XmlElement element;
            try
            {
                element = doc.CreateElement("open_drawer_transaction_batches");
                element.AppendChild(Build_Open_Drawer_Transaction_Batch_Node(doc, dataSet));
            }
            catch (MercuryException me)
            {
                Log.Write(LogLevel.ERROR, "Error Building Open Drawer Transaction batches node.", me);
                throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
            }
            catch (Exception e)
            {
                Log.Write(LogLevel.ERROR, "Error Building Open Drawer Transaction batches node.", e);
                throw new MercuryException(MercuryErrorCode.DataAccessError, e);
            }
            return element;
        }

        /// <summary>
        /// One hour's sale count and amount; HOUR_DESC is copied as text from the data.
        /// </summary>
        private XmlElement Build_Hour_Total_Node(XmlDocument doc, EndOfDayHourlyInfoDataSet.GetEndOfDayHourlyInfoRow dataRow)
        {
            XmlElement element;
            try
            {
                element = doc.CreateElement("hour_total");
                XmlAttribute attribute = doc.CreateAttribute("HOUR_DESC");
                attribute.Value = dataRow.HOUR_DESC;
                element.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HOUR_SALE_QTY");
                attribute.Value = dataRow.HOUR_TOTAL_COUNT.ToString();
                element.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("HOUR_SALE_AMT");
                attribute.Value = dataRow.HOUR_TOTAL_AMT.ToString();
                element.Attributes.Append(attribute);
            }
            catch (MercuryException me)
            {
                Log.Write(LogLevel.ERROR, "Error Building Hour total node.", me);
                throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
            }
            catch (Exception e)
            {
                Log.Write(LogLevel.ERROR, "Error Building Hour total node.", e);
                throw new MercuryException(MercuryErrorCode.DataAccessError, e);
            }
            return element;
        }


        /// <summary>
        /// Appends one hour_total child per row, in the dataset's row order.
        /// </summary>
        private XmlElement Build_Summary_By_Hour_Node(XmlDocument doc, EndOfDayHourlyInfoDataSet endOfDayHourly)
        {
            XmlElement element;
            try
            {
                element = doc.CreateElement("summary_by_hour");
                foreach (EndOfDayHourlyInfoDataSet.GetEndOfDayHourlyInfoRow hourTotalRow in endOfDayHourly.GetEndOfDayHourlyInfo.Rows)
                {
                    element.AppendChild(Build_Hour_Total_Node(doc, hourTotalRow));
                }
            }
            catch (MercuryException me)
            {
                Log.Write(LogLevel.ERROR, "Error Building Summary by Hour node.", me);
                throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
            }
            catch (Exception e)
            {
                Log.Write(LogLevel.ERROR, "Error Building Summary by Hour node.", e);
                throw new MercuryException(MercuryErrorCode.DataAccessError, e);
            }
            return element;
        }


        /// <summary>
        /// Per-employee sale count and amount for the end-of-day summary.
        /// </summary>
        private XmlElement Build_Employee_Total_Node(XmlDocument doc, EndOfDayEmployeeInfoDataSet.GetEndOfDayEmployeeInfoRow dataRow)
        {
            XmlElement element;
            try
            {
                element = doc.CreateElement("employee_total");
                XmlAttribute attribute = doc.CreateAttribute("EMP_NAME");
                attribute.Value = dataRow.NAME;
                element.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("EMP_SALE_QTY");
                attribute.Value = dataRow.EMP_TOTAL_COUNT.ToString();
                element.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("EMP_SALE_AMT");
                attribute.Value = dataRow.EMP_TOTAL_AMT.ToString();
                element.Attributes.Append(attribute);
            }
            catch (MercuryException me)
            {
                Log.Write(LogLevel.ERROR, "Error Building Summary By Employee node.", me);
                throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
            }
            catch (Exception e)
            {
                Log.Write(LogLevel.ERROR, "Error Building Summary By Employee node.", e);
                throw new MercuryException(MercuryErrorCode.DataAccessError, e);
            }
            return element;
        }


        private XmlElement Build_Summary_By_Employee_Node(XmlDocument doc, EndOfDayEmployeeInfoDataSet endOfDayEmployee)
        {
            // This element is created outside the try block, so a failure here reaches the caller
            // without logging or wrapping, unlike failures in the rest of the method.
            XmlElement element = doc.CreateElement("summary_by_employee");
            try
            {
                foreach (EndOfDayEmployeeInfoDataSet.GetEndOfDayEmployeeInfoRow empTotalRow in endOfDayEmployee.GetEndOfDayEmployeeInfo.Rows)
                {
                    element.AppendChild(Build_Employee_Total_Node(doc, empTotalRow));
                }
            }
            catch (MercuryException me)
            {
                Log.Write(LogLevel.ERROR, "Error Building Summary By Employee node.", me);
                throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
            }
            catch (Exception e)
            {
                Log.Write(LogLevel.ERROR, "Error Building Summary By Employee node.", e);
                throw new MercuryException(MercuryErrorCode.DataAccessError, e);
            }
            return element;
        }
        #endregion
    }

}
