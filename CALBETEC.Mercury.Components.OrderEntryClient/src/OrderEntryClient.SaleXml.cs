/*
 * Turns sale and standing-order records fetched through the order entry web service into XML
 * strings for response messages. ConvertSaleDataSetToXML picks either the standing-order branch or
 * the sale branch and builds one root element whose attributes come from row data. In the sale
 * branch it calls BuildGetSaleTicketsNode, which calls BuildGetSaleTicketNode for each ticket,
 * which in turn adds recipient, phoned-in and other child nodes. Each builder creates its nodes
 * from the one XmlDocument passed down, so they can all be attached to the same tree. Failures are
 * logged through base.Log and rethrown as MercuryException.
 */
using System;
using System.Xml;

using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Components.OrderEntryClient.OrderEntryWebSvc;

namespace CALBETEC.Mercury.Components.OrderEntryClient
{
	public partial class OrderEntryClient : MercuryComponentBase
	{
		/// <summary>
		/// Returns null without calling the service when GetOrderEntryService yields null, and
		/// ConvertSaleDataSetToXML turns that null into an error XML string.
		/// </summary>
		private StandingOrderDataSet GetStandingOrderTemplate(int standingOrderID)
		{
			StandingOrderDataSet dataset = null;
			try
			{
				// A plain Exception is thrown here, so it falls to the second catch and is
				// rethrown as MercuryException with UNKNOWN; zero passes the check, and -1 is
				// logged and rethrown as UNKNOWN.
				if(standingOrderID<0)
				{
					throw new System.Exception("Invalid Standing Order ID, less than zero.");
				}

				OrderEntryService orderEntryService = GetOrderEntryService();
				if(orderEntryService != null)
				{
					dataset = orderEntryService.GetStandingOrderTemplate(standingOrderID);
				}

			}
			catch(MercuryException me)
			{
				// This handler comes before the general one so that a MercuryException raised by
				// the service keeps its ErrorID when it is wrapped; any other exception falls
				// through to the next handler and gets UNKNOWN.
				base.Log.Write(LogLevel.ERROR,String.Format("Error getting Data for Standing Order ID: {0}",standingOrderID),me);
				throw new MercuryException(me.ErrorID,me);
			}
			catch(Exception e)
			{
				base.Log.Write(LogLevel.ERROR,String.Format("Error getting Data for Standing Order ID: {0}",standingOrderID),e);
				throw new MercuryException(MercuryErrorCode.UNKNOWN,e);
			}
			return dataset;
		}

		/// <summary>
		/// Passes the POS indicator, terminal and session IDs to the service unchanged; when no
		/// service is available the result stays 0, the same value a real status of 0 would give.
		/// </summary>
		private int GetSaleChangeStatus(int saleID, int posIND, int posTerminal_ID, int posSession_ID)
		{
			int saleChangeStatus = 0;
			try
			{
				// Same handling as the standing order check: a negative ID ends up as a
				// MercuryException with UNKNOWN, and zero is accepted.
				if(saleID<0)
				{
					throw new System.Exception("Invalid Sale ID, less than zero.");
				}

				OrderEntryService orderEntryService = GetOrderEntryService();
				if(orderEntryService != null)
				{
					saleChangeStatus = orderEntryService.GetSaleChangeStatus(saleID, posIND, posTerminal_ID, posSession_ID);
				}

			}
			catch(MercuryException me)
			{
				base.Log.Write(LogLevel.ERROR,String.Format("Error getting Sale Change Status Code for Sale: {0}",saleID),me);
				throw new MercuryException(me.ErrorID,me);
			}
			catch(Exception e)
			{
				base.Log.Write(LogLevel.ERROR,String.Format("Error getting Sale Change Status Code for Sale: {0}",saleID),e);
				throw new MercuryException(MercuryErrorCode.UNKNOWN,e);
			}
			return saleChangeStatus;
		}

