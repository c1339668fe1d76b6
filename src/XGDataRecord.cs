/*
 * Presents an XGDataReader's current row as a DbDataRecord. The constructor keeps the reader and
 * copies its FieldCount once, and every getter forwards to the reader. Values therefore come from
 * whichever row the reader stands on at the time of the call, not from a row captured when the
 * record was built.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Runtime.InteropServices;
using System.Text;

namespace DalviZo
{
    public class XGDataRecord : DbDataRecord
    {
        /// <summary>
        /// This is copied at construction and does not follow any later change in the reader's
        /// field count.
        /// </summary>
        int m_FieldCount;
        XGDataReader m_reader_o;

        [DllImport("xugusql", EntryPoint = "XGC_getResultcolType", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern int get_Result_column_Type(ref IntPtr p_Result, int col_no, ref int col_type);

        //constructor
        public XGDataRecord(XGDataReader reader)
        {
            m_reader_o = reader;
            m_FieldCount = reader.FieldCount;
        }

        //override DbDataRecord function

        public override int FieldCount { get { return m_FieldCount; } }

        public override object this[int i] { get { return GetValue(i); } }

        /// <summary>
        /// The name goes through the reader's GetOrdinal first, so an unknown name behaves however
        /// that method does.
        /// </summary>
        public override object this[string value] { get { int idx = this.GetOrdinal(value); return this.GetValue(idx); } }

        public override bool IsDBNull(int i) { int value_size = 0; byte[] tmp_val = new byte[4];

            int value_type = 1;
            return m_reader_o.IsDBNull(i);
        }

        public override object GetValue(int i) { object ret = 0; int col_type = 0; int type_size = 0;

            ret = m_reader_o.GetValue(i);

            return ret;
        }

        /// <summary>
        /// This copies the smaller of the array length and the field count. For a five-column row,
        /// a three-slot array gets 3 values and the call returns 3. An eight-slot array gets 5, and
        /// slots 5 to 7 are left untouched.
        /// </summary>
        public override int GetValues(object[] values){ int count = values.Length;
            int copy_count = Math.Min(count, m_FieldCount);

            for (int i = 0; i < copy_count; i++) values[i] = GetValue(i);

            return copy_count;
        }

        public override bool GetBoolean(int i){ return m_reader_o.GetBoolean(i); }

        public override byte GetByte(int i){ return m_reader_o.GetByte(i); }

        public override long GetBytes(int i, long dataIndex, byte[] buffer, int bufferIndex, int length)
        {
             // All arguments pass through unchanged, so offsets and the return count follow the
             // reader's rules.
             return m_reader_o.GetBytes(i,dataIndex,buffer,bufferIndex,length); 
        }

        public override char GetChar(int i){ return m_reader_o.GetChar(i); }

        public override long GetChars(int i, long dataIndex, char[] buffer, int bufferIndex, int length)
        {
             return m_reader_o.GetChars(i,dataIndex,buffer,bufferIndex,length); 
        }

        public override string GetDataTypeName(int i) { return m_reader_o.GetDataTypeName(i); }

        public override DateTime GetDateTime(int i) { return m_reader_o.GetDateTime(i); }

        public override decimal GetDecimal(int i) { return m_reader_o.GetDecimal(i); }

        public override double GetDouble(int i) { return m_reader_o.GetDouble(i); }

        public override Type GetFieldType(int i) { return m_reader_o.GetFieldType(i); }

        public override float GetFloat(int i) { return m_reader_o.GetFloat(i); }

        public override Guid GetGuid(int i) { return m_reader_o.GetGuid(i); }

        public override short GetInt16(int i) { return m_reader_o.GetInt16(i); }

        public override int GetInt32(int i) { return m_reader_o.GetInt32(i); }

        public override long GetInt64(int i) { return m_reader_o.GetInt64(i); }

        public override string GetName(int i) { return m_reader_o.GetName(i); }

        public override int GetOrdinal(string name) { return m_reader_o.GetOrdinal(name); }

        public override string GetString(int i) { return m_reader_o.GetString(i); }
    }
}
