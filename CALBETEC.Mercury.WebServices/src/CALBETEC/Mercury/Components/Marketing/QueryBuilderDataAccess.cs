using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.Marketing
{
    /// <summary>
    /// Builds and runs a customer query from the selected output and criteria fields. The columns
    /// come from the field definitions in the database; every criteria value is a parameter.
    /// </summary>
    public class QueryBuilderDataAccess : MercuryDataComponentBase
    {
        private const string OUTPUT_FIELD_SQL =
            "SELECT OUTPUT_FIELD_ID, NAME, DB_COLUMN, ADVANTAGE_IND FROM MKTG_OUTPUT_FIELD " +
            "WHERE OUTPUT_FIELD_ID = ANY(string_to_array(@ids, ',')::int[])";
        private const string CRITERIA_FIELD_SQL =
            "SELECT CRITERIA_FIELD_ID, NAME, DB_COLUMN, ADVANTAGE_IND, DATA_TYPE FROM MKTG_CRITERIA_FIELD " +
            "WHERE CRITERIA_FIELD_ID = ANY(string_to_array(@ids, ',')::int[])";
        // Merged customers (MASTER_ID set) are left out.
        private const string FROM_SQL = " FROM CUSTOMER WHERE MASTER_ID IS NULL";

        private static readonly Dictionary<string, string> Operators = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "=", "=" }, { "<>", "<>" }, { "!=", "<>" }, { "<", "<" }, { "<=", "<=" }, { ">", ">" }, { ">=", ">=" }, { "LIKE", "ILIKE" }
        };

        public QueryBuilderDataAccess() : base(Database.Mercury)
        {
        }

        /// <summary>
        /// The customers that meet every selected criterion: their selected output fields, named
        /// after the fields, or only their ids when customerQuery is set. Fields that need Advantage
        /// are refused when advantagePresent is not set.
        /// </summary>
        public DataSet ExecuteQuery(QBOutputFieldsDataSet selectedOutputFields, QBCriteriaFieldsDataSet selectedCriteriaFields, bool customerQuery, bool advantagePresent)
        {
            StringBuilder sql = new StringBuilder("SELECT ");
            if (customerQuery)
            {
                sql.Append("ID");
            }
            else
            {
                DataTable selected = selectedOutputFields.QB_OUTPUT_FIELD;
                if (selected.Rows.Count == 0)
                    throw new MercuryException("No output field is selected.", MercuryErrorCode.OPERATION_FAILURE);
                Dictionary<int, DataRow> fields = Fields(OUTPUT_FIELD_SQL, selected, advantagePresent);
                for (int i = 0; i < selected.Rows.Count; i++)
                {
                    DataRow field = fields[(int)selected.Rows[i]["OUTPUT_FIELD_ID"]];
                    sql.Append(i == 0 ? "" : ", ").Append(field[2]).Append(" AS \"").Append(((string)field[1]).Replace("\"", "\"\"")).Append('"');
                }
            }
            sql.Append(FROM_SQL);

            List<IDbDataParameter> parameters = new List<IDbDataParameter>();
            DataTable criteria = selectedCriteriaFields.QB_CRITERIA_FIELD;
            Dictionary<int, DataRow> criteriaFields = Fields(CRITERIA_FIELD_SQL, criteria, advantagePresent);
            foreach (DataRow criterion in criteria.Rows)
            {
                DataRow field = criteriaFields[(int)criterion["CRITERIA_FIELD_ID"]];
                string op;
                if (!Operators.TryGetValue(Convert.ToString(criterion["OPERATOR"]).Trim(), out op))
                    throw new MercuryException("Unknown operator: " + criterion["OPERATOR"], MercuryErrorCode.OPERATION_FAILURE);
                string name = "@c" + parameters.Count;
                sql.Append(" AND ").Append(field[2]).Append(' ').Append(op).Append(' ').Append(name);
                parameters.Add(Value(name, Convert.ToString(field[4]), criterion["CRITERIA_VALUE"]));
            }

            return DataAccess.ExecuteDataset(Database, CommandType.Text, sql.ToString(), parameters.ToArray());
        }

        /// <summary>
        /// The definitions (id, name, column, Advantage flag, ...) of the fields the selected rows
        /// name, by id. An unknown field, or one that needs Advantage when it is absent, is refused.
        /// </summary>
        private Dictionary<int, DataRow> Fields(string sql, DataTable selected, bool advantagePresent)
        {
            List<object> ids = new List<object>();
            foreach (DataRow row in selected.Rows)
                ids.Add(row[0]);
            Dictionary<int, DataRow> fields = new Dictionary<int, DataRow>();
            string idList = MarketingSql.IdList(ids);
            if (idList == null)
                return fields;
            DataSet ds = DataAccess.ExecuteDataset(Database, CommandType.Text, sql, DataAccess.CreateParameter(Database, "@ids", idList));
            foreach (DataRow field in ds.Tables[0].Rows)
            {
                if (Convert.ToInt32(field[3]) == 1 && !advantagePresent)
                    throw new MercuryException("The field " + field[1] + " needs Advantage.", MercuryErrorCode.OPERATION_FAILURE);
                fields[Convert.ToInt32(field[0])] = field;
            }
            foreach (object id in ids)
            {
                if (!fields.ContainsKey((int)id))
                    throw new MercuryException("Unknown field: " + id, MercuryErrorCode.OPERATION_FAILURE);
            }
            return fields;
        }

        /// <summary>
        /// A criterion's value as a parameter of the field's type: N number, D date, S text.
        /// </summary>
        private IDbDataParameter Value(string name, string dataType, object value)
        {
            string text = value == DBNull.Value ? null : Convert.ToString(value);
            try
            {
                switch (dataType)
                {
                    case "N":
                        return MarketingSql.Param(Database, name, text == null ? (object)null : decimal.Parse(text, CultureInfo.InvariantCulture), typeof(decimal));
                    case "D":
                        return MarketingSql.Param(Database, name, text == null ? (object)null : DateTime.Parse(text, CultureInfo.InvariantCulture), typeof(DateTime));
                    default:
                        return MarketingSql.Param(Database, name, text, typeof(string));
                }
            }
            catch (FormatException e)
            {
                throw new MercuryException("Not a value of type " + dataType + ": " + text, e);
            }
        }
    }
}
