/*
 * Reads the address verification settings group from the database and exposes the values as
 * read-only properties. The constructor and the Load override both call RefreshConfig, which
 * reloads every value, and Save has no effect.
 */
using System;
using CALBETEC.Mercury.Common;

namespace CALBETEC.Mercury.WebServices
{
	/// <summary>
	/// Summary description for ConfigAddressVerification.
	/// </summary>
	internal class ConfigAddressVerification : LocalConfiguration
	{
		const string LICENSEFILE = "Geospat.LIC";

		private string _centrusDatasetPath = string.Empty;
		private int _centrusLicensePassword = 0;
		private string _centrusLicenseFile = string.Empty;
		private ConfigDataSet _addressVerificationConfig;
		private string _defaultAddressCountry = string.Empty;
		private bool _autoAddressVerification = false;

		internal bool AutoAddressVerification
		{
			get
			{
				return _autoAddressVerification;
			}
		}

		internal string DefaultAddressCountry
		{
			get 
			{ 
				return _defaultAddressCountry; 
			}
		}

		internal int CentrusLicensePassword
		{
			get 
			{ 
				return _centrusLicensePassword; 
			}
		}

		internal string CentrusDatasetPath
		{
			get 
			{ 
				return _centrusDatasetPath; 
			}
		}

		internal string CentrusLicenseFile
		{
			get 
			{ 
				return _centrusLicenseFile; 
			}
		}
	
		internal ConfigAddressVerification()
		{
			RefreshConfig();
		}

		protected override void Load()
		{
			RefreshConfig();
		}

		public override void Save()
		{
		}

		internal void RefreshConfig()
		{
			// The settings dataset must be loaded first, because each GetDatabaseSetting call
			// below reads from it.
			_addressVerificationConfig = LoadDatabaseSettings(ConfigGroup.AddressVerification);

			//load the license file path
			_centrusLicenseFile = GetMercuryApplicationPath() + LICENSEFILE;

			//load the centrus dataset path
			_centrusDatasetPath = GetDatabaseSetting(_addressVerificationConfig, "CentrusDatasetPath", "");
			// A missing setting gives 0. Stored text that is not numeric makes Convert.ToInt32
			// throw.
			_centrusLicensePassword = Convert.ToInt32 	(GetDatabaseSetting(_addressVerificationConfig, "CentrusLicensePassword", "0"));
			// Only the exact text "1" turns this on. A missing setting, or text such as "true",
			// leaves it off.
			_autoAddressVerification = GetDatabaseSetting(_addressVerificationConfig, "AutoAddressVerification", "0") == "1"? true: false;
			// If the setting is missing, the property returns the text "0".
			_defaultAddressCountry = GetDatabaseSetting(_addressVerificationConfig, "DefaultAddressCountry", "0");
		}
	}
}
