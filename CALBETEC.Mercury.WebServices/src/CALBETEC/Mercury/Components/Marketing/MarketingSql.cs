using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.Marketing
{
    /// <summary>
    /// What the marketing data-access classes share: typed parameters, id lists and the saving of a
    /// table's changed rows.
    /// </summary>
    internal static class MarketingSql
    {
        private static readonly Regex ParameterName = new Regex(@"@(\w+)");

        /// <summary>
        /// A parameter whose type is set, so that a null still reaches the database with its type.
        /// </summary>
        public static IDbDataParameter Param(Database database, string name, object value, Type type)
        {
            DbType dbType = DbType.String;
            if (type == typeof(int)) dbType = DbType.Int32;
            else if (type == typeof(short)) dbType = DbType.Int16;
            else if (type == typeof(long)) dbType = DbType.Int64;
            else if (type == typeof(decimal)) dbType = DbType.Decimal;
            else if (type == typeof(DateTime)) dbType = DbType.DateTime;
            else if (type == typeof(bool)) dbType = DbType.Boolean;
            return DataAccess.CreateParameter(database, name, dbType, 0, ParameterDirection.Input, 0, 0, null, DataRowVersion.Default, value);
        }

        /// <summary>
        /// "1, 2,3" or { 1, "2" } as "1,2,3"; null when there is no id. An entry that is not a
        /// number is refused.
        /// </summary>
        public static string IdList(IEnumerable<object> ids)
        {
            List<string> list = new List<string>();
            if (ids != null)
            {
                foreach (object id in ids)
                {
                    string text = Convert.ToString(id).Trim();
                    if (text.Length == 0)
                        continue;
                    int value;
                    if (!int.TryParse(text, out value))
                        throw new MercuryException("Not an id: " + text, MercuryErrorCode.OPERATION_FAILURE);
                    list.Add(value.ToString());
                }
            }
            return list.Count == 0 ? null : string.Join(",", list.ToArray());
        }

        public static string IdList(string ids)
        {
            return ids == null ? null : IdList(ids.Split(','));
        }

        /// <summary>
        /// Runs insertSql, updateSql or deleteSql for each added, modified or deleted row, inside the
        /// transaction; a null statement leaves those rows alone. Each @NAME takes the row's NAME
        /// column (its original value in a deleted row). The value an insert returns is written into
        /// keyColumn. The table's changes are accepted at the end.
        /// </summary>
        public static void SaveRows(Database database, MercuryDataTransaction tx, DataTable table, string keyColumn,
                                    string insertSql, string updateSql, string deleteSql)
        {
            foreach (DataRow row in table.Select(null, null, DataViewRowState.Added | DataViewRowState.ModifiedCurrent | DataViewRowState.Deleted))
            {
                string sql;
                DataRowVersion version = DataRowVersion.Current;
                switch (row.RowState)
                {
                    case DataRowState.Added: sql = insertSql; break;
                    case DataRowState.Modified: sql = updateSql; break;
                    default: sql = deleteSql; version = DataRowVersion.Original; break;
                }
                if (sql == null)
                    continue;

                List<IDbDataParameter> parameters = new List<IDbDataParameter>();
                List<string> names = new List<string>();
                foreach (Match match in ParameterName.Matches(sql))
                {
                    string name = match.Groups[1].Value;
                    if (names.Contains(name))
                        continue;
                    names.Add(name);
                    DataColumn column = table.Columns[name];
                    parameters.Add(Param(database, "@" + name, row[column, version], column.DataType));
                }

                if (row.RowState == DataRowState.Added)
                {
                    object key = DataAccess.ExecuteScalar(tx, CommandType.Text, sql, parameters.ToArray());
                    if (keyColumn != null && key != null && key != DBNull.Value)
                        row[keyColumn] = Convert.ChangeType(key, table.Columns[keyColumn].DataType);
                }
                else
                {
                    DataAccess.ExecuteNonQuery(tx, CommandType.Text, sql, parameters.ToArray());
                }
            }
            table.AcceptChanges();
        }
    }
}