        /// <summary>
        /// A positive standingOrderID takes priority even when sale is non-null; otherwise a
        /// non-null sale is used; otherwise String.Empty is returned. With standingOrderID 5 and a
        /// sale, only standing_order XML comes back; with standingOrderID 0 and a null sale, the
        /// result is an empty string. saleChangeStatus is read only in the sale branch.
        /// </summary>
        private string ConvertSaleDataSetToXML(SaleDataSet sale, int saleChangeStatus, int standingOrderID)
		{
			string xmlString = String.Empty;
			int saleID = 0;
			POSTransactionDataSet posTransDataSet = null;
    		StandingOrderDataSet standingOrderDataSet = null;
			try
			{
				XmlDocument doc;
				XmlElement docNode;
				XmlAttribute docAttribute;
				if(standingOrderID > 0)  // Build Standing Order XML Response
				{
					doc = new XmlDocument();
					docNode = doc.CreateElement("standing_order");

					docAttribute = doc.CreateAttribute("xmlns");
					docAttribute.Value=XMLSCHEMA_NAMESPACE_MSG_GET_STANDING_ORDER_XML_RESP;
					docNode.Attributes.Append(docAttribute);

					standingOrderDataSet = GetStandingOrderTemplate(standingOrderID);
					// When the dataset is null, an error XML string is returned instead of an
					// exception, so callers get an XML string either way and have to inspect its
					// content to tell success from failure.
					if(standingOrderDataSet == null)
					{
						return MercuryErrorXML.FormatMercuryXMLError("StandingOrder dataset is null.", MercuryErrorXML.SERVICE_LAYER_UNEXPECTED_FAIL);
					}

					// XmlAttributeCollection.Append replaces an attribute that has the same name,
					// so with several template rows the last row's values remain. With zero rows
					// the element carries only xmlns. A TEMPLATE from an earlier row survives if a
					// later row's template is null.
					foreach(StandingOrderDataSet.StandingOrderTemplateRow order in standingOrderDataSet.StandingOrderTemplate.Rows)
					{
						docAttribute = doc.CreateAttribute("ID");
						docAttribute.Value = standingOrderID.ToString();
						docNode.Attributes.Append(docAttribute);

						docAttribute = doc.CreateAttribute("CUST_ID");
						docAttribute.Value = order.CUST_ID.ToString();
						docNode.Attributes.Append(docAttribute);

						docAttribute = doc.CreateAttribute("STORE_ID");
						docAttribute.Value = order.STORE_ID.ToString();
						docNode.Attributes.Append(docAttribute);

						if(!order.IsORDER_TEMPLATENull())
						{
							docAttribute = doc.CreateAttribute("TEMPLATE");
							docAttribute.Value = order.ORDER_TEMPLATE;
							docNode.Attributes.Append(docAttribute);
						}
					}

					// The root is attached only after all its attributes are set; no
					// XmlDeclaration is created, so OuterXml holds just the element markup.
					doc.AppendChild(docNode);
					xmlString = doc.OuterXml;
					doc = null;
				}
				else if(sale != null)  // Build Get Sale XML Response
				{
					// Only the first Sale row is read; an empty table throws here, and the catch
					// below reports it as PARSING.
					SaleDataSet.SaleRow saleRow = (SaleDataSet.SaleRow)sale.Sale.Rows[0];

					doc = new XmlDocument();
					docNode = doc.CreateElement("sale");
					XmlElement docChildNode = null;

					docAttribute = doc.CreateAttribute("xmlns");
					// A Filed status selects the filed-sale namespace; every other status gets the
					// regular get-sale namespace.
					if(saleRow.SALE_STATUS_ID == (int)SaleStatusEnum.Filed)
					{
						docAttribute.Value=XMLSCHEMA_NAMESPACE_MSG_GET_FILED_SALE_XML_RESP;
					}
					else
					{
						docAttribute.Value=XMLSCHEMA_NAMESPACE_MSG_GET_SALE_XML_RESP;
					}
					docNode.Attributes.Append(docAttribute);

					saleID = saleRow.ID;
					// The POS transaction lookup uses the row's ID, and its rows later supply
					// LAST_POS_SESSION_ID.
					posTransDataSet = GetPOSTransactionForSale(saleID);

					docAttribute = doc.CreateAttribute("ID");
					docAttribute.Value = saleRow.ID.ToString();
					docNode.Attributes.Append(docAttribute);

					docAttribute = doc.CreateAttribute("SALE_TYPE_ID");
					docAttribute.Value = saleRow.SALE_TYP_ID.ToString();
					docNode.Attributes.Append(docAttribute);

					docAttribute = doc.CreateAttribute("SALE_STATUS_ID");
					docAttribute.Value = saleRow.SALE_STATUS_ID.ToString();
					docNode.Attributes.Append(docAttribute);

					// This value comes from the parameter, not from the sale row.
					docAttribute = doc.CreateAttribute("SALE_CHANGE_STATUS_CODE");
					docAttribute.Value = saleChangeStatus.ToString();
					docNode.Attributes.Append(docAttribute);

					docAttribute = doc.CreateAttribute("HOUSE_CREDIT_IND");
					docAttribute.Value = saleRow.HOUSE_CREDIT_IND.ToString();
					docNode.Attributes.Append(docAttribute);

					docAttribute = doc.CreateAttribute("CUST_ID");
					docAttribute.Value = saleRow.CUST_ID.ToString();
					docNode.Attributes.Append(docAttribute);

					docAttribute = doc.CreateAttribute("EMP_ID");
					docAttribute.Value = saleRow.CLERK_ID.ToString();
					docNode.Attributes.Append(docAttribute);

					docAttribute = doc.CreateAttribute("STORE_ID");
					docAttribute.Value = saleRow.STORE_ID.ToString();
					docNode.Attributes.Append(docAttribute);

					// The "s" format writes the culture-independent sortable pattern
					// yyyy-MM-ddTHH:mm:ss, with no time zone offset.
					docAttribute = doc.CreateAttribute("SALE_DATE");
					docAttribute.Value = saleRow.SALE_DATE.ToString("s");
					docNode.Attributes.Append(docAttribute);

					docAttribute = doc.CreateAttribute("SALE_DURATION");
					docAttribute.Value = saleRow.SALE_DURATION.ToString();
					docNode.Attributes.Append(docAttribute);

					docAttribute = doc.CreateAttribute("PRINTER_ID");
					docAttribute.Value = saleRow.PRINTER_ID.ToString();
					docNode.Attributes.Append(docAttribute);

					// Optional columns are checked first because typed DataSet getters throw
					// StrongTypingException on DBNull; a null column leaves the attribute out
					// entirely rather than giving it an empty value.
					if(!saleRow.IsTRAY_IDNull())
					{
						docAttribute = doc.CreateAttribute("TRAY_CODE_ID");
						docAttribute.Value = saleRow.TRAY_ID.ToString();
						docNode.Attributes.Append(docAttribute);
					}

					if(!saleRow.IsORDERED_BYNull())
					{
						docAttribute = doc.CreateAttribute("ORDERED_BY");
						docAttribute.Value = saleRow.ORDERED_BY;
						docNode.Attributes.Append(docAttribute);
					}

					if(!saleRow.IsINVOICE_ADDRNull())
					{
						docAttribute = doc.CreateAttribute("INVOICE_ADDR");
						docAttribute.Value = saleRow.INVOICE_ADDR;
						docNode.Attributes.Append(docAttribute);
					}

					if(!saleRow.IsNOTENull())
					{
						docAttribute = doc.CreateAttribute("NOTE");
						docAttribute.Value = saleRow.NOTE;
						docNode.Attributes.Append(docAttribute);
					}

					if(!saleRow.IsCARDHOLDER_PRESENT_INDNull())
					{
						docAttribute = doc.CreateAttribute("CARDHOLDER_PRESENT");
						docAttribute.Value = saleRow.CARDHOLDER_PRESENT_IND.ToString();
						docNode.Attributes.Append(docAttribute);
					}

					if(!saleRow.IsREFERRAL_TYP_IDNull())
					{
						docAttribute = doc.CreateAttribute("REFERRAL_CODE_ID");
						docAttribute.Value = saleRow.REFERRAL_TYP_ID.ToString();
						docNode.Attributes.Append(docAttribute);
					}

					if(!saleRow.IsCOD_INDNull())
					{
						docAttribute = doc.CreateAttribute("COD");
						docAttribute.Value = saleRow.COD_IND.ToString();
						docNode.Attributes.Append(docAttribute);
					}

					// Each row overwrites the same attribute name, so with several POS
					// transactions the last row's session ID remains; with no rows the attribute
					// is absent.
					foreach(POSTransactionDataSet.POSTransactionRow posTransactionRow in posTransDataSet.POSTransaction.Rows)
					{
						docAttribute = doc.CreateAttribute("LAST_POS_SESSION_ID");
						docAttribute.Value = posTransactionRow.POS_SESSION_ID.ToString();
						docNode.Attributes.Append(docAttribute);
					}
					// The tickets builder never returns null, so its node is appended
					// unconditionally; payments and marketing answers are appended only when their
					// builders return an element. Children appear in the order tickets, payments,
					// marketing answers.
					docNode.AppendChild(BuildGetSaleTicketsNode(doc, saleRow));

					if((docChildNode=BuildGetSalePaymentsNode(doc, saleRow))!=null)
					{
						docNode.AppendChild(docChildNode);
					}

					if((docChildNode=BuildGetSaleMarketingAnswersNode(doc, saleRow)) != null)
					{
						docNode.AppendChild(docChildNode);
					}

					doc.AppendChild(docNode);
					xmlString = doc.OuterXml;
					doc = null;
				}
			}
			catch(Exception e)
			{
				// Every exception caught here, including a MercuryException from a helper, is
				// rewrapped with PARSING; the helper's own ErrorID survives only on the inner
				// exception.
				base.Log.Write(LogLevel.VERBOSE,"Error building Get Sale return xml",e);
				throw new MercuryException(MercuryErrorCode.PARSING,e);
			}

			return xmlString;
		}

