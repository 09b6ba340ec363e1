using System;
using System.Data;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;
using CALBETEC.Mercury.Components.Customer;

namespace CALBETEC.Mercury.Components.Product
{
    /// <summary>
    /// A store's products.
    /// </summary>
    public class ProductDataAccess : MercuryDataComponentBase
    {
        private const string SEARCH_SQL =
            "SELECT p.ID, p.STORE_ID, p.PROD_CODE, p.DESCRIPTION, p.PRICE, p.PRODUCT_CATEGORY_ID, c.NAME AS CATEGORY_NAME, " +
            "p.OCCASION_ID, p.QUICK_PICK_IND, p.ACTIVE_IND FROM PRODUCT p LEFT JOIN PRODUCT_CATEGORY c ON c.ID = p.PRODUCT_CATEGORY_ID " +
            "WHERE p.STORE_ID = @storeID";

        public ProductDataAccess() : base(Database.Mercury)
        {
        }

        /// <summary>
        /// The store's products by code, at most topN of them. prodCode matches the start of the
        /// code; the other criteria count when above 0: category type, category, occasion, and
        /// prodPrice keeps the products that cost no more. prodQuickPick = 1 keeps the quick
        /// picks; inactive products are left out unless showInActive is 1.
        /// </summary>
        public ProductDataset ProductSearch(int storeID, string prodCode, int prodCatTyp, int prodCatID, float prodPrice,
            int prodOccasionID, int prodQuickPick, int showInActive, int topN)
        {
            SearchFilter filter = new SearchFilter(Database, SEARCH_SQL);
            filter.Append("", "@storeID", storeID);
            filter.And("p.PROD_CODE ILIKE @prodCode || '%'", "@prodCode", prodCode);
            filter.And("c.PRODUCT_CATEGORY_TYP_ID = @prodCatTyp", "@prodCatTyp", prodCatTyp > 0 ? (object)prodCatTyp : null);
            filter.And("p.PRODUCT_CATEGORY_ID = @prodCatID", "@prodCatID", prodCatID > 0 ? (object)prodCatID : null);
            filter.And("p.PRICE <= @prodPrice", "@prodPrice", prodPrice > 0 ? (object)(decimal)prodPrice : null);
            filter.And("p.OCCASION_ID = @occasionID", "@occasionID", prodOccasionID > 0 ? (object)prodOccasionID : null);
            if (prodQuickPick == 1)
            {
                filter.And("p.QUICK_PICK_IND = 1");
            }
            if (showInActive != 1)
            {
                filter.And("p.ACTIVE_IND = 1");
            }
            filter.Append(" ORDER BY p.PROD_CODE, p.ID");
            if (topN > 0)
            {
                filter.Append(" LIMIT @topN", "@topN", topN);
            }

            ProductDataset ds = new ProductDataset();
            filter.Fill(ds);
            return ds;
        }
    }
}
