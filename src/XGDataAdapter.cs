using System;
using System.Runtime.InteropServices;
using System.Data;
using System.Data.Common;
using System.Collections;
using System.Text;

namespace DalviZo
{
    /// <summary>
    /// Represents a set of data commands and a database connection that are used to fill the System.Data.DataSet
    /// and update a database. This class cannot be inherited.
    /// </summary>
    [System.ComponentModel.DefaultEvent("RowUpdated")]
    public sealed class XGDataAdapter : DbDataAdapter, IDbDataAdapter, IDataAdapter, System.ICloneable
    {
        private XGCommand m_DeleteCommand;
        private XGCommand m_InsertCommand;
        private XGCommand m_SelectCommand;
        private XGCommand m_UpdateCommand;
        private string m_Select_TableName;
        private string m_Select_sql;
        private string m_Insert_sql;
        private string m_Update_sql;
        private string m_Delete_sql;
        private XGConnection m_Connection;
        private bool m_event_isOn;
        private bool m_new_conn;
        System.Collections.ArrayList m_BookMark;
        System.Collections.ArrayList _Update_list;
        System.Collections.ArrayList _Insert_list;
        System.Collections.ArrayList _Delete_list;
        int m_Cur_FieldCount;
        string[] m_Cur_Colname;
        Type[] m_Cur_ColType;
        [DllImport("xugusql", CallingConvention = CallingConvention.Cdecl, EntryPoint = "XGC_BindParamByPos", CharSet = CharSet.Ansi)]
        private static extern int
        XGCSBindParamByPos(ref System.IntPtr p_conn, int param_no, int param_type, XGDbType datatype,
        ref byte value, int param_size, ref int rlen_val);
        [DllImport("xugusql", CallingConvention = CallingConvention.Cdecl, EntryPoint = "XGC_Prepare2", CharSet = CharSet.Ansi)]
        private static extern int
        XGCSPrepare2(ref System.IntPtr p_conn,
                 string cmd_sql, out byte bt_prepare_name);
        [DllImport("xugusql", CallingConvention = CallingConvention.Cdecl, EntryPoint = "XGC_UnPrepare", CharSet = CharSet.Ansi)]
        private static extern int XGCSUnPrepare(ref System.IntPtr p_conn, string prepare_name);

        /// <summary>
        /// Default Constructor of XGDataAdapter class.
        /// </summary>
        public XGDataAdapter()
        {
            this.m_Connection = null;
            this.m_Select_sql = "";
            this.m_Insert_sql = "";
            this.m_Update_sql = "";
            this.m_Delete_sql = "";
            this.m_DeleteCommand = null;
            this.m_InsertCommand = null;
            this.m_UpdateCommand = null;
            this.m_event_isOn = false;
            this.m_new_conn = false;
        }

        /// <summary>
        /// Constructor of XGDataAdapter class that takes a selectCommand as a parameter.
        /// </summary>
        /// <param name="selectCommand">A XGCommand that is assigned to the SelectCommand property.</param>
        public XGDataAdapter(XGCommand selectCommand)
        {
            m_SelectCommand = selectCommand;
            m_Select_sql = m_SelectCommand.CommandText;
            m_event_isOn = false;
            m_new_conn = false;
        }

        /// <summary>
        /// Constructor of XGDataAdapter class that takes a selectCommandText string and a selectConnection that are going to be assigned to a selectCommand.
        /// </summary>
        /// <param name="selectCommandText">The text string that will be assigned as a selectCommand.</param>
        /// <param name="selectConnection">The XGConnection that will be assigned as a selectCommand's connection.</param>
        public XGDataAdapter(string selectCommandText, XGConnection selectConnection)
        {
            m_SelectCommand = new XGCommand(selectCommandText, selectConnection);
            base.SelectCommand = m_SelectCommand;
            this.m_Select_sql = selectCommandText;
            m_event_isOn = false;
            m_new_conn = false;
        }

        /// <summary>
        /// Constructor of XGDataAdapter class that takes a selectCommandText string and a selectConnectionString that are going to be assigned to a selectCommand and a selectConnection.
        /// </summary>
        /// <param name="selectCommandText">The text string that will be assigned as a selectCommand.</param>
        /// <param name="selectConnectionString">The string that will be assigned to establish a XGConnection handle as a selectCommand's connection.</param>
        public XGDataAdapter(string selectCommandText, string selectConnectionString)
        {
            XGConnection conn = new XGConnection(selectConnectionString);
            m_Connection = conn;
            try
            {
                conn.Open();
                m_new_conn = true;
            }
            catch(Exception e)
            {
                throw e;
            }
            m_SelectCommand = new XGCommand(selectCommandText, conn);
            base.SelectCommand = m_SelectCommand;
        }

        
        /// <summary>
        /// DeleteCommand is automatically generated when fill the DataSet if the query command is able to modify.
        /// </summary>
        public new XGCommand DeleteCommand
        {
            get
            {
                if (m_DeleteCommand != null)
                    m_DeleteCommand.CommandText = m_Delete_sql;
                return m_DeleteCommand;
            }
            set
            {

                m_DeleteCommand = value;
            }
        }

