/*
 * Checks that XGConnectionPool hands out distinct open connections up to its maximum, then waits
 * out the timeout and throws. It also checks that closed connections are taken back for reuse,
 * disposed ones are replaced, and autocommit off holds changes until COMMIT. Pool copies server,
 * port, database, user and password from the shared connection string, so each test sets only
 * sizes, timeout and autocommit. The last tests use DbProviderFactory objects and an InputOutput
 * parameter on a query.
 */
using System;
using System.Data;
using System.Data.Common;
using Xunit;

namespace DalviZo.Tests
{
    /// <summary>The connection pool, and the factory's objects working together.</summary>
    public class PoolTests
    {
        /// <summary>
        /// Each call builds a new pool. The keys IP, PORT, DB, USER and PWD must be present in
        /// Server.ConnStr, and the port is parsed from text.
        /// </summary>
        static XGConnectionPool Pool()
        {
            var b = new XGConnectionStringBuilder(Server.ConnStr);
            var pool = new XGConnectionPool();
            pool.SetConnAttribute_IP((string)b["IP"]);
            pool.SetConnAttribute_Port(int.Parse((string)b["PORT"]));
            pool.SetConnAttribute_DataBase((string)b["DB"]);
            pool.SetConnAttribute_User((string)b["USER"]);
            pool.SetConnAttribute_Password((string)b["PWD"]);
            return pool;
        }

        [Fact]
        public void Pool_HandsOutTakesBackAndWaitsAtItsMaximum()
        {
            var pool = Pool();
            pool.SetConnAttribute_MinPoolconns(1);
            pool.SetConnAttribute_MaxPoolconns(2);
            pool.SetConnAttribute_TimeOut(1);
            XGConnection first = pool.GetConnection();
            XGConnection second = pool.GetConnection();
            Assert.NotSame(first, second);
            Assert.Equal(ConnectionState.Open, second.State);
            var started = DateTime.Now;
            // Two connections are out and the maximum is 2, so the third request waits out the
            // one-second timeout and then throws. The check below bounds that wait between 1 and
            // 1.8 seconds.
            Assert.Contains("E34313", Assert.Throws<Exception>(() => pool.GetConnection()).Message);
            Assert.InRange(DateTime.Now - started, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1.8));
            // Close hands the connection back to the pool, so the next request gets the same
            // object, still open.
            first.Close();
            XGConnection again = pool.GetConnection();
            Assert.Same(first, again);
            Assert.Equal(ConnectionState.Open, again.State);
            Assert.Equal(1, new XGCommand("select 1", again).ExecuteScalar());
            // Dispose leaves the connection closed, and the pool hands out a different object for
            // the next request.
            using (second) { }
            Assert.Equal(ConnectionState.Closed, second.State);
            XGConnection third = pool.GetConnection();
            Assert.NotSame(second, third);
            // A connection already taken out stays usable after its pool is disposed.
            pool.Dispose();
            Assert.Equal(1, new XGCommand("select 1", third).ExecuteScalar());
            third.Close();
            again.Close();

            // A disposed connection that leaves fewer than the minimum is made up for.
            pool = Pool();
            pool.SetConnAttribute_MinPoolconns(2);
            pool.SetConnAttribute_MaxPoolconns(2);
            pool.SetConnAttribute_TimeOut(1);
            XGConnection kept = pool.GetConnection();
            // With minimum and maximum both 2, disposing one connection lets the pool open a new
            // one instead of timing out.
            pool.GetConnection().Dispose();
            XGConnection replacement = pool.GetConnection();
            Assert.Equal(ConnectionState.Open, replacement.State);
            pool.Dispose();
            kept.Close();
            replacement.Close();
        }

        [Fact]
        public void Pool_AutocommitOffKeepsChangesUntilCommit()
        {
            var setup = Server.Open();
            Server.Exec(setup, "drop table if exists t_pool_tx");
            Server.Exec(setup, "create table t_pool_tx(a int)");
            var pool = Pool();
            pool.SetConnAttribute_MinPoolconns(1);
            pool.SetConnAttribute_Autocommit("off");
            XGConnection conn = pool.GetConnection();
            Server.Exec(conn, "insert into t_pool_tx values (1)");
            // The pool connection's insert is not visible from the separate setup connection, so
            // the count is 0 until COMMIT.
            Assert.Equal(0L, new XGCommand("select count(*) from t_pool_tx", setup).ExecuteScalar());
            Server.Exec(conn, "COMMIT");
            Assert.Equal(1L, new XGCommand("select count(*) from t_pool_tx", setup).ExecuteScalar());
            conn.Dispose();
            pool.Dispose();
            setup.Close();
        }

        [Fact]
        public void ProviderFactory_ObjectsWorkTogether()
        {
            DbProviderFactory f = XGProviderFactory.Instance;
            DbConnection conn = Server.OpenThroughFactory();
            DbCommand cmd = f.CreateCommand();
            cmd.Connection = conn;
            // The ? is bound by position through a factory-made parameter named p. 41 + 1 comes
            // back as int 42 from both ExecuteScalar and a reader.
            cmd.CommandText = "select ? + 1 as n";
            DbParameter p = f.CreateParameter();
            p.ParameterName = "p";
            p.Value = 41;
            cmd.Parameters.Add(p);
            Assert.Equal(42, cmd.ExecuteScalar());
            using (DbDataReader r = cmd.ExecuteReader())
            {
                Assert.True(r.Read());
                Assert.Equal(42, r.GetInt32(0));
            }
            conn.Close();
        }

        [Fact]
        public void InputOutputIntDeclaredBigInt_SendsItsValue()
        {
            var conn = Server.Open();
            var cmd = new XGCommand("select :v::int", conn);
            // Declaring BigInt does not stop the int value -5 from being sent and returned through
            // the ::int cast.
            cmd.Parameters.Add("v", XGDbType.BigInt, -5, ParameterDirection.InputOutput);
            Assert.Equal(-5, cmd.ExecuteScalar());
            conn.Close();
        }
    }
}
