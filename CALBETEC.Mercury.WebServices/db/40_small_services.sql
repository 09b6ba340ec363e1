-- The small services: customers and their statements, batch groups, e-mail and fax jobs, the
-- florist directory, facilities and products. Credit-card transactions are order entry's
-- SALE_PAYMENT rows with PAYMENT_TYP_ID 2; the florist directory extends its FLORIST table.
SET search_path TO calbetec;

-- Customers (SALE.CUST_ID and the other CUST_ID columns). A merged customer keeps MASTER_ID, the
-- customer it was merged into, and no longer shows in searches.
CREATE TABLE CUSTOMER (
    ID serial PRIMARY KEY,
    ACCOUNT_NUMBER varchar(20),
    NAME varchar(100) NOT NULL,
    CONTACT_NAME varchar(100),
    CONTACT_PHONE varchar(30),
    ADDRESS varchar(255),
    CITY_NAME varchar(100),
    STATE_PROV_ABBREV varchar(10),
    POSTAL_CODE varchar(20),
    PHONE_NBR varchar(30),
    EMAIL varchar(100),
    MASTER_ID int REFERENCES CUSTOMER
);

-- A batch group: the status codes a batch run works on.
CREATE TABLE BATCH_GROUP (
    BATCH_GROUP_ID serial PRIMARY KEY,
    CREATED_DATE timestamp NOT NULL DEFAULT localtimestamp
);

CREATE TABLE BATCH_GROUP_STATUS (
    BATCH_GROUP_ID int NOT NULL REFERENCES BATCH_GROUP ON DELETE CASCADE,
    STATUS_CD int NOT NULL,
    PRIMARY KEY (BATCH_GROUP_ID, STATUS_CD)
);

-- Billing: the statements of a store's statement run.
CREATE TABLE STATEMENT_BATCH (
    STATEMENT_BATCH_ID serial PRIMARY KEY,
    STORE_ID int NOT NULL,
    BATCH_DATE timestamp NOT NULL DEFAULT localtimestamp,
    DESCRIPTION varchar(100)
);

CREATE TABLE CUSTOMER_STATEMENT (
    STATEMENT_ID serial PRIMARY KEY,
    STATEMENT_BATCH_ID int NOT NULL REFERENCES STATEMENT_BATCH ON DELETE CASCADE,
    CUST_ID int NOT NULL REFERENCES CUSTOMER,
    STATEMENT_DATE timestamp NOT NULL,
    BALANCE_AMT numeric(12,2) NOT NULL DEFAULT 0
);

-- E-mails waiting for the mail sender. EMAIL_STATUS_ID: 0 new (sent once SEND_DATE has come),
-- 1 pending (handed to the sender), 2 unknown (the sender cannot tell whether it went out).
-- UPDATE_DATE is whole seconds: it is the concurrency stamp and survives the datetime round trip.
CREATE TABLE EMAIL (
    EMAIL_ID serial PRIMARY KEY,
    EMAIL_STATUS_ID int NOT NULL DEFAULT 0,
    RECIPIENT_ADDRESS varchar(500),
    RECIPIENT_NAME varchar(100),
    SENDER_ADDRESS varchar(100),
    FROM_ALIAS varchar(100),
    SUBJECT varchar(255),
    CC_ADDRESS varchar(500),
    BCC_ADDRESS varchar(500),
    DESCRIPTION varchar(255),
    REFERENCE_NUMBER varchar(50),
    BODY text,
    SEND_DATE timestamp NOT NULL,
    UPDATE_DATE timestamp NOT NULL DEFAULT date_trunc('second', localtimestamp)
);

CREATE TABLE EMAIL_ATTACHMENT (
    EMAIL_ID int NOT NULL REFERENCES EMAIL ON DELETE CASCADE,
    FILE_NAME varchar(255) NOT NULL,
    CONTENT bytea
);

