-- Order entry: sales with their tickets, items, payments, recipients, comments, answers, wire
-- orders, gift cards, ticket status, standing orders and abbreviations.
-- Sale status: 0 incomplete, 1 pending, 2 complete, 3 filed, 4 cancelled/voided.
-- Payment type: 1 cash, 2 credit, 3 house, 4 check, 5 debit, 6 write-off, 7 gift certificate, 8 gift card.
-- INDV_ORG_TYP_CD: U customer, B recipient, X sale, A ticket, M message, P product.
SET search_path TO calbetec;

CREATE TABLE STORE (
    STORE_ID int PRIMARY KEY,
    NAME varchar(50) NOT NULL
);

-- Sale and ticket ids come from the SALE and TICKET counters (GetNewID); the client sends them.
CREATE TABLE SALE (
    ID int PRIMARY KEY,
    CUST_ID int NOT NULL,
    CLERK_ID int,
    PRINTER_ID int,
    SALE_TYP_ID int NOT NULL,
    SALE_STATUS_ID int NOT NULL DEFAULT 0,
    SALE_AMT numeric(12,2) NOT NULL DEFAULT 0,
    TAX_AMT numeric(12,2) NOT NULL DEFAULT 0,
    TAX_1_AMT numeric(12,2),
    TAX_2_AMT numeric(12,2),
    DISPLAYABLE smallint NOT NULL DEFAULT 1,
    TIMES_PRINTED smallint NOT NULL DEFAULT 0,
    HOUSE_CREDIT_IND smallint NOT NULL DEFAULT 0,
    SALE_DURATION int NOT NULL DEFAULT 0,
    GL_EXPORT_ID int,
    TRAY_ID int,
    POS_IND smallint,
    POS_TERMINAL_ID int,
    POS_SESSION_ID int,
    POS_TRANSACTION_ID int,
    STANDING_ORDER_ID int,
    STANDING_ORDER_SCHEDULE_ID int,
    AOP_MSG_ID int,
    STORE_ID int NOT NULL,
    SALE_DATE timestamp NOT NULL,
    CARDHOLDER_PRESENT_IND smallint,
    REFERRAL_TYP_ID int,
    COD_IND smallint,
    ORDERED_BY varchar(100),
    COMPLETING_ORDER_IND smallint,
    INVOICE_ADDR varchar(500),
    NOTE varchar(1000)
);

CREATE TABLE RECIPIENT (
    ID serial PRIMARY KEY,
    NAME varchar(100) NOT NULL,
    DIRECT_MARKET smallint NOT NULL DEFAULT 1,
    INCOMMING smallint NOT NULL DEFAULT 0,
    ACTIVE_IND smallint NOT NULL DEFAULT 1,
    CUST_ID int NOT NULL DEFAULT 0,
    DELIVERY_ZONE_ID int
);

