using System;

namespace CALBETEC.Mercury.WebServices
{
    /// <summary>
    /// WINDOW_ID of the Mercury resources an employee may be permitted: the POS transaction
    /// types of POS_TRANSACTION_TYP. Window ids from the smallest member up are Mercury resources.
    /// </summary>
    public enum MercuryResource
    {
        POSSale = 501,
        POSChange = 502,
        POSCancel = 503,
        POSVoid = 504,
        POSOpeningBalance = 505,
        POSNoSale = 506,
        POSPaidOut = 507,
        POSXOut = 508,
        POSZOut = 509,
        POSCreditCardAuthorization = 510
    }

    /// <summary>
    /// Access to a Mercury resource: PERMISSION_LEVEL "A" or "X".
    /// </summary>
    public enum PermissionLevel
    {
        NoAccess = 0,
        ReadWrite = 1
    }
}
