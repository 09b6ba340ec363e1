/*
 * Looks up country and state or province data by member code through the order entry web service,
 * logging any failure and rewrapping it as MercuryException.
 */
using System;
using System.Data.SqlClient;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.DAO;

namespace CALBETEC.Mercury.Components.OrderEntryClient {
	public partial class OrderEntryClient : MercuryComponentBase {

		private OrderEntryWebSvc.OutOfCountryAndStateProvDataSet GetOutOfCountryAndStateProv(string memberCode)
		{
			OrderEntryWebSvc.OutOfCountryAndStateProvDataSet outOfCountryAndStateProv = null;
			// Any exception from the service other than MercuryException reaches callers as
			// SYSTEM_UNHANDLED_EXCEPTION, with the original as the inner exception.
			try
			{
				// Validate Inputs
				if (memberCode == String.Empty)
				{
					// Only String.Empty is treated as missing; null or whitespace-only codes are
					// passed on to the service.
					throw new Exception("Member Code is missing");
				}

				OrderEntryWebSvc.OrderEntryService orderEntryService = this.GetOrderEntryService();
				
				if (orderEntryService != null)
				{
					outOfCountryAndStateProv = orderEntryService.GetOutOfCountryAndStateProv(memberCode);
				}
			}
			catch (MercuryException me)
			{
				// Log Mercury Exception
				Log.Write(LogLevel.ERROR, 
					String.Format("Error getting Country and State/Prov for Member Code: {0}", memberCode), me);
			
				// Throw wrapped exception
				throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
			}
			catch (Exception ex)
			{
				// Log Exception as Error
				Log.Write(LogLevel.ERROR, 
					String.Format("Error getting Country and State/Prov for Member Code: {0}", memberCode), ex);
			
				// Throw mercury wrapped exception
				throw new MercuryException(MercuryErrorCode.SYSTEM_UNHANDLED_EXCEPTION, ex);
			}
			return outOfCountryAndStateProv;
		}
	}
}
