/*
 * Reads the four lookup tables behind the list screen's Customer Type tab, each into its own typed
 * dataset: campaign types, list categories, list options and the pairs that put options in
 * categories. There are four separate queries, none in a transaction, and each is ordered by its
 * id columns.
 */
using System;
using System.Data;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.Marketing
{
    /// <summary>
    /// Campaign types, their list categories, the list options and which options each category
    /// holds: the Customer Type tab of the list screen.
    /// </summary>
    public class ListCategoryMappingDataAccess : MercuryDataComponentBase
    {
        public ListCategoryMappingDataAccess() : base(Database.Mercury)
        {
        }

        /// <summary>
        /// Categories point to campaign types through CAMPAIGN_TYP_ID, and each mapping row pairs
        /// one category with one option. The caller links the four datasets by these ids.
        /// </summary>
        public void Load(out CampaignTypeDataSet campaignTypeDataSet, out ListCategoryDataSet listCategoryDataSet,
                         out ListOptionDataSet listOptionDataSet, out ListCategoryMappingDataSet listCategoryMappingDataSet)
        {
            campaignTypeDataSet = new CampaignTypeDataSet();
            DataAccess.ExecuteDataset(Database, CommandType.Text,
                "SELECT CAMPAIGN_TYP_ID, DESCRIPTION FROM CAMPAIGN_TYPE ORDER BY CAMPAIGN_TYP_ID", campaignTypeDataSet);
            listCategoryDataSet = new ListCategoryDataSet();
            DataAccess.ExecuteDataset(Database, CommandType.Text,
                "SELECT LIST_CATEGORY_ID, CAMPAIGN_TYP_ID, DESCRIPTION FROM LIST_CATEGORY ORDER BY LIST_CATEGORY_ID", listCategoryDataSet);
            listOptionDataSet = new ListOptionDataSet();
            DataAccess.ExecuteDataset(Database, CommandType.Text,
                "SELECT LIST_OPTION_ID, DESCRIPTION FROM LIST_OPTION ORDER BY LIST_OPTION_ID", listOptionDataSet);
            listCategoryMappingDataSet = new ListCategoryMappingDataSet();
            // Ordered by category, then option, so each category's options come together.
            DataAccess.ExecuteDataset(Database, CommandType.Text,
                "SELECT LIST_CATEGORY_ID, LIST_OPTION_ID FROM LIST_CATEGORY_MAPPING ORDER BY LIST_CATEGORY_ID, LIST_OPTION_ID", listCategoryMappingDataSet);
        }
    }
}
