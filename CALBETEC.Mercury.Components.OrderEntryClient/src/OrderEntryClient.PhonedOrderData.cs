/*
 * Retrieves the phoned-in order information for a ticket through the order entry web service, with
 * the same validation, logging and MercuryException wrapping as the other lookups.
 */
using System;

using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.DAO;

namespace CALBETEC.Mercury.Components.OrderEntryClient {
	/// <summary>
	/// User Interface Order Entry Service
	/// </summary>
	public partial class OrderEntryClient : MercuryComponentBase {
		
		private OrderEntryWebSvc.GetOEPhonedOrderInfoDataSet GetPhonedOrderInfo(int ticketID)
		{
			OrderEntryWebSvc.GetOEPhonedOrderInfoDataSet phonedOrderInfoDataSet = null;
			try
			{
				// Validate Inputs
				if (ticketID < 0)
				{
					// Zero is a permitted ticket ID. This exception is caught below and rethrown
					// as SYSTEM_UNHANDLED_EXCEPTION.
					throw new Exception("Invalid Ticket ID, less than zero.");
				}

				OrderEntryWebSvc.OrderEntryService orderEntryService = this.GetOrderEntryService();
				
				if (orderEntryService != null)
				{
					phonedOrderInfoDataSet = orderEntryService.GetPhonedOrderInfo(ticketID);
				}
			}
			catch (MercuryException me)
			{
				// Log Mercury Exception
				Log.Write(LogLevel.ERROR, 
					String.Format("Error getting Phoned In Order for Ticket: {0}", ticketID), me);
			
				// Throw wrapped exception
				throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
			}
			catch (Exception ex)
			{
				// Log Exception as Error
				Log.Write(LogLevel.ERROR, 
					String.Format("Error getting Phoned In Order for Ticket: {0}", ticketID), ex);
			
				// Throw mercury wrapped exception
				throw new MercuryException(MercuryErrorCode.SYSTEM_UNHANDLED_EXCEPTION, ex);
			}
			// Null either when no service instance was obtained or when the service itself
			// returned null; the two cases are not told apart.
			return phonedOrderInfoDataSet;
		}
	}
}