CREATE TABLE TICKET (
    ID int PRIMARY KEY,
    SALE_ID int NOT NULL REFERENCES SALE,
    TICKET_POSITION smallint NOT NULL,
    OCCASION_ID int,
    CUST_ID int,
    RECIPIENT_ID int REFERENCES RECIPIENT,
    DELIVERY_ZONE_ID int NOT NULL DEFAULT 0,
    TICKET_DELIVERY_TYP_ID int,
    FAH_FOL_MSG_ID int NOT NULL DEFAULT 0,
    MSG_ID int,
    DELIV_DATE timestamp,
    CARD_FONT varchar(50),
    CARD_JUST smallint,
    CARD_FONT_SIZE smallint,
    CARD_TEXT varchar(1000),
    DELIV_CONFIRM_IND smallint NOT NULL DEFAULT 0,
    DELIV_CONFIRM_TEMPLATE_FILENAME varchar(255),
    EMAIL_ADDRESS varchar(100),
    DELIVERED_IND smallint NOT NULL DEFAULT 0,
    DELIV_CONFIRM_SENT_IND smallint NOT NULL DEFAULT 0,
    DELIV_STATUS_NOTE_CODE_ID int,
    DATE_DELIVERED timestamp,
    DELIVERY_DATE_INSTR varchar(500),
    REFERENCE varchar(100),
    SPECIAL_INSTR varchar(1000),
    WIRE_EXCHANGE_RATE varchar(20),
    AMT numeric(12,2) NOT NULL DEFAULT 0,
    TAX_DOLLARS numeric(12,2) NOT NULL DEFAULT 0,
    TAX_1_AMT numeric(12,2),
    TAX_2_AMT numeric(12,2),
    FUNERAL_LOG_ID int,
    TRANSFERRED_TO_ID int,
    SECOND_CHOICE_CODE varchar(20),
    SECOND_CHOICE_DESC varchar(500),
    FLORIST_INFO varchar(500),
    WIRE_IN_IND smallint NOT NULL DEFAULT 0,
    AMT_PAID numeric(12,2) NOT NULL DEFAULT 0,
    PAID_IN_FULL smallint NOT NULL DEFAULT 0,
    DISCOUNT_AMT numeric(12,2) NOT NULL DEFAULT 0,
    TIMES_PRINTED smallint NOT NULL DEFAULT 0,
    REFUND_IND smallint NOT NULL DEFAULT 0,
    ROUTE_STATUS_ID int,
    PICTURE_ID int,
    ATTEMPTED_DELIVERY_COUNT int,
    DELIVERY_PRIORITY_CODE_ID int,
    DELIV_EXCLUDE_IND smallint,
    POSTED_DATE timestamp,
    PUBLISH_IND smallint,
    USER_REFERENCE varchar(100)
);
CREATE INDEX TICKET_SALE_IX ON TICKET (SALE_ID);

-- ITEM_TYP: P product, T tax. DESIGNER_ID is an employee; DESIGN_DATE is set once designed.
-- CREDIT_SALE_ID is the refund sale that credited the item.
CREATE TABLE ITEM (
    ID serial PRIMARY KEY,
    TICKET_ID int NOT NULL REFERENCES TICKET ON DELETE CASCADE,
    ITEM_NUMBER smallint NOT NULL,
    DELETED_IND smallint NOT NULL DEFAULT 0,
    ITEM_TYP char(1) NOT NULL DEFAULT 'P',
    DESIGNER_ID int,
    ITEM_EXT_REF int,
    QUANTITY smallint NOT NULL DEFAULT 1,
    DESCRIPTION varchar(255),
    LINE_ITEM_AMT numeric(12,2) NOT NULL DEFAULT 0,
    TAX_CODE_ID int,
    ZONE_ID int,
    DISCOUNT_AMT numeric(12,2) NOT NULL DEFAULT 0,
    DESIGN_DATE timestamp,
    ENTERED_DISCOUNT varchar(20),
    BASE_PRICE numeric(12,2),
    TAX_1_AMT numeric(12,2),
    TAX_2_AMT numeric(12,2),
    ALLOCATED smallint NOT NULL DEFAULT 0,
    DISPLAYABLE smallint NOT NULL DEFAULT 1,
    DESIGN_DURATION int NOT NULL DEFAULT 0,
    CREDIT_SALE_ID int,
    PROD_CODE varchar(20),
    TAX_CODE varchar(20),
    PRODUCT_STATEMENT_CATEGORY_ID int,
    PRODUCT_CATEGORY_ID int
);
CREATE INDEX ITEM_TICKET_IX ON ITEM (TICKET_ID);