        /// <summary>
        /// InsertCommand is automatically generated when fill the DataSet if the query command is able to modify.
        /// </summary>
        public new XGCommand InsertCommand
        {
            get
            {
                if (m_InsertCommand != null)
                    m_InsertCommand.CommandText = m_Insert_sql;
                return m_InsertCommand;
            }
            set
            {

                m_InsertCommand = value;
            }
        }

        /// <summary>
        /// A command text of DQL statement used to retrieve data from the datasource.
        /// </summary>
        public new XGCommand SelectCommand
        {
            get
            {
                return m_SelectCommand;
            }
            set
            {
                m_SelectCommand = value;
            }
        }

        /// <summary>
        /// UpdateCommand is automatically generated when fill the DataSet if the query command is able to modify.
        /// </summary>
        public new XGCommand UpdateCommand
        {
            get
            {
                if (m_UpdateCommand != null)
                    m_UpdateCommand.CommandText = m_Update_sql;
                return m_UpdateCommand;
            }
            set
            {
                m_UpdateCommand = value;
            }
        }


        /// <summary>
        /// Adds or refreshes rows in the System.Data.DataSet to match those in the data source using the System.Data.DataSet name.
        /// </summary>
        /// <param name="dataSet">A System.Data.DataSet to fill with records and, if necessary, schema.</param>
        /// <returns>The number of rows successfully added to or refreshed in the System.Data.DataSet. This does not include rows affected by statements that do not return rows.</returns>
        public int Fill(DataSet dataSet, string srcTable)
        {
            // Rows are taken only from the query's own columns; trailing ROWID columns are treated
            // as hidden and never become table columns. A table of that name already in the set
            // is refreshed as Fill(DataTable) does.
            if (dataSet.Tables.Contains(srcTable))
                return Fill(dataSet.Tables[srcTable]);
            int count = 0;
            bool access_not_book = true;
            DataTable dataTable = new DataTable(srcTable);
            XGCommand setrowid = new XGCommand();
            setrowid.Connection = this.m_SelectCommand.Connection;
            // The server appends row ids only while RETURN_ROWID is on, so it is switched on
            // before the prepare and switched off again after the read.
            setrowid.CommandText = "SET RETURN_ROWID ON;";
            setrowid.ExecuteNonQuery();
            m_Connection = setrowid.Connection;
            // The native prepare writes a nul-terminated statement name into this buffer, so the
            // name must fit in 100 bytes.
            byte[] pre_name = new byte[100];
            XGCSPrepare2(ref m_SelectCommand.Connection.pconn, this.m_SelectCommand.CommandText, out pre_name[0]);
            string pre_name2 = System.Text.Encoding.Default.GetString(pre_name);
            pre_name2 = pre_name2.TrimEnd('\0');
            string sql_ = this.m_SelectCommand.CommandText;
            // The prepared statement is executed by name; the table name is parsed from the saved
            // text, which the command gets back after the read.
            this.m_SelectCommand.CommandText = "? " + pre_name2;
            XGDataReader reader = this.m_SelectCommand.ExecuteReader();
            this.m_SelectCommand.CommandText = sql_;
            m_Select_TableName = GetFullTableName(sql_);
            int col_num = reader.FieldCount;
            //determine whether extra rowid column existed or not,if not,the record set will be not able to update.
            string colname_c = reader.GetName((col_num - 1)).TrimEnd('\0');
            // The loop strips every trailing ROWID column, so col_num ends at the count of real
            // columns; a result made only of ROWID columns would index below zero.
            while (colname_c.Equals("ROWID"))
            {
                col_num--;
                colname_c = reader.GetName((col_num - 1)).TrimEnd('\0');
            }
            // Editing is enabled only when exactly one ROWID column follows the data, e.g. 5
            // fields with 4 real ones; none, or two or more (as a join would give), leaves the
            // result read-only.
            if (col_num == reader.FieldCount || col_num + 2 <= reader.FieldCount)
                access_not_book = false;
            string[] colname = new string[col_num];
            Type[] coltype = new Type[col_num];
            if (access_not_book)
            {
                if (m_BookMark == null)
                    m_BookMark = new ArrayList();
                else
                    m_BookMark.Clear();
            }
            for (int i = 0; i < col_num; i++)
            {
                colname[i] = reader.GetName(i).TrimEnd('\0');
                coltype[i] = reader.GetFieldType(i);
            }
            // Duplicate names get a numeric suffix, e.g. a second ID becomes ID1 and a third
            // becomes ID2, because DataColumnCollection rejects repeated names.
            for (int i = 0; i < col_num; i++)
            {
                //禁止相同列名出现
                if (i > 0)
                {
                    int exist_idx = dataTable.Columns.IndexOf(colname[i]);
                    if (exist_idx == -1)
                        dataTable.Columns.Add(colname[i], coltype[i]);
                    else
                    {
                        int cnt = 1;
                        string tmp_colname = colname[i];
                        while (exist_idx >= 0)
                        {
                            tmp_colname = colname[i] + cnt.ToString();
                            exist_idx = dataTable.Columns.IndexOf(tmp_colname);
                            cnt++;
                        }
                        colname[i] = tmp_colname;
                        dataTable.Columns.Add(colname[i], coltype[i]);
                    }
                }
                else
                    dataTable.Columns.Add(colname[i], coltype[i]);
            }
            //fetch data
            while (reader.Read())
            {
                DataRow dataRow = dataTable.NewRow();
                for (int k = 0; k < col_num; k++)
                    dataRow[k] = reader.GetValue(k);
                if (access_not_book)
                    m_BookMark.Add(reader.GetValue(col_num));
                dataTable.Rows.Add(dataRow);
                count++;
            }
            // The loaded rows are accepted, so a deleted row keeps its place (and its bookmark)
            // until Update.
            dataTable.AcceptChanges();
            //add
            dataSet.Tables.Add(dataTable);
            reader.Dispose();
            XGCSUnPrepare(ref this.m_SelectCommand.Connection.pconn, pre_name2);
            m_Cur_FieldCount = col_num;
            m_Cur_Colname = colname;
            m_Cur_ColType = coltype;
            if (access_not_book)
            {
                // Handlers are attached after the rows are loaded, so the fill itself is not
                // recorded as pending inserts.
                dataSet.Tables[srcTable].RowChanged += On_DataRowChange;
                dataSet.Tables[srcTable].RowDeleting += On_DataRowChange_delete;
                setrowid.CommandText = "SET RETURN_ROWID OFF;";
                setrowid.ExecuteNonQuery();
                _Update_list = new ArrayList();
                _Insert_list = new ArrayList();
                _Delete_list = new ArrayList();
                m_event_isOn = true;
            }
            else
            {
                setrowid.CommandText = "SET RETURN_ROWID OFF;";
                setrowid.ExecuteNonQuery();
                m_event_isOn = false;
            }
            return count;
        }

