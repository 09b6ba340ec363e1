/*
 * Loads, saves and deletes rows of the SCHEDULE table through the typed ScheduleDataSet. Save
 * writes changed rows with UPDATE and new rows with INSERT, then copies the database-assigned
 * values (SCHEDULE_ID, status, UPDATE_DATE) back into the rows. Both statements share the column
 * parameters built by RowParameters. The transaction-less Save opens its own transaction and
 * commits only if every row succeeded. Any failure is logged and reported as false, with the
 * message placed on the failing row's RowError.
 */
using System;
using System.Data;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.Scheduler
{
    /// <summary>
    /// Reads and writes the scheduled tasks. SCHEDULE_STATUS_ID belongs to the scheduler that
    /// runs the tasks: 0 waiting, 1 processing or done.
    /// </summary>
    public class ScheduleDataAccess : MercuryDataComponentBase
    {
        /// <summary>
        /// Load appends either an ORDER BY or a WHERE clause to this shared column list.
        /// </summary>
        private const string SELECT_SQL =
            "SELECT SCHEDULE_ID, TASK_TYP_ID, TASK_NAME, PRIORITY, TASK_ID, CREATE_DATE, SCHEDULE_DATE, UPDATE_DATE, " +
            "PARAM1, PARAM2, PARAM3, PARAM4, SCHEDULE_STATUS_ID FROM SCHEDULE";
        /// <summary>
        /// SCHEDULE_ID and SCHEDULE_STATUS_ID are left to the database, and RETURNING hands them
        /// back so Save can write them into the new row.
        /// </summary>
        private const string INSERT_SQL =
            "INSERT INTO SCHEDULE (TASK_TYP_ID, TASK_NAME, PRIORITY, TASK_ID, CREATE_DATE, SCHEDULE_DATE, UPDATE_DATE, PARAM1, PARAM2, PARAM3, PARAM4) " +
            "VALUES (@TASK_TYP_ID, @TASK_NAME, @PRIORITY, @TASK_ID, @CREATE_DATE, @SCHEDULE_DATE, @UPDATE_DATE, @PARAM1, @PARAM2, @PARAM3, @PARAM4) " +
            "RETURNING SCHEDULE_ID, SCHEDULE_STATUS_ID";
        /// <summary>
        /// UPDATE_DATE comes from the database clock and is returned, while CREATE_DATE and
        /// SCHEDULE_STATUS_ID are never changed here; when no row has the id, nothing is returned
        /// and Save treats that as a vanished task.
        /// </summary>
        private const string UPDATE_SQL =
            "UPDATE SCHEDULE SET TASK_TYP_ID = @TASK_TYP_ID, TASK_NAME = @TASK_NAME, PRIORITY = @PRIORITY, TASK_ID = @TASK_ID, " +
            "SCHEDULE_DATE = @SCHEDULE_DATE, PARAM1 = @PARAM1, PARAM2 = @PARAM2, PARAM3 = @PARAM3, PARAM4 = @PARAM4, " +
            "UPDATE_DATE = LOCALTIMESTAMP WHERE SCHEDULE_ID = @SCHEDULE_ID RETURNING UPDATE_DATE";
        private const string DELETE_SQL = "DELETE FROM SCHEDULE WHERE SCHEDULE_ID = @SCHEDULE_ID";

        public ScheduleDataAccess() : base(Database.Mercury)
        {
        }

        /// <summary>
        /// Gives an empty dataset that callers fill with new rows and pass to Save.
        /// </summary>
        public ScheduleDataSet Create()
        {
            return new ScheduleDataSet();
        }

        /// <summary>
        /// Every scheduled task, earliest first.
        /// </summary>
        public ScheduleDataSet Load()
        {
            ScheduleDataSet ds = new ScheduleDataSet();
            // SCHEDULE_ID breaks ties between tasks scheduled for the same time.
            DataAccess.ExecuteDataset(Database, CommandType.Text, SELECT_SQL + " ORDER BY SCHEDULE_DATE, SCHEDULE_ID", ds);
            return ds;
        }

        /// <summary>
        /// One task; an unknown id gives an empty SCHEDULE table.
        /// </summary>
        public ScheduleDataSet Load(int scheduleID)
        {
            ScheduleDataSet ds = new ScheduleDataSet();
            DataAccess.ExecuteDataset(Database, CommandType.Text, SELECT_SQL + " WHERE SCHEDULE_ID = @SCHEDULE_ID", ds,
                DataAccess.CreateParameter(Database, "@SCHEDULE_ID", scheduleID));
            return ds;
        }

        /// <summary>
        /// Saves the new and changed rows, all or none. False, with the error on the row, when that fails.
        /// </summary>
        public bool Save(ScheduleDataSet ds)
        {
            using (MercuryDataTransaction transaction = new MercuryDataTransaction(Database))
            {
                bool saved = Save(ds, transaction);
                if (saved)
                {
                    transaction.Commit();
                }
                else
                {
                    // Undoes any rows already written before the one that failed.
                    transaction.Rollback();
                }
                return saved;
            }
        }

        /// <summary>
        /// Saves the new and changed rows inside the caller's transaction. A new row gets the
        /// database's SCHEDULE_ID and status back, a changed row its new UPDATE_DATE. False, with
        /// the error on the row, when a row fails.
        /// </summary>
        public bool Save(ScheduleDataSet ds, MercuryDataTransaction transaction)
        {
            // Remembers the row in progress so the catch block can put the error on it.
            ScheduleDataSet.SCHEDULERow current = null;
            try
            {
                // Only Modified rows are updated, then Added rows are inserted; Deleted rows are
                // never sent, as removal goes through DeleteScheduledTask.
                foreach (ScheduleDataSet.SCHEDULERow row in ds.SCHEDULE.Select(null, null, DataViewRowState.ModifiedCurrent))
                {
                    current = row;
                    object updateDate = DataAccess.ExecuteScalar(transaction, CommandType.Text, UPDATE_SQL, RowParameters(row,
                        DataAccess.CreateParameter(Database, "@SCHEDULE_ID", row.SCHEDULE_ID)));
                    if (updateDate == null)
                    {
                        row.RowError = "The scheduled task " + row.SCHEDULE_ID + " no longer exists.";
                        // Returns before AcceptChanges, so every row keeps its pending state and
                        // the caller can correct it and retry.
                        return false;
                    }
                    row.UPDATE_DATE = Convert.ToDateTime(updateDate);
                }
                foreach (ScheduleDataSet.SCHEDULERow row in ds.SCHEDULE.Select(null, null, DataViewRowState.Added))
                {
                    current = row;
                    // A new row without dates gets the local time as CREATE_DATE and the same
                    // value as UPDATE_DATE.
                    if (row.IsCREATE_DATENull())
                    {
                        row.CREATE_DATE = DateTime.Now;
                    }
                    if (row.IsUPDATE_DATENull())
                    {
                        row.UPDATE_DATE = row.CREATE_DATE;
                    }
                    // ExecuteDataset rather than ExecuteScalar, because RETURNING yields a single
                    // row with two columns.
                    DataRow saved = DataAccess.ExecuteDataset(transaction, CommandType.Text, INSERT_SQL, RowParameters(row,
                        DataAccess.CreateParameter(Database, "@CREATE_DATE", row.CREATE_DATE),
                        DataAccess.CreateParameter(Database, "@UPDATE_DATE", row.UPDATE_DATE))).Tables[0].Rows[0];
                    row.SCHEDULE_ID = Convert.ToInt32(saved["SCHEDULE_ID"]);
                    row.SCHEDULE_STATUS_ID = Convert.ToInt32(saved["SCHEDULE_STATUS_ID"]);
                }
                // Only after every row succeeds are changes accepted, so the rows become Unchanged
                // and a repeated Save sends nothing.
                ds.AcceptChanges();
                return true;
            }
            catch (Exception ex)
            {
                // Errors are logged and returned as false rather than rethrown.
                Log.Write(LogLevel.ERROR, "Saving the scheduled tasks failed.", ex);
                if (current != null)
                {
                    current.RowError = ex.Message;
                }
                return false;
            }
        }

        /// <summary>
        /// True when a row was removed; an unknown id gives false rather than an error.
        /// </summary>
        public bool DeleteScheduledTask(int scheduleID)
        {
            return DataAccess.ExecuteNonQuery(Database, CommandType.Text, DELETE_SQL,
                DataAccess.CreateParameter(Database, "@SCHEDULE_ID", scheduleID)) > 0;
        }

        /// <summary>
        /// Same as above but inside the caller's transaction, which the caller must commit.
        /// </summary>
        public bool DeleteScheduledTask(int scheduleID, MercuryDataTransaction transaction)
        {
            return DataAccess.ExecuteNonQuery(transaction, CommandType.Text, DELETE_SQL,
                DataAccess.CreateParameter(Database, "@SCHEDULE_ID", scheduleID)) > 0;
        }

        private IDbDataParameter[] RowParameters(ScheduleDataSet.SCHEDULERow row, params IDbDataParameter[] more)
        {
            IDbDataParameter[] parameters =
            {
                DataAccess.CreateParameter(Database, "@TASK_TYP_ID", row.TASK_TYP_ID),
                DataAccess.CreateParameter(Database, "@TASK_NAME", row.IsTASK_NAMENull() ? null : row.TASK_NAME),
                DataAccess.CreateParameter(Database, "@PRIORITY", row.PRIORITY),
                DataAccess.CreateParameter(Database, "@TASK_ID", row.TASK_ID),
                DataAccess.CreateParameter(Database, "@SCHEDULE_DATE", row.SCHEDULE_DATE),
                DataAccess.CreateParameter(Database, "@PARAM1", row.IsPARAM1Null() ? null : row.PARAM1),
                DataAccess.CreateParameter(Database, "@PARAM2", row.IsPARAM2Null() ? null : row.PARAM2),
                DataAccess.CreateParameter(Database, "@PARAM3", row.IsPARAM3Null() ? null : row.PARAM3),
                DataAccess.CreateParameter(Database, "@PARAM4", row.IsPARAM4Null() ? null : row.PARAM4)
            };
            // Column parameters come first, then the extras, in one array for the call.
            IDbDataParameter[] all = new IDbDataParameter[parameters.Length + more.Length];
            parameters.CopyTo(all, 0);
            more.CopyTo(all, parameters.Length);
            return all;
        }
    }
}
