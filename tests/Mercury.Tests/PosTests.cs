/*
 * Drives the point-of-sale data-access class directly: terminals are registered and found by host
 * name and NIC address, a drawer session runs from an opening balance through a no sale, a paid
 * out and a sale to a Z out, cashiers are authorized by login, password and a permission on each
 * transaction type's window, and receipts and end-of-day counts are read back from one session.
 * Each test inserts its own employees, terminals, stores and sales, with ids from NextId, and
 * asserts only on those. Save fills the long SavePOSTransaction argument list, so each call names
 * only the amounts and links it uses.
 */
using System;
using System.Data;
using System.Linq;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Components.OrderEntry;
using Xunit;

namespace CALBETEC.Mercury.Tests
{
    /// <summary>
    /// The POS jobs of OrderEntryService, behind its licence check: POSDataAccess called with the
    /// arguments the web methods pass.
    /// </summary>
    public class PosTests
    {
        /// <summary>
        /// Type ids passed to SavePOSTransaction and GetAuthorization; Cashier turns each into a
        /// window permission, and the detail assertions compare POS_TRANSACTION_TYP_ID against
        /// them.
        /// </summary>
        private const int SALE = 1, VOID = 4, OPENING_BALANCE = 5, NO_SALE = 6, PAID_OUT = 7, X_OUT = 8, Z_OUT = 9;
        /// <summary>
        /// One generator for every test of the class; NextId locks on it because Random is not safe
        /// to call from several threads at once.
        /// </summary>
        private static readonly Random Ids = new Random();
        private readonly POSDataAccess _pos = new POSDataAccess();

        [Fact]
        public void TerminalsAreRegisteredFoundChangedAndListed()
        {
            string host = Db.Unique("host"), nic = Db.Unique("nic");
            // A null terminal id registers a new terminal, and a new terminal has no session until
            // an opening balance is saved on it.
            POSTerminalDataSet.POSTerminalRow first = Terminal(_pos.SavePOSTerminal(null, host, nic));
            POSTerminalDataSet.POSTerminalRow second = Terminal(_pos.SavePOSTerminal(null, Db.Unique("host"), Db.Unique("nic")));
            Assert.NotEqual(first.TERMINAL_ID, second.TERMINAL_ID);
            Assert.True(first.IsSESSION_IDNull());
            // Saving the same host and NIC again with a null id returns the existing terminal's id
            // instead of adding a second terminal.
            Assert.Equal(first.TERMINAL_ID, Terminal(_pos.SavePOSTerminal(null, host, nic)).TERMINAL_ID);

            string newNic = Db.Unique("nic");
            // Saving with an existing id replaces its NIC; afterwards the terminal is found under
            // the new pair, and the old pair finds nothing.
            Assert.Equal(newNic, Terminal(_pos.SavePOSTerminal(second.TERMINAL_ID, second.HOST_NAME, newNic)).NIC_ADDRESS);
            Assert.Equal(second.TERMINAL_ID, Terminal(_pos.GetPOSTerminal(second.HOST_NAME, newNic)).TERMINAL_ID);
            Assert.Empty(_pos.GetPOSTerminal(second.HOST_NAME, second.NIC_ADDRESS).POSTerminal);
            Assert.Empty(_pos.SavePOSTerminal(-1, host, nic).POSTerminal);

            int[] listed = _pos.GetPOSTerminalList().POSTerminal.Cast<POSTerminalDataSet.POSTerminalRow>().Select(t => t.TERMINAL_ID).ToArray();
            Assert.Contains(first.TERMINAL_ID, listed);
            Assert.Contains(second.TERMINAL_ID, listed);
        }

