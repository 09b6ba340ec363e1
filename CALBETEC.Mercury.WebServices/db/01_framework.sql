-- Employees, their logins and permissions, licences, configuration settings and counters.
SET search_path TO calbetec;

-- A login name may have several passwords: the system login SQUID_SYSTEM is used with the
-- password each calling program names.
CREATE TABLE EMPLOYEE (
    EMPLOYEE_ID serial PRIMARY KEY,
    LOGIN_NAME varchar(50) NOT NULL,
    PASSWORD bytea NOT NULL,
    FIRST_NAME varchar(50),
    LAST_NAME varchar(50)
);

CREATE TABLE EMPLOYEE_PERMISSION (
    EMPLOYEE_ID int NOT NULL REFERENCES EMPLOYEE,
    WINDOW_ID int NOT NULL,
    PERMISSION_LEVEL char(1) NOT NULL,
    PRIMARY KEY (EMPLOYEE_ID, WINDOW_ID)
);

-- The id of the employee whose login name and encrypted password match; no row otherwise.
CREATE FUNCTION EmployeeLogin(iuser varchar, passwd bytea) RETURNS TABLE (EMPLOYEE_ID int)
LANGUAGE sql AS $$
    SELECT e.EMPLOYEE_ID FROM EMPLOYEE e WHERE upper(e.LOGIN_NAME) = upper(iuser) AND e.PASSWORD = passwd
$$;

CREATE FUNCTION EmployeePermissions(id int) RETURNS TABLE (WINDOW_ID int, PERMISSION_LEVEL char(1))
LANGUAGE sql AS $$
    SELECT p.WINDOW_ID, p.PERMISSION_LEVEL FROM EMPLOYEE_PERMISSION p WHERE p.EMPLOYEE_ID = id
$$;

CREATE TABLE MODULE_LIST (
    MODULE_LIST_ID int PRIMARY KEY,
    MODULE_NAME varchar(50) NOT NULL
);

INSERT INTO MODULE_LIST VALUES
    (1, 'OrderEntry'), (2, 'StandardDelivery'), (3, 'AdvancedDelivery'), (4, 'Marketing'),
    (5, 'Direct'), (6, 'FaxAndEmail'), (7, 'CALBETECDirectory'), (8, 'AddressVerification'),
    (9, 'SBE'), (10, 'Billing'), (11, 'CreditCardDialup'), (12, 'GPSDevice'), (13, 'CustomerDB'),
    (14, 'UserLicense'), (15, 'MaximumNumberOfLicenses');

-- A licence counts only when REG_KEY is the key the licensing library makes for the row.
CREATE TABLE LICENSE (
    MODULE_LIST_ID int PRIMARY KEY REFERENCES MODULE_LIST,
    MEMBER_NUMBER varchar(20) NOT NULL,
    OPTION_VALUE varchar(20) NOT NULL,
    REG_KEY varchar(50) NOT NULL
);

CREATE FUNCTION GetLicenseList() RETURNS TABLE (REG_KEY varchar, MEMBER_NUMBER varchar, MODULE_NAME varchar, OPTION_VALUE varchar, MODULE_LIST_ID int)
LANGUAGE sql AS $$
    SELECT l.REG_KEY, l.MEMBER_NUMBER, m.MODULE_NAME, l.OPTION_VALUE, l.MODULE_LIST_ID
    FROM LICENSE l JOIN MODULE_LIST m ON m.MODULE_LIST_ID = l.MODULE_LIST_ID
$$;

CREATE TABLE CONFIG_SETTING (
    CONFIG_GROUP_ID int NOT NULL,
    NAME varchar(100) NOT NULL PRIMARY KEY,
    SETTING_VALUE varchar(1000)
);

INSERT INTO CONFIG_SETTING VALUES (0, 'SystemPresentInd', '0');

CREATE FUNCTION ConfigSettingLoad(configGroupID int) RETURNS TABLE (CONFIG_GROUP_ID int, NAME varchar, SETTING_VALUE varchar)
LANGUAGE sql AS $$
    SELECT s.CONFIG_GROUP_ID, s.NAME, s.SETTING_VALUE FROM CONFIG_SETTING s WHERE s.CONFIG_GROUP_ID = configGroupID ORDER BY s.NAME
$$;

SET search_path TO store;

CREATE TABLE COUNTER (
    CKEY varchar(50) PRIMARY KEY,
    COUNTER_VALUE int NOT NULL
);

-- The next value of a named counter, as the procedure's RETURN value; a new counter starts at 1.
CREATE FUNCTION GetNextCounter(ckey varchar) RETURNS int
LANGUAGE sql AS $$
    INSERT INTO COUNTER AS c VALUES (ckey, 1)
    ON CONFLICT (CKEY) DO UPDATE SET COUNTER_VALUE = c.COUNTER_VALUE + 1
    RETURNING COUNTER_VALUE
$$;
