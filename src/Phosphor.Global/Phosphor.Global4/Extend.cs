/*
 * Extension helpers for page output, Unix-time and date formatting, comma joining, and JSON text
 * built by hand from a DataTable. toArray and toObject pass every cell and column name through
 * json. That method quotes every non-null value as a string, so a number 3 is written as "3". Null
 * and DBNull become bare null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;

namespace Phosphor.Global4
{
    /// <summary>
    /// 字符串、日期、列表与数据表的扩展方法
    /// </summary>
    public static class Extend
    {
        /// <summary>
        /// 将文本写到当前页面的输出
        /// </summary>
        public static void Write(this string text)
        {
            // Needs a live web request, because HttpContext.Current is null outside one.
            HttpContext.Current.Response.Write(text);
        }
        /// <summary>
        /// Unix时间戳（秒）转换为本地时间
        /// </summary>
        public static DateTime timestamp(this ulong value)
        {
            // For example, 86400 becomes 1970-01-02 00:00 UTC, which is then shifted into the
            // machine's local time zone.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(value).ToLocalTime();
        }
        /// <summary>
        /// 日期时间文本转换为时间
        /// </summary>
        public static DateTime timestamp(this string value)
        {
            // Invariant culture makes parsing independent of the machine locale; text that cannot
            // be parsed throws FormatException.
            return DateTime.Parse(value, CultureInfo.InvariantCulture);
        }
        public static string date(this DateTime dt)
        {
            return dt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
        public static string time(this DateTime dt)
        {
            return dt.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// 以逗号连接列表
        /// </summary>
        public static string Join(this List<string> list)
        {
            return string.Join(",", list);
        }
        /// <summary>
        /// 数据表转换为JSON数组，每行一个数组
        /// </summary>
        public static string toArray(this DataTable table)
        {
            // An empty table gives "[]"; each row becomes an array of values in column order.
            return "[" + string.Join(",", table.Rows.Cast<DataRow>().Select(row => "[" + string.Join(",", row.ItemArray.Select(json)) + "]")) + "]";
        }
        /// <summary>
        /// 数据表转换为JSON数组，每行一个以列名为键的对象
        /// </summary>
        public static string toObject(this DataTable table)
        {
            return "[" + string.Join(",", Enumerable.Range(0, table.Rows.Count).Select(idx => table.toObject(idx))) + "]";
        }
        /// <summary>
        /// 数据表的第idx行转换为JSON对象
        /// </summary>
        public static string toObject(this DataTable table, int idx)
        {
            DataRow row = table.Rows[idx];
            // Column names are escaped the same way as values, so they are safe to use as JSON
            // keys.
            return "{" + string.Join(",", table.Columns.Cast<DataColumn>().Select(column => json(column.ColumnName) + ":" + json(row[column]))) + "}";
        }
        private static string json(object value)
        {
            if (value == null || value == DBNull.Value)
                return "null";
            StringBuilder sb = new StringBuilder("\"");
            // Invariant culture keeps decimal points as '.', whatever the machine locale is.
            foreach (char c in Convert.ToString(value, CultureInfo.InvariantCulture))
            {
                if (c == '"' || c == '\\')
                    sb.Append('\\').Append(c);
                else if (c < ' ')
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                else
                    sb.Append(c);
            }
            return sb.Append('"').ToString();
        }
    }
}
