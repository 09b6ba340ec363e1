using System;
using System.Data;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.Marketing
{
    /// <summary>
    /// Output fields and the output fields each campaign selects (MKTG_CRTG_OUTPUT_FLD_XREF).
    /// </summary>
    public class OutputFieldDataAccess : MercuryDataComponentBase
    {
        private const string ALL_SQL =
            "SELECT OUTPUT_FIELD_ID, NAME, DEFAULT_IND, ADVANTAGE_IND FROM MKTG_OUTPUT_FIELD ORDER BY NAME";
        private const string DEFAULT_SQL =
            "SELECT OUTPUT_FIELD_ID, NAME FROM MKTG_OUTPUT_FIELD WHERE DEFAULT_IND = 1 ORDER BY NAME";
        private const string SELECTED_SQL =
            "SELECT x.OUTPUT_FLD_XREF_ID, x.CAMPAIGN_ID, x.OUTPUT_FIELD_ID, f.NAME, x.SORT_ORDER " +
            "FROM MKTG_CRTG_OUTPUT_FLD_XREF x JOIN MKTG_OUTPUT_FIELD f ON f.OUTPUT_FIELD_ID = x.OUTPUT_FIELD_ID " +
            "WHERE x.CAMPAIGN_ID = @campaignID ORDER BY x.SORT_ORDER, x.OUTPUT_FLD_XREF_ID";
        private const string INSERT_SQL =
            "INSERT INTO MKTG_CRTG_OUTPUT_FLD_XREF (CAMPAIGN_ID, OUTPUT_FIELD_ID, SORT_ORDER) " +
            "VALUES (@CAMPAIGN_ID, @OUTPUT_FIELD_ID, COALESCE(@SORT_ORDER, 0)) RETURNING OUTPUT_FLD_XREF_ID";
        private const string UPDATE_SQL =
            "UPDATE MKTG_CRTG_OUTPUT_FLD_XREF SET OUTPUT_FIELD_ID = @OUTPUT_FIELD_ID, SORT_ORDER = COALESCE(@SORT_ORDER, 0) " +
            "WHERE OUTPUT_FLD_XREF_ID = @OUTPUT_FLD_XREF_ID";
        private const string DELETE_SQL =
            "DELETE FROM MKTG_CRTG_OUTPUT_FLD_XREF WHERE OUTPUT_FLD_XREF_ID = @OUTPUT_FLD_XREF_ID";

        public OutputFieldDataAccess() : base(Database.Mercury)
        {
        }

        /// <summary>
        /// Every output field, to build the list of output fields of the web page.
        /// </summary>
        public AllOutputFieldDataSet Load()
        {
            AllOutputFieldDataSet ds = new AllOutputFieldDataSet();
            DataAccess.ExecuteDataset(Database, CommandType.Text, ALL_SQL, ds);
            return ds;
        }

        /// <summary>
        /// The output fields a new campaign starts with.
        /// </summary>
        public DefaultOutputFieldDataSet LoadDefaultOutputFields()
        {
            DefaultOutputFieldDataSet ds = new DefaultOutputFieldDataSet();
            DataAccess.ExecuteDataset(Database, CommandType.Text, DEFAULT_SQL, ds);
            return ds;
        }

        /// <summary>
        /// The output fields of one campaign, in their order.
        /// </summary>
        public SelectedOutputFiledDataSet LoadSelectedOutputFields(int campaignID)
        {
            SelectedOutputFiledDataSet ds = new SelectedOutputFiledDataSet();
            DataAccess.ExecuteDataset(Database, CommandType.Text, SELECTED_SQL, ds,
                DataAccess.CreateParameter(Database, "@campaignID", campaignID));
            return ds;
        }

        /// <summary>
        /// Stores the added, changed and deleted output-field rows in the caller's transaction.
        /// </summary>
        public void Save(SelectedOutputFiledDataSet ds, MercuryDataTransaction tx)
        {
            MarketingSql.SaveRows(Database, tx, ds.MarketingSelectedOutputFieldLoad, "OUTPUT_FLD_XREF_ID", INSERT_SQL, UPDATE_SQL, DELETE_SQL);
        }
    }
}
