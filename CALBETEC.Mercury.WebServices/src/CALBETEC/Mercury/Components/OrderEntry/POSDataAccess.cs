using System;
using System.Data;
using System.Text;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.OrderEntry
{
    /// <summary>
    /// Point of sale: terminals, their sessions and transactions, employee authorization,
    /// receipts and the end-of-day (X-out/Z-out) report. Transaction types are the rows of
    /// POS_TRANSACTION_TYP: 1 sale, 2 change, 3 cancel, 4 void, 5 opening balance, 6 no sale,
    /// 7 paid out, 8 X-out, 9 Z-out, 10 credit card authorization.
    /// </summary>
    public class POSDataAccess : MercuryDataComponentBase
    {
        private const int TRANSACTION_TYPE_OPENING_BALANCE = 5;
        private const int TRANSACTION_TYPE_Z_OUT = 9;

        // {0} is the terminal rows: the table itself, or the row a save returned. The terminal's
        // session is its open one (no Z-out yet); OPENING_BALANCE_IND says whether that session
        // has had its opening balance.
        private const string TERMINAL_SQL =
            "SELECT t.ID AS TERMINAL_ID, s.ID AS SESSION_ID, t.HOST_NAME, t.NIC_ADDRESS, CAST(s.STORE_ID AS varchar) AS SESSION_STORE_ID, " +
            "CASE WHEN s.ID IS NULL THEN NULL WHEN EXISTS (SELECT 1 FROM POS_TRANSACTION x WHERE x.POS_SESSION_ID = s.ID " +
            " AND x.POS_TRANSACTION_TYP_ID = 5) THEN '1' ELSE '0' END AS OPENING_BALANCE_IND " +
            "FROM {0} t LEFT JOIN POS_SESSION s ON s.POS_TERMINAL_ID = t.ID AND s.Z_OUT_DATETIME IS NULL ";

        // Registering a host and NIC that already have a terminal gives that terminal back.
        private const string INSERT_TERMINAL_SQL =
            "WITH saved AS (INSERT INTO POS_TERMINAL (HOST_NAME, NIC_ADDRESS) VALUES (@hostName, @nicAddress) " +
            "ON CONFLICT (HOST_NAME, NIC_ADDRESS) DO UPDATE SET HOST_NAME = EXCLUDED.HOST_NAME RETURNING ID, HOST_NAME, NIC_ADDRESS) ";

        private const string UPDATE_TERMINAL_SQL =
            "WITH saved AS (UPDATE POS_TERMINAL SET HOST_NAME = @hostName, NIC_ADDRESS = @nicAddress WHERE ID = @terminalID " +
            "RETURNING ID, HOST_NAME, NIC_ADDRESS) ";

        // The employee whose login and encrypted password match and who has full access ('A') to
        // the window of the transaction type.
        private const string AUTHORIZE_SQL =
            "SELECT e.EMPLOYEE_ID FROM EMPLOYEE e JOIN POS_TRANSACTION_TYP y ON y.ID = @transactionTypeID " +
            "JOIN EMPLOYEE_PERMISSION p ON p.EMPLOYEE_ID = e.EMPLOYEE_ID AND p.WINDOW_ID = y.WINDOW_ID AND p.PERMISSION_LEVEL = 'A' " +
            "WHERE upper(e.LOGIN_NAME) = upper(@loginName) AND e.PASSWORD = @password";

        private const string GIVEN_SESSION_SQL =
            "SELECT ID FROM POS_SESSION WHERE ID = @sessionID AND POS_TERMINAL_ID = @terminalID AND Z_OUT_DATETIME IS NULL";

        // The terminal's open session, or a new one when it has none.
        private const string TERMINAL_SESSION_SQL =
            "WITH open AS (SELECT ID FROM POS_SESSION WHERE POS_TERMINAL_ID = @terminalID AND Z_OUT_DATETIME IS NULL), " +
            "created AS (INSERT INTO POS_SESSION (POS_TERMINAL_ID, STORE_ID) SELECT @terminalID, @storeID " +
            " WHERE NOT EXISTS (SELECT 1 FROM open) AND EXISTS (SELECT 1 FROM POS_TERMINAL WHERE ID = @terminalID) RETURNING ID) " +
            "SELECT ID FROM open UNION ALL SELECT ID FROM created";

        private const string INSERT_TRANSACTION_SQL =
            "INSERT INTO POS_TRANSACTION (POS_SESSION_ID, POS_TRANSACTION_TYP_ID, POS_PAID_OUT_TYP_ID, EMP_ID, SALE_ID, STORE_ID, " +
            "CASH_AMT, CHECK_AMT, CREDIT_PENDING_AMT, CREDIT_UNAPPROVED_AMT, CREDIT_APPROVED_AMT, DEBIT_AMT, HOUSE_AMT, " +
            "GIFT_CERTIFICATE_AMT, GIFT_CARD_AMT, TAX_1_AMT, TAX_2_AMT) " +
            "VALUES (@sessionID, @transactionTypeID, CAST(@paidOutTypeID AS int), @empID, CAST(@saleID AS int), @storeID, " +
            "@cashAmt, @checkAmt, @creditPendingAmt, @creditUnapprovedAmt, @creditApprovedAmt, @debitAmt, @houseAmt, " +
            "@giftCertificateAmt, @giftCardAmt, CAST(@tax1Amt AS numeric), CAST(@tax2Amt AS numeric)) RETURNING ID";

        private const string OPENING_BALANCE_SQL =
            "UPDATE POS_SESSION SET OPENING_BALANCE_AMT = @amount, OPENING_BALANCE_DATETIME = localtimestamp WHERE ID = @sessionID";

        // Z-out closes the session; its amount is what the session's sale transactions took.
        private const string Z_OUT_SQL =
            "UPDATE POS_SESSION s SET Z_OUT_DATETIME = COALESCE(CAST(@zOutDate AS timestamp), localtimestamp), " +
            "Z_OUT_AMT = (SELECT COALESCE(SUM(" + TENDERED + "), 0) FROM POS_TRANSACTION x " +
            " WHERE x.POS_SESSION_ID = s.ID AND x.POS_TRANSACTION_TYP_ID <= 4) WHERE s.ID = @sessionID";

        private const string SAVED_TRANSACTION_SQL =
            "SELECT 1 AS AUTHORIZED, x.ID AS POS_TRANSACTION_ID, x.POS_SESSION_ID, s.Z_OUT_AMT AS ZOUT_AMT " +
            "FROM POS_TRANSACTION x JOIN POS_SESSION s ON s.ID = x.POS_SESSION_ID WHERE x.ID = @transactionID";

        private const string SESSION_DRAWER_SQL =
            "UPDATE POS_SESSION SET DRAWER_CASH_AMT = @drawerCashAmt, DRAWER_CHECK_AMT = @drawerCheckAmt, " +
            "DRAWER_COUNT_DATETIME = localtimestamp WHERE ID = @sessionID RETURNING ID";

        // Session 0 means any session; the dates are whole days, and a missing one leaves that
        // end of the range open.
        private const string SESSION_HISTORY_SQL =
            "SELECT ID, POS_TERMINAL_ID, OPENING_BALANCE_AMT, OPENING_BALANCE_DATETIME, Z_OUT_AMT, Z_OUT_DATETIME, " +
            "DRAWER_CASH_AMT, DRAWER_CHECK_AMT, DRAWER_COUNT_DATETIME, GL_EXPORT_ID, OVERAGE_GL_EXPORT_ID, GL_EXPORT_QB_ID " +
            "FROM POS_SESSION WHERE (@sessionID = 0 OR ID = @sessionID) " +
            "AND OPENING_BALANCE_DATETIME >= COALESCE(CAST(@dateFrom AS date), '-infinity') " +
            "AND OPENING_BALANCE_DATETIME < COALESCE(CAST(@dateTo AS date) + 1, 'infinity') ORDER BY ID";

        private const string SESSION_DETAIL_SQL =
            "SELECT x.ID, x.POS_SESSION_ID, x.POS_TRANSACTION_TYP_ID, x.POS_PAID_OUT_TYP_ID, x.CASH_AMT, x.CHECK_AMT, " +
            "x.CASH_AMT + x.CHECK_AMT AS CASH_CHECK_AMT, x.EMP_ID, x.SALE_ID, s.SALE_TYP_ID, x.STORE_ID " +
            "FROM POS_TRANSACTION x LEFT JOIN SALE s ON s.ID = x.SALE_ID WHERE x.POS_SESSION_ID = @sessionID ORDER BY x.ID";

        private const string PRIOR_OPENING_BALANCE_SQL =
            "SELECT OPENING_BALANCE_AMT FROM POS_SESSION WHERE POS_TERMINAL_ID = @terminalID AND Z_OUT_DATETIME IS NOT NULL " +
            "ORDER BY ID DESC LIMIT 1";

        private const string EMPLOYEE_NAME = "concat_ws(' ', e.FIRST_NAME, e.LAST_NAME)";

        private const string OPEN_DRAWER_SQL =
            "SELECT x.POS_TRANSACTION_TYP_ID, x.TRANSACTION_DATETIME, " + EMPLOYEE_NAME + " AS NAME " +
            "FROM POS_TRANSACTION x JOIN POS_TRANSACTION_TYP y ON y.ID = x.POS_TRANSACTION_TYP_ID AND y.OPENS_DRAWER_IND = 1 " +
            "LEFT JOIN EMPLOYEE e ON e.EMPLOYEE_ID = x.EMP_ID WHERE x.POS_SESSION_ID = @sessionID ORDER BY x.TRANSACTION_DATETIME, x.ID";

        // The tickets of the store's POS manual-entry sales (sale type 6) of that day, cancelled
        // sales left out; ITEM_EXT_REF is the external reference of the ticket's items.
        private const string MANUAL_ENTRY_SQL =
            "SELECT k.ID, (SELECT MIN(i.ITEM_EXT_REF) FROM ITEM i WHERE i.TICKET_ID = k.ID AND i.DELETED_IND = 0) AS ITEM_EXT_REF, " +
            "k.AMT, k.TAX_DOLLARS, k.POSTED_DATE FROM TICKET k JOIN SALE s ON s.ID = k.SALE_ID " +
            "WHERE s.SALE_TYP_ID = 6 AND s.SALE_STATUS_ID <> 4 AND s.STORE_ID = @storeID " +
            "AND s.SALE_DATE >= CAST(@saleDate AS date) AND s.SALE_DATE < CAST(@saleDate AS date) + 1 ORDER BY k.ID";

        private const string TENDERED =
            "x.CASH_AMT + x.CHECK_AMT + x.CREDIT_PENDING_AMT + x.CREDIT_UNAPPROVED_AMT + x.CREDIT_APPROVED_AMT + x.DEBIT_AMT " +
            "+ x.HOUSE_AMT + x.GIFT_CERTIFICATE_AMT + x.GIFT_CARD_AMT";

        // One row a transaction; a zero id is no filter, and all three zero give no rows. The
        // customer's balance is what the tickets of his sales that are not cancelled still owe
        // (amount and tax, less what was allocated to them), less what was paid for those sales at
        // the counter (any tender but a house charge); the change is what was tendered over the
        // sale's total. A store without STORE_RECEIPT settings prints one copy of each slip,
        // cuts the paper and prints the signature slips.
        private const string RECEIPT_SQL =
            "SELECT x.ID AS POS_TRANSACTION_ID, x.POS_TRANSACTION_TYP_ID, x.POS_SESSION_ID, ses.POS_TERMINAL_ID AS TERMINAL_ID, " +
            "x.TRANSACTION_DATETIME AS RECEIPT_DATETIME, " + EMPLOYEE_NAME + " AS EMPLOYEE_NAME, " +
            "x.SALE_ID, s.SALE_TYP_ID AS SALE_TYPE_ID, s.SALE_STATUS_ID, COALESCE(s.TAX_1_AMT, 0) AS TAX_1_AMT, COALESCE(s.TAX_2_AMT, 0) AS TAX_2_AMT, " +
            "COALESCE(CAST(s.CUST_ID AS varchar), '') AS ACCOUNT_NUMBER, COALESCE(s.ORDERED_BY, '') AS ACCOUNT_NAME, " +
            "COALESCE((SELECT SUM((SELECT SUM(k.AMT + k.TAX_DOLLARS - k.AMT_PAID) FROM TICKET k WHERE k.SALE_ID = ks.ID) - " +
            " (SELECT COALESCE(SUM(p.AMT), 0) FROM SALE_PAYMENT p WHERE p.SALE_ID = ks.ID AND p.PAYMENT_TYP_ID <> 3 AND p.DELETED_IND = 0)) " +
            " FROM SALE ks WHERE ks.CUST_ID = s.CUST_ID AND ks.SALE_STATUS_ID <> 4), 0) AS NEW_BALANCE_DUE, " +
            TENDERED + " AS TENDERED_AMT, CASE WHEN s.ID IS NULL THEN 0 ELSE GREATEST(" + TENDERED + " - abs(s.SALE_AMT + s.TAX_AMT), 0) END AS CHANGE_DUE_AMT, " +
            "ses.OPENING_BALANCE_AMT, CASE WHEN x.POS_TRANSACTION_TYP_ID = 7 THEN x.CASH_AMT ELSE 0 END AS PAID_OUT_AMT, COALESCE(p.DESCRIPTION, '') AS PAID_OUT_DESC, " +
            "COALESCE(x.TAX_1_AMT, 0) AS PAIDOUT_TAX_1_AMT, COALESCE(x.TAX_2_AMT, 0) AS PAIDOUT_TAX_2_AMT, " +
            "COALESCE(st.NAME, '') AS STORE_NAME, r.ADDRESS AS STORE_ADDRESS, r.CITY AS STORE_CITY, r.STATE_PROV AS STORE_STATE_PROV, " +
            "r.POSTAL_CODE AS STORE_POSTAL_CODE, r.PHONE AS STORE_PHONE, r.GST_TAX_ID, COALESCE(r.TAX1_LABEL, 'Tax 1') AS TAX1_LABEL, " +
            "COALESCE(r.TAX2_LABEL, 'Tax 2') AS TAX2_LABEL, r.RECEIPT_TRAILER, CAST(COALESCE(r.PAPER_CUT_IND, 1) AS smallint) AS PAPER_CUT_IND, " +
            "CAST(COALESCE(r.SUPPRESS_SIGNATURE_RECEIPTS_IND, 0) AS smallint) AS SUPPRESS_SIGNATURE_RECEIPTS_IND, " +
            "COALESCE(r.NUM_CREDIT_CARD_RECEIPTS, 1) AS NUM_CREDIT_CARD_RECEIPTS, COALESCE(r.NUM_GIFT_CARD_RECEIPTS, 1) AS NUM_GIFT_CARD_RECEIPTS, " +
            "COALESCE(r.NUM_HOUSE_RECEIPTS, 1) AS NUM_HOUSE_RECEIPTS " +
            "FROM POS_TRANSACTION x JOIN POS_SESSION ses ON ses.ID = x.POS_SESSION_ID LEFT JOIN EMPLOYEE e ON e.EMPLOYEE_ID = x.EMP_ID " +
            "LEFT JOIN SALE s ON s.ID = x.SALE_ID LEFT JOIN POS_PAID_OUT_TYP p ON p.ID = x.POS_PAID_OUT_TYP_ID " +
            "LEFT JOIN STORE st ON st.STORE_ID = x.STORE_ID LEFT JOIN STORE_RECEIPT r ON r.STORE_ID = x.STORE_ID " +
            "WHERE (@transactionID = 0 OR x.ID = @transactionID) AND (@saleID = 0 OR x.SALE_ID = @saleID) " +
            "AND (@sessionID = 0 OR x.POS_SESSION_ID = @sessionID) AND @transactionID + @saleID + @sessionID > 0 ORDER BY x.ID";

        // The end-of-day report is as of one transaction (r): the given one, else the session's
        // last X-out/Z-out, else its last transaction. It counts the session's transactions up to
        // r (t), each of one KIND: S sale, R refund (a sale of negative total), V cancel or void,
        // P payment received on account (sale types 8 and 9), O paid out/in; the rest none.
        private const string END_OF_DAY_SOURCE_SQL =
            "WITH r AS (SELECT * FROM POS_TRANSACTION WHERE (@transactionID > 0 AND ID = @transactionID) " +
            " OR (@transactionID <= 0 AND POS_SESSION_ID = @sessionID) ORDER BY POS_TRANSACTION_TYP_ID IN (8, 9) DESC, ID DESC LIMIT 1), " +
            "t AS (SELECT x.*, x.CASH_AMT + x.CHECK_AMT AS CASH, " + TENDERED + " AS TOTAL, " +
            " CASE WHEN x.POS_TRANSACTION_TYP_ID = 7 THEN 'O' WHEN x.POS_TRANSACTION_TYP_ID > 4 THEN NULL " +
            " WHEN s.SALE_TYP_ID IN (8, 9) THEN 'P' WHEN x.POS_TRANSACTION_TYP_ID > 2 THEN 'V' " +
            " WHEN " + TENDERED + " < 0 THEN 'R' ELSE 'S' END AS KIND " +
            " FROM r JOIN POS_TRANSACTION x ON x.POS_SESSION_ID = r.POS_SESSION_ID AND x.ID <= r.ID LEFT JOIN SALE s ON s.ID = x.SALE_ID) ";

        // Unapproved debit (5) and gift card (8) payments of the counted sales.
        private const string UNAPPROVED_SQL =
            "COALESCE((SELECT SUM(p.AMT) FROM SALE_PAYMENT p WHERE p.SALE_ID IN (SELECT SALE_ID FROM t WHERE KIND IN ('S', 'R', 'V')) " +
            "AND p.PAYMENT_TYP_ID = {0} AND p.APPROVED_IND = 0 AND p.DELETED_IND = 0), 0)";

        // Expected cash in the drawer: the opening balance, cash and checks taken, paid outs/ins.
        private const string CASH_IN_DRAWER = "ses.OPENING_BALANCE_AMT + COALESCE(SUM(CASH) FILTER (WHERE KIND IS NOT NULL), 0)";
        private const string DRAWER_TOTAL = "COALESCE(ses.DRAWER_CASH_AMT, 0) + COALESCE(ses.DRAWER_CHECK_AMT, 0)";

        private static readonly string END_OF_DAY_COUNT_SQL = END_OF_DAY_SOURCE_SQL +
            "SELECT ses.POS_TERMINAL_ID AS TERMINAL_ID, r.POS_TRANSACTION_TYP_ID, r.TRANSACTION_DATETIME, " + EMPLOYEE_NAME + " AS EMP_NAME, a.* " +
            "FROM r JOIN POS_SESSION ses ON ses.ID = r.POS_SESSION_ID LEFT JOIN EMPLOYEE e ON e.EMPLOYEE_ID = r.EMP_ID " +
            "CROSS JOIN LATERAL (SELECT " +
            TenderTotals("CASH", "CASH", true) + TenderTotals("CC", "CREDIT_APPROVED_AMT", true) + TenderTotals("DC", "DEBIT_AMT", false) +
            TenderTotals("GIFT_CARD", "GIFT_CARD_AMT", true) + TenderTotals("HOUSE", "HOUSE_AMT", true) +
            Tally("TOTAL_SALES", "TOTAL", "KIND IN ('S', 'R', 'V')") + Tally("PAID_OUTS", "CASH_AMT", "KIND = 'O'") +
            "count(*) FILTER (WHERE KIND = 'P')::int AS TOTAL_REC_PAYMENTS_COUNT, " +
            Sum("CC_PENDING_AMT", "CREDIT_PENDING_AMT", "KIND IN ('S', 'R', 'V')") + Sum("CC_UNAPPROVED_AMT", "CREDIT_UNAPPROVED_AMT", "KIND IN ('S', 'R', 'V')") +
            Sum("GC_REDEEMED_AMT", "GIFT_CERTIFICATE_AMT", "KIND IN ('S', 'R', 'V')") + Sum("CASH_SALES_CHECK_AMT", "CHECK_AMT", "KIND IN ('S', 'R', 'V')") +
            Sum("CASH_SALES_CURRENCY_AMT", "CASH_AMT", "KIND IN ('S', 'R', 'V')") + Sum("GIFT_CERT_REC_PAYMENTS_AMT", "GIFT_CERTIFICATE_AMT", "KIND = 'P'") +
            Sum("CREDIT_REC_PAYMENTS_AMT", "CREDIT_APPROVED_AMT", "KIND = 'P'") + Sum("DEBIT_REC_PAYMENTS_AMT", "DEBIT_AMT", "KIND = 'P'") +
            Sum("REC_PAYMENTS_CHECK_AMT", "CHECK_AMT", "KIND = 'P'") + Sum("REC_PAYMENTS_CURRENCY_AMT", "CASH_AMT", "KIND = 'P'") +
            string.Format(UNAPPROVED_SQL, 5) + " AS DC_UNAPPROVED_AMT, " + string.Format(UNAPPROVED_SQL, 8) + " AS GIFT_CARD_UNAPPROVED_AMT, " +
            "ses.OPENING_BALANCE_AMT, " + CASH_IN_DRAWER + " AS TOTAL_CASH_IN_DRAWER, COALESCE(ses.DRAWER_CASH_AMT, 0) AS DRAWER_CASH_AMT, " +
            "COALESCE(ses.DRAWER_CHECK_AMT, 0) AS DRAWER_CHECK_AMT, " + DRAWER_TOTAL + " AS DRAWER_TOTAL, " +
            DRAWER_TOTAL + " - (" + CASH_IN_DRAWER + ") AS OVER_UNDER_AMT FROM t) a";

        private const string END_OF_DAY_EMPLOYEE_SQL = END_OF_DAY_SOURCE_SQL +
            "SELECT " + EMPLOYEE_NAME + " AS NAME, count(*)::int AS EMP_TOTAL_COUNT, SUM(t.TOTAL) AS EMP_TOTAL_AMT " +
            "FROM t LEFT JOIN EMPLOYEE e ON e.EMPLOYEE_ID = t.EMP_ID WHERE t.KIND IN ('S', 'R', 'V') " +
            "GROUP BY t.EMP_ID, e.FIRST_NAME, e.LAST_NAME ORDER BY 1";

        private const string END_OF_DAY_HOURLY_SQL = END_OF_DAY_SOURCE_SQL +
            "SELECT to_char(h.HOUR, 'HH24:00') || ' - ' || to_char(h.HOUR + interval '1 hour', 'HH24:00') AS HOUR_DESC, " +
            "count(*)::int AS HOUR_TOTAL_COUNT, SUM(t.TOTAL) AS HOUR_TOTAL_AMT " +
            "FROM t CROSS JOIN LATERAL (SELECT date_trunc('hour', t.TRANSACTION_DATETIME) AS HOUR) h WHERE t.KIND IN ('S', 'R', 'V') " +
            "GROUP BY h.HOUR ORDER BY h.HOUR";

        public POSDataAccess() : base(Database.Mercury)
        {
        }

        #region end-of-day columns

        private static string Sum(string name, string amount, string filter)
        {
            return string.Format("COALESCE(SUM({0}) FILTER (WHERE {1}), 0) AS {2}, ", amount, filter, name);
        }

        private static string Tally(string name, string amount, string filter)
        {
            return string.Format("count(*) FILTER (WHERE {0} AND {1} <> 0)::int AS {2}_COUNT, ", filter, amount, name) + Sum(name + "_AMT", amount, filter);
        }

        // The X_SALES, X_REFUND, X_VOID (when voids are reported for the tender) and TOTAL_X_SALES
        // counts and amounts of one tender.
        private static string TenderTotals(string tender, string amount, bool voids)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append(Tally(tender + "_SALES", amount, "KIND = 'S'")).Append(Tally(tender + "_REFUND", amount, "KIND = 'R'"));
            if (voids)
            {
                sql.Append(Tally(tender + "_VOID", amount, "KIND = 'V'"));
            }
            return sql.Append(Tally("TOTAL_" + tender + "_SALES", amount, "KIND IN ('S', 'R', 'V')")).ToString();
        }

        #endregion

        #region terminals

        /// <summary>
        /// The terminal with this host name and NIC address, with its open session.
        /// </summary>
        public POSTerminalDataSet GetPOSTerminal(string hostName, string nicAddress)
        {
            POSTerminalDataSet ds = new POSTerminalDataSet();
            DataAccess.ExecuteDataset(Database, CommandType.Text,
                string.Format(TERMINAL_SQL, "POS_TERMINAL") + "WHERE t.HOST_NAME = @hostName AND t.NIC_ADDRESS = @nicAddress", ds,
                DataAccess.CreateParameter(Database, "@hostName", hostName),
                DataAccess.CreateParameter(Database, "@nicAddress", nicAddress));
            return ds;
        }

        /// <summary>
        /// All terminals, with their open sessions.
        /// </summary>
        public POSTerminalDataSet GetPOSTerminalList()
        {
            POSTerminalDataSet ds = new POSTerminalDataSet();
            DataAccess.ExecuteDataset(Database, CommandType.Text, string.Format(TERMINAL_SQL, "POS_TERMINAL") + "ORDER BY t.ID", ds);
            return ds;
        }

        /// <summary>
        /// Registers a terminal (null id) or changes its host name and NIC address; returns the
        /// saved terminal, or no row when the id names no terminal.
        /// </summary>
        public POSTerminalDataSet SavePOSTerminal(int? posTerminalID, string hostName, string nicAddress)
        {
            POSTerminalDataSet ds = new POSTerminalDataSet();
            IDbDataParameter host = DataAccess.CreateParameter(Database, "@hostName", hostName);
            IDbDataParameter nic = DataAccess.CreateParameter(Database, "@nicAddress", nicAddress);
            if (posTerminalID.HasValue)
            {
                DataAccess.ExecuteDataset(Database, CommandType.Text, UPDATE_TERMINAL_SQL + string.Format(TERMINAL_SQL, "saved"), ds,
                    host, nic, DataAccess.CreateParameter(Database, "@terminalID", posTerminalID.Value));
            }
            else
            {
                DataAccess.ExecuteDataset(Database, CommandType.Text, INSERT_TERMINAL_SQL + string.Format(TERMINAL_SQL, "saved"), ds, host, nic);
            }
            return ds;
        }

        #endregion

        #region sessions, transactions and authorization

        /// <summary>
        /// Records a POS transaction when the employee who logs in with empLogName and empPassword
        /// (the encrypted password bytes his login stores) may make it. It joins the given session,
        /// which must be the terminal's open one, else the terminal's open session, else a new one;
        /// an opening balance (cash and checks) becomes the session's, a Z-out closes it. Returns
        /// one row: AUTHORIZED 0 when the login or permission fails, and nothing is recorded; else
        /// AUTHORIZED 1, the transaction, its session and the session's Z-out amount. No row when
        /// the session is closed or not the terminal's, or the terminal does not exist.
        /// </summary>
        public POSTransactionDataSet SavePOSTransaction(int terminalID, int? posSessionID, decimal cashAmt, decimal checkAmt,
            decimal creditPendingAmt, decimal creditUnapprovedAmt, decimal creditApprovedAmt, decimal debitAmt,
            decimal houseAmt, decimal giftCertificateAmt, decimal giftCardAmt, int posTransactionTypID,
            int? posPaidOutTypID, int empID, int? saleID, int storeID, string empLogName, byte[] empPassword,
            decimal? tax_1_amt, decimal? tax_2_amt, DateTime? zOutDate)
        {
            POSTransactionDataSet ds = new POSTransactionDataSet();
            using (MercuryDataTransaction transaction = DataAccess.CreateTransaction(Database))
            {
                if (DataAccess.ExecuteScalar(transaction, CommandType.Text, AUTHORIZE_SQL,
                    DataAccess.CreateParameter(Database, "@transactionTypeID", posTransactionTypID),
                    DataAccess.CreateParameter(Database, "@loginName", empLogName),
                    DataAccess.CreateParameter(Database, "@password", empPassword ?? new byte[0])) == null)
                {
                    POSTransactionDataSet.POSTransactionRow refused = ds.POSTransaction.NewPOSTransactionRow();
                    refused.AUTHORIZED = 0;
                    ds.POSTransaction.AddPOSTransactionRow(refused);
                    return ds;
                }

                IDbDataParameter terminal = DataAccess.CreateParameter(Database, "@terminalID", terminalID);
                object session = posSessionID.HasValue
                    ? DataAccess.ExecuteScalar(transaction, CommandType.Text, GIVEN_SESSION_SQL, terminal,
                        DataAccess.CreateParameter(Database, "@sessionID", posSessionID.Value))
                    : DataAccess.ExecuteScalar(transaction, CommandType.Text, TERMINAL_SESSION_SQL, terminal,
                        DataAccess.CreateParameter(Database, "@storeID", storeID));
                if (session == null)
                {
                    return ds;
                }

                object transactionID = DataAccess.ExecuteScalar(transaction, CommandType.Text, INSERT_TRANSACTION_SQL,
                    DataAccess.CreateParameter(Database, "@sessionID", session),
                    DataAccess.CreateParameter(Database, "@transactionTypeID", posTransactionTypID),
                    DataAccess.CreateParameter(Database, "@paidOutTypeID", posPaidOutTypID),
                    DataAccess.CreateParameter(Database, "@empID", empID),
                    DataAccess.CreateParameter(Database, "@saleID", saleID),
                    DataAccess.CreateParameter(Database, "@storeID", storeID),
                    DataAccess.CreateParameter(Database, "@cashAmt", cashAmt),
                    DataAccess.CreateParameter(Database, "@checkAmt", checkAmt),
                    DataAccess.CreateParameter(Database, "@creditPendingAmt", creditPendingAmt),
                    DataAccess.CreateParameter(Database, "@creditUnapprovedAmt", creditUnapprovedAmt),
                    DataAccess.CreateParameter(Database, "@creditApprovedAmt", creditApprovedAmt),
                    DataAccess.CreateParameter(Database, "@debitAmt", debitAmt),
                    DataAccess.CreateParameter(Database, "@houseAmt", houseAmt),
                    DataAccess.CreateParameter(Database, "@giftCertificateAmt", giftCertificateAmt),
                    DataAccess.CreateParameter(Database, "@giftCardAmt", giftCardAmt),
                    DataAccess.CreateParameter(Database, "@tax1Amt", tax_1_amt),
                    DataAccess.CreateParameter(Database, "@tax2Amt", tax_2_amt));

                if (posTransactionTypID == TRANSACTION_TYPE_OPENING_BALANCE)
                {
                    DataAccess.ExecuteNonQuery(transaction, CommandType.Text, OPENING_BALANCE_SQL,
                        DataAccess.CreateParameter(Database, "@amount", cashAmt + checkAmt),
                        DataAccess.CreateParameter(Database, "@sessionID", session));
                }
                else if (posTransactionTypID == TRANSACTION_TYPE_Z_OUT)
                {
                    DataAccess.ExecuteNonQuery(transaction, CommandType.Text, Z_OUT_SQL,
                        DataAccess.CreateParameter(Database, "@zOutDate", zOutDate),
                        DataAccess.CreateParameter(Database, "@sessionID", session));
                }

                DataAccess.ExecuteDataset(transaction, CommandType.Text, SAVED_TRANSACTION_SQL, ds,
                    DataAccess.CreateParameter(Database, "@transactionID", transactionID));
                transaction.Commit();
            }
            return ds;
        }

        /// <summary>
        /// Sets the counted cash and checks of a session's drawer; false when there is no such
        /// session.
        /// </summary>
        public bool SavePOSSessionDrawer(int posSessionID, decimal drawerCashAmt, decimal drawerCheckAmt)
        {
            return DataAccess.ExecuteScalar(Database, CommandType.Text, SESSION_DRAWER_SQL,
                DataAccess.CreateParameter(Database, "@sessionID", posSessionID),
                DataAccess.CreateParameter(Database, "@drawerCashAmt", drawerCashAmt),
                DataAccess.CreateParameter(Database, "@drawerCheckAmt", drawerCheckAmt)) != null;
        }

        /// <summary>
        /// The sessions with this id (0: any) whose opening balance falls within the days from
        /// dateFrom to dateTo (null: open-ended).
        /// </summary>
        public POSSessionHistoryDataSet GetPOSSessionHistory(int sessionID, DateTime? dateFrom, DateTime? dateTo)
        {
            POSSessionHistoryDataSet ds = new POSSessionHistoryDataSet();
            DataAccess.ExecuteDataset(Database, CommandType.Text, SESSION_HISTORY_SQL, ds,
                DataAccess.CreateParameter(Database, "@sessionID", sessionID),
                DataAccess.CreateParameter(Database, "@dateFrom", dateFrom),
                DataAccess.CreateParameter(Database, "@dateTo", dateTo));
            return ds;
        }

        /// <summary>
        /// The transactions of a session, in the order they were made.
        /// </summary>
        public POSSessionDetailDataSet GetPOSSessionDetail(int sessionID)
        {
            POSSessionDetailDataSet ds = new POSSessionDetailDataSet();
            DataAccess.ExecuteDataset(Database, CommandType.Text, SESSION_DETAIL_SQL, ds,
                DataAccess.CreateParameter(Database, "@sessionID", sessionID));
            return ds;
        }

        /// <summary>
        /// The opening balance of the terminal's last closed (Z-out) session; 0 when it has none.
        /// </summary>
        public decimal GetPOSPriorOpeningBalanceAmt(int posTerminalID)
        {
            object amount = DataAccess.ExecuteScalar(Database, CommandType.Text, PRIOR_OPENING_BALANCE_SQL,
                DataAccess.CreateParameter(Database, "@terminalID", posTerminalID));
            return amount == null || amount == DBNull.Value ? 0.0M : Convert.ToDecimal(amount);
        }

        /// <summary>
        /// The transactions of a session that open the cash drawer, with their employee.
        /// </summary>
        public OpenDrawerDataDataSet GetOpenDrawerData(int sessionID)
        {
            OpenDrawerDataDataSet ds = new OpenDrawerDataDataSet();
            DataAccess.ExecuteDataset(Database, CommandType.Text, OPEN_DRAWER_SQL, ds,
                DataAccess.CreateParameter(Database, "@sessionID", sessionID));
            return ds;
        }

        /// <summary>
        /// The id of the employee who logs in with this name and (plain) password and may record
        /// the POS transaction type; 0 when the login fails or he may not. EmpID, the employee
        /// asking, does not change the answer.
        /// </summary>
        public int GetAuthorization(int EmpID, string EmpLoginName, string EmpLoginPassword, int POSTransTypeID)
        {
            object id = DataAccess.ExecuteScalar(Database, CommandType.Text, AUTHORIZE_SQL,
                DataAccess.CreateParameter(Database, "@transactionTypeID", POSTransTypeID),
                DataAccess.CreateParameter(Database, "@loginName", EmpLoginName),
                DataAccess.CreateParameter(Database, "@password",
                    Cryptography.Encrypt(EmpLoginPassword ?? string.Empty, Cryptography.EncryptionPasswordType.Default)));
            return id == null || id == DBNull.Value ? 0 : Convert.ToInt32(id);
        }

        #endregion

        #region receipts and end of day

        /// <summary>
        /// The receipt data of the POS transactions with this id, sale and session (0: any).
        /// </summary>
        public POSReceiptDataSet GetPOSReceipt(int transactionID, int saleID, int sessionID)
        {
            POSReceiptDataSet ds = new POSReceiptDataSet();
            DataAccess.ExecuteDataset(Database, CommandType.Text, RECEIPT_SQL, ds,
                DataAccess.CreateParameter(Database, "@transactionID", transactionID),
                DataAccess.CreateParameter(Database, "@saleID", saleID),
                DataAccess.CreateParameter(Database, "@sessionID", sessionID));
            return ds;
        }

        /// <summary>
        /// The end-of-day (X-out/Z-out) totals as of the transaction, or of the session's last
        /// X-out/Z-out: sales, refunds and voids by tender, received payments, paid outs and the
        /// cash drawer.
        /// </summary>
        public EndOfDayCountInfoDataSet GetEndOfDayCountInfo(int transactionID, int sessionID)
        {
            return (EndOfDayCountInfoDataSet)EndOfDay(END_OF_DAY_COUNT_SQL, new EndOfDayCountInfoDataSet(), transactionID, sessionID);
        }

        /// <summary>
        /// Each employee's sale count and amount in the end-of-day report.
        /// </summary>
        public EndOfDayEmployeeInfoDataSet GetEndOfDayEmployeeInfo(int transactionID, int sessionID)
        {
            return (EndOfDayEmployeeInfoDataSet)EndOfDay(END_OF_DAY_EMPLOYEE_SQL, new EndOfDayEmployeeInfoDataSet(), transactionID, sessionID);
        }

        /// <summary>
        /// Each hour's sale count and amount in the end-of-day report.
        /// </summary>
        public EndOfDayHourlyInfoDataSet GetEndOfDayHourlyInfo(int transactionID, int sessionID)
        {
            return (EndOfDayHourlyInfoDataSet)EndOfDay(END_OF_DAY_HOURLY_SQL, new EndOfDayHourlyInfoDataSet(), transactionID, sessionID);
        }

        private DataSet EndOfDay(string sql, DataSet ds, int transactionID, int sessionID)
        {
            return DataAccess.ExecuteDataset(Database, CommandType.Text, sql, ds,
                DataAccess.CreateParameter(Database, "@transactionID", transactionID),
                DataAccess.CreateParameter(Database, "@sessionID", sessionID));
        }

        /// <summary>
        /// The tickets of a store's POS manual-entry sales of one day.
        /// </summary>
        public POSManualEntryDataSet GetPOSManualEntry(int storeID, DateTime saleDate)
        {
            POSManualEntryDataSet ds = new POSManualEntryDataSet();
            DataAccess.ExecuteDataset(Database, CommandType.Text, MANUAL_ENTRY_SQL, ds,
                DataAccess.CreateParameter(Database, "@storeID", storeID),
                DataAccess.CreateParameter(Database, "@saleDate", saleDate));
            return ds;
        }

        #endregion
    }
}
