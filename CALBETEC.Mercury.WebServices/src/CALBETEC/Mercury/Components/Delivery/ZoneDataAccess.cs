using System;
using System.Collections;
using System.Data;
using CALBETEC.Mercury.Common;

namespace CALBETEC.Mercury.Components.Delivery
{
    /// <summary>
    /// Reads and saves delivery zones (with their MIF/MID maps and postal-code lists), and counts
    /// the orders of a day that no route holds yet.
    /// </summary>
    public class ZoneDataAccess : DeliveryDataAccessBase
    {
        private const string ZONE_SQL =
            "SELECT DELIVERY_ZONE_ID, DELIVERY_ZONE_NAME, CODE, ZONE_TYP_ID, ACTIVE_IND, STORE_ID, POSTAL_CODE, " +
            "ZONE_POSTAL_CODE_LIST, LATITUDE, LONGITUDE, TAX_CODE, MIF_CONTENTS, MID_CONTENTS FROM DELIVERY_ZONE ";

        private const string ZONE_LIST = "DELIVERY_ZONE_ID = ANY (string_to_array(@zones::text, ',')::int[]) ";

        private const string MIF_SQL =
            "SELECT DELIVERY_ZONE_ID, DELIVERY_ZONE_NAME, MIF_CONTENTS, MID_CONTENTS FROM DELIVERY_ZONE WHERE " +
            ZONE_LIST + "ORDER BY DELIVERY_ZONE_NAME, DELIVERY_ZONE_ID";

        // An order is international when its recipient's country differs from its store's.
        private const string SUMMARY_SQL =
            "SELECT o.DELIVERY_ZONE_ID, z.DELIVERY_ZONE_NAME, " +
            "COUNT(*) FILTER (WHERE NOT o.INTL) AS DOMESTIC_COUNT, COUNT(*) FILTER (WHERE o.INTL) AS INTERNATIONAL_COUNT " +
            "FROM (SELECT d.*, UPPER(COALESCE(d.COUNTRY_ABBREV, c.COUNTRY_ABBREV, '')) <> " +
            "UPPER(COALESCE(c.COUNTRY_ABBREV, d.COUNTRY_ABBREV, '')) AS INTL " +
            "FROM DELIVERY_ORDER d LEFT JOIN STORE_CONTACT c ON c.STORE_ID = d.STORE_ID) o " +
            "LEFT JOIN DELIVERY_ZONE z ON z.DELIVERY_ZONE_ID = o.DELIVERY_ZONE_ID " +
            "WHERE o.ROUTE_ID IS NULL AND o.DELIVERED_IND = 0 AND o.DELIV_DATE::date = @date::date " +
            "AND (@storeId::int IS NULL OR o.STORE_ID = @storeId::int) " +
            "AND (COALESCE(@priorities::text, '') = '' OR o.DELIVERY_PRIORITY_CODE_ID = ANY (string_to_array(@priorities::text, ',')::int[])) " +
            "GROUP BY o.DELIVERY_ZONE_ID, z.DELIVERY_ZONE_NAME ORDER BY z.DELIVERY_ZONE_NAME, o.DELIVERY_ZONE_ID";

        private const string ZONE_TYPE_SQL = "SELECT ID, DESCRIPTION FROM DELIVERY_ZONE_TYP ORDER BY ID";

        private const string TAX_CODE_SQL =
            "SELECT z.TAX_CODE, z.DELIVERY_ZONE_ID, z.DELIVERY_ZONE_NAME, t.DESCRIPTION AS ZONE_TYPE " +
            "FROM DELIVERY_ZONE z JOIN DELIVERY_ZONE_TYP t ON t.ID = z.ZONE_TYP_ID " +
            "WHERE z.TAX_CODE IS NOT NULL AND z.ACTIVE_IND = 1 ORDER BY z.TAX_CODE, z.DELIVERY_ZONE_NAME";

