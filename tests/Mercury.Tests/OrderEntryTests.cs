using System;
using System.Data;
using System.Linq;
using System.Xml;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Components.OrderEntry;
using Xunit;

namespace CALBETEC.Mercury.Tests
{
    /// <summary>
    /// OrderEntryService, sale half: licensed jobs through the components, the others over SOAP.
    /// </summary>
    public class OrderEntryTests
    {
        private const string NS = "http://webservices.example/webservices/";
        /// <summary>
        /// Shared by all instances; Store() locks it because Random is not thread-safe.
        /// </summary>
        private static readonly Random _random = new Random();
        private readonly GetSaleDataAccess _get = new GetSaleDataAccess();
        private readonly SaveSaleDataAccess _save = new SaveSaleDataAccess();
        /// <summary>
        /// xUnit builds a new instance per test, so each test logs in with its own fresh employee.
        /// </summary>
        private readonly string _login = Db.Unique("oe");

        public OrderEntryTests()
        {
            Db.CreateEmployee(_login, "pw", "Olga", Db.Unique("Entry"));
        }

        [Fact]
        public void SaveSaleStoresEverythingAndCompletes()
        {
            int saleID = int.Parse(Call("GetNewID", "tableName", "SALE").InnerText);
            NewSale s = new NewSale(saleID, Store(), 2);
            // Items 20 + 30 and payments 10 + 40 both total 50, so the sale balances.
            s.Item(0, 20m).Item(1, 30m).Payment(1, 10m, null).Payment(2, 40m, null);
            s.Recipient(0, "Rosa " + saleID, "(555) 0101");
            s.Answer(7, "radio").Answer(8, "yes").CardRecipient(1, "Ann").CardRecipient(1, "Bob");
            SaveSaleResp resp = s.Save();

            Assert.Equal(saleID, resp.ID);
            // The payment of type 2 is what makes credit-card processing required.
            Assert.True(resp.isCreditCardProcessingRequired);
            // Tickets for printing are listed in ticket position order.
            Assert.Equal("<tickets><ticket ID=\"" + s.TicketIDs[0] + "\" /><ticket ID=\"" + s.TicketIDs[1] + "\" /></tickets>", resp.ticketIDsForPrintingXML);
            Assert.Equal(2L, Count("SELECT count(*) FROM TICKET WHERE SALE_ID = @id", saleID));
            Assert.Equal(2L, Count("SELECT count(*) FROM ITEM i JOIN TICKET t ON t.ID = i.TICKET_ID WHERE t.SALE_ID = @id", saleID));
            Assert.Equal(50m, Db.Scalar("CALBETEC", "SELECT sum(AMT) FROM SALE_PAYMENT WHERE SALE_ID = @id", "@id", saleID));
            // Answers are stored against the sale id with type code 'X', as NewSale.Answer writes
            // them.
            Assert.Equal(2L, Count("SELECT count(*) FROM ANSWER WHERE INDV_ORG_ID = @id AND INDV_ORG_TYP_CD = 'X'", saleID));
            // Both card recipients were added to ticket index 1, so they are counted on
            // TicketIDs[1].
            Assert.Equal(2L, Count("SELECT count(*) FROM COMMENTS WHERE INDV_ORG_ID = @id AND COMMENT_TYP_CD = 'MRECP'", s.TicketIDs[1]));

            Call("ChangeSaleStatus", "saleID", saleID, "saleStatus", 1);
            Assert.Equal(1, Db.Scalar("CALBETEC", "SELECT SALE_STATUS_ID FROM SALE WHERE ID = @id", "@id", saleID));
            Assert.Equal("false", Call("HasDeclinedCreditCards", "saleID", saleID).InnerText);
            // Marking the type-2 payment 'DE' is enough for the sale to count as having a declined
            // card.
            Db.Scalar("CALBETEC", "UPDATE SALE_PAYMENT SET ACTION_CODE = 'DE', AVS_RESPONSE = 'N' WHERE SALE_ID = @id AND PAYMENT_TYP_ID = 2", "@id", saleID);
            Assert.Equal("true", Call("HasDeclinedCreditCards", "saleID", saleID).InnerText);

            // Completing moves the sale to status 2 and reports each card's action and AVS codes.
            resp = _save.CompleteSale(saleID);
            Assert.Equal(1, resp.Response);
            Assert.Equal(2, Db.Scalar("CALBETEC", "SELECT SALE_STATUS_ID FROM SALE WHERE ID = @id", "@id", saleID));
            Assert.Contains("ACTION_CD=\"DE\" AVS_CD=\"N\"", resp.creditCardResponsesXML);
        }

        [Fact]
        public void SaveSaleRollsBackWholeAndErrorsAreReported()
        {
            int saleID = _save.GetNewID("SALE");
            NewSale s = new NewSale(saleID, Store(), 1).Item(0, 5m).Payment(1, 5m, null);
            ((ItemDataSet._ItemRow)s.Items._Item.Rows[0]).TICKET_ID = -77;
            Assert.ThrowsAny<Exception>(() => s.Save());
            // Not even the sale row survives, so the whole save runs as one unit.
            Assert.Equal(0L, Count("SELECT count(*) FROM SALE WHERE ID = @id", saleID));

            // An empty table name gives -1 rather than a fault.
            Assert.Equal("-1", Call("GetNewID", "tableName", "").InnerText);
            Assert.Equal(-1, _save.CompleteSale(saleID).ID);
            Assert.Throws<MercuryException>(() => _get.GetSaleChangeStatus(saleID, 0, 0, 0));
            Assert.Throws<MercuryException>(() => _save.ChangeSaleStatus(saleID, 1));
        }

