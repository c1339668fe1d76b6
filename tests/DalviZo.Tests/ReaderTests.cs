/*
 * Reads one row of literals through the typed getters and checks the errors for null, out-of-range
 * and narrowing reads. Further tests cover column metadata, the schema table, and geometric and
 * array values under a comma-decimal culture. Query runs the SQL and moves to the first row,
 * failing if there is none, so every caller starts on row one. Other tests cover TableDirect,
 * CommandBehavior.CloseConnection, XGDataRecord, foreach enumeration and batches that mix queries
 * and an update.
 */
using System;
using System.Data;
using System.Data.Common;
using Xunit;

namespace DalviZo.Tests
{
    /// <summary>Readers, and the geometric values read back from the server.</summary>
    public class ReaderTests
    {
        /// <summary>
        /// The reader is returned open and positioned on its first row; the caller closes it.
        /// </summary>
        static XGDataReader Query(XGConnection conn, string sql)
        {
            var r = new XGCommand(sql, conn).ExecuteReader();
            Assert.True(r.Read());
            return r;
        }

        [Fact]
        public void TypedGetters_ReadEachColumn()
        {
            var conn = Server.Open();
            var r = Query(conn, "select true, 65::smallint, 'Q'::char(1), 12::smallint, 123456, 9000000000, 1.25::float4, 2.5::float8," +
                " 123.45::numeric(10,2), 'héllo'::varchar, timestamp '2024-03-04 05:06:07.5', date '2024-03-04', interval '1 day 02:03:04'," +
                " 'a0eebc99-9c0b-4ef8-bb6d-6bb9bd380a11'::uuid, '\\x010203'::bytea, 'abcdef'::text, null::int");
            Assert.True(r.GetBoolean(0));
            // GetByte accepts a smallint column holding 65.
            Assert.Equal((byte)65, r.GetByte(1));
            Assert.Equal('Q', r.GetChar(2));
            Assert.Equal((short)12, r.GetInt16(3));
            Assert.Equal(123456, r.GetInt32(4));
            Assert.Equal(9000000000L, r.GetInt64(5));
            Assert.Equal(1.25f, r.GetFloat(6));
            Assert.Equal(2.5, r.GetDouble(7));
            Assert.Equal(123.45m, r.GetDecimal(8));
            Assert.Equal("héllo", r.GetString(9));
            Assert.Equal(new DateTime(2024, 3, 4, 5, 6, 7, 500), r.GetDateTime(10));
            Assert.Equal(new DateTime(2024, 3, 4), r.GetDate(11));
            Assert.Equal(new TimeSpan(1, 2, 3, 4), r.GetTimeSpan(12));
            Assert.Equal(new Guid("a0eebc99-9c0b-4ef8-bb6d-6bb9bd380a11"), r.GetGuid(13));
            var bytes = new byte[5];
            // From offset 1 of the three bytes 01 02 03 only 2 bytes remain, so the rest of the
            // buffer stays zero. With a null buffer GetBytes returns the full length, 3.
            Assert.Equal(2, r.GetBytes(14, 1, bytes, 0, 5));
            Assert.Equal(new byte[] { 2, 3, 0, 0, 0 }, bytes);
            Assert.Equal(3, r.GetBytes(14, 0, null, 0, 0));
            var chars = new char[4];
            // From offset 4 of 'abcdef' only 'e' and 'f' remain, so 2 chars land at positions 1
            // and 2 though 3 were asked for. A null buffer returns the length, 6.
            Assert.Equal(2, r.GetChars(15, 4, chars, 1, 3));
            Assert.Equal(new[] { '\0', 'e', 'f', '\0' }, chars);
            Assert.Equal(6, r.GetChars(15, 0, null, 0, 0));
            // Column 16 is null::int: GetChars and GetInt32 on it throw with E34411, while
            // IsDBNull and GetValue report it as null.
            Assert.Contains("E34411", Assert.Throws<Exception>(() => r.GetChars(16, 0, chars, 0, 1)).Message);
            Assert.True(r.IsDBNull(16));
            Assert.False(r.IsDBNull(15));
            Assert.Equal(DBNull.Value, r.GetValue(16));
            Assert.Equal(new byte[] { 1, 2, 3 }, r.GetValue(14));
            Assert.Contains("E34411", Assert.Throws<Exception>(() => r.GetInt32(16)).Message);
            // The columns are 0 to 16, so ordinal 17 throws with E34401.
            Assert.Contains("E34401", Assert.Throws<Exception>(() => r.GetInt32(17)).Message);
            // 9000000000 does not fit in a short, and GetInt16 throws with E34412 instead of
            // truncating.
            Assert.Contains("E34412", Assert.Throws<Exception>(() => r.GetInt16(5)).Message);
            Assert.False(r.Read());
            r.Close();
            conn.Close();
        }

