using System;
using System.Data;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.Billing
{
    /// <summary>
    /// Reads the statement batches of the billing runs and the customer statements in them.
    /// </summary>
    public class BillingDataAccess : MercuryDataComponentBase
    {
        private const string STATEMENT_BATCHES_SQL =
            "SELECT b.STATEMENT_BATCH_ID, b.STORE_ID, b.BATCH_DATE, b.DESCRIPTION, " +
            "(SELECT count(*) FROM CUSTOMER_STATEMENT s WHERE s.STATEMENT_BATCH_ID = b.STATEMENT_BATCH_ID)::int AS STATEMENT_COUNT " +
            "FROM STATEMENT_BATCH b WHERE b.STORE_ID = @storeID ORDER BY b.BATCH_DATE DESC, b.STATEMENT_BATCH_ID DESC";

        private const string STATEMENTS_IN_BATCH_SQL =
            "SELECT s.STATEMENT_ID, s.STATEMENT_BATCH_ID, s.CUST_ID, c.NAME AS CUSTOMER_NAME, s.STATEMENT_DATE, s.BALANCE_AMT " +
            "FROM CUSTOMER_STATEMENT s JOIN CUSTOMER c ON c.ID = s.CUST_ID " +
            "WHERE s.STATEMENT_BATCH_ID = @batchID ORDER BY c.NAME, s.STATEMENT_ID LIMIT @maxRows";

        public BillingDataAccess() : base(Database.Mercury)
        {
        }

        /// <summary>
        /// The store's statement batches, newest first, each with its number of statements.
        /// </summary>
        public StatementBatchesDataSet GetStatementBatches(int storeID)
        {
            StatementBatchesDataSet ds = new StatementBatchesDataSet();
            DataAccess.ExecuteDataset(Database, CommandType.Text, STATEMENT_BATCHES_SQL, ds,
                DataAccess.CreateParameter(Database, "@storeID", storeID));
            return ds;
        }

        /// <summary>
        /// The statements of a batch by customer name, at most maxRows of them.
        /// </summary>
        public StatementsInBatchDataSet GetStatementsInBatch(int batchID, int maxRows)
        {
            StatementsInBatchDataSet ds = new StatementsInBatchDataSet();
            DataAccess.ExecuteDataset(Database, CommandType.Text, STATEMENTS_IN_BATCH_SQL, ds,
                DataAccess.CreateParameter(Database, "@batchID", batchID),
                DataAccess.CreateParameter(Database, "@maxRows", maxRows));
            return ds;
        }
    }
}
