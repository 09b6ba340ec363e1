using System;
using System.Collections;
using System.Data;
using System.Xml.Serialization;

using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;


namespace CALBETEC.Mercury.WebServices
{
	/// <summary>
	/// The outer class holds no state; it only scopes LicensingList.
	/// </summary>
	public class Licensing
	{
		public Licensing()
		{

		}

		/// <summary>
		/// XmlInclude lets XML serialisation recognise the ClientApplication objects held in the
		/// untyped _clientList.
		/// </summary>
		[Serializable]
		[XmlInclude(typeof(LicensingList.ClientApplication))]
		public class LicensingList
		{
		
			/// <summary>
			/// There is one ClientApplication per distinct client IP. The licence limit counts
			/// these entries, not applications.
			/// </summary>
			public ArrayList _clientList;

			// DataSet that provides the license information
			private DataSet _dsLicenses;
			/// <summary>
			/// This stays 0 when no verified MaximumNumberOfLicenses row exists, so every new
			/// client is then refused.
			/// </summary>
			private int _totalLicensesAvailable;
			private Log _log;
							
			public LicensingList()
			{
				_log = new Log(typeof(LicensingList));
				//initialize our total licenses available, set to zero
				// until we retrieve the information in _dsLicenses
				_totalLicensesAvailable = 0; 
				
				_clientList = new ArrayList();
				// GetLicenses has already dropped rows that fail the key check, so the limit below
				// can only come from a verified row.
				_dsLicenses = GetLicenses();
				
				if (_dsLicenses != null)
				{
					// If several rows match, the first one wins. int.Parse throws on a non-numeric
					// OPTION_VALUE.
					DataRow[] rows = 
						_dsLicenses.Tables[0].Select("MODULE_LIST_ID = " + (int)ModuleList.MaximumNumberOfLicenses);
			
					if (rows.Length > 0)
					{
						_totalLicensesAvailable = 
							int.Parse(rows[0]["OPTION_VALUE"].ToString());
					}
				}


			}
			public DataSet Licenses
			{
				get 
				{
					return _dsLicenses;
				}
			}
		
			/// <summary>
			/// Add a license to the list.  If the license limit has not been reached, 
			/// add the license
			/// </summary>
			/// <param name="clientIP"></param>
			/// <param name="applicationName"></param>
			/// <returns></returns>
			public bool AddLicense(string clientIP, string applicationName)
			{
				try
				{										
					int ipIndex = this.FindIPIndex(clientIP);											
				
					// An IP that is already listed always succeeds without taking another seat,
					// even for a new application. Example: with a limit of 2 and clients A and B
					// listed, A adding a third application gets true, while a new client C gets
					// false.
					if (ipIndex > -1)
					{
						// if the IP entry is found, check for the 
						// application. if the application is found, then the person
						// is requesting a license again, send the client back license
						// found

						this.AddNewApplication(ipIndex, applicationName);
						return true;
					}
					else if (_clientList.Count < _totalLicensesAvailable)
					{
						this.AddNewClient(clientIP, applicationName);
						return true;
					}
					else
					{
						return false;
					}							
				}
				catch (Exception ex)
				{
					Log.Write(LogLevel.Error, 
						"Error occured Adding a license for clientIP {0} and application {1}.", ex,
						new Object[] {clientIP, applicationName});

					throw new MercuryException("AddLicense failed to add the license for clientIP: "+ clientIP +
						" and application: "+ applicationName, ex);
				}
			}
			
			/// <summary>
			/// Removes a license from the list
			/// </summary>
			/// <param name="clientIP"></param>
			/// <param name="applicationName"></param>
			/// <returns></returns>
			public bool RemoveLicense(string clientIP, string applicationName)
			{
				try
				{
					int ipIndex = this.FindIPIndex(clientIP);			
					
					if (ipIndex > -1)
					{
						// if the IP entry is found, check for the 
						// application.  
						this.RemoveApplication(ipIndex, applicationName);												
						// This returns true whenever the IP is listed, even if that application
						// was never registered for it.
						return true;
					}
					else
					{
						// if we cannot find a license for this client,
						// there is nothing to remove
						return false;
					}							
				}
				catch (Exception ex)
				{
					Log.Write(LogLevel.Error, 
						"Error occured Removing a license for clientIP {0} and application {1}.", ex,
						new Object[] {clientIP, applicationName});

					throw new MercuryException("RemoveLicense failed to remove the license for clientIP: "+ clientIP +
						" and application: "+ applicationName, ex);
				}
			}

			private int FindIPIndex(string clientIPAddress)
			{
				try
				{
					int retIndex = -1;				
					// loop through all of the client entries
					for (int i=0; i < _clientList.Count; i++)
					{
						ClientApplication application = (ClientApplication)_clientList[i];
						// check the client IP property
						if (application.IPAddress == clientIPAddress)
						{
							return i;
						}
					}
					return retIndex;
				}
				catch (Exception ex)
				{
					Log.Write(LogLevel.Error, 
						"Error occured Finding the IPIndex for client IP {0}.", ex,
						new Object[] {clientIPAddress});

					throw new MercuryException("CheckForIP failed to return a value for IP address: "+ clientIPAddress, ex);
				}
			}

			private int FindAppIndex(int ipIndex, string appName)
			{
				try
				{
					int retIndex = -1;

					ClientApplication application = (ClientApplication)_clientList[ipIndex];
					for (int i=0; i < application.Applications.Count; i++)
					{
						// Entries are the application-name strings added by AddNewClient and
						// AddNewApplication.
						if (application.Applications[i].ToString() == appName)
						{
							return i;
						}
					}

					return retIndex;
				}
				catch (Exception ex)
				{
					Log.Write(LogLevel.Error, 
						"Error occured Finding the AppIndex for ipIndex {0} and appName {1}.", ex,
						new Object[] {ipIndex, appName});

					throw new MercuryException("CheckForIP failed to return a value at IP Index: " + ipIndex, ex);
				}
			}

