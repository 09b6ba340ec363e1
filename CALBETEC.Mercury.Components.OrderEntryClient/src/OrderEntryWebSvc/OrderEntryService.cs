// The SOAP proxy of OrderEntryService, in the form a web reference generates: one method per web
// method the client calls. The DataSets come from the service's own .xsd files.
namespace CALBETEC.Mercury.Components.OrderEntryClient.OrderEntryWebSvc {
    
    /// <summary>
    /// Client proxy built on SoapHttpClientProtocol that turns each public method into one
    /// synchronous SOAP request to the web service. Every method follows the same pattern. It packs
    /// its arguments into an object array in signature order, then passes that array and the web
    /// method name to Invoke. Invoke blocks until the reply arrives and returns an array whose
    /// first element holds the deserialized result. A SOAP fault or transport error is thrown by
    /// Invoke, so no method here ever sees a failed reply as a return value.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="OrderEntryServiceSoap", Namespace="http://webservices.example/webservices/")]
    public class OrderEntryService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Backing field for the Authentication SOAP header. It starts null. One assignment to
        /// AuthenticationValue on a proxy instance applies to every later call on that instance
        /// that carries the header attribute.
        /// </summary>
        private Authentication authenticationValueField;
        
        /// <summary>
        /// The URL is the configured OrderEntryWebServiceURL.
        /// </summary>
        public OrderEntryService() {
            // The Url is read once, when the proxy is built. A later change to the configured
            // value does not reach an existing instance unless Url is assigned again. Callers may
            // also overwrite Url after construction to target another endpoint.
            this.Url = new CALBETEC.Mercury.Common.GeneralSystemConfiguration().OrderEntryWebServiceURL;
        }
        
        /// <summary>
        /// The name must stay exactly AuthenticationValue. Each SoapHeaderAttribute below names
        /// this member by that string. If the property is renamed, those attributes point at
        /// nothing, and the framework rejects that when it reflects over this type.
        /// </summary>
        public Authentication AuthenticationValue {
            get {
                return this.authenticationValueField;
            }
            set {
                // Whatever object is stored here is serialized as the header on each tagged call.
                // Storing null leaves the header out of the request entirely.
                this.authenticationValueField = value;
            }
        }

