/*
 * Turns the stored data of a sale and its ticket into XML elements for an order request. Each
 * builder loads rows through a lookup method on this class, creates elements in the caller's
 * XmlDocument and copies row columns into attributes, skipping optional columns that are null. The
 * collection builders (card recipients, items, payments, marketing answers) wrap per-row child
 * elements in a container and return null when there are no rows, so the caller can leave that
 * section out. The two wire builders make one element per row but return only the last one.
 * Failures are logged at Fatal level and rethrown as MercuryException.
 */
using System;
using System.Xml;
using System.Web.Services.Protocols;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Components.OrderEntryClient.OrderEntryWebSvc;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace CALBETEC.Mercury.Components.OrderEntryClient
{
    /// <summary>
    /// Create an order on Mercury
    /// </summary>
    public partial class OrderEntryClient : MercuryComponentBase
    {
        /// <summary>
        /// Build Wire Info XML Node
        /// </summary>
        /// <param name="doc">XmlDocument</param>
        /// <param name="dataRow">TicketDataSet.TicketRow</param>
        /// <param name="saleID">Sale ID</param>
        /// <returns>XmlElement</returns>
        private XmlElement BuildGetSaleWireOutInfoNode(XmlDocument doc, TicketDataSet.TicketRow dataRow, int saleID)
        {
            // el starts null and is reassigned once per wire row. The method therefore returns the
            // element built for the last row of ds.WireOrderInfo, or null when the lookup finds no
            // rows, and callers must handle that null.
            XmlElement el = null;
            XmlAttribute att;
            try
            {
                int TicketID = dataRow.ID;
                // Wire order data is loaded by ticket ID. The saleID argument is not used for any
                // lookup; it is only copied into the SALE_ID attribute.
                WireTicketDataSet ds = this.GetWireOutInfo(TicketID);
                CommentsDataSet recDS = this.GetComments(TicketID, REF_TYPE_TICKET_TABLE, "FLCON");
                
                foreach (WireTicketDataSet.WireOrderInfoRow row in ds.WireOrderInfo)
                {
                    // A new element is created for every row, and earlier ones are never attached
                    // to anything. With two wire rows, only the attributes of the second row reach
                    // the caller.
                    el = doc.CreateElement("wire_out_info");

                    //SALE_ID attribute
                    att = doc.CreateAttribute("SALE_ID");
                    att.Value = saleID.ToString();
                    el.Attributes.Append(att);

                    //TICKET_ID attribute
                    att = doc.CreateAttribute("TICKET_ID");
                    att.Value = TicketID.ToString();
                    el.Attributes.Append(att);

                    // PRICE_WITH_DELIVERY
                    if (!row.IsPRICENull())
                    {
                        att = doc.CreateAttribute("PRICE_WITH_DELIVERY");
                        // Numeric ToString calls here and throughout use the current thread
                        // culture, so the decimal separator in values such as PRICE_WITH_DELIVERY
                        // follows that culture.
                        att.Value = row.PRICE.ToString();
                        el.Attributes.Append(att);
                    }

                    // WIRE_EXCHANGE_RATE
                    if (!row.IsWIRE_EXCHANGE_RATENull())
                    {
                        att = doc.CreateAttribute("WIRE_EXCHANGE_RATE");
                        att.Value = row.WIRE_EXCHANGE_RATE.ToString();
                        el.Attributes.Append(att);
                    }

                    // WIRE_SERVICE_ID
                    att = doc.CreateAttribute("WIRE_SERVICE_ID");
                    // WIRE_SERVICE_ID is read without a null check. A null in this column throws,
                    // and the catch below turns that into OrderEntryClientGeneralErr.
                    att.Value = row.WIRE_SERVICE_ID.ToString();
                    el.Attributes.Append(att);                    
                    
                    // AUTO_FORWARDING_IND
                    if (!row.IsAUTO_FORWARDINGNull())
                    {
                        att = doc.CreateAttribute("AUTO_FORWARDING_IND");
                        att.Value = row.AUTO_FORWARDING.ToString();
                        el.Attributes.Append(att);
                    }
                    
                    // SENDING_FLORIST 
                    if (!row.IsSENDING_FLORISTNull())
                    {
                        att = doc.CreateAttribute("SENDING_FLORIST");
                        att.Value = row.SENDING_FLORIST;
                        el.Attributes.Append(att);
                    }
                    
                    // OPERATOR_ID                    
                    if (!row.IsEMP_IDNull())
                    {
                        att = doc.CreateAttribute("OPERATOR_ID");
                        att.Value = row.EMP_ID.ToString();
                        el.Attributes.Append(att);
                    }
                    
                    // PHONED_ORDER
                    if (!row.IsPHONED_INNull())
                    {
                        att = doc.CreateAttribute("PHONED_ORDER");
                        att.Value = row.PHONED_IN.ToString();
                        el.Attributes.Append(att);
                    }

                    // Product 1 info
                    if (!row.IsFIRST_PRODUCT_IDNull())
                    {
                        // PROD_ID_1
                        att = doc.CreateAttribute("PROD_ID_1");
                        att.Value = row.FIRST_PRODUCT_ID.ToString();
                        el.Attributes.Append(att);
                        
                        // PROD_CODE_1
                        ProdCodeByIDAndWireTypeDataSet prodDs = this.GetProdCodeByIDAndWireType(row.FIRST_PRODUCT_ID, "XXX");
                        foreach( ProdCodeByIDAndWireTypeDataSet.FindProdCodeByIDAndWireTypeRow prodRow in prodDs.FindProdCodeByIDAndWireType )
                        {
                            att = doc.CreateAttribute("PROD_CODE_1");
                            att.Value = prodRow.CODE;
                            el.Attributes.Append(att);
                        }
                    }

                    // Product 2 info
                    if (!row.IsSECOND_PRODUCT_IDNull())
                    {
                        // PROD_ID_2
                        att = doc.CreateAttribute("PROD_ID_2");
                        att.Value = row.SECOND_PRODUCT_ID.ToString();
                        el.Attributes.Append(att);
                        
                        // PROD_CODE_2
                        ProdCodeByIDAndWireTypeDataSet prodDs = this.GetProdCodeByIDAndWireType(row.SECOND_PRODUCT_ID, "XXX");
                        foreach( ProdCodeByIDAndWireTypeDataSet.FindProdCodeByIDAndWireTypeRow prodRow in prodDs.FindProdCodeByIDAndWireType )
                        {
                            att = doc.CreateAttribute("PROD_CODE_2");
                            att.Value = prodRow.CODE;
                            el.Attributes.Append(att);
                        }
                    }

                    // PROD_DESC_1 
                    if (!row.IsFIRST_PRODUCT_DESCNull())
                    {
                        att = doc.CreateAttribute("PROD_DESC_1");
                        att.Value = row.FIRST_PRODUCT_DESC;
                        el.Attributes.Append(att);
                    }

                    // PROD_DESC_2 
                    if (!row.IsSECOND_PRODUCT_DESCNull())
                    {
                        att = doc.CreateAttribute("PROD_DESC_2");
                        att.Value = row.SECOND_PRODUCT_DESC;
                        el.Attributes.Append(att);
                    }

                    // FILLING_FLORIST 
                    if (!row.IsFILLING_FLORISTNull())
                    {
                        att = doc.CreateAttribute("FILLING_FLORIST");
                        att.Value = row.FILLING_FLORIST;
                        el.Attributes.Append(att);
                    }

                    // FLORIST_INFO 
                    if (!row.IsFLORIST_INFONull())
                    {
                        att = doc.CreateAttribute("FLORIST_INFO");
                        att.Value = row.FLORIST_INFO;
                        el.Attributes.Append(att);
                    }

                    // PRIORITY_CODE 
                    if (!row.IsPRIORITY_CODENull())
                    {
                        att = doc.CreateAttribute("PRIORITY_CODE");
                        att.Value = row.PRIORITY_CODE;
                        el.Attributes.Append(att);
                    }

                    // FLORIST_CONTACT 
                    if (!row.IsFLORIST_CONTACTNull())
                    {
                        att = doc.CreateAttribute("FLORIST_CONTACT");
                        att.Value = row.FLORIST_CONTACT;
                        el.Attributes.Append(att);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including a MercuryException raised by GetWireOutInfo or
                // GetProdCodeByIDAndWireType, is rethrown as OrderEntryClientGeneralErr with the
                // original as the inner exception. Any more specific error code from a lookup is
                // replaced here, unlike the collection builders, which catch MercuryException
                // first.
                this.Log.Write(LogLevel.Fatal, "Error Building Recipient Node.", ex);
                throw new MercuryException(MercuryErrorCode.OrderEntryClientGeneralErr, ex);
            }
            return el;
        }

        /// <summary>
        /// Build GetSaleAttachedWireInfo XML Node
        /// </summary>
        /// <param name="doc">XmlDocument</param>
        /// <param name="dataRow">TicketDataSet.TicketRow</param>
        /// <returns>XmlElement</returns>
        private XmlElement BuildGetSaleAttachedWireInfoNode(XmlDocument doc, TicketDataSet.TicketRow dataRow)
        {
            XmlElement el = null;
            XmlAttribute att = null;
            int TicketID = 0;
            int MessageID = 0;
            // sendingFlorist is set only for rows that have a sending florist and is not reset
            // between rows. It is used only in the lookup that directly follows its assignment.
            string sendingFlorist = String.Empty;
            GetAttachedWireInInfoDataSet ds = null;
            OutOfCountryAndStateProvDataSet oocStateProvDs = null;

            try
            {
                
                // MSG_ID and TICKET_ID come from the ticket row, not from the wire rows, so every
                // attached_wire_info element built here carries the same pair.
                TicketID = dataRow.ID;
                MessageID = dataRow.MSG_ID;
                // Attached wire rows are loaded by ticket ID and message ID together.
                ds = this.GetAttachedWireInfo(TicketID, MessageID);
                
                foreach (GetAttachedWireInInfoDataSet.GetAttachedWireInfoRow row in ds.GetAttachedWireInfo)
                {
                    // The sending florist looks up out-of-country and state/province data for that
                    // florist. A row without one gets neither those attributes nor SENDING_FLORIST.
                    if (row.IsSENDING_FLORISTNull())
                    {
                        // An empty dataset is used here instead of null, so the out-of-country
                        // loop further down can run without a null check. Its table has no rows,
                        // so that loop adds nothing.
                        oocStateProvDs = new OutOfCountryAndStateProvDataSet();
                    }
                    else
                    {
                        sendingFlorist = row.SENDING_FLORIST;
                        oocStateProvDs = this.GetOutOfCountryAndStateProv(sendingFlorist);
                    }

                    // As in the wire-out builder, each row replaces el, so only the element for
                    // the last attached wire row is returned, or null when there are no rows.
                    el = doc.CreateElement("attached_wire_info");

                    //MSG_ID attribute
                    att = doc.CreateAttribute("MSG_ID");
                    att.Value = MessageID.ToString();
                    el.Attributes.Append(att);

                    //TICKET_ID attribute
                    att = doc.CreateAttribute("TICKET_ID");
                    att.Value = TicketID.ToString();
                    el.Attributes.Append(att);

                    // MSG_TYPE_ID
                    att = doc.CreateAttribute("MSG_TYPE_ID");
                    // SYSTEM_MSG_TYP_ID and, below, RECONCILE_STATUS_CD are read without null
                    // checks. A null in either column throws and ends up as
                    // OrderEntryClientGeneralErr.
                    att.Value = row.SYSTEM_MSG_TYP_ID.ToString();
                    el.Attributes.Append(att);

                    // PRICE_WITH_DELIVERY
                    if (!row.IsORDER_PRICE_AMTNull())
                    {
                        att = doc.CreateAttribute("PRICE_WITH_DELIVERY");
                        att.Value = row.ORDER_PRICE_AMT.ToString();
                        el.Attributes.Append(att);
                    }

                    // RECONCILE_STATUS_CD
                    att = doc.CreateAttribute("RECONCILE_STATUS_CD");
                    att.Value = row.RECONCILE_STATUS_CD.ToString();
                    el.Attributes.Append(att);

                    // WIRE_EXCHANGE_RATE
                    if (!row.IsWIRE_EXCHANGE_RATENull())
                    {
                        att = doc.CreateAttribute("WIRE_EXCHANGE_RATE");
                        att.Value = row.WIRE_EXCHANGE_RATE.ToString();
                        el.Attributes.Append(att);
                    }

                    // RECEIVING_FLORIST
                    if (!row.IsRECEIVING_FLORISTNull())
                    {
                        att = doc.CreateAttribute("RECEIVING_FLORIST");
                        att.Value = row.RECEIVING_FLORIST;
                        el.Attributes.Append(att);
                    }

                    // SENDING_FLORIST
                    if (!row.IsSENDING_FLORISTNull())
                    {
                        // The SENDING_FLORIST attribute and the out-of-country lookup are driven
                        // by the same null test, so the attribute and the country and state data
                        // appear together or not at all.
                        att = doc.CreateAttribute("SENDING_FLORIST");
                        att.Value = row.SENDING_FLORIST;
                        el.Attributes.Append(att);
                    }

                    // WIRE_SERVICE_ID
                    if (!row.IsWIRE_SERVICE_IDNull())
                    {
                        att = doc.CreateAttribute("WIRE_SERVICE_ID");
                        att.Value = row.WIRE_SERVICE_ID.ToString();
                        el.Attributes.Append(att);
                    }

                    // IDLS_STATUS_NBR
                    if (!row.IsIDLS_STATUS_NBRNull())
                    {
                        att = doc.CreateAttribute("IDLS_STATUS_NBR");
                        att.Value = row.IDLS_STATUS_NBR.ToString();
                        el.Attributes.Append(att);
                    }

                    // FLORIST_INFO
                    if (!row.IsFLORIST_INFONull())
                    {
                        att = doc.CreateAttribute("FLORIST_INFO");
                        att.Value = row.FLORIST_INFO;
                        el.Attributes.Append(att);
                    }

                    // Out Of Country and State Prov
                    foreach (OutOfCountryAndStateProvDataSet.GetOutOfCountryAndStateProvRow row2 in oocStateProvDs.GetOutOfCountryAndStateProv)
                    {
                        if (!row2.IsOUT_OF_COUNTRYNull())
                        {
                            // OUT_OF_COUNTRY
                            att = doc.CreateAttribute("OUT_OF_COUNTRY");
                            att.Value = row2.OUT_OF_COUNTRY.ToString();
                            el.Attributes.Append(att);
                        }

                        if (!row2.IsSTATE_PROVNull())
                        {
                            // STATE_PROV
                            att = doc.CreateAttribute("STATE_PROV");
                            att.Value = row2.STATE_PROV;
                            el.Attributes.Append(att);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // As in the wire-out builder, every exception, including a MercuryException from
                // GetAttachedWireInfo or GetOutOfCountryAndStateProv, is collapsed into
                // OrderEntryClientGeneralErr.
                this.Log.Write(LogLevel.Fatal, "Error Building Recipient Node.", ex);
                throw new MercuryException(MercuryErrorCode.OrderEntryClientGeneralErr, ex);
            }
            return el;
        }

        /// <summary>
        /// Build Recipients XML Node
        /// </summary>
        /// <param name="doc">XmlDocument</param>
        /// <param name="dataRow">TicketDataSet.TicketRow</param>
        /// <returns>XmlElement</returns>
        private XmlElement BuildGetSaleCardRecipientsNode(XmlDocument doc, TicketDataSet.TicketRow dataRow)
        {
            XmlElement el = null;
            try
            {
                int TicketID = dataRow.ID;
                // Card recipient names are stored as comments on the ticket with the
                // multiple-recipient comment type. Each comment row becomes one card_recipient
                // child, in the table's row order.
                CommentsDataSet ds = this.GetComments(TicketID, REF_TYPE_TICKET_TABLE, COMMENT_TYPE_MULTIPLE_RECIP);

                // The container exists only when there are rows. With zero rows el stays null, the
                // loop below does not run, so the null el is never dereferenced, and the method
                // returns null.
                if (ds.GetComments.Rows.Count > 0)
                {
                    el = doc.CreateElement("card_recipients");
                }

                foreach (CommentsDataSet.GetCommentsRow row in ds.GetComments.Rows)
                {
                    el.AppendChild(this.BuildGetSaleCardRecipientNode(doc, row));
                }
            }
            catch (MercuryException ex)
            {
                //pass on the call center's error .
                this.Log.Write(LogLevel.Fatal, "Error Building Card Recipients Node.", ex);
                // MercuryException is caught before Exception so that its ErrorID survives the
                // rewrap; for example, a code raised by GetComments reaches the caller unchanged.
                // Any other exception falls through to the handler below and becomes
                // OrderEntryClientGeneralErr.
                throw new MercuryException(ex.ErrorID, ex);
            }
            catch (Exception ex)
            {
                //otherwise, catch all exceptions as general errors
                this.Log.Write(LogLevel.Fatal, "Error Building Card Recipients Node.", ex);
                throw new MercuryException(MercuryErrorCode.OrderEntryClientGeneralErr, ex);
            }

            return el;
        }

        /// <summary>
        /// Build Recipient XML Node
        /// </summary>
        /// <param name="doc">XmlDocument</param>
        /// <param name="dataRow">CommentsDataSet.GetCommentsRow</param>
        /// <returns>XmlElement</returns>
        private XmlElement BuildGetSaleCardRecipientNode(XmlDocument doc, CommentsDataSet.GetCommentsRow dataRow)
        {
            XmlElement el;
            try
            {
                // Each recipient becomes a single element with one NAME attribute, copied verbatim
                // from the comment's TEXT column without a null check.
                el = doc.CreateElement("card_recipient");

                //NAME attribute
                XmlAttribute nameAtt = doc.CreateAttribute("NAME");
                nameAtt.Value = dataRow.TEXT;
                el.Attributes.Append(nameAtt);
            }
            catch (Exception ex)
            {
                this.Log.Write(LogLevel.Fatal, "Error Building Card Recipient Node.", ex);
                throw new MercuryException(MercuryErrorCode.OrderEntryClientGeneralErr, ex);
            }
            return el;
        }

        /// <summary>
        /// Build Items XML Node
        /// </summary>
        /// <param name="doc">XmlDocument</param>
        /// <param name="dataRow">TicketDataSet.TicketRow</param>
        /// <returns>XmlElement</returns>
        private XmlElement BuildGetSaleItemsNode(XmlDocument doc, TicketDataSet.TicketRow dataRow)
        {
            XmlElement el = null;
            try
            {
                int TicketID = dataRow.ID;
                // Items are loaded by ticket ID. The typed table is exposed as _Item.
                ItemDataSet ds = this.GetItems(TicketID);

                // This follows the same null-when-empty rule as card recipients: with no item rows
                // the loop never runs and null is returned.
                if (ds._Item.Rows.Count > 0)
                {
                    el = doc.CreateElement("items");
                }

                foreach (ItemDataSet._ItemRow row in ds._Item.Rows)
                {
                    // Each item row is turned into a child element in the table's row order.
                    // BuildGetSaleItemNode wraps its own errors as OrderEntryClientGeneralErr, and
                    // the MercuryException handler below keeps that code.
                    el.AppendChild(this.BuildGetSaleItemNode(doc, row));
                }
            }
            catch (MercuryException ex)
            {
                //pass on the call center's error .
                this.Log.Write(LogLevel.Fatal, "Error Building Items Node.", ex);
                throw new MercuryException(ex.ErrorID, ex);
            }
            catch (Exception ex)
            {
                //otherwise, catch all exceptions as general errors
                this.Log.Write(LogLevel.Fatal, "Error Building Items Node.", ex);
                throw new MercuryException(MercuryErrorCode.OrderEntryClientGeneralErr, ex);
            }

            return el;
        }
        /// <summary>
        /// Build Item XML Node
        /// </summary>
        /// <param name="doc">XmlDocument</param>
        /// <param name="dataRow">ItemDataSet._ItemRow</param>
        /// <returns>XmlElement</returns>
        private XmlElement BuildGetSaleItemNode(XmlDocument doc, ItemDataSet._ItemRow dataRow)
        {
            XmlElement el;
            XmlAttribute att;
            // itemIsTax is an int holding 0 or 1 so that it can be written directly as ITEM_IS_TAX
            // "0" or "1". Convert.ToBoolean later maps 1 back to true.
            int itemIsTax = 0;
            // -1 is the value the PROD_CODE choice tests against. productID is overwritten with
            // ITEM_EXT_REF before that test, so it is still -1 there only when ITEM_EXT_REF itself
            // is -1.
            int productID = -1;
            try
            {
                // Whether an item counts as tax depends only on ITEM_TYP being equal to
                // ITEM_TYPE_TAX.
                if(dataRow.ITEM_TYP == ITEM_TYPE_TAX)
                {
                    itemIsTax = 1;
                }
                el = doc.CreateElement("item");
                
                //ID attribute
                att = doc.CreateAttribute("ID");
                att.Value = dataRow.ID.ToString();
                el.Attributes.Append(att);

                //TICKET_ID attribute
                att = doc.CreateAttribute("TICKET_ID");
                att.Value = dataRow.TICKET_ID.ToString();
                el.Attributes.Append(att);                

                //ITEM_NUM attribute
                att = doc.CreateAttribute("ITEM_NUM");
                att.Value = dataRow.ITEM_NUMBER.ToString();
                el.Attributes.Append(att);

                //PRODUCT_ID attribute
                att = doc.CreateAttribute("PRODUCT_ID");
                // The item's external reference is sent as PRODUCT_ID and also kept in productID
                // for the PROD_CODE choice below.
                att.Value = dataRow.ITEM_EXT_REF.ToString();
                el.Attributes.Append(att);
                productID = dataRow.ITEM_EXT_REF;

                //QTY attribute
                att = doc.CreateAttribute("QTY");
                att.Value = dataRow.QUANTITY.ToString();
                el.Attributes.Append(att);

                //DESC attribute
                att = doc.CreateAttribute("DESC");
                // DESCRIPTION is copied without a null check, as are the other unconditional
                // columns in this method: ID, TICKET_ID, ITEM_NUMBER, QUANTITY, BASE_PRICE,
                // DISCOUNT_AMT, LINE_ITEM_AMT, DISPLAYABLE and DESIGN_DURATION.
                att.Value = dataRow.DESCRIPTION;
                el.Attributes.Append(att);

                //BASE_AMT attribute
                att = doc.CreateAttribute("BASE_AMT");
                att.Value = dataRow.BASE_PRICE.ToString();
                el.Attributes.Append(att);

                //TAX_CODE_ID attribute
                if(!dataRow.IsTAX_CODE_IDNull())
                {
                    att = doc.CreateAttribute("TAX_CODE_ID");
                    att.Value = dataRow.TAX_CODE_ID.ToString();
                    el.Attributes.Append(att);
                }

                //DESIGNER_ID attribute
                if(!dataRow.IsDESIGNER_IDNull())
                {
                    att = doc.CreateAttribute("DESIGNER_ID");
                    att.Value = dataRow.DESIGNER_ID.ToString();
                    el.Attributes.Append(att);
                }

                //DISCOUNT_AMT attribute
                att = doc.CreateAttribute("DISCOUNT_AMT");
                att.Value = dataRow.DISCOUNT_AMT.ToString();
                el.Attributes.Append(att);

                //ENTERED_DISCOUNT attribute
                if(!dataRow.IsENTERED_DISCOUNTNull())
                {
                    att = doc.CreateAttribute("ENTERED_DISCOUNT");
                    att.Value = dataRow.ENTERED_DISCOUNT;
                    el.Attributes.Append(att);
                }

                //DELIVERY_ZONE_ID attribute
                if (!dataRow.IsZONE_IDNull())
                {
                    att = doc.CreateAttribute("DELIVERY_ZONE_ID");
                    att.Value = dataRow.ZONE_ID.ToString();
                    el.Attributes.Append(att);
                }

                //AMT attribute
                att = doc.CreateAttribute("AMT");
                att.Value = dataRow.LINE_ITEM_AMT.ToString();
                el.Attributes.Append(att);

                //ITEM_IS_TAX attribute
                att = doc.CreateAttribute("ITEM_IS_TAX");
                att.Value = itemIsTax.ToString();
                el.Attributes.Append(att);

                //TAX_1_AMT attribute
                if (!dataRow.IsTAX_1_AMTNull())
                {
                    att = doc.CreateAttribute("TAX_1_AMT");
                    att.Value = dataRow.TAX_1_AMT.ToString();
                    el.Attributes.Append(att);
                }

                //TAX_2_AMT attribute
                if (!dataRow.IsTAX_2_AMTNull())
                {
                    att = doc.CreateAttribute("TAX_2_AMT");
                    att.Value = dataRow.TAX_2_AMT.ToString();
                    el.Attributes.Append(att);
                }

                //DISPLAYABLE attribute
                att = doc.CreateAttribute("DISPLAYABLE");
                att.Value = dataRow.DISPLAYABLE.ToString();
                el.Attributes.Append(att);

                //DESIGN_DATE attribute
                if(!dataRow.IsDESIGN_DATENull())
                {
                    att = doc.CreateAttribute("DESIGN_DATE");
                    // The "s" format is the sortable pattern yyyy-MM-ddTHH:mm:ss. It has no
                    // fractional seconds and no time zone offset, so DESIGN_DATE is sent in
                    // whatever time the stored value holds.
                    att.Value = dataRow.DESIGN_DATE.ToString("s");
                    el.Attributes.Append(att);
                }

                //DESIGN_DURATION attribute
                att = doc.CreateAttribute("DESIGN_DURATION");
                att.Value = dataRow.DESIGN_DURATION.ToString();
                el.Attributes.Append(att);

                //PROD_CODE attribute
                if( productID != -1 && Convert.ToBoolean(itemIsTax) )
                {
                    if (!dataRow.IsTAX_CODENull())
                    {
                        att = doc.CreateAttribute("PROD_CODE");
                        att.Value = dataRow.TAX_CODE;
                        el.Attributes.Append(att);
                    }
                }
                else
                {
                    if (!dataRow.IsPROD_CODENull())
                    {
                        att = doc.CreateAttribute("PROD_CODE");
                        att.Value = dataRow.PROD_CODE;
                        el.Attributes.Append(att);
                    }
                }

                //PRODUCT_STATEMENT_CATEGORY_ID attribute
                if( !dataRow.IsPRODUCT_STATEMENT_CATEGORY_IDNull() )
                {
                    att = doc.CreateAttribute("PRODUCT_STATEMENT_CATEGORY_ID");
                    att.Value = dataRow.PRODUCT_STATEMENT_CATEGORY_ID.ToString();
                    el.Attributes.Append(att);
                }

                //PRODUCT_CATEGORY_ID attribute
                if( !dataRow.IsPRODUCT_CATEGORY_IDNull() )
                {
                    att = doc.CreateAttribute("PRODUCT_CATEGORY_ID");
                    att.Value = dataRow.PRODUCT_CATEGORY_ID.ToString();
                    el.Attributes.Append(att);
                }
            }
            catch (Exception ex)
            {
                this.Log.Write(LogLevel.Fatal, "Error Building Item Node.", ex);
                // Any failure while building the item, including a null in an unchecked column, is
                // logged and rethrown as OrderEntryClientGeneralErr.
                throw new MercuryException(MercuryErrorCode.OrderEntryClientGeneralErr, ex);
            }
            return el;
        }

        /// <summary>
        /// Build Sale Payments XML Node
        /// </summary>
        /// <param name="doc">XmlDocument</param>
        /// <param name="dataRow">SaleDataSet.SaleRow</param>
        /// <returns>XmlElement</returns>
        private XmlElement BuildGetSalePaymentsNode(XmlDocument doc, SaleDataSet.SaleRow dataRow)
        {
            XmlElement el = null;
            int saleID = 0;
            int cust_ID = 0;
            PaymentDataSet payDS = null;
            try
            {
                saleID = dataRow.ID;
                // CUST_ID comes from the sale row and is passed to every payment node, so all
                // payment elements of one sale carry the same customer ID.
                cust_ID = dataRow.CUST_ID;
                payDS = this.GetPayments(saleID);

                // Unlike the item and recipient builders, the loop sits inside the row check, so a
                // sale without payments returns null with no loop attempted.
                if (payDS.Payment.Rows.Count > 0)
                {
                    el = doc.CreateElement("payments");

                    foreach (PaymentDataSet.PaymentRow payRow in payDS.Payment.Rows)
                    {
                        el.AppendChild(this.BuildGetSalePaymentNode(doc, payRow, cust_ID));
                    }
                }
            }
            catch (MercuryException ex)
            {
                this.Log.Write(LogLevel.Fatal, "Error Building Payments Node.", ex);
                //pass on the call center's error.
                throw new MercuryException(ex.ErrorID, ex);
            }
            catch (Exception ex)
            {
                this.Log.Write(LogLevel.Fatal, "Error Building Payments Node.", ex);
                throw new MercuryException(MercuryErrorCode.OrderEntryClientGeneralErr, ex);
            }
            return el;
        }

        /// <summary>
        /// Build Sale Payment XML Node
        /// </summary>
        /// <param name="doc">XmlDocument</param>
        /// <param name="dataRow">PaymentDataSet.PaymentRow</param>
        /// <returns>XmlElement</returns>
        private XmlElement BuildGetSalePaymentNode(XmlDocument doc, PaymentDataSet.PaymentRow dataRow, int cust_ID)
        {
            XmlElement el;
            XmlAttribute att;
            CreditCardPaymentDataSet ccPaymentInfo = null;
            string actionCodePlusAuthNbr = String.Empty;
            try
            {
                el = doc.CreateElement("payment");

                //ID attribute
                att = doc.CreateAttribute("ID");
                att.Value = dataRow.ID.ToString();
                el.Attributes.Append(att);

                //SALE_ID attribute
                att = doc.CreateAttribute("SALE_ID");
                att.Value = dataRow.SALE_ID.ToString();
                el.Attributes.Append(att);

                //PAYMENT_TYPE_ID attribute
                att = doc.CreateAttribute("PAYMENT_TYPE_ID");
                att.Value = dataRow.PAYMENT_TYP_ID.ToString();
                el.Attributes.Append(att);

                //PAYMENT_ITEM_NUMBER attribute
                att = doc.CreateAttribute("PAYMENT_ITEM_NUM");
                att.Value = dataRow.ITEM_NUM.ToString();
                el.Attributes.Append(att);

                //AMT attribute
                att = doc.CreateAttribute("AMT");
                att.Value = dataRow.AMT.ToString();
                el.Attributes.Append(att);

                //CC_ID attribute
                if(!dataRow.IsINDV_ORG_IDNull())
                {
                    // CC_ID carries INDV_ORG_ID, which is also the key matched against credit-card
                    // payment rows in the credit branch below.
                    att = doc.CreateAttribute("CC_ID");
                    att.Value = dataRow.INDV_ORG_ID.ToString();
                    el.Attributes.Append(att);
                }
                
                //CARD_NUM attribute
                if(!dataRow.IsCARD_NBRNull())
                {
                    att = doc.CreateAttribute("CARD_NUM");
                    att.Value = dataRow.CARD_NBR.ToString();
                    el.Attributes.Append(att);
                }

                //CC_TYPE_ID attribute
                if(!dataRow.IsCREDIT_CARD_TYP_IDNull())
                {
                    att = doc.CreateAttribute("CC_TYPE_ID");
                    att.Value = dataRow.CREDIT_CARD_TYP_ID.ToString();
                    el.Attributes.Append(att);
                }

                //EXPR_DATE attribute
                if(!dataRow.IsEXPERATION_DATENull())
                {
                    att = doc.CreateAttribute("EXPR_DATE");
                    // The expiration date uses the same sortable "s" format as DESIGN_DATE.
                    att.Value = dataRow.EXPERATION_DATE.ToString("s");
                    el.Attributes.Append(att);
                }

                //ACCT_NAME attribute
                if (!dataRow.IsNAMENull())
                {
                    att = doc.CreateAttribute("ACCT_NAME");
                    att.Value = dataRow.NAME;
                    el.Attributes.Append(att);
                }
                
                //APPROVED_IND & PROCESSED_IND attributes
                if (dataRow.PAYMENT_TYP_ID == PAYMENT_TYPE_CREDIT)
                {
                    // Credit-card details are loaded for the whole sale, so a sale with several
                    // credit payments repeats this lookup once per payment. The loop below then
                    // keeps only the row whose ID equals this payment's INDV_ORG_ID.
                    ccPaymentInfo = this.GetCreditCardPayments(dataRow.SALE_ID);
                    
                    if (!dataRow.IsAPPROVED_INDNull())
                    {
                        att = doc.CreateAttribute("APPROVED_IND");
                        att.Value = dataRow.APPROVED_IND.ToString();
                        el.Attributes.Append(att);
                    }

                    if (!dataRow.IsPROCESSED_INDNull())
                    {

                        att = doc.CreateAttribute("PROCESSED_IND");
                        att.Value = dataRow.PROCESSED_IND.ToString();
                        el.Attributes.Append(att);
                    }

                    foreach (CreditCardPaymentDataSet.GetCreditCardPaymentsRow ccRow in ccPaymentInfo.GetCreditCardPayments)
                    {
                        // The null test comes first, and && short-circuits, so INDV_ORG_ID is
                        // never read when it is null. A credit payment without INDV_ORG_ID gets no
                        // APPROVAL_AVS_TEXT.
                        if( !dataRow.IsINDV_ORG_IDNull() && ccRow.ID == dataRow.INDV_ORG_ID )
                        {
                            if ( !ccRow.IsAUTH_NBRNull() || !ccRow.IsACTION_CDNull() )
                            {
                                // The text is reset for each matching row so that values never
                                // carry over. The action code comes first, then the auth number,
                                // with no separator: action code A and auth number 123 give A123,
                                // and an auth number 123 alone gives 123. If more than one row
                                // matches, Append keeps the last one.
                                actionCodePlusAuthNbr = string.Empty;
                                if( !ccRow.IsACTION_CDNull() )
                                {
                                    actionCodePlusAuthNbr += ccRow.ACTION_CD;
                                }
                                if( !ccRow.IsAUTH_NBRNull() )
                                {
                                    actionCodePlusAuthNbr += ccRow.AUTH_NBR;
                                }
                                att = doc.CreateAttribute("APPROVAL_AVS_TEXT");
                                att.Value = actionCodePlusAuthNbr;
                                el.Attributes.Append(att);
                            }
                        }
                    }
                }
                else if (dataRow.PAYMENT_TYP_ID == PAYMENT_TYPE_DEBIT)
                {
                    // For debit the indicator values are fixed, and any APPROVED_IND or
                    // PROCESSED_IND stored on the row is ignored.
                    att = doc.CreateAttribute("APPROVED_IND");
                    att.Value = "1";
                    el.Attributes.Append(att);

                    att = doc.CreateAttribute("PROCESSED_IND");
                    att.Value = "0";
                    el.Attributes.Append(att);
                }

                //CUST_ID attribute
                att = doc.CreateAttribute("CUST_ID");
                // CUST_ID is always written, taken from the argument rather than from the payment
                // row.
                att.Value = cust_ID.ToString();
                el.Attributes.Append(att);

                //REFERENCE attribute
                if(!dataRow.IsREFERENCENull())
                {
                    att = doc.CreateAttribute("REFERENCE");
                    att.Value = dataRow.REFERENCE;
                    el.Attributes.Append(att);
                }

                //TRACK_1_DATA attribute
                if (!dataRow.IsTRACK_1Null())
                {
                    att = doc.CreateAttribute("TRACK_1_DATA");
                    att.Value = dataRow.TRACK_1;
                    el.Attributes.Append(att);
                }

                //TRACK_2_DATA attribute
                if (!dataRow.IsTRACK_2Null())
                {
                    att = doc.CreateAttribute("TRACK_2_DATA");
                    att.Value = dataRow.TRACK_2;
                    el.Attributes.Append(att);
                }

                //CARD_NUM_ENC attribute
                if (!dataRow.IsCARD_NBR_ENCNull())
                {
                    att = doc.CreateAttribute("CARD_NUM_ENC");
                    // The encrypted columns are byte arrays. Base64 turns them into text that is
                    // valid in an attribute value, with every 3 bytes becoming 4 characters, so 16
                    // bytes give 24 characters including padding. Plain and encrypted columns are
                    // tested separately, so a payment can carry both CARD_NUM and CARD_NUM_ENC.
                    att.Value = Convert.ToBase64String(dataRow.CARD_NBR_ENC);
                    el.Attributes.Append(att);
                }

                //EXPR_DATE_ENC attribute
                if (!dataRow.IsEXPERATION_DATE_ENCNull())
                {
                    att = doc.CreateAttribute("EXPR_DATE_ENC");
                    att.Value = Convert.ToBase64String(dataRow.EXPERATION_DATE_ENC);
                    el.Attributes.Append(att);
                }

                //TRACK_1_DATA_ENC attribute
                if (!dataRow.IsTRACK_1_ENCNull())
                {
                    att = doc.CreateAttribute("TRACK_1_DATA_ENC");
                    att.Value = Convert.ToBase64String(dataRow.TRACK_1_ENC);
                    el.Attributes.Append(att);
                }

                //TRACK_2_DATA_ENC attribute
                if (!dataRow.IsTRACK_2_ENCNull())
                {
                    att = doc.CreateAttribute("TRACK_2_DATA_ENC");
                    att.Value = Convert.ToBase64String(dataRow.TRACK_2_ENC);
                    el.Attributes.Append(att);
                }
            }
            catch (Exception ex)
            {
                this.Log.Write(LogLevel.Fatal, "Error Building Payment Node.", ex);
                // Any failure, including one from GetCreditCardPayments, is rethrown as
                // OrderEntryClientGeneralErr.
                throw new MercuryException(MercuryErrorCode.OrderEntryClientGeneralErr, ex);
            }
            return el;
        }

        /// <summary>
        /// Build Sale Marketing Answers XML Node
        /// </summary>
        /// <param name="doc">XmlDocument</param>
        /// <param name="dataRow">SaleDataSet.SaleRow</param>
        /// <returns>XmlElement</returns>
        private XmlElement BuildGetSaleMarketingAnswersNode(XmlDocument doc, SaleDataSet.SaleRow dataRow)
        {
            XmlElement el = null;
            int saleID = 0;
            AnswerDataSet ds = null;
            bool wasSet = false;

            try
            {
                saleID = dataRow.ID;
                // Marketing answers are loaded by sale ID with the sale-table reference type, so
                // this section is tied to the sale rather than to the ticket.
                ds = this.GetAnswers(saleID, REF_TYPE_SALE_TABLE);

                // The container is created only when rows exist. With zero rows the loop does not
                // touch the null el.
                if (ds.GetAnswers.Rows.Count > 0)
                {
                    el = doc.CreateElement("marketing_answers");
                }

                // Each answer row is appended as a child in row order, and wasSet records that at
                // least one child was added.
                foreach (AnswerDataSet.GetAnswersRow row in ds.GetAnswers.Rows)
                {
                    el.AppendChild(this.BuildGetSaleMarketingAnswerNode(doc, row));
                    wasSet = true;
                }

                // Whenever rows exist the loop runs and sets wasSet, so this reset takes effect
                // only when there were no rows, in which case el is already null. The result is
                // null exactly when the sale has no answers.
                if (!wasSet)
                {
                    el = null;
                }
            }
            catch (MercuryException ex)
            {
                this.Log.Write(LogLevel.Fatal, "Error Building Marketing Answers Node.", ex);
                //pass on the call center's error .
                throw new MercuryException(ex.ErrorID, ex);
            }
            catch (Exception ex)
            {
                this.Log.Write(LogLevel.Fatal, "Error Building Marketing Answers Node.", ex);
                throw new MercuryException(MercuryErrorCode.OrderEntryClientGeneralErr, ex);
            }

            return el;
        }
    }

}
