/*
 * Gives the address verification web service a base class bound to the Frp database, plus a way to
 * turn its error codes into text. GetErrorDescription looks up a resource string named IDLS_ plus
 * the enum member name. Undefined codes and lookup failures return fixed fallback messages instead
 * of throwing.
 */
using System;
using System.Reflection;
using System.Text;
using System.Resources;

using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.WebServices
{
    public class DPAddressVerificationWebserviceBase : MercuryDataComponentBase
    {
        public DPAddressVerificationWebserviceBase() : base(Database.Frp) { }

        internal string GetErrorDescription(DPAddressVerificationWebserviceError errorCode)
        {
            string messageLabel = "";
            string returnMessage = "";

            // The resource base name uses the runtime type's namespace, so a subclass in another
            // namespace looks for its own CommonStrings.
            ResourceManager rm = new ResourceManager(this.GetType().Namespace + ".CommonStrings", Assembly.GetExecutingAssembly());

            try
            {
                Log.Write(LogLevel.Debug, "DPAddressVerificationWebserviceBase: Retrieving message from the resource file...");
                if (Enum.IsDefined(typeof(DPAddressVerificationWebserviceError), errorCode) == true)
                {
                    // A member named X looks up key IDLS_X, and a key absent from the resources
                    // yields null.
                    messageLabel = "IDLS_" + Enum.GetName(typeof(DPAddressVerificationWebserviceError), errorCode);
                    returnMessage = rm.GetString(messageLabel);
                }
                else
                {
                    returnMessage = "Resource not found.";
                    Log.Write(LogLevel.Error, returnMessage);
                }
            }
            catch (Exception ex)
            {
                returnMessage = MercuryException.GetErrorDescription(MercuryErrorCode.DataConversionError);
                Log.Write(LogLevel.Error, returnMessage, ex);
      }

            return returnMessage;

    } //  GetErrorDescription
  
    } // DPAddressVerificationWebserviceBase
}
