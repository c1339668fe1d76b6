/*
 * Wraps a native connection handle from the xugusql library behind ADO.NET's DbConnection. Open
 * picks the single-address or multi-address native entry point from the connection string, then
 * reads the reached address and database name from the handle's memory. Commands, schema queries,
 * database changes and server cursor closes all run as XGCommand statements on this connection. A
 * connection handed out by XGConnectionPool has use_pool set, and its Close and Dispose raise
 * return_conn so the pool takes it back instead of closing the native handle. The integer state
 * tracks new, open, closed and disposed for the pool and the finalizer.
 */
using System;
using System.Data;
using System.Collections;
using System.Runtime.InteropServices;
using System.Data.Common;

namespace DalviZo
{
    /// <summary>
    /// Raised by a pooled connection's Close and Dispose; XGConnectionPool subscribes
    /// Return_conntoPool to it.
    /// </summary>
    public delegate void ReturntoPool(XGConnection Conn);

    /// <summary>
    /// The start of the native connection object: the address and the database it reached.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct Csh_ConnAttrs
    {
        /// <summary>
        /// With CharSet.Ansi each char marshals as one byte, so each array covers 128 bytes of the
        /// native layout.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public char[] ip_str;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public char[] db_name;
    }

    /// <summary>
    /// 连接XuGu数据库
    /// </summary>
    public sealed class XGConnection:DbConnection
    {
        /// <summary>
        /// Native handle; Open fills it and reads Csh_ConnAttrs from where it points, and a
        /// non-pooled Close sets it back to Zero.
        /// </summary>
        public IntPtr pconn;
        string m_conn_str;
        XGTransaction m_trans;
        /// <summary>
        /// 0 new, 1 open, 2 closed or returned to a pool, 3 disposed; the pool and the finalizer
        /// read this rather than m_state.
        /// </summary>
        public int state;
        internal ConnectionState m_state;
        /// <summary>
        /// Set only by the parameterless BeginTransaction and cleared by Close; while it is set,
        /// that overload refuses a second transaction.
        /// </summary>
        internal bool m_intrans;
        Csh_ConnAttrs conn_attrs;
        private int cursor_num;
        // Numbers the prepared statements of all commands on this connection: "STC1", "STC2", ...
        internal int prepare_num;
        /// <summary>
        /// Names registered by Add_ServerCursor; Close_ServerCursor issues CLOSE only for names
        /// found here.
        /// </summary>
        private ArrayList List_Servercursor;
        private IntPtr pconn_IpsAttr;
        /// <summary>
        /// Multi-address open counter: 0 means that path never opened and there is no IP list to
        /// release, and -1 means the connection string changed since the last such open.
        /// </summary>
        private int m_iptimes;
        //是否来自连接池
        public bool use_pool;

        //创建连接
        [DllImport("xugusql", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "XGC_OpenConn")]
        private static extern int XGC_OpenConn(string connstr, out IntPtr p_conn);
        //使用多IP连接
        [DllImport("xugusql", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "XGC_OpenConn_Ips")]
        private static extern int OpenConn_Ips(string connstr,int ntimes ,ref IntPtr ip_attrs,out IntPtr p_conn);
        //关闭连接
        [DllImport("xugusql", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "XGC_CloseConn")]
        private static extern int CloseConn(ref IntPtr p_conn);

