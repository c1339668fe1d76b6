/*
 * Checks XGConnection against the server: opening, closing, switching databases, multiple
 * addresses, login errors and misuse. It also covers ExecuteNonQuery row counts, the .NET types
 * ExecuteScalar returns, and GetSchema table listings. Most tests open a connection with
 * Server.Open and send statements with Server.Exec.
 */
using System;
using System.Data;
using Xunit;

namespace DalviZo.Tests
{
    /// <summary>Connecting, statements, single values and the schema.</summary>
    public class ConnectionTests
    {
        [Fact]
        public void Connect_ReadsBackTheNativeConnectionAndCloses()
        {
            var conn = new XGConnection(Server.ConnStr);
            conn.Open();
            Assert.Equal(ConnectionState.Open, conn.State);
            // Database and DataSource match the values in the connection string.
            Assert.Equal("SYSTEM", conn.Database);
            Assert.Equal("127.0.0.1", conn.DataSource);
            Assert.False(string.IsNullOrEmpty(conn.ServerVersion));
            conn.Close();
            Assert.Equal(ConnectionState.Closed, conn.State);
            conn.Dispose();
            using (conn = new XGConnection(Server.ConnStr))
                conn.Open();
            // Leaving the using block closes the connection.
            Assert.Equal(ConnectionState.Closed, conn.State);
        }

        [Fact]
        public void ChangeDatabase_MovesTheConnection()
        {
            var conn = Server.Open();
            Server.Exec(conn, "DROP DATABASE IF EXISTS xgtest_other WITH (FORCE)");
            Server.Exec(conn, "CREATE DATABASE xgtest_other");
            conn.ChangeDatabase("xgtest_other");
            Assert.Equal("xgtest_other", conn.Database);
            Assert.Equal("xgtest_other", new XGCommand("select current_database()", conn).ExecuteScalar());
            Server.Exec(conn, "create table t_other_listed(a int)");
            // The schema listing reports the new database as TABLE_CATALOG for a table created
            // after the switch.
            Assert.Equal("xgtest_other", conn.GetSchema("TABLES").Select("TABLE_NAME = 't_other_listed'")[0]["TABLE_CATALOG"]);
            conn.Close();
        }

        [Fact]
        public void MultiAddress_TakesTheAddressesInTurn()
        {
            var conn = new XGConnection(Server.ConnStr.Replace("IP=127.0.0.1", "IPS=127.0.0.1,127.0.0.2"));
            conn.Open();
            // With IPS, the first Open takes the first address and the next Open takes the
            // following one.
            Assert.Equal("127.0.0.1", conn.DataSource);
            conn.Close();
            conn.Open();
            Assert.Equal("127.0.0.2", conn.DataSource);
            conn.Dispose();
            conn = new XGConnection(new XGConnectionStringBuilder(Server.ConnStr.Replace("IP=127.0.0.1", "IPS=127.0.0.2,127.0.0.1")).ConnectionString);
            conn.Open();
            Assert.Equal("127.0.0.2", conn.DataSource);
            conn.Dispose();
        }

        [Fact]
        public void Open_RaisesForABadAddressOrLogin()
        {
            var badPort = new XGConnection(Server.ConnStr.Replace("PORT=5138", "PORT=5139"));
            // A wrong port fails with E34304 and a wrong password fails with E34305.
            Assert.Contains("E34304", Assert.Throws<Exception>(() => badPort.Open()).Message);
            var badLogin = new XGConnection(Server.ConnStr.Replace("PWD=", "PWD=x"));
            Assert.Contains("E34305", Assert.Throws<Exception>(() => badLogin.Open()).Message);
            // A connection string rewritten by the builder still opens.
            var lowerCased = new XGConnection(new XGConnectionStringBuilder(Server.ConnStr).ConnectionString);
            lowerCased.Open();
            Assert.Equal(ConnectionState.Open, lowerCased.State);
            lowerCased.Close();
        }

        [Fact]
        public void Connection_RefusesMisuse()
        {
            // Each kind of misuse has its own code. An empty string fails at Open, and
            // ServerVersion fails before Open. Below, a second Open, Read after Close, an unknown
            // column and a statement on a closed connection each fail with their own code.
            Assert.Contains("E34303", Assert.Throws<Exception>(() => new XGConnection("").Open()).Message);
            var conn = new XGConnection(Server.ConnStr);
            Assert.Contains("E34301", Assert.Throws<Exception>(() => conn.ServerVersion).Message);
            conn.Open();
            Assert.Contains("E34302", Assert.Throws<Exception>(() => conn.Open()).Message);
            var reader = new XGCommand("select 1", conn).ExecuteReader();
            reader.Close();
            Assert.Contains("E34801", Assert.Throws<Exception>(() => reader.Read()).Message);
            Assert.Contains("E34501", Assert.Throws<Exception>(() => new XGCommand("select no_such_column", conn).ExecuteScalar()).Message);
            conn.Close();
            Assert.Contains("E34301", Assert.Throws<Exception>(() => Server.Exec(conn, "select 1")).Message);
        }

