using System;

namespace CALBETEC.Mercury.Components.Fax
{
    /// <summary>
    /// A file sent with a fax, after the merged template: its name and content.
    /// </summary>
    [Serializable]
    public class FaxDocument
    {
        public string FileName;
        public byte[] Content;
    }
}
