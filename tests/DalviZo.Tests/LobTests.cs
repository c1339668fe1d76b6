/*
 * Builds XGBlob and XGClob values by writing chunks between BeginChunkWrite and EndChunkWrite,
 * binds them as parameters, and reads them back through XGDataReader. Reads depend on Position,
 * and a read past the end is refused. On XGClob the file also checks Clone, Compare, CopyTo and
 * Append, using two helpers that write a whole string and read a range back.
 */
using System;
using System.Data;
using Xunit;

namespace DalviZo.Tests
{
    /// <summary>LOBs.</summary>
    public class LobTests
    {
        /// <summary>
        /// Writes the whole text as a single chunk.
        /// </summary>
        static XGClob Clob(string text)
        {
            var clob = new XGClob();
            clob.BeginChunkWrite();
            clob.write(text.ToCharArray(), 0, text.Length);
            clob.EndChunkWrite();
            return clob;
        }

        /// <summary>
        /// Returns only the n characters Read delivered, so asking for more than remains gives a
        /// shorter string.
        /// </summary>
        static string Text(XGClob clob, int offset, int count)
        {
            var chars = new char[count];
            clob.Position = offset;
            int n = clob.Read(chars, 0, count);
            return new string(chars, 0, n);
        }

        [Fact]
        public void Lobs_WrittenInChunksBoundAndReadBack()
        {
            var conn = Server.Open();
            Server.Exec(conn, "drop table if exists t_lob");
            Server.Exec(conn, "create table t_lob(id int, b blob, c clob)");
            var blob = new XGBlob();
            blob.BeginChunkWrite();
            // Offset 1 skips the leading 9, and with the second write the blob holds the five
            // bytes 1 to 5.
            blob.write(new byte[] { 9, 1, 2, 3 }, 1, 3);
            blob.write(new byte[] { 4, 5 }, 0, 2);
            blob.EndChunkWrite();
            var clob = new XGClob();
            clob.BeginChunkWrite();
            clob.write("hello ".ToCharArray(), 0, 6);
            // A clob also accepts UTF-8 bytes. "hello " and "world" add up to 11 characters.
            clob.write(System.Text.Encoding.UTF8.GetBytes("world"), 0, 5);
            clob.EndChunkWrite();
            var insert = new XGCommand("insert into t_lob values (1, ?, ?)", conn);
            insert.Parameters.Add("b", XGDbType.LongVarBinary, blob, ParameterDirection.Input);
            insert.Parameters.Add("c", XGDbType.LongVarChar, clob, ParameterDirection.Input);
            Assert.Equal(1, insert.ExecuteNonQuery());

            var r = new XGCommand("select b, c from t_lob", conn).ExecuteReader();
            Assert.True(r.Read());
            XGBlob b = r.GetXGBlob(0);
            Assert.Equal(5, b.Length);
            var buf = new byte[5];
            Assert.Equal(5, b.Read(buf, 0, 5));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, buf);
            b.Position = 3;
            // From position 3 of 5, only 2 bytes are left, so the read returns 2.
            Assert.Equal(2, b.Read(buf, 0, 5));
            Assert.Equal(new byte[] { 4, 5 }, buf[..2]);
            b.Position = 6;
            // Position 6 is past the blob's length of 5, so the read throws with E34201.
            Assert.Contains("E34201", Assert.Throws<Exception>(() => b.Read(buf, 0, 1)).Message);
            XGClob c = r.GetXGClob(1);
            Assert.Equal(11, c.Length);
            Assert.Equal("world", Text(c, 6, 10));
            // GetValue gives a string for a clob column, but an XGBlob for a blob column.
            Assert.Equal("hello world", r.GetValue(1));
            Assert.IsType<XGBlob>(r.GetValue(0));
            r.Close();
            conn.Close();
        }

        [Fact]
        public void Lobs_BlobLengthEmptyClobAndWholeCopiesAfterARead()
        {
            var blob = new XGBlob();
            blob.BeginChunkWrite();
            blob.write(new byte[3000], 0, 3000);
            blob.write(new byte[4], 0, 4);
            blob.EndChunkWrite();
            // Two writes of 3000 and 4 bytes add up to a length of 3004.
            Assert.Equal(3004, blob.Length);
            // Writing without BeginChunkWrite throws with E34202.
            Assert.Contains("E34202", Assert.Throws<Exception>(() => new XGBlob().write(new byte[] { 1 }, 0, 1)).Message);
            var conn = Server.Open();
            Server.Exec(conn, "drop table if exists t_lob_empty");
            Server.Exec(conn, "create table t_lob_empty(c clob)");
            Server.Exec(conn, "insert into t_lob_empty values ('')");
            var r = new XGCommand("select c from t_lob_empty", conn).ExecuteReader();
            Assert.True(r.Read());
            Assert.Equal("", r.GetValue(0));
            Assert.Equal("", r.GetString(0));
            r.Close();
            conn.Close();

            // "héllo" is 5 characters, though é takes 2 bytes in UTF-8. A request for 6 returns
            // exactly the 5 characters.
            Assert.Equal("héllo", Text(Clob("héllo"), 0, 6));
            XGClob a = Clob("restore");
            Assert.Equal("re", Text(a, 0, 2));
            // Clone copies all 7 characters even after a read has moved Position to 2.
            Assert.Equal("restore", Text((XGClob)a.Clone(), 0, 7));
            Assert.Equal(0, a.Compare(0, Clob("rest"), 0, 4));
            XGClob target = Clob("x");
            // CopyTo with no offsets adds all 7 characters after the target's "x" and returns 7.
            Assert.Equal(7, a.CopyTo(target));
            Assert.Equal("xrestore", Text(target, 0, 8));
        }

        [Fact]
        public void Clob_AppendCloneCopyToAndCompare()
        {
            XGClob a = Clob("abc");
            a.Append("de".ToCharArray(), 0, 2);
            Assert.Equal(5, a.Length);
            var copy = (XGClob)a.Clone();
            Assert.Equal(5, copy.Length);
            Assert.Equal("abcde", Text(copy, 0, 5));
            Assert.Equal(0, a.Compare(0, copy, 0, 5));

            XGClob target = Clob("xxxxxx");
            // Three characters from offset 1 of abcde ("bcd") overwrite target positions 2 to 4,
            // so xxxxxx becomes xxbcdx.
            Assert.Equal(3, a.CopyTo(1, target, 2, 3));
            Assert.Equal("xxbcdx", Text(target, 0, 6));
            // "ab" compares below "xx", so the result is negative.
            Assert.True(a.Compare(0, target, 0, 2) < 0);
            Assert.Equal(0, a.Compare(1, target, 2, 3));

            copy.Append(target);
            Assert.Equal("abcdexxbcdx", Text(copy, 0, 11));
        }
    }
}
