using System;
using System.ComponentModel;
using System.Configuration;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;

using System.Data;
using System.Web.Caching;

using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;
using CALBETEC.Mercury.Components;
using CALBETEC.Mercury.Components.StoreDataAccess;

namespace CALBETEC.Mercury.WebServices
{
	/// <summary>
	/// Framework web service.
	/// </summary>
	[WebService(Namespace="http://webservices.example/", Description="Mercury 5.1 - Framework Web Service")]
	public class Framework : WebServiceBase
	{       
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Default Constructor
        /// </summary>
		public Framework()
		{
			//CODEGEN: This call is required by the ASP.NET Web Services Designer
			InitializeComponent();
		}

        /// <summary>
        /// Initializes this web service
        /// </summary>
		private void InitializeComponent()
		{
		}

        /// <summary>
        /// Disposes unmanaged memory used by this web service
        /// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);		
		}

        #region Web Service Methods
        /// <summary>
        /// This method attemps to authenticate a user with the specified 
        /// username and password.  The ID of the user will be sent back
        /// if authentication is successful.
        /// </summary>
        /// <param name="userName">Username to authenticate</param>
        /// <param name="password">User's password</param>
        /// <returns>The user ID</returns>
        [WebMethod]
        [SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
        public int AuthenticateUser(String userName, String password)
        {
            try
            {
                TimingStart();

                CheckSoapAuthentication(Authentication, Context);

                int userID = WebServiceUtil.AuthenticateUser(userName, password);

                TimingStop("AuthenticateUser");

                return userID;
            }
            catch(MercuryException me)
            {
                // consume this exception and throw a new exception
                throw new MercurySoapException(me.Message, Context, me);
            }
        }
        
        /// <summary>
        /// Loads the permissions for the given user ID
        /// </summary>
        /// <returns>Permissions for the given user ID</returns>
        [SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
        [WebMethod]
        public Permission[] LoadPermissions(int userID)
        {
            TimingStart();

            CheckSoapAuthentication(Authentication, Context);

            Permission[] permissions = BuildUserPermissions(userID, Context);

            TimingStop("AuthenticateUser");

            return permissions;
        }

        /// <summary>
        /// This method requests a license for the specified application name.
        /// </summary>
        /// <param name="applicationName">name of the legacy application that is after a license</param>
        /// <returns>true if the license is granted; false if the license is not granted</returns>
        [SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
        [WebMethod]
        public Boolean RequestUserLicense(String applicationName)
        {
            TimingStart();

            CheckSoapAuthentication(Authentication, Context);

            try
            {
                // get the licensing list from the cache
                Licensing.LicensingList licensingList = (Licensing.LicensingList) Context.Cache["licensingListKey"];

                // if the list is not in the cache go ahead and get it from 
                // the configuration file
                if (licensingList == null)
                {
                    LicenseConfiguration lc = new LicenseConfiguration();
                    licensingList = lc.LicensingList;
                }

                // if we still couldn't resolve a license just create a new one
                if (licensingList == null)
                {
                    licensingList = new Licensing.LicensingList();
                }

                string ipAddress = System.Web.HttpContext.Current.Request.UserHostAddress;
                Boolean licenseResult = licensingList.AddLicense(ipAddress, applicationName);

                //store back in the cache just in case (Mono's cache fails to replace a NotRemovable item in place)
                Context.Cache.Remove("licensingListKey");
                Context.Cache.Insert("licensingListKey", licensingList, null, System.Web.Caching.Cache.NoAbsoluteExpiration, System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.NotRemovable, null);

                TimingStop("RequestUserLicense");

                return licenseResult;
            }
            catch(Exception exc)
            {
                Log.Write(LogLevel.ERROR, "Error requesting a user license for application {0}", exc, applicationName);

                throw new MercurySoapException("Error requesting a user license for application: " + applicationName, Context, exc);
            }
        }

        /// <summary>
        /// This method releases a license for the specified application name.
        /// </summary>
        /// <param name="applicationName">name of the legacy application that is releasing a license</param>
        /// <returns>true if the license release is successful; false if the license release is not successful</returns>
        [WebMethod]
        [SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
        public Boolean ReleaseUserLicense(String applicationName)
        {
            TimingStart();

            CheckSoapAuthentication(Authentication, Context);

            try
            {
                // get the licensing list from the cache
                Licensing.LicensingList licensingList = (Licensing.LicensingList) Context.Cache["licensingListKey"];

                // if the list is not in the cache go ahead and get it from 
                // the configuration file
                if (licensingList == null)
                {
                    LicenseConfiguration lc = new LicenseConfiguration();
                    licensingList = lc.LicensingList;
                }		
		
                // if we still couldn't resolve a license just create a new one
                if (licensingList == null)
                {
                    licensingList = new Licensing.LicensingList();
                }

                string ipAddress = System.Web.HttpContext.Current.Request.UserHostAddress;
                Boolean releaseResult = licensingList.RemoveLicense(ipAddress, applicationName);
                Context.Cache.Remove("licensingListKey");
                Context.Cache.Insert("licensingListKey", licensingList, null, System.Web.Caching.Cache.NoAbsoluteExpiration, System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.NotRemovable, null);

                TimingStop("ReleaseUserLicense");

                return releaseResult;

            }
            catch(Exception exc)
            {
                Log.Write(LogLevel.ERROR, "Error requesting a user license for application {0}", exc, applicationName);

                throw new MercurySoapException("Error releasing a user license for application: " + applicationName, Context, exc);
            }
        }

        [SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
        [WebMethod]
        public void ConfigUpdateNotification(params ConfigUpdateType[] configUpdateTypes)
        {
            TimingStart();

            CheckSoapAuthentication(Authentication, Context);

            try
            {
                foreach(ConfigUpdateType ct in configUpdateTypes)
                {
                    switch (ct)
                    {
                        case ConfigUpdateType.Communications:
                            NudgeUtil.NudgeCommPool2(CP2NudgeType.ConfigureCp2);
                            break;

                        case ConfigUpdateType.PhoneLines:
                            NudgeUtil.NudgePlls(PLLSNudgeType.ReloadPllConfiguration);
                            break;

                        case ConfigUpdateType.Licensing:

                            Context.Cache.Remove("Licenses");
                            
                            break;

                        case ConfigUpdateType.Advantage:
                            
                            UDA uda = null;

                            try
                            {
                                uda = new UDA();

                                uda.Authentication = new Authentication();
                                uda.Authentication.Username = this.Authentication.Username;
                                uda.Authentication.Password = this.Authentication.Password;
                                uda.AddToQueue(CALBETEC.Mercury.Components.UDA.UDATransferType.EnterpriseData, 1, false);
                            }
                            catch(Exception exc)
                            {
                                string message = "Error registering a configuration update with the UDA.";
                                Log.Write(LogLevel.ERROR, message, exc);
                                throw new MercuryException(message, exc);
                            }
                            finally
                            {
                                if (uda != null)
                                {
                                    uda.Dispose();
                                }
                            }

                            break;

						case ConfigUpdateType.AdvantagePresent:
							NudgeUtil.NudgeCommPool2(CP2NudgeType.FloristSemaphoreOn);
							break;
						case ConfigUpdateType.AdvantageNotPresent:
							NudgeUtil.NudgeCommPool2(CP2NudgeType.FloristSemaphoreOff);
							break;
                        case ConfigUpdateType.DeliveryZoneReferralCode:

                            UDA udaForZones = null;

                            try
                            {
                                udaForZones = new UDA();

                                udaForZones.Authentication = new Authentication();
                                udaForZones.Authentication.Username = this.Authentication.Username;
                                udaForZones.Authentication.Password = this.Authentication.Password;
                                udaForZones.AddToQueue(CALBETEC.Mercury.Components.UDA.UDATransferType.FlorZipCode, 1, false);
                            }
                            catch (Exception exc)
                            {
                                string message = "Error registering a system data update with the UDA.";
                                Log.Write(LogLevel.ERROR, message, exc);
                                throw new MercuryException(message, exc);
                            }
                            finally
                            {
                                if (udaForZones != null)
                                {
                                    udaForZones.Dispose();
                                }
                            }

                            break;

                        case ConfigUpdateType.DocumentCenterTemplateListFile:

                            UDA docTemplateUda = null;
                            try
                            {
                                string[] udaQueueFiles = new string[1];
                                string appPath;

                                //Load General Settings
                                GeneralSystemConfiguration generalSystemConfiguration = new GeneralSystemConfiguration();

                                appPath = LocalConfiguration.GetMercuryApplicationPath();

                                if(appPath.Length < 4)
                                {
                                    Log.Write(LogLevel.WARN, "No directory path supplied.");
                                    break;
                                }
                                else
                                {
                                    if(!appPath.EndsWith("\\"))
                                    {
                                        appPath = appPath + "\\";
                                    }
                        
                                    appPath = appPath + generalSystemConfiguration.DocCenterFolderName;
                        
                                    if(!appPath.EndsWith("\\"))
                                    {
                                        appPath = appPath + "\\";
                                    }
                        
                                    appPath = appPath + generalSystemConfiguration.DocCenterTemplateFileName;
                                }


                                udaQueueFiles[0] = appPath;

                                docTemplateUda = new UDA();

                                docTemplateUda.Authentication = new Authentication();
                                docTemplateUda.Authentication.Username = this.Authentication.Username;
                                docTemplateUda.Authentication.Password = this.Authentication.Password;
                                docTemplateUda.AddFilesToQueue(CALBETEC.Mercury.Components.UDA.UDATransferType.DocCenterTemplates, udaQueueFiles, false);
                            }
                            catch(Exception exc)
                            {
                                string message = "Error registering a Doc Center Template update with the UDA.";
                                Log.Write(LogLevel.ERROR, message, exc);
                                throw new MercuryException(message, exc);
                            }
                            finally
                            {
                                if (docTemplateUda != null)
                                {
                                    docTemplateUda.Dispose();
                                }
                            }
                            break;
                    }
                }

                TimingStop("ConfigUpdateNotification");
            }
            catch(Exception exc)
            {
                string message = "Error requesting a configuration update notification.";
                Log.Write(LogLevel.ERROR, message, exc);

                throw new MercurySoapException(message, Context, exc);
            }
        }

        /// <summary>
        /// This method returns the object to handle licensing information.
        /// </summary>
        /// <returns>LicenseConfiguration object which allows retrevial and manipulation
        ///          of licensing configuration information</returns>
        [SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
        [WebMethod]
        public LicenseConfiguration GetLicenseConfiguration()
        {
            TimingStart();

            CheckSoapAuthentication(Authentication, Context);

            try
            {
                // create a license configuration object for the webservice caller
                LicenseConfiguration lc = new LicenseConfiguration();

                TimingStop("LicenseConfiguration");

                return lc;
            }
            catch(Exception exc)
            {
                string message = "Error requesting a LicenseConfiguration object.";
                Log.Write(LogLevel.ERROR, message, exc);

                throw new MercurySoapException(message, Context, exc);
            }
        }

		/// <summary>
		/// This method returns a dataset containing a list of all retail stores.
		/// </summary>
		[WebMethod]
		[SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
		public StoreDataset GetStoreList()
		{
            TimingStart();

            CheckSoapAuthentication(Authentication, Context);

			// Load the stores into a StoreDataset...
			StoreDataset result = new CALBETEC.Mercury.Components.Delivery.StoreDataAccess().Load();

            TimingStop("GetStoreList");

            return result;
		}

        /// <summary>
        /// This method loads the Config Setting.
        /// </summary>
        [WebMethod]
        [SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
        public ConfigDataSet LoadConfiguration(ConfigurationGroup[] configGroups)
        {
            TimingStart();
            
            LicenseModule requestedLicense = LicenseModule.UserLicense;

            CheckSoapAuthentication(Authentication, Context);

            try
            {
                ConfigDataSet configDataSet = new ConfigDataSet();

                // Loop through the configuration
                foreach(ConfigurationGroup grp in configGroups)
                {
                    switch (grp)
                    {
                        case ConfigurationGroup.Email:
                            requestedLicense = LicenseModule.FaxAndEmail;
                            break;

                        case ConfigurationGroup.Fax:
                            requestedLicense = LicenseModule.FaxAndEmail;
                            break;

                        default:
                            throw new MercuryException( MercuryErrorCode.RequestedDataNotLicensed );
                    }

                    // check the license to make sure that fax & email is
                    // licensed for this instance of the component
                    if (WebServiceUtil.IsModuleLicensed(Context, requestedLicense))
                    {
                        ConfigDataSet cds = new ConfigDataSet();

                        DataAccess.ExecuteDataset(Database.Mercury, CommandType.StoredProcedure, "ConfigSettingLoad", cds,
                                                    DataAccess.CreateParameter(Database.Mercury, "@configGroupID", Convert.ToInt32(grp)));

                        if (cds != null)
                        {
                            configDataSet.Merge( cds.CONFIG_SETTING );
                            cds.Dispose();
                        }
                        else
                        {
                            throw new MercuryException(string.Format("Unable to load configuration settings for {0}", grp.ToString()), MercuryErrorCode.UnexpectedError);
                        }
                    }
                    else
                    {
                        throw new MercuryException(MercuryErrorCode.RequestedDataNotLicensed);
                    }
                }
            
                TimingStop("LoadConfiguration");

                return configDataSet;
            }
            catch (MercuryException mme)
            {
                throw new MercurySoapException(Resources.GetString("ERROR_LOADING_DATA"), Context, mme);
            }
            catch(Exception exc)
            {
                // log the exception
                Log.Write(LogLevel.ERROR, "Unexpected error occured.", exc);

                MercuryException me = new MercuryException(MercuryErrorCode.UnexpectedError);

                throw new MercurySoapException(Resources.GetString("ERROR_LOADING_DATA"), Context, me);
            }        
        }
        #endregion

        /// <summary>
        /// Builds up an array of permissions for this user
        /// </summary>
        private Permission[] BuildUserPermissions(int userID, HttpContext context)
        {
            try
            {
                return WebServiceUtil.GetUserPermissions(userID);
            }
            catch(MercuryException me)
            {
                //send an exception back to the caller
                throw new MercurySoapException(Resources.GetString("INVALID_SOAP_CREDENTIALS"), context, me);
            }
        }
    }

}
