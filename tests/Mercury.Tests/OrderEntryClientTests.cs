extern alias client;
using System;
using System.Globalization;
using Xunit;
using OrderEntryClient = client::CALBETEC.Mercury.Components.OrderEntryClient.OrderEntryClient;
using ClientException = client::CALBETEC.Mercury.Common.MercuryException;

namespace CALBETEC.Mercury.Tests
{
    /// <summary>
    /// OrderEntryClient against the running order-entry service. The client logs in as the
    /// system login its code names. The order-entry licence is refused, so licensed calls show
    /// the client's own handling of that answer; the service's unlicensed methods do real work.
    /// </summary>
    public class OrderEntryClientTests
    {
        private const string SALE_NS = "x-schema:msg_add_sale_xml_schema";
        /// <summary>
        /// Template of the error document the client returns in place of a refused dataset: {0} is
        /// the HRESULT, {1} the dataset name before " dataset is null.".
        /// </summary>
        private const string NULL_SET = "<error xmlns=\"x-schema:errorschema\" HRESULT=\"{0}\" DESCRIPTION=\"{1} dataset is null.\" />";
        private readonly OrderEntryClient _client;

        public OrderEntryClientTests()
        {
            // The client logs in as this system login, so the employee row must exist before the
            // client is constructed.
            Db.EnsureEmployee("SQUID_SYSTEM", "<PASSWORD>");
            _client = new OrderEntryClient();
        }

        [Fact]
        public void SaleEntryGetsRealIDsAndReportsTheRefusedSave()
        {
            Assert.Equal(1, _client.Initialize());
            int first = _client.GetNewID("SALE");
            Assert.True(first > 0);
            Assert.True(_client.GetNewID("SALE") > first); // other tests draw from the counter too

            string sale = "<sale xmlns=\"" + SALE_NS + "\" ID=\"" + first + "\" SALE_TYPE_ID=\"4\" STORE_ID=\"1\"><tickets><ticket TICKET_POSITION=\"1\">" +
                "<items><item ITEM_NUM=\"1\" AMT=\"5\"/></items></ticket></tickets><payments><payment PAYMENT_TYPE_ID=\"1\" AMT=\"5\"/></payments></sale>";
            // Both licensed save paths surface the refusal as a ClientException with ErrorID 9999
            // instead of returning a value.
            Assert.Equal(9999, Assert.Throws<ClientException>(() => _client.SaveSale(sale)).ErrorID);
            Assert.Equal(9999, Assert.Throws<ClientException>(() => _client.CompleteSaleExternally(first)).ErrorID);
        }

