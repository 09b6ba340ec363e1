/*
 * Defines the numeric codes for sale types, sale statuses, transaction types and payment types,
 * nested in OrderEntryClient. The first two enums are public and the other two private.
 */
using CALBETEC.Mercury.Common;

namespace CALBETEC.Mercury.Components.OrderEntryClient {

	public partial class OrderEntryClient : MercuryComponentBase {

		public enum SaleTypeEnum
		{
			Credit_Memo = 1,
			Debit_Memo = 2,
			Manual_Ticket = 3,
			Order_Entry = 4,
			POS = 5,
			POS_Manual_Entry = 6,
			Finance_Charge = 7,
			Payment = 8,
			POS_Payment = 9,
			Balance_Forward = 10,
		}

		public enum SaleStatusEnum 
		{
			/// <summary>
			/// SaleStatusEnum starts at 0, while the other three enums start at 1. So 0 is a valid
			/// status but has no member in those types.
			/// </summary>
			Incomplete = 0,
			Pending = 1,
			Complete = 2,
			Filed = 3,
			CancelledVoided = 4,
		}

		private enum TransactionTypeEnum 
		{
			Sale = 1,
			Change = 2,
			Cancel = 3,
			Void = 4,
			Opening_Balance = 5,
			No_Sale = 6,
			Paid_Out = 7,
			X_Out = 8,
			Z_Out = 9,
			Credit_Card_Authorization = 10,
		}

		private enum PaymentTypeEnum 
		{
			Cash = 1,
			Credit = 2,
			House = 3,
			Check = 4,
			Debit = 5,
			Write_off = 6,
			Gift_Certificate = 7,
			Gift_Card = 8,
		}
	}
}
