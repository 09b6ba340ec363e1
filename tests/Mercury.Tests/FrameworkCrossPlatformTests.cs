/*
 * Tests the Framework and CrossPlatform web services in two ways: over SOAP where a method answers
 * without a licence, and in-process where a method is refused, replaying its steps against the
 * same database and files. Each test instance creates its own employee in the constructor and uses
 * that login as the SOAP authentication header. The DataAccess and Private helpers go through
 * reflection, so internal data calls and private service helpers can be driven directly, and Count
 * reads a scalar as a long. Rows and files a test adds carry Db.Unique values and, where leftovers
 * would disturb other tests, are removed in finally blocks.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Web;
using System.Xml;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Validation;
using CALBETEC.Mercury.Components.Replication;
using CALBETEC.Mercury.WebServices;
using Xunit;

namespace CALBETEC.Mercury.Tests
{
    /// <summary>
    /// Framework over SOAP; CrossPlatform's SBE-licensed jobs behind the licence check, at what
    /// the web methods call (ReplicationManager, the direct database calls through
    /// DataAccess, the service's own helpers); CreateReport, which has no check, over SOAP.
    /// </summary>
    public class FrameworkCrossPlatformTests
    {
        /// <summary>
        /// Framework and CrossPlatform answer in different XML namespaces, so each SOAP call passes
        /// the one its service expects.
        /// </summary>
        private const string FrameworkNs = "http://webservices.example/";
        private const string CrossNs = "http://ftdi.com/webservices/";
        /// <summary>
        /// Climbs five levels up from the test output folder to the web services project, whose
        /// DocCenter files the transfer test writes and whose paths the FILE_INDEX checks compare.
        /// </summary>
        private static readonly string WebRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../CALBETEC.Mercury.WebServices"));
        /// <summary>
        /// The type is looked up by name because it is not public, and the DataAccess helper
        /// invokes its static methods.
        /// </summary>
        private static readonly Type DataAccessType = typeof(Database).Assembly.GetType("CALBETEC.Mercury.Common.Data.DataAccess");

        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own header login,
        /// created in the constructor with password pw.
        /// </summary>
        private readonly string _login = Db.Unique("fw");

        public FrameworkCrossPlatformTests()
        {
            Db.CreateEmployee(_login, "pw", "Fran", "Work");
        }

        /// <summary>
        /// Calls a static member of the internal DataAccess, as the web methods do.
        /// </summary>
        private static object DataAccess(string method, Type[] types, params object[] args)
        {
            try
            {
                // GetMethod matches by exact parameter types, so callers pass the Type array of
                // the overload they mean.
                return DataAccessType.GetMethod(method, types).Invoke(null, args);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrows the inner exception with its stack kept, so tests can assert on
                // SqlException itself instead of the reflection wrapper. The throw that follows is
                // never reached and only closes the catch path.
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        private static object Private(object target, string method, params object[] args)
        {
            // Finds a non-public instance or static method by name alone, so the name must be
            // unique. Unlike DataAccess, failures here surface wrapped in
            // TargetInvocationException.
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(target, args);
        }

        private static long Count(string sql, params object[] nameValues)
        {
            // Converting to long lets assertions compare COUNT results with long literals whatever
            // numeric type the provider returns.
            return Convert.ToInt64(Db.Scalar("CALBETEC", sql, nameValues));
        }

        private static ReplicationResult Replicate(string item, out bool configUpdate, out bool complete, out bool delay)
        {
            // Each call uses a new ReplicationManager and passes its three out flags straight
            // through.
            return new ReplicationManager().Replicate(item, out configUpdate, out complete, out delay);
        }

        private static ReplicationResult Replicate(string item)
        {
            // For callers that need only the status; the three flags are discarded.
            bool a, b, c;
            return Replicate(item, out a, out b, out c);
        }

        [Fact]
        public void AuthenticatesUsersAndLoadsTheirPermissions()
        {
            string login = Db.Unique("csr");
            int id = Db.CreateEmployee(login, "secret", "Cass", "Rep");
            // Adds window 500 at level A and window 501 at level X; the statement relies on the
            // column order of EMPLOYEE_PERMISSION.
            Db.Scalar("CALBETEC", "INSERT INTO EMPLOYEE_PERMISSION VALUES (@e, 500, 'A'), (@e, 501, 'X')", "@e", id);

            // AuthenticateUser returns the employee id as text, while a wrong user password and a
            // wrong header password both fault.
            Assert.Equal(id.ToString(), Soap.Call("Framework", FrameworkNs, "AuthenticateUser", _login, "pw", "userName", login, "password", "secret").InnerText);
            Assert.Throws<SoapFault>(() => Soap.Call("Framework", FrameworkNs, "AuthenticateUser", _login, "pw", "userName", login, "password", "wrong"));
            Assert.Throws<SoapFault>(() => Soap.Call("Framework", FrameworkNs, "AuthenticateUser", _login, "bad", "userName", login, "password", "secret"));
            // The system login's password matches only as written; a header without a password is invalid.
            Assert.Contains("not valid", Assert.Throws<SoapFault>(() => Soap.Call("Framework", FrameworkNs, "LoadPermissions", "SQUID_SYSTEM", "system_password_placeholder", "userID", id)).Message);
            Assert.Contains("not valid", Assert.Throws<SoapFault>(() => Soap.Call("Framework", FrameworkNs, "LoadPermissions", "SQUID_SYSTEM", null, "userID", id)).Message);

            // Window 500 is a window, not a resource: only window 501 (POSSale) comes back.
            XmlElement permissions = Soap.Call("Framework", FrameworkNs, "LoadPermissions", _login, "pw", "userID", id);
            // The level code X reaches the client as NoAccess.
            Assert.Equal(new[] { "POSSale NoAccess" }, permissions.ChildNodes.Cast<XmlElement>()
                .Select(p => p["MercuryResourceID"].InnerText + " " + p["Access"].InnerText));
        }

        [Fact]
        public void UserLicencesAreRefusedWithoutVerifiedLicenceRows()
        {
            string application = Db.Unique("App");
            // A fresh application name has no licence rows, so both requesting and releasing a
            // licence answer false.
            Assert.Equal("false", Soap.Call("Framework", FrameworkNs, "RequestUserLicense", _login, "pw", "applicationName", application).InnerText);
            Assert.Equal("false", Soap.Call("Framework", FrameworkNs, "ReleaseUserLicense", _login, "pw", "applicationName", application).InnerText);
            Assert.NotNull(Soap.Call("Framework", FrameworkNs, "GetLicenseConfiguration", _login, "pw"));
        }

        [Fact]
        public void LoadConfigurationIsRefusedOverSoapAndLoadsItsGroupsBehindTheCheck()
        {
            // Over SOAP the method is refused with a fault whose message mentions loading; the
            // check ignores case through ToLower.
            SoapFault fault = Assert.Throws<SoapFault>(() => Soap.Call("Framework", FrameworkNs, "LoadConfiguration", _login, "pw",
                "configGroups", new RawXml("<ConfigurationGroup>Email</ConfigurationGroup>")));
            Assert.Contains("loading", fault.Message.ToLower());

            string email = Db.Unique("EmailSetting"), fax = Db.Unique("FaxSetting");
            // Adds one setting in group 1 and one in group 2, with unique names so the filter
            // below ignores other rows; the finally block deletes them.
            Db.Scalar("CALBETEC", "INSERT INTO CONFIG_SETTING VALUES (1, @e, 'smtp'), (2, @f, 'modem')", "@e", email, "@f", fax);
            try
            {
                // What LoadConfiguration does per group once licensed.
                ConfigDataSet merged = new ConfigDataSet();
                foreach (ConfigurationGroup group in new[] { ConfigurationGroup.Email, ConfigurationGroup.Fax })
                {
                    // Each group gets a separate dataset, filled by ConfigSettingLoad with the
                    // group's integer value as @configGroupID.
                    ConfigDataSet cds = new ConfigDataSet();
                    DataAccess("ExecuteDataset", new[] { typeof(Database), typeof(CommandType), typeof(string), typeof(DataSet), typeof(IDbDataParameter[]) },
                        Database.Mercury, CommandType.StoredProcedure, "ConfigSettingLoad", cds, new[] {
                            (IDbDataParameter)DataAccess("CreateParameter", new[] { typeof(Database), typeof(string), typeof(object) }, Database.Mercury, "@configGroupID", Convert.ToInt32(group)) });
                    // Merge gathers each group's CONFIG_SETTING rows into one table.
                    merged.Merge(cds.CONFIG_SETTING);
                }
                // Passes only when Email and Fax convert to group ids 1 and 2. Ordering by group
                // id gives a fixed string, 1 smtp then 2 modem.
                Assert.Equal("1 smtp|2 modem", string.Join("|", merged.CONFIG_SETTING.Cast<ConfigDataSet.CONFIG_SETTINGRow>()
                    .Where(r => r.NAME == email || r.NAME == fax).OrderBy(r => r.CONFIG_GROUP_ID).Select(r => r.CONFIG_GROUP_ID + " " + r.SETTING_VALUE)));
            }
            finally
            {
                Db.Scalar("CALBETEC", "DELETE FROM CONFIG_SETTING WHERE NAME IN (@e, @f)", "@e", email, "@f", fax);
            }
        }

        [Fact]
        public void ConfigUpdatesNudgeQueueAndClearAndStoresAreListed()
        {
            // Each entry is a Run.Nudges label. Counts are read before and after the call, so only
            // an increase is asserted, not an exact number.
            string[] nudges = { "CP2 ConfigureCp2", "PLLS ReloadPllConfiguration", "CP2 FloristSemaphoreOn", "CP2 FloristSemaphoreOff" };
            int[] before = nudges.Select(Run.Nudges).ToArray();
            string queued = "SELECT COUNT(*) FROM UDA_QUEUE WHERE UDA_TRANSFER_TYP_ID = @t";
            // Records queue sizes for transfer types 1 and 2 before the notification, for
            // comparison after it.
            long enterprise = Count(queued, "@t", 1), zip = Count(queued, "@t", 2);
            // COALESCE gives 0 on an empty FILE_INDEX, so the later join matches only rows added
            // after this point.
            int lastFile = Convert.ToInt32(Db.Scalar("CALBETEC", "SELECT COALESCE(MAX(FILE_INDEX_ID), 0) FROM FILE_INDEX"));

            // Builds one ConfigUpdateType element per enum name, so every update type is sent in
            // the single notification.
            string all = string.Concat(Enum.GetNames(typeof(ConfigUpdateType)).Select(n => "<ConfigUpdateType>" + n + "</ConfigUpdateType>"));
            // The assertion expects no result element from the notification.
            Assert.Null(Soap.Call("Framework", FrameworkNs, "ConfigUpdateNotification", _login, "pw", "configUpdateTypes", new RawXml(all)));

            for (int i = 0; i < nudges.Length; i++)
            {
                // The label is passed as the failure message, naming the nudge that did not fire.
                Assert.True(Run.Nudges(nudges[i]) > before[i], nudges[i]);
            }
            Assert.True(Count(queued, "@t", 1) > enterprise);
            Assert.True(Count(queued, "@t", 2) > zip);
            // The template list file, queued as DocCenterTemplates (3) under its file group.
            Assert.True(Count("SELECT COUNT(*) FROM FILE_INDEX f JOIN UDA_QUEUE q ON q.REF_ID = f.FILE_GROUP_ID AND q.UDA_TRANSFER_TYP_ID = 3 " +
                "WHERE f.FILE_INDEX_ID > @last AND f.PHYSICAL_FILE_NAME = @path", "@last", lastFile, "@path", WebRoot + "/\\DocCenter\\DOC.XML") >= 1);

            string name1 = Db.Unique("Shop"), name2 = Db.Unique("Shop");
            // Next excludes its upper bound, so id1 + 1 is at most int.MaxValue / 2 and cannot
            // overflow.
            int id1 = new Random().Next(1000000, int.MaxValue / 2);
            Db.Scalar("CALBETEC", "INSERT INTO STORE VALUES (@a, @n1), (@b, @n2)", "@a", id1, "@n1", name1, "@b", id1 + 1, "@n2", name2);
            XmlElement stores = Soap.Call("Framework", FrameworkNs, "GetStoreList", _login, "pw");
            // Store names are read from the NAME child of each Store element. The list may hold
            // other stores, so only containment is checked.
            string[] names = stores.GetElementsByTagName("Store").Cast<XmlElement>().Select(s => s["NAME"].InnerText).ToArray();
            Assert.Contains(name1, names);
            Assert.Contains(name2, names);
        }

        [Fact]
        public void SetupVerificationPassesAndRaisesTheProcedureErrorsInTheCodesForm()
        {
            // The one-argument CreateParameter returns a bare parameter, filled here as an
            // 8000-character varchar output named @ReturnValue.
            SqlParameter returnParameter = (SqlParameter)DataAccess("CreateParameter", new[] { typeof(Database) }, Database.Mercury);
            returnParameter.Direction = ParameterDirection.Output;
            returnParameter.ParameterName = "@ReturnValue";
            returnParameter.SqlDbType = SqlDbType.VarChar;
            returnParameter.Size = 8000;
            Type[] types = { typeof(Database), typeof(CommandType), typeof(string), typeof(IDbDataParameter[]) };
            DataAccess("ExecuteNonQuery", types, Database.Mercury, CommandType.StoredProcedure, "MercurySetupVerificationRequest", new IDbDataParameter[] { returnParameter });
            // The procedure reports a correct setup by writing OK to the output parameter.
            Assert.Equal("OK", returnParameter.Value);

            string login = Db.Unique("role");
            int id = Db.CreateEmployee(login, "pw", "Ro", "Le");
            // Level Q on window 501 is not a known level, so the verification procedure raises an
            // error instead of answering.
            Db.Scalar("CALBETEC", "INSERT INTO EMPLOYEE_PERMISSION VALUES (@e, 501, 'Q')", "@e", id);
            try
            {
                // Reuses the same parameter object; because DataAccess unwraps the reflection
                // exception, SqlException is caught directly.
                SqlException ex = Assert.Throws<SqlException>(() => DataAccess("ExecuteNonQuery", types, Database.Mercury, CommandType.StoredProcedure,
                    "MercurySetupVerificationRequest", new IDbDataParameter[] { returnParameter }));
                // The first error's text joins the level, the window and the offending login in
                // the form the procedure raises.
                Assert.Equal("Unknown permission level Q for window 501\u00FF" + login, ex.Errors[0].Message);
            }
            finally
            {
                // Without this, the leftover Q row would make the first verification call fail in
                // later runs.
                Db.Scalar("CALBETEC", "DELETE FROM EMPLOYEE_PERMISSION WHERE EMPLOYEE_ID = @e", "@e", id);
            }
        }

        [Fact]
        public void ReplicateIsRefusedOverSoap()
        {
            // The blob is sent as a plain string. The refusal comes back as false, with the reason
            // in the sibling results element.
            XmlElement result = Soap.Call("CrossPlatform", CrossNs, "Replicate", _login, "pw", "dataBlob", "<DATA><DATA_ITEM TYPE=\"TAX_CODE\" KEY=\"x\"/></DATA>");
            Assert.Equal("false", result.InnerText);
            Assert.Contains("No Licensing exists for Replication", result.ParentNode["results"].InnerText);
        }

        [Fact]
        public void ReplicatesTheDataItemsOfABlob()
        {
            string login = Db.Unique("old");
            // This employee's login is the one the replicated EMPLOYEE item carries, so the item
            // is applied to it.
            int employee = Db.CreateEmployee(login, "pw", "Old", "Name");
            string employeeKey = Db.Unique("E"), saleKey = Db.Unique("S");
            // A random customer id lets the sale lookup below find this test's row only.
            int customer = new Random().Next(1000000, int.MaxValue);
            string blob = "<REPLICATION>" +
                "<DATA_ITEM TYPE=\"EMPLOYEE\" KEY=\"" + employeeKey + "\"><LOGIN_NAME>" + login + "</LOGIN_NAME><FIRST_NAME>New</FIRST_NAME><LAST_NAME>Person</LAST_NAME></DATA_ITEM>" +
                "<DATA_ITEM TYPE=\"SALE\" KEY=\"" + saleKey + "\"><CUST_ID>" + customer + "</CUST_ID><STORE_ID>1</STORE_ID><SALE_DATE>2026-12-01T10:00:00</SALE_DATE>" +
                "<SALE_AMT>42.50</SALE_AMT><TAX_AMT>2.50</TAX_AMT></DATA_ITEM></REPLICATION>";

            // The web method copies each DATA_ITEM out of the blob and hands it to the manager.
            XmlDocument document = new XmlDocument();
            document.LoadXml(blob);
            // Hands each DATA_ITEM to the manager as its own OuterXml, as the web method does.
            // Each result reads the status, then the configUpdate, complete and delay flags.
            var results = document.GetElementsByTagName("DATA_ITEM").Cast<XmlElement>().Select(item =>
            {
                bool configUpdate, complete, delay;
                ReplicationResult r = Replicate(item.OuterXml, out configUpdate, out complete, out delay);
                return r.Status + " " + configUpdate + " " + complete + " " + delay;
            }).ToArray();
            // The employee item sets no flags, while the sale item reports complete and delay.
            Assert.Equal(new[] { "Success False False False", "Success False True True" }, results);

            // The replicated names replaced Old Name on the employee matched by LOGIN_NAME.
            Assert.Equal("New Person", Db.Scalar("CALBETEC", "SELECT FIRST_NAME || ' ' || LAST_NAME FROM EMPLOYEE WHERE EMPLOYEE_ID = @e", "@e", employee));
            // REPL_ITEM maps the item's source key to the Mercury id it was applied to.
            Assert.Equal(employee, Convert.ToInt32(Db.Scalar("CALBETEC", "SELECT MERCURY_ID FROM REPL_ITEM WHERE ITEM_TYPE = 'EMPLOYEE' AND SOURCE_KEY = @k", "@k", employeeKey)));
            // The sale is found through its REPL_ITEM mapping plus the random customer id, and its
            // amount keeps the blob's 42.50.
            Assert.Equal(42.50m, Convert.ToDecimal(Db.Scalar("CALBETEC",
                "SELECT s.SALE_AMT FROM SALE s JOIN REPL_ITEM r ON r.MERCURY_ID = s.ID AND r.ITEM_TYPE = 'SALE' WHERE r.SOURCE_KEY = @k AND s.CUST_ID = @c", "@k", saleKey, "@c", customer)));

            // An employee no Mercury login matches fails, and nothing is recorded for it.
            string missing = Db.Unique("E");
            // The login comes from Db.Unique, so no employee can match it.
            ReplicationResult failed = Replicate("<DATA_ITEM TYPE=\"EMPLOYEE\" KEY=\"" + missing + "\"><LOGIN_NAME>" + Db.Unique("nobody") + "</LOGIN_NAME></DATA_ITEM>");
            Assert.Equal(ReplicationResult.ReplicationResultStatus.Failure, failed.Status);
            Assert.Equal(0L, Count("SELECT COUNT(*) FROM REPL_ITEM WHERE SOURCE_KEY = @k", "@k", missing));
        }

        [Fact]
        public void TransferredFilesAreCheckedWrittenAndTheTemplateListIsQueued()
        {
            string tag = Db.Unique("T");
            // Unique names keep this test's files apart from others in the shared DocCenter
            // folders.
            string cover = tag + "_Cover.cov";
            // The incoming list holds an old fax cover entry and one letter named by the tag. The
            // rewrite below drops the former and adds an entry for the new cover file.
            string docXml = "<MDDG_DATA><MDDG_DOCUMENT><DOC_TYPE>Fax Cover Letter</DOC_TYPE><DOC_NAME>Old cover</DOC_NAME></MDDG_DOCUMENT>" +
                "<MDDG_DOCUMENT><DOC_TYPE>Letter</DOC_TYPE><DOC_NAME>" + tag + "</DOC_NAME></MDDG_DOCUMENT></MDDG_DATA>";
            // Sends one file of each type the test routes: XSL to the xsl folder, Image to images,
            // and Normal DOC.XML to the DocCenter root.
            TransferFile[] files =
            {
                new TransferFile { Name = cover, Type = TransferFile.TransferFileType.XSL, Data = Encoding.ASCII.GetBytes("<cover/>") },
                new TransferFile { Name = tag + ".gif", Type = TransferFile.TransferFileType.Image, Data = new byte[] { 71, 73, 70 } },
                new TransferFile { Name = "DOC.XML", Type = TransferFile.TransferFileType.Normal, Data = Encoding.ASCII.GetBytes(docXml) },
            };
            // Built with the same separators as the path passed to the FILE_INDEX query, which
            // compares PHYSICAL_FILE_NAME as exact text.
            string docCenter = WebRoot + "/\\" + new GeneralSystemConfiguration().DocCenterFolderName;
            string docXmlPath = docCenter + "\\DOC.XML";
            string[] written = { docCenter + "\\xsl\\" + cover, docCenter + "\\images\\" + files[1].Name, docXmlPath };
            // Keeps the existing list so the finally block can put it back after the test
            // overwrites it.
            byte[] oldDocXml = File.Exists(docXmlPath) ? File.ReadAllBytes(docXmlPath) : null;

            // The UDA service the helper calls in-process reads its request context.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/CrossPlatform.asmx", ""), new HttpResponse(new StringWriter()));
            CrossPlatform service = new CrossPlatform();
            // The header is set on the object as a SOAP call would set it.
            service.Authentication = new Authentication { Username = _login, Password = "pw" };
            // Only FILE_INDEX rows above this id count in the final check.
            int lastFile = Convert.ToInt32(Db.Scalar("CALBETEC", "SELECT COALESCE(MAX(FILE_INDEX_ID), 0) FROM FILE_INDEX"));
            try
            {
                // TransferFiles' steps per file, once licensed: CRC check, folder, write; DOC.XML
                // is rewritten with the cover letters first and queued for the UDA after.
                string[] folders = { "", "images", "template", "xsl" };
                for (int i = 0; i < files.Length; i++)
                {
                    TransferFile file = files[i];
                    // The folders array is indexed by the TransferFileType value, so its order
                    // must follow that enum, and the assertion against written fails on any
                    // mismatch. Normal maps to the empty name and stays in the DocCenter root.
                    string folder = docCenter + (folders[(int)file.Type].Length > 0 ? "\\" + folders[(int)file.Type] : "");
                    Directory.CreateDirectory(folder);
                    string path = folder + "\\" + file.Name;
                    Assert.Equal(path, written[i]);
                    // Each target path must pass the containment check for its own folder before
                    // it is written.
                    Assert.True((bool)Private(service, "IsPathInsideFolder", path, folder));
                    if (file.Name == "DOC.XML")
                    {
                        // The array carries the bytes in and out. The helper replaces args[0] with
                        // the rewritten list, and reflection copies it back into the array.
                        object[] args = { file.Data, docCenter };
                        Private(service, "ProcessDocumentListForFaxCoverLetters", args);
                        file.Data = (byte[])args[0];
                    }
                    File.WriteAllBytes(path, file.Data);
                }
                // A path that climbs out of xsl with .. segments is reported as outside it.
                Assert.False((bool)Private(service, "IsPathInsideFolder", docCenter + "\\xsl\\..\\..\\" + tag, docCenter + "\\xsl"));
                // Queues the written DOC.XML for transfer; the final assertion finds exactly one
                // matching FILE_INDEX row queued as type 4.
                Private(service, "PublishTemplateListFile", docXmlPath);

                Assert.Equal("<cover/>", File.ReadAllText(WebRoot + "/DocCenter/xsl/" + cover));
                Assert.Equal(3, File.ReadAllBytes(WebRoot + "/DocCenter/images/" + files[1].Name).Length);
                XmlDocument list = new XmlDocument();
                list.Load(WebRoot + "/DocCenter/DOC.XML");
                Assert.Equal(0, list.SelectNodes("//MDDG_DOCUMENT[DOC_NAME='Old cover']").Count);
                Assert.Equal(1, list.SelectNodes("//MDDG_DOCUMENT[DOC_NAME='" + tag + "']").Count);
                // The added cover entry is named by the tag plus Cover and typed Fax Cover Letter.
                Assert.Equal("Fax Cover Letter", list.SelectSingleNode("//MDDG_DOCUMENT[DOC_NAME='" + tag + " Cover']/DOC_TYPE").InnerText);
                Assert.Equal(1L, Count("SELECT COUNT(*) FROM FILE_INDEX f JOIN UDA_QUEUE q ON q.REF_ID = f.FILE_GROUP_ID AND q.UDA_TRANSFER_TYP_ID = 4 " +
                    "WHERE f.FILE_INDEX_ID > @last AND f.PHYSICAL_FILE_NAME = @path", "@last", lastFile, "@path", docXmlPath));
            }
            finally
            {
                HttpContext.Current = null;
                // Deletes each written file; File.Delete does nothing for a file that does not
                // exist.
                foreach (string path in written)
                {
                    File.Delete(path);
                }
                if (oldDocXml != null)
                {
                    File.WriteAllBytes(docXmlPath, oldDocXml);
                }
                // The images folder is removed only when empty, so any other files kept there
                // stay.
                if (Directory.Exists(WebRoot + "/DocCenter/images") && !Directory.EnumerateFileSystemEntries(WebRoot + "/DocCenter/images").Any())
                {
                    Directory.Delete(WebRoot + "/DocCenter/images");
                }
            }
        }

        [Fact]
        public void ReportsListTheMergedItemsAndConvertedSalesThenEmptyTheStatistics()
        {
            string login = Db.Unique("rep");
            Db.CreateEmployee(login, "pw", "Re", "Port");
            string tag = Db.Unique("R");
            // Five items that should succeed, then one sale whose amount is not a number.
            string[] items =
            {
                "<DATA_ITEM TYPE=\"EMPLOYEE\" KEY=\"" + tag + "E\"><LOGIN_NAME>" + login + "</LOGIN_NAME><FIRST_NAME>Re</FIRST_NAME><LAST_NAME>Port</LAST_NAME></DATA_ITEM>",
                "<DATA_ITEM TYPE=\"PRODUCT\" KEY=\"" + tag + "P\"><STORE_ID>1</STORE_ID><PROD_CODE>" + tag + "</PROD_CODE><DESCRIPTION>Roses</DESCRIPTION><PRICE>49.99</PRICE></DATA_ITEM>",
                "<DATA_ITEM TYPE=\"TAX_CODE\" KEY=\"" + tag + "T\"><TAX_CODE>" + tag + "</TAX_CODE><DESCRIPTION>State</DESCRIPTION><TAX_RATE>0.0625</TAX_RATE></DATA_ITEM>",
                "<DATA_ITEM TYPE=\"CUSTOMER_CATEGORY\" KEY=\"" + tag + "C\"><NAME>" + tag + "</NAME></DATA_ITEM>",
                "<DATA_ITEM TYPE=\"SALE\" KEY=\"" + tag + "S\"><CUST_ID>1</CUST_ID><STORE_ID>1</STORE_ID><SALE_DATE>2026-12-01</SALE_DATE><SALE_AMT>10.00</SALE_AMT></DATA_ITEM>",
                "<DATA_ITEM TYPE=\"SALE\" KEY=\"" + tag + "F\"><CUST_ID>1</CUST_ID><STORE_ID>1</STORE_ID><SALE_DATE>2026-12-01</SALE_DATE><SALE_AMT>ten</SALE_AMT></DATA_ITEM>",
            };
            ReplicationResult[] replicated = items.Select(i => Replicate(i)).ToArray();
            // Only the last item, whose amount is ten, fails.
            Assert.Equal("Success Success Success Success Success Failure", string.Join(" ", replicated.Select(r => r.Status)));

            // Gives, per report, the text a line must contain: the item keys for the merge reports
            // and the failed count for ConvertedSales.
            string[] expected = { tag + "E", tag + "P", tag + "T", tag + "C", " failed 1" };
            string[] reports = { "MergedEmployees", "MergedProducts", "MergedTaxCodes", "MergedCustomerCategories", "ConvertedSales" };
            for (int i = 0; i < reports.Length; i++)
            {
                XmlElement result = Soap.Call("CrossPlatform", CrossNs, "CreateReport", _login, "pw", "reportType", reports[i]);
                Assert.Equal("true", result.InnerText);
                // The report is laid out for 80 columns, so each matched line must fit within 80
                // characters.
                Assert.Equal("80", result.ParentNode["columnSize"].InnerText);
                // The report arrives base64 encoded; it is decoded as ASCII and split into lines
                // on Environment.NewLine.
                string[] lines = Encoding.ASCII.GetString(Convert.FromBase64String(result.ParentNode["report"].InnerText)).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                Assert.Contains(lines, l => l.Contains(expected[i]) && l.Length <= 80);
                // Index 4 is ConvertedSales, whose failure line pairs the item key with the
                // message the manager returned for the failed sale.
                if (i == 4)
                {
                    // The failure's reason is the database's one-line message.
                    Assert.Contains(lines, l => l == "Failed " + tag + "F: " + replicated[5].DetailedResultMessage);
                }
            }
            // Once the five reports are made, both statistics tables are empty.
            Assert.Equal(0L, Count("SELECT (SELECT COUNT(*) FROM REPL_STATS_TOTALS) + (SELECT COUNT(*) FROM REPL_STATS_FAILED)"));
        }
        }
}
