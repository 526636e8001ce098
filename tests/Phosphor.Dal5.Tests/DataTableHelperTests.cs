/*
 * Checks that DataTableHelper appends, updates and queries rows of its in-memory table "t" with no
 * database behind it, using the same chained calls as the SQL helpers.
 */
using Phosphor.Dal5;
using Xunit;

public class DataTableHelperTests
{
    [Fact]
    public void AppendUpdateQueryInMemory()
    {
        DataTableHelper h = new DataTableHelper("t");
        h.Table.Columns.Add("id");
        h.Table.Columns.Add("name");
        h["id"] = "1";
        h["name"] = "a";
        h.append().submit();
        h["id"] = "2";
        h["name"] = "b";
        h.append().submit();
        h["name"] = "c";
        h.update().where("id='2'").submit();

        Assert.True(h.select().where("name='c'").query());
        Assert.Equal(1, h.rowscount);
        Assert.True(h.where("id='1'").get_first_rows());
        Assert.Equal("a", h["name"]);
    }
}
