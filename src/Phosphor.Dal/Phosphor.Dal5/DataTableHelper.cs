/*
 * Implements the helper's operations against an in-memory DataTable instead of a database. where()
 * stores a DataTable.Select filter expression in sql. append() writes the current field values as
 * a new row straight away, while update() only arms an action that submit() later runs over the
 * filtered rows. query() copies the matching rows into datatable for reading.
 */
using System.Data;

namespace Phosphor.Dal5
{
	/// <summary>
	/// Description of DataTableHelper.
	/// </summary>
	public class DataTableHelper:SqlHelper
	{

		public DataTable Table;
		private eventdelegate actiondelegate;

		public DataTableHelper(string tablename):base(tablename)
		{
			Table = new DataTable(tablename);
			actiondelegate =new eventdelegate(empty_action);
		}
		public override SqlHelper append()
		{
			actiondelegate= new eventdelegate(empty_event);
			DataRow dr = Table.NewRow();
			foreach(string i in fieldlist)
			{
				dr[i]=this[i];
			}
			Table.Rows.Add(dr);
			onappend();
			return this;
		}
		private void empty_action(){}
		private delegate void eventdelegate();
		private void update_action()
		{
			// The filter is read when submit runs, so where() can come before or after update()
			// but must come before submit().
			DataRow[] drs = Table.Select(sql);
			foreach(DataRow dr in drs)
			{
				dr.BeginEdit();
				foreach(string i in fieldlist)
				{
					dr[i]=this[i];
				}
				dr.EndEdit();
			}
		}
		public override SqlHelper update()
		{
			actiondelegate=new eventdelegate(update_action);
			return this;
		}

		public override SqlHelper where(string where){
			sql = where;
			return this;
		}
		public override void submit(){
			actiondelegate();
		}
		private void select_action(){}
		public override SqlHelper select(string field){
			return this;
		}
		public override bool query()
		{
			for_in_idx = 0;
			datatable = Table.Clone();
			DataRow[] drs = Table.Select(sql);
			rowscount = drs.Length;
			foreach(DataRow dr in drs)
			{
				// A DataRow belongs to only one table, so its values are added to the clone as a
				// new row; edits to datatable therefore do not reach Table.
				datatable.Rows.Add(dr.ItemArray);
			}
			return rowscount>0;
		}
		public override bool get_first_rows()
		{
			// for_in_rows is skipped when no row matched.
			return query() && for_in_rows();
		}
	}
}