        //释放IP列表资源
        [DllImport("xugusql", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int Release_IpsAttrs(ref IntPtr pconn_IpsAttr);

        /// <summary>
        /// Defaults reported by Database and DataSource until Open replaces them with what the
        /// native handle reports.
        /// </summary>
        private String m_database = "SYSTEM";
        private String m_dataSource = "localhost";

        /// <summary>
        /// Invoked without a null check, so use_pool must be true only once a handler is attached.
        /// </summary>
        public event ReturntoPool return_conn;

        public XGConnection(string conn_str):this()
        {
            this.ConnectionString = conn_str;
        }

        public XGConnection() : base()
        {
            this.m_trans = null;
            this.m_intrans = false;
            this.m_state = ConnectionState.Closed;
            this.state = 0;
            this.List_Servercursor = new ArrayList();
            this.cursor_num = 0;
            pconn_IpsAttr = IntPtr.Zero;
            this.m_iptimes = 0;
        }

        public override string ConnectionString
        {
            get => m_conn_str;
            set
            {
                // With m_iptimes at 0 the Equals call is skipped, which also avoids it while
                // m_conn_str is still null; only a changed string after a multi-address open
                // yields -1.
                if (this.m_iptimes != 0 &&!m_conn_str.Equals(value))
                {
                    this.m_iptimes = -1;
                }
                m_conn_str = value;
                // Every 'localhost' occurrence is rewritten, so reading ConnectionString back can
                // differ from the value assigned.
                m_conn_str = m_conn_str.Replace("localhost", "127.0.0.1");
            }
        }

        public override ConnectionState State => this.m_state;

        /// <summary>
        /// Declared without override, so a caller holding a DbConnection reference gets the base
        /// class value instead of 3600.
        /// </summary>
        public int ConnectionTimeout => 3600;

        public override string Database => this.m_database;

        public override string DataSource => this.m_dataSource;

        public override string ServerVersion
        {
            get
            {
                // Each read runs 'show version' on the server, so it needs an open connection.
                if (this.m_state != ConnectionState.Open)
                {
                    throw new Exception("[E34301]:System.InValidConnectionException:连接尚未处于活动状态");
                }

                XGCommand comm = new XGCommand("show version", this);
                String version = (String)comm.ExecuteScalar();
                comm.Dispose();
                return version;
            }
        }

        //开始一个事务
        public XGTransaction BeginTransaction()
        {
            if (this.m_intrans)
            {
               throw new Exception("[E34331]:System.InValidOperationException:连接已经是本地事务处理或分布式事务处理的一部分");
            }
            if (this.m_state != ConnectionState.Open)
            {
                throw new Exception("[E34301]:System.InValidConnectionException:连接尚未处于活动状态");
            }

            // The transaction is recorded in m_trans, and m_intrans blocks this overload until
            // Close clears it.
            XGTransaction trans = new XGTransaction(this);
            this.m_trans = trans;
            this.m_intrans = true;
            return trans;
        }

        public XGTransaction BeginTransaction(IsolationLevel isolationLevel)
        {
                // Checks neither the open state nor m_intrans, and leaves m_intrans unchanged.
                XGTransaction trans = new XGTransaction(this, isolationLevel);
                this.m_trans = trans;
                return trans;
        }

        /// <summary>
        /// The name is concatenated into the USE statement unquoted. Database changes only after
        /// the command succeeds; the command is disposed either way.
        /// </summary>
        public override void ChangeDatabase(string databaseName)
        {
            XGCommand comm = new XGCommand();
            comm.Connection = this;
            comm.CommandText = "USE " + databaseName;
            try
            {
                comm.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                comm.Dispose();
                // The original exception's text goes into the message; it is not attached as
                // InnerException.
                throw new Exception(e.ToString() + " USE DATABASE " + databaseName + " Failure");
            }
            comm.Dispose();
            this.m_database = databaseName;
        }

        public override event StateChangeEventHandler StateChange;

        public XGCommand CreateCommand()
        {
            return new XGCommand() { Connection = this };
        }

        /// <summary>
        /// Lists base tables and views of the current database and schema as four string columns
        /// with the row type in TABLE_TYPE. The reader is closed and the command disposed after.
        /// </summary>
        public DataTable GetTable()
        {
            DataTable null_table = new DataTable("Tables");
            null_table.Columns.Add("TABLE_CATALOG", typeof(String));
            null_table.Columns.Add("TABLE_SCHEMA", typeof(String));
            null_table.Columns.Add("TABLE_NAME", typeof(String));
            null_table.Columns.Add("TABLE_TYPE", typeof(String));
            // Tables and views are combined by UNION ALL; the left join leaves D.DB_ID null for
            // objects outside the current database and schema, and the WHERE clause drops those
            // rows.
            XGCommand comm = new XGCommand("(SELECT DATABASE, CURRENT_SCHEMA, TABLE_NAME, 'BASE TABLE' FROM ALL_TABLES T LEFT JOIN (SELECT DB_ID, SCHEMA_ID FROM ALL_SCHEMAS WHERE DB_ID = (SELECT DB_ID FROM ALL_DATABASES WHERE DB_NAME = DATABASE() LIMIT 1) AND SCHEMA_NAME = CURRENT_SCHEMA()) D ON T.DB_ID = D.DB_ID AND T.SCHEMA_ID = D.SCHEMA_ID WHERE D.DB_ID IS NOT NULL) UNION ALL " +
                                                    " (SELECT DATABASE, CURRENT_SCHEMA, VIEW_NAME, 'VIEW' FROM ALL_VIEWS V LEFT JOIN (SELECT DB_ID, SCHEMA_ID FROM ALL_SCHEMAS WHERE DB_ID =  (SELECT DB_ID FROM ALL_DATABASES WHERE DB_NAME = DATABASE() LIMIT 1) AND SCHEMA_NAME = CURRENT_SCHEMA()) D ON V.DB_ID = D.DB_ID AND V.SCHEMA_ID = D.SCHEMA_ID WHERE D.DB_ID IS NOT NULL);\r\n", this);

            XGDataReader reader = comm.ExecuteReader();
            while (reader.Read())
            {
                DataRow row = null_table.NewRow();
                row[0] = reader.GetString(0);
                row[1] = reader.GetString(1);
                row[2] = reader.GetString(2);
                row[3] = reader.GetString(3);
                null_table.Rows.Add(row);
            }
            reader.Close();
            comm.Dispose();
            return null_table;
        }

        public override DataTable GetSchema()
        {
            // No collection list is built; the table is always empty.
            return new DataTable();
        }

        public override DataTable GetSchema(string collectionName)
        {
            // Only 'tables', in any case and with surrounding blanks, returns data; any other name
            // yields an empty table carrying that name.
            switch (collectionName.Trim().ToUpper())
            {
                case "TABLES":
                    return GetTable();
            }

            return new DataTable(collectionName);
        }

        
        public override DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            // restrictionValues are not consulted, so results match the one-argument overload.
            switch (collectionName.Trim().ToUpper())
            {
                case "TABLES":
                    return GetTable();
            }
            return new DataTable(collectionName);
        }

        public string Get_ServerCursor()
        {
            // The counter is per connection and never reset, giving ServerCursor1, ServerCursor2
            // and so on.
            this.cursor_num++;
            return "ServerCursor" + this.cursor_num.ToString();
        }

        public int Add_ServerCursor(string ser_cursorname)
        {
            int res = 0;
            // Returns 0 when the name is added, and -1 with a console message when it is already
            // registered.
            if (List_Servercursor.Count == 0)
            {
                List_Servercursor.Add(ser_cursorname);
            }
            else if (List_Servercursor.IndexOf(ser_cursorname) == -1)
            {
                List_Servercursor.Add(ser_cursorname);
            }
            else
            {
                Console.WriteLine("ServerCursor name repeated :" + ser_cursorname);
                res = -1;
            }
            return res;
        }

        /// <summary>
        /// 打开一个数据库连接
        /// </summary>
        public override void Open()
        {
            int err = 0;
            if (this.m_state == ConnectionState.Open)
            {
                throw new Exception("[E34302]:System.ConnectionIsOpenedException:连接已经打开");
            }
            // The pool opens a connection before setting use_pool, so a pooled connection can
            // never be reopened by its user.
            if (this.use_pool)
            {
                throw new Exception("[E34330]:System.ActionConnectionException: 来自连接池的链接不允许调用Open方法");
            }
            if (this.m_conn_str == null || this.m_conn_str == "")
            {
                throw new Exception("[E34303]:System.ConnectionStrException: 连接串不允许为空");
            }
            // The connection string selects the multi-address entry point (IPS= in any case).
            // m_iptimes counts opens passed to the native side and stays 1 after a -1 reset.
            if (m_conn_str.ToUpper().Contains("IPS="))
            {
                // Example: the first open passes 1 and a reopen with the same string passes 2;
                // after a string change -1 is passed once and then stored as 1, so the next open
                // passes 2.
                if (this.m_iptimes != -1)
                {
                    this.m_iptimes++; 
                }
                // pconn_IpsAttr is passed by reference for the native side to fill; Dispose and
                // the finalizer later hand it to Release_IpsAttrs.
                err = OpenConn_Ips(this.ConnectionString, this.m_iptimes,ref this.pconn_IpsAttr, out this.pconn);
                if (this.m_iptimes == -1)
                {
                    this.m_iptimes = 1;
                }
            }
            else
            {
                err = XGC_OpenConn(this.ConnectionString, out this.pconn);
            }
            
            // -8 and -9 have messages of their own; any other negative code fails the open too.
            if (err < 0)
            {
                if (err == -8)
                {
                    throw new Exception("[E34304]:System.InValidConnectionException:指定的Ip,Port无效");
                }
                else if (err == -9)
                {
                    throw new Exception("[E34305]:System.InValidConnectionException:指定的连接串无效");
                }
                throw new Exception("[E34306]:System.InValidConnectionException:连接失败,错误码 " + err);
            }
            this.m_state = ConnectionState.Open;
            this.state = 1;
            // The two arrays are read from the start of the handle's memory; TrimEnd removes only
            // trailing NUL padding.
            this.conn_attrs = (Csh_ConnAttrs)Marshal.PtrToStructure(pconn, typeof(Csh_ConnAttrs));
            string db = new string(this.conn_attrs.db_name).TrimEnd('\0');
            string aip = new string(this.conn_attrs.ip_str).TrimEnd('\0');
            m_database = db;
            m_dataSource = aip;
        }

        /// <summary>
        /// 关闭一个数据库连接
        /// </summary>
        public override void Close()
        {
            if (this.use_pool)//如果是连接池中调用回收连接，创建新的获取句柄
            {
                if (this.state == 1)
                {
                    // The state 1 check makes a repeated Close do nothing; the native handle stays
                    // open for the pool to reuse.
                    this.return_conn(this);
                    this.state = 2;
                    this.m_state = ConnectionState.Closed;
                }
            }
            else
            {
                // No state check here: every non-pooled Close calls the native close with the
                // current handle, then zeroes it.
                CloseConn(ref this.pconn);
                this.pconn = IntPtr.Zero;
                this.state = 2;
                this.m_state = ConnectionState.Closed;
            }
            // Clearing this lets the parameterless BeginTransaction start a transaction again once
            // the connection is reopened.
            this.m_intrans = false;
        }

        /// <summary>
        /// 释放连接，释放连接本文内存和所有结果集内存句柄内存等资源
        /// </summary>
        public void Dispose()
        {

            if (this.use_pool)
            {//如果连接池的链接调用Dispose标记为不使用连接池，放会链接到连接池作为可用链接
                // use_pool is cleared before the callback, so Return_conntoPool takes its dispose
                // branch: it disposes this connection again, now down the non-pooled path, and
                // decrements the pool's count.
                this.use_pool = false;
                this.return_conn(this);
            }
            else
            {
                this.Close();
                if (this.m_iptimes != 0)
                {
                    Release_IpsAttrs(ref this.pconn_IpsAttr);
                }
                // The setter may mark m_iptimes -1 here; the reset to 0 below undoes that.
                this.ConnectionString = "";
                // State 3 makes the finalizer skip all its work.
                this.state = 3;
                this.m_iptimes = 0;
            }
        }

        // `using` and IDisposable.Dispose reach the connection's own Dispose through here.
        protected override void Dispose(bool disposing)
        {
            // With disposing false nothing is released here; the finalizer does that work itself.
            if (disposing)
            {
                this.Dispose();
            }
        }

        /// <summary>
        /// 关闭指定服务器端游标
        /// </summary>
        /// <param name="ser_cursorname">指定服务器端游标名</param>
        /// <returns></returns>
        public int Close_ServerCursor(string ser_cursorname)
        {
            int i = 0;
            i = List_Servercursor.IndexOf(ser_cursorname);
            if (i == -1)//当服务器端有此游标达，则关闭此服务器端游标
            {
                return 0;//指定名称的游标不存在
            }
            XGCommand comm = new XGCommand();
            comm.Connection = this;

            comm.CommandText = "CLOSE " + ser_cursorname;
            try
            {
                comm.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                // On failure the name stays registered, so a later call tries CLOSE again.
                throw new Exception("[E34351]:"+e.ToString() + " CLSOE CURSOR" + ser_cursorname + " Failure");
            }
            List_Servercursor.Remove(ser_cursorname);
            comm.Dispose();
            // Returns the name's list index, so a cursor at index 0 gives 0 just as a name that is
            // not found does.
            return i;
        }

        /// <summary>
        /// Reached through DbConnection.BeginTransaction; unlike the public overloads it does not
        /// set m_trans or m_intrans.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new XGTransaction(this, isolationLevel);
        }

        /// <summary>
        /// A new factory bound to this connection is created on each read.
        /// </summary>
        protected override DbProviderFactory DbProviderFactory => new XGProviderFactory(this);

        protected override DbCommand CreateDbCommand()
        {
            return new XGCommand() { Connection = this };
        }

        /// <summary>
        /// Open and Close set m_state directly and never call this, so StateChange fires only when
        /// something calls it explicitly.
        /// </summary>
        protected override void OnStateChange(StateChangeEventArgs stateChange)
        {
            if (this.StateChange != null)
            {
                StateChange(this, stateChange);
            }
        }
        //析构时内部释放
        ~XGConnection()
        {
            // A connection not yet disposed gets Close here, so a pooled one in state 1 is handed
            // back through return_conn from the finalizer thread.
            if (3 == this.state)//已经Dispose释放的标记为3
            {
                return;
            }
            this.Close();
            if (this.m_iptimes != 0)
            {
                Release_IpsAttrs(ref this.pconn_IpsAttr);
            }
            this.m_iptimes = 0;
        }
    }
}
