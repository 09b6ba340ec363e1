using System;
using System.Data;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.UDA
{
    /// <summary>
    /// What a UDA queue item transfers to Advantage (UDA_QUEUE.UDA_TRANSFER_TYP_ID).
    /// </summary>
    public enum UDATransferType
    {
        EnterpriseData = 1,
        FlorZipCode = 2,
        DocCenterTemplates = 3,
        DocCenterTemplateList = 4,
        REFERRAL_CODE = 5,
        DELIVERYSTATUS = 6,
        SYSTEMUPDATE = 7
    }

    /// <summary>
    /// Writes the UDA queue, which the UDA agent transfers to Advantage.
    /// </summary>
    public class UDAQueueDataAccess : MercuryDataComponentBase
    {
        private const string INSERT_SQL =
            "INSERT INTO UDA_QUEUE (UDA_TRANSFER_TYP_ID, REF_ID, DELETE_ON_PURGE) " +
            "VALUES (@UDA_TRANSFER_TYP_ID, @REF_ID, @DELETE_ON_PURGE)";

        public UDAQueueDataAccess() : base(Database.Queue)
        {
        }

        public UDAQueueDataSet Create()
        {
            return new UDAQueueDataSet();
        }

        /// <summary>
        /// Inserts the new rows, all or none: inside the caller's transaction when one is given,
        /// else in one of its own. False, with the error on the row, when that fails.
        /// </summary>
        public bool Save(UDAQueueDataSet ds, MercuryDataTransaction callerTransaction = null)
        {
            UDAQueueDataSet.UDA_QUEUERow current = null;
            try
            {
                using (MercuryDataTransaction transaction = callerTransaction == null ? new MercuryDataTransaction(Database) : null)
                {
                    foreach (UDAQueueDataSet.UDA_QUEUERow row in ds.UDA_QUEUE.Select(null, null, DataViewRowState.Added))
                    {
                        current = row;
                        DataAccess.ExecuteNonQuery(callerTransaction ?? transaction, CommandType.Text, INSERT_SQL,
                            DataAccess.CreateParameter(Database, "@UDA_TRANSFER_TYP_ID", row.UDA_TRANSFER_TYP_ID),
                            DataAccess.CreateParameter(Database, "@REF_ID", row.REF_ID),
                            DataAccess.CreateParameter(Database, "@DELETE_ON_PURGE", row.DELETE_ON_PURGE));
                    }
                    if (transaction != null)
                    {
                        transaction.Commit();
                    }
                }
                ds.AcceptChanges();
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.ERROR, "Saving the UDA queue failed.", ex);
                if (current != null)
                {
                    current.RowError = ex.Message;
                }
                return false;
            }
        }
    }
}
