using System;
using System.Xml.Serialization;
using System.Collections;
using System.ComponentModel;

#region CodeClean_using statements
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;
using CALBETEC.Mercury.Components.UDA;
using System.Web.Services;
using CALBETEC.Mercury.Components;
using System.Reflection; 

#endregion CodeClean_using statements 

namespace CALBETEC.Mercury.WebServices
{
	/// <summary>
	/// UDA.  Created 4/4/2006.  This namespace contains the files that provide an interface to all the methods
	/// associated with the UDA web service for Mercury processes.
	/// version 1.0 (also known as 5.1.1)
	/// </summary>
	[WebService(Description="Mercury 5.1 - UDA Web Service", Namespace="http://florist.example/webservices/")]	
	public class UDA : WebServiceBase
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private IContainer components = null;

		/// <summary>
		/// the default constructor.
		/// </summary>
		public UDA()
		{
			// CODEGEN: This call is required by the ASP.NET Web Services Designer
			InitializeComponent();
		}

		/// <summary>
		/// Initialze Components
		/// </summary>
		private void InitializeComponent()
		{
		}
		/// <summary>
		/// release localy used objects.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);		
		}

		/// <summary>
		/// Places an item in the UDA queue.
		/// </summary>

		[WebMethod]
		[System.Web.Services.Protocols.SoapHeader("Authentication", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
		public bool AddToQueue(UDATransferType udaTransferType, int refID, bool deleteOnSuccess)
		{
			// Authentication is checked outside the try, so a failure here is not logged or
			// wrapped as a queue error.
			CheckSoapAuthentication(Authentication,Context);

			try  
			{
				return InsertIntoUDAQueue(udaTransferType, refID, deleteOnSuccess, null);
			}
			catch (Exception exc)
			{               
				string msg="Error adding an item to the UDA queue.";
				Log.Write(LogLevel.ERROR,msg,exc);
				// Any failure reaches the SOAP caller as a MercurySoapException that carries the
				// original exception.
				throw new MercurySoapException(msg, Context, exc);               
			}
		}

		/// <summary>
		/// Places an item in the UDA queue.
		/// </summary>

		[WebMethod]
		[System.Web.Services.Protocols.SoapHeader("Authentication", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
		public bool AddFilesToQueue(UDATransferType udaTransferType, string[] fileNames, bool deleteOnSuccess)
		{
			// Authentication is checked outside the try, so a failure here is not logged or
			// wrapped as a queue error.
			CheckSoapAuthentication(Authentication,Context);

			bool success = false;
			FileIndex fileIndex;
			FileIndexDataset dsFileIds;
			FileIndexDataset.FILE_INDEXRow newRowFileId = null;
			MercuryDataTransaction transaction;

			try  
			{
				fileIndex = new FileIndex();
				dsFileIds = fileIndex.Create();

				foreach(string fileName in fileNames)
				{
					newRowFileId = dsFileIds.FILE_INDEX.NewFILE_INDEXRow();

					newRowFileId.PHYSICAL_FILE_NAME = fileName;
					// Every row is tagged as a UDA file, whatever the transfer type.
					newRowFileId.FILE_TYP_ID = (int)FileIndexType.UDA;
					dsFileIds.FILE_INDEX.AddFILE_INDEXRow(newRowFileId);
				}

				// The transaction opens only after every row is built in memory, so a bad file
				// name list fails before any database work starts.
				transaction = new MercuryDataTransaction(Database.Queue);

				try
				{    
					Log.Write(LogLevel.DEBUG, "Saving to File Index.");
					success=fileIndex.Save(dsFileIds, transaction);

					if (!success)		// save unsuccessful
					{
						Log.Write(LogLevel.DEBUG, "Save to File Index failed.  Attempting to Rollback transaction.");
						// Roll back before returning false so nothing from the partial save stays
						// pending.
						transaction.Rollback();
						Log.Write(LogLevel.INFO, "Transaction Rollback complete.");
						return false;	
					}

					// The save was successful, now save to the UDA 
					newRowFileId = (FileIndexDataset.FILE_INDEXRow)dsFileIds.FILE_INDEX.Rows[0];
					// The queue entry refers to the FILE_GROUP_ID read from the first row after
					// Save has run. An empty fileNames array leaves no row here, so this throws
					// and the catch below rolls the transaction back.
					success = InsertIntoUDAQueue(udaTransferType, newRowFileId.FILE_GROUP_ID, deleteOnSuccess, transaction);

					// If the save was successful for both components, perform a commit and nudge the UDA
					// Otherwise, perform a rollback.
					if (success)
					{
						Log.Write(LogLevel.DEBUG, "Attempting to Commit transaction.");
						transaction.Commit();
						Log.Write(LogLevel.DEBUG, "Transaction Commit complete.");

						// The agent is nudged only after Commit, so any work it looks for has
						// already been committed.
						NudgeUtil.NudgeUDA(UDANudgeType.QueueFiles);

					}
					else		// save unsuccessful
					{
						Log.Write(LogLevel.DEBUG, "Save to UDA queue failed.  Attempting to Rollback transaction.");
						transaction.Rollback();
						Log.Write(LogLevel.INFO, "Transaction Rollback complete.");
					}
					return success; 
				}
				catch (Exception exc)
				{
					// Something went wrong, roll back the transaction
					if (transaction != null)
					{
						Log.Write(LogLevel.DEBUG, "Attempting to Rollback transaction.");
						transaction.Rollback();
						Log.Write(LogLevel.INFO, "Transaction Rollback complete.");

						throw exc;
					}
				}
				finally
				{
					// Make sure to dispose of the connection.
					transaction.Dispose();
					Log.Write(LogLevel.DEBUG, "Transaction object disposed.");
				}
			}
			catch (Exception exc)
			{               
				string msg="Error adding an item to the UDA queue.";
				Log.Write(LogLevel.ERROR,msg,exc);
				// Exceptions rethrown from the inner catch end up here and are wrapped for the
				// SOAP caller.
				throw new MercurySoapException(msg, Context, exc);               
			}


			return true;
		}

		/// <summary>
		/// Places an item in the UDA queue, inside the caller's transaction when one is given
		/// (the caller then nudges the agent after its commit).
		/// </summary>
		private bool InsertIntoUDAQueue(UDATransferType udaTransferType, int refID, bool deleteOnSuccess, MercuryDataTransaction transaction)
		{
			TimingStart();
			bool success = false;
			UDAQueueDataAccess udaQueueDA ;
			UDAQueueDataSet dsUDAQueue;
			UDAQueueDataSet.UDA_QUEUERow newRow;

			try  
			{
				udaQueueDA = new UDAQueueDataAccess();
				dsUDAQueue = udaQueueDA.Create();

				newRow = dsUDAQueue.UDA_QUEUE.NewUDA_QUEUERow();

				newRow.UDA_TRANSFER_TYP_ID = (int) udaTransferType;
				newRow.REF_ID = refID;
				// Convert.ToInt16 stores true as 1 and false as 0.
				newRow.DELETE_ON_PURGE = Convert.ToInt16(deleteOnSuccess);

				dsUDAQueue.UDA_QUEUE.AddUDA_QUEUERow(newRow);

				//Save the queue.
				Log.Write(LogLevel.DEBUG, "Saving to UDA queue.");
				success=udaQueueDA.Save(dsUDAQueue, transaction);

				// if the save was successful nudge UDA to see if there is any work to process
				if (success && transaction == null)
				{
					Log.Write(LogLevel.DEBUG, "Nudging UDA.");
					// The agent is nudged only when Save reports success and the row is committed.
					// A failed save returns false without a nudge.
					NudgeUtil.NudgeUDA(UDANudgeType.QueueFiles);

				}

				TimingStop(MethodInfo.GetCurrentMethod().Name);
				return success; 
			}
			catch (Exception exc)
			{               
				string msg="Error inserting an item into the UDA queue.";
				Log.Write(LogLevel.ERROR,msg,exc);
				// Callers such as AddToQueue wrap this exception again, so the caller sees both
				// messages.
				throw new MercurySoapException(msg, Context, exc);               
			}
		}

	}
}
