/*
 * Checks what SqlLiteHelper and Pagination write to an HTTP response: a single field, page links
 * around the current page, and an Excel download of a query result. The constructor builds a fresh
 * HttpContext per test over the StringWriter output. Where text is written, the response is
 * flushed before output is read.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using Phosphor.Dal5;
using Xunit;

/// <summary>
/// Web output with the ASP.NET host stood in for: HttpContext.Current over a response on a StringWriter.
/// </summary>
public class WebOutputTests
{
    readonly StringWriter output = new StringWriter();

    public WebOutputTests()
    {
        // These app-domain values give System.Web an application path, and they are set before the
        // HttpContext below is built without an ASP.NET host.
        AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
        AppDomain.CurrentDomain.SetData(".appVPath", "/");
        AppDomain.CurrentDomain.SetData(".hostingVirtualPath", "/");
        AppDomain.CurrentDomain.SetData(".hostingInstallDir", "/usr/lib/mono/4.5");
        HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(output));
    }

    [Fact]
    public void WriteField()
    {
        SqlLiteHelper h = Db.Sqlite(3);
        h.select().where("id=2").get_first_rows();
        h.write("name");
        // HttpResponse buffers its output, so nothing reaches the StringWriter until it is
        // flushed.
        HttpContext.Current.Response.Flush();
        Assert.Equal("n2", output.ToString());
    }

    [Fact]
    public void Pagination()
    {
        const string link = "<a href='?curpage={curpage}&page_param={page_param}' {curpageclass}>{curpage}</a>";
        SqlLiteHelper h = Db.Sqlite(24);
        // 24 rows in pages of 2 make 12 pages, and this first call yields the page_param that the
        // jump to page 7 is fed. Descending page 7 holds ids 12 and 11, so page_param becomes
        // "11_12_7".
        h.select().get_page_desc("id", 2);
        h["curpage"] = "7";
        h["page_param"] = h.page_param;
        h.select().get_page_desc("id", 2);
        Assert.Equal("11_12_7", h.page_param);
        Pagination pages = new Pagination(h);
        pages.loop_page(link, "cur");
        pages.display();
        HttpContext.Current.Response.Flush();
        // Links for pages 6 to 10 are expected, and only page 7 has {curpageclass} replaced by
        // class='cur'.
        Assert.Equal(string.Concat(Enumerable.Range(6, 5).Select(i => "<a href='?curpage=" + i + "&page_param=11_12_7' " + (i == 7 ? "class='cur'" : "") + ">" + i + "</a>")), output.ToString());

        h["curpage"] = "12";
        h["page_param"] = h.page_param;
        h.select().get_page_desc("id", 2);
        Pagination last = new Pagination(h);
        // On the last page, 12, only pages 11 and 12 are listed; html is read without display, so
        // nothing is written to the response.
        last.loop_page("{curpage};", "cur");
        Assert.Equal("11;12;", last.html);
    }

    [Fact]
    public void ExportToExcel()
    {
        SqlLiteHelper h = Db.Sqlite(2);
        // No query has run yet, so nothing is written.
        h.exportToExcel("none");
        Assert.Equal("", output.ToString());

        h.select("id,name").query();
        h.exportToExcel("report");
        Assert.Equal("attachment;filename=report.xls", HttpContext.Current.Response.Headers["content-disposition"]);
        Assert.Equal("application/vnd.ms-excel", HttpContext.Current.Response.ContentType);
        // Line breaks and tabs are stripped so the pattern can match one header row of th cells
        // followed by one td row per record.
        Assert.Matches("<table[^>]*>.*<th[^>]*>id</th><th[^>]*>name</th>.*<td>1</td><td>n1</td>.*<td>2</td><td>n2</td>.*</table>", output.ToString().Replace("\r", "").Replace("\n", "").Replace("\t", ""));
    }
}