        [Fact]
        public void SessionRunsFromOpeningBalanceToZOut()
        {
            string login = Db.Unique("pos");
            int emp = Cashier(login, "Pat", SALE, OPENING_BALANCE, NO_SALE, PAID_OUT, Z_OUT);
            POSTerminalDataSet.POSTerminalRow terminal = NewTerminal();
            int store = NextId();

            // Opens the session with 100 cash and 20 check and no session id; the result row
            // carries AUTHORIZED 1 and the new POS_SESSION_ID, which the terminal then reports
            // with the opening flag and the store id as text.
            DataRow opening = Save(terminal.TERMINAL_ID, null, OPENING_BALANCE, emp, login, 100, 20, store: store);
            Assert.Equal(1, (int)opening["AUTHORIZED"]);
            int session = (int)opening["POS_SESSION_ID"];
            POSTerminalDataSet.POSTerminalRow open = Terminal(_pos.GetPOSTerminal(terminal.HOST_NAME, terminal.NIC_ADDRESS));
            Assert.Equal(session, open.SESSION_ID);
            Assert.Equal("1", open.OPENING_BALANCE_IND);
            Assert.Equal(store.ToString(), open.SESSION_STORE_ID);

            Save(terminal.TERMINAL_ID, session, NO_SALE, emp, login, 0);
            // Saved with a null session id, yet listed in the session detail below, so the open
            // session is taken from the terminal.
            Save(terminal.TERMINAL_ID, null, PAID_OUT, emp, login, -15, paidOut: PaidOutType("Postage"));
            Save(terminal.TERMINAL_ID, session, SALE, emp, login, 30, credit: 12);
            // The counted drawer, 135 cash and 20 check, comes back on the history row; an unknown
            // session id gives false.
            Assert.True(_pos.SavePOSSessionDrawer(session, 135, 20));
            Assert.False(_pos.SavePOSSessionDrawer(-1, 1, 1));
            DateTime closed = DateTime.Today.AddHours(23);
            // The expected ZOUT_AMT of 42 equals the sale's 30 cash plus 12 credit; the opening
            // balance, the no sale and the -15 paid out are not in it.
            DataRow zOut = Save(terminal.TERMINAL_ID, session, Z_OUT, emp, login, 0, zOut: closed);
            Assert.Equal(42m, (decimal)zOut["ZOUT_AMT"]);

            // The Z out clears the terminal's session, and a further save into the closed session
            // returns no row, which Save reports as null.
            Assert.True(Terminal(_pos.GetPOSTerminal(terminal.HOST_NAME, terminal.NIC_ADDRESS)).IsSESSION_IDNull());
            Assert.Null(Save(terminal.TERMINAL_ID, session, NO_SALE, emp, login, 0));

            POSSessionHistoryDataSet.GetPosSessionHistoryRow history = One<POSSessionHistoryDataSet.GetPosSessionHistoryRow>(
                _pos.GetPOSSessionHistory(session, DateTime.Today, DateTime.Today).GetPosSessionHistory);
            // Opening balance 120 is the 100 cash plus 20 check saved at opening, followed by the
            // Z out amount and time and the drawer counts.
            Assert.Equal(new object[] { 120m, 42m, closed, 135m, 20m },
                new object[] { history.OPENING_BALANCE_AMT, history.Z_OUT_AMT, history.Z_OUT_DATETIME, history.DRAWER_CASH_AMT, history.DRAWER_CHECK_AMT });
            Assert.Empty(_pos.GetPOSSessionHistory(session, DateTime.Today.AddDays(1), null).GetPosSessionHistory);

            POSSessionDetailDataSet.GetPosTransactionsDataTable detail = _pos.GetPOSSessionDetail(session).GetPosTransactions;
            // Every transaction of the session in the order saved; the opening row's
            // CASH_CHECK_AMT is the combined 120.
            Assert.Equal(new[] { OPENING_BALANCE, NO_SALE, PAID_OUT, SALE, Z_OUT }, detail.Cast<POSSessionDetailDataSet.GetPosTransactionsRow>().Select(t => t.POS_TRANSACTION_TYP_ID));
            Assert.Equal(120m, detail[0].CASH_CHECK_AMT);
            Assert.False(detail[2].IsPOS_PAID_OUT_TYP_IDNull());

            OpenDrawerDataDataSet.GetOpenDrawerDataDataTable drawer = _pos.GetOpenDrawerData(session).GetOpenDrawerData;
            Assert.Equal(new[] { OPENING_BALANCE, NO_SALE, PAID_OUT, SALE }, drawer.Cast<OpenDrawerDataDataSet.GetOpenDrawerDataRow>().Select(t => t.POS_TRANSACTION_TYP_ID));
            Assert.StartsWith("Pat ", drawer[0].NAME);

            // The prior opening balance is the 120 of the terminal's last session; a terminal that
            // never had a session gives 0.
            Assert.Equal(120m, _pos.GetPOSPriorOpeningBalanceAmt(terminal.TERMINAL_ID));
            Assert.Equal(0m, _pos.GetPOSPriorOpeningBalanceAmt(NewTerminal().TERMINAL_ID));
        }

