/*
 * Reads the General section of Mercury.xml once, when the base constructor calls Load, into an
 * in-memory settings set. Every property then looks its key up in that snapshot and falls back to
 * a fixed default, so later edits to the file show only in a new instance. Numeric settings go
 * through GetInt, and Save writes the snapshot back as the whole General section.
 */
using System;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Common
{
    /// <summary>
    /// The system settings of the General section of Mercury.xml. It never throws: a setting
    /// that is missing or unreadable keeps its default.
    /// </summary>
    public class GeneralSystemConfiguration : LocalConfiguration
    {
        private const string SECTION_NAME = "General";
        /// <summary>
        /// Filled by Load while the base constructor runs, before this class's constructor body;
        /// assigning it in that body would discard the loaded settings.
        /// </summary>
        private XmlConfigDataSet _config;

        public GeneralSystemConfiguration()
        {
        }

        public override void Save()
        {
            SaveXmlSettings(_config, GetMercuryApplicationPath() + "Mercury.xml", SECTION_NAME);
        }

        protected override void Load()
        {
            try
            {
                _config = LoadXmlSettings(GetMercuryApplicationPath() + "Mercury.xml", SECTION_NAME);
            }
            catch
            {
                // A missing or unreadable file leaves an empty set, so every property returns its
                // default, and a later Save writes an empty General section.
                _config = new XmlConfigDataSet();
            }
        }

        public int DataAccessCommandTimeout
        {
            get { return GetInt("DataAccessCommandTimeout", DataAccess.DEFAULT_COMMAND_TIMEOUT); }
        }

        public string OrderEntryWebServiceURL
        {
            get { return GetXmlSetting(_config, "OrderEntryWebServiceURL", "http://localhost:8080/OrderEntryService.asmx"); }
        }

        /// <summary>
        /// Milliseconds.
        /// </summary>
        public int WebServiceTimeout
        {
            get { return GetInt("WebServiceTimeout", 100000); }
        }

        public string DocCenterFolderName
        {
            get { return GetXmlSetting(_config, "DocCenterFolderName", "DocCenter"); }
        }

        public string DocCenterTemplateFileName
        {
            get { return GetXmlSetting(_config, "DocCenterTemplateFileName", "DOC.XML"); }
        }

        public int DeliveryServiceNudgePort
        {
            // The four nudge ports share the default 9100 and differ only by object URI unless
            // Mercury.xml sets them.
            get { return GetInt("DeliveryServiceNudgePort", 9100); }
        }

        public string DeliveryServiceNudgeObjectURI
        {
            get { return GetXmlSetting(_config, "DeliveryServiceNudgeObjectURI", "DPNudge"); }
        }

        public int CommPoolNudgePort
        {
            get { return GetInt("CommPoolNudgePort", 9100); }
        }

        public string CommPoolNudgeObjectURI
        {
            get { return GetXmlSetting(_config, "CommPoolNudgeObjectURI", "CP2Nudge"); }
        }

        public int PhoneLinesNudgePort
        {
            get { return GetInt("PhoneLinesNudgePort", 9100); }
        }

        public string PhoneLinesNudgeObjectURI
        {
            get { return GetXmlSetting(_config, "PhoneLinesNudgeObjectURI", "PLLSNudge"); }
        }

        public int UDANudgePort
        {
            get { return GetInt("UDANudgePort", 9100); }
        }

        public string UDANudgeObjectURI
        {
            get { return GetXmlSetting(_config, "UDANudgeObjectURI", "UDANudge"); }
        }

        private int GetInt(string key, int defaultValue)
        {
            int value;
            // Empty, missing or non-numeric text fails TryParse and gives the default: a value of
            // "abc" for UDANudgePort yields 9100.
            return int.TryParse(GetXmlSetting(_config, key, string.Empty), out value) ? value : defaultValue;
        }
    }
}
