/*
 * Static helper layer over ADO.NET that builds connections, commands, data adapters and parameters
 * for a set of named databases, and runs non-query, DataSet and scalar calls against them. Each
 * Execute method has three entry styles: by Database value, which creates and opens its own
 * connection and disposes it at the end; by an existing IDbConnection; and by a
 * MercuryDataTransaction, whose transaction's connection is used. Every style goes through the
 * private CreateCommand, which picks the provider command type from the connection's runtime type
 * and applies the shared timeout. PrepareCommand then opens a closed connection, sets text, type
 * and transaction, and attaches parameters. The Advantage value maps to ODBC classes and every
 * other Database value maps to SQL Server classes.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Data.OleDb;
using CALBETEC.Mercury.Common;

namespace CALBETEC.Mercury.Common.Data
{
    /// <summary>
    /// Holds only static members; the private constructor below stops instances from being created.
    /// </summary>
    internal sealed class DataAccess
    {
        /// <summary>
        /// Timeout in seconds, because ADO.NET CommandTimeout is measured in seconds. The static
        /// constructor falls back to it when the configured value is negative or cannot be read.
        /// </summary>
        public const int DEFAULT_COMMAND_TIMEOUT = 300;
        /// <summary>
        /// Public string codes. Because they are const, their values are compiled into every caller
        /// at build time, so changing one here needs those callers rebuilt.
        /// </summary>
        public const string INDV_ORG_TYP_MESSAGE = "M";
		public const string INDV_ORG_TYP_CUSTOMER = "U";
		public const string INDV_ORG_TYP_RECIPIENT = "B";
		public const string INDV_ORG_TYP_SALE = "X";
        public const string INDV_ORG_TYP_TICKET = "A";
		public const string INDV_ORG_TYP_PRODUCT = "P";
        /// <summary>
        /// Comment-type codes. Like the codes above, they are const, so callers hold copies of
        /// these exact strings.
        /// </summary>
        public const string COMMENT_TYPE_ORDER_FROM = "OFROM";
        public const string COMMENT_TYPE_ORDER_TO = "OTO";
        public const string COMMENT_TYPE_DEL_DATE_INST = "DINST";
        public const string COMMENT_TYPE_SPEC_INST = "SINST";
        public const string COMMENT_TYPE_MSG_HEADER = "MHDR";
        public const string COMMENT_TYPE_MSG_FOOTER = "MFTR";
        public const string COMMENT_TYPE_ORDER_HEADER = "OHDR";
        public const string COMMENT_TYPE_ORDER_FOOTER = "OFTR";
        public const string COMMENT_TYPE_OPERATOR = "OPER";
        public const string COMMENT_TYPE_GEN_TEXT = "GENTX";
        public const string COMMENT_TYPE_REASON_TEXT = "RSNTX";
        public const string COMMENT_TYPE_NOTES = "NOTES";
        public const string COMMENT_TYPE_CREDIT_REF = "CRDRF";
        public const string COMMENT_TYPE_MULTIPLE_RECIP = "MRECP";
        public const string COMMENT_TYPE_TICKET_REF = "TICRF";
        public const string COMMENT_TYPE_ORDERED_BY = "ORDBY";
        public const string COMMENT_TYPE_SEL_GUIDE_RECIPE = "RCPE";
        public const string COMMENT_TYPE_FLORIST_CONTACT = "FLCON";
        public const string COMMENT_TYPE_FLORIST_INFO = "FLINF";
		public const string COMMENT_TYPE_INVOICE_ADDR = "INVO";

		/// <summary>
		/// Shared by every command that CreateCommand and CreateCommand(Database) build. It is set
		/// once, in the static constructor, before any member of the class is first used.
		/// </summary>
		private static int _commandTimeout;

        /// <summary>
        /// Runs once per application domain. The default is stored first, so that any failure while
        /// reading the configuration still leaves a usable value. For example, a configured value
        /// of -5 becomes 300, while 0 is kept, and in ADO.NET 0 means no time limit.
        /// </summary>
        static DataAccess()
        {
            _commandTimeout = DEFAULT_COMMAND_TIMEOUT;
            try
            {
                GeneralSystemConfiguration config = new GeneralSystemConfiguration();
                _commandTimeout = config.DataAccessCommandTimeout;
                if (_commandTimeout < 0)
                {
                    _commandTimeout = DEFAULT_COMMAND_TIMEOUT;
                }
            }
            catch 
            {
                _commandTimeout = DEFAULT_COMMAND_TIMEOUT;
            }
        }

        private DataAccess()
        {
            // Nothing to do at this time.
        }

#region MercuryDataTransaction


        /// <summary>
        /// Wraps an existing connection; whatever MercuryDataTransaction does with it happens in
        /// its own constructor.
        /// </summary>
        public static MercuryDataTransaction StartTransaction(IDbConnection connection)
        {
            return new MercuryDataTransaction(connection);
        }

        /// <summary>
        /// Builds the transaction object from a Database value instead of a connection the caller
        /// already holds.
        /// </summary>
        public static MercuryDataTransaction CreateTransaction(Database database)
        {
            return new MercuryDataTransaction(database);
        }
#endregion

#region ExecuteNonQuery

        /// <summary>
        /// Passes a null array, not an empty one. PrepareCommand then skips AttachParameters, so
        /// the command runs with no parameters.
        /// </summary>
        public static int ExecuteNonQuery(Database database, CommandType commandType, string commandText)
        {
            return ExecuteNonQuery(database, commandType, commandText, null);
        }

        public static int ExecuteNonQuery(Database database, CommandType commandType, string commandText, params IDbDataParameter[] commandParameters)
        {
            // The connection is opened before delegating, so PrepareCommand finds it open and sets
            // mustCloseConnection to false. The using block then closes and disposes it, even when
            // the call throws.
            using (IDbConnection connection = DataAccess.CreateConnection(database))
            {
                connection.Open();
                return ExecuteNonQuery(connection, commandType, commandText, commandParameters);
            }
        }


        public static int ExecuteNonQuery(IDbConnection connection, CommandType commandType, string commandText)
        {
            return ExecuteNonQuery(connection, commandType, commandText, null);
        }

        public static int ExecuteNonQuery(IDbConnection connection, CommandType commandType, string commandText, params IDbDataParameter[] commandParameters)
        {
            // PrepareCommand reads connection.State without checking for null, so the null check
            // has to happen here, before the command is built.
            if (connection == null)
                throw new ArgumentNullException("connection");

            // Create a command and prepare it for execution
            IDbCommand cmd = CreateCommand(commandText, connection);
            // The initial value is never read, because the out parameter of PrepareCommand always
            // assigns it.
            bool mustCloseConnection = false;
            PrepareCommand(cmd, connection, null, commandType, commandText, commandParameters, out mustCloseConnection);

            int retval;
            try
            {
                // Finally, execute the command.
                retval = cmd.ExecuteNonQuery();

                // Detach the SqlParameters from the command object, so they can be used again.
                cmd.Parameters.Clear();
            }
            finally
            {
                // Closes the connection only when PrepareCommand had to open it, so a connection
                // the caller passed in open is still open on return.
                if (mustCloseConnection)
                {
                    connection.Close();
                }
            }
            return retval;
        }

        public static int ExecuteNonQuery(MercuryDataTransaction mercTransaction, CommandType commandType, string commandText)
        {
            // Repeats the check made in the overload it calls, so a null argument fails here,
            // before any delegation.
            if (mercTransaction == null)
                throw new ArgumentNullException("mercTransaction");
            return ExecuteNonQuery(mercTransaction, commandType, commandText, null);
        }

        public static int ExecuteNonQuery(MercuryDataTransaction mercTransaction, CommandType commandType, string commandText, params IDbDataParameter[] commandParameters)
        {
            if (mercTransaction == null)
                throw new ArgumentNullException("mercTransaction");
            // A committed or rolled-back ADO.NET transaction reports a null Connection. The check
            // rejects that state before the connection is used to build the command.
            if (mercTransaction.Transaction != null && mercTransaction.Transaction.Connection == null)
                throw new ArgumentException("The transaction was rolledbacked or committed, please provide an open transaction.", "transaction");

            // Create a command and prepare it for execution
            IDbCommand cmd = CreateCommand(commandText, mercTransaction.Transaction.Connection, mercTransaction);
            bool mustCloseConnection = false;
            // CreateCommand has already bound the transaction's connection and transaction.
            // PrepareCommand sets them again and repeats the closed-transaction check.
            PrepareCommand(cmd, mercTransaction.Transaction.Connection, mercTransaction.Transaction, commandType, commandText, commandParameters, out mustCloseConnection);

            // Finally, execute the command.
            int retval = cmd.ExecuteNonQuery();

            // Detach the SqlParameters from the command object, so they can be used again.
            cmd.Parameters.Clear();
            return retval;
        }
#endregion

#region ExecuteDataset

        public static DataSet ExecuteDataset(Database database, CommandType commandType, string commandText)
        {
            // The cast fixes the call to the parameter-array overload, rather than the one that
            // takes a DataSet, when no parameters are given.
            return ExecuteDataset(database, commandType, commandText, (IDbDataParameter[])null);
        }

        public static DataSet ExecuteDataset(Database database, CommandType commandType, string commandText, params IDbDataParameter[] commandParameters)
        {
            using (IDbConnection connection = DataAccess.CreateConnection(database))
            {
                connection.Open();
                return ExecuteDataset(connection, commandType, commandText, commandParameters);
            }
        }

        /// <summary>
        /// Fills a caller-supplied DataSet, usually one whose tables are already defined, instead
        /// of a new one. The Database-style wrapper opens and disposes the connection in the same
        /// way as the overload above.
        /// </summary>
        public static DataSet ExecuteDataset(Database database, CommandType commandType, string commandText, DataSet datasetInstance, params IDbDataParameter[] commandParameters)
        {
            using (IDbConnection connection = DataAccess.CreateConnection(database))
            {
                connection.Open();
                return ExecuteDataset(connection, commandType, commandText, datasetInstance, commandParameters);
            }
        }


        public static DataSet ExecuteDataset(IDbConnection connection, CommandType commandType, string commandText)
        {
            return ExecuteDataset(connection, commandType, commandText, (IDbDataParameter[])null);
        }

        public static DataSet ExecuteDataset(IDbConnection connection, CommandType commandType, string commandText, params IDbDataParameter[] commandParameters)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");

            IDbCommand cmd = CreateCommand(commandText, connection);
            bool mustCloseConnection = false;
            PrepareCommand(cmd, connection, null, commandType, commandText, commandParameters, out mustCloseConnection);

            // Create the DataAdapter & DataSet
            IDbDataAdapter dataAdapter = CreateDataAdapter(cmd);
            // A fresh DataSet gets its tables from the adapter's default names: Table for the
            // first result set, then Table1, Table2 and so on.
            DataSet ds = new DataSet();

            try
            {
                // Fill the DataSet using default values for DataTable names, etc
                dataAdapter.Fill(ds);

                // Detach the SqlParameters from the command object, so they can be used again
                cmd.Parameters.Clear();
            }
            finally
            {
                if (mustCloseConnection)
                    connection.Close();

                // IDbDataAdapter does not itself extend IDisposable, but the concrete SQL, OLE DB
                // and ODBC adapters do, so the runtime check lets them release their resources.
                if (dataAdapter is IDisposable)
                    ((IDisposable)dataAdapter).Dispose();
            }

            // Return the dataset
            return ds;
        }

        /// <summary>
        /// datasetInstance must not be null, because its Tables collection is read to build the
        /// mappings before anything is filled.
        /// </summary>
        public static DataSet ExecuteDataset(IDbConnection connection, CommandType commandType, string commandText, DataSet datasetInstance, params IDbDataParameter[] commandParameters)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            IDbCommand cmd = CreateCommand(commandText, connection);
            bool mustCloseConnection = false;
            PrepareCommand(cmd, connection, null, commandType, commandText, commandParameters, out mustCloseConnection);

            // Create the DataAdapter & DataSet
            IDbDataAdapter dataAdapter = CreateDataAdapter(cmd);            

            // assign table names using standard mapping
            int i = 0;
            // Maps each result set to an existing table by position. With tables "Orders" and
            // "Lines", the mappings become Table→Orders and Table1→Lines. A third result set has
            // no mapping and lands in a new table named Table2.
            foreach (DataTable dt in datasetInstance.Tables)
            {
                if (i == 0)
                {
                    dataAdapter.TableMappings.Add("Table", dt.TableName);
                }
                else
                {
                    dataAdapter.TableMappings.Add("Table" + i, dt.TableName);
                }
                i++;
            }

            try
            {
                // Fill the DataSet using default values for DataTable names, etc
                dataAdapter.Fill(datasetInstance);

                // Detach the SqlParameters from the command object, so they can be used again
                cmd.Parameters.Clear();
            }
            finally
            {
                if (mustCloseConnection)
                    connection.Close();

                if (dataAdapter is IDisposable)
                    ((IDisposable)dataAdapter).Dispose();
            }

            // Return the dataset
            return datasetInstance;
        }


        /// <summary>
        /// Delegates with an explicitly typed null array, for the same overload reason as the
        /// Database-style wrapper.
        /// </summary>
        public static DataSet ExecuteDataset(MercuryDataTransaction mercTransaction, CommandType commandType, string commandText)
        {
            if (mercTransaction == null)
                throw new ArgumentNullException("transaction");
            return ExecuteDataset(mercTransaction, commandType, commandText, (IDbDataParameter[])null);
        }

        public static DataSet ExecuteDataset(MercuryDataTransaction mercTransaction, CommandType commandType, string commandText, params IDbDataParameter[] commandParameters)
        {
            if (mercTransaction == null)
                throw new ArgumentNullException("transaction");
            if (mercTransaction.Transaction != null && mercTransaction.Transaction.Connection == null)
                throw new ArgumentException("The transaction was rollbacked or committed, please provide an open transaction.", "mercTransaction");

            // Create a command and prepare it for execution
            IDbCommand cmd = CreateCommand(commandText, mercTransaction.Transaction.Connection, mercTransaction);
            bool mustCloseConnection = false;
            PrepareCommand(cmd, mercTransaction.Transaction.Connection, mercTransaction.Transaction, commandType, commandText, commandParameters, out mustCloseConnection);

            // Create the DataAdapter & DataSet
            IDbDataAdapter dataAdapter = CreateDataAdapter(cmd);
            // Gets the default Table, Table1, … naming, as in the connection-based overload. No
            // mapping is needed because the DataSet starts empty.
            DataSet ds = new DataSet();

            // Fill the DataSet using default values for DataTable names, etc
            dataAdapter.Fill(ds);

            // Detach the SqlParameters from the command object, so they can be used again
            cmd.Parameters.Clear();

            // Disposes the adapter after a successful fill. The transaction's connection is left
            // open for the caller's next step.
            if (dataAdapter is IDisposable)
                ((IDisposable)dataAdapter).Dispose();

            // Return the dataset
            return ds;
        }

        public static DataSet ExecuteDataset(MercuryDataTransaction mercTransaction, CommandType commandType, string commandText, DataSet datasetInstance, params IDbDataParameter[] commandParameters)
        {
            if (mercTransaction == null)
                throw new ArgumentNullException("transaction");
            if (mercTransaction.Transaction != null && mercTransaction.Transaction.Connection == null)
                throw new ArgumentException("The transaction was rollbacked or committed, please provide an open transaction.", "mercTransaction");

            // Create a command and prepare it for execution
            IDbCommand cmd = CreateCommand(commandText, mercTransaction.Transaction.Connection, mercTransaction);
            bool mustCloseConnection = false;
            PrepareCommand(cmd, mercTransaction.Transaction.Connection, mercTransaction.Transaction, commandType, commandText, commandParameters, out mustCloseConnection);

            // Create the DataAdapter
            IDbDataAdapter dataAdapter = CreateDataAdapter(cmd);            

            // assign table names using standard mapping
            int i = 0;
            // Uses the same positional mapping as the connection-based overload, so result set N
            // fills the Nth table of datasetInstance.
            foreach (DataTable dt in datasetInstance.Tables)
            {
                if (i == 0)
                {
                    dataAdapter.TableMappings.Add("Table", dt.TableName);
                }
                else
                {
                    dataAdapter.TableMappings.Add("Table" + i, dt.TableName);
                }
                i++;
            }

            // Fill the DataSet using default values for DataTable names, etc
            dataAdapter.Fill(datasetInstance);
            
            // Detach the SqlParameters from the command object, so they can be used again
            cmd.Parameters.Clear();

            if (dataAdapter is IDisposable)
                ((IDisposable)dataAdapter).Dispose();

            // Return the dataset
            return datasetInstance;
        }

#endregion

#region ExecuteScalar

        /// <summary>
        /// Delegates with a null parameter array, so the command runs with no parameters attached.
        /// </summary>
        public static object ExecuteScalar(Database database, CommandType commandType, string commandText)
        {
            return ExecuteScalar(database, commandType, commandText, null);
        }

        public static object ExecuteScalar(Database database, CommandType commandType, string commandText, params IDbDataParameter[] commandParameters)
        {
            using (IDbConnection connection = DataAccess.CreateConnection(database))
            {
                connection.Open();
                return ExecuteScalar(connection, commandType, commandText, commandParameters);
            }
        }

        public static object ExecuteScalar(IDbConnection connection, CommandType commandType, string commandText)
        {
            return ExecuteScalar(connection, commandType, commandText, null);
        }

        /// <summary>
        /// The result is the first column of the first row. If no row comes back, it is the
        /// procedure's return-value parameter, when one was supplied.
        /// </summary>
        public static object ExecuteScalar(IDbConnection connection, CommandType commandType, string commandText, params IDbDataParameter[] commandParameters)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");

            // Create a command and prepare it for execution
            IDbCommand cmd = CreateCommand(commandText, connection);
            bool mustCloseConnection = false;
            PrepareCommand(cmd, connection, null, commandType, commandText, commandParameters, out mustCloseConnection);

            // Execute the command & return the results
            object retval;
            try
            {
                // ExecuteScalar returns null only when there is no row. A row whose first cell is
                // database NULL yields DBNull.Value, which skips the return-value fallback below.
                retval = cmd.ExecuteScalar();

                // Stored procedures may deliver the value through the return value instead of a result set
                if (retval == null)
                {
                    try
                    {
                        // Takes the first parameter marked ReturnValue. For example,
                        // GetNextCounter passes "@RETURN" in this way, and a procedure that
                        // selects nothing but returns 42 yields 42 here.
                        foreach ( IDbDataParameter param in cmd.Parameters )
                        {
                            if ( param.Direction == ParameterDirection.ReturnValue )
                            {
                                retval = param.Value;
                                break;
                            }

                        }
                    }
                    catch
                    {
                        // no action 
                    }
                }

                // Detach the SqlParameters from the command object, so they can be used again
                cmd.Parameters.Clear();
            }
            finally
            {
                // As in ExecuteNonQuery, only a connection that PrepareCommand opened is closed
                // here.
                if (mustCloseConnection)
                {
                    connection.Close();
                }
            }
            return retval;
        }


        /// <summary>
        /// Delegates with a null parameter array, so only the text and type reach the command.
        /// </summary>
        public static object ExecuteScalar(MercuryDataTransaction mercTransaction, CommandType commandType, string commandText)
        {
            if (mercTransaction == null)
                throw new ArgumentNullException("mercTransaction");
            return ExecuteScalar(mercTransaction, commandType, commandText, null);
        }

        public static object ExecuteScalar(MercuryDataTransaction mercTransaction, CommandType commandType, string commandText, params IDbDataParameter[] commandParameters)
        {
            if (mercTransaction == null)
                throw new ArgumentNullException("mercTransaction");
            if (mercTransaction.Transaction != null && mercTransaction.Transaction.Connection == null)
                throw new ArgumentException("The transaction was rollbacked or committed, please provide an open transaction.", "mercTransaction");
            // Create a command and prepare it for execution
            IDbCommand cmd = CreateCommand(commandText, mercTransaction.Transaction.Connection, mercTransaction);
            bool mustCloseConnection = false;
            PrepareCommand(cmd, mercTransaction.Transaction.Connection, mercTransaction.Transaction, commandType, commandText, commandParameters, out mustCloseConnection);

            // Execute the command & return the results
            object retval = cmd.ExecuteScalar();

            // Stored procedures may deliver the value through the return value instead of a result set
            if (retval == null)
            {
                // Uses the same return-value fallback as the connection-based overload, run inside
                // the caller's transaction.
                try
                {
                    foreach ( IDbDataParameter param in cmd.Parameters )
                    {
                        if ( param.Direction == ParameterDirection.ReturnValue )
                        {
                            retval = param.Value;
                            break;
                        }

                    }
                }
                catch
                {
                    // no action 
                }
            }

            // Detach the SqlParameters from the command object, so they can be used again
            cmd.Parameters.Clear();
            return retval;
        }

#endregion

#region CreateConnection

        /// <summary>
        /// Returns an unopened connection that the caller owns and must dispose. For Advantage,
        /// LoadConnectionString throws before the OdbcConnection constructor runs.
        /// </summary>
        public static IDbConnection CreateConnection(Database database)
        {
            switch (database)
            {
                case Database.Advantage:
                    return new OdbcConnection(LoadConnectionString(database));

                default:
                    return new SqlConnection(LoadConnectionString(database));
            }
        }
#endregion

#region CreateDataAdapter

        /// <summary>
        /// Builds a new, unopened connection for the adapter's select command. DbDataAdapter.Fill
        /// opens a closed connection itself and closes it again afterwards.
        /// </summary>
        public static IDbDataAdapter CreateDataAdapter(string selectCommandText, Database database)
        {
            return CreateDataAdapter(selectCommandText, CreateConnection(database));
        }

        public static IDbDataAdapter CreateDataAdapter(string selectCommandText, IDbConnection selectConnection)
        {
            return CreateDataAdapter(CreateCommand(selectCommandText, selectConnection));
        }
        /// <summary>
        /// Returns an adapter with no commands; the caller must set SelectCommand and the others
        /// before using it.
        /// </summary>
        public static IDbDataAdapter CreateDataAdapter(Database database)
        {
            switch (database)
            {
                case Database.Advantage:
                    return new OdbcDataAdapter();

                default:
                    return new SqlDataAdapter();
            }
        }

        /// <summary>
        /// Chooses the adapter from the command's runtime type. OLE DB commands are accepted here,
        /// even though CreateConnection only produces SQL Server and ODBC connections. Any other
        /// provider raises MercuryException.
        /// </summary>
        public static IDbDataAdapter CreateDataAdapter(IDbCommand selectCommand)
        {
            if (selectCommand == null)
            {
                throw new ArgumentNullException("selectCommand");
            }

            if (selectCommand is SqlCommand)
            {
                return new SqlDataAdapter((SqlCommand)selectCommand);
            }
            else if (selectCommand is OleDbCommand)
            {
                return new OleDbDataAdapter((OleDbCommand)selectCommand);
            }
            else if (selectCommand is OdbcCommand)
            {
                return new OdbcDataAdapter((OdbcCommand)selectCommand);
            }

            throw new MercuryException(ErrorMessages.UnsupportedProvider);
        }
#endregion

#region CreateCommand

        /// <summary>
        /// With a null transaction, the private overload requires a non-null connection and throws
        /// ArgumentNullException otherwise.
        /// </summary>
        public static IDbCommand CreateCommand(string cmdText, IDbConnection connection)
        {
            return CreateCommand(cmdText, connection, null);
        }

        /// <summary>
        /// The connection is taken from the transaction, so the null passed here is never used.
        /// </summary>
        public static IDbCommand CreateCommand(string cmdText, MercuryDataTransaction mercTransaction)
        {
            return CreateCommand(cmdText, (IDbConnection)null, mercTransaction);
        }
        /// <summary>
        /// The command gets the configured timeout and a new, closed connection to the database; the
        /// caller sets its text.
        /// </summary>
        public static IDbCommand CreateCommand(Database database)
        {
            // Advantage fails inside LoadConnectionString before any command exists. Every other
            // value gets a SqlCommand whose connection the caller must open and later dispose
            // through command.Connection.
            switch (database)
            {
                case Database.Advantage:
                    OdbcCommand odbcCommand = new OdbcCommand(null, new OdbcConnection(LoadConnectionString(database)));
                    if (odbcCommand != null)
                    {
                        odbcCommand.CommandTimeout = _commandTimeout;
                    }
                    return odbcCommand;

                default:
                    SqlCommand sqlCommand = new SqlCommand(null, new SqlConnection(LoadConnectionString(database)));
                    if (sqlCommand != null)
                    {
                        sqlCommand.CommandTimeout = _commandTimeout;
                    }
                    return sqlCommand;
            }
        }
#endregion

#region CreateParameter

        public static IDbDataParameter CreateParameter(Database database, string name, DbType type, int size, ParameterDirection direction, byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion, object parameterValue)
        {
            IDbDataParameter parameter = DataAccess.CreateParameter(database, name, type, size, sourceColumn);
            parameter.Direction = direction;
            parameter.Precision = precision;
            parameter.Scale = scale;
            parameter.SourceColumn = sourceColumn;
            parameter.SourceVersion = sourceVersion;
            SetParameterValue(ref parameter, parameterValue);

            return parameter;
        }

        /// <summary>
        /// Adds the size and source column on top of the typed overload; the value stays DBNull.
        /// </summary>
        public static IDbDataParameter CreateParameter(Database database, string name, DbType type, int size, string sourceColumn)
        {
            IDbDataParameter parameter = DataAccess.CreateParameter(database, name, type, size);
            parameter.SourceColumn = sourceColumn;

            return parameter;
        }

        /// <summary>
        /// Size is set after DbType, so it is kept alongside the chosen type.
        /// </summary>
        public static IDbDataParameter CreateParameter(Database database, string name, DbType type, int size)
        {
            IDbDataParameter parameter = DataAccess.CreateParameter(database, name, type);
            parameter.Size = size;

            return parameter;
        }

        /// <summary>
        /// Starts from a DBNull value and then sets DbType explicitly, so the provider does not
        /// infer the type from the value.
        /// </summary>
        public static IDbDataParameter CreateParameter(Database database, string name, DbType type)
        {
            IDbDataParameter parameter = DataAccess.CreateParameter(database, name, null);
            parameter.DbType = type;

            return parameter;
        }

        /// <summary>
        /// When no DbType is set, the provider infers the type from the value. An empty string or
        /// null is stored as DBNull.
        /// </summary>
        public static IDbDataParameter CreateParameter(Database database, string name, object parameterValue)
        {
            IDbDataParameter parameter = CreateParameter(database);
            parameter.ParameterName = name;
            SetParameterValue(ref parameter, parameterValue);

            return parameter;
        }


        /// <summary>
        /// Chooses the parameter class in the same way as CreateConnection: ODBC for Advantage and
        /// SQL Server for everything else. This keeps parameters matched to the commands they are
        /// attached to.
        /// </summary>
        public static IDbDataParameter CreateParameter(Database database)
        {
            switch (database)
            {
                case Database.Advantage:
                    return new OdbcParameter();

                default:
                    return new SqlParameter();
            }
        }
#endregion

#region GetCatalogName

        /// <summary>
        /// Translates a Database value into the catalog name used in connection strings. Any value
        /// without a case here uses its enum member name, as given by ToString.
        /// </summary>
        public static string GetCatalogName(Database database)
        {
            string catalogName = null;
            switch (database)
            {
                case Database.Advantage:
                    catalogName = "Advantage";
                    break;
                case Database.Closet:
                    catalogName = "Closet_City";
                    break;
                case Database.Mercury:
                    catalogName = "CALBETEC";
                    break;
                case Database.Log:
                    catalogName = "MERCURY_LOG";
                    break;
                case Database.Store:
                    catalogName = "Store";
                    break;
                case Database.Tel:
                    catalogName = "TEL";
                    break;
                default:
                    catalogName = database.ToString();
                    break;
            }

            return catalogName;
        }
#endregion

#region GetNextCounter

        public static int GetNextCounter(string counterName)
        {
            return (int)DataAccess.ExecuteScalar(Database.Store, CommandType.StoredProcedure, "GetNextCounter",
                            DataAccess.CreateParameter(Database.Store, "@RETURN", DbType.Int32, 4, ParameterDirection.ReturnValue, 10, 0, null, DataRowVersion.Default, null),
                            DataAccess.CreateParameter(Database.Store, "@ckey", counterName));
        }
#endregion

#region CreateCommand

        /// <summary>
        /// Builds a provider-specific command from either a plain connection or a transaction. When
        /// a transaction is given, its connection and transaction are used, and the connection
        /// argument is ignored.
        /// </summary>
        private static IDbCommand CreateCommand(string cmdText, IDbConnection connection, MercuryDataTransaction mercTransaction)
        {
            if (mercTransaction == null)
            {
                if (connection == null)
                    throw new ArgumentNullException("connection");
                // Runtime-type dispatch decides the provider. A connection of any other type falls
                // through to the MercuryException at the end.
                if (connection is SqlConnection)
                {
                    SqlCommand sqlCommand = new SqlCommand(cmdText, (System.Data.SqlClient.SqlConnection)connection);
                    if (sqlCommand != null)
                    {
                        sqlCommand.CommandTimeout = _commandTimeout;
                    }
                    return sqlCommand;
                }
                else if (connection is OleDbConnection)
                {
                    OleDbCommand oleDbCommand = new OleDbCommand(cmdText, (System.Data.OleDb.OleDbConnection)connection);
                    if (oleDbCommand != null)
                    {
                        oleDbCommand.CommandTimeout = _commandTimeout;
                    }
                    return oleDbCommand;

                }
                else if (connection is OdbcConnection)
                {
                    OdbcCommand odbcCommand = new OdbcCommand(cmdText, (System.Data.Odbc.OdbcConnection)connection);
                    if (odbcCommand != null)
                    {
                        odbcCommand.CommandTimeout = _commandTimeout;
                    }
                    return odbcCommand;
                }
            }
            else
            {
                if (mercTransaction == null)
                    throw new ArgumentNullException("mercTransaction");
                // The transaction must belong to the same provider as its connection. For example,
                // an SqlConnection must come with an SqlTransaction, or the cast throws
                // InvalidCastException.
                if (mercTransaction.Transaction.Connection is SqlConnection)
                {
                    SqlCommand sqlCommand = new SqlCommand(cmdText, (System.Data.SqlClient.SqlConnection)mercTransaction.Transaction.Connection, ((System.Data.SqlClient.SqlTransaction)mercTransaction.Transaction));
                    if (sqlCommand != null)
                    {
                        sqlCommand.CommandTimeout = _commandTimeout;
                    }
                    return sqlCommand;
                }
                else if (mercTransaction.Transaction.Connection is OleDbConnection)
                {
                    OleDbCommand oleDbCommand = new OleDbCommand(cmdText, (System.Data.OleDb.OleDbConnection)mercTransaction.Transaction.Connection, ((System.Data.OleDb.OleDbTransaction)mercTransaction.Transaction));
                    if (oleDbCommand != null)
                    {
                        oleDbCommand.CommandTimeout = _commandTimeout;
                    }
                    return oleDbCommand;
                }
                else if (mercTransaction.Transaction.Connection is OdbcConnection)
                {
                    OdbcCommand odbcCommand = new OdbcCommand(cmdText, (System.Data.Odbc.OdbcConnection)mercTransaction.Transaction.Connection, ((System.Data.Odbc.OdbcTransaction)mercTransaction.Transaction));
                    if (odbcCommand != null)
                    {
                        odbcCommand.CommandTimeout = _commandTimeout;
                    }
                    return odbcCommand;
                }
            }

            // Reached for any connection type other than SqlConnection, OleDbConnection or
            // OdbcConnection, with or without a transaction.
            throw new MercuryException(ErrorMessages.UnsupportedProvider);
        }
#endregion

#region LoadConnectionString

        /// <summary>
        /// LoadConnectionString
        /// </summary>
        private static string LoadConnectionString(Database database)
        {
            // The server name is read again on every call, so each new connection picks up the
            // current machine setting.
            string ds = LocalConfiguration.GetMercurySetting(MercurySettingType.Machine, "Database", "Datasource", "localhost");

            string connStr = string.Empty;

            // Store, Mercury, Closet and Tel share one login, while Log uses its own. Each string
            // puts the catalog from GetCatalogName after the server.
            switch (database)
            {
                case Database.Store:
                    connStr = "server=" + ds + ";database=" + GetCatalogName(database) +";user=appuser;pwd=<DB_PASSWORD>";
                    break;

                case Database.Mercury:
                    connStr = "server=" + ds + ";database=" + GetCatalogName(database) +";user=appuser;pwd=<DB_PASSWORD>";
                    break;
                    
                case Database.Log:
                    connStr = "server=" + ds + ";database=" + GetCatalogName(database) + ";user=loguser;pwd=<LOG_DB_PASSWORD>";
                    break;

                case Database.Closet:
                    connStr = "server=" + ds + ";database=" + GetCatalogName(database) + ";user=appuser;pwd=<DB_PASSWORD>";
                    break;

                case Database.Tel:
                    connStr = "server=" + ds + ";database=" + GetCatalogName(database) + ";user=appuser;pwd=<DB_PASSWORD>";
                    break;

                // Advantage always fails here, so CreateConnection, CreateCommand(Database) and
                // the Database-style Execute methods cannot reach it.
                case Database.Advantage:
                    throw new Exception("The Advantage database is unable to be accessed from the Mercury server.");
            }
            
            // Any Database value without a case above leaves connStr empty and is reported as
            // unconfigured.
            if (connStr == null || connStr.Length <= 0)
            {
                throw new Exception("There is no database information configured.");
            }

            return connStr;
        }
#endregion

#region SetParameterValue

        /// <summary>
        /// Stores both null and "" as DBNull.Value, so empty text reaches the database as NULL. For
        /// example, "" becomes NULL while " " is sent as a single space.
        /// </summary>
        private static void SetParameterValue(ref IDbDataParameter parameter, object parameterValue)
        {
            if (parameterValue != null)
            {
                if (parameterValue is String &&
                    ((String)parameterValue).Length == 0)
                {
                    parameter.Value = System.DBNull.Value;
                }
                else
                {
                    parameter.Value = parameterValue;
                }
            }
            else
            {
                parameter.Value = System.DBNull.Value;
            }
        }
#endregion

#region CreateBinaryParameter
        // add on 11/26 to Create Binary Parameter, otherwise, it will throw exception
        private static IDbDataParameter CreateBinaryParameter(IDbCommand command, ParameterDirection parameterDirection, string parameterName, object parameterValue)
        {
            IDbDataParameter dataParameter = null;
            // SQL Server commands get a VarBinary-typed parameter. Every other command is cast to
            // OleDbCommand, so passing an ODBC command here throws InvalidCastException.
            if (command is SqlCommand)
            {
                SqlParameter sqlParameter = ((SqlCommand)command).CreateParameter();
                sqlParameter.SqlDbType = SqlDbType.VarBinary;
                sqlParameter.Direction = parameterDirection;
                sqlParameter.ParameterName = parameterName;
                dataParameter = sqlParameter;
            }
            else
            {
                OleDbParameter oleDbParameter = ((OleDbCommand)command).CreateParameter();
                oleDbParameter.OleDbType = OleDbType.Binary;
                oleDbParameter.Direction = parameterDirection;
                oleDbParameter.ParameterName = parameterName;
                dataParameter = oleDbParameter;
            }
            // A zero-length byte[] is not a string, so it is stored as given instead of being
            // turned into DBNull.
            SetParameterValue(ref dataParameter, parameterValue);

            return dataParameter;
        }
#endregion

#region AttachParameters

        /// <summary>
        /// Attach a set of SqlParameters to a SqlCommand.
        /// </summary>
        private static void AttachParameters(IDbCommand command, IDbDataParameter[] commandParameters)
        {
            // Null entries in the array are skipped without error.
            if (command == null)
                throw new ArgumentNullException("command");
            if (commandParameters != null)
            {
                // Iterates through these parameters and make sure that they have values before attaching them to the SqlCommand.

                foreach (IDbDataParameter parameter in commandParameters)
                {
                    if (parameter != null)
                    {
                        // Check of the parameter has a value corresponding.  Otherwise, set it to a DBNull.
                        if (((parameter.Direction == ParameterDirection.InputOutput) || (parameter.Direction == ParameterDirection.Input)) && (parameter.Value == null))
                        {
                            parameter.Value = DBNull.Value;
                        }

                        // A parameter object can belong to only one command's collection at a
                        // time, which is why the Execute methods clear the collection afterwards.
                        command.Parameters.Add(parameter);
                    }
                }
            }
        }
#endregion

#region PrepareCommand

        /// <summary>
        /// Prepares command for execution.
        /// </summary>
        private static void PrepareCommand(IDbCommand command, IDbConnection connection, IDbTransaction transaction, CommandType commandType, string commandText, IDbDataParameter[] commandParameters, out bool mustCloseConnection)
        {
            if (command == null)
                throw new ArgumentNullException("command");
            // An empty text is rejected in the same way as null, with ArgumentNullException.
            if (commandText == null || commandText.Length == 0)
                throw new ArgumentNullException("commandText");

            // If the provided connection is not open, we will open it.
            if (connection.State != System.Data.ConnectionState.Open)
            {
                mustCloseConnection = true;
                connection.Open();
            }
            else
            {
                mustCloseConnection = false;
            }

            // Associate the connection with the command.
            command.Connection = connection;

            // Set the command text (stored procedure name or SQL statement).
            command.CommandText = commandText;

            // If a transaction is specified, assign it to the command.
            if (transaction != null)
            {
                // Repeats the closed-transaction check, so it still applies to callers that reach
                // this method without the checks in the transaction-style Execute methods.
                if (transaction.Connection == null)
                    throw new ArgumentException("The transaction was rollbacked or committed, please provide an open transaction.", "transaction");
                command.Transaction = transaction;
            }

            // Set the command type.
            command.CommandType = commandType;

            // Attach the command parameters if they are provided.
            if (commandParameters != null)
            {
                AttachParameters(command, commandParameters);
            }
        }
#endregion

        /// <summary>
        /// Holds message text that is set once in its static constructor and shared by every
        /// MercuryException this class raises.
        /// </summary>
        internal class ErrorMessages
        {
            internal static readonly string UnsupportedProvider;

            static ErrorMessages()
            {
                UnsupportedProvider = "Unsupported data provider specified in the application configuration settings";
            }
        }
    }
}
