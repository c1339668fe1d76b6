namespace DalviZo
{
    /// <summary>
    /// Server data types. Each value is passed to the native library as its C type code, and the
    /// codes shared with XGDataReader's XG_C_ constants keep the same numbers.
    /// </summary>
    public enum XGDbType
    {
        Empty = 0,
        Bool = 1,
        Char = 2,
        TinyInt = 3,
        SmallInt = 4,
        Int = 5,
        BigInt = 6,
        Real = 7,
        Double = 8,
        Numeric = 9,
        Date = 10,
        Time = 11,
        DateTime = 13,
        Binary = 15,
        IntervalY2M = 28,
        IntervalD2s = 31,
        LongVarChar = 41,
        LongVarBinary = 42,
        Guid = 69,
        VarChar = 60,
        VarBinary = 61,
        RefCursor = 62,
        CharN1 = 63,
        Spatial = 64,
        Array = 65
    }
}
