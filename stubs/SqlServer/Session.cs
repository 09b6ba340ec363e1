// Stand-in for SQL Server, used because SQL Server cannot be had here.
// One TDS client connection: login, SQL batches, RPC (sp_executesql and procedures), transactions, attention.
using System.Collections.Concurrent;
using System.Data;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn;

sealed class Session
{
    const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
    static long lastTxId;

    readonly TcpClient client;
    readonly NetworkStream net;
    readonly string pgConnection;
    NpgsqlConnection pg;
    string loginDb = "";
    int packetSize = 4096;
    bool inTx;
    long txId;

    // Attention handling: the reader thread flags a cancel while a request is queued or running.
    readonly object gate = new();
    bool busy, attn;
    NpgsqlCommand current;
    readonly BlockingCollection<Message> queue = new();

    sealed class Result { public string[] Names; public ColType[] Cols; public List<object[]> Rows; }
    sealed class RpcParam { public string Name; public byte Status; public TdsReader.TypeInfo Type; public object Value; }
    sealed record Function(string Schema, string Name, bool RetSet, string Kind, string TypName, string TypType,
                           string[] ArgNames, string[] ArgModes, string[] ArgTypes);

    public Session(TcpClient client, string pgConnection)
    {
        this.client = client;
        net = client.GetStream();
        this.pgConnection = pgConnection;
    }

    public void Run()
    {
        try
        {
            var m = Packets.Read(net);
            if (m?.Type == 0x12) { Packets.Write(net, PreLogin(), packetSize); m = Packets.Read(net); }
            if (m?.Type != 0x10 || !Login(m.Data)) return;
            new Thread(ReadLoop) { IsBackground = true }.Start();
            foreach (var msg in queue.GetConsumingEnumerable()) Handle(msg);
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
        catch (Exception e) { Console.Error.WriteLine($"SQL Server stand-in: session failed: {e}"); }
        finally
        {
            pg?.Dispose();
            client.Close();
        }
    }

    void ReadLoop()
    {
        try
        {
            while (Packets.Read(net) is { } m)
            {
                if (m.Type == 0x06) // attention
                {
                    lock (gate)
                    {
                        if (busy) { attn = true; try { current?.Cancel(); } catch { } }
                        else { var w = new TdsWriter(); w.Done(Done, TdsWriter.DoneAttn); Packets.Write(net, w.ToArray(), packetSize); }
                    }
                    continue;
                }
                lock (gate) busy = true;
                queue.Add(m);
            }
        }
        catch (Exception) { }
        finally { queue.CompleteAdding(); }
    }

    /// <summary>
    /// This stub never offers encryption, whereas SQL Server can negotiate TLS, so a client that
    /// requires encryption cannot connect.
    /// </summary>
    static byte[] PreLogin()
    {
        var options = new (byte Token, byte[] Data)[]
        {
            (0, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }), // version 15.0.2000
            (1, new byte[] { 2 }),                      // encryption: not supported
            (2, new byte[] { 0 }),                      // instance: ok
            (3, Array.Empty<byte>()),                   // thread id
            (4, new byte[] { 0 }),                      // MARS off
        };
        var head = new List<byte>();
        var body = new List<byte>();
        int offset = options.Length * 5 + 1;
        foreach (var (token, data) in options)
        {
            head.AddRange(new[] { token, (byte)((offset + body.Count) >> 8), (byte)(offset + body.Count), (byte)(data.Length >> 8), (byte)data.Length });
            body.AddRange(data);
        }
        head.Add(0xFF);
        return head.Concat(body).ToArray();
    }

