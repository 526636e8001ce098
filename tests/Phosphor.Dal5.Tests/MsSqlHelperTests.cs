/*
 * Exercises MsSqlHelper end to end over a TDS connection. It inserts three rows and reads them
 * back, runs the shared paging sequence plus get_around_desc, and checks the exception a failing
 * statement raises.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Phosphor.Dal5;
using Xunit;

/// <summary>
/// MsSqlHelper through System.Data.SqlClient against the SQL Server stand-in (stubs/SqlServerStandIn) on a free loopback port.
/// </summary>
public class MsSqlHelperTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own listener on a free port and
    /// a fresh SQLite file, and Dispose stops that listener.
    /// </summary>
    readonly TcpListener server = SqlServerStandIn.Start(0, Db.NewFile());

    MsSqlHelper Open()
    {
        return new MsSqlHelper("127.0.0.1," + ((IPEndPoint)server.LocalEndpoint).Port, "sa", "secret", "test", "t");
    }

    public void Dispose()
    {
        server.Stop();
    }

    [Fact]
    public void InsertAndQuery()
    {
        MsSqlHelper h = Open();
        Db.Create(h, Db.SqliteId, 3);
        Assert.Equal(3, h.autoid);

        MsSqlHelper read = Open();
        Assert.True(read.select().where("hits", "=", "2").get_first_rows());
        Assert.Equal("2 n2", read["id"] + " " + read["name"]);
        Assert.Equal("Int64", read.gettype("id"));
        Assert.True(read.select().get_prev_rows("3", "hits=1"));
        Assert.Equal("n1", read["name"]);
    }

    [Fact]
    public void Paging()
    {
        MsSqlHelper h = Open();
        Db.Create(h, Db.SqliteId, 25);
        Db.Paging(h);
        h.select().where("id in (4,6)");
        Assert.True(h.get_around_desc("id"));
        Assert.Equal(2, h.rowscount);
    }

    [Fact]
    public void SqlErrorThrowsWithTheSql()
    {
        Exception e = Assert.Throws<Exception>(() => Open().select().where("nope=1").query());
        Assert.StartsWith("select * from t where nope=1,", e.Message);
    }
}
