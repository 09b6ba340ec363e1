/*
 * Replicate parses one DATA_ITEM, picks the statement for its TYPE and binds only the element
 * values that statement names. It runs that statement, the REPL_ITEM record and, for a sale, the
 * daily totals in one transaction. Any exception is caught and logged, and is returned as a
 * Failure result. A failed sale is then counted by RecordFailedSale outside that transaction. The
 * out flags tell the caller whether configuration changed and whether to wait before the next
 * item.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.Replication
{
    /// <summary>
    /// Applies the data items the old platform replicates to Mercury. A DATA_ITEM names its kind
    /// and its key on the old platform, and holds one element per value:
    /// &lt;DATA_ITEM TYPE="PRODUCT" KEY="P-100"&gt;&lt;STORE_ID&gt;1&lt;/STORE_ID&gt;&lt;PROD_CODE&gt;ROSE12&lt;/PROD_CODE&gt;...&lt;/DATA_ITEM&gt;
    /// Kinds and values: EMPLOYEE (LOGIN_NAME, FIRST_NAME, LAST_NAME; merged into the Mercury
    /// employee with that login), PRODUCT (STORE_ID, PROD_CODE, DESCRIPTION, PRICE), TAX_CODE
    /// (TAX_CODE, DESCRIPTION, TAX_RATE), CUSTOMER_CATEGORY (NAME), SALE (CUST_ID, STORE_ID,
    /// SALE_DATE, SALE_AMT, TAX_AMT; counted in the conversion statistics) and CONFIG_SETTING
    /// (CONFIG_GROUP_ID, NAME, SETTING_VALUE). Each applied item is recorded in REPL_ITEM with the
    /// Mercury record it became.
    /// </summary>
    public class ReplicationManager : MercuryDataComponentBase
    {
        /// <summary>
        /// The configuration component replication changes, for ConfigurationComponent.
        /// </summary>
        public const string ConfigurationComponentDesc = "Replication";

        /// <summary>
        /// Only updates: the login is matched case-insensitively and the lowest EMPLOYEE_ID wins.
        /// With no matching login no row comes back, and Replicate reports that as a failure.
        /// </summary>
        private const string EMPLOYEE_SQL =
            "UPDATE EMPLOYEE SET FIRST_NAME = @FIRST_NAME::varchar, LAST_NAME = @LAST_NAME::varchar " +
            "WHERE EMPLOYEE_ID = (SELECT MIN(EMPLOYEE_ID) FROM EMPLOYEE WHERE upper(LOGIN_NAME) = upper(@LOGIN_NAME::varchar)) RETURNING EMPLOYEE_ID";
        /// <summary>
        /// Update-or-insert in one statement: upd changes the lowest ID with that store and code,
        /// ins runs only when upd touched nothing, and the union returns the single ID of whichever
        /// ran.
        /// </summary>
        private const string PRODUCT_SQL =
            "WITH upd AS (UPDATE PRODUCT SET DESCRIPTION = @DESCRIPTION::varchar, PRICE = @PRICE::numeric " +
            "WHERE ID = (SELECT MIN(ID) FROM PRODUCT WHERE STORE_ID = @STORE_ID::int AND PROD_CODE = @PROD_CODE::varchar) RETURNING ID), " +
            "ins AS (INSERT INTO PRODUCT (STORE_ID, PROD_CODE, DESCRIPTION, PRICE) SELECT @STORE_ID::int, @PROD_CODE::varchar, @DESCRIPTION::varchar, @PRICE::numeric " +
            "WHERE NOT EXISTS (SELECT 1 FROM upd) RETURNING ID) SELECT ID FROM upd UNION ALL SELECT ID FROM ins";
        /// <summary>
        /// Upsert on TAX_CODE, so PostgreSQL needs a unique constraint on that column; RETURNING
        /// gives TAX_CODE_ID for an insert and for an update alike.
        /// </summary>
        private const string TAX_CODE_SQL =
            "INSERT INTO TAX_CODE (TAX_CODE, DESCRIPTION, TAX_RATE) VALUES (@TAX_CODE::varchar, @DESCRIPTION::varchar, @TAX_RATE::numeric) " +
            "ON CONFLICT (TAX_CODE) DO UPDATE SET DESCRIPTION = EXCLUDED.DESCRIPTION, TAX_RATE = EXCLUDED.TAX_RATE RETURNING TAX_CODE_ID";
        /// <summary>
        /// DO UPDATE rewrites the same name so that RETURNING still yields the existing ID on a
        /// conflict; DO NOTHING would return no row there.
        /// </summary>
        private const string CUSTOMER_CATEGORY_SQL =
            "INSERT INTO CUSTOMER_CATEGORY (NAME) VALUES (@NAME::varchar) ON CONFLICT (NAME) DO UPDATE SET NAME = EXCLUDED.NAME RETURNING ID";
        /// <summary>
        /// Always inserts a new sale; ID is the SALE counter value bound by Replicate, not an
        /// element of the item, and a missing TAX_AMT is stored as 0.
        /// </summary>
        private const string SALE_SQL =
            "INSERT INTO SALE (ID, CUST_ID, SALE_TYP_ID, SALE_STATUS_ID, STORE_ID, SALE_DATE, SALE_AMT, TAX_AMT) " +
            "VALUES (@ID::int, @CUST_ID::int, 1, 2, @STORE_ID::int, @SALE_DATE::timestamp, @SALE_AMT::numeric, COALESCE(@TAX_AMT::numeric, 0)) RETURNING ID";
        /// <summary>
        /// The conflict key is NAME alone, so a replicated setting can move to another group. A
        /// null CONFIG_GROUP_ID comes back null, and Replicate treats that as no record.
        /// </summary>
        private const string CONFIG_SETTING_SQL =
            "INSERT INTO CONFIG_SETTING (CONFIG_GROUP_ID, NAME, SETTING_VALUE) VALUES (@CONFIG_GROUP_ID::int, @NAME::varchar, @SETTING_VALUE::varchar) " +
            "ON CONFLICT (NAME) DO UPDATE SET CONFIG_GROUP_ID = EXCLUDED.CONFIG_GROUP_ID, SETTING_VALUE = EXCLUDED.SETTING_VALUE RETURNING CONFIG_GROUP_ID";
        /// <summary>
        /// One row per (type, key): replaying an item replaces MERCURY_ID and refreshes
        /// REPLICATED_DATE.
        /// </summary>
        private const string REPL_ITEM_SQL =
            "INSERT INTO REPL_ITEM (ITEM_TYPE, SOURCE_KEY, MERCURY_ID) VALUES (@type::varchar, @key::varchar, @id::int) " +
            "ON CONFLICT (ITEM_TYPE, SOURCE_KEY) DO UPDATE SET MERCURY_ID = EXCLUDED.MERCURY_ID, REPLICATED_DATE = LOCALTIMESTAMP";
        private const string STATS_SQL =
            "INSERT INTO REPL_STATS_TOTALS (STAT_DATE, CONVERTED_COUNT, CONVERTED_AMT, FAILED_COUNT) VALUES (current_date, @converted::int, @amt::numeric, 1 - @converted::int) " +
            "ON CONFLICT (STAT_DATE) DO UPDATE SET CONVERTED_COUNT = REPL_STATS_TOTALS.CONVERTED_COUNT + EXCLUDED.CONVERTED_COUNT, " +
            "CONVERTED_AMT = REPL_STATS_TOTALS.CONVERTED_AMT + EXCLUDED.CONVERTED_AMT, FAILED_COUNT = REPL_STATS_TOTALS.FAILED_COUNT + EXCLUDED.FAILED_COUNT";
        private const string STATS_FAILED_SQL =
            "INSERT INTO REPL_STATS_FAILED (SOURCE_KEY, REASON) VALUES (@key::varchar, @reason::varchar)";

        public ReplicationManager() : base(Database.Mercury)
        {
        }

        /// <summary>
        /// Applies one DATA_ITEM in a transaction of its own.
        /// </summary>
        /// <param name="configUpdate">Set when the item changed configuration settings.</param>
        /// <param name="dataItemComplete">Set when the item was an order (a sale), applied or not.</param>
        /// <param name="delayForDataItem">Set when a throttling delay should follow the item (orders).</param>
        public ReplicationResult Replicate(string dataItemXml, out bool configUpdate, out bool dataItemComplete, out bool delayForDataItem)
        {
            // Outs are set first so they hold defined values even when parsing throws.
            configUpdate = false;
            dataItemComplete = false;
            delayForDataItem = false;
            ReplicationResult result = new ReplicationResult();
            // Empty until parsed, so the catch can log and report an item whose XML would not
            // load.
            string type = "", key = "";

            try
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml(dataItemXml);
                XmlElement item = document.DocumentElement;
                // TYPE is upper-cased, so "sale" selects the SALE statement; KEY is kept as sent.
                type = item.GetAttribute("TYPE").ToUpperInvariant();
                key = item.GetAttribute("KEY");
                // Set before any SQL runs, so a sale that fails still asks for completion and
                // delay.
                dataItemComplete = delayForDataItem = type == "SALE";
                configUpdate = type == "CONFIG_SETTING";

                string sql;
                switch (type)
                {
                    case "EMPLOYEE": sql = EMPLOYEE_SQL; break;
                    case "PRODUCT": sql = PRODUCT_SQL; break;
                    case "TAX_CODE": sql = TAX_CODE_SQL; break;
                    case "CUSTOMER_CATEGORY": sql = CUSTOMER_CATEGORY_SQL; break;
                    case "SALE": sql = SALE_SQL; break;
                    case "CONFIG_SETTING": sql = CONFIG_SETTING_SQL; break;
                    // An unknown type ends in the catch as a Failure result; it is not counted as
                    // a failed sale.
                    default: throw new MercuryException("Unknown data item type '" + type + "'.");
                }

                // The statement takes the item's values by element name; a missing one is null.
                List<IDbDataParameter> parameters = new List<IDbDataParameter>();
                foreach (string name in new string[] { "LOGIN_NAME", "FIRST_NAME", "LAST_NAME", "STORE_ID", "PROD_CODE", "DESCRIPTION", "PRICE",
                    "TAX_CODE", "TAX_RATE", "NAME", "CUST_ID", "SALE_DATE", "SALE_AMT", "TAX_AMT", "CONFIG_GROUP_ID", "SETTING_VALUE", "ID" })
                {
                    // Matching "@NAME::" with the cast suffix binds a name only where the
                    // statement uses it; for a CUSTOMER_CATEGORY item only NAME is bound.
                    if (sql.Contains("@" + name + "::"))
                    {
                        XmlElement value = item[name];
                        // Element values are bound as text (null when absent) and converted by the
                        // casts in the SQL; ID takes a fresh SALE counter value.
                        object parameterValue = name == "ID" ? (object)DataAccess.GetNextCounter("SALE") : (value == null ? null : value.InnerText);
                        parameters.Add(DataAccess.CreateParameter(Database, "@" + name, parameterValue));
                    }
                }

                using (MercuryDataTransaction transaction = new MercuryDataTransaction(Database))
                {
                    object id = DataAccess.ExecuteScalar(transaction, CommandType.Text, sql, parameters.ToArray());
                    // A statement that matched nothing (EMPLOYEE) or returned null becomes an
                    // exception, and so a Failure.
                    if (id == null || id == DBNull.Value)
                    {
                        throw new MercuryException("No Mercury record matches " + type + " " + key + ".");
                    }
                    DataAccess.ExecuteNonQuery(transaction, CommandType.Text, REPL_ITEM_SQL,
                        DataAccess.CreateParameter(Database, "@type", type),
                        DataAccess.CreateParameter(Database, "@key", key),
                        DataAccess.CreateParameter(Database, "@id", id));
                    if (type == "SALE")
                    {
                        // Counted in the same transaction, so the totals include a sale only if it
                        // commits.
                        DataAccess.ExecuteNonQuery(transaction, CommandType.Text, STATS_SQL,
                            DataAccess.CreateParameter(Database, "@converted", (object)1),
                            DataAccess.CreateParameter(Database, "@amt", item["SALE_AMT"].InnerText));
                    }
                    // Commits only after the record, its REPL_ITEM row and any totals have all
                    // succeeded.
                    transaction.Commit();
                }

                result.Status = ReplicationResult.ReplicationResultStatus.Success;
                result.SummaryResultMessage = type + " " + key + " replicated.";
                result.DetailedResultMessage = result.SummaryResultMessage;
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.Error, "Unable to replicate {0} {1}.", ex, type, key);
                result.Status = ReplicationResult.ReplicationResultStatus.Failure;
                result.SummaryResultMessage = "Unable to replicate " + type + " " + key + ".";
                // Mono's SqlException.Message repeats the server's text; the error itself is exact.
                result.DetailedResultMessage = ex is SqlException ? ((SqlException)ex).Errors[0].Message : ex.Message;
                if (type == "SALE")
                {
                    // Runs after the transaction is gone, so the failure is counted even though
                    // the sale was not kept.
                    RecordFailedSale(key, result.DetailedResultMessage);
                }
            }
            return result;
        }

        /// <summary>
        /// Counts a sale that could not be converted, with the reason, in the statistics.
        /// </summary>
        private void RecordFailedSale(string key, string reason)
        {
            try
            {
                // The reason is cut to 1000 characters: a 1500-character message stores its first
                // 1000.
                DataAccess.ExecuteNonQuery(Database, CommandType.Text, STATS_FAILED_SQL,
                    DataAccess.CreateParameter(Database, "@key", key),
                    DataAccess.CreateParameter(Database, "@reason", reason.Length > 1000 ? reason.Substring(0, 1000) : reason));
                // @converted 0 adds one to the day's FAILED_COUNT and nothing to the converted
                // totals.
                DataAccess.ExecuteNonQuery(Database, CommandType.Text, STATS_SQL,
                    DataAccess.CreateParameter(Database, "@converted", (object)0),
                    DataAccess.CreateParameter(Database, "@amt", (object)0));
            }
            catch (Exception ex)
            {
                // Errors here are only logged, so Replicate still returns its Failure result.
                Log.Write(LogLevel.Error, "Unable to record the failed sale {0} in the replication statistics.", ex, key);
            }
        }
    }
}