        [Fact]
        public void SaleReadsBackAsSaved()
        {
            int driver = Db.CreateEmployee(Db.Unique("drv"), "pw", "Dan", "Driver");
            NewSale s = new NewSale(_save.GetNewID("SALE"), Store(), 2).Item(0, 20m).Item(0, 2m).Item(1, 30m)
                .Payment(2, 40m, "4111111111111111").Payment(1, 12m, null).Recipient(1, "Rosa", "555-0199");
            s.Answer(3, "web").Answer(4, "no").CardRecipient(0, "Ann").CardRecipient(0, "Bob");
            ((ItemDataSet._ItemRow)s.Items._Item.Rows[1]).ITEM_EXT_REF = Convert.ToInt32(Db.Scalar("CALBETEC",
                "INSERT INTO PRODUCT (STORE_ID, PROD_CODE, PRODUCT_STATEMENT_CATEGORY_ID) VALUES (1, @c, 4) RETURNING ID", "@c", Db.Unique("DLV")));
            s.Save();
            int saleID = s.SaleID;

            Assert.Equal(s.StoreID, ((SaleDataSet.SaleRow)_get.GetSale(saleID).Sale.Rows[0]).STORE_ID);
            TicketDataSet tickets = _get.GetTickets(saleID);
            Assert.Equal(new short[] { 1, 2 }, new[] { ((TicketDataSet.TicketRow)tickets.Ticket.Rows[0]).TICKET_POSITION, ((TicketDataSet.TicketRow)tickets.Ticket.Rows[1]).TICKET_POSITION });
            int recipientID = ((TicketDataSet.TicketRow)tickets.Ticket.Rows[1]).RECIPIENT_ID;
            Assert.Equal(2, _get.GetItems(s.TicketIDs[0])._Item.Rows.Count);
            // The POS receipt reads each item's statement category (its product's: 4 a delivery
            // charge) and each payment's processed flag, as the client does, without a null check.
            Assert.Equal(new[] { 0, 4, 0 }, _get.GetItemsPerSale(saleID)._Item.Cast<ItemDataSet._ItemRow>().Select(i => i.PRODUCT_STATEMENT_CATEGORY_ID));
            Assert.Equal(new short[] { 0, 0 }, _get.GetPayments(saleID).Payment.Cast<PaymentDataSet.PaymentRow>().Select(p => p.PROCESSED_IND));
            CreditCardPaymentDataSet.GetCreditCardPaymentsRow card = (CreditCardPaymentDataSet.GetCreditCardPaymentsRow)_get.GetCreditCardPayments(saleID).GetCreditCardPayments.Rows[0];
            // Only the last four digits survive: 16 digits become 12 X's and "1111".
            Assert.Equal("XXXXXXXXXXXX1111", card.CREDIT_CARD_NBR);
            Assert.Equal(40m, card.CHARGE_AMT);

            RecipientDataSet.RecipientRow recipient = (RecipientDataSet.RecipientRow)_get.GetRecipient(recipientID).Recipient.Rows[0];
            Assert.Equal("Rosa", recipient.NAME);
            // Springfield comes from the address NewSale.Recipient fills in.
            Assert.Equal("Springfield", recipient.CITY);
            Assert.Equal("Springfield", ((AddressDataSet.FindAddressesRow)_get.GetAddress(recipientID, "B").FindAddresses.Rows[0]).CITY_name);
            Assert.Equal("555-0199", ((PhoneDataSet.FindPhonesRow)_get.GetPhone(recipientID, "B").FindPhones.Rows[0]).phone_nbr);
            Assert.Equal(2, _get.GetComments(s.TicketIDs[0], 'A', "MRECP").GetComments.Rows.Count);
            Assert.Equal(2, _get.GetAnswers(saleID, "X").GetAnswers.Rows.Count);
            Assert.Equal(GetSaleDataAccess.SALE_CHANGE_ALLOWED, _get.GetSaleChangeStatus(saleID, 0, 0, 0));

            // A 'D' status row naming the employee is what ties a driver to the ticket.
            Db.Scalar("CALBETEC", "INSERT INTO TICKET_STATUS (TICKET_ID, STATUS_TYP, STATUS_ID, ROUTE, EMP_ID) VALUES (@t, 'D', 1, 'North', @e)", "@t", s.TicketIDs[0], "@e", driver);
            Assert.Equal("Dan Driver", ((DeliveryDriverDataSet.GetDelivDriverForTicketRow)_get.GetDeliveryDriver(s.TicketIDs[0]).GetDelivDriverForTicket.Rows[0]).NAME);
            // A ticket without such a row returns no driver rows, not an error.
            Assert.Equal(0, _get.GetDeliveryDriver(s.TicketIDs[1]).GetDelivDriverForTicket.Rows.Count);

            // One statement chains terminal, session and transaction inserts and returns the
            // session id for comparison.
            object session = Db.Scalar("CALBETEC", "WITH t AS (INSERT INTO POS_TERMINAL (HOST_NAME, NIC_ADDRESS) VALUES (@h, 'nic') RETURNING ID), " +
                "s AS (INSERT INTO POS_SESSION (POS_TERMINAL_ID, STORE_ID, Z_OUT_AMT) SELECT ID, 1, 12.5 FROM t RETURNING ID) " +
                "INSERT INTO POS_TRANSACTION (POS_SESSION_ID, POS_TRANSACTION_TYP_ID, EMP_ID, SALE_ID, STORE_ID) SELECT ID, 1, 1, @sale, 1 FROM s RETURNING POS_SESSION_ID",
                "@h", Db.Unique("host"), "@sale", saleID);
            POSTransactionDataSet.POSTransactionRow pos = (POSTransactionDataSet.POSTransactionRow)_get.GetPOSTransactionForSale(saleID).POSTransaction.Rows[0];
            Assert.Equal(session, pos.POS_SESSION_ID);
            // The session's Z_OUT_AMT is read back as ZOUT_AMT.
            Assert.Equal(12.5m, pos.ZOUT_AMT);
        }

