/*
 * Exposes two current-application string settings: the document type system and a web service URL.
 * Each property get or set goes straight to GetMercurySetting or SetMercurySetting, so no value is
 * cached. Load and Save are empty because the class holds no state of its own.
 */
using CALBETEC.Mercury.Common;

namespace CALBETEC.Mercury.WebServices
{
	/// <summary>
	/// Summary description for DocumentCenterEditorConfiguration.
	/// </summary>
	public class DocumentCenterEditorConfiguration : LocalConfiguration
	{
		const string SECTION_NAME_GENERAL = "General";
		const string SECTION_NAME_WEB_SERVICES = "WebServices";
		const string KEY_NAME_DOC_TYPE_SYSTEM = "DocTypeSystem";
		const string KEY_NAME_UDA_WEB_SERVICE_URL = "UDAWebServiceURL";

		public string DocTypeSystem 
		{
			// The value is read from the General section on every access.
			get {return GetMercurySetting(MercurySettingType.CurrentApplication, SECTION_NAME_GENERAL, KEY_NAME_DOC_TYPE_SYSTEM);}
			set {SetMercurySetting(MercurySettingType.CurrentApplication, SECTION_NAME_GENERAL, KEY_NAME_DOC_TYPE_SYSTEM, value);}
		}

		public string UDAWebServiceUrl
		{
			get {return GetMercurySetting(MercurySettingType.CurrentApplication, SECTION_NAME_WEB_SERVICES, KEY_NAME_UDA_WEB_SERVICE_URL);}
			// The value is written immediately to the WebServices section, without waiting for
			// Save.
			set {SetMercurySetting(MercurySettingType.CurrentApplication, SECTION_NAME_WEB_SERVICES, KEY_NAME_UDA_WEB_SERVICE_URL, value);}
		}

		public override void Save()
		{

		}

		protected override void Load()
		{

		}
	}
}
