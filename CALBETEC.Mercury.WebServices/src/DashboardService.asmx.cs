#region

using System;
using System.ComponentModel;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using CALBETEC.Mercury.Business;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Components.Dashboard;

#endregion

namespace CALBETEC.Mercury.WebServices
{
    [WebService(Description = "Mercury - Dashboard Web Service",
                Namespace = "http://vendor.example/webservices/")]
    public class DashboardService : WebServiceBase
    {
        #region Web Services Designer generated code
        public DashboardService()
        {
            //CODEGEN: This call is required by the ASP.NET Web Services Designer
            InitializeComponent();
        }

        private IContainer components = null;

        private void InitializeComponent()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Dashboard Web Service Methods
        /// <summary>
        /// This method gets the current Dashboard Event data from persistent data store.  
        /// </summary>
        /// <returns>A DashboardEventDataset with the current Dashboard Event statistics</returns>
        [WebMethod, 
        SoapHeader("Authentication", Direction = SoapHeaderDirection.In)]
        public DashboardEventDataset GetDashboardEvents ()
        {
            DashboardEventDataset ds = null;

            try
            {
                //authenticate credentials
                CheckSoapAuthentication(Authentication, Context);

                bool requery = true;
                int timerInterval = (int) DashboardEventType.DashboardEventTimer;

                //If the Polling Interval (LastPollTime) time hasn't elapsed, don't requery the data from the db
                if (HttpContext.Current.Cache["DashboardEventDataset"] != null)
                {
                    Log.Write(LogLevel.VERBOSE, "DashboardEventDataset is not null, determine if query is required");
                    DateTime lastPollTime = Convert.ToDateTime(HttpContext.Current.Cache["LastPollTime"]);
                    ds = (DashboardEventDataset) HttpContext.Current.Cache["DashboardEventDataset"];
                    // The timer row is found by treating the DashboardEventTimer value as a row
                    // index, so rows must stay in enum order; the type check below throws if they
                    // do not.
                    DashboardEventDataset.DashboardEventTableRow row = ds.DashboardEventTable[(short) DashboardEventType.DashboardEventTimer];
                    if (((DashboardEventType) row.EVENT_TYP_ID) != DashboardEventType.DashboardEventTimer)
                    {
                        throw new Exception("DashboardEventDataset polling interval not found");
                    }
                    // The polling interval in minutes comes from the cached timer row's COUNT, not
                    // from the enum value used as the starting default.
                    timerInterval = row.COUNT;
                    Log.Write(LogLevel.VERBOSE, "Polling interval is " + timerInterval);

                    // Example: last poll at 10:00 with COUNT 5 gives 10:05, and the cached dataset
                    // is served until then.
                    lastPollTime = lastPollTime.AddMinutes(Convert.ToDouble(timerInterval));
                    Log.Write(LogLevel.VERBOSE, string.Format("poll time {0:F}, endTime {1:F}", lastPollTime, DateTime.Now));

                    if (DateTime.Now < lastPollTime)
                    {
                        requery = false;
                        Log.Write(LogLevel.VERBOSE, "Don't query data");
                    }
                    else
                    {
                        Log.Write(LogLevel.VERBOSE, "Cache time has expired, query data");
                    }
                }

                //if the expired times has elapsed, requery the data and update cache
                if (requery)
                {
                    Log.Write(LogLevel.VERBOSE, "Getting data");
                    DashboardEventDataset oldDS = ds;
                    DashboardDataAccess dAO = new DashboardDataAccess();
                   
                    //Get Dashboard Event Data
                    ds = dAO.GetDashboardEvents();

                    // Communication status and change flags are applied only when there is one row
                    // per DashboardEventType name; otherwise the dataset is cached without them.
                    if (ds.DashboardEventTable.Rows.Count == Enum.GetNames(typeof(DashboardEventType)).Length)
                    {
                        //Get External Communications status from Nudge server
                        dAO.GetExternalCommunicationsStatus(ds);
                        // oldDS is the dataset cached before this read, or null on the first read,
                        // when every row with a positive COUNT is flagged.
                        GetStatus(oldDS, ds);
                    }
                    
                    //cache the update event dataset values
                    Log.Write(LogLevel.VERBOSE, "Setting cache data");
                    // NotRemovable with no expiration keeps the dataset until it is replaced, so
                    // the polling check, not the cache, decides freshness.
                    // Mono's cache throws when Insert replaces a NotRemovable item, so the old one goes first.
                    HttpContext.Current.Cache.Remove("DashboardEventDataset");
                    // Only a dataset whose timer row sits at its index is kept, since the polling check
                    // above reads it there; any other is returned once and the next call reads again.
                    if (ds.DashboardEventTable.Rows.Count > (int) DashboardEventType.DashboardEventTimer &&
                        ds.DashboardEventTable[(short) DashboardEventType.DashboardEventTimer].EVENT_TYP_ID == (int) DashboardEventType.DashboardEventTimer)
                    {
                        HttpContext.Current.Cache.Insert("DashboardEventDataset", ds, null, System.Web.Caching.Cache.NoAbsoluteExpiration, System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.NotRemovable, null);               
                    }
                    // LastPollTime is written after the dataset, so the next request measures the
                    // interval from the end of this read.
                    HttpContext.Current.Cache["LastPollTime"] = DateTime.Now;
                }
                else
                {
                    ds = (DashboardEventDataset)HttpContext.Current.Cache["DashboardEventDataset"];
                }
            } catch (Exception ex)
            {
                Log.Write(LogLevel.ERROR, "Exception in GetDashboardEvents webmethod", ex);
                // Logs the failure before passing it on to the caller.
                throw ex;
            }

            return ds;
        }
        /// <summary>
        /// This method publishes the Dashboard Event.
        /// </summary>
        /// <remarks>To be used later</remarks>
        [WebMethod]
        public DashboardEventType PublishDashboardEventType()
        {
            return DashboardEventType.DashboardEventBegin;
        }
        #endregion

        #region private methods

        /// <summary>
        /// Compares rows by position, so both tables must list events in the same order.
        /// </summary>
        private void GetStatus(DashboardEventDataset oldDS, DashboardEventDataset newDS)
        {
            DashboardEventDataset.DashboardEventTableDataTable ttOld = null;
            DashboardEventDataset.DashboardEventTableDataTable ttNew;
            DashboardEventDataset.DashboardEventTableRow rowOld = null;
            DashboardEventDataset.DashboardEventTableRow rowNew;

            if (oldDS != null) {
                ttOld = oldDS.DashboardEventTable;
            }
            ttNew = newDS.DashboardEventTable;
            for (int i = 0; i < ttNew.Rows.Count; i++)
            {
                // rowOld is not cleared between passes; when the old table is shorter, later new
                // rows are compared with its last row.
                if (ttOld != null && i < ttOld.Rows.Count)
                {
                    rowOld = (DashboardEventDataset.DashboardEventTableRow)ttOld.Rows[i];
                }

                rowNew = (DashboardEventDataset.DashboardEventTableRow)ttNew.Rows[i];

                // && binds tighter than ||, so with no earlier row a new row is flagged even when
                // its COUNT is zero; otherwise it is flagged only when COUNT rose above the row at
                // the same index.
                if (rowNew.COUNT > 0 &&
                    rowOld == null || 
                   (rowOld != null && rowNew.COUNT > rowOld.COUNT))
                {
                    rowNew.STATUS = true;
                }
                else
                {
                    rowNew.STATUS = false;
                }
            }

           // Commits the STATUS edits so the cached and returned dataset carries no pending
           // changes.
           newDS.AcceptChanges();
        }

        #endregion
    }
}
