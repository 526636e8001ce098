using System;
using System.IO;
using Phosphor.Dal5;
using Xunit;

/// <summary>
/// Test data: a table "t" with rows n1..nN, and the paging sequence every dialect must pass.
/// </summary>
static class Db
{
    public const string SqliteId = "id integer primary key autoincrement";

    public static string NewFile()
    {
        // A new file per call, so every test gets its own database.
        return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
    }

    public static SqlLiteHelper Sqlite(int rows)
    {
        return Sqlite(NewFile(), rows);
    }

    public static SqlLiteHelper Sqlite(string path, int rows)
    {
        SqlLiteHelper h = new SqlLiteHelper(path, "t");
        h.createDataBase();
        Create(h, SqliteId, rows);
        return h;
    }

    public static void Create(SqlHelper h, string id, int rows)
    {
        h.createTable().tableField(id, "name varchar(50)", "hits int", "date varchar(10)", "time varchar(8)", "guid varchar(36)").submit();
        for (int i = 1; i <= rows; i++)
        {
            h["name"] = "n" + i;
            // hits cycles 1, 2, 0 over ids 1, 2, 3, ...
            h["hits"] = (i % 3).ToString();
            h.append().submit();
        }
    }

    /// <summary>first and last id of the page, and its row count</summary>
    public static string Page(SqlHelper h, Func<string, int, SqlHelper> get, string curpage, string page_param)
    {
        h["curpage"] = curpage;
        h["page_param"] = page_param;
        h.select();
        get("id", 10);
        // datatable is already in the page's order, so row 0 and the last row are the page's ends.
        return h.datatable.Rows[0]["id"] + ".." + h.datatable.Rows[h.rowscount - 1]["id"] + "/" + h.rowscount;
    }

    /// <summary>first page, the next one fed the previous page_param and curpage, that one again, back one page, two
    /// pages forward and two back, over 25 rows</summary>
    public static void Paging(SqlHelper h)
    {
        Assert.Equal("25..16/10", Page(h, h.get_page_desc, null, null));
        // The page's lowest id, highest id and page number.
        Assert.Equal("16_25_1", h.page_param);
        Assert.Equal("15..6/10", Page(h, h.get_page_desc, "2", h.page_param));
        // The same curpage with that page's own page_param returns the same rows.
        Assert.Equal("15..6/10", Page(h, h.get_page_desc, "2", h.page_param));
        Assert.Equal("25..16/10", Page(h, h.get_page_desc, "1", h.page_param));
        Assert.Equal("5..1/5", Page(h, h.get_page_desc, "3", h.page_param));
        Assert.Equal("25..16/10", Page(h, h.get_page_desc, "1", h.page_param));
        Assert.Equal(3, h.totalpage);

        Assert.Equal("1..10/10", Page(h, h.get_page_asc, null, null));
        Assert.Equal("11..20/10", Page(h, h.get_page_asc, "2", h.page_param));
        Assert.Equal("1..10/10", Page(h, h.get_page_asc, "1", h.page_param));
        Assert.Equal("21..25/5", Page(h, h.get_page_asc, "3", h.page_param));
        Assert.Equal("1..10/10", Page(h, h.get_page_asc, "1", h.page_param));

        Assert.Equal("25..16/10", Page(h, (key, size) => h.get_page_custom(key + " desc", size), null, null));
        // get_page_custom goes by curpage alone, so page_param can stay null.
        Assert.Equal("15..6/10", Page(h, (key, size) => h.get_page_custom(key + " desc", size), "2", null));
    }
}
