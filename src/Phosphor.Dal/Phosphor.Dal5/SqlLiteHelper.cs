/*
 * Runs the base class against an SQLite file, with UTF-16 text, an optional password, and
 * FailIfMissing off so opening a missing file creates it. After append, onappend reads
 * last_insert_rowid on the insert's connection into autoid. The paging overrides replace the base
 * top-then-skip approach with LIMIT offset,count, so only the requested page is fetched; they then
 * sort the rows and record their key bounds in page_param as the base does.
 */
using System;
using System.Data.SQLite;

namespace Phosphor.Dal5
{
    /// <summary>
    /// SQLite操作类
    /// </summary>
    public class SqlLiteHelper : SqlHelper
    {
        /// <summary>
        /// Kept for createDataBase.
        /// </summary>
        protected string dbpath = null;
        /// <summary>
        /// 构造一个SQLite数据库连接操作对象
        /// </summary>
        /// <param name="path">数据库文件路径</param>
        /// <param name="tablename">表名称</param>
        public SqlLiteHelper(string path, string tablename): this(path,null,tablename){}
        /// <summary>
        /// 构造一个SQLite数据库连接操作对象（加密连接支持）
        /// </summary>
        /// <param name="path">数据库文件路径</param>
        /// <param name="password">密码</param>
        /// <param name="tablename">表名称</param>
        public SqlLiteHelper(string path, string password, string tablename): base(tablename)
        {
            this.dbpath = path;
            this.conn = new SQLiteConnection();
            SQLiteConnectionStringBuilder connectionstring = new SQLiteConnectionStringBuilder();
            connectionstring.DataSource = path;
            connectionstring.FailIfMissing = false;
            connectionstring.UseUTF16Encoding = true;
            // A null or empty password adds no password to the connection string.
            if (!String.IsNullOrEmpty(password))
            {
                connectionstring.Password = password;
            }
            // connstr matters because query reapplies it before each open.
            this.connstr = this.conn.ConnectionString = connectionstring.ToString();
            this.da = new SQLiteDataAdapter();
            this.cmd = new SQLiteCommand();
            // Commands time out after 60 seconds.
            this.cmd.CommandTimeout = 60;
        }
        //创建数据库
        public override SqlHelper createDataBase()
        {
            // Creates an empty database file at dbpath.
            SQLiteConnection.CreateFile(dbpath);
            return this;
        }
        public override SqlHelper append()
        {
            onsubmit = onappend;
            return base.append();
        }
        public override void onappend()
        {
            // Runs inside submit on the still-open connection, which last_insert_rowid is tied to.
            this.cmd.CommandText = ";select last_insert_rowid();";
            object id = this.cmd.ExecuteScalar();
            if (id != DBNull.Value)
                this.autoid = Convert.ToInt64(id);
        }
        public override SqlHelper get_page_desc(string sortkey)
        {
            this.get_total_rows();
            get_page_param();
            if (this.pagemax == 0 && this.pagemin == 0 && this.offset == 0)//当前页第一页
            {
                // First page: the pagesize highest keys.
                sql = sql + " order by " + sortkey + " desc limit " + pagesize;
            }
            else if (this.offset == 0)//偏移量为0
            {
                where_replace(sortkey + " between " + pagemin + " and " + pagemax);
            }
            else if (this.offset > 0) //上一页
            {
                where_replace(sortkey + "<" + pagemin);
                // Skips the pages in between: with pagesize 10, offset 20 gives limit 10,10 below
                // pagemin, and offset 10 gives limit 0,10.
                this.sql = this.sql + " order by " + sortkey + " desc limit " + Math.Abs(offset - pagesize) + "," + pagesize;
            }
            else //下一页
            {
                where_replace(sortkey + ">" + pagemax);
                // In the other direction, offset -20 gives |-20+10| = 10, so limit 10,10 over keys
                // above pagemax in ascending order.
                this.sql = this.sql + " order by " + sortkey + " asc limit " + Math.Abs(offset + pagesize) + "," + pagesize;
            }
            this.query();
            // Restores descending order so the first and last rows give pagemax and pagemin.
            this.data_table_sort(sortkey + " desc");
            if (this.rowscount > 0)
            {
                this.pagemax = Convert.ToInt64(this.datatable.Rows[0][sortkey]);
                this.pagemin = Convert.ToInt64(this.datatable.Rows[this.rowscount - 1][sortkey]);
            }
            this.set_page_param();
            return this;
        }
        public override SqlHelper get_page_custom(string orderby)
        {
            this.get_total_rows();
            get_page_param();
            // A local value, separate from the offset field: curpage 3 with pagesize 10 gives
            // limit 20,10, and a curpage of 0 would give -10, raised to 0.
            long offset = (this.curpage - 1) * this.pagesize;
            if (offset < 0)
            {
                offset = 0;
            }
            this.sql = this.sql + " order by " + orderby + " limit " + offset + "," + this.pagesize;
            this.query();
            this.set_page_param();
            return this;
        }
        public override SqlHelper get_page_asc(string sortkey)
        {
            this.get_total_rows();
            get_page_param();
            // Mirrors get_page_desc with ascending keys: positive offsets read above pagemax
            // ascending, negative ones below pagemin descending, and rows are then sorted
            // ascending so pagemin is the first row.
            if (this.pagemax == 0 && this.pagemin == 0 && this.offset == 0)//当前页第一页
            {
                sql = sql + " order by " + sortkey + " limit " + pagesize;
            }
            else if (this.offset == 0)//偏移量为0
            {
                where_replace(sortkey + " between " + pagemin + " and " + pagemax);
            }
            else if (this.offset > 0) //上一页
            {
                where_replace(sortkey + ">" + pagemax);
                this.sql = this.sql + " order by " + sortkey + " asc limit " + Math.Abs(offset - pagesize) + "," + pagesize;
            }
            else //下一页
            {
                where_replace(sortkey + "<" + pagemin);
                this.sql = this.sql + " order by " + sortkey + " desc limit " + Math.Abs(offset + pagesize) + "," + pagesize;
            }
            this.query();
            this.data_table_sort(sortkey + " asc");
            if (this.rowscount > 0)
            {
                this.pagemin = Convert.ToInt64(this.datatable.Rows[0][sortkey]);
                this.pagemax = Convert.ToInt64(this.datatable.Rows[this.rowscount - 1][sortkey]);
            }
            this.set_page_param();
            return this;
        }
        public override bool get_around_desc(string sortkey)
        {
            // Reloads the paging fields from the dictionary and runs sql as built.
            get_page_param();
            return query();
        }
    }
}