-- Every payment of a sale, credit and debit cards included. ACTION_CODE is the card processor's
-- answer: AP approved, RV reversed, any other code declined.
CREATE TABLE SALE_PAYMENT (
    ID serial PRIMARY KEY,
    SALE_ID int NOT NULL REFERENCES SALE,
    ITEM_NUM int NOT NULL,
    DELETED_IND smallint NOT NULL DEFAULT 0,
    PAYMENT_TYP_ID int NOT NULL,
    AMT numeric(12,2) NOT NULL,
    INDV_ORG_ID int,
    REFERENCE varchar(100),
    NAME varchar(100),
    CARD_NBR varchar(30),
    CARD_NBR_ENC bytea,
    EXPERATION_DATE timestamp,
    EXPERATION_DATE_ENC bytea,
    TRACK_1 varchar(100),
    TRACK_1_ENC bytea,
    TRACK_2 varchar(100),
    TRACK_2_ENC bytea,
    CREDIT_CARD_TYP_ID int,
    ACTION_CODE varchar(10),
    STORE_ID int,
    CARDHOLDER_PRESENT_IND smallint,
    APPROVAL_CODE varchar(20),
    AVS_RESPONSE varchar(20),
    CCAPI_TRANSACTION_ID int,
    CLIENT_TRANSACTION_ID varchar(50),
    MSG_DATETIME timestamp,
    EMP_ID int,
    MULTIPLE_ORDER varchar(20),
    APPROVED_IND smallint,
    PROCESSED_IND smallint DEFAULT 0,
    AUTHORIZATION_STATUS_ID int
);
CREATE INDEX SALE_PAYMENT_SALE_IX ON SALE_PAYMENT (SALE_ID);

-- Payments received on account, spread over tickets.
CREATE TABLE PAYMENT_ALLOCATION (
    ID serial PRIMARY KEY,
    SALE_ID int NOT NULL,
    CUST_ID int NOT NULL,
    STORE_ID int NOT NULL,
    TICKET_ID int NOT NULL REFERENCES TICKET ON DELETE CASCADE,
    AMT numeric(12,2) NOT NULL,
    ALLOCATED_DATE timestamp NOT NULL DEFAULT now()
);

CREATE TABLE ADDRESS (
    ID serial PRIMARY KEY,
    INDV_ORG_ID int NOT NULL,
    INDV_ORG_TYP_CD char(1) NOT NULL,
    DESCRIPTION varchar(50) NOT NULL DEFAULT 'Delivery',
    ADDRESS varchar(255),
    CITY_NAME varchar(100),
    STATE_PROV_ABBREV varchar(10),
    COUNTRY_ABBREV varchar(10),
    POSTAL_CODE varchar(20),
    VERIFIED_IND smallint,
    LATITUDE varchar(20),
    LONGITUDE varchar(20),
    FIRM_NAME varchar(100)
);
CREATE INDEX ADDRESS_OWNER_IX ON ADDRESS (INDV_ORG_ID, INDV_ORG_TYP_CD);

CREATE TABLE PHONE (
    ID serial PRIMARY KEY,
    INDV_ORG_ID int NOT NULL,
    INDV_ORG_TYP_CD char(1) NOT NULL,
    PHONE_NBR varchar(30) NOT NULL
);
CREATE INDEX PHONE_OWNER_IX ON PHONE (INDV_ORG_ID, INDV_ORG_TYP_CD);

-- COMMENT_TYP_CD: MRECP card recipient, FLCON florist contact, and the other COMMENT_TYPE_* codes.
CREATE TABLE COMMENTS (
    ID serial PRIMARY KEY,
    INDV_ORG_ID int NOT NULL,
    INDV_ORG_TYP_CD char(1) NOT NULL,
    COMMENT_TYP_CD varchar(10) NOT NULL,
    DATETIME timestamp NOT NULL DEFAULT now(),
    TEXT varchar(2000)
);
CREATE INDEX COMMENTS_OWNER_IX ON COMMENTS (INDV_ORG_ID, INDV_ORG_TYP_CD, COMMENT_TYP_CD);

-- Marketing answers.
CREATE TABLE ANSWER (
    ID serial PRIMARY KEY,
    INDV_ORG_ID int NOT NULL,
    INDV_ORG_TYP_CD char(1) NOT NULL,
    QUESTION_ID int NOT NULL,
    TEXT varchar(1000)
);

