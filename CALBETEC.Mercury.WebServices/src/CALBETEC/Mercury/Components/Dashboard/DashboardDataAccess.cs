using System;
using System.Data;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.Dashboard
{
    /// <summary>
    /// The dashboard's events; each has a row whose index is its value, COUNT saying how many.
    /// </summary>
    public enum DashboardEventType
    {
        /// <summary>COUNT: the polling interval in minutes (setting DashboardPollingInterval).</summary>
        DashboardEventTimer = 0,
        /// <summary>The first published event (PublishDashboardEventType); nothing counts it yet.</summary>
        DashboardEventBegin = 1,
        /// <summary>COUNT: the items in the UDA queue.</summary>
        DashboardEventUDAQueue = 2,
        /// <summary>COUNT: the scheduled tasks that wait to run.</summary>
        DashboardEventScheduledTasks = 3,
        /// <summary>COUNT: the communication lines down, from the CP2 communication pool; -1 unknown.</summary>
        DashboardEventCommunications = 4
    }

    /// <summary>
    /// Reads the dashboard's counts.
    /// </summary>
    public class DashboardDataAccess : MercuryDataComponentBase
    {
        private const string EVENTS_SQL =
            "SELECT @timer AS EVENT_TYP_ID, COALESCE((SELECT CAST(SETTING_VALUE AS int) FROM CONFIG_SETTING WHERE NAME = @intervalSetting), @defaultInterval) AS COUNT " +
            "UNION ALL SELECT @begin, 0 " +
            "UNION ALL SELECT @udaQueue, CAST(COUNT(*) AS int) FROM UDA_QUEUE " +
            "UNION ALL SELECT @scheduledTasks, CAST(COUNT(*) AS int) FROM SCHEDULE WHERE SCHEDULE_STATUS_ID = 0 " +
            "UNION ALL SELECT @communications, -1 " +
            "ORDER BY 1";

        public DashboardDataAccess() : base(Database.Mercury)
        {
        }

        /// <summary>
        /// One row per DashboardEventType, in enum order.
        /// </summary>
        public DashboardEventDataset GetDashboardEvents()
        {
            DashboardEventDataset ds = new DashboardEventDataset();
            DataAccess.ExecuteDataset(Database, CommandType.Text, EVENTS_SQL, ds,
                // Boxed: a constant 0 would pick the CreateParameter(Database, string, DbType) overload.
                DataAccess.CreateParameter(Database, "@timer", (object)(int)DashboardEventType.DashboardEventTimer),
                DataAccess.CreateParameter(Database, "@intervalSetting", "DashboardPollingInterval"),
                DataAccess.CreateParameter(Database, "@defaultInterval", 1),
                DataAccess.CreateParameter(Database, "@begin", (int)DashboardEventType.DashboardEventBegin),
                DataAccess.CreateParameter(Database, "@udaQueue", (int)DashboardEventType.DashboardEventUDAQueue),
                DataAccess.CreateParameter(Database, "@scheduledTasks", (int)DashboardEventType.DashboardEventScheduledTasks),
                DataAccess.CreateParameter(Database, "@communications", (int)DashboardEventType.DashboardEventCommunications));
            return ds;
        }

        /// <summary>
        /// Puts the communication status the CP2 communication pool reports into the
        /// communications row. False, with the row left as it was, when the pool cannot be reached.
        /// </summary>
        public bool GetExternalCommunicationsStatus(DashboardEventDataset ds)
        {
            try
            {
                ds.DashboardEventTable[(int)DashboardEventType.DashboardEventCommunications].COUNT = NudgeUtil.CommPool().GetCommunicationStatus();
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.ERROR, "The communication pool did not report its status.", ex);
                return false;
            }
        }
    }
}
