using System.Data;
using System.Data.Common;

namespace DalviZo
{
    class XGEnumerator : DbEnumerator
    {
        XGDataReader m_reader;
        object Current_val;

        //constructor
        public XGEnumerator(XGDataReader reader) : base(reader) {
            m_reader = reader;
            Current_val = null;
        }

        public XGEnumerator(IDataReader reader) : base(reader) {
            // The cast throws InvalidCastException when the reader is not an XGDataReader.
            m_reader = (XGDataReader)reader;
            Current_val = null;
        }

        public XGEnumerator(IDataReader reader, bool closeReader) : base(reader, closeReader) {
            m_reader = (XGDataReader)reader;
            Current_val = null;
        }

        public object Current { get { return Current_val; } }

        public bool MoveNext() {
            // Each call consumes one row from the reader this enumerator shares; Current is that
            // reader standing on the row, or null past the end.
            bool more = m_reader.Read();
            Current_val = more ? m_reader : null;
            return more;
        }

        /// <summary>
        /// Reset does not rewind the reader. It only clears Current_val.
        /// </summary>
        public void Reset() {
            Current_val = null;
            return;
        }
    }
}
