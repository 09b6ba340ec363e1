/*
 * Turns an add-sale XML message into nine typed DataSets: one sale row from the root element's
 * attributes, then ticket, item, recipient, wire-out, phoned-in order, card recipient, payment and
 * marketing answer rows from the elements beneath it. ConvertXMLToSaleDataSets first checks the
 * text against a schema and then parses it with XmlDocument. It walks the tree once, copying each
 * known attribute into a column and writing fixed defaults or nulls where an attribute is missing.
 * Keys flow downward through locals: the sale ID reaches tickets, payments and answers, and the
 * current ticket ID reaches the rows nested in that ticket. Rows lacking an ID get negative
 * placeholders, except the sale and tickets, which take a value from GetNewID. Any exception
 * raised while converting, including the order entry service checks, is logged and rethrown as a
 * MercuryException.
 */
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Components.OrderEntryClient.OrderEntryWebSvc;
using System;

using System.Web;
using System.Xml;

namespace CALBETEC.Mercury.Components.OrderEntryClient
{
    /// <summary>
    /// Consumer of web service that references Mercury Order Entry components.
    /// </summary>
    public partial class OrderEntryClient : MercuryComponentBase
    {
        /// <summary>
        /// Fills the nine ref DataSets from addSaleXML and returns true. Every failure path throws
        /// instead of returning, so a caller never sees false. Because the arguments are ref, each
        /// replacement set becomes visible to the caller the moment it is assigned, not only when
        /// the method returns.
        /// </summary>
        private bool ConvertXMLToSaleDataSets(string addSaleXML,
              ref SaleDataSet sale,
              ref TicketDataSet tickets,
              ref ItemDataSet items,
              ref PaymentDataSet payments,
              ref RecipientDataSet recipient,
              ref WireTicketDataSet wireOutInfo,
              ref AnswerDataSet answers,
              ref CommentsDataSet cardRecipients,
              ref PhonedInOrderDataSet phonedInOrder)
        {
            // Entry and exit are logged at INFO. The exit line is skipped when an exception
            // propagates, so a log holding only the begin entry is followed by the ERROR entry
            // written in the catch block.
            Log.Write(LogLevel.INFO, "Begin ConvertXMLToSaleDataSets( string addSaleXML, .....)");

            // Set to true only after the whole tree has been walked. The catch block rethrows, so
            // the return statement is never reached while this is still false.
            bool isOk = false;

            // Taken from the root ID attribute or from GetNewID. It is then reused as SALE_ID for
            // tickets and payments that lack one, and as INDV_ORG_ID for every marketing answer.
            int saleID = 0;     //Keep track of this for inserting the foriegn key
            // Holds the ID of the ticket read most recently. Nested items, recipients, wire-out
            // rows and card comments without their own TICKET_ID take this value, so they must sit
            // inside the ticket they belong to.
            int ticketID = 0;   //Keep track of this for inserting the foriegn key
            // Stays 0 when the root has no CUST_ID. That 0 is then written to the sale, to every
            // ticket without its own CUST_ID, and to every recipient row.
            int custID = 0;     //Keep track of this for inserting the foriegn key
            // Stays 0 without a root STORE_ID. It seeds each ticket's TRANSFERRED_TO_ID and each
            // payment's STORE_ID when those carry no value of their own, while the sale row's
            // STORE_ID is then left untouched.
            int storeID = 0;    //Keep track of this for inserting the foriegn key
            // Shared by all tickets and lowered by one after every item, whether or not that item
            // supplied an ID. For items A (no ID), B (ID 50) and C (no ID), A gets -1, B keeps 50
            // and C gets -3.
            int newItemID = -1; //Negative so that it will not collide with actual IDs
            // Counts down across the card recipients of all tickets in the message, so
            // placeholders from different tickets never repeat within one call.
            int newCommentID = -1;//Negative so that it will not collide with actual IDs
            // Remains null unless the root has EMP_ID. The phoned_in_order branch copies it as its
            // employee, because that branch reads no employee attribute of its own.
            int? clerkID = null;

            try
            {
                // Validate xml
                Validation.ValidateXML(XMLSCHEMA_NAMESPACE_MSG_ADD_SALE_XML, addSaleXML);

                // Fresh sets are created only after the schema check. A message that fails
                // validation therefore leaves the caller's arguments as they were, but from here
                // on the caller holds these new objects even if parsing throws later.
                sale = new SaleDataSet();
                tickets = new TicketDataSet();
                items = new ItemDataSet();
                payments = new PaymentDataSet();
                recipient = new RecipientDataSet();
                wireOutInfo = new WireTicketDataSet();
                answers = new AnswerDataSet();
                cardRecipients = new CommentsDataSet();
                phonedInOrder = new PhonedInOrderDataSet();

                // The sale row is created now but added to its table only after all root
                // attributes are copied. A conversion error in any of them therefore leaves the
                // Sale table empty.
                SaleDataSet.SaleRow saleRow = sale.Sale.NewSaleRow();

                //Load the passed in xml into an XmlDocument
                XmlDocument doc = new XmlDocument();
                // LoadXml parses the same text that was just validated. Malformed input raises
                // XmlException, which the catch block converts like any other failure.
                doc.LoadXml(addSaleXML);

                //Get the attributes of the root element
                XmlNode root;
                // One variable is reused for whichever element is being read.
                XmlAttributeCollection atts;
                // The document element is the sale, whatever XML declaration or comment precedes it.
                root = doc.DocumentElement;
                // Each later branch calls RemoveAll on atts before pointing it at the next
                // element. That call deletes the previous element's attributes from this in-memory
                // document, so every attribute of an element must be read before its children are
                // entered.
                atts = root.Attributes;

                //Set base values for sale
                saleRow.SALE_AMT = 0.0M;
                // Amounts start at zero so the row is complete for every sale type. For all types
                // except POS manual entry, the SALE_AMT and TAX_AMT attributes are never read, so
                // these zeros are what gets stored. The two split tax columns start null instead.
                saleRow.TAX_AMT = 0.0M;
                saleRow.SetTAX_1_AMTNull();
                saleRow.SetTAX_2_AMTNull();
                // DISPLAYABLE starts at 1 and is lowered to 0 only for the POS manual entry sale
                // type below.
                saleRow.DISPLAYABLE = 1;
                saleRow.TIMES_PRINTED = 0;
                saleRow.SALE_STATUS_ID = 0;
                saleRow.HOUSE_CREDIT_IND = 0;
                saleRow.SALE_DURATION = 0;
                // These optional links start null and are overwritten below only when the matching
                // attribute is present.
                saleRow.SetGL_EXPORT_IDNull();
                saleRow.SetTRAY_IDNull();
                saleRow.SetPOS_INDNull();
                saleRow.SetPOS_TERMINAL_IDNull();
                saleRow.SetPOS_SESSION_IDNull();
                saleRow.SetPOS_TRANSACTION_IDNull();
                saleRow.SetSTANDING_ORDER_IDNull();
                saleRow.SetSTANDING_ORDER_SCHEDULE_IDNull();
                // Together with the numeric defaults above, this lets a root element carrying only
                // an ID still yield a sale row with every column set to a known value.
                saleRow.SetAOP_MSG_IDNull();

                //Retrieve and insert the Attribute values of the Sale into the row
                if (atts["ID"] != null)
                {
                    // Convert.ToInt32 parses with the current culture and throws on empty or
                    // non-numeric text. Like every attribute conversion here, that error ends in
                    // the MercuryException raised by the catch block.
                    saleID = Convert.ToInt32(atts["ID"].Value);
                }
                else
                {
                    // Without a root ID the sale takes the value GetNewID returns for SALE. That
                    // value becomes the foreign key for every child that lacks a SALE_ID.
                    saleID = GetNewID("SALE");
                }
                saleRow.ID = saleID;

                if (atts["CUST_ID"] != null)
                {
                    custID = Convert.ToInt32(atts["CUST_ID"].Value);
                }
                // CUST_ID is always assigned, as 0 when absent. CLERK_ID, PRINTER_ID and
                // SALE_TYP_ID, by contrast, are left as the new row had them when their attributes
                // are missing.
                saleRow.CUST_ID = custID;

                if (atts["EMP_ID"] != null)
                {
                    saleRow.CLERK_ID = Convert.ToInt32(atts["EMP_ID"].Value);
                    // The nullable copy tells the phoned_in_order branch whether a clerk was
                    // given, without going back to the row.
                    clerkID = saleRow.CLERK_ID;
                }

                if (atts["PRINTER_ID"] != null)
                {
                    saleRow.PRINTER_ID = Convert.ToInt32(atts["PRINTER_ID"].Value);
                }

                if (atts["SALE_TYPE_ID"] != null)
                {
                    // SALE_TYPE_ID must be read before the check below, because that check decides
                    // whether the sale amounts are taken from the message at all.
                    saleRow.SALE_TYP_ID = Convert.ToInt32(atts["SALE_TYPE_ID"].Value);
                }

                //If the Sale type is POs (6) the PosSvc calls AddSaleRow, NOT AddSale, 
                // when I went to issue AddSale BY itself, OES threw an error when it attempted to convert the XML
                // returned by POSSsvc into dataset.  It was because SALE_AMT, TAX_AMT, DISPLAYABLE ids where null
                // I put the logic in here because I didnt want to ask POSSVC to change thier code.
                if (saleRow.SALE_TYP_ID == SALE_TYPE_POS_MANUAL_ENTRY)
                {
                    // Only in this branch are SALE_AMT, TAX_AMT and the two split taxes read. For
                    // every other sale type they keep the zero or null defaults set above,
                    // whatever the message holds.
                    if (atts["SALE_AMT"] != null)
                    {
                        saleRow.SALE_AMT = Convert.ToDecimal(atts["SALE_AMT"].Value);
                    }
                    if (atts["TAX_AMT"] != null)
                    {
                        saleRow.TAX_AMT = Convert.ToDecimal(atts["TAX_AMT"].Value);
                    }
                    if (atts["TAX_1_AMT"] != null)
                    {
                        saleRow.TAX_1_AMT = Convert.ToDecimal(atts["TAX_1_AMT"].Value);
                    }
                    if (atts["TAX_2_AMT"] != null)
                    {
                        saleRow.TAX_2_AMT = Convert.ToDecimal(atts["TAX_2_AMT"].Value);
                    }
                    // POS manual entry sales are stored with DISPLAYABLE 0, replacing the default
                    // of 1.
                    saleRow.DISPLAYABLE = 0;
                }

                if (atts["STORE_ID"] != null)
                {
                    storeID = Convert.ToInt32(atts["STORE_ID"].Value);
                    // The sale's STORE_ID is set only when the attribute exists, while storeID
                    // keeps 0 for the defaults given to tickets and payments.
                    saleRow.STORE_ID = storeID;
                }

                if (atts["SALE_DATE"] != null)
                {
                    // Convert.ToDateTime follows the current thread culture, so the accepted date
                    // forms depend on the server's regional settings.
                    saleRow.SALE_DATE = Convert.ToDateTime(atts["SALE_DATE"].Value);
                }
                else
                {
                    // DateTime.Now is local server time, taken when the message is parsed.
                    saleRow.SALE_DATE = DateTime.Now;
                }

                if (atts["SALE_DURATION"] != null)
                {
                    saleRow.SALE_DURATION = Convert.ToInt32(atts["SALE_DURATION"].Value);
                }

                if (atts["TRAY_CODE_ID"] != null)
                {
                    saleRow.TRAY_ID = Convert.ToInt32(atts["TRAY_CODE_ID"].Value);
                }

                if (atts["CARDHOLDER_PRESENT"] != null)
                {
                    // The cardholder flag is nulled when missing. Each payment later checks that
                    // null to choose between copying this value and using 3.
                    saleRow.CARDHOLDER_PRESENT_IND = Convert.ToInt16(atts["CARDHOLDER_PRESENT"].Value);
                }
                else
                {
                    saleRow.SetCARDHOLDER_PRESENT_INDNull();
                }

                if (atts["REFERRAL_CODE_ID"] != null)
                {
                    saleRow.REFERRAL_TYP_ID = Convert.ToInt32(atts["REFERRAL_CODE_ID"].Value);
                }
                else
                {
                    saleRow.SetREFERRAL_TYP_IDNull();
                }

                if (atts["COD"] != null)
                {
                    saleRow.COD_IND = Convert.ToInt16(atts["COD"].Value);
                }
                else
                {
                    saleRow.SetCOD_INDNull();
                }

                if (atts["ORDERED_BY"] != null)
                {
                    // Text attributes such as ORDERED_BY, NOTE and INVOICE_ADDR are stored exactly
                    // as given, with no trimming. An empty attribute is stored as an empty string,
                    // not null.
                    saleRow.ORDERED_BY = Convert.ToString(atts["ORDERED_BY"].Value);
                }
                else
                {
                    saleRow.SetORDERED_BYNull();
                }

                if (atts["COMPLETING_ORDER_IND"] != null)
                {
                    saleRow.COMPLETING_ORDER_IND = Convert.ToInt16(atts["COMPLETING_ORDER_IND"].Value);
                }
                else
                {
                    saleRow.SetCOMPLETING_ORDER_INDNull();
                }

                if (atts["INVOICE_ADDR"] != null)
                {
                    // INVOICE_ADDR has no null branch, so a missing attribute leaves the column as
                    // the new row held it.
                    saleRow.INVOICE_ADDR = Convert.ToString(atts["INVOICE_ADDR"].Value);
                }

                if (atts["NOTE"] != null)
                {
                    saleRow.NOTE = Convert.ToString(atts["NOTE"].Value);
                }
                else
                {
                    saleRow.SetNOTENull();
                }

                if (atts["POS_IND"] != null)
                {
                    // The POS and standing order fields replace the nulls set at the top only when
                    // the message carries them.
                    saleRow.POS_IND = Convert.ToInt16(atts["POS_IND"].Value);
                }

                if (atts["POS_TERMINAL_ID"] != null)
                {
                    saleRow.POS_TERMINAL_ID = Convert.ToInt32(atts["POS_TERMINAL_ID"].Value);
                }

                if (atts["POS_SESSION_ID"] != null)
                {
                    saleRow.POS_SESSION_ID = Convert.ToInt32(atts["POS_SESSION_ID"].Value);
                }

                if (atts["POS_TRANSACTION_ID"] != null)
                {
                    saleRow.POS_TRANSACTION_ID = Convert.ToInt32(atts["POS_TRANSACTION_ID"].Value);
                }

                if (atts["STANDING_ORDER_ID"] != null)
                {
                    saleRow.STANDING_ORDER_ID = Convert.ToInt32(atts["STANDING_ORDER_ID"].Value);
                }

                if (atts["STANDING_ORDER_SCHEDULE_ID"] != null)
                {
                    saleRow.STANDING_ORDER_SCHEDULE_ID = Convert.ToInt32(atts["STANDING_ORDER_SCHEDULE_ID"].Value);
                }

                if (atts["AOP_MSG_ID"] != null)
                {
                    saleRow.AOP_MSG_ID = Convert.ToInt32(atts["AOP_MSG_ID"].Value);
                }

                // The sale row is added before any child element is read. From the first child
                // branch onward, the root's attributes are wiped by RemoveAll, so no later code
                // can read them.
                sale.Sale.AddSaleRow(saleRow);

                //Parse through XML and insert data into Appropriate Tables
                foreach (XmlNode node in root)
                {
                    // Root children are dispatched by element name. Names other than tickets,
                    // payments and marketing_answers, and non-element nodes such as comments,
                    // match no case and are skipped. These three sections draw only on values set
                    // from the root, so their order in the message does not change the result.
                    switch (node.Name)
                    {
                        case "tickets":
                            // Every child of tickets is handled as a ticket, whatever its name.
                            // ticketID is set anew for each one and then governs all nested rows
                            // until the next ticket.
                            foreach (XmlNode ticketnode in node.ChildNodes)
                            {
                                // Each ticket row is built, filled and added before its children
                                // are read, so nested rows can copy its DELIV_DATE and
                                // OCCASION_ID.
                                TicketDataSet.TicketRow ticketRow = tickets.Ticket.NewTicketRow();

                                //Remove all previous items from the Attributes Collection
                                atts.RemoveAll();
                                // For the first ticket this clears the root's attributes, which
                                // the sale row already holds. For later tickets it clears whatever
                                // nested element was read last.
                                atts = ticketnode.Attributes;

                                //Set Default Values
                                ticketRow.SetATTEMPTED_DELIVERY_COUNTNull();
                                // Optional ticket columns all start null and gain a value only
                                // from a matching attribute below.
                                ticketRow.SetCARD_FONT_SIZENull();
                                ticketRow.SetCARD_FONTNull();
                                ticketRow.SetCARD_JUSTNull();
                                ticketRow.SetCARD_TEXTNull();
                                ticketRow.SetCUST_IDNull();
                                ticketRow.SetDATE_DELIVEREDNull();
                                ticketRow.SetDELIV_CONFIRM_TEMPLATE_FILENAMENull();
                                ticketRow.SetDELIV_DATENull();
                                ticketRow.SetDELIV_EXCLUDE_INDNull();
                                ticketRow.SetDELIV_STATUS_NOTE_CODE_IDNull();
                                ticketRow.SetDELIVERY_DATE_INSTRNull();
                                ticketRow.SetDELIVERY_PRIORITY_CODE_IDNull();
                                ticketRow.SetEMAIL_ADDRESSNull();
                                ticketRow.SetMSG_IDNull();
                                ticketRow.SetPOSTED_DATENull();
                                ticketRow.SetPUBLISH_INDNull();
                                ticketRow.SetRECIPIENT_IDNull();
                                ticketRow.SetREFERENCENull();
                                ticketRow.SetROUTE_STATUS_IDNull();
                                ticketRow.SetSPECIAL_INSTRNull();
                                ticketRow.SetTAX_1_AMTNull();
                                ticketRow.SetTAX_2_AMTNull();
                                ticketRow.SetTICKET_DELIVERY_TYP_IDNull();
                                ticketRow.SetUSER_REFERENCENull();
                                ticketRow.SetFLORIST_INFONull();

                                // Money, count and indicator columns start at zero, so a ticket
                                // that carries only an ID still produces a complete row.
                                ticketRow.WIRE_IN_IND = 0;
                                ticketRow.TAX_DOLLARS = 0.0M;
                                ticketRow.AMT = 0.0M;
                                ticketRow.AMT_PAID = 0.0M;
                                ticketRow.PAID_IN_FULL = 0;
                                ticketRow.DISCOUNT_AMT = 0.0M;
                                ticketRow.TIMES_PRINTED = 0;
                                ticketRow.DELIV_CONFIRM_IND = 0;
                                ticketRow.DELIV_CONFIRM_SENT_IND = 0;
                                ticketRow.DELIVERED_IND = 0;
                                ticketRow.DELIV_CONFIRM_SENT_IND = 0;
                                ticketRow.REFUND_IND = 0;
                                // A ticket is assumed to stay with the sale's store unless it
                                // names TRANSFERRED_TO_ID. With no root STORE_ID, this default is
                                // 0.
                                ticketRow.TRANSFERRED_TO_ID = storeID;
                                // The zone defaults to 0 rather than null, so a ticket without
                                // DELIVERY_ZONE_ID is stored with zone 0.
                                ticketRow.DELIVERY_ZONE_ID = 0;
                                ticketRow.SetSECOND_CHOICE_CODENull();
                                ticketRow.SetSECOND_CHOICE_DESCNull();

                                //Set the Values
                                if (atts["ID"] != null)
                                {
                                    ticketID = Convert.ToInt32(atts["ID"].Value);
                                }
                                else
                                {
                                    // A ticket without an ID takes the value GetNewID returns for
                                    // TICKET. Its children therefore link to that value, unlike
                                    // items and recipients, which receive negative placeholders.
                                    ticketID = GetNewID("TICKET");
                                }
                                ticketRow.ID = ticketID;

                                if (atts["SALE_ID"] != null)
                                {
                                    ticketRow.SALE_ID = Convert.ToInt32(atts["SALE_ID"].Value);
                                }
                                else
                                {
                                    // Falling back to saleID ties the ticket to the sale built
                                    // above. An explicit SALE_ID overrides that link.
                                    ticketRow.SALE_ID = saleID;
                                }

                                if (atts["OCCASION_CODE_ID"] != null)
                                {
                                    ticketRow.OCCASION_ID = Convert.ToInt32(atts["OCCASION_CODE_ID"].Value);
                                }

                                if (atts["CUST_ID"] != null)
                                {
                                    ticketRow.CUST_ID = Convert.ToInt32(atts["CUST_ID"].Value);
                                }
                                else
                                {
                                    // The null set above is replaced here by the sale's customer,
                                    // which is 0 when the root had no CUST_ID.
                                    ticketRow.CUST_ID = custID;
                                }

                                if (atts["DELIVERY_ZONE_ID"] != null)
                                {
                                    ticketRow.DELIVERY_ZONE_ID = Convert.ToInt32(atts["DELIVERY_ZONE_ID"].Value);
                                }

                                if (atts["DELIVERY_TYPE_ID"] != null)
                                {
                                    // Several message attributes differ from their column names:
                                    // DELIVERY_TYPE_ID fills TICKET_DELIVERY_TYP_ID,
                                    // OCCASION_CODE_ID fills OCCASION_ID, and DELIVERY_STATUS_ID
                                    // fills DELIV_STATUS_NOTE_CODE_ID. Matching must go by the
                                    // strings written here.
                                    ticketRow.TICKET_DELIVERY_TYP_ID = Convert.ToInt32(atts["DELIVERY_TYPE_ID"].Value);
                                }

                                if (atts["FAH_FOL_MSG_ID"] != null)
                                {
                                    ticketRow.FAH_FOL_MSG_ID = Convert.ToInt32(atts["FAH_FOL_MSG_ID"].Value);
                                }

                                if (atts["MSG_ID"] != null)
                                {
                                    ticketRow.MSG_ID = Convert.ToInt32(atts["MSG_ID"].Value);
                                }

                                if (atts["DELIVERY_DATE"] != null)
                                {
                                    // The delivery date read here is copied later onto this
                                    // ticket's wire-out row.
                                    ticketRow.DELIV_DATE = Convert.ToDateTime(atts["DELIVERY_DATE"].Value);
                                }

                                if (atts["CARD_FONT"] != null)
                                {
                                    ticketRow.CARD_FONT = Convert.ToString(atts["CARD_FONT"].Value);
                                }

                                if (atts["CARD_JUST"] != null)
                                {
                                    ticketRow.CARD_JUST = Convert.ToInt16(atts["CARD_JUST"].Value);
                                }

                                if (atts["CARD_FONT_SIZE"] != null)
                                {
                                    ticketRow.CARD_FONT_SIZE = Convert.ToInt16(atts["CARD_FONT_SIZE"].Value);
                                }

                                if (atts["TICKET_POSITION"] != null)
                                {
                                    // TICKET_POSITION has no default above, so without this
                                    // attribute the column stays as the new row had it.
                                    ticketRow.TICKET_POSITION = Convert.ToInt16(atts["TICKET_POSITION"].Value);
                                }

                                if (atts["DELIV_CONFIRM_IND"] != null)
                                {
                                    ticketRow.DELIV_CONFIRM_IND = Convert.ToInt16(atts["DELIV_CONFIRM_IND"].Value);
                                }

                                if (atts["DELIV_CONFIRM_TEMPLATE"] != null)
                                {
                                    ticketRow.DELIV_CONFIRM_TEMPLATE_FILENAME = Convert.ToString(atts["DELIV_CONFIRM_TEMPLATE"].Value);
                                }

                                if (atts["DELIV_CONFIRM_EMAIL"] != null)
                                {
                                    ticketRow.EMAIL_ADDRESS = Convert.ToString(atts["DELIV_CONFIRM_EMAIL"].Value);
                                }

                                if (atts["DELIVERED_IND"] != null)
                                {
                                    // Both delivery indicators start at 0 above, so an attribute
                                    // is needed only to mark them set.
                                    ticketRow.DELIVERED_IND = Convert.ToInt16(atts["DELIVERED_IND"].Value);
                                }

                                if (atts["DELIV_CONFIRM_SENT_IND"] != null)
                                {
                                    ticketRow.DELIV_CONFIRM_SENT_IND = Convert.ToInt16(atts["DELIV_CONFIRM_SENT_IND"].Value);
                                }

                                if (atts["DELIVERY_STATUS_ID"] != null)
                                {
                                    ticketRow.DELIV_STATUS_NOTE_CODE_ID = Convert.ToInt32(atts["DELIVERY_STATUS_ID"].Value);
                                }

                                if (atts["DATE_DELIVERED"] != null)
                                {
                                    // DATE_DELIVERED is parsed with the current culture, like
                                    // every date in this message.
                                    ticketRow.DATE_DELIVERED = Convert.ToDateTime(atts["DATE_DELIVERED"].Value);
                                }

                                if (atts["DELIVERY_DATE_INSTR"] != null)
                                {
                                    ticketRow.DELIVERY_DATE_INSTR = Convert.ToString(atts["DELIVERY_DATE_INSTR"].Value);
                                }

                                if (atts["REFERENCE"] != null)
                                {
                                    ticketRow.REFERENCE = Convert.ToString(atts["REFERENCE"].Value);
                                }

                                if (atts["SPECIAL_INSTR"] != null)
                                {
                                    ticketRow.SPECIAL_INSTR = Convert.ToString(atts["SPECIAL_INSTR"].Value);
                                }

                                if (atts["CARD_TEXT"] != null)
                                {
                                    // Card text is copied verbatim, with line breaks or spacing
                                    // kept as the XML parser delivers them.
                                    ticketRow.CARD_TEXT = Convert.ToString(atts["CARD_TEXT"].Value);
                                }

                                if (atts["WIRE_EXCHANGE_RATE"] != null)
                                {
                                    // WIRE_EXCHANGE_RATE is kept as text on the ticket, while the
                                    // wire_out_info and phoned_in_order branches parse the
                                    // attribute of the same name as a decimal.
                                    ticketRow.WIRE_EXCHANGE_RATE = Convert.ToString(atts["WIRE_EXCHANGE_RATE"].Value);
                                }

                                if (atts["TICKET_AMT"] != null)
                                {
                                    // TICKET_AMT maps to AMT and TAX_AMT to TAX_DOLLARS. Both keep
                                    // their zero defaults when absent.
                                    ticketRow.AMT = Convert.ToDecimal(atts["TICKET_AMT"].Value);
                                }

                                if (atts["TAX_AMT"] != null)
                                {
                                    ticketRow.TAX_DOLLARS = Convert.ToDecimal(atts["TAX_AMT"].Value);
                                }

                                if (atts["TAX_1_AMT"] != null)
                                {
                                    ticketRow.TAX_1_AMT = Convert.ToDecimal(atts["TAX_1_AMT"].Value);
                                }

                                if (atts["TAX_2_AMT"] != null)
                                {
                                    ticketRow.TAX_2_AMT = Convert.ToDecimal(atts["TAX_2_AMT"].Value);
                                }

                                if (atts["FUNERAL_LOG_ID"] != null)
                                {
                                    ticketRow.FUNERAL_LOG_ID = Convert.ToInt32(atts["FUNERAL_LOG_ID"].Value);
                                }

                                if (atts["TRANSFERRED_TO_ID"] != null)
                                {
                                    // An explicit TRANSFERRED_TO_ID replaces the storeID default
                                    // set above.
                                    ticketRow.TRANSFERRED_TO_ID = Convert.ToInt32(atts["TRANSFERRED_TO_ID"].Value);
                                }

                                if (atts["SECOND_CHOICE_CODE"] != null)
                                {
                                    ticketRow.SECOND_CHOICE_CODE = Convert.ToString(atts["SECOND_CHOICE_CODE"].Value);
                                }

                                if (atts["SECOND_CHOICE_DESC"] != null)
                                {
                                    ticketRow.SECOND_CHOICE_DESC = Convert.ToString(atts["SECOND_CHOICE_DESC"].Value);
                                }

                                if (atts["FLORIST_INFO"] != null)
                                {
                                    // After this point the ticket's attributes are no longer read.
                                    // The first nested branch that runs wipes them with RemoveAll.
                                    ticketRow.FLORIST_INFO = Convert.ToString(atts["FLORIST_INFO"].Value);
                                }                            

                                // The row is added before the child loop, so nothing nested
                                // changes it. Wire-out rows read its DELIV_DATE and OCCASION_ID
                                // from the row itself.
                                tickets.Ticket.AddTicketRow(ticketRow);

                                //Local Variables
                                string RecipName = string.Empty;
                                //For processing items
                                short IsTax = 0;

                                // Inside a ticket, items, recipient, wire_out_info,
                                // phoned_in_order and card_recipients are handled by name, and
                                // other children are skipped. RecipName is declared per ticket and
                                // stays empty until a recipient element is read. A wire_out_info
                                // or phoned_in_order placed before the recipient therefore gets an
                                // empty name.
                                foreach (XmlNode mynode in ticketnode.ChildNodes)
                                {
                                    switch (mynode.Name)
                                    {
                                        case "items":
                                            // Parse through the items
                                            foreach (XmlNode itemnode in mynode.ChildNodes)
                                            {
                                                //Reset
                                                IsTax = 0;

                                                // Each item row starts from fresh defaults. IsTax
                                                // was reset just above, so a previous item's tax
                                                // flag cannot carry over.
                                                ItemDataSet._ItemRow item = items._Item.New_ItemRow();
                                                atts.RemoveAll();
                                                atts = itemnode.Attributes;

                                                //Set default values.
                                                item.SetBASE_PRICENull();
                                                // Optional item columns start null and are filled
                                                // only from matching attributes.
                                                item.SetCREDIT_SALE_IDNull();
                                                item.SetDESIGN_DATENull();
                                                item.SetDESIGNER_IDNull();
                                                item.SetENTERED_DISCOUNTNull();
                                                item.SetITEM_EXT_REFNull();
                                                item.SetTAX_1_AMTNull();
                                                item.SetTAX_2_AMTNull();
                                                item.SetTAX_CODE_IDNull();
                                                item.SetZONE_IDNull();
                                                item.SetDELETED_INDNull();

                                                item.ALLOCATED = 0;
                                                // Every item gets ALLOCATED, DISPLAYABLE and
                                                // DESIGN_DURATION 0, and no attribute changes them.
                                                item.DISPLAYABLE = 0;
                                                item.DESIGN_DURATION = 0;

                                                //Retrieving values from attributes
                                                if (atts["ID"] != null)
                                                {
                                                    item.ID = Convert.ToInt32(atts["ID"].Value);
                                                }
                                                else
                                                {
                                                    // A missing ID takes the current placeholder. It is
                                                    // negative and distinct from other item placeholders
                                                    // in this call, so it cannot clash with stored keys.
                                                    item.ID = newItemID;
                                                }
                                                if (atts["TICKET_ID"] != null)
                                                {
                                                    item.TICKET_ID = Convert.ToInt32(atts["TICKET_ID"].Value);
                                                }
                                                else
                                                {
                                                    // Items without TICKET_ID attach to the enclosing
                                                    // ticket through ticketID.
                                                    item.TICKET_ID = ticketID;
                                                }
                                                if (atts["ITEM_NUM"] != null)
                                                {
                                                    // QTY and ITEM_NUM are parsed as 16-bit values, so
                                                    // numbers above 32767 throw OverflowException and
                                                    // end in the parse error.
                                                    item.ITEM_NUMBER = Convert.ToInt16(atts["ITEM_NUM"].Value);
                                                }
                                                if (atts["DELETED_IND"] != null)
                                                {
                                                    item.DELETED_IND = Convert.ToInt16(atts["DELETED_IND"].Value);
                                                }
                                                if (atts["ITEM_IS_TAX"] != null)
                                                {
                                                    // ITEM_IS_TAX only sets the local flag, which
                                                    // decides the item type just below.
                                                    IsTax = Convert.ToInt16(atts["ITEM_IS_TAX"].Value);
                                                }

                                                // Set ItemType
                                                if (IsTax == 1)
                                                {
                                                    // Only ITEM_IS_TAX equal to 1 marks a tax line. A
                                                    // value of 0 or 2, or a missing attribute, gives
                                                    // ITEM_TYPE_PRODUCT.
                                                    item.ITEM_TYP = ITEM_TYPE_TAX;
                                                }
                                                else
                                                {
                                                    item.ITEM_TYP = ITEM_TYPE_PRODUCT;
                                                }

                                                if (atts["DESIGNER_ID"] != null)
                                                {
                                                    item.DESIGNER_ID = Convert.ToInt32(atts["DESIGNER_ID"].Value);
                                                }
                                                if (atts["PRODUCT_ID"] != null)
                                                {
                                                    // PRODUCT_ID is stored as ITEM_EXT_REF. Further
                                                    // down, DELIVERY_ZONE_ID goes to ZONE_ID and
                                                    // BASE_AMT to BASE_PRICE.
                                                    item.ITEM_EXT_REF = Convert.ToInt32(atts["PRODUCT_ID"].Value);
                                                }
                                                if (atts["QTY"] != null)
                                                {
                                                    item.QUANTITY = Convert.ToInt16(atts["QTY"].Value);
                                                }
                                                if (atts["DESC"] != null)
                                                {
                                                    item.DESCRIPTION = Convert.ToString(atts["DESC"].Value);
                                                }
                                                if (atts["AMT"] != null)
                                                {
                                                    // AMT fills LINE_ITEM_AMT. It has no default, so an
                                                    // item without AMT keeps whatever the new row held.
                                                    item.LINE_ITEM_AMT = Convert.ToDecimal(atts["AMT"].Value);
                                                }
                                                if (atts["TAX_CODE_ID"] != null)
                                                {
                                                    item.TAX_CODE_ID = Convert.ToInt32(atts["TAX_CODE_ID"].Value);
                                                }
                                                if (atts["DELIVERY_ZONE_ID"] != null)
                                                {
                                                    item.ZONE_ID = Convert.ToInt32(atts["DELIVERY_ZONE_ID"].Value);
                                                }
                                                if (atts["DISCOUNT_AMT"] != null)
                                                {
                                                    // DISCOUNT_AMT likewise has no default above.
                                                    item.DISCOUNT_AMT = Convert.ToDecimal(atts["DISCOUNT_AMT"].Value);
                                                }
                                                if (atts["DESIGN_DATE"] != null)
                                                {
                                                    item.DESIGN_DATE = Convert.ToDateTime(atts["DESIGN_DATE"].Value);
                                                }
                                                if (atts["ENTERED_DISCOUNT"] != null)
                                                {
                                                    item.ENTERED_DISCOUNT = Convert.ToString(atts["ENTERED_DISCOUNT"].Value);
                                                }
                                                if (atts["BASE_AMT"] != null)
                                                {
                                                    // BASE_AMT replaces the null set at the top only
                                                    // when present.
                                                    item.BASE_PRICE = Convert.ToDecimal(atts["BASE_AMT"].Value);
                                                }

                                                if (atts["TAX_1_AMT"] != null)
                                                {
                                                    item.TAX_1_AMT = Convert.ToDecimal(atts["TAX_1_AMT"].Value);
                                                }

                                                if (atts["TAX_2_AMT"] != null)
                                                {
                                                    item.TAX_2_AMT = Convert.ToDecimal(atts["TAX_2_AMT"].Value);
                                                }
                                                //Fix for issuing duplicate items Ids in the newly added items.
                                                newItemID = newItemID - 1;

                                                // The row is added after the counter has moved on,
                                                // so the next item without an ID receives the next
                                                // lower number.
                                                items._Item.Add_ItemRow(item);
                                            }
                                            break;

                                        case "recipient":
                                            // Parse recipient Nodes.
                                            int newRecipientID = (1 + recipient.Recipient.Rows.Count) * -1;
                                            // The placeholder above is one below minus the number
                                            // of rows already in the Recipient table: the first
                                            // recipient gets -1, the second -2. Rows that brought
                                            // their own IDs still count, so after a recipient with
                                            // ID 88, the next placeholder is -2.
                                            RecipientDataSet.RecipientRow recipRow = recipient.Recipient.NewRecipientRow();

                                            atts.RemoveAll();
                                            atts = mynode.Attributes;

                                            //Set Default values
                                            recipRow.SetDELIVERY_ZONE_IDNull();
                                            recipRow.SetVERIFIED_INDNull();

                                            recipRow.INCOMMING = 0;
                                            // New recipients are stored as active and with
                                            // INCOMMING 0. No attribute changes these values.
                                            recipRow.ACTIVE_IND = 1;
                                            // Each recipient belongs to the sale's customer and to
                                            // the current ticket. Neither value is read from the
                                            // element.
                                            recipRow.CUST_ID = custID;
                                            recipRow.TICKET_ID = ticketID;

                                            if (atts["ID"] != null)
                                            {
                                                // An explicit ID is used as given and does not move
                                                // the count-based placeholder for later recipients.
                                                recipRow.ID = Convert.ToInt32(atts["ID"].Value);
                                            }
                                            else
                                            {
                                                recipRow.ID = newRecipientID;
                                            }

                                            if (atts["NAME"] != null)
                                            {
                                                recipRow.NAME = Convert.ToString(atts["NAME"].Value);
                                                // The name is kept in RecipName for the
                                                // wire_out_info and phoned_in_order branches that
                                                // follow in this same ticket.
                                                RecipName = Convert.ToString(atts["NAME"].Value);
                                            }

                                            if (atts["DIRECT_MARKET_IND"] != null)
                                            {
                                                recipRow.DIRECT_MARKET = Convert.ToInt16(atts["DIRECT_MARKET_IND"].Value);
                                            }
                                            else
                                            {
                                                // Without DIRECT_MARKET_IND, the recipient is stored
                                                // with DIRECT_MARKET 1.
                                                recipRow.DIRECT_MARKET = 1;
                                            }

                                            if (atts["ADDRESS"] != null)
                                            {
                                                // Address parts are copied as plain strings. Missing
                                                // ones stay as the new row had them, since no
                                                // defaults were set for them.
                                                recipRow.ADDRESS = Convert.ToString(atts["ADDRESS"].Value);
                                            }

                                            if (atts["CITY"] != null)
                                            {
                                                recipRow.CITY = Convert.ToString(atts["CITY"].Value);
                                            }

                                            if (atts["STATE_PROV"] != null)
                                            {
                                                recipRow.STATE_PROV = Convert.ToString(atts["STATE_PROV"].Value);
                                            }

                                            if (atts["COUNTRY"] != null)
                                            {
                                                recipRow.COUNTRY = Convert.ToString(atts["COUNTRY"].Value);
                                            }

                                            if (atts["POSTAL_CODE"] != null)
                                            {
                                                recipRow.POSTAL_CODE = Convert.ToString(atts["POSTAL_CODE"].Value);
                                            }

                                            if (atts["VERIFIED_IND"] != null)
                                            {
                                                // VERIFIED_IND replaces the null set above only when
                                                // present.
                                                recipRow.VERIFIED_IND = Convert.ToInt16(atts["VERIFIED_IND"].Value);
                                            }

                                            if (atts["LATITUDE"] != null)
                                            {
                                                recipRow.LATITUDE = Convert.ToString(atts["LATITUDE"].Value);
                                            }

                                            if (atts["LONGITUDE"] != null)
                                            {
                                                recipRow.LONGITUDE = Convert.ToString(atts["LONGITUDE"].Value);
                                            }

                                            if (atts["PHONE"] != null)
                                            {
                                                recipRow.PHONE = Convert.ToString(atts["PHONE"].Value);
                                            }

                                            if (atts["FIRM_NAME"] != null)
                                            {
                                                recipRow.FIRM_NAME = Convert.ToString(atts["FIRM_NAME"].Value);
                                            }

                                            // Each recipient element adds its own row, so a ticket
                                            // with two recipient elements yields two rows.
                                            // RecipName keeps the later name.
                                            recipient.Recipient.AddRecipientRow(recipRow);
                                            break;

                                        case "wire_out_info":
                                            // One wire-out row is made per wire_out_info element.
                                            // It combines the element's own attributes with values
                                            // already taken from the ticket and the recipient.
                                            WireTicketDataSet.WireOrderInfoRow wireOutRow = wireOutInfo.WireOrderInfo.NewWireOrderInfoRow();

                                            atts.RemoveAll();
                                            atts = mynode.Attributes;

                                            //Set Default
                                            wireOutRow.SetAUTO_FORWARDINGNull();
                                            wireOutRow.SetDELIV_DATENull();
                                            wireOutRow.SetEMP_IDNull();
                                            wireOutRow.SetFILLING_FLORISTNull();
                                            wireOutRow.SetFIRST_PRODUCT_DESCNull();
                                            wireOutRow.SetFIRST_PRODUCT_IDNull();
                                            wireOutRow.SetPHONED_INNull();
                                            wireOutRow.SetPRICENull();
                                            wireOutRow.SetPRIORITY_CODENull();
                                            wireOutRow.SetRECIPIENT_NAMENull();
                                            wireOutRow.SetSECOND_PRODUCT_DESCNull();
                                            wireOutRow.SetSECOND_PRODUCT_IDNull();
                                            wireOutRow.SetSENDING_FLORISTNull();
                                            wireOutRow.SetWIRE_EXCHANGE_RATENull();
                                            wireOutRow.SetWIRE_SERVICE_IDNull();
                                            wireOutRow.SetFLORIST_INFONull();
                                            wireOutRow.SetFLORIST_CONTACTNull();

                                            if (atts["TICKET_ID"] != null)
                                            {
                                                wireOutRow.TICKET_ID = Convert.ToInt32(atts["TICKET_ID"].Value);
                                            }
                                            else
                                            {
                                                // A missing TICKET_ID links the row to the enclosing
                                                // ticket. That same TICKET_ID is what the message
                                                // table update below sends to the service.
                                                wireOutRow.TICKET_ID = ticketID;
                                            }
                                            if (atts["WIRE_SERVICE_ID"] != null)
                                            {
                                                wireOutRow.WIRE_SERVICE_ID = Convert.ToInt32(atts["WIRE_SERVICE_ID"].Value);
                                            }
                                            if (atts["AUTO_FORWARDING_IND"] != null)
                                            {
                                                // AUTO_FORWARDING_IND fills AUTO_FORWARDING and
                                                // PHONED_ORDER fills PHONED_IN.
                                                wireOutRow.AUTO_FORWARDING = Convert.ToInt16(atts["AUTO_FORWARDING_IND"].Value);
                                            }
                                            if (atts["PHONED_ORDER"] != null)
                                            {
                                                wireOutRow.PHONED_IN = Convert.ToInt16(atts["PHONED_ORDER"].Value);
                                            }
                                            if (atts["WIRE_EXCHANGE_RATE"] != null)
                                            {
                                                // Here the exchange rate is parsed as a decimal with
                                                // the current culture.
                                                wireOutRow.WIRE_EXCHANGE_RATE = Convert.ToDecimal(atts["WIRE_EXCHANGE_RATE"].Value);
                                            }
                                            if (atts["SENDING_FLORIST"] != null)
                                            {
                                                wireOutRow.SENDING_FLORIST = Convert.ToString(atts["SENDING_FLORIST"].Value);
                                            }
                                            if (atts["OPERATOR_ID"] != null)
                                            {
                                                // OPERATOR_ID fills EMP_ID. The numbered PROD_CODE
                                                // and PROD_DESC attributes fill the FIRST and SECOND
                                                // product columns.
                                                wireOutRow.EMP_ID = Convert.ToInt32(atts["OPERATOR_ID"].Value);
                                            }
                                            if (atts["PRIORITY_CODE"] != null)
                                            {
                                                wireOutRow.PRIORITY_CODE = Convert.ToString(atts["PRIORITY_CODE"].Value);
                                            }
                                            if (atts["PROD_CODE_1"] != null)
                                            {
                                                wireOutRow.FIRST_PRODUCT_CODE = Convert.ToString(atts["PROD_CODE_1"].Value);
                                            }
                                            if (atts["PROD_DESC_1"] != null)
                                            {
                                                wireOutRow.FIRST_PRODUCT_DESC = Convert.ToString(atts["PROD_DESC_1"].Value);
                                            }
                                            if (atts["PROD_CODE_2"] != null)
                                            {
                                                wireOutRow.SECOND_PRODUCT_CODE = Convert.ToString(atts["PROD_CODE_2"].Value);
                                            }
                                            if (atts["PROD_DESC_2"] != null)
                                            {
                                                wireOutRow.SECOND_PRODUCT_DESC = Convert.ToString(atts["PROD_DESC_2"].Value);
                                            }
                                            if (atts["FILLING_FLORIST"] != null)
                                            {
                                                wireOutRow.FILLING_FLORIST = Convert.ToString(atts["FILLING_FLORIST"].Value);
                                            }
                                            if (atts["PRICE_WITH_DELIVERY"] != null)
                                            {
                                                // PRICE_WITH_DELIVERY is stored in PRICE.
                                                wireOutRow.PRICE = Convert.ToDecimal(atts["PRICE_WITH_DELIVERY"].Value);
                                            }
                                            if (atts["FLORIST_INFO"] != null)
                                            {
                                                wireOutRow.FLORIST_INFO = Convert.ToString(atts["FLORIST_INFO"].Value);
                                            }
                                            if (atts["FLORIST_CONTACT"] != null)
                                            {
                                                wireOutRow.FLORIST_CONTACT = Convert.ToString(atts["FLORIST_CONTACT"].Value);
                                            }
                                            if (!ticketRow.IsDELIV_DATENull())
                                            {
                                                // The delivery date and occasion come from the
                                                // ticket row, not from this element, and stay null
                                                // when the ticket had none.
                                                wireOutRow.DELIV_DATE = ticketRow.DELIV_DATE;
                                            }

                                            // RecipName is copied as is. It is an empty string
                                            // when no recipient element came before this one in
                                            // the ticket.
                                            wireOutRow.RECIPIENT_NAME = RecipName;

                                            if (!ticketRow.IsOCCASION_IDNull())
                                            {
                                                wireOutRow.OCCASION_ID = ticketRow.OCCASION_ID;
                                            }

                                            // The stored procedure will update the column if this parameter is zero
                                            if (atts["UPDATE_MSG_TABLE"] != null && Convert.ToInt32(atts["UPDATE_MSG_TABLE"].Value) != 0)
                                            {
                                                // This block runs only when UPDATE_MSG_TABLE is
                                                // present and nonzero. A missing attribute or "0"
                                                // skips it, and a non-numeric value throws. The
                                                // filling florist is required because it is the
                                                // second argument of the service call.
                                                if (wireOutRow.IsFILLING_FLORISTNull() || wireOutRow.FILLING_FLORIST.Length == 0)
                                                {
                                                    // This exception is caught below and rethrown as the
                                                    // XML parse error, so a caller sees it as a message
                                                    // problem.
                                                    throw new Exception("The UPDATE_MSG_TABLE attribute is true but no FILLING_FLORIST attribute has been specified in the wire_out_info node.");
                                                }
                                                else
                                                {
                                                    // Update the MSG table of the sending florist
                                                    if (!_orderEntryService.UpdateMsgTableTicketID(wireOutRow.TICKET_ID, wireOutRow.FILLING_FLORIST))
                                                    {
                                                        // The service call is made during parsing, before
                                                        // this row is added. If a later element fails, the
                                                        // update has already happened, and nothing in this
                                                        // method reverses it.
                                                        throw new Exception("Error Updateing Msg Table with Sending Florist info.");
                                                    }
                                                }
                                            }

                                            wireOutInfo.WireOrderInfo.AddWireOrderInfoRow(wireOutRow);
                                            break;

                                        case "phoned_in_order":

                                            // Uses the same count-based numbering as recipients:
                                            // the first phoned-in row without a usable ID gets -1,
                                            // the second -2.
                                            int newPhOrderID = (1 + phonedInOrder.PhonedInOrder.Rows.Count) * -1;
                                            PhonedInOrderDataSet.PhonedInOrderRow phInOrderRow = phonedInOrder.PhonedInOrder.NewPhonedInOrderRow();

                                            atts.RemoveAll();
                                            atts = mynode.Attributes;

                                            // An ID of exactly "-1" is treated like a missing one
                                            // and replaced by the count-based placeholder. Any
                                            // other value, including "-2", is parsed and kept.
                                            if (atts["ID"] != null && (atts["ID"].Value != "-1"))
                                            {
                                                phInOrderRow.ID = Convert.ToInt32(atts["ID"].Value);
                                            }
                                            else
                                            {
                                                phInOrderRow.ID = newPhOrderID;
                                            }
                                            if (atts["REQ_DELIVERY_DATE"] != null)
                                            {
                                                // The requested delivery date is read from this
                                                // element, independent of the ticket's
                                                // DELIVERY_DATE.
                                                phInOrderRow.REQ_DELIVERY_DATE = Convert.ToDateTime(atts["REQ_DELIVERY_DATE"].Value);
                                            }
                                            if (atts["RECIPIENT_NAME"] != null)
                                            {
                                                // The attribute acts only as a switch. When
                                                // RECIPIENT_NAME is present, its own value is
                                                // ignored and the name from this ticket's recipient
                                                // element is stored instead.
                                                phInOrderRow.RECIPIENT_NAME = RecipName;
                                            }
                                            if (atts["OCCASION_ID"] != null)
                                            {
                                                phInOrderRow.OCCASION_ID = Convert.ToInt32(atts["OCCASION_ID"].Value);
                                            }
                                            if (atts["ORDER_PRICE_AMT"] != null)
                                            {
                                                // The order price is parsed as a decimal with the
                                                // current culture.
                                                phInOrderRow.ORDER_PRICE_AMT = Convert.ToDecimal(atts["ORDER_PRICE_AMT"].Value);
                                            }
                                            if (atts["SENDING_INDV_ORG_ID"] != null)
                                            {
                                                phInOrderRow.SENDING_INDV_ORG_ID = atts["SENDING_INDV_ORG_ID"].Value;
                                            }
                                            if (atts["RECEIVING_INDV_ORG_ID"] != null)
                                            {
                                                // The receiving organization ID is trimmed of
                                                // surrounding whitespace, while the sending one is
                                                // stored exactly as given.
                                                phInOrderRow.RECEIVING_INDV_ORG_ID = atts["RECEIVING_INDV_ORG_ID"].Value.Trim();
                                            }
                                            if (clerkID.HasValue)
                                            {
                                                // The employee comes from the sale's EMP_ID through
                                                // clerkID. Without it, EMP_ID stays as the new row
                                                // had it.
                                                phInOrderRow.EMP_ID = Convert.ToInt32(clerkID);
                                            }
                                            if (atts["STORE_ID"] != null)
                                            {
                                                phInOrderRow.STORE_ID = Convert.ToInt32(atts["STORE_ID"].Value);
                                            }
                                            if (atts["RELISTED_ORDER_IND"] != null)
                                            {
                                                phInOrderRow.RELISTED_ORDER_IND = Convert.ToInt16(atts["RELISTED_ORDER_IND"].Value);
                                            }
                                            if (atts["TICKET_ID"] != null)
                                            {
                                                // TICKET_ID is taken only from the element. Unlike
                                                // the other nested rows, there is no fallback to the
                                                // enclosing ticket.
                                                phInOrderRow.TICKET_ID = Convert.ToInt32(atts["TICKET_ID"].Value);
                                            }
                                            if (atts["WIRE_EXCHANGE_RATE"] != null)
                                            {
                                                phInOrderRow.WIRE_EXCHANGE_RATE = Convert.ToDecimal(atts["WIRE_EXCHANGE_RATE"].Value);
                                            }
                                            if (atts["WIRE_SERVICE_ID"] != null)
                                            {
                                                phInOrderRow.WIRE_SERVICE_ID = Convert.ToInt32(atts["WIRE_SERVICE_ID"].Value);
                                            }
                                            if (atts["FLORIST_CONTACT"] != null)
                                            {
                                                phInOrderRow.FLORIST_CONTACT = atts["FLORIST_CONTACT"].Value;
                                            }
                                            if (atts["FLORIST_INFO"] != null)
                                            {
                                                phInOrderRow.FLORIST_INFO = atts["FLORIST_INFO"].Value;
                                            }
                                            if (atts["FIRST_CHOICE_PRODUCT_ID"] != null)
                                            {
                                                // The first-choice product ID is parsed as an
                                                // integer. Its comment, like the card message and
                                                // instructions below, is stored as raw attribute
                                                // text.
                                                phInOrderRow.FIRST_CHOICE_PRODUCT_ID = Convert.ToInt32(atts["FIRST_CHOICE_PRODUCT_ID"].Value);
                                            }
                                            if (atts["FIRST_CHOICE_PRODUCT_COMMENT"] != null)
                                            {
                                                phInOrderRow.FIRST_CHOICE_PRODUCT_COMMENT = atts["FIRST_CHOICE_PRODUCT_COMMENT"].Value;
                                            }
                                            if (atts["CARD_MESSAGE"] != null)
                                            {
                                                phInOrderRow.CARD_MESSAGE = atts["CARD_MESSAGE"].Value;
                                            }
                                            if (atts["SPEC_INST"] != null)
                                            {
                                                phInOrderRow.SPEC_INST = atts["SPEC_INST"].Value;
                                            }
                                            if (atts["DEL_DATE_INST"] != null)
                                            {
                                                phInOrderRow.DEL_DATE_INST = atts["DEL_DATE_INST"].Value;
                                            }

                                            // This assignment runs last, so the stored
                                            // RELISTED_ORDER_IND is 0 whatever the element
                                            // carried.
                                            phInOrderRow.RELISTED_ORDER_IND = 0;

                                            phonedInOrder.PhonedInOrder.AddPhonedInOrderRow(phInOrderRow);
                                            break;

                                        case "card_recipients":

                                            // Parse recipient Nodes.
                                            foreach (XmlNode cardnode in mynode.ChildNodes)
                                            {
                                                // Each child of card_recipients becomes a comment
                                                // row tied to the current ticket.
                                                CommentsDataSet.GetCommentsRow comments = cardRecipients.GetComments.NewGetCommentsRow();

                                                atts.RemoveAll();
                                                atts = cardnode.Attributes;
                                                
                                                // The ticket ID goes into INDV_ORG_ID, paired with a
                                                // fixed type code and the multiple-recipient comment
                                                // type.
                                                comments.INDV_ORG_ID = ticketID;
                                                comments.INDV_ORG_TYP_CD = "A";
                                                comments.COMMENT_TYP_CD = COMMENT_TYPE_MULTIPLE_RECIP;
                                                // The timestamp is the parse time, because the
                                                // element carries none.
                                                comments.DATETIME = DateTime.Now;

                                                if (atts["ID"] != null)
                                                {
                                                    comments.ID = Convert.ToInt32(atts["ID"].Value);
                                                }
                                                else
                                                {
                                                    comments.ID = newCommentID;
                                                }

                                                if (atts["NAME"] != null)
                                                {
                                                    // The card recipient's NAME becomes the comment
                                                    // TEXT. Without it, TEXT stays as the new row had
                                                    // it.
                                                    comments.TEXT = Convert.ToString(atts["NAME"].Value);
                                                }

                                                cardRecipients.GetComments.AddGetCommentsRow(comments);

                                                // The counter is lowered after every card node, with
                                                // or without its own ID. Two cards in the first
                                                // ticket and one in the second therefore get -1, -2
                                                // and -3.
                                                newCommentID--;
                                            }
                                            break;
                                    }
                                }
                            }
                            break;
                        case "payments":
                            // Payment placeholders restart at -1 for each payments element and go
                            // down by one per payment node, whatever its ID.
                            int newPaymentID = -1;
                            foreach (XmlNode paymentnode in node.ChildNodes)
                            {
                                // Each child of payments is read as a payment, whatever its name.
                                PaymentDataSet.PaymentRow paymentRow = payments.Payment.NewPaymentRow();
                                atts.RemoveAll();
                                atts = paymentnode.Attributes;

                                //Set Default Values
                                paymentRow.SetAPPROVED_INDNull();
                                paymentRow.SetAUTHORIZATION_STATUS_IDNull();
                                paymentRow.SetCARD_NBR_ENCNull();
                                paymentRow.SetCARD_NBRNull();
                                paymentRow.SetCREDIT_CARD_TYP_IDNull();
                                paymentRow.SetEXPERATION_DATE_ENCNull();
                                paymentRow.SetEXPERATION_DATENull();
                                paymentRow.SetINDV_ORG_IDNull();
                                paymentRow.SetNAMENull();
                                paymentRow.SetPROCESSED_INDNull();
                                paymentRow.SetREFERENCENull();
                                paymentRow.SetTRACK_1_ENCNull();
                                paymentRow.SetTRACK_1Null();
                                paymentRow.SetTRACK_2_ENCNull();
                                paymentRow.SetTRACK_2Null();
                                paymentRow.SetACTION_CODENull();
                                paymentRow.SetDELETED_INDNull();
                                paymentRow.SetSTORE_IDNull();
                                paymentRow.SetCARDHOLDER_PRESENT_INDNull();

                                // AMT starts at zero, so a payment without AMT still has an
                                // amount.
                                paymentRow.AMT = 0.0M;

                                if (atts["ID"] != null)
                                {
                                    paymentRow.ID = Convert.ToInt32(atts["ID"].Value);
                                }
                                else
                                {
                                    // The first payment without an ID gets -1; after two payments
                                    // the next gets -3, even if the earlier ones had their own
                                    // IDs.
                                    paymentRow.ID = newPaymentID;
                                }
                                if (atts["SALE_ID"] != null)
                                {
                                    paymentRow.SALE_ID = Convert.ToInt32(atts["SALE_ID"].Value);
                                }
                                else
                                {
                                    // Payments without SALE_ID attach to the sale built from the
                                    // root.
                                    paymentRow.SALE_ID = saleID;
                                }
                                if (atts["PAYMENT_ITEM_NUM"] != null)
                                {
                                    // PAYMENT_ITEM_NUM is stored in ITEM_NUM.
                                    paymentRow.ITEM_NUM = Convert.ToInt32(atts["PAYMENT_ITEM_NUM"].Value);
                                }
                                if (atts["DELETED_IND"] != null)
                                {
                                    paymentRow.DELETED_IND = Convert.ToInt16(atts["DELETED_IND"].Value);
                                }
                                if (atts["PAYMENT_TYPE_ID"] != null)
                                {
                                    paymentRow.PAYMENT_TYP_ID = Convert.ToInt32(atts["PAYMENT_TYPE_ID"].Value);
                                }
                                if (atts["AMT"] != null)
                                {
                                    // An explicit AMT replaces the zero default.
                                    paymentRow.AMT = Convert.ToDecimal(atts["AMT"].Value);
                                }

                                if (atts["CUST_ID"] != null)
                                {
                                    paymentRow.INDV_ORG_ID = Convert.ToInt32(atts["CUST_ID"].Value);
                                }
                                if (atts["CC_ID"] != null)
                                {
                                    // CC_ID is checked after CUST_ID and writes the same column.
                                    // When both are present, INDV_ORG_ID ends up holding the CC_ID
                                    // value.
                                    paymentRow.INDV_ORG_ID = Convert.ToInt32(atts["CC_ID"].Value);
                                }
                                if (atts["REFERENCE"] != null)
                                {
                                    paymentRow.REFERENCE = Convert.ToString(atts["REFERENCE"].Value);
                                }

                                if (atts["ACCT_NAME"] != null)
                                {
                                    paymentRow.NAME = Convert.ToString(atts["ACCT_NAME"].Value);
                                }

                                if (atts["CARD_NUM"] != null)
                                {
                                    // The plain card number and its encoded form are independent
                                    // columns. Either, both or neither may be filled, depending on
                                    // the attributes sent.
                                    paymentRow.CARD_NBR = Convert.ToString(atts["CARD_NUM"].Value);
                                }
                                if (atts["CARD_NUM_ENC"] != null)
                                {
                                    // The _ENC attributes carry base64 text that is decoded to
                                    // byte arrays. Malformed base64 makes Convert.FromBase64String
                                    // throw FormatException, which ends in the parse error.
                                    paymentRow.CARD_NBR_ENC = Convert.FromBase64String(atts["CARD_NUM_ENC"].Value);
                                }
                                if (atts["EXPR_DATE"] != null)
                                {
                                    // EXPR_DATE is parsed with Convert.ToDateTime, so the accepted
                                    // form depends on the current culture.
                                    paymentRow.EXPERATION_DATE = Convert.ToDateTime(atts["EXPR_DATE"].Value);
                                }
                                if (atts["EXPR_DATE_ENC"] != null)
                                {
                                    paymentRow.EXPERATION_DATE_ENC = Convert.FromBase64String(atts["EXPR_DATE_ENC"].Value);
                                }

                                if (atts["TRACK_1_DATA_ENC"] != null)
                                {
                                    paymentRow.TRACK_1_ENC = Convert.FromBase64String(atts["TRACK_1_DATA_ENC"].Value);
                                }
                                if (atts["TRACK_2_DATA_ENC"] != null)
                                {
                                    paymentRow.TRACK_2_ENC = Convert.FromBase64String(atts["TRACK_2_DATA_ENC"].Value);
                                }
                                if (atts["CC_TYPE_ID"] != null)
                                {
                                    // CC_TYPE_ID fills CREDIT_CARD_TYP_ID, replacing the null set
                                    // above.
                                    paymentRow.CREDIT_CARD_TYP_ID = Convert.ToInt32(atts["CC_TYPE_ID"].Value);
                                }

                                if (atts["TRACK_1_DATA"] != null)
                                {
                                    paymentRow.TRACK_1 = Convert.ToString(atts["TRACK_1_DATA"].Value);
                                }
                                if (atts["TRACK_2_DATA"] != null)
                                {
                                    paymentRow.TRACK_2 = Convert.ToString(atts["TRACK_2_DATA"].Value);
                                }
                                if (atts["ACTION_CODE"] != null)
                                {
                                    paymentRow.ACTION_CODE = Convert.ToString(atts["ACTION_CODE"].Value);
                                }

                                if (atts["STORE_ID"] != null)
                                {
                                    paymentRow.STORE_ID = Convert.ToInt32(atts["STORE_ID"].Value);
                                }
                                else
                                {
                                    // Without its own STORE_ID, a payment takes the root's store,
                                    // or 0 when the root had none.
                                    paymentRow.STORE_ID = storeID;
                                }
                                // This test reads the sale row's cardholder flag, which was set or
                                // nulled from the root before any child was read.
                                if (!saleRow.IsCARDHOLDER_PRESENT_INDNull())
                                {
                                    paymentRow.CARDHOLDER_PRESENT_IND = saleRow.CARDHOLDER_PRESENT_IND;
                                }
                                else
                                {
                                    // With no cardholder flag on the sale, every payment gets the
                                    // value 3.
                                    paymentRow.CARDHOLDER_PRESENT_IND = 3;
                                }
                                if (atts["APPROVAL_CODE"] != null)
                                {
                                    // Approval, AVS and transaction references are copied as sent.
                                    // They have no defaults above.
                                    paymentRow.APPROVAL_CODE = Convert.ToString(atts["APPROVAL_CODE"].Value);
                                }

                                if (atts["AVS_RESPONSE"] != null)
                                {
                                    paymentRow.AVS_RESPONSE = Convert.ToString(atts["AVS_RESPONSE"].Value);
                                }
                                if (atts["TRANSACTION_ID"] != null)
                                {
                                    // TRANSACTION_ID maps to CCAPI_TRANSACTION_ID, and
                                    // CLIENT_REFERANCE_ID, spelled as in the message, maps to
                                    // CLIENT_TRANSACTION_ID.
                                    paymentRow.CCAPI_TRANSACTION_ID = Convert.ToInt32(atts["TRANSACTION_ID"].Value);
                                }
                                if (atts["CLIENT_REFERANCE_ID"] != null)
                                {
                                    paymentRow.CLIENT_TRANSACTION_ID = Convert.ToString(atts["CLIENT_REFERANCE_ID"].Value);
                                }
                                if (atts["MSG_DATETIME"] != null)
                                {
                                    paymentRow.MSG_DATETIME = Convert.ToDateTime(atts["MSG_DATETIME"].Value);
                                }
                                else
                                {
                                    // Without MSG_DATETIME, the payment is stamped with local
                                    // server time at parse.
                                    paymentRow.MSG_DATETIME = DateTime.Now;
                                }
                                if (!saleRow.IsCLERK_IDNull())
                                {
                                    // The payment's employee is the sale's clerk when the root
                                    // gave EMP_ID. Otherwise EMP_ID is left unset.
                                    paymentRow.EMP_ID = saleRow.CLERK_ID;
                                }

                                if (atts["MULTIPLE_ORDER"] != null)
                                {
                                    // MULTIPLE_ORDER is stored as text.
                                    paymentRow.MULTIPLE_ORDER = Convert.ToString(atts["MULTIPLE_ORDER"].Value);
                                }

                                // Payments are added in document order, and ITEM_NUM is taken only
                                // from the message, never numbered here.
                                payments.Payment.AddPaymentRow(paymentRow);

                                newPaymentID--;
                            }
                            break;

                        case "marketing_answers":
                            // Answer placeholders also start at -1 for each marketing_answers
                            // element and drop by one per node.
                            int newAnswerID = -1;

                            foreach (XmlNode answerNode in node.ChildNodes)
                            {
                                AnswerDataSet.GetAnswersRow answerRow = answers.GetAnswers.NewGetAnswersRow();

                                atts.RemoveAll();
                                atts = answerNode.Attributes;

                                // Answers are tied to the sale, not to a ticket: INDV_ORG_ID holds
                                // saleID together with the REF_TYPE_SALE_TABLE code.
                                answerRow.INDV_ORG_ID = saleID;
                                answerRow.INDV_ORG_TYP_CD = REF_TYPE_SALE_TABLE;

                                if (atts["ID"] != null)
                                {
                                    // An explicit answer ID is kept, and the placeholder still
                                    // moves down for the next node.
                                    answerRow.ID = Convert.ToInt32(atts["ID"].Value);
                                }
                                else
                                {
                                    answerRow.ID = newAnswerID;
                                }

                                if (atts["QUESTION_ID"] != null)
                                {
                                    // QUESTION_ID and ANSWER stay as the new row had them when
                                    // absent. ANSWER is stored as TEXT.
                                    answerRow.QUESTION_ID = Convert.ToInt32(atts["QUESTION_ID"].Value);
                                }

                                if (atts["ANSWER"] != null)
                                {
                                    answerRow.TEXT = Convert.ToString(atts["ANSWER"].Value);
                                }

                                answers.GetAnswers.AddGetAnswersRow(answerRow);

                                newAnswerID--;
                            }
                            // Reaching this point means every answer node was converted. Nothing
                            // after the loop checks that any section was present, so a root with
                            // no children still yields one sale row.
                            break;
                    }
                }

                // Reached only when every element was converted without an exception.
                isOk = true;
            }
            catch (Exception e)
            {
                Log.Write(LogLevel.ERROR, "Error Converting XML To Sale DataSets", e);
                // Every exception from the try block is logged and wrapped with
                // OESERVICE_XML_PARSE_ERROR, with the original exception passed along. This
                // includes schema, XML, number format, overflow and base64 errors as well as the
                // service-call checks.
                throw new MercuryException(MercuryErrorCode.OESERVICE_XML_PARSE_ERROR, e);
            }

            Log.Write(LogLevel.INFO, "End ConvertXMLToSaleDataSets( string addSaleXML, .....)");
            // This is always true here, because every failure left through the throw above.
            return isOk;
        }
    }
}
