/*
 * Retrieves end-of-day count, employee and hourly figures, plus a product code for a wire type,
 * each through its own order entry web service call. Every method follows the same path. It checks
 * its arguments, gets the service from GetOrderEntryService, calls it only if that returned
 * non-null, and returns the result or null. Failures are logged with the arguments and rethrown as
 * MercuryException, keeping the error code of a MercuryException and using
 * SYSTEM_UNHANDLED_EXCEPTION for anything else.
 */
using System;

using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.DAO;


namespace CALBETEC.Mercury.Components.OrderEntryClient {
	public partial class OrderEntryClient : MercuryComponentBase
	{
		/// <summary>
		/// Either identifier may be used alone, because the check fails only when both are zero or
		/// below. For example, transactionID 0 with sessionID 12 passes, and both values are sent
		/// to the service as given.
		/// </summary>
		private OrderEntryWebSvc.EndOfDayCountInfoDataSet GetEndOfDayCountInfo(int transactionID, int sessionID)
		{
			OrderEntryWebSvc.EndOfDayCountInfoDataSet endOfDayCountInfoDataSet = null;
			// The argument check runs inside the try, so the general catch logs and rewraps its
			// exception like any other failure.
			try
			{
				// Validate Inputs
				if (transactionID <= 0 && sessionID <= 0)
				{
					throw new Exception("Invalid Transaction ID or Session ID. (Both are less than or equal to 0)");
				}

				OrderEntryWebSvc.OrderEntryService orderEntryService = this.GetOrderEntryService();
				
				if (orderEntryService != null)
				{
					endOfDayCountInfoDataSet = orderEntryService.GetEndOfDayCountInfoData(transactionID, sessionID);
				}
			}
			catch (MercuryException me)
			{
				// Log Mercury Exception
				Log.Write(LogLevel.ERROR, 
					String.Format("Error getting the End of Day count info for Transaction ID: {0} or Session ID: {1}", transactionID, sessionID), me);
			
				// Throw wrapped exception
				throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
			}
			catch (Exception ex)
			{
				// Log Exception as Error
				Log.Write(LogLevel.ERROR, 
					String.Format("Error getting the End of Day count info for Transaction ID: {0} or Session ID: {1}", transactionID, sessionID), ex);
			
				// Throw mercury wrapped exception
				throw new MercuryException(MercuryErrorCode.SYSTEM_UNHANDLED_EXCEPTION, ex);
			}
			// Null here means GetOrderEntryService returned null and no call was made.
			return endOfDayCountInfoDataSet;
		}

		/// <summary>
		/// Uses the same either-or rule as GetEndOfDayCountInfo. transactionID -1 with sessionID 0
		/// is rejected, while transactionID 5 with sessionID -1 is accepted.
		/// </summary>
		private OrderEntryWebSvc.EndOfDayEmployeeInfoDataSet GetEndOfDayEmployeeInfo(int transactionID, int sessionID)
		{
			OrderEntryWebSvc.EndOfDayEmployeeInfoDataSet endOfDayEmployeeInfoDataSet = null;
			try
			{
				// Validate Inputs
				if (transactionID <= 0 && sessionID <= 0)
				{
					throw new Exception("Invalid Transaction ID or Session ID. (Both are less than or equal to 0)");
				}

				OrderEntryWebSvc.OrderEntryService orderEntryService = this.GetOrderEntryService();
				
				if (orderEntryService != null)
				{
					endOfDayEmployeeInfoDataSet = orderEntryService.GetEndOfDayEmployeeInfo(transactionID, sessionID);
				}
			}
			catch (MercuryException me)
			{
				// Log Mercury Exception
				Log.Write(LogLevel.ERROR, 
					String.Format("Error getting the End of Day Employee info for Transaction ID: {0} or Session ID: {1}", transactionID, sessionID), me);
			
				// Throw wrapped exception
				throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
			}
			catch (Exception ex)
			{
				// Log Exception as Error
				Log.Write(LogLevel.ERROR, 
					String.Format("Error getting the End of Day Employee info for Transaction ID: {0} or Session ID: {1}", transactionID, sessionID), ex);
			
				// Throw mercury wrapped exception
				throw new MercuryException(MercuryErrorCode.SYSTEM_UNHANDLED_EXCEPTION, ex);
			}
			// Null when no service was available; otherwise the service result is returned as
			// received.
			return endOfDayEmployeeInfoDataSet;

		}

