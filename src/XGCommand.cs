/*
 * Runs SQL against an XGConnection by calling entry points of the native "xugusql" library, always
 * passing the connection handle it copies from Connection.pconn into connp at the start of each
 * public method. Text commands first go through Judge_withParam and judge_sqlparams to decide
 * whether parameters apply and whether they are positional ('?', code 2) or named (':name', code
 * 3). The matching BindParams* helper then binds every parameter on the same handle, and only
 * after that does the native execute run, so binding and executing must stay in that order on one
 * connection. Stored procedures go through exec_procedure and exec_procedure2reader instead: these
 * build an "execute name ( :a,:b)" text, bind by name, and copy output values back into
 * Parameters. Any negative native return becomes an exception whose text is fetched with
 * XGC_GetError. The m_reader_on field, which each reader clears through its close_sign_event,
 * stops a second reader from being opened on the same command.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;
using DalviZo;

namespace DalviZo
{
    public class XGCommand : DbCommand, ICloneable
    {
        /// <summary>
        /// Runs a statement that returns no rows. The SQL must arrive as a zero-terminated byte
        /// array, which the execute_no_query wrapper builds. A negative return means failure; the
        /// callers then read the message with get_conn_error. ExecuteNonQuery returns a
        /// non-negative value to its caller unchanged.
        /// </summary>
        [DllImport("xugusql", EntryPoint = "XGC_Execute_no_query", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int execute_no_query_CS(ref IntPtr p_conn, byte[] cmd_sql);

        /// <summary>
        /// Runs a statement and hands back a single value. ExecuteScalar passes re_val[0] of a
        /// 4000-byte array, so the native side gets the address of that array's storage and writes
        /// the value there as text. XGtype receives one of the TYPE_ codes declared further down,
        /// and ExecuteScalar uses that code to pick how to parse the text.
        /// </summary>
        [DllImport("xugusql", EntryPoint = "XGC_Execute_query_with_one", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int execute_query_with_one_CS(ref IntPtr p_conn, byte[] cmd_sql, out byte re_val, ref int XGtype);

        /// <summary>
        /// Binds one parameter by its 1-based position; the helpers pass i + 1. value is the first
        /// byte of the caller's buffer, param_size is that buffer's capacity in bytes, and rlen_val
        /// is the length of the data it holds. A length of 0 is what the helpers use for an Output
        /// parameter that carries no input data.
        /// </summary>
        [DllImport("xugusql", EntryPoint = "XGC_BindParamByPos", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int XGCSBindParamByPos(ref IntPtr p_conn, int param_no, int param_type, XGDbType datatype, ref byte value, int param_size, ref int rlen_val);

        /// <summary>
        /// Binds one parameter as a column of array_size rows for a batch run. param_num is the
        /// total parameter count, param_size is either the element size or the byte count of a
        /// packed variable-length buffer, and rlen_val is the first byte of a table that holds one
        /// 4-byte length per row.
        /// </summary>
        [DllImport("xugusql", EntryPoint = "XGC_BindParamArrayByPos", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int XGCSBindParamArrayByPos(ref IntPtr p_conn, int param_no, int param_num, int param_type, XGDbType datatype, int array_size, ref byte array_value, int param_size, ref byte rlen_val);

        /// <summary>
        /// Runs text whose parameters were bound with XGC_BindParamArrayByPos. PArrayCount is the
        /// number of rows each bound array holds, which is the command's ArrayBindCount.
        /// </summary>
        [DllImport("xugusql", EntryPoint = "XGC_ExecBatch", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int execute_batch_nonquery_CS(ref IntPtr p_conn, byte[] cmd_sql, int PArrayCount);

        //执行select操作，所需内存在C客户端分配
        [DllImport("xugusql", EntryPoint = "XGC_ExecwithDataReader", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int execute_with_DataReader_CS(ref IntPtr p_conn, byte[] cmd_sql, out IntPtr Result_Ptr, ref int Field_num, ref long RowCount, ref int Affected_Num);

        /// <summary>
        /// Same as XGC_ExecwithDataReader, but the rows are read through a server-side cursor.
        /// Cursor_name is a name taken from Connection.Get_ServerCursor, and CharSet.Ansi makes the
        /// marshaller pass that string as ANSI bytes.
        /// </summary>
        [DllImport("xugusql", EntryPoint = "XGC_ExecwithServerCursorReader", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int execute_with_ServerCursor_DataReader_CS(ref IntPtr p_conn, byte[] cmd_sql, string Cursor_name, out IntPtr Result_Ptr, ref int Field_num, ref long RowCount, ref int Affected_Num);

        /// <summary>
        /// Binds one parameter by name. BindParams_By_Names strips one leading ':' from the name
        /// before calling this, while exec_procedure and exec_procedure2reader pass ParameterName
        /// unchanged. rt_code takes a per-parameter code, and rlen_val is the data length, which
        /// the procedure paths read back after the execute.
        /// </summary>
        [DllImport("xugusql", EntryPoint = "XGC_BindParamByName", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int XGCSBindParamByName(ref IntPtr p_conn, string param_name, int param_type, XGDbType datatype, ref byte value, int param_size, ref int rt_code, ref int rlen_val);

        /// <summary>
        /// Runs the "execute name (...)" text that exec_procedure and exec_procedure2reader build,
        /// using the bindings made just before. The para handle is passed by ref, and the callers
        /// start it at IntPtr.Zero.
        /// </summary>
        [DllImport("xugusql", EntryPoint = "XGC_Execute_procesure", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int execute_procedure_CS(ref IntPtr p_conn, byte[] cmd_sql, ref IntPtr para);

        /// <summary>
        /// Opens the result of a ref cursor returned by a procedure. It fills the result handle,
        /// the field count and the row count. Cache_Num goes in as 200 from exec_procedure2reader
        /// and may come back changed.
        /// </summary>
        [DllImport("xugusql", EntryPoint = "XGC_FetchRefCursorHead", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int execute_FetchRefCursor_Head(ref IntPtr p_conn, string Cursor_name, out IntPtr Result_Ptr, ref int Field_num, ref long RowCount, ref int Cache_Num);

        /// <summary>
        /// Fetches the last error of the connection. err is the first byte of a 512-byte buffer,
        /// and rlen receives the message length, which the callers use to cut the buffer before
        /// decoding it with Encoding.Default.
        /// </summary>
        [DllImport("xugusql", EntryPoint = "XGC_GetError", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int get_conn_error(ref IntPtr p_conn, ref byte err, ref int rlen);

        /// <summary>
        /// Writes the rowid of the last insert as zero-terminated text into the caller's buffer.
        /// get_insert_rowid supplies a 32-byte buffer for it.
        /// </summary>
        [DllImport("xugusql", EntryPoint = "XGC_GetLastInsertId", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int get_insertid(ref IntPtr p_conn, ref byte insertid);




        /// <summary>
        /// Encodes the SQL with Encoding.Default and copies it into an array one byte longer, so
        /// the native side finds the end by a terminating 0. For example, "DROP T" becomes 6 bytes
        /// plus the 0, 7 in all; an empty string becomes a single 0 byte. The five wrappers below
        /// repeat this pattern and differ only in the native call they make.
        /// </summary>
        private int execute_no_query(ref IntPtr p_conn, string cmd_sql)
        {
            int retcode;
            // The byte form depends on whatever Encoding.Default is on the running platform. The
            // error text read back later is decoded with the same encoding, so both directions
            // stay consistent.
            byte[] cmdsql = System.Text.Encoding.Default.GetBytes(cmd_sql);
            byte[] nullend = new byte[cmdsql.Length + 1];
            int i = 0;
            for (i = 0; i < cmdsql.Length; i++)
            {
                nullend[i] = cmdsql[i];
            }
            // A new byte array is already all zero; this assignment makes the terminator explicit
            // at the last index.
            nullend[(nullend.Length - 1)] = (byte)0;
            retcode = execute_no_query_CS(ref p_conn, nullend);
            return retcode;
        }

        /// <summary>
        /// Terminates the text the same way as execute_no_query. re_val is forwarded as an out
        /// byte, so the caller's re_val[0] is the address the value is written to.
        /// </summary>
        private int execute_query_with_one(ref IntPtr p_conn, string cmd_sql, out byte re_val, ref int XGtype)
        {
            int retcode;
            byte[] cmdsql = System.Text.Encoding.Default.GetBytes(cmd_sql);
            byte[] nullend = new byte[cmdsql.Length + 1];
            int i = 0;
            for (i = 0; i < cmdsql.Length; i++)
            {
                nullend[i] = cmdsql[i];
            }
            nullend[(nullend.Length - 1)] = (byte)0;
            retcode = execute_query_with_one_CS(ref p_conn, nullend, out re_val, ref XGtype);
            return retcode;
        }

        /// <summary>
        /// Terminates the batch text the same way as execute_no_query. PArrayCount is passed
        /// through unchanged as the row count of the array bindings.
        /// </summary>
        private int execute_batch_nonquery(ref IntPtr p_conn, string cmd_sql, int PArrayCount)
        {
            int retcode;
            byte[] cmdsql = System.Text.Encoding.Default.GetBytes(cmd_sql);
            byte[] nullend = new byte[cmdsql.Length + 1];
            int i = 0;
            for (i = 0; i < cmdsql.Length; i++)
            {
                nullend[i] = cmdsql[i];
            }
            nullend[(nullend.Length - 1)] = (byte)0;
            retcode = execute_batch_nonquery_CS(ref p_conn, nullend, PArrayCount);
            return retcode;
        }

        /// <summary>
        /// Terminates the SELECT text and forwards all out and ref arguments. The ExecuteReader
        /// overloads pass those counters straight to the XGDataReader they build.
        /// </summary>
        private int execute_with_DataReader(ref IntPtr p_conn, string cmd_sql, out IntPtr Result_Ptr, ref int Field_num, ref long RowCount, ref int Affected_Num)
        {
            int retcode;
            byte[] cmdsql = System.Text.Encoding.Default.GetBytes(cmd_sql);
            byte[] nullend = new byte[cmdsql.Length + 1];
            int i = 0;
            for (i = 0; i < cmdsql.Length; i++)
            {
                nullend[i] = cmdsql[i];
            }
            nullend[(nullend.Length - 1)] = (byte)0;
            retcode = execute_with_DataReader_CS(ref p_conn, nullend, out Result_Ptr, ref Field_num, ref RowCount, ref Affected_Num);
            return retcode;
        }

        /// <summary>
        /// Same termination as execute_no_query. Only the SQL is converted to bytes here; the
        /// cursor name stays a string and is marshalled as ANSI.
        /// </summary>
        private int execute_with_ServerCursor_DataReader(ref IntPtr p_conn, string cmd_sql, string Cursor_name, out IntPtr Result_Ptr, ref int Field_num, ref long RowCount, ref int Affected_Num)
        {
            int retcode;
            byte[] cmdsql = System.Text.Encoding.Default.GetBytes(cmd_sql);
            byte[] nullend = new byte[cmdsql.Length + 1];
            int i = 0;
            for (i = 0; i < cmdsql.Length; i++)
            {
                nullend[i] = cmdsql[i];
            }
            nullend[(nullend.Length - 1)] = (byte)0;
            retcode = execute_with_ServerCursor_DataReader_CS(ref p_conn, nullend, Cursor_name, out Result_Ptr, ref Field_num, ref RowCount, ref Affected_Num);
            return retcode;
        }

        /// <summary>
        /// Terminates the procedure text built by exec_procedure or exec_procedure2reader and
        /// forwards the para handle by ref.
        /// </summary>
        private int execute_procedure(ref IntPtr p_conn, string cmd_sql, ref IntPtr para)
        {
            int retcode;
            byte[] cmdsql = System.Text.Encoding.Default.GetBytes(cmd_sql);
            byte[] nullend = new byte[cmdsql.Length + 1];
            int i = 0;
            for (i = 0; i < cmdsql.Length; i++)
            {
                nullend[i] = cmdsql[i];
            }
            nullend[(nullend.Length - 1)] = (byte)0;
            retcode = execute_procedure_CS(ref p_conn, nullend, ref para);
            return retcode;
        }




        #region 公共成员

        /// <summary>
        /// Starts with no connection, an empty parameter collection, Text mode and no server
        /// cursor. Every Execute method and Prepare read Connection.state first, so Connection has
        /// to be set before any of them is called.
        /// </summary>
        public XGCommand()
        {
            Parameters = new XGParameterCollection();
            m_use_server_cursor = false;
            this.CommandType = CommandType.Text;
        }

        /// <summary>
        /// Same as the parameterless constructor, but the connection and the SQL text are set
        /// first.
        /// </summary>
        public XGCommand(string cmd_sql, XGConnection conn)
        {
            this.Connection = conn;
            this.CommandText = cmd_sql;
            Parameters = new XGParameterCollection();
            m_use_server_cursor = false;
            this.CommandType = CommandType.Text;
        }

        /// <summary>
        /// Frees the statement Prepare made and the server cursor opened by the last reader, if
        /// any, then resets every field so the object no longer refers to the connection.
        /// Clearing Parameters also empties a collection that a Clone shares with this command.
        /// </summary>
        public void Dispose()
        {
            // Must run while Connection is still set, because release_prepared needs the
            // connection to send DEALLOCATE; Connection is cleared further down.
            release_prepared();
            // Only when the server-cursor flag is still on, the cursor named in
            // m_server_cursorname is closed on the connection, and both fields are reset.
            if (m_use_server_cursor)
            {
                if (m_server_cursorname != "")
                {
                    this.Connection.Close_ServerCursor(m_server_cursorname);
                }
                m_server_cursorname = "";
                m_use_server_cursor = false;
            }
            this.cmdText = "";
            // The handle is cleared as well; each Execute method reloads it from Connection.pconn
            // before using it.
            this.connp = IntPtr.Zero;
            this.CommandType = CommandType.Text;
            this.Connection = null;
            // Clearing happens only when there are entries, and it acts on the collection instance
            // itself.
            if (Parameters.Count > 0)
                Parameters.Clear();
        }

        // `using` and IDisposable.Dispose reach the command's own Dispose through here.
        protected override void Dispose(bool disposing)
        {
            // Only the explicit Dispose path does the work. When disposing is false nothing is
            // touched, since the cleanup calls into the connection, which is a managed object.
            if (disposing)
            {
                this.Dispose();
            }
        }

        // Frees the statement that Prepare made on the server, while its connection is open.
        private void release_prepared()
        {
            // DEALLOCATE is sent only when Prepare succeeded, a connection is set and its state is
            // 1 (open). Its return code is not checked.
            if (use_prepare && Connection != null && Connection.state == 1)
            {
                this.connp = Connection.pconn;
                execute_no_query(ref connp, "DEALLOCATE " + prepare_name);
            }
            // The flag is cleared in every case, so a second call, such as Dispose after Prepare,
            // does nothing more.
            use_prepare = false;
        }

        /// <summary>
        /// When true, the next ExecuteReader on text containing "select " reads through a server
        /// cursor. Every ExecuteReader that returns a reader for text or TableDirect resets the
        /// flag to false, so it must be set again before each such reader.
        /// </summary>
        public bool Use_Server_Cursor
        {
            get
            {
                return m_use_server_cursor;
            }
            set
            {
                m_use_server_cursor = value;
            }
        }

        /// <summary>
        /// Hides DbCommand.Connection with the typed XGConnection. This property and the
        /// DbConnection override both read and write the same m_Conn field.
        /// </summary>
        public new XGConnection Connection
        {
            get
            {
                return m_Conn;
            }
            set
            {
                m_Conn = value;
            }
        }

        /// <summary>
        /// Only stored here. Cancel rolls it back and DbTransaction exposes it; none of the execute
        /// paths passes it to the native calls.
        /// </summary>
        public XGTransaction Transaction
        {
            get
            {
                return m_trans;
            }
            set
            {
                m_trans = value;
            }
        }

        /// <summary>
        /// Prepare and ExecuteNonQuery throw [E34250] on null or empty text. In StoredProcedure
        /// mode the text is the procedure name, and in TableDirect mode it is the table name.
        /// </summary>
        public override string CommandText
        {
            get
            {
                return cmdText;
            }
            set
            {
                cmdText = value;
            }
        }

        /// <summary>
        /// Text runs CommandText as SQL. StoredProcedure sends ExecuteNonQuery to exec_procedure
        /// and ExecuteReader to exec_procedure2reader. TableDirect makes ExecuteReader wrap the
        /// text as "select * from &lt;name&gt;". ExecuteScalar does not look at this value.
        /// </summary>
        public override CommandType CommandType
        {
            get
            {
                return m_cmd_type;
            }
            set
            {
                m_cmd_type = value;
            }
        }

        /// <summary>
        /// Stored only; nothing in this class reads it.
        /// </summary>
        public override bool DesignTimeVisible
        {
            get;
            set;
        }

        /// <summary>
        /// Stored only; no execute path reads it or copies parameter values back by it, apart from
        /// the procedure paths, which always copy outputs.
        /// </summary>
        public override UpdateRowSource UpdatedRowSource
        {
            get;
            set;
        }

        /// <summary>
        /// Stored only; no native call in this class receives a timeout.
        /// </summary>
        public override int CommandTimeout
        {
            get;
            set;
        }

        /// <summary>
        /// With a transaction attached, the whole transaction is rolled back instead of the running
        /// statement being stopped. Without one the call does nothing.
        /// </summary>
        public override void Cancel()
        {
            if (m_trans != null)//not in transaction,cancel is not supported
            {
                m_trans.Rollback();
            }
            return;
        }

        /// <summary>
        /// Returns a new XGParameters that is not yet in Parameters; the caller still has to add
        /// it. CreateDbParameter returns the same kind of object for DbCommand callers.
        /// </summary>
        public XGParameters CreateParameter()
        {
            return new XGParameters();
        }

        public override void Prepare()
        {
            // The statement an earlier Prepare of this command left on the server is freed first.
            release_prepared();
            // The old name is dropped before the checks below, so a failing check leaves no stale
            // name behind.
            prepare_name = null;
            // State 1 is the only state treated as open. In every other state this throws [E34301]
            // and nothing is prepared.
            if (Connection.state == 1)
            {
                this.connp = Connection.pconn;
            }
            else
                throw new Exception("[E34301]:System.InValidConnectionException:指定的连接无效或者尚未打开");
            if ((cmdText == null) || cmdText.Length == 0)
            {
                throw new System.Exception("[E34250]:System.commandtextException:CommandText不能为空");
            }
            // The connection numbers every prepare, so names stay unique on the connection.
            // Example: the third prepare on it is named "STC3".
            cursor_num = ++Connection.prepare_num;
            prepare_name = "STC" + cursor_num.ToString();
            // The server statement text has the form "PREPARE STC3 AS <CommandText>". None of the
            // Execute methods in this class refer to this name.
            string sqltext = "PREPARE " + prepare_name + " AS " + this.cmdText;

            // When preparation fails, the message is read into a 512-byte buffer, cut to the
            // length reported, decoded, and thrown as [E34501]. use_prepare stays false in that
            // case.
            if (execute_no_query(ref connp, sqltext) < 0)
            {
                string m_error = "执行错误";
                byte[] err = new byte[512];
                int err_len = 0;
                get_conn_error(ref connp, ref err[0], ref err_len);
                byte[] msg = new byte[err_len];
                System.Array.Copy(err, msg, err_len);
                m_error = System.Text.Encoding.Default.GetString(msg);
                throw new Exception("[E34501]:System.CommandPrepareException:sqltext err: " + m_error);
            }
            // Set only after a successful PREPARE, so release_prepared and Dispose deallocate only
            // a statement that exists.
            use_prepare = true;
        }

        public override int ExecuteNonQuery()
        {
            // Becomes 1 when an array-bound UPDATE or DELETE is run through a temporary prepared
            // statement, and then drives both the batch text and the DEALLOCATE after the run.
            byte insert_sign = 0;
            // This local hides the prepare_name field, so a batch's temporary statement never
            // replaces the one Prepare left for release_prepared.
            string prepare_name = null;
            int retcode = 0;
            if (Connection.state == 1)
            {
                this.connp = Connection.pconn;
            }
            else
                throw new System.Exception("[E34301]:System.InValidConnectionException:指定的连接无效或者尚未打开");
            if ((cmdText == null) || cmdText.Length == 0)
            {
                throw new System.Exception("[E34250]:System.commandtextException:CommandText不能为空");
            }
            string select_cmd = "SELECT";
            int str_idx = 0;
            // Only space characters are skipped; tabs and newlines count as text. For "  select *
            // from t", str_idx ends at 2 and 15 characters remain.
            for (; cmdText[str_idx] == ' '; str_idx++) ;
            // More than 6 characters must follow the spaces before the first 6 of them are
            // compared. A bare "SELECT" therefore falls through and is executed.
            if (cmdText.Length - str_idx > 6)
            {
                if (cmdText.Substring(str_idx, 6).ToUpper() == select_cmd)
                {
                    // The text starts with SELECT, so it is not executed and -1 is returned, with
                    // no error and no binding.
                    return -1;
                }
            }
            // Procedures take the whole procedure path, including their own binding and their own
            // error handling.
            if (CommandType == CommandType.StoredProcedure)
                return exec_procedure();
            int p_num = Parameters.Count;
            // Parameters are ignored unless the text contains '?' or a ':' that Judge_withParam
            // reads as a name. So a command with parameters but no placeholders runs as plain
            // text.
            if (!(Judge_withParam(this.cmdText)))
                p_num = 0;
            if (p_num == 0)
            {
                // With no parameters the text runs directly; a non-negative return value is passed
                // to the caller as the result.
                retcode = execute_no_query(ref connp, CommandText);
                if (retcode < 0)
                {
                    string m_error = "执行错误";
                    byte[] err = new byte[512];
                    int err_len = 0;
                    get_conn_error(ref connp, ref err[0], ref err_len);
                    byte[] msg = new byte[err_len];
                    System.Array.Copy(err, msg, err_len);
                    m_error = System.Text.Encoding.Default.GetString(msg);
                    throw new Exception("[E34501]:System.CommandExecuteException:sqlexecute err: " + m_error);
                }
                return retcode;
            }
            else
            {
                // A non-zero ArrayBindCount means every parameter's Value holds an array of that
                // many rows and the statement runs as one batch.
                if (ArrayBindCount != 0)
                {
                    // Judge_sqltype checks for "select ", "insert ", "update " and "delete " in
                    // that order. So "insert into t select ..." counts as a select (4) and gets no
                    // temporary prepare.
                    cmdtype = Judge_sqltype(this.cmdText);
                    if (cmdtype == 2 || cmdtype == 3)//update / delete
                    {
                        insert_sign = 1;
                        // Takes its number from the same per-connection counter as Prepare, e.g.
                        // STC7 after six earlier prepares, so it never clashes with them.
                        cursor_num = ++Connection.prepare_num;
                        prepare_name = "STC" + cursor_num.ToString();
                        string sqltext = "PREPARE " + prepare_name + " AS " + this.cmdText;

                        retcode = execute_no_query(ref connp, sqltext);
                        if (retcode < 0)
                        {
                            string m_error = "执行错误";
                            byte[] err = new byte[512];
                            int err_len = 0;
                            get_conn_error(ref connp, ref err[0], ref err_len);
                            byte[] msg = new byte[err_len];
                            System.Array.Copy(err, msg, err_len);
                            m_error = System.Text.Encoding.Default.GetString(msg);
                            throw new Exception("[E34501]:System.CommandPrepareException:sqltext err: " + m_error);
                        }
                    }
                }
                // The buffers passed to the bind helpers are held in locals of this method, so
                // they stay referenced until the execute below has run.
                int[] param_sz = new int[p_num];
                object[] tmp_params_list = new object[p_num];
                byte[][] params_list = new byte[p_num][];
                int[] rlen_params = new int[p_num];
                int batch_rows = ArrayBindCount;
                byte[][] params_list_all = new byte[p_num][];
                object[] params_type_list_all = new object[p_num];
                byte[][] params_size_list_all = new byte[p_num][];
                if (ArrayBindCount != 0)
                {
                    for (int i = 0; i < p_num; i++)
                    {
                        // One 4-byte length slot per row; ArrayBindCount 3 gives 12 bytes per
                        // parameter. The slots start at zero, and the array binder leaves a NULL
                        // row's slot at zero.
                        params_size_list_all[i] = new byte[4 * batch_rows];
                    }
                }

                if (ArrayBindCount == 0)
                {
                    // A code of 2 means '?' placeholders and binds by position, 3 means ':name'
                    // and binds by name; for any other code nothing is bound.
                    int bind_ret = judge_sqlparams(CommandText, p_num);
                    if (2 == bind_ret)
                    {
                        BindParams_By_Pos(this.connp, this.Parameters, params_list, param_sz);
                    }
                    else if (3 == bind_ret)
                    {
                        BindParams_By_Names(this.connp, this.Parameters, params_list, rlen_params, param_sz);
                    }
                }
                else
                {
                    int bind_ret = judge_sqlparams(CommandText, p_num);
                    if (2 == bind_ret)
                    {
                        BindParamsArray_By_Pos(this.connp, this.Parameters, batch_rows, params_list_all, params_size_list_all);
                    }
                    else if (3 == bind_ret)
                    {
                        // The named array binder reorders the parameters to match the order their
                        // names appear in the text.
                        BindParamsArray_By_Names(this.connp, this.Parameters, batch_rows, params_list_all, params_size_list_all, CommandText);
                    }
                }
                if (ArrayBindCount == 0)
                    retcode = execute_no_query(ref connp, CommandText);
                else
                {
                    if (insert_sign == 1)
                    {
                        // For the prepared UPDATE or DELETE the batch runs the text "? " followed
                        // by the prepared name, e.g. "? STC7", and not CommandText.
                        string sqltext = "? " + prepare_name;
                        retcode = execute_batch_nonquery(ref connp, sqltext, this.ArrayBindCount);
                    }
                    else
                        retcode = execute_batch_nonquery(ref connp, CommandText, this.ArrayBindCount);
                    // Reset right after the batch call, before the error check, so the next run
                    // binds single values unless ArrayBindCount is set again.
                    ArrayBindCount = 0;
                }
                if (retcode < 0)
                {
                    string m_error = "执行错误";
                    byte[] err = new byte[512];
                    int err_len = 0;
                    get_conn_error(ref connp, ref err[0], ref err_len);
                    byte[] msg = new byte[err_len];
                    System.Array.Copy(err, msg, err_len);
                    m_error = System.Text.Encoding.Default.GetString(msg);
                    // The prepared statement of an array-bound UPDATE or DELETE is freed here too.
                    if (insert_sign == 1)
                    {
                        string sqltext2 = "DEALLOCATE " + prepare_name;
                        execute_no_query(ref connp, sqltext2);
                    }
                    throw new Exception("[E34501]:System.CommandExecuteException:sqlexecute err: " + m_error);
                }
                else
                {
                    // Success path: frees the prepared statement and returns the rows affected.
                    if (insert_sign == 1)
                    {
                        string sqltext2 = "DEALLOCATE " + prepare_name;
                        execute_no_query(ref connp, sqltext2);
                    }
                }
                // Here the native return value is the result, which the success path treats as the
                // affected row count.
                return (retcode);
            }
        }

        /// <summary>
        /// Reads one value, delivered as text plus a type code, and converts it by that code.
        /// CommandType is not checked, so procedure names are sent as plain SQL text.
        /// </summary>
        public override object ExecuteScalar()
        {
            int XGType = 0;
            // The value comes back as zero-padded text in this fixed 4000-byte buffer;
            // TrimEnd('\0') below removes the padding.
            byte[] re_val = new byte[4000];
            if (Connection.state == 1)
            {
                this.connp = Connection.pconn;
            }
            else
                throw new System.Exception("[E34301]:System.ConnectionException: 连接异常或者尚未打开 ");
            int p_num = Parameters.Count;
            if (!(Judge_withParam(this.cmdText)))
                p_num = 0;
            int retcode = 0;
            if (p_num != 0)
            {
                int[] param_sz = new int[p_num];
                object[] tmp_params_list = new object[p_num];
                byte[][] params_list = new byte[p_num][];
                // Same placeholder rules as ExecuteNonQuery, but no array binding; ArrayBindCount
                // is ignored here.
                int bind_ret = judge_sqlparams(CommandText, p_num);
                int[] rlen_params = new int[p_num];
                if (2 == bind_ret)
                {
                    BindParams_By_Pos(this.connp, this.Parameters, params_list, param_sz);
                }
                else if (3 == bind_ret)
                {
                    BindParams_By_Names(this.connp, this.Parameters, params_list, rlen_params, param_sz);
                }
                retcode = execute_query_with_one(ref connp, CommandText, out re_val[0], ref XGType);
            }
            else
                retcode = execute_query_with_one(ref connp, CommandText, out re_val[0], ref XGType);
            if (retcode < 0)
            {
                string m_error = "执行错误";
                byte[] err = new byte[512];
                int err_len = 0;
                get_conn_error(ref connp, ref err[0], ref err_len);
                byte[] msg = new byte[err_len];
                System.Array.Copy(err, msg, err_len);
                m_error = System.Text.Encoding.Default.GetString(msg);
                // Error text is read and thrown the same way as in ExecuteNonQuery, with the same
                // [E34501] prefix.
                throw new Exception("[E34501]:System.CommandExecuteException:sqlexecure err: " + m_error);
            }
            else
            {
                // Codes without a case here (TYPE_NUM, the time, interval and string types among
                // them) fall to the default and come back as trimmed text.
                switch ((int)XGType)
                {
                    case TYPE_EMPTY://empty
                        // TYPE_EMPTY gives null, while TYPE_NULL gives DBNull.Value, so callers
                        // can tell "no row" from "a NULL value".
                        return (null);
                    case TYPE_NULL:
                        return (System.DBNull.Value);
                    case TYPE_BOOL://bool:
                        {
                            // Only the text "F" is false; any other text, including an empty one,
                            // is true.
                            if (System.Text.Encoding.Default.GetString(re_val).TrimEnd('\0') == "F")
                                return (false);
                            else
                                return (true);
                        }
                    // One-byte integers are returned as short, the same type as TYPE_I2.
                    case TYPE_I1://i1
                        {
                            // short.Parse follows the current culture and throws FormatException
                            // if the text is not an integer.
                            return (short.Parse(System.Text.Encoding.Default.GetString(re_val).TrimEnd('\0')));
                        }
                    case TYPE_I2://i2
                        {
                            return (short.Parse(System.Text.Encoding.Default.GetString(re_val).TrimEnd('\0')));
                        }
                    case TYPE_I4://i4
                        {
                            return (int.Parse(System.Text.Encoding.Default.GetString(re_val).TrimEnd('\0')));
                        }
                    case TYPE_I8://i8
                        {
                            return (long.Parse(System.Text.Encoding.Default.GetString(re_val).TrimEnd('\0')));
                        }
                    case TYPE_R4://r4
                        {
                            // The server writes a '.' decimal separator whatever the culture.
                            return (float.Parse(System.Text.Encoding.Default.GetString(re_val).TrimEnd('\0'), System.Globalization.CultureInfo.InvariantCulture));
                        }
                    case TYPE_R8://r8
                        {
                            return (double.Parse(System.Text.Encoding.Default.GetString(re_val).TrimEnd('\0'), System.Globalization.CultureInfo.InvariantCulture));
                        }
                    case TYPE_DATE://date
                        {
                            // DateTime.Parse uses the current culture, so how the server's date
                            // text is read depends on that culture. TYPE_DATE and TYPE_DATETIME
                            // are handled the same way.
                            return (DateTime.Parse(System.Text.Encoding.Default.GetString(re_val).TrimEnd('\0')));
                        }
                    case TYPE_DATETIME://datetime
                        {
                            return (DateTime.Parse(System.Text.Encoding.Default.GetString(re_val).TrimEnd('\0')));
                        }
                    default:
                        {
                            // Example: "abc" followed by 3997 zero bytes returns "abc".
                            return (System.Text.Encoding.Default.GetString(re_val).TrimEnd('\0'));
                        }
                }
            }
        }

        /// <summary>
        /// Opens one reader per command. StoredProcedure returns a reader over ref cursors,
        /// TableDirect selects the whole table, and text runs with the same parameter rules as
        /// ExecuteNonQuery, optionally through a server cursor. Closing the reader clears
        /// m_reader_on, which allows the next call.
        /// </summary>
        public XGDataReader ExecuteReader()
        {
            XGDataReader Resulter;
            IntPtr Result_Ptr = IntPtr.Zero;
            int Field_num = 0;
            long Rows = 0;
            int Affect_Num = 0;
            if (Connection.state == 1)
            {
                this.connp = Connection.pconn;
            }
            else
                throw new Exception("[E34301]:System.InValidConnectionException:指定的连接无效或者尚未打开");
            // The flag stays set until the reader raises close_sign_event, so a second call while
            // a reader is open throws and runs nothing.
            if (m_reader_on)
            {
                throw new Exception("System.CommandExecuteReaderException:here is a reader already Opened ");
            }
            int retcode = 0;
            // Procedures return before parameter binding and before the server-cursor logic;
            // Use_Server_Cursor is neither applied nor reset for them.
            if (CommandType == CommandType.StoredProcedure)
                return exec_procedure2reader();
            if (CommandType == CommandType.TableDirect)
            {
                // The table name is appended unquoted, e.g. "select * from orders". Parameters and
                // Use_Server_Cursor are not applied in this mode.
                string sql_cmd = "select * from " + CommandText;
                retcode = execute_with_DataReader(ref connp, sql_cmd, out Result_Ptr, ref Field_num, ref Rows, ref Affect_Num);
                if (retcode < 0)
                {
                    string m_error = "执行错误";
                    byte[] err = new byte[512];
                    int err_len = 0;
                    get_conn_error(ref connp, ref err[0], ref err_len);
                    byte[] msg = new byte[err_len];
                    System.Array.Copy(err, msg, err_len);
                    m_error = System.Text.Encoding.Default.GetString(msg);
                    throw new Exception("System.CommandExecuteException:sqlexecure err: " + m_error);
                }
                // TableDirect results always report -1 affected rows, whatever the native call
                // set.
                Affect_Num = -1;
                Resulter = new XGDataReader(Field_num, Affect_Num, Rows, Result_Ptr);
                m_use_server_cursor = false;
                m_server_cursorname = null;
                m_reader_on = true;

                // The subscription is how the reader reports that it closed; Close_signed_reader
                // then clears m_reader_on.
                Resulter.close_sign_event += new Close_Reader_Sign(Close_signed_reader);
                return (Resulter);
            }

            // Parameters count only when the text has placeholders that Judge_withParam
            // recognises.
            int p_num = Parameters.Count;
            if (!(Judge_withParam(this.cmdText)))
                p_num = 0;
            if (p_num != 0)
            {
                int[] param_sz = new int[p_num];
                object[] tmp_params_list = new object[p_num];
                byte[][] params_list = new byte[p_num][];
                int bind_ret = judge_sqlparams(CommandText, p_num);
                int[] rlen_params = new int[p_num];
                if (2 == bind_ret)
                {
                    BindParams_By_Pos(this.connp, this.Parameters, params_list, param_sz);
                }
                else if (3 == bind_ret)
                {
                    BindParams_By_Names(this.connp, this.Parameters, params_list, rlen_params, param_sz);
                }
                // Without a server cursor, the native call returns the result with its field, row
                // and affected counts.
                if (m_use_server_cursor == false)
                {
                    retcode = execute_with_DataReader(ref connp, CommandText, out Result_Ptr, ref Field_num, ref Rows, ref Affect_Num);
                }
                else
                {
                    // The lowered text must contain "select" followed by a space; "select\n*"
                    // would not match and throws [E34850].
                    if (CommandText.ToLower().Contains("select "))
                    {
                        // A fresh cursor name is taken from the connection and registered with
                        // Add_ServerCursor after the call, so the connection records every cursor
                        // that was opened.
                        string tmp_name = this.Connection.Get_ServerCursor();
                        retcode = execute_with_ServerCursor_DataReader(ref connp, CommandText, tmp_name, out Result_Ptr, ref Field_num, ref Rows, ref Affect_Num);
                        m_server_cursorname = tmp_name;
                        // Server-cursor readers always report -1 affected rows.
                        Affect_Num = -1;
                        m_Conn.Add_ServerCursor(tmp_name);
                    }
                    else
                        throw new Exception("[E34850]:System.CommandExecuteException:only select cmd can use server_cursor");
                }
            }
            else
            {
                if (m_use_server_cursor == false)
                {
                    retcode = execute_with_DataReader(ref connp, CommandText, out Result_Ptr, ref Field_num, ref Rows, ref Affect_Num);
                }
                else
                {
                    if (CommandText.ToLower().Contains("select "))
                    {
                        string tmp_name = this.Connection.Get_ServerCursor();
                        retcode = execute_with_ServerCursor_DataReader(ref connp, CommandText, tmp_name, out Result_Ptr, ref Field_num, ref Rows, ref Affect_Num);
                        m_server_cursorname = tmp_name;
                        Affect_Num = -1;
                        m_Conn.Add_ServerCursor(tmp_name);
                    }
                    else
                        throw new Exception("[E34850]:System.CommandExecuteException:only select cmd can use server_cursor");
                }
            }
            // The error check runs after either branch, so a failed cursor open also throws
            // [E34501].
            if (retcode < 0)
            {
                string m_error = "执行错误";
                byte[] err = new byte[512];
                int err_len = 0;
                get_conn_error(ref connp, ref err[0], ref err_len);
                byte[] msg = new byte[err_len];
                System.Array.Copy(err, msg, err_len);
                m_error = System.Text.Encoding.Default.GetString(msg);
                throw new Exception("[E34501]:System.CommandExecuteException:sqlexecure err: " + m_error);
            }
            Resulter = new XGDataReader(Field_num, Affect_Num, Rows, Result_Ptr);
            // Only a server-cursor reader receives the connection and the cursor name, which it
            // uses to keep reading through that cursor.
            if (m_use_server_cursor && m_server_cursorname != null)
                Resulter.setServerCursor(this.m_Conn, this.m_server_cursorname);
            // The flags are reset after every reader is handed out, so the next reader defaults to
            // a client-side result.
            m_use_server_cursor = false;
            m_server_cursorname = null;
            m_reader_on = true;
            Resulter.close_sign_event += new Close_Reader_Sign(Close_signed_reader);
            return (Resulter);
        }

        /// <summary>
        /// Same as ExecuteReader() plus CommandBehavior support. Only CloseConnection is checked;
        /// it ties the reader to the connection through setReader_LnConn_. Other flags such as
        /// SingleRow or SchemaOnly have no effect.
        /// </summary>
        public XGDataReader ExecuteReader(CommandBehavior behavi)
        {
            XGDataReader Resulter;
            IntPtr Result_Ptr = IntPtr.Zero;
            int Field_num = 0;
            long RowCount = 0;
            int Affected_Num = 0;
            if (Connection.state == 1)
            {
                this.connp = Connection.pconn;
            }
            else
                throw new Exception("[E34301]:System.InValidConnectionException:指定的连接无效或者尚未打开");
            if (m_reader_on)
            {
                throw new Exception("[E34502]:System.CommandExecuteReaderException:here is a reader already Opened ");
            }
            int retcode = 0;
            if (CommandType == CommandType.StoredProcedure)
                return exec_procedure2reader();
            if (CommandType == CommandType.TableDirect)
            {
                string sql_cmd = "select * from " + CommandText;
                retcode = execute_with_DataReader(ref connp, sql_cmd, out Result_Ptr, ref Field_num, ref RowCount, ref Affected_Num);
                if (retcode < 0)
                {
                    string m_error = "执行错误";
                    byte[] err = new byte[512];
                    int err_len = 0;
                    get_conn_error(ref connp, ref err[0], ref err_len);
                    byte[] msg = new byte[err_len];
                    System.Array.Copy(err, msg, err_len);
                    m_error = System.Text.Encoding.Default.GetString(msg);
                    throw new Exception("[E34501]:System.CommandExecuteException:sqlexecure err: " + m_error);
                }
                Affected_Num = -1;
                Resulter = new XGDataReader(Field_num, Affected_Num, RowCount, Result_Ptr);
                // Bitwise test, so CloseConnection is honoured even when combined with other
                // flags.
                if ((behavi & CommandBehavior.CloseConnection) == CommandBehavior.CloseConnection)
                    retcode = Resulter.setReader_LnConn_(this.m_Conn, true);
                m_use_server_cursor = false;
                m_server_cursorname = null;
                m_reader_on = true;
                Resulter.close_sign_event += new Close_Reader_Sign(Close_signed_reader);
                return (Resulter);
            }

            int p_num = Parameters.Count;
            if (!(Judge_withParam(this.cmdText)))
                p_num = 0;
            if (p_num != 0)
            {
                int[] param_sz = new int[p_num];
                object[] tmp_params_list = new object[p_num];
                byte[][] params_list = new byte[p_num][];
                int bind_ret = judge_sqlparams(CommandText, p_num);
                int[] rlen_params = new int[p_num];
                if (2 == bind_ret)
                {
                    BindParams_By_Pos(this.connp, this.Parameters, params_list, param_sz);
                }
                else if (3 == bind_ret)
                {
                    BindParams_By_Names(this.connp, this.Parameters, params_list, rlen_params, param_sz);
                }
                if (m_use_server_cursor == false)
                {
                    retcode = execute_with_DataReader(ref connp, CommandText, out Result_Ptr, ref Field_num, ref RowCount, ref Affected_Num);
                }
                else
                {
                    if (CommandText.ToLower().Contains("select "))
                    {
                        string tmp_name = this.Connection.Get_ServerCursor();
                        retcode = execute_with_ServerCursor_DataReader(ref connp, CommandText, tmp_name, out Result_Ptr, ref Field_num, ref RowCount, ref Affected_Num);
                        m_server_cursorname = tmp_name;
                        Affected_Num = -1;
                        m_Conn.Add_ServerCursor(tmp_name);
                    }
                    else
                        throw new Exception("[E34850]:System.CommandExecuteException:only select cmd can use server_cursor");
                }
            }
            else
            {
                if (m_use_server_cursor == false)
                {
                    retcode = execute_with_DataReader(ref connp, CommandText, out Result_Ptr, ref Field_num, ref RowCount, ref Affected_Num);

                }
                else
                {
                    if (CommandText.ToLower().Contains("select "))
                    {
                        string tmp_name = this.Connection.Get_ServerCursor();
                        retcode = execute_with_ServerCursor_DataReader(ref connp, CommandText, tmp_name, out Result_Ptr, ref Field_num, ref RowCount, ref Affected_Num);
                        m_server_cursorname = tmp_name;
                        Affected_Num = -1;
                        m_Conn.Add_ServerCursor(tmp_name);
                    }
                    else
                        throw new Exception("[E34850]:System.CommandExecuteException:only select cmd can use server_cursor");
                }
            }
            if (retcode < 0)
            {
                string m_error = "执行错误";
                byte[] err = new byte[512];
                int err_len = 0;
                get_conn_error(ref connp, ref err[0], ref err_len);
                byte[] msg = new byte[err_len];
                System.Array.Copy(err, msg, err_len);
                m_error = System.Text.Encoding.Default.GetString(msg);
                throw new Exception("[E34501]:System.CommandExecuteException:sqlexecure err: " + m_error);
            }
            Resulter = new XGDataReader(Field_num, Affected_Num, RowCount, Result_Ptr);
            // The server cursor is attached before the connection link, the same order as on the
            // TableDirect path.
            if (m_use_server_cursor && m_server_cursorname != null)
                Resulter.setServerCursor(this.m_Conn, this.m_server_cursorname);
            if ((behavi & CommandBehavior.CloseConnection) == CommandBehavior.CloseConnection)
                retcode = Resulter.setReader_LnConn_(this.m_Conn, true);
            m_use_server_cursor = false;
            m_server_cursorname = null;
            m_reader_on = true;
            Resulter.close_sign_event += new Close_Reader_Sign(Close_signed_reader);
            return (Resulter);
        }

        /// <summary>
        /// Handler for the reader's close_sign_event. It only clears the flag; the reader itself
        /// handles its result and cursor.
        /// </summary>
        private void Close_signed_reader()
        {
            m_reader_on = false;
            return;
        }

        /// <summary>
        /// Copies text and connection. The parameter collection is the same instance, not a copy,
        /// so adding to one clone's Parameters affects the other. CommandType is copied; the
        /// transaction and the cursor settings are not.
        /// </summary>
        public object Clone()
        {
            // Starts from the default constructor, so the clone's server-cursor flag is false and
            // it has no transaction.
            XGCommand ncommand;
            ncommand = new XGCommand();
            ncommand.CommandText = this.CommandText;
            ncommand.CommandType = this.CommandType;
            ncommand.Connection = this.Connection;
            ncommand.Parameters = this.Parameters;
            return (ncommand);
        }

        #endregion

        /// <summary>
        /// The last Judge_sqltype result; it is set only on the array-bound path of
        /// ExecuteNonQuery.
        /// </summary>
        private int cmdtype = 0;
        /// <summary>
        /// A copy of Connection.pconn, refreshed at the start of each public method and passed by
        /// ref to every native call.
        /// </summary>
        private IntPtr connp;
        /// <summary>
        /// The connection behind both Connection and DbConnection.
        /// </summary>
        private XGConnection m_Conn;
        /// <summary>
        /// cursor_num holds the number of this command's last prepared name, taken from the
        /// connection's count.
        /// </summary>
        private int cursor_num;
        /// <summary>
        /// Starts as "", so the checks for null or empty text reject a command that never had its
        /// text set.
        /// </summary>
        private string cmdText = "";
        private bool m_use_server_cursor;
        /// <summary>
        /// Set on the server-cursor path of ExecuteReader and cleared to null once the name has
        /// been handed to the reader.
        /// </summary>
        private string m_server_cursorname;
        /// <summary>
        /// The name of the statement made by Prepare, such as "STC3", which release_prepared
        /// deallocates.
        /// </summary>
        private string prepare_name = "";
        /// <summary>
        /// True from the moment a reader is returned until that reader raises close_sign_event.
        /// </summary>
        private bool m_reader_on;
        private CommandType m_cmd_type = CommandType.Text;
        private XGTransaction m_trans;
        /// <summary>
        /// True only between a successful Prepare and the next release_prepared.
        /// </summary>
        private bool use_prepare;

        /// <summary>
        /// Type codes returned by the native side in ExecuteScalar's XGtype.
        /// </summary>
        public const int TYPE_EMPTY = 0;
        /// <summary>
        /// ExecuteScalar returns DBNull.Value for this code.
        /// </summary>
        public const int TYPE_NULL = 1;
        public const int TYPE_BOOL = 2;
        public const int TYPE_I1 = 3;
        public const int TYPE_I2 = 4;
        public const int TYPE_I4 = 5;
        public const int TYPE_I8 = 6;
        /// <summary>
        /// Has no case in ExecuteScalar, so a numeric value comes back as its text.
        /// </summary>
        public const int TYPE_NUM = 7;
        public const int TYPE_R4 = 8;
        public const int TYPE_R8 = 9;
        public const int TYPE_DATE = 10;
        /// <summary>
        /// TIME, TIME_TZ and DATETIME_TZ also fall to the default case of ExecuteScalar and are
        /// returned as text.
        /// </summary>
        public const int TYPE_TIME = 11;
        public const int TYPE_TIME_TZ = 12;
        public const int TYPE_DATETIME = 13;
        public const int TYPE_DATETIME_TZ = 14;
        /// <summary>
        /// None of the interval codes has a case in ExecuteScalar; their values are returned as
        /// text.
        /// </summary>
        public const int TYPE_INTERVAL_Y = 15;
        public const int TYPE_INTERVAL_Y2M = 16;
        public const int TYPE_INTERVAL_M = 17;
        public const int TYPE_INTERVAL_D = 18;
        public const int TYPE_INTERVAL_D2H = 19;
        public const int TYPE_INTERVAL_H = 20;
        public const int TYPE_INTERVAL_D2M = 21;
        public const int TYPE_INTERVAL_H2M = 22;
        public const int TYPE_INTERVAL_MI = 23;
        public const int TYPE_INTERVAL_D2S = 24;
        public const int TYPE_INTERVAL_H2S = 25;
        public const int TYPE_INTERVAL_M2S = 26;
        public const int TYPE_INTERVAL_S = 27;
        public const int TYPE_ROWVER = 28;
        public const int TYPE_GUID = 29;
        public const int TYPE_CHAR = 30;
        public const int TYPE_NCHAR = 31;
        public const int TYPE_CLOB = 32;
        public const int TYPE_BINARY = 33;
        public const int TYPE_BLOB = 34;
        public const int TYPE_GEOM = 35;
        public const int TYPE_BLOB_I = 40;
        public const int TYPE_BLOB_S = 41;
        public const int TYPE_BLOB_M = 42;
        public const int TYPE_BLOB_OM = 43;
        public const int TYPE_STREAM = 44;
        public const int TYPE_ROWID = 45;
        public const int TYPE_SIBLING = 46;
        public const int TYPE_JSON = 47;
        public const int TYPE_POINT = 48;
        public const int TYPE_LSEG = 49;
        public const int TYPE_LINE = 50;
        public const int TYPE_BOX = 51;
        public const int TYPE_PATH = 52;
        public const int TYPE_POLYGON = 53;
        public const int TYPE_CIRCLE = 54;
        public const int TYPE_GEOMETRY = 55;
        public const int TYPE_GEOGRAPHY = 56;
        public const int TYPE_BOX2D = 57;
        public const int TYPE_BOX3D = 58;
        public const int TYPE_SPHEROID = 59;
        public const int TYPE_RASTER = 60;        
        /// <summary>
        /// There are no constants for codes 61 to 63.
        /// </summary>
        public const int TYPE_XML = 64;
        public const int TYPE_MAX_SYS = 65;
        /// <summary>
        /// TYPE_BLADE_BEGIN and TYPE_BLADE_END bound a numeric range of codes rather than naming
        /// one type.
        /// </summary>
        public const int TYPE_BLADE_BEGIN = 101;
        public const int TYPE_BLADE_END = 1000;
        public const int TYPE_OBJECT = 1001;
        public const int TYPE_REFROW = 1002;
        public const int TYPE_RECORD = 1003;
        public const int TYPE_VARRAY = 1004;
        public const int TYPE_TABLE = 1005;
        public const int TYPE_ITABLE = 1006;
        public const int TYPE_CURSOR = 1007;
        public const int TYPE_REFCUR = 1008;
        public const int TYPE_ROWTYPE = 1009;
        public const int TYPE_COLTYPE = 1010;
        public const int TYPE_CUR_REC = 1011;
        public const int TYPE_PARAM = 1012;

        /// <summary>
        /// A public field, so callers can replace the collection. Clone makes two commands share
        /// one collection instance.
        /// </summary>
        public XGParameterCollection Parameters;

        /// <summary>
        /// Number of rows in each array-bound parameter; 0 means single values. ExecuteNonQuery
        /// resets it to 0 after every batch call.
        /// </summary>
        public int ArrayBindCount;

        /// <summary>
        /// The explicit cast throws InvalidCastException for any transaction that is not an
        /// XGTransaction; null passes through.
        /// </summary>
        protected override System.Data.Common.DbTransaction DbTransaction
        {
            get
            {
                return this.Transaction;
            }
            set
            {
                Transaction = ((XGTransaction)(value));
            }
        }

        /// <summary>
        /// Cast like DbTransaction: only an XGConnection or null can be assigned.
        /// </summary>
        protected override DbConnection DbConnection
        {
            get
            {
                return this.m_Conn;
            }
            set
            {
                this.m_Conn = ((XGConnection)(value));
            }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get
            {
                return this.Parameters;
            }
        }

        protected override DbParameter CreateDbParameter()
        {
            return new XGParameters();
        }

        /// <summary>
        /// Lets DbCommand.ExecuteReader and the other DbCommand entry points reach the typed
        /// ExecuteReader overload.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return this.ExecuteReader(behavior);
        }


        /// <summary>
        /// Runs a procedure and returns a reader over the ref cursors it hands back. Every
        /// parameter is bound by name. After the run, only RefCursor outputs are accepted: a
        /// non-cursor output with nothing returned becomes DBNull, and any other non-cursor output,
        /// including every VarChar or Char one, throws [E34702].
        /// </summary>
        private XGDataReader exec_procedure2reader()
        {
            int retcode = 0;
            int num2 = 0;
            if (CommandText.Equals(""))
            {
                // Empty text returns null without running anything, and m_reader_on stays
                // unchanged.
                return null;
            }
            string sqlstring = CommandText;
            int p_num = Parameters.Count;
            // Example: parameters a (Input) then b (Output) give "execute proc ( :a,:b)"; with no
            // parameters the text is "execute proc ( )".
            string cmd_string = "execute " + sqlstring + " ( ";
            object[] paramlist = new object[p_num];
            byte[][] param_list_Byte = new byte[p_num][];
            string[] param_name_list = new string[p_num];
            int[] param_inout_list = new int[p_num];
            int[] param_rlen_list = new int[p_num];
            int[] param_rt_code = new int[p_num];
            // The capacity in bytes that the name bind is told about; it is set anew in each type
            // case.
            int ObbenexCharN1 = 0;
            if (Parameters.Count == 0)
            {
                cmd_string += ")";
            }
            for (int idx = 0; idx < Parameters.Count; idx++)
            {
                paramlist[idx] = (Parameters.m_paramlist[idx]);
                XGParameters parm_ = (XGParameters)paramlist[idx];
                param_name_list[idx] = parm_.ParameterName;
                // A ReturnValue parameter is left out of the argument list only when it is the
                // last one; in that case the list is just closed, e.g. "execute f ( :a)".
                if ((parm_.Direction == ParameterDirection.ReturnValue) && (idx == (Parameters.Count - 1)))
                    cmd_string += ")";
                else if (idx < (Parameters.Count - 1))
                {
                    if (idx > 0)
                        cmd_string += ",";
                    cmd_string = cmd_string + ":" + param_name_list[idx];
                }
                else
                {
                    if (idx > 0)
                        cmd_string += ",";
                    cmd_string = cmd_string + ":" + param_name_list[idx] + ")";
                }
                // The direction goes to the native side as the ParameterDirection number: Input 1,
                // Output 2, InputOutput 3, ReturnValue 6.
                param_inout_list[idx] = (int)parm_.Direction;
                object tmp = parm_.Value;
                XGDbType tmp_type;
                // With no value the declared m_DbType decides the case; otherwise
                // Common_.turn_SiglDbtype2ObbenexDbType combines the value's runtime type with
                // m_DbType.
                if (tmp == null)
                    tmp_type = parm_.m_DbType;
                else
                    tmp_type = Common_.turn_SiglDbtype2ObbenexDbType(tmp.GetType(), parm_.m_DbType);
                switch (tmp_type)
                {
                    case XGDbType.Empty://empty
                        {
                            // An input with no value gets a 2-byte zero buffer with length 1; an
                            // Output gets 4 empty bytes with length 0. The bind is told 4 bytes in
                            // every case.
                            if (parm_.Direction == ParameterDirection.Input)
                            {
                                param_list_Byte[idx] = new byte[2];
                                param_rlen_list[idx] = 1;
                            }
                            else if (parm_.Direction == ParameterDirection.InputOutput)
                            {
                                param_list_Byte[idx] = new byte[2];
                                param_rlen_list[idx] = 1;
                            }
                            else
                            {
                                param_list_Byte[idx] = new byte[4];
                                param_rlen_list[idx] = 0;
                            }
                            ObbenexCharN1 = 4;
                            retcode = XGCSBindParamByName(ref connp, param_name_list[idx], param_inout_list[idx], tmp_type, ref param_list_Byte[idx][0], ObbenexCharN1, ref param_rt_code[idx], ref param_rlen_list[idx]);
                        }
                        break;
                    case XGDbType.Int://int
                        {
                            if (parm_.Direction == ParameterDirection.Input)
                            {
                                // Unboxing throws InvalidCastException if Value is not a boxed
                                // int, e.g. a long, so the type is checked before any bind is
                                // made.
                                var _tmp_m = (int)Parameters.m_paramlist[idx].Value;
                                param_list_Byte[idx] = BitConverter.GetBytes((int)Parameters.m_paramlist[idx].Value);
                                param_rlen_list[idx] = 4;
                            }
                            else if (parm_.Direction == ParameterDirection.InputOutput)
                            {
                                // An int value whose parameter is declared BigInt gets an 8-byte
                                // buffer, with the int in the first 4 bytes, so an 8-byte reply
                                // fits.
                                if (parm_.m_DbType == XGDbType.BigInt)
                                {
                                    var _tmp_m = (int)Parameters.m_paramlist[idx].Value;
                                    byte[] tmp_val1 = BitConverter.GetBytes((int)Parameters.m_paramlist[idx].Value);
                                    param_rlen_list[idx] = 4;
                                    param_list_Byte[idx] = new byte[8];
                                    tmp_val1.CopyTo(param_list_Byte[idx], 0);
                                }
                                else
                                {
                                    var _tmp_m = (int)Parameters.m_paramlist[idx].Value;
                                    param_list_Byte[idx] = BitConverter.GetBytes((int)Parameters.m_paramlist[idx].Value);
                                    param_rlen_list[idx] = 4;
                                }
                            }
                            else
                            {
                                // Output buffers follow the declared type: 8 bytes for BigInt and
                                // 4 otherwise, with length 0 because no data goes in.
                                if (parm_.m_DbType == XGDbType.BigInt)
                                {
                                    param_list_Byte[idx] = new byte[8];
                                }
                                else
                                    param_list_Byte[idx] = new byte[4];
                                param_rlen_list[idx] = 0;
                            }
                            // The capacity told to the bind matches the buffer sizes above: 8 for
                            // a declared BigInt, else 4.
                            if (parm_.m_DbType == XGDbType.BigInt)
                            {
                                ObbenexCharN1 = 8;
                            }
                            else
                            {
                                ObbenexCharN1 = 4;
                            }
                            retcode = XGCSBindParamByName(ref connp, param_name_list[idx], param_inout_list[idx], tmp_type, ref param_list_Byte[idx][0], ObbenexCharN1, ref param_rt_code[idx], ref param_rlen_list[idx]);
                        }
                        break;
                    case XGDbType.BigInt://long
                        {
                            // Value must be a boxed long; Input and InputOutput both send the 8
                            // bytes with length 8.
                            if (parm_.Direction == ParameterDirection.Input)
                            {
                                long long_tmp_val = (long)Parameters.m_paramlist[idx].Value;
                                param_list_Byte[idx] = BitConverter.GetBytes(long_tmp_val);
                                param_rlen_list[idx] = 8;
                            }
                            else if (parm_.Direction == ParameterDirection.InputOutput)
                            {
                                long long_tmp_val = (long)Parameters.m_paramlist[idx].Value;
                                param_list_Byte[idx] = BitConverter.GetBytes(long_tmp_val);
                                param_rlen_list[idx] = 8;
                            }
                            else
                            {
                                param_list_Byte[idx] = new byte[8];
                                param_rlen_list[idx] = 0;
                            }
                            ObbenexCharN1 = 8;
                            retcode = XGCSBindParamByName(ref connp, param_name_list[idx], param_inout_list[idx], tmp_type, ref param_list_Byte[idx][0], ObbenexCharN1, ref param_rt_code[idx], ref param_rlen_list[idx]);
                        }
                        break;
                    case XGDbType.Double://double
                        {
                            // Value must be a boxed double; the 8 IEEE bytes are sent with length
                            // 8.
                            if (parm_.Direction == ParameterDirection.Input)
                            {
                                double double_tmp_val = (double)Parameters.m_paramlist[idx].Value;
                                param_list_Byte[idx] = BitConverter.GetBytes(double_tmp_val);
                                param_rlen_list[idx] = 8;
                            }
                            else if (parm_.Direction == ParameterDirection.InputOutput)
                            {
                                double double_tmp_val = (double)Parameters.m_paramlist[idx].Value;
                                param_list_Byte[idx] = BitConverter.GetBytes(double_tmp_val);
                                param_rlen_list[idx] = 8;
                            }
                            else
                            {
                                param_list_Byte[idx] = new byte[8];
                                param_rlen_list[idx] = 0;
                            }
                            ObbenexCharN1 = 8;
                            retcode = XGCSBindParamByName(ref connp, param_name_list[idx], param_inout_list[idx], tmp_type, ref param_list_Byte[idx][0], ObbenexCharN1, ref param_rt_code[idx], ref param_rlen_list[idx]);
                        }
                        break;
                    case XGDbType.Date://date
                        {
                            if (parm_.Direction == ParameterDirection.Input)
                            {
                                DateTime Time_val = (DateTime)Parameters.m_paramlist[idx].Value;
                                // Example: a value one second after the epoch has Ticks
                                // 621355968010000000. Subtracting gives 10000000 ticks, and
                                // dividing by 10 gives 1000000 microseconds.
                                param_list_Byte[idx] = BitConverter.GetBytes((Time_val.Ticks - 621355968000000000L) / 10);
                                param_rlen_list[idx] = 8;
                            }
                            else if (parm_.Direction == ParameterDirection.InputOutput)
                            {
                                byte[] tmp_val1 = BitConverter.GetBytes((((DateTime)Parameters.m_paramlist[idx].Value).Ticks - 621355968000000000L) / 10);
                                // InputOutput dates use a 12-byte buffer with the 8-byte
                                // value at the start, so a longer reply fits.
                                param_list_Byte[idx] = new byte[12];
                                tmp_val1.CopyTo(param_list_Byte[idx], 0);
                                param_rlen_list[idx] = 8;
                            }
                            else
                            {
                                // Outputs get 12 empty bytes with length 0, matching the capacity
                                // passed below.
                                param_list_Byte[idx] = new byte[12];
                                param_rlen_list[idx] = 0;
                            }
                            ObbenexCharN1 = 12;
                            retcode = XGCSBindParamByName(ref connp, param_name_list[idx], param_inout_list[idx], tmp_type, ref param_list_Byte[idx][0], ObbenexCharN1, ref param_rt_code[idx], ref param_rlen_list[idx]);
                        }
                        break;
                    case XGDbType.DateTime://datetime
                        {
                            if (parm_.Direction == ParameterDirection.Input)
                            {
                                // Unlike exec_procedure, which takes Date as a string, this path
                                // expects a DateTime for both Date and DateTime.
                                DateTime Time_val = (DateTime)Parameters.m_paramlist[idx].Value;
                                param_list_Byte[idx] = BitConverter.GetBytes((Time_val.Ticks - 621355968000000000L) / 10);
                                param_rlen_list[idx] = 8;
                            }
                            else if (parm_.Direction == ParameterDirection.InputOutput)
                            {
                                // The buffer has the 12 bytes of room that the bind declares.
                                DateTime Time_val = (DateTime)Parameters.m_paramlist[idx].Value;
                                param_list_Byte[idx] = new byte[12];
                                BitConverter.GetBytes((Time_val.Ticks - 621355968000000000L) / 10).CopyTo(param_list_Byte[idx], 0);
                                param_rlen_list[idx] = 8;
                            }
                            else
                            {
                                param_list_Byte[idx] = new byte[12];
                                param_rlen_list[idx] = 0;
                            }
                            ObbenexCharN1 = 12;
                            retcode = XGCSBindParamByName(ref connp, param_name_list[idx], param_inout_list[idx], tmp_type, ref param_list_Byte[idx][0], ObbenexCharN1, ref param_rt_code[idx], ref param_rlen_list[idx]);
                        }
                        break;
                    case XGDbType.VarChar://varchar        
                    case XGDbType.Char://char        
                        {
                            // Input strings are sent as their Encoding.Default bytes, with the
                            // byte count as the length.
                            if (parm_.Direction == ParameterDirection.Input)
                            {
                                param_list_Byte[idx] = System.Text.Encoding.Default.GetBytes((string)Parameters.m_paramlist[idx].Value);
                                param_rlen_list[idx] = param_list_Byte[idx].Length;
                            }
                            else if (parm_.Direction == ParameterDirection.InputOutput)
                            {
                                // InputOutput strings grow to parm_.Size when that is larger than
                                // the value. Example: Size 50 with "abc" gives a 50-byte buffer
                                // with 3 bytes used. Otherwise the value's own bytes are the buffer.
                                int p_size = parm_.Size;
                                byte[] tmp_str_val = System.Text.Encoding.Default.GetBytes((string)Parameters.m_paramlist[idx].Value);
                                if (p_size > tmp_str_val.Length)
                                {
                                    param_list_Byte[idx] = new byte[p_size];
                                    tmp_str_val.CopyTo(param_list_Byte[idx], 0);
                                }
                                else
                                {
                                    p_size = tmp_str_val.Length;
                                    param_list_Byte[idx] = tmp_str_val;
                                }
                                param_rlen_list[idx] = tmp_str_val.Length;
                            }
                            else
                            {
                                // An Output string without a positive Size gets an 8000-byte
                                // buffer; Size 100 gives exactly 100 bytes.
                                int p_size = parm_.Size;
                                if (p_size <= 0)
                                {
                                    p_size = 8000;
                                }
                                param_list_Byte[idx] = new byte[p_size];
                                param_rlen_list[idx] = 0;
                            }
                            // The capacity is taken before the empty-value fix-up below, so an
                            // empty string is bound with capacity 0.
                            ObbenexCharN1 = param_list_Byte[idx].Length;
                            // An empty string produces a zero-length array, and indexing [0] on it
                            // for the native call would throw; a 2-byte zero buffer with length 1
                            // stands in for it.
                            if (param_list_Byte[idx].Length == 0)
                            {
                                param_rlen_list[idx] = 1;
                                param_list_Byte[idx] = new byte[2];
                            }
                            // Char values are bound with the VarChar type code.
                            retcode = XGCSBindParamByName(ref connp, param_name_list[idx], param_inout_list[idx], XGDbType.VarChar, ref param_list_Byte[idx][0], ObbenexCharN1, ref param_rt_code[idx], ref param_rlen_list[idx]);
                        }
                        break;
                    case XGDbType.RefCursor://refcursor     
                        {
                            // The 128-byte buffer receives the cursor name. This path allows
                            // Output, InputOutput and ReturnValue, while exec_procedure allows
                            // only Output and ReturnValue.
                            if (parm_.Direction == ParameterDirection.Output || parm_.Direction == ParameterDirection.InputOutput)
                            {
                                param_list_Byte[idx] = new byte[128];
                                param_rlen_list[idx] = 0;
                            }
                            else if (parm_.Direction == ParameterDirection.ReturnValue)
                            {
                                param_list_Byte[idx] = new byte[128];
                                param_rlen_list[idx] = 0;
                            }
                            else
                                throw new Exception("System.CommandExecuteException:ParameterDirection Error");
                            ObbenexCharN1 = param_list_Byte[idx].Length;
                            retcode = XGCSBindParamByName(ref connp, param_name_list[idx], param_inout_list[idx], XGDbType.RefCursor, ref param_list_Byte[idx][0], ObbenexCharN1, ref param_rt_code[idx], ref param_rlen_list[idx]);
                        }
                        break;
                    case XGDbType.Numeric://numeric   
                        {
                            if (parm_.Direction == ParameterDirection.Input)
                            {
                                // Numeric values must be strings here, and they are sent as text.
                                param_list_Byte[idx] = System.Text.Encoding.Default.GetBytes((string)Parameters.m_paramlist[idx].Value);
                                param_rlen_list[idx] = param_list_Byte[idx].Length;
                            }
                            else if (parm_.Direction == ParameterDirection.InputOutput)
                            {
                                int p_size = parm_.Size;
                                byte[] tmp_str_val = System.Text.Encoding.Default.GetBytes((string)Parameters.m_paramlist[idx].Value);
                                if (p_size > tmp_str_val.Length)
                                {
                                    param_list_Byte[idx] = new byte[p_size];
                                    tmp_str_val.CopyTo(param_list_Byte[idx], 0);
                                }
                                else
                                {
                                    p_size = tmp_str_val.Length;
                                    param_list_Byte[idx] = tmp_str_val;
                                }
                                param_rlen_list[idx] = tmp_str_val.Length;
                            }
                            else
                            {
                                // An Output numeric without a positive Size gets 42 bytes.
                                int p_size = parm_.Size;
                                if (p_size <= 0)
                                {
                                    p_size = 42;
                                }
                                param_list_Byte[idx] = new byte[p_size];
                                param_rlen_list[idx] = 0;
                            }
                            ObbenexCharN1 = param_list_Byte[idx].Length;
                            retcode = XGCSBindParamByName(ref connp, param_name_list[idx], param_inout_list[idx], tmp_type, ref param_list_Byte[idx][0], ObbenexCharN1, ref param_rt_code[idx], ref param_rlen_list[idx]);
                        }
                        break;
                    // An unhandled type stops the call before anything runs; exec_procedure only
                    // logs the same case and goes on.
                    default:
                        Console.WriteLine("Un expected datatype in params");
                        throw new Exception("System.CommandExecuteException:Parameter Un-Expected datatype Error");
                }
            }
            IntPtr cursor_addr = new IntPtr();
            // All parameters are bound at this point, and the byte buffers and length arrays are
            // still referenced by this method while the procedure runs.
            retcode = execute_procedure(ref connp, cmd_string, ref cursor_addr);
            if (retcode < 0)
            {
                // A return of -12 is reported as an output or return value that is too large for
                // its buffer. The loop names the first non-Input parameter whose returned length
                // exceeds its buffer size, or index 0 if none does.
                if (retcode == -12)
                {
                    string errmsg = "执行错误--执行的存储过程或包的输出参数或返回值超界\n";
                    int over_params_idx = 0;
                    for (int idx = 0; idx < Parameters.Count; idx++)
                    {
                        if (Parameters.m_paramlist[idx].Direction != ParameterDirection.Input)
                        {
                            if (param_list_Byte[idx].Length < param_rlen_list[idx])
                            {
                                over_params_idx = idx;
                                break;
                            }
                        }
                    }
                    errmsg = errmsg + " param " + over_params_idx.ToString() + " the return value Outof Memery";
                    throw new Exception("[E34501]:System.CommandExecuteException:sqlexecute err: " + errmsg);
                }
                else
                {
                    // Any other negative return reads the connection error in the same way as the
                    // text paths.
                    string m_error = "执行错误";
                    byte[] err = new byte[512];
                    int err_len = 0;
                    get_conn_error(ref connp, ref err[0], ref err_len);
                    byte[] msg = new byte[err_len];
                    System.Array.Copy(err, msg, err_len);
                    m_error = System.Text.Encoding.Default.GetString(msg);
                    throw new Exception("[E34501]:System.CommandExecuteException:sqlexecute err: " + m_error);
                }
            }
            List<object> ref_list = new List<object>();
            for (int idx = 0; idx < Parameters.Count; idx++)
            {
                XGParameters parm_ = (XGParameters)paramlist[idx];
                // Input parameters are skipped; only values that came back are read.
                if (parm_.Direction == ParameterDirection.ReturnValue || parm_.Direction == ParameterDirection.Output || parm_.Direction == ParameterDirection.InputOutput)
                {
                    object tmp = parm_.Value;
                    XGDbType tmp_type;
                    if (tmp == null)
                        tmp_type = parm_.m_DbType;
                    else
                        tmp_type = Common_.turn_SiglDbtype2ObbenexDbType(tmp.GetType(), parm_.m_DbType);
                    switch (tmp_type)
                    {
                        case XGDbType.VarChar:
                            break;
                        case XGDbType.Char:
                            break;
                        default:
                            // For every type except VarChar and Char, a returned length of 0 means
                            // NULL: the value becomes DBNull.Value and the parameter needs nothing
                            // more.
                            if (param_rlen_list[idx] == 0)
                            {
                                Parameters.m_paramlist[idx].Value = (object)System.DBNull.Value;
                                continue;
                            }
                            break;
                    }
                    switch (tmp_type)
                    {
                        case XGDbType.RefCursor://refcursor
                            {
                                // The returned length says how many bytes of the 128-byte buffer
                                // hold the cursor name; trailing zero bytes are trimmed after
                                // decoding.
                                int size = param_rlen_list[idx];
                                byte[] cursorname_byte = new byte[size];
                                System.Array.Copy(param_list_Byte[idx], 0, cursorname_byte, 0, size);
                                string cur_name = System.Text.Encoding.Default.GetString(cursorname_byte).TrimEnd('\0');
                                // The handle is read again from the connection for the cursor
                                // fetch instead of using connp.
                                IntPtr t_conn = m_Conn.pconn;
                                ref_cResult tmp_result_ = new ref_cResult();
                                IntPtr Result_Ptr;
                                int Field_num = 0;
                                long RowCount = 0;
                                // 200 is the cache size asked for; the native call may return a
                                // different value, and that value is stored in cached_num.
                                int cache_num = 200;
                                // A cursor that cannot be fetched gives no result to read.
                                if (execute_FetchRefCursor_Head(ref t_conn, cur_name, out Result_Ptr, ref Field_num, ref RowCount, ref cache_num) < 0)
                                {
                                    byte[] err = new byte[512];
                                    int err_len = 0;
                                    get_conn_error(ref t_conn, ref err[0], ref err_len);
                                    throw new Exception("[E34501]:System.CommandExecuteException:sqlexecute err: " + System.Text.Encoding.Default.GetString(err, 0, err_len));
                                }
                                // The connection records the cursor name, as with server cursors
                                // opened by ExecuteReader.
                                this.m_Conn.Add_ServerCursor(cur_name);
                                tmp_result_.m_Conn = m_Conn;
                                tmp_result_.Field_num = Field_num;
                                tmp_result_.cursorname = cur_name;
                                tmp_result_.Result_st = Result_Ptr;
                                tmp_result_.RowCount = RowCount;
                                tmp_result_.cached_num = cache_num;
                                ref_list.Add(tmp_result_);
                            }
                            break;
                        default:
                            throw new Exception("[E34702]:Un expected datatype in params");
                    }
                }

            }
            // The reader is built over the cursors in parameter order; num2 is their count.
            num2 = ref_list.Count;
            XGDataReader Resulter = new XGDataReader(this.m_Conn, ref_list, num2);
            m_reader_on = true;
            Resulter.close_sign_event += new Close_Reader_Sign(Close_signed_reader);
            return (Resulter);
        }

        /// <summary>
        /// Runs a procedure, binds every parameter by name, and after the run writes each output,
        /// InputOutput and ReturnValue result back into Parameters. It returns the native return
        /// value.
        /// </summary>
        private int exec_procedure()
        {
            int retcode = 0;
            if (CommandText.Equals(""))
            {
                // Empty text returns 0 without running anything.
                return 0;
            }
            string sqlstring = CommandText;
            int p_num = Parameters.Count;
            // The argument list is built the same way as in exec_procedure2reader: a trailing
            // ReturnValue is left out, and every other parameter becomes ":name".
            string cmd_string = "execute " + sqlstring + " ( ";
            object[] paramlist = new object[p_num];
            byte[][] param_list_Byte = new byte[p_num][];
            string[] param_name_list = new string[p_num];
            int[] param_inout_list = new int[p_num];
            int[] param_rlen_list = new int[p_num];
            int[] param_rt_code = new int[p_num];
            int ObbenexCharN1 = 0;
            if (Parameters.Count == 0)
            {
                cmd_string += ")";
            }
            for (int idx = 0; idx < Parameters.Count; idx++)
            {
                paramlist[idx] = (Parameters.m_paramlist[idx]);
                XGParameters parm_ = (XGParameters)paramlist[idx];
                param_name_list[idx] = parm_.ParameterName;
                if ((parm_.Direction == ParameterDirection.ReturnValue) && (idx == (Parameters.Count - 1)))
                    cmd_string += ")";
                else if (idx < (Parameters.Count - 1))
                {
                    if (idx > 0)
                        cmd_string += ",";
                    cmd_string = cmd_string + ":" + param_name_list[idx];
                }
                else
                {
                    if (idx > 0)
                        cmd_string += ",";
                    cmd_string = cmd_string + ":" + param_name_list[idx] + ")";
                }
                param_inout_list[idx] = (int)parm_.Direction;
                object tmp = parm_.Value;
                // Stays typeof(DBNull) when Value is null, so in the TinyInt case a null value is
                // not treated as an sbyte.
                Type tmp_type1 = typeof(System.DBNull);
                XGDbType tmp_type;
                if (tmp == null)
                    tmp_type = parm_.m_DbType;
                else
                {
                    tmp_type1 = tmp.GetType();
                    tmp_type = Common_.turn_SiglDbtype2ObbenexDbType(tmp_type1, parm_.m_DbType);
                }
                switch (tmp_type)
                {
                    case XGDbType.Empty://empty
                        {
                            if (parm_.Direction == ParameterDirection.Input)
                            {
                                param_list_Byte[idx] = new byte[2];
                                param_rlen_list[idx] = 1;
                            }
                            else if (parm_.Direction == ParameterDirection.InputOutput)
                            {
                                param_list_Byte[idx] = new byte[2];
                                param_rlen_list[idx] = 1;
                            }
                            else
                            {
                                param_list_Byte[idx] = new byte[4];
                                param_rlen_list[idx] = 0;
                            }
                            ObbenexCharN1 = 4;
                            retcode = XGCSBindParamByName(ref connp, param_name_list[idx], param_inout_list[idx], tmp_type, ref param_list_Byte[idx][0], ObbenexCharN1, ref param_rt_code[idx], ref param_rlen_list[idx]);
                        }
                        break;
                    case XGDbType.TinyInt://char
                        {
                            XGDbType ObbenexType = tmp_type;
                            if (parm_.Direction == ParameterDirection.Input)
                            {
                                // An sbyte is widened to a 2-byte short. Anything else is cast to
                                // char and bound as CharN1 instead of TinyInt. Example: sbyte -5
                                // gives bytes FB FF, and char 'A' gives 41 00.
                                if (tmp_type1.FullName == "System.SByte")
                                    param_list_Byte[idx] = BitConverter.GetBytes((short)(sbyte)Parameters.m_paramlist[idx].Value);
                                else
                                {
                                    param_list_Byte[idx] = BitConverter.GetBytes((char)Parameters.m_paramlist[idx].Value);
                                    ObbenexType = XGDbType.CharN1;
                                }
                                param_rlen_list[idx] = param_list_Byte[idx].Length;
                                // The length is overwritten with 1, so only the first of the two
                                // bytes is sent, e.g. FB for -5.
                                param_rlen_list[idx] = 1;
                            }
                            else if (parm_.Direction == ParameterDirection.InputOutput)
                            {
                                if (tmp_type1.FullName == "System.SByte")
                                    param_list_Byte[idx] = BitConverter.GetBytes((short)(sbyte)Parameters.m_paramlist[idx].Value);
                                else
                                {
                                    param_list_Byte[idx] = BitConverter.GetBytes((char)Parameters.m_paramlist[idx].Value);
                                    ObbenexType = XGDbType.CharN1;
                                }
                                param_rlen_list[idx] = param_list_Byte[idx].Length;
                                param_rlen_list[idx] = 1;
                            }
                            else
                            {
                                // Outputs get a 2-byte buffer with length 0; the reply is read
                                // back as a 2-byte char further down.
                                param_list_Byte[idx] = new byte[2];
                                param_rlen_list[idx] = 0;
                            }
                            ObbenexCharN1 = 2;
                            retcode = XGCSBindParamByName(ref connp, param_name_list[idx], param_inout_list[idx], ObbenexType, ref param_list_Byte[idx][0], ObbenexCharN1, ref param_rt_code[idx], ref param_rlen_list[idx]);
                        }
                        break;
                    case XGDbType.Bool://bool
                        {
                            if (parm_.Direction == ParameterDirection.Input)
                            {
                                // BitConverter writes a bool as 1 byte. The Output and InputOutput
                                // buffers are 4 bytes, and the returned value is read back as the
                                // character 'T' for true.
                                param_list_Byte[idx] = BitConverter.GetBytes((bool)Parameters.m_paramlist[idx].Value);
                                param_rlen_list[idx] = param_list_Byte[idx].Length;
                            }
                            else if (parm_.Direction == ParameterDirection.InputOutput)
                            {
                                param_list_Byte[idx] = new byte[4];
                                BitConverter.GetBytes((bool)Parameters.m_paramlist[idx].Value).CopyTo(param_list_Byte[idx], 0);
                                param_rlen_list[idx] = 1;
                            }
                            else
                            {
                                param_list_Byte[idx] = new byte[4];
                                param_rlen_list[idx] = 0;
                            }
                            ObbenexCharN1 = 4;
                            retcode = XGCSBindParamByName(ref connp, param_name_list[idx], param_inout_list[idx], tmp_type, ref param_list_Byte[idx][0], ObbenexCharN1, ref param_rt_code[idx], ref param_rlen_list[idx]);
                        }
                        break;
                    // Value must be a boxed short; all three directions use 2 bytes with capacity
                    // 2.
                    case XGDbType.SmallInt://short
                        {
                            if (parm_.Direction == ParameterDirection.Input)
                            {
                                param_list_Byte[idx] = BitConverter.GetBytes((short)Parameters.m_paramlist[idx].Value);
                                param_rlen_list[idx] = 2;
                            }
                            else if (parm_.Direction == ParameterDirection.InputOutput)
                            {
                                byte[] tmp_val1 = BitConverter.GetBytes((short)Parameters.m_paramlist[idx].Value);
                                param_rlen_list[idx] = 2;
                                param_list_Byte[idx] = new byte[2];
                                tmp_val1.CopyTo(param_list_Byte[idx], 0);
                            }
                            else
                            {
                                param_list_Byte[idx] = new byte[2];
                                param_rlen_list[idx] = 0;
                            }
                            ObbenexCharN1 = 2;
                            retcode = XGCSBindParamByName(ref connp, param_name_list[idx], param_inout_list[idx], tmp_type, ref param_list_Byte[idx][0], ObbenexCharN1, ref param_rt_code[idx], ref param_rlen_list[idx]);
                        }
                        break;
                    case XGDbType.Int://int
                        {
                            if (parm_.Direction == ParameterDirection.Input)
                            {
                                var _tmp_m = (int)Parameters.m_paramlist[idx].Value;
                                param_list_Byte[idx] = BitConverter.GetBytes((int)Parameters.m_paramlist[idx].Value);
                                param_rlen_list[idx] = 4;
                            }
                            else if (parm_.Direction == ParameterDirection.InputOutput)
                            {
                                // As in the reader path, an int value declared BigInt gets 8 bytes
                                // of room, so a long can come back; the read-back below then
                                // returns a long.
                                if (parm_.m_DbType == XGDbType.BigInt)
                                {
                                    var _tmp_m = (int)Parameters.m_paramlist[idx].Value;
                                    byte[] tmp_val1 = BitConverter.GetBytes((int)Parameters.m_paramlist[idx].Value);
                                    param_rlen_list[idx] = 4;
                                    param_list_Byte[idx] = new byte[8];
                                    tmp_val1.CopyTo(param_list_Byte[idx], 0);
                                }
                                else
                                {
                                    var _tmp_m = (int)Parameters.m_paramlist[idx].Value;
                                    param_list_Byte[idx] = BitConverter.GetBytes((int)Parameters.m_paramlist[idx].Value);
                                    param_rlen_list[idx] = 4;
                                }
                            }
                            else
                            {
                                if (parm_.m_DbType == XGDbType.BigInt)
                                {
                                    param_list_Byte[idx] = new byte[8];
                                }
                                else
                                    param_list_Byte[idx] = new byte[4];
                                param_rlen_list[idx] = 0;
                            }
                            if (parm_.m_DbType == XGDbType.BigInt)
                            {
                                ObbenexCharN1 = 8;
                            }
                            else
                            {
                                ObbenexCharN1 = 4;
                            }
                            retcode = XGCSBindParamByName(ref connp, param_name_list[idx], param_inout_list[idx], tmp_type, ref param_list_Byte[idx][0], ObbenexCharN1, ref param_rt_code[idx], ref param_rlen_list[idx]);
                        }
                        break;
                    // Value must be a boxed long; Input and InputOutput send 8 bytes.
                    case XGDbType.BigInt://long
                        {
                            if (parm_.Direction == ParameterDirection.Input)
                            {
                                long long_tmp_val = (long)Parameters.m_paramlist[idx].Value;
                                param_list_Byte[idx] = BitConverter.GetBytes(long_tmp_val);
                                param_rlen_list[idx] = 8;
                            }
                            else if (parm_.Direction == ParameterDirection.InputOutput)
                            {
                                long long_tmp_val = (long)Parameters.m_paramlist[idx].Value;
                                param_list_Byte[idx] = BitConverter.GetBytes(long_tmp_val);
                                param_rlen_list[idx] = 8;
                            }
                            else
                            {
                                param_list_Byte[idx] = new byte[8];
                                param_rlen_list[idx] = 0;
                            }
                            ObbenexCharN1 = 8;
                            retcode = XGCSBindParamByName(ref connp, param_name_list[idx], param_inout_list[idx], tmp_type, ref param_list_Byte[idx][0], ObbenexCharN1, ref param_rt_code[idx], ref param_rlen_list[idx]);
                        }
                        break;
                    // Value must be a boxed double; Output buffers are 8 empty bytes with length
                    // 0.
                    case XGDbType.Double://double
                        {
                            if (parm_.Direction == ParameterDirection.Input)
                            {
                                double double_tmp_val = (double)Parameters.m_paramlist[idx].Value;
                                param_list_Byte[idx] = BitConverter.GetBytes(double_tmp_val);
                                param_rlen_list[idx] = 8;
                            }
                            else if (parm_.Direction == ParameterDirection.InputOutput)
                            {
                                double double_tmp_val = (double)Parameters.m_paramlist[idx].Value;
                                param_list_Byte[idx] = BitConverter.GetBytes(double_tmp_val);
                                param_rlen_list[idx] = 8;
                            }
                            else
                            {
                                param_list_Byte[idx] = new byte[8];
                                param_rlen_list[idx] = 0;
                            }
                            ObbenexCharN1 = 8;
                            retcode = XGCSBindParamByName(ref connp, param_name_list[idx], param_inout_list[idx], tmp_type, ref param_list_Byte[idx][0], ObbenexCharN1, ref param_rt_code[idx], ref param_rlen_list[idx]);
                        }
                        break;
                    // Value must be a boxed float; all three directions use 4-byte buffers.
                    case XGDbType.Real://float
                        {
                            if (parm_.Direction == ParameterDirection.Input)
                            {
                                float float_tmp_val = (float)Parameters.m_paramlist[idx].Value;
                                param_list_Byte[idx] = BitConverter.GetBytes((float)float_tmp_val);
                                param_rlen_list[idx] = 4;
                            }
                            else if (parm_.Direction == ParameterDirection.InputOutput)
                            {
                                float float_tmp_val = (float)Parameters.m_paramlist[idx].Value;
                                param_list_Byte[idx] = BitConverter.GetBytes((float)float_tmp_val);
                                param_rlen_list[idx] = 4;
                            }
                            else
                            {
                                // Unlike the other numeric Output cases, the length here is 4
                                // rather than 0.
                                param_list_Byte[idx] = new byte[4];
                                param_rlen_list[idx] = 4;
                            }
                            ObbenexCharN1 = 4;
                            retcode = XGCSBindParamByName(ref connp, param_name_list[idx], param_inout_list[idx], tmp_type, ref param_list_Byte[idx][0], ObbenexCharN1, ref param_rt_code[idx], ref param_rlen_list[idx]);
                        }
                        break;
                    // In this method a Date value must be a string; it is sent as its
                    // Encoding.Default bytes with capacity 19.
                    case XGDbType.Date://date
                        {
                            if (parm_.Direction == ParameterDirection.Input)
                            {
                                param_list_Byte[idx] = System.Text.Encoding.Default.GetBytes((string)Parameters.m_paramlist[idx].Value);
                                param_rlen_list[idx] = param_list_Byte[idx].Length;
                            }
                            else if (parm_.Direction == ParameterDirection.InputOutput)
                            {
                                byte[] tmp_str_val = System.Text.Encoding.Default.GetBytes((string)Parameters.m_paramlist[idx].Value);
                                // 19-byte buffer. A date text longer than 19 bytes makes
                                // CopyTo throw.
                                param_list_Byte[idx] = new byte[19];
                                tmp_str_val.CopyTo(param_list_Byte[idx], 0);
                                param_rlen_list[idx] = tmp_str_val.Length;
                            }
                            else
                            {
                                param_list_Byte[idx] = new byte[19];
                                param_rlen_list[idx] = 0;
                            }
                            ObbenexCharN1 = 19;
                            retcode = XGCSBindParamByName(ref connp, param_name_list[idx], param_inout_list[idx], tmp_type, ref param_list_Byte[idx][0], ObbenexCharN1, ref param_rt_code[idx], ref param_rlen_list[idx]);
                        }
                        break;
                    // Time values are strings. Input sends the text; Output gets 12 empty bytes,
                    // and the bind is told 12 bytes.
                    case XGDbType.Time://time           
                        {
                            if (parm_.Direction == ParameterDirection.Input)
                            {
                                param_list_Byte[idx] = System.Text.Encoding.Default.GetBytes((string)Parameters.m_paramlist[idx].Value);
                                param_rlen_list[idx] = param_list_Byte[idx].Length;
                            }
                            else if (parm_.Direction == ParameterDirection.InputOutput)
                            {
                                byte[] tmp_str_val = System.Text.Encoding.Default.GetBytes((string)Parameters.m_paramlist[idx].Value);
                                param_list_Byte[idx] = new byte[19];
                                tmp_str_val.CopyTo(param_list_Byte[idx], 0);
                                param_rlen_list[idx] = tmp_str_val.Length;
                            }
                            else
                            {
                                param_list_Byte[idx] = new byte[12];
                                param_rlen_list[idx] = 0;
                            }
                            ObbenexCharN1 = 12;
                            retcode = XGCSBindParamByName(ref connp, param_name_list[idx], param_inout_list[idx], tmp_type, ref param_list_Byte[idx][0], ObbenexCharN1, ref param_rt_code[idx], ref param_rlen_list[idx]);
                        }
                        break;
                    // A DateTime is sent as microseconds since the epoch, using the same formula
                    // as the other paths.
                    case XGDbType.DateTime://datetime
                        {
                            if (parm_.Direction == ParameterDirection.Input)
                            {
                                DateTime Time_val = (DateTime)Parameters.m_paramlist[idx].Value;
                                param_list_Byte[idx] = BitConverter.GetBytes((Time_val.Ticks - 621355968000000000L) / 10);
                                param_rlen_list[idx] = 8;
                            }
                            else if (parm_.Direction == ParameterDirection.InputOutput)
                            {
                                DateTime Time_val = (DateTime)Parameters.m_paramlist[idx].Value;
                                // The value is placed in a 12-byte buffer, the room the bind declares,
                                // so that also a year/month/day reply to a Date fits.
                                if (parm_.m_DbType == XGDbType.Date)
                                {
                                    param_list_Byte[idx] = new byte[12];
                                    BitConverter.GetBytes((Time_val.Ticks - 621355968000000000L) / 10).CopyTo(param_list_Byte[idx], 0);
                                }
                                else
                                {
                                    param_list_Byte[idx] = new byte[12];
                                    BitConverter.GetBytes((Time_val.Ticks - 621355968000000000L) / 10).CopyTo(param_list_Byte[idx], 0);
                                }
                                param_rlen_list[idx] = 8;
                            }
                            else
                            {
                                param_list_Byte[idx] = new byte[12];
                                param_rlen_list[idx] = 0;
                            }
                            ObbenexCharN1 = 12;
                            retcode = XGCSBindParamByName(ref connp, param_name_list[idx], param_inout_list[idx], tmp_type, ref param_list_Byte[idx][0], ObbenexCharN1, ref param_rt_code[idx], ref param_rlen_list[idx]);
                        }
                        break;
                    // Same sizing as in the reader path: InputOutput widens to Size, Output
                    // defaults to 8000, and an empty value uses a 2-byte buffer.
                    case XGDbType.VarChar://varchar        
                    case XGDbType.Char://char        
                        {
                            if (parm_.Direction == ParameterDirection.Input)
                            {
                                param_list_Byte[idx] = System.Text.Encoding.Default.GetBytes((string)Parameters.m_paramlist[idx].Value);
                                param_rlen_list[idx] = param_list_Byte[idx].Length;
                            }
                            else if (parm_.Direction == ParameterDirection.InputOutput)
                            {
                                int p_size = parm_.Size;
                                byte[] tmp_str_val = System.Text.Encoding.Default.GetBytes((string)Parameters.m_paramlist[idx].Value);
                                if (p_size > tmp_str_val.Length)
                                {
                                    param_list_Byte[idx] = new byte[p_size];
                                    tmp_str_val.CopyTo(param_list_Byte[idx], 0);
                                }
                                else
                                {
                                    p_size = tmp_str_val.Length;
                                    param_list_Byte[idx] = tmp_str_val;
                                }
                                param_rlen_list[idx] = tmp_str_val.Length;
                            }
                            else
                            {
                                int p_size = parm_.Size;
                                if (p_size <= 0)
                                {
                                    p_size = 8000;
                                }
                                param_list_Byte[idx] = new byte[p_size];
                                param_rlen_list[idx] = 0;
                            }
                            ObbenexCharN1 = param_list_Byte[idx].Length;
                            if (param_list_Byte[idx].Length == 0)
                            {
                                param_rlen_list[idx] = 1;
                                param_list_Byte[idx] = new byte[2];
                            }
                            retcode = XGCSBindParamByName(ref connp, param_name_list[idx], param_inout_list[idx], XGDbType.VarChar, ref param_list_Byte[idx][0], ObbenexCharN1, ref param_rt_code[idx], ref param_rlen_list[idx]);
                        }
                        break;
                    // Only Output and ReturnValue are allowed here; an Input or InputOutput cursor
                    // throws with the parameter's name.
                    case XGDbType.RefCursor://refcursor     
                        {
                            if (parm_.Direction == ParameterDirection.Output)
                            {
                                param_list_Byte[idx] = new byte[128];
                                param_rlen_list[idx] = 0;
                            }
                            else if (parm_.Direction == ParameterDirection.ReturnValue)
                            {
                                param_list_Byte[idx] = new byte[128];
                                param_rlen_list[idx] = 0;
                            }
                            else
                                throw new Exception("System.CommandExecuteException:procedure execute err: RefCursor type Param " + param_name_list[idx] + " ParameterDirection must be out or retrun value ");
                            ObbenexCharN1 = param_list_Byte[idx].Length;
                            retcode = XGCSBindParamByName(ref connp, param_name_list[idx], param_inout_list[idx], XGDbType.RefCursor, ref param_list_Byte[idx][0], ObbenexCharN1, ref param_rt_code[idx], ref param_rlen_list[idx]);
                        }
                        break;
                    // Same as the reader path: numerics are strings, and an Output without a
                    // positive Size gets 42 bytes.
                    case XGDbType.Numeric://numeric   
                        {
                            if (parm_.Direction == ParameterDirection.Input)
                            {
                                param_list_Byte[idx] = System.Text.Encoding.Default.GetBytes((string)Parameters.m_paramlist[idx].Value);
                                param_rlen_list[idx] = param_list_Byte[idx].Length;
                            }
                            else if (parm_.Direction == ParameterDirection.InputOutput)
                            {
                                int p_size = parm_.Size;
                                byte[] tmp_str_val = System.Text.Encoding.Default.GetBytes((string)Parameters.m_paramlist[idx].Value);
                                if (p_size > tmp_str_val.Length)
                                {
                                    param_list_Byte[idx] = new byte[p_size];
                                    tmp_str_val.CopyTo(param_list_Byte[idx], 0);
                                }
                                else
                                {
                                    p_size = tmp_str_val.Length;
                                    param_list_Byte[idx] = tmp_str_val;
                                }
                                param_rlen_list[idx] = tmp_str_val.Length;
                            }
                            else
                            {
                                int p_size = parm_.Size;
                                if (p_size <= 0)
                                {
                                    p_size = 42;
                                }
                                param_list_Byte[idx] = new byte[p_size];
                                param_rlen_list[idx] = 0;
                            }
                            ObbenexCharN1 = param_list_Byte[idx].Length;
                            retcode = XGCSBindParamByName(ref connp, param_name_list[idx], param_inout_list[idx], tmp_type, ref param_list_Byte[idx][0], ObbenexCharN1, ref param_rt_code[idx], ref param_rlen_list[idx]);
                        }
                        break;
                    // An unhandled type only writes a line to the console; the parameter is not
                    // bound, and the procedure still runs.
                    default:
                        Console.WriteLine("Un expected datatype in params");
                        break;
                }
            }

            // Starts as IntPtr.Zero and is passed by ref to the procedure call.
            IntPtr cursor_addr = new IntPtr();
            retcode = execute_procedure(ref connp, cmd_string, ref cursor_addr);
            if (retcode < 0)
            {
                // The -12 handling matches exec_procedure2reader, but the message has no [E34501]
                // prefix.
                if (retcode == -12)
                {
                    string errmsg = "执行错误--执行的存储过程或包的输出参数或返回值超界\n";
                    int over_params_idx = 0;
                    for (int idx = 0; idx < Parameters.Count; idx++)
                    {
                        if (Parameters.m_paramlist[idx].Direction != ParameterDirection.Input)
                        {
                            if (param_list_Byte[idx].Length < param_rlen_list[idx])
                            {
                                over_params_idx = idx;
                                break;
                            }
                        }
                    }
                    errmsg = errmsg + " param " + over_params_idx.ToString() + " the return value Outof Memery";
                    throw new Exception("System.CommandExecuteException:sqlexecute err: " + errmsg);
                }
                else
                {
                    string m_error = "执行错误";
                    byte[] err = new byte[512];
                    int err_len = 0;
                    get_conn_error(ref connp, ref err[0], ref err_len);
                    byte[] msg = new byte[err_len];
                    System.Array.Copy(err, msg, err_len);
                    m_error = System.Text.Encoding.Default.GetString(msg);
                    throw new Exception("System.CommandExecuteException:sqlexecute err: " + m_error);
                }
            }
            // Results are written back into the same XGParameters objects, so callers read them
            // from Parameters after the call.
            for (int idx = 0; idx < Parameters.Count; idx++)
            {
                XGParameters parm_ = (XGParameters)paramlist[idx];
                if (parm_.Direction == ParameterDirection.ReturnValue || parm_.Direction == ParameterDirection.Output || parm_.Direction == ParameterDirection.InputOutput)
                {
                    object tmp = parm_.Value;
                    XGDbType tmp_type;
                    if (tmp == null)
                        tmp_type = parm_.m_DbType;
                    else
                        tmp_type = Common_.turn_SiglDbtype2ObbenexDbType(tmp.GetType(), parm_.m_DbType);
                    // As in the reader path, every non-string result with length 0 becomes
                    // DBNull.Value. Strings are checked for length 0 in their own case.
                    switch (tmp_type)
                    {
                        case XGDbType.VarChar:
                            break;
                        case XGDbType.Char:
                            break;
                        default:
                            if (param_rlen_list[idx] == 0)
                            {
                                Parameters.m_paramlist[idx].Value = (object)System.DBNull.Value;
                                continue;
                            }
                            break;
                    }
                    switch (tmp_type)
                    {
                        case XGDbType.Bool:
                            {
                                char bool_tmp = ' ';
                                // Only the first byte is read; the character 'T' means true and
                                // anything else false.
                                bool_tmp = (char)param_list_Byte[idx][0];
                                bool bool_out_;
                                if ('T' == bool_tmp)
                                    bool_out_ = true;
                                else
                                    bool_out_ = false;
                                Parameters.m_paramlist[idx].Value = bool_out_;
                            }
                            break;
                        case XGDbType.TinyInt:
                            {
                                char bool_tmp = ' ';
                                // Two bytes are read as a char. Example: bytes FB 00 give char
                                // 0xFB.
                                bool_tmp = BitConverter.ToChar(param_list_Byte[idx], 0);
                                if (tmp != null && tmp.GetType().FullName == "System.Char")
                                {
                                    Parameters.m_paramlist[idx].Value = bool_tmp;
                                }
                                else
                                {
                                    // If the value was not a char, the char is cast to sbyte,
                                    // which keeps its low byte: 0xFB becomes -5.
                                    Parameters.m_paramlist[idx].Value = (sbyte)bool_tmp;
                                }
                            }
                            break;
                        case XGDbType.SmallInt://short
                            {
                                Parameters.m_paramlist[idx].Value = BitConverter.ToInt16(param_list_Byte[idx], 0);
                            }
                            break;
                        case XGDbType.Int://int
                            // A long is returned only when the parameter is declared BigInt and 8
                            // bytes came back; otherwise the first 4 bytes are read as an int.
                            if ((parm_.m_DbType == XGDbType.BigInt) && param_rlen_list[idx] == 8)
                            {
                                Parameters.m_paramlist[idx].Value = BitConverter.ToInt64(param_list_Byte[idx], 0);
                            }
                            else
                            {
                                Parameters.m_paramlist[idx].Value = BitConverter.ToInt32(param_list_Byte[idx], 0);
                            }
                            break;
                        case XGDbType.BigInt://long
                            {
                                Parameters.m_paramlist[idx].Value = BitConverter.ToInt64(param_list_Byte[idx], 0);
                            }
                            break;
                        case XGDbType.Double://double
                            {
                                double R8_tmp_val;
                                // A 4-byte reply is read as a float and then widened to double;
                                // any other length is read as 8 bytes.
                                if (4 == param_rlen_list[idx])
                                    R8_tmp_val = BitConverter.ToSingle(param_list_Byte[idx], 0);
                                else
                                    R8_tmp_val = BitConverter.ToDouble(param_list_Byte[idx], 0);
                                Parameters.m_paramlist[idx].Value = R8_tmp_val;
                            }
                            break;
                        case XGDbType.Real://float
                            {
                                if (4 == param_rlen_list[idx])
                                {
                                    Parameters.m_paramlist[idx].Value = BitConverter.ToSingle(param_list_Byte[idx], 0);
                                }
                                else
                                {
                                    Parameters.m_paramlist[idx].Value = BitConverter.ToDouble(param_list_Byte[idx], 0);
                                }
                            }
                            break;
                        case XGDbType.DateTime://datetime
                            {
                                DateTime Time_val;
                                // A 12-byte reply holds three 4-byte ints: year, month and day, in
                                // that order.
                                if (12 == param_rlen_list[idx])
                                {
                                    int year_val = BitConverter.ToInt32(param_list_Byte[idx], 0);
                                    int month_val = BitConverter.ToInt32(param_list_Byte[idx], 4);
                                    int day_val = BitConverter.ToInt32(param_list_Byte[idx], 8);
                                    Time_val = new DateTime(year_val, month_val, day_val);
                                }
                                else
                                {
                                    long Time_val_ = BitConverter.ToInt64(param_list_Byte[idx], 0);
                                    // A ReturnValue counts milliseconds (×10000 ticks) and other
                                    // outputs count microseconds (×10). So 1000 from a ReturnValue
                                    // and 1000000 from an output both mean one second after the
                                    // epoch.
                                    if (parm_.Direction == ParameterDirection.ReturnValue)
                                        Time_val = new DateTime(Time_val_ * 10000 + 621355968000000000L);
                                    else
                                        Time_val = new DateTime(Time_val_ * 10 + 621355968000000000L);

                                }
                                Parameters.m_paramlist[idx].Value = Time_val;

                            }
                            break;
                        case XGDbType.Date://date
                            {
                                DateTime Time_val;
                                // A 12-byte reply is turned into "year-month-day" text without
                                // zero padding, so month 5 prints as "5", not "05".
                                if (12 == param_rlen_list[idx])
                                {
                                    int year_val = BitConverter.ToInt32(param_list_Byte[idx], 0);
                                    int month_val = BitConverter.ToInt32(param_list_Byte[idx], 4);
                                    int day_val = BitConverter.ToInt32(param_list_Byte[idx], 8);
                                    string date_str = year_val.ToString() + "-" + month_val.ToString() + "-" + day_val.ToString();
                                    Parameters.m_paramlist[idx].Value = date_str;
                                }
                                else
                                {
                                    // Otherwise the 8 bytes are read as milliseconds since the
                                    // epoch and returned as a DateTime.
                                    long Time_val_ = BitConverter.ToInt64(param_list_Byte[idx], 0);
                                    Time_val = new DateTime(Time_val_ * 10000 + 621355968000000000L);
                                    Parameters.m_paramlist[idx].Value = Time_val;
                                }

                            }
                            break;
                        case XGDbType.Time://time
                            {
                                DateTime Time_val;
                                if (12 == param_rlen_list[idx])
                                {
                                    int year_val = BitConverter.ToInt32(param_list_Byte[idx], 0);
                                    int month_val = BitConverter.ToInt32(param_list_Byte[idx], 4);
                                    int day_val = BitConverter.ToInt32(param_list_Byte[idx], 8);
                                    string date_str = year_val.ToString() + "-" + month_val.ToString() + "-" + day_val.ToString();
                                    Parameters.m_paramlist[idx].Value = date_str;
                                }
                                else
                                {
                                    // Only 4 bytes are read here, as milliseconds since the epoch.
                                    long Time_val_ = BitConverter.ToInt32(param_list_Byte[idx], 0);
                                    Time_val = new DateTime(Time_val_ * 10000 + 621355968000000000L);
                                    Parameters.m_paramlist[idx].Value = Time_val;
                                }

                            }
                            break;
                        case XGDbType.VarChar://varchar
                        case XGDbType.Char://char        
                            {
                                int size = param_rlen_list[idx];
                                // A zero-length string reply becomes DBNull.Value.
                                if (size == 0)
                                {
                                    Parameters.m_paramlist[idx].Value = (object)System.DBNull.Value;
                                    break;
                                }
                                byte[] Char_val = new byte[size];

                                System.Array.Copy(param_list_Byte[idx], 0, Char_val, 0, size);
                                string m_temp_str = (System.Text.Encoding.Default.GetString(Char_val));
                                // A single zero byte means an empty string, not NULL.
                                if (size == 1 && m_temp_str[0] == 0)
                                {
                                    Parameters.m_paramlist[idx].Value = (object)"";
                                }
                                else
                                {
                                    Parameters.m_paramlist[idx].Value = m_temp_str;
                                }
                            }
                            break;
                        case XGDbType.RefCursor://refcursor
                            {
                                int size = param_rlen_list[idx];
                                byte[] cursorname_byte = new byte[size];
                                System.Array.Copy(param_list_Byte[idx], 0, cursorname_byte, 0, size);
                                // Decodes only the returned length, then trims trailing zero bytes
                                // before the name is wrapped.
                                string cur_name = System.Text.Encoding.Default.GetString(cursorname_byte);
                                // The output value becomes an XGRefCursor holding the connection
                                // and the cursor name.
                                XGRefCursor xgref_cursor = new XGRefCursor(this.m_Conn, cur_name.TrimEnd('\0'));
                                Parameters.m_paramlist[idx].Value = (object)xgref_cursor;
                            }
                            break;
                        case XGDbType.Numeric://numeric   
                            {
                                // The numeric comes back as text of the returned length and is
                                // stored as a string.
                                int size = param_rlen_list[idx];
                                byte[] Char_val = new byte[size];
                                System.Array.Copy(param_list_Byte[idx], 0, Char_val, 0, size);
                                string val_ = System.Text.Encoding.Default.GetString(Char_val);
                                Parameters.m_paramlist[idx].Value = (object)val_;
                            }
                            break;
                        default:
                            Console.WriteLine("Un expected datatype in params");
                            break;
                    }
                }
            }
            // Returns the native return value of the procedure call, which is non-negative here
            // because negative values threw above.
            return retcode;
        }

        /// <summary>
        /// Classifies text by the first of these lower-case words, each followed by a space, that
        /// it contains: 4 select, 1 insert, 2 update, 3 delete, 5 otherwise. Example: "UPDATE\tt
        /// SET ..." gives 5, because a tab is not a space.
        /// </summary>
        private static int Judge_sqltype(string cmdsql)
        {
            if (cmdsql.ToLower().Contains("select "))
                return 4;
            else if (cmdsql.ToLower().Contains("insert "))
                return 1;
            else if (cmdsql.ToLower().Contains("update "))
                return 2;
            else if (cmdsql.ToLower().Contains("delete "))
                return 3;
            else
                return 5;
        }

        /// <summary>
        /// Binds each parameter at position i + 1. For each one it builds v_cols[i] as the data
        /// buffer and param_sz[i] as the data length, and sizes Output buffers from the declared
        /// type or Size. It returns the parameter count, or the last bind's code if that is
        /// negative.
        /// </summary>
        private static int BindParams_By_Pos(IntPtr connpx, XGParameterCollection xgparams_list, byte[][] v_cols, int[] param_sz)
        {
            int _Count = xgparams_list.Count;
            int ret = 0, retcode = 0;
            for (int i = 0; i < _Count; i++)
            {
                // When Value is null, DBNull's type goes into the mapping together with the
                // declared m_DbType.
                Type tmpx_typ = typeof(System.DBNull);
                XGParameters tmp_params = (XGParameters)xgparams_list[i];
                object tmpx1 = tmp_params.Value;
                int m_size = 0;
                if (tmpx1 != null)
                    tmpx_typ = tmpx1.GetType();
                XGDbType bind_type = Common_.turn_SiglDbtype2ObbenexDbType(tmpx_typ, tmp_params.m_DbType);
                ParameterDirection pd_type = tmp_params.Direction;
                int ObbenexParamDirection = (int)pd_type;

                switch (bind_type)
                {
                    case XGDbType.Empty://empty
                        m_size = 4;
                        // An input with no value gets a 2-byte zero buffer with length 1, and the
                        // bind is told 4 bytes.
                        if (pd_type == ParameterDirection.Input)
                        {
                            v_cols[i] = new byte[2];
                            param_sz[i] = 1;
                        }
                        else
                        {
                            if (pd_type == ParameterDirection.InputOutput)
                            {
                                // A NULL InputOutput gets room sized by the declared type, with
                                // the first two bytes zero and length 1. Example: VarChar with
                                // Size 50 gives 50 bytes; Size 0 or 1 gives 128. Numeric gets 40
                                // and Date 12.
                                byte[] tx_null = BitConverter.GetBytes((short)0);
                                XGDbType tx_o_dbtype = tmp_params.m_DbType;
                                switch ((int)tx_o_dbtype)
                                {
                                    case (int)XGDbType.BigInt:
                                        m_size = 8;
                                        break;
                                    case (int)XGDbType.Double:
                                        m_size = 8;
                                        break;
                                    case (int)XGDbType.Date:
                                    case (int)XGDbType.Time:
                                        m_size = 12;
                                        break;
                                    case (int)XGDbType.DateTime:
                                        m_size = 8;
                                        break;
                                    case (int)XGDbType.VarChar:
                                    case (int)XGDbType.Binary:
                                        if (tmp_params.Size > 1)
                                            m_size = tmp_params.Size;
                                        else
                                            m_size = 128;
                                        break;
                                    case (int)XGDbType.Numeric://numeric  
                                        m_size = 40;
                                        break;
                                    default:
                                        m_size = 4;
                                        break;
                                }
                                v_cols[i] = new byte[m_size];
                                tx_null.CopyTo(v_cols[i], 0);
                                param_sz[i] = 1;
                            }
                            else
                            {
                                // Output parameters get the same declared-type sizing but length
                                // 0, since no data goes in.
                                XGDbType tx_o_dbtype = tmp_params.m_DbType;
                                switch ((int)tx_o_dbtype)
                                {
                                    case (int)XGDbType.BigInt:
                                        m_size = 8;
                                        break;
                                    case (int)XGDbType.Double:
                                        m_size = 8;
                                        break;
                                    case (int)XGDbType.Date:
                                    case (int)XGDbType.Time:
                                        m_size = 12;
                                        break;
                                    case (int)XGDbType.DateTime:
                                        m_size = 8;
                                        break;
                                    case (int)XGDbType.VarChar:
                                    case (int)XGDbType.Binary:
                                        if (tmp_params.Size > 1)
                                            m_size = tmp_params.Size;
                                        else
                                            m_size = 128;
                                        break;
                                    case (int)XGDbType.Numeric://numeric  
                                        m_size = 40;
                                        break;
                                    default:
                                        m_size = 4;
                                        break;
                                }
                                v_cols[i] = new byte[m_size];
                                param_sz[i] = 0;
                            }
                        }
                        retcode = XGCSBindParamByPos(ref connpx, i + 1, ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref param_sz[i]);
                        break;
                    case XGDbType.TinyInt://char
                        {
                            XGDbType tmp_bind_type = bind_type;
                            if (pd_type == ParameterDirection.Input)
                            {
                                // For inputs, a byte is also widened to 2 bytes. A char input
                                // switches to CharN1, as in the named bind.
                                if (tmpx_typ.FullName == "System.SByte")
                                    v_cols[i] = BitConverter.GetBytes((short)(sbyte)((XGParameters)xgparams_list[i]).Value);
                                else if (tmpx_typ.FullName == "System.Byte")
                                    v_cols[i] = BitConverter.GetBytes((short)(byte)tmpx1);
                                else
                                {
                                    v_cols[i] = BitConverter.GetBytes((char)((XGParameters)xgparams_list[i]).Value);
                                    tmp_bind_type = XGDbType.CharN1;
                                }
                                param_sz[i] = v_cols[i].Length;
                                // The length is fixed at 1 after the 2-byte buffer is built, so
                                // only the first byte is sent.
                                param_sz[i] = 1;
                            }
                            else if (pd_type == ParameterDirection.InputOutput)
                            {
                                if (tmpx_typ.FullName == "System.SByte")
                                    v_cols[i] = BitConverter.GetBytes((short)(sbyte)((XGParameters)xgparams_list[i]).Value);
                                else
                                {
                                    v_cols[i] = BitConverter.GetBytes((char)((XGParameters)xgparams_list[i]).Value);
                                    tmp_bind_type = XGDbType.CharN1;
                                }
                                param_sz[i] = v_cols[i].Length;
                                param_sz[i] = 1;
                            }
                            else
                            {
                                // Output tiny values get 2 bytes, and the length here is 1, not 0.
                                v_cols[i] = new byte[2];
                                param_sz[i] = 1;
                            }
                            m_size = 2;
                            retcode = XGCSBindParamByPos(ref connpx, i + 1, ObbenexParamDirection, tmp_bind_type, ref v_cols[i][0], m_size, ref param_sz[i]);
                        }
                        break;
                    // Input sends the one byte that BitConverter makes for a bool; the bind is
                    // told 4 bytes in every direction.
                    case XGDbType.Bool://bool
                        if (pd_type == ParameterDirection.Input)
                        {
                            v_cols[i] = BitConverter.GetBytes((bool)((XGParameters)xgparams_list[i]).Value);
                            param_sz[i] = v_cols[i].Length;
                        }
                        else if (pd_type == ParameterDirection.InputOutput)
                        {
                            // The buffer has the 4 bytes of room that the bind declares.
                            v_cols[i] = new byte[4];
                            BitConverter.GetBytes((bool)((XGParameters)xgparams_list[i]).Value).CopyTo(v_cols[i], 0);
                            param_sz[i] = 1;

                        }
                        else
                        {
                            v_cols[i] = new byte[4];
                            param_sz[i] = 1;
                        }
                        m_size = 4;
                        retcode = XGCSBindParamByPos(ref connpx, i + 1, ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref param_sz[i]);
                        break;
                    // Value must be a boxed short; even Output gets length 2 here.
                    case XGDbType.SmallInt://short
                        if (pd_type == ParameterDirection.Input)
                        {
                            v_cols[i] = BitConverter.GetBytes((short)((XGParameters)xgparams_list[i]).Value);
                            param_sz[i] = 2;
                        }
                        else if (pd_type == ParameterDirection.InputOutput)
                        {
                            byte[] tmp_val2 = BitConverter.GetBytes((short)((XGParameters)xgparams_list[i]).Value);
                            param_sz[i] = 2;
                            v_cols[i] = new byte[2];
                            tmp_val2.CopyTo(v_cols[i], 0);
                        }
                        else
                        {
                            v_cols[i] = new byte[2];
                            param_sz[i] = 2;
                        }
                        m_size = 2;
                        retcode = XGCSBindParamByPos(ref connpx, i + 1, ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref param_sz[i]);
                        break;
                    // The capacity below comes from the buffer itself: 4 bytes, or 8 when an int
                    // parameter is declared BigInt.
                    case XGDbType.Int://int
                        if (pd_type == ParameterDirection.Input)
                        {
                            var _tmp_m = (int)((XGParameters)xgparams_list[i]).Value;
                            v_cols[i] = BitConverter.GetBytes((int)((XGParameters)xgparams_list[i]).Value);
                            param_sz[i] = 4;
                        }
                        else if (pd_type == ParameterDirection.InputOutput)
                        {
                            if (tmp_params.m_DbType == XGDbType.BigInt)
                            {
                                var _tmp_m = (int)((XGParameters)xgparams_list[i]).Value;
                                byte[] tmp_val1 = BitConverter.GetBytes((int)((XGParameters)xgparams_list[i]).Value);
                                param_sz[i] = 4;
                                v_cols[i] = new byte[8];
                                tmp_val1.CopyTo(v_cols[i], 0);
                            }
                            else
                            {
                                var _tmp_m = (int)((XGParameters)xgparams_list[i]).Value;
                                v_cols[i] = BitConverter.GetBytes((int)((XGParameters)xgparams_list[i]).Value);
                                param_sz[i] = 4;
                            }
                        }
                        else
                        {
                            if (tmp_params.m_DbType == XGDbType.BigInt)
                            {
                                v_cols[i] = new byte[8];
                            }
                            else
                                v_cols[i] = new byte[4];
                            param_sz[i] = 0;
                        }
                        m_size = v_cols[i].Length;
                        retcode = XGCSBindParamByPos(ref connpx, i + 1, ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref param_sz[i]);
                        break;
                    // Value must be a boxed float; Output gets 4 empty bytes with length 0.
                    case XGDbType.Real://float
                        if (pd_type == ParameterDirection.Input)
                        {
                            float double_tmp_val = (float)((XGParameters)xgparams_list[i]).Value;
                            v_cols[i] = BitConverter.GetBytes((float)double_tmp_val);
                            param_sz[i] = 4;
                        }
                        else if (pd_type == ParameterDirection.InputOutput)
                        {
                            float double_tmp_val = (float)((XGParameters)xgparams_list[i]).Value;
                            v_cols[i] = BitConverter.GetBytes((float)double_tmp_val);
                            param_sz[i] = 4;
                        }
                        else
                        {
                            v_cols[i] = new byte[4];
                            param_sz[i] = 0;
                        }
                        m_size = 4;
                        retcode = XGCSBindParamByPos(ref connpx, i + 1, ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref param_sz[i]);
                        break;
                    // Value must be a boxed long; all directions use 8 bytes.
                    case XGDbType.BigInt://long
                        if (pd_type == ParameterDirection.Input)
                        {
                            long long_tmp_val = (long)((XGParameters)xgparams_list[i]).Value;
                            v_cols[i] = BitConverter.GetBytes(long_tmp_val);
                            param_sz[i] = 8;
                        }
                        else if (pd_type == ParameterDirection.InputOutput)
                        {
                            long long_tmp_val = (long)((XGParameters)xgparams_list[i]).Value;
                            v_cols[i] = BitConverter.GetBytes(long_tmp_val);
                            param_sz[i] = 8;
                        }
                        else
                        {
                            v_cols[i] = new byte[8];
                            param_sz[i] = 0;
                        }
                        m_size = 8;
                        retcode = XGCSBindParamByPos(ref connpx, i + 1, ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref param_sz[i]);
                        break;
                    // Value must be a boxed double; all directions use 8 bytes.
                    case XGDbType.Double://double
                        if (pd_type == ParameterDirection.Input)
                        {
                            double double_tmp_val = (double)((XGParameters)xgparams_list[i]).Value;
                            v_cols[i] = BitConverter.GetBytes((double)double_tmp_val);
                            param_sz[i] = 8;
                        }
                        else if (pd_type == ParameterDirection.InputOutput)
                        {
                            double double_tmp_val = (double)((XGParameters)xgparams_list[i]).Value;
                            v_cols[i] = BitConverter.GetBytes((double)double_tmp_val);
                            param_sz[i] = 8;
                        }
                        else
                        {
                            v_cols[i] = new byte[8];
                            param_sz[i] = 0;
                        }
                        m_size = 8;
                        retcode = XGCSBindParamByPos(ref connpx, i + 1, ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref param_sz[i]);
                        break;
                    case XGDbType.DateTime://datetime
                        if (pd_type == ParameterDirection.Input)
                        {
                            DateTime Time_val = ((DateTime)((XGParameters)xgparams_list[i]).Value);
                            // Microseconds since 1970-01-01 as an 8-byte value. Output and
                            // InputOutput get 12 bytes of room, the capacity passed.
                            v_cols[i] = BitConverter.GetBytes((Time_val.Ticks - 621355968000000000L) / 10);
                            param_sz[i] = 8;
                        }
                        else if (pd_type == ParameterDirection.InputOutput)
                        {
                            DateTime Time_val = ((DateTime)((XGParameters)xgparams_list[i]).Value);
                            v_cols[i] = new byte[12];
                            BitConverter.GetBytes((Time_val.Ticks - 621355968000000000L) / 10).CopyTo(v_cols[i], 0);
                            param_sz[i] = 8;
                        }
                        else
                        {
                            v_cols[i] = new byte[12];
                            param_sz[i] = 0;
                        }
                        m_size = 12;
                        retcode = XGCSBindParamByPos(ref connpx, i + 1, ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref param_sz[i]);
                        break;
                    // Date values must be strings here. InputOutput copies the text into 19 bytes,
                    // and Output gets 19 empty bytes.
                    case XGDbType.Date://date
                        if (pd_type == ParameterDirection.Input)
                        {
                            v_cols[i] = System.Text.Encoding.Default.GetBytes((string)((XGParameters)xgparams_list[i]).Value);
                            param_sz[i] = v_cols[i].Length;
                        }
                        else if (pd_type == ParameterDirection.InputOutput)
                        {

                            byte[] tmp_val2 = System.Text.Encoding.Default.GetBytes((string)((XGParameters)xgparams_list[i]).Value);
                            v_cols[i] = new byte[19];
                            tmp_val2.CopyTo(v_cols[i], 0);
                            param_sz[i] = tmp_val2.Length;
                        }
                        else
                        {
                            v_cols[i] = new byte[19];
                            param_sz[i] = 0;
                        }
                        m_size = 19;
                        retcode = XGCSBindParamByPos(ref connpx, i + 1, ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref param_sz[i]);
                        break;
                    // Time values must be strings. InputOutput copies them into 19 bytes and
                    // Output gets 12; the bind is told 12 bytes.
                    case XGDbType.Time://time
                        if (pd_type == ParameterDirection.Input)
                        {
                            v_cols[i] = System.Text.Encoding.Default.GetBytes((string)((XGParameters)xgparams_list[i]).Value);
                            param_sz[i] = v_cols[i].Length;
                        }
                        else if (pd_type == ParameterDirection.InputOutput)
                        {

                            byte[] tmp_val2 = System.Text.Encoding.Default.GetBytes((string)((XGParameters)xgparams_list[i]).Value);
                            v_cols[i] = new byte[19];
                            tmp_val2.CopyTo(v_cols[i], 0);
                            param_sz[i] = tmp_val2.Length;
                        }
                        else
                        {
                            v_cols[i] = new byte[12];
                            param_sz[i] = 0;
                        }
                        m_size = 12;
                        retcode = XGCSBindParamByPos(ref connpx, i + 1, ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref param_sz[i]);
                        break;
                    case XGDbType.Numeric://numeric      
                        {
                            // Numerics are sent as Value.ToString() text, which follows the
                            // current culture. For InputOutput with Size no larger than the text,
                            // the text's own bytes are the buffer.
                            int arry_len = tmp_params.Size;
                            if (pd_type == ParameterDirection.Input)
                            {
                                v_cols[i] = System.Text.Encoding.Default.GetBytes((((XGParameters)xgparams_list[i]).Value.ToString()));
                                param_sz[i] = v_cols[i].Length;
                            }
                            else if (pd_type == ParameterDirection.InputOutput)
                            {
                                byte[] tmp_val1 = System.Text.Encoding.Default.GetBytes((((XGParameters)xgparams_list[i]).Value.ToString()));
                                if (arry_len > tmp_val1.Length)
                                {
                                    v_cols[i] = new byte[arry_len];
                                    tmp_val1.CopyTo(v_cols[i], 0);
                                }
                                else
                                {
                                    arry_len = tmp_val1.Length;
                                    v_cols[i] = tmp_val1;
                                }
                                param_sz[i] = tmp_val1.Length;
                            }
                            else
                            {
                                if (arry_len <= 0)
                                {
                                    // An Output numeric without a positive Size gets 42 bytes; the
                                    // named binder gives Size + 2 instead, which is also 42 when
                                    // Size is unset.
                                    arry_len = 42;
                                }
                                v_cols[i] = new byte[arry_len];
                                param_sz[i] = 0;
                            }
                            m_size = v_cols[i].Length;
                            retcode = XGCSBindParamByPos(ref connpx, i + 1, ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref param_sz[i]);
                        }
                        break;
                    case XGDbType.VarChar://varchar       
                    case XGDbType.Char://char       
                        {
                            int arry_len = tmp_params.Size;
                            // Input strings are sent as their Encoding.Default bytes, e.g. "abc"
                            // as 3 bytes with length 3.
                            if (pd_type == ParameterDirection.Input)
                            {
                                v_cols[i] = System.Text.Encoding.Default.GetBytes((string)((XGParameters)xgparams_list[i]).Value);
                                param_sz[i] = v_cols[i].Length;
                            }
                            else if (pd_type == ParameterDirection.InputOutput)
                            {
                                byte[] tmp_val1 = System.Text.Encoding.Default.GetBytes((string)((XGParameters)xgparams_list[i]).Value);
                                if (arry_len > tmp_val1.Length)
                                {
                                    v_cols[i] = new byte[arry_len];
                                    tmp_val1.CopyTo(v_cols[i], 0);
                                }
                                else
                                {
                                    // When the text fills Size, a DateTime-declared parameter gets
                                    // 20 bytes; the buffer always holds the text.
                                    if (tmp_params.m_DbType == XGDbType.DateTime)
                                    {
                                        arry_len = 20;
                                    }
                                    v_cols[i] = new byte[Math.Max(arry_len, tmp_val1.Length)];
                                    tmp_val1.CopyTo(v_cols[i], 0);
                                }
                                param_sz[i] = tmp_val1.Length;
                            }
                            else
                            {
                                if (arry_len <= 0)
                                {
                                    // An Output string without a positive Size gets 8000 bytes.
                                    arry_len = 8000;
                                }
                                v_cols[i] = new byte[arry_len];
                                param_sz[i] = 0;
                            }
                            // Taken before the fix-up below, so an empty string is bound with
                            // capacity 0 and a 2-byte buffer.
                            m_size = v_cols[i].Length;
                            if (v_cols[i].Length == 0)
                            {
                                param_sz[i] = 1;
                                v_cols[i] = new byte[2];
                            }
                            retcode = XGCSBindParamByPos(ref connpx, i + 1, ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref param_sz[i]);
                        }
                        break;
                    // The value is sent as its ToString() text; a Guid gives its 36-character
                    // hyphenated form. Output buffers default to 8000 bytes.
                    case XGDbType.Guid://xid 
                        {
                            int arry_len = tmp_params.Size;
                            if (pd_type == ParameterDirection.Input)
                            {
                                v_cols[i] = System.Text.Encoding.Default.GetBytes((((XGParameters)xgparams_list[i]).Value.ToString()));
                                param_sz[i] = v_cols[i].Length;
                            }
                            else if (pd_type == ParameterDirection.InputOutput)
                            {
                                byte[] tmp_val1 = System.Text.Encoding.Default.GetBytes((((XGParameters)xgparams_list[i]).Value.ToString()));
                                if (arry_len > tmp_val1.Length)
                                {
                                    v_cols[i] = new byte[arry_len];
                                    tmp_val1.CopyTo(v_cols[i], 0);
                                }
                                else
                                {
                                    v_cols[i] = new byte[Math.Max(arry_len, tmp_val1.Length)];
                                    tmp_val1.CopyTo(v_cols[i], 0);
                                }
                                param_sz[i] = tmp_val1.Length;
                            }
                            else
                            {
                                if (arry_len <= 0)
                                {
                                    arry_len = 8000;
                                }
                                v_cols[i] = new byte[arry_len];
                                param_sz[i] = 0;
                            }
                            m_size = v_cols[i].Length;
                            if (v_cols[i].Length == 0)
                            {
                                param_sz[i] = 1;
                                v_cols[i] = new byte[2];
                            }
                            retcode = XGCSBindParamByPos(ref connpx, i + 1, ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref param_sz[i]);
                        }
                        break;
                    case XGDbType.Binary:
                        {
                            // The buffer is one byte longer than the value and ends in a zero,
                            // e.g. 10 bytes give an 11-byte buffer with length 10. Even Output
                            // takes its size from Value, so Value must hold a byte array.
                            int arry_len = ((byte[])tmpx1).Length + 1;
                            if (pd_type == ParameterDirection.Input)
                            {
                                byte[] tmp_val1 = (byte[])tmpx1;
                                v_cols[i] = new byte[arry_len];
                                tmp_val1.CopyTo(v_cols[i], 0);
                                param_sz[i] = tmp_val1.Length;
                            }
                            else if (pd_type == ParameterDirection.InputOutput)
                            {
                                byte[] tmp_val1 = (byte[])tmpx1;
                                v_cols[i] = new byte[arry_len];
                                tmp_val1.CopyTo(v_cols[i], 0);
                                param_sz[i] = tmp_val1.Length;
                            }
                            else
                            {
                                v_cols[i] = new byte[arry_len];
                                param_sz[i] = 0;
                            }
                            m_size = v_cols[i].Length;
                            retcode = XGCSBindParamByPos(ref connpx, i + 1, ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref param_sz[i]);
                        }
                        break;
                    case XGDbType.LongVarChar:
                        if (pd_type == ParameterDirection.Input)
                        {
                            // The clob is bound as its p_Bindata handle, written as 8 bytes; no
                            // text is copied.
                            XGClob ty_clob = (XGClob)tmpx1;
                            v_cols[i] = System.BitConverter.GetBytes(ty_clob.p_Bindata.ToInt64());
                            param_sz[i] = 8;
                        }
                        else if (pd_type == ParameterDirection.InputOutput)
                        {
                            XGClob ty_clob = (XGClob)tmpx1;
                            v_cols[i] = System.BitConverter.GetBytes(ty_clob.p_Bindata.ToInt64());
                            param_sz[i] = 8;
                        }
                        else
                        {
                            // An Output clob gets 8 empty bytes, and its length is 8, not 0.
                            v_cols[i] = new byte[8];
                            param_sz[i] = 8;
                        }
                        m_size = v_cols[i].Length;
                        retcode = XGCSBindParamByPos(ref connpx, i + 1, ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref param_sz[i]);
                        break;
                    case XGDbType.LongVarBinary:
                        if (pd_type == ParameterDirection.Input)
                        {
                            // The blob is bound as its p_Bindata handle, 8 bytes, the same way as
                            // a clob.
                            XGBlob ty_blob = (XGBlob)tmpx1;
                            v_cols[i] = System.BitConverter.GetBytes(ty_blob.p_Bindata.ToInt64());
                            param_sz[i] = 8;
                        }
                        else if (pd_type == ParameterDirection.InputOutput)
                        {
                            XGBlob ty_blob = (XGBlob)tmpx1;
                            v_cols[i] = System.BitConverter.GetBytes(ty_blob.p_Bindata.ToInt64());
                            param_sz[i] = 8;
                        }
                        else
                        {
                            v_cols[i] = new byte[8];
                            param_sz[i] = 8;
                        }
                        m_size = v_cols[i].Length;
                        retcode = XGCSBindParamByPos(ref connpx, i + 1, ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref param_sz[i]);
                        break;
                    case XGDbType.IntervalY2M:
                        {
                            int val_len = tmp_params.Size;
                            if (pd_type == ParameterDirection.Input)
                            {
                                // Intervals are passed as text. For InputOutput the buffer grows
                                // to Size when Size is larger than the text, e.g. Size 20 with 9
                                // bytes of text gives a 20-byte buffer.
                                v_cols[i] = System.Text.Encoding.Default.GetBytes((string)((XGParameters)xgparams_list[i]).Value);
                                param_sz[i] = v_cols[i].Length;
                            }
                            else if (pd_type == ParameterDirection.InputOutput)
                            {
                                byte[] tmp_val1 = System.Text.Encoding.Default.GetBytes((string)((XGParameters)xgparams_list[i]).Value);
                                if (val_len > tmp_val1.Length)
                                {
                                    v_cols[i] = new byte[val_len];
                                    tmp_val1.CopyTo(v_cols[i], 0);
                                }
                                else
                                    v_cols[i] = System.Text.Encoding.Default.GetBytes((string)((XGParameters)xgparams_list[i]).Value);
                                param_sz[i] = tmp_val1.Length;
                            }
                            else
                            {
                                // Output Y2M intervals get 14 bytes.
                                val_len = 14;
                                v_cols[i] = new byte[val_len];
                                param_sz[i] = 0;
                            }
                            m_size = v_cols[i].Length;
                            retcode = XGCSBindParamByPos(ref connpx, i + 1, ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref param_sz[i]);
                        }
                        break;
                    case XGDbType.IntervalD2s:
                        {
                            int val_len = tmp_params.Size;
                            if (pd_type == ParameterDirection.Input)
                            {
                                // Same as the year-to-month interval, with its own Output size.
                                v_cols[i] = System.Text.Encoding.Default.GetBytes((string)((XGParameters)xgparams_list[i]).Value);
                                param_sz[i] = v_cols[i].Length;
                            }
                            else if (pd_type == ParameterDirection.InputOutput)
                            {
                                byte[] tmp_val1 = System.Text.Encoding.Default.GetBytes((string)((XGParameters)xgparams_list[i]).Value);
                                if (val_len > tmp_val1.Length)
                                {
                                    v_cols[i] = new byte[val_len];
                                    tmp_val1.CopyTo(v_cols[i], 0);
                                }
                                else
                                    v_cols[i] = System.Text.Encoding.Default.GetBytes((string)((XGParameters)xgparams_list[i]).Value);
                                param_sz[i] = tmp_val1.Length;
                            }
                            else
                            {
                                // Output D2S intervals get 16 bytes.
                                val_len = 16;
                                v_cols[i] = new byte[val_len];
                                param_sz[i] = 0;
                            }
                            m_size = v_cols[i].Length;
                            retcode = XGCSBindParamByPos(ref connpx, i + 1, ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref param_sz[i]);
                        }
                        break;
                    case XGDbType.RefCursor://refcursor
                        // Only Output and ReturnValue are allowed; the 128-byte buffer receives
                        // the cursor name.
                        if (pd_type == ParameterDirection.Output)
                        {
                            v_cols[i] = new byte[128];
                            param_sz[i] = 0;
                        }
                        else if (pd_type == ParameterDirection.ReturnValue)
                        {
                            v_cols[i] = new byte[128];
                            param_sz[i] = 0;
                        }
                        else
                            throw new Exception("System.CommandExecuteException:BindParamsByPos RefCursor not output or return  error: " + bind_type.ToString());
                        m_size = v_cols[i].Length;
                        retcode = XGCSBindParamByPos(ref connpx, i + 1, ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref param_sz[i]);
                        break;
                    case XGDbType.Spatial:
                        {
                            // Spatial values are sent as ToString() text and bound with the
                            // VarChar code, using the same sizing rules as strings.
                            int arry_len = tmp_params.Size;
                            if (pd_type == ParameterDirection.Input)
                            {
                                v_cols[i] = System.Text.Encoding.Default.GetBytes((((XGParameters)xgparams_list[i]).Value.ToString()));
                                param_sz[i] = v_cols[i].Length;
                            }
                            else if (pd_type == ParameterDirection.InputOutput)
                            {
                                byte[] tmp_val1 = System.Text.Encoding.Default.GetBytes((((XGParameters)xgparams_list[i]).Value.ToString()));
                                if (arry_len > tmp_val1.Length)
                                {
                                    v_cols[i] = new byte[arry_len];
                                    tmp_val1.CopyTo(v_cols[i], 0);
                                }
                                else
                                {
                                    if (tmp_params.m_DbType == XGDbType.DateTime)
                                    {
                                        arry_len = 20;
                                    }
                                    v_cols[i] = new byte[Math.Max(arry_len, tmp_val1.Length)];
                                    tmp_val1.CopyTo(v_cols[i], 0);
                                }
                                param_sz[i] = tmp_val1.Length;
                            }
                            else
                            {
                                if (arry_len <= 0)
                                {
                                    arry_len = 8000;
                                }
                                v_cols[i] = new byte[arry_len];
                                param_sz[i] = 0;
                            }
                            m_size = v_cols[i].Length;
                            if (v_cols[i].Length == 0)
                            {
                                param_sz[i] = 1;
                                v_cols[i] = new byte[2];
                            }
                            // Uses the VarChar code, whatever bind type was mapped.
                            retcode = XGCSBindParamByPos(ref connpx, i + 1, ObbenexParamDirection, XGDbType.VarChar, ref v_cols[i][0], m_size, ref param_sz[i]);
                        }
                        break;
                    // An array value is sent as the text "{a,b,c}" built from each element's
                    // ToString(); an empty array gives "{}".
                    case XGDbType.Array:
                        {
                            // Example: an int array of 1, 2 and 3 gives "{1,2,3}", bound with the
                            // VarChar code and capacity equal to the text's length.
                            StringBuilder sb = new StringBuilder();
                            System.Array aaayyy = (System.Array)((XGParameters)xgparams_list[i]).Value;
                            sb.Append("{");
                            foreach (var item in aaayyy)
                            {
                                sb.Append(item.ToString() + ",");
                            }
                            // Drops the trailing comma only when there were elements, so an empty
                            // array stays "{}".
                            if (aaayyy.Length > 0)
                                sb.Remove(sb.Length - 1, 1);
                            sb.Append("}");
                            v_cols[i] = System.Text.Encoding.Default.GetBytes(((sb.ToString())));
                            param_sz[i] = v_cols[i].Length;
                            m_size = v_cols[i].Length;

                            retcode = XGCSBindParamByPos(ref connpx, i + 1, ObbenexParamDirection, XGDbType.VarChar, ref v_cols[i][0], m_size, ref param_sz[i]);
                        }
                        break;
                    // Any type without a case throws, naming that type.
                    default:
                        throw new Exception("System.CommandExecuteException:BindParamsByPos error: " + bind_type.ToString());
                }
            }
            if (retcode < 0)
            {
                return retcode;
            }
            ret = _Count;
            return (ret);
        }

        /// <summary>
        /// Same buffer rules as BindParams_By_Pos, except the bind goes by name, with one leading
        /// ':' removed. The differences: an Output numeric gets Size + 2 bytes; strings send
        /// capacity 2 for an empty value; Guid Output takes Size as is. There are no Spatial or
        /// Array cases, so those types throw here.
        /// </summary>
        private static int BindParams_By_Names(IntPtr connpx, XGParameterCollection xgparams_list, byte[][] v_cols, int[] rt_code, int[] param_sz)
        {
            int _Count = xgparams_list.Count;
            int ret = 0, retcode = 0;
            string[] param_name_list = new string[_Count];
            for (int i = 0; i < _Count; i++)
            {
                Type tmpx_typ = typeof(System.DBNull);
                XGParameters tmp_params = (XGParameters)xgparams_list[i];
                object tmpx1 = tmp_params.Value;
                int m_size = 0;
                // ":id" and "id" both bind as "id"; only the first character is checked.
                if (tmp_params.ParameterName[0] == ':')
                {
                    param_name_list[i] = tmp_params.ParameterName.Substring(1);
                }
                else
                {
                    param_name_list[i] = tmp_params.ParameterName;
                }
                if (tmpx1 != null)
                    tmpx_typ = tmpx1.GetType();
                XGDbType bind_type = Common_.turn_SiglDbtype2ObbenexDbType(tmpx_typ, tmp_params.m_DbType);
                ParameterDirection pd_type = tmp_params.Direction;
                int ObbenexParamDirection = (int)pd_type;
                // Each case fills v_cols[i] and param_sz[i] as in the positional binder and passes
                // rt_code[i] as well.
                switch (bind_type)
                {
                    case XGDbType.Empty://empty
                        m_size = 4;
                        if (pd_type == ParameterDirection.Input)
                        {
                            v_cols[i] = new byte[2];
                            param_sz[i] = 1;
                        }
                        else
                        {
                            if (pd_type == ParameterDirection.InputOutput)
                            {
                                byte[] tx_null = BitConverter.GetBytes((short)0);
                                XGDbType tx_o_dbtype = tmp_params.m_DbType;
                                switch ((int)tx_o_dbtype)
                                {
                                    case (int)XGDbType.BigInt:
                                        m_size = 8;
                                        break;
                                    case (int)XGDbType.Double:
                                        m_size = 8;
                                        break;
                                    case (int)XGDbType.Date:
                                    case (int)XGDbType.Time:
                                        m_size = 12;
                                        break;
                                    case (int)XGDbType.DateTime:
                                        m_size = 8;
                                        break;
                                    case (int)XGDbType.VarChar:
                                    case (int)XGDbType.Binary:
                                        if (tmp_params.Size > 1)
                                            m_size = tmp_params.Size;
                                        else
                                            m_size = 128;
                                        break;
                                    case (int)XGDbType.Numeric://numeric  
                                        m_size = 40;
                                        break;
                                    default:
                                        m_size = 4;
                                        break;
                                }
                                v_cols[i] = new byte[m_size];
                                tx_null.CopyTo(v_cols[i], 0);
                                param_sz[i] = 1;
                            }
                            else
                            {
                                XGDbType tx_o_dbtype = tmp_params.m_DbType;
                                switch ((int)tx_o_dbtype)
                                {
                                    case (int)XGDbType.BigInt:
                                        m_size = 8;
                                        break;
                                    case (int)XGDbType.Double:
                                        m_size = 8;
                                        break;
                                    case (int)XGDbType.Date:
                                    case (int)XGDbType.Time:
                                        m_size = 12;
                                        break;
                                    case (int)XGDbType.DateTime:
                                        m_size = 8;
                                        break;
                                    case (int)XGDbType.VarChar:
                                    case (int)XGDbType.Binary:
                                        if (tmp_params.Size > 1)
                                            m_size = tmp_params.Size;
                                        else
                                            m_size = 128;
                                        break;
                                    case (int)XGDbType.Numeric://numeric  
                                        m_size = 40;
                                        break;
                                    default:
                                        m_size = 4;
                                        break;
                                }
                                v_cols[i] = new byte[m_size];
                                param_sz[i] = 0;
                            }
                        }
                        retcode = XGCSBindParamByName(ref connpx, param_name_list[i], ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref rt_code[i], ref param_sz[i]);
                        break;
                    case XGDbType.TinyInt://char
                        {
                            // An sbyte or byte is widened to 2 bytes; a char switches the bind to
                            // CharN1. The length is always 1.
                            XGDbType tmp_bind_type = bind_type;
                            if (pd_type == ParameterDirection.Input)
                            {
                                if (tmpx_typ.FullName == "System.SByte")
                                    v_cols[i] = BitConverter.GetBytes((short)(sbyte)((XGParameters)xgparams_list[i]).Value);
                                else if (tmpx_typ.FullName == "System.Byte")
                                    v_cols[i] = BitConverter.GetBytes((short)(byte)tmpx1);
                                else
                                {
                                    v_cols[i] = BitConverter.GetBytes((char)((XGParameters)xgparams_list[i]).Value);
                                    tmp_bind_type = XGDbType.CharN1;
                                }
                                param_sz[i] = v_cols[i].Length;
                                param_sz[i] = 1;
                            }
                            else if (pd_type == ParameterDirection.InputOutput)
                            {
                                if (tmpx_typ.FullName == "System.SByte")
                                    v_cols[i] = BitConverter.GetBytes((short)(sbyte)((XGParameters)xgparams_list[i]).Value);
                                else
                                {
                                    v_cols[i] = BitConverter.GetBytes((char)((XGParameters)xgparams_list[i]).Value);
                                    tmp_bind_type = XGDbType.CharN1;
                                }
                                param_sz[i] = v_cols[i].Length;
                                param_sz[i] = 1;
                            }
                            else
                            {
                                v_cols[i] = new byte[2];
                                param_sz[i] = 1;
                            }
                            m_size = 2;
                            retcode = XGCSBindParamByName(ref connpx, param_name_list[i], ObbenexParamDirection, tmp_bind_type, ref v_cols[i][0], m_size, ref rt_code[i], ref param_sz[i]);
                            break;
                        }
                    case XGDbType.Bool://bool
                        if (pd_type == ParameterDirection.Input)
                        {
                            v_cols[i] = BitConverter.GetBytes((bool)((XGParameters)xgparams_list[i]).Value);
                            param_sz[i] = v_cols[i].Length;
                        }
                        else if (pd_type == ParameterDirection.InputOutput)
                        {
                            // The buffer has the 4 bytes of room that the bind declares.
                            v_cols[i] = new byte[4];
                            BitConverter.GetBytes((bool)((XGParameters)xgparams_list[i]).Value).CopyTo(v_cols[i], 0);
                            param_sz[i] = 1;
                        }
                        else
                        {
                            v_cols[i] = new byte[4];
                            param_sz[i] = 1;
                        }
                        m_size = 4;
                        retcode = XGCSBindParamByName(ref connpx, param_name_list[i], ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref rt_code[i], ref param_sz[i]);
                        break;
                    case XGDbType.SmallInt://short
                        if (pd_type == ParameterDirection.Input)
                        {
                            v_cols[i] = BitConverter.GetBytes((short)((XGParameters)xgparams_list[i]).Value);
                            param_sz[i] = 2;
                        }
                        else if (pd_type == ParameterDirection.InputOutput)
                        {
                            byte[] tmp_val2 = BitConverter.GetBytes((short)((XGParameters)xgparams_list[i]).Value);
                            param_sz[i] = 2;
                            v_cols[i] = new byte[2];
                            tmp_val2.CopyTo(v_cols[i], 0);
                        }
                        else
                        {
                            v_cols[i] = new byte[2];
                            param_sz[i] = 2;
                        }
                        m_size = 2;
                        retcode = XGCSBindParamByName(ref connpx, param_name_list[i], ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref rt_code[i], ref param_sz[i]);
                        break;
                    case XGDbType.Int://int
                        if (pd_type == ParameterDirection.Input)
                        {
                            // Unboxing throws InvalidCastException unless Value is a boxed int.
                            var _tmp_m = (int)((XGParameters)xgparams_list[i]).Value;
                            v_cols[i] = BitConverter.GetBytes((int)((XGParameters)xgparams_list[i]).Value);
                            param_sz[i] = 4;
                        }
                        else if (pd_type == ParameterDirection.InputOutput)
                        {
                            if (tmp_params.m_DbType == XGDbType.BigInt)
                            {
                                var _tmp_m = (int)((XGParameters)xgparams_list[i]).Value;
                                byte[] tmp_val2 = BitConverter.GetBytes((int)((XGParameters)xgparams_list[i]).Value);
                                param_sz[i] = 4;
                                v_cols[i] = new byte[8];
                                tmp_val2.CopyTo(v_cols[i], 0);
                            }
                            else
                            {
                                var _tmp_m = (int)((XGParameters)xgparams_list[i]).Value;
                                v_cols[i] = BitConverter.GetBytes((int)((XGParameters)xgparams_list[i]).Value);
                                param_sz[i] = 4;
                            }
                        }
                        else
                        {
                            if (tmp_params.m_DbType == XGDbType.BigInt)
                            {
                                v_cols[i] = new byte[8];
                            }
                            else
                                v_cols[i] = new byte[4];
                            param_sz[i] = 0;
                        }
                        m_size = v_cols[i].Length;
                        retcode = XGCSBindParamByName(ref connpx, param_name_list[i], ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref rt_code[i], ref param_sz[i]);
                        break;
                    case XGDbType.Real://float
                        if (pd_type == ParameterDirection.Input)
                        {
                            float double_tmp_val = (float)((XGParameters)xgparams_list[i]).Value;
                            v_cols[i] = BitConverter.GetBytes((float)double_tmp_val);
                            param_sz[i] = 4;
                        }
                        else if (pd_type == ParameterDirection.InputOutput)
                        {
                            float double_tmp_val = (float)((XGParameters)xgparams_list[i]).Value;
                            v_cols[i] = BitConverter.GetBytes((float)double_tmp_val);
                            param_sz[i] = 4;
                        }
                        else
                        {
                            v_cols[i] = new byte[4];
                            param_sz[i] = 0;
                        }
                        m_size = 4;
                        retcode = XGCSBindParamByName(ref connpx, param_name_list[i], ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref rt_code[i], ref param_sz[i]);
                        break;
                    case XGDbType.BigInt://long
                        if (pd_type == ParameterDirection.Input)
                        {
                            long long_tmp_val = (long)((XGParameters)xgparams_list[i]).Value;
                            v_cols[i] = BitConverter.GetBytes(long_tmp_val);
                            param_sz[i] = 8;
                        }
                        else if (pd_type == ParameterDirection.InputOutput)
                        {
                            long long_tmp_val = (long)((XGParameters)xgparams_list[i]).Value;
                            v_cols[i] = BitConverter.GetBytes(long_tmp_val);
                            param_sz[i] = 8;
                        }
                        else
                        {
                            v_cols[i] = new byte[8];
                            param_sz[i] = 0;
                        }
                        m_size = 8;
                        retcode = XGCSBindParamByName(ref connpx, param_name_list[i], ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref rt_code[i], ref param_sz[i]);
                        break;
                    case XGDbType.Double://double
                        if (pd_type == ParameterDirection.Input)
                        {
                            double double_tmp_val = (double)((XGParameters)xgparams_list[i]).Value;
                            v_cols[i] = BitConverter.GetBytes((double)double_tmp_val);
                            param_sz[i] = 8;
                        }
                        else if (pd_type == ParameterDirection.InputOutput)
                        {
                            double double_tmp_val = (double)((XGParameters)xgparams_list[i]).Value;
                            v_cols[i] = BitConverter.GetBytes((double)double_tmp_val);
                            param_sz[i] = 8;
                        }
                        else
                        {
                            v_cols[i] = new byte[8];
                            param_sz[i] = 0;
                        }
                        m_size = 8;
                        retcode = XGCSBindParamByName(ref connpx, param_name_list[i], ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref rt_code[i], ref param_sz[i]);
                        break;
                    // A DateTime is sent as microseconds since the epoch; InputOutput and Output
                    // get 12 bytes of room.
                    case XGDbType.DateTime://datetime
                        if (pd_type == ParameterDirection.Input)
                        {
                            DateTime Time_val = ((DateTime)((XGParameters)xgparams_list[i]).Value);
                            v_cols[i] = BitConverter.GetBytes((Time_val.Ticks - 621355968000000000L) / 10);
                            param_sz[i] = 8;
                        }
                        else if (pd_type == ParameterDirection.InputOutput)
                        {
                            DateTime Time_val = ((DateTime)((XGParameters)xgparams_list[i]).Value);
                            v_cols[i] = new byte[12];
                            BitConverter.GetBytes((Time_val.Ticks - 621355968000000000L) / 10).CopyTo(v_cols[i], 0);
                            param_sz[i] = 8;
                        }
                        else
                        {
                            v_cols[i] = new byte[12];
                            param_sz[i] = 0;
                        }
                        m_size = 12;
                        retcode = XGCSBindParamByName(ref connpx, param_name_list[i], ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref rt_code[i], ref param_sz[i]);
                        break;
                    // Date and Time are strings, as in the positional binder.
                    case XGDbType.Date://date
                        if (pd_type == ParameterDirection.Input)
                        {
                            v_cols[i] = System.Text.Encoding.Default.GetBytes((string)((XGParameters)xgparams_list[i]).Value);
                            param_sz[i] = v_cols[i].Length;
                        }
                        else if (pd_type == ParameterDirection.InputOutput)
                        {

                            byte[] tmp_val2 = System.Text.Encoding.Default.GetBytes((string)((XGParameters)xgparams_list[i]).Value);
                            v_cols[i] = new byte[19];
                            tmp_val2.CopyTo(v_cols[i], 0);
                            param_sz[i] = tmp_val2.Length;
                        }
                        else
                        {
                            v_cols[i] = new byte[19];
                            param_sz[i] = 0;
                        }
                        m_size = 19;
                        retcode = XGCSBindParamByName(ref connpx, param_name_list[i], ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref rt_code[i], ref param_sz[i]);
                        break;
                    case XGDbType.Time://time
                        if (pd_type == ParameterDirection.Input)
                        {
                            v_cols[i] = System.Text.Encoding.Default.GetBytes((string)((XGParameters)xgparams_list[i]).Value);
                            param_sz[i] = v_cols[i].Length;
                        }
                        else if (pd_type == ParameterDirection.InputOutput)
                        {

                            byte[] tmp_val2 = System.Text.Encoding.Default.GetBytes((string)((XGParameters)xgparams_list[i]).Value);
                            v_cols[i] = new byte[19];
                            tmp_val2.CopyTo(v_cols[i], 0);
                            param_sz[i] = tmp_val2.Length;
                        }
                        else
                        {
                            v_cols[i] = new byte[12];
                            param_sz[i] = 0;
                        }
                        m_size = 12;
                        retcode = XGCSBindParamByName(ref connpx, param_name_list[i], ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref rt_code[i], ref param_sz[i]);
                        break;
                    case XGDbType.Numeric://numeric      
                        {
                            int arry_len = tmp_params.Size;
                            if (pd_type == ParameterDirection.Input)
                            {
                                v_cols[i] = System.Text.Encoding.Default.GetBytes((((XGParameters)xgparams_list[i]).Value.ToString()));
                                param_sz[i] = v_cols[i].Length;
                            }
                            else if (pd_type == ParameterDirection.InputOutput)
                            {
                                byte[] tmp_val1 = System.Text.Encoding.Default.GetBytes((((XGParameters)xgparams_list[i]).Value.ToString()));
                                if (arry_len > tmp_val1.Length)
                                {
                                    v_cols[i] = new byte[arry_len];
                                    tmp_val1.CopyTo(v_cols[i], 0);
                                }
                                else
                                {
                                    arry_len = tmp_val1.Length;
                                    v_cols[i] = tmp_val1;
                                }
                                param_sz[i] = tmp_val1.Length;
                            }
                            else
                            {
                                // Without a positive Size the Output buffer is 40 + 2 = 42 bytes;
                                // with Size 10 it is 12.
                                if (arry_len <= 0)
                                {
                                    arry_len = 40;
                                }
                                v_cols[i] = new byte[arry_len + 2];
                                param_sz[i] = 0;
                            }
                            m_size = v_cols[i].Length;
                            retcode = XGCSBindParamByName(ref connpx, param_name_list[i], ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref rt_code[i], ref param_sz[i]);
                        }
                        break;
                    case XGDbType.VarChar://varchar       
                    case XGDbType.Char://char       
                        {
                            int arry_len = tmp_params.Size;
                            if (pd_type == ParameterDirection.Input)
                            {
                                v_cols[i] = System.Text.Encoding.Default.GetBytes((string)((XGParameters)xgparams_list[i]).Value);
                                param_sz[i] = v_cols[i].Length;
                            }
                            else if (pd_type == ParameterDirection.InputOutput)
                            {
                                byte[] tmp_val1 = System.Text.Encoding.Default.GetBytes((string)((XGParameters)xgparams_list[i]).Value);
                                if (arry_len > tmp_val1.Length)
                                {
                                    v_cols[i] = new byte[arry_len];
                                    tmp_val1.CopyTo(v_cols[i], 0);
                                }
                                else
                                {
                                    if (tmp_params.m_DbType == XGDbType.DateTime)
                                    {
                                        arry_len = 20;
                                    }
                                    v_cols[i] = new byte[Math.Max(arry_len, tmp_val1.Length)];
                                    tmp_val1.CopyTo(v_cols[i], 0);
                                }
                                param_sz[i] = tmp_val1.Length;
                            }
                            else
                            {
                                if (arry_len <= 0)
                                {
                                    arry_len = 8000;
                                }
                                v_cols[i] = new byte[arry_len];
                                param_sz[i] = 0;
                            }
                            m_size = v_cols[i].Length;
                            if (v_cols[i].Length == 0)
                            {
                                param_sz[i] = 1;
                                v_cols[i] = new byte[2];
                            }
                            // Recomputed after the empty-value fix-up, so an empty string is bound
                            // with capacity 2, unlike the positional binder's 0.
                            m_size = v_cols[i].Length;
                            retcode = XGCSBindParamByName(ref connpx, param_name_list[i], ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref rt_code[i], ref param_sz[i]);
                        }
                        break;
                    case XGDbType.Guid://xid 
                        {
                            // Output uses Size exactly as given, and the Guid text is bound with
                            // the VarChar code.
                            int arry_len = tmp_params.Size;
                            if (pd_type == ParameterDirection.Input)
                            {
                                v_cols[i] = System.Text.Encoding.Default.GetBytes((((XGParameters)xgparams_list[i]).Value.ToString()));
                                param_sz[i] = v_cols[i].Length;
                            }
                            else if (pd_type == ParameterDirection.InputOutput)
                            {
                                byte[] tmp_val1 = System.Text.Encoding.Default.GetBytes((((XGParameters)xgparams_list[i]).Value.ToString()));
                                if (arry_len > tmp_val1.Length)
                                {
                                    v_cols[i] = new byte[arry_len];
                                    tmp_val1.CopyTo(v_cols[i], 0);
                                }
                                else
                                {
                                    v_cols[i] = new byte[Math.Max(arry_len, tmp_val1.Length)];
                                    tmp_val1.CopyTo(v_cols[i], 0);
                                }
                                param_sz[i] = tmp_val1.Length;
                            }
                            else
                            {
                                v_cols[i] = new byte[arry_len];
                                param_sz[i] = 0;
                            }
                            m_size = v_cols[i].Length;
                            retcode = XGCSBindParamByName(ref connpx, param_name_list[i], ObbenexParamDirection, XGDbType.VarChar, ref v_cols[i][0], m_size, ref rt_code[i], ref param_sz[i]);
                        }
                        break;
                    case XGDbType.Binary:
                        {
                            // Same as positional: the buffer holds the bytes plus one zero, and
                            // its size comes from Value even for Output.
                            int arry_len = ((byte[])tmpx1).Length + 1;
                            if (pd_type == ParameterDirection.Input)
                            {
                                byte[] tmp_val1 = (byte[])tmpx1;
                                v_cols[i] = new byte[arry_len];
                                tmp_val1.CopyTo(v_cols[i], 0);
                                param_sz[i] = tmp_val1.Length;
                            }
                            else if (pd_type == ParameterDirection.InputOutput)
                            {
                                byte[] tmp_val1 = (byte[])tmpx1;
                                v_cols[i] = new byte[arry_len];
                                tmp_val1.CopyTo(v_cols[i], 0);
                                param_sz[i] = tmp_val1.Length;
                            }
                            else
                            {
                                v_cols[i] = new byte[arry_len];
                                param_sz[i] = 0;
                            }
                            m_size = v_cols[i].Length;
                            retcode = XGCSBindParamByName(ref connpx, param_name_list[i], ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref rt_code[i], ref param_sz[i]);
                        }
                        break;
                    case XGDbType.LongVarChar:
                        if (pd_type == ParameterDirection.Input)
                        {
                            XGClob ty_clob = (XGClob)tmpx1;
                            v_cols[i] = System.BitConverter.GetBytes(ty_clob.p_Bindata.ToInt64());
                            param_sz[i] = 8;
                        }
                        else if (pd_type == ParameterDirection.InputOutput)
                        {
                            XGClob ty_clob = (XGClob)tmpx1;
                            v_cols[i] = System.BitConverter.GetBytes(ty_clob.p_Bindata.ToInt64());
                            param_sz[i] = 8;
                        }
                        else
                        {
                            v_cols[i] = new byte[8];
                            param_sz[i] = 8;
                        }
                        m_size = v_cols[i].Length;
                        retcode = XGCSBindParamByName(ref connpx, param_name_list[i], ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref rt_code[i], ref param_sz[i]);
                        break;
                    case XGDbType.LongVarBinary:
                        if (pd_type == ParameterDirection.Input)
                        {
                            XGBlob ty_blob = (XGBlob)tmpx1;
                            v_cols[i] = System.BitConverter.GetBytes(ty_blob.p_Bindata.ToInt64());
                            param_sz[i] = 8;
                        }
                        else if (pd_type == ParameterDirection.InputOutput)
                        {
                            XGBlob ty_blob = (XGBlob)tmpx1;
                            v_cols[i] = System.BitConverter.GetBytes(ty_blob.p_Bindata.ToInt64());
                            param_sz[i] = 8;
                        }
                        else
                        {
                            v_cols[i] = new byte[8];
                            param_sz[i] = 8;
                        }
                        m_size = v_cols[i].Length;
                        retcode = XGCSBindParamByName(ref connpx, param_name_list[i], ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref rt_code[i], ref param_sz[i]);
                        break;
                    case XGDbType.IntervalY2M:
                        {
                            int val_len = tmp_params.Size;
                            if (pd_type == ParameterDirection.Input)
                            {
                                v_cols[i] = System.Text.Encoding.Default.GetBytes((string)((XGParameters)xgparams_list[i]).Value);
                                param_sz[i] = v_cols[i].Length;
                            }
                            else if (pd_type == ParameterDirection.InputOutput)
                            {
                                byte[] tmp_val1 = System.Text.Encoding.Default.GetBytes((string)((XGParameters)xgparams_list[i]).Value);
                                // An InputOutput interval buffer is the larger of Size and the
                                // text's length, e.g. Size 0 with 9 bytes gives 9 bytes.
                                if (val_len < tmp_val1.Length)
                                {
                                    val_len = tmp_val1.Length;
                                }
                                v_cols[i] = new byte[val_len];
                                tmp_val1.CopyTo(v_cols[i], 0);
                                param_sz[i] = tmp_val1.Length;
                            }
                            else
                            {
                                val_len = 14;
                                v_cols[i] = new byte[val_len];
                                param_sz[i] = 0;
                            }
                            m_size = v_cols[i].Length;
                            retcode = XGCSBindParamByName(ref connpx, param_name_list[i], ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref rt_code[i], ref param_sz[i]);
                        }
                        break;
                    case XGDbType.IntervalD2s:
                        {
                            int val_len = tmp_params.Size;
                            if (pd_type == ParameterDirection.Input)
                            {
                                v_cols[i] = System.Text.Encoding.Default.GetBytes((string)((XGParameters)xgparams_list[i]).Value);
                                param_sz[i] = v_cols[i].Length;
                            }
                            else if (pd_type == ParameterDirection.InputOutput)
                            {
                                byte[] tmp_val1 = System.Text.Encoding.Default.GetBytes((string)((XGParameters)xgparams_list[i]).Value);
                                if (val_len < tmp_val1.Length)
                                {
                                    val_len = tmp_val1.Length;
                                }
                                v_cols[i] = new byte[val_len];
                                tmp_val1.CopyTo(v_cols[i], 0);
                                param_sz[i] = tmp_val1.Length;
                            }
                            else
                            {
                                // An Output day-to-second interval gets 16 bytes, and
                                // year-to-month gets 14.
                                val_len = 16;
                                v_cols[i] = new byte[val_len];
                                param_sz[i] = 0;
                            }
                            m_size = v_cols[i].Length;
                            retcode = XGCSBindParamByName(ref connpx, param_name_list[i], ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref rt_code[i], ref param_sz[i]);
                        }
                        break;

                    case XGDbType.RefCursor://refcursor
                        // Only Output and ReturnValue are allowed, each with a 128-byte buffer for
                        // the cursor name.
                        if (pd_type == ParameterDirection.Output)
                        {
                            v_cols[i] = new byte[128];
                            param_sz[i] = 0;
                        }
                        else if (pd_type == ParameterDirection.ReturnValue)
                        {
                            v_cols[i] = new byte[128];
                            param_sz[i] = 0;
                        }
                        else
                            throw new Exception("System.CommandExecuteException:BindParamsByName RefCursor not output nor return  error: " + bind_type.ToString());
                        m_size = v_cols[i].Length;
                        retcode = XGCSBindParamByName(ref connpx, param_name_list[i], ObbenexParamDirection, bind_type, ref v_cols[i][0], m_size, ref rt_code[i], ref param_sz[i]);
                        break;
                    default:
                        // Types without a case, including Spatial and Array, throw here.
                        throw new Exception("System.CommandExecuteException:BindParamsByName bindtype error: " + bind_type.ToString());
                }
            }
            if (retcode < 0)
            {
                return retcode;
            }
            ret = _Count;
            return (ret);
        }

        /// <summary>
        /// Binds each parameter as a column of Arry_Sz values, numbered from 1. Only Input is
        /// allowed. Value is either an object[] (typed by its first non-null element) or a
        /// typed array such as int[] or string[]. Each element's 4-byte length goes into
        /// v_acl_len[i] at offset k*4. Any element type without a case throws.
        /// </summary>
        private static int BindParamsArray_By_Pos(IntPtr connpx, XGParameterCollection xgparams_list, int Arry_Sz, byte[][] v_cols_arry_b, byte[][] v_acl_len)
        {
            int _Count = xgparams_list.Count;
            int ret = 0, retcode = 0;
            for (int i = 0; i < _Count; i++)
            {
                XGParameters tmp_params = (XGParameters)xgparams_list[i];
                // Checked per parameter, so an earlier parameter may already be bound when a later
                // one throws.
                if (tmp_params.Direction != ParameterDirection.Input)
                {
                    throw new Exception("System.CommandExecuteException:BindParamsArrayByPos inputoutput error: BindParamsArray do not surpport output ");
                }
                object tmpx1 = tmp_params.Value;
                XGDbType bind_type;
                Type tmpx_type = tmpx1.GetType();
                // An object[] may hold nulls and mixed boxing. Typed arrays such as int[] take the
                // else branch, which maps from the array type.
                if (tmpx_type.FullName == "System.Object[]")
                {
                    // The element type is taken from the first element that is not null or
                    // DBNull. Every element must then cast to that type; nulls stay NULL.
                    tmpx_type = (Array.Find((Object[])tmpx1, o => o != null && o != (object)System.DBNull.Value) ?? System.DBNull.Value).GetType();
                    bind_type = Common_.turn_SiglDbtype2ObbenexDbType(tmpx_type, tmp_params.m_DbType);
                    switch (bind_type)
                    {
                        // When every element is null or DBNull the type found is DBNull's. If that
                        // maps to Empty, no column is bound for this parameter.
                        case XGDbType.Empty://empty
                            break;
                        case XGDbType.TinyInt:
                            {
                                object[] o_params = (object[])((XGParameters)tmp_params).Value;
                                v_cols_arry_b[i] = new byte[Arry_Sz];
                                byte[] temp_size = BitConverter.GetBytes(1);
                                for (int k = 0; k < Arry_Sz; k++)
                                {
                                    Array.Copy(temp_size, 0, v_acl_len[i], k * 4, 4);
                                }
                                // Array.Copy unboxes each element into the byte buffer, so every
                                // element must be a boxed byte, or it throws InvalidCastException.
                                Array.Copy(o_params, 0, v_cols_arry_b[i], 0, Arry_Sz);
                                retcode = XGCSBindParamArrayByPos(ref connpx, i + 1, _Count, (int)(ParameterDirection.Input), bind_type, Arry_Sz, ref v_cols_arry_b[i][0], (int)(sizeof(byte)), ref v_acl_len[i][0]);
                            }
                            break;
                        case XGDbType.Bool://bool
                            {
                                object[] bool_tmpx1 = (object[])((XGParameters)tmp_params).Value;
                                v_cols_arry_b[i] = new byte[Arry_Sz * 4];
                                // One byte per row with length 1, as in the bool[] sibling.
                                byte[] temp_size = BitConverter.GetBytes(1);
                                for (int k = 0; k < Arry_Sz; k++)
                                {
                                    Array.Copy(temp_size, 0, v_acl_len[i], k * 4, 4);
                                    v_cols_arry_b[i][k] = BitConverter.GetBytes((bool)bool_tmpx1[k])[0];
                                }
                                retcode = XGCSBindParamArrayByPos(ref connpx, i + 1, _Count, (int)(ParameterDirection.Input), bind_type, Arry_Sz, ref v_cols_arry_b[i][0], 1, ref v_acl_len[i][0]);
                            }
                            break;
                        case XGDbType.SmallInt://short
                            {
                                object[] o_params = (object[])((XGParameters)tmp_params).Value;
                                v_cols_arry_b[i] = new byte[(int)(sizeof(short) * Arry_Sz)];
                                byte[] temp_size = BitConverter.GetBytes((int)(sizeof(short)));
                                for (int k = 0; k < Arry_Sz; k++)
                                {
                                    // A NULL row copies nothing, so its length slot keeps the 0 it
                                    // was allocated with, and 0 marks NULL.
                                    if (o_params[k] == (object)System.DBNull.Value || null == o_params[k])
                                        Array.Copy(temp_size, 0, v_acl_len[i], k * 4, 0);
                                    else
                                    {
                                        Array.Copy(temp_size, 0, v_acl_len[i], k * 4, 4);
                                        // Row k's value goes at byte k*2 and its length at byte
                                        // k*4. For row 2, the length is at bytes 8 to 11 and the
                                        // value at bytes 4 and 5.
                                        Array.Copy(BitConverter.GetBytes((short)o_params[k]), 0, v_cols_arry_b[i], k * sizeof(short), sizeof(short));
                                    }
                                }
                                retcode = XGCSBindParamArrayByPos(ref connpx, i + 1, _Count, (int)(ParameterDirection.Input), bind_type, Arry_Sz, ref v_cols_arry_b[i][0], (int)(sizeof(short)), ref v_acl_len[i][0]);
                            }
                            break;
                        case XGDbType.Int://int
                            {
                                object[] i4_params = (object[])((XGParameters)tmp_params).Value;
                                v_cols_arry_b[i] = new byte[(int)(sizeof(int) * Arry_Sz)];
                                byte[] temp_size = BitConverter.GetBytes((int)(sizeof(int)));
                                for (int k = 0; k < Arry_Sz; k++)
                                {
                                    if (i4_params[k] == (object)System.DBNull.Value || null == i4_params[k])
                                        Array.Copy(temp_size, 0, v_acl_len[i], k * 4, 0);
                                    else
                                    {
                                        Array.Copy(temp_size, 0, v_acl_len[i], k * 4, 4);
                                        // Example: rows 5, null, 7 give lengths 4, 0, 4, with data
                                        // 5 at bytes 0 to 3 and 7 at bytes 8 to 11; bytes 4 to 7
                                        // stay zero.
                                        Array.Copy(BitConverter.GetBytes((int)i4_params[k]), 0, v_cols_arry_b[i], k * sizeof(int), sizeof(int));
                                    }
                                }
                                retcode = XGCSBindParamArrayByPos(ref connpx, i + 1, _Count, (int)(ParameterDirection.Input), bind_type, Arry_Sz, ref v_cols_arry_b[i][0], (int)(sizeof(int)), ref v_acl_len[i][0]);
                            }
                            break;
                        case XGDbType.Real://float
                            {
                                object[] float_tmpx1 = (object[])((XGParameters)tmp_params).Value;
                                v_cols_arry_b[i] = new byte[(int)(sizeof(float) * Arry_Sz)];
                                byte[] temp_size = BitConverter.GetBytes((int)(sizeof(float)));
                                for (int k = 0; k < Arry_Sz; k++)
                                {
                                    if (float_tmpx1[k] == (object)System.DBNull.Value || null == float_tmpx1[k])
                                        Array.Copy(temp_size, 0, v_acl_len[i], k * 4, 0);
                                    else
                                    {
                                        Array.Copy(temp_size, 0, v_acl_len[i], k * 4, 4);
                                        Array.Copy(BitConverter.GetBytes((float)float_tmpx1[k]), 0, v_cols_arry_b[i], k * sizeof(float), sizeof(float));
                                    }
                                }
                                retcode = XGCSBindParamArrayByPos(ref connpx, i + 1, _Count, (int)(ParameterDirection.Input), bind_type, Arry_Sz, ref v_cols_arry_b[i][0], (int)(sizeof(float)), ref v_acl_len[i][0]);
                            }
                            break;
                        case XGDbType.BigInt://long
                            {
                                object[] long_tmpx1 = (object[])((XGParameters)tmp_params).Value;
                                v_cols_arry_b[i] = new byte[(int)(sizeof(long) * Arry_Sz)];
                                byte[] temp_size = BitConverter.GetBytes(sizeof(long));
                                for (int k = 0; k < Arry_Sz; k++)
                                {
                                    if (long_tmpx1[k] == (object)System.DBNull.Value || null == long_tmpx1[k])
                                        Array.Copy(temp_size, 0, v_acl_len[i], k * 4, 0);
                                    else
                                    {
                                        Array.Copy(temp_size, 0, v_acl_len[i], k * 4, 4);
                                        Array.Copy(BitConverter.GetBytes((long)long_tmpx1[k]), 0, v_cols_arry_b[i], k * sizeof(long), sizeof(long));
                                    }
                                }
                                retcode = XGCSBindParamArrayByPos(ref connpx, i + 1, _Count, (int)(ParameterDirection.Input), bind_type, Arry_Sz, ref v_cols_arry_b[i][0], (int)(sizeof(long)), ref v_acl_len[i][0]);
                            }
                            break;
                        case XGDbType.Double://double
                            {
                                object[] double_tmpx1 = (object[])((XGParameters)tmp_params).Value;
                                v_cols_arry_b[i] = new byte[(int)(sizeof(double) * Arry_Sz)];
                                // 8 is the byte size of a double, the same value sizeof(double)
                                // passes as the element size.
                                byte[] temp_size = BitConverter.GetBytes(8);
                                for (int k = 0; k < Arry_Sz; k++)
                                {
                                    if (double_tmpx1[k] == (object)System.DBNull.Value || null == double_tmpx1[k])
                                        Array.Copy(temp_size, 0, v_acl_len[i], k * 4, 0);
                                    else
                                    {
                                        Array.Copy(temp_size, 0, v_acl_len[i], k * 4, 4);
                                        Array.Copy(BitConverter.GetBytes((double)double_tmpx1[k]), 0, v_cols_arry_b[i], k * sizeof(double), sizeof(double));
                                    }
                                }
                                retcode = XGCSBindParamArrayByPos(ref connpx, i + 1, _Count, (int)(ParameterDirection.Input), bind_type, Arry_Sz, ref v_cols_arry_b[i][0], (int)(sizeof(double)), ref v_acl_len[i][0]);
                            }
                            break;
                        case XGDbType.DateTime://datetime
                            {
                                object[] double_tmpx1 = (object[])((XGParameters)tmp_params).Value;
                                v_cols_arry_b[i] = new byte[(int)(sizeof(long) * Arry_Sz)];
                                byte[] temp_size = BitConverter.GetBytes((int)(sizeof(long)));
                                for (int k = 0; k < Arry_Sz; k++)
                                {
                                    if (double_tmpx1[k] == (object)System.DBNull.Value || null == double_tmpx1[k])
                                        Array.Copy(temp_size, 0, v_acl_len[i], k * 4, 0);
                                    else
                                    {
                                        Array.Copy(temp_size, 0, v_acl_len[i], k * 4, 4);
                                        // Each DateTime is sent as microseconds since the epoch, 8
                                        // bytes per row.
                                        Array.Copy(BitConverter.GetBytes((((DateTime)double_tmpx1[k]).Ticks - 621355968000000000L) / 10), 0, v_cols_arry_b[i], k * sizeof(long), sizeof(long));
                                    }
                                }
                                retcode = XGCSBindParamArrayByPos(ref connpx, i + 1, _Count, (int)(ParameterDirection.Input), bind_type, Arry_Sz, ref v_cols_arry_b[i][0], (int)(sizeof(long)), ref v_acl_len[i][0]);
                            }
                            break;
                        case XGDbType.Date://date
                            {
                                object[] date_params = (object[])((XGParameters)tmp_params).Value;
                                v_cols_arry_b[i] = new byte[12 * Arry_Sz];
                                int date_size = 0;
                                for (int k = 0; k < Arry_Sz; k++)
                                {
                                    // Date texts are packed back to back rather than in fixed
                                    // 12-byte slots, with each row's length in the table. Two
                                    // 10-byte texts fill bytes 0 to 19 of a 24-byte buffer. Each
                                    // element must be a string.
                                    byte[] str_date = System.Text.Encoding.Default.GetBytes((string)date_params[k]);
                                    int date_length = str_date.Length;
                                    Array.Copy(BitConverter.GetBytes(date_length), 0, v_acl_len[i], k * 4, 4);
                                    Array.Copy(str_date, 0, v_cols_arry_b[i], date_size, date_length);
                                    date_size += date_length;
                                }
                                retcode = XGCSBindParamArrayByPos(ref connpx, i + 1, _Count, (int)(ParameterDirection.Input), bind_type, Arry_Sz, ref v_cols_arry_b[i][0], 12, ref v_acl_len[i][0]);
                            }
                            break;
                        case XGDbType.Time://time
                            {
                                object[] date_params = (object[])((XGParameters)tmp_params).Value;
                                // Time texts are packed the same way, in a buffer of 14 bytes per
                                // row, and 14 is passed as the element size.
                                v_cols_arry_b[i] = new byte[14 * Arry_Sz];
                                int date_size = 0;
                                for (int k = 0; k < Arry_Sz; k++)
                                {
                                    byte[] str_date = System.Text.Encoding.Default.GetBytes((string)date_params[k]);
                                    int date_length = str_date.Length;
                                    Array.Copy(BitConverter.GetBytes(date_length), 0, v_acl_len[i], k * 4, 4);
                                    Array.Copy(str_date, 0, v_cols_arry_b[i], date_size, date_length);
                                    date_size += date_length;
                                }
                                retcode = XGCSBindParamArrayByPos(ref connpx, i + 1, _Count, (int)(ParameterDirection.Input), bind_type, Arry_Sz, ref v_cols_arry_b[i][0], 14, ref v_acl_len[i][0]);
                            }
                            break;
                        case XGDbType.Numeric://numeric   
                            {
                                object[] date_params = (object[])((XGParameters)tmp_params).Value;
                                // Numeric elements must be strings; the buffer has 42 bytes per
                                // row, and 42 is passed as the element size.
                                v_cols_arry_b[i] = new byte[42 * Arry_Sz];
                                int date_size = 0;
                                for (int k = 0; k < Arry_Sz; k++)
                                {
                                    byte[] str_date = System.Text.Encoding.Default.GetBytes((string)date_params[k]);
                                    int date_length = str_date.Length;
                                    Array.Copy(BitConverter.GetBytes(date_length), 0, v_acl_len[i], k * 4, 4);
                                    Array.Copy(str_date, 0, v_cols_arry_b[i], date_size, date_length);
                                    date_size += date_length;
                                }
                                retcode = XGCSBindParamArrayByPos(ref connpx, i + 1, _Count, (int)(ParameterDirection.Input), bind_type, Arry_Sz, ref v_cols_arry_b[i][0], 42, ref v_acl_len[i][0]);
                            }
                            break;
                        case XGDbType.VarChar:
                        case XGDbType.Char:
                            {
                                object[] String_params = (object[])((XGParameters)tmp_params).Value;
                                Int64 str_size = 0;
                                for (int j = 0; j < Arry_Sz; j++)
                                    str_size = str_size + ((string)String_params[j]).Length;
                                // The buffer has room for a 4-byte length prefix per row and up to
                                // 3 bytes per character, since one character may encode to several
                                // bytes.
                                v_cols_arry_b[i] = new byte[(int)(4 * Arry_Sz + str_size * 3)];
                                str_size = 0;
                                for (int j = 0; j < Arry_Sz; j++)
                                {
                                    byte[] temp1 = System.Text.Encoding.Default.GetBytes((string)String_params[j]);
                                    int temp2 = temp1.Length;
                                    byte[] temp3 = BitConverter.GetBytes(temp2);
                                    Array.Copy(temp3, 0, v_acl_len[i], j * 4, 4);
                                    // Each row is written as a 4-byte length followed by its
                                    // bytes. Example: "ab" and "xyz" give 4+2+4+3 = 13 bytes used
                                    // in a buffer of 8 + 5×3 = 23; the length table holds 2 and 3.
                                    Array.Copy(temp3, 0, v_cols_arry_b[i], str_size, 4);
                                    str_size += 4;
                                    Array.Copy(temp1, 0, v_cols_arry_b[i], str_size, temp2);
                                    str_size += temp2;
                                }
                                int Buff_size = (int)str_size;
                                // The size passed is the number of bytes actually written, not the
                                // buffer's capacity.
                                retcode = XGCSBindParamArrayByPos(ref connpx, i + 1, _Count, (int)(ParameterDirection.Input), bind_type, Arry_Sz, ref v_cols_arry_b[i][0], Buff_size, ref v_acl_len[i][0]);
                            }
                            break;
                        case XGDbType.Binary:
                            {
                                object[] String_params = (object[])((XGParameters)tmp_params).Value;
                                int str_size = 0;
                                for (int j = 0; j < Arry_Sz; j++)
                                    str_size = str_size + ((byte[])String_params[j]).Length;
                                // The buffer is exact: 4 bytes per row plus the data. Rows of 3
                                // and 0 bytes need 8 + 3 = 11 bytes.
                                v_cols_arry_b[i] = new byte[(int)(4 * Arry_Sz + str_size)];
                                str_size = 0;
                                for (int j = 0; j < Arry_Sz; j++)
                                {
                                    byte[] temp1 = (byte[])String_params[j];
                                    int temp2 = temp1.Length;
                                    byte[] temp3 = BitConverter.GetBytes(temp2);
                                    Array.Copy(temp3, 0, v_acl_len[i], j * 4, 4);
                                    Array.Copy(temp3, 0, v_cols_arry_b[i], str_size, 4);
                                    str_size += 4;
                                    Array.Copy(temp1, 0, v_cols_arry_b[i], str_size, temp2);
                                    str_size += temp2;
                                }
                                retcode = XGCSBindParamArrayByPos(ref connpx, i + 1, _Count, (int)(ParameterDirection.Input), bind_type, Arry_Sz, ref v_cols_arry_b[i][0], str_size, ref v_acl_len[i][0]);
                            }
                            break;
                        case XGDbType.LongVarChar:
                            // Clob and blob arrays cannot be batch-bound; they throw, and so do
                            // ref cursors and any type without a case.
                            throw new Exception("System.CommandExecuteException:BindParamsArrayByPos bindtype error: " + bind_type.ToString());
                        case XGDbType.LongVarBinary:
                            throw new Exception("System.CommandExecuteException:BindParamsArrayByPos bindtype error: " + bind_type.ToString());
                        case XGDbType.IntervalY2M:
                            {
                                object[] date_params = (object[])((XGParameters)tmp_params).Value;
                                // Year-to-month interval texts are packed back to back, with 14
                                // bytes per row of room.
                                v_cols_arry_b[i] = new byte[14 * Arry_Sz];
                                int date_size = 0;
                                for (int k = 0; k < Arry_Sz; k++)
                                {
                                    byte[] str_date = System.Text.Encoding.Default.GetBytes((string)date_params[k]);
                                    int date_length = str_date.Length;
                                    Array.Copy(BitConverter.GetBytes(date_length), 0, v_acl_len[i], k * 4, 4);
                                    Array.Copy(str_date, 0, v_cols_arry_b[i], date_size, date_length);
                                    date_size += date_length;
                                }
                                retcode = XGCSBindParamArrayByPos(ref connpx, i + 1, _Count, (int)(ParameterDirection.Input), bind_type, Arry_Sz, ref v_cols_arry_b[i][0], 14, ref v_acl_len[i][0]);
                            }
                            break;
                        case XGDbType.IntervalD2s:
                            {
                                object[] date_params = (object[])((XGParameters)tmp_params).Value;
                                // Day-to-second interval texts are packed the same way, with 16
                                // bytes per row of room.
                                v_cols_arry_b[i] = new byte[16 * Arry_Sz];
                                int date_size = 0;
                                for (int k = 0; k < Arry_Sz; k++)
                                {
                                    byte[] str_date = System.Text.Encoding.Default.GetBytes((string)date_params[k]);
                                    int date_length = str_date.Length;
                                    Array.Copy(BitConverter.GetBytes(date_length), 0, v_acl_len[i], k * 4, 4);
                                    Array.Copy(str_date, 0, v_cols_arry_b[i], date_size, date_length);
                                    date_size += date_length;
                                }
                                retcode = XGCSBindParamArrayByPos(ref connpx, i + 1, _Count, (int)(ParameterDirection.Input), bind_type, Arry_Sz, ref v_cols_arry_b[i][0], 16, ref v_acl_len[i][0]);
                            }
                            break;
                        case XGDbType.RefCursor://refcursor
                            throw new Exception("System.CommandExecuteException:BindParamsArrayByPos bindtype error: " + bind_type.ToString());
                        default:
                            throw new Exception("System.CommandExecuteException:BindParamsArrayByPos bindtype error: " + bind_type.ToString());
                    }
                }
                else
                {
                    // For typed arrays the mapping uses the array type itself, e.g. int[] or
                    // string[].
                    bind_type = Common_.turn_ArrayDbtype2ObbenexDbType(tmpx_type, tmp_params.m_DbType);
                    switch (bind_type)
                    {
                        case XGDbType.Empty:
                            break;
                        case XGDbType.TinyInt:
                            {
                                v_cols_arry_b[i] = new byte[Arry_Sz];
                                XGDbType chartype = bind_type;
                                if (tmpx_type.FullName == "System.SByte[]")
                                {
                                    // sbyte[] and byte[] are block-copied, and char[] is encoded
                                    // with Encoding.Default; in each case only the first Arry_Sz
                                    // bytes are taken. Any other array type leaves the buffer
                                    // zero.
                                    Buffer.BlockCopy((sbyte[])tmp_params.Value, 0, v_cols_arry_b[i], 0, Arry_Sz);
                                }
                                else if (tmpx_type.FullName == "System.Char[]")
                                {
                                    char[] byte_ori = (char[])tmp_params.Value;
                                    Array.Copy(System.Text.Encoding.Default.GetBytes(byte_ori), 0, v_cols_arry_b[i], 0, Arry_Sz);
                                }
                                else if (tmpx_type.FullName == "System.Byte[]")
                                {
                                    Buffer.BlockCopy((byte[])tmp_params.Value, 0, v_cols_arry_b[i], 0, Arry_Sz);
                                }
                                byte[] const_size = BitConverter.GetBytes(1);
                                for (int k = 0; k < Arry_Sz; k++)
                                {
                                    Array.Copy(const_size, 0, v_acl_len[i], k * 4, 4);
                                }
                                retcode = XGCSBindParamArrayByPos(ref connpx, i + 1, _Count, (int)(ParameterDirection.Input), chartype, Arry_Sz, ref v_cols_arry_b[i][0], (int)(sizeof(byte)), ref v_acl_len[i][0]);
                            }
                            break;
                        case XGDbType.Bool://bool
                            {
                                bool[] bool_tmpx1 = (bool[])((XGParameters)tmp_params).Value;
                                v_cols_arry_b[i] = new byte[Arry_Sz];
                                byte[] const_size = BitConverter.GetBytes(1);
                                for (int k = 0; k < Arry_Sz; k++)
                                {
                                    Array.Copy(const_size, 0, v_acl_len[i], k * 4, 4);
                                }
                                // Buffer.BlockCopy copies a bool as one byte, so true becomes 1
                                // and false 0.
                                Buffer.BlockCopy(bool_tmpx1, 0, v_cols_arry_b[i], 0, Arry_Sz);
                                retcode = XGCSBindParamArrayByPos(ref connpx, i + 1, _Count, (int)(ParameterDirection.Input), bind_type, Arry_Sz, ref v_cols_arry_b[i][0], 1, ref v_acl_len[i][0]);
                            }
                            break;
                        case XGDbType.SmallInt://short
                            {
                                // Typed value arrays cannot hold null, so every row gets the full
                                // element length.
                                short[] short_tmpx1 = (short[])((XGParameters)tmp_params).Value;
                                v_cols_arry_b[i] = new byte[(int)(sizeof(short) * Arry_Sz)];
                                byte[] const_size = BitConverter.GetBytes((int)(sizeof(short)));

                                for (int k = 0; k < Arry_Sz; k++)
                                {
                                    Array.Copy(const_size, 0, v_acl_len[i], k * 4, 4);
                                    Array.Copy(BitConverter.GetBytes(short_tmpx1[k]), 0, v_cols_arry_b[i], k * sizeof(short), sizeof(short));
                                }
                                retcode = XGCSBindParamArrayByPos(ref connpx, i + 1, _Count, (int)(ParameterDirection.Input), bind_type, Arry_Sz, ref v_cols_arry_b[i][0], (int)(sizeof(short)), ref v_acl_len[i][0]);
                            }
                            break;
                        case XGDbType.Int://int
                            {
                                int[] int_tmpx1 = (int[])((XGParameters)tmp_params).Value;
                                v_cols_arry_b[i] = new byte[(int)(sizeof(int) * Arry_Sz)];
                                byte[] const_size = BitConverter.GetBytes((int)(sizeof(int)));

                                for (int k = 0; k < Arry_Sz; k++)
                                {
                                    Array.Copy(const_size, 0, v_acl_len[i], k * 4, 4);
                                    Array.Copy(BitConverter.GetBytes(int_tmpx1[k]), 0, v_cols_arry_b[i], k * sizeof(int), sizeof(int));
                                }
                                retcode = XGCSBindParamArrayByPos(ref connpx, i + 1, _Count, (int)(ParameterDirection.Input), bind_type, Arry_Sz, ref v_cols_arry_b[i][0], (int)(sizeof(int)), ref v_acl_len[i][0]);
                            }
                            break;
                        case XGDbType.Real://float
                            {
                                float[] float_tmpx1 = (float[])((XGParameters)tmp_params).Value;
                                v_cols_arry_b[i] = new byte[(int)(sizeof(float) * Arry_Sz)];
                                byte[] const_size = BitConverter.GetBytes((int)(sizeof(float)));

                                for (int k = 0; k < Arry_Sz; k++)
                                {
                                    Array.Copy(const_size, 0, v_acl_len[i], k * 4, 4);
                                    Array.Copy(BitConverter.GetBytes((float)float_tmpx1[k]), 0, v_cols_arry_b[i], k * sizeof(float), sizeof(float));
                                }
                                retcode = XGCSBindParamArrayByPos(ref connpx, i + 1, _Count, (int)(ParameterDirection.Input), bind_type, Arry_Sz, ref v_cols_arry_b[i][0], (int)(sizeof(float)), ref v_acl_len[i][0]);
                            }
                            break;
                        case XGDbType.BigInt://long
                            {
                                long[] long_tmpx1 = (long[])((XGParameters)tmp_params).Value;
                                v_cols_arry_b[i] = new byte[(int)(sizeof(long) * Arry_Sz)];
                                byte[] const_size = BitConverter.GetBytes((int)(sizeof(long)));

                                for (int k = 0; k < Arry_Sz; k++)
                                {
                                    Array.Copy(const_size, 0, v_acl_len[i], k * 4, 4);
                                    Array.Copy(BitConverter.GetBytes(long_tmpx1[k]), 0, v_cols_arry_b[i], k * sizeof(long), sizeof(long));
                                }
                                retcode = XGCSBindParamArrayByPos(ref connpx, i + 1, _Count, (int)(ParameterDirection.Input), bind_type, Arry_Sz, ref v_cols_arry_b[i][0], (int)(sizeof(long)), ref v_acl_len[i][0]);
                            }
                            break;
                        case XGDbType.Double://double
                            {
                                double[] double_tmpx1 = (double[])((XGParameters)tmp_params).Value;
                                v_cols_arry_b[i] = new byte[(int)(sizeof(double) * Arry_Sz)];
                                // sizeof(long) is 8, the same as a double's size.
                                byte[] const_size = BitConverter.GetBytes((int)(sizeof(long)));
                                for (int k = 0; k < Arry_Sz; k++)
                                {
                                    Array.Copy(const_size, 0, v_acl_len[i], k * 4, 4);
                                    Array.Copy(BitConverter.GetBytes((double)double_tmpx1[k]), 0, v_cols_arry_b[i], k * sizeof(double), sizeof(double));
                                }
                                retcode = XGCSBindParamArrayByPos(ref connpx, i + 1, _Count, (int)(ParameterDirection.Input), bind_type, Arry_Sz, ref v_cols_arry_b[i][0], (int)(sizeof(double)), ref v_acl_len[i][0]);
                            }
                            break;
                        case XGDbType.DateTime://datetime
                            {
                                DateTime[] double_tmpx1 = (DateTime[])((XGParameters)tmp_params).Value;
                                v_cols_arry_b[i] = new byte[(int)(sizeof(long) * Arry_Sz)];
                                byte[] const_size = BitConverter.GetBytes((int)(sizeof(long)));
                                for (int k = 0; k < Arry_Sz; k++)
                                {
                                    Array.Copy(const_size, 0, v_acl_len[i], k * 4, 4);
                                    DateTime a_dt = ((DateTime)double_tmpx1[k]);
                                    Array.Copy(BitConverter.GetBytes((a_dt.Ticks - 621355968000000000L) / 10), 0, v_cols_arry_b[i], k * sizeof(long), sizeof(long));
                                }
                                retcode = XGCSBindParamArrayByPos(ref connpx, i + 1, _Count, (int)(ParameterDirection.Input), bind_type, Arry_Sz, ref v_cols_arry_b[i][0], (int)(sizeof(long)), ref v_acl_len[i][0]);
                            }
                            break;
                        case XGDbType.Date://date
                            {
                                // A string[] is required for Date, Time, Numeric and the interval
                                // types on this path.
                                string[] date_params = (string[])((XGParameters)tmp_params).Value;
                                v_cols_arry_b[i] = new byte[12 * Arry_Sz];
                                int date_size = 0;
                                for (int k = 0; k < Arry_Sz; k++)
                                {
                                    byte[] str_date = System.Text.Encoding.Default.GetBytes(date_params[k]);
                                    int date_length = str_date.Length;
                                    Array.Copy(BitConverter.GetBytes(date_length), 0, v_acl_len[i], k * 4, 4);
                                    Array.Copy(str_date, 0, v_cols_arry_b[i], date_size, date_length);
                                    date_size += date_length;
                                }
                                retcode = XGCSBindParamArrayByPos(ref connpx, i + 1, _Count, (int)(ParameterDirection.Input), bind_type, Arry_Sz, ref v_cols_arry_b[i][0], 12, ref v_acl_len[i][0]);
                            }
                            break;
                        case XGDbType.Time://time
                            {
                                string[] date_params = (string[])((XGParameters)tmp_params).Value;
                                v_cols_arry_b[i] = new byte[14 * Arry_Sz];
                                int date_size = 0;
                                for (int k = 0; k < Arry_Sz; k++)
                                {
                                    byte[] str_date = System.Text.Encoding.Default.GetBytes(date_params[k]);
                                    int date_length = str_date.Length;
                                    Array.Copy(BitConverter.GetBytes(date_length), 0, v_acl_len[i], k * 4, 4);
                                    Array.Copy(str_date, 0, v_cols_arry_b[i], date_size, date_length);
                                    date_size += date_length;
                                }
                                retcode = XGCSBindParamArrayByPos(ref connpx, i + 1, _Count, (int)(ParameterDirection.Input), bind_type, Arry_Sz, ref v_cols_arry_b[i][0], 14, ref v_acl_len[i][0]);
                            }
                            break;
                        case XGDbType.Numeric://numeric   
                            {
                                string[] date_params = (string[])((XGParameters)tmp_params).Value;
                                v_cols_arry_b[i] = new byte[42 * Arry_Sz];
                                int date_size = 0;
                                for (int k = 0; k < Arry_Sz; k++)
                                {
                                    byte[] str_date = System.Text.Encoding.Default.GetBytes(date_params[k]);
                                    int date_length = str_date.Length;
                                    Array.Copy(BitConverter.GetBytes(date_length), 0, v_acl_len[i], k * 4, 4);
                                    Array.Copy(str_date, 0, v_cols_arry_b[i], date_size, date_length);
                                    date_size += date_length;
                                }
                                retcode = XGCSBindParamArrayByPos(ref connpx, i + 1, _Count, (int)(ParameterDirection.Input), bind_type, Arry_Sz, ref v_cols_arry_b[i][0], 42, ref v_acl_len[i][0]);
                            }
                            break;
                        case XGDbType.VarChar:
                        case XGDbType.Char:
                            {
                                // A string[] also passes this object[] cast, because arrays of a
                                // reference type convert to object[]; the packing is the same as
                                // in the object[] path.
                                object[] String_params = (object[])((XGParameters)tmp_params).Value;
                                Int64 str_size = 0;
                                for (int j = 0; j < Arry_Sz; j++)
                                    str_size = str_size + ((string)String_params[j]).Length;
                                v_cols_arry_b[i] = new byte[(int)(4 * Arry_Sz + str_size * 3)];
                                str_size = 0;
                                for (int j = 0; j < Arry_Sz; j++)
                                {
                                    byte[] temp1 = System.Text.Encoding.Default.GetBytes((string)String_params[j]);
                                    int temp2 = temp1.Length;
                                    byte[] temp3 = BitConverter.GetBytes(temp2);
                                    Array.Copy(temp3, 0, v_acl_len[i], j * 4, 4);
                                    Array.Copy(temp3, 0, v_cols_arry_b[i], str_size, 4);
                                    str_size += 4;
                                    Array.Copy(temp1, 0, v_cols_arry_b[i], str_size, temp2);
                                    str_size += temp2;
                                }
                                int temp_size = (int)str_size;
                                retcode = XGCSBindParamArrayByPos(ref connpx, i + 1, _Count, (int)(ParameterDirection.Input), bind_type, Arry_Sz, ref v_cols_arry_b[i][0], temp_size, ref v_acl_len[i][0]);
                            }
                            break;
                        case XGDbType.Binary:
                            {
                                // byte[][] passes the object[] cast in the same way, and each row
                                // keeps a 4-byte length prefix.
                                object[] String_params = (object[])((XGParameters)tmp_params).Value;
                                int str_size = 0;
                                for (int j = 0; j < Arry_Sz; j++)
                                    str_size = str_size + ((byte[])String_params[j]).Length;
                                v_cols_arry_b[i] = new byte[(int)(4 * Arry_Sz + str_size)];
                                str_size = 0;
                                for (int j = 0; j < Arry_Sz; j++)
                                {
                                    byte[] temp1 = (byte[])String_params[j];
                                    int temp2 = temp1.Length;
                                    byte[] temp3 = BitConverter.GetBytes(temp2);
                                    Array.Copy(temp3, 0, v_acl_len[i], j * 4, 4);
                                    Array.Copy(temp3, 0, v_cols_arry_b[i], str_size, 4);
                                    str_size += 4;
                                    Array.Copy(temp1, 0, v_cols_arry_b[i], str_size, temp2);
                                    str_size += temp2;
                                }
                                retcode = XGCSBindParamArrayByPos(ref connpx, i + 1, _Count, (int)(ParameterDirection.Input), bind_type, Arry_Sz, ref v_cols_arry_b[i][0], str_size, ref v_acl_len[i][0]);
                            }
                            break;
                        case XGDbType.LongVarChar:
                            throw new Exception("System.CommandExecuteException:BindParamsArrayByPos bindtype error: " + bind_type.ToString());
                        case XGDbType.LongVarBinary:
                            throw new Exception("System.CommandExecuteException:BindParamsArrayByPos bindtype error: " + bind_type.ToString());
                        case XGDbType.IntervalY2M:
                            {
                                string[] date_params = (string[])((XGParameters)tmp_params).Value;
                                v_cols_arry_b[i] = new byte[14 * Arry_Sz];
                                int date_size = 0;
                                for (int k = 0; k < Arry_Sz; k++)
                                {
                                    byte[] str_date = System.Text.Encoding.Default.GetBytes(date_params[k]);
                                    int date_length = str_date.Length;
                                    Array.Copy(BitConverter.GetBytes(date_length), 0, v_acl_len[i], k * 4, 4);
                                    Array.Copy(str_date, 0, v_cols_arry_b[i], date_size, date_length);
                                    date_size += date_length;
                                }
                                retcode = XGCSBindParamArrayByPos(ref connpx, i + 1, _Count, (int)(ParameterDirection.Input), bind_type, Arry_Sz, ref v_cols_arry_b[i][0], 14, ref v_acl_len[i][0]);
                            }
                            break;
                        case XGDbType.IntervalD2s:
                            {
                                string[] date_params = (string[])((XGParameters)tmp_params).Value;
                                v_cols_arry_b[i] = new byte[16 * Arry_Sz];
                                int date_size = 0;
                                for (int k = 0; k < Arry_Sz; k++)
                                {
                                    byte[] str_date = System.Text.Encoding.Default.GetBytes(date_params[k]);
                                    int date_length = str_date.Length;
                                    Array.Copy(BitConverter.GetBytes(date_length), 0, v_acl_len[i], k * 4, 4);
                                    Array.Copy(str_date, 0, v_cols_arry_b[i], date_size, date_length);
                                    date_size += date_length;
                                }
                                retcode = XGCSBindParamArrayByPos(ref connpx, i + 1, _Count, (int)(ParameterDirection.Input), bind_type, Arry_Sz, ref v_cols_arry_b[i][0], 16, ref v_acl_len[i][0]);
                            }
                            break;
                        case XGDbType.RefCursor://refcursor
                            throw new Exception("System.CommandExecuteException:BindParamsArrayByPos bindtype error: " + bind_type.ToString());
                        default:
                            throw new Exception("System.CommandExecuteException:BindParamsArrayByPos bindtype error: " + bind_type.ToString());
                    }
                }
            }
            if (retcode < 0)
            {
                return retcode;
            }
            // Returns the number of parameters processed when the last bind did not fail.
            ret = _Count;
            return (ret);
        }

        /// <summary>
        /// Binds each parameter's array at the position of its ':name' among the distinct names of
        /// the text, in the order they first appear, whatever order the parameters were added in:
        /// for "... :b, :a, :b" the parameter named b goes to position 1 and a to position 2.
        /// Names match without regard to case, with or without a leading ':'.
        /// </summary>
        private static int BindParamsArray_By_Names(IntPtr connpx, XGParameterCollection xgparams_list, int Arry_Sz, byte[][] v_cols_arry_b, byte[][] v_acl_len, string cmdsql)
        {
            int _Count = xgparams_list.Count;
            int ret = 0, retcode = 0;
            string[] param_name_list = new string[_Count];
            for (int i = 0; i < _Count; i++)
            {
                // TrimStart removes every leading ':', so "::id" also matches "id".
                param_name_list[i] = ((XGParameters)xgparams_list[i]).ParameterName.TrimStart(':');
            }
            XGParameterCollection by_pos = new XGParameterCollection();
            foreach (string name in Placeholder_Names(cmdsql))
            {
                // Finds the parameter for this placeholder by name, ignoring case. The by-position
                // order then follows the text, not the order the parameters were added in.
                int idx = Array.FindIndex(param_name_list, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
                by_pos.Add((object)xgparams_list[idx]);
            }
            // The positional binder sees only the distinct names, so a name used twice in the text
            // is bound once.
            retcode = BindParamsArray_By_Pos(connpx, by_pos, Arry_Sz, v_cols_arry_b, v_acl_len);
            if (retcode < 0)
            {
                return retcode;
            }
            ret = _Count;
            return (ret);
        }

        /// <summary>
        /// The distinct ':name' placeholders of the text in the order they first appear. Quoted
        /// text is passed over, and so are '::' casts, ':=' and ':' before a digit.
        /// </summary>
        private static List<string> Placeholder_Names(string cmdsql)
        {
            List<string> names = new List<string>();
            // The quote character that is open, or '\0' outside quotes.
            char quote = '\0';
            for (int i = 0; i < cmdsql.Length; i++)
            {
                char ch = cmdsql[i];
                // Inside quotes everything is skipped until the same quote character appears. A
                // doubled quote, as in 'it''s', closes and reopens, so the literal stays skipped.
                if (quote != '\0')
                {
                    if (ch == quote)
                        quote = '\0';
                }
                else if (ch == '\'' || ch == '"')
                    quote = ch;
                else if (ch == ':' && i + 1 < cmdsql.Length && (char.IsLetter(cmdsql[i + 1]) || cmdsql[i + 1] == '_') && (i == 0 || cmdsql[i - 1] != ':'))
                {
                    int end = i + 1;
                    while (end < cmdsql.Length && (char.IsLetterOrDigit(cmdsql[end]) || cmdsql[end] == '_'))
                        end++;
                    string name = cmdsql.Substring(i + 1, end - i - 1);
                    if (!names.Exists(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)))
                        names.Add(name);
                    // Jumps to the name's last character, so the loop carries on right after the
                    // name.
                    i = end - 1;
                }
            }
            return names;
        }

        /// <summary>
        /// Returns 0 with no parameters, 2 if the text contains '?' anywhere (even inside quotes),
        /// 3 when a ':' starts something other than a digit, '=' or ":MI:SS", and -1 otherwise.
        /// Example: "to_char(d,'HH24:MI:SS')" skips ":MI:SS", finds no further ':', and returns -1.
        /// </summary>
        private static int judge_sqlparams(string cmdsql, int param_num)
        {
            int cmd_len = cmdsql.Length;
            if (param_num <= 0)
                return 0;
            if (cmdsql.Contains("?"))
                return 2;
            else if (cmdsql.Contains(":"))
            {
                int idx_pos = cmdsql.IndexOf(':');
                while (idx_pos < cmd_len)
                {
                    char ch = cmdsql[idx_pos + 1];
                    // A ':' before a digit or '=' is not a placeholder; the scan moves one
                    // character on and looks for the next ':'.
                    if (ch >= '0' && ch <= '9' || ch == '=')
                    {
                        idx_pos += 1;
                    }
                    else
                    {
                        string tmp_f = ":MI:SS";
                        // Six or fewer characters from the ':' to the end, as in ":abc", are taken
                        // as a name and return 3.
                        if (cmdsql.Substring(idx_pos).Length <= 6)
                            return 3;
                        string tmp_sub = cmdsql.Substring(idx_pos, 6);
                        // The time-format text ":MI:SS" is compared in upper case and skipped
                        // whole, so both of its colons are passed over.
                        if (tmp_f == tmp_sub.ToUpper())
                        {
                            idx_pos += 6;
                        }
                        else
                            return 3;
                    }
                    int tmp_pos = cmdsql.Substring(idx_pos).IndexOf(':');
                    if (tmp_pos < 0)
                        return -1;
                    else
                        idx_pos = tmp_pos + idx_pos;
                }
                return -1;
            }
            else
                return -1;
        }

        /// <summary>
        /// Uses the same scan as judge_sqlparams, but returns true for a '?' or a named placeholder
        /// and false otherwise. The parameter count is not checked.
        /// </summary>
        private static bool Judge_withParam(string cmdsql)
        {
            if (cmdsql.Contains("?"))
                return true;
            else if (cmdsql.Contains(":"))
            {
                int cmd_len = cmdsql.Length;
                int idx_pos = cmdsql.IndexOf(':');
                while (idx_pos < cmd_len)
                {
                    char ch = cmdsql[idx_pos + 1];
                    if (ch >= '0' && ch <= '9' || ch == '=')
                    {
                        idx_pos += 1;
                    }
                    else
                    {
                        string tmp_f = ":MI:SS";
                        if (cmdsql.Substring(idx_pos).Length <= 6)
                            return true;
                        string tmp_sub = cmdsql.Substring(idx_pos, 6);
                        if (tmp_f == tmp_sub.ToUpper())
                        {
                            idx_pos += 6;
                        }
                        else
                            return true;
                    }
                    int tmp_pos = cmdsql.Substring(idx_pos).IndexOf(':');
                    if (tmp_pos < 0)
                        return false;
                    else
                        idx_pos = tmp_pos + idx_pos;
                }
                return false;
            }
            else
                return false;
        }

        #region 获取最后插入行的rowid
        /// <summary>
        /// Reads the rowid of the last insert on this command's connection as text. The connection
        /// has to be open (state 1).
        /// </summary>
        public String get_insert_rowid()
        {
            byte[] rowid = new byte[32];
            int len = 0;
            if (Connection.state == 1)
            {
                this.connp = Connection.pconn;
            }
            else
                throw new Exception("[E34301]:System.InValidConnectionException:指定的连接无效或者尚未打开");
            get_insertid(ref connp, ref rowid[0]);
            // The length is the position of the first zero byte. If none of the 32 bytes is zero,
            // len stays 0 and an empty string is returned.
            for (int i = 0; i < rowid.Length; i++)
            {
                if (rowid[i] == '\0')
                {
                    len = i;
                    break;
                }
            }
            byte[] rowid_real_val = new byte[len];
            Array.Copy(rowid, rowid_real_val, len);
            return System.Text.Encoding.Default.GetString(rowid_real_val);

        }
        #endregion
    }
}
