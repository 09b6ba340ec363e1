/*
 * Exposes message operations as SOAP web methods, each a thin wrapper that forwards its arguments
 * to a MercuryMessageDataAccess created for that call. Every method runs the same steps: check
 * that the Direct module is licensed for the current request Context, then check the
 * Authentication SOAP header, then call the data-access method of the same name. When the module
 * is not licensed, nothing else runs and the method returns its starting value (null, -1 or
 * false), or simply returns for void methods. Any exception is logged and rethrown as a
 * MercuryException, so callers see one exception type. The class keeps no state of its own between
 * calls.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Xml.Serialization;
using System.Web.Services;
using System.Web.Services.Protocols;
using CALBETEC.Mercury.Components.MercuryMessage;
using CALBETEC.Mercury.Common;

namespace CALBETEC.Mercury.WebServices
{
    /// <summary>
    /// Each method's SoapHeader attribute names a member called Authentication, and it is not
    /// declared here. So it must come from WebServiceBase, which also supplies
    /// CheckSoapAuthentication and Log.
    /// </summary>
    [WebService(Namespace = "http://florist.example/webservices/",
    Description = "CALBETEC Mercury Message Web Service")]
    public class MessageService : WebServiceBase
    {
        /// <summary>
        /// Gets the details of a message.
        /// </summary>
        /// <param name="msgID">ID of the message</param>
        /// <param name="mercID">Mercury ID of the message</param>
        /// <param name="isCanadian">Whether the message is Canadian</param>
        [WebMethod]
        [SoapHeader("Authentication", Direction = SoapHeaderDirection.In)]
        public MessageDetailDataset GetMessageDetail(Int64 msgID, string mercID, bool isCanadian)
        {
            // This stays null when the module is unlicensed, so a null result means either "not
            // licensed" or whatever null the data layer returns.
            MessageDetailDataset msgDetails = null;

            // The license check sits inside the try. An exception thrown by the check is therefore
            // logged and reported like any data-access failure.
            try
            {
                // Licensing is checked before authentication. An unlicensed installation gets a
                // silent empty result rather than an authentication error.
                if (WebServiceUtil.IsModuleLicensed(Context, LicenseModule.Direct))
                {
                    // Authentication uses the inbound header bound to Authentication together with
                    // the request Context. If this throws, the catch blocks below log the
                    // exception and rethrow it, and no data is read.
                    CheckSoapAuthentication(Authentication, Context);
                    // A new data-access object is created per call, so no connection or cached
                    // state is shared between requests or between methods.
                    MercuryMessageDataAccess messageData = new MercuryMessageDataAccess();
                    msgDetails = messageData.GetMessageDetail(msgID, mercID, isCanadian);
                }
            }
            catch (MercuryException err)
            {
                // This block must come before the general Exception catch. C# rejects a more
                // specific catch placed after a general one, and this order is what keeps the
                // specific error code.
                Log.Write(LogLevel.ERROR, "Exception in GetMessageDetail web method", err);
                // The new exception takes its code from the caught one's ErrorID, cast back to
                // MercuryErrorCode, so the client sees the same code the data layer raised.
                throw new MercuryException((MercuryErrorCode)err.ErrorID, err);
            }
            catch (Exception ex)
            {
                // Anything that is not a MercuryException ends up here.
                Log.Write(LogLevel.ERROR, "Exception in GetMessageDetail web method", ex);
                // Any other failure is reported with the generic StdError code, with the original
                // exception passed along.
                throw new MercuryException(MercuryErrorCode.StdError, ex);
            }
            // This line is reached only when no exception occurred.
            return msgDetails;
        }

        /// <summary>
        /// Gets a list of messages for the following parameters.
        /// </summary>
        /// <param name="wireService">Wire Service ie CALBETEC, GWCS, ITWC etc</param>
        /// <param name="storeID">Store ID</param>
        /// <param name="msgType">Message type can be CAN, DEN, ANS, FOR GEN FAC and GEN CALBETEC </param>
        /// <param name="msgDirection"> must be Inbound or Outbound</param>
        /// <param name="delivDate"> Date of delivery of flowers. DateTime?</param>
        /// <param name="msgDate">Date the message was received or send. DateTime?</param>
        /// <param name="memberCode"> two chars member Code</param>
        /// <param name="ticketNum">ZZ Ticket Number</param>
        /// <param name="recipientName">Recipient Name as listed in the message</param> 
        /// <param name="mercuryNum">ID of the message</param> 
        /// <param name="maxRows">Largest number of rows to return</param>
        /// <param name="msgID">ID of the message taken from the database</param>
        /// <returns>MessageListDataset or exception occured</returns>
        [WebMethod]
        [SoapHeader("Authentication", Direction = SoapHeaderDirection.In)]
        public MessageListDataset GetMessageList(Int32 wireService, Int32 storeID, Int32 msgType,
            Int16 msgDirection, DateTime? delivDate, DateTime? msgDate, string memberCode, string ticketNum, string recipientName, string mercuryNum, 
            Int32 maxRows, Int32 msgID)
        {
            // As in GetMessageDetail, this is null when the Direct module is not licensed.
            MessageListDataset msgList = null;

            try
            {
                // Same gate as the other methods: if the module is unlicensed, none of the twelve
                // search arguments are looked at.
                if (WebServiceUtil.IsModuleLicensed(Context, LicenseModule.Direct))
                {
                    CheckSoapAuthentication(Authentication, Context);
                    MercuryMessageDataAccess messageData = new MercuryMessageDataAccess();
                    // All twelve parameters are forwarded unchanged and in the same order. The
                    // nullable dates, empty strings and maxRows are all left for the data layer to
                    // interpret.
                    msgList = messageData.GetMessageList(wireService, storeID, msgType, msgDirection, delivDate, msgDate,
                        memberCode, ticketNum, recipientName, mercuryNum, maxRows, msgID);
                }
            }
            catch (MercuryException err)
            {
                Log.Write(LogLevel.ERROR, "Exception in GetMessageList web method", err);
                // This keeps the data layer's error code for the caller, as in every method of
                // this class.
                throw new MercuryException((MercuryErrorCode)err.ErrorID, err);
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.ERROR, "Exception in GetMessageList web method", ex);
                throw new MercuryException(MercuryErrorCode.StdError, ex);
            }
            // The list is returned as built by the data layer; no row limit or filtering is
            // applied here.
            return msgList;
        }

        /// <summary>
        /// Get History of a message when a message is selected in floor and viewed in the detail using the mercury number
        /// </summary>
        /// <param name="msgID">Mercury ID of the selected message</param>
        /// <returns>OrderMsgHistoryDataset dataset when successful or exception occured</returns>
        [WebMethod]
        [SoapHeader("Authentication", Direction = SoapHeaderDirection.In)]
        public OrderMsgHistoryDataset GetOrderMsgHistory(Int64 msgID)
        {
            // This stays null if the module is unlicensed.
            OrderMsgHistoryDataset msgHistory = null;

            try
            {
                if (WebServiceUtil.IsModuleLicensed(Context, LicenseModule.Direct))
                {
                    CheckSoapAuthentication(Authentication, Context);
                    MercuryMessageDataAccess messageData = new MercuryMessageDataAccess();
                    // The history lookup takes only the message ID; no store or wire-service
                    // filter is applied at this level.
                    msgHistory = messageData.GetOrderMsgHistory(msgID);
                }
            }
            catch (MercuryException err)
            {
                Log.Write(LogLevel.ERROR, "Exception in GetOrderMsgHistory web method", err);
                throw new MercuryException((MercuryErrorCode)err.ErrorID, err);
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.ERROR, "Exception in GetOrderMsgHistory web method", ex);
                throw new MercuryException(MercuryErrorCode.StdError, ex);
            }
            return msgHistory;
        }

        /// <summary>
        /// gets the message batch number
        /// </summary>
        /// <returns>message mailbox batch number that was generated from the database</returns>
        [WebMethod]
        [SoapHeader("Authentication", Direction = SoapHeaderDirection.In)]
        public int GetMsgBatchNum()
        {
            // Here -1 is the value returned when the module is unlicensed, since the data call is
            // skipped. A caller receiving -1 should not treat it as a real batch number.
            int batchNum = -1;

            try
            {
                if (WebServiceUtil.IsModuleLicensed(Context, LicenseModule.Direct))
                {
                    CheckSoapAuthentication(Authentication, Context);
                    MercuryMessageDataAccess messageData = new MercuryMessageDataAccess();
                    // A successful call replaces the -1 with the number produced by the data
                    // layer.
                    batchNum = messageData.GetMsgBatchNum();
                }
            }
            catch (MercuryException err)
            {
                Log.Write(LogLevel.ERROR, "Exception in GetMsgBatchNum web method", err);
                throw new MercuryException((MercuryErrorCode)err.ErrorID, err);
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.ERROR, "Exception in GetMsgBatchNum web method", ex);
                throw new MercuryException(MercuryErrorCode.StdError, ex);
            }

            return batchNum;
        }

        /// <summary>
        /// signals the end of a message batch. This should be the last database call made within a particular batch
        /// </summary>
        /// <param name="batchNum">batch number</param>
        [WebMethod]
        [SoapHeader("Authentication", Direction = SoapHeaderDirection.In)]
        public void EndMsgBatch(Int64 batchNum)
        {
            // Being void, this method gives no sign when the module is unlicensed. The call just
            // returns and the batch is not ended.
            try
            {
                if (WebServiceUtil.IsModuleLicensed(Context, LicenseModule.Direct))
                {
                    CheckSoapAuthentication(Authentication, Context);
                    MercuryMessageDataAccess messageData = new MercuryMessageDataAccess();
                    // The batch number is passed as Int64, while GetMsgBatchNum returns int. The
                    // widening conversion means any value from that method fits.
                    messageData.EndMsgBatch(batchNum);
                }
            }
            catch (MercuryException err)
            {
                Log.Write(LogLevel.ERROR, "Exception in EndMsgBatch web method", err);
                throw new MercuryException((MercuryErrorCode)err.ErrorID, err);
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.ERROR, "Exception in EndMsgBatch web method", ex);
                throw new MercuryException(MercuryErrorCode.StdError, ex);
            }
        }

        /// <summary>
        /// GetRecPending
        /// </summary>
        [WebMethod]
        [SoapHeader("Authentication", Direction = SoapHeaderDirection.In)]
        public RecPendingDataset GetRecPending(Int64 storeID)
        {
            // This stays null when the module is unlicensed.
            RecPendingDataset rpDataset = null;

            try
            {
                if (WebServiceUtil.IsModuleLicensed(Context, LicenseModule.Direct))
                {
                    CheckSoapAuthentication(Authentication, Context);
                    MercuryMessageDataAccess messageData = new MercuryMessageDataAccess();
                    // The store ID is forwarded as is; no check for zero or negative IDs happens
                    // here.
                    rpDataset = messageData.GetRecPending(storeID);
                }
            }
            catch (MercuryException err)
            {
                Log.Write(LogLevel.ERROR, "Exception in GetRecPending web method", err);
                throw new MercuryException((MercuryErrorCode)err.ErrorID, err);
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.ERROR, "Exception in GetRecPending web method", ex);
                throw new MercuryException(MercuryErrorCode.StdError, ex);
            }

            return rpDataset;
        }

        /// <summary>
        /// Saves a recevied pending ZC message. Called after a ZC message is successfully sent.
        /// </summary>
        [WebMethod]
        [SoapHeader("Authentication", Direction = SoapHeaderDirection.In)]
        public void SaveRecPending(Int64 msgID, Int64 ticketID, string fillingFlorist, string sendingFlorist,
           Int32 empID, double orderAmt, string recipientName, DateTime deliveryDate, Int32 occassionID, Int64 storeID,
           bool relistedOrder, string contactName, double wireExchangeRate)
        {
            // As with EndMsgBatch, an unlicensed call returns normally without saving anything.
            // Callers cannot tell a skipped save from a completed one.
            try
            {
                if (WebServiceUtil.IsModuleLicensed(Context, LicenseModule.Direct))
                {
                    CheckSoapAuthentication(Authentication, Context);
                    MercuryMessageDataAccess messageData = new MercuryMessageDataAccess();
                    // All thirteen values are forwarded positionally in the declared order. Adding
                    // or reordering a parameter means changing both this call and the data-access
                    // signature. Unlike GetMessageList, deliveryDate here is a non-nullable
                    // DateTime.
                    messageData.SaveRecPending(msgID, ticketID, fillingFlorist, sendingFlorist,
                                               empID, orderAmt, recipientName, deliveryDate, occassionID, storeID, relistedOrder,contactName, wireExchangeRate);
                }
            }
            catch (MercuryException err)
            {
                Log.Write(LogLevel.ERROR, "Exception in SaveRecPending web method", err);
                throw new MercuryException((MercuryErrorCode)err.ErrorID, err);
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.ERROR, "Exception in SaveRecPending web method", ex);
                throw new MercuryException(MercuryErrorCode.StdError, ex);
            }
        }

        /// <summary>
        /// Deletes a recevied pending ZC message. Called after a ZC message is successfully filled.
        /// </summary>
        [WebMethod]
        [SoapHeader("Authentication", Direction = SoapHeaderDirection.In)]
        public void DeleteRecPending(Int64 msgID)
        {
            // This delete is void, so an unlicensed module or a missing row produces no error
            // unless the data layer throws.
            try
            {
                if (WebServiceUtil.IsModuleLicensed(Context, LicenseModule.Direct))
                {
                    CheckSoapAuthentication(Authentication, Context);
                    MercuryMessageDataAccess messageData = new MercuryMessageDataAccess();
                    // Only the message ID identifies the pending entry to remove.
                    messageData.DeleteRecPending(msgID);
                }
            }
            catch (MercuryException err)
            {
                Log.Write(LogLevel.ERROR, "Exception in DeleteRecPending web method", err);
                throw new MercuryException((MercuryErrorCode)err.ErrorID, err);
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.ERROR, "Exception in DeleteRecPending web method", ex);
                throw new MercuryException(MercuryErrorCode.StdError, ex);
            }
        }

        /// <summary>
        /// locks/unlocks a message record in the database
        /// </summary>
        /// <returns>true if action was successfull, false if the action was unsuccessful, and exception if an error occured.</returns>
        [WebMethod]
        [SoapHeader("Authentication", Direction = SoapHeaderDirection.In)]
        public bool LockMessage(Int64 msgID, bool lockit)
        {
            // False comes back both when the module is unlicensed and when the data layer reports
            // failure. Only a thrown exception marks an actual error.
            bool retVal = false;

            try
            {
                if (WebServiceUtil.IsModuleLicensed(Context, LicenseModule.Direct))
                {
                    CheckSoapAuthentication(Authentication, Context);
                    MercuryMessageDataAccess messageData = new MercuryMessageDataAccess();
                    // The lockit flag is forwarded unchanged; the data layer decides between lock
                    // and unlock.
                    retVal = messageData.LockMessage(msgID, lockit);
                }
            }
            catch (MercuryException err)
            {
                Log.Write(LogLevel.ERROR, "Exception in LockMessage web method", err);
                throw new MercuryException((MercuryErrorCode)err.ErrorID, err);
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.ERROR, "Exception in LockMessage web method", ex);
                throw new MercuryException(MercuryErrorCode.StdError, ex);
            }
            return retVal;
        }

        /// <summary>
        /// Sets the message ACK
        /// </summary>
        /// <returns>true if the message update succeeds, otherwise false</returns>
        [WebMethod]
        [SoapHeader("Authentication", Direction = SoapHeaderDirection.In)]
        public bool AcknowledgeMessage(Int64 msgID, Int32 employeeID, Int32 internalMsgID)
        {
            // False here can also mean the call never reached the data layer because of licensing.
            bool retVal = false;

            try
            {
                if (WebServiceUtil.IsModuleLicensed(Context, LicenseModule.Direct))
                {
                    CheckSoapAuthentication(Authentication, Context);
                    MercuryMessageDataAccess messageData = new MercuryMessageDataAccess();
                    // The employee and internal message IDs are passed through without validation.
                    retVal = messageData.AcknowledgeMessage(msgID, employeeID, internalMsgID);
                }
            }
            catch (MercuryException err)
            {
                Log.Write(LogLevel.ERROR, "Exception in AcknowledgeMessage web method", err);
                throw new MercuryException((MercuryErrorCode)err.ErrorID, err);
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.ERROR, "Exception in AcknowledgeMessage web method", ex);
                throw new MercuryException(MercuryErrorCode.StdError, ex);
            }
            return retVal;
        }

        /// <summary>
        /// DeleteMessage
        /// </summary>
        [WebMethod]
        [SoapHeader("Authentication", Direction = SoapHeaderDirection.In)]
        public bool DeleteMessage(Int64 msgID)
        {
            // This stays false when unlicensed, the same value as a delete the data layer reports
            // as failed.
            bool retVal = false;

            try
            {
                if (WebServiceUtil.IsModuleLicensed(Context, LicenseModule.Direct))
                {
                    CheckSoapAuthentication(Authentication, Context);
                    MercuryMessageDataAccess messageData = new MercuryMessageDataAccess();
                    // The result is whatever the data layer returns for this message ID.
                    retVal = messageData.DeleteMessage(msgID);
                }
            }
            catch (MercuryException err)
            {
                Log.Write(LogLevel.ERROR, "Exception in DeleteMessage web method", err);
                throw new MercuryException((MercuryErrorCode)err.ErrorID, err);
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.ERROR, "Exception in DeleteMessage web method", ex);
                throw new MercuryException(MercuryErrorCode.StdError, ex);
            }
            return retVal;
        }

        /// <summary>
        /// SetRequiresAttention
        /// </summary>
        [WebMethod]
        [SoapHeader("Authentication", Direction = SoapHeaderDirection.In)]
        public bool SetRequiresAttention(Int64 msgID, Int32 reqAttnVal)
        {
            // False here can mean unlicensed as well as not updated.
            bool retVal = false;

            try
            {
                if (WebServiceUtil.IsModuleLicensed(Context, LicenseModule.Direct))
                {
                    CheckSoapAuthentication(Authentication, Context);
                    MercuryMessageDataAccess messageData = new MercuryMessageDataAccess();
                    // reqAttnVal is an Int32 passed straight through. Any range or meaning of its
                    // values is enforced only by the data layer.
                    retVal = messageData.SetRequiresAttention(msgID, reqAttnVal);
                }
            }
            catch (MercuryException err)
            {
                Log.Write(LogLevel.ERROR, "Exception in SetRequiresAttention web method", err);
                throw new MercuryException((MercuryErrorCode)err.ErrorID, err);
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.ERROR, "Exception in SetRequiresAttention web method", ex);
                throw new MercuryException(MercuryErrorCode.StdError, ex);
            }
            return retVal;
        }


        /// <summary>
        /// Gets the messages related to a message.
        /// </summary>
        [WebMethod]
        [SoapHeader("Authentication", Direction = SoapHeaderDirection.In)]
        public MessageListDataset GetRelatedMessages(Int64 msgID, Int64 internalMsgID)
        {
            // This stays null when the module is unlicensed.
            MessageListDataset msgList = null;

            try
            {
                if (WebServiceUtil.IsModuleLicensed(Context, LicenseModule.Direct))
                {
                    CheckSoapAuthentication(Authentication, Context);
                    MercuryMessageDataAccess messageData = new MercuryMessageDataAccess();
                    // The relation lookup uses both IDs. It returns the same dataset type as
                    // GetMessageList, so callers can display either result with the same handling.
                    msgList = messageData.GetRelatedMessages(msgID, internalMsgID);
                }
            }
            catch (MercuryException err)
            {
                Log.Write(LogLevel.ERROR, "Exception in GetRelatedMessages web method", err);
                throw new MercuryException((MercuryErrorCode)err.ErrorID, err);
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.ERROR, "Exception in GetRelatedMessages web method", ex);
                throw new MercuryException(MercuryErrorCode.StdError, ex);
            }

            // This is reached only when no exception was thrown. It holds null or the list built
            // by the data layer.
            return msgList;
        }        
    }
}
