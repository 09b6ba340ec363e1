/*
 * Looks up delivery driver data for a ticket through the order entry web service. Negative ticket
 * IDs are rejected, and every failure becomes a logged MercuryException.
 */
using System;

using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.DAO;

namespace CALBETEC.Mercury.Components.OrderEntryClient {
	/// <summary>
	/// User Interface Order Entry Service
	/// </summary>
	public partial class OrderEntryClient : MercuryComponentBase {

		private OrderEntryWebSvc.DeliveryDriverDataSet GetDeliveryDriver(int ticketID)
		{
			OrderEntryWebSvc.DeliveryDriverDataSet deliveryDriverResult = null;
			// The validation throw sits inside the try, so the general handler catches a bad
			// ticket ID and it surfaces as SYSTEM_UNHANDLED_EXCEPTION. A MercuryException from the
			// service keeps its own error code.
			try
			{
				// Validate Inputs
				if (ticketID < 0)
				{
					// Zero is accepted; only negative values are refused.
					throw new Exception("Invalid Ticket ID, less than zero.");
				}

				OrderEntryWebSvc.OrderEntryService orderEntryService = this.GetOrderEntryService();
				
				if (orderEntryService != null)
				{
					deliveryDriverResult = orderEntryService.GetDeliveryDriver(ticketID);
				}
			}
			catch (MercuryException me)
			{
				// Log Mercury Exception
				Log.Write(LogLevel.ERROR, 
					String.Format("Error getting Delivery Driver Info for ticketID: {0}", ticketID), me);
			
				// Throw wrapped exception
				throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
			}
			catch (Exception ex)
			{
				// Log Exception as Error
				Log.Write(LogLevel.ERROR, 
					String.Format("Error getting Delivery Driver Info for ticketID: {0}", ticketID), ex);
			
				// Throw mercury wrapped exception
				throw new MercuryException(MercuryErrorCode.SYSTEM_UNHANDLED_EXCEPTION, ex);
			}
			return deliveryDriverResult;
		}
	}
}
