/*
 * Integration tests that call the running web services through Soap.Call and then check the
 * results against the database, the nudge log and the returned XML. The constructor creates a
 * fresh employee with a unique login, and each test authenticates with that login and password
 * "pw". Some tests hold database locks or change the dashboard polling setting and a status file
 * in the run folder, and restore the setting and remove the file afterwards. Private helpers at
 * the end wrap the repeated service calls and pick rows out of result elements by tag and
 * position.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using CALBETEC.Mercury.Components.Scheduler;
using Xunit;

namespace CALBETEC.Mercury.Tests
{
    public class UdaSchedulerDashboardTests
    {
        /// <summary>
        /// Each service checks its own namespace, which Soap.Call uses for the header, the body
        /// element, the SOAPAction and the result lookup, so each call must pass the matching
        /// constant.
        /// </summary>
        private const string UdaNs = "http://florist.example/webservices/";
        private const string SchedulerNs = "http://webservices.example/webservices/";
        private const string DashboardNs = "http://vendor.example/webservices/";
        private const string Cp2Ns = "http://webservices.example/";

        private readonly string _login = Db.Unique("uda");

        /// <summary>
        /// xUnit builds a new instance for each test, so every test runs under its own newly
        /// created login.
        /// </summary>
        public UdaSchedulerDashboardTests()
        {
            Db.CreateEmployee(_login, "pw", "Una", "Dash");
        }

        [Fact]
        public void QueuesAnItemAndAGroupOfFilesAndNudgesTheAgent()
        {
            // Later checks compare against this baseline rather than absolute counts, because the
            // log holds nudges from earlier runs.
            int before = Run.Nudges("UDA QueueFiles");
            // A random reference in [1000000, int.MaxValue) makes it unlikely that this test finds
            // queue rows left by earlier runs.
            int refId = new Random().Next(1000000, int.MaxValue);

            Assert.Equal("true", Soap.Call("UDA", UdaNs, "AddToQueue", _login, "pw",
                "udaTransferType", "EnterpriseData", "refID", refId, "deleteOnSuccess", "true").InnerText);
            // The EnterpriseData transfer is expected as type 1, and deleteOnSuccess true as
            // DELETE_ON_PURGE 1.
            Assert.Equal(1L, Convert.ToInt64(Db.Scalar("CALBETEC",
                "SELECT COUNT(*) FROM UDA_QUEUE WHERE REF_ID = @r AND UDA_TRANSFER_TYP_ID = 1 AND DELETE_ON_PURGE = 1", "@r", refId)));

            string a = "/doc/" + Db.Unique("a"), b = "/doc/" + Db.Unique("b");
            using (SqlConnection connection = Db.Connection("CALBETEC"))
            {
                connection.Open();
                using (SqlTransaction queueLock = connection.BeginTransaction())
                {
                    // While the queue is locked, the files' queue row waits inside the transaction that holds their index rows.
                    new SqlCommand("LOCK TABLE UDA_QUEUE IN SHARE MODE", connection, queueLock).ExecuteNonQuery();
                    // The call runs on another thread because it blocks on the lock taken above.
                    // The file names go in as RawXml so that they arrive as a string array.
                    Task<XmlElement> added = Task.Run(() => Soap.Call("UDA", UdaNs, "AddFilesToQueue", _login, "pw", "udaTransferType", "DocCenterTemplateList",
                        "fileNames", new RawXml("<string>" + a + "</string><string>" + b + "</string>"), "deleteOnSuccess", "false"));
                    // Waits up to 10 seconds for a backend that is waiting on uda_queue while
                    // already holding a lock on file_index. This shows that the file index rows
                    // and the queue row are written in one transaction. SpinUntil returns false on
                    // timeout, which fails the assertion.
                    Assert.True(SpinWait.SpinUntil(() => Convert.ToInt64(Db.Scalar("CALBETEC", "SELECT COUNT(*) FROM pg_locks w JOIN pg_locks f ON f.pid = w.pid " +
                        "WHERE NOT w.granted AND w.relation = 'uda_queue'::regclass AND f.granted AND f.relation = 'file_index'::regclass")) > 0, 10000));
                    // Committing releases the share lock so the blocked insert can finish.
                    // added.Result then waits for the call to return.
                    queueLock.Commit();
                    Assert.Equal("true", added.Result.InnerText);
                }
            }
            // The HAVING clause yields a row only when both files exist under a single group.
            // Otherwise Scalar returns null, Convert.ToInt32 turns it into 0, and the queue check
            // below fails.
            int group = Convert.ToInt32(Db.Scalar("CALBETEC",
                "SELECT MIN(FILE_GROUP_ID) FROM FILE_INDEX WHERE PHYSICAL_FILE_NAME IN (@a, @b) AND FILE_TYP_ID = 1 HAVING COUNT(DISTINCT FILE_GROUP_ID) = 1 AND COUNT(*) = 2", "@a", a, "@b", b));
            // DocCenterTemplateList is expected as type 4, queued once under the group id, with
            // deleteOnSuccess false stored as 0.
            Assert.Equal(1L, Convert.ToInt64(Db.Scalar("CALBETEC",
                "SELECT COUNT(*) FROM UDA_QUEUE WHERE REF_ID = @g AND UDA_TRANSFER_TYP_ID = 4 AND DELETE_ON_PURGE = 0", "@g", group)));

            // One nudge for the queued item, one for the files after their commit.
            Assert.True(Run.Nudges("UDA QueueFiles") >= before + 2);
        }

        [Fact]
        public void LoadsReschedulesAndDeletesTasksRefusingStaleAndLockedOnes()
        {
            ScheduleDataAccess access = new ScheduleDataAccess();
            ScheduleDataSet created = access.Create();
            DateTime now = DateTime.Now;
            // Both tasks are saved in one dataset. The locked row is then given status 1 directly
            // in the database so that the service sees it as locked.
            ScheduleDataSet.SCHEDULERow waiting = created.SCHEDULE.AddSCHEDULERow((int)Tasks.CAMPAIGN_RECURRING_TASK, Db.Unique("task"),
                (byte)TaskPriority.LOW, 1, now, now.AddDays(1), now, "", "", "", "");
            ScheduleDataSet.SCHEDULERow locked = created.SCHEDULE.AddSCHEDULERow((int)Tasks.CAMPAIGN_RECURRING_TASK, Db.Unique("task"),
                (byte)TaskPriority.LOW, 2, now, now.AddDays(2), now, "", "", "", "");
            Assert.True(access.Save(created));
            Db.Scalar("CALBETEC", "UPDATE SCHEDULE SET SCHEDULE_STATUS_ID = 1 WHERE SCHEDULE_ID = @id", "@id", locked.SCHEDULE_ID);

            XmlElement all = Soap.Call("Scheduler", SchedulerNs, "LoadTasks", _login, "pw");
            XmlElement waitingRow = Row(all, waiting.SCHEDULE_ID);
            XmlElement lockedRow = Row(all, locked.SCHEDULE_ID);
            Assert.Equal("1", lockedRow["SCHEDULE_STATUS_ID"].InnerText);
            // The row's UPDATE_DATE acts as the concurrency stamp that RescheduleTask must be
            // given back.
            string stamp = waitingRow["UPDATE_DATE"].InnerText;

            string newDate = now.AddDays(3).ToString("s");
            // A stamp from the day before does not match the row, so the service refuses the
            // change.
            SoapFault stale = Assert.Throws<SoapFault>(() => Reschedule(waiting.SCHEDULE_ID, now.AddDays(-1).ToString("s"), newDate));
            Assert.Contains("changed by another user", stale.Message);
            // The locked row is refused even with its current stamp.
            SoapFault refused = Assert.Throws<SoapFault>(() => Reschedule(locked.SCHEDULE_ID, lockedRow["UPDATE_DATE"].InnerText, newDate));
            Assert.Contains("locked", refused.Message);

            XmlElement moved = Row(Reschedule(waiting.SCHEDULE_ID, stamp, newDate), waiting.SCHEDULE_ID);
            // Both dates are compared in the "s" format, which drops fractions of a second and the
            // time zone, so only date and time down to the second must match.
            Assert.Equal(newDate, DateTime.Parse(moved["SCHEDULE_DATE"].InnerText).ToString("s"));
            Assert.Equal(now.AddDays(3).ToString("s"), Convert.ToDateTime(Db.Scalar("CALBETEC",
                "SELECT SCHEDULE_DATE FROM SCHEDULE WHERE SCHEDULE_ID = @id", "@id", waiting.SCHEDULE_ID)).ToString("s"));

            Assert.Equal("true", Soap.Call("Scheduler", SchedulerNs, "DeleteTask", _login, "pw", "scheduleID", waiting.SCHEDULE_ID).InnerText);
            // A second delete of the same id returns false, and the row read afterwards no longer
            // exists, so Scalar returns null.
            Assert.Equal("false", Soap.Call("Scheduler", SchedulerNs, "DeleteTask", _login, "pw", "scheduleID", waiting.SCHEDULE_ID).InnerText);
            Assert.Null(Db.Scalar("CALBETEC", "SELECT SCHEDULE_ID FROM SCHEDULE WHERE SCHEDULE_ID = @id", "@id", waiting.SCHEDULE_ID));
        }

        [Fact]
        public void DashboardCountsFlagRisesAndStayCachedForThePollingInterval()
        {
            // The nudge stand-in reports the lines down that its run folder's file names.
            string linesDown = Path.Combine(Run.Folder, "communication-status");
            try
            {
                // Interval 0: every read goes to the database. A run within the last minute may
                // have left a 1-minute interval cached, so wait for that to pass.
                SetPollingInterval(0);
                File.Delete(linesDown);
                XmlElement first = Events();
                for (int i = 0; i < 70 && Count(first, 0) != 0; i++)
                {
                    Thread.Sleep(1000);
                    first = Events();
                }
                Assert.Equal(0, Count(first, 0));

                // One queued item and a status file holding "2" should show up in the next read,
                // which the interval of 1 minute then keeps cached.
                Queue();
                File.WriteAllText(linesDown, "2");
                SetPollingInterval(1);
                XmlElement second = Events();
                // The rows come back in EVENT_TYP_ID order from 0 to 4, which is what lets Count
                // and the STATUS check index rows by position.
                Assert.Equal(new[] { "0", "1", "2", "3", "4" }, Rows(second).Select(r => r["EVENT_TYP_ID"].InnerText));
                Assert.Equal(1, Count(second, 0));
                Assert.True(Count(second, 2) > Count(first, 2));
                Assert.Equal(2, Count(second, 4));
                // The STATUS values of the rows for types 1, 2 and 4 are checked in that order.
                Assert.Equal(new[] { "false", "true", "true" }, new[] { 1, 2, 4 }.Select(i => Rows(second)[i]["STATUS"].InnerText));

                // Within the minute the cached counts come back.
                Queue();
                Assert.Equal(Count(second, 2), Count(Events(), 2));

                // Called with a null user, so the envelope carries no authentication header.
                Assert.Equal("DashboardEventBegin", Soap.Call("DashboardService", DashboardNs, "PublishDashboardEventType", null, null).InnerText);
            }
            finally
            {
                // File.Delete does not throw when the file is missing, so the cleanup runs whether
                // or not the try block got as far as writing the file.
                File.Delete(linesDown);
                SetPollingInterval(1);
            }
        }

        [Fact]
        public void Cp2NotificationNudgesThePoolWithTheRequestedKind()
        {
            // The counts must rise by exactly one, so this test assumes no other CP2 nudges are
            // recorded while it runs.
            int catalog = Run.Nudges("CP2 CatalogRequest");
            int payload = Run.Nudges("CP2 GenericPayloadRequest");

            foreach (int method in new[] { 0, 1, 2 })
            {
                // The notification returns no result element, so Call returns null.
                Assert.Null(Soap.Call("CP2GenericInternetProtocol", Cp2Ns, "CP2InternetNotification", _login, "pw", "genericInternetMethod", method));
            }

            // Across the three method values, one catalog nudge and one payload nudge are expected
            // in total.
            Assert.Equal(catalog + 1, Run.Nudges("CP2 CatalogRequest"));
            Assert.Equal(payload + 1, Run.Nudges("CP2 GenericPayloadRequest"));
        }

        private XmlElement Reschedule(int scheduleId, string updateDate, string scheduleDate)
        {
            // The task argument is built from RawXml child elements, so the ids and dates are
            // written unescaped.
            return Soap.Call("Scheduler", SchedulerNs, "RescheduleTask", _login, "pw", "task", new RawXml(
                "<ScheduleID>" + scheduleId + "</ScheduleID><UpdateDateTime>" + updateDate + "</UpdateDateTime><ScheduleDateTime>" + scheduleDate + "</ScheduleDateTime>"));
        }

        private void Queue()
        {
            // Queues a FlorZipCode transfer with reference 1. The dashboard test uses it to change
            // the counts it checks.
            Soap.Call("UDA", UdaNs, "AddToQueue", _login, "pw", "udaTransferType", "FlorZipCode", "refID", 1, "deleteOnSuccess", "false");
        }

        private XmlElement Events()
        {
            return Soap.Call("DashboardService", DashboardNs, "GetDashboardEvents", _login, "pw");
        }

        private static void SetPollingInterval(int minutes)
        {
            // The minutes are stored as text in the DashboardPollingInterval row. Only an existing
            // row is updated.
            Db.Scalar("CALBETEC", "UPDATE CONFIG_SETTING SET SETTING_VALUE = @v WHERE NAME = 'DashboardPollingInterval'", "@v", minutes.ToString());
        }

        private static XmlElement[] Rows(XmlElement result)
        {
            // Collects the DashboardEventTable elements in document order.
            return result.GetElementsByTagName("DashboardEventTable").Cast<XmlElement>().ToArray();
        }

        private static int Count(XmlElement result, int eventType)
        {
            // Reads the COUNT of the row at position eventType, which relies on the order checked
            // in the dashboard test.
            return int.Parse(Rows(result)[eventType]["COUNT"].InnerText);
        }

        private static XmlElement Row(XmlElement result, int scheduleId)
        {
            // Single throws when no row, or more than one row, has the given SCHEDULE_ID.
            return result.GetElementsByTagName("SCHEDULE").Cast<XmlElement>().Single(r => r["SCHEDULE_ID"].InnerText == scheduleId.ToString());
        }
    }
}