		/// <summary>
		/// The tickets element is created before the loop, so a sale with no ticket rows yields an
		/// empty tickets element rather than null.
		/// </summary>
		private XmlElement BuildGetSaleTicketsNode(XmlDocument doc, SaleDataSet.SaleRow dataRow)
		{
			XmlElement element;
			int saleID;
			TicketDataSet dataSet = null;

			try
			{
				saleID = dataRow.ID;
				dataSet = GetTickets(saleID);

				element = doc.CreateElement("tickets");

				foreach(TicketDataSet.TicketRow ticketRow in dataSet.Ticket.Rows)
				{
					element.AppendChild(BuildGetSaleTicketNode(doc, ticketRow, saleID));
				}
			}
			catch(MercuryException me)
			{
				base.Log.Write(LogLevel.ERROR, "Error Building Tickets Node.",me);
				throw new MercuryException(me.ErrorID,me);
			}
			catch(Exception e)
			{
				base.Log.Write(LogLevel.ERROR, "Error Building Tickets Node.",e);
				// Non-Mercury exceptions become PARSING here, while a MercuryException from the
				// lookup keeps its ErrorID through the first catch.
				throw new MercuryException(MercuryErrorCode.PARSING,e);
			}

			return element;
		}


		/// <summary>
		/// Fixed attributes are always written and optional ones only when non-null. Child nodes
		/// then follow in order: recipient, at most one of phoned-in, wire-out or attached wire,
		/// then card recipients, then items. Any failure is rethrown as PARSING.
		/// </summary>
		private XmlElement BuildGetSaleTicketNode(XmlDocument doc, TicketDataSet.TicketRow dataRow, int saleID)
		{
			XmlElement element, childElement;
			XmlAttribute attribute;
			DeliveryDriverDataSet deliveryDriverDataSet = null;
		    int ticketID = 0;
			try
			{
				ticketID = dataRow.ID;
				// Driver rows are fetched by ticket ID before the element is built and later set
				// DELIV_DRIVER_NAME.
				deliveryDriverDataSet = GetDeliveryDriver(ticketID);

				element = doc.CreateElement("ticket");

				attribute = doc.CreateAttribute("ID");
				attribute.Value = dataRow.ID.ToString();
				element.Attributes.Append(attribute);

				attribute = doc.CreateAttribute("SALE_ID");
				attribute.Value = dataRow.SALE_ID.ToString();
				element.Attributes.Append(attribute);

				attribute = doc.CreateAttribute("TICKET_POSITION");
				attribute.Value = dataRow.TICKET_POSITION.ToString();
				element.Attributes.Append(attribute);

				attribute = doc.CreateAttribute("WIRE_IN_IND");
				attribute.Value = dataRow.WIRE_IN_IND.ToString();
				element.Attributes.Append(attribute);

				// MSG_STATUS_CD is written only inside this block, so a status code on a ticket
				// with a null MSG_ID is not emitted.
				if(!dataRow.IsMSG_IDNull())
				{
					attribute = doc.CreateAttribute("MSG_ID");
					attribute.Value = dataRow.MSG_ID.ToString();
					element.Attributes.Append(attribute);

					if(!dataRow.IsMSG_STATUS_CDNull())
					{
						attribute = doc.CreateAttribute("MSG_STATUS_CD");
						attribute.Value = dataRow.MSG_STATUS_CD.ToString();
						element.Attributes.Append(attribute);
					}
				}

				attribute = doc.CreateAttribute("OCCASION_ID");
				attribute.Value = dataRow.OCCASION_ID.ToString();
				element.Attributes.Append(attribute);

				if(!dataRow.IsDELIVERY_DATE_INSTRNull())
				{
					attribute = doc.CreateAttribute("DELIVERY_DATE_INSTR");
					attribute.Value = dataRow.DELIVERY_DATE_INSTR;
					element.Attributes.Append(attribute);
				}

				attribute = doc.CreateAttribute("DELIVERY_ZONE_ID");
				attribute.Value = dataRow.DELIVERY_ZONE_ID.ToString();
				element.Attributes.Append(attribute);

				if(!dataRow.IsDELIV_DATENull())
				{
					attribute = doc.CreateAttribute("DELIVERY_DATE");
					attribute.Value = dataRow.DELIV_DATE.ToString("s");
					element.Attributes.Append(attribute);
				}

				if(!dataRow.IsSPECIAL_INSTRNull())
				{
					attribute = doc.CreateAttribute("SPECIAL_INSTR");
					attribute.Value = dataRow.SPECIAL_INSTR;
					element.Attributes.Append(attribute);
				}

				if(!dataRow.IsCARD_FONTNull())
				{
					attribute = doc.CreateAttribute("CARD_FONT");
					attribute.Value = dataRow.CARD_FONT;
					element.Attributes.Append(attribute);
				}

				if(!dataRow.IsCARD_JUSTNull())
				{
					attribute = doc.CreateAttribute("CARD_JUST");
					attribute.Value = dataRow.CARD_JUST.ToString();
					element.Attributes.Append(attribute);
				}

				if(!dataRow.IsCARD_FONT_SIZENull())
				{
					attribute = doc.CreateAttribute("CARD_FONT_SIZE");
					attribute.Value = dataRow.CARD_FONT_SIZE.ToString();
					element.Attributes.Append(attribute);
				}

				if(!dataRow.IsCARD_TEXTNull())
				{
					attribute = doc.CreateAttribute("CARD_TEXT");
					attribute.Value = dataRow.CARD_TEXT;
					element.Attributes.Append(attribute);
				}

				if(!dataRow.IsREFERENCENull())
				{
					attribute = doc.CreateAttribute("REFERENCE");
					attribute.Value = dataRow.REFERENCE;
					element.Attributes.Append(attribute);
				}

				attribute = doc.CreateAttribute("DELIV_CONFIRM_IND");
				attribute.Value = dataRow.DELIV_CONFIRM_IND.ToString();
				element.Attributes.Append(attribute);

				if(!dataRow.IsDELIV_CONFIRM_TEMPLATE_FILENAMENull())
				{
					attribute = doc.CreateAttribute("DELIV_CONFIRM_TEMPLATE");
					attribute.Value = dataRow.DELIV_CONFIRM_TEMPLATE_FILENAME;
					element.Attributes.Append(attribute);
				}

				if(!dataRow.IsEMAIL_ADDRESSNull())
				{
					attribute = doc.CreateAttribute("DELIV_CONFIRM_EMAIL");
					attribute.Value = dataRow.EMAIL_ADDRESS;
					element.Attributes.Append(attribute);
				}

				attribute = doc.CreateAttribute("DELIVERED_IND");
				attribute.Value = dataRow.DELIVERED_IND.ToString();
				element.Attributes.Append(attribute);

				if(!dataRow.IsDELIV_STATUS_NOTE_CODE_IDNull())
				{
					attribute = doc.CreateAttribute("DELIVERY_STATUS_ID");
					attribute.Value = dataRow.DELIV_STATUS_NOTE_CODE_ID.ToString();
					element.Attributes.Append(attribute);
				}

				if(!dataRow.IsDATE_DELIVEREDNull())
				{
					attribute = doc.CreateAttribute("DATE_DELIVERED");
					attribute.Value = dataRow.DATE_DELIVERED.ToString("s");
					element.Attributes.Append(attribute);
				}

				// Same-name Append replaces earlier values, so with several driver rows only the
				// last name remains; with none the attribute is absent.
				foreach(DeliveryDriverDataSet.GetDelivDriverForTicketRow row in deliveryDriverDataSet.GetDelivDriverForTicket.Rows)
				{
					attribute = doc.CreateAttribute("DELIV_DRIVER_NAME");
					attribute.Value = row.NAME;
					element.Attributes.Append(attribute);
				}

				attribute = doc.CreateAttribute("DELIV_CONFIRM_SENT_IND");
				attribute.Value = dataRow.DELIV_CONFIRM_SENT_IND.ToString();
				element.Attributes.Append(attribute);

				if(!dataRow.IsROUTE_STATUS_IDNull())
				{
					attribute = doc.CreateAttribute("ROUTE_STATUS_ID");
					attribute.Value = dataRow.ROUTE_STATUS_ID.ToString();
					element.Attributes.Append(attribute);
				}

				attribute = doc.CreateAttribute("REFUND_IND");
				attribute.Value = dataRow.REFUND_IND.ToString();
				element.Attributes.Append(attribute);

				if(!dataRow.IsFUNERAL_LOG_IDNull())
				{
					attribute = doc.CreateAttribute("FUNERAL_LOG_ID");
					attribute.Value = dataRow.FUNERAL_LOG_ID.ToString();
					element.Attributes.Append(attribute);
				}

				if(!dataRow.IsTRANSFERRED_TO_IDNull())
				{
					attribute = doc.CreateAttribute("TRANSFERRED_TO_ID");
					attribute.Value = dataRow.TRANSFERRED_TO_ID.ToString();
					element.Attributes.Append(attribute);
				}

				if(!dataRow.IsSECOND_CHOICE_CODENull())
				{
					attribute = doc.CreateAttribute("SECOND_CHOICE_CODE");
					attribute.Value = dataRow.SECOND_CHOICE_CODE.ToString();
					element.Attributes.Append(attribute);
				}

				if(!dataRow.IsSECOND_CHOICE_DESCNull())
				{
					attribute = doc.CreateAttribute("SECOND_CHOICE_DESC");
					attribute.Value = dataRow.SECOND_CHOICE_DESC.ToString();
					element.Attributes.Append(attribute);
				}

				if(!dataRow.IsPICTURE_IDNull())
				{
					attribute = doc.CreateAttribute("PICTURE_IND");
					attribute.Value = dataRow.PICTURE_ID.ToString();
					element.Attributes.Append(attribute);
				}

				// The recipient builder is called only for a non-null RECIPIENT_ID; it also
				// returns null for IDs of zero or less, and that case is skipped.
				if(!dataRow.IsRECIPIENT_IDNull())
				{
					if((childElement=BuildGetSaleRecipientNode(doc,dataRow)) != null)
					{
						element.AppendChild(childElement);
					}
				}

				// Priority chain: wire-out is tried only when phoned-in info returns null, and
				// attached wire only when both are null and MSG_ID is present. A ticket with
				// phoned-in rows and a MSG_ID gets only phoned_in_info.
				if((childElement=BuildGetSalePhonedInInfoNode(doc,dataRow)) != null)
				{
					element.AppendChild(childElement);
				}
				else if((childElement=BuildGetSaleWireOutInfoNode(doc, dataRow, saleID)) != null)
				{
					element.AppendChild(childElement);
				}
				else if(!dataRow.IsMSG_IDNull())
				{
					if((childElement=BuildGetSaleAttachedWireInfoNode(doc,dataRow)) != null)
					{
						element.AppendChild(childElement);
					}
				}

				// Card recipients and items are added independently of the chain above.
				if((childElement=BuildGetSaleCardRecipientsNode(doc,dataRow))!=null)
				{
					element.AppendChild(childElement);
				}

				if((childElement=BuildGetSaleItemsNode(doc,dataRow))!=null)
				{
					element.AppendChild(childElement);
				}
			}
			catch(Exception e)
			{
				// MercuryExceptions from the lookups are caught here too, so the caller always
				// sees PARSING with the original exception as inner.
				base.Log.Write(LogLevel.ERROR, "Error Building Ticket Node.",e);
				throw new MercuryException(MercuryErrorCode.PARSING,e);
			}

			return element;
		}

