-- The UDA queue and the file index, the scheduled tasks, and the dashboard's polling interval.
SET search_path TO calbetec;

-- Items the UDA agent transfers to Advantage. REF_ID is the item of that transfer type (for
-- queued files, their FILE_GROUP_ID).
CREATE TABLE UDA_QUEUE (
    UDA_QUEUE_ID serial PRIMARY KEY,
    UDA_TRANSFER_TYP_ID int NOT NULL,
    REF_ID int NOT NULL,
    DELETE_ON_PURGE smallint NOT NULL DEFAULT 0,
    CREATE_DATE timestamp NOT NULL DEFAULT LOCALTIMESTAMP
);

-- Indexed files; the files saved together share a FILE_GROUP_ID. FILE_TYP_ID 1: a UDA file.
CREATE SEQUENCE FILE_GROUP_SEQ;

CREATE TABLE FILE_INDEX (
    FILE_INDEX_ID serial PRIMARY KEY,
    FILE_GROUP_ID int NOT NULL,
    FILE_TYP_ID int NOT NULL,
    PHYSICAL_FILE_NAME varchar(260),
    FILE_NAME varchar(260)
);

-- Scheduled tasks. TASK_TYP_ID is the kind of task, TASK_ID the task's own record (a campaign
-- schedule's SCHEDULE_TASK_ID). SCHEDULE_STATUS_ID: 0 waiting, 1 processing or done.
CREATE TABLE SCHEDULE (
    SCHEDULE_ID serial PRIMARY KEY,
    TASK_TYP_ID int NOT NULL,
    TASK_NAME varchar(100),
    PRIORITY smallint NOT NULL,
    TASK_ID int NOT NULL,
    CREATE_DATE timestamp NOT NULL,
    SCHEDULE_DATE timestamp NOT NULL,
    UPDATE_DATE timestamp NOT NULL,
    PARAM1 varchar(255),
    PARAM2 varchar(255),
    PARAM3 varchar(255),
    PARAM4 varchar(255),
    SCHEDULE_STATUS_ID int NOT NULL DEFAULT 0
);

-- Minutes between two dashboard reads.
INSERT INTO CONFIG_SETTING VALUES (0, 'DashboardPollingInterval', '1');