        [Fact]
        public void GiftAndDebitCardsAreProcessed()
        {
            NewSale s = new NewSale(_save.GetNewID("SALE"), Store(), 1).Item(0, 60m)
                .Payment(8, 20m, "GC-1").Payment(8, 25m, "GC-2").Payment(5, 15m, null);
            SaveSaleResp resp = s.Save();
            Assert.True(resp.isGiftCardProcessingRequired);
            Assert.True(resp.isDebitCardProcessingRequired);
            Assert.Equal(2, Call("GetGiftCardInfo", "saleID", s.SaleID).GetElementsByTagName("GiftCard").Count);

            GiftCardResponseDataset answers = new GiftCardResponseDataset();
            // Item numbers 1 and 2 match the ITEM_NUM that NewSale.Payment gave the two gift-card
            // payments.
            answers.GiftCardResponses.AddGiftCardResponsesRow(s.SaleID, 1, "GC-1", "APPROVED");
            answers.GiftCardResponses.AddGiftCardResponsesRow(s.SaleID, 2, "GC-2", "APPROVED");
            Assert.True(_save.SaveGiftCardResponse(answers));
            Assert.Equal(0, _save.GetGiftCardInfo(s.SaleID).GiftCard.Rows.Count);
            GiftCardResponseDataset unknown = new GiftCardResponseDataset();
            unknown.GiftCardResponses.AddGiftCardResponsesRow(s.SaleID, 9, "GC-9", "APPROVED");
            // Item 9 matches no card on the sale, so the save reports false.
            Assert.False(_save.SaveGiftCardResponse(unknown));

            Assert.True(_save.SaveDebitCard(s.SaleID, "A123"));
            // A second approval code is refused and the first one stays, as the read below shows.
            Assert.False(_save.SaveDebitCard(s.SaleID, "A124"));
            Assert.Equal("A123", Db.Scalar("CALBETEC", "SELECT APPROVAL_CODE FROM SALE_PAYMENT WHERE SALE_ID = @id AND PAYMENT_TYP_ID = 5", "@id", s.SaleID));

            Db.Scalar("CALBETEC", "INSERT INTO GIFT_CARD_DESIGNER_ID (SALE_ID, GIFT_CARD_NUMBER) VALUES (@id, 'GC-3'), (@id, 'GC-4')", "@id", s.SaleID);
            Assert.True(_save.RemoveGiftCardDesignerIDs(s.SaleID));
            Assert.Equal(0L, Count("SELECT count(*) FROM GIFT_CARD_DESIGNER_ID WHERE SALE_ID = @id", s.SaleID));
        }

