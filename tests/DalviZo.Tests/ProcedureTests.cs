/*
 * Exercises server-side cursors, write-back of stored procedure parameters, and refcursor outputs.
 * The refcursors are read either as XGRefCursor objects or as successive results of one reader.
 * Each test creates its own table or plpgsql function. Scalar converts any scalar result to long
 * so that counts compare the same way.
 */
using System;
using System.Data;
using Xunit;

namespace DalviZo.Tests
{
    /// <summary>Server cursors, stored procedures and ref cursors.</summary>
    public class ProcedureTests
    {
        /// <summary>
        /// Convert.ToInt64 makes count(*) comparable with a long, whatever CLR integer type the
        /// command returns.
        /// </summary>
        static long Scalar(XGConnection conn, string sql) => Convert.ToInt64(new XGCommand(sql, conn).ExecuteScalar());

        [Fact]
        public void ServerCursor_ReadsPastTheFirstBatch()
        {
            var conn = Server.Open();
            Server.Exec(conn, "drop table if exists t_cursor");
            Server.Exec(conn, "create table t_cursor as select g as id from generate_series(1, 450) g");
            var cmd = new XGCommand("select id from t_cursor order by id", conn) { Use_Server_Cursor = true };
            XGDataReader r = cmd.ExecuteReader();
            Assert.True(r.HasRows);
            // One row in pg_cursors while the reader is open shows the rows are fetched through a
            // server cursor.
            Assert.Equal(1, Scalar(conn, "select count(*) from pg_cursors"));
            long n = 0, sum = 0;
            while (r.Read())
            {
                n++;
                sum += r.GetInt32(0);
            }
            Assert.Equal(450, n);
            // 450 * 451 / 2 = 101475, the sum of ids 1 through 450, so every row was read exactly
            // once.
            Assert.Equal(450L * 451 / 2, sum);
            r.Close();
            // Closing the reader removes the server cursor and resets Use_Server_Cursor to false
            // on the command.
            Assert.Equal(0, Scalar(conn, "select count(*) from pg_cursors"));
            Assert.False(cmd.Use_Server_Cursor);
            var update = new XGCommand("update t_cursor set id = 0", conn) { Use_Server_Cursor = true };
            // An update returns no rows, and asking for a server cursor on it throws with E34850.
            Assert.Contains("E34850", Assert.Throws<Exception>(() => update.ExecuteReader()).Message);
            conn.Close();
        }

        [Fact]
        public void Procedure_WritesBackOutputInputOutputAndReturnValue()
        {
            var conn = Server.Open();
            // With a = 5 and b = 7 the function sets b to 14, c to 'got 5' and ret to 5 + 14 = 19.
            // The assertions below read these values from the parameters.
            Server.Exec(conn, "create or replace function xg_proc(a int, inout b int, out c varchar, out ret int) as $$" +
                " begin b := b * 2; c := 'got ' || a; ret := a + b; end $$ language plpgsql");
            var cmd = new XGCommand("xg_proc", conn) { CommandType = CommandType.StoredProcedure };
            cmd.Parameters.Add("a", XGDbType.Int, 5, ParameterDirection.Input);
            cmd.Parameters.Add("b", XGDbType.Int, 7, ParameterDirection.InputOutput);
            cmd.Parameters.Add("c", XGDbType.VarChar, ParameterDirection.Output);
            cmd.Parameters.Add("ret", XGDbType.Int, ParameterDirection.ReturnValue);
            cmd.ExecuteNonQuery();
            Assert.Equal(14, cmd.Parameters[1].Value);
            Assert.Equal("got 5", cmd.Parameters[2].Value);
            Assert.Equal(19, cmd.Parameters[3].Value);
            ((XGCommand)cmd.Clone()).ExecuteNonQuery();
            // Running the clone doubles b again, from 14 to 28, and cmd's parameter shows it, so
            // the clone writes back into the same parameter objects cmd holds.
            Assert.Equal(28, cmd.Parameters[1].Value);

            var small = new XGCommand("xg_proc", conn) { CommandType = CommandType.StoredProcedure };
            small.Parameters.Add("a", XGDbType.Int, 5, ParameterDirection.Input);
            small.Parameters.Add("b", XGDbType.Int, 7, ParameterDirection.InputOutput);
            // c has a size of 3, too short for 'got 5', and the error names param 2, the index of
            // c.
            small.Parameters.Add("c", XGDbType.VarChar, 3, null, ParameterDirection.Output);
            Assert.Contains("param 2", Assert.Throws<Exception>(() => small.ExecuteNonQuery()).Message);
            conn.Close();
        }

