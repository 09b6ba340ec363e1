using System;
using System.Data;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.MercuryMessage
{
    /// <summary>
    /// Wire messages (the MSG table), their mailbox batches and the received pending ZC messages.
    /// MSG_DIRECTION is 1 inbound, 2 outbound.
    /// </summary>
    public class MercuryMessageDataAccess : MercuryDataComponentBase
    {
        private const string LIST_COLUMNS =
            "SELECT m.MSG_ID, m.INTERNAL_MSG_ID, m.MERCURY_NUM, y.ABBR AS MSG_TYPE, m.MSG_DIRECTION, m.STORE_ID, " +
            "m.SENDING_FLORIST, m.RECEIVING_FLORIST, m.TICKET_ID, m.RECIPIENT_NAME, m.DELIV_DATE, m.MSG_DATETIME, " +
            "m.LOCKED_IND, m.ACK_IND, m.REQ_ATTN " +
            "FROM MSG m LEFT JOIN SYSTEM_MSG_TYP y ON y.SYSTEM_MSG_TYP_ID = m.SYSTEM_MSG_TYP_ID ";

        // 0 (numbers) and null or empty (text, dates) leave a filter out; the dates match by day,
        // the member code is the start of either florist's code, and maxRows 0 means no limit.
        private const string LIST_SQL = LIST_COLUMNS +
            "WHERE (@wireService = 0 OR m.WIRE_SERVICE_ID = @wireService) " +
            "AND (@storeID = 0 OR m.STORE_ID = @storeID) " +
            "AND (@msgType = 0 OR m.SYSTEM_MSG_TYP_ID = @msgType) " +
            "AND (@msgDirection = 0 OR m.MSG_DIRECTION = @msgDirection) " +
            "AND (CAST(@delivDate AS timestamp) IS NULL OR m.DELIV_DATE::date = CAST(@delivDate AS timestamp)::date) " +
            "AND (CAST(@msgDate AS timestamp) IS NULL OR m.MSG_DATETIME::date = CAST(@msgDate AS timestamp)::date) " +
            "AND (CAST(@memberCode AS varchar) IS NULL OR m.SENDING_FLORIST ILIKE CAST(@memberCode AS varchar) || '%' " +
            "OR m.RECEIVING_FLORIST ILIKE CAST(@memberCode AS varchar) || '%') " +
            "AND (CAST(@ticketNum AS varchar) IS NULL OR CAST(m.TICKET_ID AS varchar) = CAST(@ticketNum AS varchar)) " +
            "AND (CAST(@recipientName AS varchar) IS NULL OR m.RECIPIENT_NAME ILIKE '%' || CAST(@recipientName AS varchar) || '%') " +
            "AND (CAST(@mercuryNum AS varchar) IS NULL OR m.MERCURY_NUM = CAST(@mercuryNum AS varchar)) " +
            "AND (@msgID = 0 OR m.MSG_ID = @msgID) " +
            "ORDER BY m.MSG_DATETIME DESC, m.MSG_ID DESC LIMIT CASE WHEN @maxRows > 0 THEN @maxRows END";

        // Found by id, or by mercury number when msgID is not given. A Canadian message's amount
        // is shown converted at its wire exchange rate.
        private const string DETAIL_SQL =
            "SELECT m.MSG_ID, m.INTERNAL_MSG_ID, m.MERCURY_NUM, y.ABBR AS MSG_TYPE, m.MSG_DIRECTION, m.WIRE_SERVICE_ID, " +
            "m.STORE_ID, m.SENDING_FLORIST, m.RECEIVING_FLORIST, m.TICKET_ID, m.RECIPIENT_NAME, m.DELIV_DATE, " +
            "CASE WHEN @isCanadian THEN round(m.ORDER_PRICE_AMT * COALESCE(m.WIRE_EXCHANGE_RATE, 1), 2) ELSE m.ORDER_PRICE_AMT END AS ORDER_PRICE_AMT, " +
            "m.MSG_TEXT, m.MSG_STATUS_CD, m.MSG_DATETIME, m.EMP_ID, m.LOCKED_IND, m.ACK_IND, m.ACK_DATETIME, m.REQ_ATTN " +
            "FROM MSG m LEFT JOIN SYSTEM_MSG_TYP y ON y.SYSTEM_MSG_TYP_ID = m.SYSTEM_MSG_TYP_ID " +
            "WHERE m.MSG_ID = @msgID OR (@msgID <= 0 AND m.MERCURY_NUM = CAST(@mercID AS varchar)) ORDER BY m.MSG_ID LIMIT 1";

        // Every message with the selected message's mercury number, oldest first.
        private const string HISTORY_SQL =
            "SELECT h.MSG_ID, y.ABBR AS MSG_TYPE, h.MSG_DIRECTION, h.MSG_STATUS_CD, h.MSG_DATETIME, h.ACK_IND, h.MSG_TEXT " +
            "FROM MSG m JOIN MSG h ON h.MSG_ID = m.MSG_ID OR h.MERCURY_NUM = m.MERCURY_NUM " +
            "LEFT JOIN SYSTEM_MSG_TYP y ON y.SYSTEM_MSG_TYP_ID = h.SYSTEM_MSG_TYP_ID " +
            "WHERE m.MSG_ID = @msgID ORDER BY h.MSG_DATETIME, h.MSG_ID";

        // The other messages of the thread: its first message (internalMsgID) and that one's
        // follow-ups, or the follow-ups of msgID when it starts the thread.
        private const string RELATED_SQL = LIST_COLUMNS +
            "WHERE m.MSG_ID <> @msgID AND (m.MSG_ID = @internalMsgID OR m.INTERNAL_MSG_ID = @internalMsgID OR m.INTERNAL_MSG_ID = @msgID) " +
            "ORDER BY m.MSG_DATETIME, m.MSG_ID";

        // Locking fails while someone else holds the lock; unlocking always succeeds.
        private const string LOCK_SQL =
            "UPDATE MSG SET LOCKED_IND = @lock WHERE MSG_ID = @msgID AND (@lock = 0 OR LOCKED_IND = 0)";

        private const string ACK_SQL =
            "UPDATE MSG SET ACK_IND = 1, ACK_DATETIME = now(), EMP_ID = @employeeID, " +
            "INTERNAL_MSG_ID = CASE WHEN @internalMsgID > 0 THEN @internalMsgID ELSE INTERNAL_MSG_ID END WHERE MSG_ID = @msgID";

        private const string DELETE_SQL = "DELETE FROM MSG WHERE MSG_ID = @msgID";

        private const string REQ_ATTN_SQL = "UPDATE MSG SET REQ_ATTN = @reqAttnVal WHERE MSG_ID = @msgID";

        private const string NEW_BATCH_SQL = "INSERT INTO MSG_BATCH DEFAULT VALUES RETURNING BATCH_NUM";

        private const string END_BATCH_SQL =
            "UPDATE MSG_BATCH SET END_DATETIME = now() WHERE BATCH_NUM = @batchNum AND END_DATETIME IS NULL";

        private const string REC_PENDING_SQL =
            "SELECT MSG_ID, TICKET_ID, FILLING_FLORIST, SENDING_FLORIST, EMP_ID, ORDER_AMT, RECIPIENT_NAME, DELIVERY_DATE, " +
            "OCCASION_ID, STORE_ID, RELISTED_ORDER_IND, CONTACT_NAME, WIRE_EXCHANGE_RATE, PENDING_DATETIME " +
            "FROM REC_PENDING WHERE STORE_ID = @storeID ORDER BY PENDING_DATETIME, MSG_ID";

        // Saving a message's pending row again replaces it.
        private const string SAVE_REC_PENDING_SQL =
            "INSERT INTO REC_PENDING (MSG_ID, TICKET_ID, FILLING_FLORIST, SENDING_FLORIST, EMP_ID, ORDER_AMT, RECIPIENT_NAME, " +
            "DELIVERY_DATE, OCCASION_ID, STORE_ID, RELISTED_ORDER_IND, CONTACT_NAME, WIRE_EXCHANGE_RATE) " +
            "VALUES (@msgID, NULLIF(@ticketID, 0), @fillingFlorist, @sendingFlorist, @empID, @orderAmt, @recipientName, " +
            "@deliveryDate, @occasionID, @storeID, @relisted, @contactName, @wireExchangeRate) " +
            "ON CONFLICT (MSG_ID) DO UPDATE SET TICKET_ID = EXCLUDED.TICKET_ID, FILLING_FLORIST = EXCLUDED.FILLING_FLORIST, " +
            "SENDING_FLORIST = EXCLUDED.SENDING_FLORIST, EMP_ID = EXCLUDED.EMP_ID, ORDER_AMT = EXCLUDED.ORDER_AMT, " +
            "RECIPIENT_NAME = EXCLUDED.RECIPIENT_NAME, DELIVERY_DATE = EXCLUDED.DELIVERY_DATE, OCCASION_ID = EXCLUDED.OCCASION_ID, " +
            "STORE_ID = EXCLUDED.STORE_ID, RELISTED_ORDER_IND = EXCLUDED.RELISTED_ORDER_IND, CONTACT_NAME = EXCLUDED.CONTACT_NAME, " +
            "WIRE_EXCHANGE_RATE = EXCLUDED.WIRE_EXCHANGE_RATE, PENDING_DATETIME = now()";

        private const string DELETE_REC_PENDING_SQL = "DELETE FROM REC_PENDING WHERE MSG_ID = @msgID";

        public MercuryMessageDataAccess() : base(Database.Mercury)
        {
        }

        /// <summary>
        /// Gets the details of a message; no row if there is none.
        /// </summary>
        public MessageDetailDataset GetMessageDetail(long msgID, string mercID, bool isCanadian)
        {
            MessageDetailDataset ds = new MessageDetailDataset();
            DataAccess.ExecuteDataset(Database, CommandType.Text, DETAIL_SQL, ds,
                DataAccess.CreateParameter(Database, "@msgID", msgID),
                DataAccess.CreateParameter(Database, "@mercID", mercID),
                DataAccess.CreateParameter(Database, "@isCanadian", isCanadian));
            return ds;
        }

        /// <summary>
        /// The messages that match every given filter, newest first.
        /// </summary>
        public MessageListDataset GetMessageList(int wireService, int storeID, int msgType, short msgDirection, DateTime? delivDate,
            DateTime? msgDate, string memberCode, string ticketNum, string recipientName, string mercuryNum, int maxRows, int msgID)
        {
            MessageListDataset ds = new MessageListDataset();
            DataAccess.ExecuteDataset(Database, CommandType.Text, LIST_SQL, ds,
                DataAccess.CreateParameter(Database, "@wireService", wireService),
                DataAccess.CreateParameter(Database, "@storeID", storeID),
                DataAccess.CreateParameter(Database, "@msgType", msgType),
                DataAccess.CreateParameter(Database, "@msgDirection", (int)msgDirection),
                DataAccess.CreateParameter(Database, "@delivDate", delivDate),
                DataAccess.CreateParameter(Database, "@msgDate", msgDate),
                DataAccess.CreateParameter(Database, "@memberCode", memberCode),
                DataAccess.CreateParameter(Database, "@ticketNum", ticketNum),
                DataAccess.CreateParameter(Database, "@recipientName", recipientName),
                DataAccess.CreateParameter(Database, "@mercuryNum", mercuryNum),
                DataAccess.CreateParameter(Database, "@maxRows", maxRows),
                DataAccess.CreateParameter(Database, "@msgID", msgID));
            return ds;
        }

        /// <summary>
        /// The messages of the order the message belongs to (same mercury number), oldest first.
        /// </summary>
        public OrderMsgHistoryDataset GetOrderMsgHistory(long msgID)
        {
            OrderMsgHistoryDataset ds = new OrderMsgHistoryDataset();
            DataAccess.ExecuteDataset(Database, CommandType.Text, HISTORY_SQL, ds,
                DataAccess.CreateParameter(Database, "@msgID", msgID));
            return ds;
        }

        /// <summary>
        /// Starts a message mailbox batch and returns its number.
        /// </summary>
        public int GetMsgBatchNum()
        {
            return Convert.ToInt32(DataAccess.ExecuteScalar(Database, CommandType.Text, NEW_BATCH_SQL));
        }

        /// <summary>
        /// Ends an open batch; a batch that does not exist or has ended is an error.
        /// </summary>
        public void EndMsgBatch(long batchNum)
        {
            if (DataAccess.ExecuteNonQuery(Database, CommandType.Text, END_BATCH_SQL,
                    DataAccess.CreateParameter(Database, "@batchNum", batchNum)) == 0)
            {
                throw new MercuryException("There is no open message batch " + batchNum + ".", MercuryErrorCode.RecordNotFound);
            }
        }

        /// <summary>
        /// The store's received pending ZC messages, oldest first.
        /// </summary>
        public RecPendingDataset GetRecPending(long storeID)
        {
            RecPendingDataset ds = new RecPendingDataset();
            DataAccess.ExecuteDataset(Database, CommandType.Text, REC_PENDING_SQL, ds,
                DataAccess.CreateParameter(Database, "@storeID", storeID));
            return ds;
        }

        /// <summary>
        /// Saves a received pending ZC message (msgID is its MSG row); a ticketID of 0 is none.
        /// </summary>
        public void SaveRecPending(long msgID, long ticketID, string fillingFlorist, string sendingFlorist, int empID, double orderAmt,
            string recipientName, DateTime deliveryDate, int occasionID, long storeID, bool relistedOrder, string contactName, double wireExchangeRate)
        {
            DataAccess.ExecuteNonQuery(Database, CommandType.Text, SAVE_REC_PENDING_SQL,
                DataAccess.CreateParameter(Database, "@msgID", msgID),
                DataAccess.CreateParameter(Database, "@ticketID", ticketID),
                DataAccess.CreateParameter(Database, "@fillingFlorist", fillingFlorist),
                DataAccess.CreateParameter(Database, "@sendingFlorist", sendingFlorist),
                DataAccess.CreateParameter(Database, "@empID", empID),
                DataAccess.CreateParameter(Database, "@orderAmt", orderAmt),
                DataAccess.CreateParameter(Database, "@recipientName", recipientName),
                DataAccess.CreateParameter(Database, "@deliveryDate", deliveryDate),
                DataAccess.CreateParameter(Database, "@occasionID", occasionID),
                DataAccess.CreateParameter(Database, "@storeID", storeID),
                DataAccess.CreateParameter(Database, "@relisted", relistedOrder ? 1 : 0),
                DataAccess.CreateParameter(Database, "@contactName", contactName),
                DataAccess.CreateParameter(Database, "@wireExchangeRate", wireExchangeRate));
        }

        /// <summary>
        /// Deletes a received pending ZC message once its order is filled.
        /// </summary>
        public void DeleteRecPending(long msgID)
        {
            DataAccess.ExecuteNonQuery(Database, CommandType.Text, DELETE_REC_PENDING_SQL,
                DataAccess.CreateParameter(Database, "@msgID", msgID));
        }

        /// <summary>
        /// Locks (lockit) or unlocks a message: true on success, false when the message does not
        /// exist or is already locked.
        /// </summary>
        public bool LockMessage(long msgID, bool lockit)
        {
            return DataAccess.ExecuteNonQuery(Database, CommandType.Text, LOCK_SQL,
                DataAccess.CreateParameter(Database, "@lock", lockit ? 1 : 0),
                DataAccess.CreateParameter(Database, "@msgID", msgID)) > 0;
        }

        /// <summary>
        /// Acknowledges a message for the employee and, when internalMsgID is given, files it
        /// under that message; true if the message exists.
        /// </summary>
        public bool AcknowledgeMessage(long msgID, int employeeID, int internalMsgID)
        {
            return DataAccess.ExecuteNonQuery(Database, CommandType.Text, ACK_SQL,
                DataAccess.CreateParameter(Database, "@employeeID", employeeID),
                DataAccess.CreateParameter(Database, "@internalMsgID", internalMsgID),
                DataAccess.CreateParameter(Database, "@msgID", msgID)) > 0;
        }

        /// <summary>
        /// Deletes a message (and its pending row); true if it existed.
        /// </summary>
        public bool DeleteMessage(long msgID)
        {
            return DataAccess.ExecuteNonQuery(Database, CommandType.Text, DELETE_SQL,
                DataAccess.CreateParameter(Database, "@msgID", msgID)) > 0;
        }

        /// <summary>
        /// Sets the message's requires-attention value; true if the message exists.
        /// </summary>
        public bool SetRequiresAttention(long msgID, int reqAttnVal)
        {
            return DataAccess.ExecuteNonQuery(Database, CommandType.Text, REQ_ATTN_SQL,
                DataAccess.CreateParameter(Database, "@reqAttnVal", reqAttnVal),
                DataAccess.CreateParameter(Database, "@msgID", msgID)) > 0;
        }

        /// <summary>
        /// Gets the messages related to a message, oldest first.
        /// </summary>
        public MessageListDataset GetRelatedMessages(long msgID, long internalMsgID)
        {
            MessageListDataset ds = new MessageListDataset();
            DataAccess.ExecuteDataset(Database, CommandType.Text, RELATED_SQL, ds,
                DataAccess.CreateParameter(Database, "@msgID", msgID),
                DataAccess.CreateParameter(Database, "@internalMsgID", internalMsgID));
            return ds;
        }
    }
}
