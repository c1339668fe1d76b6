/*
 * Round-trips one row of twenty column types through an XG table and checks that the same values
 * come back through a reader. The round trip runs once with positional ? placeholders and once
 * with :name placeholders. AddAll binds the values in column order and AssertRow reads them back
 * by ordinal, so both must stay aligned with Columns. Further tests cover write-back of stored
 * procedure parameters, Add, Insert and Clone on the parameter collection, placeholder detection
 * around quotes and casts, and get_insert_rowid.
 */
using System;
using System.Data;
using Xunit;

namespace DalviZo.Tests
{
    /// <summary>Parameters, the last insert id, and the geometric values sent as parameters.</summary>
    public class ParameterTests
    {
        /// <summary>
        /// Column order here is the order AddAll binds in and the ordinal AssertRow reads by. The
        /// positional insert fills the columns in this order, so adding or moving a column means
        /// changing all three.
        /// </summary>
        const string Columns = "c_null int, c_char varchar(2), c_bool bool, c_byte smallint, c_short smallint, c_int int, c_long bigint," +
            " c_float float4, c_double float8, c_num numeric(20,5), c_ts timestamp, c_date date, c_time time, c_bin bytea, c_guid uuid," +
            " c_iv interval, c_point point, c_circle circle, c_arr int[], c_text text";

        /// <summary>
        /// With the Empty default the parameter is added from the value alone through AddWithValue.
        /// Any other type goes through the typed Add as an Input parameter.
        /// </summary>
        static void Add(XGCommand cmd, string name, object value, XGDbType type = XGDbType.Empty)
        {
            if (type == XGDbType.Empty)
                cmd.Parameters.AddWithValue(name, value);
            else
                cmd.Parameters.Add(name, type, value, ParameterDirection.Input);
        }

        /// <summary>
        /// tiny lets each caller bind c_byte as a different CLR type, byte 200 or sbyte -100, into
        /// the same smallint column. Parameter names equal the column names, which the named insert
        /// relies on; the positional insert binds by order instead.
        /// </summary>
        static void AddAll(XGCommand cmd, object tiny, bool named = false)
        {
            Add(cmd, ("c_null"), DBNull.Value);
            Add(cmd, ("c_char"), 'Z');
            Add(cmd, ("c_bool"), true);
            Add(cmd, ("c_byte"), tiny);
            Add(cmd, ("c_short"), (short)-12);
            Add(cmd, ("c_int"), 123456);
            Add(cmd, ("c_long"), 9000000000L);
            Add(cmd, ("c_float"), 1.5f);
            Add(cmd, ("c_double"), -2.25);
            // Numeric, date, time and interval values are sent as strings with an explicit type,
            // so the server parses them. AssertRow reads them back as decimal, DateTime, string
            // and TimeSpan.
            Add(cmd, ("c_num"), "12345.6789", XGDbType.Numeric);
            Add(cmd, ("c_ts"), new DateTime(2024, 5, 6, 7, 8, 9, 10));
            Add(cmd, ("c_date"), "2024-05-06", XGDbType.Date);
            Add(cmd, ("c_time"), "07:08:09", XGDbType.Time);
            Add(cmd, ("c_bin"), new byte[] { 0, 1, 255 });
            Add(cmd, ("c_guid"), new Guid("a0eebc99-9c0b-4ef8-bb6d-6bb9bd380a11"));
            Add(cmd, ("c_iv"), "1 day 02:03:04", XGDbType.IntervalD2s);
            // The named bind takes spatial values and arrays in their text forms.
            Add(cmd, ("c_point"), named ? "(1.5,-2)" : new XGPoint(1.5, -2));
            Add(cmd, ("c_circle"), named ? "<(0,1),2.5>" : new XGCircle(new XGPoint(0, 1), 2.5));
            Add(cmd, ("c_arr"), named ? "{1,2,3}" : new[] { 1, 2, 3 });
            // An empty string, not null, so AssertRow can check that it comes back as empty text
            // rather than as DBNull.
            Add(cmd, ("c_text"), "");
        }

