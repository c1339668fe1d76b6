/*
 * Holds public fields about a result: a native pointer, field, row and cached counts, a cursor
 * name and a connection; use_server_cursor starts true.
 */
using System;
namespace DalviZo
{
    public class ref_cResult
    {
        public System.IntPtr Result_st;
        public int Field_num;
        public long RowCount;
        public int cached_num;
        public String cursorname;
        public XGConnection m_Conn;
        public bool use_server_cursor = true;
        public ref_cResult()
        {
        }

    }
}
