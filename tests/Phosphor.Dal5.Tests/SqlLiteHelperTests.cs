/*
 * Drives SqlLiteHelper against fresh SQLite files in the temp folder. It covers schema statements
 * and a unique index, inserts with escaping and date, time and GUID helpers, updates and deletes,
 * query builders and row navigation, paging, JSON output, and the exception from a missing table.
 * Most tests start from Db.Sqlite, whose rows n1..nN carry hits = id % 3, and the expected values
 * below follow from that.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Script.Serialization;
using Phosphor.Dal5;
using Xunit;

public class SqlLiteHelperTests
{
    [Fact]
    public void Schema()
    {
        string path = Db.NewFile();
        SqlLiteHelper h = new SqlLiteHelper(path, "s");
        h.createDataBase();
        h.createTable().tableField(Db.SqliteId, "code varchar(10)", "name varchar(10)").submit();
        h.createIndex("name", "name").submit();
        h.createIndexUnique("code", "code").submit();
        Assert.True(h.fieldisexits("code"));
        Assert.False(h.fieldisexits("missing"));

        SqlLiteHelper other = new SqlLiteHelper(path, "s");
        other["code"] = "a";
        other.append().submit();
        // other still holds code "a" from the first append, so the second insert breaks the unique
        // index on code and the test expects an Exception.
        Assert.Throws<Exception>(() => other.append().submit());

        h.dropTable().submit();
        Assert.False(h.fieldisexits("code"));
    }

    [Fact]
    public void Insert()
    {
        SqlLiteHelper h = Db.Sqlite(2);
        Assert.Equal(2, h.autoid);
        h["name"] = "O'Brien";
        // The expected SQL below has no hits column, so an empty value is left out of the insert;
        // hits then reads back as empty text.
        h["hits"] = "";
        h.adddt(new DateTime(2024, 5, 6, 7, 8, 9)).addguid(new Guid("6f9619ff-8b86-d011-b42d-00c04fc964ff"));
        h.append().submit();
        // The single quote in O'Brien is stored as &#39;, and adddt and addguid fill date, time
        // and guid from the given DateTime and Guid.
        Assert.Equal("insert into t(name,date,time,guid) values('O&#39;Brien','2024-05-06','07:08:09','6f9619ff-8b86-d011-b42d-00c04fc964ff')", h.sql);
        // Db.Sqlite(2) made ids 1 and 2, so the new row gets id 3.
        Assert.Equal(3, h.autoid);

        h.select().where("id", "3").get_first_rows();
        Assert.Equal("O&#39;Brien|2024-05-06|07:08:09|6f9619ff-8b86-d011-b42d-00c04fc964ff|",
            h["name"] + "|" + h["date"] + "|" + h["time"] + "|" + h["guid"] + "|" + h["hits"]);
    }

    [Fact]
    public void UpdateAndDelete()
    {
        string path = Db.NewFile();
        Db.Sqlite(path, 3);
        SqlLiteHelper h = new SqlLiteHelper(path, "t");
        h["name"] = "renamed";
        h.columnvalue("hits", "hits+10").update().where("id=1").submit();
        // Here the value carries its own quotes ('n2'), whereas where("id", "3") elsewhere passes
        // it bare.
        h.delete().where("name", "=", "'n2'").submit();
        h.select("id,name,hits").orderby("id").query();
        // Row 1 gets hits 1 + 10 = 11, row 2 is deleted, and row 3 keeps hits 3 % 3 = 0.
        Assert.Equal("1,renamed,11;3,n3,0", string.Join(";", h.datatable.Rows.Cast<DataRow>().Select(r => string.Join(",", r.ItemArray))));
    }

    [Fact]
    public void Query()
    {
        SqlLiteHelper h = Db.Sqlite(6);
        // Over ids 1..6, hits is 0 only for ids 3 and 6, and id>3 leaves just 6, so one row.
        h.select().where("hits", "=", "0", "and").where("id>3").query();
        Assert.Equal(1, h.rowscount);
        // id=1 or id=2, ordered by id descending, gives 2 rows with 2 first.
        h.select("id").where("id", "=", "1").where("id", "=", "2", "or").orderby("id desc").query();
        Assert.Equal("2", h.datatable.Rows[0][0].ToString());
        Assert.Equal(2, h.rowscount);
        Assert.Equal("Int64", h.gettype("id"));

        Assert.True(h.select().where("id=2").get_first_rows());
        Assert.Equal("n2", h["name"]);
        h.select("name").orderby("id").query();
        List<string> names = new List<string>();
        // for_in_rows steps through the last query one row at a time, making h["name"] the current
        // row's value, and returns false after the last row.
        while (h.for_in_rows())
            names.Add(h["name"]);
        Assert.Equal("n1,n2,n3,n4,n5,n6", string.Join(",", names));

        Assert.Equal("6", h.get_first_cell("select max(id) from t"));
        Assert.True(h.select().where("id=2").isexist());
        Assert.False(h.select().where("id=99").isexist());
        // hits over ids 1..6 is 1,2,0,1,2,0, so grouping yields 3 rows and hits=0 matches 2.
        Assert.Equal(3, h.select("hits").groupby("hits").get_total_rows().totalrows);
        Assert.Equal(2, h.select().where("hits=0").get_total_rows().totalrows);

        h.select("id,name").query();
        // toDict(0, 1) keys column 0 (id) to column 1 (name), so dict["5"] is "n5".
        h.toDict(0, 1);
        Assert.Equal("n5", h.dict["5"]);

        // Ids below 5 with hits=1 are 1 and 4, and the nearest is 4. Ids above 1 with hits=0 are 3
        // and 6, giving 3. No id is below 1, so that call returns false.
        Assert.True(h.select().get_prev_rows("5", "hits=1"));
        Assert.Equal("4", h["id"]);
        Assert.True(h.select().get_next_rows("1", "hits=0"));
        Assert.Equal("3", h["id"]);
        Assert.True(h.select().get_next_rows("5"));
        Assert.Equal("6", h["id"]);
        Assert.False(h.select().get_prev_rows("1"));
        h.prikey = "name";
        // With prikey set to name, the comparison is by text: n4 is the nearest name below n5.
        Assert.True(h.select().get_prev_rows("n5"));
        Assert.Equal("n4", h["name"]);
    }

    [Fact]
    public void Paging()
    {
        SqlLiteHelper h = Db.Sqlite(25);
        Db.Paging(h);
    }

    [Fact]
    public void Json()
    {
        SqlLiteHelper h = Db.Sqlite(11);
        h["name"] = "q\"b\\s\nx";
        h.append().submit();
        h.select();
        // 12 rows at the default page size of 10 give resultcount 10, totalpage 2 and page_param
        // "3_12_1" (lowest id, highest id, page). data[0] is id 12, whose name is column 1.
        h.get_page_desc("id");
        JavaScriptSerializer json = new JavaScriptSerializer();

        Dictionary<string, object> array = json.Deserialize<Dictionary<string, object>>(h.toJsonArray());
        Assert.Equal("q\"b\\s\nx", ((ArrayList)((ArrayList)array["data"])[0])[1]);
        Assert.Equal("12,10,3_12_1,1,2", string.Join(",", array["totalrows"], array["resultcount"], array["page_param"], array["curpage"], array["totalpage"]));

        Dictionary<string, object> rows = json.Deserialize<Dictionary<string, object>>(h.toJsonObject());
        Assert.Equal("11", ((Dictionary<string, object>)((ArrayList)rows["data"])[1])["id"]);
        // Row 1 of the descending page is id 11, whose date was never set, so it comes out as JSON
        // null; toJsonObject(2) picks id 10.
        Assert.Null(((Dictionary<string, object>)((ArrayList)rows["data"])[1])["date"]);

        Dictionary<string, object> row = json.Deserialize<Dictionary<string, object>>(h.toJsonObject(2));
        Assert.Equal("n10", ((Dictionary<string, object>)row["data"])["name"]);
    }

    [Fact]
    public void QueryOnMissingTableThrowsWithTheSql()
    {
        // The file is new and table "nope" is never created, so the select fails and the test
        // expects its SQL to lead the message.
        SqlLiteHelper h = new SqlLiteHelper(Db.NewFile(), "nope");
        Exception e = Assert.Throws<Exception>(() => h.select().where("id=1").query());
        Assert.StartsWith("select * from nope where id=1,", e.Message);
    }
}
