/*
 * Exposes a native xugusql result handle as an ADO.NET DbDataReader. The typed getters turn the
 * caller's 0-based column index into the native 1-based number, have XGC_GetData copy the current
 * row's value into a sized byte buffer, and turn negative status codes into exceptions; GetValue
 * picks a getter from the native column type code. Read steps the native row, and in server-cursor
 * mode it first refills Result_st with FETCH statements in batches, tracking a window of row
 * offsets. NextResult moves to the next native rowset, then to queued ref_cResult entries. Close
 * frees the rowset and, for readers built on a result, raises close_sign_event and releases the
 * server cursor and, if asked, the connection.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.Common;
using System.Data;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Globalization;

namespace DalviZo
{
    /// <summary>
    /// Signature of close_sign_event, which Close raises with no arguments after freeing the native
    /// rowset, unless the reader came from the parameterless constructor.
    /// </summary>
    public delegate void Close_Reader_Sign();	// 关闭事件代理
    /// <summary>
    /// XGDataReader,XGCommand的DataReader形式的取数返回。移动游标使用，语法和System.Data类似
    /// 请使用close函数关闭XGDataReader,或使用XGDataReader.Dispose()后XGDataReader变
    /// 为不可使用状态。XGDataReader的生命周期与XGConnection相关。
    /// </summary>
    public sealed class XGDataReader : DbDataReader
    {
        // 获取该列所在Reader的序列位置(先取output列 再取in out 列)，失败返回-1
        [DllImport("xugusql", EntryPoint = "XGC_getResultcolseq", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int get_Result_column_seq(ref IntPtr p_Result, String col_name);
        // 通过序列获取 列名信息 失败返回小于0
        [DllImport("xugusql", EntryPoint = "XGC_getResultcolname", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int get_Result_column_name(ref IntPtr p_Result, int col_no,ref byte col_vname);
        // 通过序列获取 列的类型信息 失败返回小于0
        [DllImport("xugusql", EntryPoint = "XGC_getResultcolType", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int get_Result_column_Type(ref IntPtr p_Result, int col_no, ref int col_type);
        // 通过序列获取 列名信息 on failure return less than zero;
        [DllImport("xugusql", EntryPoint = "XGC_getResultColInfo", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int get_Result_column_Info(
            ref IntPtr p_Result,
            int col_no,
            ref byte col_Tabname,
            ref byte col_name,
            ref byte col_alias,
            ref int col_type,
            ref int col_modi,
            ref int col_flag
            );
            // 从Reader中读出数据 on failure return less than zero;
        [DllImport("xugusql", EntryPoint = "XGC_GetData", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int get_coldataValue(
            ref IntPtr p_Result,
            int col_no,
            XGDbType DbType,
            ref byte col_value,
            int cb_max_len,
            ref int val_len);
        // 获取Reader的下一行数据 读取成功返回0,结束返回100,失败返回小于0
        [DllImport("xugusql", EntryPoint = "XGC_ReadNext", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int get_nextrow(ref IntPtr p_Result);
        // 关闭Reader指针 读取成功返回0,失败返回小于0
        [DllImport("xugusql", EntryPoint = "XGC_FreeRowset", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int close_rowset(ref IntPtr p_Result);
        // 以服务端游标的形式取数据
        [DllImport("xugusql", EntryPoint = "XGC_FetchServerCursorRowset_V2", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int fetch_with_ServerCursor(ref IntPtr p_conn, string cmd_sql, ref IntPtr p_Result);
        // 取链接上保存的出错信息
        [DllImport("xugusql", EntryPoint = "XGC_GetError", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int get_conn_error(ref IntPtr p_conn,ref byte err, ref int rlen);
        /// <summary>
        /// Moves the native result to its next rowset; NextResult treats a return of 100 as no
        /// further rowset and any other value as success.
        /// </summary>
        [DllImport("xugusql", EntryPoint = "XGC_NextResult", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int next_c_rowset(ref IntPtr p_Result);
        /// <summary>
        /// Reports the current rowset's statement type, column count, row count and affected count,
        /// and fills a rowid buffer; NextResult passes a 128-byte buffer for it and keeps only the
        /// three counts.
        /// </summary>
        [DllImport("xugusql", EntryPoint = "XGC_getResultRet", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int get_c_rowset_ret(ref IntPtr p_Result,ref int sql_type, ref int field_num, ref int rowcount, ref int effect_num,ref byte insertRowid);

        /// <summary>
        /// Native result handle, passed by reference to every native call; the FETCH calls in Read
        /// and HasRows write a new rowset into it. It is IntPtr.Zero for the parameterless
        /// constructor and after NextResult runs out of native rowsets, and Close frees it only
        /// when it is non-zero.
        /// </summary>
        private IntPtr Result_st = new IntPtr();			// 句柄
        /// <summary>
        /// Cleared by Close and by NextResult when nothing follows; while it is false, Read, Depth,
        /// FieldCount and HasRows throw. NextResult sets it back to true when it moves to another
        /// result.
        /// </summary>
        private bool m_is_open;						// 状态
        /// <summary>
        /// Column count of the current result; it bounds GetValues and GetSchemaTable. NextResult
        /// refreshes it and sets it to -1 when it finds no further result.
        /// </summary>
        private int m_fieldnum;							// 列数
        private int m_Affectednum = 0;						// 影响行数
        private int m_depth;							// 深度 是否有子查询
        /// <summary>
        /// Row count that HasRows tests. In server-cursor mode the first FETCH overwrites it with
        /// the size of the first batch, so it then holds that batch size and not a total.
        /// </summary>
        private long m_RowCount;
        // Reader cache数
        private long m_fetch_size = 0;
        /// <summary>
        /// Together with m_fetch_off_High and m_fetch_cur this tracks the server-cursor batch. Low
        /// and High are the running row numbers the current batch covers, and m_fetch_cur counts
        /// rows read so far, with -1 meaning no batch has been fetched yet. With a batch size of
        /// 200, a first FETCH of 200 rows gives Low 0 and High 200. After 200 Reads m_fetch_cur is
        /// 200, so the next Read fetches again, and 50 rows give Low 200 and High 250.
        /// </summary>
        private long m_fetch_off_Low = 0;
        private long m_fetch_off_High = 0;
        private long m_fetch_cur = 0;
        /// <summary>
        /// Native connection handle used for FETCH and for reading error text; it is taken from
        /// m_Conn.pconn whenever a server cursor is set up.
        /// </summary>
        private IntPtr m_Ser_connp = new IntPtr();				// server_cursor 专用连接
        /// <summary>
        /// Name spliced into the FETCH statement text; an empty string means there is no cursor for
        /// Close, Dispose or NextResult to close.
        /// </summary>
        private string Server_cursorname = "";		// server_cursor 游标名
        private XGConnection m_Conn=null;					// 链接句柄
        /// <summary>
        /// Chooses the Read path: true fetches batches through the named cursor before stepping the
        /// native row, and false only steps the native row.
        /// </summary>
        private bool use_server_cursor = false;	// 是否使用服务端游标获取
        private bool m_is_refcursor = false;
        /// <summary>
        /// Set only by setReader_LnConn_ with is_ln true; it makes Close and Dispose call
        /// m_Conn.Close.
        /// </summary>
        private bool ln_close_conn = false;			// Reader关闭时是否关闭Connection
        /// <summary>
        /// Remaining ref_cResult entries for NextResult. It is the caller's own list object, and
        /// each entry is removed from its head as it is loaded.
        /// </summary>
        private List<object> m_Resultlist;			// 存储XGDataReader的list
        private int m_result_count;
        /// <summary>
        /// Index of the result now loaded from the list; NextResult increments it when it takes the
        /// next entry.
        /// </summary>
        private int m_Res_curpos;
        private long m_rec_curpos;
        /// <summary>
        /// True only when the multi-result constructor got more than one result; NextResult looks
        /// at m_Resultlist only then.
        /// </summary>
        private bool use_rs_list;
        /// <summary>
        /// True only for the parameterless constructor. Close then returns after freeing the handle
        /// and clearing m_is_open, and Dispose returns at once, so no event is raised and no cursor
        /// or connection is touched.
        /// </summary>
        private bool m_uninit;

        /// <summary>
        /// Column type codes as XGC_getResultcolType reports them. GetDataTypeName, GetFieldType
        /// and GetValue switch on them, and a code above 10000 marks an array whose element code is
        /// the code minus 10000. For example, 10005 is an array of XG_C_INTEGER, which GetFieldType
        /// maps to Int32[] and GetValue reads with GetArray&lt;int&gt;.
        /// </summary>
        public const int XG_C_NULL = 0;
        public const int XG_C_BOOL = 1;
        public const int XG_C_CHAR = 2;
        public const int XG_C_TINYINT = 3;
        public const int XG_C_SHORT = 4;
        public const int XG_C_INTEGER = 5;
        public const int XG_C_BIGINT = 6;
        public const int XG_C_FLOAT = 7;
		public const int XG_C_DOUBLE = 8;
		public const int XG_C_NUMERIC = 9;
		public const int XG_C_DATE = 10;
		public const int XG_C_TIME = 11;
		public const int XG_C_TIME_TZ = 12;
		public const int XG_C_DATETIME = 13;
		public const int XG_C_DATETIME_TZ = 14;
		public const int XG_C_BINARY = 15;
		public const int XG_C_NCHAR = 18;
		public const int XG_C_INTERVAL = 21;
		public const int XG_C_DATETIME_AS_LONG = 23;
		public const int XG_C_INTERVAL_YEAR_TO_MONTH = 28;
		public const int XG_C_INTERVAL_DAY_TO_SECOND = 31;
		public const int XG_C_LOB = 40;
		public const int XG_C_CLOB = 41;
		public const int XG_C_BLOB = 42;
        public const int XG_C_POINT = 45;
        public const int XG_C_LESG = 46;
        public const int XG_C_LINE = 47;
        public const int XG_C_BOX = 48;
        public const int XG_C_PATH = 49;
        public const int XG_C_POLYGON = 50;
        public const int XG_C_CIRCLE = 51;
        public const int XG_C_GEOMETRY = 52;
        public const int XG_C_GEOGRAPHY = 53;
        public const int XG_C_BOX2D = 54;
        public const int XG_C_BOX3D = 55;
        public const int XG_C_SPHEROID = 56;
        public const int XG_C_RASTER = 57;
        public const int XG_C_GUID = 69;

        /// <summary>
        /// 按照结果集默认的构造函数
        /// </summary>
        public XGDataReader()
        {
            // Creates an open reader with no native result and no connection; m_uninit marks it so
            // Close and Dispose skip the event and all cursor and connection work.
            m_fieldnum = 0;
            m_is_open = true;
            m_depth = 1;
            m_Affectednum = 0;
            Result_st = IntPtr.Zero;
            m_RowCount = 0;
            m_uninit = true;
        }

        /// <summary>
        /// 由数据库取出的数据构造XGDataReader，不需要使用服务端游标。一般是先生成XGDataReader后再
        /// 再自行取数并移动游标。在取出数据的时候进行缓存生成C#内存形式的结果集/内存数据库数据.
        /// 使用语义同System.Data.DataSet/ DataTable
        /// </summary>
        /// <param name="Field_num">结果集列数</param>
        /// <param name="Affected_Num">影响行数</param>
        /// <param name="RowCount">结果集条数</param>
        /// <param name="Result_Ptr">底层结果集指针(数据库驱动返回的结果集)</param>
        public XGDataReader(int Field_num,int Affected_Num,long RowCount, IntPtr Result_Ptr)
        {
            // Wraps a client-side rowset. No connection is kept and use_server_cursor stays false,
            // so Read only steps the native row and HasRows trusts RowCount.
            m_fieldnum = Field_num;
            m_is_open = true;
            m_Affectednum = Affected_Num;
            m_RowCount = RowCount;
            Result_st = Result_Ptr;
            m_uninit = false;
            m_depth = 1;
        }
        /// <summary>
        /// 构造多结果集结构的XGDataReader
        /// </summary>
        public XGDataReader(XGConnection p_conn, List<object> Resultlist, int result_count)
        {
            // A count of zero throws before any field is set. For one or more results, the first
            // ref_cResult entry is loaded as a server-cursor result and removed from the caller's
            // list, which the reader then keeps for NextResult.
            if (result_count == 0)
            {
                throw new Exception("[E34451]:System.WithOutResultException: 没有适当的结果集返回");
            }
            else if (result_count == 1) // 单个结果集
            {
                // With one result use_rs_list stays false, so NextResult never reads from the kept
                // list, even if entries remain in it.
                use_rs_list = false;
                m_result_count = 1;
                m_depth = 1;
                m_Res_curpos = 0;
                m_rec_curpos = 0;
                ref_cResult p_Res = (ref_cResult)Resultlist[0];
                m_fieldnum = p_Res.Field_num;
                m_is_open = true;
                m_RowCount = p_Res.RowCount;
                Result_st = p_Res.Result_st;
                m_is_refcursor = true;
                m_fetch_size = p_Res.cached_num;
                use_server_cursor = true;
                Server_cursorname = p_Res.cursorname;
                m_Conn = p_conn;
                m_Ser_connp = m_Conn.pconn;
                // The first batch is taken to be already in the entry's handle with cached_num
                // rows. m_fetch_cur starts at 0 and High at cached_num, so Read steps the native
                // row that many times before it sends its first FETCH.
                m_fetch_off_Low = 0;
                m_fetch_off_High = p_Res.cached_num;
                m_fetch_cur = 0;
                Resultlist.RemoveAt(0);
                m_Resultlist = Resultlist;
            }
            else if (result_count > 1)  // 多个结果集
            {
                // Loads the first entry the same way as the single-result branch, but sets
                // use_rs_list so NextResult moves on to the list entries after this result's
                // native rowsets end.
                use_rs_list = true;
                m_result_count = result_count;
                ref_cResult p_Res = (ref_cResult)Resultlist[0];
                m_Res_curpos = 0;
                m_rec_curpos = 0;
                m_fieldnum = p_Res.Field_num;
                m_is_open = true;
                m_RowCount = p_Res.RowCount;
                Result_st = p_Res.Result_st;
                m_is_refcursor = true;
                m_fetch_size = p_Res.cached_num;
                use_server_cursor = true;
                Server_cursorname = p_Res.cursorname;
                m_Conn = p_conn;
                m_Ser_connp = m_Conn.pconn;
                m_fetch_off_Low = 0;
                m_fetch_off_High = p_Res.cached_num;
                m_fetch_cur = 0;
                Resultlist.RemoveAt(0);
                m_Resultlist = Resultlist;
            }
            m_uninit = false;
        }

        /// <summary>
        /// 构造带服务端游标的XGDataReader
        /// </summary>
        /// <param name="Field_num">查询结果列数</param>
        /// <param name="RowCount">结果集影响行数(服务端游标==0)</param>
        /// <param name="ResultPtr">结果集指针</param>
        /// <param name="p_conn">链接</param>
        /// <param name="is_refcursor">是否是服务端游标判断是否需要引用计数 1</param>
        /// <param name="cursor_name">服务端游标名</param>
        /// <param name="cached_num">每次获取的行数 减少网络传输的次数 top / fetch on</param>
        public XGDataReader(int Field_num, long RowCount, IntPtr ResultPtr, XGConnection p_conn,bool is_refcursor,String cursor_name, int cached_num)
        {
            // Starts in server-cursor mode with the first batch already in ResultPtr. Because
            // m_fetch_cur is 0 and High equals cached_num, Read steps through those rows before it
            // sends a FETCH of cached_num rows from cursor_name. p_conn must not be null, since
            // its pconn is read here.
            m_fieldnum = Field_num;
            m_is_open = true;
            m_RowCount = RowCount;
            Result_st = ResultPtr;
            m_is_refcursor = is_refcursor;
            m_fetch_size = cached_num;
            use_server_cursor = true;
            Server_cursorname = cursor_name;
            m_Conn = p_conn;
            m_Ser_connp = m_Conn.pconn;
            m_fetch_off_Low = 0;
            m_fetch_off_High = cached_num;
            m_fetch_cur = 0;
            m_uninit = false;
            m_depth = 1;
        }

        /// <summary>
        /// 定义关闭事件
        /// </summary>
        public event Close_Reader_Sign close_sign_event;

        /// <summary>
        /// 返回结果集的深度（保留）
        /// </summary>
        public override int Depth
        {
            get
            {
                // Depth and FieldCount check the open flag only; they return cached fields and
                // make no native call.
                if (this.IsClosed)
                {
                    throw new Exception("System.InvalidOperationException:对象的当前状态使该操作无效。");
                }
                else
                {
                    return m_depth;
                }
            }
        }
        /// <summary>
        /// 返回结果集一行里的列的个数
        /// </summary>
        public override int FieldCount
        {
            get
            {
                if (this.IsClosed)
                {
                    throw new Exception("System.InvalidOperationException:对象的当前状态使该操作无效。");
                }
                else
                {
                    return m_fieldnum;
                }
            }
        }

        /// <summary>
        /// 返回指示 XGDataReader 是否包含一行或多行
        /// </summary>
        public override bool HasRows
        {
            get
            {
                if (this.IsClosed)
                {
                    throw new Exception("System.InvalidOperationException:对象的当前状态使该操作无效。");
                }
                else
                {
                    // HasRows goes by the row count recorded for the current result. A server
                    // cursor reports none, so its first batch is fetched here, as the first Read
                    // would, and counted; a failed fetch is left for Read to report.
                    if (use_server_cursor && m_fetch_cur == -1)
                    {
                        int ret = fetch_with_ServerCursor(ref m_Ser_connp, "FETCH " + m_fetch_size.ToString() + " from " + Server_cursorname + " ;", ref Result_st);
                        // A count of 0 leaves m_RowCount at 0, so HasRows answers false. Because
                        // High is then 0 and m_fetch_cur is 0, the next Read sends another FETCH
                        // rather than stepping an empty batch.
                        if (ret >= 0)
                        {
                            m_fetch_off_Low = 0;
                            m_fetch_off_High = ret;
                            m_fetch_cur = 0;
                            m_RowCount = ret;
                        }
                    }
                    // Outside server-cursor mode, and once a batch is loaded, this tests the count
                    // stored by the constructor, by NextResult or by the first-batch FETCH.
                    if (m_RowCount > 0)
                        return true;
                    else
                        return false;
                }
            }
        }

        /// <summary>
        /// 判断是否关闭,如果关闭返回True
        /// </summary>
        public override bool IsClosed
        {
            get
            {
                return (!m_is_open);
            }
        }

        /// <summary>
        /// 返回执行sql语句影响的行数
        /// </summary>
        public override int RecordsAffected
        {
            get
            {
                // Affected count from the constructor or the last NextResult; it can still be read
                // after Close.
                return m_Affectednum;
            }
        }

        /// <summary>
        /// 索引器属性
        /// </summary>
        public override object this[int i]
        {
            get
            {
                return this.GetValue(i);
            }
        }
        public override object this[string value]
        {
            get
            {
                // Lookup by name goes through GetOrdinal, so an unknown name throws before any
                // value is fetched.
                int modelbase = this.GetOrdinal(value);
                return GetValue(modelbase);
            }
        }
        /// <summary>
        /// 关闭Reader,同时释放服务端游标
        /// </summary>
        public override void Close()
        {
            // close Rowset
            if (Result_st!=IntPtr.Zero)
                close_rowset(ref this.Result_st);
            // m_is_open is cleared before the m_uninit check, so a reader from the parameterless
            // constructor still reports itself closed afterward.
            this.m_is_open = false;
            if (m_uninit)
            {
                return;
            }
            // Subscribers run before the server cursor is closed, while m_Conn is still set.
            close_sign_event();
            // Both branches close a named server cursor through m_Conn and then clear the cursor
            // state, so a later Dispose or NextResult does not close it again. Only this branch
            // also closes the connection, as requested through setReader_LnConn_.
            if(this.ln_close_conn)
            {
                if (use_server_cursor && Server_cursorname != "")
                {
                    m_Conn.Close_ServerCursor(Server_cursorname);
                }
                Server_cursorname = "";
                use_server_cursor = false;
                m_Ser_connp = IntPtr.Zero;
                if (m_Conn != null)
                    m_Conn.Close();
                m_Conn = null;
            }
            else
            {
                if (use_server_cursor && Server_cursorname != "")
                {
                    m_Conn.Close_ServerCursor(Server_cursorname);
                }
                Server_cursorname = "";
                use_server_cursor = false;
                m_Ser_connp = IntPtr.Zero;
                m_Conn = null;
            }
        }
        /// <summary>
        /// 关闭Reader,同时释放服务端游标
        /// </summary>
        public void Dispose()
        {
            // Dispose releases the server cursor, closes any linked connection and nulls m_Conn
            // itself, then calls Close. Close then finds use_server_cursor false and m_Conn null,
            // so it only frees the native rowset, clears the open flag and raises the event.
            // Without a server cursor, all of that work is left to Close.
            if (m_uninit)
            {
                return;
            }
            if (use_server_cursor)
            {
                if (Server_cursorname != "")
                {
                    m_Conn.Close_ServerCursor(Server_cursorname);
                }
                Server_cursorname = "";
                use_server_cursor = false;
                m_Ser_connp = IntPtr.Zero;
                if (this.ln_close_conn)
                {
                    if (m_Conn != null)
                        m_Conn.Close();
                }
                m_Conn = null;
            }
            this.Close();
        }
        /// <summary>
        /// 将Reader设置为是否需要回填connection
        /// </summary>
        /// <param name="p_conn"> 和Reader关联的Connection</param>
        /// <param name="is_ln"> 是否连带关闭链接 </param>
        public int setReader_LnConn_(XGConnection p_conn, bool is_ln)
        {
            // With is_ln false nothing is stored, and an earlier true setting stays in force. The
            // return value is 0 in both cases.
            if (is_ln)// as ExecuteReader(CommandBehavior.CloseConnection)
            {
                m_Conn = p_conn;
                ln_close_conn = true;
            }
            return 0;
        }
        /// <summary>
        /// 设置服务端游标语义
        /// </summary>
        public int setServerCursor(XGConnection p_conn, String cursor_name)
        {
            // Switches the reader to server-cursor reading in batches of 200 rows. m_fetch_cur -1
            // marks that no batch has been fetched yet, so the first Read or HasRows sends FETCH
            // and replaces Result_st with its rowset.
            Server_cursorname = cursor_name;
            m_Conn = p_conn;
            m_Ser_connp = m_Conn.pconn;
            m_fetch_size = 200;
            m_fetch_off_Low = 0;
            m_fetch_off_High = 0;
            m_fetch_cur = -1;
            use_server_cursor = true;
            return 0;
        }
        /// <summary>
        /// 按序列号取Reader中的Bool列
        /// </summary>
        /// <param name="i">列序列号</param>
        /// <returns>Boolean</returns>
        override public bool GetBoolean(int i)
        {
            // The value is fetched as TINYINT into a single byte. Status -15 is reported as a bad
            // column index and -11 as NULL. Only a byte of 84 gives true; every other byte,
            // including 0, gives false.
            byte tmpvalue = 0;
            int len = 0;
            int sql_type;
            sql_type = get_coldataValue(ref Result_st, i + 1, XGDbType.TinyInt, ref tmpvalue, 2,ref len);
            if (sql_type == -15)
            {
                throw new Exception("[E34401]:System.IndexOutOfRangeException:指定的列序号" + i.ToString() + "无效");
            }
            else if (sql_type == -11)
            {
                throw new Exception("[E34411]:无法将类型'System.DBNull'转换为bool");
            }
            bool tmpret;
            if (tmpvalue == 84)
            {
                tmpret = true;
            }
            else
            {
                tmpret = false;
            }
            return tmpret;
        }
        /// <summary>
        /// 按序列号取Reader中的Byte列
        /// </summary>
        /// <param name="i">列序列号</param>
        /// <returns>byte</returns>
        override public byte GetByte(int i)
        {
            // Uses the same fetch as GetBoolean but returns the raw byte unchanged.
            byte tmpvalue = 0;
            int len = 0;
            int sql_type;
            // SQL_TINYINT 
            sql_type = get_coldataValue(ref Result_st, i + 1, XGDbType.TinyInt, ref tmpvalue, 2,ref len);
            if (sql_type == -15)
            {
                throw new Exception("[E34401]:System.IndexOutOfRangeException:指定的列序号" + i.ToString() + "无效");
            }
            else if (sql_type == -11)
            {
                throw new Exception("[E34411]:无法将类型'System.DBNull'转换为byte");
            }
            return tmpvalue;
        }
        /// <summary>
        /// 按序列号把数据转换成二进制的列
        /// </summary>
        /// <param name="i">列序列号</param>
        /// <param name="dataIndex">数据偏移量</param>
        /// <param name="buffer">目标缓冲区</param>
        /// <param name="bufferIndex">缓冲区写入起始位置</param>
        /// <param name="length">数据长度</param>
        override public long GetBytes(int i, long dataIndex, byte[] buffer, int bufferIndex, int length)
        {
            // A null buffer asks for the value's length. Up to 1000 bytes are fetched into scratch
            // space; when the status is 98 the reported length is len plus 1000, otherwise it is
            // len itself.
            if (buffer == null)
            {
                byte[] tmpp = new byte[1000];//空间足够大
                int len = 0;
                int ret = get_coldataValue(ref Result_st, i + 1, XGDbType.LongVarBinary, ref tmpp[0], 1000, ref len);
                if (ret == 98)
                {
                    // 返回数据部分长度 需要调用系统确定长度
                    return len + 1000;
                }
                else
                {
                    return len;
                }
            }
            // bind_len goes in holding dataIndex as the read offset and comes back holding the
            // number of bytes delivered. At most length bytes are copied: for example, length 4096
            // with 1500 bytes delivered copies 1500 bytes to buffer[bufferIndex] and returns 1500.
            // Status -18 is reported as a bad offset. A negative status other than -15, -18 or -11
            // is printed to the console and gives -1.
            byte[] tmpvalue = new byte[length];
            long ret_val = length;
            int bind_len = (int)dataIndex;
            int sql_type;
            sql_type = get_coldataValue(ref Result_st, i + 1, XGDbType.VarBinary, ref tmpvalue[0], length, ref bind_len);
            if (sql_type < 0)
            {
                if (sql_type == -15)
                {
                    throw new Exception("[E34401]:System.IndexOutOfRangeException:指定的列序号" + i.ToString() + "无效");
                }
                else if (sql_type == -18)
                {
                    throw new Exception("[E34420]:System.IndexOutOfRangeException:指定的数据偏移量" + dataIndex.ToString() + "无效");
                }
                else if (sql_type == -11)
                {
                    throw new Exception("[E34411]:无法将类型'System.DBNull'转换为char ");
                }
                System.Console.WriteLine("Select bind_out_col " + length.ToString() + " is not enough");
                return -1;
            }
            if (ret_val > bind_len)
            {
                ret_val = bind_len;
            }
            Array.Copy(tmpvalue, 0, buffer, bufferIndex, ret_val);
            return ret_val;
        }
        /// <summary>
        /// 按序列号获取Rdr里的Char列的值
        /// </summary>
        /// <param name="i">列序列号</param>
        /// <returns>char</returns>
        override public char GetChar(int i)
        {
            // Fetches the column as one TINYINT byte and widens it with Convert.ToChar, so the
            // result is a char from 0 to 255.
            byte tmpvalue = 0;
            int sql_type;
            int len = 0;
            sql_type = get_coldataValue(ref Result_st, i + 1, XGDbType.TinyInt, ref tmpvalue, 2,ref len);
            if (sql_type == -15)
            {
                throw new Exception("[E34401]:System.IndexOutOfRangeException:指定的列序号" + i.ToString() + "无效");
            }
            else if (sql_type == -11)
            {
                throw new Exception("[E34411]:无法将类型'System.DBNull'转换为char ");
            }
            return System.Convert.ToChar(tmpvalue);
        }
        /// <summary>
        /// 按序列号获取Rdr里的Char列的值,到buffer数组里面
        /// </summary>
        /// <param name="i">列序列号</param>
        /// <param name="dataIndex">数据偏移量</param>
        /// <param name="buffer">char数组</param>
        /// <param name="bufferIndex">缓冲区中从何处开始写入操作。</param>
        /// <param name="length">要读取的最大长度.</param>
        /// <returns>成功读出Char数量</returns>
        override public long GetChars(int i, long dataIndex, char[] buffer, int bufferIndex, int length)
        {
            // GetString fetches and decodes the whole value on every call, so reading a long
            // column in slices repeats the full fetch each time. The copy is clipped to what lies
            // after dataIndex: with "abcdef", dataIndex 4 and length 10, count becomes 2 and "ef"
            // is copied.
            long count = length;
            string tmp = this.GetString(i);
            if (tmp == null)
            {
                throw new Exception("[E34411]:无法将类型'System.DBNull'转换为char ");
            }
            // A null buffer asks for the length of the whole value.
            if (buffer == null)
            {
                return tmp.Length;
            }
            int offset = (int)dataIndex;
            if (count > (tmp.Length - offset))
            {
                count = (tmp.Length - offset);
            }
            tmp.CopyTo(offset, buffer, bufferIndex, (int)count);
            return count;
        }
        /// <summary>
        /// 获取指定的列的类型的字符串表示
        /// </summary>
        /// <param name="i">列序列号</param>
        /// <returns>数据库类型字符串 DataTypeName</returns>
        override public string GetDataTypeName(int i)
        {
            // i is moved to the native 1-based number, and the message subtracts 1 again to report
            // the caller's index. Codes that are not listed, such as XG_C_BINARY, XG_C_NCHAR or
            // the geometric types, give an empty string.
            int sql_type = 0;
            i++;
            if (get_Result_column_Type(ref Result_st, i, ref sql_type) == -15)
            {
                throw new Exception("[E34401]:System.IndexOutOfRangeException:指定的列序号" + (i-1).ToString() + "无效");
            }

            switch (sql_type)
            {
                case XG_C_CHAR:
                    return "CHAR";
                case XG_C_BOOL:
                    return "bool";
                case XG_C_TINYINT:
                    return "tinyint";
                case XG_C_SHORT:
                    return "Smallint";
                case XG_C_INTEGER:
                    return "Int";
                case XG_C_BIGINT:
                    return "Bigint";
                case XG_C_NUMERIC:
                    return "NUMERIC";
                case XG_C_DOUBLE:
                    return "Double";
                case XG_C_FLOAT:
                    return "float";
                case XG_C_DATE:
                    return "DATE";
                case XG_C_TIME:
                    return "TIME";
                case XG_C_TIME_TZ:
                    return "TIME WITH TIMEZONE";
                case XG_C_DATETIME:
                case XG_C_DATETIME_AS_LONG:
                    return "DateTime";
                case XG_C_DATETIME_TZ:
                    return "DATETIME WITH TIMEZONE";
                case XG_C_INTERVAL_YEAR_TO_MONTH:
                    return "INTERVAL YEAR TO MONTH";
                case XG_C_INTERVAL_DAY_TO_SECOND:
                    return "INTERVAL DAY TO SECOND";
                case XG_C_GUID:
                    return "GUID";
                case XG_C_CLOB:
                    return "CLOB";
                case XG_C_BLOB:
                    return "BLOB";
                default:
                    // 未定义
                    return "";
            }
        }
        /// <summary>
        /// 按序列号起获取Rdr中的Date列的值
        /// </summary>
        /// <param name="i">列序列号从0开始</param>
        /// <returns>System.DateTime</returns>
        public DateTime GetDate(int i)
        {
            // The native length selects the layout in the 12-byte buffer. Eight bytes are one
            // Int64, scaled by 10000 into DateTime ticks and shifted by a fixed tick offset.
            // Twelve bytes are three Int32 fields read as year, month and day, giving midnight of
            // that day.
            DateTime tmpvalue = DateTime.Now;
            int sql_type;
            int len = 0;
            byte[] datearray = new byte[12];
            sql_type = get_coldataValue(ref Result_st, i + 1, XGDbType.DateTime, ref datearray[0], 12, ref len);
            if (sql_type == -15)
            {
                throw new Exception("[E34401]:System.IndexOutOfRangeException:指定的列序号" + i.ToString() + "无效");
            }
            else if (sql_type == -11)
            {
                throw new Exception("[E34411]:无法将类型'System.DBNull'转换为DateTime");
            }
            if (len == 8)
            {
                long  tmpl;
                tmpl = BitConverter.ToInt64(datearray, 0);
                tmpvalue = new DateTime(tmpl * 10000 + 621355968000000000L);
            }
            else if (len == 12)
            {
                int year, month, day;
                year = BitConverter.ToInt32(datearray, 0);
                month = BitConverter.ToInt32(datearray, 4);
                day = BitConverter.ToInt32(datearray, 8);
                tmpvalue = new DateTime(year, month, day);
            }
            return tmpvalue;
        }
        /// <summary>
        /// 按序列号获取Rdr中的System.DateTime列的值
        /// </summary>
        /// <param name="i">列序列号</param>
        /// <returns>System.DateTime</returns>
        override public DateTime GetDateTime(int i)
        {
            // Decodes exactly as GetDate does; GetValue reads XG_C_DATE and XG_C_DATETIME_AS_LONG
            // columns through this method.
            DateTime tmpvalue = DateTime.Now;
            int sql_type;
            int len = 0;
            byte[] datearray = new byte[12];
            sql_type = get_coldataValue(ref Result_st, i + 1, XGDbType.DateTime, ref datearray[0], 12, ref len);
            if (sql_type == -15)
            {
                throw new Exception("[E34401]:System.IndexOutOfRangeException:指定的列序号" + i.ToString() + "无效");
            }
            else if (sql_type == -11)
            {
                throw new Exception("[E34411]:无法将类型'System.DBNull'转换为DateTime");
            }
            if (len == 8)
            {
                long tmpl;
                tmpl = BitConverter.ToInt64(datearray, 0);
                tmpvalue = new DateTime(tmpl * 10000 + 621355968000000000L);
            }
            else if (len == 12)
            {
                int year, month, day;
                year = BitConverter.ToInt32(datearray, 0);
                month = BitConverter.ToInt32(datearray, 4);
                day = BitConverter.ToInt32(datearray, 8);
                tmpvalue = new DateTime(year, month, day);
            }
            return tmpvalue;
        }
        /// <summary>
        /// 按序列号获取Rdr中的decimal列的值
        /// </summary>
        /// <param name="i">列序列号</param>
        /// <returns>decimal</returns>
        override public decimal GetDecimal(int i)
        {
            byte[] TmpValue = new byte[40];
            decimal TmpDecimal;
            int nlen = 0;
            int sql_type = 0;
            // NUMERIC is fetched as text, at most 40 bytes, and parsed. A status of -12 means the
            // value exceeds the range of decimal, and GetString must be used instead.
            sql_type = get_coldataValue(ref Result_st, i + 1, XGDbType.Numeric, ref TmpValue[0], 40, ref nlen);
            if (sql_type == -15)
            {
                throw new Exception("[E34401]:System.IndexOutOfRangeException:指定的列序号" + i.ToString() + "无效");
            }
            else if (sql_type == -11)
            {
                throw new Exception("[E34411]:无法将类型'System.DBNull'转换为decimal");
            }
            else if (sql_type == -12)
            {
                throw new Exception("this is Get Decimal:数据超过System.Decimal最大表示范围 请使用 GetString取数 ");
            }
            // Only the nlen bytes delivered are decoded, so the unused tail of the 40-byte buffer
            // never reaches the parser. The invariant culture makes '.' the decimal separator
            // whatever the thread culture, so text such as 123.45 parses the same everywhere.
            byte[] realdecimal = new byte[nlen];
            Array.Copy(TmpValue, realdecimal, nlen);
            TmpDecimal = decimal.Parse(System.Text.Encoding.Default.GetString(realdecimal), CultureInfo.InvariantCulture);
            return TmpDecimal;
        }
        /// <summary>
        /// 按序列号获取Rdr中的double列的值
        /// </summary>
        /// <param name="i">列序列号</param>
        /// <returns>double</returns>
        override public double GetDouble(int i)
        {
            // BitConverter reinterprets the 8 delivered bytes as a double in the machine's byte
            // order.
            int nlen = 0;
            byte[] TmpValue = new byte[8];
            int sql_type;
            sql_type=get_coldataValue(ref Result_st, i + 1, XGDbType.Double, ref TmpValue[0], 8, ref nlen);
            if (sql_type == -15)
            {
                throw new Exception("[E34401]:System.IndexOutOfRangeException:指定的列序号" + i.ToString() + "无效");
            }
            else if (sql_type == -11)
            {
                throw new Exception("[E34411]:无法将类型'System.DBNull'转换为double");
            }
            return BitConverter.ToDouble(TmpValue, 0);
        }
        /// <summary>
        /// DataReader的迭代器
        /// </summary>
        /// <returns>XGEnumerator</returns>
        override public System.Collections.IEnumerator GetEnumerator()
        {
            return (new XGEnumerator(this));
        }
        /// <summary>
        /// 获取列对应的类型
        /// </summary>
        /// <param name="i">列序列号</param>
        /// <returns>列对应的类型</returns>
        override public Type GetFieldType(int i)
        {
            // Codes above 10000 are arrays of the element code minus 10000 and map to the matching
            // array type; the rest map to scalar types. XG_C_TINYINT widens to Int16. NUMERIC,
            // CHAR, TIME, DATETIME, the intervals and GUID map to String, matching GetValue, which
            // returns them as text.
            int sql_type = 0;
            i++;
            if (get_Result_column_Type(ref Result_st, i, ref sql_type) == -15)
            {
                throw new Exception("[E34401]:System.IndexOutOfRangeException:指定的列序号" + (i-1).ToString() + "无效");
            }
            if (sql_type > 10000)// 数组类型
            {
                switch (sql_type-10000)
                {
                    case XG_C_BOOL:
                        return Type.GetType("System.Boolean[]");//bool类也是二进制的一种
                    case XG_C_TINYINT:
                        return Type.GetType("System.Int16[]");
                    case XG_C_SHORT:
                        return Type.GetType("System.Int16[]");
                    case XG_C_INTEGER:
                        return Type.GetType("System.Int32[]");
                    case XG_C_BIGINT:
                        return Type.GetType("System.Int64[]");
                    case XG_C_NUMERIC:
                        return Type.GetType(" System.String[]");
                    case XG_C_INTERVAL_YEAR_TO_MONTH:
                    case XG_C_INTERVAL_DAY_TO_SECOND:
                    case XG_C_GUID:
                        return Type.GetType(" System.String[]");
                    case XG_C_CHAR:
                        return Type.GetType(" System.String[]");
                    case XG_C_DOUBLE:
                        return Type.GetType("System.Double[]");
                    case XG_C_FLOAT:
                        return Type.GetType("System.Single[]");
                    case XG_C_DATE:
                        return Type.GetType("System.DateTime[]");
                    case XG_C_TIME:
                        return Type.GetType(" System.String[]");
                    case XG_C_DATETIME:
                        return Type.GetType(" System.String[]");
                    case XG_C_DATETIME_AS_LONG:
                        return Type.GetType("System.DateTime[]");
                    case XG_C_BLOB:
                        return Type.GetType("System.Object[]");
                    case XG_C_BINARY:
                        // The byte array instance is created only for its type; its length plays
                        // no part in the result.
                        return new byte[128].GetType();
                    case XG_C_CLOB:
                        return Type.GetType(" System.String[]");
                    case XG_C_POINT:
                        return Type.GetType(" DalviZo.XGPoint[]");
                    case XG_C_LESG:
                        return Type.GetType(" DalviZo.XGLseg[]");
                    case XG_C_LINE:
                        return Type.GetType(" DalviZo.XGLine[]");
                    case XG_C_BOX:
                        return Type.GetType(" DalviZo.XGBox[]");
                    case XG_C_PATH:
                        return Type.GetType(" DalviZo.XGPath[]");
                    case XG_C_POLYGON:
                        return Type.GetType(" DalviZo.XGPolygon[]");
                    case XG_C_CIRCLE:
                        return Type.GetType(" DalviZo.XGCircle[]");
                    default:
                        return Type.GetType("int[]");//未定义返回Int类型
                }
            }
            switch (sql_type)
            {
                case XG_C_BOOL:
                    return Type.GetType("System.Boolean");//bool类也是二进制的一种
                case XG_C_TINYINT:
                    return Type.GetType("System.Int16");
                case XG_C_SHORT:
                    return Type.GetType("System.Int16");
                case XG_C_INTEGER:
                    return Type.GetType("System.Int32");
                case XG_C_BIGINT:
                    return Type.GetType("System.Int64");
                case XG_C_NUMERIC:
                    return Type.GetType(" System.String");
                case XG_C_INTERVAL_YEAR_TO_MONTH:
                case XG_C_INTERVAL_DAY_TO_SECOND:
                case XG_C_GUID:
                    return Type.GetType(" System.String");
                case XG_C_CHAR:
                    return Type.GetType(" System.String");
                case XG_C_DOUBLE:
                    return Type.GetType("System.Double");
                case XG_C_FLOAT:
                    return Type.GetType("System.Single");
                case XG_C_DATE:
                    return Type.GetType("System.DateTime");
                case XG_C_TIME:
                    return Type.GetType(" System.String");
                case XG_C_DATETIME:
                    return Type.GetType(" System.String");
                case XG_C_DATETIME_AS_LONG:
                    return Type.GetType("System.DateTime");
                case XG_C_BLOB:
                    return Type.GetType("System.Object");
                case XG_C_BINARY:
                    return new byte[128].GetType();
                case XG_C_CLOB:
                    return Type.GetType(" System.String");
                case XG_C_POINT:
                    return Type.GetType(" DalviZo.XGPoint");
                case XG_C_LESG:
                    return Type.GetType(" DalviZo.XGLseg");
                case XG_C_LINE:
                    return Type.GetType(" DalviZo.XGLine");
                case XG_C_BOX:
                    return Type.GetType(" DalviZo.XGBox");
                case XG_C_PATH:
                    return Type.GetType(" DalviZo.XGPath");
                case XG_C_POLYGON:
                    return Type.GetType(" DalviZo.XGPolygon");
                case XG_C_CIRCLE:
                    return Type.GetType(" DalviZo.XGCircle");
                default:
                    return Type.GetType("int");//未定义
            }
        }
        /// <summary>
        /// 获取Reader中float列的值
        /// </summary>
        /// <param name="i">列序列号</param>
        /// <returns>GetFloat</returns>
        override public float GetFloat(int i)
        {
            // BitConverter reinterprets the four delivered bytes as a float in the machine's byte
            // order.
            int nlen = 0;
            byte[] TmpValue = new byte[4];
            int sql_type;
            sql_type= get_coldataValue(ref Result_st, i + 1, XGDbType.Real, ref TmpValue[0],4, ref nlen);
            if (sql_type == -15)
            {
                throw new Exception("[E34401]:System.IndexOutOfRangeException:指定的列序号" + i.ToString() + "无效");
            }
            else if (sql_type == -11)
            {
                throw new Exception("[E34411]:无法将类型'System.DBNull'转换为float");
            }
            return BitConverter.ToSingle(TmpValue, 0);
        }

        /// <summary>
        /// 按序列号获取Rdr中的System.Guid的列值
        /// </summary>
        /// <param name="i">列序列号</param>
        /// <returns>GetGuid</returns>
        override public Guid GetGuid(int i)
        {
            // Goes through GetString, so the column's text must be in a form the Guid constructor
            // accepts; a NULL column gives null text, and the constructor then throws.
            string tmps = this.GetString(i); // 默认数据
            return new Guid(tmps);
        }
        /// <summary>
        /// 按序列号获取Rdr中的short列的值
        /// </summary>
        /// <param name="i">列序列号</param>
        /// <returns>GetInt16</returns>
        override public short GetInt16(int i)
        {
            // Status -13 is reported as a source of higher precision that cannot narrow to short;
            // the two bytes are read in the machine's byte order.
            int nlen = 0;
            byte[] TmpValue = new byte[2];
            int sql_type;
            sql_type = get_coldataValue(ref Result_st, i + 1, XGDbType.SmallInt, ref TmpValue[0], 2, ref nlen);
            if (sql_type == -15)
            {
                throw new Exception("[E34401]:System.IndexOutOfRangeException:指定的列序号" + i.ToString() + "无效");
            }
            else if (sql_type == -11)
            {
                throw new Exception("[E34411]:无法将类型'System.DBNull'转换为short");
            }
            else if (sql_type == -13)
            {
                throw new Exception("[E34412]:System.InvalidCastException:无法将高精度类型转换为short");
            }
            return BitConverter.ToInt16(TmpValue, 0);
        }
        /// <summary>
        /// 按序列号获取Rdr中的int列的值
        /// </summary>
        /// <param name="i">列序列号</param>
        /// <returns>GetInt32</returns>
        override public int GetInt32(int i)
        {
            int nlen = 0;
            byte[] TmpValue = new byte[8];
            int sql_type;
            int col_type = 0;
            // The column type is checked before the fetch, so CHAR columns are refused outright
            // instead of being converted.
            get_Result_column_Type(ref Result_st, i+1, ref col_type);
            if (col_type == XG_C_CHAR)
            {
                throw new Exception("[E34413]:System.InvalidCastException:无法将类型'VARVHAR'转换为Int32");
            }
            //现为兼容之前版本但是取8bytes的内容兼容C#数据类型
            sql_type = get_coldataValue(ref Result_st, i + 1, XGDbType.BigInt, ref TmpValue[0], 8, ref nlen);
            if (sql_type == -15)
            {
                throw new Exception("[E34401]:System.IndexOutOfRangeException:指定的列序号" + i.ToString() + "无效");
            }
            else if (sql_type == -11)
            {
                throw new Exception("[E34411]:System.InvalidCastException:无法将类型'System.DBNull'转换为Int32");
            }
            else if (sql_type == -13)
            {
                throw new Exception("[E34412]:System.InvalidCastException:无法将高精度类型转换为Int32");
            }
            // The value is fetched as an 8-byte BIGINT, and ToInt32 reads only its first four
            // bytes. On a little-endian machine those bytes are the low-order half, so a stored 5
            // comes back as 5.
            return BitConverter.ToInt32(TmpValue, 0);
        }
        /// <summary>
        /// 按序列号获取Rdr中的long列的值
        /// </summary>
        /// <param name="i">列序列号</param>
        /// <returns>GetInt64</returns>
        override public long GetInt64(int i)
        {
            int nlen = 0;
            byte[] TmpValue = new byte[8];
            int sql_type;
            sql_type = get_coldataValue(ref Result_st, i + 1, XGDbType.BigInt, ref TmpValue[0], 8, ref nlen);
            if (sql_type == -15)
            {
                throw new Exception("[E34401]:System.IndexOutOfRangeException:指定的列序号" + i.ToString() + "无效");
            }
            else if (sql_type == -11)
            {
                throw new Exception("[E34411]:无法将类型'System.DBNull'转换为Int64");
            }
            return BitConverter.ToInt64(TmpValue, 0);
        }
        /// <summary>
        /// 按序列号获取Rdr中的Interval列的值
        /// </summary>
        /// <param name="i">列序列号</param>
        /// <returns>System.TimeSpan</returns>
        public TimeSpan GetTimeSpan(int i)
        {
            int nlen = 0;
            byte[] TmpValue = new byte[8];
            get_coldataValue(ref Result_st, i + 1, XGDbType.IntervalD2s, ref TmpValue[0], 8, ref nlen);
            long tmpl, total_seconds;
            long seconds,minutes, hours,days;
            long SecondsInDay = 86400;//24*60*60;
            long SecondsInHour= 3600;

            // The interval is in microseconds. For example, 90061000000 is 90061 seconds, which
            // gives 1 day, 1 hour, 1 minute and 1 second. Fractions of a second are dropped, and a
            // negative interval gives negative parts.
            tmpl = BitConverter.ToInt64(TmpValue, 0);
            total_seconds = tmpl / 1000000;
            days = total_seconds / SecondsInDay;
            hours = (total_seconds % SecondsInDay) / SecondsInHour;
            minutes = (total_seconds % SecondsInDay % SecondsInHour) / 60;
            seconds = (total_seconds % SecondsInDay % SecondsInHour) % 60;
            // The parts are cast to int and passed as days, hours, minutes and seconds, so the
            // result carries no milliseconds.
            return new TimeSpan((int)days, (int)hours, (int)minutes, (int)seconds);
        }
        /// <summary>
        /// 按序列号取Reader的列面
        /// </summary>
        /// <param name="i">列序列号</param>
        /// <returns>列名</returns>
        override public string GetName(int i)
        {
            // Names are read into a 128-byte buffer, decoded with the system default encoding and
            // stripped of trailing NUL padding. Any negative status is reported as a bad column
            // index.
            byte[] info = new byte[128];
            i++;
            int sql_type;
            sql_type = get_Result_column_name(ref Result_st, i, ref info[0]);
            if (sql_type < 0)
            {
                throw new Exception("[E34401]:System.IndexOutOfRangeException:指定的列序号" + (i-1).ToString() + "无效");
            }
            return Encoding.Default.GetString(info).TrimEnd('\0');
        }

        /// <summary>
        /// 获取结果集的表名 返回首表表名
        /// </summary>
        /// <returns>表名</returns>
        public String GetTableName()
        {
            // Reads the descriptive info of column 1 and returns only its table name, so for a
            // join the first column decides the answer.
            int sql_type = 0;
            int col_modi = 0, col_flag = 0;
            byte[] info = new byte[128];
            byte[] colname = new byte[128];
            byte[] aliasname = new byte[128];
            int ret;
            ret = get_Result_column_Info(ref Result_st, 1, ref info[0], ref colname[0], ref aliasname[0], ref sql_type, ref col_modi, ref col_flag);
            String TableName = Encoding.Default.GetString(info);
            String tmpcolname = Encoding.Default.GetString(colname);
            String tmpalias = Encoding.Default.GetString(aliasname);
            return TableName.TrimEnd('\0');
        }
        /// <summary>
        /// 按列名称获取Rdr的对应的列内部编码(第几列)
        /// </summary>
        /// <param name="name">列名</param>
        /// <returns>列序列号</returns>
        override public int GetOrdinal(String name)
        {
            // The native lookup returns a 1-based position, with 0 or less meaning no match; the
            // result is shifted to the 0-based index the getters expect.
            int tmpseq;
            tmpseq = get_Result_column_seq(ref Result_st, name);
            if (tmpseq > 0)
            {
                return tmpseq - 1;
            }
            throw new Exception("[E34402]:System.IndexOutOfRangeException:指定的名称不是有效的列名称。");
        }
        /// <summary>
        /// 获取结果集的Schema信息
        /// </summary>
        override public System.Data.DataTable GetSchemaTable()
        {
            // Builds the standard ADO.NET schema table: one column for each entry of ColumnNames,
            // typed by the entry at the same position in ColumnTypes, and then one row for each
            // result column.
            DataTable schemaTable = new DataTable("SchemaTable");
            string[] ColumnNames = { "ColumnName",
                "ColumnOrdinal",
                "ColumnSize" ,
                "NumericPrecision",
                "NumericScale",
                "DataType",
                "ProviderType" ,
				"IsLong",
				"AllowDBNull",
				"IsReadOnly",
				"IsRowVersion",
				"IsUnique",
				"IsKey",
				"IsAutoIncrement",
				"BaseSchemaName",
				"BaseCatalogName",
				"BaseTableName",
				"BaseColumnName"
			};

            // Must stay parallel to ColumnNames, with one type per name and 18 in all, because the
            // loop below indexes both arrays with the same i.
            Type[] ColumnTypes ={typeof(string),
                typeof(int),typeof(int),typeof(int),
                typeof(int),typeof(object),
                typeof(int),typeof(bool),typeof(bool),typeof(bool),typeof(bool),
                typeof(bool),typeof(bool),typeof(bool),typeof(string),typeof(string),typeof(string),typeof(string)
			};

            for (int i = 0; i < ColumnNames.Length; i++)
            {
                schemaTable.Columns.Add(ColumnNames[i], ColumnTypes[i]);
            }
            for (int i = 0; i < m_fieldnum; i++)
            {
                DataRow schemaRow = schemaTable.NewRow();
                int sql_type = 0;
                int col_modi = 0, col_flag = 0;
                byte[] info = new byte[128];
                byte[] colname = new byte[128];
                byte[] aliasname = new byte[128];
                int ret;
                // The native call fills 128-byte buffers with the table name, column name and
                // alias, which are decoded with the default encoding and trimmed of trailing NULs
                // below.
                ret = get_Result_column_Info(ref Result_st, i + 1,
                    ref info[0], ref colname[0], ref aliasname[0],
                    ref sql_type, ref col_flag, ref col_modi);
                String TableName = Encoding.Default.GetString(info);
                String tmpcolname = Encoding.Default.GetString(colname);
                String tmpalias = Encoding.Default.GetString(aliasname);
                TableName = TableName.TrimEnd('\0');
                tmpcolname = tmpcolname.TrimEnd('\0');
                tmpalias = tmpalias.TrimEnd('\0');
                schemaRow[ColumnNames[0]] = tmpcolname;
                schemaRow[ColumnNames[1]] = i;
                // ColumnSize comes from col_flag, while NumericPrecision is fixed at 128 and
                // NumericScale at 0 for every column.
                schemaRow[ColumnNames[2]] = col_flag;
                schemaRow[ColumnNames[3]] = 128;
                schemaRow[ColumnNames[4]] = 0;
                // DataType is resolved by GetFieldType, which makes a second native type query for
                // the same column; ProviderType keeps the raw code from the info call.
                Type tmptype = GetFieldType(i); // 数据类型
                schemaRow[ColumnNames[5]] = tmptype;
                schemaRow[ColumnNames[6]] = sql_type;
                schemaRow[ColumnNames[7]] = (col_modi & 32); // 是否长类型
                // Bits of col_modi drive the boolean columns: bit value 2 clears AllowDBNull, 64
                // sets IsUnique, 4 sets IsKey and 8 sets IsAutoIncrement. For col_modi 6, for
                // example, the column is not nullable and is a key.
                schemaRow[ColumnNames[8]] = !((col_modi & 2) == 2);// 是否Null
                schemaRow[ColumnNames[9]] = false; // 默认 只读
                schemaRow[ColumnNames[10]] = false; // 行版本号
                schemaRow[ColumnNames[11]] = (col_modi & 64) == 64;
                schemaRow[ColumnNames[12]] = (col_modi & 4) == 4;
                schemaRow[ColumnNames[13]] = (col_modi & 8) == 8;
                schemaRow[ColumnNames[14]] = "";
                schemaRow[ColumnNames[15]] = "";
                // BaseTableName and BaseColumnName repeat the decoded table and column names,
                // while the schema and catalog names are empty strings.
                schemaRow[ColumnNames[16]] = TableName;
                schemaRow[ColumnNames[17]] = tmpcolname;
                schemaTable.Rows.Add(schemaRow);
            }
            return schemaTable;
        }
        /// <summary>
        /// 按序列号获取Rdr中的字符串类型的列
        /// </summary>
        /// <param name="i">列序列号</param>
        /// <returns>CHAR 类型的列值</returns>
        override public string GetString(int i)
        {
            // Fetching grows the buffer in stages. The first try uses 8000 bytes. On status -12 a
            // retry uses nlen + 8001 bytes, so a first call reporting nlen 2000 retries with
            // 10001. On a second -12 a last try uses 65600 bytes. The -15 and -11 checks see the
            // status of the latest attempt, and a status still negative after these tries throws.
            byte[] TmpValue = new byte[8000];
            int nlen = 0;
            int ret=0;
            ret = get_coldataValue(ref Result_st, i + 1, XGDbType.VarChar, ref TmpValue[0], 8000, ref nlen);
            if(ret<0)
            {
                if (ret == -12)
                {
                    int tmp_count = nlen+ 8000 + 1;
                    TmpValue = new byte[tmp_count];
                    ret = get_coldataValue(ref Result_st, i + 1, XGDbType.VarChar, ref TmpValue[0], tmp_count, ref nlen);
                }
                if (ret == -15)
                {
                    throw new Exception("[E34401]:System.IndexOutOfRangeException:指定的列序号" + i.ToString() + "无效");
                }
                else if (ret == -11)
                {
                    return null;
                }
                else if (ret == -12)
                {
                    TmpValue = new byte[65600];
                    nlen = 0;
                    ret = get_coldataValue(ref Result_st, i + 1, XGDbType.VarChar, ref TmpValue[0], 65600, ref nlen);
                }
                if (ret < 0)
                {
                    throw new Exception("System.DataOutOfBindException:参数绑定超界");
                }
            }
            if (nlen == 0)// 说明前面的Det取数返回了空
            {
                return null;
            }
            if (nlen == 1 && TmpValue[0] == 0)
            {// 说明前面的方法返回了空指针
                return "";
            }
            // Only the nlen bytes delivered are decoded with the system default encoding, so the
            // unused tail of the buffer never reaches the string.
            byte[] realstring = new byte[nlen];
            Array.Copy(TmpValue, realstring, nlen);
            return Encoding.Default.GetString(realstring);
        }

        /// <summary>
        /// Parses point text by dropping its first and last characters and splitting the rest on
        /// commas into X and Y with the invariant culture; "(1.5,2)" gives X 1.5 and Y 2. Pieces
        /// past the second are ignored, and fewer than two pieces throw.
        /// </summary>
        private XGPoint BuildPoint(string point)
        {
            XGPoint p = new XGPoint();
            string[] pstr = point.Substring(1, point.Length - 2).Split( ',' );
            {
                p.X = Convert.ToDouble(pstr[0], CultureInfo.InvariantCulture);
                p.Y = Convert.ToDouble(pstr[1], CultureInfo.InvariantCulture);
            }
            return p;
        }

        /// <summary>
        /// 获取Point的值
        /// </summary>
        /// <param name="i">列序列号</param>
        /// <returns>值2维 point类型</returns>
        public XGPoint? GetPoint(int i)
        {
            // A NULL column gives null through status -11, as does a fetch of zero bytes; any
            // other negative status throws. The value must fit in 100 bytes.
            byte[] TmpValue = new byte[100];
            int nlen = 0;
            int ret = 0;
            ret = get_coldataValue(ref Result_st, i + 1, XGDbType.VarChar, ref TmpValue[0], 100, ref nlen);
            if (ret < 0)
            {
                if (ret == -15)
                {
                    throw new Exception("[E34401]:System.IndexOutOfRangeException:指定的列序号" + i.ToString() + "无效");
                }
                else if (ret == -11)
                {
                    return null;
                }
                if (ret < 0)
                {
                    throw new Exception("System.DataOutOfBindException:参数绑定超界");
                }
            }
            if (nlen == 0)// 说明前面的Det取数返回了空
            {
                return null;
            }
            // The first and last delivered bytes are dropped and the rest is split on commas into
            // two invariant-culture doubles, the same parsing BuildPoint applies to a string.
            byte[] realstring = new byte[nlen-2];
            Array.Copy(TmpValue, 1, realstring, 0, nlen-2);
            string[] pstr = Encoding.Default.GetString(realstring).Split(',');
            return new XGPoint(Convert.ToDouble(pstr[0], CultureInfo.InvariantCulture), Convert.ToDouble(pstr[1], CultureInfo.InvariantCulture));
        }
        
        /// <summary>
        /// Reads up to 200 bytes, drops the first and last characters and parses three
        /// comma-separated invariant-culture numbers, in order, as the XGLine arguments; an inner
        /// text of 1,2,3 gives XGLine(1, 2, 3). NULL or empty input gives null.
        /// </summary>
        public XGLine? GetLine(int i)
        {
            byte[] TmpValue = new byte[200];
            int nlen = 0;
            int ret = 0;
            ret = get_coldataValue(ref Result_st, i + 1, XGDbType.VarChar, ref TmpValue[0], 200, ref nlen);
            if (ret < 0)
            {
                if (ret == -15)
                {
                    throw new Exception("[E34401]:System.IndexOutOfRangeException:指定的列序号" + i.ToString() + "无效");
                }
                else if (ret == -11)
                {
                    return null;
                }
                if (ret < 0)
                {
                    throw new Exception("System.DataOutOfBindException:参数绑定超界");
                }
            }
            if (nlen == 0)// 说明前面的Det取数返回了空
            {
                return null;
            }
            byte[] realstring = new byte[nlen - 2];
            Array.Copy(TmpValue, 1, realstring, 0, nlen - 2);
            string[] pstr = Encoding.Default.GetString(realstring).Split( ',' );
            return new XGLine(Convert.ToDouble(pstr[0], CultureInfo.InvariantCulture), Convert.ToDouble(pstr[1], CultureInfo.InvariantCulture), Convert.ToDouble(pstr[2], CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// After the outer characters are dropped, the non-greedy pattern picks out each
        /// parenthesized pair, and the first two pairs become the segment ends. An inner text of
        /// (0,0),(1,1) gives the points (0,0) and (1,1). Fewer than two pairs throw.
        /// </summary>
        public XGLseg? GetLseg(int i)
        {
            byte[] TmpValue = new byte[200];
            int nlen = 0;
            int ret = 0;
            ret = get_coldataValue(ref Result_st, i + 1, XGDbType.VarChar, ref TmpValue[0], 200, ref nlen);
            if (ret < 0)
            {
                if (ret == -15)
                {
                    throw new Exception("[E34401]:System.IndexOutOfRangeException:指定的列序号" + i.ToString() + "无效");
                }
                else if (ret == -11)
                {
                    return null;
                }
                if (ret < 0)
                {
                    throw new Exception("System.DataOutOfBindException:参数绑定超界");
                }
            }
            if (nlen == 0)// 说明前面的Det取数返回了空
            {
                return null;
            }
            byte[] realstring = new byte[nlen - 2];
            Array.Copy(TmpValue, 1, realstring, 0, nlen - 2);
            string tmpstring = Encoding.Default.GetString(realstring);
            string pattern = @"\(.*?\)";
            MatchCollection pmatches = Regex.Matches(tmpstring, pattern);
            XGPoint[] lsegs = { BuildPoint(pmatches[0].Value), BuildPoint(pmatches[1].Value) };
            return new XGLseg(lsegs[0], lsegs[1]);
        }
        /// <summary>
        /// Unlike the other geometric readers, this one keeps every delivered byte, since the
        /// pattern finds the parenthesized pairs wherever they sit. The first two pairs become the
        /// box corners, in order.
        /// </summary>
        public XGBox? GetBox(int i)
        {
            byte[] TmpValue = new byte[200];
            int nlen = 0;
            int ret = 0;
            ret = get_coldataValue(ref Result_st, i + 1, XGDbType.VarChar, ref TmpValue[0], 200, ref nlen);
            if (ret < 0)
            {
                if (ret == -15)
                {
                    throw new Exception("[E34401]:System.IndexOutOfRangeException:指定的列序号" + i.ToString() + "无效");
                }
                else if (ret == -11)
                {
                    return null;
                }
                if (ret < 0)
                {
                    throw new Exception("System.DataOutOfBindException:参数绑定超界");
                }
            }
            if (nlen == 0)// 说明前面的Det取数返回了空
            {
                return null;
            }
            byte[] realstring = new byte[nlen];
            Array.Copy(TmpValue, realstring, nlen);
            string tmpstring = Encoding.Default.GetString(realstring);
            string pattern = @"\(.*?\)";
            MatchCollection pmatches = Regex.Matches(tmpstring, pattern);
            XGPoint[] corners = { BuildPoint(pmatches[0].Value), BuildPoint(pmatches[1].Value) };
            return new XGBox(corners[0], corners[1]);
        }
        /// <summary>
        /// The first delivered byte decides closure: '[' gives a closed path, and any other byte an
        /// open one. Every parenthesized pair inside the outer characters becomes a point in text
        /// order. On status -12, one retry uses nlen + 8000 bytes.
        /// </summary>
        public XGPath? GetPath(int i)
        {
            byte[] TmpValue = new byte[8000];
            int nlen = 0;
            int ret = 0;
            bool isclosed = false;
            ret = get_coldataValue(ref Result_st, i + 1, XGDbType.VarChar, ref TmpValue[0], 8000, ref nlen);
            if (ret < 0)
            {
                if (ret == -12)
                {
                    int tmp_count = nlen + 8000;
                    TmpValue = new byte[tmp_count];
                    ret = get_coldataValue(ref Result_st, i + 1, XGDbType.VarChar, ref TmpValue[0], tmp_count, ref nlen);
                }
                if (ret == -15)
                {
                    throw new Exception("[E34401]:System.IndexOutOfRangeException:指定的列序号" + i.ToString() + "无效");
                }
                else if (ret == -11)
                {
                    return null;
                }
                if (ret < 0)
                {
                    throw new Exception("System.DataOutOfBindException:参数绑定超界");
                }
            }
            if (nlen == 0)// 说明前面的Det取数返回了空
            {
                return null;
            }
            if (TmpValue[0] == '[')
            {
                isclosed = true;
            }
            byte[] realstring = new byte[nlen - 2];
            Array.Copy(TmpValue, 1, realstring, 0, nlen - 2);
            string tmpstring = Encoding.Default.GetString(realstring);
            string pattern = @"\(.*?\)";
            MatchCollection pmatches = Regex.Matches(tmpstring, pattern);
            int count = pmatches.Count;
            XGPoint[] paths = new XGPoint[count];
            for (int j=0;j<count;j++)
            {
                paths[j] = BuildPoint( pmatches[j].Value);
            }
            return new XGPath(paths, isclosed);
        }
        /// <summary>
        /// Parsed like GetPath, with every parenthesized pair becoming a vertex in text order, but
        /// no closure flag is taken from the text.
        /// </summary>
        public XGPolygon? GetPolygon(int i)
        {
            byte[] TmpValue = new byte[8000];
            int nlen = 0;
            int ret = 0;
            ret = get_coldataValue(ref Result_st, i + 1, XGDbType.VarChar, ref TmpValue[0], 8000, ref nlen);
            if (ret < 0)
            {
                if (ret == -12)
                {
                    int tmp_count = nlen + 8000;
                    TmpValue = new byte[tmp_count];
                    ret = get_coldataValue(ref Result_st, i + 1, XGDbType.VarChar, ref TmpValue[0], tmp_count, ref nlen);
                }
                if (ret == -15)
                {
                    throw new Exception("[E34401]:System.IndexOutOfRangeException:指定的列序号" + i.ToString() + "无效");
                }
                else if (ret == -11)
                {
                    return null;
                }
                if (ret < 0)
                {
                    throw new Exception("System.DataOutOfBindException:参数绑定超界");
                }
            }
            if (nlen == 0)// 说明前面的Det取数返回了空
            {
                return null;
            }
            byte[] realstring = new byte[nlen - 2];
            Array.Copy(TmpValue, 1, realstring, 0, nlen - 2);
            string tmpstring = Encoding.Default.GetString(realstring);
            string pattern = @"\(.*?\)";
            MatchCollection pmatches = Regex.Matches(tmpstring, pattern);
            int count = pmatches.Count;
            XGPoint[] paths = new XGPoint[count];
            for (int j = 0; j < count; j++)
            {
                paths[j] = BuildPoint(pmatches[j].Value);
            }
            return new XGPolygon(paths);
        }
        /// <summary>
        /// The inner text splits on commas into three pieces. The first two are joined back for
        /// BuildPoint, which drops their outer characters, and the third is the radius. For an
        /// inner text of (1,2),3 the pieces are "(1", "2)" and "3", giving centre (1,2) and radius
        /// 3.
        /// </summary>
        public XGCircle? GetCircle(int i)
        {
            byte[] TmpValue = new byte[200];
            int nlen = 0;
            int ret = 0;
            ret = get_coldataValue(ref Result_st, i + 1, XGDbType.VarChar, ref TmpValue[0], 200, ref nlen);
            if (ret < 0)
            {
                if (ret == -15)
                {
                    throw new Exception("[E34401]:System.IndexOutOfRangeException:指定的列序号" + i.ToString() + "无效");
                }
                else if (ret == -11)
                {
                    return null;
                }
                if (ret < 0)
                {
                    throw new Exception("System.DataOutOfBindException:参数绑定超界");
                }
            }
            if (nlen == 0)// 说明前面的Det取数返回了空
            {
                return null;
            }
            byte[] realstring = new byte[nlen - 2];
            Array.Copy(TmpValue, 1, realstring, 0, nlen - 2);
            string[] pstr = Encoding.Default.GetString(realstring).Split(',');
            string po = pstr[0] +","+ pstr[1];
            return new XGCircle( BuildPoint(po) , Convert.ToDouble(pstr[2], CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// 按序列号获获取Reader中的Clob列的值
        /// </summary>
        /// <param name="i">列序列号</param>
        /// <returns>XGClob</returns>
        public XGClob GetXGClob(int i)
        {
            // Instead of a data buffer, XGC_GetData gets the 8 bytes of the LOB's p_Bindata
            // address, read after BeginChunkWrite has run, and fills that LOB directly; the length
            // it reports becomes Length.
            XGClob tmpclob = new XGClob();
            tmpclob.BeginChunkWrite();
            byte[] datasource = BitConverter.GetBytes(tmpclob.p_Bindata.ToInt64());
            int tmplen = 0;
            get_coldataValue(ref Result_st, i + 1, XGDbType.LongVarChar, ref datasource[0], 8, ref tmplen);
            tmpclob.Length= tmplen;
            return tmpclob;
        }
        /// <summary>
        /// 按序列号获Reader中的可更新的Clob列的值
        /// </summary>
        /// <param name="i">列序列号</param>
        /// <returns>XGClob</returns>
        public XGClob GetXGClobForUpdate(int i)
        {
            // GetBytes
            XGClob tmpclob = new XGClob();
            // Takes the same steps as GetXGClob, in the same order.
            tmpclob.BeginChunkWrite();
            byte[] datasource = BitConverter.GetBytes(tmpclob.p_Bindata.ToInt64());
            int tmplen = 0;
            get_coldataValue(ref Result_st, i + 1, XGDbType.LongVarChar, ref datasource[0], 8, ref tmplen);
            tmpclob.Length= tmplen;
            return tmpclob;
        }
        /// <summary>
        /// 按序列号获取Reader中的Blob的类型
        /// </summary>
        /// <param name="i">列序列号</param>
        /// <returns>XGBlob</returns>
        public XGBlob GetXGBlob(int i)
        {
            // Follows the same pattern as GetXGClob, with the value fetched as LONG VARBINARY into
            // the blob's buffer.
            XGBlob tmpblob = new XGBlob();
            tmpblob.BeginChunkWrite();
            byte[] datasource = BitConverter.GetBytes(tmpblob.p_Bindata.ToInt64());
            int tmplen = 0;
            get_coldataValue(ref Result_st, i + 1, XGDbType.LongVarBinary, ref datasource[0], 8, ref tmplen);
            tmpblob.Length = tmplen;
            return tmpblob;
        }
        /// <summary>
        /// 按序列号获取Reader中的可更新的Blob的类型
        /// </summary>
        /// <param name="index">列序列号</param>
        /// <returns>XGBlob</returns>
        public XGBlob GetXGBlobForUpdate(int index)
        {
            // Takes the same steps as GetXGBlob.
            XGBlob tmpblob = new XGBlob();
            tmpblob.BeginChunkWrite();
            byte[] datasource = BitConverter.GetBytes(tmpblob.p_Bindata.ToInt64());
            int tmplen = 0;
            get_coldataValue(ref Result_st, index + 1, XGDbType.LongVarBinary, ref datasource[0], 8, ref tmplen);
            tmpblob.Length = tmplen;
            return tmpblob;
        }

        /// <summary>
        /// 获取列数据数组元素
        /// </summary>
        /// <param name="i">列序列号</param>
        /// <returns>数组类型字段</returns>
        private Array GetArray<T>(int i)
        {
            //解析数据内容
            int rank = 0;
            // Parses the brace text of an array column into an array of T. "{}" gives an empty
            // array, and rank is the number of leading '{'. The scan counts separators and closing
            // braces per nesting level in arraydim and collects element texts. A quote toggles
            // inString and is removed. A backslash is removed, so the character after it is
            // skipped over and kept as literal text. For {{1,2},{3,4}} the scan yields the items
            // 1, 2, 3, 4 and the counts [2,4].
            string tmpstr = GetString(i);
            while (tmpstr=="{}")
            {
                return new T[0];
            }
            while (tmpstr[rank] == '{')
            {
                rank++;
            }
            // arraydim collects a count for each nesting level, and dimstep is the next write
            // position, with one entry per dimension.
            int[] arraydim = new int[rank];
            int[] dimstep = new int[rank];
            List<string> columnItems = new List<string>();
            bool inString = false;
            int bracketLevel = 0;
            int startPos = -1;
            StringBuilder arraystring = new StringBuilder(tmpstr);
            for (int i1 = 0; i1 < arraystring.Length; i1++)
            {
                if (arraystring[i1] == '{' && !inString)
                {
                    // start of array so count them up
                    bracketLevel++;
                }
                else if (arraystring[i1] == '}' && !inString)
                {
                    // array end so work out its dimensions
                    arraydim[bracketLevel - 1]++;
                    bracketLevel--;
                    if (startPos != -1 && startPos != -1)
                    {
                        // Add in the last item
                        columnItems.Add(arraystring.ToString().Substring(startPos, i1 - startPos));
                        startPos = -1;
                    }
                }
                else
                {
                    if (startPos == -1)
                    {
                        startPos = i1;
                    }
                    if (arraystring[i1] == ',' && !inString)
                    {
                        arraydim[bracketLevel - 1]++;


                        // A comma directly after a closing brace has no element text in front of
                        // it, because startPos was set on the comma itself. Nothing is added in
                        // that case; an empty quoted element ("" before the comma) is added as "".
                        if (i1 != startPos || arraystring[i1 - 1] != '}')
                        {
                            if (arraystring[i1 - 1] == '"')
                                columnItems.Add(arraystring.ToString().Substring(startPos+1, i1 - startPos-1));
                            else
                                columnItems.Add(arraystring.ToString().Substring(startPos, i1 - startPos));
                        }
                        startPos = -1;
                    }
                    else if (arraystring[i1] == '"')
                    {
                        // toggle the inString
                        arraystring.Remove(i1, 1);
                        i1--;
                        inString = !inString;
                    }
                    else if (arraystring[i1] == '\\')
                    {
                        arraystring.Remove(i1, 1);
                    }
                }
            }
            // Each level's count covers all of its parents, so dividing by the level above turns
            // totals into extents; for {{1,2},{3,4}} the counts [2,4] become [2,2].
            for (int i1 = rank - 1; i1 > 0; i1--)
            {
                arraydim[i1] = arraydim[i1] / arraydim[i1 - 1];
            }
            Array retarray;
            // Ranks 2 to 6 get a true multidimensional array of that rank; rank 1, and any rank
            // above 6, fall to the one-dimensional default.
            switch (rank)
            {
                case 6:
                    {
                        retarray = new T[arraydim[0], arraydim[1], arraydim[2], arraydim[3], arraydim[4],
                               arraydim[5]];
                        foreach (string columnItem in columnItems)
                        {
                            // A NULL element, compared without regard to case, takes the element
                            // type's default (null, or 0 and false for value types).
                            if (string.Compare(columnItem, "NULL", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                ((T[,,,,,])retarray)[dimstep[0], dimstep[1], dimstep[2], dimstep[3], dimstep[4], dimstep[5]++] = default(T);
                            }
                            else
                            {
                                ((T[,,,,,])retarray)[dimstep[0], dimstep[1], dimstep[2], dimstep[3], dimstep[4], dimstep[5]++] = (T)Convert.ChangeType(columnItem, typeof(T), CultureInfo.InvariantCulture);
                            }
                            // dimstep is a row-major position. The store post-increments the last
                            // index; dividing it by its extent gives a carry of 0 or 1, each carry
                            // is added one place to the left, and the modulo wraps each index back
                            // into range.
                            int x = dimstep[5] / arraydim[5];
                            int y = (dimstep[4] + x) / arraydim[4];
                            int z = (dimstep[3] + y) / arraydim[3];
                            int si = (dimstep[2] + z) / arraydim[2];
                            int rc = (dimstep[1] + si) / arraydim[1];
                            dimstep[0] += rc;
                            dimstep[1] = (dimstep[1] + si) % arraydim[1];
                            dimstep[2] = (dimstep[2] + z) % arraydim[2];
                            dimstep[3] = (dimstep[3] + y) % arraydim[3];
                            dimstep[4] = (dimstep[4] + x) % arraydim[4];
                            dimstep[5] = dimstep[5] % arraydim[5];
                        }

                        return retarray;
                    }
                case 5:
                    {
                        retarray = new T[arraydim[0], arraydim[1], arraydim[2], arraydim[3],
                            arraydim[4]];
                        foreach (string columnItem in columnItems)
                        {
                            if (string.Compare(columnItem, "NULL", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                ((T[,,,,])retarray)[dimstep[0], dimstep[1], dimstep[2], dimstep[3], dimstep[4]++] = default(T);
                            }
                            else
                            {
                                ((T[,,,,])retarray)[dimstep[0], dimstep[1], dimstep[2], dimstep[3], dimstep[4]++] = (T)Convert.ChangeType(columnItem, typeof(T), CultureInfo.InvariantCulture);
                            }
                            int x = dimstep[4] / arraydim[4];
                            int y = (dimstep[3] + x) / arraydim[3];
                            int z = (dimstep[2] + y) / arraydim[2];
                            int si = (dimstep[1] + z) / arraydim[1];
                            dimstep[0] += si;
                            dimstep[1] = (dimstep[1] + z) % arraydim[1];
                            dimstep[2] = (dimstep[2] + y) % arraydim[2];
                            dimstep[3] = (dimstep[3] + x) % arraydim[3];
                            dimstep[4] = dimstep[4] % arraydim[4];
                        }
                        return retarray;
                    }
                case 4:
                    {
                        retarray = new T[arraydim[0], arraydim[1], arraydim[2], arraydim[3]];
                        foreach (string columnItem in columnItems)
                        {
                            if (string.Compare(columnItem, "NULL", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                ((T[,,,])retarray)[dimstep[0], dimstep[1], dimstep[2], dimstep[3]++] = default(T);
                            }
                            else
                            {
                                ((T[,,,])retarray)[dimstep[0], dimstep[1], dimstep[2], dimstep[3]++] = (T)Convert.ChangeType(columnItem, typeof(T), CultureInfo.InvariantCulture);
                            }
                            int x = dimstep[3] / arraydim[3];
                            int y = (dimstep[2] + x) / arraydim[2];
                            int z = (dimstep[1] + y) / arraydim[1];
                            dimstep[0] += z;
                            dimstep[1] = (dimstep[1] + y) % arraydim[1];
                            dimstep[2] = (dimstep[2] + x) % arraydim[2];
                            dimstep[3] = dimstep[3] % arraydim[3];
                        }
                        return retarray;
                    }
                case 3:
                    {
                        retarray = new T[arraydim[0], arraydim[1], arraydim[2]];
                        foreach (string columnItem in columnItems)
                        {
                            if (string.Compare(columnItem, "NULL", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                ((T[,,])retarray)[dimstep[0], dimstep[1], dimstep[2]++] = default(T);
                            }
                            else
                            {
                                ((T[,,])retarray)[dimstep[0], dimstep[1], dimstep[2]++] = (T)Convert.ChangeType(columnItem, typeof(T), CultureInfo.InvariantCulture);
                            }
                            // For extents [2,2,3], the store at [0,1,2] leaves the last index at
                            // 3, so x is 1 and y is (1 + 1) / 2 = 1, and the next position is
                            // [1,0,0].
                            int x = dimstep[2] / arraydim[2];
                            int y = (dimstep[1] + x) / arraydim[1];
                            dimstep[0] += y;
                            dimstep[1] = (dimstep[1] + x) % arraydim[1];
                            dimstep[2] = dimstep[2] % arraydim[2];
                        }
                        return retarray;
                    }
                case 2:
                    {
                        retarray = new T[arraydim[0], arraydim[1]];
                        foreach (string columnItem in columnItems)
                        {
                            if (string.Compare(columnItem, "NULL", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                ((T[,])retarray)[dimstep[0], dimstep[1]++] = default(T);
                            }
                            else
                            {
                                ((T[,])retarray)[dimstep[0], dimstep[1]++] = (T)Convert.ChangeType(columnItem, typeof(T), CultureInfo.InvariantCulture);
                            }
                            // For {{1,2},{3,4}} the second store leaves dimstep[1] at 2, giving a
                            // carry of 1, so the third item goes to [1,0].
                            int x = dimstep[1] / arraydim[1];
                            dimstep[0] = dimstep[0] + x;
                            dimstep[1] = dimstep[1] % arraydim[1];
                        }
                        return retarray;
                    }
                default:
                    {
                        // SetValue is used because retarray is typed as Array; items go in text
                        // order, and each non-NULL item is converted with the invariant culture.
                        retarray = new T[arraydim[0]];
                        foreach (string columnItem in columnItems)
                        {
                            if (string.Compare(columnItem, "NULL", StringComparison.OrdinalIgnoreCase) == 0)
                                retarray.SetValue(default(T), dimstep[0]++);
                            else
                                retarray.SetValue(Convert.ChangeType(columnItem, typeof(T), CultureInfo.InvariantCulture), dimstep[0]++);
                        }
                        return retarray;
                    }
            }
        }
        /// <summary>
        /// 按序列号获取Rdr中的Object[].
        /// </summary>
        /// <param name="i">列序列号</param>
        override public object GetValue(int i)
        {
            // The type code is read first, so a bad index throws before anything else. IsDBNull is
            // probed next, so NULL columns give DBNull.Value before any typed getter can throw.
            // Codes above 10000 are parsed with GetArray. NUMERIC, CHAR, DATE, TIME, the datetime
            // codes, BLOB, the intervals and unlisted element codes come back as string arrays.
            object value = 0;
            int sql_type = 0;
            if (get_Result_column_Type(ref Result_st, i+1, ref sql_type) == -15)
            {
                throw new Exception("[E34401]:System.IndexOutOfRangeException:指定的列序号" + i.ToString() + "无效");
            }
            /* check whether the column has a null value or not */
            if (IsDBNull(i))
            {
                return System.DBNull.Value;
            }
            if (sql_type > 10000)// 数组类型
            {
                switch (sql_type-10000)
                {
                    case XG_C_BOOL:
                        value = this.GetArray<bool>(i);
                        break;
                    case XG_C_TINYINT:
                        value = this.GetArray<short>(i);
                        break;
                    case XG_C_SHORT:
                        value = this.GetArray<short>(i);
                        break;
                    case XG_C_INTEGER:
                        value = this.GetArray<int>(i);
                        break;
                    case XG_C_BIGINT:
                        value = this.GetArray<long>(i);
                        break;
                    case XG_C_NUMERIC:
                        value = this.GetArray<string>(i);
                        break;
                    case XG_C_CHAR:
                        value = this.GetArray<string>(i);
                        break;
                    case XG_C_DOUBLE:
                        value = this.GetArray<double>(i);
                        break;
                    case XG_C_FLOAT:
                        value = this.GetArray<float>(i);
                        break;
                    case XG_C_DATE:
                        value = this.GetArray<string>(i);
                        break;
                    case XG_C_TIME:
                        value = this.GetArray<string>(i);
                        break;
                    case XG_C_DATETIME:
                        value = this.GetArray<string>(i);
                        break;
                    case XG_C_DATETIME_AS_LONG:
                        value = this.GetArray<string>(i);
                        break;
                    case XG_C_BLOB:
                        value = this.GetArray<string>(i);
                        break;
                    case XG_C_INTERVAL_YEAR_TO_MONTH:
                    case XG_C_INTERVAL_DAY_TO_SECOND:
                        value = this.GetArray<string>(i);
                        break;

                    default:
                        value = this.GetArray<string>(i);//未定义
                        break;
                }
                return value;
            }
            // Each scalar code dispatches to one getter. TINYINT and SHORT are read as Int16, DATE
            // and DATETIME_AS_LONG as DateTime, and NUMERIC, TIME, DATETIME, the intervals and
            // GUID as strings. BLOB comes back as an XGBlob, and the geometric types as their
            // structs.
            switch (sql_type)
            {
                case XG_C_BOOL:
                    value = this.GetBoolean(i);// Reader
                    break;
                case XG_C_TINYINT:
                    value = this.GetInt16(i);
                    break;
                case XG_C_SHORT:
                    value = this.GetInt16(i);
                    break;
                case XG_C_INTEGER:
                    value = this.GetInt32(i);
                    break;
                case XG_C_BIGINT:
                    value = this.GetInt64(i);
                    break;
                case XG_C_NUMERIC:
                    value = this.GetString(i);//Reader
                    break;
                case XG_C_CHAR:
                    value = this.GetString(i);//Reader
                    break;
                case XG_C_DOUBLE:
                    value = this.GetDouble(i);//Reader
                    break;
                case XG_C_FLOAT:
                    value = this.GetFloat(i);//Reader
                    break;
                case XG_C_DATE:
                    value = this.GetDateTime(i);
                    break;
                case XG_C_TIME:
                    value = this.GetString(i);//Ok
                    break;
                case XG_C_DATETIME:
                    value = this.GetString(i);//Reader
                    break;
                case XG_C_DATETIME_AS_LONG:
                    value = this.GetDateTime(i);//Reader
                    break;
                case XG_C_INTERVAL_YEAR_TO_MONTH:
                case XG_C_INTERVAL_DAY_TO_SECOND:
                    value = this.GetString(i);
                    break;
                case XG_C_BLOB:
                    value = this.GetXGBlob(i);
                    break;
                case XG_C_CLOB:
                    // CLOB text is read through the LOB stream for its full length, decoded, and
                    // then the stream is closed, so the returned value is a plain string; an empty
                    // CLOB has nothing to read and gives "".
                    XGClob tmpclob = this.GetXGClob(i);
                    byte[] tmpclobdata = new byte[tmpclob.Length];
                    if (tmpclob.Length > 0)
                        tmpclob.Read(tmpclobdata, 0, tmpclob.Length);
                    // 此处认为数据格式是ANSI
                    value = Encoding.Default.GetString(tmpclobdata,0,tmpclobdata.Length);
                    tmpclob.Close();
                    break;
                // BINARY values are fetched into a 66000-byte buffer and copied into an array of
                // exactly len bytes; any status other than 0 throws.
                case XG_C_BINARY:
                    byte[] tmpbinary = new byte[66000];
                    int len = 0;
                    if (get_coldataValue(ref Result_st, i + 1, XGDbType.Binary, ref tmpbinary[0], 66000, ref len)==0)
                    {
                        byte[] realbinary = new byte[len];
                        Array.Copy(tmpbinary, realbinary, len);
                        value = realbinary;
                    }
                    else
                    {
                       throw new Exception("System.OutTypeException:Binary 取数失败");
                    }
                    break;
                case XG_C_GUID:
                    value = this.GetString(i);
                    break;
                case XG_C_POINT:
                    value = this.GetPoint(i);
                    break;
                case XG_C_LESG:
                    value = this.GetLseg(i);
                    break;
                case XG_C_LINE:
                    value = this.GetLine(i);
                    break;
                case XG_C_BOX:
                    value = this.GetBox(i);
                    break;
                case XG_C_PATH:
                    value = this.GetPath(i);
                    break;
                case XG_C_POLYGON:
                    value = this.GetPolygon(i);
                    break;
                case XG_C_CIRCLE:
                    value = this.GetCircle(i);
                    break;
                // Codes with no case here, such as XG_C_NCHAR, XG_C_TIME_TZ or XG_C_GEOMETRY,
                // throw.
                default:
                    {
                        throw new Exception("System.OutTypeException:未支持的列转化类型");
                    }
            }
            return value;
        }
        /// <summary>
        /// 获取当前行的所有列(Value列表形式的返回值)
        /// </summary>
        /// <param name="values">对象数组 </param>
        /// <returns>
        ///   <β>int</β>
        /// </returns>
        override public int GetValues(object[] values)
        {
            // Fills min(values.Length, FieldCount) slots starting at column 0 and returns that
            // number; with 5 columns and an array of 3, columns 0 to 2 are filled and 3 is
            // returned.
            int i = 0;
            int count = values.Length;
            int UpperBound;
            UpperBound = m_fieldnum;
            UpperBound = Math.Min(count, m_fieldnum);
            for (i = 0; i < UpperBound; i++)
            {
                // The loop is bounded by the column count and by values.Length, as in
                // XGDataRecord.GetValues.
                values[i] = this.GetValue(i);
            }
            return UpperBound;
        }
        /// <summary>
        /// 判断Reader当前行相关的序列中的列值是否为NULL
        /// </summary>
        /// <param name="i">列序列号</param>
        /// <returns>
        ///   <β>bool</β>
        /// </returns>
        override public bool IsDBNull(int i)
        {
            // NULL is detected by fetching the column as a 4-byte INT. Only status -11 with zero
            // bytes delivered counts as NULL; any other outcome, including other errors, answers
            // false. GetValue runs this probe before each typed read.
            int nlen = 0;
            byte[] TmpValue = new byte[4];
            if (get_coldataValue(ref Result_st, i + 1, XGDbType.Int, ref TmpValue[0], 4, ref nlen) == -11)
            {	// 如果取值失败是 11的话 表示是 DBNull
                if (nlen == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 提前Reader的Result至下一个结果集
        /// </summary>
        /// <returns>
        ///   <β>bool</β>
        /// </returns>
        override public bool NextResult()
        {
            bool ret = false;
            IntPtr tmpnext = IntPtr.Zero;
            int rr=-1;
            if (this.Result_st != IntPtr.Zero)
            {
                // Moving to the next rowset inside the native result comes first. A return of 100
                // leads on to the queued list below.
                rr = next_c_rowset(ref this.Result_st );
                if (rr== 100)
                {
                    ret = false;
                }
                else ret = true ;
            }
            // A native next rowset reopens the reader and refreshes the column, row and affected
            // counts from XGC_getResultRet; the server-cursor state is left as it was.
            if (ret)
            {
                m_is_open = true;
                // 设置新 的行数和状态
                int fieldnum = 0;
                int affectRow = 0;
                int rowcount = 0;
                int sql_type = 0;
                byte[] now_rowid = new byte[128];
                get_c_rowset_ret(ref Result_st, ref sql_type, ref fieldnum, ref rowcount, ref affectRow, ref now_rowid[0]);
                m_Affectednum = affectRow;
                m_RowCount = rowcount;
                m_fieldnum = fieldnum;
                return true;
            }
            else
            {
                // Reached when no native rowset follows, or when there was no handle and rr stayed
                // -1. The reader is marked closed, any named server cursor is closed through
                // m_Conn, and the batch window is reset. Without list mode the reader stays closed
                // and false is returned, so a later Read throws.
                this.m_is_open = false;
                this.Result_st = IntPtr.Zero;
                if (use_server_cursor)
                {
                    if (Server_cursorname != "")
                    {
                        m_Conn.Close_ServerCursor(Server_cursorname);
                    }
                    Server_cursorname = "";
                    use_server_cursor = false;
                }
                m_fieldnum = -1;
                m_rec_curpos = -1;
                m_fetch_off_Low = 0;
                m_fetch_off_High = 0;
                m_fetch_cur = -1;
                if (use_rs_list)
                {
                    if (m_Resultlist.Count > 0)
                    {
                        // The next queued entry is loaded just as the constructor loads the first
                        // one, taking its connection from the entry itself, and is then removed
                        // from the list. When the list is empty, the reader stays closed and false
                        // is returned.
                        ref_cResult p_Res = (ref_cResult)this.m_Resultlist[0];
                        m_Res_curpos++;
                        m_rec_curpos = 0;
                        m_fieldnum = p_Res.Field_num;
                        m_is_open = true;
                        m_RowCount = p_Res.RowCount;
                        Result_st = p_Res.Result_st;
                        m_is_refcursor = true;
                        m_fetch_size = p_Res.cached_num;
                        use_server_cursor = true;
                        Server_cursorname = p_Res.cursorname;
                        m_Conn = p_Res.m_Conn;
                        m_Ser_connp = m_Conn.pconn;
                        m_fetch_off_Low = 0;
                        m_fetch_off_High = p_Res.cached_num;
                        m_fetch_cur = 0;
                        m_Resultlist.RemoveAt(0);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// 将Rdr的当前行游标移动到下一行
        /// </summary>
        /// <returns>
        ///   <β>bool</β>
        /// </returns>
        override public bool Read()
        {
            // Read on a closed reader throws rather than returning false.
            int ret = 0;
            if (!m_is_open)
            {
                throw new Exception("[E34801]:System.InvalidOptionException:  reader or conn is closed ");
            }
            // In server-cursor mode a FETCH is sent when no batch is loaded yet or when
            // m_fetch_cur has reached High. A count of 0 ends the read with false, a negative
            // count throws with the connection's error text, and a positive count moves the
            // window. With batches of 200 and 450 rows, Read 1 fetches the first batch, Reads 201
            // and 401 fetch again (the second getting 50 rows), and Read 451 gets a count of 0 and
            // returns false.
            if (use_server_cursor)
            {
                string sSQL="";
                if (m_fetch_cur == -1)
                {
                    sSQL = "FETCH " + m_fetch_size.ToString() + " from " + Server_cursorname + " ;";
                    ret = fetch_with_ServerCursor(ref m_Ser_connp, sSQL, ref Result_st);
                    if (ret <= 0)
                    {
                        if (ret < 0)
                        {
                            // The error text comes from the cursor's connection: a 512-byte
                            // buffer, of which rlen bytes are decoded with the system default
                            // encoding.
                            String errstring = "执行错误";
                            byte[] err = new byte[512];
                            int rlen = 0;
                            get_conn_error(ref m_Ser_connp, ref err[0], ref rlen);                     
                            byte[] real_err = new byte[rlen];
                            Array.Copy(err, real_err, rlen);
                            errstring = Encoding.Default.GetString(real_err);
                            throw new Exception("System.FetchDataFromCursorException:  error info: " + errstring);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // The first batch starts the window at 0 and sets m_RowCount to its size,
                        // which HasRows then reports.
                        m_fetch_off_Low = 0;
                        m_fetch_off_High = ret;
                        m_fetch_cur = 0;
                        m_RowCount = ret;
                    }
                }
                else if (m_fetch_cur >= m_fetch_off_High)
                {
                    sSQL = "FETCH " + m_fetch_size.ToString() + " from " + Server_cursorname + " ;";
                    ret = fetch_with_ServerCursor(ref m_Ser_connp, sSQL, ref Result_st);
                    if (ret <= 0)
                    {
                        if (ret < 0)
                        {
                            String errstring = "执行错误";
                            byte[] err = new byte[512];
                            int rlen = 0;
                            get_conn_error(ref m_Ser_connp, ref err[0], ref rlen);
                            byte[] real_err = new byte[rlen];
                            Array.Copy(err, real_err, rlen);
                            errstring = Encoding.Default.GetString(real_err);
                            throw new Exception("System.FetchDataFromCursorException:  error info: " + errstring);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // Later batches slide the window forward without changing m_RowCount.
                        m_fetch_off_Low = m_fetch_off_High;
                        m_fetch_off_High += ret;
                    }
                }
                // m_fetch_cur counts every native step, so it reaches High exactly when the batch
                // is used up.
                ret = get_nextrow(ref Result_st);
                m_fetch_cur++;
            }
            else
            {
                ret = get_nextrow(ref Result_st);
            }
            // Status 100 is the normal end of the rowset; a negative status is also reported as
            // false rather than as an exception.
            if (ret == 100 || ret < 0)
            {
                // 返回错误
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// 清理服务端游标使用的资源,包括链接.只供垃圾回收器回收时使用,使用者请使用Close()方法.
        /// </summary>
        /// <param name="disposing">bool 垃圾回收时调用 是true</param>
        protected override void Dispose(bool disposing)
        {
            // The disposing flag is ignored. Calls that arrive here, such as the base
            // DbDataReader.Dispose(), run only Close, not the parameterless Dispose declared in
            // this class.
            Close();
        }
    }
}