        /// <summary>
        /// Expects exactly the one inserted row and reads it by ordinal. tiny is compared as short
        /// because c_byte is smallint, whatever CLR type was bound.
        /// </summary>
        static void AssertRow(XGDataReader r, short tiny)
        {
            Assert.True(r.Read());
            Assert.True(r.IsDBNull(0));
            Assert.Equal("Z", r.GetString(1));
            Assert.True(r.GetBoolean(2));
            Assert.Equal(tiny, r.GetInt16(3));
            Assert.Equal((short)-12, r.GetInt16(4));
            Assert.Equal(123456, r.GetInt32(5));
            Assert.Equal(9000000000L, r.GetInt64(6));
            Assert.Equal(1.5f, r.GetFloat(7));
            Assert.Equal(-2.25, r.GetDouble(8));
            Assert.Equal(12345.6789m, r.GetDecimal(9));
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9, 10), r.GetDateTime(10));
            Assert.Equal(new DateTime(2024, 5, 6), r.GetDate(11));
            Assert.Equal("07:08:09", r.GetString(12));
            // bytea comes back from GetValue as a byte array, compared element by element.
            Assert.Equal(new byte[] { 0, 1, 255 }, r.GetValue(13));
            Assert.Equal(new Guid("a0eebc99-9c0b-4ef8-bb6d-6bb9bd380a11"), r.GetGuid(14));
            Assert.Equal(new TimeSpan(1, 2, 3, 4), r.GetTimeSpan(15));
            Assert.Equal(new XGPoint(1.5, -2), r.GetPoint(16));
            // The circle is compared through its text form, the same literal the named insert
            // sends.
            Assert.Equal("<(0,1),2.5>", r.GetCircle(17).ToString());
            Assert.Equal(new[] { 1, 2, 3 }, (int[])r.GetValue(18));
            Assert.Equal("", r.GetString(19));
        }

        /// <summary>
        /// The insert has twenty ? marks, one per column, matched to parameters by position. The
        /// scalar and select queries bind under names a, b, d and p that never appear in the SQL.
        /// </summary>
        [Fact]
        public void Positional_BindsEachTypeInNonQueryScalarAndReader()
        {
            var conn = Server.Open();
            Server.Exec(conn, "drop table if exists t_pos");
            Server.Exec(conn, "create table t_pos(" + Columns + ")");
            var insert = new XGCommand("insert into t_pos values (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)", conn);
            AddAll(insert, (byte)200);
            Assert.Equal(1, insert.ExecuteNonQuery());

            var scalar = new XGCommand("select c_long from t_pos where c_int = ? and c_char = ?", conn);
            scalar.Parameters.AddWithValue("a", 123456);
            scalar.Parameters.AddWithValue("b", 'Z');
            Assert.Equal(9000000000L, scalar.ExecuteScalar());

            // ~= is the point "same as" operator, so this filter shows that an XGPoint parameter
            // binds as a point.
            var select = new XGCommand("select * from t_pos where c_date = ? and c_point ~= ?", conn);
            Add(select, "d", "2024-05-06", XGDbType.Date);
            Add(select, "p", new XGPoint(1.5, -2));
            var r = select.ExecuteReader();
            AssertRow(r, 200);
            r.Close();
            conn.Close();
        }

        [Fact]
        public void Named_BindsEachTypeInNonQueryScalarAndReader()
        {
            var conn = Server.Open();
            Server.Exec(conn, "drop table if exists t_named");
            Server.Exec(conn, "create table t_named(" + Columns + ")");
            var names = "c_null,c_char,c_bool,c_byte,c_short,c_int,c_long,c_float,c_double,c_num,c_ts,c_date,c_time,c_bin,c_guid,c_iv,c_point,c_circle,c_arr,c_text";
            // Replace turns "c_null,c_char,..." into ":c_null,:c_char,...", giving every column a
            // :name placeholder that matches the names AddAll uses.
            var insert = new XGCommand("insert into t_named values (:" + names.Replace(",", ",:") + ")", conn);
            AddAll(insert, (sbyte)-100, true);
            Assert.Equal(1, insert.ExecuteNonQuery());

            // The ::int, ::text and ::date casts must not be taken for placeholders; only :id and
            // :txt are. The :id parameter is added with its colon and txt without one, and both
            // bind.
            var scalar = new XGCommand("select count(*)::int from t_named where c_int = :id and c_int::text <> :txt and c_ts::date = '2024-05-06'::date", conn);
            scalar.Parameters.AddWithValue(":id", 123456);
            scalar.Parameters.AddWithValue("txt", "x");
            Assert.Equal(1, scalar.ExecuteScalar());

            // The same name :v appears twice in the SQL but is bound only once.
            var select = new XGCommand("select * from t_named where c_int = :v or c_short = :v", conn);
            select.Parameters.AddWithValue("v", 123456);
            var r = select.ExecuteReader();
            AssertRow(r, -100);
            r.Close();
            conn.Close();
        }

        [Fact]
        public void Parameters_ByteByNameInputOutputWithoutSizeAddIndexAndClone()
        {
            var conn = Server.Open();
            Assert.Equal(250, Scalar(conn, "select :b::int", ("b", (byte)250)));
            // Checks InputOutput write-back: "abc" becomes "ABC" and 1.5 becomes 2.5, and the
            // numeric comes back as a string.
            Server.Exec(conn, "create or replace function xg_inout(inout s varchar, inout n numeric) as $$" +
                " begin s := upper(s); n := n + 1; end $$ language plpgsql");
            var proc = new XGCommand("xg_inout", conn) { CommandType = CommandType.StoredProcedure };
            proc.Parameters.Add("s", XGDbType.VarChar, "abc", ParameterDirection.InputOutput);
            proc.Parameters.Add("n", XGDbType.Numeric, "1.5", ParameterDirection.InputOutput);
            proc.ExecuteNonQuery();
            Assert.Equal("ABC", proc.Parameters[0].Value);
            Assert.Equal("2.5", proc.Parameters[1].Value);
            Server.Exec(conn, "create or replace function xg_tiny(out t smallint) as $$ begin t := 7; end $$ language plpgsql");
            var tiny = new XGCommand("xg_tiny", conn) { CommandType = CommandType.StoredProcedure };
            // An Output parameter starting as null. Declared TinyInt, its smallint result is read
            // back as sbyte 7.
            tiny.Parameters.Add("t", XGDbType.TinyInt, null, ParameterDirection.Output);
            tiny.ExecuteNonQuery();
            Assert.Equal((sbyte)7, tiny.Parameters[0].Value);
            // InputOutput parameters on plain queries act as inputs: 1.25 times 2 returns the
            // string "2.50". Each command is then reused after CommandText switches from ? to
            // :name.
            var pos = new XGCommand("select ?::numeric * 2", conn);
            pos.Parameters.Add("n", XGDbType.Numeric, 1.25m, ParameterDirection.InputOutput);
            Assert.Equal("2.50", pos.ExecuteScalar());
            pos.CommandText = "select :n::numeric * 2";
            Assert.Equal("2.50", pos.ExecuteScalar());
            var text = new XGCommand("select upper(?)", conn);
            text.Parameters.Add("s", XGDbType.VarChar, "abc", ParameterDirection.InputOutput);
            Assert.Equal("ABC", text.ExecuteScalar());
            text.CommandText = "select upper(:s)";
            Assert.Equal("ABC", text.ExecuteScalar());
            var guid = new XGCommand("select upper(?::text)", conn);
            guid.Parameters.Add("g", XGDbType.Guid, new Guid("3f2504e0-4f89-11d3-9a0c-0305e82c3301"), ParameterDirection.InputOutput);
            Assert.Equal("3F2504E0-4F89-11D3-9A0C-0305E82C3301", guid.ExecuteScalar());
            guid.CommandText = "select upper(:g::text)";
            Assert.Equal("3F2504E0-4F89-11D3-9A0C-0305E82C3301", guid.ExecuteScalar());

            // A command built without a connection just supplies an empty parameter collection.
            // Add(object) returns the new index, so a and b get 0 and 1, and Insert(0) puts z in
            // front of both.
            var ps = new XGCommand().Parameters;
            Assert.Equal(0, ps.Add((object)new XGParameters("a", 1)));
            Assert.Equal(1, ps.Add((object)new XGParameters("b", 2)));
            var inserted = new XGParameters("z", 0);
            ps.Insert(0, inserted);
            Assert.Same(inserted, ps[0]);
            // An empty int array binds as an array with no elements, so cardinality returns 0.
            Assert.Equal(0, Scalar(conn, "select cardinality(?::int[])", ("a", new int[0])));
            var real = new XGParameters("r", XGDbType.Real);
            // The clone keeps the declared type given at construction.
            Assert.Equal(XGDbType.Real, ((XGParameters)real.Clone()).m_DbType);
            conn.Close();
        }

        [Fact]
        public void Placeholders_SkipQuotesCastsAndAssignments()
        {
            var conn = Server.Open();
            // ':b' is inside quotes and ::text is a cast, so only :a is a placeholder; the result
            // is ':b' joined with 5.
            Assert.Equal(":b5", Scalar(conn, "select ':b' || :a::text", ("a", 5)));
            // The ? inside quotes stays literal text, so only the first ? is bound.
            Assert.Equal("x?", Scalar(conn, "select ? || '?'", ("p", "x")));
            // A placeholder inside a nested subquery, right after an operator, is still found. All
            // three values are <= 3, so the count is 3.
            Assert.Equal(3, Scalar(conn, "select (select count(*)::int from (values (1),(2),(3)) v(n) where n <= :lim)", ("lim", 3)));
            conn.Close();
        }

        /// <summary>
        /// Binds each name and value pair in order with AddWithValue, so it serves both ? and :name
        /// queries. Returns the first column of the first row.
        /// </summary>
        static object Scalar(XGConnection conn, string sql, params (string, object)[] ps)
        {
            var cmd = new XGCommand(sql, conn);
            foreach (var (n, v) in ps)
                cmd.Parameters.AddWithValue(n, v);
            return cmd.ExecuteScalar();
        }

        [Fact]
        public void GetInsertRowid_FindsTheInsertedRow()
        {
            var conn = Server.Open();
            Server.Exec(conn, "drop table if exists t_rowid");
            Server.Exec(conn, "create table t_rowid(name text)");
            // A row inserted beforehand means the lookup must find the second insert, not just any
            // row.
            Server.Exec(conn, "insert into t_rowid values ('first')");
            var cmd = new XGCommand("insert into t_rowid values ('second')", conn);
            cmd.ExecuteNonQuery();
            string id = cmd.get_insert_rowid();
            Assert.False(string.IsNullOrEmpty(id));
            // The returned id is compared against ROWID in a query, so it has to be a form the
            // server accepts there.
            Assert.Equal("second", Scalar(conn, "select name from t_rowid where ROWID = ?", ("id", id)));
            conn.Close();
        }
    }
}