        [Fact]
        public void OnlyAnEmployeeWithTheLoginAndPermissionIsAuthorized()
        {
            string login = Db.Unique("pos");
            int emp = Cashier(login, "Pat", OPENING_BALANCE);
            // With employee id 0 the login alone, given in upper case, finds the cashier and
            // returns its id; a wrong password, or a type the cashier holds no window permission
            // for, returns 0.
            Assert.Equal(emp, _pos.GetAuthorization(0, login.ToUpperInvariant(), "pw", OPENING_BALANCE));
            Assert.Equal(0, _pos.GetAuthorization(emp, login, "wrong", OPENING_BALANCE));
            Assert.Equal(0, _pos.GetAuthorization(emp, login, "pw", NO_SALE));

            POSTerminalDataSet.POSTerminalRow terminal = NewTerminal();
            DataRow refused = Save(terminal.TERMINAL_ID, null, OPENING_BALANCE, emp, login, 100, password: "wrong");
            Assert.Equal(0, (int)refused["AUTHORIZED"]);
            Assert.True(refused.IsNull("POS_TRANSACTION_ID"));

            // Moving the permission level off 'A' withdraws the right in both GetAuthorization and
            // SavePOSTransaction, and the refused opening balance leaves the terminal without a
            // session.
            Db.Scalar("CALBETEC", "UPDATE EMPLOYEE_PERMISSION SET PERMISSION_LEVEL = 'X' WHERE EMPLOYEE_ID = @id", "@id", emp);
            Assert.Equal(0, _pos.GetAuthorization(emp, login, "pw", OPENING_BALANCE));
            Assert.Equal(0, (int)Save(terminal.TERMINAL_ID, null, OPENING_BALANCE, emp, login, 100)["AUTHORIZED"]);
            Assert.True(Terminal(_pos.GetPOSTerminal(terminal.HOST_NAME, terminal.NIC_ADDRESS)).IsSESSION_IDNull());
        }

