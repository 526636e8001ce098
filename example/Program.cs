/*
 * Creates a table in the SQLite file named on the command line and inserts three rows through the
 * helper's field indexer. A second helper raises the hits of the row whose id was reported after
 * the last insert. The newest rows are then printed as JSON.
 */
using System;
using Phosphor.Dal5;

/// <summary>
/// 示例：在命令行指定的SQLite文件上建表、插入、修改，并输出最新一页的JSON
/// </summary>
class Program
{
    static int Main(string[] args)
    {
        // Exactly one argument, the SQLite file path, is required; otherwise the usage text is
        // printed and the exit code is 1.
        if (args.Length != 1)
        {
            Console.WriteLine("usage: mono Example.exe <sqlite-file>");
            return 1;
        }
        SqlLiteHelper db = new SqlLiteHelper(args[0], "news");
        db.createDataBase();
        db.createTable().tableField("id integer primary key autoincrement", "title varchar(100)", "hits int", "date varchar(10)", "time varchar(8)").submit();
        foreach (string title in new[] { "first", "second", "third" })
        {
            db["title"] = title;
            db["hits"] = "0";
            // The same helper is reused on each pass, so only title changes between rows while
            // hits stays "0".
            db.adddt().append().submit();
            Console.WriteLine("inserted " + title + ", autoid " + db.autoid);
        }

        SqlLiteHelper edit = new SqlLiteHelper(args[0], "news");
        // "hits+1" is given as the column value, and the where clause uses the autoid printed for
        // the last insert.
        edit.columnvalue("hits", "hits+1").update().where("id=" + db.autoid).submit();

        db.select().get_page_desc("id", 2);
        Console.WriteLine(db.toJsonObject());
        return 0;
    }
}