CREATE TABLE WIRE_SERVICE (
    WIRE_SERVICE_ID serial PRIMARY KEY,
    ABBR varchar(10) NOT NULL UNIQUE,
    NAME varchar(50)
);

-- A product's code in a wire service's catalogue.
CREATE TABLE WIRE_PRODUCT_CODE (
    PRODUCT_ID int NOT NULL,
    WIRE_SERVICE_ID int NOT NULL REFERENCES WIRE_SERVICE,
    CODE varchar(20) NOT NULL,
    PRIMARY KEY (PRODUCT_ID, WIRE_SERVICE_ID)
);

-- Florists: member codes with their state/province and country.
CREATE TABLE FLORIST (
    MEMBER_CODE varchar(20) PRIMARY KEY,
    NAME varchar(100),
    STATE_PROV varchar(10),
    COUNTRY_ABBREV varchar(10)
);

-- Wire messages sent and received. TICKET_ID is the ticket the message is attached to.
CREATE TABLE MSG (
    MSG_ID serial PRIMARY KEY,
    TICKET_ID int,
    SYSTEM_MSG_TYP_ID int NOT NULL,
    MSG_STATUS_CD varchar(10),
    WIRE_SERVICE_ID int,
    SENDING_FLORIST varchar(20),
    RECEIVING_FLORIST varchar(20),
    ORDER_PRICE_AMT numeric(12,2),
    WIRE_EXCHANGE_RATE numeric(12,6),
    RECONCILE_STATUS_CD varchar(10) NOT NULL DEFAULT 'N',
    IDLS_STATUS_NBR int,
    FLORIST_INFO varchar(500),
    MSG_DATETIME timestamp NOT NULL DEFAULT now()
);

-- The wire-out order of a ticket; its florist contact is a FLCON comment of the ticket.
CREATE TABLE WIRE_OUT_INFO (
    TICKET_ID int PRIMARY KEY REFERENCES TICKET ON DELETE CASCADE,
    WIRE_SERVICE_ID int,
    AUTO_FORWARDING smallint,
    PHONED_IN smallint,
    WIRE_EXCHANGE_RATE numeric(12,6),
    SENDING_FLORIST varchar(20),
    FILLING_FLORIST varchar(20),
    EMP_ID int,
    PRIORITY_CODE varchar(10),
    FIRST_PRODUCT_ID int,
    FIRST_PRODUCT_CODE varchar(20),
    FIRST_PRODUCT_DESC varchar(500),
    SECOND_PRODUCT_ID int,
    SECOND_PRODUCT_CODE varchar(20),
    SECOND_PRODUCT_DESC varchar(500),
    PRICE numeric(12,2),
    FLORIST_INFO varchar(500),
    DELIV_DATE timestamp,
    RECIPIENT_NAME varchar(100),
    OCCASION_ID int
);

-- Orders phoned in by another florist, kept until a wire message reconciles them.
CREATE TABLE PHONED_IN_ORDER (
    ID serial PRIMARY KEY,
    TICKET_ID int NOT NULL REFERENCES TICKET ON DELETE CASCADE,
    REQ_DELIVERY_DATE timestamp,
    RECIPIENT_NAME varchar(100),
    OCCASION_ID int,
    ORDER_PRICE_AMT numeric(12,2),
    SENDING_INDV_ORG_ID varchar(20),
    RECEIVING_INDV_ORG_ID varchar(20),
    EMP_ID int,
    STORE_ID int,
    RELISTED_ORDER_IND smallint NOT NULL DEFAULT 0,
    WIRE_EXCHANGE_RATE numeric(12,6),
    WIRE_SERVICE_ID int,
    FLORIST_CONTACT varchar(100),
    FLORIST_INFO varchar(500),
    FIRST_CHOICE_PRODUCT_ID int,
    FIRST_CHOICE_PRODUCT_COMMENT varchar(500),
    CARD_MESSAGE varchar(1000),
    SPEC_INST varchar(1000),
    DEL_DATE_INST varchar(500),
    RECONCILE_STATUS varchar(10)
);

