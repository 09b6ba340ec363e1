using System;
using System.Data;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.OrderEntry
{
    /// <summary>
    /// The designers' work: the product items to design and who designs them.
    /// </summary>
    public class TicketSearchByDesignerDataAccess : MercuryDataComponentBase
    {
        // An item is Unassigned without a designer, Assigned (in production) until its design
        // date is set, then Designed. Cancelled sales and deleted items are left out.
        private const string ITEM_STATUS = "CASE WHEN i.DESIGNER_ID IS NULL THEN 'Unassigned' WHEN i.DESIGN_DATE IS NULL THEN 'Assigned' ELSE 'Designed' END";

        private const string ITEMS_FROM =
            "FROM ITEM i JOIN TICKET t ON t.ID = i.TICKET_ID JOIN SALE s ON s.ID = t.SALE_ID LEFT JOIN RECIPIENT r ON r.ID = t.RECIPIENT_ID " +
            "LEFT JOIN EMPLOYEE e ON e.EMPLOYEE_ID = i.DESIGNER_ID LEFT JOIN STORE st ON st.STORE_ID = s.STORE_ID " +
            "WHERE i.ITEM_TYP = 'P' AND i.DELETED_IND = 0 AND s.SALE_STATUS_ID <> 4 " +
            "AND (@deliveryDate::timestamp IS NULL OR t.DELIV_DATE::date = @deliveryDate::timestamp::date) " +
            "AND (COALESCE(@storeID::int, 0) = 0 OR s.STORE_ID = @storeID::int) ";

        // The status flags add up; none set keeps every item. A ticket number is a sale number,
        // or "sale/position" for one ticket.
        private const string SEARCH_SQL =
            "SELECT i.ID AS ITEM_ID, r.NAME AS RECIPIENT, t.ID AS TICKET_ID, t.SALE_ID, t.TICKET_POSITION, s.SALE_TYP_ID, " +
            "t.DELIVERY_PRIORITY_CODE_ID::varchar AS PRIORITY, t.SECOND_CHOICE_CODE AS CODE, t.DELIVERY_ZONE_ID::varchar AS ZONE, " +
            "i.QUANTITY AS QTY, i.PROD_CODE AS PRODUCT_CODE, i.ITEM_EXT_REF AS PRODUCT_ID, i.DESCRIPTION AS PRODUCT_NAME, " +
            "i.LINE_ITEM_AMT AS PRICE, st.NAME AS STORE, i.DESIGNER_ID, concat_ws(' ', e.FIRST_NAME, e.LAST_NAME) AS DESIGNER_NAME, " +
            ITEM_STATUS + " AS STATUS " +
            ITEMS_FROM +
            "AND (@designerID::int IS NULL OR i.DESIGNER_ID = @designerID::int) " +
            "AND (@saleID::int IS NULL OR s.ID = @saleID::int) " +
            "AND (@ticketPosition::int IS NULL OR t.TICKET_POSITION = @ticketPosition::int) " +
            "AND (COALESCE(@assignedInd::int, 0) + COALESCE(@unassignedInd::int, 0) + COALESCE(@designedInd::int, 0) + COALESCE(@notdesignedInd::int, 0) = 0 " +
            " OR (@assignedInd::int = 1 AND " + ITEM_STATUS + " = 'Assigned') OR (@unassignedInd::int = 1 AND i.DESIGNER_ID IS NULL) " +
            " OR (@designedInd::int = 1 AND i.DESIGN_DATE IS NOT NULL) OR (@notdesignedInd::int = 1 AND i.DESIGN_DATE IS NULL)) " +
            "ORDER BY t.DELIV_DATE, t.SALE_ID, t.TICKET_POSITION, i.ITEM_NUMBER";

        // Per store and designer (a row without designer counts the unassigned items).
        private const string ANALYSIS_SQL =
            "SELECT i.DESIGNER_ID AS designer_id, CASE WHEN i.DESIGNER_ID IS NOT NULL THEN concat_ws(' ', e.FIRST_NAME, e.LAST_NAME) END AS designer_name, " +
            "s.STORE_ID AS store_id, COALESCE(st.NAME, '') AS store_name, " +
            "count(*) FILTER (WHERE i.DESIGNER_ID IS NULL)::int AS unassigned, " +
            "count(*) FILTER (WHERE i.DESIGNER_ID IS NOT NULL AND i.DESIGN_DATE IS NULL)::int AS inProduction, " +
            "count(i.DESIGN_DATE)::int AS designed, count(i.DESIGNER_ID)::int AS amount_assigned " +
            ITEMS_FROM +
            "GROUP BY i.DESIGNER_ID, e.FIRST_NAME, e.LAST_NAME, s.STORE_ID, st.NAME ORDER BY s.STORE_ID, i.DESIGNER_ID NULLS FIRST";

        public TicketSearchByDesignerDataAccess() : base(Database.Mercury)
        {
        }

        /// <summary>
        /// The product items to design, filtered on delivery date, designer, store, ticket number
        /// and design status.
        /// </summary>
        public TicketSearchByDesignerDataset TicketSearchByDesigner(DateTime? deliveryDate, int? designerID, int? storeID, string ticketID,
            int? assignedInd, int? unassignedInd, int? designedInd, int? notdesignedInd)
        {
            int? saleID = null;
            int? ticketPosition = null;
            if (ticketID != null && ticketID.Trim().Length > 0)
            {
                string[] parts = ticketID.Trim().Split('/');
                saleID = int.Parse(parts[0]);
                if (parts.Length > 1)
                {
                    ticketPosition = int.Parse(parts[1]);
                }
            }
            return (TicketSearchByDesignerDataset)DataAccess.ExecuteDataset(Database, CommandType.Text, SEARCH_SQL, new TicketSearchByDesignerDataset(),
                P("@deliveryDate", deliveryDate), P("@storeID", storeID), P("@designerID", designerID), P("@saleID", saleID),
                P("@ticketPosition", ticketPosition), P("@assignedInd", assignedInd), P("@unassignedInd", unassignedInd),
                P("@designedInd", designedInd), P("@notdesignedInd", notdesignedInd));
        }

        /// <summary>
        /// Each designer's assignments for the delivery date: unassigned, in production, designed
        /// and assigned item counts, per store.
        /// </summary>
        public DesignerAnalysisDataSet GetDesignAnalysis(DateTime? deliveryDate, int? storeID)
        {
            return (DesignerAnalysisDataSet)DataAccess.ExecuteDataset(Database, CommandType.Text, ANALYSIS_SQL, new DesignerAnalysisDataSet(),
                P("@deliveryDate", deliveryDate), P("@storeID", storeID));
        }

        private IDbDataParameter P(string name, object value)
        {
            return DataAccess.CreateParameter(Database, name, value);
        }
    }
}
