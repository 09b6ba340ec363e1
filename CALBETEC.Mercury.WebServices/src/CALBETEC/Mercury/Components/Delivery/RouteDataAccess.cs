using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using CALBETEC.Mercury.Common;

namespace CALBETEC.Mercury.Components.Delivery
{
    /// <summary>
    /// Reads and saves delivery routes with their stops, failed deliveries and GPS data. Route
    /// status: 0 saved, 1 in progress, 2 completed; a ticket carries the status of its latest route.
    /// </summary>
    public class RouteDataAccess : DeliveryDataAccessBase
    {
        /// <summary>A route or stop has a complete GPS signal.</summary>
        public const int COMPLETED = 1;

        /// <summary>A route or stop has no complete GPS signal.</summary>
        public const int NON_COMPLETED = 0;

        public const int ROUTE_COMPLETED = 2;

        private const string ROUTE_SQL =
            "SELECT ROUTE_ID, ROUTE_NAME, STORE_ID, DELIVERY_DATE, DRIVER_ID, TRUCK_ID, ROUTE_STATUS_ID, QA_COMPLETE_IND, " +
            "GPS_COMPLETE_IND FROM DELIVERY_ROUTE WHERE ";

        private const string ROUTE_LIST = "ROUTE_ID = ANY (string_to_array(@routes::text, ',')::int[]) ";

        private const string SUMMARY_SQL =
            "SELECT r.ROUTE_ID, r.ROUTE_NAME, r.DELIVERY_DATE, r.ROUTE_STATUS_ID, " +
            "NULLIF(TRIM(COALESCE(e.FIRST_NAME, '') || ' ' || COALESCE(e.LAST_NAME, '')), '') AS DRIVER_NAME, t.NAME AS TRUCK_NAME, " +
            "(SELECT COUNT(*) FROM DELIVERY_ROUTE_STOP s WHERE s.ROUTE_ID = r.ROUTE_ID) AS STOP_COUNT, " +
            "(SELECT COUNT(*) FROM DELIVERY_ROUTE_STOP s WHERE s.ROUTE_ID = r.ROUTE_ID AND s.DELIVERED_IND = 1) AS DELIVERED_COUNT " +
            "FROM DELIVERY_ROUTE r LEFT JOIN EMPLOYEE e ON e.EMPLOYEE_ID = r.DRIVER_ID LEFT JOIN DELIVERY_TRUCK t ON t.TRUCK_ID = r.TRUCK_ID " +
            "WHERE r.STORE_ID = @storeId AND r.DELIVERY_DATE::date = @date::date AND r.ROUTE_STATUS_ID = @status " +
            "AND (COALESCE(@orderNumber::text, '') = '' OR EXISTS (SELECT 1 FROM DELIVERY_ROUTE_STOP s " +
            "WHERE s.ROUTE_ID = r.ROUTE_ID AND s.TICKET_ID::text = TRIM(@orderNumber::text))) " +
            "ORDER BY r.ROUTE_NAME, r.ROUTE_ID";

        private const string STOP_SQL =
            "SELECT s.ROUTE_ID, s.TICKET_ID, s.STOP_NUMBER, o.RECIPIENT_NAME, o.ADDRESS, o.CITY_NAME, o.POSTAL_CODE " +
            "FROM DELIVERY_ROUTE_STOP s LEFT JOIN DELIVERY_ORDER o ON o.TICKET_ID = s.TICKET_ID " +
            "WHERE s." + ROUTE_LIST + "ORDER BY s.ROUTE_ID, s.STOP_NUMBER";

        private const string EXISTS_SQL =
            "SELECT COUNT(*) FROM DELIVERY_ROUTE WHERE DELIVERY_DATE::date = @date::date AND UPPER(ROUTE_NAME) = UPPER(@name::text)";

        private const string FAILED_SQL =
            "SELECT f.FAILED_ORDER_ID, f.TICKET_ID, f.ROUTE_ID, f.NOTE_CODE_ID, f.FAILED_DATETIME, f.NEW_ROUTE_ID, r.NAME AS RECIPIENT_NAME " +
            "FROM DELIVERY_FAILED_ORDER f JOIN TICKET t ON t.ID = f.TICKET_ID LEFT JOIN RECIPIENT r ON r.ID = t.RECIPIENT_ID " +
            "WHERE f.FAILED_DATETIME >= LOCALTIMESTAMP - interval '48 hours' ORDER BY f.FAILED_DATETIME, f.FAILED_ORDER_ID";

