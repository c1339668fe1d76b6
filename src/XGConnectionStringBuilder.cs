/*
 * Builds a connection string from keyword/value pairs kept in two parallel ArrayLists, where the
 * same index links a key to its value and m_pair_Count holds their shared length. Pairs come in
 * through the string constructor, Add, the indexer or GetProperties. Every lookup goes through
 * find_seq, which matches keys without regard to case and also treats listed spellings such as uid
 * and user, or pwd and password, as the same key. The ConnectionString getter writes the pairs as
 * key=value; text and puts any string assigned to ConnectionString in front of them. That assigned
 * string is never split into pairs, so Count, Keys and lookups see only the stored pairs.
 */
using System;
using System.Data.Common;
using System.Collections;

namespace DalviZo
{
    /// <summary>
    /// 生成一个有效的连接对象所使用的连接字符串
    /// <para>连接字符串总是由三部分组成: user=<br/>db=<br/>password=<br/>(server=<br/>ssl=(0|1) use_ssl=(0|1))<br/>
    /// (charset=(0|1) char_set=(0|1)) autocommit=(0|1) isolevel=(0|1|2|3) locktimeout=(0-0xffffffff)
    /// </para>
    /// </summary>
    public class XGConnectionStringBuilder : DbConnectionStringBuilder
    {
        /// <summary>
        /// Number of stored pairs. Add, Remove and Clear keep it equal to the length of both lists,
        /// and every loop over the lists is bounded by it.
        /// </summary>
        private int m_pair_Count;

        /// <summary>
        /// Keys in insertion order. Each key is trimmed by Add, and the string constructor also
        /// lower-cases it. Entry i belongs to entry i of p_listKValues, so both lists must always
        /// be changed together.
        /// </summary>
        private ArrayList p_listKeys;
        private ArrayList p_listKValues;

        /// <summary>
        /// 根据目前的类的成员的变量值来构成一个连接字符串
        /// </summary>
        /// <returns></returns>
        private string Form_conn_str()
        {
            // Starting from null is harmless because concatenating null with a string yields the
            // string. The getter calls this only when at least one pair exists, so callers never
            // see the null.
            string conn_str = null;
            for (int i = 0; i < m_pair_Count; i++)
            {
                // Every pair ends with ';'. For example, user=u and db=d give "user=u;db=d;". A
                // null value prints as empty text, as in "pwd=;".
                conn_str += p_listKeys[i]?.ToString() + "=" + p_listKValues[i]?.ToString() + ";";
            }
            return conn_str;
        }

        /// <summary>
        /// 是否支持ODBC规则
        /// </summary>
        private bool m_useOdbcRules;

        /// <summary>
        /// 直接设置的连接字符串
        /// </summary>
        private string m_ConnectionString;


        /// <summary>
        /// 初始化类的实例
        /// </summary>
        public XGConnectionStringBuilder()
        {
            m_pair_Count = 0;
            p_listKeys = new ArrayList();
            p_listKValues = new ArrayList();
        }

        /// <summary>
        /// create a xg_conn_builder and set the useOdbcRules 
        /// </summary>
        /// <param name="useOdbcRules"></param>
        public XGConnectionStringBuilder(bool useOdbcRules)
        {
            m_useOdbcRules = useOdbcRules;
            m_pair_Count = 0;
            p_listKeys = new ArrayList();
            p_listKValues = new ArrayList();
        }

        /// <summary>
        /// create a xg_conn_builder and set the connection_string 
        /// </summary>
        /// <param name="connectionString"></param>
        public XGConnectionStringBuilder(string connectionString)
        {
            m_pair_Count = 0;
            p_listKeys = new ArrayList();
            p_listKValues = new ArrayList();
            // Each segment is passed to Add, so a repeated key or alias replaces the earlier value
            // and keeps the first key's spelling and position. For example, "user=a;uid=b" ends as
            // the single pair user=b. A null connectionString throws at this Split.
            string[] strs = connectionString.Split(new char[] { ';' });
            foreach (string aPair in strs)
            {
                string[] pair = aPair.Split(new char[] { '=' }, 2);
                if (pair.Length < 2)
                {
                    continue;
                }
                // The key is lower-cased before storing; the value keeps its case and all of its
                // text after the first '=', so "pwd=a=b" keeps "a=b". Segments without '=', and
                // empty segments from a trailing ';', are skipped.
                string key = pair[0].ToLowerInvariant().Trim();
                string value = pair[1].Trim();
                Add(key, value);
            }
        }

        public bool BrowsableConnectionString { get; set; }

