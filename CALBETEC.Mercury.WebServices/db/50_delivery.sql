-- Delivery: store contacts, route priorities, zones, routes with their stops, failed orders,
-- drivers, trucks, truck returns, note codes and GPS data. A delivery order is an order-entry
-- ticket (10_orderentry.sql); DELIVERY_ORDER reads it with its store, recipient and current stop.
-- Route status (DELIVERY_ROUTE.ROUTE_STATUS_ID, mirrored in TICKET.ROUTE_STATUS_ID):
-- 0 saved, 1 in progress, 2 completed.
SET search_path TO calbetec;

-- The main contact keys of a store: its address, and which store is the main one.
CREATE TABLE STORE_CONTACT (
    STORE_ID int PRIMARY KEY REFERENCES STORE,
    MAIN_STORE_IND smallint NOT NULL DEFAULT 0,
    ADDRESS varchar(255),
    CITY_NAME varchar(100),
    STATE_PROV_ABBREV varchar(10),
    POSTAL_CODE varchar(20),
    COUNTRY_ABBREV varchar(10),
    PHONE_NBR varchar(30),
    LATITUDE varchar(20),
    LONGITUDE varchar(20)
);

-- TICKET.DELIVERY_PRIORITY_CODE_ID.
CREATE TABLE ROUTE_PRIORITY (
    PRIORITY_ID serial PRIMARY KEY,
    DESCRIPTION varchar(50) NOT NULL,
    SORT_ORDER int NOT NULL DEFAULT 0
);

-- The ids are ZoneType's values: a zone is matched by its coordinates (political), its MIF/MID
-- map (zip) or its postal-code list (postal). The order decides the order of zone matching.
CREATE TABLE DELIVERY_ZONE_TYP (
    ID int PRIMARY KEY,
    DESCRIPTION varchar(50) NOT NULL
);

INSERT INTO DELIVERY_ZONE_TYP VALUES (1, 'Political'), (2, 'Map'), (3, 'Postal code');

CREATE TABLE DELIVERY_ZONE (
    DELIVERY_ZONE_ID serial PRIMARY KEY,
    DELIVERY_ZONE_NAME varchar(50) NOT NULL,
    CODE varchar(20),
    ZONE_TYP_ID int NOT NULL REFERENCES DELIVERY_ZONE_TYP,
    ACTIVE_IND smallint NOT NULL DEFAULT 1,
    STORE_ID int,
    POSTAL_CODE varchar(20),
    ZONE_POSTAL_CODE_LIST varchar(4000),
    LATITUDE varchar(20),
    LONGITUDE varchar(20),
    TAX_CODE varchar(20),
    MIF_CONTENTS text,
    MID_CONTENTS text
);

-- FAILED_IND 1: the stop's delivery failed and the order waits to be rerouted.
CREATE TABLE NOTE_CODE (
    NOTE_CODE_ID serial PRIMARY KEY,
    CODE varchar(20) NOT NULL,
    DESCRIPTION varchar(100),
    FAILED_IND smallint NOT NULL DEFAULT 0
);

CREATE TABLE DELIVERY_DRIVER (
    EMPLOYEE_ID int PRIMARY KEY REFERENCES EMPLOYEE,
    STORE_ID int,
    ACTIVE_IND smallint NOT NULL DEFAULT 1
);

CREATE TABLE DELIVERY_TRUCK (
    TRUCK_ID serial PRIMARY KEY,
    NAME varchar(50) NOT NULL,
    STORE_ID int,
    LICENSE_PLATE varchar(20),
    ACTIVE_IND smallint NOT NULL DEFAULT 1
);

-- QA_COMPLETE_IND: the route was checked after its return; GPS_COMPLETE_IND: its GPS device
-- reported it complete.
CREATE TABLE DELIVERY_ROUTE (
    ROUTE_ID serial PRIMARY KEY,
    ROUTE_NAME varchar(50) NOT NULL,
    STORE_ID int NOT NULL,
    DELIVERY_DATE timestamp NOT NULL,
    DRIVER_ID int,
    TRUCK_ID int,
    ROUTE_STATUS_ID int NOT NULL DEFAULT 0,
    QA_COMPLETE_IND smallint NOT NULL DEFAULT 0,
    GPS_COMPLETE_IND smallint NOT NULL DEFAULT 0
);

