using System;
using System.Data;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.Marketing
{
    /// <summary>
    /// The executions scheduled for each campaign (CAMPAIGN_RECURRING_SCHEDULE). A row's
    /// SCHEDULE_TASK_ID is the TASK_ID of its scheduler task.
    /// </summary>
    public class CampaignScheduleDataAccess : MercuryDataComponentBase
    {
        private const string LOAD_SQL =
            "SELECT SCHEDULE_TASK_ID, CAMPAIGN_ID, CAMPAIGN_DATE, CAMPAIGN_STATUS_TYP_ID, FILE_INDEXER_ID " +
            "FROM CAMPAIGN_RECURRING_SCHEDULE WHERE CAMPAIGN_ID = ANY(string_to_array(@campaignIds, ',')::int[]) " +
            "ORDER BY CAMPAIGN_ID, CAMPAIGN_DATE";
        private const string INSERT_SQL =
            "INSERT INTO CAMPAIGN_RECURRING_SCHEDULE (CAMPAIGN_ID, CAMPAIGN_DATE, CAMPAIGN_STATUS_TYP_ID, FILE_INDEXER_ID) " +
            "VALUES (@CAMPAIGN_ID, @CAMPAIGN_DATE, @CAMPAIGN_STATUS_TYP_ID, COALESCE(@FILE_INDEXER_ID, -1)) RETURNING SCHEDULE_TASK_ID";
        private const string UPDATE_SQL =
            "UPDATE CAMPAIGN_RECURRING_SCHEDULE SET CAMPAIGN_ID = @CAMPAIGN_ID, CAMPAIGN_DATE = @CAMPAIGN_DATE, " +
            "CAMPAIGN_STATUS_TYP_ID = @CAMPAIGN_STATUS_TYP_ID, FILE_INDEXER_ID = COALESCE(@FILE_INDEXER_ID, -1) " +
            "WHERE SCHEDULE_TASK_ID = @SCHEDULE_TASK_ID";
        private const string DELETE_SQL =
            "DELETE FROM CAMPAIGN_RECURRING_SCHEDULE WHERE SCHEDULE_TASK_ID = @SCHEDULE_TASK_ID";

        public CampaignScheduleDataAccess() : base(Database.Mercury)
        {
        }

        /// <summary>
        /// The schedule rows of the campaigns whose ids the comma-delimited list gives.
        /// </summary>
        public CampaignScheduleDataSet Load(string campaignIds)
        {
            CampaignScheduleDataSet ds = new CampaignScheduleDataSet();
            DataAccess.ExecuteDataset(Database, CommandType.Text, LOAD_SQL, ds,
                DataAccess.CreateParameter(Database, "@campaignIds", MarketingSql.IdList(campaignIds) ?? ""));
            return ds;
        }

        /// <summary>
        /// Stores the added, changed and deleted rows in the caller's transaction; an added row gets
        /// its SCHEDULE_TASK_ID.
        /// </summary>
        public void Save(CampaignScheduleDataSet ds, MercuryDataTransaction tx)
        {
            MarketingSql.SaveRows(Database, tx, ds.CAMPAIGN_RECURRING_SCHEDULE, "SCHEDULE_TASK_ID", INSERT_SQL, UPDATE_SQL, DELETE_SQL);
        }

        /// <summary>
        /// Removes the rows the caller deleted from the dataset, in the caller's transaction.
        /// </summary>
        public void DeleteCampaginSchedule(CampaignScheduleDataSet ds, MercuryDataTransaction tx)
        {
            MarketingSql.SaveRows(Database, tx, ds.CAMPAIGN_RECURRING_SCHEDULE, null, null, null, DELETE_SQL);
        }
    }
}