        private static readonly string[] KEY = { "DELIVERY_ZONE_ID" };
        private static readonly string[] COLUMNS = { "DELIVERY_ZONE_NAME", "CODE", "ZONE_TYP_ID", "ACTIVE_IND", "STORE_ID",
            "POSTAL_CODE", "ZONE_POSTAL_CODE_LIST", "LATITUDE", "LONGITUDE", "TAX_CODE", "MIF_CONTENTS", "MID_CONTENTS" };

        public ZoneDataAccess()
        {
        }

        /// <summary>
        /// Every delivery zone.
        /// </summary>
        public ZoneDataset Load()
        {
            return Fill(new ZoneDataset(), ZONE_SQL + "ORDER BY DELIVERY_ZONE_NAME, DELIVERY_ZONE_ID");
        }

        /// <summary>
        /// The zones whose ids are listed.
        /// </summary>
        public ZoneDataset Load(ArrayList zones)
        {
            return Fill(new ZoneDataset(), ZONE_SQL + "WHERE " + ZONE_LIST + "ORDER BY DELIVERY_ZONE_NAME, DELIVERY_ZONE_ID",
                Param("@zones", IdList(zones)));
        }

        /// <summary>
        /// The MIF/MID maps of the listed zones.
        /// </summary>
        public ZoneMIFDataset LoadMIF(ArrayList zones)
        {
            return Fill(new ZoneMIFDataset(), MIF_SQL, Param("@zones", IdList(zones)));
        }

        /// <summary>
        /// Per zone, the domestic and international orders of the date, of every store, that no
        /// route holds; priorityIDList (comma-separated, empty for all) filters their priority.
        /// </summary>
        public ZoneSummaryDataset LoadZoneSummary(DateTime date, string priorityIDList)
        {
            return Summary(date, null, priorityIDList);
        }

        /// <summary>
        /// The same for one store. A storeId of -1 counts every store, without the priority filter.
        /// </summary>
        public ZoneSummaryDataset LoadZoneSummary(DateTime date, int storeId, string priorityIDList)
        {
            return storeId == -1 ? Summary(date, null, null) : Summary(date, storeId, priorityIDList);
        }

        private ZoneSummaryDataset Summary(DateTime date, object storeId, string priorityIDList)
        {
            return Fill(new ZoneSummaryDataset(), SUMMARY_SQL, Param("@date", date), Param("@storeId", storeId),
                Param("@priorities", priorityIDList));
        }

        /// <summary>
        /// The zone types, in the order zones are matched.
        /// </summary>
        public ZoneTypeDataset LoadZoneType()
        {
            return Fill(new ZoneTypeDataset(), ZONE_TYPE_SQL);
        }

        /// <summary>
        /// The tax codes of the active zones, one row per zone (table TaxCode).
        /// </summary>
        public DataSet GetTaxCodeList()
        {
            DataSet ds = new DataSet("TaxCodeDataSet");
            ds.Tables.Add("TaxCode");
            return Fill(ds, TAX_CODE_SQL);
        }

        /// <summary>
        /// Inserts, updates and deletes the changed zones; a new zone gets its id. Zones changed
        /// by someone else since they were loaded are marked with a row error unless overwrite.
        /// </summary>
        public void Save(ZoneDataset zoneDataSet, bool overwrite)
        {
            using (MercuryDataTransaction tx = BeginTransaction())
            {
                foreach (ZoneDataset.DeliveryZoneLoadRow row in zoneDataSet.DeliveryZoneLoad.Select("", "", DataViewRowState.Added | DataViewRowState.ModifiedCurrent | DataViewRowState.Deleted))
                {
                    switch (row.RowState)
                    {
                        case DataRowState.Added:
                            row.DELIVERY_ZONE_ID = Convert.ToInt32(InsertRow(tx, "DELIVERY_ZONE", row, COLUMNS, "DELIVERY_ZONE_ID"));
                            break;
                        case DataRowState.Modified:
                            UpdateRow(tx, "DELIVERY_ZONE", row, KEY, COLUMNS, overwrite);
                            break;
                        case DataRowState.Deleted:
                            DeleteRow(tx, "DELIVERY_ZONE", row, KEY, COLUMNS, overwrite);
                            break;
                    }
                }
                tx.Commit();
            }
        }
    }
}