        // A rerouted order becomes the last stop of its new route, and takes that route's date and status.
        private const string REROUTE_SQL =
            "INSERT INTO DELIVERY_ROUTE_STOP (ROUTE_ID, TICKET_ID, STOP_NUMBER) " +
            "SELECT @routeId, @ticketId, COALESCE(MAX(STOP_NUMBER), 0) + 1 FROM DELIVERY_ROUTE_STOP WHERE ROUTE_ID = @routeId " +
            "ON CONFLICT DO NOTHING; " +
            "UPDATE TICKET t SET DELIV_DATE = r.DELIVERY_DATE, ROUTE_STATUS_ID = r.ROUTE_STATUS_ID, DELIVERED_IND = 0 " +
            "FROM DELIVERY_ROUTE r WHERE r.ROUTE_ID = @routeId AND t.ID = @ticketId";

        // Each ticket takes the status of the latest route that holds it (none when no route does).
        private const string TICKET_ROUTE_STATUS_SQL =
            "UPDATE TICKET t SET ROUTE_STATUS_ID = (SELECT r.ROUTE_STATUS_ID FROM DELIVERY_ROUTE_STOP s " +
            "JOIN DELIVERY_ROUTE r ON r.ROUTE_ID = s.ROUTE_ID WHERE s.TICKET_ID = t.ID ORDER BY s.ROUTE_ID DESC LIMIT 1) " +
            "WHERE t.ID = ANY (string_to_array(@tickets::text, ',')::int[])";

        private const string ROUTE_TICKETS_SQL =
            "SELECT string_agg(TICKET_ID::text, ',') FROM DELIVERY_ROUTE_STOP WHERE " + ROUTE_LIST;

        private const string COMPLETED_SQL =
            "SELECT ROUTE_ID, ROUTE_NAME, STORE_ID, DELIVERY_DATE FROM DELIVERY_ROUTE WHERE GPS_COMPLETE_IND = @completed " +
            "ORDER BY DELIVERY_DATE, ROUTE_ID";

        private const string GPS_SQL =
            "SELECT GPS_DATA_ID, ROUTE_ID, TICKET_ID, LATITUDE, LONGITUDE, GPS_DATETIME, COMPLETE_IND FROM DELIVERY_GPS_DATA " +
            "WHERE " + ROUTE_LIST + "ORDER BY ROUTE_ID, GPS_DATETIME, GPS_DATA_ID";

        private const string MODIFY_SQL =
            "UPDATE DELIVERY_ROUTE SET ROUTE_STATUS_ID = @completedStatus WHERE ROUTE_ID = @routeId AND ROUTE_STATUS_ID <> @completedStatus; " +
            "UPDATE TICKET t SET ROUTE_STATUS_ID = @completedStatus FROM DELIVERY_ROUTE_STOP s " +
            "WHERE s.ROUTE_ID = @routeId AND t.ID = s.TICKET_ID";

        private static readonly string[] ROUTE_KEY = { "ROUTE_ID" };
        private static readonly string[] ROUTE_COLUMNS = { "ROUTE_NAME", "STORE_ID", "DELIVERY_DATE", "DRIVER_ID", "TRUCK_ID",
            "ROUTE_STATUS_ID", "QA_COMPLETE_IND", "GPS_COMPLETE_IND" };
        private static readonly string[] STOP_KEY = { "ROUTE_ID", "TICKET_ID" };
        private static readonly string[] STOP_COLUMNS = { "STOP_NUMBER" };
        private static readonly string[] STOP_INSERT = { "ROUTE_ID", "TICKET_ID", "STOP_NUMBER" };
        private static readonly string[] FAILED_KEY = { "FAILED_ORDER_ID" };
        private static readonly string[] FAILED_COLUMNS = { "NEW_ROUTE_ID" };

        public RouteDataAccess()
        {
        }

