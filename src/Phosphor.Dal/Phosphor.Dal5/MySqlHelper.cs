/*
 * Binds the helper to MySQL and adds keyset paging. The constructors build the connection, using
 * utf8 unless a charset is given. append() hooks onappend so LastInsertedId fills autoid. The
 * get_page methods add a range or limit clause on a sort key, query, then store the page's edge
 * key values through set_page_param for the next call.
 */
using System;

namespace Phosphor.Dal5
{
	/// <summary>
	/// MySqlHelper 的摘要说明。
	/// </summary>
	public class MySqlHelper:SqlHelper
	{
		
		public MySqlHelper(string host,string username,string password,string database,string tablename):this(host,username,password,database,"utf8",tablename)
		{
			
		}
		public MySqlHelper(string host,string username,string password,string database,string charset,string tablename):base(tablename)
		{
			connstr = "data source=" + host + ";username=" + username + ";password=" + password + ";database=" + database + ";charset=" + charset + ";Connection Timeout=100";
			conn = new MySql.Data.MySqlClient.MySqlConnection(connstr);
			//查询
			da = new MySql.Data.MySqlClient.MySqlDataAdapter();
			//执行
			cmd = new MySql.Data.MySqlClient.MySqlCommand();
			cmd.CommandTimeout = 60;
		}
		
		public override SqlHelper append()
		{			
			onsubmit = new EeventHandle(onappend);
			return base.append();
		}
		public override void onappend()
		{
			autoid = ((MySql.Data.MySqlClient.MySqlCommand)cmd).LastInsertedId;
			
		}
		public override SqlHelper get_page_desc(string sortkey)
		{
			get_total_rows();

			get_page_param();
			
			
			//判断是否是第一次取数据
			if(pagemax == 0 && pagemin == 0 && offset == 0)
			{
				//直接获取第一页数据
				sql += " order by "+ sortkey + " desc limit "+ pagesize ;
			}
			else
			{
				if(offset == 0)
				{
					where_replace(sortkey + " between " + pagemin + " and " + pagemax);
				}
				else if(offset > 0)//上一页
				{
					where_replace(sortkey + "<" + pagemin);
					// With pagesize 10 and offset 20 the limit is 10,10, which skips the 10 keys
					// just below pagemin and takes the next 10.
					sql += " order by "+sortkey+" desc limit " + Math.Abs(offset - pagesize) +","+ pagesize ;
				}
				else //向后一页
				{
					where_replace(sortkey + ">" + pagemax);
					// Keys above pagemax are read in ascending order so the nearest ones come
					// first; the sort below restores descending order.
					sql += " order by "+ sortkey+ " asc limit " + Math.Abs(offset + pagesize) +","+ pagesize ;
				}				
			}
			query();
			// After this sort, row 0 holds the largest key and the last row the smallest,
			// whichever direction was read, so pagemax and pagemin are taken from the right ends.
			// sortkey must be convertible to Int64.
			data_table_sort(sortkey +" desc");
			if(rowscount>0)
			{
				pagemax = Convert.ToInt64(datatable.Rows[0][sortkey]);
				pagemin = Convert.ToInt64(datatable.Rows[rowscount-1][sortkey]);
			}
			set_page_param();
			return this;
		}
		public override SqlHelper get_page_custom(string orderby)
		{
			get_total_rows();
			get_page_param();
			// curpage counts from 1, so page 3 with pagesize 20 gives offset 40. This local hides
			// the paging field offset.
			Int64 offset = (curpage - 1) * pagesize;
			if(offset<0){offset=0;}
			sql += " order by "+orderby+" limit "+offset+","+ pagesize;
			query();
			set_page_param();
			return this;
		}
		public override SqlHelper get_page_asc(string sortkey)
		{
			get_total_rows();

			get_page_param();
			//判断是否是第一次取数据
			if(pagemax == 0 && pagemin == 0 && offset == 0)
			{
				//直接获取第一页数据
				sql += " order by " + sortkey + " limit "+ pagesize;

			}
			else
			{
				//下一页
				if(offset == 0)
				{
					where_replace(sortkey + " between " + pagemin + " and " + pagemax);
				}
				else if(offset > 0)//上一页
				{
					where_replace(sortkey + ">" + pagemax);
					sql += " order by " + sortkey + " asc limit " + Math.Abs(offset - pagesize) +","+ pagesize;
				}else //向后一页
				{   
					// This mirrors the descending case: keys below pagemin are read in descending
					// order, then sorted ascending.
					where_replace(sortkey + "<" + pagemin);
					sql += " order by " + sortkey + " desc limit " + Math.Abs(offset + pagesize) +","+ pagesize;
				}									
			}
			
			query();
			data_table_sort(sortkey +" asc");
			if(rowscount>0)
			{
				pagemin = Convert.ToInt64(datatable.Rows[0][sortkey]);
				pagemax = Convert.ToInt64(datatable.Rows[rowscount-1][sortkey]);
			}
			set_page_param();
			return this;
		}
		public override bool get_around_desc(string sortkey)
		{
			// Only loads paging state and runs the current sql; sortkey is not used.
			get_page_param();
			return query();
		}
	}
}
