/*
 * Runs a local transaction on one XGConnection by sending plain SQL through throwaway XGCommands:
 * the constructor sends BEGIN, and Commit or Rollback send COMMIT or ROLLBACK. After either
 * statement succeeds, the connection's m_intrans flag is cleared, so the connection no longer
 * counts as being in a transaction.
 */
using System;
using System.Data;
using System.Data.Common;

namespace DalviZo
{
    /// <summary>
    /// A local transaction on one XGConnection. Creating it begins the transaction on the server,
    /// with the isolation level when one is given; Commit and Rollback end it, on the connection too.
    /// </summary>
    public sealed class XGTransaction : DbTransaction
    {
        private XGConnection m_Conn;
        private IsolationLevel m_level;

        public XGTransaction(XGConnection conn) : this(conn, IsolationLevel.Unspecified)
        {
        }

        public XGTransaction(XGConnection conn, IsolationLevel isolationLevel)
        {
            m_Conn = conn;
            m_level = isolationLevel;
            string level = "";
            // Only four isolation levels add a clause. Unspecified and every other level send a
            // bare BEGIN. The clause starts with a space, so Serializable gives "BEGIN ISOLATION
            // LEVEL SERIALIZABLE".
            switch (isolationLevel)
            {
                case IsolationLevel.ReadUncommitted:
                    level = " ISOLATION LEVEL READ UNCOMMITTED";
                    break;
                case IsolationLevel.ReadCommitted:
                    level = " ISOLATION LEVEL READ COMMITTED";
                    break;
                case IsolationLevel.RepeatableRead:
                    level = " ISOLATION LEVEL REPEATABLE READ";
                    break;
                case IsolationLevel.Serializable:
                    level = " ISOLATION LEVEL SERIALIZABLE";
                    break;
            }
            Execute("BEGIN" + level);
        }

        public override IsolationLevel IsolationLevel => m_level;

        protected override DbConnection DbConnection => m_Conn;

        public override void Commit()
        {
            // If COMMIT throws, the flag below is never reached and the connection still counts as
            // being in a transaction. Rollback behaves the same way.
            Execute("COMMIT");
            m_Conn.m_intrans = false;
        }

        public override void Rollback()
        {
            Execute("ROLLBACK");
            m_Conn.m_intrans = false;
        }

        private void Execute(string sql)
        {
            XGCommand comm = new XGCommand(sql, m_Conn);
            comm.ExecuteNonQuery();
            comm.Dispose();
        }
    }
}
