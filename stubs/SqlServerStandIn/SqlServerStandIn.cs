// Stand-in for SQL Server, for tests and tries: it is not SQL Server. It listens on 127.0.0.1 and speaks just
// enough TDS 7.4 for System.Data.SqlClient (PRELOGIN, LOGIN7 with any login, SQL_BATCH, RPC of sp_executesql with
// NVARCHAR parameters), and runs each batch or statement for real on a SQLite file, after two rewrites of T-SQL that
// SQLite lacks: "select top N ..." to "select ... limit N" and @@IDENTITY to last_insert_rowid(). Integer columns are
// sent as INTN(8), all others as NVARCHAR.
// usage: mono SqlServerStandIn.exe <port> <sqlite-file>
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

public class SqlServerStandIn
{
    const byte Prelogin = 0x12, Login7 = 0x10, SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04;
    const ushort DoneError = 0x02, DoneCount = 0x10;
    readonly Stream stream;
    readonly SQLiteConnection db;
    int packetsize = 4096;

    static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.WriteLine("usage: mono SqlServerStandIn.exe <port> <sqlite-file>");
            return 1;
        }
        Start(int.Parse(args[0]), args[1]);
        Console.WriteLine("SQL Server stand-in on 127.0.0.1," + args[0] + ", database file " + args[1]);
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }

    /// <summary>Listens on 127.0.0.1 (port 0: a free port) and serves each client on its own thread and SQLite connection.</summary>
    public static TcpListener Start(int port, string dbfile)
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Background(() =>
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Background(() => new SqlServerStandIn(client.GetStream(), dbfile).Serve());
            }
        });
        return listener;
    }

    static void Background(ThreadStart run)
    {
        new Thread(() => { try { run(); } catch (Exception) { } }) { IsBackground = true }.Start();
    }

    SqlServerStandIn(Stream stream, string dbfile)
    {
        this.stream = stream;
        db = new SQLiteConnection("Data Source=" + dbfile);
    }

    void Serve()
    {
        using (stream)
        using (db)
        {
            db.Open();
            byte type;
            byte[] message;
            // Only PRELOGIN, LOGIN7, SQL_BATCH and RPC messages get an answer here. Any other type
            // ends the connection, for example an attention or a transaction manager request, both
            // of which SQL Server answers.
            while ((message = Receive(out type)) != null)
            {
                if (type == Prelogin)
                    Send(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 0x02 });//VERSION 15.0.2000, ENCRYPTION NOT_SUP
                else if (type == Login7)
                    Send(Login(message));
                else if (type == SqlBatch)
                {
                    int headers = BitConverter.ToInt32(message, 0);//ALL_HEADERS, skipped
                    Send(Batch(Encoding.Unicode.GetString(message, headers, message.Length - headers)));
                }
                else if (type == Rpc)
                    Send(ExecuteSql(message));
                else
                    return;
            }
        }
    }

    /// <summary>One message: the payloads of its packets up to the one marked end of message; null once the client has gone.</summary>
    byte[] Receive(out byte type)
    {
        MemoryStream message = new MemoryStream();
        byte[] header = new byte[8];
        type = 0;
        do
        {
            if (!ReadFully(header))
                return null;
            type = header[0];
            byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
            if (!ReadFully(payload))
                return null;
            message.Write(payload, 0, payload.Length);
        } while ((header[1] & 0x01) == 0);
        return message.ToArray();
    }

    bool ReadFully(byte[] buffer)
    {
        for (int read = 0, n; read < buffer.Length; read += n)
            if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0)
                return false;
        return true;
    }

    /// <summary>Sends a reply in packets no larger than the negotiated packet size.</summary>
    void Send(byte[] data)
    {
        int chunk = packetsize - 8;
        byte id = 1;
        for (int offset = 0; offset == 0 || offset < data.Length; offset += chunk, id++)
        {
            int length = Math.Min(chunk, data.Length - offset);
            bool last = offset + length >= data.Length;
            stream.Write(new byte[] { Reply, (byte)(last ? 0x01 : 0x00), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, id, 0 }, 0, 8);
            stream.Write(data, offset, length);
        }
        stream.Flush();
    }

    byte[] Login(byte[] login)
    {
        int size = BitConverter.ToInt32(login, 8);
        string database = Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, 68), BitConverter.ToUInt16(login, 70) * 2);
        Tokens tokens = new Tokens();
        tokens.EnvChange(1, database == "" ? "master" : database, "master");
        tokens.EnvChange(4, size.ToString(), packetsize.ToString());
        tokens.Write(new byte[] { 0xE3, 8, 0, 7, 5, 0x09, 0x04, 0xD0, 0x00, 0x34, 0 });//ENVCHANGE: the collation, which SqlClient sends with NVARCHAR parameters
        byte[] program = Encoding.Unicode.GetBytes("SqlServerStandIn");
        tokens.Write((byte)0xAD);//LOGINACK: SQL interface, TDS 7.4, program name and version
        tokens.Write((ushort)(1 + 4 + 1 + program.Length + 4));
        tokens.Write(new byte[] { 1, 0x74, 0, 0, 0x04, (byte)(program.Length / 2) });
        tokens.Write(program);
        tokens.Write(new byte[] { 15, 0, 0x07, 0xD0 });
        tokens.Done(0, 0);
        packetsize = size;
        return tokens.ToArray();
    }

    static string Rewrite(string sql)
    {
        // Only a top at the very start of the text is rewritten. @@IDENTITY is replaced anywhere,
        // even inside string literals. All other T-SQL reaches SQLite as it stands, unlike SQL
        // Server, which parses it all.
        Match top = Regex.Match(sql, @"^\s*select\s+top\s+(\d+)\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        if (top.Success)
            sql = "select " + top.Groups[2].Value + " limit " + top.Groups[1].Value;
        return Regex.Replace(sql, "@@IDENTITY", "last_insert_rowid()", RegexOptions.IgnoreCase);
    }

    /// <summary>sp_executesql, SqlClient's form of a command with parameters: the statement, the declarations (skipped),
    /// then each value, bound by name on SQLite. Each parameter is read as NVARCHAR of up to 4000 characters.</summary>
    byte[] ExecuteSql(byte[] message)
    {
        BinaryReader rpc = new BinaryReader(new MemoryStream(message));
        rpc.ReadBytes(rpc.ReadInt32() - 4);//ALL_HEADERS
        // The procedure id or name is read past and never checked, so every RPC runs as
        // sp_executesql, whereas SQL Server runs the procedure it names.
        ushort procedure = rpc.ReadUInt16();
        rpc.ReadBytes(procedure == 0xFFFF ? 2 : procedure * 2);//procedure id or name
        rpc.ReadUInt16();//option flags
        List<SQLiteParameter> parameters = new List<SQLiteParameter>();
        while (rpc.BaseStream.Position < message.Length)
        {
            string name = Encoding.Unicode.GetString(rpc.ReadBytes(rpc.ReadByte() * 2));
            rpc.ReadBytes(2 + 2 + 5);//status, type, maximum length, collation
            parameters.Add(new SQLiteParameter(name, Encoding.Unicode.GetString(rpc.ReadBytes(rpc.ReadUInt16()))));
        }
        return Batch(parameters[0].Value.ToString(), parameters.Skip(2).ToArray());
    }

    byte[] Batch(string sql, params SQLiteParameter[] parameters)
    {
        Tokens tokens = new Tokens();
        try
        {
            using (SQLiteCommand command = new SQLiteCommand(Rewrite(sql), db))
            using (SQLiteDataReader reader = Execute(command, parameters))
            {
                if (reader.FieldCount == 0)
                {
                    tokens.Done(DoneCount, reader.RecordsAffected);
                    return tokens.ToArray();
                }
                List<object[]> rows = new List<object[]>();
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
                bool[] integer = Enumerable.Range(0, reader.FieldCount).Select(i => rows.Count == 0
                    ? IsInteger(reader.GetFieldType(i)) : rows.All(row => row[i] is DBNull || IsInteger(row[i].GetType()))).ToArray();
                tokens.Write((byte)0x81);//COLMETADATA
                tokens.Write((ushort)reader.FieldCount);
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    tokens.Write(0u);//user type
                    tokens.Write((ushort)0x0001);//nullable
                    if (integer[i])
                        tokens.Write(new byte[] { 0x26, 8 });//INTN(8)
                    else
                        tokens.Write(new byte[] { 0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 });//NVARCHAR(4000), collation
                    tokens.Write((byte)reader.GetName(i).Length);
                    tokens.Write(Encoding.Unicode.GetBytes(reader.GetName(i)));
                }
                foreach (object[] row in rows)
                {
                    tokens.Write((byte)0xD1);//ROW
                    for (int i = 0; i < row.Length; i++)
                    {
                        if (integer[i])
                        {
                            tokens.Write((byte)(row[i] is DBNull ? 0 : 8));
                            if (!(row[i] is DBNull))
                                tokens.Write(Convert.ToInt64(row[i]));
                        }
                        else if (row[i] is DBNull)
                            tokens.Write((ushort)0xFFFF);
                        else
                        {
                            byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(row[i], CultureInfo.InvariantCulture));
                            tokens.Write((ushort)text.Length);
                            tokens.Write(text);
                        }
                    }
                }
                tokens.Done(DoneCount, rows.Count);
                return tokens.ToArray();
            }
        }
        catch (SQLiteException e)
        {
            tokens = new Tokens();
            byte[] text = Encoding.Unicode.GetBytes(e.Message);
            byte[] server = Encoding.Unicode.GetBytes("standin");
            tokens.Write((byte)0xAA);//ERROR: number, state, class, message, server, procedure, line
            tokens.Write((ushort)(4 + 1 + 1 + 2 + text.Length + 1 + server.Length + 1 + 4));
            tokens.Write(50000);
            tokens.Write(new byte[] { 1, 16 });
            tokens.Write((ushort)(text.Length / 2));
            tokens.Write(text);
            tokens.Write((byte)(server.Length / 2));
            tokens.Write(server);
            tokens.Write((byte)0);
            tokens.Write(1);
            tokens.Done(DoneError, 0);
            return tokens.ToArray();
        }
    }

    static SQLiteDataReader Execute(SQLiteCommand command, SQLiteParameter[] parameters)
    {
        command.Parameters.AddRange(parameters);
        return command.ExecuteReader();
    }

    static bool IsInteger(Type type)
    {
        return type == typeof(long) || type == typeof(int) || type == typeof(short) || type == typeof(byte);
    }

    /// <summary>A TDS token stream, little-endian.</summary>
    class Tokens : BinaryWriter
    {
        public Tokens() : base(new MemoryStream()) { }

        public void EnvChange(byte type, string value, string old)
        {
            Write((byte)0xE3);
            Write((ushort)(3 + 2 * (value.Length + old.Length)));
            Write(type);
            Write((byte)value.Length);
            Write(Encoding.Unicode.GetBytes(value));
            Write((byte)old.Length);
            Write(Encoding.Unicode.GetBytes(old));
        }

        public void Done(ushort status, long count)
        {
            Write((byte)0xFD);
            Write(status);
            Write((ushort)0);
            Write(count);
        }

        public byte[] ToArray()
        {
            return ((MemoryStream)BaseStream).ToArray();
        }
    }
}