			private bool AddNewClient(string clientIPAddress, string appName)
			{
				try
				{				
					ClientApplication newClient = new ClientApplication();

					//set the ip address
					newClient.IPAddress = clientIPAddress;
					// set the timeout i.e. time of alloction
					newClient.TimeOut = DateTime.Now;
					// add the application
					newClient.Applications.Add(appName);

					// add this newly created object to the clientList
					this._clientList.Add(newClient);

					return true;

				}
				catch (Exception ex)
				{
					Log.Write(LogLevel.Error, 
						"Error occured Adding a new client for client IP {0} and application {1}.", ex,
						new Object[] {clientIPAddress, appName});

					throw new MercuryException("AddNewClient failed to add a new client for clientIP: "+ clientIPAddress +
						" and application: "+ appName, ex);
				}
			}


			private bool AddNewApplication(int IPIndex, string appName)
			{
				try
				{
					if (IPIndex != -1)
					{
						int appIndex = this.FindAppIndex(IPIndex, appName);
						// A repeated application name for the same IP is ignored, so each name
						// appears at most once per client.
						if (appIndex == -1)
						{
							ClientApplication application = (ClientApplication)_clientList[IPIndex];
							application.Applications.Add(appName);
						}
					}
					return true;
				}
				catch (Exception ex)
				{
					Log.Write(LogLevel.Error, 
						"Error occured Adding a new application for IPIndex {0} and application {1}.", ex,
						new Object[] {IPIndex, appName});

					throw new MercuryException("AddNewApplication failed to add a new application at Index value: " +
						IPIndex + " and application: " + appName, ex);
				}
			}

			private bool RemoveApplication(int IPIndex, string appName)
			{
				try
				{
					if (IPIndex != -1)
					{
						int appIndex = this.FindAppIndex(IPIndex, appName);
						if (appIndex != -1)
						{
							ClientApplication application = null;

							application = (ClientApplication)_clientList[IPIndex];
							application.Applications.RemoveAt(appIndex);
							// Removing an IP's last application drops its entry and frees its seat
							// for another client.
							if (application.Applications.Count == 0)
							{
								_clientList.RemoveAt(IPIndex);
							}
						}
						return true;
					}
					else
					{
						return false;
					}
				}
				catch (Exception ex)
				{
					Log.Write(LogLevel.Error, 
						"Error occured Removing an Application at IPIndex {0} for application {1}.", ex,
						new Object[] {IPIndex, appName});

					throw new MercuryException("RemoveApplication failed for IP index value: " +
						IPIndex + " and application: " + appName, ex);
				}
			}

			private DataSet GetLicenses()
			{
				DataSet dsLicenses;

				try
				{
					dsLicenses = DataAccess.ExecuteDataset(Database.Frp, CommandType.StoredProcedure, 
						"GetLicenseList");

					if (dsLicenses != null)
					{
						DataTable licenseTable = dsLicenses.Tables[0];
						int rowCount = licenseTable.Rows.Count;

						if (rowCount > 0)
						{
							foreach (DataRow row in licenseTable.Rows)
							{
								string securityCode = string.Empty;
								string regKey = row["REG_KEY"].ToString();
								regKey = regKey.Trim();

								string memberNumber = row["MEMBER_NUMBER"].ToString();
								string moduleName = row["MODULE_NAME"].ToString();
								// Convert.ToInt32 throws on a non-numeric value. The catch below
								// rethrows it as MercuryException.
								int authorizationCount = Convert.ToInt32(row["OPTION_VALUE"].ToString());

								// Rows with a zero count are removed and grant nothing.
								if (authorizationCount == 0)
								{
									// We need to kick off with a count of zero. 
									row.Delete();
								}
								else
								{
									// The code is derived from the module, count and member
									// number, and it must equal the trimmed REG_KEY. A row whose
									// count was changed without a new key is therefore dropped.
									securityCode = 
										GenerateRegKey.GenerateSecurityCode(moduleName, 
										authorizationCount, memberNumber);
									if(securityCode.CompareTo(regKey) != 0)
									{
										row.Delete();
									}

								}
							}
							// Delete only marks rows loaded from the database, which keeps the
							// foreach valid. AcceptChanges then removes the marked rows from the
							// table.
							licenseTable.AcceptChanges();
						}
					}				
				}
				catch (Exception ex)
				{
					Log.Write(LogLevel.Error, "Error occured in the 'GetLicenses' method.", ex);
					throw new MercuryException("GetLicenses failed to retrieve the License information.", ex);
				}

				return dsLicenses;
			}
			
				
			protected Log Log
			{
				get
				{
					return _log;
				}
			}

			/// <summary>
			/// Client Application detail struct.  Contains the client IP and the list of applications 
			/// the client is licensed to use
			/// </summary>
			[Serializable]
			public class ClientApplication
			{
				public string IPAddress;
				public System.DateTime TimeOut;
				public System.Collections.ArrayList Applications;
			
				/// <summary>
				/// A new entry starts with no IP, DateTime.MinValue and an empty application list.
				/// </summary>
				public ClientApplication()
				{
					IPAddress = String.Empty;
					TimeOut = DateTime.MinValue;
					Applications = new System.Collections.ArrayList();
				}
			}
		}
	}
}
