using System;
using System.Data;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.Customer
{
    /// <summary>
    /// Customer accounts: search, merging duplicates into a master account, and batch groups.
    /// </summary>
    public class CustomerDataAccess : MercuryDataComponentBase
    {
        private const string SEARCH_SQL =
            "SELECT c.ID, c.ACCOUNT_NUMBER, c.NAME, c.CONTACT_NAME, c.CONTACT_PHONE, c.CITY_NAME, c.STATE_PROV_ABBREV, " +
            "c.PHONE_NBR, c.EMAIL FROM CUSTOMER c WHERE c.MASTER_ID IS NULL";

        private const string CUSTOMER_SALE_PAYMENT =
            "EXISTS (SELECT 1 FROM SALE s JOIN SALE_PAYMENT p ON p.SALE_ID = s.ID WHERE s.CUST_ID = c.ID AND p.PAYMENT_TYP_ID = 2 AND ";

        private const string MASTER_CHECK_SQL = "SELECT count(*)::int FROM CUSTOMER WHERE ID = @masterID AND MASTER_ID IS NULL";

        private const string MERGE_CHILD_SQL =
            "UPDATE CUSTOMER SET MASTER_ID = @masterID WHERE ID = @childID AND ID <> @masterID AND MASTER_ID IS NULL";

        /// <summary>
        /// The tables whose CUST_ID follows a merged customer to its master; in CUSTOMER itself the
        /// MASTER_ID of the accounts merged into it does.
        /// </summary>
        private static readonly string[] CUSTOMER_REFERENCES =
            { "CUSTOMER", "SALE", "TICKET", "RECIPIENT", "STANDING_ORDER", "STANDING_ORDER_SCHEDULE", "PAYMENT_ALLOCATION", "CUSTOMER_STATEMENT" };

        private const string INSERT_BATCH_GROUP_SQL = "INSERT INTO BATCH_GROUP DEFAULT VALUES RETURNING BATCH_GROUP_ID";

        private const string INSERT_BATCH_GROUP_STATUS_SQL =
            "INSERT INTO BATCH_GROUP_STATUS (BATCH_GROUP_ID, STATUS_CD) VALUES (@batchGroupID, @statusCode) ON CONFLICT DO NOTHING";

        public CustomerDataAccess() : base(Database.Mercury)
        {
        }

        /// <summary>
        /// Performs a Customer search with the given criteria: every criterion given narrows the
        /// search. Text criteria match the start of the value; input (the key) matches the start of
        /// the account number, the name or the phone number; creditCardNum matches the end of the
        /// card number of a credit payment and creditCardNumEnc its whole encrypted number;
        /// recipientName matches one of the customer's recipients. includeAllWithEMail = 1 keeps
        /// the customers with an e-mail address and includeAllWithStandingOrder = 1 those with a
        /// standing order. Merged customers are left out. At most maxRows rows, by name.
        /// </summary>
        public CustomerSearchDataset CustomerSearch(string input, string accountID, string customerName, string city, string state,
            string email, short? includeAllWithEMail, string phone, string contactName, string contactPhone, byte[] creditCardNumEnc,
            string creditCardNum, string recipientName, short? includeAllWithStandingOrder, short? maxRows)
        {
            SearchFilter filter = new SearchFilter(Database, SEARCH_SQL);
            filter.And("(c.ACCOUNT_NUMBER ILIKE @input || '%' OR c.NAME ILIKE @input || '%' OR c.PHONE_NBR ILIKE @input || '%')", "@input", input);
            filter.And("c.ACCOUNT_NUMBER ILIKE @accountID || '%'", "@accountID", accountID);
            filter.And("c.NAME ILIKE @customerName || '%'", "@customerName", customerName);
            filter.And("c.CITY_NAME ILIKE @city || '%'", "@city", city);
            filter.And("c.STATE_PROV_ABBREV ILIKE @state || '%'", "@state", state);
            filter.And("c.EMAIL ILIKE @email || '%'", "@email", email);
            filter.And("c.PHONE_NBR ILIKE @phone || '%'", "@phone", phone);
            filter.And("c.CONTACT_NAME ILIKE @contactName || '%'", "@contactName", contactName);
            filter.And("c.CONTACT_PHONE ILIKE @contactPhone || '%'", "@contactPhone", contactPhone);
            filter.And(CUSTOMER_SALE_PAYMENT + "p.CARD_NBR_ENC = @creditCardNumEnc)", "@creditCardNumEnc", creditCardNumEnc);
            filter.And(CUSTOMER_SALE_PAYMENT + "p.CARD_NBR LIKE '%' || @creditCardNum)", "@creditCardNum", creditCardNum);
            filter.And("EXISTS (SELECT 1 FROM RECIPIENT r WHERE r.CUST_ID = c.ID AND r.NAME ILIKE @recipientName || '%')",
                "@recipientName", recipientName);
            if (includeAllWithEMail == 1)
            {
                filter.And("c.EMAIL <> ''");
            }
            if (includeAllWithStandingOrder == 1)
            {
                filter.And("EXISTS (SELECT 1 FROM STANDING_ORDER o WHERE o.CUST_ID = c.ID)");
            }
            filter.Append(" ORDER BY c.NAME, c.ID");
            if (maxRows > 0)
            {
                filter.Append(" LIMIT @maxRows", "@maxRows", maxRows.Value);
            }

            CustomerSearchDataset ds = new CustomerSearchDataset();
            filter.Fill(ds);
            return ds;
        }

        /// <summary>
        /// Merges each child account into the master account: the child is marked merged, and its
        /// sales, tickets, recipients, standing orders, payment allocations, statements and the
        /// accounts merged into it move to the master. One row per child tells whether it was
        /// merged (a child that is the master, unknown or already merged is not). Throws when the
        /// master is unknown or itself merged; nothing is merged then.
        /// </summary>
        public CustomerMergeRespDataset CustomerMerge(int masterID, int[] childIDs)
        {
            CustomerMergeRespDataset ds = new CustomerMergeRespDataset();
            using (MercuryDataTransaction transaction = DataAccess.CreateTransaction(Database))
            {
                if ((int)DataAccess.ExecuteScalar(transaction, CommandType.Text, MASTER_CHECK_SQL,
                    DataAccess.CreateParameter(Database, "@masterID", masterID)) == 0)
                {
                    throw new MercuryException("Customer " + masterID + " is not a master account.", MercuryErrorCode.RESOURCE_NOT_FOUND);
                }
                foreach (int childID in childIDs ?? new int[0])
                {
                    bool merged = DataAccess.ExecuteNonQuery(transaction, CommandType.Text, MERGE_CHILD_SQL,
                        DataAccess.CreateParameter(Database, "@masterID", masterID),
                        DataAccess.CreateParameter(Database, "@childID", childID)) == 1;
                    if (merged)
                    {
                        foreach (string table in CUSTOMER_REFERENCES)
                        {
                            string column = table == "CUSTOMER" ? "MASTER_ID" : "CUST_ID";
                            DataAccess.ExecuteNonQuery(transaction, CommandType.Text,
                                "UPDATE " + table + " SET " + column + " = @masterID WHERE " + column + " = @childID",
                                DataAccess.CreateParameter(Database, "@masterID", masterID),
                                DataAccess.CreateParameter(Database, "@childID", childID));
                        }
                    }
                    ds.CUSTOMER_MERGE.AddCUSTOMER_MERGERow(masterID, childID, (short)(merged ? 1 : 0));
                }
                transaction.Commit();
            }
            return ds;
        }

        /// <summary>
        /// Adds a batch group holding the given status codes; returns its id.
        /// </summary>
        public int AddBatchGroup(int[] values)
        {
            int batchGroupID;
            using (MercuryDataTransaction transaction = DataAccess.CreateTransaction(Database))
            {
                batchGroupID = (int)DataAccess.ExecuteScalar(transaction, CommandType.Text, INSERT_BATCH_GROUP_SQL);
                foreach (int statusCode in values ?? new int[0])
                {
                    DataAccess.ExecuteNonQuery(transaction, CommandType.Text, INSERT_BATCH_GROUP_STATUS_SQL,
                        DataAccess.CreateParameter(Database, "@batchGroupID", batchGroupID),
                        DataAccess.CreateParameter(Database, "@statusCode", statusCode));
                }
                transaction.Commit();
            }
            return batchGroupID;
        }
    }
}
