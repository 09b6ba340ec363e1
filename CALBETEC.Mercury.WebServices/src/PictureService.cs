/*
 * Exposes picture, ticket, email and configuration operations as ASP.NET SOAP web methods. Each
 * method is a thin wrapper that passes its arguments to one PictureDataAccess instance and returns
 * what that call gives back. Every method follows the same sequence: start timing, check the
 * incoming Authentication SOAP header against the request context, write log lines, call the data
 * layer, then stop timing in a finally block under the method's own name. Exceptions are logged
 * and swallowed rather than sent to the client as SOAP faults, so a failed call returns null, or
 * false for CreateASKMessage. TimingStart, TimingStop, CheckSoapAuthentication and the
 * Authentication member are inherited from the base class.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Business;
using CALBETEC.Mercury.Components.Picture;

namespace CALBETEC.Mercury.WebServices
{
	/// <summary>
	/// The Namespace value qualifies the XML elements of every SOAP message and of the generated
	/// WSDL, so changing it breaks client proxies already built against it.
	/// </summary>
	[ WebService(
		 Description="CALBETEC Mercury Picture Web Service",
		 Namespace="http://florist.example/webservices/" )]
	public class PictureService : WebServiceBase
	{

        #region Private members

        /// <summary>
        /// Created in the constructor and used by every web method below; it is the only dependency
        /// the web methods reach through the instance.
        /// </summary>
        private PictureDataAccess _pictureDataAccess;

        #endregion

        #region Constructor
		/// <summary>
		/// ASP.NET creates a service object for each request, so this constructor and the data
		/// access object it builds run once per call, not once per application.
		/// </summary>
		public PictureService()
		{
			//CODEGEN: This call is required by the ASP.NET Web Services Designer
			InitializeComponent();

            _pictureDataAccess = new PictureDataAccess();
		}
		#endregion

		#region Component Designer generated code
		
		//Required by the Web Services Designer 
		private System.ComponentModel.IContainer components = null;
		
		/// <summary>
		/// Empty, so components stays null and Dispose has nothing of its own to release.
		/// </summary>
		private void InitializeComponent()
		{
		}
		
		#endregion
		
		#region Component Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components is only ever initialized to null in this class, so this branch is
			// skipped; the null check keeps Dispose from throwing.
			if(disposing && components != null)
			{
				components.Dispose();
			}
			// Runs whether or not disposing is true, so the base class always gets to release what
			// it owns.
			base.Dispose(disposing);		
		}
		
		#endregion		
		#region Web Services
		/// <summary>
		/// The SoapHeader attribute makes ASP.NET deserialize the incoming header into the member
		/// named Authentication before the body runs. Direction In means nothing is written back
		/// into the response header. Every web method below carries the same attribute.
		/// </summary>
		[WebMethod, SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
        public PictureDataSet GetPictureList(int indvOrgId, string indvOrgTypCD)
        {
            // Stays null if authentication or the data call throws, and that null is what the
            // client then receives.
            PictureDataSet pictureDS = null;
            try 
            {
                // TimingStart sits inside the try, so the TimingStop in the finally still pairs
                // with it when authentication fails.
                TimingStart();
                // Authentication is checked before arguments are logged or data is touched, so a
                // rejected request never reaches the data layer; if the check throws, control goes
                // straight to the catch blocks.
                CheckSoapAuthentication(this.Authentication, this.Context );
                Log.Write(LogLevel.VERBOSE, "Picture Webservice: Calling the GetPictureList method.");
                // Adds the argument values to the VERBOSE line above; with indvOrgId 42 and
                // indvOrgTypCD "S" the message ends in "for indvOrgId:42, indvOrgTypCD:S".
                Log.Write(LogLevel.DEBUG, "Picture Webservice: Calling the GetPictureList method for indvOrgId:{0}, indvOrgTypCD:{1}", indvOrgId, indvOrgTypCD);
				pictureDS = _pictureDataAccess.GetPictureList(indvOrgId, indvOrgTypCD);

            }
            catch(MercuryException mex)
            {
                // MercuryException has to be caught before Exception, because C# rejects a catch
                // clause that follows one for its base type. Both handlers only log, so they
                // differ only in which one matches.
                Log.Write(LogLevel.ERROR, "Exception in GetPictureList web method", mex);
            }
            catch(Exception e)
            {
                Log.Write(LogLevel.ERROR, "Exception in GetPictureList web method", e);
            }
            finally
            {
                // GetCurrentMethod().Name evaluates to "GetPictureList" here, so each timing entry
                // carries the web method's own name; the finally runs on success and failure
                // alike.
                TimingStop(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            // Null here means either the data layer returned null or an exception was logged; the
            // response alone does not say which.
            return pictureDS;
        }

		
        [WebMethod, SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
        public PictureDataSet RemovePicture(PictureDataSet pdRemove)
        {
            PictureDataSet pictureDS = null;
            try 
            {
                TimingStart();
                CheckSoapAuthentication(this.Authentication, this.Context );
                Log.Write(LogLevel.VERBOSE, "Picture Webservice: Calling the RemovePicture method.");
                // The client's dataset is passed to the data layer as received, and only a VERBOSE
                // line is logged, so its contents do not appear in the log.
                pictureDS = _pictureDataAccess.RemovePicture(pdRemove);

            }
            catch(MercuryException mex)
            {
                Log.Write(LogLevel.ERROR, "Exception in RemovePicture web method", mex);
            }
            catch(Exception e)
            {
                Log.Write(LogLevel.ERROR, "Exception in RemovePicture web method", e);
            }
            finally
            {
                TimingStop(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            return pictureDS;
        }


        [WebMethod, SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
        public PictureDataSet UpdatePictureUrl(string url, string clientTransID, string mnapiTransID, int pictureID)
        {
            PictureDataSet pictureDS = null;
            try 
            {
                TimingStart();
                CheckSoapAuthentication(this.Authentication, this.Context );
                Log.Write(LogLevel.VERBOSE, "Picture Webservice: Calling the UpdatePictureUrl method.");
                // The url is written to the DEBUG log as given; clientTransID and mnapiTransID are
                // passed on but not logged.
                Log.Write(LogLevel.DEBUG, "Picture Webservice: Calling the UpdatePictureUrl method for pictureID:{0}, url:{1}",pictureID, url);
                // All four arguments go through unchanged; this layer does no checks on url or
                // pictureID.
                pictureDS = _pictureDataAccess.UpdatePictureUrl(url, clientTransID, mnapiTransID, pictureID);

            }
            catch(MercuryException mex)
            {
                Log.Write(LogLevel.ERROR, "Exception in UpdatePictureUrl web method", mex);
            }
            catch(Exception e)
            {
                Log.Write(LogLevel.ERROR, "Exception in UpdatePictureUrl web method", e);
            }
            finally
            {
                TimingStop(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            return pictureDS;
        }



        [WebMethod, SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
        public PictureDataSet UpdateSentIndicator(int sentInd, int pictureID)
        {
            PictureDataSet pictureDS = null;
            try 
            {
                TimingStart();
                CheckSoapAuthentication(this.Authentication, this.Context );
                Log.Write(LogLevel.VERBOSE, "Picture Webservice: Calling the UpdateSentIndicator method.");
                Log.Write(LogLevel.DEBUG, "Picture Webservice: Calling the UpdateSentIndicator method for pictureID:{0}, sentInd:{1}",pictureID, sentInd);
                // sentInd is passed through as received with no range check here, so any int value
                // reaches the data access call.
                pictureDS = _pictureDataAccess.UpdateSentIndicator(sentInd, pictureID);

            }
            catch(MercuryException mex)
            {
                Log.Write(LogLevel.ERROR, "Exception in UpdateSentIndicator web method", mex);
            }
            catch(Exception e)
            {
                Log.Write(LogLevel.ERROR, "Exception in UpdateSentIndicator web method", e);
            }
            finally
            {
                TimingStop(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            return pictureDS;
        }


        [WebMethod, SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
        public PictureDataSet AttachPicture(PictureDataSet pdAttach, byte[] photo, 
                                        string wireCode, string attachDisplayVal, string pictureType, int count)
        {
            PictureDataSet pictureDS = null;
            try 
            {
                TimingStart();
                CheckSoapAuthentication(this.Authentication, this.Context );
                Log.Write(LogLevel.VERBOSE, "Picture Webservice: Calling the AttachPicture method.");
                // Log.Write arguments are evaluated before the call whatever the log level. A null
                // photo therefore throws here, is caught by the general handler, and the method
                // returns null without calling the data layer. pictureType is the only argument
                // left out of this line.
                Log.Write(LogLevel.DEBUG, "Picture Webservice: Calling the AttachPicture with parametes photo length:{0}, attachDisplayVal:{1}, wireCode:{2}, count:{3}",photo.Length,attachDisplayVal, wireCode, count);
                // The dataset, the raw photo bytes and the four scalar arguments all travel in one
                // SOAP request and are handed over together in one data access call.
                pictureDS = _pictureDataAccess.AttachPicture(pdAttach, photo, wireCode, attachDisplayVal, pictureType, count);

            }
            catch(MercuryException mex)
            {
                Log.Write(LogLevel.ERROR, "Exception in AttachPicture web method", mex);
            }
            catch(Exception e)
            {
                Log.Write(LogLevel.ERROR, "Exception in AttachPicture web method", e);
            }
            finally
            {
                TimingStop(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            return pictureDS;
        }



        [WebMethod, SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
        public bool CreateASKMessage(PictureTicketDataset pictureTicketData, string url, string pictureType, int operatorID)
        {
            // Unlike the other methods, the start and end log lines sit outside the try, so both
            // are written even when authentication fails; neither falls inside the timed section.
            Log.Write(LogLevel.VERBOSE, "Start CreateAskMessage method.");
            // Any exception leaves this false, so the client sees the same value for a rejected or
            // failed call as for the data layer reporting that no message was created.
            bool askMessageCreated = false;
            try 
            {
                TimingStart();
                CheckSoapAuthentication(this.Authentication, this.Context );
                Log.Write(LogLevel.DEBUG, "Picture Webservice: Calling the CreateAskMessage for url:{0}",url);
                // Takes the PictureTicketDataset shape that GetPictureTicketInfo returns, plus the
                // url, picture type and operator id.
                askMessageCreated = _pictureDataAccess.CreateASKMessage(pictureTicketData, url, pictureType, operatorID);

            }
            catch(MercuryException mex)
            {
                Log.Write(LogLevel.ERROR, "Exception in CreateAskMessage web method", mex);
            }
            catch(Exception e)
            {
                Log.Write(LogLevel.ERROR, "Exception in CreateAskMessage web method", e);
            }
            finally
            {
                TimingStop(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            // Runs after the finally, so it is logged after both success and a handled failure.
            Log.Write(LogLevel.VERBOSE, "End CreateAskMessage method.");
            return askMessageCreated;
        }



        [WebMethod, SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
        public byte[] ViewPicture(int pictureID)
        {
            // Null is returned on failure. A successful result is sent in the SOAP body as base64,
            // because that is how XML serialization writes a byte array.
            byte[] photo = null;
            try 
            {
                TimingStart();
                CheckSoapAuthentication(this.Authentication, this.Context );
                Log.Write(LogLevel.VERBOSE, "Picture Webservice: Calling the ViewPicture method.");
                Log.Write(LogLevel.DEBUG, "Picture Webservice: Calling the ViewPicture method for pictureID:{0}",pictureID);
                // Uses the same pictureID key as GetPictureInfo, but returns the image bytes
                // rather than a PictureDataSet.
                photo = _pictureDataAccess.ViewPicture(pictureID);

            }
            catch(MercuryException mex)
            {
                Log.Write(LogLevel.ERROR, "Exception in ViewPicture web method", mex);
            }
            catch(Exception e)
            {
                Log.Write(LogLevel.ERROR, "Exception in ViewPicture web method", e);
            }
            finally
            {
                TimingStop(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            return photo;
        }



        [WebMethod, SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
        public string GetEmployeeName(int employeeID)
        {
            // Null on any failure, which the client cannot tell apart from a lookup that found no
            // name.
            string empName = null;
            try 
            {
                TimingStart();
                CheckSoapAuthentication(this.Authentication, this.Context );
                Log.Write(LogLevel.VERBOSE, "Picture Webservice: Calling the GetEmployeeName method.");
                Log.Write(LogLevel.DEBUG, "Picture Webservice: Calling the GetEmployeeName method for employeeID:{0}",employeeID);
                empName = _pictureDataAccess.GetEmployeeName(employeeID);

            }
            catch(MercuryException mex)
            {
                Log.Write(LogLevel.ERROR, "Exception in GetEmployeeName web method", mex);
            }
            catch(Exception e)
            {
                Log.Write(LogLevel.ERROR, "Exception in GetEmployeeName web method", e);
            }
            finally
            {
                TimingStop(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            return empName;
        }



        [WebMethod, SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
        public DataSet GetCustomerEmails(int indvOrgID)
        {
            // Returned as an untyped DataSet, unlike the typed datasets of the other methods, so
            // clients read its tables and columns by name.
            DataSet custEmail = null;
            try 
            {
                TimingStart();
                CheckSoapAuthentication(this.Authentication, this.Context );
                Log.Write(LogLevel.VERBOSE, "Picture Webservice: Calling the GetCustomerEmails method.");
                Log.Write(LogLevel.DEBUG, "Picture Webservice: Calling the GetCustomerEmails method for indvOrgID:{0}",indvOrgID);
                custEmail = _pictureDataAccess.GetCustomerEmails(indvOrgID);

            }
            catch(MercuryException mex)
            {
                Log.Write(LogLevel.ERROR, "Exception in GetCustomerEmails web method", mex);
            }
            catch(Exception e)
            {
                Log.Write(LogLevel.ERROR, "Exception in GetCustomerEmails web method", e);
            }
            finally
            {
                TimingStop(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            return custEmail;
        }



        [WebMethod, SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
        public PictureDataSet GetPictureInfo(int pictureID)
        {
            PictureDataSet pd = null;
            try 
            {
                TimingStart();
                CheckSoapAuthentication(this.Authentication, this.Context );
                Log.Write(LogLevel.VERBOSE, "Picture Webservice: Calling the GetPictureInfo method.");
                Log.Write(LogLevel.DEBUG, "Picture Webservice: Calling the GetPictureInfo method for pictureID:{0}",pictureID);
                // Returns a PictureDataSet keyed by a single pictureID, the same key ViewPicture,
                // UpdatePictureUrl and UpdateSentIndicator take.
                pd = _pictureDataAccess.GetPictureInfo(pictureID);

            }
            catch(MercuryException mex)
            {
                Log.Write(LogLevel.ERROR, "Exception in GetPictureInfo web method", mex);
            }
            catch(Exception e)
            {
                Log.Write(LogLevel.ERROR, "Exception in GetPictureInfo web method", e);
            }
            finally
            {
                TimingStop(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            return pd;
        }


        [WebMethod, SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
        public PictureTicketDataset GetPictureTicketInfo(int ticketID)
        {
            PictureTicketDataset pd = null;
            try 
            {
                TimingStart();
                CheckSoapAuthentication(this.Authentication, this.Context );
                Log.Write(LogLevel.VERBOSE, "Picture Webservice: Calling the GetPictureTicketInfo method.");
                Log.Write(LogLevel.DEBUG, "Picture Webservice: Calling the GetPictureTicketInfo method for ticketID:{0}",ticketID);
                // Returns a PictureTicketDataset, the type CreateASKMessage accepts as input.
                pd = _pictureDataAccess.GetPictureTicketInfo(ticketID);

            }
            catch(MercuryException mex)
            {
                Log.Write(LogLevel.ERROR, "Exception in GetPictureTicketInfo web method", mex);
            }
            catch(Exception e)
            {
                Log.Write(LogLevel.ERROR, "Exception in GetPictureTicketInfo web method", e);
            }
            finally
            {
                TimingStop(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            return pd;
        }

        [WebMethod, SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
        public ConfigDataSet GetPictureConfigDataSet()
        {
            ConfigDataSet ds = null;
            try 
            {
                TimingStart();
                CheckSoapAuthentication(this.Authentication, this.Context);
				Log.Write(LogLevel.DEBUG, "Picture Webservice: Calling the GetPictureConfigDataSet method");
                // The web method name differs from the data access method it calls, so timing
                // entries show GetPictureConfigDataSet while the data layer runs
                // GetPictureConfigInformation.
                ds =_pictureDataAccess.GetPictureConfigInformation();
            }
            catch(MercuryException mex)
            {
                Log.Write(LogLevel.ERROR, "Exception in GetPictureConfigDataSet web method", mex);
            }
            catch(Exception e)
            {
                Log.Write(LogLevel.ERROR, "Exception in GetPictureConfigDataSet web method", e);
            }
            finally
            {
                TimingStop(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }

            return ds;
        }

        [WebMethod, SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
        public ConfigDataSet GetEmailConfigDataSet()
        {
            ConfigDataSet ds = null;
            try 
            {
                TimingStart();
                CheckSoapAuthentication(this.Authentication, this.Context);
				Log.Write(LogLevel.DEBUG, "Picture Webservice: Calling the GetEmailConfigDataSet method");
                // Same ConfigDataSet type as GetPictureConfigDataSet, but filled by a different
                // data access call; a client must call the matching web method to get each set.
                ds = _pictureDataAccess.GetEmailConfigInformation();
            }
            catch(MercuryException mex)
            {
                Log.Write(LogLevel.ERROR, "Exception in GetEmailConfigDataSet web method", mex);
            }
            catch(Exception e)
            {
                Log.Write(LogLevel.ERROR, "Exception in GetEmailConfigDataSet web method", e);
            }
            finally
            {
                TimingStop(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }

            return ds;
        }

        [WebMethod, SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
        public MNAPIConfigDataSet GetMNAPIConfigDataSet()
        {
            MNAPIConfigDataSet ds = null;
            try 
            {
                TimingStart();
                CheckSoapAuthentication(this.Authentication, this.Context);
				Log.Write(LogLevel.DEBUG, "Picture Webservice: Calling the GetMNAPIConfigDataSet method");
                // Returns its own MNAPIConfigDataSet type rather than ConfigDataSet; like the
                // other config methods, it takes no arguments.
                ds =_pictureDataAccess.GetMNAPIConfigInformation();
            }
            catch(MercuryException mex)
            {
                Log.Write(LogLevel.ERROR, "Exception in GetMNAPIConfigDataSet web method", mex);
            }
            catch(Exception e)
            {
                Log.Write(LogLevel.ERROR, "Exception in GetMNAPIConfigDataSet web method", e);
            }
            finally
            {
                TimingStop(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }

            return ds;
        }

		
        [WebMethod, SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
        public EmailOptionDataSet GetEmailOptionDataSet(int storeID, int customerID)
        {
            EmailOptionDataSet ds = null;
            try 
            {
                TimingStart();
                CheckSoapAuthentication(this.Authentication, this.Context);
				// Unlike the other DEBUG lines, this one leaves out storeID and customerID, so the
				// log alone does not show which store and customer were requested.
				Log.Write(LogLevel.DEBUG, "Picture Webservice: Calling the GetEmailOptionDataSet method");
                // Both ids go to the data layer in the same order the web method receives them:
                // storeID first, then customerID.
                ds =_pictureDataAccess.GetEmailOptionInformation(storeID, customerID);
            }
            catch(MercuryException mex)
            {
                Log.Write(LogLevel.ERROR, "Exception in GetEmailOptionDataSet web method", mex);
            }
            catch(Exception e)
            {
                Log.Write(LogLevel.ERROR, "Exception in GetEmailOptionDataSet web method", e);
            }
            finally
            {
                TimingStop(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }

            // Null after any logged exception, as with every typed-dataset method in this service.
            return ds;
        }


		#endregion
	}
}
