/*
 * Provides two wire lookups through the order entry web service: wire-out information for a ticket
 * and attached wire-in information. Both check their input and call the service only when
 * GetOrderEntryService returns non-null. Both log failures and then rewrap them as
 * MercuryException.
 */
using System;

using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.DAO;

namespace CALBETEC.Mercury.Components.OrderEntryClient {
	public partial class OrderEntryClient : MercuryComponentBase
	{
		/// <summary>
		/// Negative ticket IDs are refused; 0 is accepted and passed on.
		/// </summary>
		private OrderEntryWebSvc.WireTicketDataSet GetWireOutInfo(int ticketID)
		{
			OrderEntryWebSvc.WireTicketDataSet wireTicketDataSet = null;
		
			try
			{
				// Validate Inputs
				if (ticketID < 0)
				{
					throw new Exception("Invalid Ticket ID, less than zero.");
				}

				OrderEntryWebSvc.OrderEntryService orderEntryService = this.GetOrderEntryService();
				
				if (orderEntryService != null)
				{
					wireTicketDataSet = orderEntryService.GetWireOutInfo(ticketID);
				}
			}
			catch (MercuryException me)
			{
				// Log Mercury Exception
				Log.Write(LogLevel.ERROR, 
					String.Format("Error getting Wire Out Order for Ticket: {0}", ticketID), me);
			
				// Throw wrapped exception
				throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
			}
			catch (Exception ex)
			{
				// Log Exception as Error
				Log.Write(LogLevel.ERROR, 
					String.Format("Error getting Wire Out Order for Ticket: {0}", ticketID), ex);
			
				// Throw mercury wrapped exception
				throw new MercuryException(MercuryErrorCode.SYSTEM_UNHANDLED_EXCEPTION, ex);
			}
			return wireTicketDataSet;
		}
		/// <summary>
		/// Only ticketID is validated, and it is used solely for that check and the log text. The
		/// service is queried by msgID alone, which is not checked, so msgID -1 with ticketID 3
		/// reaches the service.
		/// </summary>
		private OrderEntryWebSvc.GetAttachedWireInInfoDataSet GetAttachedWireInfo(int ticketID, int msgID)
		{
			OrderEntryWebSvc.GetAttachedWireInInfoDataSet attachedWireInInfoDataSet = null;

			try
			{
				// Validate Inputs
				if (ticketID < 0)
				{
					throw new Exception("Invalid Ticket ID, less than zero.");
				}

				OrderEntryWebSvc.OrderEntryService orderEntryService = this.GetOrderEntryService();
				
				if (orderEntryService != null)
				{
					// The log messages below name the ticket, not the message ID sent here.
					attachedWireInInfoDataSet = orderEntryService.GetAttachedWireInfo(msgID);
				}
			}
			catch (MercuryException me)
			{
				// Log Mercury Exception
				Log.Write(LogLevel.ERROR, 
					String.Format("Error getting Attached Wire In for Ticket: {0}", ticketID), me);
			
				// Throw wrapped exception
				throw new MercuryException((MercuryErrorCode)me.ErrorID, me);
			}
			catch (Exception ex)
			{
				// Log Exception as Error
				Log.Write(LogLevel.ERROR, 
					String.Format("Error getting Attached Wire In for Ticket: {0}", ticketID), ex);
			
				// Throw mercury wrapped exception
				throw new MercuryException(MercuryErrorCode.SYSTEM_UNHANDLED_EXCEPTION, ex);
			}
			// Null when no service instance was available.
			return attachedWireInInfoDataSet;
		}
	}
}
