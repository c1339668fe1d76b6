using System;
using DalviZo;

// Opens a connection, creates a table, inserts a few rows with parameters, reads them back and
// prints them. The connection string comes from XG_CONN, by default the stand-in server.
class Program
{
    static void Main()
    {
        string cs = Environment.GetEnvironmentVariable("XG_CONN")
            ?? "IP=127.0.0.1;DB=SYSTEM;USER=dalvizo;PWD=Dalvizo_1;PORT=5138";
        var conn = new XGConnection(cs);
        conn.Open();
        new XGCommand("drop table if exists example_fruit", conn).ExecuteNonQuery();
        new XGCommand("create table example_fruit(id int, name varchar(20), price float8)", conn).ExecuteNonQuery();

        var insert = new XGCommand("insert into example_fruit values (?, ?, ?)", conn);
        string[] names = { "apple", "pear", "plum" };
        for (int i = 0; i < names.Length; i++)
        {
            insert.Parameters.Clear();
            insert.Parameters.AddWithValue("id", i + 1);
            insert.Parameters.AddWithValue("name", names[i]);
            insert.Parameters.AddWithValue("price", 0.5 * (i + 1));
            insert.ExecuteNonQuery();
        }

        XGDataReader reader = new XGCommand("select id, name, price from example_fruit order by id", conn).ExecuteReader();
        while (reader.Read())
            Console.WriteLine($"{reader.GetInt32(0)} {reader.GetString(1)} {reader.GetDouble(2)}");
        reader.Close();
        conn.Close();
    }
}
