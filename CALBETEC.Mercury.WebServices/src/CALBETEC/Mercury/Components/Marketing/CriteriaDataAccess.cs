/*
 * Reads the criteria-field catalogue, each field's options and one campaign's chosen criteria into
 * typed datasets, and writes a campaign's criteria back. Each load method runs one fixed query and
 * fills a new dataset. Save passes the MarketingSelectedCriteriaLoad table to
 * MarketingSql.SaveRows with the insert, update and delete statements below. SaveRows runs them in
 * the caller's transaction, so a campaign's criteria are loaded, edited in the dataset, then
 * saved.
 */
using System;
using System.Data;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.Marketing
{
    /// <summary>
    /// Criteria fields, their options and the criteria each campaign selects.
    /// </summary>
    public class CriteriaDataAccess : MercuryDataComponentBase
    {
        private const string ALL_SQL =
            "SELECT CRITERIA_FIELD_ID, NAME, DATA_TYPE, DEFAULT_IND, ADVANTAGE_IND FROM MKTG_CRITERIA_FIELD ORDER BY NAME";
        private const string DEFAULT_SQL =
            "SELECT CRITERIA_FIELD_ID, NAME, DATA_TYPE FROM MKTG_CRITERIA_FIELD WHERE DEFAULT_IND = 1 ORDER BY NAME";
        /// <summary>
        /// The inner join to MKTG_CRITERIA_FIELD adds the field's NAME. A criterion whose
        /// CRITERIA_FIELD_ID has no field row is left out.
        /// </summary>
        private const string SELECTED_SQL =
            "SELECT cc.CAMPAIGN_CRITERIA_ID, cc.CAMPAIGN_ID, cc.CRITERIA_FIELD_ID, f.NAME, cc.OPERATOR, cc.CRITERIA_VALUE " +
            "FROM MKTG_CAMPAIGN_CRITERIA cc JOIN MKTG_CRITERIA_FIELD f ON f.CRITERIA_FIELD_ID = cc.CRITERIA_FIELD_ID " +
            "WHERE cc.CAMPAIGN_ID = @campaignID ORDER BY cc.CAMPAIGN_CRITERIA_ID";
        private const string OPTION_SQL =
            "SELECT CRITERIA_OPTION_ID, CRITERIA_FIELD_ID, OPTION_VALUE, DESCRIPTION FROM MKTG_CRITERIA_OPTION " +
            "ORDER BY CRITERIA_FIELD_ID, CRITERIA_OPTION_ID";
        private const string INSERT_SQL =
            "INSERT INTO MKTG_CAMPAIGN_CRITERIA (CAMPAIGN_ID, CRITERIA_FIELD_ID, OPERATOR, CRITERIA_VALUE) " +
            "VALUES (@CAMPAIGN_ID, @CRITERIA_FIELD_ID, @OPERATOR, @CRITERIA_VALUE) RETURNING CAMPAIGN_CRITERIA_ID";
        /// <summary>
        /// CAMPAIGN_ID is not in the SET list, so an update never moves a criterion to another
        /// campaign.
        /// </summary>
        private const string UPDATE_SQL =
            "UPDATE MKTG_CAMPAIGN_CRITERIA SET CRITERIA_FIELD_ID = @CRITERIA_FIELD_ID, OPERATOR = @OPERATOR, " +
            "CRITERIA_VALUE = @CRITERIA_VALUE WHERE CAMPAIGN_CRITERIA_ID = @CAMPAIGN_CRITERIA_ID";
        /// <summary>
        /// A deleted row has no current value, so SaveRows takes CAMPAIGN_CRITERIA_ID from the
        /// row's original version.
        /// </summary>
        private const string DELETE_SQL =
            "DELETE FROM MKTG_CAMPAIGN_CRITERIA WHERE CAMPAIGN_CRITERIA_ID = @CAMPAIGN_CRITERIA_ID";

        public CriteriaDataAccess() : base(Database.Mercury)
        {
        }

        /// <summary>
        /// Every criteria field, to build the criteria listings of the Create Campaign page.
        /// </summary>
        public AllCriteriaFieldDataSet Load()
        {
            AllCriteriaFieldDataSet ds = new AllCriteriaFieldDataSet();
            DataAccess.ExecuteDataset(Database, CommandType.Text, ALL_SQL, ds);
            return ds;
        }

        /// <summary>
        /// The criteria fields a new campaign starts with.
        /// </summary>
        public DefaultCriteriaDataSet LoadDefaultCriteria()
        {
            DefaultCriteriaDataSet ds = new DefaultCriteriaDataSet();
            DataAccess.ExecuteDataset(Database, CommandType.Text, DEFAULT_SQL, ds);
            return ds;
        }

        /// <summary>
        /// The criteria of one campaign.
        /// </summary>
        public SelectedCriteriaDataSet LoadSelectedCriteria(int campaignID)
        {
            SelectedCriteriaDataSet ds = new SelectedCriteriaDataSet();
            DataAccess.ExecuteDataset(Database, CommandType.Text, SELECTED_SQL, ds,
                DataAccess.CreateParameter(Database, "@campaignID", campaignID));
            return ds;
        }

        /// <summary>
        /// Every option of every criteria field, for the option pull-downs.
        /// </summary>
        public CriteriaFieldOptionDataSet LoadCriteriaOptions()
        {
            CriteriaFieldOptionDataSet ds = new CriteriaFieldOptionDataSet();
            DataAccess.ExecuteDataset(Database, CommandType.Text, OPTION_SQL, ds);
            return ds;
        }

        /// <summary>
        /// Stores the added, changed and deleted criteria rows in the caller's transaction.
        /// </summary>
        public void Save(SelectedCriteriaDataSet ds, MercuryDataTransaction tx)
        {
            // After a successful call SaveRows has accepted the table's changes. Saving the same
            // dataset again sends nothing until rows change.
            MarketingSql.SaveRows(Database, tx, ds.MarketingSelectedCriteriaLoad, "CAMPAIGN_CRITERIA_ID", INSERT_SQL, UPDATE_SQL, DELETE_SQL);
        }
    }
}
