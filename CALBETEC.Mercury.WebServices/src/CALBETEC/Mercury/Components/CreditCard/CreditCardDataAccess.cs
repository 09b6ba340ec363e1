using System;
using System.Collections.Generic;
using System.Data;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.CreditCard
{
    /// <summary>
    /// The credit-card transactions order entry stores: its credit payments (SALE_PAYMENT rows with
    /// PAYMENT_TYP_ID 2). A transaction is settled once PROCESSED_IND is 1; a deleted one keeps its
    /// row with DELETED_IND 1.
    /// </summary>
    public class CreditCardDataAccess : MercuryDataComponentBase
    {
        private const string SELECT_SQL =
            "SELECT ID, SALE_ID, STORE_ID, NAME, CARD_NBR, AMT, APPROVED_IND, APPROVAL_CODE, MSG_DATETIME " +
            "FROM SALE_PAYMENT WHERE PAYMENT_TYP_ID = 2 AND DELETED_IND = 0 ";

        private const string UNSETTLED_SQL = SELECT_SQL + "AND STORE_ID = @storeID AND COALESCE(PROCESSED_IND, 0) = 0 ";

        private const string APPROVED_FILTER_SQL = "AND COALESCE(APPROVED_IND, 0) = @approvedInd ";

        private const string UNSETTLED_ORDER_SQL = "ORDER BY MSG_DATETIME, ID LIMIT @maxRows";

        private const string CARD_SEARCH_SQL = SELECT_SQL + "AND CARD_NBR_ENC = @cardNbrEnc ORDER BY MSG_DATETIME DESC, ID DESC LIMIT @maxRows";

        private const string DELETE_SQL =
            "UPDATE SALE_PAYMENT SET DELETED_IND = 1 WHERE ID = @id AND PAYMENT_TYP_ID = 2 AND DELETED_IND = 0";

        public CreditCardDataAccess() : base(Database.Mercury)
        {
        }

        /// <summary>
        /// The store's unsettled transactions, oldest first; approvedInd, when given, keeps only the
        /// approved (true) or the unapproved (false) ones.
        /// </summary>
        public CreditCardSearchResponseDataset UnsettledCreditCardSearch(long storeID, bool? approvedInd, int maxRows)
        {
            CreditCardSearchResponseDataset ds = new CreditCardSearchResponseDataset();
            string sql = UNSETTLED_SQL;
            List<IDbDataParameter> parameters = new List<IDbDataParameter>();
            parameters.Add(DataAccess.CreateParameter(Database, "@storeID", storeID));
            if (approvedInd.HasValue)
            {
                sql += APPROVED_FILTER_SQL;
                parameters.Add(DataAccess.CreateParameter(Database, "@approvedInd", approvedInd.Value ? 1 : 0));
            }
            parameters.Add(DataAccess.CreateParameter(Database, "@maxRows", maxRows));
            DataAccess.ExecuteDataset(Database, CommandType.Text, sql + UNSETTLED_ORDER_SQL, ds, parameters.ToArray());
            return ds;
        }

        /// <summary>
        /// The transactions paid with the card whose encrypted number is encryptedBuf, newest first.
        /// </summary>
        public CreditCardSearchResponseDataset CreditCardSearch(byte[] encryptedBuf, int maxRows)
        {
            CreditCardSearchResponseDataset ds = new CreditCardSearchResponseDataset();
            DataAccess.ExecuteDataset(Database, CommandType.Text, CARD_SEARCH_SQL, ds,
                DataAccess.CreateParameter(Database, "@cardNbrEnc", encryptedBuf ?? new byte[0]),
                DataAccess.CreateParameter(Database, "@maxRows", maxRows));
            return ds;
        }

        /// <summary>
        /// Marks the transaction deleted; false when there is no such transaction left to delete.
        /// </summary>
        public bool DeleteCreditCardTransaction(int creditCardID)
        {
            return DataAccess.ExecuteNonQuery(Database, CommandType.Text, DELETE_SQL,
                DataAccess.CreateParameter(Database, "@id", creditCardID)) == 1;
        }
    }
}