-- Gift cards to validate or activate for a sale; STATUS is the card processor's answer.
CREATE TABLE GIFT_CARD (
    ID serial PRIMARY KEY,
    SALE_ID int NOT NULL REFERENCES SALE,
    ITEM_NUM smallint NOT NULL,
    NUMBER varchar(30) NOT NULL,
    AMOUNT numeric(12,2) NOT NULL,
    TYPE varchar(10) NOT NULL,
    PROCESSED smallint NOT NULL DEFAULT 0,
    STATUS varchar(20),
    STORE_ID int
);

-- Gift card numbers and designer ids handed to the out-of-process pages of a sale.
CREATE TABLE GIFT_CARD_DESIGNER_ID (
    ID serial PRIMARY KEY,
    SALE_ID int NOT NULL,
    ITEM_NUM smallint,
    GIFT_CARD_NUMBER varchar(30),
    DESIGNER_ID int
);

-- Ticket status log. STATUS_TYP: P printed (PRINTER), D delivery (STATUS_ID, ROUTE, EMP_ID = driver).
CREATE TABLE TICKET_STATUS (
    ID serial PRIMARY KEY,
    TICKET_ID int NOT NULL REFERENCES TICKET ON DELETE CASCADE,
    STATUS_TYP char(1) NOT NULL,
    STATUS_ID int,
    PRINTER varchar(50),
    ROUTE varchar(50),
    EMP_ID int,
    STATUS_DATETIME timestamp NOT NULL DEFAULT now()
);
CREATE INDEX TICKET_STATUS_TICKET_IX ON TICKET_STATUS (TICKET_ID);

CREATE TABLE STANDING_ORDER (
    ID serial PRIMARY KEY,
    CUST_ID int NOT NULL,
    STORE_ID int NOT NULL,
    DELIVERY_ZONE_ID int,
    RECIPIENT_NAME varchar(100),
    PAYMENT_TYP_ID int,
    SALE_AMT numeric(12,2),
    ORDER_TEMPLATE text
);

CREATE TABLE STANDING_ORDER_SCHEDULE (
    ID serial PRIMARY KEY,
    CUST_ID int NOT NULL,
    STORE_ID int NOT NULL,
    START_DATE timestamp NOT NULL,
    END_DATE timestamp,
    RECURRENCE_IND smallint NOT NULL DEFAULT 0,
    DAY_OF_WEEK_ID int,
    DELIVERY_DATES varchar(1000)
);

-- Shorthand a clerk types (a funeral home, a hospital ...) and what it stands for.
CREATE TABLE ABBREVIATION (
    ID serial PRIMARY KEY,
    SHORTHAND varchar(20) NOT NULL UNIQUE,
    LONGHAND varchar(255) NOT NULL,
    ABBREV varchar(20),
    FIRM_NAME varchar(100),
    ADDRESS varchar(255),
    CITY_NAME varchar(100),
    POSTAL_CODE varchar(20),
    PHONE_NBR varchar(30),
    OCCASION_ID int NOT NULL DEFAULT 0
);

-- A ticket's design status from its product items: Unassigned while an item has no designer,
-- Assigned while an item is not designed yet, then Designed; null for a ticket without products.
CREATE FUNCTION TicketDesignStatus(ticketID int) RETURNS varchar
LANGUAGE sql STABLE AS $$
    SELECT CASE WHEN count(*) = 0 THEN NULL
                WHEN count(*) > count(i.DESIGNER_ID) THEN 'Unassigned'
                WHEN count(*) > count(i.DESIGN_DATE) THEN 'Assigned'
                ELSE 'Designed' END
    FROM ITEM i WHERE i.TICKET_ID = ticketID AND i.ITEM_TYP = 'P' AND i.DELETED_IND = 0
$$;
