/*
 * Reads and writes marketing campaigns: the campaign list with a summary of its results, the names
 * for a drop-down, one campaign with its template, and the referral code report of campaign
 * results and sales. Save and Delete run in the caller's transaction. Save goes through
 * MarketingSql.SaveRows, and Delete only marks rows with status 6. The report builds its SQL by
 * appending filter fragments that use @campaignIds and @refCodeIds, and Parameters adds a
 * parameter only for each non-null list, so the SQL text and the parameter list have to change
 * together. Every id list first passes through MarketingSql.IdList, which turns it into
 * comma-delimited integers that string_to_array then casts to an int array.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.Marketing
{
    /// <summary>
    /// Campaigns, their results and the orders their referral codes brought.
    /// </summary>
    public class CampaignDataAccess : MercuryDataComponentBase
    {
        // CAMPAIGN_STATUS_TYP_ID 6: deleted.
        private const string DETAIL_SQL =
            "SELECT c.ID, c.NAME, c.DISTRIBUTION_TYP_ID, c.CAMPAIGN_STATUS_TYP_ID, c.CREATE_DATE, " +
            "COUNT(r.CAMPAIGN_RESULT_ID)::int AS EXECUTION_COUNT, COALESCE(SUM(r.CUSTOMER_COUNT), 0)::int AS CUSTOMER_COUNT, " +
            "MAX(r.EXECUTION_DATE) AS LAST_EXECUTION_DATE " +
            "FROM CAMPAIGN c LEFT JOIN CAMPAIGN_RESULT r ON r.CAMPAIGN_ID = c.ID " +
            "WHERE c.CAMPAIGN_STATUS_TYP_ID <> 6 AND c.CREATE_DATE BETWEEN @startDate AND @endDate " +
            "AND (@distributionType <= 0 OR c.DISTRIBUTION_TYP_ID = @distributionType) " +
            "GROUP BY c.ID ORDER BY c.CREATE_DATE, c.ID";
        /// <summary>
        /// Deleted campaigns (status 6) are left out. ID breaks ties, so two campaigns with the
        /// same name keep a fixed order.
        /// </summary>
        private const string NAMES_SQL =
            "SELECT ID, NAME FROM CAMPAIGN WHERE CAMPAIGN_STATUS_TYP_ID <> 6 ORDER BY NAME, ID";
        /// <summary>
        /// Both joins are LEFT joins, so a campaign with no template mapping, or with a mapping to
        /// a missing template, still comes back, with null template columns. An unknown id gives no
        /// row.
        /// </summary>
        private const string CAMPAIGN_SQL =
            "SELECT c.ID, c.NAME, c.DESCRIPTION, c.CAMPAIGN_TYP_ID, c.LIST_CATEGORY_ID, c.EXECUTION_MODE_IND, " +
            "c.DISTRIBUTION_TYP_ID, c.REFERRAL_TYP_ID, c.MKTG_TEMPLATE_MAPPING_ID, c.CAMPAIGN_STATUS_TYP_ID, c.CREATE_DATE, " +
            "t.MARKETING_TEMPLATE_ID, t.NAME AS TEMPLATE_NAME, t.FILE_INDEX_ID AS TEMPLATE_FILE_INDEX_ID " +
            "FROM CAMPAIGN c LEFT JOIN MKTG_TEMPLATE_MAPPING m ON m.MKTG_TEMPLATE_MAPPING_ID = c.MKTG_TEMPLATE_MAPPING_ID " +
            "LEFT JOIN MARKETING_TEMPLATE t ON t.MARKETING_TEMPLATE_ID = m.MARKETING_TEMPLATE_ID WHERE c.ID = @campaignID";
        private const string INSERT_SQL =
            "INSERT INTO CAMPAIGN (NAME, DESCRIPTION, CAMPAIGN_TYP_ID, LIST_CATEGORY_ID, EXECUTION_MODE_IND, DISTRIBUTION_TYP_ID, " +
            "REFERRAL_TYP_ID, MKTG_TEMPLATE_MAPPING_ID, CAMPAIGN_STATUS_TYP_ID) VALUES (@NAME, @DESCRIPTION, @CAMPAIGN_TYP_ID, " +
            "@LIST_CATEGORY_ID, @EXECUTION_MODE_IND, @DISTRIBUTION_TYP_ID, @REFERRAL_TYP_ID, @MKTG_TEMPLATE_MAPPING_ID, " +
            "COALESCE(@CAMPAIGN_STATUS_TYP_ID, 1)) RETURNING ID";
        /// <summary>
        /// A null status keeps the stored status instead of clearing it.
        /// </summary>
        private const string UPDATE_SQL =
            "UPDATE CAMPAIGN SET NAME = @NAME, DESCRIPTION = @DESCRIPTION, CAMPAIGN_TYP_ID = @CAMPAIGN_TYP_ID, " +
            "LIST_CATEGORY_ID = @LIST_CATEGORY_ID, EXECUTION_MODE_IND = @EXECUTION_MODE_IND, DISTRIBUTION_TYP_ID = @DISTRIBUTION_TYP_ID, " +
            "REFERRAL_TYP_ID = @REFERRAL_TYP_ID, MKTG_TEMPLATE_MAPPING_ID = @MKTG_TEMPLATE_MAPPING_ID, " +
            "CAMPAIGN_STATUS_TYP_ID = COALESCE(@CAMPAIGN_STATUS_TYP_ID, CAMPAIGN_STATUS_TYP_ID) WHERE ID = @ID";
        /// <summary>
        /// Only sets the status to 6, so results and sales that point at the campaign remain.
        /// string_to_array turns "3,7" into {3,7}.
        /// </summary>
        private const string DELETE_SQL =
            "UPDATE CAMPAIGN SET CAMPAIGN_STATUS_TYP_ID = 6 WHERE ID = ANY(string_to_array(@campaignIds, ',')::int[])";
        private const string DELETE_SCHEDULE_SQL =
            "UPDATE CAMPAIGN_RECURRING_SCHEDULE SET CAMPAIGN_STATUS_TYP_ID = 6 " +
            "WHERE CAMPAIGN_ID = ANY(string_to_array(@campaignIds, ',')::int[]) AND CAMPAIGN_STATUS_TYP_ID = @ready";
        /// <summary>
        /// WHERE TRUE lets every filter be appended as " AND ...". The inner join drops results
        /// whose campaign row is missing.
        /// </summary>
        private const string RESULT_SQL =
            "SELECT r.CAMPAIGN_RESULT_ID, r.CAMPAIGN_ID, c.NAME AS CAMPAIGN_NAME, r.EXECUTION_DATE, r.CUSTOMER_COUNT " +
            "FROM CAMPAIGN_RESULT r JOIN CAMPAIGN c ON c.ID = r.CAMPAIGN_ID WHERE TRUE";
        // A campaign's orders are the sales, not voided (status 4), that carry its referral code. Each
        // sale is listed once, under the first campaign ({0}: of the filtered ones) with its code.
        private const string ORDER_SQL =
            "SELECT s.ID AS SALE_ID, c.ID AS CAMPAIGN_ID, c.NAME AS CAMPAIGN_NAME, s.REFERRAL_TYP_ID, s.CUST_ID, s.SALE_DATE, s.SALE_AMT " +
            "FROM SALE s LEFT JOIN LATERAL (SELECT ID, NAME FROM CAMPAIGN WHERE REFERRAL_TYP_ID = s.REFERRAL_TYP_ID{0} ORDER BY ID LIMIT 1) c ON true " +
            "WHERE s.REFERRAL_TYP_ID IS NOT NULL AND s.SALE_STATUS_ID <> 4";
        /// <summary>
        /// The inner join drops sales whose referral code has no REFERRAL_TYPE row. Load appends
        /// GROUP BY after the filters.
        /// </summary>
        private const string SUMMARY_SQL =
            "SELECT s.REFERRAL_TYP_ID, t.DESCRIPTION, COUNT(*)::int AS ORDER_COUNT, SUM(s.SALE_AMT) AS ORDER_TOTAL " +
            "FROM SALE s JOIN REFERRAL_TYPE t ON t.REFERRAL_TYP_ID = s.REFERRAL_TYP_ID WHERE s.SALE_STATUS_ID <> 4";
        /// <summary>
        /// RESULT_CAMPAIGN filters results by campaign. ORDER_CAMPAIGN has no alias because it goes
        /// into ORDER_SQL's lateral subquery through {0}.
        /// </summary>
        private const string RESULT_CAMPAIGN = " AND r.CAMPAIGN_ID = ANY(string_to_array(@campaignIds, ',')::int[])";
        private const string ORDER_CAMPAIGN = " AND ID = ANY(string_to_array(@campaignIds, ',')::int[])";
        /// <summary>
        /// {0} is the table alias: "c" (campaign) for the results query, "s" (sale) for the sales
        /// queries.
        /// </summary>
        private const string REFERRAL_FILTER = " AND {0}.REFERRAL_TYP_ID = ANY(string_to_array(@refCodeIds, ',')::int[])";
        /// <summary>
        /// Keeps the sales whose referral code belongs to one of the chosen campaigns.
        /// </summary>
        private const string SALE_CAMPAIGN = " AND s.REFERRAL_TYP_ID IN (SELECT REFERRAL_TYP_ID FROM CAMPAIGN WHERE ID = ANY(string_to_array(@campaignIds, ',')::int[]))";
        /// <summary>
        /// Only used when neither list is given. It keeps sales dated from 90 days back to 7 days
        /// ahead of the database clock.
        /// </summary>
        private const string ORDER_DEFAULT_RANGE = " AND s.SALE_DATE > now() - interval '90 days' AND s.SALE_DATE < now() + interval '7 days'";

        public CampaignDataAccess() : base(Database.Mercury)
        {
        }

        /// <summary>
        /// The campaigns created between the two dates, of the distribution type (any when it is 0
        /// or less), each with a summary of its results.
        /// </summary>
        public CampaignDetailDataSet Load(DateTime startDate, DateTime endDate, int distributionType)
        {
            CampaignDetailDataSet ds = new CampaignDetailDataSet();
            // BETWEEN includes both ends. If CREATE_DATE carries a time, an endDate at midnight
            // leaves out campaigns created later that same day. Because of the LEFT JOIN, a
            // campaign with no results still appears, with EXECUTION_COUNT 0, CUSTOMER_COUNT 0
            // (from COALESCE) and a null LAST_EXECUTION_DATE.
            DataAccess.ExecuteDataset(Database, CommandType.Text, DETAIL_SQL, ds,
                DataAccess.CreateParameter(Database, "@startDate", startDate),
                DataAccess.CreateParameter(Database, "@endDate", endDate),
                DataAccess.CreateParameter(Database, "@distributionType", distributionType));
            return ds;
        }

        /// <summary>
        /// The names of the campaigns that are not deleted, for the campaign drop-down.
        /// </summary>
        public CampaignNameDataSet LoadCampaignNames()
        {
            CampaignNameDataSet ds = new CampaignNameDataSet();
            DataAccess.ExecuteDataset(Database, CommandType.Text, NAMES_SQL, ds);
            return ds;
        }

        /// <summary>
        /// One campaign with its template.
        /// </summary>
        public CampaignDataSet Load(int campaignID)
        {
            // The dataset holds one row, or none for an unknown id.
            CampaignDataSet ds = new CampaignDataSet();
            DataAccess.ExecuteDataset(Database, CommandType.Text, CAMPAIGN_SQL, ds,
                DataAccess.CreateParameter(Database, "@campaignID", campaignID));
            return ds;
        }

        /// <summary>
        /// The referral code report. With summary, the orders per referral code; otherwise the
        /// campaign results (executed on or after selectedMinExecutionDateTime) and the orders. Both
        /// follow the campaign and referral code filters; without any filter, the results of the
        /// last 14 days and the orders from 90 days ago to 7 days ahead.
        /// </summary>
        public void Load(bool summary, object[] campaignID, object[] refCodeID, DateTime selectedMinExecutionDateTime,
                         out CampaignResultDataSet campaignResultDataSet, out CampaignOrderDataSet campaignOrderDataSet,
                         out ReferralCodeSummaryDataSet referralCodeSummaryDataSet)
        {
            // All three out datasets are created before anything else, so each one is set on
            // either path. On the summary path the results and orders datasets stay empty.
            campaignResultDataSet = new CampaignResultDataSet();
            campaignOrderDataSet = new CampaignOrderDataSet();
            referralCodeSummaryDataSet = new ReferralCodeSummaryDataSet();

            // IdList gives null for a null array or one with only blank entries, and throws
            // MercuryException for an entry that is not a number. For example, { " 5", "", 12 }
            // becomes "5,12".
            string campaignIds = MarketingSql.IdList(campaignID);
            string refCodeIds = MarketingSql.IdList(refCodeID);
            bool filtered = campaignIds != null || refCodeIds != null;

            if (summary)
            {
                // The filters and the default range go into the WHERE clause, so GROUP BY and
                // ORDER BY must be appended last.
                string sql = Filter(SUMMARY_SQL, campaignIds, refCodeIds) + (filtered ? "" : ORDER_DEFAULT_RANGE) +
                    " GROUP BY s.REFERRAL_TYP_ID, t.DESCRIPTION ORDER BY s.REFERRAL_TYP_ID";
                DataAccess.ExecuteDataset(Database, CommandType.Text, sql, referralCodeSummaryDataSet, Parameters(campaignIds, refCodeIds, null));
                return;
            }

            // Stays null unless its clause is appended below, so @minExecution is sent only when
            // the SQL uses it.
            DateTime? minExecution = null;
            string resultSql = RESULT_SQL;
            if (campaignIds != null)
                resultSql += RESULT_CAMPAIGN;
            if (refCodeIds != null)
                resultSql += string.Format(REFERRAL_FILTER, "c");
            // Without any filter the results come from the last 14 days and
            // selectedMinExecutionDateTime is ignored. With a filter, only a date later than
            // SqlDateTime.MinValue counts as chosen, so DateTime.MinValue means no lower bound.
            if (!filtered)
                resultSql += " AND r.EXECUTION_DATE >= now() - interval '14 days'";
            else if (selectedMinExecutionDateTime > SqlDateTime.MinValue.Value)
            {
                resultSql += " AND r.EXECUTION_DATE >= @minExecution";
                minExecution = selectedMinExecutionDateTime;
            }
            // CAMPAIGN_RESULT_ID breaks ties between results with the same execution date.
            DataAccess.ExecuteDataset(Database, CommandType.Text, resultSql + " ORDER BY r.EXECUTION_DATE, r.CAMPAIGN_RESULT_ID",
                campaignResultDataSet, Parameters(campaignIds, refCodeIds, minExecution));

            // A campaign filter acts twice here. Inside the lateral subquery it decides which
            // campaign a sale is listed under, and through Filter it decides which sales appear at
            // all. For example, with campaigns 3 and 5 sharing referral code 9 and the filter {5},
            // a sale with code 9 is listed under 5; without the filter it is listed under 3, the
            // lowest ID.
            string orderSql = Filter(string.Format(ORDER_SQL, campaignIds == null ? "" : ORDER_CAMPAIGN), campaignIds, refCodeIds) + (filtered ? "" : ORDER_DEFAULT_RANGE);
            DataAccess.ExecuteDataset(Database, CommandType.Text, orderSql + " ORDER BY s.SALE_DATE, s.ID",
                campaignOrderDataSet, Parameters(campaignIds, refCodeIds, null));
        }

        /// <summary>
        /// Inserts the new campaign (and writes its ID into the row) or updates the changed one, in
        /// the caller's transaction.
        /// </summary>
        public void Save(CampaignDataSet ds, MercuryDataTransaction tx)
        {
            // With "ID" as the key column, an inserted row receives its new ID. Because no delete
            // statement is passed, rows deleted from the dataset are skipped; Delete is the way to
            // remove a campaign. SaveRows accepts the table's changes at the end.
            MarketingSql.SaveRows(Database, tx, ds.CAMPAIGN, "ID", INSERT_SQL, UPDATE_SQL, null);
        }

        /// <summary>
        /// Marks the campaigns of the comma-delimited list deleted (status 6), and their ready
        /// schedule rows with them; their history stays.
        /// </summary>
        public void Delete(string campaignIds, MercuryDataTransaction tx)
        {
            // The list is parsed again, so a non-number throws before any SQL runs. An empty or
            // blank list does nothing.
            string ids = MarketingSql.IdList(campaignIds);
            if (ids == null)
                return;
            // Campaigns first, then their ready schedule rows, both in the caller's transaction,
            // so they commit or roll back together.
            DataAccess.ExecuteNonQuery(tx, CommandType.Text, DELETE_SQL, DataAccess.CreateParameter(Database, "@campaignIds", ids));
            DataAccess.ExecuteNonQuery(tx, CommandType.Text, DELETE_SCHEDULE_SQL, DataAccess.CreateParameter(Database, "@campaignIds", ids),
                DataAccess.CreateParameter(Database, "@ready", (int)CampaignStatusType.READY));
        }

        /// <summary>
        /// The sales query with the campaign and referral code filters.
        /// </summary>
        private static string Filter(string sql, string campaignIds, string refCodeIds)
        {
            // Used for both sales queries, which alias SALE as s. It appends to the WHERE clause,
            // so it must run before GROUP BY or ORDER BY is added.
            if (campaignIds != null)
                sql += SALE_CAMPAIGN;
            if (refCodeIds != null)
                sql += string.Format(REFERRAL_FILTER, "s");
            return sql;
        }

        /// <summary>
        /// Adds a parameter only for each non-null value, matching the fragments Load appends for
        /// that same value. A new filter fragment needs its parameter added here as well.
        /// </summary>
        private IDbDataParameter[] Parameters(string campaignIds, string refCodeIds, DateTime? minExecution)
        {
            List<IDbDataParameter> parameters = new List<IDbDataParameter>();
            if (campaignIds != null)
                parameters.Add(DataAccess.CreateParameter(Database, "@campaignIds", campaignIds));
            if (refCodeIds != null)
                parameters.Add(DataAccess.CreateParameter(Database, "@refCodeIds", refCodeIds));
            if (minExecution != null)
                parameters.Add(DataAccess.CreateParameter(Database, "@minExecution", minExecution.Value));
            return parameters.ToArray();
        }
    }
}