		/// <summary>
		/// Same validation and error path as the other end-of-day lookups; only the service method
		/// and the log text differ.
		/// </summary>
		private OrderEntryWebSvc.EndOfDayHourlyInfoDataSet GetEndOfDayHourlyInfo(int transactionID, int sessionID)
		{
			OrderEntryWebSvc.EndOfDayHourlyInfoDataSet endOfDayHourlyInfoDataSet = null;
			try
			{
				// Validate Inputs
				if (transactionID <= 0 && sessionID <= 0)
				{
					throw new Exception("Invalid Transaction ID or Session ID. (Both are less than or equal to 0)");
				}

				OrderEntryWebSvc.OrderEntryService orderEntryService = this.GetOrderEntryService();
				
				if (orderEntryService != null)
				{
					endOfDayHourlyInfoDataSet = orderEntryService.GetEndOfDayHourlyInfo(transactionID, sessionID);
				}
			}
			catch (MercuryException me)
			{
				// Log Mercury Exception
				Log.Write(LogLevel.ERROR, 
					String.Format("Error getting the End of Day Hourly info for Transaction ID: {0} or Session ID: {1}", transactionID, sessionID), me);
			
				// Throw wrapped exception
				throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
			}
			catch (Exception ex)
			{
				// Log Exception as Error
				Log.Write(LogLevel.ERROR, 
					String.Format("Error getting the End of Day Hourly info for Transaction ID: {0} or Session ID: {1}", transactionID, sessionID), ex);
			
				// Throw mercury wrapped exception
				throw new MercuryException(MercuryErrorCode.SYSTEM_UNHANDLED_EXCEPTION, ex);
			}
			return endOfDayHourlyInfoDataSet;
		}

		/// <summary>
		/// Checks the wire abbreviation before the product ID, so when both are invalid the message
		/// concerns the abbreviation. Only an empty string counts as missing: a null wireAbbr
		/// passes, and a product ID of zero is allowed.
		/// </summary>
		private OrderEntryWebSvc.ProdCodeByIDAndWireTypeDataSet GetProdCodeByIDAndWireType(int prodID, string wireAbbr)
		{
			OrderEntryWebSvc.ProdCodeByIDAndWireTypeDataSet prodCodeByIDAndWireTypeDataSet = null;
			try
			{
				// Validate Inputs

				if (wireAbbr == String.Empty)
				{
					throw new Exception("Invalid Wire Abbreviation. (Wire Abbreviation is missing)");
				}
				if (prodID < 0)
				{
					throw new Exception("Invalid Product ID. (Product ID is less than zero)");
				}

				OrderEntryWebSvc.OrderEntryService orderEntryService = this.GetOrderEntryService();
				
				if (orderEntryService != null)
				{
					prodCodeByIDAndWireTypeDataSet = orderEntryService.GetProdCodeByIDAndWireType(prodID, wireAbbr);
				}
			}
			catch (MercuryException me)
			{
				// Log Mercury Exception
				Log.Write(LogLevel.ERROR, 
					String.Format("Error getting the Product Code based on Product ID: {0} and Wire Abbrev: {1}", prodID.ToString(), wireAbbr), me);
			
				// Throw wrapped exception
				throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
			}
			catch (Exception ex)
			{
				// Log Exception as Error
				Log.Write(LogLevel.ERROR, 
					String.Format("Error getting the Product Code based on Product ID: {0} and Wire Abbrev: {1}", prodID.ToString(), wireAbbr ), ex);
			
				// Throw mercury wrapped exception
				throw new MercuryException(MercuryErrorCode.SYSTEM_UNHANDLED_EXCEPTION, ex);
			}
			// Null when GetOrderEntryService returned null.
			return prodCodeByIDAndWireTypeDataSet;
		}
	}
}
