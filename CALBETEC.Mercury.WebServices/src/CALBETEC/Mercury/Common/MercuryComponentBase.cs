using System;
using System.Data;
using System.Text;

namespace CALBETEC.Mercury.Common
{
    /// <summary>
    /// Base of the Mercury components: gives each one a Log named after its type.
    /// </summary>
    public abstract class MercuryComponentBase
    {
        private Log _log;

        protected MercuryComponentBase()
        {
            _log = new Log(this.GetType());
        }

        protected Log Log
        {
            get { return _log; }
        }
    }

    /// <summary>
    /// Base of the components that work on one Mercury database.
    /// </summary>
    public abstract class MercuryDataComponentBase : MercuryComponentBase
    {
        private Database _database;

        protected MercuryDataComponentBase(Database database)
        {
            _database = database;
        }

        protected Database Database
        {
            get { return _database; }
        }

        /// <summary>
        /// Gathers the row and column errors of a table into one text, a line per error.
        /// </summary>
        public static string RetrieveColumnErrors(DataTable table)
        {
            StringBuilder errors = new StringBuilder();
            foreach (DataRow row in table.GetErrors())
            {
                if (row.RowError.Length > 0)
                {
                    errors.AppendLine(row.RowError);
                }
                foreach (DataColumn column in row.GetColumnsInError())
                {
                    errors.AppendLine(column.ColumnName + ": " + row.GetColumnError(column));
                }
            }
            return errors.ToString();
        }
    }
}
