// Stand-in for Microsoft SQL Server, which cannot be had here. A TDS 7.4 server on 127.0.0.1 that keeps each
// database as a SQLite file (<name>.db) in the data folder given at its start, and runs the T-SQL this site
// sends: batches, sp_executesql parameters, transactions, SqlBulkCopy, CREATE DATABASE, USE, the
// master.dbo.sysdatabases lookup and BACKUP DATABASE. T-SQL is translated to SQLite (TOP → LIMIT,
// [names], N'…', text columns compared case-blind as under Chinese_PRC_CI_AS).
// Usage: dotnet SqlServer.dll <port> <data folder>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

static class Program
{
    static void Main(string[] args)
    {
        string dir = Path.GetFullPath(args[1]);
        Directory.CreateDirectory(dir);
        TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine("SQL Server stand-in on " + listener.LocalEndpoint + ", data in " + dir);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => new Session(client, dir).Run()) { IsBackground = true }.Start();
        }
    }
}

class SqlError : Exception
{
    public readonly int Number;
    public SqlError(int number, string message) : base(message) { Number = number; }
}

class Session
{
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    const int PacketSize = 4096;

    readonly TcpClient client;
    readonly NetworkStream net;
    readonly string dir;
    string loginDb, currentDb;
    SqliteConnection conn;
    SqliteTransaction tx;
    byte packetId;
    readonly MemoryStream reply = new MemoryStream();
    string bulkTable;

