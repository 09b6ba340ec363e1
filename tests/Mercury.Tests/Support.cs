/*
 * Shared helpers for the tests. Db opens connections and runs one parameterized scalar command per
 * call, and the employee helpers build on it. Soap builds a SOAP 1.1 envelope by hand, posts it to
 * a service's .asmx endpoint, and either returns the method's result element or throws SoapFault
 * with the fault text. RawXml lets a caller pass markup that Soap.Call writes without escaping.
 * Run finds the run folder from the environment and counts the nudges recorded in its log file.
 * The helpers keep no state between calls; only the database, the environment and the files they
 * read link them.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using CALBETEC.Mercury.Common;

namespace CALBETEC.Mercury.Tests
{
    /// <summary>
    /// Direct access to the test database through the SQL Server stand-in.
    /// </summary>
    internal static class Db
    {
        /// <summary>
        /// Builds an unopened connection to the given catalog on the local host with fixed test
        /// credentials. The caller opens and disposes it, as Scalar does through its using block.
        /// </summary>
        public static SqlConnection Connection(string catalog)
        {
            return new SqlConnection("server=127.0.0.1;database=" + catalog + ";user=test;pwd=test");
        }

        public static object Scalar(string catalog, string sql, params object[] nameValues)
        {
            using (SqlConnection connection = Connection(catalog))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                for (int i = 0; i < nameValues.Length; i += 2)
                {
                    // A null value is sent as DBNull.Value so that the parameter reaches the
                    // database as NULL rather than as a parameter with no value.
                    command.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
                }
                // The connection opens only after every parameter is bound, and the using blocks
                // dispose the command and the connection once the result is returned.
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Creates an employee with a login that is unique to this call; returns its id.
        /// </summary>
        public static int CreateEmployee(string login, string password, string firstName, string lastName)
        {
            // Stores the password only in its Cryptography.Encrypt form and reads the new id from
            // the RETURNING clause. Keeping the login unique is left to the caller, for example by
            // passing a Db.Unique name.
            return Convert.ToInt32(Scalar("CALBETEC",
                "INSERT INTO EMPLOYEE (LOGIN_NAME, PASSWORD, FIRST_NAME, LAST_NAME) VALUES (@login, @pwd, @first, @last) RETURNING EMPLOYEE_ID",
                "@login", login, "@pwd", Cryptography.Encrypt(password, Cryptography.EncryptionPasswordType.Default),
                "@first", firstName, "@last", lastName));
        }

        /// <summary>
        /// Creates the login unless it exists with that password, as an installation does for
        /// the system login the programs use.
        /// </summary>
        public static void EnsureEmployee(string login, string password)
        {
            // The row is inserted only when no row has both this login and this encrypted
            // password, so a repeat call adds nothing; a login that already exists with another
            // password gains a second row. The casts give the untyped parameters fixed column
            // types, and the login also fills both name columns. The scalar result is discarded.
            Scalar("CALBETEC",
                "INSERT INTO EMPLOYEE (LOGIN_NAME, PASSWORD, FIRST_NAME, LAST_NAME) SELECT @login::varchar, @pwd::bytea, @login::varchar, @login::varchar " +
                "WHERE NOT EXISTS (SELECT 1 FROM EMPLOYEE WHERE LOGIN_NAME = @login::varchar AND PASSWORD = @pwd::bytea)",
                "@login", login, "@pwd", Cryptography.Encrypt(password, Cryptography.EncryptionPasswordType.Default));
        }

        /// <summary>
        /// Appends the first 8 of the 32 hex digits of a new Guid, so "uda" becomes an 11-character
        /// name such as "uda" followed by eight hex digits.
        /// </summary>
        public static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }
    }

    /// <summary>
    /// Calls a web method of the running services over SOAP 1.1 and returns the result element.
    /// </summary>
    internal static class Soap
    {
        /// <summary>
        /// Call addresses a service as this base plus the service name plus ".asmx", so "UDA" is
        /// posted to UDA.asmx on the local host.
        /// </summary>
        public const string BaseUrl = "http://127.0.0.1:8080/";
        public const string Namespace = "http://calbetec.example/webservices/";

        /// <summary>
        /// Each name and value pair in nameValues becomes a child element of the method element, in
        /// the given order. ns is the service's own namespace and is used for the header, the body
        /// element, the SOAPAction and the result lookup.
        /// </summary>
        public static XmlElement Call(string service, string ns, string method, string user, string password, params object[] nameValues)
        {
            StringBuilder body = new StringBuilder();
            body.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Header>");
            // A null user sends an empty header, as for methods called without a login. A null
            // password leaves out only the Password element.
            if (user != null)
            {
                body.AppendFormat("<Authentication xmlns=\"{0}\"><Username>{1}</Username>{2}</Authentication>", ns, Escape(user),
                    password == null ? "" : "<Password>" + Escape(password) + "</Password>");
            }
            body.AppendFormat("</soap:Header><soap:Body><{0} xmlns=\"{1}\">", method, ns);
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                // Strings are escaped. Other values, such as ints or RawXml, are written through
                // ToString as they are, so RawXml markup nests inside the parameter element, for
                // example two string elements inside fileNames.
                body.AppendFormat("<{0}>{1}</{0}>", nameValues[i], nameValues[i + 1] is string ? Escape((string)nameValues[i + 1]) : nameValues[i + 1]);
            }
            body.AppendFormat("</{0}></soap:Body></soap:Envelope>", method);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(BaseUrl + service + ".asmx");
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            // The SOAPAction is the namespace and the method name joined directly and quoted, for
            // example the scheduler namespace followed by LoadTasks.
            request.Headers.Add("SOAPAction", "\"" + ns + method + "\"");
            byte[] bytes = Encoding.UTF8.GetBytes(body.ToString());
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }
            XmlDocument response = new XmlDocument();
            // A fault arrives with an error status, which GetResponse raises as a WebException.
            // When that exception carries a response, its body is loaded, and the document's whole
            // text, with the fault code and message run together, becomes the SoapFault message. A
            // WebException with no response, such as when nothing is listening, is not caught and
            // propagates as it is.
            try
            {
                using (WebResponse webResponse = request.GetResponse())
                {
                    response.Load(webResponse.GetResponseStream());
                }
            }
            catch (WebException ex) when (ex.Response != null)
            {
                response.Load(ex.Response.GetResponseStream());
                throw new SoapFault(response.InnerText);
            }
            XmlNamespaceManager names = new XmlNamespaceManager(response.NameTable);
            names.AddNamespace("s", ns);
            // Finds the element named method plus "Result" in ns anywhere in the response. It
            // returns null when there is none, as for a method with no return value.
            return (XmlElement)response.SelectSingleNode("//s:" + method + "Result", names);
        }

        private static string Escape(string text)
        {
            // SecurityElement.Escape replaces <, >, &, double quotes and apostrophes with entity
            // references.
            return System.Security.SecurityElement.Escape(text);
        }
    }

    /// <summary>
    /// A SOAP parameter value written as it is (an array's elements, an object's fields).
    /// </summary>
    internal class RawXml
    {
        private readonly string _xml;

        public RawXml(string xml)
        {
            _xml = xml;
        }

        /// <summary>
        /// Returns the markup unchanged. Call writes it without escaping because the value is not a
        /// string.
        /// </summary>
        public override string ToString()
        {
            return _xml;
        }
    }

    /// <summary>
    /// The run folder of the program's stand-ins.
    /// </summary>
    internal static class Run
    {
        /// <summary>
        /// Read once when the type is initialized. It comes from MERCURY_RUN, with a fixed
        /// temporary path as the fallback.
        /// </summary>
        public static readonly string Folder = Environment.GetEnvironmentVariable("MERCURY_RUN") ?? "/tmp/mercury-run";

        /// <summary>
        /// How many nudges of this kind ("UDA QueueFiles", "DP Nudge") the nudge stand-in has recorded.
        /// </summary>
        public static int Nudges(string kind)
        {
            // The log is the file named by MERCURY_NUDGE_LOG or nudge.log in the run folder. Lines
            // are matched by suffix, so a line ending in " UDA QueueFiles" counts for that kind,
            // and a missing log counts as zero.
            string log = Environment.GetEnvironmentVariable("MERCURY_NUDGE_LOG") ?? Path.Combine(Folder, "nudge.log");
            return File.Exists(log) ? File.ReadAllLines(log).Count(l => l.EndsWith(" " + kind)) : 0;
        }
    }

    /// <summary>
    /// Carries the text of a SOAP fault response so that tests can check its message.
    /// </summary>
    internal class SoapFault : Exception
    {
        public SoapFault(string message) : base(message)
        {
        }
    }
}
