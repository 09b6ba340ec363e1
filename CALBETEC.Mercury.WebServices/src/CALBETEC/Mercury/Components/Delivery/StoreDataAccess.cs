using System;
using CALBETEC.Mercury.Common;

namespace CALBETEC.Mercury.Components.Delivery
{
    /// <summary>
    /// Reads stores with their main contact keys, and the route priorities.
    /// </summary>
    public class StoreDataAccess : DeliveryDataAccessBase
    {
        private const string STORE_SQL =
            "SELECT s.STORE_ID, s.NAME, c.MAIN_STORE_IND FROM STORE s " +
            "LEFT JOIN STORE_CONTACT c ON c.STORE_ID = s.STORE_ID ORDER BY s.NAME, s.STORE_ID";

        private const string PRIORITY_SQL =
            "SELECT PRIORITY_ID, DESCRIPTION, SORT_ORDER FROM ROUTE_PRIORITY ORDER BY SORT_ORDER, PRIORITY_ID";

        private const string DETAILS_SQL =
            "SELECT s.STORE_ID, s.NAME, c.MAIN_STORE_IND, c.ADDRESS, c.CITY_NAME, c.STATE_PROV_ABBREV, " +
            "c.POSTAL_CODE, c.COUNTRY_ABBREV, c.PHONE_NBR, c.LATITUDE, c.LONGITUDE " +
            "FROM STORE s LEFT JOIN STORE_CONTACT c ON c.STORE_ID = s.STORE_ID ";

        public StoreDataAccess()
        {
        }

        /// <summary>
        /// Every store.
        /// </summary>
        public StoreDataset Load()
        {
            return Fill(new StoreDataset(), STORE_SQL);
        }

        /// <summary>
        /// The route priorities in their sort order.
        /// </summary>
        public PriorityDataSet LoadPriority()
        {
            return Fill(new PriorityDataSet(), PRIORITY_SQL);
        }

        /// <summary>
        /// The main store's details (no row when no store is marked main).
        /// </summary>
        public StoreDetailsDataset LoadMain()
        {
            return Fill(new StoreDetailsDataset(), DETAILS_SQL + "WHERE c.MAIN_STORE_IND = 1 ORDER BY s.STORE_ID LIMIT 1");
        }

        /// <summary>
        /// The details of one store.
        /// </summary>
        public StoreDetailsDataset Load(int storeId)
        {
            return Fill(new StoreDetailsDataset(), DETAILS_SQL + "WHERE s.STORE_ID = @storeId", Param("@storeId", storeId));
        }

        /// <summary>
        /// The main store's country, upper case; empty when no main store has one.
        /// </summary>
        public string LoadDefaultCountryOfStore()
        {
            StoreDetailsDataset ds = Fill(new StoreDetailsDataset(), DETAILS_SQL +
                "WHERE c.MAIN_STORE_IND = 1 AND c.COUNTRY_ABBREV IS NOT NULL ORDER BY s.STORE_ID LIMIT 1");
            return ds.StoreDetails.Count == 0 ? string.Empty : ds.StoreDetails[0].COUNTRY_ABBREV.Trim().ToUpper();
        }
    }
}
