/*
 * Reads the payments recorded for a sale from the order entry web service. It validates the sale
 * ID first and logs and wraps every error in MercuryException.
 */
using System;

using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.DAO;

namespace CALBETEC.Mercury.Components.OrderEntryClient {
	public partial class OrderEntryClient : MercuryComponentBase {
		private OrderEntryWebSvc.PaymentDataSet GetPayments(int saleID)
		{
			OrderEntryWebSvc.PaymentDataSet paymentDataSetResult = null;
			// A MercuryException raised in this block is rewrapped with the same error code cast
			// back to MercuryErrorCode. Callers therefore see the service's code rather than a
			// generic one.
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
					paymentDataSetResult = orderEntryService.GetPayments(saleID);
				}
			}
			catch (MercuryException me)
			{
				// Log Mercury Exception
				Log.Write(LogLevel.ERROR, 
					String.Format("Error getting Payments for Sale: {0}", saleID), me);
			
				// Throw wrapped exception
				throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
			}
			catch (Exception ex)
			{
				// Log Exception as Error
				Log.Write(LogLevel.ERROR, 
					String.Format("Error getting Payments for Sale: {0}", saleID), ex);
			
				// Throw mercury wrapped exception
				throw new MercuryException(MercuryErrorCode.SYSTEM_UNHANDLED_EXCEPTION, ex);
			}
			return paymentDataSetResult;
		}
	}
}
