using System;
using CALBETEC.Mercury.Common;

namespace CALBETEC.Mercury.Components.Replication
{
    /// <summary>
    /// The replication throttling settings of the Replication section of Mercury.xml. A missing
    /// setting reads as -1, which the caller replaces with its default.
    /// </summary>
    public class ReplicationConfiguration : LocalConfiguration
    {
        private const string SECTION_NAME = "Replication";
        private XmlConfigDataSet _config;

        public ReplicationConfiguration()
        {
        }

        public override void Save()
        {
            SaveXmlSettings(_config, GetMercuryApplicationPath() + "Mercury.xml", SECTION_NAME);
        }

        protected override void Load()
        {
            _config = LoadXmlSettings(GetMercuryApplicationPath() + "Mercury.xml", SECTION_NAME);
        }

        /// <summary>
        /// Hour (0-23) at which the off-peak period, with no replication delays, begins.
        /// </summary>
        public int OffpeakHourBegin
        {
            get { return GetInt("OffpeakHourBegin"); }
        }

        public int OffpeakHourEnd
        {
            get { return GetInt("OffpeakHourEnd"); }
        }

        /// <summary>
        /// Milliseconds to wait after one order transaction.
        /// </summary>
        public int OrderTransactionDelay
        {
            get { return GetInt("OrderTransactionDelay"); }
        }

        /// <summary>
        /// Milliseconds to wait after a whole batch of orders.
        /// </summary>
        public int OrderBatchDelay
        {
            get { return GetInt("OrderBatchDelay"); }
        }

        private int GetInt(string key)
        {
            int value;
            return int.TryParse(GetXmlSetting(_config, key, "-1"), out value) ? value : -1;
        }
    }
}