-- Faxes for the fax sender. FAX_STATUS_ID: 0 in process, 1 sending, 2 sent, 3 waiting for
-- SEND_DATE, 4 failed.
CREATE TABLE FAX (
    FAX_ID serial PRIMARY KEY,
    FAX_STATUS_ID int NOT NULL DEFAULT 3,
    RECIPIENT_FAX_NUMBER varchar(30),
    RECIPIENT_NAME varchar(100),
    SENDER_NAME varchar(100),
    DESCRIPTION varchar(255),
    REFERENCE_NUMBER varchar(50),
    DOCUMENT text,
    SEND_DATE timestamp NOT NULL,
    UPDATE_DATE timestamp NOT NULL DEFAULT date_trunc('second', localtimestamp)
);

CREATE TABLE FAX_DOCUMENT (
    FAX_ID int NOT NULL REFERENCES FAX ON DELETE CASCADE,
    FILE_NAME varchar(255) NOT NULL,
    CONTENT bytea
);

-- The florist directory. ROTATION_NUMBER puts the florist used longest ago first; STORE_MIN is
-- the smallest order the florist takes.
ALTER TABLE FLORIST
    ADD COLUMN STORE_ID serial UNIQUE,
    ADD COLUMN WIRE_SERVICE_ID int REFERENCES WIRE_SERVICE,
    ADD COLUMN OWNER_NAME varchar(100),
    ADD COLUMN CITY_NAME varchar(100),
    ADD COLUMN POSTAL_CODE varchar(20),
    ADD COLUMN PHONE_NBR varchar(30),
    ADD COLUMN STORE_MIN numeric(12,2) NOT NULL DEFAULT 0,
    ADD COLUMN CALBETEC_IND smallint NOT NULL DEFAULT 0,
    ADD COLUMN MERCURY_TERMINAL_IND smallint NOT NULL DEFAULT 0,
    ADD COLUMN SUNDAY_DELIVERY_IND smallint NOT NULL DEFAULT 0,
    ADD COLUMN STATUS_CD int NOT NULL DEFAULT 0,
    ADD COLUMN ROTATION_NUMBER int NOT NULL DEFAULT 0,
    ADD COLUMN NOTES text;

-- Nursing homes, funeral homes and hospitals.
CREATE TABLE FACILITY (
    FACILITY_ID serial PRIMARY KEY,
    NAME varchar(100) NOT NULL,
    NURSING_IND smallint NOT NULL DEFAULT 0,
    FUNERAL_IND smallint NOT NULL DEFAULT 0,
    HOSPITAL_IND smallint NOT NULL DEFAULT 0,
    ADDRESS varchar(255),
    CITY_NAME varchar(100),
    STATE_PROV varchar(10),
    POSTAL_CODE varchar(20),
    PHONE_NBR varchar(30)
);

CREATE TABLE PRODUCT_CATEGORY (
    ID serial PRIMARY KEY,
    PRODUCT_CATEGORY_TYP_ID int NOT NULL,
    NAME varchar(50) NOT NULL
);

-- A store's products (WIRE_PRODUCT_CODE.PRODUCT_ID is PRODUCT.ID). PRODUCT_STATEMENT_CATEGORY_ID
-- sorts the product's lines on a receipt: 4 delivery charges, 3 relay charges, any other the
-- subtotal.
CREATE TABLE PRODUCT (
    ID serial PRIMARY KEY,
    STORE_ID int NOT NULL,
    PROD_CODE varchar(20) NOT NULL,
    DESCRIPTION varchar(255),
    PRICE numeric(12,2) NOT NULL DEFAULT 0,
    PRODUCT_CATEGORY_ID int REFERENCES PRODUCT_CATEGORY,
    PRODUCT_STATEMENT_CATEGORY_ID int,
    OCCASION_ID int,
    QUICK_PICK_IND smallint NOT NULL DEFAULT 0,
    ACTIVE_IND smallint NOT NULL DEFAULT 1
);
