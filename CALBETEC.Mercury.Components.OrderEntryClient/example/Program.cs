using System;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Components.OrderEntryClient;

namespace CALBETEC.Mercury.Examples
{
    /// <summary>
    /// Creates an OrderEntryClient (it reads OrderEntryWebServiceURL from Mercury.xml beside this
    /// program and logs in as SQUID_SYSTEM), then calls a few of its jobs and prints the answers.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            OrderEntryClient client = new OrderEntryClient();
            Console.WriteLine("Initialize: " + client.Initialize());

            int saleID = client.GetNewID("SALE");
            Console.WriteLine("New sale ID: " + saleID);

            string sale = "<sale xmlns=\"x-schema:msg_add_sale_xml_schema\" ID=\"" + saleID + "\" SALE_TYPE_ID=\"4\" STORE_ID=\"1\" CUST_ID=\"0\">" +
                "<tickets><ticket TICKET_POSITION=\"1\" TICKET_AMT=\"25.00\"><items><item ITEM_NUM=\"1\" QTY=\"1\" DESC=\"Roses\" AMT=\"25.00\" BASE_AMT=\"25.00\"/></items></ticket></tickets>" +
                "<payments><payment PAYMENT_ITEM_NUM=\"1\" PAYMENT_TYPE_ID=\"1\" AMT=\"25.00\"/></payments></sale>";
            try
            {
                Console.WriteLine("SaveSale: " + client.SaveSale(sale));
            }
            catch (MercuryException ex)
            {
                // The order-entry methods refuse without a verified OrderEntry licence.
                Console.WriteLine("SaveSale failed: " + ex.Message);
            }
            Console.WriteLine("GetSale: " + client.GetSale("<sale ID=\"" + saleID + "\"/>"));
            Console.WriteLine("Last error: " + client.GetLastError());
        }
    }
}