        [Fact]
        public void ReceiptsAndEndOfDayReadTheSessionsSales()
        {
            int store = NextId(), customer = NextId();
            Db.Scalar("CALBETEC", "INSERT INTO STORE (STORE_ID, NAME) VALUES (@id, 'Rose Shop')", "@id", store);
            Db.Scalar("CALBETEC", "INSERT INTO STORE_RECEIPT (STORE_ID, ADDRESS, TAX1_LABEL, RECEIPT_TRAILER, NUM_HOUSE_RECEIPTS) " +
                "VALUES (@id, '1 Main St', 'GST', 'Thank you', 2)", "@id", store);
            string login = Db.Unique("pos"), other = Db.Unique("pos");
            int[] types = { SALE, VOID, OPENING_BALANCE, PAID_OUT, X_OUT, Z_OUT };
            int emp = Cashier(login, "Pat", types), emp2 = Cashier(other, "Sam", types);
            int terminal = NewTerminal().TERMINAL_ID;
            // The sale is 70 plus 5 tax with one ticket of 75, 20 of it paid, so 55 stays owed;
            // the payment sale of 40 gets no ticket.
            int sale = NewSale(store, 5, customer, 70, 5, DateTime.Now), payment = NewSale(store, 8, customer, 40, 0, DateTime.Now);
            NewTicket(sale, 75, 20, null);
            // Neither a cancelled sale nor one paid in cash at the counter adds to the balance.
            int cancelled = NewSale(store, 5, customer, 100, 0, DateTime.Now), paid = NewSale(store, 5, customer, 25, 0, DateTime.Now);
            NewTicket(cancelled, 100, 0, null);
            NewTicket(paid, 25, 0, null);
            Db.Scalar("CALBETEC", "UPDATE SALE SET SALE_STATUS_ID = 4 WHERE ID = @c; INSERT INTO SALE_PAYMENT (SALE_ID, ITEM_NUM, PAYMENT_TYP_ID, AMT) VALUES (@p, 1, 1, 25)",
                "@c", cancelled, "@p", paid);

            int session = (int)Save(terminal, null, OPENING_BALANCE, emp, login, 100, store: store)["POS_SESSION_ID"];
            // 50 cash and 25 credit against the sale; it is the only transaction before the X out,
            // so the X out counts 1 sale for 75.
            int saleTx = Id(Save(terminal, session, SALE, emp, login, 50, credit: 25, sale: sale, store: store));
            int xOut = Id(Save(terminal, session, X_OUT, emp, login, 0, store: store));
            int refundTx = Id(Save(terminal, session, SALE, emp2, other, -10, store: store));
            int voidTx = Id(Save(terminal, session, VOID, emp2, other, 0, credit: -25, store: store));
            // 45 by check against the payment sale, counted as a received payment and shown as
            // tendered on its receipt rather than as a sale.
            Save(terminal, session, SALE, emp, login, 0, check: 45, sale: payment, store: store);
            int paidOut = Id(Save(terminal, session, PAID_OUT, emp, login, -20, paidOut: PaidOutType("Postage"), store: store));
            _pos.SavePOSSessionDrawer(session, 150, 20);
            int zOut = Id(Save(terminal, session, Z_OUT, emp, login, 0, store: store));
            // Pins the sale and void to 09:15 and the refund to 11:05, so the hourly report has
            // fixed hours whenever the test runs.
            Db.Scalar("CALBETEC", "UPDATE POS_TRANSACTION SET TRANSACTION_DATETIME = CASE WHEN ID = @refund THEN TIMESTAMP '2024-05-01 11:05' " +
                "ELSE TIMESTAMP '2024-05-01 09:15' END WHERE ID IN (@sale, @refund, @void)", "@sale", saleTx, "@refund", refundTx, "@void", voidTx);

            POSReceiptDataSet.POSReceiptDataRow paidOutReceipt = One<POSReceiptDataSet.POSReceiptDataRow>(_pos.GetPOSReceipt(paidOut, 0, 0).POSReceiptData);
            // The paid-out receipt carries the store's name and receipt settings; TAX2_LABEL comes
            // back as 'Tax 2' though the inserted receipt row sets none.
            Assert.Equal(new object[] { -20m, "Postage", "Rose Shop", "1 Main St", "GST", "Tax 2", "Thank you", (short)1 },
                new object[] { paidOutReceipt.PAID_OUT_AMT, paidOutReceipt.PAID_OUT_DESC, paidOutReceipt.STORE_NAME, paidOutReceipt.STORE_ADDRESS,
                    paidOutReceipt.TAX1_LABEL, paidOutReceipt.TAX2_LABEL, paidOutReceipt.RECEIPT_TRAILER, paidOutReceipt.PAPER_CUT_IND });
            POSReceiptDataSet.POSReceiptDataRow paymentReceipt = One<POSReceiptDataSet.POSReceiptDataRow>(_pos.GetPOSReceipt(0, payment, 0).POSReceiptData);
            // By sale id: 45 tendered against the 40 sale leaves 5 change, and the new balance 55
            // is the open ticket's 75 less its 20 paid.
            Assert.Equal(new object[] { 8, customer.ToString(), 45m, 5m, 55m, 2 },
                new object[] { paymentReceipt.SALE_TYPE_ID, paymentReceipt.ACCOUNT_NUMBER, paymentReceipt.TENDERED_AMT,
                    paymentReceipt.CHANGE_DUE_AMT, paymentReceipt.NEW_BALANCE_DUE, paymentReceipt.NUM_HOUSE_RECEIPTS });
            POSReceiptDataSet.POSReceiptDataDataTable all = _pos.GetPOSReceipt(0, 0, session).POSReceiptData;
            // By session id: 8 rows, one per transaction saved in the session from the opening
            // balance to the Z out.
            Assert.Equal(8, all.Count);
            Assert.Equal(100m, all[0].OPENING_BALANCE_AMT);
            Assert.Empty(_pos.GetPOSReceipt(0, 0, 0).POSReceiptData);

            EndOfDayCountInfoDataSet.GetEndOfDayCountInfoRow count = Count(0, session);
            Assert.Equal(Z_OUT, count.POS_TRANSACTION_TYP_ID);
            // Total sales 3 for 40 are the 75 sale, the -10 refund and the -25 void; the 45 check
            // payment and the -20 paid out are counted apart.
            Assert.Equal(new object[] { 1, 50m, 1, -10m, 1, 25m, 1, -25m, 3, 40m, 1, 45m, 1, -20m },
                new object[] { count.CASH_SALES_COUNT, count.CASH_SALES_AMT, count.CASH_REFUND_COUNT, count.CASH_REFUND_AMT,
                    count.CC_SALES_COUNT, count.CC_SALES_AMT, count.CC_VOID_COUNT, count.CC_VOID_AMT, count.TOTAL_SALES_COUNT,
                    count.TOTAL_SALES_AMT, count.TOTAL_REC_PAYMENTS_COUNT, count.REC_PAYMENTS_CHECK_AMT, count.PAID_OUTS_COUNT, count.PAID_OUTS_AMT });
            // Cash in drawer 165 = 100 opening + 50 cash sale - 10 refund + 45 check - 20 paid
            // out; the drawer total 170 is the saved 150 + 20, so OVER_UNDER_AMT is 170 - 165 = 5.
            Assert.Equal(new object[] { 100m, 165m, 170m, 5m },
                new object[] { count.OPENING_BALANCE_AMT, count.TOTAL_CASH_IN_DRAWER, count.DRAWER_TOTAL, count.OVER_UNDER_AMT });
            Assert.Equal(count.TRANSACTION_DATETIME, Count(zOut, 0).TRANSACTION_DATETIME);
            EndOfDayCountInfoDataSet.GetEndOfDayCountInfoRow xCount = Count(xOut, 0);
            Assert.Equal(new object[] { X_OUT, 1, 75m }, new object[] { xCount.POS_TRANSACTION_TYP_ID, xCount.TOTAL_SALES_COUNT, xCount.TOTAL_SALES_AMT });

            // The first cashier has the one 75 sale, the second 2 transactions for -35 (the -10
            // refund and -25 void); the rows are sorted here by first name.
            Assert.Equal(new[] { Tuple.Create("Pat", 1, 75m), Tuple.Create("Sam", 2, -35m) }, _pos.GetEndOfDayEmployeeInfo(zOut, session).GetEndOfDayEmployeeInfo
                .Cast<EndOfDayEmployeeInfoDataSet.GetEndOfDayEmployeeInfoRow>().Select(e => Tuple.Create(e.NAME.Split(' ')[0], e.EMP_TOTAL_COUNT, e.EMP_TOTAL_AMT)).OrderBy(e => e.Item1));
            // In the order returned: the 09:00 hour holds the 75 sale and -25 void for 50, the
            // 11:00 hour the -10 refund.
            Assert.Equal(new[] { Tuple.Create("09:00 - 10:00", 2, 50m), Tuple.Create("11:00 - 12:00", 1, -10m) }, _pos.GetEndOfDayHourlyInfo(zOut, 0).GetEndOfDayHourlyInfo
                .Cast<EndOfDayHourlyInfoDataSet.GetEndOfDayHourlyInfoRow>().Select(h => Tuple.Create(h.HOUR_DESC, h.HOUR_TOTAL_COUNT, h.HOUR_TOTAL_AMT)));

            // A type 6 sale dated today at 10:00 with two tickets and another dated yesterday;
            // manual entry for today returns only today's two item references.
            int manual = NewSale(store, 6, customer, 30, 0, DateTime.Today.AddHours(10));
            NewTicket(manual, 10, 0, 4711);
            NewTicket(manual, 20, 0, 4712);
            NewTicket(NewSale(store, 6, customer, 5, 0, DateTime.Today.AddDays(-1)), 5, 0, 4713);
            Assert.Equal(new int?[] { 4711, 4712 }, _pos.GetPOSManualEntry(store, DateTime.Today).GetPOSSaleDetail
                .Cast<POSManualEntryDataSet.GetPOSSaleDetailRow>().Select(t => (int?)t.ITEM_EXT_REF).OrderBy(r => r));
        }

