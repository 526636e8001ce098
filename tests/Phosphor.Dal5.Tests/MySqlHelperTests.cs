/*
 * Runs MySqlHelper against a live MySQL or MariaDB server. It covers table creation and field
 * checks, a Unicode round trip, update with a column expression, delete, the shared paging
 * sequence, and the exception raised by an unknown column.
 */
using System;
using Phosphor.Dal5;
using Xunit;

/// <summary>
/// Needs a MySQL or MariaDB server: PHOSPHOR_MYSQL_HOST, _USER, _PASSWORD and _DATABASE, by default what .ci/run creates.
/// </summary>
public class MySqlHelperTests : IDisposable
{
    /// <summary>
    /// A GUID without dashes makes each test's table name unique, so tests sharing one database
    /// don't collide; Dispose drops that table.
    /// </summary>
    readonly string table = "t" + Guid.NewGuid().ToString("N");
    const string Id = "id int auto_increment primary key";

    static string Env(string name, string value)
    {
        return Environment.GetEnvironmentVariable("PHOSPHOR_MYSQL_" + name) ?? value;
    }

    MySqlHelper Open()
    {
        return new MySqlHelper(Env("HOST", "127.0.0.1"), Env("USER", "phosphor"), Env("PASSWORD", "phosphor"), Env("DATABASE", "phosphor_test"), table);
    }

    public void Dispose()
    {
        Open().dropTable().submit();
    }

    [Fact]
    public void CreateInsertAndGetFirstRows()
    {
        // This constructor takes an extra "utf8mb4" argument before the table, and the test then
        // stores and reads back Chinese and accented text.
        MySqlHelper h = new MySqlHelper(Env("HOST", "127.0.0.1"), Env("USER", "phosphor"), Env("PASSWORD", "phosphor"), Env("DATABASE", "phosphor_test"), "utf8mb4", table);
        Db.Create(h, Id, 2);
        Assert.Equal(2, h.autoid);
        Assert.True(h.fieldisexits("hits"));
        h["name"] = "中文 Grüße";
        h.append().submit();
        Assert.Equal(3, h.autoid);

        MySqlHelper read = Open();
        Assert.True(read.select().where("id", "3").get_first_rows());
        Assert.Equal("中文 Grüße", read["name"]);

        h.dropTable().submit();
        Assert.False(h.fieldisexits("hits"));
    }

    [Fact]
    public void UpdateAndDelete()
    {
        Db.Create(Open(), Id, 3);
        MySqlHelper h = Open();
        h["name"] = "renamed";
        // Row 1 starts with hits = 1 % 3 = 1, so the expression hits+10 leaves 11, as checked
        // below; deleting id 2 of 3 rows leaves a count of 2.
        h.columnvalue("hits", "hits+10").update().where("id=1").submit();
        h.delete().where("id", "=", "2").submit();
        Assert.Equal("2", h.get_first_cell("select count(*) from " + table));
        Assert.True(h.select().where("id=1").get_first_rows());
        Assert.Equal("renamed 11", h["name"] + " " + h["hits"]);
    }

    [Fact]
    public void Paging()
    {
        MySqlHelper h = Open();
        Db.Create(h, Id, 25);
        Db.Paging(h);
    }

    [Fact]
    public void SqlErrorThrowsWithTheSql()
    {
        Exception e = Assert.Throws<Exception>(() => Open().select().where("nope=1").query());
        Assert.StartsWith("select * from " + table + " where nope=1,", e.Message);
    }
}