        [Fact]
        public void Metadata_NamesOrdinalsTypesAndSchemaTable()
        {
            var conn = Server.Open();
            Server.Exec(conn, "drop table if exists t_meta");
            Server.Exec(conn, "create table t_meta(id serial primary key, code varchar(12) not null unique, note text, at timestamp)");
            Server.Exec(conn, "insert into t_meta(code) values ('a')");
            var r = Query(conn, "select id, code, note as remark, at from t_meta");
            Assert.Equal(4, r.FieldCount);
            Assert.Equal("remark", r.GetName(2));
            // GetOrdinal matches "CODE" to the column code regardless of case; an unknown name
            // throws with E34402.
            Assert.Equal(1, r.GetOrdinal("CODE"));
            Assert.Equal(typeof(int), r.GetFieldType(0));
            Assert.Equal(typeof(DateTime), r.GetFieldType(3));
            Assert.Equal("Int", r.GetDataTypeName(0));
            Assert.Equal("t_meta", r.GetTableName());
            Assert.Contains("E34402", Assert.Throws<Exception>(() => r.GetOrdinal("nothing")).Message);
            // The schema table has one row per selected column, in select order, carrying the base
            // table's constraints. serial primary key gives key, autoincrement and not null;
            // varchar(12) unique gives size 12 and unique; text gives long and nullable. The alias
            // remark still reports its base column note.
            DataTable schema = r.GetSchemaTable();
            Assert.Equal(4, schema.Rows.Count);
            DataRow id = schema.Rows[0], code = schema.Rows[1], note = schema.Rows[2];
            Assert.True((bool)id["IsKey"]);
            Assert.True((bool)id["IsAutoIncrement"]);
            Assert.False((bool)id["AllowDBNull"]);
            Assert.Equal(12, code["ColumnSize"]);
            Assert.True((bool)code["IsUnique"]);
            Assert.False((bool)code["IsKey"]);
            Assert.True((bool)note["AllowDBNull"]);
            Assert.True((bool)note["IsLong"]);
            Assert.Equal("note", note["BaseColumnName"]);
            Assert.Equal("t_meta", note["BaseTableName"]);
            r.Close();
            conn.Close();
        }

        [Fact]
        public void GeometricAndArrayColumns_ReadBack()
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // de-DE writes decimals with a comma, so the values below show that server text is not
            // parsed with the current culture. The previous culture is put back at the end.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            var conn = Server.Open();
            var r = Query(conn, "select point '(1.5,2)', lseg '[(0,0),(1,1)]', line '{1,-1,0}', box '(2,2),(0,0)'," +
                " path '[(0,0),(1,1),(2,0)]', polygon '((0,0),(1,0),(1,1))', circle '<(1,2),3>', array[1,2,3], array[[1.5,2.5],[3.5,4.5]]::float8[]," +
                " array['a','b c',null]::text[], '{}'::int[], path '((0,0),(1,1))', array[[true,false],[false,true]], array[1,null,3], 123.45::numeric(10,2)");
            Assert.Equal(new XGPoint(1.5, 2), r.GetPoint(0));
            Assert.Equal(new XGLseg(0, 0, 1, 1), r.GetLseg(1));
            Assert.Equal("{1,-1,0}", r.GetLine(2).ToString());
            Assert.Equal("(2,2),(0,0)", r.GetBox(3).ToString());
            XGPath path = r.GetPath(4).Value;
            // Square brackets mark an open path and parentheses a closed one, as in column 11.
            Assert.True(path.Open);
            Assert.Equal("[(0,0),(1,1),(2,0)]", path.ToString());
            Assert.False(r.GetPath(11).Value.Open);
            Assert.Equal("((0,0),(1,0),(1,1))", r.GetPolygon(5).ToString());
            Assert.Equal("<(1,2),3>", r.GetCircle(6).ToString());
            Assert.IsType<XGPoint>(r.GetValue(0));
            Assert.Equal(typeof(XGCircle), r.GetFieldType(6));
            Assert.Equal(new[] { 1, 2, 3 }, (int[])r.GetValue(7));
            // Two-dimensional arrays come back as rectangular C# arrays.
            Assert.Equal(new[,] { { 1.5, 2.5 }, { 3.5, 4.5 } }, (double[,])r.GetValue(8));
            Assert.Equal(new[] { "a", "b c", null }, (string[])r.GetValue(9));
            Assert.Empty((int[])r.GetValue(10));
            Assert.Equal(new[,] { { true, false }, { false, true } }, (bool[,])r.GetValue(12));
            Assert.Equal(typeof(int[]), r.GetFieldType(7));
            // A null element in an int array is read as 0, while in the text array above it stays
            // null.
            Assert.Equal(new[] { 1, 0, 3 }, (int[])r.GetValue(13));
            Assert.Equal(123.45m, r.GetDecimal(14));
            r.Close();
            // A plain scalar double still reads as 2.5 with the culture changed.
            Assert.Equal(2.5, new XGCommand("select 2.5::float8", conn).ExecuteScalar());
            conn.Close();
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }

        [Fact]
        public void Reader_TableDirectCloseConnectionEnumerationAndNextResult()
        {
            var conn = Server.Open();
            Server.Exec(conn, "drop table if exists t_walk");
            Server.Exec(conn, "create table t_walk(id int, name text)");
            Server.Exec(conn, "insert into t_walk values (1,'a'),(2,'b')");

            // TableDirect takes the command text as a table name. foreach over the reader yields
            // one DbDataRecord per row, and ids 1 + 2 give 3.
            var direct = new XGCommand("t_walk", conn) { CommandType = CommandType.TableDirect };
            var r = direct.ExecuteReader();
            int n = 0;
            foreach (DbDataRecord rec in r)
                n += (int)rec["id"];
            Assert.Equal(3, n);
            r.Close();

            r = new XGCommand("select id, name from t_walk order by id", conn).ExecuteReader(CommandBehavior.CloseConnection);
            Assert.True(r.HasRows);
            Assert.True(r.Read());
            var record = new XGDataRecord(r);
            var values = new object[3];
            // values has room for three but the row has two columns, so GetValues fills two,
            // returns 2 and leaves the last slot null.
            Assert.Equal(2, record.GetValues(values));
            Assert.Equal(new object[] { 1, "a", null }, values);
            Assert.Equal("a", record["name"]);
            r.Close();
            // Because of CloseConnection, closing the reader also closed conn.
            Assert.Equal(ConnectionState.Closed, conn.State);

            conn = Server.Open();
            // Three statements give three results: one row, then the update with RecordsAffected 1
            // and no rows, then one row with two columns.
            var cmd = new XGCommand("select 1 as a; update t_walk set name = 'c' where id = 1; select 'x' as b, 'y' as c", conn);
            r = cmd.ExecuteReader();
            Assert.True(r.Read());
            Assert.Equal(1, r.GetInt32(0));
            Assert.True(r.NextResult());
            Assert.Equal(1, r.RecordsAffected);
            Assert.False(r.Read());
            Assert.True(r.NextResult());
            Assert.Equal(2, r.FieldCount);
            Assert.True(r.Read());
            Assert.Equal("y", r.GetString(1));
            Assert.False(r.NextResult());
            r.Close();
            // A second ExecuteReader on the command, while the reader from the first call is still
            // open, throws with E34502.
            Assert.Contains("E34502", Assert.Throws<Exception>(() => { cmd.ExecuteReader(); cmd.ExecuteReader(CommandBehavior.Default); }).Message);
            conn.Close();
        }

        [Fact]
        public void Readers_NegativeIntervalEmptyArrayElementAndCloseConnectionAfterTheLastResult()
        {
            var conn = Server.Open();
            var r = Query(conn, "select interval '-1 days -02:03:04', '{\"\",b}'::text[]");
            // Negative day and time parts give the negated TimeSpan, and the quoted empty element
            // stays an empty string, not null.
            Assert.Equal(-new TimeSpan(1, 2, 3, 4), r.GetTimeSpan(0));
            Assert.Equal(new[] { "", "b" }, (string[])r.GetValue(1));
            r.Close();
            r = new XGCommand("select 1; select 2", conn).ExecuteReader(CommandBehavior.CloseConnection);
            // NextResult is called until it returns false, past both results; Close then closes
            // the connection because of CloseConnection.
            while (r.NextResult()) { }
            r.Close();
            Assert.Equal(ConnectionState.Closed, conn.State);
        }

        [Fact]
        public void Getters_MendedSlips()
        {
            var conn = Server.Open();
            var r = Query(conn, "select 12345678901234567890.12345::numeric, 2, 3");
            // A numeric with 20 integer and 5 fractional digits, 25 digits in all, fits within
            // decimal's precision and comes back whole.
            Assert.Equal(12345678901234567890.12345m, r.GetDecimal(0));
            var values = new object[2];
            // With three columns and a two-slot array, GetValues copies the first two and returns
            // 2.
            Assert.Equal(2, r.GetValues(values));
            Assert.Equal(2, values[1]);
            // The message for an ordinal past the last column contains the number 99.
            Assert.Contains("列序号99无效", Assert.Throws<Exception>(() => r.GetDataTypeName(99)).Message);
            r.Close();
            conn.Close();
        }
    }
}