    public Session(TcpClient client, string dir)
    {
        this.client = client;
        this.net = client.GetStream();
        this.dir = dir;
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                byte type, status;
                byte[] msg = ReadMessage(out type, out status);
                if (msg == null) break;
                // Here a connection reset only rolls back an open transaction and returns to the
                // login database; SQL Server's reset also clears session settings and temporary
                // objects.
                if ((status & 0x08) != 0) ResetSession();
                switch (type)
                {
                    // Pre-login is answered with the same fixed bytes whatever the client sends,
                    // so no encryption is negotiated; SQL Server builds its reply from the
                    // client's options.
                    case 0x12: Bytes(new byte[] { 0x01, 0x00, 0x06, 0x00, 0x01, 0xFF, 0x02 }); Flush(); break;
                    case 0x10: if (!Login(msg)) return; break;
                    case 0x01: Batch(Encoding.Unicode.GetString(msg, HeadersLength(msg), msg.Length - HeadersLength(msg))); break;
                    case 0x03: Rpc(msg); break;
                    case 0x0E: Transaction(msg); break;
                    case 0x07: BulkLoad(msg); break;
                    // An attention is only acknowledged: each request has already been answered in
                    // full, so nothing is cancelled.
                    case 0x06: Done(0x0020, 0, 0); Flush(); break;
                    default: throw new InvalidDataException("TDS message type " + type);
                }
            }
        }
        catch (IOException) { }
        catch (Exception e) { Console.WriteLine(e); }
        finally
        {
            tx?.Dispose();
            conn?.Dispose();
            client.Close();
        }
    }

    // ---- packets ----

    byte[] ReadMessage(out byte type, out byte status)
    {
        MemoryStream ms = new MemoryStream();
        type = 0; status = 0;
        bool first = true;
        while (true)
        {
            byte[] header = ReadExactly(8);
            if (header == null) return null;
            if (first) { type = header[0]; status = header[1]; first = false; }
            int length = (header[2] << 8) | header[3];
            byte[] body = ReadExactly(length - 8);
            if (body == null) return null;
            ms.Write(body, 0, body.Length);
            if ((header[1] & 0x01) != 0) return ms.ToArray();
        }
    }

    byte[] ReadExactly(int n)
    {
        byte[] buf = new byte[n];
        int read = 0;
        while (read < n)
        {
            int r = net.Read(buf, read, n - read);
            if (r == 0) return null;
            read += r;
        }
        return buf;
    }

    void Flush()
    {
        byte[] data = reply.ToArray();
        reply.SetLength(0);
        int offset = 0;
        do
        {
            // Replies go out in 4096-byte packets whatever packet size the client asked for at
            // login.
            int n = Math.Min(PacketSize - 8, data.Length - offset);
            bool last = offset + n >= data.Length;
            byte[] packet = new byte[n + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(last ? 0x01 : 0x00);
            packet[2] = (byte)((n + 8) >> 8);
            packet[3] = (byte)(n + 8);
            packet[6] = ++packetId;
            Buffer.BlockCopy(data, offset, packet, 8, n);
            net.Write(packet, 0, packet.Length);
            offset += n;
        } while (offset < data.Length);
    }

    static int HeadersLength(byte[] msg) => BitConverter.ToInt32(msg, 0);

    // ---- tokens ----

    void U8(int v) => reply.WriteByte((byte)v);
    void U16(int v) { U8(v); U8(v >> 8); }
    void U32(long v) { U16((int)(v & 0xFFFF)); U16((int)(v >> 16)); }
    void Bytes(byte[] b) => reply.Write(b, 0, b.Length);
    void BVarchar(string s) { U8(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    void UsVarchar(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    void Done(int status, int curcmd, long count)
    {
        U8(0xFD); U16(status); U16(curcmd); U32(count); U32(count >> 32);
    }

    void EnvChange(int type, byte[] newValue, byte[] oldValue)
    {
        U8(0xE3); U16(3 + newValue.Length + oldValue.Length); U8(type);
        U8(newValue.Length); Bytes(newValue); U8(oldValue.Length); Bytes(oldValue);
    }

    void Error(int number, int cls, string message)
    {
        string server = "gzcc-sqlstandin";
        U8(0xAA);
        U16(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4);
        U32(number); U8(1); U8(cls); UsVarchar(message); BVarchar(server); BVarchar(""); U32(1);
    }

    // Column types: INT, or NVARCHAR(4000); BINARY(5) only for sp_tablecollations_100.
    void ColMetadata(IList<(string name, char type)> cols)
    {
        U8(0x81); U16(cols.Count);
        foreach (var c in cols)
        {
            U32(0); U16(0x0009);
            if (c.type == 'i') { U8(0x26); U8(4); }
            else if (c.type == 'b') { U8(0xAD); U16(5); }
            else { U8(0xE7); U16(8000); Bytes(Collation); }
            BVarchar(c.name);
        }
    }

    void Row(IList<(string name, char type)> cols, object[] values)
    {
        U8(0xD1);
        for (int i = 0; i < cols.Count; i++)
        {
            object v = values[i];
            if (cols[i].type == 'i')
            {
                int? n = ToInt(v);
                if (n == null) U8(0); else { U8(4); U32(n.Value); }
            }
            else if (cols[i].type == 'b')
            {
                byte[] b = v as byte[];
                if (b == null) U16(0xFFFF); else { U16(b.Length); Bytes(b); }
            }
            else if (v == null || v is DBNull) U16(0xFFFF);
            else
            {
                string s = v is double d ? d.ToString(System.Globalization.CultureInfo.InvariantCulture) : v is byte[] bb ? Convert.ToBase64String(bb) : v.ToString();
                // Every non-integer column is sent as NVARCHAR(4000) and cut to 4000 characters;
                // SQL Server reports each column's real type and length.
                if (s.Length > 4000) s = s.Substring(0, 4000);
                U16(s.Length * 2); Bytes(Encoding.Unicode.GetBytes(s));
            }
        }
    }

    static int? ToInt(object v)
    {
        if (v == null || v is DBNull) return null;
        if (v is long l) return (int)l;
        if (v is double d) return (int)d;
        return int.TryParse(v.ToString(), out int n) ? n : (int?)null;
    }

    // ---- login and session ----

    bool Login(byte[] msg)
    {
        // Only the database name is read from the login; the user name and password are not
        // checked, unlike SQL Server.
        int offset = BitConverter.ToUInt16(msg, 68), length = BitConverter.ToUInt16(msg, 70);
        string db = Encoding.Unicode.GetString(msg, offset, length * 2);
        if (db == "") db = "master";
        if (!DatabaseExists(db))
        {
            Error(4060, 11, "Cannot open database \"" + db + "\" requested by the login. The login failed.");
            Error(18456, 14, "Login failed for user.");
            Done(0x0002, 0, 0);
            Flush();
            return false;
        }
        loginDb = db;
        Open(db);
        EnvChangeDatabase(db);
        EnvChange(7, Collation, new byte[0]);
        string server = "Microsoft SQL Server";
        U8(0xAD); U16(1 + 4 + 1 + server.Length * 2 + 4); U8(1); Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        BVarchar(server); Bytes(new byte[] { 0x0F, 0x00, 0x07, 0xD0 });
        Done(0, 0, 0);
        Flush();
        return true;
    }

    void EnvChangeDatabase(string db)
    {
        byte[] name = Encoding.Unicode.GetBytes(db);
        U8(0xE3); U16(3 + name.Length); U8(1); U8(db.Length); Bytes(name); U8(0);
    }

    string PathOf(string db) => Path.Combine(dir, db.ToLowerInvariant() + ".db");

    bool DatabaseExists(string db) => db.Equals("master", StringComparison.OrdinalIgnoreCase) || File.Exists(PathOf(db));

    void Open(string db)
    {
        tx?.Dispose(); tx = null;
        conn?.Dispose();
        conn = Connect(db);
        currentDb = db;
    }

    SqliteConnection Connect(string db)
    {
        SqliteConnection c = new SqliteConnection("Data Source=" + PathOf(db) + ";Pooling=False");
        c.Open();
        return c;
    }

    void ResetSession()
    {
        if (tx != null) { tx.Rollback(); tx.Dispose(); tx = null; }
        if (!string.Equals(currentDb, loginDb, StringComparison.OrdinalIgnoreCase)) Open(loginDb);
    }

    // ---- requests ----

    void Transaction(byte[] msg)
    {
        int pos = HeadersLength(msg);
        int request = BitConverter.ToUInt16(msg, pos);
        byte[] descriptor = BitConverter.GetBytes(1L);
        // Only begin (5) and commit (7) are told apart: any other request rolls back, the
        // isolation level and name in a begin request are ignored, and the transaction descriptor
        // is always 1.
        if (request == 5)
        {
            tx = conn.BeginTransaction();
            EnvChange(8, descriptor, new byte[0]);
        }
        else
        {
            if (tx != null)
            {
                if (request == 7) tx.Commit(); else tx.Rollback();
                tx.Dispose(); tx = null;
            }
            EnvChange(request == 7 ? 9 : 10, new byte[0], descriptor);
        }
        Done(0, 0, 0);
        Flush();
    }

    void Batch(string sql)
    {
        Match fmt = Regex.Match(sql, @"SET\s+FMTONLY\s+ON\s+select\s+\*\s+from\s+(\S+)\s+SET\s+FMTONLY\s+OFF", RegexOptions.IgnoreCase);
        Match bulk = Regex.Match(sql, @"^\s*insert\s+bulk\s+(\S+)\s*\(", RegexOptions.IgnoreCase);
        if (fmt.Success) BulkMetadata(TableName(fmt.Groups[1].Value));
        else if (bulk.Success) { bulkTable = TableName(bulk.Groups[1].Value); Done(0, 0, 0); }
        else Execute(sql, null);
        Flush();
    }

    static string TableName(string name) => Regex.Replace(name, @"^.*\.", "").Trim('[', ']');

    void Rpc(byte[] msg)
    {
        int pos = HeadersLength(msg);
        int nameLength = BitConverter.ToUInt16(msg, pos); pos += 2;
        if (nameLength == 0xFFFF) pos += 2; else pos += nameLength * 2;
        pos += 2;
        string sql = null;
        List<SqliteParameter> parameters = new List<SqliteParameter>();
        int index = 0;
        while (pos < msg.Length)
        {
            int n = msg[pos++];
            string name = Encoding.Unicode.GetString(msg, pos, n * 2); pos += n * 2;
            pos++; // status
            object value = ReadValue(msg, ref pos);
            if (index == 0) sql = (string)value;
            else if (index > 1) parameters.Add(new SqliteParameter(name, value ?? DBNull.Value));
            index++;
        }
        Execute(sql, parameters);
        Flush();
    }

    static object ReadValue(byte[] m, ref int pos)
    {
        byte type = m[pos++];
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D:
                {
                    pos++; int len = m[pos++];
                    object v = len == 0 ? null
                        : type == 0x6D ? (len == 4 ? BitConverter.ToSingle(m, pos) : BitConverter.ToDouble(m, pos))
                        : len == 1 ? m[pos] : len == 2 ? BitConverter.ToInt16(m, pos) : len == 4 ? BitConverter.ToInt32(m, pos) : (object)BitConverter.ToInt64(m, pos);
                    pos += len;
                    return v;
                }
            case 0xE7:
                {
                    int max = BitConverter.ToUInt16(m, pos); pos += 2 + 5;
                    if (max != 0xFFFF)
                    {
                        int len = BitConverter.ToUInt16(m, pos); pos += 2;
                        if (len == 0xFFFF) return null;
                        string s = Encoding.Unicode.GetString(m, pos, len); pos += len;
                        return s;
                    }
                    ulong total = BitConverter.ToUInt64(m, pos); pos += 8;
                    if (total == ulong.MaxValue) return null;
                    MemoryStream ms = new MemoryStream();
                    while (true)
                    {
                        int chunk = BitConverter.ToInt32(m, pos); pos += 4;
                        if (chunk == 0) break;
                        ms.Write(m, pos, chunk); pos += chunk;
                    }
                    return Encoding.Unicode.GetString(ms.ToArray());
                }
            case 0x63:
                {
                    pos += 4 + 5;
                    int len = BitConverter.ToInt32(m, pos); pos += 4;
                    if (len < 0) return null;
                    string s = Encoding.Unicode.GetString(m, pos, len); pos += len;
                    return s;
                }
            default: throw new InvalidDataException("parameter type " + type);
        }
    }

    // ---- statements ----

    void Execute(string sql, List<SqliteParameter> parameters)
    {
        List<string> statements = Split(sql);
        for (int i = 0; i < statements.Count; i++)
        {
            int more = i < statements.Count - 1 ? 0x0001 : 0;
            try
            {
                Statement(statements[i], parameters, more);
            }
            catch (Exception e) when (e is SqliteException || e is SqlError || e is InvalidOperationException)
            {
                // SQLite and other failures are reported as error 50000, and the batch stops at
                // the first failing statement, whereas SQL Server goes on after statement-level
                // errors.
                int number = e is SqlError se ? se.Number : 50000;
                Error(number, 16, e.Message);
                Done(0x0002, 0, 0);
                return;
            }
        }
        if (statements.Count == 0) Done(0, 0, 0);
    }

    void Statement(string sql, List<SqliteParameter> parameters, int more)
    {
        Match m;
        if ((m = Regex.Match(sql, @"^\s*USE\s+\[?([^\]\s]+)\]?\s*$", RegexOptions.IgnoreCase)).Success)
        {
            string db = m.Groups[1].Value;
            if (!DatabaseExists(db)) throw new SqlError(911, "Database '" + db + "' does not exist.");
            Open(db);
            EnvChangeDatabase(db);
            Done(more, 0, 0);
            return;
        }
        if ((m = Regex.Match(sql, @"^\s*CREATE\s+DATABASE\s+\[?([^\]\s]+)\]?", RegexOptions.IgnoreCase)).Success)
        {
            string db = m.Groups[1].Value;
            if (DatabaseExists(db)) throw new SqlError(1801, "Database '" + db + "' already exists.");
            // CREATE DATABASE only makes an empty SQLite file; file, size and collation options
            // are ignored.
            using (SqliteConnection c = Connect(db)) { new SqliteCommand("PRAGMA user_version=1", c).ExecuteNonQuery(); }
            Done(more, 0, 0);
            return;
        }
        if ((m = Regex.Match(sql, @"^\s*BACKUP\s+DATABASE\s+\[?([^\]\s]+)\]?\s+TO\s+DISK\s*=\s*N?'([^']*)'", RegexOptions.IgnoreCase)).Success)
        {
            string db = m.Groups[1].Value;
            if (!DatabaseExists(db)) throw new SqlError(911, "Database '" + db + "' does not exist.");
            using (SqliteConnection c = Connect(db))
            {
                // The backup writes a SQLite copy of the database to the given path, not a SQL
                // Server backup file that RESTORE could read.
                SqliteCommand cmd = new SqliteCommand("VACUUM INTO @path", c);
                cmd.Parameters.AddWithValue("@path", m.Groups[2].Value);
                cmd.ExecuteNonQuery();
            }
            Done(more, 0, 0);
            return;
        }

        string verb = Regex.Match(sql, @"^\s*(\w+)").Groups[1].Value.ToUpperInvariant();
        using (SqliteCommand cmd = new SqliteCommand(Translate(sql), conn, tx))
        {
            if (parameters != null)
                foreach (SqliteParameter p in parameters)
                    if (cmd.CommandText.IndexOf(p.ParameterName, StringComparison.OrdinalIgnoreCase) >= 0)
                        cmd.Parameters.Add(new SqliteParameter(p.ParameterName, p.Value));
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                if (reader.FieldCount > 0)
                {
                    SendResult(reader, more);
                }
                else
                {
                    int curcmd = verb == "INSERT" ? 0xC3 : verb == "UPDATE" ? 0xC5 : verb == "DELETE" ? 0xC4 : 0;
                    if (curcmd == 0) Done(more, 0, 0);
                    else Done(more | 0x0010, curcmd, reader.RecordsAffected);
                }
            }
        }
    }

    // A column is INT when its declared type (or, for an expression, the type of its first value) is an integer.
    void SendResult(SqliteDataReader reader, int more)
    {
        var cols = new List<(string, char)>();
        for (int i = 0; i < reader.FieldCount; i++)
        {
            string decl = "";
            try { decl = reader.GetDataTypeName(i); } catch (InvalidOperationException) { }
            // Column types come from SQLite declared types: any type containing INT is sent as
            // INT, and everything else, dates and decimals included, as text.
            cols.Add((reader.GetName(i), decl.ToUpperInvariant().Contains("INT") ? 'i' : 'n'));
        }
        ColMetadata(cols);
        int count = 0;
        while (reader.Read())
        {
            object[] values = new object[reader.FieldCount];
            reader.GetValues(values);
            Row(cols, values);
            count++;
        }
        Done(more | 0x0010, 0xC1, count);
    }

    // ---- SqlBulkCopy ----

    void BulkMetadata(string table)
    {
        var columns = TableColumns(table);
        var one = new List<(string, char)> { ("", 'i') };
        ColMetadata(one);
        Row(one, new object[] { tx == null ? 0L : 1L });
        Done(0x0011, 0xC1, 1);
        ColMetadata(columns.Select(c => (c.name, c.isInt ? 'i' : 'n')).ToList());
        Done(0x0001, 0xC1, 0);
        var coll = new List<(string, char)> { ("colid", 'i'), ("name", 'n'), ("tds_collation", 'b'), ("collation", 'n') };
        ColMetadata(coll);
        for (int i = 0; i < columns.Count; i++)
            Row(coll, new object[] { (long)(i + 1), columns[i].name, columns[i].isInt ? null : Collation, null });
        Done(0x0010, 0xC1, columns.Count);
    }

    List<(string name, bool isInt)> TableColumns(string table)
    {
        var columns = new List<(string, bool)>();
        using (SqliteCommand cmd = new SqliteCommand("SELECT name, type FROM pragma_table_info(@t)", conn, tx))
        {
            cmd.Parameters.AddWithValue("@t", table);
            using (var r = cmd.ExecuteReader())
                while (r.Read()) columns.Add((r.GetString(0), r.GetString(1).ToUpperInvariant().Contains("INT")));
        }
        return columns;
    }

    void BulkLoad(byte[] m)
    {
        int pos = 0;
        if (m[pos++] != 0x81) throw new InvalidDataException("bulk load without COLMETADATA");
        int count = BitConverter.ToUInt16(m, pos); pos += 2;
        List<(string name, byte type)> cols = new List<(string, byte)>();
        for (int i = 0; i < count; i++)
        {
            pos += 4 + 2;
            byte type = m[pos++];
            // Only the INT and NVARCHAR column formats are parsed from bulk data, matching what
            // the metadata reply offered.
            if (type == 0xE7) pos += 2 + 5; else pos++;      // NVARCHAR(4000) or INT, as BulkMetadata gave them
            int n = m[pos++];
            cols.Add((Encoding.Unicode.GetString(m, pos, n * 2), type)); pos += n * 2;
        }
        string insert = "INSERT INTO \"" + bulkTable + "\" (" + string.Join(",", cols.Select(c => "\"" + c.name + "\""))
            + ") VALUES (" + string.Join(",", cols.Select((c, i) => "@p" + i)) + ")";
        int rows = 0;
        using (SqliteTransaction local = tx == null ? conn.BeginTransaction() : null)
        {
            while (pos < m.Length && m[pos] == 0xD1)
            {
                pos++;
                using (SqliteCommand cmd = new SqliteCommand(insert, conn, tx ?? local))
                {
                    for (int i = 0; i < cols.Count; i++)
                    {
                        object v;
                        if (cols[i].type == 0xE7)
                        {
                            int len = BitConverter.ToUInt16(m, pos); pos += 2;
                            v = len == 0xFFFF ? null : Encoding.Unicode.GetString(m, pos, len);
                            if (len != 0xFFFF) pos += len;
                        }
                        else
                        {
                            int len = m[pos++];
                            v = len == 0 ? null : (object)BitConverter.ToInt32(m, pos);
                            pos += len;
                        }
                        cmd.Parameters.AddWithValue("@p" + i, v ?? DBNull.Value);
                    }
                    cmd.ExecuteNonQuery();
                    rows++;
                }
            }
            local?.Commit();
        }
        Done(0x0010, 0, rows);
        Flush();
    }

    // ---- T-SQL to SQLite ----

    // Splits a batch on semicolons outside quotes and brackets.
    static List<string> Split(string sql)
    {
        List<string> list = new List<string>();
        StringBuilder sb = new StringBuilder();
        char quote = '\0';
        foreach (char c in sql)
        {
            if (quote != '\0') { if (c == quote) quote = '\0'; }
            else if (c == '\'') quote = '\'';
            else if (c == '[') quote = ']';
            else if (c == ';') { if (sb.ToString().Trim() != "") list.Add(sb.ToString()); sb.Clear(); continue; }
            sb.Append(c);
        }
        if (sb.ToString().Trim() != "") list.Add(sb.ToString());
        return list;
    }

    /// <summary>
    /// Only TOP with a literal count is rewritten; TOP with a variable, PERCENT or WITH TIES is
    /// left as is.
    /// </summary>
    static readonly Regex TopRegex = new Regex(@"\Gselect\s+top\s*(?:\(\s*(\d+)\s*\)|(\d+))", RegexOptions.IgnoreCase);
    static readonly Regex TextType = new Regex(@"\b(?:n?varchar|n?char|n?text|datetime)\b(?:\s*\(\s*(?:\d+|max)\s*\))?", RegexOptions.IgnoreCase);
    static readonly Regex Identity = new Regex(@"\bint\s+identity\s*\(\s*1\s*,\s*1\s*\)(?:\s+not\s+null)?(?:\s+primary\s+key)?", RegexOptions.IgnoreCase);

    public string Translate(string sql)
    {
        StringBuilder sb = new StringBuilder();
        Stack<(int depth, string limit)> tops = new Stack<(int, string)>();
        int depth = 0;
        for (int i = 0; i < sql.Length; i++)
        {
            char c = sql[i];
            bool wordStart = i == 0 || !(char.IsLetterOrDigit(sql[i - 1]) || sql[i - 1] == '_' || sql[i - 1] == '@');
            if (c == '\'' || ((c == 'N' || c == 'n') && wordStart && i + 1 < sql.Length && sql[i + 1] == '\''))
            {
                int start = c == '\'' ? i : i + 1;
                int end = start + 1;
                while (end < sql.Length && !(sql[end] == '\'' && (end + 1 >= sql.Length || sql[end + 1] != '\''))) end += sql[end] == '\'' ? 2 : 1;
                sb.Append(sql, start, Math.Min(end + 1, sql.Length) - start);
                i = end;
                continue;
            }
            if (c == '[')
            {
                int end = sql.IndexOf(']', i);
                sb.Append('"').Append(sql.Substring(i + 1, end - i - 1).Replace("\"", "\"\"")).Append('"');
                i = end;
                continue;
            }
            Match top = wordStart ? TopRegex.Match(sql, i) : Match.Empty;
            if (top.Success)
            {
                tops.Push((depth, top.Groups[1].Success ? top.Groups[1].Value : top.Groups[2].Value));
                sb.Append("SELECT");
                i += top.Length - 1;
                continue;
            }
            if (c == '(') depth++;
            if (c == ')')
            {
                while (tops.Count > 0 && tops.Peek().depth == depth) sb.Append(" LIMIT ").Append(tops.Pop().limit);
                depth--;
            }
            sb.Append(c);
        }
        while (tops.Count > 0) sb.Append(" LIMIT ").Append(tops.Pop().limit);
        string result = Regex.Replace(sb.ToString(), @"\bmaster\.dbo\.sysdatabases\b", _ => Databases(), RegexOptions.IgnoreCase);
        if (Regex.IsMatch(result, @"^\s*(CREATE|ALTER)\s+TABLE", RegexOptions.IgnoreCase))
            result = TextType.Replace(Identity.Replace(result, "INTEGER PRIMARY KEY AUTOINCREMENT"), "TEXT COLLATE NOCASE");
        return result;
    }

    string Databases()
    {
        IEnumerable<string> names = new[] { "master" }.Concat(Directory.GetFiles(dir, "*.db").Select(Path.GetFileNameWithoutExtension).Where(n => n != "master"));
        // The system-table lookup becomes a list of database names alone; the other sysdatabases
        // columns do not exist here.
        return "(" + string.Join(" UNION ALL ", names.Select(n => "SELECT '" + n.Replace("'", "''") + "' COLLATE NOCASE AS name")) + ")";
    }
}