        /// <summary>
        /// Adds or refreshes rows in the System.Data.DataSet to match those in the data source using the default srcTable string 'Table1'.
        /// </summary>
        /// <param name="dataSet">A System.Data.DataSet to fill with records and, if necessary, schema.</param>
        /// <returns>The number of rows successfully added to or refreshed in the System.Data.DataSet. This does not include rows affected by statements that do not return rows.</returns>
        public int Fill(DataSet dataSet)
        {
            return Fill(dataSet, "Table1");
        }

        /// <summary>
        /// Adds or refreshes rows in a specified range in the System.Data.DataSet to match those in the data source using the System.Data.DataTable.TableName.
        /// </summary>
        /// <param name="dataTable">The System.Data.DataTable to fill with records and, if necessary, schema.</param>
        /// <returns>The number of rows successfully added to or refreshed in the System.Data.DataSet. This does not include rows affected by statements that do not return rows.</returns>
        public int Fill(DataTable dataTable)
        {
            // Filling a table throws away its existing columns and rows first, so a reused table
            // always takes the new query's shape. Handlers of an earlier Fill come off first, so
            // they are attached once.
            int count = 0;
            bool access_not_book = true;
            dataTable.RowChanged -= On_DataRowChange;
            dataTable.RowDeleting -= On_DataRowChange_delete;
            //clear dataTable
            dataTable.Columns.Clear();
            dataTable.Clear();
            XGCommand setrowid = new XGCommand();
            setrowid.Connection = this.m_SelectCommand.Connection;
            setrowid.CommandText = "SET RETURN_ROWID ON;";
            setrowid.ExecuteNonQuery();
            m_Connection = setrowid.Connection;
            byte[] pre_name = new byte[100];
            XGCSPrepare2(ref m_SelectCommand.Connection.pconn, this.m_SelectCommand.CommandText, out pre_name[0]);
            string pre_name2 = System.Text.Encoding.Default.GetString(pre_name);
            pre_name2 = pre_name2.TrimEnd('\0');
            string sql_ = this.m_SelectCommand.CommandText;
            this.m_SelectCommand.CommandText = "? " + pre_name2;
            XGDataReader reader = this.m_SelectCommand.ExecuteReader();
            this.m_SelectCommand.CommandText = sql_;
            m_Select_TableName = GetFullTableName(sql_);
            int col_num = reader.FieldCount;
            string colname_c = reader.GetName((col_num - 1)).TrimEnd('\0');
            while (colname_c.Equals("ROWID"))
            {
                col_num--;
                colname_c = reader.GetName((col_num - 1)).TrimEnd('\0');
            }
            if (col_num == reader.FieldCount || col_num + 2 <= reader.FieldCount)
                access_not_book = false;
            string[] colname = new string[col_num];
            Type[] coltype = new Type[col_num];
            if (access_not_book)
            {
                if (m_BookMark == null)
                    m_BookMark = new ArrayList();
                else
                    m_BookMark.Clear();
            }
            for (int i = 0; i < col_num; i++)
            {
                colname[i] = reader.GetName(i).TrimEnd('\0');
                coltype[i] = reader.GetFieldType(i);
            }
            for (int i = 0; i < col_num; i++)
            {
                //禁止相同列名出现
                if (i > 0)
                {
                    int exist_idx = dataTable.Columns.IndexOf(colname[i]);
                    if (exist_idx == -1)
                        dataTable.Columns.Add(colname[i], coltype[i]);
                    else
                    {
                        int cnt = 1;
                        string tmp_colname = colname[i];
                        while (exist_idx >= 0)
                        {
                            tmp_colname = colname[i] + cnt.ToString();
                            exist_idx = dataTable.Columns.IndexOf(tmp_colname);
                            cnt++;
                        }
                        colname[i] = tmp_colname;
                        dataTable.Columns.Add(colname[i], coltype[i]);
                    }
                }
                else
                    dataTable.Columns.Add(colname[i], coltype[i]);
            }
            //fetch data
            while (reader.Read())
            {
                DataRow dataRow = dataTable.NewRow();
                for (int k = 0; k < col_num; k++)
                    dataRow[k] = reader.GetValue(k);
                if (access_not_book)
                    this.m_BookMark.Add(reader.GetValue(col_num));
                dataTable.Rows.Add(dataRow);
                count++;
            }
            dataTable.AcceptChanges();
            reader.Dispose();
            XGCSUnPrepare(ref this.m_SelectCommand.Connection.pconn, pre_name2);
            m_Cur_FieldCount = col_num;
            m_Cur_Colname = colname;
            m_Cur_ColType = coltype;
            if (access_not_book)
            {
                dataTable.RowChanged += On_DataRowChange;
                dataTable.RowDeleting += On_DataRowChange_delete;
                setrowid.CommandText = "SET RETURN_ROWID OFF;";
                setrowid.ExecuteNonQuery();
                this._Update_list = new ArrayList();
                this._Insert_list = new ArrayList();
                this._Delete_list = new ArrayList();
                m_event_isOn = true;
            }
            else
            {
                setrowid.CommandText = "SET RETURN_ROWID OFF;";
                setrowid.ExecuteNonQuery();
                m_event_isOn = false;
            }
            return count;
        }

