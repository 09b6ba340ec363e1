using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.OrderEntry
{
    /// <summary>
    /// Stores sales and changes them afterwards: completion, cancellation, refunds, card answers,
    /// ticket deletion, payment allocation and standing orders.
    /// </summary>
    public class SaveSaleDataAccess : MercuryDataComponentBase
    {
        public const int SALE_STATUS_CANCELLED = 4;

        // A credit card is declined when the processor answered with any code but AP (approved) or
        // RV (reversed); it still needs processing while it has no answer.
        private const string DECLINED = "PAYMENT_TYP_ID = 2 AND DELETED_IND = 0 AND ACTION_CODE NOT IN ('AP', 'RV')";

        private const string SALE_STATE_SQL =
            "SELECT s.ID, s.STORE_ID, COALESCE(s.POS_TRANSACTION_ID, (SELECT max(ID) FROM POS_TRANSACTION WHERE SALE_ID = s.ID), 0) AS POS_TRANSACTION_ID, " +
            "(SELECT count(*) FROM SALE_PAYMENT p WHERE p.SALE_ID = s.ID AND p." + DECLINED + ")::int AS DECLINED, " +
            "EXISTS (SELECT 1 FROM SALE_PAYMENT p WHERE p.SALE_ID = s.ID AND p.PAYMENT_TYP_ID = 2 AND p.DELETED_IND = 0 AND p.ACTION_CODE IS NULL) AS CC, " +
            "EXISTS (SELECT 1 FROM SALE_PAYMENT p WHERE p.SALE_ID = s.ID AND p.PAYMENT_TYP_ID = 5 AND p.DELETED_IND = 0 AND p.APPROVAL_CODE IS NULL) AS DC, " +
            "EXISTS (SELECT 1 FROM GIFT_CARD g WHERE g.SALE_ID = s.ID AND g.PROCESSED = 0) AS GC " +
            "FROM SALE s WHERE s.ID = @saleID";

        private const string TICKETS_TO_PRINT_SQL = "SELECT ID FROM TICKET WHERE SALE_ID = @saleID ORDER BY TICKET_POSITION, ID";

        private const string CARD_RESPONSES_SQL =
            "SELECT ID, ITEM_NUM, ACTION_CODE, AVS_RESPONSE FROM SALE_PAYMENT " +
            "WHERE SALE_ID = @saleID AND PAYMENT_TYP_ID = 2 AND DELETED_IND = 0 AND ACTION_CODE IS NOT NULL ORDER BY ITEM_NUM";

        // Each gift card a sale is paid with is validated (redeemed) once.
        private const string GIFT_CARD_PAYMENTS_SQL =
            "INSERT INTO GIFT_CARD (SALE_ID, ITEM_NUM, NUMBER, AMOUNT, TYPE, STORE_ID) " +
            "SELECT p.SALE_ID, p.ITEM_NUM, p.CARD_NBR, p.AMT, 'REDEEM', s.STORE_ID FROM SALE_PAYMENT p JOIN SALE s ON s.ID = p.SALE_ID " +
            "WHERE p.SALE_ID = @saleID AND p.PAYMENT_TYP_ID = 8 AND p.DELETED_IND = 0 AND p.CARD_NBR IS NOT NULL " +
            "AND NOT EXISTS (SELECT 1 FROM GIFT_CARD g WHERE g.SALE_ID = p.SALE_ID AND g.ITEM_NUM = p.ITEM_NUM)";

        private const string COMPLETE_SQL = "UPDATE SALE SET SALE_STATUS_ID = 2 WHERE ID = @saleID AND SALE_STATUS_ID <> 4";

        private const string GIFT_CARD_RESPONSE_SQL =
            "UPDATE GIFT_CARD SET STATUS = @status, PROCESSED = 1 WHERE SALE_ID = @saleID AND ITEM_NUM = @itemNum AND NUMBER = @number";

        private const string DEBIT_CARD_SQL =
            "UPDATE SALE_PAYMENT SET APPROVAL_CODE = @approvalCode, ACTION_CODE = 'AP', APPROVED_IND = 1, PROCESSED_IND = 1 " +
            "WHERE SALE_ID = @saleID AND PAYMENT_TYP_ID = 5 AND DELETED_IND = 0 AND APPROVAL_CODE IS NULL";

        private const string GIFT_CARD_INFO_SQL =
            "SELECT NUMBER, AMOUNT, TYPE, PROCESSED, STORE_ID FROM GIFT_CARD WHERE SALE_ID = @saleID AND PROCESSED = 0 ORDER BY ITEM_NUM, ID";

        private const string CANCEL_SQL =
            "UPDATE SALE SET SALE_STATUS_ID = 4, " +
            "POS_SESSION_ID = CASE WHEN @posInd = 1 THEN @sessionID ELSE POS_SESSION_ID END, " +
            "POS_TERMINAL_ID = CASE WHEN @posInd = 1 THEN @terminalID ELSE POS_TERMINAL_ID END " +
            "WHERE ID = @saleID AND SALE_STATUS_ID <> 4";

        // Frees the received wire messages and phoned-in orders of a cancelled sale's tickets.
        private const string CANCEL_REC_MSG_SQL =
            "WITH m AS (UPDATE MSG SET TICKET_ID = NULL WHERE TICKET_ID IN (SELECT ID FROM TICKET WHERE SALE_ID = @saleID)) " +
            "DELETE FROM PHONED_IN_ORDER WHERE TICKET_ID IN (SELECT ID FROM TICKET WHERE SALE_ID = @saleID)";

        private const string REVERSE_SQL =
            "WITH r AS (UPDATE SALE_PAYMENT SET ACTION_CODE = 'RV', APPROVED_IND = 0 " +
            "WHERE SALE_ID = @saleID AND PAYMENT_TYP_ID = 2 AND DELETED_IND = 0 AND ACTION_CODE = 'AP' RETURNING 1) " +
            "SELECT count(*)::int FROM SALE WHERE ID = @saleID";

        private const string DELETE_TICKET_SQL =
            "WITH m AS (UPDATE MSG SET TICKET_ID = NULL WHERE TICKET_ID = @ticketID), " +
            "c AS (DELETE FROM COMMENTS WHERE INDV_ORG_ID = @ticketID AND INDV_ORG_TYP_CD = 'A') " +
            "DELETE FROM TICKET WHERE ID = @ticketID";

        private const string REFUND_TICKET_SQL =
            "UPDATE TICKET SET REFUND_IND = 1 WHERE ID = @ticketID AND SALE_ID = @originalSaleID " +
            "AND TICKET_POSITION = @ticketPosition AND REFUND_IND = 0 AND EXISTS (SELECT 1 FROM SALE WHERE ID = @refundSaleID)";

        private const string REFUND_ITEMS_SQL =
            "UPDATE ITEM SET CREDIT_SALE_ID = @refundSaleID WHERE TICKET_ID = @ticketID AND CREDIT_SALE_ID IS NULL";

        // Stamps the ticket on the latest message to the filling florist that has no ticket yet.
        private const string MSG_TICKET_SQL =
            "UPDATE MSG SET TICKET_ID = @ticketID WHERE MSG_ID = (SELECT MSG_ID FROM MSG WHERE RECEIVING_FLORIST = @fillingFlorist " +
            "AND COALESCE(TICKET_ID, 0) = 0 ORDER BY MSG_DATETIME DESC, MSG_ID DESC LIMIT 1)";

        // An item carries the statement category of its product (ITEM_EXT_REF); 0 when it has none.
        private const string ITEM_CATEGORY_SQL =
            "UPDATE ITEM i SET PRODUCT_STATEMENT_CATEGORY_ID = COALESCE((SELECT p.PRODUCT_STATEMENT_CATEGORY_ID FROM PRODUCT p " +
            "WHERE p.ID = i.ITEM_EXT_REF), 0) WHERE i.TICKET_ID IN (SELECT ID FROM TICKET WHERE SALE_ID = @saleID)";

        // The columns the server keeps itself: the paid amounts AllocatePayment writes, refunds,
        // pictures, routes, and the card processing's answers and flags. A merge leaves them stored.
        private static readonly string[] SERVER_COLUMNS =
            { "AMT_PAID", "PAID_IN_FULL", "REFUND_IND", "PICTURE_ID", "ROUTE_STATUS_ID", "CREDIT_SALE_ID",
              "ACTION_CODE", "APPROVAL_CODE", "AVS_RESPONSE", "APPROVED_IND", "PROCESSED_IND" };

        private const string ALLOCATE_SQL =
            "WITH a AS (INSERT INTO PAYMENT_ALLOCATION (SALE_ID, CUST_ID, STORE_ID, TICKET_ID, AMT) VALUES (@saleID, @custID, @storeID, @ticketID, @amt)) " +
            "UPDATE TICKET SET AMT_PAID = AMT_PAID + @amt, PAID_IN_FULL = CASE WHEN AMT_PAID + @amt >= AMT + TAX_DOLLARS THEN 1 ELSE 0 END " +
            "WHERE ID = @ticketID";

        public SaveSaleDataAccess() : base(Database.Mercury)
        {
        }

        /// <summary>
        /// Stores a whole sale in one transaction. The sale and ticket ids are the caller's (a new
        /// one is drawn when missing); items, payments, recipients, answers, card recipients and
        /// phoned-in orders with an id of zero or less are new and get their key here. A stored
        /// row takes the values it is sent, nulls included, but for the server's own columns.
        /// Answers, card recipients and phoned-in orders replace the stored ones of their sale or
        /// ticket.
        /// </summary>
        public SaveSaleResp SaveSale(SaleDataSet sale,
                                     TicketDataSet tickets,
                                     ItemDataSet items,
                                     PaymentDataSet payments,
                                     RecipientDataSet recipient,
                                     WireTicketDataSet wireOutInfo,
                                     AnswerDataSet marketingAnswers,
                                     CALBETEC.Mercury.Common.CommentsDataSet cardRecipients,
                                     PhonedInOrderDataSet phonedInOrder)
        {
            if (sale == null || sale.Sale.Rows.Count != 1)
            {
                throw new MercuryException("A sale to save needs exactly one Sale row.");
            }
            SaleDataSet.SaleRow saleRow = (SaleDataSet.SaleRow)sale.Sale.Rows[0];
            if (saleRow.IsIDNull() || saleRow.ID <= 0)
            {
                saleRow.ID = DataAccess.GetNextCounter("SALE");
            }
            int saleID = saleRow.ID;

            using (MercuryDataTransaction tx = DataAccess.CreateTransaction(Database))
            {
                Save(tx, "SALE", "ID", saleRow);

                // Recipients first, so that each ticket can point at its recipient's real id.
                Dictionary<int, int> recipientOfTicket = new Dictionary<int, int>();
                if (recipient != null)
                {
                    foreach (RecipientDataSet.RecipientRow row in recipient.Recipient.Rows)
                    {
                        int recipientID = SaveRecipient(tx, row);
                        if (!row.IsTICKET_IDNull())
                        {
                            recipientOfTicket[row.TICKET_ID] = recipientID;
                        }
                    }
                }
                if (tickets != null)
                {
                    foreach (TicketDataSet.TicketRow row in tickets.Ticket.Rows)
                    {
                        if (row.IsIDNull() || row.ID <= 0)
                        {
                            row.ID = DataAccess.GetNextCounter("TICKET");
                        }
                        if (row.IsSALE_IDNull() || row.SALE_ID <= 0)
                        {
                            row.SALE_ID = saleID;
                        }
                        if (recipientOfTicket.ContainsKey(row.ID))
                        {
                            row.RECIPIENT_ID = recipientOfTicket[row.ID];
                        }
                        Save(tx, "TICKET", "ID", row, "MSG_STATUS_CD");
                    }
                }
                SaveRows(tx, "ITEM", items == null ? null : items._Item);
                Execute(tx, ITEM_CATEGORY_SQL, "@saleID", saleID);
                if (payments != null)
                {
                    foreach (PaymentDataSet.PaymentRow row in payments.Payment.Rows)
                    {
                        if (row.IsSALE_IDNull() || row.SALE_ID <= 0)
                        {
                            row.SALE_ID = saleID;
                        }
                        Save(tx, "SALE_PAYMENT", "ID", row);
                    }
                }
                Execute(tx, GIFT_CARD_PAYMENTS_SQL, "@saleID", saleID);
                if (wireOutInfo != null)
                {
                    foreach (WireTicketDataSet.WireOrderInfoRow row in wireOutInfo.WireOrderInfo.Rows)
                    {
                        Save(tx, "WIRE_OUT_INFO", "TICKET_ID", row, "FLORIST_CONTACT");
                        Execute(tx, "DELETE FROM COMMENTS WHERE INDV_ORG_ID = @ticketID AND INDV_ORG_TYP_CD = 'A' AND COMMENT_TYP_CD = 'FLCON'",
                            "@ticketID", row.TICKET_ID);
                        if (!row.IsFLORIST_CONTACTNull() && row.FLORIST_CONTACT.Length > 0)
                        {
                            Execute(tx, "INSERT INTO COMMENTS (INDV_ORG_ID, INDV_ORG_TYP_CD, COMMENT_TYP_CD, TEXT) VALUES (@ticketID, 'A', 'FLCON', @text)",
                                "@ticketID", row.TICKET_ID, "@text", row.FLORIST_CONTACT);
                        }
                    }
                }
                if (marketingAnswers != null && marketingAnswers.GetAnswers.Rows.Count > 0)
                {
                    foreach (AnswerDataSet.GetAnswersRow row in marketingAnswers.GetAnswers.Rows)
                    {
                        if (row.IsINDV_ORG_IDNull())
                        {
                            row.INDV_ORG_ID = saleID;
                        }
                        if (row.IsINDV_ORG_TYP_CDNull())
                        {
                            row.INDV_ORG_TYP_CD = DataAccess.INDV_ORG_TYP_SALE;
                        }
                        Execute(tx, "DELETE FROM ANSWER WHERE INDV_ORG_ID = @id AND INDV_ORG_TYP_CD = @typ",
                            "@id", row.INDV_ORG_ID, "@typ", row.INDV_ORG_TYP_CD);
                    }
                    SaveRows(tx, "ANSWER", marketingAnswers.GetAnswers, true);
                }
                if (cardRecipients != null && cardRecipients.GetComments.Rows.Count > 0)
                {
                    foreach (CALBETEC.Mercury.Common.CommentsDataSet.GetCommentsRow row in cardRecipients.GetComments.Rows)
                    {
                        if (row.IsINDV_ORG_TYP_CDNull())
                        {
                            row.INDV_ORG_TYP_CD = DataAccess.INDV_ORG_TYP_TICKET;
                        }
                        if (row.IsCOMMENT_TYP_CDNull())
                        {
                            row.COMMENT_TYP_CD = DataAccess.COMMENT_TYPE_MULTIPLE_RECIP;
                        }
                        Execute(tx, "DELETE FROM COMMENTS WHERE INDV_ORG_ID = @id AND INDV_ORG_TYP_CD = @typ AND COMMENT_TYP_CD = @comment",
                            "@id", row.INDV_ORG_ID, "@typ", row.INDV_ORG_TYP_CD, "@comment", row.COMMENT_TYP_CD);
                    }
                    SaveRows(tx, "COMMENTS", cardRecipients.GetComments, true);
                }
                if (phonedInOrder != null && phonedInOrder.PhonedInOrder.Rows.Count > 0)
                {
                    foreach (PhonedInOrderDataSet.PhonedInOrderRow row in phonedInOrder.PhonedInOrder.Rows)
                    {
                        Execute(tx, "DELETE FROM PHONED_IN_ORDER WHERE TICKET_ID = @ticketID", "@ticketID", row.TICKET_ID);
                    }
                    SaveRows(tx, "PHONED_IN_ORDER", phonedInOrder.PhonedInOrder, true);
                }
                if (!saleRow.IsCOMPLETING_ORDER_INDNull() && saleRow.COMPLETING_ORDER_IND == 1)
                {
                    Execute(tx, COMPLETE_SQL, "@saleID", saleID);
                }
                SaveSaleResp response = BuildResponse(tx, saleID);
                tx.Commit();
                return response;
            }
        }

        /// <summary>
        /// Marks a saved sale complete. The response's ID is -1 when the sale does not exist or
        /// is cancelled.
        /// </summary>
        public SaveSaleResp CompleteSale(int saleID)
        {
            using (MercuryDataTransaction tx = DataAccess.CreateTransaction(Database))
            {
                SaveSaleResp response = new SaveSaleResp();
                response.ID = -1;
                if (Execute(tx, COMPLETE_SQL, "@saleID", saleID) == 1)
                {
                    response = BuildResponse(tx, saleID);
                }
                tx.Commit();
                return response;
            }
        }

        /// <summary>
        /// Records the card processor's answer for each gift card. False, and nothing stored,
        /// when a response matches no gift card of its sale.
        /// </summary>
        public bool SaveGiftCardResponse(GiftCardResponseDataset gcResponses)
        {
            if (gcResponses == null || gcResponses.GiftCardResponses.Rows.Count == 0)
            {
                return false;
            }
            using (MercuryDataTransaction tx = DataAccess.CreateTransaction(Database))
            {
                foreach (GiftCardResponseDataset.GiftCardResponsesRow row in gcResponses.GiftCardResponses.Rows)
                {
                    if (Execute(tx, GIFT_CARD_RESPONSE_SQL, "@status", row.IsSTATUSNull() ? null : row.STATUS,
                            "@saleID", row.SALE_ID, "@itemNum", row.ITEM_NUM, "@number", row.GIFT_CARD_NUMBER) == 0)
                    {
                        return false;
                    }
                }
                tx.Commit();
                return true;
            }
        }

        /// <summary>
        /// Removes the gift card numbers and designer ids still held for the sale's
        /// out-of-process pages.
        /// </summary>
        public bool RemoveGiftCardDesignerIDs(int saleID)
        {
            DataAccess.ExecuteNonQuery(Database, CommandType.Text, "DELETE FROM GIFT_CARD_DESIGNER_ID WHERE SALE_ID = @saleID",
                DataAccess.CreateParameter(Database, "@saleID", saleID));
            return true;
        }

        /// <summary>
        /// Approves the sale's debit card payments with the approval code; false when there is
        /// no code or no debit payment waiting for one.
        /// </summary>
        public bool SaveDebitCard(int saleID, string approvalCode)
        {
            if (approvalCode == null || approvalCode.Length == 0)
            {
                return false;
            }
            return DataAccess.ExecuteNonQuery(Database, CommandType.Text, DEBIT_CARD_SQL,
                DataAccess.CreateParameter(Database, "@approvalCode", approvalCode),
                DataAccess.CreateParameter(Database, "@saleID", saleID)) > 0;
        }

        /// <summary>
        /// The next key of a table ("SALE", "TICKET").
        /// </summary>
        public int GetNewID(string tableName)
        {
            if (tableName == null || tableName.Trim().Length == 0)
            {
                throw new ArgumentException("A table name is needed.", "tableName");
            }
            return DataAccess.GetNextCounter(tableName.Trim().ToUpperInvariant());
        }

        public bool HasDeclinedCreditCards(int saleID)
        {
            return Convert.ToBoolean(DataAccess.ExecuteScalar(Database, CommandType.Text,
                "SELECT EXISTS (SELECT 1 FROM SALE_PAYMENT WHERE SALE_ID = @saleID AND " + DECLINED + ")",
                DataAccess.CreateParameter(Database, "@saleID", saleID)));
        }

        /// <summary>
        /// Sets the status (0 incomplete to 4 cancelled) of an existing sale.
        /// </summary>
        public void ChangeSaleStatus(int saleID, int saleStatus)
        {
            if (saleStatus < 0 || saleStatus > SALE_STATUS_CANCELLED)
            {
                throw new ArgumentOutOfRangeException("saleStatus", saleStatus, "A sale status is 0 to 4.");
            }
            if (DataAccess.ExecuteNonQuery(Database, CommandType.Text, "UPDATE SALE SET SALE_STATUS_ID = @status WHERE ID = @saleID",
                    DataAccess.CreateParameter(Database, "@status", saleStatus),
                    DataAccess.CreateParameter(Database, "@saleID", saleID)) == 0)
            {
                throw new MercuryException("Sale " + saleID + " does not exist.");
            }
        }

        /// <summary>
        /// The sale's gift cards that still wait for the card processor.
        /// </summary>
        public GiftCardsDataset GetGiftCardInfo(int saleID)
        {
            return (GiftCardsDataset)DataAccess.ExecuteDataset(Database, CommandType.Text, GIFT_CARD_INFO_SQL, new GiftCardsDataset(),
                DataAccess.CreateParameter(Database, "@saleID", saleID));
        }

        /// <summary>
        /// Cancels a sale; a POS cancel records the session and terminal. With deleteRecMsg the
        /// received wire messages and phoned-in orders of its tickets are let go. False when the
        /// sale does not exist or is already cancelled.
        /// </summary>
        public bool CancelSale(int saleID, int posInd, int sessionID, int terminalID, int deleteRecMsg)
        {
            using (MercuryDataTransaction tx = DataAccess.CreateTransaction(Database))
            {
                if (Execute(tx, CANCEL_SQL, "@posInd", posInd, "@sessionID", sessionID, "@terminalID", terminalID, "@saleID", saleID) == 0)
                {
                    return false;
                }
                if (deleteRecMsg != 0)
                {
                    Execute(tx, CANCEL_REC_MSG_SQL, "@saleID", saleID);
                }
                tx.Commit();
                return true;
            }
        }

        /// <summary>
        /// Marks the sale's approved credit cards reversed; false when the sale does not exist.
        /// </summary>
        public bool ReverseCreditCardsForSale(int saleID)
        {
            return Convert.ToInt32(DataAccess.ExecuteScalar(Database, CommandType.Text, REVERSE_SQL,
                DataAccess.CreateParameter(Database, "@saleID", saleID))) == 1;
        }

        /// <summary>
        /// Deletes the tickets with their items, wire orders, statuses and comments; all or none:
        /// false when one of them does not exist.
        /// </summary>
        public bool DeleteTickets(int[] ticketIDs)
        {
            if (ticketIDs == null || ticketIDs.Length == 0)
            {
                return false;
            }
            using (MercuryDataTransaction tx = DataAccess.CreateTransaction(Database))
            {
                foreach (int ticketID in ticketIDs)
                {
                    if (Execute(tx, DELETE_TICKET_SQL, "@ticketID", ticketID) == 0)
                    {
                        return false;
                    }
                }
                tx.Commit();
                return true;
            }
        }

        /// <summary>
        /// Marks the original sale's tickets refunded by the refund sale, and credits their items
        /// to it. ticketIDs[i] must be the original sale's ticket at ticketPositions[i] and not
        /// refunded yet; otherwise nothing changes and the answer is false.
        /// </summary>
        public bool RefundSale(int originalSaleID, int refundSaleID, int[] ticketIDs, int[] ticketPositions)
        {
            if (ticketIDs == null || ticketPositions == null || ticketIDs.Length == 0 || ticketIDs.Length != ticketPositions.Length)
            {
                return false;
            }
            using (MercuryDataTransaction tx = DataAccess.CreateTransaction(Database))
            {
                for (int i = 0; i < ticketIDs.Length; i++)
                {
                    if (Execute(tx, REFUND_TICKET_SQL, "@ticketID", ticketIDs[i], "@originalSaleID", originalSaleID,
                            "@ticketPosition", ticketPositions[i], "@refundSaleID", refundSaleID) == 0)
                    {
                        return false;
                    }
                    Execute(tx, REFUND_ITEMS_SQL, "@refundSaleID", refundSaleID, "@ticketID", ticketIDs[i]);
                }
                tx.Commit();
                return true;
            }
        }

        /// <summary>
        /// Attaches the ticket to the latest wire message sent to the filling florist that has no
        /// ticket yet; false when there is none.
        /// </summary>
        public bool UpdateMsgTableTicketID(int ticketID, string fillingFlorist)
        {
            return DataAccess.ExecuteNonQuery(Database, CommandType.Text, MSG_TICKET_SQL,
                DataAccess.CreateParameter(Database, "@ticketID", ticketID),
                DataAccess.CreateParameter(Database, "@fillingFlorist", fillingFlorist)) == 1;
        }

        /// <summary>
        /// The POS saves of the service run on POSDataAccess.
        /// </summary>
        public POSTerminalDataSet SavePOSTerminal(int? posTerminalID, string hostName, string nicAddress)
        {
            return new POSDataAccess().SavePOSTerminal(posTerminalID, hostName, nicAddress);
        }

        public POSTransactionDataSet SavePOSTransaction(int terminalID, int? posSessionID, decimal cashAmt, decimal checkAmt,
            decimal creditPendingAmt, decimal creditUnapprovedAmt, decimal creditApprovedAmt, decimal debitAmt,
            decimal houseAmt, decimal giftCertificateAmt, decimal giftCardAmt, int posTransactionTypID,
            int? posPaidOutTypID, int empID, int? saleID, int storeID, string empLogName, byte[] empPassword,
            decimal? tax_1_amt, decimal? tax_2_amt, DateTime? zOutDate)
        {
            return new POSDataAccess().SavePOSTransaction(terminalID, posSessionID, cashAmt, checkAmt, creditPendingAmt, creditUnapprovedAmt,
                creditApprovedAmt, debitAmt, houseAmt, giftCertificateAmt, giftCardAmt, posTransactionTypID, posPaidOutTypID, empID, saleID,
                storeID, empLogName, empPassword, tax_1_amt, tax_2_amt, zOutDate);
        }

        public bool SavePOSSessionDrawer(int posSessionID, decimal drawerCashAmt, decimal drawerCheckAmt)
        {
            return new POSDataAccess().SavePOSSessionDrawer(posSessionID, drawerCashAmt, drawerCheckAmt);
        }

        /// <summary>
        /// Stores the standing-order templates; a template with an id of zero or less is new.
        /// </summary>
        public bool SaveStandingOrderTemplate(StandingOrderDataSet standingOrder)
        {
            if (standingOrder == null || standingOrder.StandingOrderTemplate.Rows.Count == 0)
            {
                return false;
            }
            using (MercuryDataTransaction tx = DataAccess.CreateTransaction(Database))
            {
                SaveRows(tx, "STANDING_ORDER", standingOrder.StandingOrderTemplate);
                tx.Commit();
                return true;
            }
        }

        /// <summary>
        /// Stores the schedule (its first row) and returns its id; -1 when there is none.
        /// </summary>
        public int SaveStandingOrderSchedule(StandingOrderScheduleDataSet standingOrderSchedule)
        {
            if (standingOrderSchedule == null || standingOrderSchedule.StandingOrderGetSchedulerData.Rows.Count == 0)
            {
                return -1;
            }
            using (MercuryDataTransaction tx = DataAccess.CreateTransaction(Database))
            {
                int id = Save(tx, "STANDING_ORDER_SCHEDULE", "ID", standingOrderSchedule.StandingOrderGetSchedulerData.Rows[0]);
                tx.Commit();
                return id;
            }
        }

        /// <summary>
        /// Spreads a payment received on account over tickets, adding each share to the ticket's
        /// amount paid. False, and nothing stored, when the shares do not add up to amount or a
        /// ticket does not exist.
        /// </summary>
        public bool AllocatePayment(AllocatedPayments[] payments, int custID, int storeID, int saleID, decimal amount)
        {
            if (payments == null || payments.Length == 0)
            {
                return false;
            }
            decimal total = 0;
            foreach (AllocatedPayments payment in payments)
            {
                total += payment.Amt;
            }
            if (total != amount)
            {
                return false;
            }
            using (MercuryDataTransaction tx = DataAccess.CreateTransaction(Database))
            {
                foreach (AllocatedPayments payment in payments)
                {
                    if (Convert.ToInt32(DataAccess.ExecuteScalar(tx, CommandType.Text, "SELECT count(*)::int FROM TICKET WHERE ID = @ticketID",
                            DataAccess.CreateParameter(Database, "@ticketID", payment.TicketID))) == 0)
                    {
                        return false;
                    }
                    Execute(tx, ALLOCATE_SQL, "@saleID", saleID, "@custID", custID, "@storeID", storeID,
                        "@ticketID", payment.TicketID, "@amt", payment.Amt);
                }
                tx.Commit();
                return true;
            }
        }

        /// <summary>
        /// What the till still has to do for a sale, after it was saved or completed.
        /// </summary>
        private SaveSaleResp BuildResponse(MercuryDataTransaction tx, int saleID)
        {
            DataRow state = DataAccess.ExecuteDataset(tx, CommandType.Text, SALE_STATE_SQL,
                DataAccess.CreateParameter(Database, "@saleID", saleID)).Tables[0].Rows[0];
            SaveSaleResp response = new SaveSaleResp();
            response.ID = saleID;
            response.StoreID = Convert.ToInt32(state["STORE_ID"]);
            response.POSTransactionID = Convert.ToInt32(state["POS_TRANSACTION_ID"]);
            response.Response = Convert.ToInt32(state["DECLINED"]);
            response.isCreditCardProcessingRequired = Convert.ToBoolean(state["CC"]);
            response.isDebitCardProcessingRequired = Convert.ToBoolean(state["DC"]);
            response.isGiftCardProcessingRequired = Convert.ToBoolean(state["GC"]);

            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("tickets");
            foreach (DataRow row in Query(tx, TICKETS_TO_PRINT_SQL, saleID).Rows)
            {
                root.AppendChild(doc.CreateElement("ticket")).Attributes.Append(Attribute(doc, "ID", row["ID"]));
            }
            response.ticketIDsForPrintingXML = root.HasChildNodes ? root.OuterXml : "";

            root = doc.CreateElement("CreditCardResponses");
            foreach (DataRow row in Query(tx, CARD_RESPONSES_SQL, saleID).Rows)
            {
                XmlElement element = doc.CreateElement("Response");
                element.Attributes.Append(Attribute(doc, "ID", row["ID"]));
                element.Attributes.Append(Attribute(doc, "ITEM_NUM", row["ITEM_NUM"]));
                element.Attributes.Append(Attribute(doc, "ACTION_CD", row["ACTION_CODE"]));
                if (row["AVS_RESPONSE"] != DBNull.Value)
                {
                    element.Attributes.Append(Attribute(doc, "AVS_CD", row["AVS_RESPONSE"]));
                }
                root.AppendChild(element);
            }
            response.creditCardResponsesXML = root.HasChildNodes ? root.OuterXml : "";
            return response;
        }

        private static XmlAttribute Attribute(XmlDocument doc, string name, object value)
        {
            XmlAttribute attribute = doc.CreateAttribute(name);
            attribute.Value = Convert.ToString(value);
            return attribute;
        }

        private DataTable Query(MercuryDataTransaction tx, string sql, int saleID)
        {
            return DataAccess.ExecuteDataset(tx, CommandType.Text, sql, DataAccess.CreateParameter(Database, "@saleID", saleID)).Tables[0];
        }

        /// <summary>
        /// A recipient with its delivery address and phone (INDV_ORG_TYP_CD "B"); returns its id.
        /// </summary>
        private int SaveRecipient(MercuryDataTransaction tx, RecipientDataSet.RecipientRow row)
        {
            int id = Save(tx, "RECIPIENT", "ID", row, "ADDRESS", "CITY", "STATE_PROV", "COUNTRY", "POSTAL_CODE", "VERIFIED_IND",
                "LATITUDE", "LONGITUDE", "PHONE", "FIRM_NAME", "TICKET_ID");
            Execute(tx, "WITH a AS (DELETE FROM ADDRESS WHERE INDV_ORG_ID = @id AND INDV_ORG_TYP_CD = 'B') DELETE FROM PHONE WHERE INDV_ORG_ID = @id AND INDV_ORG_TYP_CD = 'B'",
                "@id", id);
            Execute(tx, "INSERT INTO ADDRESS (INDV_ORG_ID, INDV_ORG_TYP_CD, ADDRESS, CITY_NAME, STATE_PROV_ABBREV, COUNTRY_ABBREV, POSTAL_CODE, " +
                "VERIFIED_IND, LATITUDE, LONGITUDE, FIRM_NAME) VALUES (@id, 'B', @address::varchar, @city::varchar, @state::varchar, @country::varchar, " +
                "@postal::varchar, @verified::smallint, @latitude::varchar, @longitude::varchar, @firm::varchar)",
                "@id", id, "@address", row["ADDRESS"], "@city", row["CITY"], "@state", row["STATE_PROV"], "@country", row["COUNTRY"],
                "@postal", row["POSTAL_CODE"], "@verified", row["VERIFIED_IND"], "@latitude", row["LATITUDE"], "@longitude", row["LONGITUDE"],
                "@firm", row["FIRM_NAME"]);
            if (!row.IsPHONENull() && row.PHONE.Length > 0)
            {
                Execute(tx, "INSERT INTO PHONE (INDV_ORG_ID, INDV_ORG_TYP_CD, PHONE_NBR) VALUES (@id, 'B', @phone)", "@id", id, "@phone", row.PHONE);
            }
            return id;
        }

        private void SaveRows(MercuryDataTransaction tx, string table, DataTable rows)
        {
            SaveRows(tx, table, rows, false);
        }

        /// <summary>
        /// Saves every row of the table; with alwaysNew every row is inserted with a new key.
        /// </summary>
        private void SaveRows(MercuryDataTransaction tx, string table, DataTable rows, bool alwaysNew)
        {
            if (rows == null)
            {
                return;
            }
            foreach (DataRow row in rows.Rows)
            {
                if (alwaysNew)
                {
                    row["ID"] = 0;
                }
                Save(tx, table, "ID", row);
            }
        }

        /// <summary>
        /// Inserts the row into the table, or merges it into the stored row with the same key;
        /// returns the key. A key of zero or less takes the next value of the table's serial key.
        /// A null column takes the column's default (an insert leaves it out); a merge leaves the
        /// SERVER_COLUMNS as stored. The row's columns are the table's, except those named in skip.
        /// </summary>
        private int Save(MercuryDataTransaction tx, string table, string key, DataRow row, params string[] skip)
        {
            bool isNew = row[key] == DBNull.Value || Convert.ToInt32(row[key]) <= 0;
            StringBuilder names = new StringBuilder();
            StringBuilder values = new StringBuilder();
            StringBuilder updates = new StringBuilder(key + " = EXCLUDED." + key);
            List<IDbDataParameter> parameters = new List<IDbDataParameter>();
            foreach (DataColumn column in row.Table.Columns)
            {
                string name = column.ColumnName;
                if (!System.Text.RegularExpressions.Regex.IsMatch(name, "^[A-Za-z_][A-Za-z0-9_]*$"))
                {
                    throw new MercuryException("Column " + name + " is not a column of " + table + ".");
                }
                if ((isNew && name == key) || Array.IndexOf(skip, name) >= 0)
                {
                    continue;
                }
                bool kept = Array.IndexOf(SERVER_COLUMNS, name) >= 0;
                if (row[column] == DBNull.Value)
                {
                    if (!isNew && !kept)
                    {
                        updates.Append(", ").Append(name).Append(" = DEFAULT");
                    }
                    continue;
                }
                string separator = names.Length == 0 ? "" : ", ";
                names.Append(separator).Append(name);
                values.Append(separator).Append("@").Append(name).Append("::").Append(SqlType(column.DataType));
                if (name != key && !kept)
                {
                    updates.Append(", ").Append(name).Append(" = EXCLUDED.").Append(name);
                }
                parameters.Add(DataAccess.CreateParameter(Database, "@" + name, row[column]));
            }
            string sql = "INSERT INTO " + table + " (" + names + ") VALUES (" + values + ")" +
                (isNew ? "" : " ON CONFLICT (" + key + ") DO UPDATE SET " + updates) + " RETURNING " + key;
            int id = Convert.ToInt32(DataAccess.ExecuteScalar(tx, CommandType.Text, sql, parameters.ToArray()));
            row[key] = id;
            return id;
        }

        private static string SqlType(Type type)
        {
            if (type == typeof(int)) return "int";
            if (type == typeof(short)) return "smallint";
            if (type == typeof(long)) return "bigint";
            if (type == typeof(decimal)) return "numeric";
            if (type == typeof(DateTime)) return "timestamp";
            if (type == typeof(byte[])) return "bytea";
            return "varchar";
        }

        private int Execute(MercuryDataTransaction tx, string sql, params object[] nameValues)
        {
            IDbDataParameter[] parameters = new IDbDataParameter[nameValues.Length / 2];
            for (int i = 0; i < parameters.Length; i++)
            {
                parameters[i] = DataAccess.CreateParameter(Database, (string)nameValues[2 * i], nameValues[2 * i + 1]);
            }
            return DataAccess.ExecuteNonQuery(tx, CommandType.Text, sql, parameters);
        }
    }
}
