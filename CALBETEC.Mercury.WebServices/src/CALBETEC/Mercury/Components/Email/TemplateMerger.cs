using System;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using CALBETEC.Mercury.Common;

namespace CALBETEC.Mercury.Components.Email
{
    /// <summary>
    /// Merges data into an XSL template of the document center (the xsl folder of the
    /// DocCenterFolderName folder in the Mercury application path). E-mails and faxes use it.
    /// </summary>
    internal static class TemplateMerger
    {
        private const string XSL_FOLDER = "xsl";
        private const string XSL_EXT = ".xsl";

        /// <summary>
        /// The text the template named templateName ("Name" or "Name.xsl") makes of mergeData.
        /// Throws a MercuryException when the template is missing.
        /// </summary>
        public static string Merge(string templateName, XmlElement mergeData)
        {
            string folder = Path.Combine(LocalConfiguration.GetMercuryApplicationPath(), new GeneralSystemConfiguration().DocCenterFolderName, XSL_FOLDER);
            string fileName = (templateName ?? string.Empty).Replace('\\', Path.DirectorySeparatorChar);
            if (!fileName.EndsWith(XSL_EXT, StringComparison.OrdinalIgnoreCase))
            {
                fileName += XSL_EXT;
            }
            string path = Path.Combine(folder, fileName);
            if (!File.Exists(path))
            {
                throw new MercuryException("The template " + templateName + " is not in the document center.", MercuryErrorCode.RESOURCE_NOT_FOUND);
            }

            // The merge data is transformed as a document of its own, so that "/" is its root.
            XmlDocument document = new XmlDocument();
            document.AppendChild(document.ImportNode(mergeData, true));
            XslCompiledTransform transform = new XslCompiledTransform();
            transform.Load(path, XsltSettings.Default, null);
            using (StringWriter writer = new StringWriter())
            {
                transform.Transform(document, null, writer);
                return writer.ToString();
            }
        }
    }
}
