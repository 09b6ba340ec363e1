using System;
using System.Data;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.Employee
{
    /// <summary>
    /// Reads employees from the Mercury database.
    /// </summary>
    public class EmployeeDataAccess : MercuryDataComponentBase
    {
        private const string EMPLOYEE_SEARCH_SQL =
            "SELECT EMPLOYEE_ID, LOGIN_NAME, FIRST_NAME, LAST_NAME FROM EMPLOYEE " +
            "WHERE COALESCE(FIRST_NAME, '') || ' ' || COALESCE(LAST_NAME, '') ILIKE '%' || COALESCE(@search, '') || '%' " +
            "OR LOGIN_NAME ILIKE '%' || COALESCE(@search, '') || '%' " +
            "ORDER BY LAST_NAME, FIRST_NAME LIMIT @topN";

        public EmployeeDataAccess() : base(Database.Mercury)
        {
        }

        /// <summary>
        /// The employees whose name or login contains the search string, at most topN of them.
        /// </summary>
        public EmployeeDataSet EmployeeSearch(string employeeSearchString, int topN)
        {
            EmployeeDataSet ds = new EmployeeDataSet();
            DataAccess.ExecuteDataset(Database, CommandType.Text, EMPLOYEE_SEARCH_SQL, ds,
                DataAccess.CreateParameter(Database, "@search", employeeSearchString),
                DataAccess.CreateParameter(Database, "@topN", topN));
            return ds;
        }
    }
}