        private static int NextId()
        {
            lock (Ids)
            {
                // The upper bound is exclusive, so ids run from 100,000,000 to int.MaxValue - 1.
                return Ids.Next(100000000, int.MaxValue);
            }
        }

        // An employee with full access to the windows of these POS transaction types.
        private static int Cashier(string login, string firstName, params int[] transactionTypes)
        {
            int id = Db.CreateEmployee(login, "pw", firstName, Db.Unique("Cash"));
            foreach (int type in transactionTypes)
            {
                // Copies the type's WINDOW_ID into a permission at level 'A'; a type id with no
                // POS_TRANSACTION_TYP row adds nothing.
                Db.Scalar("CALBETEC", "INSERT INTO EMPLOYEE_PERMISSION (EMPLOYEE_ID, WINDOW_ID, PERMISSION_LEVEL) " +
                    "SELECT @id, WINDOW_ID, 'A' FROM POS_TRANSACTION_TYP WHERE ID = @type", "@id", id, "@type", type);
            }
            return id;
        }

        private static int PaidOutType(string description)
        {
            // Adds a new paid-out type on every call, even for a repeated description, and returns
            // its generated id.
            return Convert.ToInt32(Db.Scalar("CALBETEC", "INSERT INTO POS_PAID_OUT_TYP (DESCRIPTION) VALUES (@d) RETURNING ID", "@d", description));
        }

