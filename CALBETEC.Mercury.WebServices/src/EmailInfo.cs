/*
 * Carries one email to send as serializable public fields: addresses, subject, template name with
 * XML merge data, attachments, send date and reference number.
 */
using System;
using CALBETEC.Mercury.Components.Email;

namespace CALBETEC.Mercury.WebServices
{
    [Serializable]
    public sealed class EmailInfo
    {
        public string RecipientEmailAddress;
        public string RecipientName;
        public string SenderEmailAddress;
        public string SenderEmailAlias;
        public string Subject;
        public string CCEmailAddress;
        public string BCCEmailAddress;
        public string Description;
        public string TemplateName;
        public Attachment[] Attachments;
        public string MergeDataXML;
        public DateTime SendDate;
        public string ReferenceNumber;
    }
}