        /// <summary>
        /// 获取或设置连接字符串，已添加的键值对会附加在设置的连接字符串之后。
        /// </summary>
        public string ConnectionString
        {
            // With no pairs, this returns the assigned string, or null if nothing was assigned.
            // With pairs and no assigned string, it returns the pairs alone. With both, it joins
            // them with ';': an assigned "server=h" plus the pair user=u gives "server=h;user=u;".
            get
            {
                //如果存在键值对且没有设置连接串
                if (m_pair_Count > 0 && m_ConnectionString == null)
                {
                    return Form_conn_str();
                }
                else if (m_pair_Count > 0 && m_ConnectionString != null)
                {
                    string new_conn_str = Form_conn_str();
                    return m_ConnectionString + ";" + new_conn_str;
                }
                return m_ConnectionString;
            }
            set
            {
                // The value is stored as it is, with no parsing and no ';' check. Keys inside it
                // are not seen by ContainsKey, Count or the indexer, and they can repeat a stored
                // pair in the output.
                m_ConnectionString = value;
            }
        }

        /// <summary>
        /// 获取包含在<see cref="Keys"/>集合中的关键字的数目。
        /// </summary>
        public override int Count
        {
            get
            {
                // Counts only the stored pairs, not any entries inside a string assigned to
                // ConnectionString.
                return m_pair_Count;
            }
        }

        /// <summary>
        /// 如果<see cref="XGConnectionStringBuilder"/>是固定大小，则为true；否则为 false.
        /// </summary>
        public override bool IsFixedSize
        {
            get
            {
                //这是一个可变的集合
                return false;
            }
        }

