/*
 * Exposes a SOAP product search that forwards its store, code, category, price, occasion and
 * display arguments unchanged to ProductDataAccess. Timing starts before authentication, and both
 * happen inside the try block. A MercurySoapException, such as an authentication failure, passes
 * through as is, while other errors are logged and wrapped with a localized loading message.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Reflection;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Components.Product;


namespace CALBETEC.Mercury.WebServices 
{
	/// <summary>
    /// Summary description for Product.  Provides access to product data.
	/// </summary>
    [WebService(Description="CALBETEC Mercury Product Web Service", Namespace="http://florist-services.example/webservices/")]
	public class Product: WebServiceBase
    {
		/// <summary>
		/// Created in the constructor and used by each ProductSearch call on this instance.
		/// </summary>
		private ProductDataAccess _productDataAccess;

        public Product()
        {
			//CODEGEN: This call is required by the ASP.NET Web Services Designer
			InitializeComponent();
            _productDataAccess = new ProductDataAccess();
        }

		#region Component Designer generated code
		
		//Required by the Web Services Designer 
		private void InitializeComponent(){}
		#endregion

		#region Web Service Methods

        [WebMethod]
        [SoapHeader("Authentication", Direction=SoapHeaderDirection.In)]
        public ProductDataset ProductSearch(
            int storeID,	
            string prodCode,	
            int prodCatTyp, 	
            int prodCatID,
            float prodPrice,
            int prodOccaionID,
            int prodQuickPick,	
            int ShowInActive,
            int TopN
        )
        {
            ProductDataset ds=null;
            try
            {
                TimingStart();
                // Because this check is inside the try block, an authentication failure is still
                // timed by the finally block and is rethrown by the MercurySoapException catch.
                CheckSoapAuthentication(Authentication, Context);
                Log.Write(LogLevel.Debug, "Product Webservice: Calling the ProductSearch method.");
                // The nine arguments are passed positionally in the order they were declared, so
                // reordering either signature would silently mismatch them.
                ds = _productDataAccess.ProductSearch(
                    storeID,
                    prodCode,
                    prodCatTyp,
                    prodCatID,
                    prodPrice,
                    prodOccaionID,
                    prodQuickPick,
                    ShowInActive,
                    TopN);
            }
			catch (MercurySoapException)
			{
				// This catch must precede the MercuryException and Exception catches, so that
				// SOAP-ready exceptions are rethrown without being logged or wrapped again.
				throw;
			}
			catch (MercuryException mfe)
			{
				Log.Write(LogLevel.Error, "Error getting products from Product search", mfe);
				throw new MercurySoapException(Resources.GetString("ERROR_LOADING_DATA"), Context, mfe);
			}
			catch(Exception ex)
			{
				Log.Write(LogLevel.Error, "Error getting products from Product search", ex);
				throw new MercurySoapException(Resources.GetString("ERROR_LOADING_DATA"), Context, ex);
			}
			finally
			{
				// Timing stops on success and on failure, and the entry is recorded under the name
				// ProductSearch.
				TimingStop(MethodBase.GetCurrentMethod().Name);
			}
            return ds;
        }
		#endregion
	}
}