        /// <summary>
        /// The routes whose ids are listed.
        /// </summary>
        public RouteDataset Load(ArrayList routes)
        {
            return Fill(new RouteDataset(), ROUTE_SQL + ROUTE_LIST + "ORDER BY ROUTE_ID", Param("@routes", IdList(routes)));
        }

        /// <summary>
        /// The listed routes whose QA complete indicator is completeInd.
        /// </summary>
        public RouteDataset Load(ArrayList routes, int completeInd)
        {
            return Fill(new RouteDataset(), ROUTE_SQL + ROUTE_LIST + "AND QA_COMPLETE_IND = @complete ORDER BY ROUTE_ID",
                Param("@routes", IdList(routes)), Param("@complete", completeInd));
        }

        /// <summary>
        /// The store's routes of the delivery date.
        /// </summary>
        public RouteDataset Load(int storeId, DateTime deliveryDate)
        {
            return Fill(new RouteDataset(), ROUTE_SQL + "STORE_ID = @storeId AND DELIVERY_DATE::date = @date::date ORDER BY ROUTE_NAME, ROUTE_ID",
                Param("@storeId", storeId), Param("@date", deliveryDate));
        }

        /// <summary>
        /// One line per route of the store and date with status completedInd (0 saved, 1 in
        /// progress), its driver, truck and stop counts; only routes holding orderNumber when given.
        /// </summary>
        public RouteSummaryDataset LoadRouteSummary(DateTime date, int storeId, string orderNumber, int completedInd)
        {
            return Fill(new RouteSummaryDataset(), SUMMARY_SQL, Param("@storeId", storeId), Param("@date", date),
                Param("@status", completedInd), Param("@orderNumber", orderNumber));
        }

        /// <summary>
        /// The stops of the listed routes, in stop order.
        /// </summary>
        public RouteStopDataset LoadStops(ArrayList routes)
        {
            return Fill(new RouteStopDataset(), STOP_SQL, Param("@routes", IdList(routes)));
        }

        /// <summary>
        /// Whether a route of that name (any case) exists on the delivery date.
        /// </summary>
        public bool IsRouteExists(DateTime deliveryDate, string routeName)
        {
            return Convert.ToInt32(Scalar(EXISTS_SQL, Param("@date", deliveryDate), Param("@name", routeName))) > 0;
        }

        /// <summary>
        /// Saves the changed routes and stops. A new route gets its id, and its new stops (which
        /// carry the route's temporary id) follow it. Rows changed by someone else since they were
        /// loaded get a row error unless overwrite. The tickets take their route's status.
        /// </summary>
        public void Save(RouteDataset routeDataSet, RouteStopDataset stopDataSet, bool overwrite)
        {
            List<string> tickets = new List<string>();
            Dictionary<int, int> newIds = new Dictionary<int, int>();
            using (MercuryDataTransaction tx = BeginTransaction())
            {
                foreach (RouteDataset.DeliveryRouteRow row in routeDataSet.DeliveryRoute.Select("", "", DataViewRowState.ModifiedCurrent | DataViewRowState.Deleted))
                {
                    object held = Scalar(tx, ROUTE_TICKETS_SQL, Param("@routes", Convert.ToString(row["ROUTE_ID", DataRowVersion.Original])));
                    if (held != DBNull.Value)
                    {
                        tickets.Add((string)held);
                    }
                }
                foreach (RouteDataset.DeliveryRouteRow row in routeDataSet.DeliveryRoute.Select("", "", DataViewRowState.Added | DataViewRowState.ModifiedCurrent))
                {
                    if (row.RowState == DataRowState.Added)
                    {
                        int temporaryId = row.ROUTE_ID;
                        row.ROUTE_ID = Convert.ToInt32(InsertRow(tx, "DELIVERY_ROUTE", row, ROUTE_COLUMNS, "ROUTE_ID"));
                        newIds[temporaryId] = row.ROUTE_ID;
                    }
                    else
                    {
                        UpdateRow(tx, "DELIVERY_ROUTE", row, ROUTE_KEY, ROUTE_COLUMNS, overwrite);
                    }
                }
                foreach (RouteStopDataset.RouteStopRow row in stopDataSet.RouteStop.Select("", "", DataViewRowState.Added | DataViewRowState.ModifiedCurrent | DataViewRowState.Deleted))
                {
                    DataRowVersion version = row.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Current;
                    tickets.Add(Convert.ToString(row["TICKET_ID", version]));
                    switch (row.RowState)
                    {
                        case DataRowState.Added:
                            int routeId;
                            if (newIds.TryGetValue(row.ROUTE_ID, out routeId))
                            {
                                row.ROUTE_ID = routeId;
                            }
                            InsertRow(tx, "DELIVERY_ROUTE_STOP", row, STOP_INSERT, "ROUTE_ID");
                            break;
                        case DataRowState.Modified:
                            UpdateRow(tx, "DELIVERY_ROUTE_STOP", row, STOP_KEY, STOP_COLUMNS, overwrite);
                            break;
                        case DataRowState.Deleted:
                            DeleteRow(tx, "DELIVERY_ROUTE_STOP", row, STOP_KEY, STOP_COLUMNS, overwrite);
                            break;
                    }
                }
                foreach (RouteDataset.DeliveryRouteRow row in routeDataSet.DeliveryRoute.Select("", "", DataViewRowState.Deleted))
                {
                    DeleteRow(tx, "DELIVERY_ROUTE", row, ROUTE_KEY, ROUTE_COLUMNS, overwrite);
                }
                NonQuery(tx, TICKET_ROUTE_STATUS_SQL, Param("@tickets", string.Join(",", tickets.ToArray())));
                tx.Commit();
            }
        }