        [Fact]
        public void WireOrdersAreStoredAndLookedUp()
        {
            string filler = Db.Unique("F");
            string abbr = Db.Unique("W");
            int wireService = Convert.ToInt32(Db.Scalar("CALBETEC", "INSERT INTO WIRE_SERVICE (ABBR) VALUES (@a) RETURNING WIRE_SERVICE_ID", "@a", abbr));
            int msg1 = Msg(filler, null);
            int msg2 = Msg(filler, null);
            NewSale s = new NewSale(_save.GetNewID("SALE"), Store(), 2).Item(0, 50m).Item(1, 40m).Payment(1, 90m, null);
            s.Wire(0, filler, "Mrs Contact", wireService).Phoned(1, "Phoned Recipient", wireService);
            // Each call attaches one unattached message of that florist, newest first: ticket 0
            // takes msg2, ticket 1 takes msg1, and a third call finds none.
            Assert.True(_save.UpdateMsgTableTicketID(s.TicketIDs[0], filler));
            Assert.True(_save.UpdateMsgTableTicketID(s.TicketIDs[1], filler));
            Assert.False(_save.UpdateMsgTableTicketID(s.TicketIDs[1], filler));
            Assert.Equal(s.TicketIDs[1], Db.Scalar("CALBETEC", "SELECT TICKET_ID FROM MSG WHERE MSG_ID = @m", "@m", msg1));
            s.Save();

            WireTicketDataSet.WireOrderInfoRow wire = (WireTicketDataSet.WireOrderInfoRow)_get.GetWireOutInfo(s.TicketIDs[0]).WireOrderInfo.Rows[0];
            Assert.Equal(filler, wire.FILLING_FLORIST);
            Assert.Equal("Mrs Contact", wire.FLORIST_CONTACT);
            // The florist contact is also kept as an FLCON comment on the ticket.
            Assert.Equal("Mrs Contact", ((CommentsDataSet.GetCommentsRow)_get.GetComments(s.TicketIDs[0], 'A', "FLCON").GetComments.Rows[0]).TEXT);
            // Set directly since NewSale never gives tickets a delivery date.
            Db.Scalar("CALBETEC", "UPDATE TICKET SET DELIV_DATE = '2031-05-06' WHERE ID = @t", "@t", s.TicketIDs[0]);
            Assert.Equal(new DateTime(2031, 5, 6), ((WireTicketDataSet.WireOrderInfoRow)_get.GetWireOrderInfo(s.TicketIDs[0]).WireOrderInfo.Rows[0]).DELIV_DATE);
            Assert.Equal(filler, ((GetAttachedWireInInfoDataSet.GetAttachedWireInfoRow)_get.GetAttachedWireInfo(msg2).GetAttachedWireInfo.Rows[0]).RECEIVING_FLORIST);

            GetOEPhonedOrderInfoDataSet.GetOEPhonedOrderInfoRow phoned = (GetOEPhonedOrderInfoDataSet.GetOEPhonedOrderInfoRow)_get.GetPhonedOrderInfo(s.TicketIDs[1]).GetOEPhonedOrderInfo.Rows[0];
            Assert.Equal("Phoned Recipient", phoned.RECIPIENT_NAME);
            Assert.Equal(abbr, phoned.WIRE_SERVICE_ABBR);

            Db.Scalar("CALBETEC", "INSERT INTO FLORIST (MEMBER_CODE, STATE_PROV, COUNTRY_ABBREV) VALUES (@m, 'ON', 'CA')", "@m", filler);
            OutOfCountryAndStateProvDataSet.GetOutOfCountryAndStateProvRow florist = (OutOfCountryAndStateProvDataSet.GetOutOfCountryAndStateProvRow)_get.GetOutOfCountryAndStateProv(filler).GetOutOfCountryAndStateProv.Rows[0];
            // With the florist's country stored as 'CA', the lookup reports it as out of country.
            Assert.Equal(1, florist.OUT_OF_COUNTRY);
            Assert.Equal("ON", florist.STATE_PROV);
            Db.Scalar("CALBETEC", "INSERT INTO WIRE_PRODUCT_CODE VALUES (501, @w, 'XB-501')", "@w", wireService);
            // The wire service is matched even with the abbreviation lowercased.
            Assert.Equal("XB-501", ((ProdCodeByIDAndWireTypeDataSet.FindProdCodeByIDAndWireTypeRow)_get.GetProdCodeByIDAndWireType(501, abbr.ToLower()).FindProdCodeByIDAndWireType.Rows[0]).CODE);
        }

        [Fact]
        public void CancelRefundAndDeleteChangeOnlyWhatTheyMay()
        {
            NewSale original = new NewSale(_save.GetNewID("SALE"), Store(), 2).Item(0, 10m).Item(1, 20m).Payment(2, 30m, "4000000000000002");
            original.Save();
            Db.Scalar("CALBETEC", "UPDATE SALE_PAYMENT SET ACTION_CODE = 'AP' WHERE SALE_ID = @id", "@id", original.SaleID);
            NewSale refund = new NewSale(_save.GetNewID("SALE"), original.StoreID, 1).Item(0, -30m);
            refund.Save();
            int[] tickets = original.TicketIDs;

            // Positions {1, 1} repeat a position, so the refund is refused, directly and over
            // SOAP, and no ticket is marked.
            Assert.False(_save.RefundSale(original.SaleID, refund.SaleID, tickets, new[] { 1, 1 }));
            Assert.Equal("false", Call("RefundSale", "originalSaleID", original.SaleID, "refundSaleID", refund.SaleID,
                "ticketIDs", new RawXml("<int>" + tickets[0] + "</int><int>" + tickets[1] + "</int>"), "ticketPositions", new RawXml("<int>1</int><int>2</int>")).InnerText);
            Assert.Equal(0L, Count("SELECT count(*) FROM TICKET WHERE SALE_ID = @id AND REFUND_IND = 1", original.SaleID));
            Assert.True(_save.RefundSale(original.SaleID, refund.SaleID, tickets, new[] { 1, 2 }));
            Assert.Equal(2L, Count("SELECT count(*) FROM ITEM i JOIN TICKET t ON t.ID = i.TICKET_ID WHERE t.SALE_ID = @id AND i.CREDIT_SALE_ID IS NOT NULL", original.SaleID));
            // A second refund of the same tickets is refused once the items carry a
            // CREDIT_SALE_ID.
            Assert.False(_save.RefundSale(original.SaleID, refund.SaleID, tickets, new[] { 1, 2 }));

            Assert.True(_save.ReverseCreditCardsForSale(original.SaleID));
            Assert.Equal("RV", Db.Scalar("CALBETEC", "SELECT ACTION_CODE FROM SALE_PAYMENT WHERE SALE_ID = @id", "@id", original.SaleID));
            // An unknown sale gives false, not an exception.
            Assert.False(_save.ReverseCreditCardsForSale(-5));

            int msg = Msg(Db.Unique("F"), tickets[0]);
            // Cancelling sets status 4 and detaches messages attached to the sale's tickets; a
            // second cancel is refused.
            Assert.True(_save.CancelSale(original.SaleID, 1, 31, 41, 1));
            Assert.Equal(4, Db.Scalar("CALBETEC", "SELECT SALE_STATUS_ID FROM SALE WHERE ID = @id", "@id", original.SaleID));
            Assert.Equal(DBNull.Value, Db.Scalar("CALBETEC", "SELECT TICKET_ID FROM MSG WHERE MSG_ID = @m", "@m", msg));
            Assert.False(_save.CancelSale(original.SaleID, 0, 0, 0, 0));
            Assert.Equal(GetSaleDataAccess.SALE_CHANGE_CANCELLED, _get.GetSaleChangeStatus(original.SaleID, 0, 0, 0));

            // One bad id makes the call fail and leaves both tickets, so deletion is
            // all-or-nothing.
            Assert.False(_save.DeleteTickets(new[] { tickets[0], -1 }));
            Assert.Equal(2L, Count("SELECT count(*) FROM TICKET WHERE SALE_ID = @id", original.SaleID));
            Assert.True(_save.DeleteTickets(tickets));
            Assert.Equal(0L, Count("SELECT count(*) FROM TICKET WHERE SALE_ID = @id", original.SaleID));
        }