    /// <summary>
    /// The user name and password in the login record are never checked, and login succeeds
    /// whenever PostgreSQL opens; SQL Server authenticates them.
    /// </summary>
    bool Login(byte[] d)
    {
        int size = BitConverter.ToInt32(d, 8);
        packetSize = size is >= 512 and <= 32767 ? size : 4096;
        loginDb = new TdsReader(d, BitConverter.ToUInt16(d, 68)).Chars(BitConverter.ToUInt16(d, 70));
        var w = new TdsWriter();
        try
        {
            OpenPostgres();
        }
        catch (Exception e)
        {
            w.Error($"Login failed: {Text(e)}", 18456, 14);
            w.Done(Done, TdsWriter.DoneError);
            Packets.Write(net, w.ToArray(), packetSize);
            return false;
        }
        // The old database is always reported as master, and the server name and version below are
        // fixed, unlike SQL Server, which reports its own.
        w.EnvChange(1, loginDb, "master");
        w.EnvChange(7, TdsWriter.Collation, Array.Empty<byte>());
        const string prog = "Microsoft SQL Server";
        w.U8(0xAD); w.U16(10 + prog.Length * 2);
        w.U8(1); w.Bytes(new byte[] { 0x74, 0, 0, 4 }); w.BVarChar(prog); w.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
        w.EnvChange(4, packetSize.ToString(), "4096");
        w.Done(Done, 0);
        Packets.Write(net, w.ToArray(), packetSize);
        return true;
    }

    /// <summary>
    /// A database name becomes a lower-cased PostgreSQL schema, and an empty name gives public; SQL
    /// Server would switch to a real database instead.
    /// </summary>
    static string Schema(string database) => database == "" ? "public" : database.ToLowerInvariant();

    void OpenPostgres()
    {
        pg?.Dispose();
        var csb = new NpgsqlConnectionStringBuilder(pgConnection) { SearchPath = SqlText.Ident(Schema(loginDb)) + ", public" };
        pg = new NpgsqlConnection(csb.ConnectionString);
        pg.Open();
        inTx = false;
    }

    void Handle(Message m)
    {
        var w = new TdsWriter();
        try
        {
            if ((m.Status & 0x18) != 0) Reset((m.Status & 0x08) != 0);
            if (pg.State != ConnectionState.Open) OpenPostgres();
            switch (m.Type)
            {
                // Statement text goes to PostgreSQL unchanged, so batches must be written in
                // PostgreSQL SQL; T-SQL is not translated, and each statement after the split runs
                // as its own command.
                case 0x01: Guarded(() => Batch(w, m.Data)); break;
                case 0x03: Guarded(() => Rpc(w, m.Data)); break;
                case 0x0E: Transaction(w, m.Data); break;
                default: throw new NotSupportedException($"TDS message type {m.Type} is not supported by the SQL Server stand-in.");
            }
        }
        catch (Exception e) when (e is not IOException)
        {
            // Every failure is reported as error 50000, class 16, with PostgreSQL's message text,
            // where SQL Server would give its own error number and severity.
            w.Error(Text(e));
            w.Done(m.Type == 0x03 ? DoneProc : Done, TdsWriter.DoneError);
        }
        lock (gate)
        {
            busy = false;
            current = null;
            if (attn) { attn = false; w = new TdsWriter(); w.Done(Done, TdsWriter.DoneAttn); }
            Packets.Write(net, w.ToArray(), packetSize);
        }
    }

    static string Text(Exception e) => e is PostgresException pe ? pe.MessageText : e.Message;

    // A pooled SqlClient connection asks for a reset with the first request after it is reused.
    void Reset(bool rollback)
    {
        if (rollback && inTx) { Exec("ROLLBACK"); inTx = false; }
        Exec($"RESET ALL; SET search_path TO {SqlText.Ident(Schema(loginDb))}, public");
    }

    // Inside a transaction each request runs under a savepoint, so that a failed statement leaves the transaction usable.
    void Guarded(Action body)
    {
        bool sp = inTx;
        if (sp) Exec("SAVEPOINT tds_request");
        try
        {
            body();
            if (sp && inTx) Exec("RELEASE SAVEPOINT tds_request");
        }
        catch
        {
            if (sp && inTx) try { Exec("ROLLBACK TO SAVEPOINT tds_request; RELEASE SAVEPOINT tds_request"); } catch { }
            throw;
        }
    }

