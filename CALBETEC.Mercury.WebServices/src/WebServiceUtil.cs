using System;
using System.Collections;
using System.Data;
using System.Web;

using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;
using CALBETEC.Mercury.Common.Content;
using CALBETEC.Mercury.Components.Common;

namespace CALBETEC.Mercury.WebServices
{
	/// <summary>
	/// WebServiceUtil class define utility functions for webservice use.
	/// </summary>
	public class WebServiceUtil
	{
		#region Constructors
        static WebServiceUtil()
        {
            _log = new Log(typeof(WebServiceUtil).FullName);
        }
		#endregion

		#region Variables
        private static Log _log;
		#endregion

		#region Methods
		/// <summary>
		/// Returns true if any of the given modules has a license row. It returns false for an
		/// empty module list or when the database holds no licenses. The license set is cached
		/// under "Licenses" with no expiry, so later changes are seen only after that entry leaves
		/// the cache.
		/// </summary>
		internal static bool IsModuleLicensed(HttpContext context, params LicenseModule[] modules)
		{
			DataRow[] licenses = null;
			try
			{
				//Do cache check
				DataSet licDs = (DataSet) context.Cache.Get("Licenses");
				if (licDs == null)
				{
					// insert it into the cache and then retreive it when needed
					Licensing.LicensingList ll = new Licensing.LicensingList();
					licDs = ll.Licenses;

					// An empty result is not cached, so every call queries again until a license
					// exists.
					if (licDs == null || licDs.Tables[0].Rows.Count < 1)
					{
                        _log.Write( LogLevel.WARN, "There are no licenses in the database.");
						return false;
					}

					_log.Write( LogLevel.DEBUG, "Adding License DataSet to the ASP.NET cache.");
					context.Cache.Insert("Licenses", licDs);
				}
				
				foreach(LicenseModule module in modules)
				{
					// The module's numeric value is spliced into the DataTable filter. For
					// example, a module with value 3 gives "MODULE_LIST_ID = 3".
					licenses = licDs.Tables[0].Select("MODULE_LIST_ID = " + (int) module);
					if (licenses.Length > 0)
					{
						return true;
					}
				}
				return false;

			}
			catch (Exception ex)
			{
			    _log.Write( LogLevel.ERROR, ex.Message, ex);
			    throw ex;
			}
		}

		/// <summary>
		/// Validates username/password.
		/// </summary>
		/// <param name="userName"></param>
		/// <param name="password"></param>
		/// <returns>user id if the username/password combo is correct.</returns>
		/// <exception cref="MercuryException">if the username/password combo
		/// is not correct.
		/// </exception>
		internal static int AuthenticateUser(string userName, string password)
		{
            int userID;
            byte[] encryptedPWD;
			try
			{
                // The procedure receives the encrypted bytes, never the plain-text password.
                encryptedPWD = Cryptography.Encrypt(password, Cryptography.EncryptionPasswordType.Default);

                // Add the parameters to the array to pass to the data access object.
                IDbDataParameter[] paramList = new IDbDataParameter[]
                                               {
                                                    DataAccess.CreateParameter(Database.MercuryData, "@iuser", userName),
                                                    DataAccess.CreateParameter(Database.MercuryData, "@passwd", encryptedPWD)
                                               };

                // Acutal Check 
                userID = (int)DataAccess.ExecuteScalar(Database.MercuryData, CommandType.StoredProcedure, "EmployeeLogin",
                                        paramList);
                return userID;
			}
			catch (Exception ex)
			{
                // Every failure is reported as invalid credentials. This includes a null result
                // from EmployeeLogin, which fails the int cast.
                throw new MercuryException(MercuryErrorCode.INVALID_SOAP_CREDENTIALS, ex);
			}
		}
        		
		/// <summary>
		/// Returns one Permission for each row whose WINDOW_ID is at least the smallest
		/// MercuryResource value; lower rows are skipped. The first pass counts matching rows to
		/// size the array, and the second pass fills it.
		/// </summary>
		internal static Permission[] GetUserPermissions(int userID)
		{
			try
			{

				DataSet ds = DataAccess.ExecuteDataset(Database.MercuryData, CommandType.StoredProcedure, "EmployeePermissions",
					DataAccess.CreateParameter(Database.MercuryData, "@id", userID));

				// Loop over the rows in the DataSet, count those with where the Window is
				// a MERCURY_RESOURCE
				int j=0;
                IEnumerator rowEnum = ds.Tables[0].Rows.GetEnumerator();
				int minValue = MinimumMercuryResourceEnumValue;
                
                while (rowEnum.MoveNext())
				{
					if ( (int)((DataRow)rowEnum.Current)["WINDOW_ID"] >= minValue)
						j++;
				}
				// Now create the permissions list
				Permission[] perms = new Permission[j];
				// Reset the enumerator so we can read through them again.
				rowEnum.Reset();
				// Reset restarts the enumerator. The second pass must use the same filter as the
				// count, or it runs past the array or leaves null slots.
				j = 0;
				while (rowEnum.MoveNext())
				{
					if ( (int)((DataRow)rowEnum.Current)["WINDOW_ID"] >= minValue)
					{
						Permission perm = new Permission();
						perm.MercuryResourceID = (MercuryResource)((DataRow)rowEnum.Current)["WINDOW_ID"];                        
                        // Only "A" and "X" are accepted. Any other level aborts the whole call.
                        switch ((string)(((DataRow)rowEnum.Current)["PERMISSION_LEVEL"]))
						{
							case "A":  perm.Access = PermissionLevel.ReadWrite;
								break;
							case "X":  perm.Access = PermissionLevel.NoAccess;
								break;
							default: throw new Exception();
						}
						perms[j++] = perm;
					}
				}
				return perms;
			}
			catch //pass database and convert it into soap exception.
			{
				// The underlying exception is dropped, and callers see only UNKNOWN_ERROR.
				throw new MercuryException(MercuryErrorCode.UNKNOWN_ERROR);
			}
		}

        internal static bool IsAdvantagePresent()
        {
            try
            {
                string sqlString = "SELECT SETTING_VALUE FROM CONFIG_SETTING WHERE NAME = 'SystemPresentInd'";
                // A missing row gives null, which Convert.ToInt32 turns into 0, so the result is
                // false. A non-numeric value throws and becomes DATABASE_ERROR.
                int UseAdvantage = Convert.ToInt32(DataAccess.ExecuteScalar(Database.MercuryData, CommandType.Text, sqlString, null));

                if (UseAdvantage == 1)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                throw new MercuryException(MercuryErrorCode.DATABASE_ERROR, ex);
            }
        }

		/// <summary>
		/// Gets the minimum value of the mercury resource enumeration.
		/// </summary> 
		static int MinimumMercuryResourceEnumValue
		{	
			get
			{
				// SortedList orders by the int key, so index 0 holds the smallest value. Two
				// members sharing a value would make Add throw, and an enum with no members makes
				// GetByIndex(0) throw. The value is recomputed on every access.
				SortedList slist = new SortedList();
				for (int i=0; i < Enum.GetValues(typeof(MercuryResource)).GetLength(0); i++)
					slist.Add((int)Enum.GetValues(typeof(MercuryResource)).GetValue(i), Enum.GetValues(typeof(MercuryResource)).GetValue(i));
				return (int)slist.GetByIndex(0);
			}
		}
		#endregion
	}
}
