/*
 * Loads sale data for a sale ID from the order entry web service, rejecting negative IDs and
 * turning each failure into a logged MercuryException.
 */
using System;

using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.DAO;


namespace CALBETEC.Mercury.Components.OrderEntryClient {
	public partial class OrderEntryClient : MercuryComponentBase {
		private OrderEntryWebSvc.SaleDataSet GetSaleData(int saleID)
		{
			OrderEntryWebSvc.SaleDataSet saleDataSetResult = null;
			try
			{
				// Validate Inputs
				if (saleID < 0)
				{
					throw new Exception("Invalid Sale ID, less than zero.");
				}

				OrderEntryWebSvc.OrderEntryService orderEntryService = this.GetOrderEntryService();
				
				if (orderEntryService != null)
				{
					// The web service method is GetSale, and its result is returned to the caller
					// as received.
					saleDataSetResult = orderEntryService.GetSale(saleID);
				}
			}
			catch (MercuryException me)
			{
				// Log Mercury Exception
				Log.Write(LogLevel.ERROR, 
					String.Format("Error getting Sale Data for Sale: {0}", saleID), me);
			
				// Throw wrapped exception
				throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
			}
			catch (Exception ex)
			{
				// Log Exception as Error
				Log.Write(LogLevel.ERROR, 
					String.Format("Error getting Sale Data for Sale: {0}", saleID), ex);
			
				// Throw mercury wrapped exception
				throw new MercuryException(MercuryErrorCode.SYSTEM_UNHANDLED_EXCEPTION, ex);
			}
			// Stays null if GetOrderEntryService returned null, since the call above is then
			// skipped.
			return saleDataSetResult;
		}
	}
}
