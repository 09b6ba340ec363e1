/*
 * Finds order-entry tickets with one parameterized PostgreSQL query. TicketSearch splits the
 * SaleID text into a sale number and an optional ticket position. It then passes every filter as a
 * named parameter, built through P, to DataAccess.ExecuteDataset, which fills a new
 * TicketSearchDataset. Each row holds the ticket with its sale, recipient, store, first undeleted
 * payment type, latest delivery status and route, and the design status from TicketDesignStatus.
 * Rows are ordered newest sale first, then by sale number and ticket position. The only state kept
 * between calls is the constant query text and the base class's Database.
 */
using System;
using System.Data;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.OrderEntry
{
    /// <summary>
    /// Searches the tickets of order entry.
    /// </summary>
    public class TicketSearchDataAccess : MercuryDataComponentBase
    {
        // Every filter is off when its argument is null (or 0 for the store, order type and flags).
        // The date applies to the delivery date with DelivDateInd, to the sale date with
        // SaleDateInd or when neither is set. The sale-status flags (Inc 0, Pend 1, Comp 2,
        // File 3, Cancel 4) add up: any one set keeps only the sales in the flagged states. The
        // employee name is matched against the clerk (JobType 1 or null), a designer of the
        // ticket (2) or its driver (3). Assign/Design/Deliv and their Not forms filter on the
        // ticket's design status and delivery; OEInd 1 leaves out POS sales.
        private const string TICKET_SEARCH_SQL =
            "SELECT t.ID AS TICKET_ID, t.SALE_ID, t.TICKET_POSITION, t.AMT AS TICKET_AMT, t.DELIV_DATE, t.AMT_PAID, s.SALE_DATE, " +
            "s.ORDERED_BY AS CUST_NAME, r.NAME AS RECIP_NAME, s.SALE_TYP_ID, t.REFERENCE, " +
            "(SELECT CASE p.PAYMENT_TYP_ID WHEN 1 THEN 'Cash' WHEN 2 THEN 'Credit' WHEN 3 THEN 'House' WHEN 4 THEN 'Check' " +
            " WHEN 5 THEN 'Debit' WHEN 6 THEN 'Write off' WHEN 7 THEN 'Gift Certificate' WHEN 8 THEN 'Gift Card' END " +
            " FROM SALE_PAYMENT p WHERE p.SALE_ID = s.ID AND p.DELETED_IND = 0 ORDER BY p.ITEM_NUM LIMIT 1) AS PAYMENT_TYP, " +
            "d.STATUS_ID::varchar AS DELIVERY_STATUS, st.NAME AS STORE_NAME, s.SALE_STATUS_ID, t.REFUND_IND, " +
            "COALESCE(d.ROUTE, '') AS ACTIVE_ROUTE, t.DELIVERED_IND, COALESCE(ds.STATUS, '') AS DESIGNER_STATUS, " +
            "CASE WHEN t.REFUND_IND = 1 THEN 'Refunded' ELSE '' END AS REFUND_STATUS " +
            "FROM TICKET t JOIN SALE s ON s.ID = t.SALE_ID " +
            "LEFT JOIN RECIPIENT r ON r.ID = t.RECIPIENT_ID " +
            "LEFT JOIN STORE st ON st.STORE_ID = s.STORE_ID " +
            "LEFT JOIN LATERAL (SELECT STATUS_ID, ROUTE, EMP_ID FROM TICKET_STATUS WHERE TICKET_ID = t.ID AND STATUS_TYP = 'D' ORDER BY ID DESC LIMIT 1) d ON true " +
            "CROSS JOIN LATERAL (SELECT TicketDesignStatus(t.ID) AS STATUS) ds " +
            "WHERE (COALESCE(@storeID::int, 0) = 0 OR s.STORE_ID = @storeID::int) " +
            "AND (@date::timestamp IS NULL " +
            " OR (COALESCE(@delivDateInd::int, 0) = 1 AND t.DELIV_DATE::date = @date::timestamp::date) " +
            " OR ((COALESCE(@saleDateInd::int, 0) = 1 OR COALESCE(@delivDateInd::int, 0) = 0) AND s.SALE_DATE::date = @date::timestamp::date)) " +
            "AND (@custName::varchar IS NULL OR s.ORDERED_BY ILIKE '%' || @custName::varchar || '%') " +
            "AND (@recipientName::varchar IS NULL OR r.NAME ILIKE '%' || @recipientName::varchar || '%') " +
            "AND (@productCode::varchar IS NULL OR EXISTS (SELECT 1 FROM ITEM i WHERE i.TICKET_ID = t.ID AND i.DELETED_IND = 0 AND upper(i.PROD_CODE) = upper(@productCode::varchar))) " +
            "AND (@delivZone::varchar IS NULL OR t.DELIVERY_ZONE_ID::varchar = @delivZone::varchar) " +
            "AND (@saleID::int IS NULL OR s.ID = @saleID::int) " +
            "AND (@ticketPosition::int IS NULL OR t.TICKET_POSITION = @ticketPosition::int) " +
            "AND (COALESCE(@orderType::int, 0) = 0 OR s.SALE_TYP_ID = @orderType::int) " +
            "AND (COALESCE(@incInd::int, 0) + COALESCE(@pendInd::int, 0) + COALESCE(@compInd::int, 0) + COALESCE(@fileInd::int, 0) + COALESCE(@cancelInd::int, 0) = 0 " +
            " OR (s.SALE_STATUS_ID = 0 AND @incInd::int = 1) OR (s.SALE_STATUS_ID = 1 AND @pendInd::int = 1) OR (s.SALE_STATUS_ID = 2 AND @compInd::int = 1) " +
            " OR (s.SALE_STATUS_ID = 3 AND @fileInd::int = 1) OR (s.SALE_STATUS_ID = 4 AND @cancelInd::int = 1)) " +
            "AND (COALESCE(@notPrintInd::int, 0) = 0 OR t.TIMES_PRINTED = 0) " +
            "AND (@empName::varchar IS NULL OR EXISTS (SELECT 1 FROM EMPLOYEE e WHERE concat_ws(' ', e.FIRST_NAME, e.LAST_NAME) ILIKE '%' || @empName::varchar || '%' " +
            " AND ((COALESCE(@jobType::int, 1) = 1 AND e.EMPLOYEE_ID = s.CLERK_ID) " +
            "  OR (@jobType::int = 2 AND e.EMPLOYEE_ID IN (SELECT DESIGNER_ID FROM ITEM WHERE TICKET_ID = t.ID AND DELETED_IND = 0)) " +
            "  OR (@jobType::int = 3 AND e.EMPLOYEE_ID = d.EMP_ID)))) " +
            "AND (COALESCE(@assignInd::int, 0) = 0 OR ds.STATUS IN ('Assigned', 'Designed')) " +
            "AND (COALESCE(@notAssignInd::int, 0) = 0 OR ds.STATUS = 'Unassigned') " +
            "AND (COALESCE(@designInd::int, 0) = 0 OR ds.STATUS = 'Designed') " +
            "AND (COALESCE(@notDesignInd::int, 0) = 0 OR ds.STATUS IN ('Unassigned', 'Assigned')) " +
            "AND (COALESCE(@delivInd::int, 0) = 0 OR t.DELIVERED_IND = 1) " +
            "AND (COALESCE(@notDeliverInd::int, 0) = 0 OR t.DELIVERED_IND = 0) " +
            "AND (COALESCE(@pictureSentInd::int, 0) = 0 OR t.PICTURE_ID IS NOT NULL) " +
            "AND (COALESCE(@oeInd::int, 0) = 0 OR COALESCE(s.POS_IND, 0) = 0) " +
            "ORDER BY s.SALE_DATE DESC, t.SALE_ID DESC, t.TICKET_POSITION " +
            "LIMIT CASE WHEN @maxResults::int > 0 THEN @maxResults::int END";

        /// <summary>
        /// Binds the component to Database.Mercury through the base constructor; TicketSearch and P
        /// both hand Database on to DataAccess.
        /// </summary>
        public TicketSearchDataAccess() : base(Database.Mercury)
        {
        }

        /// <summary>
        /// The tickets that pass every given filter, newest sale first, at most MaxResultsInd of
        /// them (0 or null: all). SaleID is a sale number, or "sale/position" for one ticket.
        /// </summary>
        public TicketSearchDataset TicketSearch(int? StoreID, DateTime? Date, int? SaleDateInd, int? DelivDateInd, string CustName,
            string RecipientName, string ProductCode, string DelivZone, string SaleID, int? OrderType, int? IncInd, int? NotPrintInd,
            int? FileInd, int? CompInd, int? PendInd, int? CancelInd, string EmpName, int? JobType, int? AssignInd, int? DesignInd,
            int? DelivInd, int? NotAssignInd, int? NotDesignInd, int? NotDeliverInd, int? PictureSentInd, int? OEInd, int? MaxResultsInd)
        {
            // Both stay null unless SaleID has text, and a null parameter switches its filter off
            // in the query.
            int? saleID = null;
            int? ticketPosition = null;
            // A null, empty or all-blank SaleID skips parsing, so the search is not limited to one
            // sale.
            if (SaleID != null && SaleID.Trim().Length > 0)
            {
                // Trimming first means " 1234/2 " splits into "1234" and "2".
                string[] parts = SaleID.Trim().Split('/');
                // int.Parse throws FormatException on a non-numeric sale part such as "A12", and
                // then no query runs. Its default style accepts surrounding spaces, so "1234 / 2"
                // also parses.
                saleID = int.Parse(parts[0]);
                // Only the first two parts are read. For "1234/2/9", saleID is 1234,
                // ticketPosition is 2, and "9" is ignored.
                if (parts.Length > 1)
                {
                    // An empty position, as in "1234/", makes int.Parse throw instead of searching
                    // the whole sale.
                    ticketPosition = int.Parse(parts[1]);
                }
            }
            // The SQL casts each parameter (::int, ::varchar, ::timestamp), so a null value still
            // has a type in the comparisons. Dates are compared as ::date, so any time on the
            // given day matches. With both DelivDateInd and SaleDateInd set to 1, a ticket matches
            // on either date. MaxResultsInd 0 or null turns the CASE into LIMIT NULL, which
            // returns every row; 25 returns at most 25.
            return (TicketSearchDataset)DataAccess.ExecuteDataset(Database, CommandType.Text, TICKET_SEARCH_SQL, new TicketSearchDataset(),
                P("@storeID", StoreID), P("@date", Date), P("@saleDateInd", SaleDateInd), P("@delivDateInd", DelivDateInd),
                P("@custName", CustName), P("@recipientName", RecipientName), P("@productCode", ProductCode), P("@delivZone", DelivZone),
                P("@saleID", saleID), P("@ticketPosition", ticketPosition), P("@orderType", OrderType), P("@incInd", IncInd),
                P("@notPrintInd", NotPrintInd), P("@fileInd", FileInd), P("@compInd", CompInd), P("@pendInd", PendInd),
                P("@cancelInd", CancelInd), P("@empName", EmpName), P("@jobType", JobType), P("@assignInd", AssignInd),
                P("@designInd", DesignInd), P("@delivInd", DelivInd), P("@notAssignInd", NotAssignInd), P("@notDesignInd", NotDesignInd),
                P("@notDeliverInd", NotDeliverInd), P("@pictureSentInd", PictureSentInd), P("@oeInd", OEInd), P("@maxResults", MaxResultsInd));
        }

        /// <summary>
        /// Builds each named parameter for this component's Database, so all parameters of one call
        /// target the same connection settings.
        /// </summary>
        private IDbDataParameter P(string name, object value)
        {
            return DataAccess.CreateParameter(Database, name, value);
        }
    }
}
