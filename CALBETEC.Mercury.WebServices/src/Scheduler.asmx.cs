using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Components.Scheduler;

namespace CALBETEC.Mercury.WebServices
{
	/// <summary>
	/// Web service for loading, rescheduling and deleting scheduled tasks.
	/// </summary>
	[WebService(Namespace="http://webservices.example/webservices/", Description="Mercury 5.1 - Scheduler Web Service")]
	public class Scheduler : WebServiceBase
	{
        
        #region Initialization


        private System.ComponentModel.IContainer components;


        /// <summary>
        /// Initializes a new instance of the <see cref="T:Scheduler"/> class.
        /// </summary>
        public Scheduler()
        {
            //CODEGEN: This call is required by the ASP.NET Web Services Designer
            InitializeComponent();
        }
        /* End of the constructor */ 


        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() 
        {
        }
        /* End of the method */ 


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) 
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);  
        }
        /* End of the method */
        

        #endregion  // Initialization


        #region Public Methods


		/// <summary>
		/// Reschedules the task.
		/// </summary>
		/// <param name="task">The task.</param>
		[WebMethod(), SoapHeader("Authentication",Direction=SoapHeaderDirection.In)]
		public ScheduleDataSet RescheduleTask(TaskInfo task)
		{
			TimingStart();
			// Authentication is checked before any data access, so an unauthenticated call never
			// reaches the database.
			CheckSoapAuthentication(this.Authentication, Context);
			
			ScheduleDataSet ds = null;
			bool errorOccurred = false;
			string errorMessage = null;

			// Attempt to schedule
			try
			{
				ScheduleDataAccess sda = new ScheduleDataAccess();
				// The record is reloaded by ID so the staleness and status checks see the current
				// database row, not the client's copy.
				ds = sda.Load(task.ScheduleID);

				// Check for existence
				if(ds.SCHEDULE == null || ds.SCHEDULE.Rows.Count == 0)
				{
					Log.Write(LogLevel.ERROR, "No scheduled task record exists for ID {0}.", task.ScheduleID);
					errorOccurred = true;
					errorMessage = Resources.GetString("ERROR_NO_MATCHING_RECORD");
				}

				if(!errorOccurred)
				{
					// Grab datarow
					ScheduleDataSet.SCHEDULERow schRow = (ScheduleDataSet.SCHEDULERow)ds.SCHEDULE.Rows[0];
							
					// Check updated datetime
					if(schRow.UPDATE_DATE.ToString("s") != task.UpdateDateTime.ToString("s"))
					{
						Log.Write(LogLevel.ERROR, "The schedule record for ID {0} has been recently updated.  Your client data is stale, please refresh it and try again.", task.ScheduleID);
						errorOccurred = true;
						errorMessage = Resources.GetString("ERROR_RECORD_OUT_OF_SYNCH");
					}

					if(!errorOccurred)
					{
						// Check if this record is already being processed
						if(schRow.SCHEDULE_STATUS_ID == 1)
						{
							Log.Write(LogLevel.ERROR, "The schedule record for ID {0} can not be modified since it is either already processing or has already been completed.  It currently has a status of {1}.", task.ScheduleID, schRow.SCHEDULE_STATUS_ID);
							errorOccurred = true;
							errorMessage = Resources.GetString("ERROR_RECORD_LOCKED");
						}

						if(!errorOccurred)
						{
							// Set new schedule datetime
							schRow.SCHEDULE_DATE = task.ScheduleDateTime;

							// Save scheduled task
							if ( sda.Save( ds ) == false )
							{
								// Save failed so treat this as an error
								string msg = "Unable to reschedule this task: " + "\r\n" + MercuryDataComponentBase.RetrieveColumnErrors( ds.SCHEDULE );
								Log.Write( LogLevel.ERROR, msg );
								// This throw is caught by the MercuryException handler below, so
								// the caller receives the generic updating-data fault instead of
								// this message, which survives only in the log.
								throw new MercuryException( msg, MercuryErrorCode.UNEXPECTED_ERROR );
							}
						}
					}
				}
			}
			catch(MercuryException me)
			{
				// Pass updating error back to caller
				string errMess = Resources.GetString("ERROR_UPDATING_DATA");
				Log.Write(LogLevel.ERROR, errMess);
				throw new MercurySoapException(errMess, Context, me);
			}
			catch(Exception ex)
			{
				// Pass updating error back to caller
				Log.Write(LogLevel.ERROR, "Unexpected error occurred.", ex);
				MercuryException mex = new MercuryException(MercuryErrorCode.UNEXPECTED_ERROR);
				throw new MercurySoapException(Resources.GetString("ERROR_UPDATING_DATA"), Context, mex);
			}

			// Timing is stopped only on the normal path; every thrown fault leaves the timer
			// running.
			TimingStop("RescheduleTask");

			// Result
			if(!errorOccurred)
			{
				// Good scheduled task
				return ds;
			}
			else
			{
				// Pass updating error back to caller
				Log.Write(LogLevel.ERROR, errorMessage);
				throw new MercurySoapException(errorMessage, Context);
			}
		}
		

		/// <summary>
		/// Deletes the task.
		/// </summary>
		/// <param name="scheduleID">The schedule id.</param>
		[WebMethod(), SoapHeader("Authentication",Direction=SoapHeaderDirection.In)]
		public bool DeleteTask(int scheduleID)
		{
			TimingStart();
			CheckSoapAuthentication(this.Authentication, Context);

			// Try the delete
			try
			{
				ScheduleDataAccess sda = new ScheduleDataAccess();
				
				// Delete task
				bool ret = sda.DeleteScheduledTask(scheduleID);
			
				TimingStop("DeleteTask");
				return ret;
			}
			catch (MercuryException me)
			{
				// Pass updating error back to caller
				string errMess = Resources.GetString("ERROR_DELETING_DATA");
				Log.Write(LogLevel.ERROR, errMess);
				throw new MercurySoapException(errMess, Context, me);
			}
			catch(Exception ex)
			{
				// Pass updating error back to caller
				Log.Write(LogLevel.ERROR, "Unexpected error occurred.", ex);
				MercuryException mex = new MercuryException(MercuryErrorCode.UNEXPECTED_ERROR);
				throw new MercurySoapException(Resources.GetString("ERROR_DELETING_DATA"), Context, mex);
			}
		}
			

		/// <summary>
		/// Loads the tasks.
		/// </summary>
		[WebMethod(), SoapHeader("Authentication",Direction=SoapHeaderDirection.In)]
		public ScheduleDataSet LoadTasks()
		{
			TimingStart();
			CheckSoapAuthentication(this.Authentication, Context);

			// Load schedule from database
			try
			{
				ScheduleDataAccess sda = new ScheduleDataAccess();
				// The parameterless Load returns every scheduled task rather than one record.
				ScheduleDataSet ds = sda.Load();
				
				TimingStop("LoadTasks");
				return ds;
			}
			catch(MercuryException me)
			{
				// Pass load error back to caller
				string errMess = Resources.GetString("ERROR_LOADING_DATA");
				Log.Write(LogLevel.ERROR, errMess);
				throw new MercurySoapException(errMess, Context, me);
			}
			catch(Exception ex)
			{
				// Pass load error back to caller
				Log.Write(LogLevel.ERROR, "Unexpected error occurred.", ex);
				MercuryException mex = new MercuryException(MercuryErrorCode.UNEXPECTED_ERROR);
				throw new MercurySoapException(Resources.GetString("ERROR_LOADING_DATA"), Context, mex);
			}
		}
		

		#endregion
	}
	/* End of the class */ 
}
/* End of the namespace */ 
