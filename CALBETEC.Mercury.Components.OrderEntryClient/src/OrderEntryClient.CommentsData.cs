/*
 * Fetches comment data for an individual or organization from the order entry web service after
 * checking the inputs locally. Any failure is logged and reaches the caller as a MercuryException.
 */
using System;

using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.DAO;

namespace CALBETEC.Mercury.Components.OrderEntryClient {
	public partial class OrderEntryClient : MercuryComponentBase {

		private OrderEntryWebSvc.CommentsDataSet GetComments(int indvOrgID, char indvOrgTypCD, string commentTypCD) {
			OrderEntryWebSvc.CommentsDataSet commentsDataSet = null;

			try {
				// Validate Inputs
				if(indvOrgID < 0) {
					throw new Exception("Invalid indvOrgID, less than zero.");
				}
				// char.IsLetter accepts any Unicode letter, so 'A' passes while '7' or ' ' is
				// rejected.
				if(!char.IsLetter(indvOrgTypCD)) {
					throw new Exception("Invalid indvOrgTypCD, must be a single letter character.");
				}
				// Only the empty string is rejected here; a null commentTypCD passes this check
				// and goes on to the service.
				if(commentTypCD == String.Empty) {
					throw new Exception("Invalid commentTypeCD, string empty.");
				}
				OrderEntryWebSvc.OrderEntryService orderEntryService = this.GetOrderEntryService();

				if(orderEntryService != null) {
					commentsDataSet = orderEntryService.GetComments(indvOrgID, indvOrgTypCD, commentTypCD);
				}
			} catch(MercuryException me) {
				// Log Mercury Exception
				Log.Write(LogLevel.ERROR, 
					String.Format("Error getting Comments for indvOrgID: {0}, indvOrgTypCD: {1}, commentTypCD: {2}", indvOrgID, indvOrgTypCD, commentTypCD), me);
			
				// Throw wrapped exception
				throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
			} catch(Exception ex) {
				// Log Exception as Error
				Log.Write(LogLevel.ERROR, 
					String.Format("Error getting Comments for indvOrgID: {0}, indvOrgTypCD: {1}, commentTypCD: {2}", indvOrgID, indvOrgTypCD, commentTypCD), ex);
			
				// Throw mercury wrapped exception
				throw new MercuryException(MercuryErrorCode.SYSTEM_UNHANDLED_EXCEPTION, ex);
			}
			// Stays null when GetOrderEntryService returns null, because the service call is then
			// skipped without any error.
			return commentsDataSet;
		}
	}
}