    void Exec(string sql)
    {
        using var cmd = new NpgsqlCommand(sql, pg) { CommandTimeout = 0 };
        cmd.ExecuteNonQuery();
    }

    void Batch(TdsWriter w, byte[] data)
    {
        var r = new TdsReader(data);
        r.SkipAllHeaders();
        var statements = SqlText.Split(r.Chars((data.Length - r.Pos) / 2));
        if (statements.Count == 0) w.Done(Done, 0);
        foreach (var s in statements) Statement(w, s, null, Done);
    }

    void Statement(TdsWriter w, string sql, IList<(string, object)> ps, byte doneToken)
    {
        string word = SqlText.FirstWord(sql);
        int curCmd = word switch { "INSERT" or "MERGE" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, _ => 0xC1 };
        var results = Query(sql, ps, out int affected);
        foreach (var res in results) Emit(w, res, doneToken, curCmd);
        if (results.Count == 0)
            w.Done(doneToken, affected >= 0 ? TdsWriter.DoneCount : (ushort)0, curCmd == 0xC1 ? 0xC3 : curCmd, Math.Max(affected, 0));
    }

    List<Result> Query(string sql, IEnumerable<(string Name, object Value)> ps, out int affected)
    {
        using var cmd = new NpgsqlCommand(sql, pg) { CommandTimeout = 0 };
        foreach (var (name, value) in ps ?? [])
        {
            var p = new NpgsqlParameter(name, value ?? DBNull.Value);
            if (value is string) p.NpgsqlDbType = NpgsqlDbType.Unknown; // let PostgreSQL convert, as SQL Server would
            cmd.Parameters.Add(p);
        }
        lock (gate)
        {
            if (attn) throw new OperationCanceledException("The request was cancelled.");
            current = cmd;
        }
        var results = new List<Result>();
        using (var rd = cmd.ExecuteReader())
        {
            do { if (rd.FieldCount > 0) results.Add(Buffer(rd)); } while (rd.NextResult());
            rd.Close();
            affected = rd.RecordsAffected;
        }
        lock (gate) current = null;
        return results;
    }

    static Result Buffer(NpgsqlDataReader rd)
    {
        int n = rd.FieldCount;
        var res = new Result { Names = new string[n], Cols = new ColType[n], Rows = new List<object[]>() };
        while (rd.Read())
        {
            var row = new object[n];
            for (int i = 0; i < n; i++)
            {
                try { row[i] = rd.GetValue(i); }
                catch (Exception e) when (e is InvalidCastException or NotSupportedException)
                {
                    row[i] = rd.GetFieldValue<string>(i);
                }
            }
            res.Rows.Add(row);
        }
        for (int i = 0; i < n; i++)
        {
            res.Names[i] = rd.GetName(i);
            res.Cols[i] = TypeFor(rd.GetFieldType(i), rd.GetDataTypeName(i), res.Rows, i);
        }
        return res;
    }