        private static int NewSale(int store, int saleType, int customer, decimal amount, decimal tax, DateTime date)
        {
            int id = NextId();
            Db.Scalar("CALBETEC", "INSERT INTO SALE (ID, CUST_ID, SALE_TYP_ID, STORE_ID, SALE_DATE, SALE_AMT, TAX_AMT, TAX_1_AMT) " +
                "VALUES (@id, @cust, @type, @store, @date, @amt, @tax, @tax)",
                "@id", id, "@cust", customer, "@type", saleType, "@store", store, "@date", date, "@amt", amount, "@tax", tax);
            return id;
        }

        private static void NewTicket(int sale, decimal amount, decimal paid, int? itemExtRef)
        {
            int id = NextId();
            Db.Scalar("CALBETEC", "INSERT INTO TICKET (ID, SALE_ID, TICKET_POSITION, AMT, AMT_PAID) VALUES (@id, @sale, 1, @amt, @paid)",
                "@id", id, "@sale", sale, "@amt", amount, "@paid", paid);
            Db.Scalar("CALBETEC", "INSERT INTO ITEM (TICKET_ID, ITEM_NUMBER, ITEM_EXT_REF) VALUES (@id, 1, @ref)", "@id", id, "@ref", itemExtRef);
        }

        private POSTerminalDataSet.POSTerminalRow NewTerminal()
        {
            return Terminal(_pos.SavePOSTerminal(null, Db.Unique("host"), Db.Unique("nic")));
        }

        private static POSTerminalDataSet.POSTerminalRow Terminal(POSTerminalDataSet terminals)
        {
            return One<POSTerminalDataSet.POSTerminalRow>(terminals.POSTerminal);
        }

        private EndOfDayCountInfoDataSet.GetEndOfDayCountInfoRow Count(int transactionID, int sessionID)
        {
            return One<EndOfDayCountInfoDataSet.GetEndOfDayCountInfoRow>(_pos.GetEndOfDayCountInfo(transactionID, sessionID).GetEndOfDayCountInfo);
        }

        private static T One<T>(DataTable table) where T : DataRow
        {
            Assert.Equal(1, table.Rows.Count);
            return (T)table.Rows[0];
        }

        // SavePOSTransaction as the POS client calls it: the password as the bytes the employee's
        // login stores. Returns the one result row, or null when there is none.
        private DataRow Save(int terminal, int? session, int type, int emp, string login, decimal cash, decimal check = 0,
            decimal credit = 0, int? sale = null, int? paidOut = null, int store = 1, string password = "pw", DateTime? zOut = null)
        {
            // Only cash, check and credit are set; the other amount positions are 0, and the two
            // arguments before the Z out time are null.
            POSTransactionDataSet result = _pos.SavePOSTransaction(terminal, session, cash, check, 0, 0, credit, 0, 0, 0, 0, type, paidOut,
                emp, sale, store, login, Cryptography.Encrypt(password, Cryptography.EncryptionPasswordType.Default), null, null, zOut);
            return result.Tables[0].Rows.Count == 0 ? null : result.Tables[0].Rows[0];
        }

        private static int Id(DataRow transaction)
        {
            return (int)transaction["POS_TRANSACTION_ID"];
        }
    }
}
