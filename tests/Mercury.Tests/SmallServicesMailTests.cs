/*
 * Exercises the e-mail and fax queues in process: the managers merge XML data into XSL templates
 * and queue the message with its files, the data-access classes load due jobs and save edits under
 * an UPDATE_DATE check, and the managers retry and delete. The static constructor copies the
 * templates beside the test assembly before any test runs. Two tests call the SOAP services with a
 * login from SmallDb.Login and expect a null or "false" answer.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Components.Email;
using CALBETEC.Mercury.Components.Fax;
using Xunit;

namespace CALBETEC.Mercury.Tests
{
    /// <summary>
    /// The Email and Fax services (all licensed): tried at the managers and data-access classes
    /// their web methods call, with the data sets the web methods build.
    /// </summary>
    public class SmallServicesMailTests
    {
        /// <summary>
        /// Sent as the password of every SOAP call here, alongside a login from SmallDb.Login.
        /// </summary>
        private const string Password = "pw";

        /// <summary>
        /// Runs once before the first test; the source path climbs five directories from the test
        /// output folder to the web services project's template folder, so a changed output layout
        /// breaks it.
        /// </summary>
        static SmallServicesMailTests()
        {
            // The in-process managers look for the document-center templates next to this assembly.
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../CALBETEC.Mercury.WebServices/DocCenter/xsl");
            string target = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DocCenter", "xsl");
            Directory.CreateDirectory(target);
            foreach (string template in Directory.GetFiles(source, "*.xsl"))
            {
                // Overwriting lets later runs replace copies left by earlier ones.
                File.Copy(template, Path.Combine(target, Path.GetFileName(template)), true);
            }
        }

        [Fact]
        public void EmailsAreQueuedHandedToTheSenderUpdatedRetriedAndDeleted()
        {
            XmlElement mergeData = Xml("<Letter><Name>Ann</Name><Message>Your roses are on their way.</Message></Letter>");
            Attachment[] attachments = { new Attachment { FileName = "a.txt", Content = Encoding.ASCII.GetBytes("A") },
                new Attachment { FileName = "b.txt", Content = Encoding.ASCII.GetBytes("B") } };
            EmailManager manager = new EmailManager();
            EmailDataAccess emails = new EmailDataAccess();

            EmailDataSet now = NewEmail("ann@example.com");
            // The template is named without its .xsl extension; the merge writes BODY into the
            // passed row, which holds the Name element's text after "Dear".
            Assert.True(manager.SendEmail(now, mergeData, "EmailLetter", attachments));
            int nowID = now.EMAIL[0].EMAIL_ID;
            Assert.Contains("Dear Ann", now.EMAIL[0].BODY);
            EmailDataSet later = NewEmail("bob@example.com");
            // The same template named with its extension, scheduled a day ahead.
            Assert.True(manager.SendEmail(later, DateTime.Now.AddDays(1), mergeData, "EmailLetter.xsl", null));
            int laterID = later.EMAIL[0].EMAIL_ID;

            EmailDataSet jobs = emails.Load();
            // Load returns the e-mail due now but not tomorrow's, with its attachments ordered by
            // file name, and a second Load no longer returns it because the first left it Pending.
            Assert.Equal(new[] { nowID }, SmallDb.Column(jobs.EMAIL, "EMAIL_ID").Where(id => id == nowID || id == laterID));
            Assert.Equal(new[] { "a.txt", "b.txt" }, jobs.EMAIL_ATTACHMENT.Select("EMAIL_ID = " + nowID, "FILE_NAME").Select(a => (string)a["FILE_NAME"]));
            Assert.DoesNotContain(nowID, SmallDb.Column(emails.Load().EMAIL, "EMAIL_ID"));

            // UpdateEmailAddress refuses a pending e-mail as locked, and a stale UPDATE_DATE as out of sync.
            Assert.Equal((int)EmailDataAccess.EmailStatus.Pending, emails.LoadByEmailID(nowID).EMAIL[0].EMAIL_STATUS_ID);
            EmailDataSet stale = emails.LoadByEmailID(laterID);
            Assert.Equal((int)EmailDataAccess.EmailStatus.New, stale.EMAIL[0].EMAIL_STATUS_ID);
            // Moving UPDATE_DATE on by a second makes the copy loaded before it stale, so its Save
            // returns false and sets column errors, while a fresh copy saves.
            SmallDb.Execute("UPDATE EMAIL SET UPDATE_DATE = UPDATE_DATE + interval '1 second' WHERE EMAIL_ID = @id", "@id", laterID);
            stale.EMAIL[0].RECIPIENT_ADDRESS = "stale@example.com";
            Assert.False(emails.Save(stale));
            Assert.NotEmpty(MercuryDataComponentBase.RetrieveColumnErrors(stale.EMAIL));
            EmailDataSet current = emails.LoadByEmailID(laterID);
            current.EMAIL[0].RECIPIENT_ADDRESS = "robert@example.com";
            Assert.True(emails.Save(current));
            Assert.Equal("robert@example.com", emails.LoadByEmailID(laterID).EMAIL[0].RECIPIENT_ADDRESS);
            Assert.Empty(emails.LoadByEmailID(-1).EMAIL.Rows);

            // Retrying puts the e-mail back to New.
            Assert.True(manager.RetryEmail(nowID));
            Assert.Equal((int)EmailDataAccess.EmailStatus.New, emails.LoadByEmailID(nowID).EMAIL[0].EMAIL_STATUS_ID);
            // Deleting succeeds once, after which delete and retry both return false and the
            // attachment rows are gone.
            Assert.True(manager.DeleteEmail(nowID));
            Assert.False(manager.DeleteEmail(nowID));
            Assert.False(manager.RetryEmail(nowID));
            Assert.Equal(0, SmallDb.Insert("SELECT count(*)::int FROM EMAIL_ATTACHMENT WHERE EMAIL_ID = @id", "@id", nowID));
        }

        [Fact]
        public void EmailServiceDoesNothingWithoutItsLicence()
        {
            string login = SmallDb.Login();
            // Without the licence the load answers with no element and SendEmail with "false".
            Assert.Null(Soap.Call("Email", "http://florist.example/webservices/", "LoadEmailJobs", login, Password));
            Assert.Equal("false", Soap.Call("Email", "http://florist.example/webservices/", "SendEmail", login, Password,
                "emailData", new RawXml("")).InnerText);
        }

        [Fact]
        public void FaxesAreQueuedListedUpdatedRetriedAndDeleted()
        {
            XmlElement mergeData = Xml("<Cover><To>Ann</To><From>Rose Garden</From><Note>Order 12</Note></Cover>");
            FaxDocument[] documents = { new FaxDocument { FileName = "order.pdf", Content = Encoding.ASCII.GetBytes("PDF") } };
            FaxManager manager = new FaxManager();
            FaxDataAccess faxes = new FaxDataAccess();

            FaxDataSet now = NewFax("555-0100");
            // The cover text is written into DOCUMENT and begins with the To element's text.
            Assert.True(manager.SendFax(now, mergeData, "FaxCover", documents));
            int nowID = now.FAX[0].FAX_ID;
            Assert.StartsWith("To: Ann", now.FAX[0].DOCUMENT);
            FaxDataSet later = NewFax("555-0101");
            Assert.True(manager.SendFax(later, DateTime.Now.AddDays(1), mergeData, "FaxCover", null));
            int laterID = later.FAX[0].FAX_ID;

            FaxDataSet tasks = faxes.Load();
            // Unlike e-mail, the fax load also lists the fax scheduled for tomorrow, both in id
            // order.
            Assert.Equal(new[] { nowID, laterID }, SmallDb.Column(tasks.FAX, "FAX_ID").Where(id => id == nowID || id == laterID));
            Assert.Equal(new[] { "order.pdf" }, tasks.FAX_DOCUMENT.Select("FAX_ID = " + nowID).Select(d => (string)d["FILE_NAME"]));

            // UpdateFaxNumber refuses a fax in process (status 0) as locked, and a stale UPDATE_DATE as out of sync.
            SmallDb.Execute("UPDATE FAX SET FAX_STATUS_ID = 0 WHERE FAX_ID = @id", "@id", nowID);
            Assert.Equal(0, faxes.Load(nowID).FAX[0].FAX_STATUS_ID);
            FaxDataSet stale = faxes.Load(laterID);
            Assert.Equal((int)FaxDataAccess.FaxStatus.Waiting, stale.FAX[0].FAX_STATUS_ID);
            SmallDb.Execute("UPDATE FAX SET UPDATE_DATE = UPDATE_DATE + interval '1 second' WHERE FAX_ID = @id", "@id", laterID);
            stale.FAX[0].RECIPIENT_FAX_NUMBER = "555-0199";
            Assert.False(faxes.Save(stale));
            Assert.NotEmpty(MercuryDataComponentBase.RetrieveColumnErrors(stale.FAX));
            FaxDataSet current = faxes.Load(laterID);
            current.FAX[0].RECIPIENT_FAX_NUMBER = "555-0102";
            Assert.True(faxes.Save(current));
            Assert.Equal("555-0102", faxes.Load(laterID).FAX[0].RECIPIENT_FAX_NUMBER);
            Assert.Empty(faxes.Load(-1).FAX.Rows);

            // Retrying is refused while the fax is Waiting and allowed once it is Failed, which
            // puts it back to Waiting.
            Assert.False(manager.RetryFax(laterID));
            SmallDb.Execute("UPDATE FAX SET FAX_STATUS_ID = @failed WHERE FAX_ID = @id", "@failed", (int)FaxDataAccess.FaxStatus.Failed, "@id", laterID);
            Assert.True(manager.RetryFax(laterID));
            Assert.Equal((int)FaxDataAccess.FaxStatus.Waiting, faxes.Load(laterID).FAX[0].FAX_STATUS_ID);
            // Deleting succeeds once, and the fax's document rows go with it.
            Assert.True(manager.DeleteFax(nowID));
            Assert.False(manager.DeleteFax(nowID));
            Assert.Equal(0, SmallDb.Insert("SELECT count(*)::int FROM FAX_DOCUMENT WHERE FAX_ID = @id", "@id", nowID));
        }

        [Fact]
        public void FaxServiceDoesNothingWithoutItsLicence()
        {
            string login = SmallDb.Login();
            Assert.Null(Soap.Call("Fax", "http://fax.example/webservices/", "LoadFaxTasks", login, Password));
            Assert.Equal("false", Soap.Call("Fax", "http://fax.example/webservices/", "DeleteFax", login, Password, "faxID", 1).InnerText);
        }

        /// <summary>
        /// A data set with one new e-mail, built as Email.SendEmail builds it.
        /// </summary>
        private static EmailDataSet NewEmail(string recipient)
        {
            // Starts from Create so the row has the table's columns; CC and BCC are set to empty
            // strings.
            EmailDataSet ds = new EmailDataAccess().Create();
            EmailDataSet.EMAILRow row = ds.EMAIL.NewEMAILRow();
            row.RECIPIENT_ADDRESS = recipient;
            row.RECIPIENT_NAME = "Recipient";
            row.SENDER_ADDRESS = "shop@example.com";
            row.FROM_ALIAS = "The Shop";
            row.SUBJECT = "Your order";
            row.CC_ADDRESS = "";
            row.BCC_ADDRESS = "";
            row.DESCRIPTION = "Order mail";
            row.REFERENCE_NUMBER = Db.Unique("R");
            ds.EMAIL.AddEMAILRow(row);
            return ds;
        }

        /// <summary>
        /// A data set with one new fax, built as Fax.SendFax builds it.
        /// </summary>
        private static FaxDataSet NewFax(string number)
        {
            FaxDataSet ds = new FaxDataAccess().Create();
            FaxDataSet.FAXRow row = ds.FAX.NewFAXRow();
            row.RECIPIENT_FAX_NUMBER = number;
            row.RECIPIENT_NAME = "Recipient";
            row.SENDER_NAME = "The Shop";
            row.DESCRIPTION = "Order fax";
            row.REFERENCE_NUMBER = Db.Unique("R");
            ds.FAX.AddFAXRow(row);
            return ds;
        }

        /// <summary>
        /// Parses the text and returns its root element, used as the merge data.
        /// </summary>
        private static XmlElement Xml(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return document.DocumentElement;
        }
    }
}