    /// <summary>
    /// PostgreSQL types are approximated: every date and time becomes an 8-byte datetime rounded to
    /// 1/300 second, types not matched here become nvarchar text, and decimals always report
    /// precision 38 with a scale fitted to the values, whereas SQL Server describes each column's
    /// declared type.
    /// </summary>
    static ColType TypeFor(Type t, string pgType, List<object[]> rows, int i)
    {
        var values = rows.Select(r => r[i]).Where(v => v is not DBNull && v != null);
        if (t == typeof(short) || t == typeof(byte) || t == typeof(sbyte)) return new ColType(Kind.Int, 2);
        if (t == typeof(int)) return new ColType(Kind.Int, 4);
        if (t == typeof(long) || t == typeof(uint) || t == typeof(ulong)) return new ColType(Kind.Int, 8);
        if (t == typeof(bool)) return new ColType(Kind.Bit);
        if (t == typeof(float)) return new ColType(Kind.Flt, 4);
        if (t == typeof(double)) return new ColType(Kind.Flt, 8);
        if (t == typeof(DateTime) || t == typeof(DateOnly) || t == typeof(DateTimeOffset)) return new ColType(Kind.DateTime);
        if (t == typeof(Guid)) return new ColType(Kind.Guid);
        if (t == typeof(byte[])) return new ColType(Kind.VarBinary) { Plp = values.Any(v => v is byte[] b && b.Length > 8000) };
        if (t == typeof(decimal))
        {
            if (pgType.StartsWith("money")) return new ColType(Kind.Money);
            var m = Regex.Match(pgType, @"\(\d+,\s*(\d+)\)");
            int scale = m.Success ? int.Parse(m.Groups[1].Value)
                : values.Select(v => (decimal.GetBits(Convert.ToDecimal(v))[3] >> 16) & 0xFF).DefaultIfEmpty(0).Max();
            int digits = values.Select(v => decimal.Truncate(Math.Abs(Convert.ToDecimal(v))).ToString().Length).DefaultIfEmpty(1).Max();
            return new ColType(Kind.Dec) { Scale = (byte)Math.Clamp(Math.Min(scale, 28 - digits), 0, 28) }; // must fit a .NET decimal
        }
        return new ColType(Kind.NVarChar) { Plp = values.Any(v => ColType.Str(v).Length > 4000) };
    }

    void Emit(TdsWriter w, Result res, byte doneToken, int curCmd)
    {
        w.ColMetaData(res.Cols, res.Names);
        foreach (var row in res.Rows) w.Row(res.Cols, row);
        w.Done(doneToken, TdsWriter.DoneCount, curCmd, res.Rows.Count);
    }

