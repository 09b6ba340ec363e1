using System;
using System.Collections;
using System.Data;
using CALBETEC.Mercury.Common;

namespace CALBETEC.Mercury.Components.Delivery
{
    /// <summary>
    /// Reads delivery orders (order-entry tickets, through the DELIVERY_ORDER view) with their
    /// items and the note codes, and saves order data and the delivery status drivers report.
    /// </summary>
    public class OrderDataAccess : DeliveryDataAccessBase
    {
        private const string ORDER_SQL =
            "SELECT TICKET_ID, SALE_ID, STORE_ID, DELIV_DATE, DELIVERY_ZONE_ID, DELIVERY_PRIORITY_CODE_ID, DELIV_EXCLUDE_IND, " +
            "ROUTE_STATUS_ID, DELIVERED_IND, ROUTE_ID, STOP_NUMBER, RECIPIENT_NAME, ADDRESS, CITY_NAME, STATE_PROV_ABBREV, " +
            "POSTAL_CODE, COUNTRY_ABBREV, LATITUDE, LONGITUDE, SPECIAL_INSTR FROM DELIVERY_ORDER " +
            "WHERE DELIV_DATE::date = @date::date AND (@storeId::int IS NULL OR STORE_ID = @storeId::int) " +
            "AND (COALESCE(@orders::text, '') = '' OR TICKET_ID = ANY (string_to_array(@orders::text, ',')::int[])) " +
            "AND (@designed::int = 0 OR DESIGNED) " +
            "AND (COALESCE(@priorities::text, '') = '' OR DELIVERY_PRIORITY_CODE_ID = ANY (string_to_array(@priorities::text, ',')::int[])) " +
            "AND (@zones::text IS NULL AND @routes::text IS NULL " +
            "OR DELIVERY_ZONE_ID = ANY (string_to_array(@zones::text, ',')::int[]) AND (@routes::text IS NULL OR ROUTE_ID IS NULL) " +
            "OR ROUTE_ID = ANY (string_to_array(@routes::text, ',')::int[])) " +
            "ORDER BY ROUTE_ID NULLS FIRST, STOP_NUMBER, TICKET_ID";

        private const string ITEM_SQL =
            "SELECT ID, TICKET_ID, ITEM_NUMBER, QUANTITY, DESCRIPTION, PROD_CODE, DESIGN_DATE FROM ITEM " +
            "WHERE TICKET_ID = ANY (string_to_array(@tickets::text, ',')::int[]) AND DELETED_IND = 0 AND ITEM_TYP = 'P' " +
            "ORDER BY TICKET_ID, ITEM_NUMBER";

        private const string NOTE_CODE_SQL = "SELECT NOTE_CODE_ID, CODE, DESCRIPTION, FAILED_IND FROM NOTE_CODE ORDER BY CODE, NOTE_CODE_ID";

        // The stop's status is copied to its ticket, logged as a delivery status of the ticket,
        // and a failed delivery waits in DELIVERY_FAILED_ORDER to be rerouted.
        private const string TICKET_STATUS_SQL =
            "UPDATE TICKET SET DELIVERED_IND = @delivered::smallint, DATE_DELIVERED = @deliveredAt::timestamp, " +
            "DELIV_STATUS_NOTE_CODE_ID = @noteCode::int, ATTEMPTED_DELIVERY_COUNT = COALESCE(ATTEMPTED_DELIVERY_COUNT, 0) + 1 " +
            "WHERE ID = @ticketId; " +
            "INSERT INTO TICKET_STATUS (TICKET_ID, STATUS_TYP, STATUS_ID, ROUTE, EMP_ID) " +
            "SELECT @ticketId, 'D', @noteCode::int, r.ROUTE_NAME, r.DRIVER_ID FROM DELIVERY_ROUTE r WHERE r.ROUTE_ID = @routeId; " +
            "INSERT INTO DELIVERY_FAILED_ORDER (TICKET_ID, ROUTE_ID, NOTE_CODE_ID) " +
            "SELECT @ticketId, @routeId, n.NOTE_CODE_ID FROM NOTE_CODE n WHERE n.NOTE_CODE_ID = @noteCode::int AND n.FAILED_IND = 1";

        private static readonly string[] ORDER_KEY = { "ID:TICKET_ID" };
        private static readonly string[] ORDER_COLUMNS = { "DELIV_DATE", "DELIVERY_ZONE_ID", "DELIVERY_PRIORITY_CODE_ID", "DELIV_EXCLUDE_IND" };
        private static readonly string[] STOP_KEY = { "ROUTE_ID", "TICKET_ID" };
        private static readonly string[] STATUS_COLUMNS = { "NOTE_CODE_ID", "DELIVERED_IND", "DELIVERED_DATETIME" };

