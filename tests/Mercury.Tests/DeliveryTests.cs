/*
 * Tests the delivery data layer directly. Each test inserts its own stores, zones, priorities,
 * tickets and routes with raw SQL through small helpers, then drives the data-access classes for
 * stores, zones, orders, routes, drivers and trucks, and checks both the returned typed datasets
 * and the database columns they change. Tickets sit on a randomly drawn far-future day and carry
 * names from Db.Unique, which keeps each test's queries by day, store or name prefix apart from
 * rows made elsewhere. New rows carry negative temporary ids that a save replaces with database
 * ids. A false overwrite flag makes a save that meets a row changed elsewhere mark that row with
 * an error instead of writing. The last test reaches DPService's private notification helpers by
 * reflection inside a hand-made HttpContext.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using CALBETEC.Mercury.Components;
using CALBETEC.Mercury.Components.Delivery;
using CALBETEC.Mercury.WebServices;
using Xunit;

namespace CALBETEC.Mercury.Tests
{
    /// <summary>
    /// DPService. Its web methods check the delivery licence, which no installation here has, so
    /// the jobs are tried behind the check, at the data-access classes the web methods call; the
    /// notifications at the service's own helpers. Each test works on a delivery day of its own.
    /// </summary>
    public class DeliveryTests
    {
        /// <summary>
        /// XML namespace passed to Soap.Call for DPService's web methods.
        /// </summary>
        private const string NS = "http://florist-pos.example/webservices/";
        /// <summary>
        /// Shared by all tests. System.Random is not thread-safe and xUnit may run test classes in
        /// parallel, hence the lock in Next.
        /// </summary>
        private static readonly Random _random = new Random();

        /// <summary>
        /// Runs a statement through Db.Scalar and converts its single result to int. Every
        /// statement passed in ends in RETURNING, even updates (RETURNING 0), so there is always a
        /// scalar to convert.
        /// </summary>
        private static int Insert(string sql, params object[] nameValues)
        {
            return Convert.ToInt32(Db.Scalar("CALBETEC", sql, nameValues));
        }

        /// <summary>
        /// The upper bound is exclusive, as in Random.Next.
        /// </summary>
        private static int Next(int min, int max)
        {
            lock (_random)
            {
                return _random.Next(min, max);
            }
        }

        private static DateTime NewDay()
        {
            // Picks one of 40000 consecutive days after a fixed far-future start, so two tests
            // rarely share a delivery day.
            return new DateTime(2200, 1, 1).AddDays(Next(0, 40000));
        }

        /// <summary>
        /// Gives the store a random id from 1000000 up to int.MaxValue - 1 and a unique name. It
        /// then adds a contact row at 9 Elm St, Leeds, with the given country abbreviation and the
        /// main-store flag, 1 or 0.
        /// </summary>
        private static int NewStore(string country, int main)
        {
            int store = Insert("INSERT INTO STORE (STORE_ID, NAME) VALUES (@id, @n) RETURNING STORE_ID", "@id", Next(1000000, int.MaxValue), "@n", Db.Unique("Store"));
            Insert("INSERT INTO STORE_CONTACT (STORE_ID, MAIN_STORE_IND, ADDRESS, CITY_NAME, COUNTRY_ABBREV) VALUES (@s, @m, '9 Elm St', 'Leeds', @c) RETURNING STORE_ID",
                "@s", store, "@m", main, "@c", country);
            return store;
        }

        /// <summary>
        /// The ZoneType value is stored as its integer; no code, postal codes or MIF text are set.
        /// </summary>
        private static int NewZone(string name, ZoneType type)
        {
            // RETURNING yields the generated DELIVERY_ZONE_ID used as the zone id.
            return Insert("INSERT INTO DELIVERY_ZONE (DELIVERY_ZONE_NAME, ZONE_TYP_ID) VALUES (@n, @t) RETURNING DELIVERY_ZONE_ID", "@n", name, "@t", (int)type);
        }

        private static int NewPriority(string name, int order)
        {
            // SORT_ORDER decides the order in which LoadPriority returns priorities.
            return Insert("INSERT INTO ROUTE_PRIORITY (DESCRIPTION, SORT_ORDER) VALUES (@n, @o) RETURNING PRIORITY_ID", "@n", name, "@o", order);
        }

        /// <summary>
        /// Draws the SALE and TICKET ids from GetNextCounter through the Store connection. It then
        /// creates the sale dated the day before delivery, a recipient, the recipient's address
        /// with the given country, and the ticket delivering at 10:00 on the day. A priority of 0
        /// is stored as NULL by NULLIF, meaning the ticket has no priority.
        /// </summary>
        private static int NewTicket(int store, DateTime day, int zone, string recipient, string country, int priority)
        {
            int sale = Convert.ToInt32(Db.Scalar("Store", "SELECT GetNextCounter('SALE')"));
            int ticket = Convert.ToInt32(Db.Scalar("Store", "SELECT GetNextCounter('TICKET')"));
            Insert("INSERT INTO SALE (ID, CUST_ID, SALE_TYP_ID, STORE_ID, SALE_DATE) VALUES (@id, 0, 1, @s, @d) RETURNING ID", "@id", sale, "@s", store, "@d", day.AddDays(-1));
            int recipientId = Insert("INSERT INTO RECIPIENT (NAME) VALUES (@n) RETURNING ID", "@n", recipient);
            Insert("INSERT INTO ADDRESS (INDV_ORG_ID, INDV_ORG_TYP_CD, ADDRESS, CITY_NAME, POSTAL_CODE, COUNTRY_ABBREV) VALUES (@r, 'B', '1 Main St', 'Springfield', '12345', @c) RETURNING ID",
                "@r", recipientId, "@c", country);
            return Insert("INSERT INTO TICKET (ID, SALE_ID, TICKET_POSITION, RECIPIENT_ID, DELIVERY_ZONE_ID, DELIV_DATE, DELIVERY_PRIORITY_CODE_ID) " +
                "VALUES (@id, @sale, 1, @r, @z, @d, NULLIF(@p, 0)) RETURNING ID",
                "@id", ticket, "@sale", sale, "@r", recipientId, "@z", zone, "@d", day.AddHours(10), "@p", priority);
        }

        /// <summary>
        /// Driver and truck ids of 0 become NULL through NULLIF, so 0 means no driver or no truck.
        /// </summary>
        private static int NewRoute(int store, DateTime day, string name, int driver, int truck)
        {
            return Insert("INSERT INTO DELIVERY_ROUTE (ROUTE_NAME, STORE_ID, DELIVERY_DATE, DRIVER_ID, TRUCK_ID) VALUES (@n, @s, @d, NULLIF(@e, 0), NULLIF(@t, 0)) RETURNING ROUTE_ID",
                "@n", name, "@s", store, "@d", day, "@e", driver, "@t", truck);
        }

        /// <summary>
        /// Puts the ticket on the route as the given stop number, which is what counts as a routed
        /// order.
        /// </summary>
        private static void AddStop(int route, int ticket, int stop)
        {
            Insert("INSERT INTO DELIVERY_ROUTE_STOP (ROUTE_ID, TICKET_ID, STOP_NUMBER) VALUES (@r, @t, @n) RETURNING STOP_NUMBER", "@r", route, "@t", ticket, "@n", stop);
        }

        /// <summary>
        /// The column text is spliced into the SQL, so callers may pass an expression, such as the
        /// concatenation used in the delivery-status checks.
        /// </summary>
        private static object TicketColumn(int ticket, string column)
        {
            return Db.Scalar("CALBETEC", "SELECT " + column + " FROM TICKET WHERE ID = @id", "@id", ticket);
        }

        /// <summary>
        /// Sorts ticket ids ascending so the assertions do not depend on the order in which a query
        /// returns rows.
        /// </summary>
        private static int[] Tickets(OrderDataset orders)
        {
            return orders.DeliveryOrder.Cast<OrderDataset.DeliveryOrderRow>().Select(r => r.TICKET_ID).OrderBy(t => t).ToArray();
        }

        [Fact]
        public void LicensedMethodIsRefusedOverSoap()
        {
            string login = Db.Unique("dp");
            Db.CreateEmployee(login, "pw", "Lou", Db.Unique("Sur"));
            // LoadStore takes only the credentials; the licence check refuses it before any store
            // is read.
            SoapFault fault = Assert.Throws<SoapFault>(() => Soap.Call("DPService", NS, "LoadStore", login, "pw"));
            Assert.Contains("not licensed", fault.Message);
        }

        [Fact]
        public void StoresDetailsAndPrioritiesAreLoaded()
        {
            string tag = Db.Unique("Prio");
            // The main store's country is stored in lower case; the check against
            // LoadDefaultCountryOfStore upper-cases the main store's abbreviation, so the method
            // is expected to answer in upper case.
            int main = NewStore("usa", 1);
            int other = NewStore("USA", 0);
            // The priorities are created in reverse of their sort order, so the order A then B
            // that LoadPriority must return can only come from SORT_ORDER, not from insertion
            // order.
            int second = NewPriority(tag + "B", 2);
            int first = NewPriority(tag + "A", 1);

            // LoadStore, LoadStoreDetails, LoadMainStore
            StoreDataAccess stores = new StoreDataAccess();
            // Load() with no argument returns every store with MAIN_STORE_IND taken from its
            // contact row.
            StoreDataset all = stores.Load();
            Assert.Equal(1, all.Store.Cast<StoreDataset.StoreRow>().Single(r => r.STORE_ID == main).MAIN_STORE_IND);
            Assert.Equal(0, all.Store.Cast<StoreDataset.StoreRow>().Single(r => r.STORE_ID == other).MAIN_STORE_IND);
            StoreDetailsDataset.StoreDetailsRow details = stores.Load(other).StoreDetails.Cast<StoreDetailsDataset.StoreDetailsRow>().Single();
            Assert.Equal("9 Elm St Leeds USA", details.ADDRESS + " " + details.CITY_NAME + " " + details.COUNTRY_ABBREV);
            // LoadMain must return exactly one row, so only one store may hold the main flag. This
            // test's flag is set back to 0 once its checks are done, so it does not remain an
            // extra main store.
            StoreDetailsDataset.StoreDetailsRow mainStore = stores.LoadMain().StoreDetails.Cast<StoreDetailsDataset.StoreDetailsRow>().Single();
            Assert.Equal(1, mainStore.MAIN_STORE_IND);
            Assert.Equal(mainStore.COUNTRY_ABBREV.ToUpper(), stores.LoadDefaultCountryOfStore());
            Insert("UPDATE STORE_CONTACT SET MAIN_STORE_IND = 0 WHERE STORE_ID = @s RETURNING 0", "@s", main);

            // LoadPriority, in sort order
            Assert.Equal(new[] { first, second }, stores.LoadPriority().RoutePriority.Cast<PriorityDataSet.RoutePriorityRow>().Where(r => r.DESCRIPTION.StartsWith(tag)).Select(r => r.PRIORITY_ID));
        }

        [Fact]
        public void ZonesAreSavedLoadedAndCountTheOrdersNoRouteHolds()
        {
            string tag = Db.Unique("Zone");
            ZoneDataAccess zones = new ZoneDataAccess();

            // SaveZone: two new zones
            ZoneDataset ds = new ZoneDataset();
            // A negative id marks a new row; after Save the row holds the id the database
            // assigned, which is read back below.
            ZoneDataset.DeliveryZoneLoadRow map = ds.DeliveryZoneLoad.NewDeliveryZoneLoadRow();
            map.DELIVERY_ZONE_ID = -1;
            map.DELIVERY_ZONE_NAME = tag + "Map";
            // A ZIP-type zone carries MIF and MID text and a tax code, while the postal zone below
            // carries a comma-separated postal code list instead.
            map.ZONE_TYP_ID = (int)ZoneType.ZIP;
            map.ACTIVE_IND = 1;
            map.TAX_CODE = tag;
            map.MIF_CONTENTS = "Version 300\nData\nRegion 1\n  4\n0 0\n0 1\n1 1\n1 0\n";
            map.MID_CONTENTS = "1\n";
            ds.DeliveryZoneLoad.AddDeliveryZoneLoadRow(map);
            ZoneDataset.DeliveryZoneLoadRow postal = ds.DeliveryZoneLoad.NewDeliveryZoneLoadRow();
            postal.DELIVERY_ZONE_ID = -2;
            postal.DELIVERY_ZONE_NAME = tag + "Postal";
            postal.ZONE_TYP_ID = (int)ZoneType.POSTAL;
            postal.ACTIVE_IND = 1;
            postal.ZONE_POSTAL_CODE_LIST = "12345,12346";
            ds.DeliveryZoneLoad.AddDeliveryZoneLoadRow(postal);
            // Save reports failures per row rather than by throwing, so HasErrors is checked after
            // every save.
            zones.Save(ds, false);
            Assert.False(ds.HasErrors);
            int mapId = map.DELIVERY_ZONE_ID;
            int postalId = postal.DELIVERY_ZONE_ID;
            Assert.True(mapId > 0 && postalId > 0);
            ArrayList ids = new ArrayList { mapId, postalId };

            // LoadZone, LoadZoneByID, LoadZoneMIF, LoadZoneType, GetTaxCodeList
            Assert.Equal(2, zones.Load().DeliveryZoneLoad.Cast<ZoneDataset.DeliveryZoneLoadRow>().Count(r => r.DELIVERY_ZONE_NAME.StartsWith(tag)));
            // Load with an id list returns the rows in the order map then postal, and the postal
            // code list comes back exactly as saved.
            ZoneDataset byId = zones.Load(ids);
            Assert.Equal(new[] { tag + "Map", tag + "Postal" }, byId.DeliveryZoneLoad.Cast<ZoneDataset.DeliveryZoneLoadRow>().Select(r => r.DELIVERY_ZONE_NAME));
            Assert.Equal("12345,12346", byId.DeliveryZoneLoad.FindByDELIVERY_ZONE_ID(postalId).ZONE_POSTAL_CODE_LIST);
            ZoneMIFDataset.ZoneMIFRow mif = zones.LoadMIF(new ArrayList { mapId }).ZoneMIF.Cast<ZoneMIFDataset.ZoneMIFRow>().Single();
            Assert.Equal(map.MIF_CONTENTS + map.MID_CONTENTS, mif.MIF_CONTENTS + mif.MID_CONTENTS);
            // The zone-type table holds ids 1, 2 and 3, returned in that order.
            Assert.Equal(new[] { 1, 2, 3 }, zones.LoadZoneType().DeliveryZoneTypeLoad.Cast<ZoneTypeDataset.DeliveryZoneTypeLoadRow>().Select(r => r.ID));
            // The tax-code table's row for the unique tag points at the map zone, the only zone
            // given that code.
            DataRow[] tax = zones.GetTaxCodeList().Tables["TaxCode"].Select("TAX_CODE = '" + tag + "'");
            Assert.Equal(mapId, Convert.ToInt32(Assert.Single(tax)["DELIVERY_ZONE_ID"]));

            // LoadZoneSummaryByDate, LoadZoneSummaryStore: a routed order and other days do not count
            DateTime day = NewDay();
            // Worked case: on the day, this store has Ann (map, urgent, USA), Bob (map, normal,
            // CAN) and Cy (postal, urgent, USA). Di is the next day. Ed is already on a route. Flo
            // belongs to another store.
            int store = NewStore("USA", 0);
            int urgent = NewPriority(tag + "Urgent", 1);
            int normal = NewPriority(tag + "Normal", 2);
            NewTicket(store, day, mapId, "Ann", "USA", urgent);
            NewTicket(store, day, mapId, "Bob", "CAN", normal);
            NewTicket(store, day, postalId, "Cy", "USA", urgent);
            NewTicket(store, day.AddDays(1), postalId, "Di", "USA", urgent);
            AddStop(NewRoute(store, day, tag, 0, 0), NewTicket(store, day, postalId, "Ed", "USA", urgent), 1);
            NewTicket(NewStore("USA", 0), day, postalId, "Flo", "USA", normal);
            // Renders each summary row as the name after the tag, then domestic/international
            // counts. USA addresses count as domestic and CAN as international.
            Func<ZoneSummaryDataset, string> counts = s => string.Join(" ", s.ZoneSummary.Cast<ZoneSummaryDataset.ZoneSummaryRow>().Select(r => r.DELIVERY_ZONE_NAME.Substring(tag.Length) + ":" + r.DOMESTIC_COUNT + "/" + r.INTERNATIONAL_COUNT));
            // With no store and no priority filter: Map counts Ann 1 and Bob 1; Postal counts Cy
            // and Flo as 2, while Di (other day) and Ed (routed) are left out.
            Assert.Equal("Map:1/1 Postal:2/0", counts(zones.LoadZoneSummary(day, "")));
            // This store, urgent only: Ann on Map and Cy on Postal, both domestic.
            Assert.Equal("Map:1/0 Postal:1/0", counts(zones.LoadZoneSummary(day, store, urgent.ToString())));
            // Adding normal brings Bob back to Map, but Postal stays 1 because Flo belongs to
            // another store.
            Assert.Equal("Map:1/1 Postal:1/0", counts(zones.LoadZoneSummary(day, store, urgent + "," + normal)));
            // With store -1 the result equals the unfiltered summary: Bob (normal) and Flo
            // (normal, other store) both count, so neither the store nor the priority list narrows
            // it.
            Assert.Equal("Map:1/1 Postal:2/0", counts(zones.LoadZoneSummary(day, -1, urgent.ToString())));

            // SaveZone: an update and a delete (which leave no active zone to other services' tests)
            ZoneDataset loaded = zones.Load(ids);
            // Setting ACTIVE_IND to 0 makes the postal zone an update, and Delete makes the map
            // zone a removal, both applied by one Save.
            loaded.DeliveryZoneLoad.FindByDELIVERY_ZONE_ID(postalId).ACTIVE_IND = 0;
            loaded.DeliveryZoneLoad.FindByDELIVERY_ZONE_ID(mapId).Delete();
            zones.Save(loaded, false);
            Assert.False(loaded.HasErrors);
            // Afterwards loading both ids returns only the postal zone, now inactive.
            Assert.Equal(postalId + ":0", string.Join(" ", zones.Load(ids).DeliveryZoneLoad.Cast<ZoneDataset.DeliveryZoneLoadRow>().Select(r => r.DELIVERY_ZONE_ID + ":" + r.ACTIVE_IND)));
        }

        [Fact]
        public void ASaveMeetingARowChangedByAnotherUserMarksItUnlessOverwrite()
        {
            int zone = NewZone(Db.Unique("Clash"), ZoneType.POSTAL);
            ZoneDataAccess zones = new ZoneDataAccess();
            // Two independent loads of the same row stand for two users editing it at once.
            ZoneDataset mine = zones.Load(new ArrayList { zone });
            ZoneDataset theirs = zones.Load(new ArrayList { zone });
            theirs.DeliveryZoneLoad[0].CODE = "THEIRS";
            zones.Save(theirs, false);
            Assert.False(theirs.HasErrors);

            mine.DeliveryZoneLoad[0].CODE = "MINE";
            // mine still holds the values it loaded, which no longer match the stored row once
            // theirs was saved. With overwrite false nothing is written, and the row gets
            // CONFLICT_ERROR.
            zones.Save(mine, false);
            Assert.True(mine.HasErrors);
            Assert.Equal(DeliveryDataAccessBase.CONFLICT_ERROR, mine.DeliveryZoneLoad[0].RowError);
            Assert.Equal("THEIRS", Db.Scalar("CALBETEC", "SELECT CODE FROM DELIVERY_ZONE WHERE DELIVERY_ZONE_ID = @z", "@z", zone));

            // The row error is cleared before retrying, otherwise HasErrors would stay true
            // whatever the second save does.
            mine.DeliveryZoneLoad[0].ClearErrors();
            // With overwrite true, MINE replaces THEIRS despite the stale original values.
            zones.Save(mine, true);
            Assert.False(mine.HasErrors);
            Assert.Equal("MINE", Db.Scalar("CALBETEC", "SELECT CODE FROM DELIVERY_ZONE WHERE DELIVERY_ZONE_ID = @z", "@z", zone));
        }

        [Fact]
        public void OrdersAreLoadedByStoreZoneListAndRouteAndUpdated()
        {
            string tag = Db.Unique("Ord");
            DateTime day = NewDay();
            int store = NewStore("USA", 0);
            int zoneA = NewZone(tag + "A", ZoneType.POSTAL);
            int zoneB = NewZone(tag + "B", ZoneType.POSTAL);
            int priority = NewPriority(tag, 1);
            // designed has a priority and two items with a design date, undesigned has one item
            // without one, routed is a stop on a route, and elsewhere belongs to another store.
            int designed = NewTicket(store, day, zoneA, "Ann", "USA", priority);
            int undesigned = NewTicket(store, day, zoneA, "Bob", "USA", 0);
            int routed = NewTicket(store, day, zoneB, "Cy", "USA", 0);
            int elsewhere = NewTicket(NewStore("USA", 0), day, zoneA, "Di", "USA", 0);
            Insert("INSERT INTO ITEM (TICKET_ID, ITEM_NUMBER, DESCRIPTION, DESIGN_DATE) VALUES (@d, 1, 'Roses', @t), (@d, 2, 'Vase', @t), (@u, 1, 'Lilies', NULL) RETURNING 0",
                "@d", designed, "@u", undesigned, "@t", day);
            int route = NewRoute(store, day, tag, 0, 0);
            AddStop(route, routed, 1);
            ArrayList zoneList = new ArrayList { zoneA };
            ArrayList routes = new ArrayList { route };

            // LoadOrder, LoadOrderByZone, LoadOrderByOrderList, LoadOrderAllStore
            OrderDataAccess orders = new OrderDataAccess();
            // By day and store with an empty id string, all three of the store's tickets come
            // back, the routed one included; a ticket id string narrows the result to that ticket.
            Assert.Equal(new[] { designed, undesigned, routed }, Tickets(orders.Load(day, store, "")));
            Assert.Equal(new[] { designed }, Tickets(orders.Load(day, store, designed.ToString())));
            // By zone list, only zone A tickets of this store come back. With the flag true, only
            // designed remains, since undesigned's single item has no DESIGN_DATE.
            Assert.Equal(new[] { designed, undesigned }, Tickets(orders.Load(zoneList, day, store, false, "")));
            Assert.Equal(new[] { designed }, Tickets(orders.Load(zoneList, day, store, true, "")));
            // The priority list keeps the one ticket with that priority across zones A and B;
            // routed lies in B but has no priority.
            Assert.Equal(new[] { designed }, Tickets(orders.Load(new ArrayList { zoneA, zoneB }, day, store, false, priority.ToString())));
            // A comma-separated ticket list returns exactly those tickets, routed or not.
            Assert.Equal(new[] { designed, routed }, Tickets(orders.Load(designed + "," + routed, day, store, false)));
            // The overload without a store crosses stores, so elsewhere joins the zone A tickets.
            Assert.Equal(new[] { designed, undesigned, elsewhere }, Tickets(orders.Load(zoneList, day, false, "")));

            // LoadOrderByZonesAndRoutes, LoadOrderByRoutes
            Assert.Equal(new[] { designed, undesigned, routed }, Tickets(orders.Load(zoneList, day, store, routes, 0)));
            // By route only, the single stop comes back with its route id, stop number, recipient
            // and address.
            OrderDataset.DeliveryOrderRow stop = orders.Load(routes, day, store, 1).DeliveryOrder.Cast<OrderDataset.DeliveryOrderRow>().Single();
            Assert.Equal(routed + " " + route + " 1 Cy 1 Main St 12345", stop.TICKET_ID + " " + stop.ROUTE_ID + " " + stop.STOP_NUMBER + " " + stop.RECIPIENT_NAME + " " + stop.ADDRESS + " " + stop.POSTAL_CODE);

            // LoadItems, LoadNoteCodes
            ItemDataset items = orders.LoadItems(new ArrayList { designed, undesigned });
            // Items of both tickets, sorted here by ticket and then item number, since the load's
            // own order is not checked.
            Assert.Equal(new[] { "Roses", "Vase", "Lilies" }, items.DeliveryItem.Cast<ItemDataset.DeliveryItemRow>().OrderBy(r => r.TICKET_ID).ThenBy(r => r.ITEM_NUMBER).Select(r => r.DESCRIPTION));
            Insert("INSERT INTO NOTE_CODE (CODE, DESCRIPTION) VALUES (@c, 'Left with neighbour') RETURNING NOTE_CODE_ID", "@c", tag);
            Assert.Equal("Left with neighbour", orders.LoadNoteCodes().NoteCode.Cast<NoteCodeDataset.NoteCodeRow>().Single(r => r.CODE == tag).DESCRIPTION);

            // UpdateOrderData
            OrderDataset loaded = orders.Load(day, store, undesigned.ToString());
            // Moves undesigned into zone B and excludes it from delivery. Afterwards a zone B load
            // returns it alongside routed, and the ticket stores the exclude flag.
            loaded.DeliveryOrder[0].DELIVERY_ZONE_ID = zoneB;
            loaded.DeliveryOrder[0].DELIV_EXCLUDE_IND = 1;
            orders.UpdateOrderData(loaded, false);
            Assert.False(loaded.HasErrors);
            Assert.Equal(new[] { undesigned, routed }, Tickets(orders.Load(new ArrayList { zoneB }, day, store, false, "")));
            Assert.Equal(1, Convert.ToInt32(TicketColumn(undesigned, "DELIV_EXCLUDE_IND")));
        }

        [Fact]
        public void RoutesWithStopsAreSavedSummarisedCompletedAndRerouted()
        {
            string tag = Db.Unique("Rte");
            DateTime day = NewDay();
            int store = NewStore("USA", 0);
            int zone = NewZone(tag, ZoneType.POSTAL);
            int driver = Db.CreateEmployee(Db.Unique("drv"), "pw", "Dan", tag);
            int t1 = NewTicket(store, day, zone, "Ann", "USA", 0);
            int t2 = NewTicket(store, day, zone, "Bob", "USA", 0);
            int t3 = NewTicket(store, day, zone, "Cy", "USA", 0);

            // SaveRoute: two new routes; the stops carry the routes' temporary ids
            RouteDataAccess routes = new RouteDataAccess();
            // The positional arguments of AddDeliveryRouteRow are ints, so the nulls for missing
            // driver and truck are set after the rows are added.
            RouteDataset rds = new RouteDataset();
            rds.DeliveryRoute.AddDeliveryRouteRow(-1, tag + "A", store, day, driver, 0, 0, 0, 0);
            rds.DeliveryRoute.AddDeliveryRouteRow(-2, tag + "B", store, day, 0, 0, 0, 0, 0);
            rds.DeliveryRoute[0].SetTRUCK_IDNull();
            rds.DeliveryRoute[1].SetDRIVER_IDNull();
            rds.DeliveryRoute[1].SetTRUCK_IDNull();
            RouteStopDataset sds = new RouteStopDataset();
            // Stops refer to routes by their temporary ids -1 and -2, so Save must insert the
            // routes first and carry the new ids into the stops.
            sds.RouteStop.AddRouteStopRow(-1, t1, 1, null, null, null, null);
            sds.RouteStop.AddRouteStopRow(-1, t2, 2, null, null, null, null);
            sds.RouteStop.AddRouteStopRow(-2, t3, 1, null, null, null, null);
            routes.Save(rds, sds, false);
            Assert.False(rds.HasErrors || sds.HasErrors);
            // After the save the route rows hold the ids the database assigned.
            int a = rds.DeliveryRoute[0].ROUTE_ID;
            int b = rds.DeliveryRoute[1].ROUTE_ID;
            ArrayList ids = new ArrayList { a, b };

            // LoadRoute, LoadRouteByStore, LoadStop, IsRouteExists
            Assert.Equal(new[] { a, b }, routes.Load(ids).DeliveryRoute.Cast<RouteDataset.DeliveryRouteRow>().Select(r => r.ROUTE_ID));
            // By store and day, the routes come back in name order A, B, and their stops carry the
            // recipient names.
            Assert.Equal(new[] { tag + "A", tag + "B" }, routes.Load(store, day).DeliveryRoute.Cast<RouteDataset.DeliveryRouteRow>().Select(r => r.ROUTE_NAME));
            Assert.Equal(new[] { a + "/" + t1 + "/1/Ann", a + "/" + t2 + "/2/Bob", b + "/" + t3 + "/1/Cy" },
                routes.LoadStops(ids).RouteStop.Cast<RouteStopDataset.RouteStopRow>().Select(r => r.ROUTE_ID + "/" + r.TICKET_ID + "/" + r.STOP_NUMBER + "/" + r.RECIPIENT_NAME));
            // The name check ignores case, finding the lower-cased name on its day but not on the
            // next day.
            Assert.True(routes.IsRouteExists(day, (tag + "a").ToLower()));
            Assert.False(routes.IsRouteExists(day.AddDays(1), tag + "A"));
            // Saving the routes leaves the tickets' ROUTE_STATUS_ID at 0.
            Assert.Equal(0, Convert.ToInt32(TicketColumn(t1, "ROUTE_STATUS_ID")));

            // LoadSavedRouteSummary
            Func<RouteSummaryDataset, string> lines = s => string.Join(" ", s.RouteSummary.Cast<RouteSummaryDataset.RouteSummaryRow>().Select(r => r.ROUTE_NAME.Substring(tag.Length) + ":" + r.STOP_COUNT + ":" + (r.IsDRIVER_NAMENull() ? "-" : r.DRIVER_NAME)));
            // Each line is the name after the tag, the stop count, and the driver's first and last
            // name (the last name is the tag), or "-" when there is no driver.
            Assert.Equal("A:2:Dan " + tag + " B:1:-", lines(routes.LoadRouteSummary(day, store, "", 0)));
            // A ticket id filter keeps only the route that holds that ticket.
            Assert.Equal("B:1:-", lines(routes.LoadRouteSummary(day, store, t3.ToString(), 0)));

            // SaveRoute: route B starts, route A is checked, Bob leaves route A
            RouteDataset loaded = routes.Load(ids);
            // Route B starts, A gets its QA flag, and Bob's stop is deleted, all saved in one
            // call.
            loaded.DeliveryRoute.FindByROUTE_ID(b).ROUTE_STATUS_ID = 1;
            loaded.DeliveryRoute.FindByROUTE_ID(a).QA_COMPLETE_IND = 1;
            RouteStopDataset stops = routes.LoadStops(ids);
            stops.RouteStop.FindByROUTE_IDTICKET_ID(a, t2).Delete();
            routes.Save(loaded, stops, false);
            Assert.False(loaded.HasErrors || stops.HasErrors);
            // With 1 as the last argument, only route B, the one with status 1, is listed.
            Assert.Equal("B:1:-", lines(routes.LoadRouteSummary(day, store, "", 1)));
            // The route status is written onto its tickets: t3 on B gets 1, and t2, taken off its
            // route, gets NULL.
            Assert.Equal(1, Convert.ToInt32(TicketColumn(t3, "ROUTE_STATUS_ID")));
            Assert.Equal(DBNull.Value, TicketColumn(t2, "ROUTE_STATUS_ID"));

            // LoadCompletedRoutes, ModifyRouteAndTicketStatus
            Assert.Equal(new[] { a }, routes.Load(ids, 1).DeliveryRoute.Cast<RouteDataset.DeliveryRouteRow>().Select(r => r.ROUTE_ID));
            // Load(ids, 1) yields only A, whose QA flag was set. ModifyRouteAndTicketStatus
            // answers false when passed false, true on the first call with true, and false when
            // repeated, so the change happens once; t1, A's remaining ticket, then has status 2.
            Assert.False(routes.ModifyRouteAndTicketStatus(a, false));
            Assert.True(routes.ModifyRouteAndTicketStatus(a, true));
            Assert.False(routes.ModifyRouteAndTicketStatus(a, true));
            Assert.Equal(2, Convert.ToInt32(TicketColumn(t1, "ROUTE_STATUS_ID")));

            // LoadGPSData, RouteCompletedLoad
            Insert("INSERT INTO DELIVERY_GPS_DATA (ROUTE_ID, LATITUDE, LONGITUDE, GPS_DATETIME, COMPLETE_IND) VALUES (@b, '51.5', '-0.1', @late, 1), (@b, '51.4', '-0.2', @early, 0) RETURNING 0",
                "@b", b, "@early", day.AddHours(9), "@late", day.AddHours(11));
            Insert("UPDATE DELIVERY_ROUTE SET GPS_COMPLETE_IND = 1 WHERE ROUTE_ID = @b RETURNING 0", "@b", b);
            Assert.Equal(new[] { "51.4", "51.5" }, routes.LoadGPS(new ArrayList { b }).GPSData.Cast<GPSDataset.GPSDataRow>().Select(r => r.LATITUDE));
            // RouteCompletedLoad includes B, whose GPS_COMPLETE_IND was just set, and leaves out
            // A.
            RouteCompletedDataSet completed = routes.RouteCompletedLoad();
            Assert.Contains(completed.RouteCompleted.Cast<RouteCompletedDataSet.RouteCompletedRow>(), r => r.ROUTE_ID == b);
            Assert.DoesNotContain(completed.RouteCompleted.Cast<RouteCompletedDataSet.RouteCompletedRow>(), r => r.ROUTE_ID == a);

            // LoadFailedDelivery, Reroute: Cy's failed order becomes the last stop of route A
            int failed = Insert("INSERT INTO DELIVERY_FAILED_ORDER (TICKET_ID, ROUTE_ID) VALUES (@t, @b) RETURNING FAILED_ORDER_ID", "@t", t3, "@b", b);
            FailedOrderDataset failures = routes.LoadFailedDelivery();
            FailedOrderDataset.FailedOrderRow failure = failures.FailedOrder.FindByFAILED_ORDER_ID(failed);
            Assert.Equal("Cy", failure.RECIPIENT_NAME);
            failure.NEW_ROUTE_ID = a;
            // Rerouting to A appends t3 after t1; Bob's earlier removal leaves t1 as stop 1, so t3
            // becomes stop 2 and takes A's status 2.
            routes.Reroute(failures, false);
            Assert.False(failures.HasErrors);
            Assert.Equal(new[] { t1 + "/1", t3 + "/2" }, routes.LoadStops(new ArrayList { a }).RouteStop.Cast<RouteStopDataset.RouteStopRow>().Select(r => r.TICKET_ID + "/" + r.STOP_NUMBER));
            Assert.Equal(2, Convert.ToInt32(TicketColumn(t3, "ROUTE_STATUS_ID")));
        }

        [Fact]
        public void DriversTrucksTruckReturnsAndDeliveryStatusAreLoadedAndSaved()
        {
            string tag = Db.Unique("Drv");
            DateTime day = NewDay();
            int store = NewStore("USA", 0);
            int driver = Db.CreateEmployee(Db.Unique("drv"), "pw", "Dan", tag);
            int clerk = Db.CreateEmployee(Db.Unique("clk"), "pw", "Cal", tag);
            // Only Dan is registered as a driver for the store; Cal stays a plain employee.
            Insert("INSERT INTO DELIVERY_DRIVER (EMPLOYEE_ID, STORE_ID) VALUES (@e, @s) RETURNING EMPLOYEE_ID", "@e", driver, "@s", store);
            int truck = Insert("INSERT INTO DELIVERY_TRUCK (NAME, STORE_ID, LICENSE_PLATE) VALUES (@n, @s, 'AB12 CDE') RETURNING TRUCK_ID", "@n", tag, "@s", store);

            // LoadDriver, LoadEmp, LoadTruck
            Assert.Equal(new[] { driver }, new DriverDataAccess().DriverEmpLoad().DeliveryDriver.Cast<DriverEmpDataset.DeliveryDriverRow>().Where(r => r.LAST_NAME == tag).Select(r => r.EMPLOYEE_ID));
            // LoadEmp lists both employees, with DRIVER_IND 1 only for the registered driver.
            Assert.Equal(new[] { "Cal:0", "Dan:1" }, new DriverDataAccess().LoadEmp().Employee.Cast<EmpDataset.EmployeeRow>().Where(r => r.LAST_NAME == tag).Select(r => r.FIRST_NAME + ":" + r.DRIVER_IND));
            TruckDataAccess trucks = new TruckDataAccess();
            Assert.Equal("AB12 CDE", trucks.Load().DeliveryTruck.FindByTRUCK_ID(truck).LICENSE_PLATE);

            // LoadTruckReturn, SaveTruckReturn
            int zone = NewZone(tag, ZoneType.POSTAL);
            // The route carries both the driver and the truck, which the return and status checks
            // below read.
            int route = NewRoute(store, day, tag, driver, truck);
            int ann = NewTicket(store, day, zone, "Ann", "USA", 0);
            int bob = NewTicket(store, day, zone, "Bob", "USA", 0);
            AddStop(route, ann, 1);
            AddStop(route, bob, 2);
            // A ticket id that is on no route gives no return rows.
            Assert.Empty(trucks.LoadTruckReturn(day, store, "999999999").TruckReturn.Rows);
            // Filtering by Bob's ticket finds the single route that holds him, with no return time
            // recorded yet.
            TruckReturnDataset returns = trucks.LoadTruckReturn(day, store, bob.ToString());
            TruckReturnDataset.TruckReturnRow back = returns.TruckReturn.Cast<TruckReturnDataset.TruckReturnRow>().Single();
            Assert.True(back.IsRETURN_DATETIMENull());
            back.RETURN_DATETIME = day.AddHours(17);
            back.START_MILEAGE = 100;
            back.END_MILEAGE = 140;
            trucks.SaveTruckReturn(returns, false);
            Assert.False(returns.HasErrors);
            returns = trucks.LoadTruckReturn(day, store, "");
            back = returns.TruckReturn.Cast<TruckReturnDataset.TruckReturnRow>().Single();
            // Mileage 140 - 100 = 40 and the return time read back as saved.
            Assert.Equal(day.AddHours(17) + " 40", back.RETURN_DATETIME + " " + (back.END_MILEAGE - back.START_MILEAGE));
            // An edit of the loaded return is saved; saved again, its loaded values are no longer
            // the stored ones, so it gets the row error and the database keeps the first edit.
            back.END_MILEAGE = 150;
            // The first save of an edit succeeds because the row's loaded values still match the
            // stored ones.
            trucks.SaveTruckReturn(returns, false);
            Assert.False(returns.HasErrors);
            back.END_MILEAGE = 160;
            trucks.SaveTruckReturn(returns, false);
            Assert.True(returns.HasErrors);
            // The stored END_MILEAGE stays at the first edit's value, 150.
            Assert.Equal(150, Db.Scalar("CALBETEC", "SELECT END_MILEAGE FROM DELIVERY_ROUTE_TRUCK_RETURN WHERE ROUTE_ID = @r", "@r", route));

            // LoadTruckStop, SaveDeliveryStatus: Ann delivered, Bob not at home
            int delivered = Insert("INSERT INTO NOTE_CODE (CODE, FAILED_IND) VALUES (@c, 0) RETURNING NOTE_CODE_ID", "@c", tag + "OK");
            // FAILED_IND separates a successful outcome (0) from a failed one (1).
            int notHome = Insert("INSERT INTO NOTE_CODE (CODE, FAILED_IND) VALUES (@c, 1) RETURNING NOTE_CODE_ID", "@c", tag + "NH");
            TruckStopDataset status = trucks.LoadStops(route);
            Assert.Equal(new[] { "Ann", "Bob" }, status.TruckStop.Cast<TruckStopDataset.TruckStopRow>().Select(r => r.RECIPIENT_NAME));
            // Ann is marked delivered with the success code and a time; Bob gets only the failed
            // note code.
            status.TruckStop[0].DELIVERED_IND = 1;
            status.TruckStop[0].NOTE_CODE_ID = delivered;
            status.TruckStop[0].DELIVERED_DATETIME = day.AddHours(12);
            status.TruckStop[1].NOTE_CODE_ID = notHome;
            new OrderDataAccess().SavedDeliveryStatus(status, false);
            Assert.False(status.HasErrors);
            // Stops come back in stop order, Ann delivered and Bob not.
            Assert.Equal(new[] { "1", "0" }, trucks.LoadStops(route).TruckStop.Cast<TruckStopDataset.TruckStopRow>().Select(r => r.DELIVERED_IND.ToString()));
            // The ticket stores the delivered flag and the note code.
            Assert.Equal("1 " + delivered, TicketColumn(ann, "DELIVERED_IND || ' ' || DELIV_STATUS_NOTE_CODE_ID"));
            // A TICKET_STATUS row of type D records the route name and the route's driver for
            // Ann's delivery.
            Assert.Equal(tag + " " + driver, Db.Scalar("CALBETEC", "SELECT ROUTE || ' ' || EMP_ID FROM TICKET_STATUS WHERE TICKET_ID = @t AND STATUS_TYP = 'D'", "@t", ann));
            // Bob's failed note code places his ticket among the route's failed deliveries.
            Assert.Equal(new[] { bob }, new RouteDataAccess().LoadFailedDelivery().FailedOrder.Cast<FailedOrderDataset.FailedOrderRow>().Where(r => r.ROUTE_ID == route).Select(r => r.TICKET_ID));
        }

        [Fact]
        public void NotificationsReachTheUdaQueueAndTheDeliveryServiceAndTheQueriesAnswer()
        {
            // After a save with changes: the UDA queue rows for Advantage, and the nudge. The
            // service and the UDA service it creates run here as in a request.
            Db.EnsureEmployee("SQUID_SYSTEM", "<UDA_WEBSERVICE_PASSWORD>");
            // The service and the service it creates in turn need a current request, so the
            // context is set before construction and cleared once the helpers have run.
            HttpContext.Current = new HttpContext(new HttpRequest("DPService.asmx", Soap.BaseUrl + "DPService.asmx", ""), new HttpResponse(TextWriter.Null));
            DPService service = new DPService();
            Func<string, object[], object> call = (name, args) =>
                typeof(DPService).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, args);
            // The highest queue id before the calls, so only rows added by them are counted.
            int last = Convert.ToInt32(Db.Scalar("CALBETEC", "SELECT COALESCE(MAX(UDA_QUEUE_ID), 0) FROM UDA_QUEUE"));
            call("SendStatusToAdvantage", new object[] { 1 });
            call("SendSystemUpdateStatusToAdvantage", new object[] { 1 });
            // The two helpers queue transfer types 6 and 7 for reference id 1.
            Assert.Equal("6,7", Db.Scalar("CALBETEC", "SELECT string_agg(UDA_TRANSFER_TYP_ID::text, ',' ORDER BY UDA_TRANSFER_TYP_ID) FROM UDA_QUEUE WHERE UDA_QUEUE_ID > @last AND REF_ID = 1 AND UDA_TRANSFER_TYP_ID IN (6, 7)", "@last", last));

            int before = Run.Nudges("DP Nudge");
            // The nudge helper returns true, and the count of "DP Nudge" runs grows.
            Assert.Equal(true, call("NudgeDeliveryService", new object[0]));
            Assert.True(Run.Nudges("DP Nudge") > before);
            HttpContext.Current = null;

            // IsAdvantagePresent reads the SystemPresentInd setting
            bool present = (bool)typeof(DPService).Assembly.GetType("CALBETEC.Mercury.WebServices.WebServiceUtil")
                .GetMethod("IsAdvantagePresent", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            // IsAdvantagePresent is a static non-public method found by its full type name; it
            // must return true exactly when the SystemPresentInd setting is "1".
            Assert.Equal("1" == (string)Db.Scalar("CALBETEC", "SELECT SETTING_VALUE FROM CONFIG_SETTING WHERE NAME = 'SystemPresentInd'"), present);

            // DoAutoAddressVerification and IsGPSDeviceLicensed only ask for their licence: false
            string login = Db.Unique("dp");
            // DoAutoAddressVerification and IsGPSDeviceLicensed answer in the SOAP reply, whose
            // text is "false".
            Db.CreateEmployee(login, "pw", "Lou", Db.Unique("Sur"));
            Assert.Equal("false", Soap.Call("DPService", NS, "DoAutoAddressVerification", login, "pw").InnerText);
            Assert.Equal("false", Soap.Call("DPService", NS, "IsGPSDeviceLicensed", login, "pw").InnerText);
        }
    }
}