        /// <summary>
        /// 如果 <see cref="XGConnectionStringBuilder"/> 是只读的，则为 true；否则为 false .
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                // Always false, matching IsFixedSize: Add, Remove and Clear can change the
                // contents at any time.
                return false;
            }
        }

        /// <summary>
        /// 获取包含所有键的集合。
        /// </summary>
        public override ICollection Keys
        {
            get
            {
                // Returns the internal list itself. Its order is insertion order, and index i
                // lines up with index i of Values.
                return p_listKeys;
            }
        }

        /// <summary>
        /// 获取包含所有值的集合。
        /// </summary>
        public override ICollection Values
        {
            get
            {
                // Also the internal list, so an edit made through it changes the builder's stored
                // values directly.
                return p_listKValues;
            }
        }

        /// <summary>
        /// 索引器可以获取或设置任何连接字符串参数。
        /// </summary>
        /// <param name="keyword">"动态键"。</param>
        /// <returns></returns>
        public override object this[string keyword]
        {
            get
            {
                // A missing key yields null instead of throwing. The lookup is alias-aware, so
                // this["uid"] returns the value stored under "user".
                if (ContainsKey(keyword))
                {
                    int pos = find_seq(keyword);
                    return p_listKValues[pos];
                }
                return null;
            }
            set
            {
                // The value is checked before any change, so a refused value leaves the pairs as
                // they were.
                check_value(value);
                if (ContainsKey(keyword))
                {
                    int pos = find_seq(keyword);
                    // Only the value is replaced. The stored key keeps its original spelling and
                    // position.
                    p_listKValues[pos] = value;
                }
                else
                {
                    Add(keyword, value);
                }
            }
        }

        /// <summary>
        /// 将具有指定的键和值的元素添加到 <see cref="XGConnectionStringBuilder"/> 中，键已存在时替换其值。
        /// </summary>
        /// <param name="keyword">要使用的键。</param>
        /// <param name="value">该 key 的值。</param>
        public void Add(string keyword, object value)
        {
            // Runs first so that a refused value never reaches either list. A null keyword throws
            // inside find_seq when it trims the keyword.
            check_value(value);
            if (ContainsKey(keyword))
            {
                {
                    // The match may come through an alias: adding "password" when "pwd" is stored
                    // replaces pwd's value and adds no new entry.
                    int pos = find_seq(keyword);
                    p_listKValues[pos] = value;
                }
                return;
            }
            // Key, value and count are updated together. This keeps the two lists aligned and
            // m_pair_Count equal to their length.
            p_listKeys.Add(keyword.Trim());
            p_listKValues.Add(value);
            m_pair_Count += 1;
        }

        // The pairs are joined unquoted, so a value holding the pair separator ';' would end its
        // pair early and let the rest be read as further pairs; such a value is refused.
        private static void check_value(object value)
        {
            // The check uses ToString, so a non-string value is judged by its text. A null value
            // passes and is later written as an empty value.
            if (value != null && value.ToString().Contains(';'))
            {
                throw new ArgumentException("a connection string value cannot contain ';'", nameof(value));
            }
        }

        /// <summary>
        /// 清除<see cref="Keys"/>集合的内容，并将<see cref="ConnectionString"/>重置为null。
        /// </summary>
        public override void Clear()
        {
            // Both lists and the count are reset together. The assigned connection string is
            // dropped as well, so ConnectionString then returns null.
            p_listKValues.Clear();
            p_listKeys.Clear();
            m_pair_Count = 0;
            m_ConnectionString = null;
        }

        /// <summary>
        /// 清除所有键值对和连接字符串。
        /// </summary>
        protected internal void ClearPropertyDescriptors()
        {
            // Does exactly what Clear does, so the assigned connection string is lost as well as
            // the pairs.
            this.Clear();
        }

        /// <summary>
        /// 确定 <see cref="XGConnectionStringBuilder"/> 是否包含具有指定的键的特定条目。
        /// </summary>
        /// <param name="keyword">要查找的键。</param>
        /// <returns></returns>
        public override bool ContainsKey(string keyword)
        {
            // True when find_seq finds a stored key equal to the keyword, ignoring case and outer
            // spaces, or one of its listed aliases.
            if (find_seq(keyword) > -1) return true;
            return false;
        }

        /// <summary>
        /// 比较此实例的内容和提供给该方法的 System.Data.Common.DbConnectionStringBuilder 的内容．
        /// </summary>
        /// <param name="connectionStringBuilder">要比较的连接字符串生成器。</param>
        /// <returns>内容等效则为 true；否则为 false。</returns>
        public override bool EquivalentTo(DbConnectionStringBuilder connectionStringBuilder)
        {
            // Different pair counts mean the builders cannot be equivalent, so the loop below can
            // stop checking once every local key has been found. A null argument throws here.
            if (connectionStringBuilder.Count != this.m_pair_Count)
            {
                return false;
            }
            for (int i = 0; i < m_pair_Count; i++)
            {
                // 检查是否具有相同的键
                string key = (string)p_listKeys[i];
                // Each local key is looked up through the other builder's own ContainsKey. When
                // that builder is an XGConnectionStringBuilder, an alias such as uid on one side
                // matches user on the other.
                if (!connectionStringBuilder.ContainsKey(key))
                {
                    return false;
                }
                // 检查是否具有相同的值
                if (!Equals(p_listKValues[i], connectionStringBuilder[key]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 将所提供的 System.Collections.Hashtable 中的各项添加为连接字符串属性。
        /// </summary>
        /// <param name="propertyDescriptors"></param>
        protected override void GetProperties(Hashtable propertyDescriptors)
        {
            //遍历集合
            foreach (DictionaryEntry a in propertyDescriptors)
            {
                // Each key is turned into text and passed to Add, so existing keys and aliases are
                // overwritten. An entry whose value contains ';' throws, leaving the entries added
                // before it in place.
                Add(a.Key.ToString(), a.Value);
            }
        }

        /// <summary>
        /// 从<see cref="Keys"/>集合中删除具有指定关键字的条目。
        /// </summary>
        /// <param name="keyword">要删除的项的关键字</param>
        /// <returns></returns>
        public override bool Remove(string keyword)
        {
            // Returns false when nothing was removed. The value and key at the same index are
            // removed together so the two lists stay aligned.
            if (ContainsKey(keyword))
            {
                // The match can come through an alias: Remove("uid") removes a pair stored as
                // "user".
                int pos = find_seq(keyword);
                p_listKValues.RemoveAt(pos);
                p_listKeys.RemoveAt(pos);
                m_pair_Count -= 1;
                return true;
            }
            return false;
        }

        /// <summary>
        /// 指示是否应序列化指定的连接字符串属性。
        /// </summary>
        /// <param name="keyword">连接字符串属性名称。</param>
        /// <returns></returns>
        public override bool ShouldSerialize(string keyword)
        {
            // Looks only at the stored pairs and their aliases. A keyword that appears only in the
            // assigned connection string returns false.
            return ContainsKey(keyword);
        }

        //返回当前的连接字符串状态。
        public override string ToString()
        {
            // Can return null when no pairs exist and no connection string has been assigned.
            return this.ConnectionString;
        }

        /// <summary>
        /// 尝试从<see cref="Keys"/>集合中检索关键字相关联的值。
        /// </summary>
        /// <param name="keyword">检索相关的值的关键词</param>
        /// <param name="value">如果关键字被发现，则为其值；否则为 null</param>
        /// <returns></returns>
        public override bool TryGetValue(string keyword, out object value)
        {
            // 如果包含特定的键
            if (ContainsKey(keyword))
            {
                // As with the indexer, an alias finds the stored pair, and a stored null value
                // still returns true.
                int pos = find_seq(keyword);
                value = p_listKValues[pos];
                return true;
            }
            value = null;
            return false;
        }

        /// <summary>
        /// 获取的关键字序列号
        /// </summary>
        /// <param name="keyword">检查的关键字</param>
        /// <returns>指定的关键字的序列号，未找到则为-1</returns>
        private int find_seq(string keyword)
        {

            // Stored keys are already trimmed by Add, so trimming the target lets " user " match
            // "user". A null keyword throws here.
            string target_key = keyword.Trim();

            //返回第一个匹配的关键词的序列号
            for (int i = 0; i < m_pair_Count; i++)
            {
                //第一次快速匹配
                if (target_key.Equals((string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
                //再次匹配类似的关键词
                switch (target_key.ToUpper())
                {
                    // Aliases are matched only in their listed forms. A spelling with different
                    // inner spacing, such as "user  id" with two spaces, matches neither the group
                    // nor a stored "user".
                    case "DB":
                    case "DATABASE":
                        if (string.Equals("DB", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        else if (string.Equals("DATABASE", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        break;
                    case "USER":
                    case "UID":
                    case "USERID":
                    case "USER ID":
                        if (string.Equals("USER", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        else if (string.Equals("USER ID", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        else if (string.Equals("USERID", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        else if (string.Equals("UID", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        break;
                    case "PWD":
                    case "PASSWORD":
                        if (string.Equals("PWD", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        else if (string.Equals("PASSWORD", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        break;
                    case "IP":
                    case "SERVER":
                        if (string.Equals("IP", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        else if (string.Equals("SERVER", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        break;
                    case "CHARSET":
                    case "CHAR_SET":
                    case "CHARACTER SET":
                    case "CHARACTER_SET":
                        if (string.Equals("CHARSET", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        else if (string.Equals("CHAR_SET", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        else if (string.Equals("CHARACTER SET", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        else if (string.Equals("CHARACTER_SET", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        break;
                    case "AUTOCOMMIT":
                    case "AUTO COMMIT":
                    case "AUTO_COMMIT":
                        if (string.Equals("AUTOCOMMIT", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        else if (string.Equals("AUTO COMMIT", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        else if (string.Equals("AUTO_COMMIT", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        break;
                    case "USESSL":
                    case "SSL":
                    case "USE SSL":
                    case "USE_SSL":
                        if (string.Equals("USESSL", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        else if (string.Equals("USE_SSL", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        else if (string.Equals("USE SSL", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        else if (string.Equals("SSL", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        break;
                    case "ISOLEVEL":
                    case "ISO LEVEL":
                    case "ISO_LEVEL":
                        if (string.Equals("ISOLEVEL", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        else if (string.Equals("ISO LEVEL", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        else if (string.Equals("ISO_LEVEL", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        break;
                    case "LOCKTIMEOUT":             //锁超时
                    case "LOCK TIMEOUT":
                    case "LOCK_TIMEOUT":
                        if (string.Equals("LOCKTIMEOUT", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        else if (string.Equals("LOCK TIMEOUT", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        else if (string.Equals("LOCK_TIMEOUT", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        break;
                    case "LOBRET":
                    case "LOB_RET":
                    case "LOB RET":
                        if (string.Equals("LOBRET", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        else if (string.Equals("LOB_RET", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        else if (string.Equals("LOB RET", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        break;
                    case "TIMEZONE":
                    case "TIME_ZONE":
                    case "TIME ZONE":
                        if (string.Equals("TIMEZONE", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        else if (string.Equals("TIME_ZONE", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        else if (string.Equals("TIME ZONE", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        break;
                    case "RETURN_ROWID":
                    case "RETURN ROWID":
                    case "RETURN ROW_ID":
                    case "RETURN_ROW_ID":
                        if (string.Equals("RETURN_ROWID", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        else if (string.Equals("RETURN ROWID", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        else if (string.Equals("RETURN ROW_ID", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        else if (string.Equals("RETURN_ROW_ID", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        break;
                    case "RETURN_CURSOR_ID":
                    case "RETURN CURSOR_ID":
                    case "RETURN_CURSORID":
                        if (string.Equals("RETURN_CURSOR_ID", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        else if (string.Equals("RETURN CURSOR_ID", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        else if (string.Equals("RETURN_CURSORID", (string)p_listKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                        break;
                    // Reached for keywords with no alias group. The loop then moves to the next
                    // stored key, and -1 is returned once all m_pair_Count keys have been checked.
                    default:
                        break;
                }
            }
            return -1;
        }
    }
}
