/*
 * Builds the SQL for one job table and its file table once, from the id column and the saved
 * columns, and runs it in Save within one transaction. Inserts return the new id and stamp, which
 * go back into the job row and into its added file rows, so files are inserted last with real ids.
 * Updates match only while the stored stamp equals the loaded one. A stale row makes Save return
 * before Commit, and a successful save accepts the changes of the whole data set.
 */
using System;
using System.Data;
using System.Text;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.Email
{
    /// <summary>
    /// Saves the rows of a job table (EMAIL, FAX) and of its file table (attachments, documents:
    /// the job id, FILE_NAME and CONTENT). UPDATE_DATE is the jobs' concurrency stamp, in whole
    /// seconds so that it survives the datetime round trip.
    /// </summary>
    internal class JobStore
    {
        /// <summary>
        /// The e-mail and fax retry statements use this same expression, so their stamp has the
        /// same precision as the one a save writes.
        /// </summary>
        public const string NEW_STAMP = "date_trunc('second', localtimestamp)";

        private readonly Database _database;
        private readonly string _idColumn;
        private readonly string[] _savedColumns;
        private readonly string _insertSql;
        private readonly string _updateSql;
        private readonly string _insertFileSql;

        /// <param name="savedColumns">The job columns a save writes.</param>
        public JobStore(Database database, string table, string idColumn, string[] savedColumns, string fileTable)
        {
            _database = database;
            _idColumn = idColumn;
            _savedColumns = savedColumns;
            // For FAX this gives "FAX_ID, FAX_STATUS_ID, …, SEND_DATE, UPDATE_DATE".
            Columns = idColumn + ", " + string.Join(", ", savedColumns) + ", UPDATE_DATE";
            // The id and UPDATE_DATE are left out of the column list and left to the database, and
            // RETURNING hands both back to Save.
            _insertSql = "INSERT INTO " + table + " (" + string.Join(", ", savedColumns) + ") VALUES (@" +
                string.Join(", @", savedColumns) + ") RETURNING " + idColumn + ", UPDATE_DATE";
            StringBuilder update = new StringBuilder("UPDATE " + table + " SET ");
            foreach (string column in savedColumns)
            {
                update.Append(column).Append(" = @").Append(column).Append(", ");
            }
            // With the loaded stamp in the WHERE, a row changed since loading matches nothing and
            // RETURNING yields no row.
            _updateSql = update.Append("UPDATE_DATE = " + NEW_STAMP + " WHERE " + idColumn + " = @" + idColumn +
                " AND UPDATE_DATE = @LOADED_UPDATE_DATE RETURNING UPDATE_DATE").ToString();
            _insertFileSql = "INSERT INTO " + fileTable + " (" + idColumn + ", FILE_NAME, CONTENT) VALUES (@" + idColumn + ", @FILE_NAME, @CONTENT)";
        }

        /// <summary>
        /// The job columns, for a SELECT or RETURNING list.
        /// </summary>
        public string Columns { get; private set; }

        /// <summary>
        /// Stores the new jobs (with their new files) and the changed ones, all or none. A changed
        /// job whose UPDATE_DATE is no longer the stored one gets a column error and nothing is
        /// stored: the result is false.
        /// </summary>
        public bool Save(DataTable jobs, DataTable files)
        {
            using (MercuryDataTransaction transaction = DataAccess.CreateTransaction(_database))
            {
                foreach (DataRow row in jobs.Rows)
                {
                    if (row.RowState == DataRowState.Added)
                    {
                        // The row's id before the insert, kept so its added file rows can still be
                        // found after the id is overwritten.
                        object newID = row[_idColumn];
                        DataRow saved = DataAccess.ExecuteDataset(transaction, CommandType.Text, _insertSql, RowParameters(row)).Tables[0].Rows[0];
                        row[_idColumn] = saved[_idColumn];
                        row["UPDATE_DATE"] = saved["UPDATE_DATE"];
                        foreach (DataRow file in files.Rows)
                        {
                            // Only added files that still carry the old id are re-pointed, so
                            // files of other jobs are left alone.
                            if (file.RowState == DataRowState.Added && file[_idColumn].Equals(newID))
                            {
                                file[_idColumn] = saved[_idColumn];
                            }
                        }
                    }
                    else if (row.RowState == DataRowState.Modified)
                    {
                        IDbDataParameter[] parameters = RowParameters(row);
                        // The id and loaded-stamp parameters go after the column parameters; the
                        // statement refers to all of them by name.
                        Array.Resize(ref parameters, parameters.Length + 2);
                        parameters[parameters.Length - 2] = DataAccess.CreateParameter(_database, "@" + _idColumn, row[_idColumn]);
                        parameters[parameters.Length - 1] = DataAccess.CreateParameter(_database, "@LOADED_UPDATE_DATE",
                            row["UPDATE_DATE", DataRowVersion.Original]);
                        DataTable saved = DataAccess.ExecuteDataset(transaction, CommandType.Text, _updateSql, parameters).Tables[0];
                        if (saved.Rows.Count == 0)
                        {
                            // The loop goes on, so every stale row gets its own error before Save
                            // gives up.
                            row.SetColumnError("UPDATE_DATE", "The row was changed or deleted after it was loaded.");
                        }
                        else
                        {
                            row["UPDATE_DATE"] = saved.Rows[0]["UPDATE_DATE"];
                        }
                    }
                }
                if (jobs.HasErrors)
                {
                    return false;
                }
                foreach (DataRow file in files.Rows)
                {
                    if (file.RowState == DataRowState.Added)
                    {
                        DataAccess.ExecuteNonQuery(transaction, CommandType.Text, _insertFileSql,
                            DataAccess.CreateParameter(_database, "@" + _idColumn, file[_idColumn]),
                            DataAccess.CreateParameter(_database, "@FILE_NAME", file["FILE_NAME"]),
                            DataAccess.CreateParameter(_database, "@CONTENT", file.IsNull("CONTENT") ? new byte[0] : file["CONTENT"]));
                    }
                }
                transaction.Commit();
            }
            // AcceptChanges marks the jobs and files as unchanged, so saving the same data set
            // again does not insert them a second time.
            jobs.DataSet.AcceptChanges();
            return true;
        }

        /// <summary>
        /// Builds one parameter per saved column, named "@" plus the column, matching the
        /// placeholders of both the insert and the update.
        /// </summary>
        private IDbDataParameter[] RowParameters(DataRow row)
        {
            IDbDataParameter[] parameters = new IDbDataParameter[_savedColumns.Length];
            for (int i = 0; i < _savedColumns.Length; i++)
            {
                parameters[i] = DataAccess.CreateParameter(_database, "@" + _savedColumns[i], row[_savedColumns[i]]);
            }
            return parameters;
        }
    }
}
