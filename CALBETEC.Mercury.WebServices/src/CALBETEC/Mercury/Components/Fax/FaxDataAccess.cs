using System;
using System.Data;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;
using CALBETEC.Mercury.Components.Email;

namespace CALBETEC.Mercury.Components.Fax
{
    /// <summary>
    /// The FAX table: the faxes of the fax sender, with their documents. UPDATE_DATE is the
    /// concurrency stamp: a save changes only rows whose stamp is still the loaded one.
    /// </summary>
    public class FaxDataAccess : MercuryDataComponentBase
    {
        /// <summary>
        /// FAX_STATUS_ID values. The fax service refuses to change a fax in process, sending or sent.
        /// </summary>
        public enum FaxStatus
        {
            InProcess = 0,
            Sending = 1,
            Sent = 2,
            /// <summary>Waiting for its send date.</summary>
            Waiting = 3,
            Failed = 4
        }

        private static readonly JobStore Store = new JobStore(Database.Mercury, "FAX", "FAX_ID",
            new string[] { "FAX_STATUS_ID", "RECIPIENT_FAX_NUMBER", "RECIPIENT_NAME", "SENDER_NAME", "DESCRIPTION", "REFERENCE_NUMBER",
                "DOCUMENT", "SEND_DATE" }, "FAX_DOCUMENT");

        private static readonly string LOAD_SQL = "SELECT " + Store.Columns + " FROM FAX WHERE FAX_STATUS_ID <> @sent ORDER BY SEND_DATE, FAX_ID";

        private const string LOAD_DOCUMENTS_SQL = "SELECT d.FAX_ID, d.FILE_NAME, d.CONTENT FROM FAX_DOCUMENT d " +
            "JOIN FAX f ON f.FAX_ID = d.FAX_ID WHERE f.FAX_STATUS_ID <> @sent";

        private static readonly string LOAD_BY_ID_SQL = "SELECT " + Store.Columns + " FROM FAX WHERE FAX_ID = @faxID";

        public FaxDataAccess() : base(Database.Mercury)
        {
        }

        /// <summary>
        /// An empty data set for new faxes.
        /// </summary>
        public FaxDataSet Create()
        {
            return new FaxDataSet();
        }

        /// <summary>
        /// The faxes not sent yet, by send date, with their documents.
        /// </summary>
        public FaxDataSet Load()
        {
            FaxDataSet ds = new FaxDataSet();
            DataAccess.ExecuteDataset(Database, CommandType.Text, LOAD_SQL, ds,
                DataAccess.CreateParameter(Database, "@sent", (int)FaxStatus.Sent));
            DataTable documents = DataAccess.ExecuteDataset(Database, CommandType.Text, LOAD_DOCUMENTS_SQL,
                DataAccess.CreateParameter(Database, "@sent", (int)FaxStatus.Sent)).Tables[0];
            documents.TableName = ds.FAX_DOCUMENT.TableName;
            ds.Merge(documents);
            ds.AcceptChanges();
            return ds;
        }

        /// <summary>
        /// The fax with this id; an empty FAX table when there is none.
        /// </summary>
        public FaxDataSet Load(int faxID)
        {
            FaxDataSet ds = new FaxDataSet();
            DataAccess.ExecuteDataset(Database, CommandType.Text, LOAD_BY_ID_SQL, ds,
                DataAccess.CreateParameter(Database, "@faxID", faxID));
            return ds;
        }

        /// <summary>
        /// Stores the new faxes (with their new documents) and the changed ones, all or none. A
        /// changed fax whose UPDATE_DATE is no longer the stored one gets a column error on
        /// UPDATE_DATE and the result is false.
        /// </summary>
        public bool Save(FaxDataSet ds)
        {
            return Store.Save(ds.FAX, ds.FAX_DOCUMENT);
        }
    }
}
