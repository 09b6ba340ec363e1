using System;
using System.Data;
using System.Text;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.Marketing
{
    /// <summary>
    /// Marketing files: a FILE_INDEX row (which FileIndex reads) and its content.
    /// </summary>
    public class FileIndexDataAccess : MercuryDataComponentBase
    {
        /// <summary>FILE_INDEX.FILE_TYP_ID of a campaign's customer list.</summary>
        private const int CUSTOMER_LIST_FILE_TYPE = 2;

        private const string INSERT_SQL =
            "WITH f AS (INSERT INTO FILE_INDEX (FILE_GROUP_ID, FILE_TYP_ID, FILE_NAME) " +
            "VALUES (nextval('FILE_GROUP_SEQ'), @fileType, @name) RETURNING FILE_INDEX_ID) " +
            "INSERT INTO MKTG_FILE_CONTENT (FILE_INDEX_ID, CONTENT) SELECT FILE_INDEX_ID, @content FROM f RETURNING FILE_INDEX_ID";
        private const string LOAD_SQL =
            "SELECT CONTENT FROM MKTG_FILE_CONTENT WHERE FILE_INDEX_ID = @fileIndexId";

        public FileIndexDataAccess() : base(Database.Mercury)
        {
        }

        /// <summary>
        /// The content of the file; null when there is none.
        /// </summary>
        public byte[] Load(int fileIndexId)
        {
            object content = DataAccess.ExecuteScalar(Database, CommandType.Text, LOAD_SQL,
                DataAccess.CreateParameter(Database, "@fileIndexId", fileIndexId));
            return content as byte[];
        }

        /// <summary>
        /// Stores a customer list under the campaign's name in the caller's transaction; returns
        /// the file's FILE_INDEX_ID.
        /// </summary>
        public int Save(string fileContents, string name, MercuryDataTransaction tx)
        {
            return Convert.ToInt32(DataAccess.ExecuteScalar(tx, CommandType.Text, INSERT_SQL,
                DataAccess.CreateParameter(Database, "@fileType", CUSTOMER_LIST_FILE_TYPE),
                DataAccess.CreateParameter(Database, "@name", name),
                DataAccess.CreateParameter(Database, "@content", Encoding.ASCII.GetBytes(fileContents))));
        }
    }
}
