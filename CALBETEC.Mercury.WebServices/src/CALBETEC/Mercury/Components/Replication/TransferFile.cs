using System;

namespace CALBETEC.Mercury.Components.Replication
{
    /// <summary>
    /// A document-center file sent to CrossPlatform.TransferFiles, with the CRC-32 of its data.
    /// </summary>
    public class TransferFile
    {
        public enum TransferFileType
        {
            Normal,
            Image,
            Template,
            XSL
        }

        public string Name;
        public byte[] Data;
        public UInt32 CRC;
        public TransferFileType Type;
    }

    /// <summary>
    /// The reports CrossPlatform.CreateReport makes.
    /// </summary>
    public enum ReportType
    {
        MergedEmployees,
        MergedProducts,
        MergedTaxCodes,
        MergedCustomerCategories,
        ConvertedSales
    }

    /// <summary>
    /// The outcome of replicating one DATA_ITEM.
    /// </summary>
    public class ReplicationResult
    {
        public enum ReplicationResultStatus
        {
            Success,
            Failure
        }

        public ReplicationResultStatus Status;
        public string SummaryResultMessage;
        public string DetailedResultMessage;

        public ReplicationResult()
        {
        }
    }
}
