using System;
using System.Xml.Serialization;

namespace CALBETEC.Mercury.Components.OrderEntry
{
    /// <summary>
    /// The answer to SaveSale and CompleteSale: the sale's id (positive on success) and what the
    /// till still has to do for it.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://webservices.example/webservices/")]
    public class SaveSaleResp
    {
        private int _id;
        private int _posTransactionID;
        private int _storeID;
        private int _response;
        private string _ticketIDsForPrintingXML;
        private bool _isCreditCardProcessingRequired;
        private bool _isDebitCardProcessingRequired;
        private bool _isGiftCardProcessingRequired;
        private string _creditCardResponsesXML;

        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// The sale's POS transaction: the one it was saved with, else its latest one; 0 for none.
        /// </summary>
        public int POSTransactionID
        {
            get { return _posTransactionID; }
            set { _posTransactionID = value; }
        }

        public int StoreID
        {
            get { return _storeID; }
            set { _storeID = value; }
        }

        /// <summary>
        /// The number of the sale's declined credit cards.
        /// </summary>
        public int Response
        {
            get { return _response; }
            set { _response = value; }
        }

        /// <summary>
        /// &lt;tickets&gt;&lt;ticket ID="..."/&gt;...&lt;/tickets&gt;: the sale's tickets, in position order, for printing.
        /// </summary>
        public string ticketIDsForPrintingXML
        {
            get { return _ticketIDsForPrintingXML; }
            set { _ticketIDsForPrintingXML = value; }
        }

        public bool isCreditCardProcessingRequired
        {
            get { return _isCreditCardProcessingRequired; }
            set { _isCreditCardProcessingRequired = value; }
        }

        public bool isDebitCardProcessingRequired
        {
            get { return _isDebitCardProcessingRequired; }
            set { _isDebitCardProcessingRequired = value; }
        }

        public bool isGiftCardProcessingRequired
        {
            get { return _isGiftCardProcessingRequired; }
            set { _isGiftCardProcessingRequired = value; }
        }

        /// <summary>
        /// &lt;CreditCardResponses&gt;&lt;Response ID ITEM_NUM ACTION_CD [AVS_CD]/&gt;...&lt;/CreditCardResponses&gt;:
        /// the answers already recorded for the sale's credit cards.
        /// </summary>
        public string creditCardResponsesXML
        {
            get { return _creditCardResponsesXML; }
            set { _creditCardResponsesXML = value; }
        }
    }
}