        /// <summary>
        /// Calls the respective INSERT, UPDATE, DELETE statements for each inserted, updated, or deleted row in the System.Data.DataTable whose name is the System.Data.IDataAdapter.Update(System.Data.DataSet).
        /// </summary>
        /// <param name="dataSet">A System.Data.DataSet to use to update the data source.</param>
        /// <param name="srcTable">The name of the source table in the System.Data.DataSet.</param>
        /// <returns>The number of rows successfully updated in the data source.</returns>
        public int Update(DataSet dataSet, string srcTable)
        {
            DataTable dataTable = dataSet.Tables[srcTable];
            int count = 0;
            XGDbType[] col_types;
            String tablename = m_Select_TableName;
            
            string wh_sql_ = "";
            string extra_stmt_ = "";
            // Results that are not editable have no row ids, so Update refuses them before any
            // statement is sent.
            if (!m_event_isOn)
                throw new Exception("[E34601]:System.InValidUpdateException:多表连接查询或基于统计的查询不允许数据更改");
            // Updates
            if (_Update_list.Count > 0)
            {
                // The SET list covers every column in table order, e.g. " A=?, B=?"; parameters
                // below are added in the same order.
                for (int j = 0; j < this.m_Cur_FieldCount; j++)
                {
                    extra_stmt_ = extra_stmt_ + " " + this.m_Cur_Colname[j].TrimEnd('\0') + "=?";
                    if (j < this.m_Cur_FieldCount - 1)
                        extra_stmt_ += ",";
                }
            }
            for (int i = 0; i < _Update_list.Count; i++)
            {
                object j = _Update_list[i];
                if (this.m_UpdateCommand == null)
                    this.m_UpdateCommand = new XGCommand();
                this.m_UpdateCommand.Connection = this.m_Connection;
                Object[] update_row = (Object[])j;
                int rr = (int)update_row[0];
                // The row's position in the table picks its bookmark; Fill accepts the rows it
                // reads, so deleted rows keep their places and the positions stay those read.
                wh_sql_ = "ROWID='" + m_BookMark[rr]?.ToString() + "';";
                m_Update_sql = "UPDATE " + tablename + " SET " + extra_stmt_ + " WHERE " + wh_sql_;
                m_UpdateCommand.CommandText = m_Update_sql;
                int m_column_num_ = m_Cur_FieldCount;
                col_types = new XGDbType[m_column_num_];
                for (int k = 0; k < m_column_num_; k++)
                {
                    col_types[k] = Common_.turn_SiglDbtype2ObbenexDbType(m_Cur_ColType[k], XGDbType.VarChar);
                    // Parameters are positional and take the row values from index 1 onward; index
                    // 0 holds the row position.
                    this.m_UpdateCommand.Parameters.Add("?", col_types[k]).Value = update_row[k + 1];
                }
                count += this.m_UpdateCommand.ExecuteNonQuery();
                this.m_UpdateCommand.Parameters.Clear();
            }
            _Update_list.Clear();
            // Inserts
            string stmt_2 = "";
            string stmt_3 = "";
            if (_Insert_list.Count > 0)
            {
                for (int j = 0; j < this.m_Cur_FieldCount; j++)
                {
                    stmt_3 += this.m_Cur_Colname[j].TrimEnd('\0');
                    stmt_2 += "?";
                    if (j < this.m_Cur_FieldCount - 1)
                    {
                        stmt_2 += ",";
                        stmt_3 += ",";
                    }
                }
            }
            // The columns are named, so a query over some of a table's columns inserts into those.
            m_Insert_sql = "Insert into " + tablename + " (" + stmt_3 + ") values(" + stmt_2 + ")";

            for (int i = 0; i < _Insert_list.Count; i++)
            {
                object j = _Insert_list[i];
                if (this.m_InsertCommand == null)
                    this.m_InsertCommand = new XGCommand();
                this.m_InsertCommand.Connection = this.m_Connection;
                this.m_InsertCommand.CommandText = m_Insert_sql;
                Object[] update_row = (Object[])j;
                int m_column_num_ = m_Cur_FieldCount;
                int m_null_cnt_ = 0;
                byte[] nlindicator = new byte[m_column_num_];
                col_types = new XGDbType[m_column_num_];
                for (int k = 0; k < m_column_num_; k++)
                {
                    nlindicator[k] = 0;
                    if (update_row[k + 1].Equals(System.DBNull.Value))
                    {
                        nlindicator[k] = 1;
                        m_null_cnt_++;
                    }
                    else
                    {
                        col_types[k] = Common_.turn_SiglDbtype2ObbenexDbType(m_Cur_ColType[k], XGDbType.VarChar);
                        this.m_InsertCommand.Parameters.Add("?", col_types[k]).Value = update_row[k + 1];
                    }
                }
                // When any value is null the statement is rebuilt to name only the non-null
                // columns, letting the database use its defaults for the rest.
                if (m_null_cnt_ > 0)
                {
                    string sss = "";
                    string stmt_23 = "";
                    string stmt_32 = "";
                    for (int k = 0; k < this.m_Cur_FieldCount; k++)
                    {
                        if (nlindicator[k] == 0)
                        {
                            // Both lists gain a comma together, so column names and placeholders
                            // stay paired.
                            if (stmt_23 != "" && stmt_32 != "")
                            {
                                stmt_23 += ",";
                                stmt_32 += ",";
                            }
                            stmt_32 += this.m_Cur_Colname[k].TrimEnd('\0');
                            stmt_23 += "?";
                        }
                    }
                    sss = "INSERT INTO " + tablename + " (" + stmt_32 + ") VALUES(" + stmt_23 + ")";
                    this.m_InsertCommand.CommandText = sss;
                }
                count += this.m_InsertCommand.ExecuteNonQuery();
                this.m_InsertCommand.Parameters.Clear();
                Inserted(dataTable, (int)update_row[0]);
            }
            _Insert_list.Clear();
            // Deletes
            for (int i = 0; i < _Delete_list.Count; i++)
            {
                object j = _Delete_list[i];
                if (this.m_DeleteCommand == null)
                    this.m_DeleteCommand = new XGCommand();
                this.m_DeleteCommand.Connection = this.m_Connection;
                Object[] tmp_ = (Object[])j;
                int rr = (int)tmp_[0];
                wh_sql_ = "ROWID='" + m_BookMark[rr]?.ToString() + "';";
                m_Delete_sql = "DELETE FROM " + tablename + " WHERE " + wh_sql_;
                this.m_DeleteCommand.CommandText = m_Delete_sql;
                count += this.m_DeleteCommand.ExecuteNonQuery();
            }
            _Delete_list.Clear();
            return count;
        }

