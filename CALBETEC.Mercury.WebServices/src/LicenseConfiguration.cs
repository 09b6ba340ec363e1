using System;
using System.IO;
using System.Xml.Serialization;
using System.Text;
using CALBETEC.Mercury.Common;


namespace CALBETEC.Mercury.WebServices
{
   /// <summary>
   /// This class provided the means to save / retrieve LicenseList object  from Mercury.xml.
   /// </summary>
   public class LicenseConfiguration : LocalConfiguration
   {
      /// <summary>
      /// Names both the section in Mercury.xml and the setting key inside it.
      /// </summary>
      private const string SECTION_NAME = "LicensingList";

      private XmlConfigDataSet _config;  
      
      /// <summary>
      /// Resolved once per instance from the application path.
      /// </summary>
      private string XML_CONFIG_FILE = GetMercuryApplicationPath()+ "Mercury.xml";

      public LicenseConfiguration() 
      {   }

      public override void Save()
      {
         SaveXmlSettings(_config, XML_CONFIG_FILE, SECTION_NAME);
      }

      protected override void Load()
      {
         _config = LoadXmlSettings(XML_CONFIG_FILE, SECTION_NAME);
      }


      /// <summary>
      /// this object stores list of collection of licensing objects Transfer object serailized 
      /// into a String and stored as a xml  tag.
      /// </summary>
      public  Licensing.LicensingList LicensingList 
      {
         // The list is serialized to XML and stored as a single ASCII string, so non-ASCII
         // characters become question marks.
         set
         {
            Licensing.LicensingList licensingList = value;
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(Licensing.LicensingList));
            
            //the serilaized object is stored in a string variable here.
            MemoryStream xmlStream = new MemoryStream();
            xmlSerializer.Serialize(xmlStream, licensingList);
            byte[] xmlByte  = xmlStream.ToArray();
            ASCIIEncoding  encoding  = new ASCIIEncoding();
            string licenseListXml = encoding.GetString(xmlByte);
            // Stores into the in-memory config only; Save must be called to write the file.
            SetXmlSetting(_config, SECTION_NAME, licenseListXml);
         }
         get
         {
            string licenseListXml= string.Empty;
            // An absent setting comes back as an empty string, and the getter then returns null.
            licenseListXml = GetXmlSetting(_config, SECTION_NAME, string.Empty);
            Licensing.LicensingList licensingList = null;
            
            //Deserialize the string into a LicensingList object.
            if(licenseListXml != string.Empty)
            {
               string xmlValue =  licenseListXml;
               ASCIIEncoding ascii = new ASCIIEncoding();
               Byte[] bytes = ascii.GetBytes(xmlValue);
               MemoryStream serializationStream = new MemoryStream(bytes);
               XmlSerializer xmlSerializer = new XmlSerializer(typeof(Licensing.LicensingList));
               // Decoded with the same ASCII encoding the setter used to produce the string.
               licensingList =(Licensing.LicensingList) xmlSerializer.Deserialize(serializationStream);
            }
            return licensingList;
         }
      }
   }
}
