/*
 * Gets open drawer data for a session from the order entry web service, with local argument checks
 * and the shared log-and-wrap error handling.
 */
using System;

using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.DAO;

namespace CALBETEC.Mercury.Components.OrderEntryClient {
	public partial class OrderEntryClient : MercuryComponentBase
	{		
		private OrderEntryWebSvc.OpenDrawerDataDataSet GetOpenDrawerData(int sessionID)
		{
			OrderEntryWebSvc.OpenDrawerDataDataSet openDrawerDataDataSet = null;
			try
			{
				// Validate Inputs
				if (sessionID <= 0)
				{
					// Unlike the ticket and sale lookups, this check rejects zero as well as
					// negative session IDs.
					throw new Exception("Invalid Session ID. (Less than or equal to 0)");
				}

				OrderEntryWebSvc.OrderEntryService orderEntryService = this.GetOrderEntryService();
				
				if (orderEntryService != null)
				{
					openDrawerDataDataSet = orderEntryService.GetOpenDrawerData(sessionID);
				}
			}
			catch (MercuryException me)
			{
				// Log Mercury Exception
				Log.Write(LogLevel.ERROR, 
					String.Format("Error getting the Open Drawer Data for Session ID: {0}", sessionID), me);
			
				// Throw wrapped exception
				throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
			}
			catch (Exception ex)
			{
				// Log Exception as Error
				Log.Write(LogLevel.ERROR, 
					String.Format("Error getting the Open Drawer Data for Session ID: {0}", sessionID), ex);
			
				// Throw mercury wrapped exception
				throw new MercuryException(MercuryErrorCode.SYSTEM_UNHANDLED_EXCEPTION, ex);
			}
			// Null when GetOrderEntryService returned null. Validation and service failures never
			// reach this line, since both are rethrown as MercuryException.
			return openDrawerDataDataSet;
		}
	}
}
