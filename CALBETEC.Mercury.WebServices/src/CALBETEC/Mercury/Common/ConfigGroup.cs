using System;

namespace CALBETEC.Mercury.Common
{
    /// <summary>
    /// CONFIG_GROUP ids of the settings in CONFIG_SETTING.
    /// </summary>
    public enum ConfigGroup
    {
        AddressVerification = 3,
        Picture = 4,
        MNAPI = 5
    }

    /// <summary>
    /// CONFIG_GROUP ids a client may load through Framework.LoadConfiguration.
    /// </summary>
    public enum ConfigurationGroup
    {
        Email = 1,
        Fax = 2
    }

    /// <summary>
    /// What changed, in a configuration update notification.
    /// </summary>
    public enum ConfigUpdateType
    {
        Communications,
        PhoneLines,
        Licensing,
        Advantage,
        AdvantagePresent,
        AdvantageNotPresent,
        DeliveryZoneReferralCode,
        DocumentCenterTemplateListFile
    }

    /// <summary>
    /// MODULE_LIST_ID of the licensed modules.
    /// </summary>
    public enum LicenseModule
    {
        OrderEntry = 1,
        StandardDelivery = 2,
        AdvancedDelivery = 3,
        Marketing = 4,
        Direct = 5,
        FaxAndEmail = 6,
        CALBETECDirectory = 7,
        AddressVerification = 8,
        SBE = 9,
        Billing = 10,
        CreditCardDialup = 11,
        GPSDevice = 12,
        CustomerDB = 13,
        UserLicense = 14
    }

    /// <summary>
    /// MODULE_LIST_ID of the licence rows that carry an option rather than a module.
    /// </summary>
    public enum ModuleList
    {
        MaximumNumberOfLicenses = 15
    }
}
