using System;
using System.Xml;
using System.Web.Services.Protocols;
using System.Text.RegularExpressions;

using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Components.OrderEntryClient.OrderEntryWebSvc;


namespace CALBETEC.Mercury.Components.OrderEntryClient 
{
	/// <summary>
	/// this client object serves as the wrapper for the OrderEntry SVC Client
	/// </summary>
	public partial class OrderEntryClient : MercuryComponentBase
	{
		/// <summary>
		/// load all tickets for order entry for the given parameters
		/// </summary>
		/// <param name="inputXML">input xml</param>
		/// <returns>ticket xml</returns>
		public string TicketSearchByDesigner(string inputXML)
		{
			string returnValue = string.Empty;
			TicketSearchByDesignerDataset returnDataSet = null;

			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(inputXML);
				XmlAttributeCollection searchAttributes = doc.DocumentElement.Attributes;

				// Convert.ToDateTime parses with the current thread culture, so an ambiguous date
				// such as "03/04/2010" can read differently on servers with different regional
				// settings.
				DateTime? deliveryDate = searchAttributes["deliveryDate"] == null ? null : (DateTime?)System.Convert.ToDateTime(searchAttributes["deliveryDate"].Value);
				string designerValue = searchAttributes["designerID"] == null ? null : searchAttributes["designerID"].Value;
				int? designer = null;
				// An empty designerID attribute means no filter, the same as a missing one. A
				// value outside the Int16 range (-32768..32767), for example "40000", throws
				// OverflowException.
				if (designerValue != null && !designerValue.Equals(""))
				{
					designer = System.Convert.ToInt16(designerValue);
				}
				string storeValue = searchAttributes["storeID"] == null ? null : searchAttributes["storeID"].Value;
				int? store = null;
				// Same rule as the designer filter: an empty value means no store, and values
				// beyond Int16 overflow. A missing store then fails validation in the overload
				// called below.
				if (storeValue != null && !storeValue.Equals(""))
				{
					store = System.Convert.ToInt16(storeValue);
				}
				string ticketNum = searchAttributes["ticketNum"] == null ? null : searchAttributes["ticketNum"].Value;
				// Unlike designerID and storeID, these four flags have no empty-string check.
				// assigned="" throws FormatException, which surfaces as UNCAUGHT_EXCEPTION.
				int? assignedInd = searchAttributes["assigned"] == null ? null : (int?)System.Convert.ToInt16(searchAttributes["assigned"].Value);
				int? unassignedInd = searchAttributes["unassigned"] == null ? null : (int?)System.Convert.ToInt16(searchAttributes["unassigned"].Value);
				int? designedInd = searchAttributes["designed"] == null ? null : (int?)System.Convert.ToInt16(searchAttributes["designed"].Value);
				int? notDesignedInd = searchAttributes["notDesigned"] == null ? null : (int?)System.Convert.ToInt16(searchAttributes["notDesigned"].Value);

				returnDataSet = TicketSearchByDesigner(deliveryDate, designer, store, ticketNum, assignedInd, unassignedInd, designedInd, notDesignedInd);
				if (returnDataSet != null)
				{
					returnValue = ConvertTicketSearchByDesignerDatasetToXML(returnDataSet);
				}
				else
				{
					// A null dataset, which also happens when no service proxy could be obtained,
					// returns an error XML string with code 9999 instead of throwing.
					returnValue = MercuryErrorXML.FormatMercuryXMLError("TicketSearchByDesigner dataset is null.", MercuryErrorXML.SERVICE_LAYER_UNEXPECTED_FAIL);
				}

			}
			catch(MercuryException MEx)
			{
				this.Log.Write(
								LogLevel.ERROR
								, MEx.ToString());

				// Rewrapping keeps the inner error code, so callers see the same MercuryErrorCode
				// that was raised deeper down.
				throw new MercuryException((MercuryErrorCode)MEx.ErrorID, MEx);
			}
			catch(Exception ex)
			{
				this.Log.Write(
								LogLevel.ERROR
								, ex.ToString());

				// Any other failure, including bad XML or a number that does not parse, reaches
				// callers only as UNCAUGHT_EXCEPTION.
				throw new MercuryException(MercuryErrorCode.UNCAUGHT_EXCEPTION, ex);
			}

			return returnValue;
		}


