-- One schema per catalog that DataAccess.GetCatalogName names; the SQL Server stand-in picks the
-- schema from the login's database.
CREATE SCHEMA calbetec;
CREATE SCHEMA store;
CREATE SCHEMA mercury_log;
CREATE SCHEMA closet_city;
CREATE SCHEMA tel;
