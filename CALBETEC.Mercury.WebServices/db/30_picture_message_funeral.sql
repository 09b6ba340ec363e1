-- Pictures of orders, e-mail options, wire messages (the MSG table of 10_orderentry.sql, extended
-- here), message batches, received pending ZC messages and the funeral log.
SET search_path TO calbetec;

-- A picture (the image bytes) of an individual or organisation: INDV_ORG_TYP_CD as in COMMENTS
-- (A ticket, U customer, M message ...). A ticket's PICTURE_ID is its latest picture.
CREATE TABLE PICTURE (
    PICTURE_ID serial PRIMARY KEY,
    INDV_ORG_ID int NOT NULL,
    INDV_ORG_TYP_CD char(1) NOT NULL,
    PHOTO bytea NOT NULL,
    PICTURE_TYPE varchar(20),
    WIRE_CODE varchar(10),
    DISPLAY_VAL varchar(100),
    PICTURE_NUM int NOT NULL DEFAULT 0,
    URL varchar(500),
    CLIENT_TRANS_ID varchar(50),
    MNAPI_TRANS_ID varchar(50),
    SENT_IND int NOT NULL DEFAULT 0,
    ATTACH_DATE timestamp NOT NULL DEFAULT now()
);
CREATE INDEX PICTURE_OWNER_IX ON PICTURE (INDV_ORG_ID, INDV_ORG_TYP_CD);

-- How a store e-mails one customer.
CREATE TABLE EMAIL_OPTION (
    STORE_ID int NOT NULL,
    CUST_ID int NOT NULL,
    EMAIL_ADDRESS varchar(100),
    SEND_PICTURE_IND smallint NOT NULL DEFAULT 0,
    SEND_DELIV_CONFIRM_IND smallint NOT NULL DEFAULT 0,
    PRIMARY KEY (STORE_ID, CUST_ID)
);

-- Wire message types (MSG.SYSTEM_MSG_TYP_ID).
CREATE TABLE SYSTEM_MSG_TYP (
    SYSTEM_MSG_TYP_ID int PRIMARY KEY,
    ABBR varchar(10) NOT NULL UNIQUE
);
INSERT INTO SYSTEM_MSG_TYP VALUES (1, 'ORD'), (2, 'ASK'), (3, 'ANS'), (4, 'CAN'), (5, 'DEN'), (6, 'FOR'), (7, 'GEN'), (8, 'CON');

-- MSG_DIRECTION: 1 inbound, 2 outbound. MERCURY_NUM is the wire network's order number, shared by
-- the messages about one order; INTERNAL_MSG_ID is the message a reply or follow-up belongs to.
-- EMP_ID is the employee who sent (outbound) or acknowledged (inbound) the message.
ALTER TABLE MSG
    ADD COLUMN STORE_ID int,
    ADD COLUMN MSG_DIRECTION smallint NOT NULL DEFAULT 1,
    ADD COLUMN MERCURY_NUM varchar(20),
    ADD COLUMN INTERNAL_MSG_ID int,
    ADD COLUMN RECIPIENT_NAME varchar(100),
    ADD COLUMN DELIV_DATE timestamp,
    ADD COLUMN MSG_TEXT varchar(4000),
    ADD COLUMN EMP_ID int,
    ADD COLUMN LOCKED_IND smallint NOT NULL DEFAULT 0,
    ADD COLUMN ACK_IND smallint NOT NULL DEFAULT 0,
    ADD COLUMN ACK_DATETIME timestamp,
    ADD COLUMN REQ_ATTN int NOT NULL DEFAULT 0;
CREATE INDEX MSG_MERCURY_NUM_IX ON MSG (MERCURY_NUM);

-- Message mailbox batches: a batch is open until END_DATETIME is set.
CREATE TABLE MSG_BATCH (
    BATCH_NUM serial PRIMARY KEY,
    START_DATETIME timestamp NOT NULL DEFAULT now(),
    END_DATETIME timestamp
);

-- Received ZC (pending) messages, saved once the ZC is sent and deleted once the order is filled.
CREATE TABLE REC_PENDING (
    MSG_ID int PRIMARY KEY REFERENCES MSG ON DELETE CASCADE,
    TICKET_ID int,
    FILLING_FLORIST varchar(20),
    SENDING_FLORIST varchar(20),
    EMP_ID int,
    ORDER_AMT numeric(12,2),
    RECIPIENT_NAME varchar(100),
    DELIVERY_DATE timestamp,
    OCCASION_ID int,
    STORE_ID int NOT NULL,
    RELISTED_ORDER_IND smallint NOT NULL DEFAULT 0,
    CONTACT_NAME varchar(100),
    WIRE_EXCHANGE_RATE numeric(12,6),
    PENDING_DATETIME timestamp NOT NULL DEFAULT now()
);
CREATE INDEX REC_PENDING_STORE_IX ON REC_PENDING (STORE_ID);

-- Funerals a florist delivers to: the deceased, the facility and the service date. A ticket's
-- FUNERAL_LOG_ID names one.
CREATE TABLE FUNERAL_LOG (
    FUNERAL_LOG_ID serial PRIMARY KEY,
    RECIPIENT_NAME varchar(100) NOT NULL,
    FACILITY_NAME varchar(100),
    ADDRESS varchar(255),
    CITY varchar(100),
    STATE_PROV varchar(10),
    START_DATE timestamp
);

-- Picture (4) and MNAPI (5) settings; {url} and {type} in PictureAskMessageText are the picture's
-- link and type.
INSERT INTO CONFIG_SETTING VALUES
    (4, 'PictureAskMessageText', 'A {type} picture of your order: {url}'),
    (4, 'PictureMaxSizeKB', '1024'),
    (5, 'MNAPIUrl', ''),
    (5, 'MNAPIUserName', ''),
    (5, 'MNAPIPassword', ''),
    (5, 'MNAPITimeout', '30000');
