using System;
using System.Data;
using System.Xml;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;
using CALBETEC.Mercury.Components.Email;

namespace CALBETEC.Mercury.Components.Fax
{
    /// <summary>
    /// Queues faxes for the fax sender, and deletes or resends them.
    /// </summary>
    public class FaxManager : MercuryDataComponentBase
    {
        private const string DELETE_SQL = "DELETE FROM FAX WHERE FAX_ID = @faxID";

        private const string RETRY_SQL = "UPDATE FAX SET FAX_STATUS_ID = @waiting, SEND_DATE = localtimestamp, UPDATE_DATE = " +
            JobStore.NEW_STAMP + " WHERE FAX_ID = @faxID AND FAX_STATUS_ID IN (@sent, @failed)";

        public FaxManager() : base(Database.Mercury)
        {
        }

        /// <summary>
        /// Queues the new faxes of the data set to be sent now; see the overload with a send date.
        /// </summary>
        public bool SendFax(FaxDataSet fax, XmlElement mergeData, string templateName, FaxDocument[] documents)
        {
            return SendFax(fax, DateTime.Now, mergeData, templateName, documents);
        }

        /// <summary>
        /// Merges mergeData into the document-center template templateName as the first page of
        /// each new fax of the data set, adds the documents to each, and stores them for the fax
        /// sender to send from sendDate on. False when they could not be stored.
        /// </summary>
        public bool SendFax(FaxDataSet fax, DateTime sendDate, XmlElement mergeData, string templateName, FaxDocument[] documents)
        {
            string document = TemplateMerger.Merge(templateName, mergeData);
            foreach (FaxDataSet.FAXRow row in fax.FAX.Rows)
            {
                if (row.RowState == DataRowState.Added)
                {
                    row.DOCUMENT = document;
                    row.SEND_DATE = sendDate;
                    row.FAX_STATUS_ID = (int)FaxDataAccess.FaxStatus.Waiting;
                    foreach (FaxDocument faxDocument in documents ?? new FaxDocument[0])
                    {
                        fax.FAX_DOCUMENT.AddFAX_DOCUMENTRow(row.FAX_ID, faxDocument.FileName, faxDocument.Content);
                    }
                }
            }
            return new FaxDataAccess().Save(fax);
        }

        /// <summary>
        /// Deletes the fax and its documents; false when there is no such fax.
        /// </summary>
        public bool DeleteFax(int faxID)
        {
            return DataAccess.ExecuteNonQuery(Database, CommandType.Text, DELETE_SQL,
                DataAccess.CreateParameter(Database, "@faxID", faxID)) == 1;
        }

        /// <summary>
        /// Sends a sent or failed fax again, now; false when there is no sent or failed fax with this id.
        /// </summary>
        public bool RetryFax(int faxID)
        {
            return DataAccess.ExecuteNonQuery(Database, CommandType.Text, RETRY_SQL,
                DataAccess.CreateParameter(Database, "@waiting", (int)FaxDataAccess.FaxStatus.Waiting),
                DataAccess.CreateParameter(Database, "@faxID", faxID),
                DataAccess.CreateParameter(Database, "@sent", (int)FaxDataAccess.FaxStatus.Sent),
                DataAccess.CreateParameter(Database, "@failed", (int)FaxDataAccess.FaxStatus.Failed)) == 1;
        }
    }
}
