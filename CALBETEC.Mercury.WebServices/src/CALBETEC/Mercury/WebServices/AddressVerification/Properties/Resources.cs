namespace CALBETEC.Mercury.WebServices.AddressVerification.Properties
{
    /// <summary>
    /// The resources of the former address-verification project. AddressVerificationService
    /// aliases it, but its Resources calls bind to the inherited WebServiceBase.Resources.
    /// </summary>
    internal class Resources
    {
    }
}
