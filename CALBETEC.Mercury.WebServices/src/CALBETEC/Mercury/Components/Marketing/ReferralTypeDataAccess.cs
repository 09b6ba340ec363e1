using System;
using System.Data;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.Marketing
{
    /// <summary>
    /// Referral types: the referral codes a sale can carry.
    /// </summary>
    public class ReferralTypeDataAccess : MercuryDataComponentBase
    {
        private const string LOAD_SQL =
            "SELECT REFERRAL_TYP_ID, DESCRIPTION, GIFT_CERTIFICATE_CD FROM REFERRAL_TYPE ORDER BY REFERRAL_TYP_ID";
        private const string INSERT_SQL =
            "INSERT INTO REFERRAL_TYPE (REFERRAL_TYP_ID, DESCRIPTION, GIFT_CERTIFICATE_CD) " +
            "VALUES (@REFERRAL_TYP_ID, @DESCRIPTION, @GIFT_CERTIFICATE_CD)";

        public ReferralTypeDataAccess() : base(Database.Mercury)
        {
        }

        /// <summary>
        /// Every referral type.
        /// </summary>
        public ReferralTypeDataSet Load()
        {
            ReferralTypeDataSet ds = new ReferralTypeDataSet();
            DataAccess.ExecuteDataset(Database, CommandType.Text, LOAD_SQL, ds);
            return ds;
        }

        /// <summary>
        /// Adds the new referral types (the added rows) in one transaction: only the id, the
        /// description and the gift certificate code are stored.
        /// </summary>
        public void Save(ReferralTypeDataSet ds)
        {
            using (MercuryDataTransaction tx = new MercuryDataTransaction(Database))
            {
                MarketingSql.SaveRows(Database, tx, ds.REFERRAL_TYPE, null, INSERT_SQL, null, null);
                tx.Commit();
            }
        }
    }
}
