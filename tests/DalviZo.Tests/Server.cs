/*
 * Gives tests one connection string and helpers that open connections, directly or through the
 * provider factory, and run non-query SQL on them.
 */
using System;
using System.Data.Common;

namespace DalviZo.Tests
{
    /// <summary>The stand-in server the tests reach: XG_TEST_CONN, or stubs/native/server.sh's default.</summary>
    public static class Server
    {
        /// <summary>
        /// Only an unset variable falls back to the default; a set value replaces the whole string.
        /// </summary>
        public static readonly string ConnStr = Environment.GetEnvironmentVariable("XG_TEST_CONN")
            ?? "IP=127.0.0.1;DB=SYSTEM;USER=dalvizo;PWD=Dalvizo_1;PORT=5138";

        /// <summary>
        /// extra is appended verbatim, so it needs its own leading separator, e.g. ";KEY=value".
        /// The caller disposes the opened connection.
        /// </summary>
        public static XGConnection Open(string extra = "")
        {
            var conn = new XGConnection(ConnStr + extra);
            conn.Open();
            return conn;
        }

        /// <summary>
        /// Uses ConnStr alone, with no way to add extra settings.
        /// </summary>
        public static DbConnection OpenThroughFactory()
        {
            DbConnection conn = XGProviderFactory.Instance.CreateConnection();
            conn.ConnectionString = ConnStr;
            conn.Open();
            return conn;
        }

        /// <summary>
        /// Returns ExecuteNonQuery's result; the command is not disposed here.
        /// </summary>
        public static int Exec(XGConnection conn, string sql)
        {
            return new XGCommand(sql, conn).ExecuteNonQuery();
        }
    }
}
