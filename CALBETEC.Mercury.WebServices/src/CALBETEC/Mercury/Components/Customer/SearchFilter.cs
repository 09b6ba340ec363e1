using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.Customer
{
    /// <summary>
    /// A search query built from the criteria a caller gives: each criterion given adds its
    /// condition and parameter. The customer, florist, facility and product searches use it.
    /// </summary>
    internal class SearchFilter
    {
        private readonly Database _database;
        private readonly StringBuilder _sql;
        private readonly List<IDbDataParameter> _parameters = new List<IDbDataParameter>();

        /// <param name="selectSql">The query up to and including its WHERE clause.</param>
        public SearchFilter(Database database, string selectSql)
        {
            _database = database;
            _sql = new StringBuilder(selectSql);
        }

        public void And(string condition)
        {
            _sql.Append(" AND ").Append(condition);
        }

        /// <summary>
        /// Adds the condition, with the value as parameter name, when the value is given: not null
        /// and not an empty string or array.
        /// </summary>
        public void And(string condition, string name, object value)
        {
            if (value != null && !(value is string && ((string)value).Length == 0) && !(value is Array && ((Array)value).Length == 0))
            {
                And(condition);
                _parameters.Add(DataAccess.CreateParameter(_database, name, value));
            }
        }

        /// <summary>
        /// Appends SQL (ORDER BY, LIMIT ...) with the value as parameter name.
        /// </summary>
        public void Append(string sql, string name = null, object value = null)
        {
            _sql.Append(sql);
            if (name != null)
            {
                _parameters.Add(DataAccess.CreateParameter(_database, name, value));
            }
        }

        public void Fill(DataSet ds)
        {
            DataAccess.ExecuteDataset(_database, CommandType.Text, _sql.ToString(), ds, _parameters.ToArray());
        }
    }
}