        [Fact]
        public void RefCursorOutput_ReadsAfterTheCallWithAutocommit()
        {
            var conn = Server.Open();
            var other = Server.Open();
            Server.Exec(conn, "create or replace function xg_cur(n int, out cur refcursor) as $$" +
                " begin cur := 'xg_cur_a'; open cur for select g from generate_series(1, n) g; end $$ language plpgsql");
            Server.Exec(conn, "drop table if exists t_after_cursor");
            Server.Exec(conn, "create table t_after_cursor(a int)");
            var cmd = new XGCommand("xg_cur", conn) { CommandType = CommandType.StoredProcedure };
            cmd.Parameters.Add("n", XGDbType.Int, 3, ParameterDirection.Input);
            cmd.Parameters.Add("cur", XGDbType.RefCursor, ParameterDirection.Output);
            cmd.ExecuteNonQuery();
            // The refcursor output becomes an XGRefCursor on the same connection, and its reader
            // fetches 1, 2 and 3, which sum to 6.
            var cursor = Assert.IsType<XGRefCursor>(cmd.Parameters[1].Value);
            XGDataReader r = cursor.GetDataReader();
            int sum = 0;
            while (r.Read())
                sum += r.GetInt32(0);
            Assert.Equal(6, sum);
            r.Close();
            Server.Exec(conn, "insert into t_after_cursor values (1)");
            // The other connection sees the insert, so after the cursor is read the first
            // connection is back in autocommit.
            Assert.Equal(1, Scalar(other, "select count(*) from t_after_cursor"));
            // A cursor name the server does not hold fails with E34501 when its reader is
            // requested.
            Assert.Contains("E34501", Assert.Throws<Exception>(() => new XGRefCursor(conn, "xg_no_cursor").GetDataReader()).Message);
            other.Close();
            conn.Close();
        }

        [Fact]
        public void ProcedureReader_WalksEachRefCursorWithNextResult()
        {
            var conn = Server.Open();
            Server.Exec(conn, "create or replace function xg_two(out c1 refcursor, out c2 refcursor) as $$" +
                " begin c1 := 'xg_two_a'; c2 := 'xg_two_b'; open c1 for select 1 as x union all select 2;" +
                " open c2 for select 'a'::text as y; end $$ language plpgsql");
            var cmd = new XGCommand("xg_two", conn) { CommandType = CommandType.StoredProcedure };
            cmd.Parameters.Add("c1", XGDbType.RefCursor, ParameterDirection.Output);
            cmd.Parameters.Add("c2", XGDbType.RefCursor, ParameterDirection.Output);
            // ExecuteReader on a procedure with refcursor outputs yields one result per cursor in
            // parameter order. c1's two rows come first, then c2's single row through NextResult.
            XGDataReader r = cmd.ExecuteReader();
            Assert.Equal("x", r.GetName(0));
            Assert.True(r.Read());
            Assert.True(r.Read());
            Assert.Equal(2, r.GetInt32(0));
            Assert.False(r.Read());
            Assert.True(r.NextResult());
            Assert.Equal("y", r.GetName(0));
            Assert.True(r.Read());
            Assert.Equal("a", r.GetString(0));
            Assert.False(r.NextResult());
            r.Close();
            conn.Close();
        }
    }
}
