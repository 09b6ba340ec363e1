/*
 * Forwards order-entry requests to a remote OrderEntryService web service: saving standing-order
 * schedules, allocating a sale payment across tickets, searching tickets and looking up
 * abbreviation details. The string-taking entry points read attributes from an XML request's root
 * element, pass typed values to a typed overload, and turn the returned DataSet back into an XML
 * string. SaveStandingOrderSchedule and AllocatePayment use the shared _orderEntryService field,
 * while TicketSearch and GetAbbrevDetails build a fresh configured proxy on each call through
 * GetOrderEntryService. Most methods log a failure and rethrow it as MercuryException, keeping an
 * inner Mercury error code or falling back to the general one. GetOrderEntryService and the
 * abbreviation converter instead leave a message in _lastErrorMsg for GetLastError to read and
 * clear.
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
		/// Returns the schedule id produced by the service call on the shared _orderEntryService
		/// proxy; there is no validation of the dataset here, so a null or incomplete dataset is
		/// judged only by the service.
		/// </summary>
		public int SaveStandingOrderSchedule(StandingOrderScheduleDataSet standingOrderSchedule)
		{
			// The -1 start value is never returned, because every failure path below throws before
			// reaching the return.
			int scheduleId = -1;

			try
			{	
				scheduleId = _orderEntryService.SaveStandingOrderSchedule(standingOrderSchedule);
			}
			catch (MercuryException mex)
			{
				Log.Write(LogLevel.FATAL, "Error Saving Standing Order Schedule.", mex);
				// Re-wrapping with the inner ErrorID keeps the original Mercury error code intact
				// as the exception passes up through this layer.
				throw new MercuryException ( (MercuryErrorCode) mex.ErrorID, mex);
			}
			catch (Exception ex) 
			{
				Log.Write(LogLevel.FATAL, "Error Saving Standing Order Schedule.", ex);
				// Any non-Mercury failure, such as a SOAP or network exception, is reported to
				// callers as the general error code with the original kept as the inner exception.
				throw new MercuryException ( MercuryErrorCode.MERCURY_GENERAL_ERROR_CODE, ex);
			}

			return scheduleId;
		}

		/// <summary>
		/// Expects a root element carrying CUST_ID, STORE_ID, SALE_ID and AMT attributes, plus any
		/// number of Allocate elements that each carry TICKET_ID and AMT. A missing attribute makes
		/// the indexer return null, and the resulting NullReferenceException is wrapped as a
		/// general error.
		/// </summary>
		public Boolean AllocatePayment(string inputXML)
		{
			bool _return = false;
			int storeID = 0;
			int custID = 0;
			int saleID = 0;
			decimal amount = 0.0M;

			try
			{	
				XmlDocument doc = new XmlDocument();
				// With no resolver, LoadXml does not fetch external resources such as DTDs or
				// external entities that the request might reference.
				doc.XmlResolver = null;
				doc.LoadXml(inputXML);
				XmlAttributeCollection xmlAttributes = doc.DocumentElement.Attributes;
				// Convert.ToInt32 throws FormatException on non-numeric text and OverflowException
				// beyond the Int32 range, and both are caught below and wrapped as a general
				// error.
				custID = Convert.ToInt32(xmlAttributes["CUST_ID"].Value);
				storeID = Convert.ToInt32(xmlAttributes["STORE_ID"].Value);
				saleID = Convert.ToInt32(xmlAttributes["SALE_ID"].Value);
				amount = Convert.ToDecimal(xmlAttributes["AMT"].Value);

			
				// GetElementsByTagName searches the whole document, not only direct children of
				// the root, so Allocate elements nested at any depth are collected, in document
				// order.
				XmlNodeList lst = doc.GetElementsByTagName("Allocate");
				AllocatedPayments[] payments = new AllocatedPayments[lst.Count];

				for (int i=0; i<lst.Count; i++)
				{
					payments[i] = new AllocatedPayments();
					// Each array slot matches one Allocate element; with no Allocate elements the
					// array is empty and the typed overload still runs with nothing to check.
					payments[i].TicketID = Convert.ToInt32(lst[i].Attributes["TICKET_ID"].Value);
					payments[i].Amt = Convert.ToDecimal(lst[i].Attributes["AMT"].Value);
				}			

				// The typed overload's plain validation exceptions land in the generic catch
				// below, so through this entry point they reach callers as
				// MERCURY_GENERAL_ERROR_CODE.
				_return = AllocatePayment(payments, custID, storeID, saleID, amount);
			}
			catch (MercuryException mex)
			{
				Log.Write(LogLevel.FATAL, "Error allocating payment.", mex);
				throw new MercuryException ( (MercuryErrorCode)mex.ErrorID, mex);
			}
			catch (Exception ex) 
			{
				Log.Write(LogLevel.FATAL, "Error allocating payment.", ex);
				throw new MercuryException ( MercuryErrorCode.MERCURY_GENERAL_ERROR_CODE, ex);
			}

			return _return;
		}

		
		/// <summary>
		/// Validates the identifiers and each allocation line, then delegates to the shared proxy.
		/// The checks run before the try block, so a direct caller gets a plain Exception rather
		/// than a MercuryException when validation fails.
		/// </summary>
		public Boolean AllocatePayment(AllocatedPayments[] payments, int custID, int storeID, int saleID, decimal amount)
		{
			Boolean _return = false;
			
			// Only CustID and StoreID are range-checked; SaleID and the overall amount go to the
			// service unchecked, so a zero SaleID or a negative total passes through.
			if ( custID <= 0)
			{
				throw new Exception("Invalid CustID: Less than or equal to 0");
			}
			
			if ( storeID <= 0)
			{
				throw new Exception("Invalid StoreID: Less than or equal to 0");
			}

			// A zero amount on a line is accepted because only values below 0 are rejected. For
			// example, TicketID 7 with Amt 0.00 passes, while TicketID 0 throws.
			foreach (AllocatedPayments payment in payments)
			{
				if ( payment.TicketID <= 0)
				{
					throw new Exception("Invalid TicketID: Less than or equal to 0");
				}
		
				if (payment.Amt < 0.0M)
				{
					throw new Exception("Invalid Amt: Less than 0");
				}

			}

			// Only the remote call is inside the try, so only service failures are logged and
			// wrapped here.
			try
			{			
				_return = _orderEntryService.AllocatePayment(payments, custID, storeID, saleID, amount);
			}
			catch (MercuryException mex)
			{
				Log.Write(LogLevel.FATAL, "Error allocating payment.", mex);
				throw new MercuryException ( (MercuryErrorCode)mex.ErrorID, mex);
			}
			catch (Exception ex) 
			{
				Log.Write(LogLevel.FATAL, "Error allocating payment.", ex);
				throw new MercuryException ( MercuryErrorCode.MERCURY_GENERAL_ERROR_CODE, ex);
			}

			return _return;
		}

		/// <summary>
		/// Builds a new proxy without applying the configured URL, timeout or authentication that
		/// GetOrderEntryService sets, and returns whatever the service's Initialize call returns.
		/// </summary>
		public int Initialize()
		{
			OrderEntryService oeSvc = new OrderEntryService();
			return oeSvc.Initialize();
		}

		/// <summary>
		/// Read-and-clear: each stored message is returned once, and a second call in a row returns
		/// an empty string.
		/// </summary>
		public string GetLastError()
		{
			string LastErrorMsg = _lastErrorMsg;
			_lastErrorMsg = string.Empty;
			return LastErrorMsg;
		}

		/// <summary>
		/// Builds a proxy for a single call, taking its endpoint and timeout from
		/// GeneralSystemConfiguration and attaching an Authentication header object.
		/// </summary>
		private OrderEntryService GetOrderEntryService()
		{
			GeneralSystemConfiguration gsc = new GeneralSystemConfiguration();
			OrderEntryService oeSvc = null;

			try
			{
				oeSvc = new OrderEntryService();
				// The URL and timeout come from configuration on every call, so configuration
				// changes take effect on the next search without rebuilding this client.
				oeSvc.Url = gsc.OrderEntryWebServiceURL;
				oeSvc.Timeout = gsc.WebServiceTimeout;
				// The credentials are set in code rather than read from configuration, so every
				// request made through this proxy uses the same service identity.
				Authentication authentication = new Authentication();
				authentication.Username = "SQUID_SYSTEM";
				authentication.Password = "<PASSWORD>";
				oeSvc.AuthenticationValue = authentication;
	
			}
			catch (Exception ex)
			{
				// Failures are recorded rather than thrown, so the caller sees either a null
				// proxy, if construction failed, or a partly configured one, and must check for
				// null before use.
				_lastErrorMsg = ex.Message;
			}

			return oeSvc;
		}

		/// <returns>String contains XML that reprents the result of the search</returns>
		public String TicketSearch(String inputXML)
		{
			// Every attribute is optional, and an absent one becomes null in the typed call.
			// StoreID, OEInd and MaxResultsInd must still be present, or the typed overload's
			// checks throw, and that exception is wrapped here as a general error.
			String _return = string.Empty;

			// The raw request XML is written to the debug log, including any customer or recipient
			// names it contains.
			Log.Write(LogLevel.DEBUG, "Attempting Ticket Search with parameters {0}.", inputXML);
			
			// Initializing the dataSet
			TicketSearchDataset dataSet = null;

			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(inputXML);
				XmlAttributeCollection xmlAttributes = doc.DocumentElement.Attributes;

				String empName =	xmlAttributes["EmpName"] != null ? xmlAttributes["EmpName"].Value : null;
				String recipientName = xmlAttributes["RecipientName"] != null ? xmlAttributes["RecipientName"].Value : null;
				String productCode =  xmlAttributes["ProductCode"] != null ? xmlAttributes["ProductCode"].Value : null;
				String delivZone = xmlAttributes["DelivZone"] != null ? xmlAttributes["DelivZone"].Value : null;
				String saleID = xmlAttributes["SaleID"] != null ? xmlAttributes["SaleID"].Value : null;
				String custName = xmlAttributes["CustName"] != null ? xmlAttributes["CustName"].Value : null;
				
				// Convert.ToDateTime parses using the current culture, so the same Date string can
				// be read differently on machines with different regional settings.
				DateTime? date =  xmlAttributes["Date"] != null ? Convert.ToDateTime(xmlAttributes["Date"].Value) : (DateTime?)null;
				int? storeID = xmlAttributes["StoreID"] != null ? Convert.ToInt32(xmlAttributes["StoreID"].Value) : (int?)null; 
				// The indicator attributes go through Convert.ToInt16 before widening to int?, so
				// a value outside -32768..32767 throws OverflowException. For example,
				// IncInd="40000" fails here even though the int? parameter could hold it.
				int? saleDateInd =  xmlAttributes["SaleDateInd"] != null ? Convert.ToInt16(xmlAttributes["SaleDateInd"].Value) : (int?)null;
				int? delivDateInd = xmlAttributes["DelivDateInd"] != null ? Convert.ToInt16(xmlAttributes["DelivDateInd"].Value) : (int?)null;
				int? orderType =  xmlAttributes["OrderType"] != null ? Convert.ToInt32(xmlAttributes["OrderType"].Value) : (int?)null;
				int? incInd = xmlAttributes["IncInd"] != null ? Convert.ToInt16(xmlAttributes["IncInd"].Value) : (int?)null; 
				int? notPrintInd =  xmlAttributes["NotPrintInd"] != null ? Convert.ToInt16(xmlAttributes["NotPrintInd"].Value) : (int?)null;
				int? fileInd = xmlAttributes["FileInd"] != null ? Convert.ToInt16(xmlAttributes["FileInd"].Value) : (int?)null;
				int? compInd = xmlAttributes["CompInd"] != null ? Convert.ToInt16(xmlAttributes["CompInd"].Value) : (int?)null;
				int? pendInd = xmlAttributes["PendInd"] != null ? Convert.ToInt16(xmlAttributes["PendInd"].Value) : (int?)null;
				int? cancelInd =  xmlAttributes["CancelInd"] != null ? Convert.ToInt16(xmlAttributes["CancelInd"].Value) : (int?)null;
				int? jobType = xmlAttributes["JobType"] != null ? Convert.ToInt32(xmlAttributes["JobType"].Value) : (int?)null;
				int? assignInd =  xmlAttributes["AssignInd"] != null ? Convert.ToInt16(xmlAttributes["AssignInd"].Value) : (int?)null;
				int? designInd = xmlAttributes["DesignInd"] != null ? Convert.ToInt16(xmlAttributes["DesignInd"].Value) : (int?)null;
				int? delivInd =  xmlAttributes["DelivInd"] != null ? Convert.ToInt16(xmlAttributes["DelivInd"].Value) : (int?)null;
				int? notAssignInd = xmlAttributes["NotAssignInd"] != null ? Convert.ToInt16(xmlAttributes["NotAssignInd"].Value) : (int?)null;
				int? notDesignInd = xmlAttributes["NotDesignInd"] != null ? Convert.ToInt16(xmlAttributes["NotDesignInd"].Value) : (int?)null;
				int? notDeliverInd =  xmlAttributes["NotDeliverInd"] != null ? Convert.ToInt16(xmlAttributes["NotDeliverInd"].Value) : (int?)null;
				int? pictureSentInd =  xmlAttributes["PictureSentInd"] != null ? Convert.ToInt16(xmlAttributes["PictureSentInd"].Value) : (int?)null;
				int? oeInd = xmlAttributes["OEInd"] != null ? Convert.ToInt16(xmlAttributes["OEInd"].Value) : (int?)null;
				int? maxResultsInd =  xmlAttributes["MaxResultsInd"] != null ? Convert.ToInt32(xmlAttributes["MaxResultsInd"].Value) : (int?)null;

				dataSet = TicketSearch(storeID, date, saleDateInd, delivDateInd, custName,
					recipientName, productCode, delivZone, saleID, orderType, 
					incInd, notPrintInd, fileInd, compInd, pendInd, cancelInd,
					empName, jobType, assignInd, designInd, delivInd, notAssignInd, 
					notDesignInd, notDeliverInd, pictureSentInd, oeInd, maxResultsInd);

				// A null dataset happens when GetOrderEntryService could not build a proxy, and it
				// becomes a Mercury error XML string returned normally instead of an exception.
				if (dataSet != null)
				{
					_return = ConvertTicketSearchDatasetToXML(dataSet);
				}
				else
				{
					_return = MercuryErrorXML.FormatMercuryXMLError("TicketSearch dataset is null.", (int)MercuryErrorCode.MERCURY_GENERAL_ERROR_CODE);
				}

			}
			catch (MercuryException mex)
			{
				Log.Write(LogLevel.FATAL, "Error finding Tickets" , mex);
				throw new MercuryException ( (MercuryErrorCode)mex.ErrorID, mex);
			}
			catch (Exception ex) 
			{
				Log.Write(LogLevel.FATAL, "Error finding Tickets", ex);
				throw new MercuryException ( MercuryErrorCode.MERCURY_GENERAL_ERROR_CODE, ex);
			}

			return _return;
		}

	
		/// <summary>
		/// Logs every parameter, checks a few of them, then calls the remote TicketSearch on a
		/// freshly built proxy. It returns null only when no proxy could be built.
		/// </summary>
		public TicketSearchDataset TicketSearch(int? StoreID, DateTime? Date, int? SaleDateInd, int? DelivDateInd, 
			String CustName, String RecipientName, String ProductCode, String DelivZone, String SaleID, 
			int? OrderType, int? IncInd, int? NotPrintInd, int? FileInd, int? CompInd, int? PendInd, int? CancelInd,
			String EmpName, int? JobType, int? AssignInd, int? DesignInd, int? DelivInd, int? NotAssignInd,
			int? NotDesignInd, int? NotDeliverInd, int? PictureSentInd, int? OEInd, int? MaxResultsInd)
		{
			String logmsg = string.Format("StoreID: {0}, Date: {1}, SaleDateInd: {2}, DelivDateInd: {3}, CustName: {4}, RecipientName: {5}, ProductCode: {6}, DelivZone: {7}, SaleID: {8}, OrderType: {9}, IncInd: {10}, NotPrintInd: {11}, FileInd: {12}, CompInd: {13}, PendInd: {14}, CancelInd: {15}, EmpName: {16}, JobType: {17}, AssignInd: {18}, DesignInd: {19}, DelivInd: {20}, NotAssignInd: {21}, NotDesignInd: {22}, NotDeliverInd: {23}, PictureSentInd:{24}, OEInd: {25}, MaxResultsInd {26}",
				StoreID, Date, SaleDateInd, DelivDateInd, CustName, RecipientName, ProductCode, DelivZone, 
				SaleID, OrderType, IncInd, NotPrintInd, FileInd, CompInd, PendInd, CancelInd,
				EmpName, JobType, AssignInd, DesignInd, DelivInd, NotAssignInd,
				NotDesignInd, NotDeliverInd, PictureSentInd, OEInd, MaxResultsInd );

			// logmsg is kept and reused in the failure logs below, so every logged failure carries
			// the full parameter set.
			Log.Write(LogLevel.DEBUG, logmsg);


			// Rejects a missing or negative StoreID; zero is accepted.
			if (StoreID != null && (int)StoreID < 0 || StoreID == null) 
				throw new Exception("Invalid Store ID. ");

			// OEInd is required and must be exactly 0 or 1. For example, 2 or null throws, while 0
			// passes.
			if (OEInd != null && ((int)OEInd < 0 || (int)OEInd > 1) || OEInd == null)
				throw new Exception("Invalid OE Indicator. ");

			// MaxResultsInd is required and must be 0 or greater.
			if (MaxResultsInd != null && (int)MaxResultsInd < 0 || MaxResultsInd == null) 
				throw new Exception("Invalid MaxResultsInd. ");

			// A null Date is allowed, but DateTime.MinValue is rejected.
			if (Date != null && ((DateTime)Date == DateTime.MinValue || (DateTime)Date == DateTime.MinValue))
				throw new Exception("Invalid Parameters. (Dates are Minimum values)");	

			// Initializing the dataSet
			TicketSearchDataset dataSet = null;
			
			try
			{
				// Initializing the order service
				OrderEntryService oeSvc = GetOrderEntryService();

				// A null proxy skips the call and leaves dataSet null; the reason sits in
				// _lastErrorMsg, which the string overload does not read.
				if (oeSvc != null)
				{
					dataSet = oeSvc.TicketSearch(StoreID, Date, SaleDateInd, DelivDateInd, 
						CustName, RecipientName, ProductCode, DelivZone, 
						SaleID, OrderType, IncInd, NotPrintInd, FileInd, 
						CompInd, PendInd, CancelInd,EmpName, JobType,
						AssignInd, DesignInd, DelivInd, NotAssignInd, 
						NotDesignInd, NotDeliverInd, PictureSentInd, 
						OEInd, MaxResultsInd);
				}

			}
			catch (MercuryException mex)
			{
				// Appending logmsg places the full search criteria next to the exception in the
				// fatal log entry.
				Log.Write(LogLevel.FATAL, "Error finding Tickets " + logmsg , mex);
				throw new MercuryException ( (MercuryErrorCode)mex.ErrorID, mex);
			}
			catch (Exception ex) 
			{
				Log.Write(LogLevel.FATAL, "Error finding Tickets " + logmsg, ex);
				throw new MercuryException ( MercuryErrorCode.MERCURY_GENERAL_ERROR_CODE, ex);
			}

			return dataSet;
		}

		/// <summary>
		/// Build the return xml object for TicketSearch
		/// </summary>
		/// <returns>String, Xml with the following format
		///	<tickets>
		///	   <ticket TICKET_ID=”[TICKET_ID]” SALE_ID=”[SALE_ID]” TICKET_POSITION=
		///	   “[TICKET_POSITION]” TICKET_AMT=”[TICKET_AMT]” DELIV_DATE=
		///	   “[DELIV_DATE]” AMT_PAID=”[AMT_PAID]” SALE_DATE=”[SALE_DATE]”
		///	   CUST_NAME=”[CUST_NAME]” RECIP_NAME=”[RECIP_NAME]” SALE_TYP_ID=
		///	   “[SALE_TYP_ID]” REFERENCE=”[REFERENCE]” PAYMENT_TYP=”[PAYMENT_TYP]”
		///	   DELIVERY_STATUS=”[DELIVERY_STATUS]” STORE_NAME=”[STORE_NAME]”
		///	   SALE_STATUS_ID=”[SALE_STATUS_ID]” REFUND_IND=”[REFUND_IND]”
		///	   ACTIVE_ROUTE=”[ACTIVE_ROUTE]” DELIVERED_IND=”[DELIVERED_IND]”
		///	   DESIGNER_STATUS=”[DESIGNER_STATUS]” REFUND_STATUS=”[REFUND_STATUS]”
		///	   />
		///	</tickets>
		/// </returns>
		private string ConvertTicketSearchDatasetToXML(TicketSearchDataset dataSet)
		{
			// Produces one ticket element per TicketSearch row under a tickets root. An empty
			// table gives a tickets element with no children, and a null dataset gives an empty
			// string.
			String xmlString = String.Empty;

			try
			{
				if (dataSet != null)
				{
					// Create the xml document
					XmlDocument xdoc = new XmlDocument();

					// Create the main node
					XmlElement elemMain = xdoc.CreateElement("tickets");
					// The xmlns attribute is created without a value being assigned.
					XmlAttribute attribute = xdoc.CreateAttribute("xmlns");
					elemMain.Attributes.Append(attribute);

					foreach (TicketSearchDataset.TicketSearchRow ticketRow in dataSet.TicketSearch)
					{
						XmlElement elem = xdoc.CreateElement("ticket");

						//TICKET_ID
						attribute = xdoc.CreateAttribute("TICKET_ID");
						// TICKET_ID, SALE_ID, TICKET_POSITION, AMT_PAID, SALE_DATE and the status
						// and indicator columns are always read, while the other columns are
						// emitted only when not DBNull. Reading a DBNull column through a
						// typed-row property throws, which the catch below wraps as an XML
						// manipulation error.
						attribute.Value = ticketRow.TICKET_ID.ToString();
						elem.Attributes.Append(attribute);
							
						// SALE_ID
						attribute = xdoc.CreateAttribute("SALE_ID");
						attribute.Value = ticketRow.SALE_ID.ToString();
						elem.Attributes.Append(attribute);

						//TICKET_POSITION
						attribute = xdoc.CreateAttribute("TICKET_POSITION");
						attribute.Value = ticketRow.TICKET_POSITION.ToString();
						elem.Attributes.Append(attribute);

						//TICKET_AMT
						if (!ticketRow.IsTICKET_AMTNull())
						{
							attribute = xdoc.CreateAttribute("TICKET_AMT");
							attribute.Value = ticketRow.TICKET_AMT.ToString();
							elem.Attributes.Append(attribute);
						}

						// DELIV_DATE
						if (!ticketRow.IsDELIV_DATENull())
						{
							attribute = xdoc.CreateAttribute("DELIV_DATE");
							// The "s" format writes a sortable local time, yyyy-MM-ddTHH:mm:ss,
							// with no time-zone offset.
							attribute.Value = ticketRow.DELIV_DATE.ToString("s");
							elem.Attributes.Append(attribute);
						}

						// AMT_PAID
						attribute = xdoc.CreateAttribute("AMT_PAID");
						// Numeric values use ToString with the current culture, so under a
						// comma-decimal culture an amount of 12.50 is written as 12,50.
						attribute.Value = ticketRow.AMT_PAID.ToString();
						elem.Attributes.Append(attribute);

						// SALE_DATE
						attribute = xdoc.CreateAttribute("SALE_DATE");
						attribute.Value = ticketRow.SALE_DATE.ToString("s");
						elem.Attributes.Append(attribute);

						// CUST_NAME
						if (!ticketRow.IsCUST_NAMENull())
						{
							attribute = xdoc.CreateAttribute("CUST_NAME");
							attribute.Value = ticketRow.CUST_NAME.ToString();
							elem.Attributes.Append(attribute);
						}

						// RECIP_NAME
						if (!ticketRow.IsRECIP_NAMENull())
						{
							attribute = xdoc.CreateAttribute("RECIP_NAME");
							attribute.Value = ticketRow.RECIP_NAME.ToString();
							elem.Attributes.Append(attribute);
						}
						
						// SALE_TYP_ID
						if (!ticketRow.IsSALE_TYP_IDNull())
						{
							attribute = xdoc.CreateAttribute("SALE_TYP_ID");
							attribute.Value = ticketRow.SALE_TYP_ID.ToString();
							elem.Attributes.Append(attribute);
						}
						
						// REFERENCE
						if (!ticketRow.IsREFERENCENull())
						{
							attribute = xdoc.CreateAttribute("REFERENCE");
							attribute.Value = ticketRow.REFERENCE.ToString();
							elem.Attributes.Append(attribute);
						}

						// PAYMENT_TYP
						if (!ticketRow.IsPAYMENT_TYPNull())
						{
							attribute = xdoc.CreateAttribute("PAYMENT_TYP");
							attribute.Value = ticketRow.PAYMENT_TYP.ToString();
							elem.Attributes.Append(attribute);
						}

						// DELIVERY_STATUS
						if (!ticketRow.IsDELIVERY_STATUSNull())
						{
							attribute = xdoc.CreateAttribute("DELIVERY_STATUS");
							attribute.Value = ticketRow.DELIVERY_STATUS.ToString();
							elem.Attributes.Append(attribute);
						}

						// STORE_NAME
						if (!ticketRow.IsSTORE_NAMENull())
						{
							attribute = xdoc.CreateAttribute("STORE_NAME");
							attribute.Value = ticketRow.STORE_NAME.ToString();
							elem.Attributes.Append(attribute);
						}
					
						// SALE_STATUS_ID
						attribute = xdoc.CreateAttribute("SALE_STATUS_ID");
						attribute.Value = ticketRow.SALE_STATUS_ID.ToString();
						elem.Attributes.Append(attribute);

						// REFUND_IND
						attribute = xdoc.CreateAttribute("REFUND_IND");
						attribute.Value = ticketRow.REFUND_IND.ToString();
						elem.Attributes.Append(attribute);

						// ACTIVE_ROUTE
						attribute = xdoc.CreateAttribute("ACTIVE_ROUTE");
						attribute.Value = ticketRow.ACTIVE_ROUTE.ToString();
						elem.Attributes.Append(attribute);

						// DELIVERED_IND
						attribute = xdoc.CreateAttribute("DELIVERED_IND");
						attribute.Value = ticketRow.DELIVERED_IND.ToString();
						elem.Attributes.Append(attribute);

						// DESIGNER_STATUS
						attribute = xdoc.CreateAttribute("DESIGNER_STATUS");
						attribute.Value = ticketRow.DESIGNER_STATUS.ToString();
						elem.Attributes.Append(attribute);

						// REFUND_STATUS
						attribute = xdoc.CreateAttribute("REFUND_STATUS");
						attribute.Value = ticketRow.REFUND_STATUS.ToString();
						elem.Attributes.Append(attribute);

						// Rows are appended in table order, so the output order matches the order
						// the service returned the rows in.
						elemMain.AppendChild(elem);
					}

					// Append the main node to the document
					xdoc.AppendChild(elemMain);

					// Set the return with the document.
					xmlString = xdoc.OuterXml;

					xdoc = null;
				}

			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Error building Ticket Search return xml.", ex);
				// Unlike the abbreviation converter, failures here are thrown, so a row that
				// cannot be converted fails the whole search rather than returning partial XML.
				throw new MercuryException(MercuryErrorCode.XML_MANIPULATION_ERROR_CODE, ex);
			}

			return xmlString;
		}

		/// <summary>
		/// Reads an optional abbrev attribute from the root element; when it is absent, null is
		/// passed to the service unchanged.
		/// </summary>
		public string GetAbbrevDetail(string inputXML)
		{
			string _return = string.Empty;
			AbbreviationDataSet dataSet=null;

			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(inputXML);
				XmlAttributeCollection xmlAttributes = doc.DocumentElement.Attributes;
				string abbrev = xmlAttributes["abbrev"] != null ? xmlAttributes["abbrev"].Value : null;

				// A null dataset here means no proxy could be built, and it is returned as error
				// XML rather than thrown.
				dataSet = GetAbbrevDetails(abbrev);

				if (dataSet != null)
				{
					_return = ConvertAbbreviationDatasetToXML(dataSet);
				}
				else
				{
					_return = MercuryErrorXML.FormatMercuryXMLError("Abbreviation dataset is null.", (int)MercuryErrorCode.MERCURY_GENERAL_ERROR_CODE);
				}

			}
			catch (MercuryException mex)
			{
				Log.Write(LogLevel.FATAL, mex.ToString() );
				throw new MercuryException ( (MercuryErrorCode)mex.ErrorID, mex);
			}
			catch (Exception ex) 
			{
				Log.Write(LogLevel.FATAL, ex.ToString());
				throw new MercuryException ( MercuryErrorCode.MERCURY_GENERAL_ERROR_CODE, ex);
			}

			return _return;
		}

		/// <summary>
		/// Builds a fresh proxy and returns the service's AbbreviationDataSet, or null if
		/// GetOrderEntryService failed.
		/// </summary>
		private AbbreviationDataSet GetAbbrevDetails(string input)
		{
			// Initializing the dataSet
			AbbreviationDataSet dataSet= null;

			try
			{
				// Initializing the order service
				OrderEntryService oeSvc = GetOrderEntryService();

				if (oeSvc != null)
				{
					// The input string is passed through unchanged; this client does no trimming
					// or case folding on it.
					dataSet = oeSvc.GetAbbrevDetail(input);
				}

			}
			catch (MercuryException mex)
			{
				Log.Write(LogLevel.FATAL, mex.ToString() );
				throw new MercuryException ( (MercuryErrorCode)mex.ErrorID, mex);
			}
			catch (Exception ex) 
			{
				Log.Write(LogLevel.FATAL, ex.ToString());
				throw new MercuryException ( MercuryErrorCode.MERCURY_GENERAL_ERROR_CODE, ex);
			}

			return dataSet;
		}

		/// <summary>
		/// Produces an abbreviation root holding one abbreviation child per GetAbbrevDetail row.
		/// SHORTHAND, LONGHAND and OCCASION_ID are always read, and the other columns are emitted
		/// only when not DBNull.
		/// </summary>
		private string ConvertAbbreviationDatasetToXML(AbbreviationDataSet dataSet)
		{
			String xmlString = string.Empty;

			try
			{
				if (dataSet != null)
				{
					// Create the xml document
					XmlDocument xdoc = new XmlDocument();

					// Create the main node
					XmlElement elemMain = xdoc.CreateElement("abbreviation");
					

					// A single attribute variable is reused for every attribute, because each
					// Append attaches the current object before a new one is created.
					XmlAttribute attribute = null;

					foreach (AbbreviationDataSet.GetAbbrevDetailRow abbreviationRow in dataSet.GetAbbrevDetail)
					{
						// The child element has the same name as the root, so a reader must tell
						// them apart by depth rather than by name.
						XmlElement elem = xdoc.CreateElement("abbreviation");
						if (!abbreviationRow.IsABBREVNull())
						{
							attribute = xdoc.CreateAttribute("ABBREV");
							attribute.Value = abbreviationRow.ABBREV.ToString();
							elem.Attributes.Append(attribute);
						}

						if ( !abbreviationRow.IsADDRESSNull()) 
						{
							attribute = xdoc.CreateAttribute("ADDRESS");
							attribute.Value = abbreviationRow.ADDRESS.ToString();
							elem.Attributes.Append(attribute);
						}
						
						if ( !abbreviationRow.IsCITY_NAMENull()) 
						{
							attribute = xdoc.CreateAttribute("CITY_NAME");
							attribute.Value = abbreviationRow.CITY_NAME.ToString();
							elem.Attributes.Append(attribute);
						}
					
						if ( !abbreviationRow.IsPHONE_NBRNull()) 
						{
							attribute = xdoc.CreateAttribute("PHONE_NBR");
							attribute.Value = abbreviationRow.PHONE_NBR.ToString();
							elem.Attributes.Append(attribute);
						}

						if ( !abbreviationRow.IsPOSTAL_CODENull()) 
						{
							attribute = xdoc.CreateAttribute("POSTAL_CODE");
							attribute.Value = abbreviationRow.POSTAL_CODE.ToString();
							elem.Attributes.Append(attribute);
						}

						if ( !abbreviationRow.IsFIRM_NAMENull()) 
						{
							attribute = xdoc.CreateAttribute("FIRM_NAME");
							attribute.Value = abbreviationRow.FIRM_NAME.ToString();
							elem.Attributes.Append(attribute);
						}

						// These three columns are read without a DBNull check, so a null value
						// throws and ends the conversion in the catch below.
						attribute = xdoc.CreateAttribute("SHORTHAND");
						attribute.Value = abbreviationRow.SHORTHAND.ToString();
						elem.Attributes.Append(attribute);

						attribute = xdoc.CreateAttribute("LONGHAND");
						attribute.Value = abbreviationRow.LONGHAND.ToString();
						elem.Attributes.Append(attribute);

						attribute = xdoc.CreateAttribute("OCCASION_ID");
						attribute.Value = abbreviationRow.OCCASION_ID.ToString();
						elem.Attributes.Append(attribute);

						elemMain.AppendChild(elem);
					}

					// Append the main node to the document
					xdoc.AppendChild(elemMain);

					// Set the return with the document.
					xmlString = xdoc.OuterXml;

					xdoc = null;

				}

			}
			catch (Exception ex)
			{
				// Exceptions are swallowed here: the caller receives an empty string, not error
				// XML, and the message waits in _lastErrorMsg until GetLastError reads it.
				_lastErrorMsg = ex.Message;
			}

			return xmlString;
		}

	}
}
