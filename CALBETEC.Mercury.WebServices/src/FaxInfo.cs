/*
 * A serializable data holder for one fax job: recipient, sender, description, template with merge
 * XML, send date, reference number and attached documents. It has only public fields and no
 * behavior.
 */
using System;
using System.ComponentModel;
using CALBETEC.Mercury.Components.Fax;

namespace CALBETEC.Mercury.WebServices 
{
	/// <summary>
	/// Fax Information
	/// </summary>

	[Serializable]
	public class FaxInfo 
	{
		public string RecipientFaxNumber;
		public string RecipientName;
		public string SenderName;
		public string Description;
		public string TemplateName;
		public string MergeDataXML;
		public DateTime SendDate;
		public string ReferenceNumber;
		public FaxDocument[] Documents;
	}

}