		/// <summary>
		/// load all tickets for order entry for the given parameters
		/// </summary>
		/// <param name="deliveryDate">delivery date</param>
		/// <param name="designerID">designer id</param>
		/// <param name="storeID">store id</param>
		/// <param name="ticketID">ticket id</param>
		/// <param name="assignedInd">assigned indicator</param>
		/// <param name="unassignedInd">unassigned indicator</param>
		/// <param name="designedInd">designed indicator</param>
		/// <param name="notdesignedInd">not designed indicator</param>
		/// <returns>TicketSearchByDesignerDataset</returns>
		public TicketSearchByDesignerDataset TicketSearchByDesigner(DateTime? deliveryDate, int? designerID
																	, int? storeID, string ticketID
																	, int? assignedInd, int? unassignedInd
																	, int? designedInd, int? notdesignedInd)
		{
			TicketSearchByDesignerDataset ds = null;

			try
			{
				string request = string.Format("DeliveryDate: {0}, DesignerID: {1}, StoreID: {2}, Ticket ID: {3}, Assigned: {4}, Unassigned: {5}, Designed: {6}, NotDesigned: {7}"
										, deliveryDate, designerID, storeID, ticketID, assignedInd, unassignedInd, designedInd, notdesignedInd);
				this.Log.Write( LogLevel.DEBUG, request);
				// A null store ID makes the lifted "<" comparison false, so the HasValue test is
				// what rejects it. Zero passes and negatives fail. The plain Exception is
				// rewrapped below as UNCAUGHT_EXCEPTION.
				if(storeID < 0 || !storeID.HasValue)
				{
					throw new Exception("Invalid Store ID. ");
				}

				// A date equal to DateTime.MinValue is refused, while a null date is passed to the
				// service as "no date filter".
				if(deliveryDate != null && deliveryDate == DateTime.MinValue)
				{
					throw new Exception("Invalid Parameters. (Dates are Minimum values)");
				}

				var regexTicket1 = new Regex(@"^\d+/\d+$");
				var regexTicket2 = new Regex(@"^\d+$"); 

				// A non-empty ticket ID reaches the service only when it is all digits ("1234") or
				// two digit runs split by one slash ("1234/2"). Anything else, such as "12a" or "
				// 1234", skips the service and returns an empty dataset, so the caller gets
				// "<tickets />" rather than an error.
				var searchTicket = (string.IsNullOrEmpty(ticketID) || regexTicket1.IsMatch(ticketID) || regexTicket2.IsMatch(ticketID));

				if (searchTicket)
				{
					// The search overloads fetch a fresh proxy on each call, while the status,
					// gift card and save methods use the one cached by the constructor.
					var proxy = GetOrderEntryService();
					if (proxy != null)
					{
						ds = proxy.TicketSearchByDesigner(deliveryDate, designerID, storeID, ticketID, assignedInd, unassignedInd, designedInd, notdesignedInd);
					}
				}
				else 
				{
					// An empty typed dataset lets the converter emit an empty "tickets" element.
					ds = new TicketSearchByDesignerDataset();
				}
			}
			catch(MercuryException MEx)
			{
				Log.Write(
								LogLevel.ERROR
								, MEx.ToString());

				throw new MercuryException((MercuryErrorCode)MEx.ErrorID, MEx);
			}
			catch(Exception ex)
			{
				Log.Write(
								LogLevel.ERROR
								,ex.ToString());

				throw new MercuryException(MercuryErrorCode.UNCAUGHT_EXCEPTION, ex);
			}
			return ds;
		}


