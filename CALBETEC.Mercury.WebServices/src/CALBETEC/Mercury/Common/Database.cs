using System;
using System.Data;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Common
{
    /// <summary>
    /// The Mercury databases. MercuryData, MERCURY, Frp and Queue are the Mercury catalog under
    /// the names its callers use.
    /// </summary>
    public enum Database
    {
        Mercury = 0,
        MercuryData = Mercury,
        MERCURY = Mercury,
        Frp = Mercury,
        Queue = Mercury,
        Store = 1,
        Log = 2,
        Closet = 3,
        Tel = 4,
        Advantage = 5
    }

    /// <summary>
    /// A transaction on its own open connection. The connection stays open until Dispose.
    /// </summary>
    public class MercuryDataTransaction : IDisposable
    {
        private IDbConnection _connection;
        private IDbTransaction _transaction;

        public MercuryDataTransaction(IDbConnection connection)
        {
            _connection = connection;
            if (_connection.State != ConnectionState.Open)
            {
                _connection.Open();
            }
            _transaction = _connection.BeginTransaction();
        }

        public MercuryDataTransaction(Database database) : this(DataAccess.CreateConnection(database))
        {
        }

        public IDbTransaction Transaction
        {
            get { return _transaction; }
        }

        public void Commit()
        {
            _transaction.Commit();
        }

        public void Rollback()
        {
            _transaction.Rollback();
        }

        public void Dispose()
        {
            _transaction.Dispose();
            _connection.Dispose();
        }
    }
}
