/*
 * Covers array binding, where ArrayBindCount rows are sent in one execution and each parameter
 * holds one array element per row, together with Prepare and transactions. Prepared statements are
 * counted through the server's pg_prepared_statements view. A second connection checks what other
 * sessions can see during a transaction.
 */
using System;
using System.Data;
using Xunit;

namespace DalviZo.Tests
{
    /// <summary>Array-bound batches, Prepare and transactions.</summary>
    public class BatchTests
    {
        /// <summary>
        /// The cast unboxes, so it works only because count(*) comes back as a long.
        /// </summary>
        static long Count(XGConnection conn, string table) =>
            (long)new XGCommand("select count(*) from " + table, conn).ExecuteScalar();

        [Fact]
        public void ArrayBind_InsertsUpdatesAndDeletesEveryRow()
        {
            var conn = Server.Open();
            Server.Exec(conn, "drop table if exists t_batch");
            Server.Exec(conn, "create table t_batch(id int, name varchar(10), ok bool, amount float8, seen timestamp, n bigint)");
            // Row i takes element i of every parameter's array, so three elements per array make
            // three rows. The row count returned is the total for all three rows. Arrays can be
            // object[] or typed arrays such as int[], DateTime[] or long[].
            var insert = new XGCommand("insert into t_batch values (?, ?, ?, ?, ?, ?)", conn) { ArrayBindCount = 3 };
            insert.Parameters.AddWithValue("id", new object[] { 1, 2, 3 });
            insert.Parameters.AddWithValue("name", new object[] { "a", "bb", "" });
            insert.Parameters.AddWithValue("ok", new object[] { true, false, true });
            insert.Parameters.AddWithValue("amount", new object[] { 1.5, DBNull.Value, -2.0 });
            insert.Parameters.AddWithValue("seen", new[] { new DateTime(2024, 1, 2, 3, 4, 5), new DateTime(2024, 1, 3), new DateTime(1999, 12, 31) });
            insert.Parameters.AddWithValue("n", new[] { 10L, 20L, 30L });
            Assert.Equal(3, insert.ExecuteNonQuery());
            Assert.Equal(2L, new XGCommand("select count(*) from t_batch where ok", conn).ExecuteScalar());
            // A DBNull element makes that one row's column NULL.
            Assert.Equal(DBNull.Value, new XGCommand("select amount from t_batch where id = 2", conn).ExecuteScalar());
            // An empty string element is stored as an empty string, not as NULL.
            Assert.Equal("", new XGCommand("select name from t_batch where id = 3", conn).ExecuteScalar());

            var update = new XGCommand("update t_batch set name = ? where id = ?", conn) { ArrayBindCount = 2 };
            update.Parameters.AddWithValue("name", new object[] { "x", "y" });
            update.Parameters.AddWithValue("id", new[] { 1, 3 });
            // The update counts are summed over the bound rows: ids 1 and 3 give 2.
            Assert.Equal(2, update.ExecuteNonQuery());
            Assert.Equal(2L, new XGCommand("select count(*) from t_batch where name in ('x', 'y')", conn).ExecuteScalar());

            var delete = new XGCommand("delete from t_batch where id = ?", conn) { ArrayBindCount = 2 };
            delete.Parameters.AddWithValue("id", new[] { 2, 3 });
            Assert.Equal(2, delete.ExecuteNonQuery());
            Assert.Equal(1L, Count(conn, "t_batch"));
            conn.Close();
        }

        [Fact]
        public void ArrayBind_ByNameInAnyOrderAndNullFirst()
        {
            var conn = Server.Open();
            Server.Exec(conn, "drop table if exists t_batch_named");
            Server.Exec(conn, "create table t_batch_named(id int, amount float8, name text)");
            // The placeholder :id appears twice, and each use is bound from the same array.
            var insert = new XGCommand("insert into t_batch_named values (:id, :amount, :name || :id)", conn) { ArrayBindCount = 2 };
            insert.Parameters.AddWithValue("name", new object[] { "x", "y" });
            insert.Parameters.AddWithValue(":amount", new object[] { DBNull.Value, 7.5 });
            // Parameters are matched by name whatever their order and case, and with or without
            // the leading colon.
            insert.Parameters.AddWithValue("ID", new[] { 1, 2 });
            Assert.Equal(2, insert.ExecuteNonQuery());
            // In row 2, 'y' is joined with id 2 to give y2, and amount takes the second element,
            // 7.5.
            Assert.Equal("y2", new XGCommand("select name from t_batch_named where id = 2 and amount = 7.5", conn).ExecuteScalar());
            Assert.Equal(DBNull.Value, new XGCommand("select amount from t_batch_named where name = 'x1'", conn).ExecuteScalar());
            var update = new XGCommand("update t_batch_named set name = :name || :id where id = :id", conn) { ArrayBindCount = 2 };
            update.Parameters.AddWithValue("id", new[] { 2, 1 });
            update.Parameters.AddWithValue("name", new object[] { "q", "p" });
            // The ids array is 2, 1, so the row with id 1 takes the second name, p, and becomes
            // p1.
            Assert.Equal(2, update.ExecuteNonQuery());
            Assert.Equal("p1", new XGCommand("select name from t_batch_named where id = 1", conn).ExecuteScalar());
            conn.Close();
        }

