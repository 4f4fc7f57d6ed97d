/*
 * Wraps one SqlConnection built from a named entry in the application's connectionStrings
 * configuration. Callers open it, create commands bound to it, close it, and finally dispose it.
 * Disposal runs only once, whether it is triggered by Dispose or by the finalizer.
 */
using System;
using System.Data.SqlClient;
using System.Configuration;

namespace Viking.Data.SqlClient
{
    /// <summary>
    /// Wraps a connection to a SqlDatabase
    /// </summary>
    public class DataConnection : IDisposable
    {
        private bool disposed = false;
        private SqlConnection connection;

        public DataConnection(string connectionStringName)
        {
            // An unknown name makes the indexer return null, so this line throws
            // NullReferenceException.
            string connectionString = ConfigurationManager.ConnectionStrings[connectionStringName].ConnectionString;
            connection = new SqlConnection();
            connection.ConnectionString = connectionString;
        }

        public void OpenConnection()
        {
            connection.Open();
        }

        public void CloseConnection()
        {
            connection.Close();
        }

        public SqlCommand CreateCommand(string cmdText)
        {
            // The command shares this connection, so OpenConnection must be called before the
            // command runs.
            return new SqlCommand(cmdText, connection);
        }

        public void Dispose()
        {
            DisposeUnmanagedResources();
            // The connection is already released, so the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }

        ~DataConnection()
        {
            DisposeUnmanagedResources();
        }

        private void DisposeUnmanagedResources()
        {
            // Because of this flag, any second call does nothing.
            if (!disposed)
            {
                if (connection != null)
                {
                    connection.Dispose();
                    connection = null;
                }
                disposed = true;
            }
        }
    }
}
