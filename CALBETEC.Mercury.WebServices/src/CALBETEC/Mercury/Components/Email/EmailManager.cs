using System;
using System.Data;
using System.Xml;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.Email
{
    /// <summary>
    /// Queues e-mails for the mail sender, and deletes or requeues them.
    /// </summary>
    public class EmailManager : MercuryDataComponentBase
    {
        private const string DELETE_SQL = "DELETE FROM EMAIL WHERE EMAIL_ID = @emailID";

        private const string RETRY_SQL = "UPDATE EMAIL SET EMAIL_STATUS_ID = @new, SEND_DATE = localtimestamp, UPDATE_DATE = " +
            JobStore.NEW_STAMP + " WHERE EMAIL_ID = @emailID";

        public EmailManager() : base(Database.Mercury)
        {
        }

        /// <summary>
        /// Queues the new e-mails of the data set to be sent now; see the overload with a send date.
        /// </summary>
        public bool SendEmail(EmailDataSet email, XmlElement mergeData, string templateName, Attachment[] attachments)
        {
            return SendEmail(email, DateTime.Now, mergeData, templateName, attachments);
        }

        /// <summary>
        /// Merges mergeData into the document-center template templateName as the body of each new
        /// e-mail of the data set, adds the attachments to each, and stores them for the mail sender
        /// to send from sendDate on. False when they could not be stored.
        /// </summary>
        public bool SendEmail(EmailDataSet email, DateTime sendDate, XmlElement mergeData, string templateName, Attachment[] attachments)
        {
            string body = TemplateMerger.Merge(templateName, mergeData);
            foreach (EmailDataSet.EMAILRow row in email.EMAIL.Rows)
            {
                if (row.RowState == DataRowState.Added)
                {
                    row.BODY = body;
                    row.SEND_DATE = sendDate;
                    row.EMAIL_STATUS_ID = (int)EmailDataAccess.EmailStatus.New;
                    foreach (Attachment attachment in attachments ?? new Attachment[0])
                    {
                        email.EMAIL_ATTACHMENT.AddEMAIL_ATTACHMENTRow(row.EMAIL_ID, attachment.FileName, attachment.Content);
                    }
                }
            }
            return new EmailDataAccess().Save(email);
        }

        /// <summary>
        /// Deletes the e-mail and its attachments; false when there is no such e-mail.
        /// </summary>
        public bool DeleteEmail(int emailID)
        {
            return DataAccess.ExecuteNonQuery(Database, CommandType.Text, DELETE_SQL,
                DataAccess.CreateParameter(Database, "@emailID", emailID)) == 1;
        }

        /// <summary>
        /// Makes the e-mail new again, to be sent now; false when there is no such e-mail.
        /// </summary>
        public bool RetryEmail(int emailID)
        {
            // New is boxed: a constant 0 would pick the CreateParameter overload that takes a DbType.
            return DataAccess.ExecuteNonQuery(Database, CommandType.Text, RETRY_SQL,
                DataAccess.CreateParameter(Database, "@new", (object)(int)EmailDataAccess.EmailStatus.New),
                DataAccess.CreateParameter(Database, "@emailID", emailID)) == 1;
        }
    }
}
