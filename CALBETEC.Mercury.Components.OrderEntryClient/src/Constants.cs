// Type codes the client compares with the rows the order-entry service returns.

namespace CALBETEC.Mercury.Business
{
    /// <summary>
    /// POS_TRANSACTION_TYP_ID of a receipt. Sales, changes, cancels and voids all print a sale
    /// receipt.
    /// </summary>
    public enum TransactionType
    {
        EOD_SUSPENDED_SALE = 1,
        EOD_FINALIZED_SALE = 2,
        EOD_FINALIZED_REFUND = 3,
        EOD_SUSPENDED_REFUND = 4,
        OPENING_BALANCE = 5,
        NO_SALE = 6,
        PAID_OUT = 7,
        CASHIER_EOD = 8,
        MANAGER_EOD = 9,
        PAID_IN = 11
    }

    /// <summary>
    /// SALE_TYP_ID values of the payment sales.
    /// </summary>
    public enum DalConstants
    {
        SALE_TYPE_PAYMENT = 8,
        SALE_TYPE_RECEIVE = 9
    }
}

namespace CALBETEC.Mercury.Components
{
    /// <summary>
    /// PAYMENT_TYP_ID of a payment.
    /// </summary>
    public enum PAYMENT_METHOD
    {
        CASH = 1,
        CREDIT = 2,
        HOUSE = 3,
        CHECK = 4,
        DEBIT = 5,
        GIFT_CERT = 7,
        GIFT_CARD = 8
    }

    /// <summary>
    /// POS_TRANSACTION_TYP_ID of a cancelled or voided sale.
    /// </summary>
    public enum TRANSACTION_TYPE
    {
        CANCELLED = 3,
        VOIDED = 4
    }

    /// <summary>
    /// SALE_TYP_ID of a payment or a refund (credit memo).
    /// </summary>
    public enum SALE_TYPE
    {
        REFUND = 1,
        PAYMENT = 8
    }
}

namespace CALBETEC.Mercury.DAO
{
    // Imported by the client's files; nothing is taken from it.
    internal static class NamespaceMarker { }
}
