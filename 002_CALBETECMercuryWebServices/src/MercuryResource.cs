using System;

namespace CALBETEC.Mercury.WebServices
{
    /// <summary>
    /// WINDOW_ID of the Mercury resources an employee may be permitted. Window ids from the
    /// smallest member up are Mercury resources.
    /// </summary>
    public enum MercuryResource
    {
        WebServices = 1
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