		/// <summary>
		/// translate the dataset into XML
		/// </summary>
		/// <param name="dataSet">dataset to translate</param>
		/// <returns>string containing xml</returns>
		private string ConvertTicketSearchByDesignerDatasetToXML(TicketSearchByDesignerDataset dataSet)
		{
			//create a blank string to store values for return..
			string returnValue = string.Empty;

			try
			{
				//check to make sure the dataset is not null..
				if(dataSet != null)
				{
					//create a blank xml document..
					XmlDocument tempDoc = new XmlDocument();
					//create a parent node..
					XmlElement parentNode = tempDoc.CreateElement("tickets");

					XmlAttribute attribute = null;

					//loop through the dataset items..
					foreach (TicketSearchByDesignerDataset.TicketSearchByDesignerRow ticketRow in dataSet.TicketSearchByDesigner)
					{
						//create a (column) child node..
						XmlElement childNode = tempDoc.CreateElement("ticket");

						//set the ITEM_ID attribute..
						if(!ticketRow.IsITEM_IDNull()) 
						{
							attribute = tempDoc.CreateAttribute("ITEM_ID");
							attribute.Value = ticketRow.ITEM_ID.ToString();
							childNode.Attributes.Append(attribute);
						}

						//set the RECIPIENT attribute..
						if(!ticketRow.IsRECIPIENTNull()) 
						{
							attribute = tempDoc.CreateAttribute("RECIPIENT");
							attribute.Value = ticketRow.RECIPIENT.ToString();
							childNode.Attributes.Append(attribute);
						}

						//set the TICKET_ID attribute..
						if(!ticketRow.IsTICKET_IDNull()) 
						{
							attribute = tempDoc.CreateAttribute("TICKET_ID");
							attribute.Value = ticketRow.TICKET_ID.ToString();
							childNode.Attributes.Append(attribute);
						}

						//set the SALE_ID attribute..
						if(!ticketRow.IsSALE_IDNull()) 
						{
							attribute = tempDoc.CreateAttribute("SALE_ID");
							attribute.Value = ticketRow.SALE_ID.ToString();
							childNode.Attributes.Append(attribute);
						}

						//set the TICKET_POSITION attribute..
						if(!ticketRow.IsTICKET_POSITIONNull()) 
						{
							attribute = tempDoc.CreateAttribute("TICKET_POSITION");
							attribute.Value = ticketRow.TICKET_POSITION.ToString();
							childNode.Attributes.Append(attribute);
						}

						//set the SALE_TYP_ID attribute..
						if(!ticketRow.IsSALE_TYP_IDNull()) 
						{
							attribute = tempDoc.CreateAttribute("SALE_TYP_ID");
							attribute.Value = ticketRow.SALE_TYP_ID.ToString();
							childNode.Attributes.Append(attribute);
						}

						//set the PRIORITY attribute..
						if(!ticketRow.IsPRIORITYNull()) 
						{
							attribute = tempDoc.CreateAttribute("PRIORITY");
							attribute.Value = ticketRow.PRIORITY.ToString();
							childNode.Attributes.Append(attribute);
						}

						//set the CODE attribute..
						if(!ticketRow.IsCODENull()) 
						{
							attribute = tempDoc.CreateAttribute("CODE");
							attribute.Value = ticketRow.CODE.ToString();
							childNode.Attributes.Append(attribute);
						}

						//set the ZONE attribute..
						if(!ticketRow.IsZONENull()) 
						{
							attribute = tempDoc.CreateAttribute("ZONE");
							attribute.Value = ticketRow.ZONE.ToString();
							childNode.Attributes.Append(attribute);
						}

						//set the QTY attribute..
						if(!ticketRow.IsQTYNull()) 
						{
							attribute = tempDoc.CreateAttribute("QTY");
							attribute.Value = ticketRow.QTY.ToString();
							childNode.Attributes.Append(attribute);
						}

						//set the PRODUCT_CODE attribute..
						if(!ticketRow.IsPRODUCT_CODENull()) 
						{
							attribute = tempDoc.CreateAttribute("PRODUCT_CODE");
							attribute.Value = ticketRow.PRODUCT_CODE.ToString();
							childNode.Attributes.Append(attribute);
						}

						//set the PRODUCT_ID attribute..
						if(!ticketRow.IsPRODUCT_IDNull()) 
						{
							attribute = tempDoc.CreateAttribute("PRODUCT_ID");
							attribute.Value = ticketRow.PRODUCT_ID.ToString();
							childNode.Attributes.Append(attribute);
						}

						//set the PRODUCT_NAME attribute..
						if(!ticketRow.IsPRODUCT_NAMENull()) 
						{
							attribute = tempDoc.CreateAttribute("PRODUCT_NAME");
							attribute.Value = ticketRow.PRODUCT_NAME.ToString();
							childNode.Attributes.Append(attribute);
						}

						//set the PRICE attribute..
						if(!ticketRow.IsPRICENull()) 
						{
							attribute = tempDoc.CreateAttribute("PRICE");
							attribute.Value = ticketRow.PRICE.ToString();
							childNode.Attributes.Append(attribute);
						}

						//set the STORE attribute..
						if(!ticketRow.IsSTORENull()) 
						{
							attribute = tempDoc.CreateAttribute("STORE");
							attribute.Value = ticketRow.STORE.ToString();
							childNode.Attributes.Append(attribute);
						}
						
						//set the DESIGNER_ID attribute..
						if(!ticketRow.IsDESIGNER_IDNull()) 
						{
							attribute = tempDoc.CreateAttribute("DESIGNER_ID");
							attribute.Value = ticketRow.DESIGNER_ID.ToString();
							childNode.Attributes.Append(attribute);
						}

						//set the DESIGNER_NAME attribute..
						if(!ticketRow.IsDESIGNER_NAMENull()) 
						{
							attribute = tempDoc.CreateAttribute("DESIGNER_NAME");
							attribute.Value = ticketRow.DESIGNER_NAME.ToString();
							childNode.Attributes.Append(attribute);
						}

						//set the STATUS attribute..
						if(!ticketRow.IsSTATUSNull()) 
						{
							attribute = tempDoc.CreateAttribute("STATUS");
							attribute.Value = ticketRow.STATUS.ToString();
							childNode.Attributes.Append(attribute);
						}

						//append the child node to the parent node..
						parentNode.AppendChild(childNode);
					}//end of the foreach loop..

					//add the parent node to the document..
					tempDoc.AppendChild(parentNode);

					// OuterXml has no XML declaration, only the root element and its children.
					returnValue = tempDoc.OuterXml;
					tempDoc = null;	
				}//end of the dataset check..
			}
			catch (Exception ex)
			{
				// The converters swallow failures: the caller receives an empty string, not error
				// XML, and only _lastErrorMsg records the reason.
				_lastErrorMsg = ex.Message;
			}

			return returnValue;
		}