        /// <summary>
        /// Calls the respective INSERT, UPDATE, DELETE statements for each inserted, updated, or deleted row in the System.Data.DataTable whose index is the System.Data.DataSet.Tables[0] and it's name is the System.Data.IDataAdapter.Update(System.Data.DataSet).
        /// </summary>
        /// <param name="dataSet">A System.Data.DataSet to use to update the data source.</param>
        /// <returns>The number of rows successfully updated in the data source.</returns>
        public int Update(DataSet dataSet)
        {
            // Only the first table of the data set is written back.
            string tablename_ = dataSet.Tables[0].TableName;
            return Update(dataSet, tablename_);
        }

        /// <summary>
        /// Calls the respective INSERT, UPDATE, DELETE statements for each inserted, updated, or deleted row in the System.Data.DataTable.
        /// </summary>
        /// <param name="dataTable">A System.Data.DataTable to use to update the data source.</param>
        /// <returns>The number of rows successfully updated or refreshed in the System.Data.DataTable.</returns>
        public int Update(DataTable dataTable)
        {
            int count = 0;
            
            if (!m_event_isOn)
                throw new Exception("[E34601]:System.InValidUpdateException:多表连接查询或基于统计的查询不允许数据更改");
            String tablename = m_Select_TableName;

            string wh_sql_ = "";
            string extra_stmt_ = "";
            // Updates
            if (_Update_list.Count > 0)
            {
                for (int j = 0; j < this.m_Cur_FieldCount; j++)
                {
                    extra_stmt_ = extra_stmt_ + " " + this.m_Cur_Colname[j].TrimEnd('\0') + "=?";
                    if (j < this.m_Cur_FieldCount - 1)
                        extra_stmt_ += ",";
                }
            }
            for (int i = 0; i < _Update_list.Count; i++)
            {
                XGDbType[] col_types;
                object j = _Update_list[i];
                if (this.m_UpdateCommand == null)
                    this.m_UpdateCommand = new XGCommand();
                this.m_UpdateCommand.Connection = this.m_Connection;
                Object[] update_row = (Object[])j;
                int rr = (int)update_row[0];
                wh_sql_ = "ROWID='" + m_BookMark[rr]?.ToString() + "';";
                m_Update_sql = "UPDATE " + tablename + " SET " + extra_stmt_ + " WHERE " + wh_sql_;
                m_UpdateCommand.CommandText = m_Update_sql;
                int m_column_num_ = m_Cur_FieldCount;
                col_types = new XGDbType[m_column_num_];
                for (int k = 0; k < m_column_num_; k++)
                {
                    col_types[k] = Common_.turn_SiglDbtype2ObbenexDbType(m_Cur_ColType[k], XGDbType.VarChar);
                    this.m_UpdateCommand.Parameters.Add("?", col_types[k]).Value = update_row[k + 1];
                }
                count += this.m_UpdateCommand.ExecuteNonQuery();
                this.m_UpdateCommand.Parameters.Clear();
            }
            _Update_list.Clear();
            // Inserts
            string stmt_2 = "";
            string stmt_3 = "";
            if (_Insert_list.Count > 0)
            {
                for (int j = 0; j < this.m_Cur_FieldCount; j++)
                {
                    stmt_3 += this.m_Cur_Colname[j].TrimEnd('\0');
                    stmt_2 = stmt_2 + "?";
                    if (j < this.m_Cur_FieldCount - 1)
                    {
                        stmt_2 += ",";
                        stmt_3 += ",";
                    }
                }
            }
            // Unlike Update(DataSet), this overload binds DBNull values directly instead of
            // rebuilding the column list.
            m_Insert_sql = "INSERT INTO " + tablename + " (" + stmt_3 + ") VALUES(" + stmt_2 + ")";

            for (int i = 0; i < _Insert_list.Count; i++)
            {
                XGDbType[] col_types;
                object j = _Insert_list[i];
                if (this.m_InsertCommand == null)
                    this.m_InsertCommand = new XGCommand();
                this.m_InsertCommand.Connection = this.m_Connection;
                this.m_InsertCommand.CommandText = m_Insert_sql;
                Object[] update_row = (Object[])j;
                int m_column_num_ = m_Cur_FieldCount;
                col_types = new XGDbType[m_column_num_];
                for (int k = 0; k < m_column_num_; k++)
                {
                    col_types[k] = Common_.turn_SiglDbtype2ObbenexDbType(m_Cur_ColType[k], XGDbType.VarChar);
                    this.m_InsertCommand.Parameters.Add("?", col_types[k]).Value = update_row[k + 1];
                }
                count += this.m_InsertCommand.ExecuteNonQuery();
                this.m_InsertCommand.Parameters.Clear();
                Inserted(dataTable, (int)update_row[0]);
            }
            _Insert_list.Clear();
            // Deletes
            for (int i = 0; i < _Delete_list.Count; i++)
            {
                object j = _Delete_list[i];
                if (this.m_DeleteCommand == null)
                    this.m_DeleteCommand = new XGCommand();
                this.m_DeleteCommand.Connection = this.m_Connection;
                Object[] tmp_ = (Object[])j;
                int rr = (int)tmp_[0];
                wh_sql_ = "ROWID='" + m_BookMark[rr]?.ToString() + "';";
                m_Delete_sql = "DELETE FROM " + tablename + " WHERE " + wh_sql_;
                this.m_DeleteCommand.CommandText = m_Delete_sql;
                count += this.m_DeleteCommand.ExecuteNonQuery();
            }
            _Delete_list.Clear();
            return count;
        }

