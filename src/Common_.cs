/*
 * Converts type codes between .NET and the server's XGDbType enumeration. DbType_to_ObbenexDbType
 * and ObbenexDbType_to_DbType are plain switch tables, one for each direction. The two turn_
 * methods choose a server type from a value's runtime Type, matched by its FullName string, and
 * take am_type as a hint. For an array, turn_SiglDbtype2ObbenexDbType reports only Array, and
 * turn_ArrayDbtype2ObbenexDbType gives the element's server type, so a caller needs both calls to
 * describe an array value.
 */
using System;
using System.Data;
using System.Data.Common;

/*Data transformation between .NET and Obbenex*/

namespace DalviZo
{
    /******************************************************************/

    public class Common_
    {
        /// <summary>
        /// Any DbType not listed here, such as Guid, Single, Object or UInt32, falls to Binary.
        /// </summary>
        public static XGDbType DbType_to_ObbenexDbType(DbType type)
        {
            switch (type)
            {
                case DbType.Byte:
                    return XGDbType.TinyInt;
                case DbType.Int16:
                    return XGDbType.SmallInt;
                case DbType.Int32:
                    return XGDbType.Int;
                case DbType.Int64:
                    return XGDbType.BigInt;
                case DbType.Decimal:
                    return XGDbType.Numeric;
                case DbType.Double:
                    return XGDbType.Double;
                case DbType.Date:
                    return XGDbType.Date;
                case DbType.Time:
                    return XGDbType.Time;
                case DbType.DateTime:
                    return XGDbType.DateTime;
                case DbType.AnsiString:
                    return XGDbType.VarChar;
                // DbType.String and AnsiStringFixedLength both become Char, while AnsiString
                // becomes VarChar.
                case DbType.String:
                case DbType.AnsiStringFixedLength:
                    return XGDbType.Char;
                case DbType.Boolean:
                    return XGDbType.Bool;
                default:
                    return XGDbType.Binary;
            }
        }

        /// <summary>
        /// This method does not undo DbType_to_ObbenexDbType exactly. DbType.Byte goes to TinyInt
        /// and comes back as DbType.SByte, and AnsiStringFixedLength goes to Char and comes back as
        /// DbType.String.
        /// </summary>
        public static DbType ObbenexDbType_to_DbType(XGDbType type)
        {
            switch (type)
            {
                case XGDbType.TinyInt:
                    return DbType.SByte;
                case XGDbType.Int:
                    return DbType.Int32;
                case XGDbType.SmallInt:
                    return DbType.Int16;
                case XGDbType.BigInt:
                    return DbType.Int64;
                case XGDbType.Numeric:
                    return DbType.Decimal;
                case XGDbType.Double:
                    return DbType.Double;
                case XGDbType.Date:
                    return DbType.Date;
                case XGDbType.Time:
                    return DbType.Time;
                case XGDbType.DateTime:
                    return DbType.DateTime;
                case XGDbType.Char:
                    return DbType.String;
                case XGDbType.VarChar:
                    return DbType.AnsiString;
                // Empty is the only server type that maps to DbType.Object.
                case XGDbType.Empty:
                    return DbType.Object;
                case XGDbType.Bool:
                    return DbType.Boolean;
                // Real, Guid, Spatial, Array and every other type not listed here come back as
                // Binary.
                default:
                    return DbType.Binary;
            }
        }

