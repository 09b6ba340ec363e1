/*
 * Fetches the POS transaction data for a sale through the order entry web service. Bad input, a
 * service error or an unexpected exception all reach the caller as a logged MercuryException.
 */
using System;

using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.DAO;

namespace CALBETEC.Mercury.Components.OrderEntryClient {
	/// <summary>
	/// User Interface Order Entry Service
	/// </summary>
	public partial class OrderEntryClient : MercuryComponentBase {

		private OrderEntryWebSvc.POSTransactionDataSet GetPOSTransactionForSale(int saleID)
		{
			OrderEntryWebSvc.POSTransactionDataSet posTransactionResult = null;
			try
			{
				// Validate Inputs
				if (saleID < 0)
				{
					// A sale ID of 0 passes this check and is sent to the service.
					throw new Exception("Invalid Sale ID, less than zero.");
				}

				OrderEntryWebSvc.OrderEntryService orderEntryService = this.GetOrderEntryService();
				
				if (orderEntryService != null)
				{
					posTransactionResult = orderEntryService.GetPOSTransactionForSale(saleID);
				}
			}
			catch (MercuryException me)
			{
				// Log Mercury Exception
				Log.Write(LogLevel.ERROR, 
					String.Format("Error getting the last POS transaction for Sale ID: {0}", saleID), me);
			
				// Throw wrapped exception
				throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
			}
			catch (Exception ex)
			{
				// Log Exception as Error
				Log.Write(LogLevel.ERROR, 
					String.Format("Error getting the last POS transaction for Sale ID: {0}", saleID), ex);
			
				// Throw mercury wrapped exception
				throw new MercuryException(MercuryErrorCode.SYSTEM_UNHANDLED_EXCEPTION, ex);
			}
			// Returns null without logging when GetOrderEntryService gives null, so callers must
			// check for null as well as catch exceptions.
			return posTransactionResult;
		}
	}
}