		/// <summary>
		/// Load all designers assignments for the given delivery date
		/// </summary>
		/// <param name="inputXML">Input XML</param>
		/// <returns>Xml string containing designer and store sales counts</returns>
		public string GetDesignAnalysis(string inputXML)
		{
			//create a blank string to store values for return..
			string returnValue = string.Empty;
			DesignerAnalysisDataSet returnDataSet = null;

			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(inputXML);
				XmlAttributeCollection searchAttributes = doc.DocumentElement.Attributes;

				// Parsed with the current culture; a missing attribute yields null, which the
				// overload below passes on as no date filter.
				DateTime? deliveryDate = searchAttributes["deliveryDate"] == null ? null : (DateTime?)System.Convert.ToDateTime(searchAttributes["deliveryDate"].Value);
				string storeValue = searchAttributes["storeID"] == null ? null : searchAttributes["storeID"].Value;
				int? store = null;
				if (storeValue != null && !storeValue.Equals(""))
				{
					store = System.Convert.ToInt16(storeValue);
				}

				returnDataSet = GetDesignAnalysis(deliveryDate, store);
				if (returnDataSet != null)
				{
					returnValue = ConvertDesignerAnalysisDatasetToXML(returnDataSet);
				}
				else
				{
					// As in the ticket search, a missing proxy leads here and yields error XML
					// with code 9999 rather than an exception.
					returnValue = MercuryErrorXML.FormatMercuryXMLError("GetDesignAnalysis dataset is null.", MercuryErrorXML.SERVICE_LAYER_UNEXPECTED_FAIL);
				}

			}
			catch(MercuryException MEx)
			{
				this.Log.Write(
								LogLevel.ERROR
								, MEx.ToString());

				throw new MercuryException((MercuryErrorCode)MEx.ErrorID, MEx);
			}
			catch(Exception ex)
			{
				this.Log.Write(
								LogLevel.ERROR
								, ex.ToString());

				throw new MercuryException(MercuryErrorCode.UNCAUGHT_EXCEPTION, ex);
			}
			return returnValue;
		}


		/// <summary>
		/// Load all designers assignments for the given delivery date
		/// </summary>
		/// <param name="deliveryDate">Delivery Date</param>
		/// <param name="storeID">Store filter</param>
		/// <returns>DesignerAnalysisDataSet of designers and store sales counts</returns>
		public DesignerAnalysisDataSet GetDesignAnalysis(DateTime? deliveryDate, int? storeID)
		{
			DesignerAnalysisDataSet ds = null;

			try
			{
				//Write the input params to the log as debug
				string request = string.Format("DeliveryDate: {0}, StoreID: {1}, ", deliveryDate, storeID);
				this.Log.Write( LogLevel.DEBUG, request);

				// Same store rule as the ticket search: null or negative throws and comes back as
				// UNCAUGHT_EXCEPTION, while zero is passed through to the service.
				if(storeID < 0 || !storeID.HasValue)
				{
					throw new Exception("Invalid Store ID. ");
				}

				// A null delivery date goes to the service as is; only DateTime.MinValue is
				// refused.
				if(deliveryDate != null && deliveryDate == DateTime.MinValue)
				{
					throw new Exception("Invalid Parameters. (Dates are Minimum values)");
				}

				OrderEntryService proxy = GetOrderEntryService();
				if (proxy != null)
				{
					ds = proxy.GetDesignAnalysis(deliveryDate, storeID);
				}
			}
			catch (MercuryException MEx)
			{
				Log.Write(
								LogLevel.ERROR
								, MEx.ToString());

				throw new MercuryException((MercuryErrorCode)MEx.ErrorID, MEx);
			}
			catch (Exception ex)
			{
				Log.Write(
								LogLevel.ERROR
								,ex.ToString());

				throw new MercuryException(MercuryErrorCode.UNCAUGHT_EXCEPTION, ex);
			}
			return ds;
		}


		/// <summary>
		/// translate the DesignerAnalysisDataset into XML
		/// </summary>
		/// <param name="dataSet">dataset to translate</param>
		/// <returns>string containing xml</returns>
		private string ConvertDesignerAnalysisDatasetToXML(DesignerAnalysisDataSet dataSet)
		{
			//Create a blank string to store values for return..
			string returnValue = string.Empty;

			try
			{
				//Check to make sure the dataset is not null..
				if(dataSet != null)
				{
					//Create a blank xml document..
					XmlDocument tempDoc = new XmlDocument();

					//  Create the parent node 
					XmlElement parentNode = tempDoc.CreateElement("designer_assignments");

					XmlAttribute attribute = null;

					//loop through the dataset items
					foreach(DesignerAnalysisDataSet.DesignAnalysisRow row in dataSet.DesignAnalysis)
					{
						//create a (assignment) child node..
						XmlElement childNode = tempDoc.CreateElement("assignment");

						//set the DESIGNER_ID attribute..
						if(!row.Isdesigner_idNull())
						{
							attribute = tempDoc.CreateAttribute("DESIGNER_ID");
							attribute.Value = row.designer_id.ToString();
							childNode.Attributes.Append(attribute);
						}

						//set the DESIGNER_NAME attribute..
						if(!row.Isdesigner_nameNull())
						{
							attribute = tempDoc.CreateAttribute("DESIGNER_NAME");
							attribute.Value = row.designer_name.ToString();
							childNode.Attributes.Append(attribute);
						}

						//set the STORE_ID attribute..
						attribute = tempDoc.CreateAttribute("STORE_ID");
						// store_id and store_name are read without a null check. On a typed
						// DataSet a DBNull value throws, which ends the whole conversion with an
						// empty result.
						attribute.Value = row.store_id.ToString();
						childNode.Attributes.Append(attribute);

						//set the STORE_NAME attribute..
						attribute = tempDoc.CreateAttribute("STORE_NAME");
						attribute.Value = row.store_name.ToString();
						childNode.Attributes.Append(attribute);

						//set the UNASSIGNED attribute..
						if(!row.IsunassignedNull())
						{
							attribute = tempDoc.CreateAttribute("UNASSIGNED");
							attribute.Value = row.unassigned.ToString();
							childNode.Attributes.Append(attribute);
						}

						//set the IN_PRODUCTION attribute..
						if(!row.IsinProductionNull())
						{
							attribute = tempDoc.CreateAttribute("IN_PRODUCTION");
							attribute.Value = row.inProduction.ToString();
							childNode.Attributes.Append(attribute);
						}

						//set the DESIGNED attribute..
						if(!row.IsdesignedNull())
						{
							attribute = tempDoc.CreateAttribute("DESIGNED");
							attribute.Value = row.designed.ToString();
							childNode.Attributes.Append(attribute);
						}

						//set the AMOUNT_ASSIGNED attribute..
						if(!row.Isamount_assignedNull())
						{
							attribute = tempDoc.CreateAttribute("AMOUNT_ASSIGNED");
							attribute.Value = row.amount_assigned.ToString();
							childNode.Attributes.Append(attribute);
						}

						parentNode.AppendChild(childNode);
					}//end of the foreach loop..

					//add the parent node to the document..
					tempDoc.AppendChild(parentNode);

					returnValue = tempDoc.OuterXml;
					tempDoc = null;	
				}//end of the dataset check..
			}
			catch (Exception ex)
			{
				_lastErrorMsg = ex.Message;
			}

			return returnValue;
		}

		/// <summary>
		/// The proxy is resolved once here. If it is null, GetTicketStatus, SaveTicketStatus and
		/// GetGiftCardInfo quietly do nothing and return empty results.
		/// </summary>
		public OrderEntryClient()
		{
			_orderEntryService = GetOrderEntryService();
		}


		/// <summary>
		/// Get the ticket status by passing in the sale id
		/// </summary>
		/// <param name="inputXML">Input XMl contains the ticketID attribute</param>
		/// <returns>Tickets info and most recent status logged in the DB</returns>
		public string GetTicketStatus(string inputXML)
		{
			//create a blank string to store values for return..
			string returnValue = string.Empty;
			TicketStatusDataSet returnDataSet = null;
			int saleID = 0;

			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(inputXML);
				XmlAttributeCollection searchAttributes = doc.DocumentElement.Attributes;

				// The ticketID attribute is sent to the service as a sale ID. When it is absent,
				// sale ID 0 is requested.
				if (searchAttributes["ticketID"] != null)
					saleID = System.Convert.ToInt32(searchAttributes["ticketID"].Value);

				if (_orderEntryService != null)
				{
					returnDataSet = _orderEntryService.GetTicketStatus(saleID);

					if (returnDataSet != null)
					{
						returnValue = ConvertTicketStatusDatasetToXML(returnDataSet);
					}
					else
					{
						returnValue = MercuryErrorXML.FormatMercuryXMLError("TicketStatus dataset is null.", MercuryErrorXML.SERVICE_LAYER_UNEXPECTED_FAIL);
					}
				}
			}
			catch(Exception ex)
			{
				// Unlike the search methods, this one never throws. Parse and service failures
				// give an empty string and set _lastErrorMsg.
				_lastErrorMsg = ex.Message;
			}

			return returnValue;
		}


		/// <summary>
		/// Saves the delivery status of a ticket.
		/// </summary>
		/// <param name="inputXML">Input XML with the ticketID, deliveryStatus and deliveryDate attributes</param>
		public void SaveTicketStatus(string inputXML)
		{
			int saleID = 0;
			int deliveryStatus = 0;
			// When the deliveryDate attribute is missing, the local current time is saved as the
			// delivery date.
			DateTime deliveryDate = DateTime.Now;

			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(inputXML);
				XmlAttributeCollection searchAttributes = doc.DocumentElement.Attributes;

				// A missing ticketID or deliveryStatus is sent as 0. A non-numeric value throws
				// FormatException, which is caught below, so nothing is saved.
				if (searchAttributes["ticketID"] != null)
					saleID = System.Convert.ToInt32(searchAttributes["ticketID"].Value);
				if (searchAttributes["deliveryStatus"] != null)
					deliveryStatus = System.Convert.ToInt32(searchAttributes["deliveryStatus"].Value);
				if (searchAttributes["deliveryDate"] != null)
					deliveryDate = System.Convert.ToDateTime(searchAttributes["deliveryDate"].Value);

				if (_orderEntryService != null)
				{
					_orderEntryService.SaveTicketStatus(saleID, deliveryStatus, deliveryDate);
				}
			}
			catch(Exception ex)
			{
				// Failures are not reported to the caller except through _lastErrorMsg.
				_lastErrorMsg = ex.Message;
			}
		}


		/// <summary>
		/// translate the dataset into XML
		/// </summary>
		/// <param name="dataSet">dataset to translate</param>
		/// <returns>string containing xml</returns>
		private string ConvertTicketStatusDatasetToXML(TicketStatusDataSet dataSet)
		{
			//create a blank string to store values for return..
			string returnValue = string.Empty;

			try
			{
				//check to make sure the dataset is not null..
				if(dataSet != null)
				{
					//create a blank xml document..
					XmlDocument tempDoc = new XmlDocument();
					//create a parent node..
					XmlElement parentNode = tempDoc.CreateElement("ticketStatus");

					XmlAttribute attribute = null;

					//loop through the dataset items..
					foreach (TicketStatusDataSet.GetTicketStatusRow row in dataSet.GetTicketStatus.Rows)
					{
						//create a (column) child node..
						XmlElement childNode = tempDoc.CreateElement("ticket");

						//set the TICKETUPDATED attribute..
						if(!row.IsTicketUpdatedNull()) 
						{
							attribute = tempDoc.CreateAttribute("TICKETUPDATED");
							// The "s" format gives a culture-independent yyyy-MM-ddTHH:mm:ss value
							// with no time zone.
							attribute.Value = row.TicketUpdated.ToString("s");
							childNode.Attributes.Append(attribute);
						}

						//set the PRINTEDCOPY attribute..
						attribute = tempDoc.CreateAttribute("PRINTEDCOPY");
						// PrintedCopy, Sale_ID and Ticket_Position are written for every row
						// without null checks. A DBNull in any of them makes this method return an
						// empty string.
						attribute.Value = row.PrintedCopy.ToString();
						childNode.Attributes.Append(attribute);

						//set the PRINTEDPRINTER attribute..
						if(!row.IsPrintedPrinterNull()) 
						{
							attribute = tempDoc.CreateAttribute("PRINTEDPRINTER");
							attribute.Value = row.PrintedPrinter.ToString();
							childNode.Attributes.Append(attribute);
						}

						//set the PRINTEDTIME attribute..
						if(!row.IsPrintedTimeNull()) 
						{
							attribute = tempDoc.CreateAttribute("PRINTEDTIME");
							attribute.Value = row.PrintedTime.ToString("s");
							childNode.Attributes.Append(attribute);
						}

						//set the DESIGNERSTATUS attribute..
						if(!row.IsDesignerStatusNull()) 
						{
							attribute = tempDoc.CreateAttribute("DESIGNERSTATUS");
							attribute.Value = row.DesignerStatus.ToString();
							childNode.Attributes.Append(attribute);
						}

						//set the DESIGNERDESIGNER attribute..
						if(!row.IsDesignerDesignerNull()) 
						{
							attribute = tempDoc.CreateAttribute("DESIGNERDESIGNER");
							attribute.Value = row.DesignerDesigner.ToString();
							childNode.Attributes.Append(attribute);
						}

						//set the DESIGNERDATE attribute..
						if(!row.IsDesignerDateNull()) 
						{
							attribute = tempDoc.CreateAttribute("DESIGNERDATE");
							attribute.Value = row.DesignerDate.ToString("s");
							childNode.Attributes.Append(attribute);
						}

						//set the DELIVERYSTATUS attribute..
						if(!row.IsDeliveryStatusNull()) 
						{
							attribute = tempDoc.CreateAttribute("DELIVERYSTATUS");
							attribute.Value = row.DeliveryStatus.ToString();
							childNode.Attributes.Append(attribute);
						}

						//set the DELIVERYDATE attribute..
						if(!row.IsDeliveryDateNull()) 
						{
							attribute = tempDoc.CreateAttribute("DELIVERYDATE");
							attribute.Value = row.DeliveryDate.ToString("s");
							childNode.Attributes.Append(attribute);
						}

						//set the DELIVERYROUTE attribute..
						if(!row.IsDeliveryRouteNull()) 
						{
							attribute = tempDoc.CreateAttribute("DELIVERYROUTE");
							attribute.Value = row.DeliveryRoute.ToString();
							childNode.Attributes.Append(attribute);
						}

						//set the DELIVERYDRIVER attribute..
						if(!row.IsDeliveryDriverNull()) 
						{
							attribute = tempDoc.CreateAttribute("DELIVERYDRIVER");
							attribute.Value = row.DeliveryDriver.ToString();
							childNode.Attributes.Append(attribute);
						}

						//set the SALEID attribute..
						attribute = tempDoc.CreateAttribute("SALEID");
						attribute.Value = row.Sale_ID.ToString();
						childNode.Attributes.Append(attribute);

						//set the TICKETPOSITION attribute..
						attribute = tempDoc.CreateAttribute("TICKETPOSITION");
						attribute.Value = row.Ticket_Position.ToString();
						childNode.Attributes.Append(attribute);

						//append the child node to the parent node..
						parentNode.AppendChild(childNode);
					}//end of the foreach loop..

					//add the parent node to the document..
					tempDoc.AppendChild(parentNode);

					returnValue = tempDoc.OuterXml;
					tempDoc = null;	
				}//end of the dataset check..
			}
			catch (Exception ex)
			{
				_lastErrorMsg = ex.Message;
			}

			return returnValue;
		}


		/// <summary>
		/// Load all giftcard information for the given sale
		/// </summary>
		/// <param name="saleID">Sale ID</param>
		/// <returns>Xml string containing sale payment information for gift cards</returns>
		public string GetGiftCardInfo(int saleID)
		{
			//create a blank string to store values for return..
			string returnValue = string.Empty;
			GiftCardsDataset returnDataSet = null;

			try
			{
				if (_orderEntryService != null)
				{
					returnDataSet = _orderEntryService.GetGiftCardInfo(saleID);

					if (returnDataSet != null)
					{
						returnValue = ConvertGiftCardsDatasetToXML(returnDataSet);
					}
					else
					{
						returnValue = MercuryErrorXML.FormatMercuryXMLError("GiftCardsDataset is null.", MercuryErrorXML.SERVICE_LAYER_UNEXPECTED_FAIL);
					}
				}
			}
			catch(Exception ex)
			{
				// The exception from the converter is caught here as well, leaving an empty return
				// string.
				_lastErrorMsg = ex.Message;
			}

			return returnValue;
		}


		/// <summary>
		/// translate the dataset into XML
		/// </summary>
		/// <param name="dataSet">dataset to translate</param>
		/// <returns>string containing xml</returns>
		private string ConvertGiftCardsDatasetToXML(GiftCardsDataset dataSet)
		{
			//create a blank string to store values for return..
			string returnValue = string.Empty;

			//check to make sure the dataset is not null..
			if(dataSet != null)
			{
				XmlDocument tempDoc = new XmlDocument();
				XmlElement parentNode = tempDoc.CreateElement("gift_cards");
				// The xmlns value is set as an attribute on the root only. The gift_card children
				// are created without a namespace.
				XmlAttribute attribute = tempDoc.CreateAttribute("xmlns");
				attribute.Value = XMLSCHEMA_NAMESPACE_MSG_GET_GIFT_CARD_INFO_XML;
				parentNode.Attributes.Append(attribute);

				foreach(GiftCardsDataset.GiftCardRow row in dataSet.GiftCard.Rows)
				{
					XmlElement childNode = tempDoc.CreateElement("gift_card");

					//set the NUMBER attribute..
					attribute = tempDoc.CreateAttribute("NUMBER");
					// Every gift card column is read without a null check, and this method has no
					// try/catch, so a DBNull value throws straight to GetGiftCardInfo.
					attribute.Value = row.NUMBER.ToString();
					childNode.Attributes.Append(attribute);

					//set the AMOUNT attribute..
					attribute = tempDoc.CreateAttribute("AMOUNT");
					attribute.Value = row.AMOUNT.ToString();
					childNode.Attributes.Append(attribute);

					//set the TYPE attribute..
					attribute = tempDoc.CreateAttribute("TYPE");
					attribute.Value = row.TYPE.ToString();
					childNode.Attributes.Append(attribute);

					//set the PROCESSED attribute..
					attribute = tempDoc.CreateAttribute("PROCESSED");
					attribute.Value = row.PROCESSED.ToString();
					childNode.Attributes.Append(attribute);

					//set the STORE_ID attribute..
					attribute = tempDoc.CreateAttribute("STORE_ID");
					attribute.Value = row.STORE_ID.ToString();
					childNode.Attributes.Append(attribute);

					//append the child node to the parent node..
					parentNode.AppendChild(childNode);
				}//end of the foreach loop..

				//add the parent node to the document..
				tempDoc.AppendChild(parentNode);

				returnValue = tempDoc.OuterXml;
				tempDoc = null;	
			}//end of the dataset check..

			return returnValue;
		}


		/// <summary>
		/// Get the sale by passing in the sale id
		/// </summary>
		/// <param name="inputXML">Input Xml, contains the SaleID and optional standingOrderID tags</param>
		/// <returns>Sale Content Details, Shipping -> Header, Shipping -> Day, Billing Info, Delivery Origination, Source Origination</returns>
		public string GetSale(string inputXML)
		{
			//create a blank string to store values for return..
			string returnValue = string.Empty;
			SaleDataSet returnDataSet = null;
			int saleID = 0;
			int standingOrderID = 0;
			int posInd = 0;
			int posTerminalId = 0;
			int posSessionId = 0;
			int canadianInd = 0;
			int saleStatus = 0;

			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(inputXML);
				XmlAttributeCollection search = doc.DocumentElement.Attributes;

				// Each attribute is optional and defaults to 0. A value that is not a valid Int32
				// ends the call with an empty result.
				if (search["ID"] != null)
					saleID = System.Convert.ToInt32(search["ID"].Value);
				if (search["STANDING_ORDER_ID"] != null)
					standingOrderID = System.Convert.ToInt32(search["STANDING_ORDER_ID"].Value);
				if (search["POS_IND"] != null) 
					posInd = System.Convert.ToInt32(search["POS_IND"].Value);
				if (search["POS_TERMINAL_ID"] != null) 
					posTerminalId = System.Convert.ToInt32(search["POS_TERMINAL_ID"].Value);
				if (search["POS_SESSION_ID"] != null) 
					posSessionId = System.Convert.ToInt32(search["POS_SESSION_ID"].Value);
				if (search["CANADIAN_IND"] != null) 
					canadianInd = System.Convert.ToInt32(search["CANADIAN_IND"].Value);

				// A positive standing order ID skips fetching the sale and its change status, so
				// the converter receives a null dataset and a sale status of 0.
				if (standingOrderID > 0)
				{
					//This is to get the Standing Sale
					returnValue = ConvertSaleDataSetToXML(returnDataSet, saleStatus, standingOrderID);
				}
				else
				{
					returnDataSet = GetSale(saleID);
					// The change status is looked up with the same sale ID and the POS terminal
					// and session values. Both calls must succeed, or the catch below returns an
					// empty string.
					saleStatus = GetSaleChangeStatus(saleID, posInd, posTerminalId, posSessionId);

					if (returnDataSet != null)
					{
						returnValue = ConvertSaleDataSetToXML(returnDataSet, saleStatus, standingOrderID);
					}
					else
					{
						returnValue = MercuryErrorXML.FormatMercuryXMLError("Sale dataset is null.", MercuryErrorXML.SERVICE_LAYER_UNEXPECTED_FAIL);
					}
				}
			}
			catch(Exception ex)
			{
				// GetSale swallows the MercuryException rethrown by the private overload, so
				// callers see only an empty string.
				_lastErrorMsg = ex.Message;
			}

			return returnValue;
		}


		/// <summary>
		/// Get the sale by passing in the sale id
		/// </summary>
		/// <param name="saleID">Sale ID</param>
		/// <returns>Sale Content Details, Shipping -> Header, Shipping -> Day, Billing Info, Delivery Origination, Source Origination</returns>
		private SaleDataSet GetSale(int saleID)
		{
			SaleDataSet ds = null;

			try
			{
				//Validate SaleID
				if (saleID < 0)
				{
					throw new Exception("Invalid Sale ID, less than zero.");
				}

				//Get the Sale Information
				OrderEntryService proxy = GetOrderEntryService();
				if (proxy != null)
				{
					ds = proxy.GetSale(saleID);
				}
			}
			catch (MercuryException MEx)
			{
				// The sale ID is logged with the error so that failures can be traced to a
				// specific sale.
				Log.Write(LogLevel.ERROR, 
					string.Format("Error getting Sale Data for Sale: {0}", saleID), MEx);

				throw new MercuryException((MercuryErrorCode)MEx.ErrorID, MEx);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.ERROR, 
					string.Format("Error getting Sale Data for Sale: {0}", saleID), ex);

				throw new MercuryException(MercuryErrorCode.UNCAUGHT_EXCEPTION, ex);
			}
			return ds;
		}
	}
}
