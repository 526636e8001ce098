/*
 * Binds the SQL-building base class to a Microsoft Access file over OLE DB. It uses the Jet 4.0
 * provider unless the path contains ".accdb", in which case it uses the ACE 12.0 provider. When
 * append is used, submit runs the insert and then calls onappend, which reads the generated
 * identity into autoid.
 */
using System;
using System.Data.OleDb;

namespace Phosphor.Dal5
{
    public class AccessHelper : SqlHelper
    {
        /// <param name="path">数据库文件路径</param>
        public AccessHelper(string path, string tablename) : base(tablename)
        {
            this.connstr = "Provider=Microsoft.Jet.OLEDB.4.0;data source=" + path;
            if (path.LastIndexOf(".accdb")>0){
                this.connstr = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + path + ";Persist Security Info=False;";
            }
            this.conn = new OleDbConnection(this.connstr);
            this.da = new OleDbDataAdapter();
            this.cmd = new OleDbCommand();
        }
        public override SqlHelper append()
        {
            // Routing onappend through onsubmit makes submit call it right after the insert,
            // before the connection is closed.
            onsubmit = onappend;
            return base.append();
        }
        public override void onappend()
        {
            // Reuses the insert's command and still-open connection, so @@IDENTITY belongs to that
            // session; a DBNull result leaves autoid unchanged.
            this.cmd.CommandText = "select @@IDENTITY";
            object id = this.cmd.ExecuteScalar();
            if (id != DBNull.Value)
                this.autoid = Convert.ToInt64(id);
        }
    }
}
