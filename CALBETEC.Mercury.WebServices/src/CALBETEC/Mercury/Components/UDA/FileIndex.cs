using System;
using System.Data;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.UDA
{
    /// <summary>
    /// Kind of an indexed file (FILE_INDEX.FILE_TYP_ID).
    /// </summary>
    public enum FileIndexType
    {
        UDA = 1
    }

    /// <summary>
    /// The file index: the files saved together form a group, FILE_GROUP_ID.
    /// </summary>
    public class FileIndex : MercuryDataComponentBase
    {
        private const string NEXT_GROUP_SQL = "SELECT CAST(nextval('FILE_GROUP_SEQ') AS int)";
        private const string INSERT_SQL =
            "INSERT INTO FILE_INDEX (FILE_GROUP_ID, FILE_TYP_ID, PHYSICAL_FILE_NAME, FILE_NAME) " +
            "VALUES (@FILE_GROUP_ID, @FILE_TYP_ID, @PHYSICAL_FILE_NAME, @FILE_NAME)";
        private const string LOAD_SQL =
            "SELECT FILE_GROUP_ID, FILE_TYP_ID, PHYSICAL_FILE_NAME, FILE_NAME FROM FILE_INDEX WHERE FILE_INDEX_ID = @FILE_INDEX_ID";

        public FileIndex() : base(Database.Queue)
        {
        }

        public FileIndexDataset Create()
        {
            return new FileIndexDataset();
        }

        /// <summary>
        /// The index row of one file. The file's content is not in this dataset (FileIndexDataAccess
        /// reads it), so loadContent changes nothing here.
        /// </summary>
        public FileIndexDataset Load(int fileIndexId, bool loadContent)
        {
            FileIndexDataset ds = new FileIndexDataset();
            DataAccess.ExecuteDataset(Database, CommandType.Text, LOAD_SQL, ds,
                DataAccess.CreateParameter(Database, "@FILE_INDEX_ID", fileIndexId));
            return ds;
        }

        /// <summary>
        /// Inserts the new rows as one new group inside the caller's transaction and writes the
        /// group's FILE_GROUP_ID into them. False, with the error on the row, when that fails.
        /// </summary>
        public bool Save(FileIndexDataset ds, MercuryDataTransaction transaction)
        {
            FileIndexDataset.FILE_INDEXRow current = null;
            try
            {
                int groupId = Convert.ToInt32(DataAccess.ExecuteScalar(transaction, CommandType.Text, NEXT_GROUP_SQL));
                foreach (FileIndexDataset.FILE_INDEXRow row in ds.FILE_INDEX.Select(null, null, DataViewRowState.Added))
                {
                    current = row;
                    row.FILE_GROUP_ID = groupId;
                    DataAccess.ExecuteNonQuery(transaction, CommandType.Text, INSERT_SQL,
                        DataAccess.CreateParameter(Database, "@FILE_GROUP_ID", groupId),
                        DataAccess.CreateParameter(Database, "@FILE_TYP_ID", row.FILE_TYP_ID),
                        DataAccess.CreateParameter(Database, "@PHYSICAL_FILE_NAME", row.IsPHYSICAL_FILE_NAMENull() ? null : row.PHYSICAL_FILE_NAME),
                        DataAccess.CreateParameter(Database, "@FILE_NAME", row.IsFILE_NAMENull() ? null : row.FILE_NAME));
                }
                ds.AcceptChanges();
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.ERROR, "Saving the file index failed.", ex);
                if (current != null)
                {
                    current.RowError = ex.Message;
                }
                return false;
            }
        }
    }
}
