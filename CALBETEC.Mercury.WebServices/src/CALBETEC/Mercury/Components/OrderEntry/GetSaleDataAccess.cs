/*
 * Each public method runs one fixed, parameterized SQL statement against the Mercury database and
 * returns its rows in a typed DataSet, mostly through the private Fill helper, which turns
 * alternating name/value arguments into parameters. Two methods do not use Fill: SaveTicketStatus
 * inserts delivery-status rows for a sale's tickets, and GetSaleChangeStatus reads one scalar code
 * and throws when the sale is missing. Several queries use a LEFT JOIN LATERAL with ORDER BY ID
 * DESC LIMIT 1 to pick the newest address, phone or status row, so a parent without one still
 * returns a row with nulls. The only shared state is the Database chosen by the constructor, so
 * the methods can be called in any order.
 */
using System;
using System.Data;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.OrderEntry
{
    /// <summary>
    /// Reads back the sales that SaveSaleDataAccess stores, with their tickets, items, payments,
    /// recipients, comments, answers, wire orders and statuses.
    /// </summary>
    public class GetSaleDataAccess : MercuryDataComponentBase
    {
        /// <summary>
        /// The address and phone are each the newest business ('B') row of the recipient, so a
        /// recipient with neither still returns one row with nulls in those columns. TICKET_ID is
        /// the highest ticket id pointing at the recipient, and is null when no ticket does.
        /// </summary>
        private const string RECIPIENT_SQL =
            "SELECT r.ID, r.NAME, r.DIRECT_MARKET, a.ADDRESS, a.CITY_NAME AS CITY, a.STATE_PROV_ABBREV AS STATE_PROV, " +
            "a.COUNTRY_ABBREV AS COUNTRY, a.POSTAL_CODE, a.VERIFIED_IND, a.LATITUDE, a.LONGITUDE, p.PHONE_NBR AS PHONE, a.FIRM_NAME, " +
            "r.INCOMMING, r.ACTIVE_IND, r.CUST_ID, (SELECT max(t.ID) FROM TICKET t WHERE t.RECIPIENT_ID = r.ID) AS TICKET_ID, r.DELIVERY_ZONE_ID " +
            "FROM RECIPIENT r " +
            "LEFT JOIN LATERAL (SELECT * FROM ADDRESS WHERE INDV_ORG_ID = r.ID AND INDV_ORG_TYP_CD = 'B' ORDER BY ID DESC LIMIT 1) a ON true " +
            "LEFT JOIN LATERAL (SELECT PHONE_NBR FROM PHONE WHERE INDV_ORG_ID = r.ID AND INDV_ORG_TYP_CD = 'B' ORDER BY ID DESC LIMIT 1) p ON true " +
            "WHERE r.ID = @recipientID";

        // Tickets come in position order: the client appends them in the order of these rows.
        private const string TICKETS_SQL =
            "SELECT t.*, m.MSG_STATUS_CD FROM TICKET t LEFT JOIN MSG m ON m.MSG_ID = t.MSG_ID " +
            "WHERE t.SALE_ID = @saleID ORDER BY t.TICKET_POSITION, t.ID";

        // One row per ticket of the sale: how often and where it was printed, its design status from
        // its items, and its latest delivery status with route and driver.
        private const string TICKET_STATUS_SQL =
            "SELECT t.SALE_ID AS Sale_ID, t.TICKET_POSITION AS Ticket_Position, " +
            "(SELECT max(STATUS_DATETIME) FROM TICKET_STATUS WHERE TICKET_ID = t.ID) AS TicketUpdated, " +
            "t.TIMES_PRINTED::int AS PrintedCopy, p.PRINTER AS PrintedPrinter, p.STATUS_DATETIME AS PrintedTime, " +
            "TicketDesignStatus(t.ID) AS DesignerStatus, " +
            "(SELECT string_agg(DISTINCT concat_ws(' ', e.FIRST_NAME, e.LAST_NAME), ', ') FROM ITEM i JOIN EMPLOYEE e ON e.EMPLOYEE_ID = i.DESIGNER_ID " +
            " WHERE i.TICKET_ID = t.ID AND i.DELETED_IND = 0) AS DesignerDesigner, " +
            "(SELECT max(DESIGN_DATE) FROM ITEM WHERE TICKET_ID = t.ID AND DELETED_IND = 0) AS DesignerDate, " +
            "COALESCE(d.STATUS_ID, t.DELIVERED_IND)::varchar AS DeliveryStatus, COALESCE(d.STATUS_DATETIME, t.DATE_DELIVERED) AS DeliveryDate, " +
            "d.ROUTE AS DeliveryRoute, NULLIF(concat_ws(' ', e.FIRST_NAME, e.LAST_NAME), '') AS DeliveryDriver " +
            "FROM TICKET t " +
            "LEFT JOIN LATERAL (SELECT * FROM TICKET_STATUS WHERE TICKET_ID = t.ID AND STATUS_TYP = 'P' ORDER BY ID DESC LIMIT 1) p ON true " +
            "LEFT JOIN LATERAL (SELECT * FROM TICKET_STATUS WHERE TICKET_ID = t.ID AND STATUS_TYP = 'D' ORDER BY ID DESC LIMIT 1) d ON true " +
            "LEFT JOIN EMPLOYEE e ON e.EMPLOYEE_ID = d.EMP_ID " +
            "WHERE t.SALE_ID = @saleID ORDER BY t.TICKET_POSITION";

        // A new delivery status keeps the route and driver of the ticket's previous one.
        private const string SAVE_TICKET_STATUS_SQL =
            "INSERT INTO TICKET_STATUS (TICKET_ID, STATUS_TYP, STATUS_ID, ROUTE, EMP_ID, STATUS_DATETIME) " +
            "SELECT t.ID, 'D', @deliveryStatus, l.ROUTE, l.EMP_ID, @deliveryDate FROM TICKET t " +
            "LEFT JOIN LATERAL (SELECT ROUTE, EMP_ID FROM TICKET_STATUS WHERE TICKET_ID = t.ID AND STATUS_TYP = 'D' ORDER BY ID DESC LIMIT 1) l ON true " +
            "WHERE t.SALE_ID = @saleID";

        // The card number is masked down to its last four digits.
        private const string CREDIT_CARD_PAYMENTS_SQL =
            "SELECT ID, SALE_ID, AMT AS CHARGE_AMT, " +
            "COALESCE(repeat('X', greatest(length(CARD_NBR) - 4, 0)) || right(CARD_NBR, 4), '') AS CREDIT_CARD_NBR, " +
            "COALESCE(NAME, '') AS CARDHOLDER_NAME, ACTION_CODE AS ACTION_CD, APPROVAL_CODE AS AUTH_NBR " +
            "FROM SALE_PAYMENT WHERE SALE_ID = @saleID AND PAYMENT_TYP_ID = 2 AND DELETED_IND = 0 ORDER BY ITEM_NUM, ID";

        /// <summary>
        /// Answers of one owner, identified by id plus type code, in the order they were inserted.
        /// </summary>
        private const string ANSWERS_SQL =
            "SELECT ID, INDV_ORG_ID, INDV_ORG_TYP_CD, QUESTION_ID, TEXT FROM ANSWER " +
            "WHERE INDV_ORG_ID = @indvOrgID AND INDV_ORG_TYP_CD = @indvOrgTypCD ORDER BY ID";

        /// <summary>
        /// Items of one ticket ordered by item number, with ID breaking ties; rows are returned
        /// whatever their DELETED_IND.
        /// </summary>
        private const string ITEMS_SQL = "SELECT * FROM ITEM WHERE TICKET_ID = @ticketID ORDER BY ITEM_NUMBER, ID";

        /// <summary>
        /// Items are sorted by ticket position first, so they group by ticket in the same order
        /// that TICKETS_SQL returns the tickets.
        /// </summary>
        private const string ITEMS_PER_SALE_SQL =
            "SELECT i.* FROM ITEM i JOIN TICKET t ON t.ID = i.TICKET_ID WHERE t.SALE_ID = @saleID " +
            "ORDER BY t.TICKET_POSITION, i.ITEM_NUMBER, i.ID";

        /// <summary>
        /// Every payment row of the sale, without the payment-type and DELETED_IND filters of
        /// CREDIT_CARD_PAYMENTS_SQL.
        /// </summary>
        private const string PAYMENTS_SQL = "SELECT * FROM SALE_PAYMENT WHERE SALE_ID = @saleID ORDER BY ITEM_NUM, ID";

        /// <summary>
        /// A select-list fragment spliced into two queries: it refers to the alias w, so it works
        /// only where WIRE_OUT_INFO is aliased w. It takes the newest FLCON comment stored against
        /// the ticket with type code 'A', or null when there is none, and its trailing space keeps
        /// the concatenated SQL well formed.
        /// </summary>
        private const string FLORIST_CONTACT_SQL =
            "(SELECT TEXT FROM COMMENTS c WHERE c.INDV_ORG_ID = w.TICKET_ID AND c.INDV_ORG_TYP_CD = 'A' " +
            "AND c.COMMENT_TYP_CD = 'FLCON' ORDER BY c.ID DESC LIMIT 1) AS FLORIST_CONTACT ";

        // The wire-out info as it was stored with the sale.
        private const string WIRE_OUT_INFO_SQL =
            "SELECT w.*, " + FLORIST_CONTACT_SQL + "FROM WIRE_OUT_INFO w WHERE w.TICKET_ID = @ticketID";

        // The wire order as it stands now: delivery date, occasion and recipient come from the ticket.
        private const string WIRE_ORDER_INFO_SQL =
            "SELECT w.TICKET_ID, w.WIRE_SERVICE_ID, w.AUTO_FORWARDING, w.PHONED_IN, w.WIRE_EXCHANGE_RATE, w.SENDING_FLORIST, " +
            "w.FILLING_FLORIST, w.EMP_ID, w.PRIORITY_CODE, w.FIRST_PRODUCT_ID, w.FIRST_PRODUCT_CODE, w.FIRST_PRODUCT_DESC, " +
            "w.SECOND_PRODUCT_ID, w.SECOND_PRODUCT_CODE, w.SECOND_PRODUCT_DESC, w.PRICE, w.FLORIST_INFO, " + FLORIST_CONTACT_SQL + ", " +
            "COALESCE(t.DELIV_DATE, w.DELIV_DATE) AS DELIV_DATE, COALESCE(r.NAME, w.RECIPIENT_NAME) AS RECIPIENT_NAME, " +
            "COALESCE(t.OCCASION_ID, w.OCCASION_ID) AS OCCASION_ID " +
            "FROM WIRE_OUT_INFO w JOIN TICKET t ON t.ID = w.TICKET_ID LEFT JOIN RECIPIENT r ON r.ID = t.RECIPIENT_ID " +
            "WHERE w.TICKET_ID = @ticketID";

        /// <summary>
        /// At most one MSG row, because MSG_ID is matched exactly; an unknown id gives an empty
        /// DataSet.
        /// </summary>
        private const string ATTACHED_WIRE_INFO_SQL =
            "SELECT SENDING_FLORIST, RECEIVING_FLORIST, SYSTEM_MSG_TYP_ID, ORDER_PRICE_AMT, RECONCILE_STATUS_CD, " +
            "WIRE_EXCHANGE_RATE, WIRE_SERVICE_ID, IDLS_STATUS_NBR, FLORIST_INFO FROM MSG WHERE MSG_ID = @msgID";

        private const string SALE_SQL = "SELECT * FROM SALE WHERE ID = @saleID";

        /// <summary>
        /// Comments of one owner and one comment type, oldest first.
        /// </summary>
        private const string COMMENTS_SQL =
            "SELECT ID, INDV_ORG_ID, INDV_ORG_TYP_CD, COMMENT_TYP_CD, DATETIME, TEXT FROM COMMENTS " +
            "WHERE INDV_ORG_ID = @indvOrgID AND INDV_ORG_TYP_CD = @indvOrgTypCD AND COMMENT_TYP_CD = @commentTypCD ORDER BY ID";

        /// <summary>
        /// All addresses of the owner, oldest first. City, state and postal code are coalesced to
        /// empty strings so those columns are never null, while ADDRESS and COUNTRY_ABBREV can be.
        /// </summary>
        private const string ADDRESS_SQL =
            "SELECT ADDRESS, DESCRIPTION, COALESCE(CITY_NAME, '') AS CITY_NAME, COALESCE(STATE_PROV_ABBREV, '') AS STATE_PROV_ABBREV, " +
            "COUNTRY_ABBREV, COALESCE(POSTAL_CODE, '') AS POSTAL_CODE, VERIFIED_IND, LATITUDE, LONGITUDE, FIRM_NAME " +
            "FROM ADDRESS WHERE INDV_ORG_ID = @indvOrgID AND INDV_ORG_TYP_CD = @indvOrgTypCD ORDER BY ID";

        /// <summary>
        /// All phone numbers of the owner, oldest first, whereas RECIPIENT_SQL keeps only the
        /// newest one.
        /// </summary>
        private const string PHONE_SQL =
            "SELECT PHONE_NBR FROM PHONE WHERE INDV_ORG_ID = @indvOrgID AND INDV_ORG_TYP_CD = @indvOrgTypCD ORDER BY ID";

        // TABLE_REF names the table the ID belongs to: REC for a phoned-in (received) order.
        private const string PHONED_ORDER_INFO_SQL =
            "SELECT p.ID, p.SENDING_INDV_ORG_ID, p.RECIPIENT_NAME, p.REQ_DELIVERY_DATE, p.ORDER_PRICE_AMT, p.OCCASION_ID, " +
            "COALESCE(w.ABBR, '') AS WIRE_SERVICE_ABBR, p.RECONCILE_STATUS, p.FLORIST_CONTACT, p.FLORIST_INFO, p.WIRE_EXCHANGE_RATE, " +
            "'REC' AS TABLE_REF FROM PHONED_IN_ORDER p LEFT JOIN WIRE_SERVICE w ON w.WIRE_SERVICE_ID = p.WIRE_SERVICE_ID " +
            "WHERE p.TICKET_ID = @ticketID ORDER BY p.ID";

        /// <summary>
        /// Sale change status codes: the sale may be changed; it is a completed POS sale of another
        /// terminal or session, so it may only be viewed here; it is cancelled.
        /// </summary>
        public const int SALE_CHANGE_ALLOWED = 1;
        /// <summary>
        /// These values must match the literals 2 and 3 written into the CASE of
        /// SALE_CHANGE_STATUS_SQL; changing one side alone breaks GetSaleChangeStatus.
        /// </summary>
        public const int SALE_CHANGE_OTHER_POS_SESSION = 2;
        public const int SALE_CHANGE_CANCELLED = 3;

        /// <summary>
        /// CASE branches are tested in order, so a cancelled sale (status 4) gives 3 even when it
        /// is another terminal's POS sale. The other-session branch needs the caller's posIND to be
        /// 1, the sale to be a POS sale with status 2, and its terminal or session to differ. IS
        /// DISTINCT FROM counts a null terminal or session on the sale as different. Example:
        /// terminals 7 and 7 match but sessions 12 and 13 differ, so the result is 2.
        /// </summary>
        private const string SALE_CHANGE_STATUS_SQL =
            "SELECT CASE WHEN SALE_STATUS_ID = 4 THEN 3 " +
            "WHEN @posIND = 1 AND COALESCE(POS_IND, 0) = 1 AND SALE_STATUS_ID = 2 " +
            " AND (POS_TERMINAL_ID IS DISTINCT FROM @posTerminalID OR POS_SESSION_ID IS DISTINCT FROM @posSessionID) THEN 2 " +
            "ELSE 1 END FROM SALE WHERE ID = @saleID";

        /// <summary>
        /// The inner join to EMPLOYEE drops delivery statuses whose EMP_ID matches no employee, so
        /// the row returned is the newest delivery status that has a driver; a ticket with none
        /// gives no row.
        /// </summary>
        private const string DELIVERY_DRIVER_SQL =
            "SELECT concat_ws(' ', e.FIRST_NAME, e.LAST_NAME) AS NAME FROM TICKET_STATUS s JOIN EMPLOYEE e ON e.EMPLOYEE_ID = s.EMP_ID " +
            "WHERE s.TICKET_ID = @ticketID AND s.STATUS_TYP = 'D' ORDER BY s.ID DESC LIMIT 1";

        // The sale's latest POS transaction (POS_TRANSACTION of 11_pos.sql) with its session's Z-out.
        private const string POS_TRANSACTION_SQL =
            "SELECT 1 AS AUTHORIZED, t.ID AS POS_TRANSACTION_ID, t.POS_SESSION_ID, s.Z_OUT_AMT AS ZOUT_AMT " +
            "FROM POS_TRANSACTION t JOIN POS_SESSION s ON s.ID = t.POS_SESSION_ID WHERE t.SALE_ID = @saleID " +
            "ORDER BY t.TRANSACTION_DATETIME DESC, t.ID DESC LIMIT 1";

        /// <summary>
        /// One standing-order row by id, returned with all its columns.
        /// </summary>
        private const string STANDING_ORDER_SQL = "SELECT * FROM STANDING_ORDER WHERE ID = @standingOrderID";

        // Out of country: the florist's country is not the shop's (the HomeCountry setting, US by default).
        private const string OUT_OF_COUNTRY_SQL =
            "SELECT (CASE WHEN COUNTRY_ABBREV IS NULL THEN NULL WHEN upper(COUNTRY_ABBREV) = upper(COALESCE(" +
            "(SELECT SETTING_VALUE FROM CONFIG_SETTING WHERE NAME = 'HomeCountry'), 'US')) THEN 0 ELSE 1 END)::smallint AS OUT_OF_COUNTRY, " +
            "STATE_PROV FROM FLORIST WHERE MEMBER_CODE = @memberCode";

        /// <summary>
        /// Case-insensitive match on the wire service abbreviation. The result can be no row, or
        /// more than one row if the product has several codes for that service.
        /// </summary>
        private const string PROD_CODE_SQL =
            "SELECT c.CODE FROM WIRE_PRODUCT_CODE c JOIN WIRE_SERVICE w ON w.WIRE_SERVICE_ID = c.WIRE_SERVICE_ID " +
            "WHERE c.PRODUCT_ID = @prodID AND upper(w.ABBR) = upper(@wireAbbr)";

        /// <summary>
        /// Every method here uses the Database set by this constructor.
        /// </summary>
        public GetSaleDataAccess() : base(Database.Mercury)
        {
        }

        public RecipientDataSet GetRecipient(int recipientID)
        {
            return (RecipientDataSet)Fill(new RecipientDataSet(), RECIPIENT_SQL, "@recipientID", recipientID);
        }

        public TicketDataSet GetTickets(int saleID)
        {
            return (TicketDataSet)Fill(new TicketDataSet(), TICKETS_SQL, "@saleID", saleID);
        }

        /// <summary>
        /// The status of every ticket of a sale. The client passes the sale id as ticketID.
        /// </summary>
        public TicketStatusDataSet GetTicketStatus(int ticketID)
        {
            // The argument is bound to @saleID, so it is compared with TICKET.SALE_ID; a sale
            // without tickets gives an empty DataSet.
            return (TicketStatusDataSet)Fill(new TicketStatusDataSet(), TICKET_STATUS_SQL, "@saleID", ticketID);
        }

        /// <summary>
        /// Logs a delivery status for every ticket of a sale (the client passes the sale id as
        /// ticketID); returns the number of tickets.
        /// </summary>
        public int SaveTicketStatus(int ticketID, int deliveryStatus, DateTime deliveryDate)
        {
            // ExecuteNonQuery returns the number of inserted rows, which is one per ticket of the
            // sale. For example, a sale with 3 tickets gives 3, and a sale id with no tickets
            // gives 0. A ticket with no earlier delivery status gets a null route and driver, and
            // deliveryDate becomes the DeliveryDate that TICKET_STATUS_SQL then reports.
            return DataAccess.ExecuteNonQuery(Database, CommandType.Text, SAVE_TICKET_STATUS_SQL,
                DataAccess.CreateParameter(Database, "@saleID", ticketID),
                DataAccess.CreateParameter(Database, "@deliveryStatus", deliveryStatus),
                DataAccess.CreateParameter(Database, "@deliveryDate", deliveryDate));
        }

        public CreditCardPaymentDataSet GetCreditCardPayments(int saleID)
        {
            // The masking in SQL works like this: a 16-digit number becomes 12 X's followed by its
            // last four digits. A 3-character number gets greatest(-1, 0) = 0 X's and is returned
            // whole, and a null number becomes ''.
            return (CreditCardPaymentDataSet)Fill(new CreditCardPaymentDataSet(), CREDIT_CARD_PAYMENTS_SQL, "@saleID", saleID);
        }

        public AnswerDataSet GetAnswers(int indvOrgID, string indvOrgTypCD)
        {
            return (AnswerDataSet)Fill(new AnswerDataSet(), ANSWERS_SQL, "@indvOrgID", indvOrgID, "@indvOrgTypCD", indvOrgTypCD);
        }

        public ItemDataSet GetItems(int ticketID)
        {
            return (ItemDataSet)Fill(new ItemDataSet(), ITEMS_SQL, "@ticketID", ticketID);
        }

        public ItemDataSet GetItemsPerSale(int saleID)
        {
            return (ItemDataSet)Fill(new ItemDataSet(), ITEMS_PER_SALE_SQL, "@saleID", saleID);
        }

        public PaymentDataSet GetPayments(int saleID)
        {
            return (PaymentDataSet)Fill(new PaymentDataSet(), PAYMENTS_SQL, "@saleID", saleID);
        }

        public WireTicketDataSet GetWireOutInfo(int ticketID)
        {
            // Returns the wire-out values as they were stored; compare GetWireOrderInfo.
            return (WireTicketDataSet)Fill(new WireTicketDataSet(), WIRE_OUT_INFO_SQL, "@ticketID", ticketID);
        }

        public WireTicketDataSet GetWireOrderInfo(int ticketID)
        {
            // The inner join to TICKET means wire info whose ticket row is missing gives no row
            // here, although GetWireOutInfo would still return it. Delivery date, occasion and
            // recipient name fall back to the stored wire values only when the ticket's values are
            // null.
            return (WireTicketDataSet)Fill(new WireTicketDataSet(), WIRE_ORDER_INFO_SQL, "@ticketID", ticketID);
        }

        public GetAttachedWireInInfoDataSet GetAttachedWireInfo(int msgID)
        {
            return (GetAttachedWireInInfoDataSet)Fill(new GetAttachedWireInInfoDataSet(), ATTACHED_WIRE_INFO_SQL, "@msgID", msgID);
        }

        public SaleDataSet GetSale(int saleID)
        {
            return (SaleDataSet)Fill(new SaleDataSet(), SALE_SQL, "@saleID", saleID);
        }

        public CALBETEC.Mercury.Common.CommentsDataSet GetComments(int indvOrgID, char indvOrgTypCD, string CommentTypCD)
        {
            // The char code is passed as a string, so the parameter is text like the other
            // INDV_ORG_TYP_CD values used in this class.
            return (CALBETEC.Mercury.Common.CommentsDataSet)Fill(new CALBETEC.Mercury.Common.CommentsDataSet(), COMMENTS_SQL,
                "@indvOrgID", indvOrgID, "@indvOrgTypCD", indvOrgTypCD.ToString(), "@commentTypCD", CommentTypCD);
        }

        public AddressDataSet GetAddress(int recipientID, string orgType)
        {
            // Despite its name, recipientID is bound to INDV_ORG_ID, so any owner of the orgType
            // can be read.
            return (AddressDataSet)Fill(new AddressDataSet(), ADDRESS_SQL, "@indvOrgID", recipientID, "@indvOrgTypCD", orgType);
        }

        public PhoneDataSet GetPhone(int recipientID, string orgType)
        {
            return (PhoneDataSet)Fill(new PhoneDataSet(), PHONE_SQL, "@indvOrgID", recipientID, "@indvOrgTypCD", orgType);
        }

        public GetOEPhonedOrderInfoDataSet GetPhonedOrderInfo(int ticketID)
        {
            // Every phoned-in order of the ticket, oldest first; WIRE_SERVICE_ABBR is '' when the
            // wire service is unknown.
            return (GetOEPhonedOrderInfoDataSet)Fill(new GetOEPhonedOrderInfoDataSet(), PHONED_ORDER_INFO_SQL, "@ticketID", ticketID);
        }

        /// <summary>
        /// Whether the sale may be changed from this POS terminal and session: one of the
        /// SALE_CHANGE_* codes. An unknown sale is an error.
        /// </summary>
        public int GetSaleChangeStatus(int saleID, int posIND, int posTerminal_ID, int posSession_ID)
        {
            // ExecuteScalar takes the first column of the first row; an unknown sale id yields no
            // row.
            object status = DataAccess.ExecuteScalar(Database, CommandType.Text, SALE_CHANGE_STATUS_SQL,
                DataAccess.CreateParameter(Database, "@saleID", saleID),
                DataAccess.CreateParameter(Database, "@posIND", posIND),
                DataAccess.CreateParameter(Database, "@posTerminalID", posTerminal_ID),
                DataAccess.CreateParameter(Database, "@posSessionID", posSession_ID));
            // Both null and DBNull are handled so a missing sale is reported the same way
            // whichever the provider returns.
            if (status == null || status == DBNull.Value)
            {
                throw new MercuryException("Sale " + saleID + " does not exist.");
            }
            // Convert accepts whatever numeric type the provider returns for the CASE result.
            return Convert.ToInt32(status);
        }

        /// <summary>
        /// The driver of the ticket's latest delivery.
        /// </summary>
        public DeliveryDriverDataSet GetDeliveryDriver(int ticketID)
        {
            return (DeliveryDriverDataSet)Fill(new DeliveryDriverDataSet(), DELIVERY_DRIVER_SQL, "@ticketID", ticketID);
        }

        public POSTransactionDataSet GetPOSTransactionForSale(int saleID)
        {
            // At most one row, the newest transaction by time and then by id, with AUTHORIZED
            // always 1; a sale without POS transactions gives an empty DataSet.
            return (POSTransactionDataSet)Fill(new POSTransactionDataSet(), POS_TRANSACTION_SQL, "@saleID", saleID);
        }

        public StandingOrderDataSet GetStandingOrderTemplate(int standingOrderID)
        {
            return (StandingOrderDataSet)Fill(new StandingOrderDataSet(), STANDING_ORDER_SQL, "@standingOrderID", standingOrderID);
        }

        public OutOfCountryAndStateProvDataSet GetOutOfCountryAndStateProv(string memberCode)
        {
            // OUT_OF_COUNTRY is null when the florist has no country, 0 when it equals HomeCountry
            // ignoring case, and 1 otherwise. Example: 'ca' with no HomeCountry setting is
            // compared as 'CA' against 'US', giving 1. An unknown member code gives no row.
            return (OutOfCountryAndStateProvDataSet)Fill(new OutOfCountryAndStateProvDataSet(), OUT_OF_COUNTRY_SQL, "@memberCode", memberCode);
        }

        public ProdCodeByIDAndWireTypeDataSet GetProdCodeByIDAndWireType(int prodID, string wireAbbr)
        {
            return (ProdCodeByIDAndWireTypeDataSet)Fill(new ProdCodeByIDAndWireTypeDataSet(), PROD_CODE_SQL, "@prodID", prodID, "@wireAbbr", wireAbbr);
        }

        /// <summary>
        /// Fills the typed DataSet with the rows of the query; nameValues are parameter names and values.
        /// </summary>
        private DataSet Fill(DataSet dataSet, string sql, params object[] nameValues)
        {
            // Integer division pairs the arguments, so a trailing odd element is ignored. For
            // example, ("@a", 1, "@b") builds a single parameter.
            IDbDataParameter[] parameters = new IDbDataParameter[nameValues.Length / 2];
            for (int i = 0; i < parameters.Length; i++)
            {
                // The even index holds the name and the next one holds the value. For example,
                // ("@indvOrgID", 5, "@indvOrgTypCD", "B") gives @indvOrgID = 5 at i = 0 and
                // @indvOrgTypCD = "B" at i = 1. A non-string name throws InvalidCastException.
                parameters[i] = DataAccess.CreateParameter(Database, (string)nameValues[2 * i], nameValues[2 * i + 1]);
            }
            // Callers cast the returned DataSet back to the typed DataSet class they passed in.
            return DataAccess.ExecuteDataset(Database, CommandType.Text, sql, dataSet, parameters);
        }
    }
}
