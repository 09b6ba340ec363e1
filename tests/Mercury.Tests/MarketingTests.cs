/*
 * Covers the Marketing web service's jobs against a live database, with one extra check of its
 * SOAP refusal. Each test builds its own rows with direct SQL, named from a unique tag, so that
 * filters with StartsWith(tag) can find them among other data. The private helpers repeat the web
 * method bodies. SaveCampaignDetail and DeleteCampaigns pass one MercuryDataTransaction through
 * every component call in the web method's order, and both use RemoveSchedulerEntries to drop
 * scheduler tasks. The assertions then read the results back through the same data access classes,
 * or count rows with SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Components.Marketing;
using CALBETEC.Mercury.Components.Scheduler;
using CALBETEC.Mercury.Components.UDA;
using Xunit;

namespace CALBETEC.Mercury.Tests
{
    /// <summary>
    /// MarketingWebService. Every web method checks the Marketing licence, which no installation
    /// here has, so the jobs are tried behind the check: at the components the web method calls, in
    /// its order. One test shows the refusal over SOAP.
    /// </summary>
    public class MarketingTests
    {
        private static int Insert(string sql, params object[] nameValues)
        {
            // Returns the first column of the first row as an int, whatever the statement is.
            // Count reuses it for COUNT queries. Multi-row inserts end in "RETURNING 0" so that
            // they still yield a scalar, which the callers ignore.
            return Convert.ToInt32(Db.Scalar("CALBETEC", sql, nameValues));
        }

        /// <summary>
        /// Only the SOAP refusal test passes this to Soap.Call as the service namespace.
        /// </summary>
        private const string ServiceNamespace = "http://services.example/webservices/";
        /// <summary>
        /// Shared source of explicit ids for referral types and sales, whose inserts set their ID
        /// columns directly instead of returning a generated one.
        /// </summary>
        private static readonly Random Random = new Random();

        /// <summary>The rows of a table as DataRows (the generated tables are not generic).</summary>
        private static IEnumerable<DataRow> Rows(DataTable table)
        {
            // Lazy cast in table order, so assertions that compare sequences depend on the order
            // in which the load returned its rows.
            return table.Rows.Cast<DataRow>();
        }

        private static int NewCampaign(string name)
        {
            // A bare campaign with list category 1 and execution mode 1; only its ID is returned,
            // for tests that attach criteria and output fields by SQL.
            return Insert("INSERT INTO CAMPAIGN (NAME, LIST_CATEGORY_ID, EXECUTION_MODE_IND) VALUES (@n, 1, 1) RETURNING ID", "@n", name);
        }

        private static int Count(string sql, params object[] nameValues)
        {
            // The argument is a table name followed by its WHERE clause. For example,
            // Count("CAMPAIGN WHERE NAME = @n", "@n", tag) runs SELECT COUNT(*)::int FROM CAMPAIGN
            // WHERE NAME = @n.
            return Insert("SELECT COUNT(*)::int FROM " + sql, nameValues);
        }

        /// <summary>
        /// A new campaign with its schedule rows (date and status each), one criterion and one output
        /// field, as the client builds them for SaveCampaignDetail.
        /// </summary>
        private static void NewCampaignSets(string name, int executionMode, int distributionType, int? templateMapping,
            (DateTime date, int status)[] schedule, int criteriaField, int outputField,
            out CampaignDataSet campaign, out CampaignScheduleDataSet schedules, out SelectedCriteriaDataSet criteria, out SelectedOutputFiledDataSet outputs)
        {
            // The campaign row is added without an ID; the tests read CAMPAIGN[0].ID only after
            // SaveCampaignDetail has saved it.
            campaign = new CampaignDataSet();
            CampaignDataSet.CAMPAIGNRow row = campaign.CAMPAIGN.NewCAMPAIGNRow();
            row.NAME = name;
            row.LIST_CATEGORY_ID = 1;
            row.EXECUTION_MODE_IND = executionMode;
            row.DISTRIBUTION_TYP_ID = distributionType;
            // When templateMapping is null the mapping column stays unset, as campaign B is built.
            if (templateMapping != null)
                row.MKTG_TEMPLATE_MAPPING_ID = templateMapping.Value;
            campaign.CAMPAIGN.AddCAMPAIGNRow(row);
            schedules = new CampaignScheduleDataSet();
            // One schedule row per entry, in the given order. CAMPAIGN_ID and FILE_INDEXER_ID are
            // left for SaveCampaignDetail to stamp after the campaign is saved.
            foreach (var entry in schedule)
            {
                CampaignScheduleDataSet.CAMPAIGN_RECURRING_SCHEDULERow s = schedules.CAMPAIGN_RECURRING_SCHEDULE.NewCAMPAIGN_RECURRING_SCHEDULERow();
                s.CAMPAIGN_DATE = entry.date;
                s.CAMPAIGN_STATUS_TYP_ID = entry.status;
                schedules.CAMPAIGN_RECURRING_SCHEDULE.AddCAMPAIGN_RECURRING_SCHEDULERow(s);
            }
            criteria = new SelectedCriteriaDataSet();
            // The single criterion always uses the operator "=" and the same value, which the
            // lifecycle test reads back after loading.
            SelectedCriteriaDataSet.MarketingSelectedCriteriaLoadRow c = criteria.MarketingSelectedCriteriaLoad.NewMarketingSelectedCriteriaLoadRow();
            c.CRITERIA_FIELD_ID = criteriaField;
            c.OPERATOR = "=";
            c.CRITERIA_VALUE = "York";
            criteria.MarketingSelectedCriteriaLoad.AddMarketingSelectedCriteriaLoadRow(c);
            outputs = new SelectedOutputFiledDataSet();
            // Exactly one output field row, so the loaded output set of a campaign built here has
            // one row at index 0.
            SelectedOutputFiledDataSet.MarketingSelectedOutputFieldLoadRow o = outputs.MarketingSelectedOutputFieldLoad.NewMarketingSelectedOutputFieldLoadRow();
            o.OUTPUT_FIELD_ID = outputField;
            outputs.MarketingSelectedOutputFieldLoad.AddMarketingSelectedOutputFieldLoadRow(o);
        }

        /// <summary>
        /// MarketingWebService.SaveCampaignDetail behind its licence check: its component calls, in
        /// its order, in its transaction.
        /// </summary>
        private static void SaveCampaignDetail(CampaignDataSet campaignDataset, CampaignScheduleDataSet cmpScheduleDataset,
            CampaignScheduleDataSet cmpOldScheduleDataset, SelectedCriteriaDataSet criteriaDataset,
            SelectedOutputFiledDataSet outputFieldsDataset, byte[] customerListStream, bool isUpdate)
        {
            // Every component call below takes this transaction. A failure anywhere therefore
            // undoes the campaign, the customer-list file, the schedule rows and the scheduler
            // tasks together, which the rollback test checks.
            using (MercuryDataTransaction tx = new MercuryDataTransaction(Database.MERCURY))
            {
                try
                {
                    // A null list becomes empty, and an empty list never reaches the file save, so
                    // fileIndexId stays -1.
                    string customerList = customerListStream == null ? string.Empty : Encoding.ASCII.GetString(customerListStream);
                    ScheduleDataAccess scheduler = new ScheduleDataAccess();
                    // The campaign is saved first because its ID is needed below to stamp the
                    // schedule, criteria and output rows.
                    new CampaignDataAccess().Save(campaignDataset, tx);
                    var campaign = campaignDataset.CAMPAIGN[0];
                    // Reads the status of the first schedule row. The call needs at least one
                    // schedule row: with none, Rows[0] throws inside the try, and the transaction
                    // rolls back.
                    int statusTypeId = Convert.ToInt32(cmpScheduleDataset.CAMPAIGN_RECURRING_SCHEDULE.Rows[0]["CAMPAIGN_STATUS_TYP_ID"]);
                    // Mode 3 discounts one row. Campaign A, with mode 3 and three rows, gives 3 -
                    // 1 = 2; campaign B, with mode 1 and one row, gives 1.
                    int recCount = cmpScheduleDataset.CAMPAIGN_RECURRING_SCHEDULE.Rows.Count - (campaign.EXECUTION_MODE_IND == 3 ? 1 : 0);
                    int fileIndexId = -1;
                    // The list is stored if any of the three conditions holds and the list is
                    // non-empty. A qualifies through its first status of 1, and B through a count
                    // of 1. The update passes a null list, so it stores no file.
                    if ((recCount == 1 || statusTypeId == 1 || campaign.LIST_CATEGORY_ID == 4) && customerList != string.Empty)
                        fileIndexId = new FileIndexDataAccess().Save(customerList, campaign.NAME, tx);
                    // On update, only the old rows with status READY are removed, each with its
                    // scheduler task; rows with other statuses stay as history.
                    if (isUpdate && cmpOldScheduleDataset != null)
                    {
                        List<string> ids = new List<string>();
                        // ToArray takes a snapshot first, so deleting rows cannot disturb the loop
                        // over the table.
                        foreach (CampaignScheduleDataSet.CAMPAIGN_RECURRING_SCHEDULERow row in cmpOldScheduleDataset.CAMPAIGN_RECURRING_SCHEDULE.Rows.Cast<CampaignScheduleDataSet.CAMPAIGN_RECURRING_SCHEDULERow>().ToArray())
                        {
                            if (!row.IsCAMPAIGN_STATUS_TYP_IDNull() && row.CAMPAIGN_STATUS_TYP_ID == (int)CampaignStatusType.READY)
                            {
                                ids.Add(row.SCHEDULE_TASK_ID.ToString());
                                row.Delete();
                            }
                        }
                        // Receives the whole old set; the rows marked deleted above are the ones
                        // this call is expected to remove.
                        new CampaignScheduleDataAccess().DeleteCampaginSchedule(cmpOldScheduleDataset, tx);
                        // The READY rows' SCHEDULE_TASK_IDs are joined as, for example, "41,42".
                        // An empty join makes RemoveSchedulerEntries return at once.
                        RemoveSchedulerEntries(string.Join(",", ids), tx);
                    }
                    // Each new schedule row gets the campaign's ID and the same file index, which
                    // is -1 when no list was stored.
                    foreach (CampaignScheduleDataSet.CAMPAIGN_RECURRING_SCHEDULERow row in cmpScheduleDataset.CAMPAIGN_RECURRING_SCHEDULE.Rows)
                    {
                        row.CAMPAIGN_ID = campaign.ID;
                        row.FILE_INDEXER_ID = fileIndexId;
                    }
                    new CampaignScheduleDataAccess().Save(cmpScheduleDataset, tx);
                    // Mode 1 creates no scheduler tasks, which is why campaign B is expected to
                    // have none.
                    if (campaign.EXECUTION_MODE_IND != 1)
                    {
                        // One task per READY row, named after the campaign and set to LOW
                        // priority. It runs at the row's CAMPAIGN_DATE and is keyed by the row's
                        // SCHEDULE_TASK_ID. That key is how the later removal and the test queries
                        // find the task again.
                        ScheduleDataSet tasks = scheduler.Create();
                        foreach (CampaignScheduleDataSet.CAMPAIGN_RECURRING_SCHEDULERow row in cmpScheduleDataset.CAMPAIGN_RECURRING_SCHEDULE.Rows)
                        {
                            if (row.CAMPAIGN_STATUS_TYP_ID == (int)CampaignStatusType.READY)
                                tasks.SCHEDULE.AddSCHEDULERow((int)Tasks.CAMPAIGN_RECURRING_TASK, campaign.NAME, (byte)TaskPriority.LOW,
                                    row.SCHEDULE_TASK_ID, DateTime.Now, row.CAMPAIGN_DATE, DateTime.Now, "", "", "", "");
                        }
                        // A failed save with no rows is let through. A failed save with task rows
                        // throws with the column errors, and the catch below rolls back everything
                        // saved so far.
                        if (!scheduler.Save(tasks, tx) && tasks.SCHEDULE.Count > 0)
                            throw new MercuryException("Invalid schedule: " + MercuryDataComponentBase.RetrieveColumnErrors(tasks.SCHEDULE), MercuryErrorCode.OPERATION_FAILURE);
                    }
                    // New campaigns need the ID stamped on their criteria rows; on update the
                    // loaded rows already carry it.
                    if (!isUpdate)
                    {
                        foreach (SelectedCriteriaDataSet.MarketingSelectedCriteriaLoadRow row in criteriaDataset.MarketingSelectedCriteriaLoad.Rows)
                            row.CAMPAIGN_ID = campaign.ID;
                    }
                    new CriteriaDataAccess().Save(criteriaDataset, tx);
                    if (!isUpdate)
                    {
                        foreach (SelectedOutputFiledDataSet.MarketingSelectedOutputFieldLoadRow row in outputFieldsDataset.MarketingSelectedOutputFieldLoad.Rows)
                            row.CAMPAIGN_ID = campaign.ID;
                    }
                    new OutputFieldDataAccess().Save(outputFieldsDataset, tx);
                    // Commit comes last, so nothing becomes visible unless every step above has
                    // succeeded.
                    tx.Commit();
                }
                catch
                {
                    // Rolls back, then rethrows the original exception unchanged for the caller.
                    tx.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// MarketingWebService.DeleteCampaigns behind its licence check.
        /// </summary>
        private static void DeleteCampaigns(string campaignIds)
        {
            using (MercuryDataTransaction tx = new MercuryDataTransaction(Database.MERCURY))
            {
                // Loads the schedule rows of every campaign in the comma-separated id list in one
                // call.
                CampaignScheduleDataSet schedules = new CampaignScheduleDataAccess().Load(campaignIds);
                if (schedules != null)
                {
                    // Only the READY rows have their scheduler tasks removed. The rows themselves
                    // stay, which is why the three schedule rows of A and B are still counted
                    // after deletion.
                    RemoveSchedulerEntries(string.Join(",", Rows(schedules.CAMPAIGN_RECURRING_SCHEDULE)
                        .Cast<CampaignScheduleDataSet.CAMPAIGN_RECURRING_SCHEDULERow>()
                        .Where(r => !r.IsCAMPAIGN_STATUS_TYP_IDNull() && r.CAMPAIGN_STATUS_TYP_ID == (int)CampaignStatusType.READY)
                        .Select(r => r.SCHEDULE_TASK_ID.ToString())), tx);
                }
                // The campaigns are deleted after their tasks; the test then finds both still
                // present with status 6.
                new CampaignDataAccess().Delete(campaignIds, tx);
                tx.Commit();
            }
        }

        private static void RemoveSchedulerEntries(string scheduleIds, MercuryDataTransaction tx)
        {
            // An empty id list returns before the filter is built, since it would leave the IN
            // clause with nothing inside. Callers always pass a String.Join result, so the value
            // is never null here.
            if (scheduleIds.Trim().Length == 0)
                return;
            ScheduleDataAccess scheduler = new ScheduleDataAccess();
            // Loads every scheduled task and filters them in memory. The ids go straight into the
            // filter text, so "41,42" becomes TASK_ID IN (41,42).
            DataView view = new DataView(scheduler.Load().SCHEDULE) { RowFilter = "TASK_ID IN (" + scheduleIds + ")" };
            foreach (DataRowView row in view)
                scheduler.DeleteScheduledTask((int)row["SCHEDULE_ID"], tx);
        }

        [Fact]
        public void CampaignsAreSavedWithTheirTasksLoadedUpdatedAndDeleted()
        {
            string tag = Db.Unique("Cmp");
            // Starts a minute early, so the range passed to the detail load covers both campaigns
            // created below.
            DateTime start = DateTime.Now.AddMinutes(-1);
            int field = Insert("INSERT INTO MKTG_CRITERIA_FIELD (NAME, DB_COLUMN) VALUES (@n, 'CITY_NAME') RETURNING CRITERIA_FIELD_ID", "@n", tag);
            int output = Insert("INSERT INTO MKTG_OUTPUT_FIELD (NAME, DB_COLUMN) VALUES (@n, 'NAME') RETURNING OUTPUT_FIELD_ID", "@n", tag);
            int template = Insert("INSERT INTO MARKETING_TEMPLATE (NAME) VALUES (@n) RETURNING MARKETING_TEMPLATE_ID", "@n", tag + "Letter");
            // The mapping is for distribution type 1 and points at the template, so loading
            // campaign A can return TEMPLATE_NAME.
            int mapping = Insert("INSERT INTO MKTG_TEMPLATE_MAPPING (DISTRIBUTION_TYP_ID, MARKETING_TEMPLATE_ID) VALUES (1, @t) RETURNING MKTG_TEMPLATE_MAPPING_ID", "@t", template);

            // A: executed now on its custom list (status 1) and scheduled twice (READY); B: executed now only.
            CampaignDataSet a, b;
            CampaignScheduleDataSet aSchedule, bSchedule;
            SelectedCriteriaDataSet aCriteria, bCriteria;
            SelectedOutputFiledDataSet aOutputs, bOutputs;
            // A is built with mode 3, distribution 1 and the template mapping. Its first date has
            // status 1 and its two later dates have status 2.
            NewCampaignSets(tag + "A", 3, 1, mapping, new[] { (DateTime.Today, 1), (DateTime.Today.AddDays(7), 2), (DateTime.Today.AddDays(14), 2) },
                field, output, out a, out aSchedule, out aCriteria, out aOutputs);
            // B is built with mode 1, distribution 2, no mapping and one date, so it gets a stored
            // list but no tasks.
            NewCampaignSets(tag + "B", 1, 2, null, new[] { (DateTime.Today, 1) }, field, output, out b, out bSchedule, out bCriteria, out bOutputs);
            SaveCampaignDetail(a, aSchedule, null, aCriteria, aOutputs, Encoding.ASCII.GetBytes("1\r\n2\r\n"), false);
            SaveCampaignDetail(b, bSchedule, null, bCriteria, bOutputs, Encoding.ASCII.GetBytes("3\r\n"), false);
            int aId = a.CAMPAIGN[0].ID, bId = b.CAMPAIGN[0].ID;
            Assert.True(aId > 0 && bId > 0);
            // A's two later dates become two tasks, found through their schedule rows with status
            // 2.
            Assert.Equal(2, Count("SCHEDULE WHERE TASK_NAME = @n AND TASK_ID IN (SELECT SCHEDULE_TASK_ID FROM CAMPAIGN_RECURRING_SCHEDULE WHERE CAMPAIGN_ID = @c AND CAMPAIGN_STATUS_TYP_ID = 2)", "@n", tag + "A", "@c", aId));
            Assert.Equal(0, Count("SCHEDULE WHERE TASK_NAME = @n", "@n", tag + "B"));

            // GetAllCampaignDetailsToDisplay (any and one distribution type), GetAllCampaignNames
            CampaignDataAccess campaigns = new CampaignDataAccess();
            DateTime end = DateTime.Now.AddMinutes(1);
            // Distribution 0 returns both campaigns, in the order A then B.
            Assert.Equal(new[] { tag + "A", tag + "B" }, Rows(campaigns.Load(start, end, 0).CAMPAIGN_DETAIL).Select(r => (string)r["NAME"]).Where(n => n.StartsWith(tag)));
            // Distribution 2 returns only B.
            Assert.Equal(new[] { tag + "B" }, Rows(campaigns.Load(start, end, 2).CAMPAIGN_DETAIL).Select(r => (string)r["NAME"]).Where(n => n.StartsWith(tag)));
            Assert.Equal(2, Rows(campaigns.LoadCampaignNames().CAMPAIGN).Count(r => ((string)r["NAME"]).StartsWith(tag)));

            // GetSelectedCampaign: GetCampaignDetail, GetSelectedCriteria, GetSelectedOutputFields, GetCampaignSchedule
            CampaignDataSet loaded = campaigns.Load(aId);
            Assert.Equal(3, loaded.CAMPAIGN[0].EXECUTION_MODE_IND);
            // The template name comes through the mapping stored on A.
            Assert.Equal(tag + "Letter", loaded.CAMPAIGN[0].TEMPLATE_NAME);
            SelectedCriteriaDataSet loadedCriteria = new CriteriaDataAccess().LoadSelectedCriteria(aId);
            Assert.Equal("York", loadedCriteria.MarketingSelectedCriteriaLoad[0].CRITERIA_VALUE);
            SelectedOutputFiledDataSet loadedOutputs = new OutputFieldDataAccess().LoadSelectedOutputFields(aId);
            Assert.Equal(tag, loadedOutputs.MarketingSelectedOutputFieldLoad[0].NAME);
            // The old schedule is loaded before the update, because SaveCampaignDetail needs it to
            // find the READY rows to remove.
            CampaignScheduleDataSet oldSchedule = new CampaignScheduleDataAccess().Load(aId.ToString());
            Assert.Equal(3, oldSchedule.CAMPAIGN_RECURRING_SCHEDULE.Count);
            // A's first row carries the file index stored from its two-line list.
            Assert.True(oldSchedule.CAMPAIGN_RECURRING_SCHEDULE[0].FILE_INDEXER_ID > 0);

            // An update replaces A's READY dates and their tasks by one new date.
            loaded.CAMPAIGN[0].DESCRIPTION = "renewed";
            CampaignScheduleDataSet newSchedule = new CampaignScheduleDataSet();
            // The replacement set holds one status-2 date 21 days ahead.
            newSchedule.CAMPAIGN_RECURRING_SCHEDULE.AddCAMPAIGN_RECURRING_SCHEDULERow(aId, DateTime.Today.AddDays(21), 2, -1);
            SaveCampaignDetail(loaded, newSchedule, oldSchedule, loadedCriteria, loadedOutputs, null, true);
            Assert.Equal("renewed", new CampaignDataAccess().Load(aId).CAMPAIGN[0].DESCRIPTION);
            // Today's status-1 row survives and is joined by the new date; the dates at +7 and +14
            // are gone.
            Assert.Equal(new[] { DateTime.Today, DateTime.Today.AddDays(21) }, Rows(new CampaignScheduleDataAccess().Load(aId.ToString()).CAMPAIGN_RECURRING_SCHEDULE).Select(r => (DateTime)r["CAMPAIGN_DATE"]));
            // The only task left under A's name is the one keyed to the new row's
            // SCHEDULE_TASK_ID.
            Assert.Equal(1, Count("SCHEDULE WHERE TASK_NAME = @n AND TASK_ID = @t", "@n", tag + "A", "@t", newSchedule.CAMPAIGN_RECURRING_SCHEDULE[0].SCHEDULE_TASK_ID));
            Assert.Equal(1, Count("SCHEDULE WHERE TASK_NAME = @n", "@n", tag + "A"));

            // DeleteCampaigns: both marked deleted, A's task gone, its history kept.
            DeleteCampaigns(aId + "," + bId);
            Assert.Equal(2, Count("CAMPAIGN WHERE ID IN (@a, @b) AND CAMPAIGN_STATUS_TYP_ID = 6", "@a", aId, "@b", bId));
            Assert.Equal(0, Count("SCHEDULE WHERE TASK_NAME = @n", "@n", tag + "A"));
            // Three history rows remain: A's today and +21 rows, and B's single row.
            Assert.Equal(3, Count("CAMPAIGN_RECURRING_SCHEDULE WHERE CAMPAIGN_ID IN (@a, @b)", "@a", aId, "@b", bId));
            // Deleted campaigns no longer appear in the campaign name list.
            Assert.DoesNotContain(Rows(new CampaignDataAccess().LoadCampaignNames().CAMPAIGN), r => ((string)r["NAME"]).StartsWith(tag));
        }

        [Fact]
        public void CampaignSaveThatFailsRollsBackCampaignListScheduleAndTasks()
        {
            string tag = Db.Unique("Bad");
            int output = Insert("INSERT INTO MKTG_OUTPUT_FIELD (NAME, DB_COLUMN) VALUES (@n, 'NAME') RETURNING OUTPUT_FIELD_ID", "@n", tag);
            CampaignDataSet campaign;
            CampaignScheduleDataSet schedule;
            SelectedCriteriaDataSet criteria;
            SelectedOutputFiledDataSet outputs;
            // The criterion names a field that does not exist, so its save fails after the rest.
            NewCampaignSets(tag, 3, 1, null, new[] { (DateTime.Today, 1), (DateTime.Today.AddDays(7), 2) }, -1, output,
                out campaign, out schedule, out criteria, out outputs);

            Assert.ThrowsAny<Exception>(() => SaveCampaignDetail(campaign, schedule, null, criteria, outputs, Encoding.ASCII.GetBytes("1\r\n"), false));
            // Nothing persists: no campaign under the tag, no file (stored under the campaign's
            // name), and no task for the +7 date.
            Assert.Equal(0, Count("CAMPAIGN WHERE NAME = @n", "@n", tag));
            Assert.Equal(0, Count("FILE_INDEX WHERE FILE_NAME = @n", "@n", tag));
            Assert.Equal(0, Count("SCHEDULE WHERE TASK_NAME = @n", "@n", tag));
        }

        [Fact]
        public void UnlicensedMarketingIsRefusedOverSoap()
        {
            string login = Db.Unique("mkt");
            // A fresh employee gives the SOAP call valid credentials, so the fault must come from
            // the licence check rather than from the login.
            Db.CreateEmployee(login, "pw", "Mo", "Ketting");
            SoapFault fault = Assert.Throws<SoapFault>(() => Soap.Call("MarketingWebService", ServiceNamespace, "GetAllCampaignNames", login, "pw"));
            Assert.Contains("not licensed", fault.Message);
        }

        [Fact]
        public void CriteriaOutputFieldsAndListCategoriesAreLoaded()
        {
            string tag = Db.Unique("Crit");
            // Only the Age field is marked default, which is why the default-criteria load expects
            // just Age.
            int age = Insert("INSERT INTO MKTG_CRITERIA_FIELD (NAME, DB_COLUMN, DATA_TYPE, DEFAULT_IND) VALUES (@n, 'AGE', 'N', 1) RETURNING CRITERIA_FIELD_ID", "@n", tag + "Age");
            int city = Insert("INSERT INTO MKTG_CRITERIA_FIELD (NAME, DB_COLUMN) VALUES (@n, 'CITY') RETURNING CRITERIA_FIELD_ID", "@n", tag + "City");
            Insert("INSERT INTO MKTG_CRITERIA_OPTION (CRITERIA_FIELD_ID, OPTION_VALUE) VALUES (@f, 'Leeds'), (@f, 'York') RETURNING 0", "@f", city);
            int name = Insert("INSERT INTO MKTG_OUTPUT_FIELD (NAME, DB_COLUMN, DEFAULT_IND) VALUES (@n, 'LAST_NAME', 1) RETURNING OUTPUT_FIELD_ID", "@n", tag + "Name");
            int mail = Insert("INSERT INTO MKTG_OUTPUT_FIELD (NAME, DB_COLUMN) VALUES (@n, 'EMAIL') RETURNING OUTPUT_FIELD_ID", "@n", tag + "Mail");
            int campaign = NewCampaign(tag);
            Insert("INSERT INTO MKTG_CAMPAIGN_CRITERIA (CAMPAIGN_ID, CRITERIA_FIELD_ID, OPERATOR, CRITERIA_VALUE) VALUES (@c, @a, '>', '30'), (@c, @b, '=', 'York') RETURNING 0",
                "@c", campaign, "@a", age, "@b", city);
            // Mail gets sort order 1 and Name gets 2, which sets the order Mail, Name expected
            // from the selected output fields.
            Insert("INSERT INTO MKTG_CRTG_OUTPUT_FLD_XREF (CAMPAIGN_ID, OUTPUT_FIELD_ID, SORT_ORDER) VALUES (@c, @m, 1), (@c, @n, 2) RETURNING 0",
                "@c", campaign, "@m", mail, "@n", name);
            int type = Insert("INSERT INTO CAMPAIGN_TYPE (DESCRIPTION) VALUES (@n) RETURNING CAMPAIGN_TYP_ID", "@n", tag);
            int category = Insert("INSERT INTO LIST_CATEGORY (CAMPAIGN_TYP_ID, DESCRIPTION) VALUES (@t, @n) RETURNING LIST_CATEGORY_ID", "@t", type, "@n", tag);
            int option = Insert("INSERT INTO LIST_OPTION (DESCRIPTION) VALUES (@n) RETURNING LIST_OPTION_ID", "@n", tag);
            // The insert has no column list, so it relies on the table's column order being
            // category first, then option.
            Insert("INSERT INTO LIST_CATEGORY_MAPPING VALUES (@c, @o) RETURNING 0", "@c", category, "@o", option);

            // GetAllCriteriaFields, GetSelectedCriteria, GetAllCriteriaOptionValue
            CriteriaDataAccess criteria = new CriteriaDataAccess();
            Assert.Equal(2, Rows(criteria.Load().MKTG_CRITERIA_FIELD).Count(r => ((string)r["NAME"]).StartsWith(tag)));
            Assert.Equal(new[] { tag + "Age" }, Rows(criteria.LoadDefaultCriteria().MKTG_CRITERIA_FIELD).Select(r => (string)r["NAME"]).Where(n => n.StartsWith(tag)));
            SelectedCriteriaDataSet selected = criteria.LoadSelectedCriteria(campaign);
            // Each row reads as name, operator and value joined, for example Age>30, in the order
            // the criteria were inserted.
            Assert.Equal(new[] { tag + "Age>30", tag + "City=York" }, Rows(selected.MarketingSelectedCriteriaLoad).Select(r => "" + r["NAME"] + r["OPERATOR"] + r["CRITERIA_VALUE"]));
            // Only the City field's options are compared, in the order Leeds, York.
            Assert.Equal(new[] { "Leeds", "York" }, Rows(criteria.LoadCriteriaOptions().MKTG_CRITERIA_OPTION).Where(r => (int)r["CRITERIA_FIELD_ID"] == city).Select(r => (string)r["OPTION_VALUE"]));

            // GetAllOutputFields, GetSelectedOutputFields
            OutputFieldDataAccess output = new OutputFieldDataAccess();
            Assert.Equal(2, Rows(output.Load().MKTG_OUTPUT_FIELD).Count(r => ((string)r["NAME"]).StartsWith(tag)));
            // Name is the only default output field under the tag.
            Assert.Equal(new[] { tag + "Name" }, Rows(output.LoadDefaultOutputFields().MKTG_OUTPUT_FIELD).Select(r => (string)r["NAME"]).Where(n => n.StartsWith(tag)));
            Assert.Equal(new[] { tag + "Mail", tag + "Name" }, Rows(output.LoadSelectedOutputFields(campaign).MarketingSelectedOutputFieldLoad).Select(r => (string)r["NAME"]));

            // GetListCategoryMappingInformation
            CampaignTypeDataSet types;
            ListCategoryDataSet categories;
            ListOptionDataSet options;
            ListCategoryMappingDataSet mappings;
            // One call fills all four sets through its out parameters.
            new ListCategoryMappingDataAccess().Load(out types, out categories, out options, out mappings);
            Assert.Contains(Rows(types.CAMPAIGN_TYPE), r => (int)r["CAMPAIGN_TYP_ID"] == type && (string)r["DESCRIPTION"] == tag);
            Assert.Contains(Rows(categories.LIST_CATEGORY), r => (int)r["LIST_CATEGORY_ID"] == category && (int)r["CAMPAIGN_TYP_ID"] == type);
            Assert.Contains(Rows(options.LIST_OPTION), r => (int)r["LIST_OPTION_ID"] == option);
            Assert.Contains(Rows(mappings.LIST_CATEGORY_MAPPING), r => (int)r["LIST_CATEGORY_ID"] == category && (int)r["LIST_OPTION_ID"] == option);
        }

        [Fact]
        public void ReferralTypesAreSavedQueuedAndReportedWithTheirSales()
        {
            string tag = Db.Unique("Ref");
            // Flyer's id is one above radio's; the upper bound keeps that addition from
            // overflowing.
            int radio = Random.Next(1000000, int.MaxValue - 1), flyer = radio + 1;
            // The highest queue id before the test, so the count below sees only entries added
            // after it.
            int queued = Insert("SELECT COALESCE(MAX(UDA_QUEUE_ID), 0) FROM UDA_QUEUE");

            // SaveNewReferralType: the new types, then their transfer to Advantage queued as UDA.AddToQueue does.
            ReferralTypeDataSet types = new ReferralTypeDataSet();
            types.REFERRAL_TYPE.AddREFERRAL_TYPERow(radio, tag + "Radio", "GC1");
            // Flyer has a null gift certificate code, so the concatenation below yields just its
            // description.
            types.REFERRAL_TYPE.AddREFERRAL_TYPERow(flyer, tag + "Flyer", null);
            new ReferralTypeDataAccess().Save(types);
            UDAQueueDataAccess queue = new UDAQueueDataAccess();
            UDAQueueDataSet queueSet = queue.Create();
            UDAQueueDataSet.UDA_QUEUERow item = queueSet.UDA_QUEUE.NewUDA_QUEUERow();
            item.UDA_TRANSFER_TYP_ID = (int)UDATransferType.REFERRAL_CODE;
            item.REF_ID = 1;
            item.DELETE_ON_PURGE = Convert.ToInt16(false);
            queueSet.UDA_QUEUE.AddUDA_QUEUERow(item);
            Assert.True(queue.Save(queueSet));
            Assert.Equal(1, Count("UDA_QUEUE WHERE UDA_QUEUE_ID > @q AND UDA_TRANSFER_TYP_ID = @t AND REF_ID = 1", "@q", queued, "@t", (int)UDATransferType.REFERRAL_CODE));

            // GetReferralTypeInformation
            Assert.Equal(new[] { tag + "RadioGC1", tag + "Flyer" },
                Rows(new ReferralTypeDataAccess().Load().REFERRAL_TYPE).Where(r => ((string)r["DESCRIPTION"]).StartsWith(tag)).Select(r => "" + r["DESCRIPTION"] + r["GIFT_CERTIFICATE_CD"]));

            // GetReferralCodeReportInformation: campaign X (radio) ran yesterday, Y (flyer) a month ago,
            // Z (radio too) never; two radio sales, one flyer sale and one voided flyer sale.
            int x = Insert("INSERT INTO CAMPAIGN (NAME, LIST_CATEGORY_ID, EXECUTION_MODE_IND, REFERRAL_TYP_ID) VALUES (@n, 1, 1, @r) RETURNING ID", "@n", tag + "X", "@r", radio);
            int y = Insert("INSERT INTO CAMPAIGN (NAME, LIST_CATEGORY_ID, EXECUTION_MODE_IND, REFERRAL_TYP_ID) VALUES (@n, 1, 1, @r) RETURNING ID", "@n", tag + "Y", "@r", flyer);
            Insert("INSERT INTO CAMPAIGN (NAME, LIST_CATEGORY_ID, EXECUTION_MODE_IND, REFERRAL_TYP_ID) VALUES (@n, 1, 1, @r) RETURNING ID", "@n", tag + "Z", "@r", radio);
            // X ran a day ago with 5 customers and Y ran 30 days ago with 9; Z has no result.
            Insert("INSERT INTO CAMPAIGN_RESULT (CAMPAIGN_ID, EXECUTION_DATE, CUSTOMER_COUNT) VALUES (@x, now() - interval '1 day', 5), (@y, now() - interval '30 days', 9) RETURNING 0", "@x", x, "@y", y);
            int sale = Random.Next(100000000, int.MaxValue - 10);
            // Radio sales of 10 and 15 and a flyer sale of 7 have status 2. A flyer sale of 99 has
            // status 4 and is the voided one.
            Insert("INSERT INTO SALE (ID, CUST_ID, SALE_TYP_ID, STORE_ID, SALE_DATE, SALE_AMT, SALE_STATUS_ID, REFERRAL_TYP_ID) VALUES " +
                "(@s, 1, 1, 1, now() - interval '2 days', 10, 2, @r), (@s + 1, 1, 1, 1, now() - interval '1 day', 15, 2, @r), " +
                "(@s + 2, 1, 1, 1, now() - interval '1 day', 7, 2, @f), (@s + 3, 1, 1, 1, now(), 99, 4, @f) RETURNING 0", "@s", sale, "@r", radio, "@f", flyer);
            CampaignDataAccess report = new CampaignDataAccess();
            CampaignResultDataSet results;
            CampaignOrderDataSet orders;
            ReferralCodeSummaryDataSet summary;

            // With the summary flag set, no campaigns, and referral ids given as an int and a
            // string, the summary shows Radio with 2 sales totalling 25.00 and Flyer with 1 sale
            // of 7.00. The voided 99 is left out.
            report.Load(true, new object[0], new object[] { radio, flyer.ToString() }, DateTime.MinValue, out results, out orders, out summary);
            Assert.Equal(new[] { tag + "Radio 2 25.00", tag + "Flyer 1 7.00" },
                Rows(summary.REFERRAL_CODE_SUMMARY).Select(r => r["DESCRIPTION"] + " " + r["ORDER_COUNT"] + " " + ((decimal)r["ORDER_TOTAL"]).ToString("0.00")));

            // With the flag off and campaign X alone, the call returns X's single result of 5. The
            // orders are the two radio sales tied to X, and the summary table stays empty.
            report.Load(false, new object[] { x }, null, DateTime.Now.AddDays(-2), out results, out orders, out summary);
            Assert.Equal(new[] { 5 }, Rows(results.CAMPAIGN_RESULT).Select(r => (int)r["CUSTOMER_COUNT"]));
            Assert.Equal(new[] { sale + " " + x, sale + 1 + " " + x }, Rows(orders.CAMPAIGN_ORDER).Select(r => r["SALE_ID"] + " " + r["CAMPAIGN_ID"]));
            Assert.Equal(0, summary.REFERRAL_CODE_SUMMARY.Count);

            // Without filters: the results of the last 14 days, the sales of the last 90.
            report.Load(false, null, null, DateTime.MinValue, out results, out orders, out summary);
            Assert.Equal(new[] { x }, Rows(results.CAMPAIGN_RESULT).Select(r => (int)r["CAMPAIGN_ID"]).Where(c => c == x || c == y));
            Assert.Equal(new[] { sale, sale + 1, sale + 2 }, Rows(orders.CAMPAIGN_ORDER).Select(r => (int)r["SALE_ID"]).Where(id => id >= sale && id <= sale + 3));

            // IsAdvantagePresent: WebServiceUtil reads SystemPresentInd, 0 here.
            MethodInfo advantage = typeof(CALBETEC.Mercury.WebServices.WebServiceUtil).GetMethod("IsAdvantagePresent", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.False((bool)advantage.Invoke(null, null));
        }

        [Fact]
        public void CustomerListsComeFromTheCallersQueryAndFromTheQueryBuilder()
        {
            string tag = Db.Unique("Cus");
            int ann = Insert("INSERT INTO CUSTOMER (NAME, CITY_NAME, EMAIL) VALUES (@n, @c, 'ann@example.com') RETURNING ID", "@n", tag + "Ann", "@c", tag);
            int bob = Insert("INSERT INTO CUSTOMER (NAME, CITY_NAME, EMAIL) VALUES (@n, @c, 'bob@example.com') RETURNING ID", "@n", tag + "Bob", "@c", tag);
            Insert("INSERT INTO CUSTOMER (NAME, CITY_NAME) VALUES (@n, 'Elsewhere') RETURNING ID", "@n", tag + "Cy");
            // Dee matches the city but has Ann as MASTER_ID; the query builder is expected to
            // leave her out.
            Insert("INSERT INTO CUSTOMER (NAME, CITY_NAME, MASTER_ID) VALUES (@n, @c, @m) RETURNING ID", "@n", tag + "Dee", "@c", tag, "@m", ann);
            int city = Insert("INSERT INTO MKTG_CRITERIA_FIELD (NAME, DB_COLUMN) VALUES (@n, 'CITY_NAME') RETURNING CRITERIA_FIELD_ID", "@n", tag + "City");
            int id = Insert("INSERT INTO MKTG_CRITERIA_FIELD (NAME, DB_COLUMN, DATA_TYPE) VALUES (@n, 'ID', 'N') RETURNING CRITERIA_FIELD_ID", "@n", tag + "Id");
            // These output names become the column names of the built query's result.
            int name = Insert("INSERT INTO MKTG_OUTPUT_FIELD (NAME, DB_COLUMN) VALUES ('Customer', 'NAME') RETURNING OUTPUT_FIELD_ID");
            int mail = Insert("INSERT INTO MKTG_OUTPUT_FIELD (NAME, DB_COLUMN) VALUES ('E-mail', 'EMAIL') RETURNING OUTPUT_FIELD_ID");

            // GetCustomerList runs the caller's query as it is.
            DataSet list = new CustomerListDataAccess().Load("SELECT NAME FROM CUSTOMER WHERE CITY_NAME = '" + tag + "' ORDER BY NAME");
            Assert.Equal(new[] { tag + "Ann", tag + "Bob", tag + "Dee" }, Rows(list.Tables[0]).Select(r => (string)r[0]));

            // ExecuteQuery: customers of the city with an id of at least Ann's, merged ones left out.
            QBOutputFieldsDataSet outputs = new QBOutputFieldsDataSet();
            outputs.QB_OUTPUT_FIELD.AddQB_OUTPUT_FIELDRow(name);
            outputs.QB_OUTPUT_FIELD.AddQB_OUTPUT_FIELDRow(mail);
            QBCriteriaFieldsDataSet criteria = new QBCriteriaFieldsDataSet();
            criteria.QB_CRITERIA_FIELD.AddQB_CRITERIA_FIELDRow(city, "=", tag);
            criteria.QB_CRITERIA_FIELD.AddQB_CRITERIA_FIELDRow(id, ">=", ann.ToString());
            QueryBuilderDataAccess builder = new QueryBuilderDataAccess();
            // Ann and Bob match both criteria (the city, and an id at least Ann's). Cy fails the
            // city and Dee is excluded, so two rows come back.
            DataTable found = builder.ExecuteQuery(outputs, criteria, false, false).Tables[0];
            Assert.Equal(new[] { "Customer", "E-mail" }, found.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new[] { tag + "Ann ann@example.com", tag + "Bob bob@example.com" }, Rows(found).Select(r => r[0] + " " + r[1]).OrderBy(n => n));
            // With the third argument true, the first column holds customer ids; they are sorted
            // before comparing.
            Assert.Equal(new[] { ann, bob }, Rows(builder.ExecuteQuery(outputs, criteria, true, false).Tables[0]).Select(r => (int)r[0]).OrderBy(n => n));

            // Values are parameters, and only known operators are taken.
            criteria.QB_CRITERIA_FIELD[0].CRITERIA_VALUE = tag + "' OR '1' = '1";
            // The quoted text is matched as a literal city value, so no customer matches.
            Assert.Equal(0, builder.ExecuteQuery(outputs, criteria, true, false).Tables[0].Rows.Count);
            criteria.QB_CRITERIA_FIELD[0].OPERATOR = "= 1 OR 1 =";
            // An operator outside the accepted set is refused with MercuryException instead of
            // being run.
            Assert.Throws<MercuryException>(() => builder.ExecuteQuery(outputs, criteria, true, false));
        }

        [Fact]
        public void TemplatesAndTheirFilesAreLoaded()
        {
            string tag = Db.Unique("Tpl");
            int letter, card;
            // Both files are saved in one transaction and committed before the template rows that
            // point at them are inserted.
            using (MercuryDataTransaction tx = new MercuryDataTransaction(Database.MERCURY))
            {
                FileIndexDataAccess files = new FileIndexDataAccess();
                letter = files.Save("Dear customer", tag + "Letter", tx);
                card = files.Save("Happy birthday", tag + "Card", tx);
                tx.Commit();
            }
            int letterTemplate = Insert("INSERT INTO MARKETING_TEMPLATE (NAME, FILE_INDEX_ID) VALUES (@n, @f) RETURNING MARKETING_TEMPLATE_ID", "@n", tag + "Letter", "@f", letter);
            Insert("INSERT INTO MARKETING_TEMPLATE (NAME, FILE_INDEX_ID) VALUES (@n, @f) RETURNING MARKETING_TEMPLATE_ID", "@n", tag + "Card", "@f", card);
            int mapping = Insert("INSERT INTO MKTG_TEMPLATE_MAPPING (DISTRIBUTION_TYP_ID, MARKETING_TEMPLATE_ID) VALUES (1, @t) RETURNING MKTG_TEMPLATE_MAPPING_ID", "@t", letterTemplate);

            // GetTemplateInformation
            MarketingTemplateMapping templates = new MarketingTemplateDataAccess().Load();
            // The templates come back ordered Card before Letter.
            Assert.Equal(new[] { tag + "Card", tag + "Letter" }, Rows(templates.MARKETING_TEMPLATE).Select(r => (string)r["NAME"]).Where(n => n.StartsWith(tag)));
            Assert.Contains(Rows(templates.MKTG_TEMPLATE_MAPPING), r => (int)r["MKTG_TEMPLATE_MAPPING_ID"] == mapping && (int)r["MARKETING_TEMPLATE_ID"] == letterTemplate);

            // GetFileContent, GetFileName
            Assert.Equal("Dear customer", Encoding.ASCII.GetString(new FileIndexDataAccess().Load(letter)));
            Assert.Equal("Happy birthday", Encoding.ASCII.GetString(new FileIndexDataAccess().Load(card)));
            // FileIndex.Load with false returns the index row, whose FILE_NAME is the name given
            // when the file was saved.
            Assert.Equal(tag + "Card", new FileIndex().Load(card, false).FILE_INDEX[0].FILE_NAME);
        }
    }
}