        [Fact]
        public void TicketStatusShowsDesignAndDelivery()
        {
            int designer = Db.CreateEmployee(Db.Unique("dsg"), "pw", "Dora", "Designer");
            NewSale s = new NewSale(_save.GetNewID("SALE"), Store(), 2).Item(0, 10m).Item(1, 20m);
            ((ItemDataSet._ItemRow)s.Items._Item.Rows[0]).DESIGNER_ID = designer;
            s.Save();

            TicketStatusDataSet status = _get.GetTicketStatus(s.SaleID);
            Assert.Equal(2, status.GetTicketStatus.Rows.Count);
            Assert.Equal("Assigned", ((TicketStatusDataSet.GetTicketStatusRow)status.GetTicketStatus.Rows[0]).DesignerStatus);
            Assert.Equal("Dora Designer", ((TicketStatusDataSet.GetTicketStatusRow)status.GetTicketStatus.Rows[0]).DesignerDesigner);
            Assert.Equal("Unassigned", ((TicketStatusDataSet.GetTicketStatusRow)status.GetTicketStatus.Rows[1]).DesignerStatus);

            // Re-saved as the client sends it, with the designer taken off: the item takes the null.
            ((ItemDataSet._ItemRow)s.Items._Item.Rows[0]).SetDESIGNER_IDNull();
            s.Save();
            Assert.Equal("Unassigned", ((TicketStatusDataSet.GetTicketStatusRow)_get.GetTicketStatus(s.SaleID).GetTicketStatus.Rows[0]).DesignerStatus);

            // The return value is the number of tickets updated: 2 here, 0 for a sale that doesn't
            // exist.
            Assert.Equal(2, _get.SaveTicketStatus(s.SaleID, 3, new DateTime(2030, 1, 2, 10, 0, 0)));
            foreach (TicketStatusDataSet.GetTicketStatusRow row in _get.GetTicketStatus(s.SaleID).GetTicketStatus.Rows)
            {
                Assert.Equal("3", row.DeliveryStatus);
                Assert.Equal(new DateTime(2030, 1, 2, 10, 0, 0), row.DeliveryDate);
                Assert.True(row.IsDeliveryDriverNull());
            }
            Assert.Equal(0, _get.SaveTicketStatus(-9, 3, DateTime.Now));
        }

        [Fact]
        public void StandingOrdersAreSavedAndRead()
        {
            string name = Db.Unique("Standing");
            StandingOrderDataSet template = new StandingOrderDataSet();
            // An ID of 0 inserts a new template; the saved id is then found by recipient name.
            template.StandingOrderTemplate.AddStandingOrderTemplateRow(0, 12, 3, 4, name, 1, 25m, "<sale/>");
            template.StandingOrderTemplate.AddStandingOrderTemplateRow(0, 12, 3, 4, name + "2", 1, 35m, "<sale/>");
            Assert.True(_save.SaveStandingOrderTemplate(template));
            int id = Convert.ToInt32(Db.Scalar("CALBETEC", "SELECT ID FROM STANDING_ORDER WHERE RECIPIENT_NAME = @n", "@n", name));
            Assert.Equal(25m, ((StandingOrderDataSet.StandingOrderTemplateRow)_get.GetStandingOrderTemplate(id).StandingOrderTemplate.Rows[0]).SALE_AMT);
            StandingOrderDataSet change = new StandingOrderDataSet();
            // A non-zero ID updates that template in place.
            change.StandingOrderTemplate.AddStandingOrderTemplateRow(id, 12, 3, 4, name, 2, 26m, "<sale ID=\"1\"/>");
            Assert.True(_save.SaveStandingOrderTemplate(change));
            Assert.Equal("<sale ID=\"1\"/>", ((StandingOrderDataSet.StandingOrderTemplateRow)_get.GetStandingOrderTemplate(id).StandingOrderTemplate.Rows[0]).ORDER_TEMPLATE);
            // An empty dataset saves nothing and returns false.
            Assert.False(_save.SaveStandingOrderTemplate(new StandingOrderDataSet()));

            StandingOrderScheduleDataSet schedule = new StandingOrderScheduleDataSet();
            StandingOrderScheduleDataSet.StandingOrderGetSchedulerDataRow row = schedule.StandingOrderGetSchedulerData.AddStandingOrderGetSchedulerDataRow(
                0, 12, 3, new DateTime(2030, 1, 1), new DateTime(2030, 12, 31), 1, 2, "2030-01-07");
            int scheduleID = _save.SaveStandingOrderSchedule(schedule);
            Assert.True(scheduleID > 0);
            row.DELIVERY_DATES = "2030-01-14";
            // Saving the same dataset again updates the schedule with the same id instead of
            // adding one.
            Assert.Equal(scheduleID, _save.SaveStandingOrderSchedule(schedule));
            Assert.Equal("2030-01-14", Db.Scalar("CALBETEC", "SELECT DELIVERY_DATES FROM STANDING_ORDER_SCHEDULE WHERE ID = @id", "@id", scheduleID));
            // An empty dataset yields -1.
            Assert.Equal(-1, _save.SaveStandingOrderSchedule(new StandingOrderScheduleDataSet()));
        }