		/// <summary>
		/// Flattens the recipient, address and phone rows into attributes on a single recipient
		/// element. Returns null without any lookups when RECIPIENT_ID is zero or less.
		/// </summary>
		private XmlElement BuildGetSaleRecipientNode(XmlDocument doc, TicketDataSet.TicketRow dataRow)
		{
			XmlElement element = null;
			XmlAttribute attribute;
			int recipientID;
			RecipientDataSet recipientDataSet = null;
			AddressDataSet addressDataSet = null;
			PhoneDataSet phoneDataSet = null;
			try
			{
				recipientID = dataRow.RECIPIENT_ID;
				if(recipientID>0)
				{
					recipientDataSet = GetRecipient(recipientID);
          // The address and phone lookups both take the recipient ID and the same literal second
          // argument.
          addressDataSet = GetAddress(recipientID,"B");
          phoneDataSet = GetPhone(recipientID,"B");

					element = doc.CreateElement("recipient");

					// Same-name attributes are replaced, so if several recipient rows come back,
					// the last one's ID, NAME and DIRECT_MARKET_IND remain.
					foreach(RecipientDataSet.RecipientRow recipientRow in recipientDataSet.Recipient.Rows)
					{
						attribute = doc.CreateAttribute("ID");
						attribute.Value = recipientRow.ID.ToString();
						element.Attributes.Append(attribute);

						attribute = doc.CreateAttribute("NAME");
						attribute.Value = recipientRow.NAME;
						element.Attributes.Append(attribute);

						attribute = doc.CreateAttribute("DIRECT_MARKET_IND");
						attribute.Value = recipientRow.DIRECT_MARKET.ToString();
						element.Attributes.Append(attribute);
					}
          // Attributes overwrite per row, but the null-guarded ones are skipped when null, so
          // values can mix rows. With two rows where the second has a null address, ADDRESS comes
          // from the first row while CITY and POSTAL_CODE come from the second.
          foreach(AddressDataSet.FindAddressesRow addressRow in addressDataSet.FindAddresses.Rows)
          {
            if(!addressRow.IsaddressNull())
            {
              attribute = doc.CreateAttribute("ADDRESS");
              attribute.Value = addressRow.address;
              element.Attributes.Append(attribute);
            }

            attribute = doc.CreateAttribute("ADDRESS_TYPE");
            attribute.Value = addressRow.DESCRIPTION;
            element.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("CITY");
            attribute.Value = addressRow.CITY_name;
            element.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("STATE_PROV");
            attribute.Value = addressRow.state_prov_abbrev;
            element.Attributes.Append(attribute);

            if(!addressRow.Iscountry_abbrevNull())
            {
              attribute = doc.CreateAttribute("COUNTRY");
              attribute.Value = addressRow.country_abbrev;
              element.Attributes.Append(attribute);
            }

            attribute = doc.CreateAttribute("POSTAL_CODE");
            attribute.Value = addressRow.postal_code;
            element.Attributes.Append(attribute);

            if(!addressRow.IsVERIFIED_INDNull())
            {
              attribute = doc.CreateAttribute("VERIFIED_IND");
              attribute.Value = addressRow.VERIFIED_IND.ToString();
              element.Attributes.Append(attribute);
            }

            if(!addressRow.IsLATITUDENull())
            {
              attribute = doc.CreateAttribute("LATITUDE");
              attribute.Value = addressRow.LATITUDE;
              element.Attributes.Append(attribute);
            }

            if(!addressRow.IsLONGITUDENull())
            {
              attribute = doc.CreateAttribute("LONGITUDE");
              attribute.Value = addressRow.LONGITUDE;
              element.Attributes.Append(attribute);
            }

            if(!addressRow.IsFIRM_NAMENull())
            {
              attribute = doc.CreateAttribute("FIRM_NAME");
              attribute.Value = addressRow.FIRM_NAME;
              element.Attributes.Append(attribute);
            }
          }

          // Every row writes the same PHONE attribute, so only the last phone number is kept.
          foreach(PhoneDataSet.FindPhonesRow phoneRow in phoneDataSet.FindPhones.Rows)
          {
            attribute = doc.CreateAttribute("PHONE");
            attribute.Value = phoneRow.phone_nbr;
            element.Attributes.Append(attribute);
          }
				}
			}
			catch(Exception e)
			{
				base.Log.Write(LogLevel.ERROR, "Error Building Recipient Node.",e);
				throw new MercuryException(MercuryErrorCode.PARSING,e);
			}

			return element;
		}

