/*
 * Abstract base for table access that builds SQL text in the sql field through chained calls. A
 * chain starts with select, append, update or delete, is extended by where, orderby and groupby,
 * and runs through submit, query or get_first_cell over the connection, command and adapter a
 * subclass supplies. Values to write sit in the inherited dictionary via keyvalue and the string
 * indexer, and for_in_rows copies result rows back into it. Paging combines get_total_rows,
 * get_page_param (reading the curpage and page_param entries of that dictionary), a limited query,
 * skip_rows and set_page_param, which stores the bounds for the next request in page_param.
 */
using Phosphor.Global4;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Phosphor.Dal5
{
    /// <summary>
    /// conn, da, cmd and connstr stay null in the base constructors, so a subclass constructor has
    /// to assign them before any statement runs.
    /// </summary>
    public abstract class SqlHelper : DictionaryExtend
    {
        /// <summary>
        /// query calls this after the table is filled and the connection closed, and ignores its
        /// result. select clears it, while get_first_rows, get_prev_rows and get_next_rows set it
        /// to for_in_rows so the first row lands in the dictionary.
        /// </summary>
        public EventDelegate onquery;
        public string action;         //查询动作，不建议赋值
        public string tablename;      //表名
        protected string connstr;     //连接子串

        public string prikey = "id";      //主键名，默认为id
        /// <summary>
        /// Set by a subclass onappend after an insert; otherwise it keeps its previous value.
        /// </summary>
        public long autoid = 0;   //自动生成的ID
        public string sql;         //整个SQL查询或者修改语句文本
        public int pagesize = 10;  //分页查询中的记录数，默认为10
        public int curpage = 1;       //当前页码，默认值为1
        /// <summary>
        /// Set by get_total_rows; query also raises it to rowscount when fewer rows were recorded.
        /// </summary>
        public long totalrows = 0; //搜索结果的总记录数
        /// <summary>
        /// 搜索结果的总页数
        /// </summary>
        public int totalpage = 0;
        public DataTable datatable;                 //搜索结果表格集合
        /// <summary>
        /// Decides whether the next where call writes " where " or a join word; select, append,
        /// update and delete reset it.
        /// </summary>
        protected bool _where = false;                  //是否有WHERE条件
        protected DbConnection conn;                //数据库连接对象
        protected DbDataAdapter da;                 //执行器
        /// <summary>
        /// Field names passed to columnvalue; update writes their values without quoting.
        /// </summary>
        private List<string> columnvaluelist = new List<string>();//需要原始输出值的列名列表
        protected DbCommand cmd;                    //执行对象
        protected DbTransaction tran;               //事务执行者
        /// <summary>
        /// submit calls this after the statement while the connection is still open; the Access and
        /// SQLite subclasses set it to onappend in append.
        /// </summary>
        public EeventHandle onsubmit;          //SQL执行完后发生的事件
        //分页参数相关
        /// <summary>
        /// 分页下限参数名为：pagemin
        /// </summary>        
        public long pagemin = 0;
        /// <summary>
        /// 分页上限参数名为：pagemax
        /// </summary>        
        public long pagemax = 0;
        /// <summary>
        /// 偏移量参数名为：offset
        /// </summary>        
        public int offset = 0;
        /// <summary>
        /// 当前分页参数，以下划线“_”分隔三个参数，依次是：pagemin_pagemax_curpage
        /// </summary>
        public string page_param;
        /// <summary>
        /// 分页查询得到的当前页数据记录数，记录数小于pagesize时，表示已经是最后一页
        /// </summary>
        public int rowscount = 0;
        /// <summary>
        /// 当前表格（datatable）列个数
        /// </summary>
        public int fieldscount = 0;
        /// <summary>
        /// 当前游标索引变量，for_in_rows方法使用
        /// </summary>
        public int for_in_idx = 0;
        public void empty_event() { }
        /// <summary>
        /// 扩展数据键值（纯字符串）接口，配合column来使用，用来添加通过POST方法上传的数据
        /// </summary>
        /// <param name="field">数据库里对应的键（数据库列名称）</param>
        public string this[string field]
        {
            get
            {
                
                // Gives null when the base indexer does, otherwise the stored object's text, so
                // values copied from result rows read back as strings.
                return base[field]==null?null:base[field].ToString();
            }
            set
            {
                
                base[field] = value;
            }
        }
        public delegate void EeventHandle();
        public delegate bool EventDelegate();
        /// <summary>
        /// 以连接参数构造一个数据库操作对象
        /// </summary>
        /// <param name="host">主机IP地址</param>
        /// <param name="username">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="database">数据库名称</param>
        public SqlHelper(string host, string username, string password, string database) { }
        /// <summary>
        /// 以指定的表名构造一个数据库操作对象
        /// </summary>
        /// <param name="tablename">表名称</param>
        public SqlHelper(string tablename)
        {
            
            this.tablename = tablename;
        }
        private string formatvalue(object value)
        {
            
            // Wraps the value in single quotes and turns every quote inside it into &#39;, so
            // O'Neil becomes 'O&#39;Neil'. append and update skip empty values before calling
            // this.
            return "'" + value.ToString().Replace("'", "&#39;") + "'";
        }
        //---------------------------------------
        //添加一个附带日期和时间的字段信息
        public SqlHelper adddt()
        {
            
            // Uses the current local time.
            adddt(DateTime.Now);
            return this;
        }
        public SqlHelper adddt(ulong value)
        {
            
            // Converts through the timestamp() extension and reuses the DateTime overload.
            return adddt(value.timestamp());
        }
        public SqlHelper adddt(string dt)
        {
            
            return adddt(dt.timestamp());
        }
        public SqlHelper adddt(DateTime dt)
        {
            
            // Stores two entries, "date" and "time", taken from the date() and time() extensions
            // of the value.
            keyvalue("date", dt.date()).keyvalue("time", dt.time());
            return this;
        }
        public SqlHelper addguid()
        {
            
            addguid(Guid.NewGuid());
            return this;
        }
        public SqlHelper addguid(Guid guid)
        {
            
            // The guid is stored as text under the key "guid".
            keyvalue("guid", guid.ToString());
            return this;
        }
        public SqlHelper columnvalue(string field, object value)
        {
            
            keyvalue(field, value);
            // Recording the name makes update emit the value as raw SQL.
            columnvaluelist.Add(field);
            return this;
        }

        //---------------------------------------
        /// <summary>
        /// 向一个数据库表里添加数据
        /// </summary>
        public virtual SqlHelper append()
        {
            
            // Resetting _where lets a following where call start a new clause.
            this._where = false;
            int count = fieldlist.Count;
            List<string> keys = new List<string>(),
                     values = new List<string>();

            foreach (string key in this.fieldlist)
            {
                // Null and empty-text values are skipped, so a column is left out of the insert
                // rather than being set to an empty string.
                if (String.IsNullOrEmpty(Convert.ToString(this.dict[key])))
                    continue;

                keys.Add(key);
                // Insert values are always quoted, including fields registered through
                // columnvalue.
                values.Add(this.formatvalue(this.dict[key]));
            }
            // Keys and values come from the same loop, so their order matches. For example,
            // name="a" and age="" give insert into t(name) values('a').
            this.sql = "insert into " + this.tablename + "(" + keys.Join() + ") values(" + values.Join() + ")";
            return this;
        }
        /// <summary>
        /// 向一个数据库表里添加数据成功后调用此方法
        /// </summary>
        public virtual void onappend()
        {
            
        }
        //---------------------------------------
        /// <summary>
        /// 更新数据操作
        /// </summary>
        public virtual SqlHelper update()
        {
            
            this._where = false;
            List<string> keyandvalues = new List<string>();
            foreach (string key in this.fieldlist)
            {
                if (String.IsNullOrEmpty(Convert.ToString(this.dict[key])))
                    continue;
                // columnvalue("hits","hits+1") yields hits=hits+1, while keyvalue("title","x")
                // yields title='x'.
                keyandvalues.Add(key + "=" + (columnvaluelist.Contains(key) ? this.dict[key] : this.formatvalue(this.dict[key])));
            }

            // No condition is added here; without a later where call, the statement changes every
            // row of the table.
            this.sql = "update " + this.tablename + " set " + keyandvalues.Join();
            return this;
        }
        /// <summary>
        /// 更改数据库表里添加数据成功后调用此方法
        /// </summary>
        public virtual void onupdate()
        {
            
        }
        //---------------------------------------
        /// <summary>
        /// 删除数据库表中的数据
        /// </summary>
        public virtual SqlHelper delete()
        {
            
            this._where = false;
            // As with update, without a later where call the statement removes all rows.
            this.sql = "delete from " + this.tablename;
            return this;
        }
        //---------------------------------------
        /// <summary>
        /// 判断指定的SQL语句存在
        /// </summary>
        public bool isexist(string sql)
        {
            
            // Returns true when the first cell has any text. A count query returning 0 gives "0",
            // which is not empty and so gives true; a query with no rows gives an empty string and
            // false.
            return !String.IsNullOrEmpty(this.get_first_cell(sql));
        }
        /// <summary>
        /// 判断一条语句成立（存在）
        /// </summary>
        public bool isexist()
        {
	        return this.isexist(this.sql);   
        }
        /// <summary>
        /// 将数据库字段的记录写出来
        /// </summary>
        /// <param name="field">字段名</param>
        public SqlHelper write(string field)
        {
            
            // Passes the stored text of the field to the Write extension.
            this[field].Write();
            return this;
        }
        /// <summary>
        /// 增加更新或删除数据库的过滤条件，过滤器之间的关系为“and”
        /// </summary>
        /// <param name="where">过滤条件</param>
        public virtual SqlHelper where(string where)
        {
            
            // Appends the condition verbatim, joined with "and" after the first one.
            if (this._where)
            {
                this.sql += " and ";
            }
            else
            {
                this.sql += " where ";
                this._where = true;
            }
            this.sql += where;
            return this;
        }
        //---------------------------------------
        /// <summary>
        /// 设置过滤条件，普通等号连接
        /// </summary>
        /// <param name="key">键名</param>
        /// <param name="value">键值</param>
        public SqlHelper where(string key, string value)
        {
            
            // Shorthand for key=value joined with "and".
            @where(key, "=", value);
            return this;
        }
        /// <summary>
        /// 设置过滤条件
        /// </summary>
        /// <param name="key">键名</param>
        /// <param name="relation">关系符，默认为“=”号</param>
        /// <param name="value">键值</param>
        public SqlHelper where(string key, string relation, string value)
        {
            
            @where(key, relation, value, "and");
            return this;
        }
        /// <summary>
        /// 设置过滤条件
        /// </summary>
        /// <param name="key">键名</param>
        /// <param name="relation">关系符，默认为“=”号</param>
        /// <param name="value">键值</param>
        /// <param name="join">表达式之间的连接关系（and || or）</param>
        public SqlHelper where(string key, string relation, string value, string join)
        {
            
            if (this._where)
            {
                // The join word is used only after the first condition. For example,
                // where("a","=","1") followed by where("b",">","2","or") gives " where a=1 or
                // b>2", with no spaces added around the relation and the value inserted as given.
                sql = sql + " " + join + " " + key + relation + value;
            }
            else
            {
                _where = true;
                sql = sql + " where " + key + relation + value;
            }
            return this;
        }
        //---------------------------------------
        public virtual void submit()
        {
            // Runs the text built up by the chained calls.
            this.submit(this.sql);
        }
        public virtual void submit(string sql)
        {
            try
            {
                this.cmd.CommandText = sql;
                this.cmd.Connection = this.conn;
                this.conn.Open();
                // ExecuteScalar is used for every statement type, and its result is discarded.
                this.cmd.ExecuteScalar();
                // Runs before Close so an identity lookup in onsubmit shares the insert's
                // connection.
                if (this.onsubmit != null)
                    this.onsubmit();
                this.conn.Close();
            }
            catch (Exception e)
            {
                this.conn.Close();
                // Any failure closes the connection and is rethrown as a new Exception whose
                // message starts with the sql field, not the sql argument.
                throw new Exception(this.sql + "," + e.Message);
            }
        }
        public void Dispose()
        {
            // Only the connection is disposed here.
            if (this.conn != null)
                this.conn.Dispose();
        }
        /// <summary>
        /// 执行SQL查询语句
        /// </summary>
        /// <returns>是否返回非空的数据集，如果有返回true，否则返回false</returns>
        public virtual bool query()
        {
            return this.query(this.sql);
        }
        /// <summary>
        /// 执行一个SQL查询语句，返回true表示有任何类型查询结果，false则返回空无结果的数据集
        /// </summary>
        /// <param name="sql">SQL查询语句</param>
        /// <returns>是否返回非空的数据集，如果有返回true，否则返回false</returns>
        public bool query(string sql)
        {
            
            try
            {
                
                // Restarts the row cursor so for_in_rows begins at the first row of the new
                // result.
                this.for_in_idx = 0;
                DataSet data_set = new DataSet();
                this.cmd.CommandText = sql;
                this.cmd.Connection = this.conn;
                // Reapplied from connstr, which the subclass set, before each query opens the
                // connection.
                this.conn.ConnectionString = this.connstr;
                this.conn.Open();
                this.da.SelectCommand = this.cmd;
                this.da.Fill(data_set);
                // Only the first result set is kept; a statement that returns none makes Tables[0]
                // throw, and that is wrapped like any other failure.
                this.datatable = data_set.Tables[0];
                this.fieldscount = this.datatable.Columns.Count;
                this.rowscount = this.datatable.Rows.Count;
                this.conn.Close();
                // Runs after Close, so onquery works on datatable, not on the connection.
                if (this.onquery != null)
                {
                    this.onquery();
                }
            }
            catch (Exception e)
            {
                this.conn.Close();
                throw new Exception(sql + "," + e.Message);
            }
            // totalrows never drops here, so a plain query without get_total_rows still reports at
            // least the rows it fetched.
            if (this.rowscount > totalrows)
            {
                totalrows = rowscount;
            }
            return rowscount > 0;
        }
        /// <summary>
        /// 构造一个Select查询语句，默认选择所有的字段
        /// </summary>
        public virtual SqlHelper select()
        {
            
            // Starts a fresh statement over all columns.
            return this.select("*");
        }
        /// <summary>
        /// 构造一个Select查询语句，选择指定的字段
        /// </summary>
        /// <param name="field">逗号分割的字段名列表</param>
        public virtual SqlHelper select(string field)
        {
            
            // Clearing onquery and _where here keeps a new chain independent of the previous one.
            this.onquery = null;
            this._where = false;
            this.sql = "select " + field + " from " + tablename;
            return this;
        }
        /// <summary>
        /// 取得以前执行的语句结果集合中的第一个单元格
        /// </summary>
        /// <returns>单元格文本</returns>
        public string get_first_cell()
        {
            return this.get_first_cell(this.sql);
        }
        /// <summary>
        /// 取得指定的查询语句结果集合中的第一个单元格，此方法不会影响以前执行的查询语句结果集合中的数据
        /// </summary>
        /// <param name="sql">查询语句</param>
        /// <returns>单元格文本</returns>
        public string get_first_cell(string sql)
        {
            try
            {
                // Uses the shared command and connection but leaves datatable, rowscount and
                // for_in_idx alone; a null or DBNull cell becomes an empty string.
                this.conn.Open();
                this.cmd.CommandText = sql;
                this.cmd.Connection = this.conn;
                object cell = this.cmd.ExecuteScalar();
                this.conn.Close();
                return Convert.ToString(cell);
            }
            catch (Exception e)
            {
                this.conn.Close();
                throw new Exception(sql + "," + e.Message);
            }
        }
        /// <summary>
        /// 将查询结果排序，如果未修改过SQL语句则先使用select方法之后再调用此方法
        /// </summary>
        /// <param name="orderby">排序语句，例如：id desc</param>
        public SqlHelper orderby(string orderby)
        {
            
            // Text is appended at the end of sql, so clause order follows call order: groupby has
            // to come before orderby, and both after where.
            this.sql = this.sql + " order by " + orderby;
            return this;
        }
        /// <summary>
        /// 将查询结果分组，如果未修改过SQL语句则先使用select方法之后再调用此方法
        /// </summary>
        /// <param name="groupby">分组语句</param>
        public SqlHelper groupby(string groupby)
        {
            
            this.sql = this.sql + " group by " + groupby;
            return this;
        }
        /// <summary>
        /// 取得第一个SQL查询结果行，本函数使用delegate方式做着色器
        /// </summary>
        public virtual bool get_first_rows()
        {
            return this.get_first_rows(this.sql);
        }
        /// <summary>
        /// 取得第一个，SQL查询结果行，本函数使用delegate方式做着色器
        /// </summary>
        public bool get_first_rows(string sql)
        {
            
            // query will copy the first result row into the dictionary through this handler.
            this.onquery = for_in_rows;
            return this.query(sql);
        }
        /// <summary>
        /// 取得SQL查询结果的总行数
        /// </summary>
        public SqlHelper get_total_rows()
        {
            return this.get_total_rows(this.sql);
        }
        /// <summary>
        /// 取得指定SQL查询结果的总行数
        /// </summary>
        /// <param name="sql">指定的SQL查询语句</param>
        public SqlHelper get_total_rows(string sql)
        {
            if (String.IsNullOrEmpty(sql))
                throw new Exception("SQL语句不能为空！");
            // Works on a local copy and leaves this.sql untouched. The lazy, case-sensitive match
            // replaces everything from the first "select " to the first "from ", so "select
            // id,name from t where x=1" becomes "select count(*) from t where x=1".
            sql = Regex.Replace(sql, @"select .+?from ", "select count(*) from ");
            if (sql.IndexOf("group by") > -1)
                sql = "select count(*) FROM (" + sql + ") as temp";
            this.totalrows = Convert.ToInt64(this.get_first_cell(sql));   
            // 23 rows with pagesize 10 give 2.3, rounded up to 3 pages; a pagesize of 0 makes the
            // quotient infinite or NaN, and the conversion throws.
            this.totalpage =  Convert.ToInt32(Math.Ceiling(this.totalrows * 1.0 / this.pagesize));
            return this;
        }
        /// <summary>
        /// 替换WHERE查询语句
        /// </summary>
        /// <param name="where">WHERE查询语句，无需where字符开头</param>
        public SqlHelper where_replace(string where)
        {

            // Does nothing when the condition text is already in sql. Otherwise " where" after the
            // table name becomes " and ", and the new condition goes right after "from tablename".
            // For example, "select * from t where a=1" with "id<50" becomes "select * from t where
            // id<50 and  a=1". Matching is exact and case-sensitive, and every occurrence is
            // changed.
            if (sql.IndexOf(where) == -1)
            {
                sql = sql.Replace("from " + tablename + " where", "from " + tablename + " and ").Replace("from " + tablename, "from " + tablename + " where " + where);
            }
            return this;
        }
        /// <summary>
        /// 按指定主键排序DESC方式并分页显示
        /// </summary>
        public virtual SqlHelper get_page_desc(string sortkey)
        {
            
            // get_total_rows runs first because get_page_param clamps curpage against the
            // totalpage it computes.
            this.get_total_rows();
            get_page_param();
            // Fetches enough rows to cover a jump across pages: with pagesize 10, a jump of three
            // pages (offset 30) gives select top 30, of which skip_rows later drops 20.
            this.sql = Regex.Replace(this.sql, "^select", "select top " + Math.Max(this.pagesize, Math.Abs(this.offset)));
            // All three values being zero means no page_param was sent, so the first page is read
            // from the highest keys down.
            if (this.pagemax == 0 && this.pagemin == 0 && this.offset == 0)//当前页第一页
            {
                this.sql = this.sql + " order by " + sortkey + " desc";
            }
            else if (this.offset == 0)//偏移量为0，当前页
            {
                // Reads the same page again: the rows between the stored bounds, ordered
                // afterwards by data_table_sort.
                where_replace(sortkey + " between " + pagemin + " and " + pagemax);
            }
            else if (this.offset > 0) //上一页
            {
                // A positive offset means curpage lies after the page in page_param, which in
                // descending order holds smaller keys, read nearest first.
                where_replace(sortkey + "<" + pagemin);
                this.sql = this.sql + " order by " + sortkey + " desc";
            }
            else //下一页
            {
                // A negative offset moves to larger keys; ascending order puts the nearest ones
                // first so top and skip_rows land on the right page.
                where_replace(sortkey + ">" + pagemax);
                this.sql = this.sql + " order by " + sortkey + " asc";
            }
            this.query();
            // Drops the rows of the pages jumped over; when |offset| is at most pagesize the count
            // is zero or negative and nothing is removed.
            this.skip_rows(Math.Abs(this.offset) - this.pagesize);
            // Re-sorting puts the largest key in the first row whichever direction was read, so
            // the bounds below come from the first and last rows.
            this.data_table_sort(sortkey + " desc");
            if (this.rowscount > 0)
            {
                // The sortkey column must be in the result and convertible to long; these bounds
                // become the next page_param.
                this.pagemax = Convert.ToInt64(this.datatable.Rows[0][sortkey]);
                this.pagemin = Convert.ToInt64(this.datatable.Rows[this.rowscount - 1][sortkey]);
            }
            this.page_param = "";
            this.set_page_param();
            return this;
        }
        /// <summary>
        /// 按指定主键排序DESC方式并分页显示
        /// </summary>
        /// <param name="sortkey">主键名</param>
        /// <param name="pagesize">每页的显示数量</param>
        public SqlHelper get_page_desc(string sortkey, int pagesize)
        {
            
            // Set before paging so totalpage and the top count use the new size.
            this.pagesize = pagesize;
            return this.get_page_desc(sortkey);
        }
        /// <summary>
        /// 定制排序方式，默认分页
        /// </summary>
        /// <param name="orderby">排序规则</param>
        public virtual SqlHelper get_page_custom(string orderby)
        {
            
            this.get_total_rows();
            get_page_param();
            // Takes the first pagesize*curpage rows: curpage 3 with pagesize 10 gives top 30, and
            // skip_rows then removes the first 20.
            this.sql = Regex.Replace(this.sql, "^select", "select top " + this.pagesize * this.curpage);
            this.sql = this.sql + " order by " + orderby;
            this.query();
            this.skip_rows(this.pagesize * (this.curpage - 1));
            this.set_page_param();
            return this;
        }
        /// <summary>
        /// 定制排序方式，默认分页
        /// </summary>
        /// <param name="orderby">排序规则</param>
        /// <param name="pagesize">每页显示的数量</param>
        public SqlHelper get_page_custom(string orderby, int pagesize)
        {
            
            this.pagesize = pagesize;
            return this.get_page_custom(orderby);
        }
        /// <summary>
        /// 按指定主键进行ASC方式并分页显示
        /// </summary>
        /// <param name="sortkey">主键名</param>
        public virtual SqlHelper get_page_asc(string sortkey)
        {
            // Mirrors get_page_desc in ascending order. A positive offset reads keys above pagemax
            // ascending, a negative one reads keys below pagemin descending, and the result is
            // re-sorted ascending so pagemin comes from the first row.
            this.get_total_rows();
            get_page_param();
            this.sql = Regex.Replace(this.sql, "^select", "select top " + Math.Max(this.pagesize, Math.Abs(this.offset)));
            if (this.pagemax == 0 && this.pagemin == 0 && this.offset == 0)//当前页第一页
            {
                this.sql = this.sql + " order by " + sortkey + " asc";
            }
            else if (this.offset == 0)//偏移量为0，当前页
            {
                where_replace(sortkey + " between " + pagemin + " and " + pagemax);
            }
            else if (this.offset > 0) //下一页
            {
                where_replace(sortkey + ">" + pagemax);
                this.sql = this.sql + " order by " + sortkey + " asc";
            }
            else //上一页
            {
                where_replace(sortkey + "<" + pagemin);
                this.sql = this.sql + " order by " + sortkey + " desc";
            }
            this.query();
            this.skip_rows(Math.Abs(this.offset) - this.pagesize);
            this.data_table_sort(sortkey + " asc");
            if (this.rowscount > 0)
            {
                this.pagemin = Convert.ToInt64(this.datatable.Rows[0][sortkey]);
                this.pagemax = Convert.ToInt64(this.datatable.Rows[this.rowscount - 1][sortkey]);
            }
            this.set_page_param();
            return this;
        }
        /// <summary>
        /// 按指定主键进行ASC方式并分页显示
        /// </summary>
        /// <param name="sortkey">主键名</param>
        /// <param name="pagesize">每页的显示数量</param>
        public SqlHelper get_page_asc(string sortkey, int pagesize)
        {
            
            this.pagesize = pagesize;
            return this.get_page_asc(sortkey);
        }
        //---------------------------------------
        /// <summary>
        /// 取得前面一行的数据
        /// </summary>
        /// <param name="id">当前记录的主键值</param>
        public bool get_prev_rows(string id)
        {
            
            // Passing null adds no extra condition.
            return get_prev_rows(id, null);
        }
        /// <summary>
        /// 带条件取得前面一行的数据
        /// </summary>
        /// <param name="id">当前记录的主键值</param>
        /// <param name="condition">查询条件，仅填写and之后的语句</param>
        public bool get_prev_rows(string id, string condition)
        {
            
            if (!String.IsNullOrEmpty(condition))
            {
                // The extra condition lands inside the subquery, so it filters which neighbour is
                // chosen.
                condition = " and " + condition;
            }
            this.onquery = for_in_rows;
            // Appends to sql, which must already hold a select. It matches the row whose key is
            // the largest below @id: id 42 with keys 40, 41 and 43 picks 41, and that row is
            // copied into the dictionary.
            return this.where(prikey + "=" + "(select max(" + prikey + ") from " + tablename + " where " + prikey + "<@id" + condition + ")").query_by_id(id);
        }
        /// <summary>
        /// 取得后面一行的数据
        /// </summary>
        /// <param name="id">当前记录的主键值</param>
        public bool get_next_rows(string id)
        {
            
            return get_next_rows(id, null);
        }
        /// <summary>
        /// 带条件取得后面一行的数据
        /// </summary>
        /// <param name="id">当前记录的主键值</param>
        /// <param name="condition">查询条件，仅填写and之后的语句</param>
        public bool get_next_rows(string id, string condition)
        {
            
            if (!String.IsNullOrEmpty(condition))
            {
                condition = " and " + condition;
            }
            this.onquery = for_in_rows;
            // Same as get_prev_rows with min and >, so id 42 with keys 40, 41 and 43 picks 43.
            return this.where(prikey + "=" + "(select min(" + prikey + ") from " + tablename + " where " + prikey + ">@id" + condition + ")").query_by_id(id);
        }
        /// <summary>
        /// 执行SQL查询语句，主键值作为参数@id传入
        /// </summary>
        /// <param name="id">当前记录的主键值</param>
        private bool query_by_id(string id)
        {
            // Binds the value as a parameter on the shared command; clearing it in finally keeps
            // it out of later statements on the same command.
            DbParameter param = this.cmd.CreateParameter();
            param.ParameterName = "@id";
            param.Value = id;
            this.cmd.Parameters.Add(param);
            try
            {
                return this.query();
            }
            finally
            {
                this.cmd.Parameters.Clear();
            }
        }
        /// <summary>
        /// 使用描述排序方式取得指定主键的上下两条记录
        /// </summary>
        public virtual bool get_around_desc(string sortkey)
        {
            // Reloads the paging fields from the dictionary, then runs sql as built.
            get_page_param();
            return query();
        }
        /// <summary>
        /// 得到分页查询的参数
        /// </summary>
        protected SqlHelper get_page_param()
        {
            
            // Every call starts from page 1 with no bounds before reading the dictionary.
            this.pagemax = 0;
            this.pagemin = 0;
            this.offset = 0;
            this.curpage = 1;
            if (!String.IsNullOrEmpty(this["curpage"]))
            {
                this.curpage = Convert.ToInt32(this["curpage"]);
                // curpage is clamped to 1..totalpage; when totalpage is 0, a supplied curpage ends
                // as 0.
                if (curpage <= 1)
                {
                    curpage = 1;
                }
                if (curpage >= totalpage)
                {
                    curpage = totalpage;
                }
            }
            if (!String.IsNullOrEmpty(this["page_param"]))
            {
                // For example, "51_60_2" with curpage 4 and pagesize 10 gives pagemin 51, pagemax
                // 60 and offset (4-2)*10 = 20. Fewer than three parts, or parts that are not
                // numbers, throw.
                string[] pageinfo = this["page_param"].Split('_');
                pagemin = Convert.ToInt64(pageinfo[0]);
                pagemax = Convert.ToInt64(pageinfo[1]);
                int page = Convert.ToInt32(pageinfo[2]);
                offset = (curpage - page) * pagesize;
            }
            return this;
        }
        protected SqlHelper set_page_param()
        {
            
            // pagemin 41, pagemax 50 and curpage 3 give "41_50_3", which comes back through the
            // dictionary on the next request.
            this.page_param = this.pagemin + "_" + this.pagemax + "_" + this.curpage;
            return this;
        }
        /// <summary>
        /// 去掉查询结果的前count行（select top取到的前面几页）
        /// </summary>
        private SqlHelper skip_rows(int count)
        {
            // Removes rows from the top and keeps rowscount in step; it stops early when the table
            // empties, and a count of zero or less removes nothing.
            for (; count > 0 && this.rowscount > 0; count--, this.rowscount--)
            {
                this.datatable.Rows.RemoveAt(0);
            }
            return this;
        }
        public SqlHelper data_table_sort(string sort)
        {
            
            // The sort string uses DataView syntax such as "id desc"; datatable is replaced by a
            // sorted copy, so the row count is unchanged.
            DataView dv = new DataView(this.datatable);
            dv.Sort = sort;
            this.datatable = dv.ToTable();
            return this;
        }
        /// <summary>
        /// 取得查询结果中的行，每次循环取得一行数据，本函数使用delegate方式做着色器
        /// </summary>
        public bool for_in_rows()
        {
            // At the end the cursor resets to 0 and false is returned, so while (h.for_in_rows())
            // visits each row once and can be run again.
            if (for_in_idx >= rowscount)
            {
                this.for_in_idx = 0;
                return false;
            }
            DataRow row = this.datatable.Rows[this.for_in_idx++];
            foreach (DataColumn column in this.datatable.Columns)
            {
                // Each value goes into the dictionary under its column name, replacing the
                // previous row's value.
                keyvalue(column.ColumnName, row[column.ColumnName]);
            }
            return true;
        }
        /// <summary>
        /// 取得查询结果中的行，每次循环取得一行数据，本函数使用while方式做着色器
        /// </summary>
        public bool for_in_rows(int idx)
        {
            // Sets the cursor, so for_in_rows(2) loads the third row.
            for_in_idx = idx;
            return for_in_rows();
        }
        /// <summary>
        /// SQL操作示例代码
        /// </summary>
        /// <param name="identity">操作标识</param>
        public virtual SqlHelper Factory(string identity)
        {
            // The base version returns the object unchanged.
            return this;
        }
        /// <summary>
        /// 获取某个字段的类型字符串
        /// </summary>
        public override string gettype(string field)
        {
            
            // Needs a prior query and an existing column name; otherwise there is nothing to read
            // and it throws.
            return datatable.Columns[field].DataType.Name;
        }
        public SqlHelper toDict(int key, int idx)
        {
            
            // Column positions key and idx give the dictionary key and value; a repeated key keeps
            // the last row's value.
            foreach (DataRow row in datatable.Rows)
                dict[Convert.ToString(row[key])] = Convert.ToString(row[idx]);
            return this;
        }
        public string toTableJson(string json)
        {
            
            // json is inserted as given, next to totalrows, rowscount as resultcount, page_param
            // in quotes, curpage and totalpage.
            return "{\"data\":" + json + ",\"totalrows\":" + totalrows + ",\"resultcount\":" + rowscount + ",\"page_param\":\"" + page_param + "\",\"curpage\":" + curpage + ",\"totalpage\":" + totalpage + "}";
        }
        /// <summary>
        /// 取得JSON数据集
        /// </summary>
        public virtual string toJsonArray()
        {
            return toTableJson(datatable.toArray());
        }
        /// <summary>
        /// 取得JSON数据集
        /// </summary>
        public virtual string toJsonObject()
        {
            return toTableJson(datatable.toObject());
        }
        /// <summary>
        /// 取得JSON数据集
        /// </summary>
        public virtual string toJsonObject(int idx)
        {
            return toTableJson(datatable.toObject(idx));
        }
        //---------------
        //创建数据库
        public virtual SqlHelper createDataBase()
        {
            return this;
        }
        public SqlHelper tableField(params string[] fieldInfo)
        {
            // Every ")" in sql becomes ",fields)" and "(," is then collapsed. So "create table if
            // not exists t()" with "id integer" and "name text" becomes "create table if not
            // exists t(id integer,name text)".
            this.sql = this.sql.Replace(")", "," + string.Join(",", fieldInfo) + ")").Replace("(,", "(");
            return this;
        }
        //创建一张表
        public virtual SqlHelper createTable()
        {
            
            // The empty parentheses are left for tableField to fill.
            sql = "create table if not exists " + tablename + "()";
            return this;
        }
        //修改一张表
        public virtual SqlHelper alterTable()
        {
            sql = "alter table " + tablename + "()";
            return this;
        }
        //删除一张表
        public SqlHelper dropTable()
        {
            
            sql = "drop table if exists " + tablename;
            return this;
        }
        //创建索引
        public SqlHelper createIndex(string idxname, string idxfield)
        {
            
            // The index is named tablename_idxname, so table user with idxname name gives
            // user_name.
            this.sql = "create index if not exists " + tablename + "_" + idxname + " on " + tablename + "(" + idxfield + ")";
            return this;
        }
        //创建唯一索引
        public SqlHelper createIndexUnique(string idxname, string idxfield)
        {
            
            this.sql = "create unique index if not exists " + tablename + "_" + idxname + " on " + tablename + "(" + idxfield + ")";
            return this;
        }
        //检测字段是否存在
        public bool fieldisexits(string field)
        {
            
            try
            {
                // Any failure, a missing column or a failing statement, is caught and reported as
                // false; true means the reader exposed the named column.
                cmd.CommandText = "select *,count(*) as fieldisexitscheckfield from " + tablename;
                cmd.Connection = conn;
                conn.Open();
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    dr.Read();
                    string val = Convert.ToString(dr[field]);
                }
                conn.Close();
                return true;
            }
            catch (Exception)
            {
                conn.Close();
                return false;
            }
        }
        /// <summary>
        /// 导入当前数据到Excel文件 
        /// </summary>
        /// <param name="FileName">导出文件名,不需要后缀名</param>
        public void exportToExcel(string FileName)
        {

            // Renders datatable through a GridView as an HTML table into the current HTTP
            // response, labelled as an .xls attachment named after the URL-encoded FileName;
            // nothing happens when datatable is null.
            GridView dgExport = null;

            HttpContext curContext = HttpContext.Current;
            StringWriter strWriter = null;
            HtmlTextWriter htmlWriter = null;

            if (datatable != null)
            {

                curContext.Response.AddHeader("content-disposition", "attachment;filename=" + HttpUtility.UrlEncode(FileName, System.Text.Encoding.UTF8) + ".xls");
                curContext.Response.ContentType = "application/vnd.ms-excel";
                curContext.Response.ContentEncoding = Encoding.UTF8;
                curContext.Response.Charset = "utf-8";

                strWriter = new StringWriter();
                htmlWriter = new HtmlTextWriter(strWriter);

                dgExport = new GridView();

                dgExport.DataSource = datatable.DefaultView;
                dgExport.AllowPaging = false;
                dgExport.DataBind();
                dgExport.RenderControl(htmlWriter);
                curContext.Response.Write(strWriter.ToString());
                // Response.End ends the request here, so code after the call does not run.
                curContext.Response.End();
            }
        }
    }
}