        [Fact]
        public void TicketSearchAndDesignerAnalysisFilter()
        {
            int store = Store();
            // The store row is needed for STORE_NAME in search and analysis results.
            Db.Scalar("CALBETEC", "INSERT INTO STORE (STORE_ID, NAME) VALUES (@s, 'Search Shop')", "@s", store);
            int designer = Db.CreateEmployee(Db.Unique("dsg"), "pw", "Dina", Db.Unique("D"));
            string recipient = Db.Unique("Rec");
            NewSale a = new NewSale(_save.GetNewID("SALE"), store, 2).Item(0, 10m).Item(1, 20m).Recipient(1, recipient, null);
            a.Tickets.Ticket[0].DELIV_DATE = new DateTime(2032, 3, 4);
            a.Tickets.Ticket[1].DELIV_DATE = new DateTime(2032, 3, 4);
            ((ItemDataSet._ItemRow)a.Items._Item.Rows[0]).DESIGNER_ID = designer;
            a.Save();
            NewSale b = new NewSale(_save.GetNewID("SALE"), store, 1).Item(0, 30m);
            // Status 2, the status CompleteSale sets, is what compInd 1 selects.
            b.Sale.Sale[0].SALE_STATUS_ID = 2;
            b.Save();

            TicketSearchDataAccess search = new TicketSearchDataAccess();
            // Three tickets: two from sale a and one from sale b.
            Assert.Equal(3, Search(search, store, null, null, null, null, 0).TicketSearch.Rows.Count);
            TicketSearchDataset one = Search(search, store, recipient, null, null, null, 0);
            Assert.Equal(a.TicketIDs[1], one.TicketSearch[0].TICKET_ID);
            Assert.Equal("Search Shop", one.TicketSearch[0].STORE_NAME);
            // The "sale/position" form narrows the search to a single ticket.
            Assert.Equal(a.TicketIDs[1], Search(search, store, null, a.SaleID + "/2", null, null, 0).TicketSearch[0].TICKET_ID);
            Assert.Equal(b.TicketIDs[0], Search(search, store, null, null, 1, null, 0).TicketSearch[0].TICKET_ID);
            Assert.Equal(a.TicketIDs[1], Search(search, store, null, a.SaleID.ToString(), null, 1, 0).TicketSearch[0].TICKET_ID);
            // A max of 1 caps the rows; 0 leaves them uncapped.
            Assert.Equal(1, Search(search, store, null, null, null, null, 1).TicketSearch.Rows.Count);

            TicketSearchByDesignerDataAccess designs = new TicketSearchByDesignerDataAccess();
            TicketSearchByDesignerDataset assigned = designs.TicketSearchByDesigner(new DateTime(2032, 3, 4), null, store, null, 1, null, null, null);
            Assert.Equal(1, assigned.TicketSearchByDesigner.Rows.Count);
            Assert.Equal("Assigned", assigned.TicketSearchByDesigner[0].STATUS);
            Assert.Equal(a.TicketIDs[1], designs.TicketSearchByDesigner(null, null, store, a.SaleID + "/2", null, 1, null, null).TicketSearchByDesigner[0].TICKET_ID);
            DesignerAnalysisDataSet analysis = designs.GetDesignAnalysis(new DateTime(2032, 3, 4), store);
            Assert.Equal(2, analysis.DesignAnalysis.Rows.Count);
            Assert.Equal(1, analysis.DesignAnalysis[0].unassigned);
            Assert.Equal(1, analysis.DesignAnalysis[1].inProduction);
            Assert.Equal("Search Shop", analysis.DesignAnalysis[1].store_name);
        }