        /// <summary>
        /// The match is on the exact FullName text, so a null types argument throws
        /// NullReferenceException before any case is tried.
        /// </summary>
        public static XGDbType turn_SiglDbtype2ObbenexDbType(Type types, XGDbType am_type)
        {
            switch (types.FullName)
            {
                case "System.Byte":
                    return XGDbType.TinyInt;
                case "System.Int16":
                    return XGDbType.SmallInt;
                case "System.Int32":
                    return XGDbType.Int;
                case "System.Int64":
                    return XGDbType.BigInt;
                case "System.Single":
                    return XGDbType.Real;
                case "System.Double":
                    return XGDbType.Double;
                case "System.DateTime":
                    return XGDbType.DateTime;
                case "System.Decimal":
                    return XGDbType.Numeric;
                case "System.String":
                    // A string keeps the hint only when the hint is one of these six types. For
                    // example, a string with am_type Date returns Date, and a string with am_type
                    // Int returns VarChar.
                    if (XGDbType.Numeric == am_type ||
                        XGDbType.Time == am_type ||
                        XGDbType.Date == am_type ||
                        XGDbType.LongVarChar == am_type ||
                        XGDbType.IntervalY2M == am_type ||
                        XGDbType.IntervalD2s == am_type)
                    {
                        return am_type;
                    }
                    return XGDbType.VarChar;
                case "System.DBNull":
                    return XGDbType.Empty;
                case "System.Guid":
                    return XGDbType.Guid;
                case "System.Boolean":
                    return XGDbType.Bool;
                // Char and SByte share TinyInt with Byte.
                case "System.Char":
                case "System.SByte":
                    return XGDbType.TinyInt;

                case "System.Byte[]":
                    return XGDbType.Binary;

                case "System.Int32[]":
                case "System.Double[]":
                case "System.Char[]":
                case "System.String[]":
                case "System.Int16[]":
                case "System.Int64[]":
                case "System.Single[]":
                case "System.DateTime[]":
                case "System.Object[]":
                case "System.Boolean[]":
                case "System.SByte[]":

                case "DalviZo.XGPoint[]":
                case "DalviZo.XGLine[]":
                case "DalviZo.XGLseg[]":
                case "DalviZo.XGPath[]":
                case "DalviZo.XGPolygon[]":
                case "DalviZo.XGCircle[]":
                case "DalviZo.XGBox[]":
                    // Every listed array type, geometric arrays included, reports only Array here.
                    // turn_ArrayDbtype2ObbenexDbType gives the element type.
                    return XGDbType.Array;

                case "DalviZo.XGPoint":
                case "DalviZo.XGLine":
                case "DalviZo.XGLseg":
                case "DalviZo.XGPath":
                case "DalviZo.XGPolygon":
                case "DalviZo.XGCircle":
                case "DalviZo.XGBox":
                    return XGDbType.Spatial;

                // An unlisted type falls back to the hint. For example, System.UInt32 with am_type
                // BigInt returns BigInt.
                default:
                    return am_type;
            }
        }

        /// <summary>
        /// This gives the element type of an array value. It differs from the scalar method in two
        /// places: Byte[] gives TinyInt here but Binary there, and an unknown type gives Binary
        /// here instead of the hint.
        /// </summary>
        public static XGDbType turn_ArrayDbtype2ObbenexDbType(Type types, XGDbType am_type)
        {
            switch (types.FullName)
            {
                case "System.Byte[]":
                    return XGDbType.TinyInt;
                case "System.Int16[]":
                    return XGDbType.SmallInt;
                case "System.Int32[]":
                    return XGDbType.Int;
                case "System.Int64[]":
                    return XGDbType.BigInt;
                case "System.Single[]":
                    return XGDbType.Real;
                case "System.Double[]":
                    return XGDbType.Double;
                case "System.DateTime[]":
                    return XGDbType.DateTime;
                // Object[] is treated like String[], so its elements count as text unless the hint
                // is one of the six types below.
                case "System.Object[]":
                case "System.String[]":
                    if (XGDbType.Numeric == am_type ||
                        XGDbType.Time == am_type ||
                        XGDbType.Date == am_type ||
                        XGDbType.LongVarChar == am_type ||
                        XGDbType.IntervalY2M == am_type ||
                        XGDbType.IntervalD2s == am_type)
                    {
                        return am_type;
                    }
                    return XGDbType.VarChar;
                case "System.Boolean[]":
                    return XGDbType.Bool;
                case "System.Char[]":
                case "System.SByte[]":
                    return XGDbType.TinyInt;

                /******* for Spatial *******/
                case "DalviZo.XGPoint[]":
                case "DalviZo.XGLine[]":
                case "DalviZo.XGLseg[]":
                case "DalviZo.XGPath[]":
                case "DalviZo.XGPolygon[]":
                case "DalviZo.XGCircle[]":
                case "DalviZo.XGBox[]":
                    return XGDbType.Spatial;
                /******* for Spatial *******/

                default:
                    // Any other type, for example UInt32[], gives Binary whatever am_type holds.
                    return XGDbType.Binary;
            }
        }

    }
}
