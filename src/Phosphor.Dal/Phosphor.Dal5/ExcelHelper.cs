/*
 * Opens an Excel workbook as an OLE DB data source so the base class's SQL builders can read and
 * write a worksheet, whose name is wrapped as [name$] to form the table name. Paths containing
 * ".xlsx" get the ACE 12.0 provider with HDR=YES and IMEX=2; others get Jet with Excel 8.0.
 * ExportExcel does not use that connection: it writes any DataTable to a tab-separated text file.
 */
using System;
using System.Text;
using System.Data;
using System.IO;
using System.Data.OleDb;

namespace Phosphor.Dal5
{
    public class ExcelHelper : SqlHelper
    {
        public ExcelHelper(string path, string tablename)
            : base("[" + tablename + "$]")
        {
            this.connstr = "Provider=Microsoft.Jet.OLEDB.4.0;Extended Properties=Excel 8.0;data source=" + path;
            if (path.LastIndexOf(".xlsx") > 0)
            {
                this.connstr = "Provider=Microsoft.ACE.OLEDB.12.0;Persist Security Info=False;Data Source=" + path + ";Extended Properties='Excel 12.0;HDR=YES;IMEX=2;'"; //for 2007
            }
            this.conn = new OleDbConnection(this.connstr);
            this.da = new OleDbDataAdapter();
            this.cmd = new OleDbCommand();
        }
        /// <summary>
        /// Overwrites the file, encoded with the system default code page: one header line of
        /// column names, then one line per row. Every value, the last on a line included, is
        /// followed by a tab, and each line ends with CRLF.
        /// </summary>
        public void ExportExcel(DataTable dt, string path)
        {
            StreamWriter sw = new StreamWriter(path, false, System.Text.Encoding.Default);
            try
            {
                for (int i = 0; i < dt.Columns.Count; i++)//这里写列名
                {
                    sw.Write(dt.Columns[i]);
                    sw.Write('\t');
                }
                sw.Write("\r\n");

                foreach (DataRow row in dt.Rows)
                {
                    object[] columnValues = row.ItemArray;
                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        sw.Write(columnValues[i]);
                        sw.Write('\t');
                    }
                    sw.Write("\r\n");
                }
                sw.Flush();
                sw.Close();

            }
            catch
            {
                // The writer is closed before the exception is rethrown, so a partly written file
                // can stay on disk.
                sw.Close();
                throw;
            }

        }
    }
}
