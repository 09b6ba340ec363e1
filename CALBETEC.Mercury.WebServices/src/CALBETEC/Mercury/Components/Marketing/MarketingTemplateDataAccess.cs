/*
 * Loads every marketing template and every template mapping into one MarketingTemplateMapping
 * dataset, with a single batch of two SELECT statements.
 */
using System;
using System.Data;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.Marketing
{
    /// <summary>
    /// Marketing templates and which campaign and distribution types use them.
    /// </summary>
    public class MarketingTemplateDataAccess : MercuryDataComponentBase
    {
        /// <summary>
        /// Two statements separated by a semicolon give two result sets: templates by name, then
        /// mappings by id.
        /// </summary>
        private const string LOAD_SQL =
            "SELECT MARKETING_TEMPLATE_ID, NAME, FILE_INDEX_ID FROM MARKETING_TEMPLATE ORDER BY NAME; " +
            "SELECT MKTG_TEMPLATE_MAPPING_ID, CAMPAIGN_TYP_ID, DISTRIBUTION_TYP_ID, MARKETING_TEMPLATE_ID " +
            "FROM MKTG_TEMPLATE_MAPPING ORDER BY MKTG_TEMPLATE_MAPPING_ID";

        public MarketingTemplateDataAccess() : base(Database.Mercury)
        {
        }

        /// <summary>
        /// Every template with its mappings.
        /// </summary>
        public MarketingTemplateMapping Load()
        {
            // Mapping rows point to templates through MARKETING_TEMPLATE_ID.
            MarketingTemplateMapping ds = new MarketingTemplateMapping();
            DataAccess.ExecuteDataset(Database, CommandType.Text, LOAD_SQL, ds);
            return ds;
        }
    }
}
