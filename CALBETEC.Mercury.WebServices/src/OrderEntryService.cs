/*
 * Exposes order-entry and point-of-sale operations as ASP.NET SOAP web methods. Each method is a
 * thin wrapper that hands its arguments to one data-access object and returns that object's
 * result. Almost every method follows one pattern: check the Authentication SOAP header through
 * the base class, check that the OrderEntry module is licensed for the request Context, call the
 * data layer, and on any exception log it and fall back to a preset default such as null, false, 0
 * or -1. The data-access objects are built in the constructor and held per service instance,
 * though a few methods build their own. Only GetAbbrevDetail rethrows a caught exception; every
 * other method swallows what it catches.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;

using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Components.OrderEntry;

namespace CALBETEC.Mercury.WebServices
{
	/// <summary>
	/// Summary description for OrderEntry.
	/// </summary>
	[WebService(Namespace="http://webservices.example/webservices/", Description="CALBETEC Mercury Order entry Web Service")]
	public class OrderEntryService : WebServiceBase
	{
		/// <summary>
		/// Serves terminal, session, manual-entry, receipt, authorization, drawer and end-of-day
		/// reads. It is built in the constructor, but GetPOSTerminal builds its own POSDataAccess
		/// and does not use this field.
		/// </summary>
		private POSDataAccess _posDataAccess;
		/// <summary>
		/// Serves reads about a sale, such as tickets, items, payments, recipients, wire and
		/// phoned-in data, comments, addresses and standing-order templates, plus SaveTicketStatus.
		/// </summary>
		private GetSaleDataAccess _saleDataAccess;
		/// <summary>
		/// Serves every write (saving, completing, cancelling and refunding sales, POS terminals,
		/// transactions, drawers and standing orders). It also serves a few reads: GetNewID,
		/// HasDeclinedCreditCards and GetGiftCardInfo.
		/// </summary>
		private SaveSaleDataAccess _saveSaleDataAccess;
        /// <summary>
        /// Used only by GetAbbrevDetail.
        /// </summary>
        private CommonDataAccess _commonCallsDA;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// ASP.NET creates a new instance of a web service class for each request, so this
		/// constructor runs on every call. The four data-access objects are therefore never shared
		/// between requests. They are built eagerly, even when the method being invoked uses none
		/// of them.
		/// </summary>
		public OrderEntryService()
		{
			//This call is required by the Web Services Designer.
			InitializeComponent();

			// Instantiate Instance variables
			_posDataAccess = new POSDataAccess();
			_saleDataAccess = new GetSaleDataAccess();
			_saveSaleDataAccess = new SaveSaleDataAccess();
            _commonCallsDA = new CommonDataAccess();
		}
		
		#region Component Designer generated code
		
		//Required by the Web Services Designer 
		private void InitializeComponent()
		{
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components is only assigned by designer code. InitializeComponent is empty, so it
			// stays null and this guard skips the dispose call. It is touched only on a managed
			// dispose, when disposing is true.
			if(disposing && components != null)
			{
				components.Dispose();
			}
			// Reached on every path so the base class releases its own resources, whichever branch
			// ran above.
			base.Dispose(disposing);		
		}
		
		#endregion

		/// <summary>
		/// This procedure is used to SaveSale 
		/// </summary>
		/// <param name="sale">SaleDataSet</param>
		/// <param name="tickets">TicketDataSet</param>
		/// <param name="items">ItemDataSet</param>
		/// <param name="payments">PaymentDataSet</param>
		/// <param name="recipient">RecipientDataSet</param>
		/// <param name="marketingAnswers">AnswerDataSet</param>
		/// <param name="cardRecipients">CommentsDataSet</param>
		/// <returns>SaveSaleResp</returns>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public SaveSaleResp SaveSale(SaleDataSet sale,
									TicketDataSet tickets,
									ItemDataSet items,
									PaymentDataSet payments,
									RecipientDataSet recipient,
                                    WireTicketDataSet wireOutInfo,
                                    AnswerDataSet marketingAnswers,
                                    CALBETEC.Mercury.Common.CommentsDataSet cardRecipients,
                                    PhonedInOrderDataSet phonedInOrder)
		{
			// The caller receives default(SaveSaleResp) when the module is unlicensed or when any
			// step below throws, so a client has to treat that value as "not saved".
			SaveSaleResp result = default(SaveSaleResp);
			try
			{

				// Unlike most methods further down, the license check comes before authentication.
				// On an unlicensed install the SOAP header is never examined, and the call quietly
				// returns the default.
				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{

					//Check to Authenticate the SOAP Header
					CheckSoapAuthentication(Authentication, Context);

					// All nine data sets are passed straight through, without inspection, in this
					// positional order. A null data set from the client reaches
					// SaveSaleDataAccess.SaveSale unchanged. Whatever response object it builds is
					// returned to the caller as is.
					result = _saveSaleDataAccess.SaveSale(sale,
														tickets,
														items,
														payments,
														recipient,
														wireOutInfo,
														marketingAnswers,
														cardRecipients,
														phonedInOrder);
				
				}
				
			}
			catch (Exception ex)
			{
				// Every failure ends here, including an exception thrown by the authentication
				// check. It is logged at FATAL and the method still returns normally with the
				// default result, so the SOAP client receives no fault.
				Log.Write(LogLevel.FATAL, "Exception in SaveSale web method", ex);
			}

			return result;
		}

		/// <summary>
		/// Hands only the sale ID to SaveSaleDataAccess.CompleteSale and returns its response. As
		/// in SaveSale, the license is checked before authentication, and an unlicensed or failing
		/// call yields default(SaveSaleResp).
		/// </summary>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public SaveSaleResp CompleteSale(int saleID)
		{
			SaveSaleResp result = default(SaveSaleResp);
			try
			{

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					//Check to Authenticate the SOAP Header
					CheckSoapAuthentication(Authentication, Context);

					result = _saveSaleDataAccess.CompleteSale(saleID);
				
				}
				
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in CompleteSale web method", ex);
			}

			return result;
		}

        /// <summary>
        /// This procedure is used to SaveGiftCardResponse 
        /// </summary>
        /// <param name="gcResponses">GiftCardResponseDataset</param>
        /// <returns>Boolean</returns>
        [WebMethod]
        [SoapHeader("Authentication", Direction = SoapHeaderDirection.In)]
        public bool SaveGiftCardResponse(GiftCardResponseDataset gcResponses)
        {
            // false is returned for an unlicensed call, for any exception and for a data-layer
            // false alike, so the return value alone cannot tell these apart.
            bool result = false;
            try
            {
                // License first, then authentication, the same order as SaveSale and CompleteSale.
                if (WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
                {
                    //Check to Authenticate the SOAP Header
                    CheckSoapAuthentication(Authentication, Context);

                    result = _saveSaleDataAccess.SaveGiftCardResponse(gcResponses);
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.FATAL, "Exception in SaveGiftCardResponse web method", ex);
            }

            return result;
        }

        /// <summary>
        /// Allows Out-process gift card and designer retrieval pages to remove any remaining 
        /// unused designer IDs from the designer id table.
        /// </summary>
        [WebMethod()]
        [SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
        public bool RemoveGiftCardDesignerIDs(int saleID)
        {
            // Starts false, so an unlicensed call or one that throws reports that nothing was
            // removed.
            bool result = false;
            try
            {
                if (WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
                {
                    //Check to Authenticate the SOAP Header
                    CheckSoapAuthentication(Authentication, Context);

                    // The sale ID is the only key, so every remaining designer ID tied to that
                    // sale is handled by the data layer in one call.
                    result = _saveSaleDataAccess.RemoveGiftCardDesignerIDs(saleID);
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.FATAL, "Exception in RemoveGiftCardDesignerIDs web method", ex);
            }

            return result;
        }

        /// <summary>
        /// Passes the sale ID and approval code unchanged to the save layer. The license is checked
        /// before authentication, and any exception is logged and turned into false.
        /// </summary>
        [WebMethod()]
        [SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
        public bool SaveDebitCard(int saleID, string approvalCode)
        {
            bool result = false;
            try
            {
                if (WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
                {
                    //Check to Authenticate the SOAP Header
                    CheckSoapAuthentication(Authentication, Context);

                    result = _saveSaleDataAccess.SaveDebitCard(saleID, approvalCode);
                }
            }
            catch (Exception ex)
            {
                // Logged with the same message text that SaveSale uses, so log entries from this
                // method are found under that text.
                Log.Write(LogLevel.FATAL, "Exception in SaveSale web method", ex);
            }

            return result;
        }

		/// <summary>
		/// Authenticates but runs no license check, so it answers even when OrderEntry is not
		/// licensed. tableName is passed to the data layer as given, with null included.
		/// </summary>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public int GetNewID( string tableName )
		{
			// -1 is returned when authentication or the data layer throws, so any caller using the
			// value as a key has to check for -1 first.
			int result = -1;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				result = _saveSaleDataAccess.GetNewID(tableName);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in SaveSale web method", ex);
			}

			return result;
		}


		/// <summary>
		/// This procedure is used to get POS Terminal
		/// </summary>
		/// <returns>POSTerminalDataSet</returns>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public POSTerminalDataSet GetPOSTerminal( string hostName, string nicAddress )
		{
			// From this method on, most methods authenticate first and then check the license. An
			// unlicensed but authenticated call gets null without any error.
			POSTerminalDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// A fresh POSDataAccess is built for this call rather than using
					// _posDataAccess. hostName and nicAddress are passed through as given, with
					// null included.
					result = new POSDataAccess().GetPOSTerminal( hostName, nicAddress );
				}
			}
			catch(MercuryException ex)
			{
				// Both catch blocks log the same message at FATAL, so a MercuryException and any
				// other exception are handled identically here and the caller gets null either
				// way.
				Log.Write(LogLevel.FATAL, "Exception in GetPOSTerminal web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetPOSTerminal web method", ex);
			}

			return result;
		}


		/// <summary>
		/// This procedure is used to get POS Terminals
		/// </summary>
		/// <returns>POSTerminalDataSet</returns>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public POSTerminalDataSet GetPOSTerminalList()
		{
			POSTerminalDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// Takes no filter; the whole terminal list comes from the shared
					// _posDataAccess.
					result = _posDataAccess.GetPOSTerminalList();
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetPOSTerminalList web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetPOSTerminalList web method", ex);
			}

			return result;
		}
		
		
		/// <summary>
		/// This procedure is used to GetPOSManualEntry
		/// </summary>
		/// <param name="saleDate">DateTime</param>
		/// <param name="storeID">int</param>
		/// <returns>POSManualEntryDataSet</returns>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public POSManualEntryDataSet GetPOSManualEntry( DateTime saleDate, int storeID )
		{
			POSManualEntryDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// The data-access method takes the store first and the date second, the
					// reverse of this web method's parameters. For example,
					// GetPOSManualEntry(saleDate, 12) becomes _posDataAccess.GetPOSManualEntry(12,
					// saleDate).
					result = _posDataAccess.GetPOSManualEntry(storeID, saleDate);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetPOSManualEntry web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetPOSManualEntry web method", ex);
			}

			return result;
		}

		/// <summary>
		/// This procedure is used to get POSSessionHistory
		/// </summary>
		/// <param name="sessionID">int</param>
		/// <param name="dateFrom">DateTime</param>
		/// <returns>POSSessionHistoryDataSet</returns>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public POSSessionHistoryDataSet GetPOSSessionHistory( int sessionID, DateTime? dateFrom, DateTime? dateTo )
		{
			POSSessionHistoryDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// dateFrom and dateTo are nullable and reach the data layer as null when the
					// client omits them. What an open range means is decided there.
					result = _posDataAccess.GetPOSSessionHistory(sessionID, dateFrom, dateTo);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetPOSSessionHistory web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetPOSSessionHistory web method", ex);
			}

			return result;
		}

		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public POSSessionDetailDataSet GetPOSSessionDetail( int sessionID )
		{
			POSSessionDetailDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// Detail for a single session, keyed only by session ID. GetPOSSessionHistory
					// above is the wider, date-filtered query.
					result = _posDataAccess.GetPOSSessionDetail(sessionID);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetPOSSessionDetail web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetPOSSessionDetail web method", ex);
			}

			return result;
		}

		/// <summary>
		/// This procedure is used to GetPOSPriorOpeningBalanceAmt
		/// </summary>
		/// <param name="posTerminalID">int</param>
		/// <returns>decimal</returns>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public decimal GetPOSPriorOpeningBalanceAmt( int posTerminalID )
		{
			// 0.0M is also a real possible balance. A zero from an unlicensed or failed call looks
			// the same as a terminal whose prior opening balance really was zero.
			decimal result = 0.0M;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					result = _posDataAccess.GetPOSPriorOpeningBalanceAmt(posTerminalID);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetPOSPriorOpeningBalance web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetPOSPriorOpeningBalance web method", ex);
			}

			return result;
		}

		/// <summary>
		/// This procedure is used to Get Authorization
		/// </summary>
		/// <param name="EmpID">int</param>
		/// <param name="EmpLoginName">string</param>
		/// <param name="EmpLoginPassword">string</param>
		/// <param name="POSTransTypeID">int</param>
		/// <returns>int</returns>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public int GetAuthorization( int EmpID, string EmpLoginName, string EmpLoginPassword, int POSTransTypeID )
		{
			// Starts at 0, so an unlicensed or failing call returns the same value as any 0 the
			// data layer itself might return.
			int result = 0;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// Employee ID, login name, password and POS transaction type go to the data
					// layer unchanged and in this order. The integer it returns is handed back to
					// the client as is.
					result = _posDataAccess.GetAuthorization(EmpID, EmpLoginName, EmpLoginPassword, POSTransTypeID);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetAuthorization web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetAuthorization web method", ex);
			}

			return result;
		}
		
		/// <summary>
		/// This procedure is used to GetPOSReceipt
		/// </summary>
		/// <param name="transactionID">int</param>
		/// <param name="saleID">int</param>
		/// <param name="sessionID">int</param>
		/// <returns>POSReceiptDataSet</returns>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public POSReceiptDataSet GetPOSReceipt( int transactionID, int saleID, int sessionID )
		{
			POSReceiptDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// All three IDs are passed unchanged; which of them the data layer uses to
					// find the receipt is decided there.
					result = _posDataAccess.GetPOSReceipt(transactionID, saleID, sessionID);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetPOSReceipt web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetPOSReceipt web method", ex);
			}

			return result;
		}

		/// <summary>
		/// This procedure is used to Get Recipient
		/// </summary>
		/// <param name="recipientID">int</param>
		/// <returns>RecipientDataSet</returns>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public RecipientDataSet GetRecipient( int recipientID )
		{
			RecipientDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// One recipient by ID; null comes back when unlicensed or on error.
					result = _saleDataAccess.GetRecipient(recipientID);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetRecipient web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetRecipient web method", ex);
			}

			return result;
		}
	

		/// <summary>
		/// This procedure is used to GetTickets
		/// </summary>
		/// <param name="saleID">int</param>
		/// <returns>TicketDataSet</returns>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public TicketDataSet GetTickets( int saleID )
		{
			TicketDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// All tickets of one sale; GetItems below then reads the items of a single
					// ticket.
					result = _saleDataAccess.GetTickets(saleID);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetTickets web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetTickets web method", ex);
			}

			return result;
		}

		/// <summary>
		/// This procedure is used to GetTicketStatus
		/// </summary>
		/// <param name="ticketID">int</param>
		/// <returns>TicketStatusDataSet</returns>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public TicketStatusDataSet GetTicketStatus( int ticketID )
		{
			TicketStatusDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// Status of one ticket; SaveTicketStatus below writes the status and delivery
					// date back.
					result = _saleDataAccess.GetTicketStatus(ticketID);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetTicketStatus web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetTicketStatus web method", ex);
			}

			return result;
		}
	
/// <summary>
		/// This procedure is used to SaveTicketStatus
		/// </summary>
		/// <param name="ticketID">int</param>

			[WebMethod()]
			[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
			public void SaveTicketStatus( int ticketID, int deliveryStatus, DateTime deliveryDate )
		{
			// Returns void, so a failed save shows up only in the log. The SOAP client gets a
			// normal empty response either way.
			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// deliveryStatus and deliveryDate are handed to the data layer as given;
					// nothing here validates the status code or the date.
					_saleDataAccess.SaveTicketStatus(ticketID, deliveryStatus, deliveryDate);
				}
			}
			catch(MercuryException ex)
			{
				// Logged under the GetTicketStatus message text, so failures of this method appear
				// under that name.
				Log.Write(LogLevel.FATAL, "Exception in GetTicketStatus web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetTicketStatus web method", ex);
			}
		}


		/// <summary>
		/// This procedure is used to GetCreditCardPayments
		/// </summary>
		/// <param name="saleID">int</param>
		/// <returns>CreditCardPaymentDataSet</returns>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public CreditCardPaymentDataSet GetCreditCardPayments( int saleID )
		{
			CreditCardPaymentDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// Credit card payments of one sale; GetPayments below returns every payment of
					// a sale as a different data set type.
					result = _saleDataAccess.GetCreditCardPayments(saleID);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetCreditCardPayments web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetCreditCardPayments web method", ex);
			}

			return result;
		}


		/// <summary>
		/// This procedure is used to GetAnswers
		/// </summary>
		/// <param name="indvOrgID">String</param>
		/// <param name="indvOrgTypCD">String</param>
		/// <returns>AnswerDataSet</returns>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public AnswerDataSet GetAnswers( int indvOrgID, string indvOrgTypCD )
		{
			AnswerDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// indvOrgTypCD is passed as a string here, whereas GetComments takes its type
					// code as a single char.
					result = _saleDataAccess.GetAnswers(indvOrgID, indvOrgTypCD);
				}
			}
			catch(MercuryException ex)
			{
				// In this method and the read methods that follow, up to
				// GetProdCodeByIDAndWireType, a MercuryException is logged at DEBUG rather than
				// FATAL. Whether it is recorded therefore depends on the configured log level,
				// while the caller still receives null.
				Log.Write(LogLevel.DEBUG, "Exception in GetAnswers web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetAnswers web method", ex);
			}

			return result;
		}

		/// <summary>
		/// This procedure is used to GetItems
		/// </summary>
		/// <param name="ticketID">int</param>
		/// <returns>ItemDataSet</returns>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public ItemDataSet GetItems( int ticketID )
		{
			ItemDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// Items of one ticket; GetItemsPerSale below returns the same ItemDataSet type
					// for every ticket of a sale.
					result = _saleDataAccess.GetItems(ticketID);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.DEBUG, "Exception in GetItems web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetItems web method", ex);
			}

			return result;
		}

		/// <summary>
		/// This procedure is used to GetItemsPerSale
		/// </summary>
		/// <param name="saleID">int</param>
		/// <returns>ItemDataSet</returns>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public ItemDataSet GetItemsPerSale( int saleID )
		{
			ItemDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// Keyed by sale rather than ticket, so the data set can hold items from
					// several tickets.
					result = _saleDataAccess.GetItemsPerSale(saleID);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.DEBUG, "Exception in GetItemsPerSale web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetItemsPerSale web method", ex);
			}

			return result;
		}

		/// <summary>
		/// This procedure is used to GetPayments
		/// </summary>
		/// <param name="saleID">int</param>
		/// <returns>PaymentDataSet</returns>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public PaymentDataSet GetPayments( int saleID )
		{
			PaymentDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// Every payment of one sale, returned as PaymentDataSet, the same type
					// SaveSale accepts.
					result = _saleDataAccess.GetPayments(saleID);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.DEBUG, "Exception in GetPayments web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetPayments web method", ex);
			}

			return result;
		}

		/// <summary>
		/// This procedure is used to GetWireOutInfo by TICKET_ID
		/// </summary>
		/// <param name="ticketID">int</param>
		/// <returns>WireTicketDataSet</returns>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public WireTicketDataSet GetWireOutInfo( int ticketID )
		{
			WireTicketDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// Keyed by ticket. GetWireOutOrderInfo below also takes a ticket ID and
					// returns WireTicketDataSet, but it calls GetWireOrderInfo in the data layer
					// instead.
					result = _saleDataAccess.GetWireOutInfo(ticketID);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.DEBUG, "Exception in GetWireOutInfo web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetWireOutInfo web method", ex);
			}

			return result;
		}

/// <summary>
		/// This procedure is used to GetAttachedWireInfo by MSG_ID
		/// </summary>
		/// <param name="msgID">int</param>
		/// <returns>GetAttachedWireInInfoDataSet</returns>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public GetAttachedWireInInfoDataSet GetAttachedWireInfo( int msgID )
		{
			GetAttachedWireInInfoDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// Keyed by message ID rather than by ticket or sale.
					result = _saleDataAccess.GetAttachedWireInfo(msgID);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.DEBUG, "Exception in GetAttachedWireInfo web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetAttachedWireInfo web method", ex);
			}

			return result;
		}

		 
		/// <summary>
		/// This procedure is used to GetSale based on SALE_ID
		/// </summary>
		/// <param name="saleID">int</param>
		/// <returns>SaleDataSet</returns>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public SaleDataSet GetSale( int saleID )
		{
			SaleDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// One sale by ID, returned as SaleDataSet, the same type SaveSale accepts.
					result = _saleDataAccess.GetSale(saleID);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.DEBUG, "Exception in GetSale web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetSale web method", ex);
			}

			return result;
		}

		/// <summary>
		/// The type code is a single char here and CommentTypCD is passed through as given. The
		/// result is the Common namespace CommentsDataSet, the same type SaveSale accepts as
		/// cardRecipients.
		/// </summary>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public CALBETEC.Mercury.Common.CommentsDataSet GetComments(int indvOrgID, char indvOrgTypCD, string CommentTypCD)
		{
			CALBETEC.Mercury.Common.CommentsDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					result = _saleDataAccess.GetComments(indvOrgID, indvOrgTypCD, CommentTypCD);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.DEBUG, "Exception in GetComments web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetComments web method", ex);
			}

			return result;
		}

		/// <summary>
		/// Clients call this method by its web method name, GetWireOutOrderInfo, while the
		/// data-access call it makes is GetWireOrderInfo.
		/// </summary>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public WireTicketDataSet GetWireOutOrderInfo(int ticketID)
		{
			WireTicketDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					result = _saleDataAccess.GetWireOrderInfo(ticketID);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.DEBUG, "Exception in GetWireOutOrderInfo web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetWireOutOrderInfo web method", ex);
			}

			return result;
		}
		/// <summary>
		/// recipientID and orgType are passed unchanged; GetPhone below takes the same pair.
		/// </summary>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public AddressDataSet GetAddress(int recipientID, string orgType)
		{
			AddressDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					result = _saleDataAccess.GetAddress(recipientID, orgType);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.DEBUG, "Exception in GetAddress web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetAddress web method", ex);
			}

			return result;
		}

		/// <summary>
		/// Same key pair as GetAddress, returning phone rows instead of addresses.
		/// </summary>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public PhoneDataSet GetPhone(int recipientID, string orgType)
		{
			PhoneDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					result = _saleDataAccess.GetPhone(recipientID, orgType);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.DEBUG, "Exception in GetPhone web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetPhone web method", ex);
			}

			return result;
		}

		/// <summary>
		/// Returns GetOEPhonedOrderInfoDataSet, a different type from the PhonedInOrderDataSet that
		/// SaveSale accepts, so the two cannot be passed back and forth directly.
		/// </summary>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public GetOEPhonedOrderInfoDataSet GetPhonedOrderInfo(int ticketID)
		{
			GetOEPhonedOrderInfoDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					result = _saleDataAccess.GetPhonedOrderInfo(ticketID);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.DEBUG, "Exception in GetPhonedOrderInfo web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetPhonedOrderInfo web method", ex);
			}

			return result;
		}
        
		/// <summary>
		/// This procedure is used to GetSaleChangeStatus
		/// </summary>
		/// <param name="saleID">int</param>
		/// <param name="posIND">int</param>
		/// <param name="posTerminal_ID">int</param>
		/// <param name="posSession_ID">int</param>
		/// <returns>int</returns>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public int GetSaleChangeStatus( int saleID, int posIND, int posTerminal_ID, int posSession_ID )
		{
			// Starts at 0, so a caller cannot tell an unlicensed or failed call from a status of 0
			// returned by the data layer.
			int result = 0;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// All four values go through in this order; the underscore-named terminal and
					// session IDs follow saleID and posIND.
					result = _saleDataAccess.GetSaleChangeStatus(saleID, posIND, posTerminal_ID, posSession_ID );
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.DEBUG, "Exception in GetSaleChangeStatus web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetSaleChangeStatus web method", ex);
			}

			return result;
		}

		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public DeliveryDriverDataSet GetDeliveryDriver(int ticketID)
		{
			DeliveryDriverDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// Driver data for one ticket; null when unlicensed or on error.
					result = _saleDataAccess.GetDeliveryDriver(ticketID);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.DEBUG, "Exception in GetDeliveryDriver web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetDeliveryDriver web method", ex);
			}

			return result;
		}

		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public POSTransactionDataSet GetPOSTransactionForSale( int saleID )
		{
			POSTransactionDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// Looks up the POS transaction of a sale through the sale read layer, not
					// through _posDataAccess.
					result = _saleDataAccess.GetPOSTransactionForSale(saleID);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.DEBUG, "Exception in GetPOSTransactionForSale web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetPOSTransactionForSale web method", ex);
			}

			return result;
		}
		
		/// <summary>
		/// This procedure is used to GetStandingOrderTemplate
		/// </summary>
		/// <param name="standingOrderID">int</param>
		/// <returns>StandingOrderDataSet</returns>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public StandingOrderDataSet GetStandingOrderTemplate( int standingOrderID )
		{
			StandingOrderDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// SaveStandingOrderTemplate below writes the same StandingOrderDataSet type
					// back.
					result = _saleDataAccess.GetStandingOrderTemplate(standingOrderID);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.DEBUG, "Exception in GetStandingOrderTemplate web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetStandingOrderTemplate web method", ex);
			}

			return result;
		}


		/// <summary>
		/// This procedure is used to GetOutOfCountryAndStateProv
		/// </summary>
		/// <param name="memberCode">string</param>
		/// <returns>OutOfCountryAndStateProvDataSet</returns>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public OutOfCountryAndStateProvDataSet GetOutOfCountryAndStateProv( string memberCode )
		{
			OutOfCountryAndStateProvDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// memberCode is passed as given, with null or empty included.
					result = _saleDataAccess.GetOutOfCountryAndStateProv(memberCode);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.DEBUG, "Exception in GetOutOfCountryAndStateProv web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetOutOfCountryAndStateProv web method", ex);
			}

			return result;
		}

		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public ProdCodeByIDAndWireTypeDataSet GetProdCodeByIDAndWireType(int prodID, string wireAbbr)
		{
			ProdCodeByIDAndWireTypeDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// prodID and wireAbbr are passed unchanged and the matching code rows come
					// back in a data set.
					result = _saleDataAccess.GetProdCodeByIDAndWireType(prodID, wireAbbr);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.DEBUG, "Exception in GetProdCodeByIDAndWireType web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetProdCodeByIDAndWireType web method", ex);
			}

			return result;
		}



		/// <summary>
		/// This and the next two end-of-day reads share the (transactionID, sessionID) key and log
		/// every failure at FATAL. The method name ends in Data, but it calls GetEndOfDayCountInfo.
		/// </summary>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public EndOfDayCountInfoDataSet GetEndOfDayCountInfoData(int transactionID, int sessionID)
		{
			EndOfDayCountInfoDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					result = _posDataAccess.GetEndOfDayCountInfo(transactionID, sessionID);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetEndOfDayCountInfoData web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetEndOfDayCountInfoData web method", ex);
			}

			return result;
		}

		/// <summary>
		/// Same key and failure handling as GetEndOfDayCountInfoData.
		/// </summary>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public EndOfDayEmployeeInfoDataSet GetEndOfDayEmployeeInfo(int transactionID, int sessionID)
		{
			EndOfDayEmployeeInfoDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					result = _posDataAccess.GetEndOfDayEmployeeInfo(transactionID, sessionID);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetEndOfDayEmployeeInfo web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetEndOfDayEmployeeInfo web method", ex);
			}

			return result;
		}

		/// <summary>
		/// Same key and failure handling as the two end-of-day methods above.
		/// </summary>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public EndOfDayHourlyInfoDataSet GetEndOfDayHourlyInfo(int transactionID, int sessionID)
		{
			EndOfDayHourlyInfoDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					result = _posDataAccess.GetEndOfDayHourlyInfo(transactionID, sessionID);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetEndOfDayHourlyInfo web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetEndOfDayHourlyInfo web method", ex);
			}

			return result;
		}

		/// <summary>
		/// Keyed by session alone, unlike the end-of-day reads above.
		/// </summary>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public OpenDrawerDataDataSet GetOpenDrawerData(int sessionID)
		{
			OpenDrawerDataDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					result = _posDataAccess.GetOpenDrawerData(sessionID);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in OpenDrawerDataDataSet web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in OpenDrawerDataDataSet web method", ex);
			}

			return result;
		}
		
		/// <summary>
		/// Runs no license check, only authentication. false is returned both when no declined card
		/// exists and when the call fails, so false does not prove that the sale has no declined
		/// cards.
		/// </summary>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public bool HasDeclinedCreditCards(int saleID)
		{
			bool result = false;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				result = _saveSaleDataAccess.HasDeclinedCreditCards(saleID);
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in HasDeclinedCreditCards web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in HasDeclinedCreditCards web method", ex);
			}

			return result;
		}

		/// <summary>
		/// Returns void and runs no license check. saleStatus is passed as a raw int, and a failure
		/// is visible only in the log.
		/// </summary>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public void ChangeSaleStatus(int saleID, int saleStatus)
		{
			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);
				_saveSaleDataAccess.ChangeSaleStatus(saleID, saleStatus);
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in ChangeSaleStatus web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in ChangeSaleStatus web method", ex);
			}
		}

        /// <summary>
        /// Runs no license check, only authentication. This read is served by the save layer rather
        /// than _saleDataAccess.
        /// </summary>
        [WebMethod()]
        [SoapHeader("Authentication", Direction = SoapHeaderDirection.In)]
        public GiftCardsDataset GetGiftCardInfo(int saleID)
        {
            GiftCardsDataset result = null;

            try
            {
                //Check to Authenticate the SOAP Header
                CheckSoapAuthentication(Authentication, Context);

                result = _saveSaleDataAccess.GetGiftCardInfo(saleID);
            }
            catch (MercuryException ex)
            {
                Log.Write(LogLevel.FATAL, "Exception in GetGiftCardInfo web method", ex);
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.FATAL, "Exception in GetGiftCardInfo web method", ex);
            }

            return result;
        }
        
        
        /// <summary>
        /// This procedure is used to CancelSale
        /// </summary>
		/// <param name="saleID">int</param>
        /// <param name="sessionID">int</param>
        /// <returns>bool</returns>
        [WebMethod()]
        [SoapHeader("Authentication", Direction = SoapHeaderDirection.In)]
        public bool CancelSale(int saleID, int posInd, int sessionID, int terminalID, int deleteRecMsg)
        {
            // false is returned when unlicensed, on any exception, or when the data layer returns
            // false.
            bool result = false;

            try
            {
                //Check to Authenticate the SOAP Header
                CheckSoapAuthentication(Authentication, Context);

                if (WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
                {
                    // Five values pass in this order: sale, posInd, session, terminal, then
                    // deleteRecMsg, with deleteRecMsg passed through as given.
                    result = _saveSaleDataAccess.CancelSale(saleID, posInd, sessionID, terminalID, deleteRecMsg);
                }
            }
            catch (MercuryException ex)
            {
                Log.Write(LogLevel.FATAL, "Exception in CancelSale web method", ex);
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.FATAL, "Exception in CancelSale web method", ex);
            }

            return result;
        }
		
        /// <summary>
        /// false covers an unlicensed call, any exception and a data-layer false alike. A caller
        /// cannot learn from the return value alone whether any card was reversed.
        /// </summary>
        [WebMethod()]
        [SoapHeader("Authentication", Direction = SoapHeaderDirection.In)]
        public bool ReverseCreditCardsForSale(int saleID)
        {
            bool result = false;

            try
            {
                //Check to Authenticate the SOAP Header
                CheckSoapAuthentication(Authentication, Context);

                if (WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
                {
                    result = _saveSaleDataAccess.ReverseCreditCardsForSale(saleID);
                }
            }
            catch (MercuryException ex)
            {
                // Logged under the CancelSale message text, so failures of this method appear
                // there.
                Log.Write(LogLevel.FATAL, "Exception in CancelSale web method", ex);
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.FATAL, "Exception in CancelSale web method", ex);
            }

            return result;
        }

		/// <summary>
		/// This procedure is used to get ticket info
		/// </summary>
		/// <param name="StoreID">int</param>
		/// <param name="Date">DateTime</param>
		/// <param name="SaleDateInd">int</param>
		/// <param name="DelivDateInd">int</param>
		/// <param name="CustName">string</param>
		/// <param name="RecipientName">string</param>
		/// <param name="ProductCode">string</param>
		/// <param name="DelivZone">string</param>
		/// <param name="SaleID">string</param>
		/// <param name="OrderType">int</param>
		/// <param name="IncInd">int</param>
		/// <param name="NotPrintInd">int</param>
		/// <param name="FileInd">int</param>
		/// <param name="CompInd">int</param>
		/// <param name="PendInd">int</param>
		/// <param name="CancelInd">int</param>
		/// <param name="EmpName">string</param>
		/// <param name="JobType">int</param>
		/// <param name="AssignInd">int</param>
		/// <param name="DesignInd">int</param>
		/// <param name="DelivInd">int</param>
		/// <param name="NotAssignInd">int</param>
		/// <param name="NotDesignInd">int</param>
		/// <param name="NotDeliverInd">int</param>
		/// <param name="PictureSentInd">int</param>
		/// <param name="OEInd">int</param>
		/// <param name="MaxResultsInd">int</param>
		/// <returns>TicketSearchDataset</returns>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public TicketSearchDataset TicketSearch( int? StoreID, DateTime? Date, int? SaleDateInd,
			int? DelivDateInd, string CustName, string RecipientName, string ProductCode,
			string DelivZone, string SaleID, int? OrderType,
			int? IncInd, int? NotPrintInd, int? FileInd, int? CompInd, int? PendInd, int? CancelInd,
			string EmpName,	int? JobType, int? AssignInd, int? DesignInd, int? DelivInd, int? NotAssignInd,
			int? NotDesignInd, int? NotDeliverInd, int? PictureSentInd, int? OEInd, int? MaxResultsInd )
		{
			// All 27 filters are nullable or strings, so a client can leave any of them out.
			// SaleID is a string here, not an int.
			TicketSearchDataset result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// Built per call; it is not one of the data-access objects the constructor
					// creates.
					TicketSearchDataAccess da = new TicketSearchDataAccess();
					// The arguments go through positionally in declaration order. Many
					// neighbouring parameters share the type int?, so a swap against
					// TicketSearchDataAccess.TicketSearch would still compile and would apply the
					// wrong filters.
					result = da.TicketSearch( StoreID, Date, SaleDateInd, DelivDateInd, CustName, RecipientName, ProductCode,
												DelivZone, SaleID, OrderType, IncInd, NotPrintInd, FileInd, CompInd, PendInd, CancelInd,
												EmpName, JobType, AssignInd, DesignInd, DelivInd, NotAssignInd,
												NotDesignInd, NotDeliverInd, PictureSentInd, OEInd, MaxResultsInd  );
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in TicketSearch web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in TicketSearch web method", ex);
			}


			return result;
		}

		/// <summary>
		/// This procedure is used to Search Tickets by designer
		/// </summary>
		/// <param name="deliveryDate">Nullable:DateTime</param>
		/// <param name="designerID">Nullable:int</param>
		/// <param name="storeID">Nullable:int</param>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public TicketSearchByDesignerDataset TicketSearchByDesigner(DateTime? deliveryDate, int? designerID, int? storeID, string ticketID,
																	int? assignedInd, int? unassignedInd, int? designedInd, int? notdesignedInd )
		{
			TicketSearchByDesignerDataset result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				// Unlike the methods above, an unlicensed call throws a MercurySoapException here.
				// The catch blocks below catch it and log it, and the method still returns null,
				// so the client sees no fault.
				if(!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					throw new MercurySoapException(Resources.GetString("IDLS_ErrorModuleNotLicensed"), Context);
				}

				// Timing starts only once authentication and the license check have passed. The
				// finally block calls TimingStop on every exit.
				TimingStart();

				TicketSearchByDesignerDataAccess da = new TicketSearchByDesignerDataAccess();
				// Eight filters are passed in order. ticketID is a string, while the other seven
				// are nullable.
				result = da.TicketSearchByDesigner(deliveryDate, designerID, storeID,
                                                    ticketID, assignedInd, unassignedInd,
                                                    designedInd, notdesignedInd);
				
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in TicketSearchByDesigner web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in TicketSearchByDesigner web method", ex);
			}
			finally
			{
				// Runs on success and on every caught exception, recording the time under the
				// TicketSearchByDesigner label.
				TimingStop("TicketSearchByDesigner");
			}



			return result;
		}
		
		/// <summary>
		/// Simple method to inspire the loading of the WSDL for this Web Service.
		/// </summary>
		[WebMethod()]
		public int Initialize()
		{
            // Needs no Authentication header, runs no license check and touches no data; any call
            // returns 1.
            return 1;
		}


		/// <summary>
		/// This procedure is used to update to DeleteTickets 
		/// </summary>
		/// <param name="ticketIDs">array</param>
		/// <returns>bool</returns>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public bool DeleteTickets(int[] ticketIDs)
		{
			bool result = false;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// The whole array is passed in one call; an empty or null array reaches the
					// data layer unchanged.
					result = _saveSaleDataAccess.DeleteTickets(ticketIDs);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in DeleteTickets web method.", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in DeleteTickets web method.", ex);
			}

			return result;
		}

		
		/// <summary>
		/// This procedure is used to RefundSale 
		/// </summary>
		/// <param name="originalSaleID">int</param>
		/// <param name="refundSaleID">int</param>
		/// <param name="ticketIDs">array</param>
		/// <param name="ticketPositions">array</param>
		/// <returns>bool</returns>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public bool RefundSale(int originalSaleID, int refundSaleID, int[] ticketIDs, int[] ticketPositions)
		{
			// Starts as false, so an unlicensed shop or a caught exception reports no refund to the
			// caller.
			bool result = false;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// ticketIDs and ticketPositions travel as two separate arrays, and nothing
					// here checks that their lengths match.
					result = _saveSaleDataAccess.RefundSale(originalSaleID, refundSaleID, ticketIDs, ticketPositions);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in RefundSale web method.", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in RefundSale web method.", ex);
			}

			return result;
		}

		/// <summary>
		/// This procedure is used to UpdateMsgTableTicketID
		/// </summary>
		/// <param name="ticketID">int</param>
		/// <param name="fillingFlorist">string</param>
		/// <returns>bool</returns>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public bool UpdateMsgTableTicketID(int ticketID, string fillingFlorist)
		{
			bool result = false;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// fillingFlorist is passed as given. Failures are logged under the
					// GetStoreOrderRoutingID message text.
					result = _saveSaleDataAccess.UpdateMsgTableTicketID(ticketID, fillingFlorist);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetStoreOrderRoutingID web method.", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetStoreOrderRoutingID web method.", ex);
			}

			return result;
		}

		/// <summary>
		/// This procedure is used to SavePOSTerminal 
		/// </summary>
		/// <returns>POSTerminalDataSet</returns>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public POSTerminalDataSet SavePOSTerminal(int? posTerminalID, string hostName, string nicAddress )
		{
			POSTerminalDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// posTerminalID is nullable, and it, hostName and nicAddress pass through
					// unchanged. The saved terminal comes back as a POSTerminalDataSet, the same
					// type GetPOSTerminal returns.
					result = _saveSaleDataAccess.SavePOSTerminal(posTerminalID, hostName, nicAddress);
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in SavePOSTerminal web method.", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in SavePOSTerminal web method.", ex);
			}

			return result;
		}


		/// <summary>
		/// This procedure is used to SavePOSTransaction
		/// </summary>
		/// <param name="terminalID">int</param>
		/// <param name="posSessionID">int</param>
		/// <param name="cashAmt">decimal</param>
		/// <param name="checkAmt">decimal</param>
		/// <param name="creditPendingAmt">decimal</param>
		/// <param name="creditUnapprovedAmt">decimal</param>
		/// <param name="creditApprovedAmt">decimal</param>
		/// <param name="debitAmt">decimal</param>
		/// <param name="houseAmt">decimal</param>
		/// <param name="giftCertificateAmt">decimal</param>
		/// <param name="posTransactionTypID">int</param>
		/// <param name="posPaidOutTypID">int</param>
		/// <param name="empID">int</param>
		/// <param name="saleID">int</param>
		/// <param name="storeID">int</param>
		/// <param name="empLogName">string</param>
		/// <param name="empPassword">Byte[]</param>
		/// <returns>POSTransactionDataSet</returns>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public POSTransactionDataSet SavePOSTransaction( int terminalID, int? posSessionID, decimal cashAmt, decimal checkAmt,
			decimal creditPendingAmt, decimal creditUnapprovedAmt, decimal creditApprovedAmt, decimal debitAmt,
			decimal houseAmt, decimal giftCertificateAmt, decimal giftCardAmt, int posTransactionTypID,
			int? posPaidOutTypID, int empID, int? saleID, int storeID, string empLogName, Byte[] empPassword, 
			decimal? tax_1_amt, decimal? tax_2_amt, DateTime? zOutDate)
		{
			POSTransactionDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// 21 arguments are passed positionally, nine of them adjacent decimals from
					// cashAmt to giftCardAmt. The order must match
					// SaveSaleDataAccess.SavePOSTransaction exactly, since a swap of two amounts
					// would still compile and store each amount in the wrong field.
					result = _saveSaleDataAccess.SavePOSTransaction(terminalID, posSessionID, cashAmt, checkAmt,
						creditPendingAmt, creditUnapprovedAmt, creditApprovedAmt, debitAmt, houseAmt, giftCertificateAmt, giftCardAmt,
						posTransactionTypID, posPaidOutTypID, empID, saleID, storeID, empLogName, empPassword,
                        tax_1_amt, tax_2_amt, zOutDate);
				}
			}
			catch(MercuryException ex)
			{
				// Logged under the SavePOSTerminal message text, so failures of this method appear
				// under that name.
				Log.Write(LogLevel.FATAL, "Exception in SavePOSTerminal web method.", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in SavePOSTerminal web method.", ex);
			}

			return result;
		}
		
		/// <summary>
		/// This procedure is used to SavePOSSessionDrawer
		/// </summary>
		/// <param name="posSessionID">int</param>
		/// <param name="drawerCashAmt">decimal</param>
		/// <param name="drawerCheckAmt">decimal</param>
		/// <returns>bool</returns>
		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public bool SavePOSSessionDrawer( int posSessionID, decimal drawerCashAmt, decimal drawerCheckAmt ) 
		{
			bool result = false;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// Drawer cash and check amounts are saved for one session. A failure is logged
					// under the GetPOSSessionDrawer text.
					result = _saveSaleDataAccess.SavePOSSessionDrawer(posSessionID, drawerCashAmt, drawerCheckAmt );
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetPOSSessionDrawer web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetPOSSessionDrawer web method", ex);
			}

			return result;
		}

		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public bool SaveStandingOrderTemplate( StandingOrderDataSet standingOrder )
		{
			bool result = false;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// Writes back the StandingOrderDataSet type that GetStandingOrderTemplate
					// returns; false when unlicensed or on error.
					result = _saveSaleDataAccess.SaveStandingOrderTemplate( standingOrder );
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in SaveStandingOrderTemplate web method.", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in SaveStandingOrderTemplate web method.", ex);
			}

			return result;
		}

		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public int SaveStandingOrderSchedule( StandingOrderScheduleDataSet standingOrderSchedule )
		{
			// -1 is returned when unlicensed or on error; any other value is whatever the data
			// layer returns.
			int result = -1;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					result = _saveSaleDataAccess.SaveStandingOrderSchedule( standingOrderSchedule );
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in SaveStandingOrderSchedule web method.", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in SaveStandingOrderSchedule web method.", ex);
			}

			return result;
		}


		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public bool AllocatePayment( AllocatedPayments[] payments, int custID, int storeID, int saleID, decimal amount )
		{
			bool result = false;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				if(WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					// The payments array, customer, store, sale and amount all pass through
					// unchanged. Nothing here checks that the allocations add up to amount.
					result = _saveSaleDataAccess.AllocatePayment( payments, custID, storeID, saleID, amount );
				}
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in AllocatePayment web method.", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in AllocatePayment web method.", ex);
			}

			return result;
		}


		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public AbbreviationDataSet GetAbbrevDetail(string input )
		{
			AbbreviationDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				// No license check runs before timing starts; only authentication guards this
				// method.
				TimingStart();

				// The only use of _commonCallsDA; input is passed as given.
				result = _commonCallsDA.GetAbbrevDetail(input);

			}
			catch(MercurySoapException ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetAbbrevDetail web method", ex);
				// Only a MercurySoapException is rethrown, so ASP.NET turns it into a SOAP fault
				// for the client, while every other exception is logged and yields null. If
				// MercurySoapException derives from MercuryException, this catch has to stay ahead
				// of the next one for the code to compile.
				throw ex;
			}
			catch(MercuryException ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetAbbrevDetail web method", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in GetAbbrevDetail web method", ex);
			}
			finally {TimingStop("CustomerSearch");}

			return result;
		}

		[WebMethod()]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public DesignerAnalysisDataSet GetDesignAnalysis(DateTime? deliveryDate, int? storeID)
		{
			DesignerAnalysisDataSet result = null;

			try
			{
				//Check to Authenticate the SOAP Header
				CheckSoapAuthentication(Authentication, Context);

				// As in TicketSearchByDesigner, an unlicensed call throws here, is caught and
				// logged below, and returns null to the client with no fault.
				if(!WebServiceUtil.IsModuleLicensed(Context, LicenseModule.OrderEntry))
				{
					throw new MercurySoapException(Resources.GetString("IDLS_ErrorModuleNotLicensed"), Context);
				}

				TimingStart();
				
				TicketSearchByDesignerDataAccess da = new TicketSearchByDesignerDataAccess();
				// A new TicketSearchByDesignerDataAccess per call; both filters are nullable and
				// are passed unchanged.
				result = da.GetDesignAnalysis(deliveryDate, storeID);
			}
			catch(MercuryException ex)
			{
				// Logged under the SavePOSTerminal message text, so failures of this method appear
				// under that name.
				Log.Write(LogLevel.FATAL, "Exception in SavePOSTerminal web method.", ex);
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.FATAL, "Exception in SavePOSTerminal web method.", ex);
			}
			finally
			{
				// Runs on every exit and records the time under the GetDesignAnalysis label.
				TimingStop("GetDesignAnalysis");
			}


			return result;
		}
	}
}
