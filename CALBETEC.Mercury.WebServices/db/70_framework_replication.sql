-- Replication from the old platform (CrossPlatform.Replicate, ReplicationManager): the items
-- applied, the tax codes and customer categories they bring, the sale conversion statistics,
-- the replication reports and the setup verification.
SET search_path TO calbetec;

-- Each replicated item (ITEM_TYPE EMPLOYEE, PRODUCT, TAX_CODE, CUSTOMER_CATEGORY, SALE,
-- CONFIG_SETTING) with its key on the old platform and the Mercury record it was merged into.
CREATE TABLE REPL_ITEM (
    ITEM_TYPE varchar(30) NOT NULL,
    SOURCE_KEY varchar(50) NOT NULL,
    MERCURY_ID int NOT NULL,
    REPLICATED_DATE timestamp NOT NULL DEFAULT LOCALTIMESTAMP,
    PRIMARY KEY (ITEM_TYPE, SOURCE_KEY)
);

CREATE TABLE TAX_CODE (
    TAX_CODE_ID serial UNIQUE,
    TAX_CODE varchar(20) PRIMARY KEY,
    DESCRIPTION varchar(100),
    TAX_RATE numeric(7,4) NOT NULL DEFAULT 0
);

CREATE TABLE CUSTOMER_CATEGORY (
    ID serial PRIMARY KEY,
    NAME varchar(50) NOT NULL UNIQUE
);

-- Sale conversion statistics since the last ConvertedSales report, which empties them.
CREATE TABLE REPL_STATS_TOTALS (
    STAT_DATE date PRIMARY KEY,
    CONVERTED_COUNT int NOT NULL DEFAULT 0,
    CONVERTED_AMT numeric(14,2) NOT NULL DEFAULT 0,
    FAILED_COUNT int NOT NULL DEFAULT 0
);

CREATE TABLE REPL_STATS_FAILED (
    REPL_STATS_FAILED_ID serial PRIMARY KEY,
    SOURCE_KEY varchar(50) NOT NULL,
    REASON varchar(1000),
    FAILED_DATE timestamp NOT NULL DEFAULT LOCALTIMESTAMP
);

-- The reports: one 80-column line per row, a count line first.
CREATE FUNCTION ReplicationReportEmployee() RETURNS TABLE (LINE varchar)
LANGUAGE sql AS $$
    SELECT l FROM (
        SELECT 0 AS o, '' AS k, 'Merged employees: ' || count(*) AS l FROM REPL_ITEM WHERE ITEM_TYPE = 'EMPLOYEE'
        UNION ALL
        SELECT 1, r.SOURCE_KEY, left(rpad(r.SOURCE_KEY, 20) || ' ' || rpad(e.EMPLOYEE_ID::text, 8) || ' ' || rpad(e.LOGIN_NAME, 20) || ' '
            || concat_ws(' ', e.FIRST_NAME, e.LAST_NAME), 80)
        FROM REPL_ITEM r JOIN EMPLOYEE e ON e.EMPLOYEE_ID = r.MERCURY_ID WHERE r.ITEM_TYPE = 'EMPLOYEE'
    ) x ORDER BY o, k
$$;

CREATE FUNCTION ReplicationReportProduct() RETURNS TABLE (LINE varchar)
LANGUAGE sql AS $$
    SELECT l FROM (
        SELECT 0 AS o, '' AS k, 'Merged products: ' || count(*) AS l FROM REPL_ITEM WHERE ITEM_TYPE = 'PRODUCT'
        UNION ALL
        SELECT 1, r.SOURCE_KEY, left(rpad(r.SOURCE_KEY, 20) || ' ' || rpad(p.PROD_CODE, 20) || ' ' || lpad(p.PRICE::text, 10) || ' '
            || coalesce(p.DESCRIPTION, ''), 80)
        FROM REPL_ITEM r JOIN PRODUCT p ON p.ID = r.MERCURY_ID WHERE r.ITEM_TYPE = 'PRODUCT'
    ) x ORDER BY o, k
$$;

