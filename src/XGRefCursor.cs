/*
 * Opens a named server cursor as an XGDataReader. GetDataReader checks the connection, fetches the
 * cursor head through the native library, wraps the result pointer in a reader and registers the
 * cursor with the connection. Closing the reader, or calling Close or Dispose while a reader is
 * open, runs Close_signed_reader. That releases the cursor and clears the connection and name, so
 * later use needs a new XGRefCursor.
 */
using System;
using System.Data.Common;
using System.Runtime.InteropServices;

namespace DalviZo
{
    public sealed class XGRefCursor : MarshalByRefObject
    {
        /*Unmanaged data*/

        private IntPtr ResultPtr;
        private long _offsetP;
        private int cached_num;
        private long RowCount;
        private int Field_num;
        private int Affected_Num;
        public XGConnection m_Conn;
        private IntPtr connp;

        private bool m_reader_on;

        /*Managed data*/
        public string Cursor_Name;

        [DllImport("xugusql", EntryPoint = "XGC_FetchRefCursorHead", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern int execute_FetchRefCursor_Head(ref IntPtr p_conn, string Cursor_name,out IntPtr Result_Ptr, ref int Field_num, ref long RowCount, ref int Cache_Num);
        [DllImport("xugusql", EntryPoint = "XGC_GetError", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int get_conn_error(ref IntPtr p_conn, ref byte err, ref int rlen);

        public XGRefCursor(){ }

        public XGRefCursor(XGConnection conn, string cursorname)
        {
            m_Conn = conn;
            Cursor_Name = cursorname;
        }

        public XGDataReader GetDataReader()
        {
            // A null connection, or any state other than 1, throws before any native call.
            if (m_Conn != null && m_Conn.state == 1)
            {
                connp = m_Conn.pconn;
            }
            else
            {
                throw new Exception("[E34301]:System.InValidConnectionException:指定的连接无效或者尚未打开");
            }

            Boolean scroll = true;

            //set the cache number
            cached_num = 200;

            // cached_num goes by reference, so the reader gets whatever cache size the native call
            // leaves in it.
            int res = execute_FetchRefCursor_Head(ref connp , Cursor_Name,out ResultPtr,ref Field_num,ref RowCount,ref cached_num);
            // A failed fetch (no such cursor, for one) leaves no result to read and opens nothing.
            if (res < 0)
            {
                // The error text is read into a 512-byte buffer and decoded with the default
                // encoding, up to the length the call reports.
                byte[] err = new byte[512];
                int err_len = 0;
                get_conn_error(ref connp, ref err[0], ref err_len);
                throw new Exception("[E34501]:System.CommandExecuteException:sqlexecute err: " + System.Text.Encoding.Default.GetString(err, 0, err_len));
            }

            // The cursor name stands in as the reader's SQL text.
            string sql = Cursor_Name;

            XGDataReader reader = new XGDataReader(Field_num, RowCount, ResultPtr, m_Conn, scroll, sql, cached_num);

            m_reader_on = true;

            // This subscription ties the reader's close to releasing the server cursor.
            reader.close_sign_event += new Close_Reader_Sign(Close_signed_reader);

            m_Conn.Add_ServerCursor(Cursor_Name);

            return reader;
        }

        private void Close_signed_reader()
        {
            /*************re-free the server cursor ******/
            if (Cursor_Name != "" && m_Conn != null)
            {
                // Once this has run, the name is empty and the connection is null, so a second run
                // skips the release. GetDataReader then throws because there is no connection.
                m_Conn.Close_ServerCursor(Cursor_Name);
            }
            /*************re-free the server cursor ******/
            m_reader_on = false;
            connp = IntPtr.Zero;
            m_Conn = null;
            Cursor_Name = "";
        }

        /*Not IDisposable*/
        public void Close()
        {
            // Without an open reader, Close does nothing, including after the reader has already
            // closed.
            if (m_reader_on)
            {
                Close_signed_reader();
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