        [Fact]
        public void PaymentsAreAllocatedAndAbbreviationsExpanded()
        {
            NewSale s = new NewSale(_save.GetNewID("SALE"), Store(), 2).Item(0, 10m).Item(1, 15m);
            s.Tickets.Ticket[0].AMT = 10m;
            s.Tickets.Ticket[1].AMT = 15m;
            s.Save();
            AllocatedPayments[] payments = { Allocated(s.TicketIDs[0], 10m), Allocated(s.TicketIDs[1], 5m) };
            // The allocations total 15, so a stated 20 is refused, as is an allocation to unknown
            // ticket -3; AMT_PAID stays 0.
            Assert.False(_save.AllocatePayment(payments, 1, s.StoreID, s.SaleID, 20m));
            Assert.False(_save.AllocatePayment(new[] { Allocated(s.TicketIDs[0], 10m), Allocated(-3, 5m) }, 1, s.StoreID, s.SaleID, 15m));
            Assert.Equal(0m, Db.Scalar("CALBETEC", "SELECT sum(AMT_PAID) FROM TICKET WHERE SALE_ID = @id", "@id", s.SaleID));
            Assert.True(_save.AllocatePayment(payments, 1, s.StoreID, s.SaleID, 15m));
            // Ticket 0 receives its full 10 and is paid in full; ticket 1 has 5 of its 15.
            Assert.Equal(1, Convert.ToInt32(Db.Scalar("CALBETEC", "SELECT PAID_IN_FULL FROM TICKET WHERE ID = @id", "@id", s.TicketIDs[0])));
            Assert.Equal(5m, Db.Scalar("CALBETEC", "SELECT AMT_PAID FROM TICKET WHERE ID = @id", "@id", s.TicketIDs[1]));
            // The client sends AMT_PAID 0 with every save; the allocated amount stays.
            s.Tickets.Ticket[1].AMT_PAID = 0m;
            s.Save();
            Assert.Equal(5m, Db.Scalar("CALBETEC", "SELECT AMT_PAID FROM TICKET WHERE ID = @id", "@id", s.TicketIDs[1]));

            string shorthand = Db.Unique("FH");
            Db.Scalar("CALBETEC", "INSERT INTO ABBREVIATION (SHORTHAND, LONGHAND, FIRM_NAME, OCCASION_ID) VALUES (@s, 'Green Hills Funeral Home', 'Green Hills', 4)", "@s", shorthand);
            // Lowercasing the shorthand still finds it.
            XmlElement abbrev = Call("GetAbbrevDetail", "input", shorthand.ToLower());
            Assert.Equal("Green Hills Funeral Home", abbrev.GetElementsByTagName("LONGHAND")[0].InnerText);
            // A wrong password raises a SOAP fault rather than returning empty data.
            Assert.Throws<SoapFault>(() => Soap.Call("OrderEntryService", NS, "GetAbbrevDetail", _login, "wrong", "input", shorthand));
        }

        [Fact]
        public void InitializeAnswersAndLicensedMethodsRefuse()
        {
            // Initialize answers without credentials.
            Assert.Equal("1", Soap.Call("OrderEntryService", NS, "Initialize", null, null, new object[0]).InnerText);
            NewSale s = new NewSale(_save.GetNewID("SALE"), Store(), 1);
            s.Save();
            // GetSale is licensed, so the refusal comes back as an empty result.
            Assert.Null(Call("GetSale", "saleID", s.SaleID));
        }

        private XmlElement Call(string method, params object[] nameValues)
        {
            return Soap.Call("OrderEntryService", NS, method, _login, "pw", nameValues);
        }

        private static long Count(string sql, int id)
        {
            return Convert.ToInt64(Db.Scalar("CALBETEC", sql, "@id", id));
        }

        private static int Store()
        {
            lock (_random)
            {
                // The upper bound is exclusive; starting at 1000000 keeps random stores clear of
                // the fixed store 1.
                return _random.Next(1000000, int.MaxValue);
            }
        }

        private static int Msg(string receivingFlorist, int? ticketID)
        {
            // The ::int cast gives the parameter a type when ticketID is null.
            return Convert.ToInt32(Db.Scalar("CALBETEC", "INSERT INTO MSG (TICKET_ID, SYSTEM_MSG_TYP_ID, RECEIVING_FLORIST) VALUES (@t::int, 1, @f) RETURNING MSG_ID",
                "@t", ticketID, "@f", receivingFlorist));
        }

        private static AllocatedPayments Allocated(int ticketID, decimal amt)
        {
            AllocatedPayments payment = new AllocatedPayments();
            payment.TicketID = ticketID;
            payment.Amt = amt;
            return payment;
        }

        private static TicketSearchDataset Search(TicketSearchDataAccess search, int store, string recipient, string saleID, int? compInd, int? notAssignInd, int max)
        {
            return search.TicketSearch(store, null, null, null, null, recipient, null, null, saleID, null, null, null, null, compInd, null, null,
                null, null, null, null, null, notAssignInd, null, null, null, 0, max);
        }

        /// <summary>
        /// A sale as the client builds it: real sale and ticket ids, negative ids for the rest.
        /// </summary>
        private class NewSale
        {
            public readonly SaleDataSet Sale = new SaleDataSet();
            public readonly TicketDataSet Tickets = new TicketDataSet();
            public readonly ItemDataSet Items = new ItemDataSet();
            public readonly PaymentDataSet Payments = new PaymentDataSet();
            public readonly RecipientDataSet Recipients = new RecipientDataSet();
            public readonly WireTicketDataSet WireOut = new WireTicketDataSet();
            public readonly AnswerDataSet Answers = new AnswerDataSet();
            public readonly CommentsDataSet Cards = new CommentsDataSet();
            public readonly PhonedInOrderDataSet PhonedIn = new PhonedInOrderDataSet();
            public readonly int SaleID;
            public readonly int StoreID;
            public readonly int[] TicketIDs;
            /// <summary>
            /// One counter for every row kind, so each placeholder id (-1, -2, ...) is unique
            /// across the whole sale.
            /// </summary>
            private int _temp = -1;

