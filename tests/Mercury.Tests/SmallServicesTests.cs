/*
 * Exercises the remaining small services: statement batches, unsettled credit-card payments,
 * customer search and merge, the florist directory and its rotation, facilities and products.
 * Licensed searches are called straight on their data-access classes with rows the test inserts
 * through SmallDb, while a login from SmallDb.Login sent through Soap.Call must draw a SoapFault
 * saying "not licensed"; merge, batch groups, rotation, facility and product searches go through
 * SOAP and read the returned DataSet XML with Texts. SmallDb converts Db.Scalar results to ints
 * and builds the customer, sale, payment, florist and wire-service rows.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Components.Billing;
using CALBETEC.Mercury.Components.CreditCard;
using CALBETEC.Mercury.Components.Customer;
using CALBETEC.Mercury.Components.Florist;
using Xunit;

namespace CALBETEC.Mercury.Tests
{
    /// <summary>
    /// Billing, CreditCard, CustomerService, FloristService, Facility and Product. The licensed
    /// methods are tried at the data-access class their web method calls.
    /// </summary>
    public class SmallServicesTests
    {
        /// <summary>
        /// Sent as the password of every SOAP call here; "wrong" is sent instead where a "not
        /// valid" fault is expected.
        /// </summary>
        private const string Password = "pw";
        private const string FloristServicesNs = "http://florist-services.example/webservices/";
        private const string WebServicesNs = "http://webservices.example/webservices/";

        [Fact]
        public void BillingListsAStoresStatementBatchesAndTheStatementsInABatch()
        {
            // A random store id; no STORE row is inserted for it.
            int storeID = SmallDb.Id();
            int older = SmallDb.Insert("INSERT INTO STATEMENT_BATCH (STORE_ID, BATCH_DATE, DESCRIPTION) VALUES (@s, '2024-01-31', 'January') RETURNING STATEMENT_BATCH_ID", "@s", storeID);
            int newer = SmallDb.Insert("INSERT INTO STATEMENT_BATCH (STORE_ID, BATCH_DATE, DESCRIPTION) VALUES (@s, '2024-02-29', 'February') RETURNING STATEMENT_BATCH_ID", "@s", storeID);
            // Each name gets a suffix from Db.Unique; all three statements go into the older
            // batch, the newer one stays empty.
            foreach (string name in new[] { "Cole", "Abel", "Baker" })
            {
                int customer = SmallDb.Customer(name + Db.Unique(""));
                SmallDb.Insert("INSERT INTO CUSTOMER_STATEMENT (STATEMENT_BATCH_ID, CUST_ID, STATEMENT_DATE, BALANCE_AMT) VALUES (@b, @c, '2024-01-31', 12.5) RETURNING STATEMENT_ID", "@b", older, "@c", customer);
            }

            BillingDataAccess billing = new BillingDataAccess();
            StatementBatchesDataSet batches = billing.GetStatementBatches(storeID);
            // Batches come newest first, with STATEMENT_COUNT 0 for the newer and 3 for the older.
            Assert.Equal(new[] { newer, older }, SmallDb.Column(batches.STATEMENT_BATCH, "STATEMENT_BATCH_ID"));
            Assert.Equal(new[] { 0, 3 }, SmallDb.Column(batches.STATEMENT_BATCH, "STATEMENT_COUNT"));

            // maxRows 2 keeps two statements, and the first two by customer name are expected, so
            // the one starting with "Cole" is left out.
            StatementsInBatchDataSet statements = billing.GetStatementsInBatch(older, 2);
            Assert.Equal(2, statements.STATEMENT.Count);
            Assert.StartsWith("Abel", statements.STATEMENT[0].CUSTOMER_NAME);
            Assert.StartsWith("Baker", statements.STATEMENT[1].CUSTOMER_NAME);
            Assert.Equal(12.5m, statements.STATEMENT[1].BALANCE_AMT);
        }

        [Fact]
        public void BillingRefusesWithoutItsLicence()
        {
            string login = SmallDb.Login();
            Assert.Contains("not licensed", Assert.Throws<SoapFault>(() => Soap.Call("Billing", Soap.Namespace, "GetStatementBatches", login, Password, "storeID", 1)).Message);
            SoapFault fault = Assert.Throws<SoapFault>(() => Soap.Call("Billing", Soap.Namespace, "GetStatementsInBatch", login, Password, "batchID", 1, "maxRows", 5));
            Assert.Contains("not licensed", fault.Message);
        }

        [Fact]
        public void CreditCardTransactionsAreFoundByStoreApprovalAndCardAndDeleted()
        {
            int storeID = SmallDb.Id();
            int customer = SmallDb.Customer(Db.Unique("Card"));
            int sale = SmallDb.Sale(customer, storeID);
            byte[] card = Cryptography.Encrypt(Db.Unique("4111"), Cryptography.EncryptionPasswordType.Default);
            byte[] otherCard = Cryptography.Encrypt(Db.Unique("5500"), Cryptography.EncryptionPasswordType.Default);
            // Four payments of one sale, a minute apart: an approved card, an unapproved other
            // card, an approved and processed card, and a payment of type 1.
            int approved = SmallDb.Payment(sale, storeID, 2, card, "4111", 1, 0);
            int unapproved = SmallDb.Payment(sale, storeID, 2, otherCard, "5500", 0, 0);
            int settled = SmallDb.Payment(sale, storeID, 2, card, "4111", 1, 1);
            int cash = SmallDb.Payment(sale, storeID, 1, new byte[0], null, 1, 0);

            CreditCardDataAccess creditCards = new CreditCardDataAccess();
            // A null approved filter gives both unprocessed card payments, true and false one
            // each; the processed payment and the type 1 payment never appear, and a limit of 1
            // keeps one row.
            Assert.Equal(new[] { approved, unapproved }, SmallDb.Column(creditCards.UnsettledCreditCardSearch(storeID, null, 10).CREDIT_CARD, "ID"));
            Assert.Equal(new[] { approved }, SmallDb.Column(creditCards.UnsettledCreditCardSearch(storeID, true, 10).CREDIT_CARD, "ID"));
            Assert.Equal(new[] { unapproved }, SmallDb.Column(creditCards.UnsettledCreditCardSearch(storeID, false, 10).CREDIT_CARD, "ID"));
            Assert.Single(creditCards.UnsettledCreditCardSearch(storeID, null, 1).CREDIT_CARD.Rows);
            // Searching by the encrypted card finds the processed and unprocessed payments of that
            // card, the later MSG_DATETIME first.
            Assert.Equal(new[] { settled, approved }, SmallDb.Column(creditCards.CreditCardSearch(card, 10).CREDIT_CARD, "ID"));

            // Deletion succeeds once; a second try and the type 1 payment both return false, and
            // the deleted payment drops out of both searches.
            Assert.True(creditCards.DeleteCreditCardTransaction(approved));
            Assert.False(creditCards.DeleteCreditCardTransaction(approved));
            Assert.False(creditCards.DeleteCreditCardTransaction(cash));
            Assert.Equal(new[] { unapproved }, SmallDb.Column(creditCards.UnsettledCreditCardSearch(storeID, null, 10).CREDIT_CARD, "ID"));
            Assert.Equal(new[] { settled }, SmallDb.Column(creditCards.CreditCardSearch(card, 10).CREDIT_CARD, "ID"));
        }

        [Fact]
        public void CreditCardRefusesWithoutItsLicence()
        {
            SoapFault fault = Assert.Throws<SoapFault>(() => Soap.Call("CreditCard", FloristServicesNs, "DeleteCreditCardTransaction",
                SmallDb.Login(), Password, "creditCardID", 1));
            Assert.Contains("not licensed", fault.Message);
        }

        [Fact]
        public void CustomerSearchNarrowsByEachCriterion()
        {
            string surname = Db.Unique("Search");
            string city = Db.Unique("Town");
            int ann = SmallDb.Customer(surname + " Ann", city, "ann@example.com");
            int bob = SmallDb.Customer(surname + " Bob", city, null);
            int cy = SmallDb.Customer(surname + " Cy", Db.Unique("Elsewhere"), "cy@example.com");
            string account = Db.Unique("ACC");
            SmallDb.Execute("UPDATE CUSTOMER SET ACCOUNT_NUMBER = @a WHERE ID = @id", "@a", account, "@id", bob);
            SmallDb.Insert("INSERT INTO RECIPIENT (NAME, CUST_ID) VALUES (@n, @c) RETURNING ID", "@n", surname + " Rose", "@c", cy);
            SmallDb.Insert("INSERT INTO STANDING_ORDER (CUST_ID, STORE_ID) VALUES (@c, 1) RETURNING ID", "@c", ann);
            byte[] card = Cryptography.Encrypt(Db.Unique("4111"), Cryptography.EncryptionPasswordType.Default);
            // The stored card number is masked except for the surname's last four characters,
            // which the partial-number search below matches.
            SmallDb.Payment(SmallDb.Sale(bob, 1), 1, 2, card, "************" + surname.Substring(surname.Length - 4), 1, 0);

            CustomerDataAccess customers = new CustomerDataAccess();
            Func<CustomerSearchDataset, int[]> ids = ds => SmallDb.Column(ds.CUSTOMER, "ID");
            // All three customers share the surname prefix and come back in the order created; a
            // maxRows of 2 keeps the first two.
            Assert.Equal(new[] { ann, bob, cy }, ids(Search(customers, customerName: surname)));
            Assert.Equal(new[] { ann, bob }, ids(Search(customers, customerName: surname, maxRows: 2)));
            // The state "O" matches the 'ON' written by SmallDb.Customer; the third customer lives
            // in another city.
            Assert.Equal(new[] { ann, bob }, ids(Search(customers, city: city, state: "O")));
            // Only the customers with an e-mail, the first and third, are expected here.
            Assert.Equal(new[] { ann, cy }, ids(Search(customers, customerName: surname, includeAllWithEMail: 1)));
            // The input text matches the account number set on the second customer.
            Assert.Equal(new[] { bob }, ids(Search(customers, input: account)));
            Assert.Equal(new[] { bob }, ids(Search(customers, creditCardNumEnc: card)));
            // The last four characters after the mask find the second customer's payment.
            Assert.Equal(new[] { bob }, ids(Search(customers, customerName: surname, creditCardNum: surname.Substring(surname.Length - 4))));
            // The recipient name is given only up to its first letter and still finds the third
            // customer, who owns the recipient.
            Assert.Equal(new[] { cy }, ids(Search(customers, recipientName: surname + " R")));
            // Only the first customer has a standing order.
            Assert.Equal(new[] { ann }, ids(Search(customers, customerName: surname, includeAllWithStandingOrder: 1)));
        }

        [Fact]
        public void CustomerSearchRefusesWithoutItsLicence()
        {
            SoapFault fault = Assert.Throws<SoapFault>(() => Soap.Call("CustomerService", WebServicesNs, "CustomerSearch",
                SmallDb.Login(), Password, "customerName", "A"));
            Assert.Contains("not licensed", fault.Message);
        }

        [Fact]
        public void CustomersMergeIntoTheirMasterAndBatchGroupsAreAdded()
        {
            string login = SmallDb.Login();
            string surname = Db.Unique("Merge");
            int master = SmallDb.Customer(surname + " Master");
            int first = SmallDb.Customer(surname + " First");
            int second = SmallDb.Customer(surname + " Second");
            int recipient = SmallDb.Insert("INSERT INTO RECIPIENT (NAME, CUST_ID) VALUES ('Rose', @c) RETURNING ID", "@c", second);

            // Children first, second and master: MERGED_IND is 1, 1 and 0, the master not being
            // merged into itself; the second child's recipient moves to the master.
            XmlElement merged = Soap.Call("CustomerService", WebServicesNs, "CustomerMerge", login, Password,
                "masterID", master, "childIDs", new RawXml(IntArray(first, second, master)));
            Assert.Equal(new[] { "1", "1", "0" }, Texts(merged, "CUSTOMER_MERGE", "MERGED_IND"));
            Assert.Equal(master, SmallDb.Insert("SELECT MASTER_ID FROM CUSTOMER WHERE ID = @id", "@id", second));
            Assert.Equal(master, SmallDb.Insert("SELECT CUST_ID FROM RECIPIENT WHERE ID = @id", "@id", recipient));

            // A child merged already is not merged again.
            XmlElement again = Soap.Call("CustomerService", WebServicesNs, "CustomerMerge", login, Password,
                "masterID", master, "childIDs", new RawXml(IntArray(first)));
            Assert.Equal(new[] { "0" }, Texts(again, "CUSTOMER_MERGE", "MERGED_IND"));
            // A master that is itself a merged child gives a fault.
            Assert.Throws<SoapFault>(() => Soap.Call("CustomerService", WebServicesNs, "CustomerMerge", login, Password,
                "masterID", first, "childIDs", new RawXml(IntArray(second))));
            Assert.Contains("not valid", Assert.Throws<SoapFault>(() => Soap.Call("CustomerService", WebServicesNs, "CustomerMerge", login, "wrong",
                "masterID", master, "childIDs", new RawXml(IntArray(first)))).Message);

            // Values 3, 1, 3 form one group, and the duplicate 3 adds no second status row,
            // leaving 2.
            int group = int.Parse(Soap.Call("CustomerService", WebServicesNs, "AddBatchGroup", login, Password,
                "values", new RawXml(IntArray(3, 1, 3))).InnerText);
            Assert.True(group > 0);
            Assert.Equal(2, SmallDb.Insert("SELECT count(*)::int FROM BATCH_GROUP_STATUS WHERE BATCH_GROUP_ID = @g", "@g", group));
        }

        [Fact]
        public void FloristDirectoryIsSearchedShownAndUpdated()
        {
            string city = Db.Unique("City");
            int wireService = SmallDb.WireService();
            string prodCode = Db.Unique("P");
            int product = SmallDb.Insert("INSERT INTO PRODUCT (STORE_ID, PROD_CODE, DESCRIPTION) VALUES (1, @c, 'Roses') RETURNING ID", "@c", prodCode);
            SmallDb.Execute("INSERT INTO WIRE_PRODUCT_CODE (PRODUCT_ID, WIRE_SERVICE_ID, CODE) VALUES (@p, @w, 'R12')", "@p", product, "@w", wireService);
            int lily = SmallDb.Florist("Lily Flowers", city, "90001", 25, 1);
            int rose = SmallDb.Florist("Rose Garden", city, "90002", 60, 2);
            int iris = SmallDb.Florist("Iris Lily Shop", city, "90003", 40, 3);
            SmallDb.Execute("UPDATE FLORIST SET WIRE_SERVICE_ID = @w, SUNDAY_DELIVERY_IND = 1 WHERE STORE_ID = @s", "@w", wireService, "@s", rose);
            int facility = SmallDb.Insert("INSERT INTO FACILITY (NAME, HOSPITAL_IND, POSTAL_CODE) VALUES ('General', 1, '90003') RETURNING FACILITY_ID");

            FloristDataAccess florists = new FloristDataAccess();
            Func<FloristSearchResponseDataset, int[]> ids = ds => SmallDb.Column(ds.FLORIST, "STORE_ID");
            // Argument 1 caps the row count; all three florists in the city come back, and a cap
            // of 2 keeps the first two.
            Assert.Equal(new[] { lily, rose, iris }, ids(florists.FloristSearch(10, 0, null, city, null, null, null, null, null, 0, 0, 0, 0, 0, 0, null)));
            Assert.Equal(new[] { lily, rose }, ids(florists.FloristSearch(2, 0, null, city, null, null, null, null, null, 0, 0, 0, 0, 0, 0, null)));
            // With type 0 the text "Lily" finds only the name beginning with it; type 1 also finds
            // the name containing it in the middle.
            Assert.Equal(new[] { lily }, ids(florists.FloristSearch(10, 0, null, city, null, null, "Lily", null, null, 0, 0, 0, 0, 0, 0, null)));
            Assert.Equal(new[] { lily, iris }, ids(florists.FloristSearch(10, 1, null, city, null, null, "Lily", null, null, 0, 0, 0, 0, 0, 0, null)));
            // 50 in the tenth place keeps the store minimums 25 and 40 and drops 60.
            Assert.Equal(new[] { lily, iris }, ids(florists.FloristSearch(10, 0, null, city, null, null, null, null, null, 50, 0, 0, 0, 0, 0, null)));
            // 1 in the thirteenth place with the product id in the fourteenth finds only rose, the
            // florist given the Sunday flag and the product's wire service.
            Assert.Equal(new[] { rose }, ids(florists.FloristSearch(10, 0, null, city, null, null, null, null, null, 0, 0, 0, 1, product, 0, null)));
            // The facility id finds iris, whose postal code the facility shares.
            Assert.Equal(new[] { iris }, ids(florists.FloristSearch(10, 0, null, city, null, null, null, null, null, 0, 0, 0, 0, 0, 0, facility.ToString())));

            // Notes and status both save, and an unknown store id gives false.
            Assert.True(florists.UpdateNotes("Closed on Mondays", rose));
            Assert.True(florists.UpdateFloristStatus(2, rose));
            Assert.False(florists.UpdateNotes("Nobody", -1));
            FloristDetailsResponseDataset.FLORISTRow details = florists.GetFloristDetails(rose).FLORIST.Rows.Cast<FloristDetailsResponseDataset.FLORISTRow>().Single();
            Assert.Equal("Closed on Mondays", details.NOTES);
            Assert.Equal(2, details.STATUS_CD);
            Assert.Equal(1, details.SUNDAY_DELIVERY_IND);
            Assert.Equal(SmallDb.WireServiceAbbr(wireService), details.WIRE_SERVICE_ABBR);

            // The product code is given in lower case and still matches, returning the wire code
            // set for it.
            WireServiceProductsResponseDataset.WIRE_SERVICE_PRODUCTRow wireProduct = florists.GetWireServiceProducts(prodCode.ToLower()).WIRE_SERVICE_PRODUCT
                .Rows.Cast<WireServiceProductsResponseDataset.WIRE_SERVICE_PRODUCTRow>().Single();
            Assert.Equal("R12", wireProduct.CODE);
            Assert.Equal(product, wireProduct.PRODUCT_ID);
        }

        [Fact]
        public void FloristServiceRefusesWithoutItsLicence()
        {
            string login = SmallDb.Login();
            Assert.Contains("not licensed", Assert.Throws<SoapFault>(() => Soap.Call("FloristService", WebServicesNs, "FloristSearch", login, Password,
                "numberOfRecords", 5, "type", 0, "storeMin", 0, "calbetecOnlyInd", 0, "mercuryTerminalInd", 0, "sundayDeliveryInd", 0, "prodID", 0, "prodPrice", 0)).Message);
            SoapFault fault = Assert.Throws<SoapFault>(() => Soap.Call("FloristService", WebServicesNs, "GetFloristDetails", login, Password, "storeID", 1));
            Assert.Contains("not licensed", fault.Message);
        }

        [Fact]
        public void UpdateRotationNumberPutsTheFloristLastInRotation()
        {
            string login = SmallDb.Login();
            string city = Db.Unique("City");
            int first = SmallDb.Florist("First", city, "1", 0, 1);
            int second = SmallDb.Florist("Second", city, "2", 0, 2);

            // Rotation is set to the largest ROTATION_NUMBER in the whole FLORIST table, so the
            // first florist comes last; the second keeps its 2 and an unknown store gives "false".
            Assert.Equal("true", Soap.Call("FloristService", WebServicesNs, "UpdateRotationNumber", login, Password, "storeID", first).InnerText);
            Assert.Equal(SmallDb.Insert("SELECT max(ROTATION_NUMBER) FROM FLORIST"),
                SmallDb.Insert("SELECT ROTATION_NUMBER FROM FLORIST WHERE STORE_ID = @s", "@s", first));
            Assert.Equal(2, SmallDb.Insert("SELECT ROTATION_NUMBER FROM FLORIST WHERE STORE_ID = @s", "@s", second));
            Assert.Equal("false", Soap.Call("FloristService", WebServicesNs, "UpdateRotationNumber", login, Password, "storeID", -1).InnerText);
        }

        [Fact]
        public void FacilitySearchPagesThroughTheFacilitiesOfTheKindsAsked()
        {
            string login = SmallDb.Login();
            string name = Db.Unique("Facility");
            string city = Db.Unique("City");
            // Four facilities named with the letter A to D, each flagged with one kind: hospital,
            // funeral, hospital, nursing.
            foreach (string kind in new[] { "A HOSPITAL_IND", "B FUNERAL_IND", "C HOSPITAL_IND", "D NURSING_IND" })
            {
                SmallDb.Execute("INSERT INTO FACILITY (NAME, CITY_NAME, STATE_PROV, " + kind.Substring(2) + ") VALUES (@n, @c, 'CA', 1)",
                    "@n", name + " " + kind.Substring(0, 1), "@c", city);
            }

            Func<object[], string[]> search = args => Texts(Soap.Call("Facility", FloristServicesNs, "FacilitySearch", login, Password, args), "FACILITY", "NAME")
                .Select(n => n.Substring(n.Length - 1)).ToArray();
            // Search type 0 matches the name; startRecord counts from 1, so starting at 2 with 2
            // records gives B and C.
            Assert.Equal(new[] { "A", "B", "C", "D" }, search(FacilityArgs(0, 1, 10, name, null, 0, 0, 0)));
            Assert.Equal(new[] { "B", "C" }, search(FacilityArgs(0, 2, 2, name, null, 0, 0, 0)));
            // hospitalInd 1 keeps the two hospitals, A and C.
            Assert.Equal(new[] { "A", "C" }, search(FacilityArgs(0, 1, 10, name, null, 0, 0, 1)));
            // Search type 1 takes the city and a state prefix; "C" with nursing and funeral set
            // gives B and D, while "NY" gives nothing.
            Assert.Equal(new[] { "B", "D" }, search(FacilityArgs(1, 1, 10, city, "C", 1, 1, 0)));
            Assert.Empty(search(FacilityArgs(1, 1, 10, city, "NY", 0, 0, 0)));
        }

        [Fact]
        public void ProductSearchFiltersAStoresProducts()
        {
            string login = SmallDb.Login();
            int storeID = SmallDb.Id();
            string code = Db.Unique("PC");
            int category = SmallDb.Insert("INSERT INTO PRODUCT_CATEGORY (PRODUCT_CATEGORY_TYP_ID, NAME) VALUES (7, 'Plants') RETURNING ID");
            // Four products: A at 20, active, quick pick, in the category, occasion 3; B at 45,
            // active, occasion 3; C at 30, inactive, quick pick, in the category; D at 80, active,
            // in the category.
            SmallDb.Execute("INSERT INTO PRODUCT (STORE_ID, PROD_CODE, PRICE, ACTIVE_IND, QUICK_PICK_IND, PRODUCT_CATEGORY_ID, OCCASION_ID) VALUES " +
                "(@s, @c || 'A', 20, 1, 1, @cat, 3), (@s, @c || 'B', 45, 1, 0, NULL, 3), (@s, @c || 'C', 30, 0, 1, @cat, NULL), (@s, @c || 'D', 80, 1, 0, @cat, NULL)",
                "@s", storeID, "@c", code, "@cat", category);

            Func<object[], string[]> search = args => Texts(Soap.Call("Product", FloristServicesNs, "ProductSearch", login, Password, args), "PRODUCT", "PROD_CODE")
                .Select(c => c.Substring(c.Length - 1)).ToArray();
            // Inactive C is left out unless ShowInActive is 1, and TopN 2 keeps A and B.
            Assert.Equal(new[] { "A", "B", "D" }, search(ProductArgs(storeID, code, 0, 0, 0, 0, 0, 0, 10)));
            Assert.Equal(new[] { "A", "B", "C", "D" }, search(ProductArgs(storeID, code, 0, 0, 0, 0, 0, 1, 10)));
            Assert.Equal(new[] { "A", "B" }, search(ProductArgs(storeID, code, 0, 0, 0, 0, 0, 0, 2)));
            // Category type 7 gives the active products of that category, A and D.
            Assert.Equal(new[] { "A", "D" }, search(ProductArgs(storeID, code, 7, 0, 0, 0, 0, 0, 10)));
            // With the category id and price 30, A at 20 and C at 30 come back and D at 80 does
            // not.
            Assert.Equal(new[] { "A", "C" }, search(ProductArgs(storeID, code, 0, category, 30, 0, 0, 1, 10)));
            // Occasion 3 with quick pick leaves only A.
            Assert.Equal(new[] { "A" }, search(ProductArgs(storeID, code, 0, 0, 0, 3, 1, 0, 10)));
            // Another store id finds none of these products.
            Assert.Empty(search(ProductArgs(SmallDb.Id(), code, 0, 0, 0, 0, 0, 1, 10)));
            Assert.Contains("not valid", Assert.Throws<SoapFault>(() => Soap.Call("Product", FloristServicesNs, "ProductSearch", login, "wrong",
                ProductArgs(storeID, code, 0, 0, 0, 0, 0, 0, 10))).Message);
        }

        private static CustomerSearchDataset Search(CustomerDataAccess customers, string input = null, string customerName = null, string city = null,
            string state = null, short? includeAllWithEMail = null, byte[] creditCardNumEnc = null, string creditCardNum = null,
            string recipientName = null, short? includeAllWithStandingOrder = null, short? maxRows = null)
        {
            // The positions the tests never set are always null.
            return customers.CustomerSearch(input, null, customerName, city, state, null, includeAllWithEMail, null, null, null,
                creditCardNumEnc, creditCardNum, recipientName, includeAllWithStandingOrder, maxRows);
        }

        private static object[] FacilityArgs(int searchType, int startRecord, int numberOfRecords, string primary, string secondary,
            int nursingInd, int funeralInd, int hospitalInd)
        {
            return new object[] { "SearchType", searchType, "startRecord", startRecord, "numberOfRecords", numberOfRecords,
                "SearchPrimary", primary, "SearchSecondary", secondary, "nursingInd", nursingInd, "funeralInd", funeralInd, "hospitalInd", hospitalInd };
        }

        private static object[] ProductArgs(int storeID, string prodCode, int prodCatTyp, int prodCatID, float prodPrice, int prodOccaionID,
            int prodQuickPick, int showInActive, int topN)
        {
            return new object[] { "storeID", storeID, "prodCode", prodCode, "prodCatTyp", prodCatTyp, "prodCatID", prodCatID, "prodPrice", prodPrice,
                "prodOccaionID", prodOccaionID, "prodQuickPick", prodQuickPick, "ShowInActive", showInActive, "TopN", topN };
        }

        private static string IntArray(params int[] values)
        {
            // For 3, 1, 3 this gives "<int>3</int><int>1</int><int>3</int>".
            return string.Concat(values.Select(v => "<int>" + v + "</int>"));
        }

        /// <summary>
        /// The texts of one column of a DataSet table in a SOAP result, row by row.
        /// </summary>
        internal static string[] Texts(XmlElement result, string table, string column)
        {
            // The indexer gives the row's first child element of that name; a missing column makes
            // it null and the call throws.
            return result.GetElementsByTagName(table).Cast<XmlElement>().Select(row => row[column].InnerText).ToArray();
        }
    }

    /// <summary>
    /// Rows the small services' tests start from.
    /// </summary>
    internal static class SmallDb
    {
        public static string Login()
        {
            string login = Db.Unique("small");
            Db.CreateEmployee(login, "pw", "Small", "Services");
            return login;
        }

        /// <summary>
        /// An id (store, sale, wire service) that no other test uses.
        /// </summary>
        public static int Id()
        {
            // The remainder stays under 1,000,000,000 in size, so Math.Abs cannot overflow and ids
            // fall between 100,000,000 and 1,099,999,999.
            return 100000000 + Math.Abs(Guid.NewGuid().GetHashCode() % 1000000000);
        }

        public static int Insert(string sql, params object[] nameValues)
        {
            return Convert.ToInt32(Db.Scalar("CALBETEC", sql, nameValues));
        }

        public static void Execute(string sql, params object[] nameValues)
        {
            Db.Scalar("CALBETEC", sql, nameValues);
        }

        /// <summary>
        /// One integer column of a table, row by row.
        /// </summary>
        public static int[] Column(DataTable table, string column)
        {
            // A DBNull in the column makes Convert.ToInt32 throw.
            return table.Rows.Cast<DataRow>().Select(row => Convert.ToInt32(row[column])).ToArray();
        }

        public static int Customer(string name, string city = null, string email = null)
        {
            return Insert("INSERT INTO CUSTOMER (NAME, CITY_NAME, STATE_PROV_ABBREV, EMAIL) VALUES (@n, @c, 'ON', @e) RETURNING ID",
                "@n", name, "@c", city, "@e", email);
        }

        public static int Sale(int customer, int storeID)
        {
            return Insert("INSERT INTO SALE (ID, CUST_ID, SALE_TYP_ID, STORE_ID, SALE_DATE) VALUES (@id, @c, 1, @s, now()) RETURNING ID",
                "@id", Id(), "@c", customer, "@s", storeID);
        }

        /// <summary>
        /// A payment of the sale (type 2: credit card), made a minute after the previous one.
        /// </summary>
        public static int Payment(int sale, int storeID, int paymentType, byte[] cardEnc, string cardNumber, int approved, int processed)
        {
            // The count of the sale's earlier payments gives the next ITEM_NUM and the minute
            // offset: the third payment gets item 3 and two minutes; every payment is 25.
            return Insert("INSERT INTO SALE_PAYMENT (SALE_ID, ITEM_NUM, PAYMENT_TYP_ID, AMT, STORE_ID, CARD_NBR, CARD_NBR_ENC, APPROVED_IND, PROCESSED_IND, MSG_DATETIME) " +
                "SELECT @sale, count(*) + 1, @typ, 25, @s, @nbr, @enc, @ap, @pr, '2024-01-01'::timestamp + count(*) * interval '1 minute' FROM SALE_PAYMENT WHERE SALE_ID = @sale RETURNING ID",
                "@sale", sale, "@typ", paymentType, "@s", storeID, "@nbr", cardNumber, "@enc", cardEnc, "@ap", approved, "@pr", processed);
        }

        public static int Florist(string name, string city, string postalCode, int storeMin, int rotation)
        {
            return Insert("INSERT INTO FLORIST (MEMBER_CODE, NAME, STATE_PROV, CITY_NAME, POSTAL_CODE, STORE_MIN, ROTATION_NUMBER) " +
                "VALUES (@m, @n, 'CA', @c, @p, @min, @r) RETURNING STORE_ID",
                "@m", Db.Unique("M"), "@n", name, "@c", city, "@p", postalCode, "@min", storeMin, "@r", rotation);
        }

        public static int WireService()
        {
            int id = Id();
            Execute("INSERT INTO WIRE_SERVICE (WIRE_SERVICE_ID, ABBR, NAME) VALUES (@id, @a, 'Wire')", "@id", id, "@a", WireServiceAbbr(id));
            return id;
        }

        public static string WireServiceAbbr(int wireService)
        {
            // The id in lower-case hexadecimal after "W", so 255 gives "Wff".
            return "W" + wireService.ToString("x");
        }
    }
}
