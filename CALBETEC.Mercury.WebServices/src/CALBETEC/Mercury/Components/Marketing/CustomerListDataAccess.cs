using System;
using System.Data;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.Marketing
{
    /// <summary>
    /// Customer lists fetched with a query the caller gives.
    /// </summary>
    public class CustomerListDataAccess : MercuryDataComponentBase
    {
        public CustomerListDataAccess() : base(Database.Mercury)
        {
        }

        /// <summary>
        /// Runs the caller's query as it is and returns what the database returns.
        /// </summary>
        public DataSet Load(string queryString)
        {
            return DataAccess.ExecuteDataset(Database, CommandType.Text, queryString);
        }
    }
}
