using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.Delivery
{
    /// <summary>
    /// What the delivery data-access classes share: id lists, and saving typed rows with
    /// optimistic concurrency. Unless overwrite is set, a row is updated or deleted only while the
    /// database still holds the row's original values; otherwise the row gets an error and the
    /// other rows are saved.
    /// </summary>
    public abstract class DeliveryDataAccessBase : MercuryDataComponentBase
    {
        public const string CONFLICT_ERROR = "The row was changed or deleted by another user after it was loaded.";

        protected DeliveryDataAccessBase() : base(Database.Mercury)
        {
        }

        /// <summary>
        /// The items as a comma-separated list, for SQL's string_to_array(@list::text, ',')::int[].
        /// An untyped SOAP array item arrives as the nodes of its element.
        /// </summary>
        protected static string IdList(ICollection items)
        {
            StringBuilder list = new StringBuilder();
            if (items != null)
            {
                foreach (object item in items)
                {
                    if (list.Length > 0)
                    {
                        list.Append(',');
                    }
                    XmlNode[] nodes = item as XmlNode[];
                    list.Append(nodes == null ? Convert.ToString(item).Trim() : string.Concat(nodes.Select(n => n.InnerText)).Trim());
                }
            }
            return list.ToString();
        }

        protected IDbDataParameter Param(string name, object value)
        {
            return DataAccess.CreateParameter(Database, name, value);
        }

        protected T Fill<T>(T dataSet, string sql, params IDbDataParameter[] parameters) where T : DataSet
        {
            DataAccess.ExecuteDataset(Database, CommandType.Text, sql, dataSet, parameters);
            return dataSet;
        }

        protected MercuryDataTransaction BeginTransaction()
        {
            return DataAccess.CreateTransaction(Database);
        }

        protected object Scalar(string sql, params IDbDataParameter[] parameters)
        {
            return DataAccess.ExecuteScalar(Database, CommandType.Text, sql, parameters);
        }

        protected static object Scalar(MercuryDataTransaction tx, string sql, params IDbDataParameter[] parameters)
        {
            return DataAccess.ExecuteScalar(tx, CommandType.Text, sql, parameters);
        }

        protected static int NonQuery(MercuryDataTransaction tx, string sql, params IDbDataParameter[] parameters)
        {
            return DataAccess.ExecuteNonQuery(tx, CommandType.Text, sql, parameters);
        }

        /// <summary>
        /// Inserts the row's columns into the table and returns the RETURNING column's value.
        /// </summary>
        protected object InsertRow(MercuryDataTransaction tx, string table, DataRow row, string[] columns, string returning)
        {
            ArrayList parameters = new ArrayList();
            StringBuilder values = new StringBuilder();
            foreach (string column in columns)
            {
                values.Append(values.Length > 0 ? ", " : "").Append(Value(parameters, row, column, DataRowVersion.Current));
            }
            string sql = "INSERT INTO " + table + " (" + string.Join(", ", columns) + ") VALUES (" + values + ") RETURNING " + returning;
            return Scalar(tx, sql, (IDbDataParameter[])parameters.ToArray(typeof(IDbDataParameter)));
        }

        /// <summary>
        /// Updates the columns of a modified row; false, with a row error, on a conflict. A key
        /// written "TABLE_COLUMN:ROW_COLUMN" names a table column that the row calls otherwise.
        /// </summary>
        protected bool UpdateRow(MercuryDataTransaction tx, string table, DataRow row, string[] keys, string[] columns, bool overwrite)
        {
            ArrayList parameters = new ArrayList();
            StringBuilder sets = new StringBuilder();
            foreach (string column in columns)
            {
                sets.Append(sets.Length > 0 ? ", " : "").Append(column).Append(" = ").Append(Value(parameters, row, column, DataRowVersion.Current));
            }
            string sql = "UPDATE " + table + " SET " + sets + Where(parameters, row, keys, columns, overwrite);
            return Saved(row, NonQuery(tx, sql, (IDbDataParameter[])parameters.ToArray(typeof(IDbDataParameter))));
        }

        /// <summary>
        /// Deletes a deleted row; false, with a row error, on a conflict.
        /// </summary>
        protected bool DeleteRow(MercuryDataTransaction tx, string table, DataRow row, string[] keys, string[] columns, bool overwrite)
        {
            ArrayList parameters = new ArrayList();
            string sql = "DELETE FROM " + table + Where(parameters, row, keys, columns, overwrite);
            return Saved(row, NonQuery(tx, sql, (IDbDataParameter[])parameters.ToArray(typeof(IDbDataParameter))));
        }

        private static bool Saved(DataRow row, int count)
        {
            if (count == 0)
            {
                row.RowError = CONFLICT_ERROR;
            }
            return count > 0;
        }

        private string Where(ArrayList parameters, DataRow row, string[] keys, string[] columns, bool overwrite)
        {
            StringBuilder where = new StringBuilder(" WHERE ");
            for (int i = 0; i < keys.Length; i++)
            {
                string[] names = keys[i].Split(':');
                where.Append(i > 0 ? " AND " : "").Append(names[0]).Append(" = ")
                    .Append(Value(parameters, row, names[names.Length - 1], DataRowVersion.Original));
            }
            if (!overwrite)
            {
                foreach (string column in columns)
                {
                    string cast = Cast(row.Table.Columns[column]);
                    where.Append(" AND ").Append(column).Append(cast).Append(" IS NOT DISTINCT FROM ")
                        .Append(Value(parameters, row, column, DataRowVersion.Original));
                }
            }
            return where.ToString();
        }

        private string Value(ArrayList parameters, DataRow row, string column, DataRowVersion version)
        {
            string name = "@p" + parameters.Count;
            parameters.Add(Param(name, row[column, version]));
            return name + Cast(row.Table.Columns[column]);
        }

        /// <summary>
        /// A null parameter has no type of its own, so every value is cast to its column's type.
        /// Times are compared to the second, the precision a SQL Server datetime keeps.
        /// </summary>
        private static string Cast(DataColumn column)
        {
            Type type = column.DataType;
            if (type == typeof(int)) return "::int";
            if (type == typeof(short)) return "::smallint";
            if (type == typeof(DateTime)) return "::timestamp(0)";
            if (type == typeof(decimal)) return "::numeric";
            return "::text";
        }
    }
}
