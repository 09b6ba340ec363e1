using System;
using System.Data;
using System.Text;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.Email
{
    /// <summary>
    /// The EMAIL table: the e-mails waiting for the mail sender, with their attachments. UPDATE_DATE
    /// is the concurrency stamp: a save changes only rows whose stamp is still the loaded one.
    /// </summary>
    public class EmailDataAccess : MercuryDataComponentBase
    {
        /// <summary>
        /// EMAIL_STATUS_ID values.
        /// </summary>
        public enum EmailStatus
        {
            /// <summary>Waiting for its send date.</summary>
            New = 0,
            /// <summary>Handed to the mail sender.</summary>
            Pending = 1,
            /// <summary>The mail sender cannot tell whether it went out.</summary>
            Unknown = 2
        }

        private static readonly JobStore Store = new JobStore(Database.Mercury, "EMAIL", "EMAIL_ID",
            new string[] { "EMAIL_STATUS_ID", "RECIPIENT_ADDRESS", "RECIPIENT_NAME", "SENDER_ADDRESS", "FROM_ALIAS", "SUBJECT",
                "CC_ADDRESS", "BCC_ADDRESS", "DESCRIPTION", "REFERENCE_NUMBER", "BODY", "SEND_DATE" }, "EMAIL_ATTACHMENT");

        private static readonly string LOAD_JOBS_SQL = "UPDATE EMAIL SET EMAIL_STATUS_ID = @pending, UPDATE_DATE = " + JobStore.NEW_STAMP +
            " WHERE EMAIL_STATUS_ID = @new AND SEND_DATE <= localtimestamp RETURNING " + Store.Columns;

        private const string LOAD_ATTACHMENTS_SQL = "SELECT EMAIL_ID, FILE_NAME, CONTENT FROM EMAIL_ATTACHMENT WHERE EMAIL_ID IN (";

        private static readonly string LOAD_BY_ID_SQL = "SELECT " + Store.Columns + " FROM EMAIL WHERE EMAIL_ID = @emailID";

        public EmailDataAccess() : base(Database.Mercury)
        {
        }

        /// <summary>
        /// An empty data set for new e-mails.
        /// </summary>
        public EmailDataSet Create()
        {
            return new EmailDataSet();
        }

        /// <summary>
        /// Hands the new e-mails whose send date has come to the mail sender: they become pending
        /// and are returned with their attachments.
        /// </summary>
        public EmailDataSet Load()
        {
            EmailDataSet ds = new EmailDataSet();
            using (MercuryDataTransaction transaction = DataAccess.CreateTransaction(Database))
            {
                // New is boxed: a constant 0 would pick the CreateParameter overload that takes a DbType.
                DataAccess.ExecuteDataset(transaction, CommandType.Text, LOAD_JOBS_SQL, ds,
                    DataAccess.CreateParameter(Database, "@pending", (int)EmailStatus.Pending),
                    DataAccess.CreateParameter(Database, "@new", (object)(int)EmailStatus.New));
                if (ds.EMAIL.Rows.Count > 0)
                {
                    StringBuilder sql = new StringBuilder(LOAD_ATTACHMENTS_SQL);
                    IDbDataParameter[] ids = new IDbDataParameter[ds.EMAIL.Rows.Count];
                    for (int i = 0; i < ids.Length; i++)
                    {
                        sql.Append(i == 0 ? "@id" : ", @id").Append(i);
                        ids[i] = DataAccess.CreateParameter(Database, "@id" + i, ds.EMAIL[i].EMAIL_ID);
                    }
                    DataTable attachments = DataAccess.ExecuteDataset(transaction, CommandType.Text, sql.Append(")").ToString(), ids).Tables[0];
                    attachments.TableName = ds.EMAIL_ATTACHMENT.TableName;
                    ds.Merge(attachments);
                }
                transaction.Commit();
            }
            ds.AcceptChanges();
            return ds;
        }

        /// <summary>
        /// The e-mail with this id; an empty EMAIL table when there is none.
        /// </summary>
        public EmailDataSet LoadByEmailID(int emailID)
        {
            EmailDataSet ds = new EmailDataSet();
            DataAccess.ExecuteDataset(Database, CommandType.Text, LOAD_BY_ID_SQL, ds,
                DataAccess.CreateParameter(Database, "@emailID", emailID));
            return ds;
        }

        /// <summary>
        /// Stores the new e-mails (with their new attachments) and the changed ones, all or none.
        /// A changed e-mail whose UPDATE_DATE is no longer the stored one gets a column error on
        /// UPDATE_DATE and the result is false.
        /// </summary>
        public bool Save(EmailDataSet ds)
        {
            return Store.Save(ds.EMAIL, ds.EMAIL_ATTACHMENT);
        }
    }
}
