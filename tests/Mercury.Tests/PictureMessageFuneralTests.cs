/*
 * These xUnit tests drive the picture and funeral SOAP services through Soap.Call, signing in each
 * time as a newly created employee. They also call MercuryMessageDataAccess in-process and check
 * that the message service refuses the same calls over SOAP. Each test first writes its own rows
 * with raw SQL through Db.Scalar. It then reads results back out of the returned XML with Rows and
 * Col, or checks the database directly. Random store and customer ids and Db.Unique names keep one
 * test's rows from matching another's queries. Param turns typed DataSets into the inner XML that
 * a SOAP parameter carries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Components.Funeral;
using CALBETEC.Mercury.Components.MercuryMessage;
using CALBETEC.Mercury.Components.Picture;
using Xunit;

namespace CALBETEC.Mercury.Tests
{
    /// <summary>
    /// PictureService and FuneralService over SOAP; MessageService behind its Direct licence check
    /// (MercuryMessageDataAccess in-process), and its refusal over SOAP.
    /// </summary>
    public class PictureMessageFuneralTests
    {
        /// <summary>
        /// Both Call and Param use this namespace, so the request elements and the serialized
        /// DataSet content share it.
        /// </summary>
        private const string Ns = "http://florist.example/webservices/";
        /// <summary>
        /// Random.Next excludes its upper bound, so every generated store or customer id lies
        /// between 100000 and 999999999.
        /// </summary>
        private static readonly Random random = new Random();

        /// <summary>
        /// One picture owner, a ticket typed "A", runs through attach, list, view, update, remove
        /// and the ticket's current picture in turn.
        /// </summary>
        [Fact]
        public void PicturesAreAttachedListedViewedUpdatedAndRemoved()
        {
            string login = NewLogin();
            int ticket = NewTicket(0, 0, null);
            // The owner DataSet holds one PICTURE row carrying only the ticket id and type. The
            // same DataSet is sent with both attachments.
            PictureDataSet owner = new PictureDataSet();
            PictureDataSet.PICTURERow row = owner.PICTURE.NewPICTURERow();
            row.INDV_ORG_ID = ticket;
            row.INDV_ORG_TYP_CD = "A";
            owner.PICTURE.AddPICTURERow(row);
            byte[] front = { 0xFF, 0xD8, 1, 2, 3 };
            // The (byte) cast wraps, so this is 9000 bytes cycling 0..255 (i = 300 gives 44). That
            // is enough to check a multi-kilobyte round trip through base64.
            byte[] back = Enumerable.Range(0, 9000).Select(i => (byte)i).ToArray();

            // The first attach answers with exactly one PICTURE row.
            Assert.Single(Rows(Call("PictureService", "AttachPicture", login, "pdAttach", Param(owner), "photo", Convert.ToBase64String(front),
                "wireCode", "FTD", "attachDisplayVal", "Front", "pictureType", "JPG", "count", 1), "PICTURE"));
            // The second attach returns every picture for the owner, and the test expects creation
            // order: Front, then Back.
            List<XmlElement> both = Rows(Call("PictureService", "AttachPicture", login, "pdAttach", Param(owner), "photo", Convert.ToBase64String(back),
                "wireCode", "FTD", "attachDisplayVal", "Back", "pictureType", "PNG", "count", 2), "PICTURE");
            Assert.Equal(new[] { "Front", "Back" }, both.Select(r => Col(r, "DISPLAY_VAL")));

            // The ids are taken by position, so this relies on GetPictureList returning the same
            // order as AttachPicture.
            List<XmlElement> list = Rows(Call("PictureService", "GetPictureList", login, "indvOrgId", ticket, "indvOrgTypCD", "A"), "PICTURE");
            int frontID = int.Parse(Col(list[0], "PICTURE_ID")), backID = int.Parse(Col(list[1], "PICTURE_ID"));
            // The ticket's PICTURE_ID follows the most recently attached picture.
            Assert.Equal(backID, TicketPicture(ticket));
            // ViewPicture's element text is base64, and it must decode to the exact 9000 bytes
            // that were sent.
            Assert.Equal(back, Convert.FromBase64String(Call("PictureService", "ViewPicture", login, "pictureID", backID).InnerText));

            // The update answers with the changed row, so the URL and transaction id are read from
            // the response rather than the database.
            XmlElement updated = Rows(Call("PictureService", "UpdatePictureUrl", login, "url", "http://pics.example/1", "clientTransID", "c1",
                "mnapiTransID", "m1", "pictureID", frontID), "PICTURE")[0];
            Assert.Equal("http://pics.example/1", Col(updated, "URL"));
            Assert.Equal("m1", Col(updated, "MNAPI_TRANS_ID"));
            Assert.Equal("1", Col(Rows(Call("PictureService", "UpdateSentIndicator", login, "sentInd", 1, "pictureID", frontID), "PICTURE")[0], "SENT_IND"));

            // GetPictureInfo's content is sent back unchanged as the pdRemove parameter. RawXml
            // passes it through without re-serializing.
            XmlElement backInfo = Call("PictureService", "GetPictureInfo", login, "pictureID", backID);
            List<XmlElement> left = Rows(Call("PictureService", "RemovePicture", login, "pdRemove", new RawXml(backInfo.InnerXml)), "PICTURE");
            Assert.Equal(frontID.ToString(), Col(left.Single(), "PICTURE_ID"));
            // Once Back is removed, the ticket's picture falls back to the remaining Front.
            Assert.Equal(frontID, TicketPicture(ticket));
            // Call yields null here, which is how a missing picture shows up.
            Assert.Null(Call("PictureService", "ViewPicture", login, "pictureID", backID));
        }

        [Fact]
        public void PictureTicketGetsItsAskMessageAndPictureSettingsAreRead()
        {
            string login = NewLogin();
            // The employee id behind the new login is used as operatorID when the ASK message is
            // created.
            int employee = Convert.ToInt32(Db.Scalar("CALBETEC", "SELECT EMPLOYEE_ID FROM EMPLOYEE WHERE LOGIN_NAME = @l", "@l", login));
            int store = random.Next(100000, 1000000000), customer = random.Next(100000, 1000000000);
            string sender = Db.Unique("S");
            // This is the incoming order (type 1, direction 1) from the sending florist to HOME.
            // Only the wired ticket is linked to it.
            int order = NewMsg(store, 1, 1, Db.Unique("N"), 0, "Rose Lee", sender, "HOME");
            int wired = NewTicket(customer, order, "a@mail.example");
            // Passing msg 0 leaves TICKET.MSG_ID NULL, so this ticket has no wire message to
            // answer.
            int walkIn = NewTicket(customer, 0, "b@mail.example");

            XmlElement info = Call("PictureService", "GetPictureTicketInfo", login, "ticketID", wired);
            XmlElement ticket = Rows(info, "PICTURE_TICKET").Single();
            Assert.Equal(sender, Col(ticket, "SENDING_FLORIST"));
            Assert.Equal(order.ToString(), Col(ticket, "MSG_ID"));
            // The whole ticket-info result is fed back as pictureTicketData. "true" means an ASK
            // message was created.
            Assert.Equal("true", Call("PictureService", "CreateASKMessage", login, "pictureTicketData", new RawXml(info.InnerXml),
                "url", "http://pics.example/2", "pictureType", "JPG", "operatorID", employee).InnerText);
            // The ASK message is stored as type 2, direction 2, addressed back to the sending
            // florist and tied to the order through INTERNAL_MSG_ID. Its text combines the picture
            // type and the URL.
            Assert.Equal("A JPG picture of your order: http://pics.example/2", Db.Scalar("CALBETEC",
                "SELECT MSG_TEXT FROM MSG WHERE INTERNAL_MSG_ID = @m AND SYSTEM_MSG_TYP_ID = 2 AND MSG_DIRECTION = 2 AND RECEIVING_FLORIST = @s",
                "@m", order, "@s", sender));
            XmlElement shopInfo = Call("PictureService", "GetPictureTicketInfo", login, "ticketID", walkIn);
            // The walk-in ticket has no order message, so creating the ASK message answers
            // "false".
            Assert.Equal("false", Call("PictureService", "CreateASKMessage", login, "pictureTicketData", new RawXml(shopInfo.InnerXml),
                "url", "http://pics.example/3", "pictureType", "JPG", "operatorID", employee).InnerText);

            // The name comes from the employee that NewLogin created.
            Assert.Equal("Pat Picture", Call("PictureService", "GetEmployeeName", login, "employeeID", employee).InnerText);
            // Both tickets belong to the customer, and their addresses come back in creation order
            // under the table name "Table".
            Assert.Equal(new[] { "a@mail.example", "b@mail.example" },
                Rows(Call("PictureService", "GetCustomerEmails", login, "indvOrgID", customer), "Table").Select(r => Col(r, "EMAIL_ADDRESS")));

            Assert.Contains(Rows(Call("PictureService", "GetPictureConfigDataSet", login), "CONFIG_SETTING"), r => Col(r, "NAME") == "PictureAskMessageText");
            string emailSetting = Db.Unique("PictureTestEmail");
            // This inserts a setting in config group 1 so the email config result has a known row
            // to find.
            Db.Scalar("CALBETEC", "INSERT INTO CONFIG_SETTING VALUES (1, @n, 'x')", "@n", emailSetting);
            List<XmlElement> email = Rows(Call("PictureService", "GetEmailConfigDataSet", login), "CONFIG_SETTING");
            Assert.Contains(email, r => Col(r, "NAME") == emailSetting);
            // Every row the email config returns must belong to group 1.
            Assert.All(email, r => Assert.Equal("1", Col(r, "CONFIG_GROUP_ID")));
            Assert.Equal(Db.Scalar("CALBETEC", "SELECT SETTING_VALUE FROM CONFIG_SETTING WHERE NAME = 'MNAPITimeout'"),
                Col(Rows(Call("PictureService", "GetMNAPIConfigDataSet", login), "MNAPI_CONFIG").Single(), "TIMEOUT"));

            // The second row belongs to customer + 1, so it must not appear for this customer's
            // query.
            Db.Scalar("CALBETEC", "INSERT INTO EMAIL_OPTION (STORE_ID, CUST_ID, EMAIL_ADDRESS, SEND_PICTURE_IND) VALUES (@s, @c, 'a@mail.example', 1), (@s, @c + 1, NULL, 0)",
                "@s", store, "@c", customer);
            XmlElement option = Rows(Call("PictureService", "GetEmailOptionDataSet", login, "storeID", store, "customerID", customer), "EMAIL_OPTION").Single();
            Assert.Equal("1", Col(option, "SEND_PICTURE_IND"));
        }

        /// <summary>
        /// Two linked messages in one random store exercise listing, detail, history, locking,
        /// acknowledging and deleting through the data access class directly.
        /// </summary>
        [Fact]
        public void MessagesAreListedReadLockedAcknowledgedAndDeleted()
        {
            int store = random.Next(100000, 1000000000);
            string number = Db.Unique("N");
            int order = NewMsg(store, 1, 1, number, 0, "Ann Oak", "AB-1", "HOME");
            // This reply (type 3, direction 2) points back to the order through internalID and
            // swaps the sending and receiving florists.
            int answer = NewMsg(store, 3, 2, number, order, "Ann Oak", "HOME", "AB-1");
            // Detail later reports ORDER_PRICE_AMT as 50, which is 40 × 1.25.
            Db.Scalar("CALBETEC", "UPDATE MSG SET ORDER_PRICE_AMT = 40, WIRE_EXCHANGE_RATE = 1.25 WHERE MSG_ID = @m", "@m", order);
            MercuryMessageDataAccess messages = new MercuryMessageDataAccess();

            // The filters on sender ("ab"), recipient ("oak"), Mercury number and date match both
            // messages, and the reply is expected first.
            MessageListDataset all = messages.GetMessageList(0, store, 0, 0, null, DateTime.Today, "ab", null, "oak", number, 0, 0);
            Assert.Equal(new[] { answer, order }, all.MSG_LIST.Rows.Cast<MessageListDataset.MSG_LISTRow>().Select(r => r.MSG_ID));
            Assert.Equal(order, ((MessageListDataset.MSG_LISTRow)messages.GetMessageList(0, store, 0, 1, null, null, null, null, null, null, 5, 0).MSG_LIST.Rows[0]).MSG_ID);
            // With 1 in the eleventh argument, only one row comes back even though two messages
            // share the store.
            Assert.Equal(1, messages.GetMessageList(0, store, 0, 0, null, null, null, null, null, null, 1, 0).MSG_LIST.Rows.Count);

            // Lookup by Mercury number returns the order row, typed "ORD".
            MessageDetailDataset.MSG_DETAILRow detail = (MessageDetailDataset.MSG_DETAILRow)messages.GetMessageDetail(0, number, true).MSG_DETAIL.Rows[0];
            Assert.Equal(order, detail.MSG_ID);
            Assert.Equal("ORD", detail.MSG_TYPE);
            Assert.Equal(50m, detail.ORDER_PRICE_AMT);
            Assert.Equal(new[] { order, answer }, messages.GetOrderMsgHistory(answer).ORDER_MSG_HISTORY.Rows.Cast<OrderMsgHistoryDataset.ORDER_MSG_HISTORYRow>().Select(r => r.MSG_ID));
            // Related messages are found in both directions: from the reply through its order id,
            // and from the order with 0.
            Assert.Equal(order, ((MessageListDataset.MSG_LISTRow)messages.GetRelatedMessages(answer, order).MSG_LIST.Rows[0]).MSG_ID);
            Assert.Equal(answer, ((MessageListDataset.MSG_LISTRow)messages.GetRelatedMessages(order, 0).MSG_LIST.Rows[0]).MSG_ID);

            Assert.True(messages.LockMessage(order, true));
            // A second lock on an already locked message fails. Unlocking then succeeds.
            Assert.False(messages.LockMessage(order, true));
            Assert.True(messages.LockMessage(order, false));
            Assert.True(messages.AcknowledgeMessage(order, 7, 0));
            Assert.True(messages.SetRequiresAttention(answer, 2));
            Assert.Equal(1, Convert.ToInt32(Db.Scalar("CALBETEC", "SELECT ACK_IND FROM MSG WHERE MSG_ID = @m", "@m", order)));
            Assert.Equal(2, Convert.ToInt32(Db.Scalar("CALBETEC", "SELECT REQ_ATTN FROM MSG WHERE MSG_ID = @m", "@m", answer)));
            Assert.True(messages.DeleteMessage(answer));
            // Deleting a row that is already gone returns false instead of throwing.
            Assert.False(messages.DeleteMessage(answer));
        }

        /// <summary>
        /// Over SOAP the same service refuses work. The message inserted first makes sure the null
        /// result isn't caused by an empty table.
        /// </summary>
        [Fact]
        public void MessageServiceRefusesWithoutTheDirectLicence()
        {
            string login = NewLogin();
            NewMsg(random.Next(100000, 1000000000), 1, 1, Db.Unique("N"), 0, "Ivy", "AB-1", "HOME");
            // -1 is what GetMsgBatchNum returns when refused.
            Assert.Equal("-1", Call("MessageService", "GetMsgBatchNum", login).InnerText);
            Assert.Null(Call("MessageService", "GetMessageList", login, "wireService", 0, "storeID", 0, "msgType", 0, "msgDirection", 0,
                "maxRows", 0, "msgID", 0));
        }

        [Fact]
        public void MessageBatchesEndOnceAndPendingMessagesAreKeptPerStore()
        {
            MercuryMessageDataAccess messages = new MercuryMessageDataAccess();
            // Batch numbers only increase between calls.
            int first = messages.GetMsgBatchNum(), second = messages.GetMsgBatchNum();
            Assert.True(second > first);
            messages.EndMsgBatch(first);
            // A batch can be ended only once. The second attempt raises RecordNotFound through
            // MercuryException.ErrorID.
            MercuryException ended = Assert.Throws<MercuryException>(() => messages.EndMsgBatch(first));
            Assert.Equal(MercuryErrorCode.RecordNotFound, (MercuryErrorCode)ended.ErrorID);

            int store = random.Next(100000, 1000000000);
            int one = NewMsg(store, 1, 1, Db.Unique("N"), 0, "Bo", "AB-1", "HOME"), two = NewMsg(store, 1, 1, Db.Unique("N"), 0, "Cy", "AB-2", "HOME");
            DateTime day = DateTime.Today.AddDays(2);
            messages.SaveRecPending(one, 0, "HOME", "AB-1", 7, 30.5, "Bo", day, 1, store, false, "Sue", 1);
            messages.SaveRecPending(two, 0, "HOME", "AB-2", 7, 20, "Cy", day, 1, store, true, "Tom", 1);
            // Saving again for the same message replaces its row, so 35 wins over 30.5 and the
            // store still has two pending rows.
            messages.SaveRecPending(one, 0, "HOME", "AB-1", 7, 35, "Bo", day, 1, store, false, "Sue", 1);
            RecPendingDataset.REC_PENDINGRow[] pending = messages.GetRecPending(store).REC_PENDING.Rows.Cast<RecPendingDataset.REC_PENDINGRow>().ToArray();
            Assert.Equal(new[] { 35m, 20m }, pending.OrderBy(r => r.MSG_ID).Select(r => r.ORDER_AMT));
            // The relisted flag passed as true is stored as 1.
            Assert.Equal(1, pending.Single(r => r.MSG_ID == two).RELISTED_ORDER_IND);
            messages.DeleteRecPending(one);
            Assert.Equal(two, ((RecPendingDataset.REC_PENDINGRow)messages.GetRecPending(store).REC_PENDING.Rows[0]).MSG_ID);
            // After removing one message, the store keeps only the other pending row.
            Assert.Equal(1, messages.GetRecPending(store).REC_PENDING.Rows.Count);
        }

        /// <summary>
        /// Funerals are saved as a batch, then searched by name, city, state and date, read by id
        /// and deleted.
        /// </summary>
        [Fact]
        public void FuneralsAreAddedSearchedAndDeleted()
        {
            // Initialize is called with a null login and answers "1".
            Assert.Equal("1", Call("FuneralService", "Initialize", null).InnerText);
            string login = NewLogin();
            string name = Db.Unique("Deceased");
            FuneralLogDataset funerals = new FuneralLogDataset();
            // Both recipients share the unique prefix, so a name search finds only this test's
            // funerals.
            funerals.FUNERAL_LOG.AddFUNERAL_LOGRow(Funeral(funerals, name + " Ames", "Oak Chapel", "Springfield", new DateTime(2031, 5, 1, 10, 0, 0)));
            funerals.FUNERAL_LOG.AddFUNERAL_LOGRow(Funeral(funerals, name + " Bell", "St Mary", "Shelbyville", new DateTime(2031, 5, 3, 14, 0, 0)));
            Assert.Equal("true", Call("FuneralService", "FuneralAdd", login, "funerals", Param(funerals)).InnerText);

            List<XmlElement> found = Rows(Call("FuneralService", "GetFunerals", login, "recipientName", name), "FUNERAL_LOG");
            Assert.Equal(new[] { name + " Ames", name + " Bell" }, found.Select(r => Col(r, "RECIPIENT_NAME")));
            // "shelby" matches "Shelbyville", so city search does a case-insensitive partial
            // match.
            Assert.Equal("St Mary", Col(Rows(Call("FuneralService", "GetFunerals", login, "recipientName", name, "city", "shelby"), "FUNERAL_LOG").Single(), "FACILITY_NAME"));
            // Only the May 3 funeral starts after the May 2 start date. The lower-case state "il"
            // still matches "IL".
            Assert.Single(Rows(Call("FuneralService", "GetFunerals", login, "recipientName", name, "stateProv", "il", "startDate", "2031-05-02T00:00:00"), "FUNERAL_LOG"));

            int id = int.Parse(Col(found[0], "FUNERAL_LOG_ID"));
            Assert.Equal("Oak Chapel", Col(Rows(Call("FuneralService", "GetFuneralDetails", login, "funeralID", id), "FUNERAL_LOG").Single(), "FACILITY_NAME"));
            Assert.Equal("true", Call("FuneralService", "FuneralDelete", login, "funeralID", id).InnerText);
            // After deletion, details for the id return no rows rather than null.
            Assert.Empty(Rows(Call("FuneralService", "GetFuneralDetails", login, "funeralID", id), "FUNERAL_LOG"));
            // A second delete of the same id answers "false".
            Assert.Equal("false", Call("FuneralService", "FuneralDelete", login, "funeralID", id).InnerText);
        }

        /// <summary>
        /// Builds a detached row that the caller must add to the table itself. State is always IL.
        /// </summary>
        private static FuneralLogDataset.FUNERAL_LOGRow Funeral(FuneralLogDataset ds, string name, string facility, string city, DateTime start)
        {
            FuneralLogDataset.FUNERAL_LOGRow row = ds.FUNERAL_LOG.NewFUNERAL_LOGRow();
            row.RECIPIENT_NAME = name;
            row.FACILITY_NAME = facility;
            row.CITY = city;
            row.STATE_PROV = "IL";
            row.START_DATE = start;
            return row;
        }

        private static string NewLogin()
        {
            string login = Db.Unique("pic");
            // The password must stay "secret", because Call signs in with it.
            Db.CreateEmployee(login, "secret", "Pat", "Picture");
            return login;
        }

        private static XmlElement Call(string service, string method, string login, params object[] nameValues)
        {
            return Soap.Call(service, Ns, method, login, "secret", nameValues);
        }

        /// <summary>
        /// A sale with one ticket; msg is the wire message it came in on (0: none).
        /// </summary>
        private static int NewTicket(int customer, int msg, string email)
        {
            // Sale and ticket ids come from counters in the Store database, but the rows
            // themselves go into CALBETEC.
            int sale = Convert.ToInt32(Db.Scalar("Store", "SELECT GetNextCounter('SALE')"));
            int ticket = Convert.ToInt32(Db.Scalar("Store", "SELECT GetNextCounter('TICKET')"));
            Db.Scalar("CALBETEC", "INSERT INTO SALE (ID, CUST_ID, SALE_TYP_ID, STORE_ID, SALE_DATE) VALUES (@id, @c, 1, 1, now())", "@id", sale, "@c", customer);
            // NULLIF turns msg 0 into NULL. The sale uses type 1 and store 1, and the ticket sits
            // at position 1.
            Db.Scalar("CALBETEC", "INSERT INTO TICKET (ID, SALE_ID, TICKET_POSITION, MSG_ID, EMAIL_ADDRESS) VALUES (@id, @s, 1, NULLIF(@m, 0), @e)",
                "@id", ticket, "@s", sale, "@m", msg, "@e", email);
            return ticket;
        }

        private static int NewMsg(int store, int type, int direction, string number, int internalID, string recipient, string sending, string receiving)
        {
            // RETURNING gives back the new MSG_ID. An internalID of 0 becomes NULL, and the wire
            // service is always 1.
            return Convert.ToInt32(Db.Scalar("CALBETEC",
                "INSERT INTO MSG (SYSTEM_MSG_TYP_ID, MSG_DIRECTION, STORE_ID, MERCURY_NUM, INTERNAL_MSG_ID, RECIPIENT_NAME, SENDING_FLORIST, RECEIVING_FLORIST, WIRE_SERVICE_ID) " +
                "VALUES (@t, @d, @s, @n, NULLIF(@i, 0), @r, @sf, @rf, 1) RETURNING MSG_ID",
                "@t", type, "@d", direction, "@s", store, "@n", number, "@i", internalID, "@r", recipient, "@sf", sending, "@rf", receiving));
        }

        private static int TicketPicture(int ticket)
        {
            // This reads the ticket's current picture, which attaching and removing pictures
            // change.
            return Convert.ToInt32(Db.Scalar("CALBETEC", "SELECT PICTURE_ID FROM TICKET WHERE ID = @t", "@t", ticket));
        }

        private static List<XmlElement> Rows(XmlElement result, string table)
        {
            // Matches elements with this name anywhere below result, in document order.
            return result.GetElementsByTagName(table).Cast<XmlElement>().ToList();
        }

        private static string Col(XmlElement row, string column)
        {
            // The XmlNodeList indexer returns null when nothing matches, so a missing column
            // yields null.
            XmlNode node = row.GetElementsByTagName(column)[0];
            return node == null ? null : node.InnerText;
        }

        /// <summary>
        /// A DataSet as the XmlSerializer writes it inside a SOAP parameter.
        /// </summary>
        private static RawXml Param(DataSet ds)
        {
            // The XmlSerializer writes a complete document whose root element wraps the DataSet
            // content.
            StringWriter text = new StringWriter();
            new XmlSerializer(ds.GetType(), Ns).Serialize(text, ds);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(text.ToString());
            // Only the root's inner XML is returned, so the content sits directly inside the SOAP
            // parameter element.
            return new RawXml(doc.DocumentElement.InnerXml);
        }
    }
}
