using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace CALBETEC.Mercury.Components
{
    /// <summary>
    /// Checks a document against one of the client's named schemas (embedded resources named like
    /// the schema, whose target namespace is "x-schema:" and the name).
    /// </summary>
    public static class Validation
    {
        /// <summary>
        /// Throws XmlSchemaValidationException when the document does not follow the schema,
        /// including a document whose root the schema does not declare.
        /// </summary>
        public static void ValidateXML(string schemaName, string xml)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            using (Stream schema = typeof(Validation).Assembly.GetManifestResourceStream(schemaName))
            {
                settings.Schemas.Add(XmlSchema.Read(schema, null));
            }
            settings.ValidationType = ValidationType.Schema;
            settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
            settings.ValidationEventHandler += delegate(object sender, ValidationEventArgs e) { throw e.Exception; };
            using (XmlReader reader = XmlReader.Create(new StringReader(xml), settings))
            {
                while (reader.Read())
                {
                }
            }
        }
    }
}
