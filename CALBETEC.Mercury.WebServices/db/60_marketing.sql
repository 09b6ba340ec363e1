-- Marketing: referral types (codes), campaigns and their recurring schedules, criteria and output
-- fields with each campaign's selection, customer-list categories, templates and campaign
-- results. Files (customer lists, templates) are FILE_INDEX rows; scheduler tasks are SCHEDULE rows.
SET search_path TO calbetec;

-- A referral type is the referral code a sale carries (SALE.REFERRAL_TYP_ID).
CREATE TABLE REFERRAL_TYPE (
    REFERRAL_TYP_ID int PRIMARY KEY,
    DESCRIPTION varchar(100) NOT NULL,
    GIFT_CERTIFICATE_CD varchar(20)
);

CREATE TABLE MARKETING_TEMPLATE (
    MARKETING_TEMPLATE_ID serial PRIMARY KEY,
    NAME varchar(100) NOT NULL,
    FILE_INDEX_ID int
);

-- Which template a campaign type uses for a distribution type (mail, e-mail, ...).
CREATE TABLE MKTG_TEMPLATE_MAPPING (
    MKTG_TEMPLATE_MAPPING_ID serial PRIMARY KEY,
    CAMPAIGN_TYP_ID int,
    DISTRIBUTION_TYP_ID int,
    MARKETING_TEMPLATE_ID int NOT NULL REFERENCES MARKETING_TEMPLATE
);

-- Customer Type tab of the list screen: campaign types, their list categories (4 = List Load),
-- the individual options and which options each category holds.
CREATE TABLE CAMPAIGN_TYPE (
    CAMPAIGN_TYP_ID serial PRIMARY KEY,
    DESCRIPTION varchar(100) NOT NULL
);

CREATE TABLE LIST_CATEGORY (
    LIST_CATEGORY_ID serial PRIMARY KEY,
    CAMPAIGN_TYP_ID int REFERENCES CAMPAIGN_TYPE,
    DESCRIPTION varchar(100) NOT NULL
);

CREATE TABLE LIST_OPTION (
    LIST_OPTION_ID serial PRIMARY KEY,
    DESCRIPTION varchar(100) NOT NULL
);

CREATE TABLE LIST_CATEGORY_MAPPING (
    LIST_CATEGORY_ID int NOT NULL REFERENCES LIST_CATEGORY,
    LIST_OPTION_ID int NOT NULL REFERENCES LIST_OPTION,
    PRIMARY KEY (LIST_CATEGORY_ID, LIST_OPTION_ID)
);

-- CAMPAIGN_STATUS_TYP_ID: 1 custom list, 2 ready (scheduled), 6 deleted.
-- EXECUTION_MODE_IND: 1 execute now only, 2 schedule, 3 execute and schedule.
CREATE TABLE CAMPAIGN (
    ID serial PRIMARY KEY,
    NAME varchar(100) NOT NULL,
    DESCRIPTION varchar(500),
    CAMPAIGN_TYP_ID int,
    LIST_CATEGORY_ID int NOT NULL,
    EXECUTION_MODE_IND int NOT NULL,
    DISTRIBUTION_TYP_ID int,
    REFERRAL_TYP_ID int REFERENCES REFERRAL_TYPE,
    MKTG_TEMPLATE_MAPPING_ID int REFERENCES MKTG_TEMPLATE_MAPPING,
    CAMPAIGN_STATUS_TYP_ID int NOT NULL DEFAULT 1,
    CREATE_DATE timestamp NOT NULL DEFAULT now()
);

-- One row per execution of a campaign; SCHEDULE_TASK_ID is the TASK_ID of its scheduler task.
CREATE TABLE CAMPAIGN_RECURRING_SCHEDULE (
    SCHEDULE_TASK_ID serial PRIMARY KEY,
    CAMPAIGN_ID int NOT NULL REFERENCES CAMPAIGN,
    CAMPAIGN_DATE timestamp NOT NULL,
    CAMPAIGN_STATUS_TYP_ID int NOT NULL,
    FILE_INDEXER_ID int NOT NULL DEFAULT -1
);

-- DB_COLUMN is the CUSTOMER column (or expression over it) the query builder uses; DATA_TYPE is
-- S (text), N (number) or D (date). ADVANTAGE_IND fields need Advantage.
CREATE TABLE MKTG_CRITERIA_FIELD (
    CRITERIA_FIELD_ID serial PRIMARY KEY,
    NAME varchar(100) NOT NULL,
    DB_COLUMN varchar(200) NOT NULL,
    DATA_TYPE char(1) NOT NULL DEFAULT 'S',
    DEFAULT_IND smallint NOT NULL DEFAULT 0,
    ADVANTAGE_IND smallint NOT NULL DEFAULT 0
);

CREATE TABLE MKTG_CRITERIA_OPTION (
    CRITERIA_OPTION_ID serial PRIMARY KEY,
    CRITERIA_FIELD_ID int NOT NULL REFERENCES MKTG_CRITERIA_FIELD,
    OPTION_VALUE varchar(100) NOT NULL,
    DESCRIPTION varchar(100)
);

CREATE TABLE MKTG_CAMPAIGN_CRITERIA (
    CAMPAIGN_CRITERIA_ID serial PRIMARY KEY,
    CAMPAIGN_ID int NOT NULL REFERENCES CAMPAIGN,
    CRITERIA_FIELD_ID int NOT NULL REFERENCES MKTG_CRITERIA_FIELD,
    OPERATOR varchar(10) NOT NULL,
    CRITERIA_VALUE varchar(200)
);

CREATE TABLE MKTG_OUTPUT_FIELD (
    OUTPUT_FIELD_ID serial PRIMARY KEY,
    NAME varchar(100) NOT NULL,
    DB_COLUMN varchar(200) NOT NULL,
    DEFAULT_IND smallint NOT NULL DEFAULT 0,
    ADVANTAGE_IND smallint NOT NULL DEFAULT 0
);

CREATE TABLE MKTG_CRTG_OUTPUT_FLD_XREF (
    OUTPUT_FLD_XREF_ID serial PRIMARY KEY,
    CAMPAIGN_ID int NOT NULL REFERENCES CAMPAIGN,
    OUTPUT_FIELD_ID int NOT NULL REFERENCES MKTG_OUTPUT_FIELD,
    SORT_ORDER int NOT NULL DEFAULT 0
);

-- Written by the campaign task when a campaign runs. A campaign's orders are the sales
-- (SALE, order entry) that carry its referral code.
CREATE TABLE CAMPAIGN_RESULT (
    CAMPAIGN_RESULT_ID serial PRIMARY KEY,
    CAMPAIGN_ID int NOT NULL REFERENCES CAMPAIGN,
    EXECUTION_DATE timestamp NOT NULL,
    CUSTOMER_COUNT int NOT NULL DEFAULT 0
);

-- The content of a marketing file (a campaign's customer list) indexed in FILE_INDEX, whose
-- FILE_TYP_ID 2 marks a customer list.
CREATE TABLE MKTG_FILE_CONTENT (
    FILE_INDEX_ID int PRIMARY KEY REFERENCES FILE_INDEX,
    CONTENT bytea NOT NULL
);
