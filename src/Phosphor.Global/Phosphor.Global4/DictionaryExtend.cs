/*
 * Keeps field values in a dictionary next to a list that records each field name once, in the
 * order it was first set, so fields can be walked in that order. Reading a field that was never
 * set through the indexer gives null instead of throwing.
 */
using System.Collections.Generic;

namespace Phosphor.Global4
{
    /// <summary>
    /// 按设置顺序保存字段名与字段值的字典
    /// </summary>
    public class DictionaryExtend
    {
        public List<string> fieldlist = new List<string>();   //字段名，按第一次设置的顺序
        public Dictionary<string, object> dict = new Dictionary<string, object>();  //字段值
        /// <summary>
        /// 字段值，未设置过的字段返回null
        /// </summary>
        /// <param name="field">字段名</param>
        public object this[string field]
        {
            get
            {
                object value;
                return dict.TryGetValue(field, out value) ? value : null;
            }
            set
            {
                keyvalue(field, value);
            }
        }
        /// <summary>
        /// 设置一个字段的值
        /// </summary>
        /// <param name="field">字段名</param>
        /// <param name="value">字段值</param>
        public DictionaryExtend keyvalue(string field, object value)
        {
            // Setting a field again keeps its first position and only replaces the value; Contains
            // is a linear scan of the list.
            if (!fieldlist.Contains(field))
                fieldlist.Add(field);
            dict[field] = value;
            return this;
        }
        /// <summary>
        /// 获取某个字段的类型字符串
        /// </summary>
        public virtual string gettype(string field)
        {
            // Returns null both for unset fields and for fields set to null; a value set as "0"
            // reports "String".
            return this[field] == null ? null : this[field].GetType().Name;
        }
    }
}