            public NewSale(int saleID, int storeID, int tickets)
            {
                SaleID = saleID;
                StoreID = storeID;
                SaleDataSet.SaleRow sale = Sale.Sale.NewSaleRow();
                sale.ID = saleID;
                sale.CUST_ID = 1;
                sale.SALE_TYP_ID = 4;
                sale.SALE_STATUS_ID = 0;
                sale.STORE_ID = storeID;
                sale.SALE_DATE = DateTime.Now;
                Sale.Sale.AddSaleRow(sale);
                TicketIDs = new int[tickets];
                for (int i = 0; i < tickets; i++)
                {
                    TicketDataSet.TicketRow ticket = Tickets.Ticket.NewTicketRow();
                    // Ticket ids come from the real counter because the save keeps them as given.
                    ticket.ID = TicketIDs[i] = new SaveSaleDataAccess().GetNewID("TICKET");
                    ticket.SALE_ID = saleID;
                    ticket.TICKET_POSITION = (short)(i + 1);
                    Tickets.Ticket.AddTicketRow(ticket);
                }
            }

            public NewSale Item(int ticket, decimal amt)
            {
                ItemDataSet._ItemRow item = Items._Item.New_ItemRow();
                item.ID = _temp--;
                item.TICKET_ID = TicketIDs[ticket];
                // Item numbers run across the whole sale, not per ticket: Item(0).Item(0).Item(1)
                // numbers 1, 2, 3.
                item.ITEM_NUMBER = (short)(Items._Item.Rows.Count + 1);
                item.ITEM_TYP = "P";
                item.QUANTITY = 1;
                item.DESCRIPTION = "Roses";
                item.LINE_ITEM_AMT = amt;
                Items._Item.Add_ItemRow(item);
                return this;
            }

            public NewSale Payment(int type, decimal amt, string cardNumber)
            {
                PaymentDataSet.PaymentRow payment = Payments.Payment.NewPaymentRow();
                payment.ID = _temp--;
                payment.SALE_ID = SaleID;
                // Payment item numbers are 1-based in add order; gift-card responses refer to
                // them.
                payment.ITEM_NUM = Payments.Payment.Rows.Count + 1;
                payment.PAYMENT_TYP_ID = type;
                payment.AMT = amt;
                if (cardNumber != null)
                {
                    payment.CARD_NBR = cardNumber;
                }
                Payments.Payment.AddPaymentRow(payment);
                return this;
            }

            public NewSale Recipient(int ticket, string name, string phone)
            {
                RecipientDataSet.RecipientRow recipient = Recipients.Recipient.NewRecipientRow();
                recipient.ID = _temp--;
                recipient.NAME = name;
                recipient.CUST_ID = 1;
                recipient.TICKET_ID = TicketIDs[ticket];
                recipient.ADDRESS = "1 Main St";
                recipient.CITY = "Springfield";
                if (phone != null)
                {
                    recipient.PHONE = phone;
                }
                Recipients.Recipient.AddRecipientRow(recipient);
                return this;
            }

            public NewSale Answer(int question, string text)
            {
                Answers.GetAnswers.AddGetAnswersRow(_temp--, SaleID, "X", question, text);
                return this;
            }

            public NewSale CardRecipient(int ticket, string name)
            {
                Cards.GetComments.AddGetCommentsRow(_temp--, TicketIDs[ticket], "A", "MRECP", DateTime.Now, name);
                return this;
            }

            public NewSale Wire(int ticket, string filler, string contact, int wireService)
            {
                WireTicketDataSet.WireOrderInfoRow wire = WireOut.WireOrderInfo.NewWireOrderInfoRow();
                wire.TICKET_ID = TicketIDs[ticket];
                wire.WIRE_SERVICE_ID = wireService;
                wire.FILLING_FLORIST = filler;
                wire.SENDING_FLORIST = "S-1";
                wire.FLORIST_CONTACT = contact;
                wire.PRICE = 50m;
                WireOut.WireOrderInfo.AddWireOrderInfoRow(wire);
                return this;
            }

            public NewSale Phoned(int ticket, string recipient, int wireService)
            {
                PhonedInOrderDataSet.PhonedInOrderRow phoned = PhonedIn.PhonedInOrder.NewPhonedInOrderRow();
                phoned.ID = _temp--;
                phoned.TICKET_ID = TicketIDs[ticket];
                phoned.RECIPIENT_NAME = recipient;
                phoned.REQ_DELIVERY_DATE = new DateTime(2031, 1, 1);
                phoned.SENDING_INDV_ORG_ID = "S-2";
                phoned.ORDER_PRICE_AMT = 40m;
                phoned.OCCASION_ID = 2;
                phoned.WIRE_SERVICE_ID = wireService;
                PhonedIn.PhonedInOrder.AddPhonedInOrderRow(phoned);
                return this;
            }

            public SaveSaleResp Save()
            {
                // Calling Save again sends the same datasets, which the tests use to re-save a
                // sale as the client would.
                return new SaveSaleDataAccess().SaveSale(Sale, Tickets, Items, Payments, Recipients, WireOut, Answers, Cards, PhonedIn);
            }
        }
    }
}
