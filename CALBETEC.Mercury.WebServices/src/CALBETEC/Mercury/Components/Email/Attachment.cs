using System;

namespace CALBETEC.Mercury.Components.Email
{
    /// <summary>
    /// A file sent with an e-mail: the name the recipient sees and its content.
    /// </summary>
    [Serializable]
    public class Attachment
    {
        public string FileName;
        public byte[] Content;
    }
}
