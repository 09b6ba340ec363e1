using System;

namespace CALBETEC.Mercury.Components.Scheduler
{
    /// <summary>
    /// The kinds of scheduled task (SCHEDULE.TASK_TYP_ID).
    /// </summary>
    public enum Tasks
    {
        CAMPAIGN_RECURRING_TASK = 1
    }

    /// <summary>
    /// SCHEDULE.PRIORITY of a task.
    /// </summary>
    public enum TaskPriority : byte
    {
        LOW = 3
    }

    /// <summary>
    /// A client's request to move a scheduled task: the task, the UPDATE_DATE the client last saw
    /// and the new time.
    /// </summary>
    public class TaskInfo
    {
        public int ScheduleID;
        public DateTime UpdateDateTime;
        public DateTime ScheduleDateTime;
    }
}