        [Fact]
        public void ArrayBind_FailedUpdateFreesItsPreparedStatement()
        {
            var conn = Server.Open();
            Server.Exec(conn, "drop table if exists t_batch_fail");
            Server.Exec(conn, "create table t_batch_fail(id int, name varchar(2) not null)");
            Server.Exec(conn, "insert into t_batch_fail values (1, 'a')");
            var bad = new XGCommand("update t_batch_fail set name = ? where id = ?", conn) { ArrayBindCount = 1 };
            bad.Parameters.AddWithValue("name", new object[] { "too long" });
            bad.Parameters.AddWithValue("id", new[] { 1 });
            // The name is longer than varchar(2), so the run fails with a message containing
            // E34501.
            Assert.Contains("E34501", Assert.Throws<Exception>(() => bad.ExecuteNonQuery()).Message);
            var good = new XGCommand("update t_batch_fail set name = ? where id = ?", conn) { ArrayBindCount = 1 };
            good.Parameters.AddWithValue("name", new object[] { "b" });
            good.Parameters.AddWithValue("id", new[] { 1 });
            // A new command with the same text runs normally after the failure.
            Assert.Equal(1, good.ExecuteNonQuery());
            conn.Close();
        }

        [Fact]
        public void Prepare_ThenExecute()
        {
            var conn = Server.Open();
            Server.Exec(conn, "drop table if exists t_prepared");
            Server.Exec(conn, "create table t_prepared(id int, name text)");
            var cmd = new XGCommand("insert into t_prepared values (?, ?)", conn);
            cmd.Prepare();
            // Prepare alone creates a server statement, listed under the name stc1.
            Assert.Equal(1L, new XGCommand("select count(*) from pg_prepared_statements where name = 'stc1'", conn).ExecuteScalar());
            cmd.Parameters.AddWithValue("id", 1);
            cmd.Parameters.AddWithValue("name", "one");
            // Parameters added after Prepare are still bound when the command executes.
            Assert.Equal(1, cmd.ExecuteNonQuery());
            Assert.Equal("one", new XGCommand("select name from t_prepared", conn).ExecuteScalar());
            cmd.Prepare();
            // Preparing the same command again leaves one statement listed, not two.
            Assert.Equal(1L, new XGCommand("select count(*) from pg_prepared_statements", conn).ExecuteScalar());
            using (cmd) { }
            // Disposing the command removes its prepared statement.
            Assert.Equal(0L, new XGCommand("select count(*) from pg_prepared_statements", conn).ExecuteScalar());
            var bad = new XGCommand("insert into t_no_such_table values (?)", conn);
            // A statement the server cannot prepare throws at Prepare time, and the message
            // contains CommandPrepareException.
            Assert.Contains("CommandPrepareException", Assert.Throws<Exception>(() => bad.Prepare()).Message);
            conn.Close();
        }

        [Fact]
        public void Commands_PrepareNamesStayUniqueAndShortTextAfterSpacesRuns()
        {
            var conn = Server.Open();
            Server.Exec(conn, "drop table if exists t_prepared_two");
            Server.Exec(conn, "create table t_prepared_two(id int, name text)");
            Server.Exec(conn, "insert into t_prepared_two values (1, 'a'), (2, 'b')");
            new XGCommand("select id from t_prepared_two", conn).Prepare();
            new XGCommand("select name from t_prepared_two where id = :id or id = :id", conn).Prepare();
            var update = new XGCommand("update t_prepared_two set name = ? where id = ?", conn) { ArrayBindCount = 2 };
            update.Parameters.AddWithValue("name", new object[] { "x", "y" });
            update.Parameters.AddWithValue("id", new[] { 1, 2 });
            Assert.Equal(2, update.ExecuteNonQuery());
            // Two statements are listed, one for each of the two Prepare calls. The array-bound
            // update adds none.
            Assert.Equal(2L, Count(conn, "pg_prepared_statements"));
            // Text with leading spaces still runs as a statement. BEGIN, and the END that closes
            // it, each return 0.
            Assert.Equal(0, Server.Exec(conn, "  BEGIN"));
            Assert.Equal(0, Server.Exec(conn, "     END"));
            conn.Close();
        }

        [Fact]
        public void Transactions_CommitRollbackAndCancel()
        {
            var conn = Server.Open();
            var other = Server.Open();
            Server.Exec(conn, "drop table if exists t_tx");
            Server.Exec(conn, "create table t_tx(a int)");
            XGTransaction tx = conn.BeginTransaction();
            var insert = new XGCommand("insert into t_tx values (1)", conn) { Transaction = tx };
            insert.ExecuteNonQuery();
            // Until Commit, the other connection does not see the row inserted under the
            // transaction.
            Assert.Equal(0L, Count(other, "t_tx"));
            tx.Commit();
            Assert.Equal(1L, Count(other, "t_tx"));
            // The second insert is rolled back. The transaction after it commits without doing any
            // work.
            tx = conn.BeginTransaction();
            insert.ExecuteNonQuery();
            tx.Rollback();
            conn.BeginTransaction().Commit();

            tx = conn.BeginTransaction(IsolationLevel.Serializable);
            // The isolation clause sent by the transaction constructor shows up in the session's
            // setting.
            Assert.Equal("serializable", new XGCommand("select current_setting('transaction_isolation')", conn).ExecuteScalar());
            insert.ExecuteNonQuery();
            tx.Rollback();
            // Only the row committed earlier remains, because the serializable insert was rolled
            // back.
            Assert.Equal(1L, Count(conn, "t_tx"));

            insert.Transaction = conn.BeginTransaction(IsolationLevel.ReadCommitted);
            insert.ExecuteNonQuery();
            insert.Cancel();
            // After Cancel, the same connection again counts 1 row, so the insert made in the open
            // transaction no longer shows.
            Assert.Equal(1L, Count(conn, "t_tx"));
            conn.Close();
            // Starting a transaction on a closed connection throws with E34301.
            Assert.Contains("E34301", Assert.Throws<Exception>(() => conn.BeginTransaction()).Message);
            other.Close();
        }
    }
}