    void Rpc(TdsWriter w, byte[] data)
    {
        var r = new TdsReader(data);
        r.SkipAllHeaders();
        while (!r.End)
        {
            int nameLength = r.U16();
            // Among procedures called by id, only sp_executesql is recognized; any other id leads
            // to a name lookup that fails, whereas SQL Server also runs sp_prepare, sp_execute and
            // the like.
            string proc = nameLength == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "unsupported system procedure") : r.Chars(nameLength);
            r.U16(); // option flags
            var ps = new List<RpcParam>();
            while (!r.End && r.Peek is not (0x80 or 0xFE or 0xFF))
            {
                var p = new RpcParam { Name = r.BVarChar(), Status = (byte)r.U8() };
                p.Type = r.ReadTypeInfo();
                p.Value = r.ReadValue(p.Type);
                ps.Add(p);
            }
            if (!r.End) r.U8(); // separator before the next call of an RPC batch
            proc = Regex.Replace(proc.Split('.').Last(), @"[\[\]""]|;\d+$", "").Trim();
            if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase)) ExecuteSql(w, ps);
            else Procedure(w, proc, ps);
        }
    }

    void ExecuteSql(TdsWriter w, List<RpcParam> ps)
    {
        if (ps.Count == 0 || ps[0].Value is not string stmt) throw new ArgumentException("sp_executesql needs a statement.");
        int first = ps.Count > 1 && (ps[1].Name == "" || ps[1].Name.Equals("@params", StringComparison.OrdinalIgnoreCase)) ? 2 : 1;
        var values = ps.Skip(first).Select(p => (p.Name.TrimStart('@'), p.Value)).ToList();
        foreach (var s in SqlText.Split(stmt)) Statement(w, s, values, DoneInProc);
        Finish(w, ps, 0, null);
    }

    void Finish(TdsWriter w, List<RpcParam> ps, int status, Result outs)
    {
        w.U8(0x79); w.I32(status);
        for (int i = 0; i < ps.Count; i++)
        {
            if ((ps[i].Status & 1) == 0) continue;
            object v = ps[i].Value;
            int col = outs == null ? -1 : Array.FindIndex(outs.Names, n => n.Equals(ps[i].Name.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
            if (col >= 0 && outs.Rows.Count > 0) v = outs.Rows[0][col];
            var type = ps[i].Type.ToColType();
            if (type.Kind == Kind.NVarChar && v is not DBNull && ColType.Str(v).Length > 4000) type.Plp = true;
            if (type.Kind == Kind.VarBinary && v is byte[] b && b.Length > 8000) type.Plp = true;
            w.ReturnValue(i, ps[i].Name, type, v);
        }
        w.Done(DoneProc, 0);
    }

    List<Function> Functions(string name)
    {
        const string sql = @"SELECT n.nspname, p.proname, p.proretset, p.prokind::text, t.typname::text, t.typtype::text,
                COALESCE(p.proargnames, '{}'), COALESCE(p.proargmodes::text[], '{}'),
                ARRAY(SELECT format_type(x, NULL) FROM unnest(COALESCE(p.proallargtypes, p.proargtypes::oid[])) WITH ORDINALITY u(x, o) ORDER BY o)
            FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace JOIN pg_type t ON t.oid = p.prorettype
            WHERE lower(p.proname) = @name AND n.nspname = ANY(current_schemas(false))
            ORDER BY array_position(current_schemas(false), n.nspname::text), p.oid";
        var list = new List<Function>();
        foreach (var row in Query(sql, [("name", name.ToLowerInvariant())], out _).Single().Rows)
            list.Add(new Function((string)row[0], (string)row[1], (bool)row[2], (string)row[3], (string)row[4], (string)row[5],
                                  (string[])row[6], (string[])row[7], (string[])row[8]));
        return list;
    }

    // A client parameter that no function argument has: ReturnValue-style names are skipped, others are errors.
    static bool Skippable(RpcParam p) => p.Name.TrimStart('@') is var n && (n == "" || n.StartsWith("return", StringComparison.OrdinalIgnoreCase));

    static int ArgIndex(Function f, RpcParam p) =>
        Array.FindIndex(f.ArgNames, a => a != "" && a.Equals(p.Name.TrimStart('@'), StringComparison.OrdinalIgnoreCase));

    static string Mode(Function f, int i) => f.ArgModes.Length > i ? f.ArgModes[i] : "i";

    /// <summary>
    /// Stored procedures are PostgreSQL functions or procedures found through the search path; the
    /// return status is the result of a function returning an integer, boolean or null, and 0
    /// otherwise, unlike SQL Server's RETURN value.
    /// </summary>
    void Procedure(TdsWriter w, string name, List<RpcParam> ps)
    {
        var candidates = Functions(name);
        if (candidates.Count == 0) throw new InvalidOperationException($"Could not find stored procedure '{name}'.");
        var f = candidates.FirstOrDefault(c => ps.All(p => ArgIndex(c, p) >= 0 || Skippable(p))) ?? candidates[0];
        bool isProc = f.Kind == "p";

        var args = new List<string>();
        var values = new List<(string, object)>();
        var passed = new HashSet<int>();
        foreach (var p in ps)
        {
            int i = ArgIndex(f, p);
            if (i < 0)
            {
                if (Skippable(p)) continue;
                throw new InvalidOperationException($"Procedure or function {name} has no parameter named {p.Name}.");
            }
            string mode = Mode(f, i);
            if (mode == "t" || (mode == "o" && !isProc) || !passed.Add(i)) continue;
            string pn = "p" + values.Count;
            // cast to the declared type (PostgreSQL converts less implicitly than SQL Server); "character" alone would mean char(1)
            string type = f.ArgTypes.Length > i && !f.ArgTypes[i].StartsWith("any") ? f.ArgTypes[i] switch { "character" => "bpchar", "bit" => "varbit", var t => t } : null;
            args.Add($"{SqlText.Ident(f.ArgNames[i])} => " + (type == null ? "@" + pn : $"CAST(@{pn} AS {type})"));
            values.Add((pn, p.Value));
        }
        if (isProc) // a procedure's OUT arguments must be passed too
            for (int i = 0; i < f.ArgNames.Length; i++)
                if (Mode(f, i) == "o" && !passed.Contains(i)) args.Add($"{SqlText.Ident(f.ArgNames[i])} => NULL");

        string call = $"{SqlText.Ident(f.Schema)}.{SqlText.Ident(f.Name)}({string.Join(", ", args)})";
        bool hasOut = f.ArgModes.Any(m => m is "o" or "b");
        bool wantsOut = ps.Any(p => (p.Status & 1) != 0);
        bool scalar = !isProc && !f.RetSet && !hasOut && f.TypType != "c" && f.TypName is not ("record" or "void");

        string sql = isProc ? "CALL " + call : scalar || f.TypName == "void" ? "SELECT " + call : "SELECT * FROM " + call;
        var results = Query(sql, values, out _);
        if (f.TypName == "void" && !isProc) { Finish(w, ps, 0, null); return; }
        if (scalar)
        {
            object v = results.Count > 0 && results[0].Rows.Count > 0 ? results[0].Rows[0][0] : DBNull.Value;
            if (v is DBNull or short or int or long or bool) { Finish(w, ps, v is DBNull ? 0 : unchecked((int)Convert.ToInt64(v)), null); return; }
            Emit(w, results[0], DoneInProc, 0xC1); // a scalar of another type is sent as a one-row result set
            Finish(w, ps, 0, null);
            return;
        }
        if (hasOut && (wantsOut || isProc) && !f.RetSet)
        {
            Finish(w, ps, 0, results.FirstOrDefault());
            return;
        }
        foreach (var res in results) Emit(w, res, DoneInProc, 0xC1);
        Finish(w, ps, 0, null);
    }

    void Begin(TdsWriter w, int isolation)
    {
        Exec("BEGIN" + (SqlText.Isolation(isolation) is { } level ? " ISOLATION LEVEL " + level : ""));
        inTx = true;
        txId = Interlocked.Increment(ref lastTxId);
        w.EnvChange(8, BitConverter.GetBytes(txId), Array.Empty<byte>());
    }

    void End(TdsWriter w, byte type)
    {
        inTx = false;
        w.EnvChange(type, Array.Empty<byte>(), BitConverter.GetBytes(txId));
    }

    static string TmName(TdsReader r) => r.Chars(r.U8() / 2); // length in bytes here, unlike B_VARCHAR

    // Transaction manager request (SqlConnection.BeginTransaction, SqlTransaction.Commit/Rollback).
    void Transaction(TdsWriter w, byte[] data)
    {
        var r = new TdsReader(data);
        r.SkipAllHeaders();
        int request = r.U16();
        // Only begin, commit and rollback are handled here; SQL Server also supports saving a
        // transaction, which this stub rejects.
        switch (request)
        {
            case 5: // begin
                int isolation = r.U8();
                TmName(r);
                Begin(w, isolation);
                break;
            case 7 or 8: // commit, rollback
                TmName(r);
                int flags = r.U8();
                if (request == 8) { Exec("ROLLBACK"); End(w, 10); }
                else
                {
                    try { Exec("COMMIT"); End(w, 9); }
                    catch (PostgresException) { End(w, 10); throw; } // a failed commit ends the transaction
                }
                if ((flags & 1) != 0)
                {
                    isolation = r.U8();
                    TmName(r);
                    Begin(w, isolation);
                }
                break;
            default:
                throw new NotSupportedException("Distributed transactions are not supported by the SQL Server stand-in.");
        }
        w.Done(Done, 0);
    }
}
