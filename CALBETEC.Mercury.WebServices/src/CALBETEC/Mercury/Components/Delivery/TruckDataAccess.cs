using System;
using System.Data;
using CALBETEC.Mercury.Common;

namespace CALBETEC.Mercury.Components.Delivery
{
    /// <summary>
    /// Reads the delivery trucks, the stops of a truck's route, and the truck returns (when a
    /// route's truck came back, and its mileage), which it also saves.
    /// </summary>
    public class TruckDataAccess : DeliveryDataAccessBase
    {
        private const string TRUCK_SQL =
            "SELECT TRUCK_ID, NAME, STORE_ID, LICENSE_PLATE, ACTIVE_IND FROM DELIVERY_TRUCK ORDER BY NAME, TRUCK_ID";

        private const string RETURN_SQL =
            "SELECT r.ROUTE_ID, r.ROUTE_NAME, r.DELIVERY_DATE, r.TRUCK_ID, r.DRIVER_ID, x.RETURN_DATETIME, x.START_MILEAGE, " +
            "x.END_MILEAGE, x.NOTE FROM DELIVERY_ROUTE r LEFT JOIN DELIVERY_ROUTE_TRUCK_RETURN x ON x.ROUTE_ID = r.ROUTE_ID " +
            "WHERE r.STORE_ID = @storeId AND r.DELIVERY_DATE::date = @date::date " +
            "AND (COALESCE(@orderNumber::text, '') = '' OR EXISTS (SELECT 1 FROM DELIVERY_ROUTE_STOP s " +
            "WHERE s.ROUTE_ID = r.ROUTE_ID AND s.TICKET_ID::text = TRIM(@orderNumber::text))) " +
            "ORDER BY r.ROUTE_NAME, r.ROUTE_ID";

        private const string STOP_SQL =
            "SELECT s.ROUTE_ID, s.TICKET_ID, s.STOP_NUMBER, o.RECIPIENT_NAME, o.ADDRESS, s.NOTE_CODE_ID, s.DELIVERED_IND, " +
            "s.DELIVERED_DATETIME FROM DELIVERY_ROUTE_STOP s LEFT JOIN DELIVERY_ORDER o ON o.TICKET_ID = s.TICKET_ID " +
            "WHERE s.ROUTE_ID = @routeId ORDER BY s.STOP_NUMBER";

        // A route without a return row yet reads as one whose return columns are all null; a stored
        // row is compared with the loaded values by the update.
        private const string SAVE_RETURN_SQL =
            "INSERT INTO DELIVERY_ROUTE_TRUCK_RETURN AS x (ROUTE_ID, RETURN_DATETIME, START_MILEAGE, END_MILEAGE, NOTE) " +
            "SELECT @routeId, @returned::timestamp(0), @startMileage::int, @endMileage::int, @note::text " +
            "WHERE @overwrite = 1 OR (@oReturned::timestamp(0) IS NULL AND @oStartMileage::int IS NULL " +
            "AND @oEndMileage::int IS NULL AND @oNote::text IS NULL) " +
            "OR EXISTS (SELECT 1 FROM DELIVERY_ROUTE_TRUCK_RETURN WHERE ROUTE_ID = @routeId) " +
            "ON CONFLICT (ROUTE_ID) DO UPDATE SET RETURN_DATETIME = EXCLUDED.RETURN_DATETIME, " +
            "START_MILEAGE = EXCLUDED.START_MILEAGE, END_MILEAGE = EXCLUDED.END_MILEAGE, NOTE = EXCLUDED.NOTE " +
            "WHERE @overwrite = 1 OR (x.RETURN_DATETIME::timestamp(0) IS NOT DISTINCT FROM @oReturned::timestamp(0) " +
            "AND x.START_MILEAGE IS NOT DISTINCT FROM @oStartMileage::int AND x.END_MILEAGE IS NOT DISTINCT FROM @oEndMileage::int " +
            "AND x.NOTE IS NOT DISTINCT FROM @oNote::text)";

        public TruckDataAccess()
        {
        }

        /// <summary>
        /// Every delivery truck.
        /// </summary>
        public TruckDataset Load()
        {
            return Fill(new TruckDataset(), TRUCK_SQL);
        }

        /// <summary>
        /// The store's routes of the date with their truck returns; only routes holding
        /// orderNumber when given.
        /// </summary>
        public TruckReturnDataset LoadTruckReturn(DateTime date, int storeId, string orderNumber)
        {
            return Fill(new TruckReturnDataset(), RETURN_SQL, Param("@storeId", storeId), Param("@date", date),
                Param("@orderNumber", orderNumber));
        }

        /// <summary>
        /// The stops of the route with their delivery status.
        /// </summary>
        public TruckStopDataset LoadStops(int route)
        {
            return Fill(new TruckStopDataset(), STOP_SQL, Param("@routeId", route));
        }

        /// <summary>
        /// Saves the return of the modified rows. A return changed by someone else since it was
        /// loaded gets a row error unless overwrite.
        /// </summary>
        public void SaveTruckReturn(TruckReturnDataset truckReturn, bool overwrite)
        {
            using (MercuryDataTransaction tx = BeginTransaction())
            {
                foreach (TruckReturnDataset.TruckReturnRow row in truckReturn.TruckReturn.Select("", "", DataViewRowState.ModifiedCurrent))
                {
                    DataRowVersion o = DataRowVersion.Original;
                    int saved = NonQuery(tx, SAVE_RETURN_SQL, Param("@routeId", row.ROUTE_ID), Param("@overwrite", overwrite ? 1 : 0),
                        Param("@returned", row["RETURN_DATETIME"]), Param("@startMileage", row["START_MILEAGE"]),
                        Param("@endMileage", row["END_MILEAGE"]), Param("@note", row["NOTE"]),
                        Param("@oReturned", row["RETURN_DATETIME", o]), Param("@oStartMileage", row["START_MILEAGE", o]),
                        Param("@oEndMileage", row["END_MILEAGE", o]), Param("@oNote", row["NOTE", o]));
                    if (saved == 0)
                    {
                        row.RowError = CONFLICT_ERROR;
                    }
                }
                tx.Commit();
            }
        }
    }
}