        [Fact]
        public void SaleConversionTakesTheDocumentElementAndWireOrdersWithoutDateOrFillingFlorist()
        {
            // Converted sales reach the refused save (9999); a failed conversion is a parse error.
            Assert.Equal(9999, Assert.Throws<ClientException>(() => _client.SaveSale("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + WireSale("", ""))).ErrorID);
            // A wire ticket with a filling florist but no delivery date still converts and reaches
            // the refused save.
            Assert.Equal(9999, Assert.Throws<ClientException>(() => _client.SaveSale(WireSale("", "<wire_out_info FILLING_FLORIST=\"F1\"/>"))).ErrorID);
            ClientException noFiller = Assert.Throws<ClientException>(() => _client.SaveSale(
                WireSale(" DELIVERY_DATE=\"2031-05-06\" OCCASION_CODE_ID=\"1\"", "<wire_out_info UPDATE_MSG_TABLE=\"1\" SENDING_FLORIST=\"S1\"/>")));
            // The conversion failure is carried as an inner exception, so the reason is read from
            // the base exception.
            Assert.Contains("no FILLING_FLORIST", noFiller.GetBaseException().Message);
        }

        [Fact]
        public void InputChecksRejectAMissingRequiredAttributeAndANegativeID()
        {
            ClientException noType = Assert.Throws<ClientException>(() => _client.SaveSale("<sale xmlns=\"" + SALE_NS + "\" STORE_ID=\"1\"/>"));
            // A sale without SALE_TYPE_ID fails the client's own input check, named by casting
            // ErrorID to the error code enum.
            Assert.Equal("OESERVICE_XML_PARSE_ERROR", ((client::CALBETEC.Mercury.Common.MercuryErrorCode)noType.ErrorID).ToString());
            // A response lacking SAVED_ITEM_NUM, GIFT_CARD_NUMBER and STATUS is rejected by the
            // client before any call.
            Assert.Throws<ClientException>(() => _client.SaveGiftCardResponse(
                "<gift_card_responses xmlns=\"x-schema:msg_gift_card_responses_xml_schema\"><response SALE_ID=\"1\"/></gift_card_responses>"));
            // The exception type for a negative sale ID isn't pinned, only the "Less than 1"
            // message.
            Assert.Contains("Less than 1", Assert.ThrowsAny<Exception>(() => _client.RefundSale(-1, 2, new[] { 1 }, new[] { 1 })).Message);
        }

        [Fact]
        public void SaleRetrievalReturnsErrorXmlWhenRefused()
        {
            // GetLastError is null before any call; after the refused GetSale it is "", so
            // returning error XML leaves no error text.
            Assert.Null(_client.GetLastError());
            Assert.Equal(string.Format(NULL_SET, 9999, "Sale"), _client.GetSale("<sale ID=\"" + NewSale() + "\"/>"));
            Assert.Equal("", _client.GetLastError());
        }

        [Fact]
        public void SaleMaintenanceChangesStatusAndFindsDeclinedCards()
        {
            int saleID = NewSale();
            _client.ChangeSaleStatus(saleID, 1);
            Assert.Equal(1, Db.Scalar("CALBETEC", "SELECT SALE_STATUS_ID FROM SALE WHERE ID = @id", "@id", saleID));
            Assert.False(_client.HasDeclinedCreditCards(saleID));
            Db.Scalar("CALBETEC", "INSERT INTO SALE_PAYMENT (SALE_ID, ITEM_NUM, PAYMENT_TYP_ID, AMT, ACTION_CODE) VALUES (@id, 1, 2, 9, 'DE')", "@id", saleID);
            Db.Scalar("CALBETEC", "INSERT INTO SALE_PAYMENT (SALE_ID, ITEM_NUM, PAYMENT_TYP_ID, AMT, ACTION_CODE) VALUES (@id, 2, 2, 3, 'AP')", "@id", saleID);
            Assert.True(_client.HasDeclinedCreditCards(saleID));
            // A successful cancel comes back as an error element with HRESULT 1 and no
            // description.
            Assert.Equal("<error xmlns=\"x-schema:errorschema\" HRESULT=\"1\" />",
                _client.CancelSale("<sale SALE_ID=\"" + saleID + "\" POS_IND=\"0\" POS_TERMINAL_ID=\"0\" POS_SESSION_ID=\"0\" DELETE_REC_MSG=\"0\"/>"));
        }

        [Fact]
        public void GiftCardInfoListsTheUnprocessedCards()
        {
            int saleID = NewSale();
            Db.Scalar("CALBETEC", "INSERT INTO GIFT_CARD (SALE_ID, ITEM_NUM, NUMBER, AMOUNT, TYPE, STORE_ID) VALUES (@id, 1, '6001', 20, 'A', 1), (@id, 2, '6002', 30, 'A', 1), (@id, 3, '6003', 40, 'A', 1)", "@id", saleID);
            // Only the third card is marked processed, so it alone must be missing from the
            // result.
            Db.Scalar("CALBETEC", "UPDATE GIFT_CARD SET PROCESSED = 1 WHERE SALE_ID = @id AND ITEM_NUM = 3", "@id", saleID);
            string cards = _client.GetGiftCardInfo(saleID);
            Assert.Contains("6001", cards);
            Assert.Contains("6002", cards);
            Assert.DoesNotContain("6003", cards);
            // With well-formed input the licensed save answers false rather than throwing.
            Assert.False(_client.SaveGiftCardResponse("<gift_card_responses xmlns=\"x-schema:msg_gift_card_responses_xml_schema\"><response SALE_ID=\"" + saleID +
                "\" SAVED_ITEM_NUM=\"1\" GIFT_CARD_NUMBER=\"6001\" STATUS=\"A\"/></gift_card_responses>"));
        }

        [Fact]
        public void PosTerminalsReturnErrorXmlWhenRefused()
        {
            Assert.Equal(string.Format(NULL_SET, 9999, "POSTerminalList"), _client.GetPOSTerminalList());
            // The HRESULT differs per method (9999 here, 21 for the terminal), so each method's
            // code is asserted on its own.
            Assert.Equal(string.Format(NULL_SET, 21, "POSTerminal"), _client.GetPOSTerminal("<pos_terminal HOST_NAME=\"h\" NIC_ADDRESS=\"n\"/>"));
        }

        [Fact]
        public void PosSessionHistoryReturnsErrorXmlWhenRefused()
        {
            Assert.Equal(string.Format(NULL_SET, 21, "POSSessionHistory"), _client.GetPOSSessionHistory("<pos_session POS_SESSION_ID=\"1\"/>"));
        }

        [Fact]
        public void ReceiptReturnsErrorXmlWhenRefused()
        {
            Assert.Equal(string.Format(NULL_SET, 9999, "POSReceipt"), _client.GetPOSReceipt("<receipt POS_TRANSACTION_ID=\"1\" SALE_ID=\"0\" POS_SESSION_ID=\"0\"/>"));
        }

        [Fact]
        public void StandingOrderTemplateSaveIsRefused()
        {
            Assert.False(_client.SaveStandingOrderTemplate("<standing_order STANDING_ORDER_ID=\"1\" CUST_ID=\"1\" STORE_ID=\"1\">" +
                "<ticket DELIVERY_ZONE_ID=\"1\"/><recipient NAME=\"Rosa\"/><payment PAYMENT_TYPE_ID=\"1\" AMT=\"20\"/></standing_order>"));
            // The outcome is the same whether or not the recipient has a NAME.
            Assert.False(_client.SaveStandingOrderTemplate("<standing_order STANDING_ORDER_ID=\"1\" CUST_ID=\"1\" STORE_ID=\"1\">" +
                "<ticket DELIVERY_ZONE_ID=\"1\"/><recipient/><payment PAYMENT_TYPE_ID=\"1\" AMT=\"20\"/></standing_order>"));
        }

        [Fact]
        public void PriorOpeningBalanceAmountIsWrittenWithAPointInAnyCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE writes decimals with a comma, so a point in the output shows the amount is
            // formatted culture-invariantly.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Contains("AMT=\"0.0\"", _client.GetPOSPriorOpeningBalanceAmt("<pos_opening_balance POS_TERMINAL_ID=\"1\"/>"));
            }
            finally
            {
                // Restored in finally so a failed assertion can't leave de-DE on the thread for
                // later tests.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TicketSearchAndStatusReturnErrorXmlWhenRefused()
        {
            Assert.Equal(string.Format(NULL_SET, 22, "TicketSearch"), _client.TicketSearch("<search StoreID=\"1\" OEInd=\"0\" MaxResultsInd=\"10\"/>"));
            Assert.Equal(string.Format(NULL_SET, 9999, "TicketStatus"), _client.GetTicketStatus("<ticket TICKET_ID=\"1\"/>"));
        }

        [Fact]
        public void AbbreviationsAreExpanded()
        {
            string shorthand = Db.Unique("hb");
            Db.Scalar("CALBETEC", "INSERT INTO ABBREVIATION (SHORTHAND, LONGHAND) VALUES (@s, 'Happy Birthday')", "@s", shorthand);
            string found = _client.GetAbbrevDetail("<abbreviation abbrev=\"" + shorthand + "\"/>");
            Assert.Contains("Happy Birthday", found);
            // A shorthand with no match yields an empty abbreviation element, not null or an
            // error.
            Assert.Equal("<abbreviation />", _client.GetAbbrevDetail("<abbreviation abbrev=\"" + Db.Unique("none") + "\"/>"));
        }

        private static string WireSale(string ticketAttributes, string wire)
        {
            return "<sale xmlns=\"" + SALE_NS + "\" ID=\"1\" SALE_TYPE_ID=\"4\" STORE_ID=\"1\"><tickets><ticket ID=\"1\" TICKET_POSITION=\"1\"" + ticketAttributes + ">" +
                "<items><item ITEM_NUM=\"1\" AMT=\"5\"/></items>" + wire + "</ticket></tickets></sale>";
        }

        private static int NewSale()
        {
            // ON CONFLICT DO NOTHING lets every test insert store 1 without failing on the second
            // run.
            Db.Scalar("CALBETEC", "INSERT INTO STORE (STORE_ID, NAME) VALUES (1, 'Main') ON CONFLICT DO NOTHING");
            // The new ID is 1000 above the current highest, e.g. max 5234 gives 6234.
            return Convert.ToInt32(Db.Scalar("CALBETEC",
                "INSERT INTO SALE (ID, CUST_ID, SALE_TYP_ID, STORE_ID, SALE_DATE) VALUES ((SELECT COALESCE(MAX(ID), 0) + 1000 FROM SALE), 0, 4, 1, now()) RETURNING ID"));
        }
    }
}
