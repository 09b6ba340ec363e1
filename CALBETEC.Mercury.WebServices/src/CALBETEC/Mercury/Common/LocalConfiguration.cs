/*
 * Reads and writes Mercury.xml in the application folder, with one child element of the root per
 * section and one element per key inside it, and loads database settings by group through a stored
 * procedure. File access goes through LoadSettingsDocument, which substitutes an empty root when
 * the file is absent. LoadXmlSettings copies a section into an XmlConfigDataSet, GetXmlSetting and
 * SetXmlSetting work on that copy, and SaveXmlSettings writes it back over the section. Load is
 * called from the base constructor, so a derived class has its settings before its own constructor
 * runs.
 */
using System;
using System.Data;
using System.IO;
using System.Web;
using System.Xml;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Common
{
    /// <summary>
    /// Where a Mercury setting belongs. Both kinds are kept in Mercury.xml in the Mercury
    /// application path.
    /// </summary>
    public enum MercurySettingType
    {
        Machine,
        CurrentApplication
    }

    /// <summary>
    /// Base of the configuration classes. Mercury.xml holds one element per section and, inside
    /// it, one element per key: &lt;Mercury&gt;&lt;Database&gt;&lt;Datasource&gt;127.0.0.1&lt;/Datasource&gt;...
    /// Database settings come from CONFIG_SETTING through ConfigSettingLoad.
    /// </summary>
    public abstract class LocalConfiguration
    {
        private const string SETTINGS_FILE_NAME = "Mercury.xml";
        private const string ROOT_ELEMENT = "Mercury";

        protected LocalConfiguration()
        {
            // Load runs here, before the derived constructor body, so an override must not rely on
            // anything that body sets.
            Load();
        }

        public abstract void Save();

        protected abstract void Load();

        /// <summary>
        /// The folder of the running Mercury application (the web root, or the folder of the
        /// program that hosts the components), ending with a path separator.
        /// </summary>
        public static string GetMercuryApplicationPath()
        {
            // AppDomainAppPath is null outside an ASP.NET host, so a hosting program falls back to
            // its base directory.
            string path = HttpRuntime.AppDomainAppPath ?? AppDomain.CurrentDomain.BaseDirectory;
            // A trailing separator is added when missing so that callers can append a file name
            // directly.
            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                path += Path.DirectorySeparatorChar;
            }
            return path;
        }

        public static string GetMercurySetting(MercurySettingType type, string section, string key, string defaultValue)
        {
            string value = null;
            // The file is read again on every call, so this sees changes made since any
            // configuration object was built.
            XmlDocument document = LoadSettingsDocument(GetMercuryApplicationPath() + SETTINGS_FILE_NAME);
            // The key is looked up as an XPath below the root; an element that is present with
            // empty text returns an empty string, not the default.
            XmlNode node = document.DocumentElement.SelectSingleNode(section + "/" + key);
            if (node != null)
            {
                value = node.InnerText;
            }
            return value ?? defaultValue;
        }

        protected static string GetMercurySetting(MercurySettingType type, string section, string key)
        {
            return GetMercurySetting(type, section, key, null);
        }

        protected static void SetMercurySetting(MercurySettingType type, string section, string key, string value)
        {
            // Reads the section, changes one key and rewrites the section, leaving other sections
            // and the other keys of this section as they were.
            XmlConfigDataSet settings = LoadXmlSettings(GetMercuryApplicationPath() + SETTINGS_FILE_NAME, section);
            SetXmlSetting(settings, key, value);
            SaveXmlSettings(settings, GetMercuryApplicationPath() + SETTINGS_FILE_NAME, section);
        }

        /// <summary>
        /// Reads one section of a settings file; a missing file or section gives no settings.
        /// </summary>
        protected static XmlConfigDataSet LoadXmlSettings(string xmlFile, string sectionName)
        {
            XmlConfigDataSet settings = new XmlConfigDataSet();
            XmlNode section = LoadSettingsDocument(xmlFile).DocumentElement.SelectSingleNode(sectionName);
            if (section != null)
            {
                foreach (XmlNode node in section.ChildNodes)
                {
                    // Only element children become settings; text, comments and attributes are
                    // skipped. Two elements with the same name give two rows, and GetXmlSetting
                    // returns the first row Select gives.
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        settings.SETTING.AddSETTINGRow(node.Name, node.InnerText);
                    }
                }
            }
            return settings;
        }

        /// <summary>
        /// Replaces one section of a settings file with the given settings.
        /// </summary>
        protected static void SaveXmlSettings(XmlConfigDataSet settings, string xmlFile, string sectionName)
        {
            XmlDocument document = LoadSettingsDocument(xmlFile);
            XmlNode section = document.DocumentElement.SelectSingleNode(sectionName);
            if (section == null)
            {
                section = document.DocumentElement.AppendChild(document.CreateElement(sectionName));
            }
            // RemoveAll clears the old keys and any attributes of the section, so keys missing
            // from settings are deleted from the file.
            section.RemoveAll();
            foreach (XmlConfigDataSet.SETTINGRow row in settings.SETTING.Rows)
            {
                section.AppendChild(document.CreateElement(row.KEY)).InnerText = row.VALUE;
            }
            // When the file was absent, this creates it holding just this section under the root.
            document.Save(xmlFile);
        }

        protected static string GetXmlSetting(XmlConfigDataSet settings, string key, string defaultValue)
        {
            // Single quotes are doubled for the DataTable filter: key O'Neil becomes KEY =
            // 'O''Neil'.
            DataRow[] rows = settings.SETTING.Select("KEY = '" + key.Replace("'", "''") + "'");
            return rows.Length > 0 ? ((XmlConfigDataSet.SETTINGRow)rows[0]).VALUE : defaultValue;
        }

        /// <summary>
        /// Changes the in-memory settings only.
        /// </summary>
        protected static void SetXmlSetting(XmlConfigDataSet settings, string key, string value)
        {
            DataRow[] rows = settings.SETTING.Select("KEY = '" + key.Replace("'", "''") + "'");
            if (rows.Length > 0)
            {
                ((XmlConfigDataSet.SETTINGRow)rows[0]).VALUE = value;
            }
            else
            {
                settings.SETTING.AddSETTINGRow(key, value);
            }
        }

        protected static ConfigDataSet LoadDatabaseSettings(ConfigGroup group)
        {
            ConfigDataSet settings = new ConfigDataSet();
            DataAccess.ExecuteDataset(Database.Mercury, CommandType.StoredProcedure, "ConfigSettingLoad", settings,
                DataAccess.CreateParameter(Database.Mercury, "@configGroupID", (int)group));
            return settings;
        }

        protected static string GetDatabaseSetting(ConfigDataSet settings, string name, string defaultValue)
        {
            foreach (ConfigDataSet.CONFIG_SETTINGRow row in settings.CONFIG_SETTING.Rows)
            {
                // Rows with a null value are passed over, so a later row of the same name that has
                // a value wins; names are compared case-sensitively.
                if (row.NAME == name && !row.IsSETTING_VALUENull())
                {
                    return row.SETTING_VALUE;
                }
            }
            return defaultValue;
        }

        private static XmlDocument LoadSettingsDocument(string xmlFile)
        {
            XmlDocument document = new XmlDocument();
            if (File.Exists(xmlFile))
            {
                document.Load(xmlFile);
            }
            else
            {
                // An absent file yields an in-memory root only; nothing is written until a save.
                document.AppendChild(document.CreateElement(ROOT_ELEMENT));
            }
            return document;
        }
    }
}
