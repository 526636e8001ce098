/*
 * Binds the helper to SQL Server with a connection, adapter and command that has a 60-second
 * timeout, and makes append() register onappend as the submit handler so the new row's identity is
 * read back into autoid.
 */
using System;
using System.Data.SqlClient;

namespace Phosphor.Dal5
{
	/// <summary>
	/// MsSqlHelper 的摘要说明。
	/// </summary>
	public class MsSqlHelper: SqlHelper
	{
		public MsSqlHelper(string host,string username,string password,string database,string tablename):base(tablename)
		{
			connstr = "server=" + host +
				";Persist Security Info=True;User Id=" + username +
				";Password=" + password + "; database=" + database;
			conn = new SqlConnection(connstr);
			da = new SqlDataAdapter();
			cmd = new SqlCommand();
			cmd.CommandTimeout = 60;
		}
		public override SqlHelper append()
		{
			onsubmit = new EeventHandle(onappend);
			return base.append();
		}
		public override void onappend()
		{
			cmd.CommandText = "select @@IDENTITY";
			object o = cmd.ExecuteScalar();
			// A DBNull result, when no identity was generated, leaves autoid unchanged.
			if(o!=DBNull.Value){
				autoid = Convert.ToInt64(o);
			}
		}
		
	}
}