        public OrderDataAccess()
        {
        }

        /// <summary>
        /// The store's orders of the delivery date; only orderId's when it is given.
        /// </summary>
        public OrderDataset Load(DateTime deliveryDate, int storeId, string orderId)
        {
            return Query(deliveryDate, storeId, orderId, false, null, null, null);
        }

        /// <summary>
        /// The store's orders of the delivery date in the listed zones.
        /// </summary>
        public OrderDataset Load(ArrayList zones, DateTime deliveryDate, int storeId, bool designedOrders, string priorityIDList)
        {
            return Query(deliveryDate, storeId, null, designedOrders, priorityIDList, IdList(zones), null);
        }

        /// <summary>
        /// The listed orders (comma-separated ticket ids) of the store and delivery date.
        /// </summary>
        public OrderDataset Load(string orders, DateTime deliveryDate, int storeId, bool designedOrders)
        {
            return Query(deliveryDate, storeId, orders, designedOrders, null, null, null);
        }

        /// <summary>
        /// The orders of every store of the delivery date in the listed zones.
        /// </summary>
        public OrderDataset Load(ArrayList zones, DateTime deliveryDate, bool designedOrders, string priorityIDList)
        {
            return Query(deliveryDate, null, null, designedOrders, priorityIDList, IdList(zones), null);
        }

        /// <summary>
        /// routesOnly 0: the orders of the listed zones that no route holds, and the orders on the
        /// listed routes; 1: only the orders on the routes.
        /// </summary>
        public OrderDataset Load(ArrayList zone, DateTime deliveryDate, int storeId, ArrayList routeList, int routesOnly)
        {
            return Query(deliveryDate, storeId, null, false, null, routesOnly == 1 ? string.Empty : IdList(zone), IdList(routeList));
        }

        /// <summary>
        /// The orders on the listed routes (routesOnly is 1).
        /// </summary>
        public OrderDataset Load(ArrayList routeList, DateTime deliveryDate, int storeId, int routesOnly)
        {
            return Load(null, deliveryDate, storeId, routeList, routesOnly);
        }

        private OrderDataset Query(DateTime deliveryDate, object storeId, string orders, bool designedOrders, string priorityIDList, string zones, string routes)
        {
            return Fill(new OrderDataset(), ORDER_SQL, Param("@date", deliveryDate), Param("@storeId", storeId),
                Param("@orders", orders), Param("@designed", designedOrders ? 1 : 0), Param("@priorities", priorityIDList),
                Param("@zones", zones), Param("@routes", routes));
        }

        /// <summary>
        /// The product items of the listed orders (ticket ids).
        /// </summary>
        public ItemDataset LoadItems(ArrayList invoiceList)
        {
            return Fill(new ItemDataset(), ITEM_SQL, Param("@tickets", IdList(invoiceList)));
        }

        /// <summary>
        /// Every note code.
        /// </summary>
        public NoteCodeDataset LoadNoteCodes()
        {
            return Fill(new NoteCodeDataset(), NOTE_CODE_SQL);
        }

        /// <summary>
        /// Saves the delivery status of the modified stops, and passes it on to their tickets.
        /// </summary>
        public void SavedDeliveryStatus(TruckStopDataset deliveryStatus, bool overwrite)
        {
            using (MercuryDataTransaction tx = BeginTransaction())
            {
                foreach (TruckStopDataset.TruckStopRow row in deliveryStatus.TruckStop.Select("", "", DataViewRowState.ModifiedCurrent))
                {
                    if (UpdateRow(tx, "DELIVERY_ROUTE_STOP", row, STOP_KEY, STATUS_COLUMNS, overwrite))
                    {
                        NonQuery(tx, TICKET_STATUS_SQL, Param("@delivered", row.DELIVERED_IND), Param("@deliveredAt", row["DELIVERED_DATETIME"]),
                            Param("@noteCode", row["NOTE_CODE_ID"]), Param("@ticketId", row.TICKET_ID), Param("@routeId", row.ROUTE_ID));
                    }
                }
                tx.Commit();
            }
        }

        /// <summary>
        /// Saves the delivery date, zone, priority and exclusion of the modified orders.
        /// </summary>
        public void UpdateOrderData(OrderDataset orders, bool overwrite)
        {
            using (MercuryDataTransaction tx = BeginTransaction())
            {
                foreach (DataRow row in orders.DeliveryOrder.Select("", "", DataViewRowState.ModifiedCurrent))
                {
                    UpdateRow(tx, "TICKET", row, ORDER_KEY, ORDER_COLUMNS, overwrite);
                }
                tx.Commit();
            }
        }
    }
}
