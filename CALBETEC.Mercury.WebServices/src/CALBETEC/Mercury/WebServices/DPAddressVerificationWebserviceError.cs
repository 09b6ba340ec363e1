namespace CALBETEC.Mercury.WebServices
{
    /// <summary>
    /// Errors of the address-verification web service; each text is the CommonStrings entry
    /// "IDLS_" plus the member name.
    /// </summary>
    public enum DPAddressVerificationWebserviceError
    {
        ErrorVerifyPostalCode = 1,
        ErrorValidateAddressAndAssignZone,
        ErrorValidateAddress,
        ErrorGetCityStateByPostalCode,
        ErrorInvalidPostalCode,
        ErrorInitializingLibraries,
        ErrorUnexpected
    }
}