        /// <summary>
        /// Clears the pending update, insert and delete lists and the row bookmarks, and disposes the owned connection and commands.
        /// </summary>
        public new void Dispose()
        {
            // The lists exist only when editing was enabled, so they are cleared only then.
            if (m_event_isOn)
            {
                m_BookMark.Clear();
                m_BookMark = null;
                _Update_list.Clear();
                _Insert_list.Clear();
                _Delete_list.Clear();
            }
            m_event_isOn = false;
            // The connection and select command are disposed only when this adapter opened the
            // connection itself.
            if (m_new_conn)
            {
                m_Connection.Dispose();
                m_SelectCommand.Dispose();
            }
            m_new_conn = false;
            if (m_InsertCommand != null)
                m_InsertCommand.Dispose();
            if (m_UpdateCommand != null)
                m_UpdateCommand.Dispose();
            if (m_DeleteCommand != null)
                m_DeleteCommand.Dispose();
        }
        // `using` and IDisposable.Dispose reach the adapter's own Dispose through here.
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Dispose();
            }
        }

        /// <summary>
        /// The finalizer runs the same cleanup, so Dispose can run twice; the flags it resets keep
        /// the second run from repeating the list and connection work.
        /// </summary>
        ~XGDataAdapter()
        {
            Dispose();
        }

        /*Event*/
        /// <summary>
        /// Occurs after an update command is executed against the data source.
        /// </summary>
        public event XGRowUpdatedEventHandler RowUpdated;

        /// <summary>
        /// Occurs before an update command is executed against the data source.
        /// </summary>
        public event XGRowUpdatingEventHandler RowUpdating;
        protected override RowUpdatedEventArgs CreateRowUpdatedEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
        {
            return (RowUpdatedEventArgs)new XGRowUpdatedEventArgs(dataRow, command, statementType, tableMapping);
        }
        protected override RowUpdatingEventArgs CreateRowUpdatingEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
        {
            return (RowUpdatingEventArgs)new XGRowUpdatingEventArgs(dataRow, command, statementType, tableMapping);
        }
        protected override void OnRowUpdated(RowUpdatedEventArgs value)
        {
            if (null != this.RowUpdated)
            {
                RowUpdated(this, (XGRowUpdatedEventArgs)value);
            }
        }
        protected override void OnRowUpdating(RowUpdatingEventArgs value)
        {
            if (null != this.RowUpdating)
            {
                RowUpdating(this, (XGRowUpdatingEventArgs)value);
            }
        }

        /// <summary>
        /// An inserted row takes the row id the server gave it as its bookmark and is accepted, so
        /// later edits and deletes of it are written by that id.
        /// </summary>
        private void Inserted(DataTable dataTable, int position)
        {
            while (m_BookMark.Count <= position)
                m_BookMark.Add(null);
            m_BookMark[position] = m_InsertCommand.get_insert_rowid();
            dataTable.Rows[position].AcceptChanges();
        }

        //update event
        private void On_DataRowChange(Object sender, DataRowChangeEventArgs e)
        {
            DataTable sendertable = (DataTable)sender;
            DataRowAction dataRowAction = e.Action;
            DataRow rw = e.Row;
            // The row's position at the time of the event is the key into the bookmark list.
            int rowIDINDEX = sendertable.Rows.IndexOf(rw);
            Object[] items = rw.ItemArray;
            int i = items.Length;
            if (DataRowAction.Add == dataRowAction)
            {
                Object[] target_items = new Object[i + 1];
                target_items[0] = rowIDINDEX;
                items.CopyTo(target_items, 1);
                this._Insert_list.Add(target_items);
            }
            else if (DataRowAction.Change == dataRowAction)
            {
                Object[] target_items = new Object[i + 1];
                target_items[0] = rowIDINDEX;
                items.CopyTo(target_items, 1);
                // An added row that is edited again is inserted once, with its latest values.
                if (rw.RowState == DataRowState.Added)
                {
                    for (int j = 0; j < _Insert_list.Count; j++)
                    {
                        if ((int)(((Object[])_Insert_list[j])[0]) == rowIDINDEX)
                            _Insert_list[j] = target_items;
                    }
                    return;
                }
                // Only the latest values of a changed row are kept, so earlier entries with the
                // same position are removed.
                for (int j = 0; j < _Update_list.Count; j++)
                {
                    if ((int)(((Object[])_Update_list[j])[0]) == rowIDINDEX)
                    {
                        _Update_list.RemoveAt(j);
                        j--;
                    }
                }
                this._Update_list.Add(target_items);
            }
        }
        //delete event
        private void On_DataRowChange_delete(Object sender, DataRowChangeEventArgs e)
        {
            DataTable sendertable = (DataTable)sender;
            DataRow rw = e.Row;
            int rowIDINDEX = sendertable.Rows.IndexOf(rw);
            DataRowAction dataRowAction = e.Action;
            Object[] items = rw.ItemArray;
            int i = items.Length;
            // RowDeleting fires while the row is still readable, so its position and values can be
            // captured here. An added row never reaches the server: its insert entry goes, and the
            // added rows after it move up one place, as the table moves them.
            if (rw.RowState == DataRowState.Added)
            {
                for (int j = _Insert_list.Count - 1; j >= 0; j--)
                {
                    Object[] entry = (Object[])_Insert_list[j];
                    if ((int)entry[0] == rowIDINDEX)
                        _Insert_list.RemoveAt(j);
                    else if ((int)entry[0] > rowIDINDEX)
                        entry[0] = (int)entry[0] - 1;
                }
            }
            else if (DataRowAction.Delete == dataRowAction)
            {
                Object[] target_items = new Object[i + 1];
                target_items[0] = rowIDINDEX;
                items.CopyTo(target_items, 1);
                this._Delete_list.Add(target_items);
            }
        }
        
        /// <summary>
        /// Returns the first word after the outer query's FROM, or after SHOW; a FROM inside
        /// parentheses or quotes, or inside a longer word, is passed over.
        /// </summary>
        private String GetFullTableName(string selectSQL)
        {
            Int32 nameStart_ = 0;

            if (String.IsNullOrEmpty(selectSQL) || selectSQL.Trim().Length == 0)
            {
                throw new Exception("[E34060]:传入的SQL为空");
            }
            if (selectSQL.IndexOf("select", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // The first FROM that stands as a word outside parentheses and quotes.
                Int32 tmpStart_ = -1;
                int depth_ = 0;
                char quote_ = '\0';
                for (int p = 0; p + 4 <= selectSQL.Length && tmpStart_ < 0; p++)
                {
                    char ch = selectSQL[p];
                    if (quote_ != '\0')
                    {
                        if (ch == quote_)
                            quote_ = '\0';
                    }
                    else if (ch == '\'' || ch == '"')
                        quote_ = ch;
                    else if (ch == '(')
                        depth_++;
                    else if (ch == ')')
                        depth_--;
                    else if (depth_ == 0 && string.Compare(selectSQL, p, "from", 0, 4, StringComparison.OrdinalIgnoreCase) == 0
                        && (p == 0 || !(char.IsLetterOrDigit(selectSQL[p - 1]) || selectSQL[p - 1] == '_'))
                        && (p + 4 == selectSQL.Length || !(char.IsLetterOrDigit(selectSQL[p + 4]) || selectSQL[p + 4] == '_')))
                        tmpStart_ = p;
                }
                if (tmpStart_ < 0)
                {
                    throw new Exception("[E34060]:此SQL不包含FROM关键字");
                }

                nameStart_ = tmpStart_ + 4;
                if (nameStart_ == selectSQL.Length)
                {
                    throw new Exception("[E34060]:SQL语法错误，缺失表名");
                }
            }
            else
            {
                //考虑SHOW
                Int32 tmpStart_ = selectSQL.IndexOf("show", StringComparison.OrdinalIgnoreCase);
                if (tmpStart_ < 0)
                {
                    throw new Exception("[E34060]:此SQL不包含SELECT or SHOW关键字");
                }
                nameStart_ = tmpStart_ + 4;
                if (nameStart_ == selectSQL.Length)
                {
                    throw new Exception("[E34060]:SQL语法错误，缺少会话变量");
                }
            }

            bool wordStart_ = false;
            Int32 nameEnd_;

            for (nameEnd_ = nameStart_; nameEnd_ < selectSQL.Length; ++nameEnd_)
            {
                char ch = selectSQL[nameEnd_];
                if (!wordStart_)
                {
                    if (ch != ' ' && ch != '\t' && ch != '\r' && ch != '\n')
                    {
                        wordStart_ = true;
                    }
                }
                else
                {
                    if (ch == ' ' || ch == '\t' || ch == '\r' || ch == '\n')
                    {
                        break;
                    }
                }
            }
            String tableName_;
            // When the word stops at a whitespace character that character is included and then
            // trimmed, e.g. "FROM T1 WHERE" gives "T1".
            if (nameEnd_ == selectSQL.Length)
            {
                tableName_ = selectSQL.Substring(nameStart_, nameEnd_ - nameStart_).Trim();
            }
            else
            {
                tableName_ = selectSQL.Substring(nameStart_, nameEnd_ - nameStart_ + 1).Trim();
            }
            return tableName_;
        }
    }

    public delegate void XGRowUpdatingEventHandler(object sender, XGRowUpdatingEventArgs e);
    public delegate void XGRowUpdatedEventHandler(object sender, XGRowUpdatedEventArgs e);

    public sealed class XGRowUpdatingEventArgs : RowUpdatingEventArgs
    {
        private XGCommand m_cmd;

        /// <summary>
        /// 使用参数 row、command、statementType 和 tableMapping 初始化 XGRowUpdatingEventArgs 类的新实例。
        /// </summary>
        /// <param name="row">要发送到数据源的 DataRow。</param>
        /// <param name="command">要为数据源中的 dataRow 执行的 IDbCommand。</param>
        /// <param name="statementType">SQL 命令类型（select、insert、update 或 delete）。</param>
        /// <param name="tableMapping">要使用的 DataTableMapping。</param>
        public XGRowUpdatingEventArgs(DataRow row, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
            : base(row, command, statementType, tableMapping)
        {
            m_cmd = (XGCommand)command;
        }

        /// <summary>
        /// 获取或设置质询数据源时要使用的 Transact-SQL 语句或存储过程。
        /// </summary>
        protected override IDbCommand BaseCommand
        {
            get
            { return m_cmd; }
            set { m_cmd = (XGCommand)value; }
        }

        /// <summary>
        /// 获取或设置质询数据源时要使用的 Transact-SQL 语句或存储过程。
        /// </summary>
        new public XGCommand Command
        {
            get { return m_cmd; }
            set { m_cmd = value; }
        }
    }
    public sealed class XGRowUpdatedEventArgs : RowUpdatedEventArgs
    {
        private XGCommand m_cmd;
        /// <summary>
        /// 使用参数 row、command、statementType 和 tableMapping 初始化 XGRowUpdatedEventArgs 类的新实例。
        /// </summary>
        /// <param name="row">要发送到数据源的 DataRow。</param>
        /// <param name="command">已为数据源中的 dataRow 执行的 IDbCommand。</param>
        /// <param name="statementType">SQL 命令类型（select、insert、update 或 delete）。</param>
        /// <param name="tableMapping">要使用的 DataTableMapping。</param>
        public XGRowUpdatedEventArgs(DataRow row, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
            : base(row, command, statementType, tableMapping)
        {
            m_cmd = (XGCommand)command;
        }
        /// <summary>
        /// 获取执行 Update 的命令。
        /// </summary>
        new public XGCommand Command
        {
            get
            {
                return m_cmd;
            }
        }
    }
}
