using System;
using System.Xml;

namespace CALBETEC.Mercury.Common
{
    /// <summary>
    /// Builds the error document the client returns in place of a result:
    /// &lt;error xmlns="x-schema:errorschema" HRESULT="code" DESCRIPTION="message"/&gt;.
    /// </summary>
    public static class MercuryErrorXML
    {
        public const int DB_NOT_FOUND = 1;
        public const int SERVICE_LAYER_UNEXPECTED_FAIL = 9999;

        public static string FormatMercuryXMLError(string message, int errorCode)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("error");
            root.SetAttribute("xmlns", "x-schema:errorschema");
            root.SetAttribute("HRESULT", errorCode.ToString());
            root.SetAttribute("DESCRIPTION", message);
            doc.AppendChild(root);
            return doc.OuterXml;
        }
    }
}
