/*
 * Runs DataHelper's query helpers against a local server process that SqlServerFixture starts once
 * for the class, with a Users table of two rows whose Guid ids the tests compare against. Each
 * test opens its own DataConnection by the name Viking. The tests check how results become a Guid,
 * a Guid list, an IN-list string or data rows, and that a failing query throws SqlException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using Viking.Data.SqlClient;
using Xunit;

namespace Viking.Tests
{
    /// <summary>
    /// Runs the SQL Server stand-in of stubs/ over a new database, with one table of users
    /// </summary>
    public sealed class SqlServerFixture : IDisposable
    {
        /// <summary>
        /// New ids are made on each run, so the assertions compare against these fields rather than
        /// fixed values.
        /// </summary>
        public readonly Guid Ann = Guid.NewGuid();
        public readonly Guid Bob = Guid.NewGuid();
        private readonly Process server;

        public SqlServerFixture()
        {
            string database = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            // Start returns only after the server prints its first output line, so the connection
            // below opens once the server has printed; the argument string passes 14330 and the
            // new database path.
            server = Programs.Start("dotnet", Path.Combine("stubs", "SqlServer"), "net10.0", "SqlServer.dll", "14330 " + database);
            using (DataConnection connection = new DataConnection("Viking"))
            {
                connection.OpenConnection();
                // Age is declared INTEGER and is read back later as a long, 42L, not as an int.
                connection.CreateCommand("CREATE TABLE Users (Id TEXT, Name TEXT, Age INTEGER)").ExecuteNonQuery();
                foreach (Guid id in new[] { Ann, Bob })
                {
                    // A new command for each row, so its three parameters are added once and are
                    // not stacked on a reused command.
                    SqlCommand insert = connection.CreateCommand("INSERT INTO Users VALUES (@Id, @Name, @Age)");
                    DataHelper.AddParameter(insert, "@Id", SqlDbType.UniqueIdentifier, id);
                    DataHelper.AddParameter(insert, "@Name", SqlDbType.NVarChar, id == Ann ? "Ann" : "Bob");
                    DataHelper.AddParameter(insert, "@Age", SqlDbType.Int, id == Ann ? 31 : 42);
                    insert.ExecuteNonQuery();
                }
                connection.CloseConnection();
            }
        }

        public void Dispose()
        {
            server.Kill();
            server.Dispose();
        }
    }

    public class DataTests : IClassFixture<SqlServerFixture>
    {
        private readonly SqlServerFixture users;

        /// <summary>
        /// xUnit builds one SqlServerFixture for the whole class and passes the same instance to
        /// each test, so all tests share one server and one set of rows.
        /// </summary>
        public DataTests(SqlServerFixture users)
        {
            this.users = users;
        }

        [Fact]
        public void GetGuidGivesTheFirstValueOrEmpty()
        {
            using (DataConnection connection = new DataConnection("Viking"))
            {
                connection.OpenConnection();
                SqlCommand command = connection.CreateCommand("SELECT Id FROM Users WHERE Name = @Name");
                DataHelper.AddParameter(command, "@Name", SqlDbType.NVarChar, "Bob");
                Assert.Equal(users.Bob, DataHelper.GetGuid(command));

                // Both no row and a NULL value give Guid.Empty, not null or an exception.
                Assert.Equal(Guid.Empty, DataHelper.GetGuid(connection.CreateCommand("SELECT Id FROM Users WHERE Name = 'Eve'")));
                Assert.Equal(Guid.Empty, DataHelper.GetGuid(connection.CreateCommand("SELECT NULL")));
                connection.CloseConnection();
            }
        }

        [Fact]
        public void GuidListFeedsAnInList()
        {
            using (DataConnection connection = new DataConnection("Viking"))
            {
                connection.OpenConnection();
                // ORDER BY Name puts Ann before Bob, matching the expected array.
                List<Guid> ids = DataHelper.GetGuidList(connection.CreateCommand("SELECT Id FROM Users ORDER BY Name"));
                Assert.Equal(new[] { users.Ann, users.Bob }, ids);
                // A single NULL row gives a one-item list holding Guid.Empty, not an empty list.
                Assert.Equal(new[] { Guid.Empty }, DataHelper.GetGuidList(connection.CreateCommand("SELECT NULL")));

                // ToStringList turns the ids into text spliced into the SQL, and a count of 2
                // shows that both ids match the stored rows; COUNT(*) comes back as a long.
                SqlCommand command = connection.CreateCommand("SELECT COUNT(*) FROM Users WHERE Id IN (" + DataHelper.ToStringList(ids) + ")");
                Assert.Equal(2L, command.ExecuteScalar());
            }
        }

        [Fact]
        public void GetDataRowsSelectsByParameter()
        {
            using (DataConnection connection = new DataConnection("Viking"))
            {
                connection.OpenConnection();
                SqlCommand command = connection.CreateCommand("SELECT Name, Age FROM Users WHERE Age > @Age");
                DataHelper.AddParameter(command, "@Age", SqlDbType.Int, 40);
                DataRowCollection rows = DataHelper.GetDataRows(command);

                // Only Bob, at 42, is over 40; the parameter filters out Ann at 31.
                Assert.Equal(1, rows.Count);
                Assert.Equal("Bob", rows[0]["Name"]);
                Assert.Equal(42L, rows[0]["Age"]);
            }
        }

        [Fact]
        public void BadSqlReachesTheCallerAsSqlException()
        {
            using (DataConnection connection = new DataConnection("Viking"))
            {
                connection.OpenConnection();
                // For an unknown table, the server's error reaches the caller of GetDataRows as
                // SqlException.
                Assert.Throws<SqlException>(() => DataHelper.GetDataRows(connection.CreateCommand("SELECT * FROM Nowhere")));
            }
        }
    }
}
