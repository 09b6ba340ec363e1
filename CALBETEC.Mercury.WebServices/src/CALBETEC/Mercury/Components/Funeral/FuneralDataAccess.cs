using System;
using System.Data;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.Funeral
{
    /// <summary>
    /// Adds, searches and deletes the funerals of the funeral log.
    /// </summary>
    public class FuneralDataAccess : MercuryDataComponentBase
    {
        private const string COLUMNS =
            "SELECT FUNERAL_LOG_ID, RECIPIENT_NAME, FACILITY_NAME, ADDRESS, CITY, STATE_PROV, START_DATE FROM FUNERAL_LOG ";

        private const string DETAILS_SQL = COLUMNS + "WHERE FUNERAL_LOG_ID = @funeralID";

        // A null or empty filter (DataAccess sends an empty string as NULL) does not filter; names
        // match in part, the state exactly, and startDate gives the funerals from that day on.
        private const string SEARCH_SQL = COLUMNS +
            "WHERE (CAST(@recipientName AS varchar) IS NULL OR RECIPIENT_NAME ILIKE '%' || CAST(@recipientName AS varchar) || '%') " +
            "AND (CAST(@facilityName AS varchar) IS NULL OR FACILITY_NAME ILIKE '%' || CAST(@facilityName AS varchar) || '%') " +
            "AND (CAST(@city AS varchar) IS NULL OR CITY ILIKE '%' || CAST(@city AS varchar) || '%') " +
            "AND (CAST(@stateProv AS varchar) IS NULL OR upper(STATE_PROV) = upper(CAST(@stateProv AS varchar))) " +
            "AND (CAST(@startDate AS timestamp) IS NULL OR START_DATE >= CAST(@startDate AS timestamp)::date) " +
            "ORDER BY START_DATE, RECIPIENT_NAME, FUNERAL_LOG_ID";

        private const string DELETE_SQL = "DELETE FROM FUNERAL_LOG WHERE FUNERAL_LOG_ID = @funeralID";

        private const string ADD_SQL =
            "INSERT INTO FUNERAL_LOG (RECIPIENT_NAME, FACILITY_NAME, ADDRESS, CITY, STATE_PROV, START_DATE) " +
            "VALUES (@recipientName, @facilityName, @address, @city, @stateProv, @startDate)";

        public FuneralDataAccess() : base(Database.Mercury)
        {
        }

        /// <summary>
        /// The funeral with this id; no row if there is none.
        /// </summary>
        public FuneralLogDataset GetFuneralDetails(int funeralID)
        {
            FuneralLogDataset ds = new FuneralLogDataset();
            DataAccess.ExecuteDataset(Database, CommandType.Text, DETAILS_SQL, ds,
                DataAccess.CreateParameter(Database, "@funeralID", funeralID));
            return ds;
        }

        /// <summary>
        /// The funerals that match every given filter, in date order.
        /// </summary>
        public FuneralLogDataset GetFunerals(string recipientName, string facilityName, string city, string stateProv, DateTime? startDate)
        {
            FuneralLogDataset ds = new FuneralLogDataset();
            DataAccess.ExecuteDataset(Database, CommandType.Text, SEARCH_SQL, ds,
                DataAccess.CreateParameter(Database, "@recipientName", recipientName),
                DataAccess.CreateParameter(Database, "@facilityName", facilityName),
                DataAccess.CreateParameter(Database, "@city", city),
                DataAccess.CreateParameter(Database, "@stateProv", stateProv),
                DataAccess.CreateParameter(Database, "@startDate", startDate));
            return ds;
        }

        /// <summary>
        /// Deletes the funeral; false if there was none.
        /// </summary>
        public bool FuneralDelete(int funeralID)
        {
            return DataAccess.ExecuteNonQuery(Database, CommandType.Text, DELETE_SQL,
                DataAccess.CreateParameter(Database, "@funeralID", funeralID)) > 0;
        }

        /// <summary>
        /// Adds each row as a new funeral (the database gives its id), all or none; false when
        /// there is no row to add.
        /// </summary>
        public bool FuneralAdd(FuneralLogDataset funerals)
        {
            if (funerals.FUNERAL_LOG.Rows.Count == 0)
            {
                return false;
            }
            using (MercuryDataTransaction tx = DataAccess.CreateTransaction(Database))
            {
                foreach (FuneralLogDataset.FUNERAL_LOGRow row in funerals.FUNERAL_LOG.Rows)
                {
                    DataAccess.ExecuteNonQuery(tx, CommandType.Text, ADD_SQL,
                        DataAccess.CreateParameter(Database, "@recipientName", row.RECIPIENT_NAME),
                        DataAccess.CreateParameter(Database, "@facilityName", row.IsFACILITY_NAMENull() ? null : row.FACILITY_NAME),
                        DataAccess.CreateParameter(Database, "@address", row.IsADDRESSNull() ? null : row.ADDRESS),
                        DataAccess.CreateParameter(Database, "@city", row.IsCITYNull() ? null : row.CITY),
                        DataAccess.CreateParameter(Database, "@stateProv", row.IsSTATE_PROVNull() ? null : row.STATE_PROV),
                        DataAccess.CreateParameter(Database, "@startDate", row.IsSTART_DATENull() ? (object)null : row.START_DATE));
                }
                tx.Commit();
            }
            return true;
        }
    }
}
