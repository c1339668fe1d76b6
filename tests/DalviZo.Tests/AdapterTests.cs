/*
 * Checks XGDataAdapter against a live table. Fill goes into DataSets and DataTables, and Update
 * sends edits, inserts and deletes and reports how many rows it changed. XGCommandBuilder is
 * checked through the provider factory, and a join select is checked to refuse updates. Each test
 * rebuilds its own table with the Table helper and closes its connections at the end.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using Xunit;

namespace DalviZo.Tests
{
    /// <summary>The data adapter and the command builder.</summary>
    public class AdapterTests
    {
        /// <summary>
        /// Drops and recreates the table, so every run starts with ids 1 to 3, names a to c and
        /// extra 1 to 3. The id column is the primary key, and extra has a default of 7 for inserts
        /// that leave it out.
        /// </summary>
        static XGConnection Table(string name)
        {
            var conn = Server.Open();
            Server.Exec(conn, "drop table if exists " + name);
            Server.Exec(conn, "create table " + name + "(id int primary key, name varchar(20), extra int default 7)");
            Server.Exec(conn, "insert into " + name + " values (1,'a',1),(2,'b',2),(3,'c',3)");
            return conn;
        }

        [Fact]
        public void DataSet_FillEditUpdateAndFillAgain()
        {
            var conn = Table("t_adapt");
            var da = new XGDataAdapter("select name, id from t_adapt order by id", conn);
            var ds = new DataSet();
            Assert.Equal(3, da.Fill(ds, "t"));
            DataTable t = ds.Tables["t"];
            // The DataTable's columns follow the select list (name, id), not the table's column
            // order.
            Assert.Equal(new[] { "name", "id" }, new[] { t.Columns[0].ColumnName, t.Columns[1].ColumnName });
            t.Rows[0]["name"] = "A";
            t.Rows.Add("d", 4);
            t.Rows[2].Delete();
            // The count of 3 is one edit (id 1), one insert (id 4) and one delete (the third row,
            // id 3).
            Assert.Equal(3, da.Update(ds, "t"));

            var again = new DataSet();
            Assert.Equal(3, da.Fill(again, "t"));
            DataTable u = again.Tables["t"];
            Assert.Equal("A,b,d", string.Join(",", u.Select("", "id").Select(r => r["name"])));
            // The select list leaves extra out, so the adapter's insert never names that column
            // and row 4 gets the column default of 7.
            Assert.Equal(7, new XGCommand("select extra from t_adapt where id = 4", conn).ExecuteScalar());
            conn.Close();
        }

        [Fact]
        public void DataTable_FillEditUpdate()
        {
            var conn = Table("t_adapt_dt");
            // The word from inside the literal comes after the real FROM clause. Updates must
            // still reach t_adapt_dt.
            var da = new XGDataAdapter("select name, id from t_adapt_dt where name <> 'from'", conn);
            var dt = new DataTable();
            Assert.Equal(3, da.Fill(dt));
            dt.Select("id = 2")[0]["name"] = "B";
            dt.Rows.Add("e", 5);
            dt.Select("id = 1")[0].Delete();
            // The count of 3 is the edit of id 2, the insert of id 5 and the delete of id 1.
            Assert.Equal(3, da.Update(dt));
            Assert.Equal(3, da.Fill(dt));
            // Refilling the same DataTable still leaves only three names, so the refill matched
            // the existing rows and did not append copies.
            Assert.Equal("B,c,e", string.Join(",", dt.Select("", "id").Select(r => r["name"])));
            // No prepared statement is left on the server after the adapter's updates.
            Assert.Equal(0L, new XGCommand("select count(*) from pg_prepared_statements", conn).ExecuteScalar());
            conn.Close();
            XGConnection own;
            using (var byString = new XGDataAdapter("select name, id from t_adapt_dt", Server.ConnStr))
            {
                own = byString.SelectCommand.Connection;
                Assert.Equal(3, byString.Fill(new DataTable()));
            }
            // An adapter built from a connection string creates its own connection. After the
            // using block, that connection is closed.
            Assert.Equal(ConnectionState.Closed, own.State);
        }

        [Fact]
        public void Update_EditsAndDeletesReachTheirRowsAndRefillsRefresh()
        {
            var conn = Table("t_adapt_rows");
            var da = new XGDataAdapter("select id, name from t_adapt_rows order by id", conn);
            var ds = new DataSet();
            da.Fill(ds, "t");
            DataTable t = ds.Tables["t"];
            t.Rows[0].Delete();
            t.Rows[2]["name"] = "Y";
            DataRow added = t.Rows.Add(4, "d");
            added["name"] = "D";
            // The three changes are the delete of id 1, the edit that sets Y and the insert of row
            // 4. Row 4 was edited while still Added, so it is sent as a single insert with D.
            Assert.Equal(3, da.Update(ds, "t"));
            t.Rows[1]["name"] = "B";
            // Only the one edit made since the last Update is pending.
            Assert.Equal(1, da.Update(ds, "t"));
            t.Rows[1]["name"] = "BB";
            added["name"] = "DD";
            DataRow dropped = t.Rows.Add(10, "j"), kept = t.Rows.Add(11, "k");
            dropped.Delete();
            kept["name"] = "kk";
            // The count of 3 is two edits and the insert of row 11. Row 10 was added and then
            // deleted before any Update, so nothing is sent for it.
            Assert.Equal(3, da.Update(ds, "t"));
            Assert.Equal(4, da.Fill(ds, "t"));
            Assert.Equal("2BB,3Y,4DD,11kk", string.Join(",", ds.Tables["t"].Select("", "id").Select(r => r["id"] + "" + r["name"])));

            var dt = new DataTable();
            da.Fill(dt);
            da.Fill(dt);
            DataRow e = dt.Rows.Add(5, "e");
            Assert.Equal(1, da.Update(dt));
            e["name"] = "E";
            // After Update accepts the inserted row, editing it sends an update that reaches id 5.
            // The scalar below confirms the new name E.
            Assert.Equal(1, da.Update(dt));
            Assert.Equal("E", new XGCommand("select name from t_adapt_rows where id = 5", conn).ExecuteScalar());
            conn.Close();
        }

        [Fact]
        public void Join_StaysReadOnly()
        {
            var conn = Table("t_adapt_join");
            // The two columns come from two aliases of the same table. Fill works, but the adapter
            // has no single table to write back to.
            var da = new XGDataAdapter("select a.id, b.name from t_adapt_join a join t_adapt_join b on a.id = b.id", conn);
            var ds = new DataSet();
            Assert.Equal(3, da.Fill(ds, "j"));
            Assert.Equal(2, ds.Tables["j"].Columns.Count);
            ds.Tables["j"].Rows[0]["name"] = "z";
            // Updating the edited row fails with an exception whose message contains E34601.
            Assert.Contains("E34601", Assert.Throws<Exception>(() => da.Update(ds, "j")).Message);
            conn.Close();
        }

        [Fact]
        public void CommandBuilder_ThroughTheFactory()
        {
            var setup = Table("t_builder");
            DbProviderFactory f = XGProviderFactory.Instance;
            DbConnection conn = Server.OpenThroughFactory();
            DbCommand select = f.CreateCommand();
            select.Connection = conn;
            select.CommandText = "select id, name from t_builder";
            DbDataAdapter da = f.CreateDataAdapter();
            da.SelectCommand = select;
            DbCommandBuilder cb = f.CreateCommandBuilder();
            cb.DataAdapter = da;
            // The builder takes the table and columns from the select text. It writes one ? per
            // column in select order and names its parameters :p1, :p2 and so on.
            DbCommand insert = cb.GetInsertCommand();
            Assert.Equal("INSERT INTO t_builder (id, name) VALUES (?, ?)", insert.CommandText);
            Assert.Equal(":p1", insert.Parameters[0].ParameterName);
            DbCommand update = cb.GetUpdateCommand();
            // The update and delete WHERE clauses begin by comparing id, the first selected
            // column.
            Assert.StartsWith("UPDATE t_builder SET id = ?, name = ? WHERE ((id = ?)", update.CommandText);
            DbCommand delete = cb.GetDeleteCommand();
            Assert.StartsWith("DELETE FROM t_builder WHERE ((id = ?)", delete.CommandText);
            insert.Parameters[0].Value = 9;
            insert.Parameters[1].Value = "nine";
            Assert.Equal(1, insert.ExecuteNonQuery());
            // The row inserted through the factory's connection is read back through the setup
            // connection.
            Assert.Equal("nine", new XGCommand("select name from t_builder where id = 9", setup).ExecuteScalar());
            conn.Close();
            var adapter = new XGDataAdapter("select id, name from t_builder", setup);
            // Building from the constructor and building from the DataAdapter property give the
            // same command text.
            Assert.Equal(insert.CommandText, new XGCommandBuilder(adapter).GetInsertCommand().CommandText);
            var byProperty = new XGCommandBuilder { DataAdapter = adapter };
            Assert.StartsWith("DELETE FROM t_builder", byProperty.GetDeleteCommand().CommandText);
            setup.Close();
        }
    }
}
