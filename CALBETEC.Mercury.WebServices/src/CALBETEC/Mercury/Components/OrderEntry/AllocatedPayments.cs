using System;
using System.Xml.Serialization;

namespace CALBETEC.Mercury.Components.OrderEntry
{
    /// <summary>
    /// The part of a received payment that goes to one ticket.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://webservices.example/webservices/")]
    public class AllocatedPayments
    {
        private int _ticketID;
        private decimal _amt;

        public int TicketID
        {
            get { return _ticketID; }
            set { _ticketID = value; }
        }

        public decimal Amt
        {
            get { return _amt; }
            set { _amt = value; }
        }
    }
}