		/// <summary>
		/// Returns null when GetPhonedOrderInfo has no rows, which lets BuildGetSaleTicketNode fall
		/// back to wire-out info.
		/// </summary>
		private XmlElement BuildGetSalePhonedInInfoNode(XmlDocument doc, TicketDataSet.TicketRow dataRow)
		{
			XmlElement element = null;
			XmlAttribute attribute;
			int ticketID;
			string orderOriginatedFrom=string.Empty;
			GetOEPhonedOrderInfoDataSet dataSet = null;
			OutOfCountryAndStateProvDataSet outOfCountryDataSet = null;

			try
			{
				ticketID = dataRow.ID;
				dataSet = GetPhonedOrderInfo(ticketID);

				// A new element is created for each row, so with several rows only the last row's
				// element is returned; earlier ones are created on doc but never attached.
				foreach(GetOEPhonedOrderInfoDataSet.GetOEPhonedOrderInfoRow infoRow in dataSet.GetOEPhonedOrderInfo.Rows)
				{
					orderOriginatedFrom = infoRow.SENDING_INDV_ORG_ID;
					// The sending organization ID of each row is used to look up the country and
					// state/province flags added below.
					outOfCountryDataSet = GetOutOfCountryAndStateProv(orderOriginatedFrom);

					element = doc.CreateElement("phoned_in_info");

					attribute = doc.CreateAttribute("REC_OR_MSG_ID");
					attribute.Value = infoRow.ID.ToString();
					element.Attributes.Append(attribute);

					attribute = doc.CreateAttribute("TICKET_ID");
					attribute.Value = ticketID.ToString();
					element.Attributes.Append(attribute);

					attribute = doc.CreateAttribute("RECIP_NAME");
					attribute.Value = infoRow.RECIPIENT_NAME;
					element.Attributes.Append(attribute);

					attribute = doc.CreateAttribute("SENDING_FLORIST");
					attribute.Value = infoRow.SENDING_INDV_ORG_ID;
					element.Attributes.Append(attribute);

					attribute = doc.CreateAttribute("DELIVERY_DATE");
					attribute.Value = infoRow.REQ_DELIVERY_DATE.ToString("s");
					element.Attributes.Append(attribute);

					attribute = doc.CreateAttribute("PRICE_WITH_DELIVERY");
					attribute.Value = infoRow.ORDER_PRICE_AMT.ToString();
					element.Attributes.Append(attribute);

					attribute = doc.CreateAttribute("OCCASION_ID");
					attribute.Value = infoRow.OCCASION_ID.ToString();
					element.Attributes.Append(attribute);

					attribute = doc.CreateAttribute("WIRE_SERVICE_ABBR");
					attribute.Value = infoRow.WIRE_SERVICE_ABBR;
					element.Attributes.Append(attribute);

					if(!infoRow.IsRECONCILE_STATUSNull())
					{
						attribute = doc.CreateAttribute("RECONCILE_STATUS");
						attribute.Value = infoRow.RECONCILE_STATUS;
						element.Attributes.Append(attribute);
					}

					if(!infoRow.IsFLORIST_CONTACTNull())
					{
						attribute = doc.CreateAttribute("FLORIST_CONTACT");
						attribute.Value = infoRow.FLORIST_CONTACT;
						element.Attributes.Append(attribute);
					}

					if(!infoRow.IsFLORIST_INFONull())
					{
						attribute = doc.CreateAttribute("FLORIST_INFO");
						attribute.Value = infoRow.FLORIST_INFO;
						element.Attributes.Append(attribute);
					}

					if(!infoRow.IsWIRE_EXCHANGE_RATENull())
					{
						attribute = doc.CreateAttribute("WIRE_EXCHANGE_RATE");
						attribute.Value = infoRow.WIRE_EXCHANGE_RATE.ToString();
						element.Attributes.Append(attribute);
					}

					if(!infoRow.IsTABLE_REFNull())
					{
						attribute = doc.CreateAttribute("TABLE_REF");
						attribute.Value = infoRow.TABLE_REF.ToString();
						element.Attributes.Append(attribute);
					}

					// Out-of-country and state/province rows overwrite the same attribute names,
					// so the last non-null value stands; a null column leaves the attribute out.
					foreach(OutOfCountryAndStateProvDataSet.GetOutOfCountryAndStateProvRow provRow in outOfCountryDataSet.GetOutOfCountryAndStateProv.Rows)
					{
						if(!provRow.IsOUT_OF_COUNTRYNull())
						{
							attribute = doc.CreateAttribute("OUT_OF_COUNTRY");
							attribute.Value = provRow.OUT_OF_COUNTRY.ToString();
							element.Attributes.Append(attribute);
						}

						if(!provRow.IsSTATE_PROVNull())
						{
							attribute = doc.CreateAttribute("STATE_PROV");
							attribute.Value = provRow.STATE_PROV;
							element.Attributes.Append(attribute);
						}

					}
				}
			}
			catch(Exception e)
			{
				base.Log.Write(LogLevel.ERROR, "Error Building Recipient Node.",e);
				throw new MercuryException(MercuryErrorCode.PARSING,e);
			}

			// Still null when the info query returned no rows; otherwise this is the element built
			// for the last row.
			return element;
		}
	}
}