CREATE FUNCTION ReplicationReportTaxCode() RETURNS TABLE (LINE varchar)
LANGUAGE sql AS $$
    SELECT l FROM (
        SELECT 0 AS o, '' AS k, 'Merged tax codes: ' || count(*) AS l FROM REPL_ITEM WHERE ITEM_TYPE = 'TAX_CODE'
        UNION ALL
        SELECT 1, r.SOURCE_KEY, left(rpad(r.SOURCE_KEY, 20) || ' ' || rpad(t.TAX_CODE, 20) || ' ' || lpad(t.TAX_RATE::text, 10) || ' '
            || coalesce(t.DESCRIPTION, ''), 80)
        FROM REPL_ITEM r JOIN TAX_CODE t ON t.TAX_CODE_ID = r.MERCURY_ID WHERE r.ITEM_TYPE = 'TAX_CODE'
    ) x ORDER BY o, k
$$;

CREATE FUNCTION ReplicationReportCustomerCategory() RETURNS TABLE (LINE varchar)
LANGUAGE sql AS $$
    SELECT l FROM (
        SELECT 0 AS o, '' AS k, 'Merged customer categories: ' || count(*) AS l FROM REPL_ITEM WHERE ITEM_TYPE = 'CUSTOMER_CATEGORY'
        UNION ALL
        SELECT 1, r.SOURCE_KEY, left(rpad(r.SOURCE_KEY, 20) || ' ' || rpad(c.ID::text, 8) || ' ' || c.NAME, 80)
        FROM REPL_ITEM r JOIN CUSTOMER_CATEGORY c ON c.ID = r.MERCURY_ID WHERE r.ITEM_TYPE = 'CUSTOMER_CATEGORY'
    ) x ORDER BY o, k
$$;

CREATE FUNCTION ReplicationReportConvertedSales() RETURNS TABLE (LINE varchar)
LANGUAGE sql AS $$
    SELECT l FROM (
        SELECT 0 AS o, STAT_DATE AS d, 0 AS i, left(to_char(STAT_DATE, 'YYYY-MM-DD') || ' converted ' || CONVERTED_COUNT || ' for '
            || CONVERTED_AMT || ', failed ' || FAILED_COUNT, 80) AS l FROM REPL_STATS_TOTALS
        UNION ALL
        SELECT 1, FAILED_DATE::date, REPL_STATS_FAILED_ID, left('Failed ' || SOURCE_KEY || ': ' || coalesce(REASON, ''), 80) FROM REPL_STATS_FAILED
    ) x ORDER BY o, d, i
$$;

-- Checks that the employees (the CSRs) the old platform maps to have logins and valid
-- permissions (roles). An error is raised as "description" chr(255) "key".
CREATE FUNCTION MercurySetupVerificationRequest(OUT ReturnValue varchar)
LANGUAGE plpgsql AS $$
DECLARE
    bad record;
BEGIN
    SELECT EMPLOYEE_ID INTO bad FROM EMPLOYEE WHERE trim(LOGIN_NAME) = '' ORDER BY EMPLOYEE_ID LIMIT 1;
    IF FOUND THEN
        RAISE EXCEPTION '%', 'An employee has no login name' || chr(255) || 'EMPLOYEE_ID ' || bad.EMPLOYEE_ID;
    END IF;
    SELECT e.LOGIN_NAME, p.WINDOW_ID, p.PERMISSION_LEVEL INTO bad FROM EMPLOYEE_PERMISSION p JOIN EMPLOYEE e ON e.EMPLOYEE_ID = p.EMPLOYEE_ID
        WHERE p.PERMISSION_LEVEL NOT IN ('A', 'X') ORDER BY p.EMPLOYEE_ID, p.WINDOW_ID LIMIT 1;
    IF FOUND THEN
        RAISE EXCEPTION '%', 'Unknown permission level ' || bad.PERMISSION_LEVEL || ' for window ' || bad.WINDOW_ID || chr(255) || bad.LOGIN_NAME;
    END IF;
    ReturnValue := 'OK';
END
$$;
