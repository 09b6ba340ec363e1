-- Point of sale: terminals, their sessions (opening balance to Z-out), the POS transactions of a
-- session, paid-out types and the receipt settings of a store. Sales, tickets and payments are in
-- 10_orderentry.sql.
SET search_path TO calbetec;

CREATE TABLE POS_TERMINAL (
    ID serial PRIMARY KEY,
    HOST_NAME varchar(100) NOT NULL,
    NIC_ADDRESS varchar(50) NOT NULL,
    UNIQUE (HOST_NAME, NIC_ADDRESS)
);

-- A session runs from a terminal's first transaction to its Z-out; a terminal has at most one open
-- session. The opening-balance transaction sets OPENING_BALANCE_AMT/DATETIME, SavePOSSessionDrawer
-- the counted drawer; the GL export ids are the accounting export's.
CREATE TABLE POS_SESSION (
    ID serial PRIMARY KEY,
    POS_TERMINAL_ID int NOT NULL REFERENCES POS_TERMINAL,
    STORE_ID int NOT NULL,
    OPENING_BALANCE_AMT numeric(12,2) NOT NULL DEFAULT 0,
    OPENING_BALANCE_DATETIME timestamp NOT NULL DEFAULT localtimestamp,
    Z_OUT_AMT numeric(12,2),
    Z_OUT_DATETIME timestamp,
    DRAWER_CASH_AMT numeric(12,2),
    DRAWER_CHECK_AMT numeric(12,2),
    DRAWER_COUNT_DATETIME timestamp,
    GL_EXPORT_ID int,
    OVERAGE_GL_EXPORT_ID int,
    GL_EXPORT_QB_ID int
);
CREATE UNIQUE INDEX POS_SESSION_OPEN_IX ON POS_SESSION (POS_TERMINAL_ID) WHERE Z_OUT_DATETIME IS NULL;

-- An employee may record a transaction type when EMPLOYEE_PERMISSION gives him PERMISSION_LEVEL
-- 'A' on its WINDOW_ID. OPENS_DRAWER_IND marks the types listed in the drawer-open report.
CREATE TABLE POS_TRANSACTION_TYP (
    ID int PRIMARY KEY,
    DESCRIPTION varchar(50) NOT NULL,
    WINDOW_ID int NOT NULL,
    OPENS_DRAWER_IND smallint NOT NULL
);

INSERT INTO POS_TRANSACTION_TYP VALUES
    (1, 'Sale', 501, 1), (2, 'Change', 502, 1), (3, 'Cancel', 503, 1), (4, 'Void', 504, 1),
    (5, 'Opening Balance', 505, 1), (6, 'No Sale', 506, 1), (7, 'Paid Out', 507, 1),
    (8, 'X-Out', 508, 0), (9, 'Z-Out', 509, 0), (10, 'Credit Card Authorization', 510, 0);

CREATE TABLE POS_PAID_OUT_TYP (
    ID serial PRIMARY KEY,
    DESCRIPTION varchar(100) NOT NULL
);

-- One row a transaction. Amounts are signed: a refund, cancel or void carries negative tenders, a
-- paid out a negative CASH_AMT (a paid in a positive one). A sale transaction names its SALE_ID.
CREATE TABLE POS_TRANSACTION (
    ID serial PRIMARY KEY,
    POS_SESSION_ID int NOT NULL REFERENCES POS_SESSION,
    POS_TRANSACTION_TYP_ID int NOT NULL REFERENCES POS_TRANSACTION_TYP,
    POS_PAID_OUT_TYP_ID int REFERENCES POS_PAID_OUT_TYP,
    EMP_ID int NOT NULL,
    SALE_ID int,
    STORE_ID int NOT NULL,
    CASH_AMT numeric(12,2) NOT NULL DEFAULT 0,
    CHECK_AMT numeric(12,2) NOT NULL DEFAULT 0,
    CREDIT_PENDING_AMT numeric(12,2) NOT NULL DEFAULT 0,
    CREDIT_UNAPPROVED_AMT numeric(12,2) NOT NULL DEFAULT 0,
    CREDIT_APPROVED_AMT numeric(12,2) NOT NULL DEFAULT 0,
    DEBIT_AMT numeric(12,2) NOT NULL DEFAULT 0,
    HOUSE_AMT numeric(12,2) NOT NULL DEFAULT 0,
    GIFT_CERTIFICATE_AMT numeric(12,2) NOT NULL DEFAULT 0,
    GIFT_CARD_AMT numeric(12,2) NOT NULL DEFAULT 0,
    TAX_1_AMT numeric(12,2),
    TAX_2_AMT numeric(12,2),
    TRANSACTION_DATETIME timestamp NOT NULL DEFAULT localtimestamp
);
CREATE INDEX POS_TRANSACTION_SESSION_IX ON POS_TRANSACTION (POS_SESSION_ID);
CREATE INDEX POS_TRANSACTION_SALE_IX ON POS_TRANSACTION (SALE_ID);

-- What a store prints on its receipts; a store without a row gets the defaults of GetPOSReceipt.
CREATE TABLE STORE_RECEIPT (
    STORE_ID int PRIMARY KEY REFERENCES STORE,
    ADDRESS varchar(255),
    CITY varchar(100),
    STATE_PROV varchar(10),
    POSTAL_CODE varchar(20),
    PHONE varchar(30),
    GST_TAX_ID varchar(30),
    TAX1_LABEL varchar(20),
    TAX2_LABEL varchar(20),
    RECEIPT_TRAILER varchar(500),
    PAPER_CUT_IND smallint,
    SUPPRESS_SIGNATURE_RECEIPTS_IND smallint,
    NUM_CREDIT_CARD_RECEIPTS int,
    NUM_GIFT_CARD_RECEIPTS int,
    NUM_HOUSE_RECEIPTS int
);
