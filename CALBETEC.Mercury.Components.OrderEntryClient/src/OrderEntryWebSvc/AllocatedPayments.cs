namespace CALBETEC.Mercury.Components.OrderEntryClient.OrderEntryWebSvc {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.832")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://webservices.example/webservices/")]
    public class AllocatedPayments {
        
        private int ticketIDField;
        
        private decimal amtField;
        
        public int TicketID {
            get {
                return this.ticketIDField;
            }
            set {
                this.ticketIDField = value;
            }
        }
        
        public decimal Amt {
            get {
                return this.amtField;
            }
            set {
                this.amtField = value;
            }
        }
    }
}