        [Fact]
        public void ExecuteNonQuery_GivesRowCounts()
        {
            var conn = Server.Open();
            Server.Exec(conn, "drop table if exists t_nonquery");
            Assert.Equal(0, Server.Exec(conn, "create table t_nonquery(id int, name varchar(10))"));
            Assert.Equal(3, Server.Exec(conn, "insert into t_nonquery values (1,'a'),(2,'b'),(3,'c')"));
            Assert.Equal(2, Server.Exec(conn, "update t_nonquery set name = 'x' where id > 1"));
            Assert.Equal(1, Server.Exec(conn, "delete from t_nonquery where id = 3"));
            // DDL reports 0, DML reports the rows it changed, and a select reports -1.
            Assert.Equal(-1, Server.Exec(conn, "select * from t_nonquery"));
            conn.Close();
        }

        [Fact]
        public void ExecuteNonQuery_RaisesForEmptyTextAndServerErrors()
        {
            var conn = Server.Open();
            Assert.Contains("E34250", Assert.Throws<Exception>(() => Server.Exec(conn, "")).Message);
            var e = Assert.Throws<Exception>(() => Server.Exec(conn, "insert into t_no_such_table values (1)"));
            Assert.Contains("E34501", e.Message);
            // A server error message carries both the code and the name of the missing table.
            Assert.Contains("t_no_such_table", e.Message);
            // The connection stays usable after a server error. With two statements in one text,
            // the result is 1, which is the insert's count.
            Assert.Equal(1, Server.Exec(conn, "create temp table t_after_error(a int); insert into t_after_error values (1)"));
            conn.Close();
        }

        [Fact]
        public void ExecuteScalar_IsTypedByColumnType()
        {
            var conn = Server.Open();
            object Scalar(string sql) => new XGCommand(sql, conn).ExecuteScalar();
            Assert.Equal(true, Scalar("select true"));
            Assert.Equal(false, Scalar("select false"));
            Assert.Equal((short)7, Scalar("select 7::smallint"));
            Assert.Equal(42, Scalar("select 42"));
            // 9000000000 is beyond the int maximum of 2147483647, so it comes back as a long,
            // while 42 comes back as an int.
            Assert.Equal(9000000000L, Scalar("select 9000000000"));
            Assert.Equal(2.5, Scalar("select 2.5::float8"));
            Assert.Equal(new DateTime(2024, 2, 29), Scalar("select date '2024-02-29'"));
            Assert.Equal(new DateTime(2024, 2, 29, 13, 14, 15), Scalar("select timestamp '2024-02-29 13:14:15'"));
            Assert.Equal("text", Scalar("select 'text'"));
            Assert.Equal(DBNull.Value, Scalar("select null"));
            // SQL NULL gives DBNull.Value, while a query with no rows gives null.
            Assert.Null(Scalar("select 1 where false"));
            conn.Close();
        }

        [Fact]
        public void GetSchema_ListsTablesAndViewsOfTheCurrentSchema()
        {
            var conn = Server.Open();
            Server.Exec(conn, "create table if not exists t_schema_listed(a int)");
            Server.Exec(conn, "create or replace view v_schema_listed as select a from t_schema_listed");
            // The collection name is matched in lower case too. The listing covers both the table
            // and the view, each with its own TABLE_TYPE.
            DataTable tables = conn.GetSchema("tables");
            var rows = tables.Select("TABLE_NAME in ('t_schema_listed', 'v_schema_listed')", "TABLE_NAME");
            Assert.Equal(2, rows.Length);
            Assert.Equal("BASE TABLE", rows[0]["TABLE_TYPE"]);
            Assert.Equal("VIEW", rows[1]["TABLE_TYPE"]);
            Assert.Equal("SYSTEM", rows[0]["TABLE_CATALOG"]);
            Assert.Equal("public", rows[0]["TABLE_SCHEMA"]);
            // all_tables does not appear in the listing.
            Assert.Empty(tables.Select("TABLE_NAME = 'all_tables'"));
            conn.Close();
        }
    }
}
