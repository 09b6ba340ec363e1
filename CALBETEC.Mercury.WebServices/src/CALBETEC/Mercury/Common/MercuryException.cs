using System;
using System.Resources;
using System.Web;
using System.Web.Services.Protocols;

namespace CALBETEC.Mercury.Common
{
    /// <summary>
    /// Error codes carried by MercuryException; a code becomes the HRESULT of the client's
    /// error XML. 9 and 9999 are the client's own codes and have no name here.
    /// </summary>
    public enum MercuryErrorCode
    {
        UNKNOWN_ERROR = 1,
        UNKNOWN = 2,
        Unknown = 3,
        UnknownError = 4,
        UNEXPECTED = 5,
        UNEXPECTED_ERROR = 6,
        UnexpectedError = 7,
        MERCURY_UNEXPECTED_ERROR = 8,
        APPLICATION_ERROR = 10,
        APPLICATION_LOGIN_FAILED = 11,
        CLIENT_CONNECTION_FAILED = 12,
        COMPONENT_UNKNOWN_ERROR = 13,
        CONST_SQL_FAILURE = 14,
        COULD_NOT_RETRIEVE_DOM = 15,
        DATABASE_ERROR = 16,
        DATABASE_SP_ERROR = 17,
        DataAccessError = 18,
        MERCURY_DATA_ACCESS_QUERY_FAILURE = 19,
        DataConversionError = 20,
        GeneralError = 21,
        MERCURY_GENERAL_ERROR_CODE = 22,
        StdError = 23,
        UNCLASSIFIED_ERROR = 24,
        SERVICE_UNSPECIFIED_ERROR = 25,
        OrderEntryClientGeneralErr = 26,
        INVALID_SOAP_CREDENTIALS = 27,
        MERCURY_MSG_AUTH_USER_LOGIN_FAIL = 28,
        XMLError = 29,
        OESERVICE_XML_PARSE_ERROR = 30,
        XML_PARSING_ERROR = 31,
        PARSING = 32,
        XML_MANIPULATION_ERROR_CODE = 33,
        OPERATION_FAILURE = 34,
        RESOURCE_NOT_FOUND = 35,
        RecordNotFound = 36,
        RequestedDataNotLicensed = 37,
        SYSTEM_FAILURE = 38,
        SYSTEM_UNHANDLED_EXCEPTION = 39,
        UNCAUGHT_EXCEPTION = 40
    }

    /// <summary>
    /// The exception of the Mercury components, carrying a MercuryErrorCode as ErrorID.
    /// </summary>
    public class MercuryException : Exception
    {
        private static readonly ResourceManager _errorStrings =
            new ResourceManager("CALBETEC.Mercury.Common.ErrorStrings", typeof(MercuryException).Assembly);
        private int _errorID;

        public MercuryException(MercuryErrorCode code) : this((int)code, null)
        {
        }

        public MercuryException(MercuryErrorCode code, Exception inner) : this((int)code, inner)
        {
        }

        public MercuryException(int errorID, Exception inner)
            : base(GetErrorDescription((MercuryErrorCode)errorID), inner)
        {
            _errorID = errorID;
        }

        public MercuryException(string message) : base(message)
        {
        }

        public MercuryException(string message, Exception inner) : base(message, inner)
        {
        }

        public MercuryException(string message, MercuryErrorCode code) : base(message)
        {
            _errorID = (int)code;
        }

        public int ErrorID
        {
            get { return _errorID; }
        }

        /// <summary>
        /// The message of a code from the resource file; the code's name when it has none.
        /// </summary>
        public static string GetErrorDescription(MercuryErrorCode code)
        {
            string description = null;
            try
            {
                description = _errorStrings.GetString(code.ToString());
            }
            catch (MissingManifestResourceException)
            {
            }
            return description ?? "Mercury error " + code + " (" + (int)code + ").";
        }
    }

    /// <summary>
    /// The SOAP fault the web services throw: a server fault whose actor is the request URL.
    /// </summary>
    public class MercurySoapException : SoapException
    {
        public MercurySoapException(string message, HttpContext context)
            : base(message, SoapException.ServerFaultCode, RequestUrl(context))
        {
        }

        public MercurySoapException(string message, HttpContext context, Exception inner)
            : base(message, SoapException.ServerFaultCode, RequestUrl(context), inner)
        {
        }

        private static string RequestUrl(HttpContext context)
        {
            return context == null ? string.Empty : context.Request.Url.AbsoluteUri;
        }
    }
}