        /// <summary>
        /// The header attribute sends AuthenticationValue with the request in the default direction
        /// only, so nothing from the reply is written back into the property. The method attribute
        /// fixes the SOAPAction URI. It also wraps the arguments in a SaveSale element with one
        /// child per parameter, named as in the C# signature, so renaming a parameter changes the
        /// XML the service receives.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/SaveSale", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public SaveSaleResp SaveSale(SaleDataSet sale, TicketDataSet tickets, ItemDataSet items, PaymentDataSet payments, RecipientDataSet recipient, WireTicketDataSet wireOutInfo, AnswerDataSet marketingAnswers, CommentsDataSet cardRecipients, PhonedInOrderDataSet phonedInOrder) {
            // The nine DataSets must appear in the array in the same order as the parameters.
            // Invoke pairs array positions with parameter metadata by index. If two same-typed
            // arguments were swapped, each would be sent under the other's element name, and
            // nothing would flag it at compile time.
            object[] results = this.Invoke("SaveSale", new object[] {sale, tickets, items, payments, recipient, wireOutInfo, marketingAnswers, cardRecipients, phonedInOrder});
            // With the wrapped style the reply element is SaveSaleResponse, and its SaveSaleResult
            // child is deserialized into results[0]. If the reply carries no result, results[0] is
            // null and this reference cast simply returns null.
            return ((SaveSaleResp)(results[0]));
        }

        /// <summary>
        /// CompleteSale needs only the sale identifier. It returns the same SaveSaleResp type as
        /// SaveSale, so callers can treat both replies alike.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/CompleteSale", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public SaveSaleResp CompleteSale(int saleID) {
            // The string passed to Invoke must equal this C# method's name. Invoke looks up the
            // method's SOAP metadata by that name, so renaming one without the other makes the
            // call fail at run time instead of at compile time.
            object[] results = this.Invoke("CompleteSale", new object[] {saleID});
            return ((SaveSaleResp)(results[0]));
        }

        /// <summary>
        /// Wrapped replies are named by appending Response to the method name. This method's
        /// request element is therefore SaveGiftCardResponse, and its reply element is
        /// SaveGiftCardResponseResponse.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/SaveGiftCardResponse", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SaveGiftCardResponse(GiftCardResponseDataset gcResponses) {
            // The whole gift-card DataSet goes as one argument. The proxy neither inspects nor
            // validates its rows before sending.
            object[] results = this.Invoke("SaveGiftCardResponse", new object[] {gcResponses});
            // The result is a boxed bool, and this line unboxes it. If a reply lacked the result
            // element, results[0] would be null and unboxing would throw NullReferenceException
            // rather than yield false.
            return ((bool)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/RemoveGiftCardDesignerIDs", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool RemoveGiftCardDesignerIDs(int saleID) {
            // Only the sale identifier is sent, as an int element named saleID. Any decision about
            // which records are affected is made by the service.
            object[] results = this.Invoke("RemoveGiftCardDesignerIDs", new object[] {saleID});
            return ((bool)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/SaveDebitCard", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SaveDebitCard(int saleID, string approvalCode) {
            // saleID and approvalCode become two child elements named after the parameters. The
            // approval code string is passed through untouched as element text.
            object[] results = this.Invoke("SaveDebitCard", new object[] {saleID, approvalCode});
            return ((bool)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetNewID", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int GetNewID(string tableName) {
            // The table name travels as plain element text, and the proxy does no checking of it.
            // The int returned is unboxed directly from results[0].
            object[] results = this.Invoke("GetNewID", new object[] {tableName});
            return ((int)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetPOSTerminal", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public POSTerminalDataSet GetPOSTerminal(string hostName, string nicAddress) {
            // Both lookup keys are strings, sent in the order hostName then nicAddress.
            // SavePOSTerminal below takes the same pair after an optional terminal identifier.
            object[] results = this.Invoke("GetPOSTerminal", new object[] {hostName, nicAddress});
            return ((POSTerminalDataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetPOSTerminalList", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public POSTerminalDataSet GetPOSTerminalList() {
            // There are no parameters, so the array is empty. The request body is an empty
            // GetPOSTerminalList wrapper, but it still carries the Authentication header.
            object[] results = this.Invoke("GetPOSTerminalList", new object[] {});
            return ((POSTerminalDataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetPOSManualEntry", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public POSManualEntryDataSet GetPOSManualEntry(System.DateTime saleDate, int storeID) {
            // The full DateTime is serialized, time of day included. The proxy does not strip the
            // time part, so callers wanting a plain date must pass one whose time is midnight.
            object[] results = this.Invoke("GetPOSManualEntry", new object[] {saleDate, storeID});
            return ((POSManualEntryDataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetPOSSessionHistory", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public POSSessionHistoryDataSet GetPOSSessionHistory(int sessionID, System.DateTime? dateFrom, System.DateTime? dateTo) {
            // Either bound may be null and is handed to the serializer as null. The proxy applies
            // no range check, so a dateFrom later than dateTo reaches the service as given.
            object[] results = this.Invoke("GetPOSSessionHistory", new object[] {sessionID, dateFrom, dateTo});
            return ((POSSessionHistoryDataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetPOSSessionDetail", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public POSSessionDetailDataSet GetPOSSessionDetail(int sessionID) {
            // sessionID is the only argument. The typed DataSet returned is the deserialized
            // reply.
            object[] results = this.Invoke("GetPOSSessionDetail", new object[] {sessionID});
            return ((POSSessionDetailDataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetPOSPriorOpeningBalanceAmt", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public decimal GetPOSPriorOpeningBalanceAmt(int posTerminalID) {
            // The terminal identifier goes as an int. The decimal result is unboxed from
            // results[0], with the same null behaviour as the bool methods.
            object[] results = this.Invoke("GetPOSPriorOpeningBalanceAmt", new object[] {posTerminalID});
            return ((decimal)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetAuthorization", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int GetAuthorization(int EmpID, string EmpLoginName, string EmpLoginPassword, int POSTransTypeID) {
            // This call carries two sets of credentials. The Authentication header goes from
            // AuthenticationValue, and EmpLoginName and EmpLoginPassword go as ordinary body
            // elements. The password here is a string, while SavePOSTransaction takes its password
            // as a byte array.
            object[] results = this.Invoke("GetAuthorization", new object[] {EmpID, EmpLoginName, EmpLoginPassword, POSTransTypeID});
            return ((int)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetPOSReceipt", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public POSReceiptDataSet GetPOSReceipt(int transactionID, int saleID, int sessionID) {
            // The three identifiers are all plain int, in the order transactionID, saleID,
            // sessionID. None is optional at the proxy level, so callers must supply a value for
            // each.
            object[] results = this.Invoke("GetPOSReceipt", new object[] {transactionID, saleID, sessionID});
            return ((POSReceiptDataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetRecipient", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public RecipientDataSet GetRecipient(int recipientID) {
            // A single recipient identifier. Address and phone details come from the separate
            // GetAddress and GetPhone calls.
            object[] results = this.Invoke("GetRecipient", new object[] {recipientID});
            return ((RecipientDataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetTickets", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TicketDataSet GetTickets(int saleID) {
            // The tickets are fetched per sale. GetItems below works per ticket, and
            // GetItemsPerSale works per sale.
            object[] results = this.Invoke("GetTickets", new object[] {saleID});
            return ((TicketDataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetTicketStatus", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TicketStatusDataSet GetTicketStatus(int ticketID) {
            // The ticket identifier is sent as an int, and the reply is deserialized into the
            // typed status DataSet.
            object[] results = this.Invoke("GetTicketStatus", new object[] {ticketID});
            return ((TicketStatusDataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/SaveTicketStatus", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SaveTicketStatus(int ticketID, int deliveryStatus, System.DateTime deliveryDate) {
            // The method declares void, so nothing is returned to the caller. Success is signalled
            // only by Invoke returning without throwing.
            object[] results = this.Invoke("SaveTicketStatus", new object[] {ticketID, deliveryStatus, deliveryDate});
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetCreditCardPayments", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public CreditCardPaymentDataSet GetCreditCardPayments(int saleID) {
            // The credit card payments are fetched for one sale. HasDeclinedCreditCards and
            // ReverseCreditCardsForSale take the same single saleID argument.
            object[] results = this.Invoke("GetCreditCardPayments", new object[] {saleID});
            return ((CreditCardPaymentDataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetAnswers", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public AnswerDataSet GetAnswers(int indvOrgID, string indvOrgTypCD) {
            // indvOrgTypCD is a string here. GetComments declares a parameter with the same name
            // as char, so the two calls put different XML types on the wire for it.
            object[] results = this.Invoke("GetAnswers", new object[] {indvOrgID, indvOrgTypCD});
            return ((AnswerDataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetItems", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ItemDataSet GetItems(int ticketID) {
            // This is keyed by ticket. Calling it once per ticket of a sale covers the same items
            // that GetItemsPerSale returns in one request, assuming the service groups them that
            // way.
            object[] results = this.Invoke("GetItems", new object[] {ticketID});
            return ((ItemDataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetItemsPerSale", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ItemDataSet GetItemsPerSale(int saleID) {
            // This takes a saleID rather than a ticketID but returns the same ItemDataSet type as
            // GetItems.
            object[] results = this.Invoke("GetItemsPerSale", new object[] {saleID});
            return ((ItemDataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetPayments", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public PaymentDataSet GetPayments(int saleID) {
            // The result is a PaymentDataSet, the same type SaveSale accepts as its payments
            // argument.
            object[] results = this.Invoke("GetPayments", new object[] {saleID});
            return ((PaymentDataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetWireOutInfo", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public WireTicketDataSet GetWireOutInfo(int ticketID) {
            // The wire-out details are fetched per ticket, and the reply is typed as
            // WireTicketDataSet, the same type SaveSale takes as wireOutInfo.
            object[] results = this.Invoke("GetWireOutInfo", new object[] {ticketID});
            return ((WireTicketDataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetAttachedWireInfo", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetAttachedWireInInfoDataSet GetAttachedWireInfo(int msgID) {
            // The parameter is named msgID, and the C# method name differs from its result type's
            // name. Only the method name, through the Invoke string, determines the request
            // element.
            object[] results = this.Invoke("GetAttachedWireInfo", new object[] {msgID});
            return ((GetAttachedWireInInfoDataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetSale", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public SaleDataSet GetSale(int saleID) {
            // The SaleDataSet returned is the same type SaveSale sends, which allows a
            // read-modify-save round trip with the same typed schema.
            object[] results = this.Invoke("GetSale", new object[] {saleID});
            return ((SaleDataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetComments", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public CommentsDataSet GetComments(int indvOrgID, char indvOrgTypCD, string CommentTypCD) {
            // indvOrgTypCD is a char in this signature, not a string as in GetAnswers. Changing
            // its type would change how the XML serializer writes it. CommentTypCD keeps its
            // capitalised name as an element name.
            object[] results = this.Invoke("GetComments", new object[] {indvOrgID, indvOrgTypCD, CommentTypCD});
            return ((CommentsDataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetAddress", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public AddressDataSet GetAddress(int recipientID, string orgType) {
            // recipientID and orgType are sent in that order. GetPhone uses the identical pair of
            // parameters.
            object[] results = this.Invoke("GetAddress", new object[] {recipientID, orgType});
            return ((AddressDataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetPhone", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public PhoneDataSet GetPhone(int recipientID, string orgType) {
            // This is the same parameter pair as GetAddress, but the reply is a PhoneDataSet.
            object[] results = this.Invoke("GetPhone", new object[] {recipientID, orgType});
            return ((PhoneDataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetPhonedOrderInfo", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetOEPhonedOrderInfoDataSet GetPhonedOrderInfo(int ticketID) {
            // The result type name differs from the method name. Only the method name, through the
            // Invoke string, matters on the wire.
            object[] results = this.Invoke("GetPhonedOrderInfo", new object[] {ticketID});
            return ((GetOEPhonedOrderInfoDataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetSaleChangeStatus", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int GetSaleChangeStatus(int saleID, int posIND, int posTerminal_ID, int posSession_ID) {
            // All four arguments are ints. posIND is an int rather than a bool, so the service
            // receives whatever number the caller passes.
            object[] results = this.Invoke("GetSaleChangeStatus", new object[] {saleID, posIND, posTerminal_ID, posSession_ID});
            return ((int)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetDeliveryDriver", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public DeliveryDriverDataSet GetDeliveryDriver(int ticketID) {
            // The driver information is fetched per ticket, and the reply is a
            // DeliveryDriverDataSet.
            object[] results = this.Invoke("GetDeliveryDriver", new object[] {ticketID});
            return ((DeliveryDriverDataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetPOSTransactionForSale", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public POSTransactionDataSet GetPOSTransactionForSale(int saleID) {
            // This looks up the POS transaction for a sale. It returns the same
            // POSTransactionDataSet type that SavePOSTransaction returns.
            object[] results = this.Invoke("GetPOSTransactionForSale", new object[] {saleID});
            return ((POSTransactionDataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetStandingOrderTemplate", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public StandingOrderDataSet GetStandingOrderTemplate(int standingOrderID) {
            // A standing order template is read by its identifier. SaveStandingOrderTemplate below
            // sends the same DataSet type back.
            object[] results = this.Invoke("GetStandingOrderTemplate", new object[] {standingOrderID});
            return ((StandingOrderDataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetOutOfCountryAndStateProv", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OutOfCountryAndStateProvDataSet GetOutOfCountryAndStateProv(string memberCode) {
            // The member code is passed as a string, and the result is the deserialized DataSet.
            object[] results = this.Invoke("GetOutOfCountryAndStateProv", new object[] {memberCode});
            return ((OutOfCountryAndStateProvDataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetProdCodeByIDAndWireType", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ProdCodeByIDAndWireTypeDataSet GetProdCodeByIDAndWireType(int prodID, string wireAbbr) {
            // This takes an int product identifier and a string wire abbreviation, in that order.
            object[] results = this.Invoke("GetProdCodeByIDAndWireType", new object[] {prodID, wireAbbr});
            return ((ProdCodeByIDAndWireTypeDataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetEndOfDayCountInfoData", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public EndOfDayCountInfoDataSet GetEndOfDayCountInfoData(int transactionID, int sessionID) {
            // The end-of-day calls here, GetEndOfDayCountInfoData, GetEndOfDayEmployeeInfo and
            // GetEndOfDayHourlyInfo, take the same pair: transactionID then sessionID. Swapping
            // the two ints would compile silently but send each value under the other's name.
            object[] results = this.Invoke("GetEndOfDayCountInfoData", new object[] {transactionID, sessionID});
            return ((EndOfDayCountInfoDataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetEndOfDayEmployeeInfo", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public EndOfDayEmployeeInfoDataSet GetEndOfDayEmployeeInfo(int transactionID, int sessionID) {
            // This uses the same argument order as GetEndOfDayCountInfoData, with a different
            // DataSet type in the reply.
            object[] results = this.Invoke("GetEndOfDayEmployeeInfo", new object[] {transactionID, sessionID});
            return ((EndOfDayEmployeeInfoDataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetEndOfDayHourlyInfo", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public EndOfDayHourlyInfoDataSet GetEndOfDayHourlyInfo(int transactionID, int sessionID) {
            // This is the third call keyed by the transactionID and sessionID pair. Each reply is
            // deserialized into its own typed DataSet.
            object[] results = this.Invoke("GetEndOfDayHourlyInfo", new object[] {transactionID, sessionID});
            return ((EndOfDayHourlyInfoDataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetOpenDrawerData", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OpenDrawerDataDataSet GetOpenDrawerData(int sessionID) {
            // This takes only the session identifier, unlike the end-of-day calls that also need a
            // transactionID.
            object[] results = this.Invoke("GetOpenDrawerData", new object[] {sessionID});
            return ((OpenDrawerDataDataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/HasDeclinedCreditCards", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool HasDeclinedCreditCards(int saleID) {
            // The bool answer is unboxed from results[0]. A missing result throws here rather than
            // reading as false.
            object[] results = this.Invoke("HasDeclinedCreditCards", new object[] {saleID});
            return ((bool)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/ChangeSaleStatus", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ChangeSaleStatus(int saleID, int saleStatus) {
            // Like SaveTicketStatus, this returns nothing. saleStatus is a raw int, and the proxy
            // does not check it against any set of known values.
            object[] results = this.Invoke("ChangeSaleStatus", new object[] {saleID, saleStatus});
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetGiftCardInfo", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GiftCardsDataset GetGiftCardInfo(int saleID) {
            object[] results = this.Invoke("GetGiftCardInfo", new object[] {saleID});
            // Gift card information is fetched per sale. The reply type is GiftCardsDataset, which
            // differs from the GiftCardResponseDataset that SaveGiftCardResponse sends.
            return ((GiftCardsDataset)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/CancelSale", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool CancelSale(int saleID, int posInd, int sessionID, int terminalID, int deleteRecMsg) {
            // All five arguments are ints. posInd and deleteRecMsg are sent as numbers, so callers
            // choose their encoding, and the proxy forwards them as given.
            object[] results = this.Invoke("CancelSale", new object[] {saleID, posInd, sessionID, terminalID, deleteRecMsg});
            return ((bool)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/ReverseCreditCardsForSale", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool ReverseCreditCardsForSale(int saleID) {
            // The whole sale's credit cards are handled in one request. The bool result is unboxed
            // with the same null behaviour as the other bool methods.
            object[] results = this.Invoke("ReverseCreditCardsForSale", new object[] {saleID});
            return ((bool)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/TicketSearch", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TicketSearchDataset TicketSearch(int? StoreID, System.DateTime? Date, int? SaleDateInd, int? DelivDateInd, string CustName, string RecipientName, string ProductCode, string DelivZone, string SaleID, int? OrderType, int? IncInd, int? NotPrintInd, int? FileInd, int? CompInd, int? PendInd, int? CancelInd, string EmpName, int? JobType, int? AssignInd, int? DesignInd, int? DelivInd, int? NotAssignInd, int? NotDesignInd, int? NotDeliverInd, int? PictureSentInd, int? OEInd, int? MaxResultsInd) {
            // The 27 arguments are positional and mostly int? flags, so order in this array is the
            // only thing tying each value to its element name. For example, if NotPrintInd and
            // FileInd were swapped here, a value of 1 meant for FileInd would go out as
            // NotPrintInd. SaleID is a string, unlike the int sale identifiers elsewhere.
            object[] results = this.Invoke("TicketSearch", new object[] {StoreID, Date, SaleDateInd, DelivDateInd, CustName, RecipientName, ProductCode, DelivZone, SaleID, OrderType, IncInd, NotPrintInd, FileInd, CompInd, PendInd, CancelInd, EmpName, JobType, AssignInd, DesignInd, DelivInd, NotAssignInd, NotDesignInd, NotDeliverInd, PictureSentInd, OEInd, MaxResultsInd});
            return ((TicketSearchDataset)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/TicketSearchByDesigner", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TicketSearchByDesignerDataset TicketSearchByDesigner(System.DateTime? deliveryDate, int? designerID, int? storeID, string ticketID, int? assignedInd, int? unassignedInd, int? designedInd, int? notdesignedInd) {
            // ticketID is a string in this search, unlike the int ticket identifiers in the other
            // calls. Every other argument may be null and is passed to the serializer as such.
            object[] results = this.Invoke("TicketSearchByDesigner", new object[] {deliveryDate, designerID, storeID, ticketID, assignedInd, unassignedInd, designedInd, notdesignedInd});
            return ((TicketSearchByDesignerDataset)(results[0]));
        }

        /// <summary>
        /// This is the only method here without the SoapHeaderAttribute. Its request never includes
        /// the Authentication header, even when AuthenticationValue has been set.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/Initialize", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int Initialize() {
            // With no parameters, the body is an empty Initialize wrapper. The int result is
            // unboxed directly from results[0].
            object[] results = this.Invoke("Initialize", new object[] {});
            return ((int)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/DeleteTickets", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool DeleteTickets(int[] ticketIDs) {
            // The array goes as a single argument whose elements are written as repeated int
            // children. The proxy does not check for duplicates or an empty array.
            object[] results = this.Invoke("DeleteTickets", new object[] {ticketIDs});
            return ((bool)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/RefundSale", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool RefundSale(int originalSaleID, int refundSaleID, int[] ticketIDs, int[] ticketPositions) {
            // ticketIDs and ticketPositions are sent as two independent arrays. The proxy does not
            // check that their lengths match, so any pairing by index is left to the service.
            object[] results = this.Invoke("RefundSale", new object[] {originalSaleID, refundSaleID, ticketIDs, ticketPositions});
            return ((bool)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/UpdateMsgTableTicketID", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool UpdateMsgTableTicketID(int ticketID, string fillingFlorist) {
            // The ticket identifier and a florist string are sent. The bool reply is unboxed like
            // the others.
            object[] results = this.Invoke("UpdateMsgTableTicketID", new object[] {ticketID, fillingFlorist});
            return ((bool)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/SavePOSTerminal", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public POSTerminalDataSet SavePOSTerminal(int? posTerminalID, string hostName, string nicAddress) {
            // posTerminalID is nullable and is passed through as null when absent. This is the
            // same hostName and nicAddress pair that GetPOSTerminal takes.
            object[] results = this.Invoke("SavePOSTerminal", new object[] {posTerminalID, hostName, nicAddress});
            return ((POSTerminalDataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/SavePOSTransaction", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public POSTransactionDataSet SavePOSTransaction(int terminalID, int? posSessionID, decimal cashAmt, decimal checkAmt, decimal creditPendingAmt, decimal creditUnapprovedAmt, decimal creditApprovedAmt, decimal debitAmt, decimal houseAmt, decimal giftCertificateAmt, decimal giftCardAmt, int posTransactionTypID, int? posPaidOutTypID, int empID, int? saleID, int storeID, string empLogName, byte[] empPassword, decimal? tax_1_amt, decimal? tax_2_amt, System.DateTime? zOutDate) {
            // There are 21 positional arguments: eleven amounts up to giftCardAmt, then the type,
            // employee, sale and store fields, then empLogName, empPassword, the two nullable tax
            // amounts and zOutDate. empPassword is a byte array, which the XML serializer writes
            // as base64 text.
            object[] results = this.Invoke("SavePOSTransaction", new object[] {terminalID, posSessionID, cashAmt, checkAmt, creditPendingAmt, creditUnapprovedAmt, creditApprovedAmt, debitAmt, houseAmt, giftCertificateAmt, giftCardAmt, posTransactionTypID, posPaidOutTypID, empID, saleID, storeID, empLogName, empPassword, tax_1_amt, tax_2_amt, zOutDate});
            return ((POSTransactionDataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/SavePOSSessionDrawer", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SavePOSSessionDrawer(int posSessionID, decimal drawerCashAmt, decimal drawerCheckAmt) {
            // The session identifier comes first, then the cash and check drawer amounts, in that
            // order. Both amounts are non-nullable decimals.
            object[] results = this.Invoke("SavePOSSessionDrawer", new object[] {posSessionID, drawerCashAmt, drawerCheckAmt});
            return ((bool)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/SaveStandingOrderTemplate", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SaveStandingOrderTemplate(StandingOrderDataSet standingOrder) {
            // The whole standing order DataSet is sent in one argument. The bool reply is unboxed
            // from results[0].
            object[] results = this.Invoke("SaveStandingOrderTemplate", new object[] {standingOrder});
            return ((bool)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/SaveStandingOrderSchedule", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int SaveStandingOrderSchedule(StandingOrderScheduleDataSet standingOrderSchedule) {
            // Unlike SaveStandingOrderTemplate, this returns an int rather than a bool. It is
            // unboxed directly from results[0].
            object[] results = this.Invoke("SaveStandingOrderSchedule", new object[] {standingOrderSchedule});
            return ((int)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/AllocatePayment", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool AllocatePayment(AllocatedPayments[] payments, int custID, int storeID, int saleID, decimal amount) {
            // The AllocatedPayments array is sent alongside a separate total amount. Each element
            // carries its own TicketID and Amt. The proxy does not compare the sum of the Amt
            // values with amount, so entries of 10.00 and 15.50 with an amount of 20 are sent
            // exactly as given.
            object[] results = this.Invoke("AllocatePayment", new object[] {payments, custID, storeID, saleID, amount});
            return ((bool)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetAbbrevDetail", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public AbbreviationDataSet GetAbbrevDetail(string input) {
            // The input string goes as the only element, and the reply is an AbbreviationDataSet.
            object[] results = this.Invoke("GetAbbrevDetail", new object[] {input});
            return ((AbbreviationDataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.example/webservices/GetDesignAnalysis", RequestNamespace="http://webservices.example/webservices/", ResponseNamespace="http://webservices.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public DesignerAnalysisDataSet GetDesignAnalysis(System.DateTime? deliveryDate, int? storeID) {
            // Both filters are nullable and go to the serializer as null when omitted.
            object[] results = this.Invoke("GetDesignAnalysis", new object[] {deliveryDate, storeID});
            return ((DesignerAnalysisDataSet)(results[0]));
        }

    }
    
    /// <summary>
    /// SOAP header class sent with every call that carries the header attribute. As a SoapHeader
    /// subclass it is written as an Authentication element in the service namespace inside the
    /// envelope header. IsNullable=false on the root means it is never written as a nil element.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://webservices.example/webservices/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://webservices.example/webservices/", IsNullable=false)]
    public class Authentication : System.Web.Services.Protocols.SoapHeader {
        
        /// <summary>
        /// Stores the user name written into the header. It is null until set.
        /// </summary>
        private string usernameField;
        
        /// <summary>
        /// Stores the password written into the header. It is null until set.
        /// </summary>
        private string passwordField;
        
        /// <summary>
        /// Serialized as a Username child element of the header, as plain text.
        /// </summary>
        public string Username {
            get {
                return this.usernameField;
            }
            set {
                this.usernameField = value;
            }
        }
        
        /// <summary>
        /// Serialized as a Password child element in exactly the form the caller assigns. Neither
        /// this class nor the proxy transforms the value before sending.
        /// </summary>
        public string Password {
            get {
                return this.passwordField;
            }
            set {
                this.passwordField = value;
            }
        }
    }
}