        /// <summary>
        /// The failed deliveries of the last 48 hours.
        /// </summary>
        public FailedOrderDataset LoadFailedDelivery()
        {
            return Fill(new FailedOrderDataset(), FAILED_SQL);
        }

        /// <summary>
        /// Saves the new route of the modified failed orders; each rerouted order becomes the last
        /// stop of its new route. A failed order rerouted by someone else gets a row error unless
        /// overwrite.
        /// </summary>
        public void Reroute(FailedOrderDataset failedOrderDataSet, bool overwrite)
        {
            using (MercuryDataTransaction tx = BeginTransaction())
            {
                foreach (FailedOrderDataset.FailedOrderRow row in failedOrderDataSet.FailedOrder.Select("", "", DataViewRowState.ModifiedCurrent))
                {
                    if (UpdateRow(tx, "DELIVERY_FAILED_ORDER", row, FAILED_KEY, FAILED_COLUMNS, overwrite) && !row.IsNEW_ROUTE_IDNull())
                    {
                        NonQuery(tx, REROUTE_SQL, Param("@routeId", row.NEW_ROUTE_ID), Param("@ticketId", row.TICKET_ID));
                    }
                }
                tx.Commit();
            }
        }

        /// <summary>
        /// The routes whose GPS device reported them complete.
        /// </summary>
        public RouteCompletedDataSet RouteCompletedLoad()
        {
            return Fill(new RouteCompletedDataSet(), COMPLETED_SQL, Param("@completed", COMPLETED));
        }

        /// <summary>
        /// The GPS positions of the listed routes, in time order.
        /// </summary>
        public GPSDataset LoadGPS(ArrayList routes)
        {
            return Fill(new GPSDataset(), GPS_SQL, Param("@routes", IdList(routes)));
        }

        /// <summary>
        /// When modifyData is set and the route is not complete yet, completes the route and its
        /// tickets; true when that happened.
        /// </summary>
        public bool ModifyRouteAndTicketStatus(int routeID, bool modifyData)
        {
            if (!modifyData)
            {
                return false;
            }
            using (MercuryDataTransaction tx = BeginTransaction())
            {
                object changed = Scalar(tx, "SELECT COUNT(*) FROM DELIVERY_ROUTE WHERE ROUTE_ID = @routeId AND ROUTE_STATUS_ID <> @completedStatus",
                    Param("@routeId", routeID), Param("@completedStatus", ROUTE_COMPLETED));
                if (Convert.ToInt32(changed) == 0)
                {
                    return false;
                }
                NonQuery(tx, MODIFY_SQL, Param("@routeId", routeID), Param("@completedStatus", ROUTE_COMPLETED));
                tx.Commit();
                return true;
            }
        }
    }
}
