/*
 * Holds command parameters for the server. XGParameters keeps its server type in m_DbType and
 * converts to and from DbType through Common_. XGParameterCollection keeps the parameters in a
 * list. Most add paths stamp each parameter's param_no from a running counter, m_cur_index, which
 * only Clear resets. The collection also records the type of the last typed add in m_cur_type, and
 * IsFixedSize reads it. Param_IEnumerator walks the live list for GetEnumerator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace DalviZo
{
    public sealed class XGParameters : DbParameter, ICloneable
    {
        string param_name;
        object m_value;
        int m_size;
        /// <summary>
        /// This holds the direction as an int. Only the ten-argument constructor and Clone set it,
        /// and setting Direction later does not update it.
        /// </summary>
        int m_param_type;

        public XGDbType m_DbType;
        /// <summary>
        /// This is the number the collection assigned, not necessarily the list position: Insert
        /// and removals can make the two differ.
        /// </summary>
        public int param_no;

        //override
        public override DbType DbType {
            get
            {
                // Reading goes through the server type. Setting DbType.Byte and reading it back
                // gives DbType.SByte.
                return Common_.ObbenexDbType_to_DbType(m_DbType);
            }
            set
            {
                // The server type is the stored state. Unlisted DbTypes are stored as Binary.
                m_DbType = Common_.DbType_to_ObbenexDbType(value);
            }
        }

        public override object Value {
            get
            {
                return m_value;
            }
            set
            {
                m_value = value;
            }
        }

        //implement ICloneable => create a new object of XGParameters and copy value of the argument to the new object
        public object Clone()
        {
            // The server type is copied as it is. Value is the same object reference. param_no
            // and the source settings are not copied.
            XGParameters clone_p = new XGParameters()
            {
                param_name = this.param_name,
                m_DbType = this.m_DbType,
                Value = this.Value,
                m_size = this.m_size,
                m_param_type = this.m_param_type,
                Direction = this.Direction

            };
            return (object)clone_p;
        }
        public override ParameterDirection Direction { get; set; }
        public override int Size { get { return m_size; } set { m_size = value; } }


        //constructor
        public XGParameters() : this(string.Empty, new object()) { }

        /// <summary>
        /// The size is not set here, so it stays 0.
        /// </summary>
        public XGParameters(string name, object value)
        {
            this.param_name = name;
            this.Value = value;
            this.Direction = ParameterDirection.Input;
        }

        /// <summary>
        /// The direction is reset to Input, and nullability, precision, scale and source settings
        /// are not copied.
        /// </summary>
        public XGParameters(XGParameters param) :
        this(param.param_name, param.m_DbType, param.Size, ParameterDirection.Input, false, 0, 0, null, default(DataRowVersion), param.Value) { }

        /// <summary>
        /// The size is derived from the type: byte widths for the numeric, date and time types, 128
        /// for Char and VarChar, 40 for Numeric, and -1 for the long types and any unlisted type.
        /// </summary>
        public XGParameters(string name, XGDbType xgDbType)
        {
            this.param_name = name; this.m_DbType = xgDbType;
            this.Direction = ParameterDirection.Input;
            Value = new object();
            switch (m_DbType)
            {
                case XGDbType.Bool:
                    m_size = 1;
                    break;
                case XGDbType.TinyInt:
                    this.m_size = 1;
                    break;
                case XGDbType.SmallInt:
                    this.m_size = 2;
                    break;
                case XGDbType.Int:
                    this.m_size = 4;
                    break;
                case XGDbType.BigInt:
                    this.m_size = 8;
                    break;
                case XGDbType.Real:
                    this.m_size = 4;
                    break;
                case XGDbType.Double:
                    this.m_size = 8;
                    break;
                case XGDbType.Char:
                    this.m_size = 128;
                    break;
                case XGDbType.VarChar:
                    this.m_size = 128;
                    break;
                case XGDbType.LongVarChar:
                    this.m_size = -1;
                    break;
                case XGDbType.LongVarBinary:
                    this.m_size = -1;
                    break;
                case XGDbType.Numeric:
                    this.m_size = 40;
                    break;
                case XGDbType.Date:
                    this.m_size = 4;
                    break;
                case XGDbType.Time:
                    this.m_size = 4;
                    break;
                case XGDbType.DateTime:
                    this.m_size = 8;
                    break;
                default:
                    this.m_size = -1;
                    break;
            }

        }

        /// <summary>
        /// The size is taken as given, with no type default. The collection's Add(name, type)
        /// passes 0, so that parameter ends with size 0 even for Int.
        /// </summary>
        public XGParameters(string name, XGDbType xgDbType, int size) :
        this(name, xgDbType, size, ParameterDirection.Input, false, 0, 0, null, default(DataRowVersion), new object()) { }

        public XGParameters(string name, XGDbType xgDbType, int size, ParameterDirection parameterDirection, bool isNullable, byte precision, byte scale, string srcColumn, DataRowVersion srcVersion, object value)
        {
            this.param_name = name;
            this.m_DbType = xgDbType;
            this.m_size = size;
            // The direction is stored twice, as an int and in Direction.
            this.m_param_type = (int)parameterDirection;
            this.Direction = parameterDirection;
            this.m_value = value;
            this.IsNullable = isNullable;
            this.Precision = precision;
            this.Scale = scale;
            this.SourceColumn = srcColumn;
            this.SourceVersion = srcVersion;
        }

        /// <summary>
        /// Only VarChar and VarBinary count as not fixed. Empty and every other type return true.
        /// </summary>
        public static Boolean Param_isFixed(XGDbType dbtype)
        {
            if (dbtype == XGDbType.VarChar || XGDbType.VarBinary == dbtype)
                return false;
            else
                return true;
        }

        public override string ParameterName { get { return param_name; } set { this.param_name = value; } }


        public override string SourceColumn { get; set; }

        public override DataRowVersion SourceVersion { get; set; }

        public override void ResetDbType()
        {
        }

        public override bool SourceColumnNullMapping { get; set; }

        public override bool IsNullable { get; set; }

        public override byte Precision { get; set; }

        public override byte Scale { get; set; }
    }

    /// <summary>
    /// One object serves as both the enumerable and the enumerator. GetEnumerator returns this
    /// object, so a second foreach without Reset starts where the first ended and yields nothing.
    /// </summary>
    public class Param_IEnumerator : IEnumerable, IEnumerator
    {
        List<XGParameters> m_itemlist;
        public object Current { get; private set; }

        int cur_no;
        public Param_IEnumerator(List<XGParameters> list)
        {
            m_itemlist = list;
            // A start of -1 lets the first MoveNext land on index 0.
            cur_no = -1;
        }

        public bool MoveNext()
        {
            // Past the end, MoveNext returns false and Current keeps the last item.
            if (++cur_no < m_itemlist.Count)
            {
                this.Current = m_itemlist[cur_no];
                return true;
            }
            else return false;
        }

        public void Reset()
        {
            Current = null;
            cur_no = -1;
        }

        public IEnumerator GetEnumerator()
        {
            return this as IEnumerator;
        }
    }
    public sealed class XGParameterCollection : DbParameterCollection
    {
        public List<XGParameters> m_paramlist;
        private Param_IEnumerator m_IEnumerator;
        /// <summary>
        /// This is set by the typed Add overloads and reset to Empty by Add(object). AddRange,
        /// Insert, Remove and Clear leave it as it is.
        /// </summary>
        XGDbType m_cur_type;
        object root = new object();
        /// <summary>
        /// This is the next param_no. Only Clear lowers it. After three adds and one removal, the
        /// next parameter still gets 3.
        /// </summary>
        int m_cur_index;

        //override function
        public override int Count
        {
            get
            {
                return m_paramlist.Count;
            }
        }

        public override Boolean IsFixedSize
        {
            get
            {
                // For example, after Add("p", XGDbType.VarChar) this is false, and after
                // Add(object) it is true because the type is Empty.
                return XGParameters.Param_isFixed(m_cur_type);
            }
        }

        public override Boolean IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public override Boolean IsSynchronized
        {
            get
            {
                return false;
            }
        }

        public override Object SyncRoot
        {
            get
            {
                return root;
            }
        }

        //constructor
        public XGParameterCollection()
        {
            m_cur_type = XGDbType.Empty;
            m_cur_index = 0;
            m_paramlist = new List<XGParameters>();
        }

        /********************Interface start*************************/
        /********************Interface start*************************/
        /********************Interface start*************************/

        public override int Add(Object obj)
        {
            // This overload does not assign param_no. It returns the index at which the parameter
            // was added, so the first add returns 0.
            try
            {
                // A non-parameter fails the cast. A null passes the cast but is then thrown. Both
                // errors are caught below and surface with the InvalidCastException text.
                XGParameters param = (XGParameters)obj;
                if (param == null)
                {
                    throw new Exception("[E34701]:ArgumentNullException:the input parameter is null");
                }

                m_paramlist.Add(param);
                m_cur_type = XGDbType.Empty;
                // The counter advances here even though this overload stamps no param_no.
                m_cur_index += 1;
            }
            catch (Exception ex)
            {
                throw new Exception("System.InvalidCastException:the supplied obj cannot be cast to a XGParameters object " + ex.ToString());
            }
            return m_paramlist.Count - 1;
        }

        /********************************************************/
        public XGParameters Add(XGParameters obj)
        {
            if (obj == null)
            {
                throw new Exception("[E34701]:ArgumentNullException:the input parameter is null");
            }
            m_paramlist.Add(obj);
            // The type is recorded for IsFixedSize, and the number is stamped before the
            // increment, so the first parameter gets 0.
            m_cur_type = obj.m_DbType;
            obj.param_no = m_cur_index;
            m_cur_index += 1;
            return obj;
        }

        public XGParameters Add(string parameterName, object value)
        {
            // The type is Empty and the size is 0, because this path reaches the five-argument
            // overload.
            return Add(parameterName, XGDbType.Empty, value, ParameterDirection.Input);
        }

        public XGParameters Add(string parameterName, XGDbType xgDbType)
        {
            return Add(parameterName, xgDbType, 0);
        }

        public XGParameters Add(string parameterName, XGDbType xgDbType, int size)
        {
            return Add(parameterName, xgDbType, size, new object(), ParameterDirection.Input);
        }

        public XGParameters Add(string parameterName, XGDbType xgDbType, ParameterDirection direction)
        {
            return Add(parameterName, xgDbType, new object(), direction);
        }

        public XGParameters Add(string parameterName, XGDbType xgDbType, object value, ParameterDirection direction)
        {
            return Add(parameterName, xgDbType, 0, value, direction);
        }

        public XGParameters Add(string parameterName, XGDbType xgDbType, int size, object value, ParameterDirection direction)
        {
            // This builds through the three-argument constructor, so the size is exactly what the
            // caller passed.
            XGParameters param = new XGParameters(parameterName, xgDbType, size);
            param.Value = value;
            param.Direction = direction;
            param.param_no = m_cur_index;
            m_paramlist.Add(param);
            m_cur_type = xgDbType;
            m_cur_index += 1;
            return param;
        }

        /// <summary>
        /// Each item is numbered in order, and m_cur_type is left unchanged. A null or wrong-typed
        /// item throws at its index, and the items before it stay in the list.
        /// </summary>
        public override void AddRange(Array values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                Object obj = values.GetValue(i);

                if (obj == null)
                {
                    throw new Exception("[E34701]:ArgumentNullException:the input parameter is null,the param NO:" + i);
                }

                XGParameters param = (obj as XGParameters);
                if (param == null)
                {
                    throw new Exception("System.InvalidCastException:the supplied obj cannot be cast to a XGParameters object. The param NO: " + i);
                }
                param.param_no = m_cur_index;
                m_cur_index += 1;
                m_paramlist.Add(param);
            }
            return;
        }

        public XGParameters AddWithValue(string parameterName, object value)
        {
            return Add(parameterName, value);
        }

        public override void Clear()
        {
            int count = m_paramlist.Count;
            m_paramlist.Clear();
            // After this the next param_no is 0 again. m_cur_type keeps its value.
            m_cur_index = 0;
            return;
        }

        public override void Insert(int index, object value)
        {
            // A parameter is inserted as it is; any other value is wrapped in a new parameter with
            // an empty name.
            XGParameters param = value as XGParameters ?? new XGParameters("", value);
            // The number comes from the counter, not the index. After two adds, inserting at 0
            // puts a parameter with param_no 2 at position 0.
            param.param_no = m_cur_index;
            m_cur_index += 1;
            m_paramlist.Insert(index, param);
        }

        public override void RemoveAt(int index)
        {
            m_paramlist.RemoveAt(index);
        }

        public override void RemoveAt(string parameterName)
        {
            // An unknown name gives -1, and List.RemoveAt(-1) throws ArgumentOutOfRangeException.
            int index = this.IndexOf(parameterName);
            RemoveAt(index);
            return;
        }

        public override bool Contains(Object value)
        {
            // Matching is by reference, so a distinct parameter with the same name and value is
            // not found.
            return (IndexOf(value) > -1);
        }

        public override bool Contains(string parameterName)
        {
            return (IndexOf(parameterName) > -1);
        }

        public override void CopyTo(Array array, int index)
        {
            return;
        }

        public override System.Collections.IEnumerator GetEnumerator()
        {
            // Each call makes a new enumerator over the live list. Only the latest one is kept in
            // m_IEnumerator.
            IEnumerator ret = new Param_IEnumerator(m_paramlist);
            m_IEnumerator = (Param_IEnumerator)ret;
            return ret;
        }

        public override int IndexOf(object value)
        {
            int index = -1;
            int count = -1;
            foreach (XGParameters item in m_paramlist)
            {
                index++;
                // This compares by reference and returns the first match, or -1.
                if ((object)item == value)
                {
                    count = index;
                    break;
                }
            }
            return count;
        }

        public override int IndexOf(string parameterName)
        {
            int count = 0;
            foreach (XGParameters item in m_paramlist)
            {
                // This is an exact, case-sensitive match, so "@id" does not find "@Id".
                if (item.ParameterName.Equals(parameterName))
                {
                    return count;
                }
                count += 1;
            }
            return -1;
        }

        protected override System.Data.Common.DbParameter GetParameter(int index)
        {
            return m_paramlist[index];
        }

        protected override System.Data.Common.DbParameter GetParameter(string parameterName)
        {
            // An unknown name gives -1, and the list indexer then throws
            // ArgumentOutOfRangeException.
            int index = IndexOf(parameterName);
            XGParameters ret = m_paramlist[index];
            return ret;
        }

        protected override void SetParameter(int index, System.Data.Common.DbParameter value)
        {
            // The new parameter keeps whatever param_no it had. A DbParameter of another class
            // throws InvalidCastException.
            m_paramlist[index] = (XGParameters)value;
        }

        protected override void SetParameter(string parameterName, System.Data.Common.DbParameter value)
        {
            int index = IndexOf(parameterName);
            m_paramlist[index] = (XGParameters)value;
        }

        public override void Remove(object value)
        {
            // This removes the first occurrence only. A parameter that is not in the list is
            // ignored without error.
            m_paramlist.Remove((XGParameters)value);
        }
    }
}