-- The orders (tickets) of a route, in stop order, with what the driver reported.
CREATE TABLE DELIVERY_ROUTE_STOP (
    ROUTE_ID int NOT NULL REFERENCES DELIVERY_ROUTE ON DELETE CASCADE,
    TICKET_ID int NOT NULL REFERENCES TICKET ON DELETE CASCADE,
    STOP_NUMBER int NOT NULL,
    NOTE_CODE_ID int,
    DELIVERED_IND smallint NOT NULL DEFAULT 0,
    DELIVERED_DATETIME timestamp,
    PRIMARY KEY (ROUTE_ID, TICKET_ID)
);
CREATE INDEX DELIVERY_ROUTE_STOP_TICKET_IX ON DELIVERY_ROUTE_STOP (TICKET_ID);

CREATE TABLE DELIVERY_ROUTE_TRUCK_RETURN (
    ROUTE_ID int PRIMARY KEY REFERENCES DELIVERY_ROUTE ON DELETE CASCADE,
    RETURN_DATETIME timestamp,
    START_MILEAGE int,
    END_MILEAGE int,
    NOTE varchar(500)
);

-- A stop whose delivery failed; NEW_ROUTE_ID is set when the order is rerouted.
CREATE TABLE DELIVERY_FAILED_ORDER (
    FAILED_ORDER_ID serial PRIMARY KEY,
    TICKET_ID int NOT NULL REFERENCES TICKET ON DELETE CASCADE,
    ROUTE_ID int NOT NULL REFERENCES DELIVERY_ROUTE ON DELETE CASCADE,
    NOTE_CODE_ID int,
    FAILED_DATETIME timestamp NOT NULL DEFAULT now(),
    NEW_ROUTE_ID int
);

-- Positions a route's GPS device reported; COMPLETE_IND 1: a complete signal.
CREATE TABLE DELIVERY_GPS_DATA (
    GPS_DATA_ID serial PRIMARY KEY,
    ROUTE_ID int NOT NULL REFERENCES DELIVERY_ROUTE ON DELETE CASCADE,
    TICKET_ID int,
    LATITUDE varchar(20) NOT NULL,
    LONGITUDE varchar(20) NOT NULL,
    GPS_DATETIME timestamp NOT NULL DEFAULT now(),
    COMPLETE_IND smallint NOT NULL DEFAULT 0
);

-- Tickets to deliver (not wired out, sale not cancelled), with the recipient's first delivery
-- address, the latest route stop, and whether every product item is designed.
CREATE VIEW DELIVERY_ORDER AS
SELECT t.ID AS TICKET_ID, t.SALE_ID, s.STORE_ID, t.DELIV_DATE, t.DELIVERY_ZONE_ID,
    t.DELIVERY_PRIORITY_CODE_ID, t.DELIV_EXCLUDE_IND, t.ROUTE_STATUS_ID, t.DELIVERED_IND,
    st.ROUTE_ID, st.STOP_NUMBER, r.NAME AS RECIPIENT_NAME, a.ADDRESS, a.CITY_NAME,
    a.STATE_PROV_ABBREV, a.POSTAL_CODE, a.COUNTRY_ABBREV, a.LATITUDE, a.LONGITUDE, t.SPECIAL_INSTR,
    NOT EXISTS (SELECT 1 FROM ITEM i WHERE i.TICKET_ID = t.ID AND i.ITEM_TYP = 'P'
        AND i.DELETED_IND = 0 AND i.DESIGN_DATE IS NULL) AS DESIGNED
FROM TICKET t
JOIN SALE s ON s.ID = t.SALE_ID
LEFT JOIN RECIPIENT r ON r.ID = t.RECIPIENT_ID
LEFT JOIN LATERAL (SELECT ad.ADDRESS, ad.CITY_NAME, ad.STATE_PROV_ABBREV, ad.POSTAL_CODE,
        ad.COUNTRY_ABBREV, ad.LATITUDE, ad.LONGITUDE
    FROM ADDRESS ad WHERE ad.INDV_ORG_ID = t.RECIPIENT_ID AND ad.INDV_ORG_TYP_CD = 'B'
    ORDER BY ad.ID LIMIT 1) a ON true
LEFT JOIN LATERAL (SELECT rs.ROUTE_ID, rs.STOP_NUMBER FROM DELIVERY_ROUTE_STOP rs
    WHERE rs.TICKET_ID = t.ID ORDER BY rs.ROUTE_ID DESC LIMIT 1) st ON true
WHERE s.SALE_STATUS_ID <> 4
    AND NOT EXISTS (SELECT 1 FROM WIRE_OUT_INFO w WHERE w.TICKET_ID = t.ID);
