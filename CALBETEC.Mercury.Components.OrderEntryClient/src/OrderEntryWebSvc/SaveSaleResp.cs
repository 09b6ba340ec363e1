namespace CALBETEC.Mercury.Components.OrderEntryClient.OrderEntryWebSvc {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.832")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://webservices.example/webservices/")]
    public class SaveSaleResp {
        
        private int idField;
        
        private int pOSTransactionIDField;
        
        private int storeIDField;
        
        private int responseField;
        
        private string ticketIDsForPrintingXMLField;
        
        private bool isCreditCardProcessingRequiredField;
        
        private bool isDebitCardProcessingRequiredField;
        
        private bool isGiftCardProcessingRequiredField;
        
        private string creditCardResponsesXMLField;
        
        public int ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        public int POSTransactionID {
            get {
                return this.pOSTransactionIDField;
            }
            set {
                this.pOSTransactionIDField = value;
            }
        }
        
        public int StoreID {
            get {
                return this.storeIDField;
            }
            set {
                this.storeIDField = value;
            }
        }
        
        public int Response {
            get {
                return this.responseField;
            }
            set {
                this.responseField = value;
            }
        }
        
        public string ticketIDsForPrintingXML {
            get {
                return this.ticketIDsForPrintingXMLField;
            }
            set {
                this.ticketIDsForPrintingXMLField = value;
            }
        }
        
        public bool isCreditCardProcessingRequired {
            get {
                return this.isCreditCardProcessingRequiredField;
            }
            set {
                this.isCreditCardProcessingRequiredField = value;
            }
        }
        
        public bool isDebitCardProcessingRequired {
            get {
                return this.isDebitCardProcessingRequiredField;
            }
            set {
                this.isDebitCardProcessingRequiredField = value;
            }
        }
        
        public bool isGiftCardProcessingRequired {
            get {
                return this.isGiftCardProcessingRequiredField;
            }
            set {
                this.isGiftCardProcessingRequiredField = value;
            }
        }
        
        public string creditCardResponsesXML {
            get {
                return this.creditCardResponsesXMLField;
            }
            set {
                this.creditCardResponsesXMLField = value;
            }
        }
    }
}
