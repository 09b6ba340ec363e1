// Stand-in for SQL Server, used because SQL Server cannot be had here.
// TDS 7.4 wire layer: packets, token writer, and the codecs between TDS types and .NET values.
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

sealed class Message
{
    public byte Type, Status;
    public byte[] Data;
}

static class Packets
{
    static bool ReadExact(Stream s, byte[] buf, int n)
    {
        for (int off = 0; off < n;)
        {
            int k = s.Read(buf, off, n - off);
            if (k <= 0) return false;
            off += k;
        }
        return true;
    }

    // Reads one message (every packet up to the one with the end-of-message bit); null at end of stream.
    public static Message Read(Stream s)
    {
        var hdr = new byte[8];
        var body = new MemoryStream();
        Message m = null;
        while (true)
        {
            if (!ReadExact(s, hdr, 8)) return null;
            int len = (hdr[2] << 8) | hdr[3];
            if (len < 8) return null;
            var buf = new byte[len - 8];
            if (!ReadExact(s, buf, buf.Length)) return null;
            m ??= new Message { Type = hdr[0], Status = hdr[1] };
            body.Write(buf);
            if ((hdr[1] & 1) != 0) break;
        }
        m.Data = body.ToArray();
        return m;
    }

    // Writes a message as tabular-result packets of at most packetSize bytes.
    public static void Write(Stream s, byte[] data, int packetSize)
    {
        int max = packetSize - 8, off = 0;
        byte id = 1;
        do
        {
            int n = Math.Min(max, data.Length - off);
            var pkt = new byte[n + 8];
            pkt[0] = 0x04;
            pkt[1] = (byte)(off + n >= data.Length ? 1 : 0);
            pkt[2] = (byte)((n + 8) >> 8);
            pkt[3] = (byte)(n + 8);
            // The SPID bytes of each packet header stay zero, where SQL Server puts the session
            // id.
            pkt[6] = id++;
            Buffer.BlockCopy(data, off, pkt, 8, n);
            s.Write(pkt);
            off += n;
        } while (off < data.Length);
        s.Flush();
    }
}

/// <summary>Builds a token stream in memory.</summary>
sealed class TdsWriter
{
    public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
    readonly MemoryStream ms = new();
    long lastDone = -1;

    /// <summary>
    /// Every string column and value uses this one collation, unlike SQL Server, where each column
    /// carries its own.
    /// </summary>
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
    public static readonly Encoding Ansi = Encoding.GetEncoding(1252);

    public long Length => ms.Length;
    public void U8(int v) => ms.WriteByte((byte)v);
    public void U16(int v) { U8(v); U8(v >> 8); }
    public void I32(int v) { U16(v); U16(v >> 16); }
    public void I64(long v) { I32((int)v); I32((int)(v >> 32)); }
    public void Bytes(byte[] b) => ms.Write(b);
    public void BVarChar(string s) { s ??= ""; if (s.Length > 255) s = s[..255]; U8(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { s ??= ""; U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    public void Done(byte token, int status, int curCmd = 0, long count = 0)
    {
        U8(token);
        lastDone = ms.Length;
        U16(status | DoneMore); U16(curCmd); I64(count);
    }

    public void Error(string message, int number = 50000, byte cls = 16, byte state = 1, byte token = 0xAA)
    {
        var body = new TdsWriter();
        body.I32(number); body.U8(state); body.U8(cls);
        body.UsVarChar(message); body.BVarChar("MERCURY"); body.BVarChar(""); body.I32(1);
        U8(token); U16((int)body.Length); Bytes(body.ToArray(false));
    }

    public void EnvChange(byte type, string newValue, string oldValue)
    {
        var body = new TdsWriter();
        body.U8(type); body.BVarChar(newValue); body.BVarChar(oldValue);
        U8(0xE3); U16((int)body.Length); Bytes(body.ToArray(false));
    }

    public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
    {
        U8(0xE3); U16(3 + newValue.Length + oldValue.Length);
        U8(type); U8(newValue.Length); Bytes(newValue); U8(oldValue.Length); Bytes(oldValue);
    }

    public void ColMetaData(IList<ColType> cols, IList<string> names)
    {
        U8(0x81); U16(cols.Count);
        for (int i = 0; i < cols.Count; i++)
        {
            // Each column is reported nullable with user type 0, even when the PostgreSQL column
            // is NOT NULL; SQL Server reports the real nullability and updatability.
            I32(0); U16(0x0009); // user type; flags: nullable, updatability unknown
            cols[i].WriteInfo(this);
            BVarChar(names[i]);
        }
    }

    public void Row(IList<ColType> cols, object[] values)
    {
        U8(0xD1);
        for (int i = 0; i < cols.Count; i++) cols[i].WriteValue(this, values[i]);
    }

    public void ReturnValue(int ordinal, string name, ColType type, object value)
    {
        U8(0xAC); U16(ordinal); BVarChar(name); U8(0x01); I32(0); U16(0x0009);
        type.WriteInfo(this);
        type.WriteValue(this, value);
    }

    /// <summary>The token stream; the last DONE of the message loses its "more" bit.</summary>
    public byte[] ToArray(bool final = true)
    {
        var a = ms.ToArray();
        if (final && lastDone >= 0 && lastDone + 12 == a.Length) a[lastDone] &= 0xFE;
        return a;
    }
}

enum Kind { Int, Bit, Dec, Money, Flt, DateTime, NVarChar, VarBinary, Guid }

/// <summary>The TDS type of a result column or returned parameter, with its value encoder.</summary>
sealed class ColType
{
    public Kind Kind;
    public int Len;
    public byte Prec = 38, Scale;
    public bool Plp;
    static readonly DateTime Epoch1900 = new(1900, 1, 1);

    public ColType(Kind kind, int len = 0) { Kind = kind; Len = len; }

    public void WriteInfo(TdsWriter w)
    {
        switch (Kind)
        {
            case Kind.Int: w.U8(0x26); w.U8(Len); break;
            case Kind.Bit: w.U8(0x68); w.U8(1); break;
            case Kind.Dec: w.U8(0x6A); w.U8(17); w.U8(Prec); w.U8(Scale); break;
            case Kind.Money: w.U8(0x6E); w.U8(8); break;
            case Kind.Flt: w.U8(0x6D); w.U8(Len); break;
            case Kind.DateTime: w.U8(0x6F); w.U8(8); break;
            // Non-PLP strings and binaries always declare the maximum length of 8000 bytes, not
            // the column's declared size as SQL Server would.
            case Kind.NVarChar: w.U8(0xE7); w.U16(Plp ? 0xFFFF : 8000); w.Bytes(TdsWriter.Collation); break;
            case Kind.VarBinary: w.U8(0xA5); w.U16(Plp ? 0xFFFF : 8000); break;
            case Kind.Guid: w.U8(0x24); w.U8(16); break;
        }
    }

    public void WriteValue(TdsWriter w, object v)
    {
        bool isNull = v == null || v is DBNull;
        if (Kind is Kind.NVarChar or Kind.VarBinary)
        {
            byte[] b = isNull ? null : Kind == Kind.NVarChar ? Encoding.Unicode.GetBytes(Str(v)) : (byte[])v;
            if (!Plp) { if (b == null) w.U16(0xFFFF); else { w.U16(b.Length); w.Bytes(b); } return; }
            if (b == null) { w.I64(-1); return; }
            w.I64(b.Length);
            if (b.Length > 0) { w.I32(b.Length); w.Bytes(b); }
            w.I32(0);
            return;
        }
        if (isNull) { w.U8(0); return; }
        switch (Kind)
        {
            case Kind.Int:
                long l = Convert.ToInt64(v);
                w.U8(Len);
                for (int i = 0; i < Len; i++) w.U8((int)(l >> (8 * i)));
                break;
            case Kind.Bit: w.U8(1); w.U8(Convert.ToBoolean(v) ? 1 : 0); break;
            case Kind.Dec:
                decimal d = Math.Round(Convert.ToDecimal(v), Math.Min((int)Scale, 28));
                int[] bits = decimal.GetBits(d);
                var mant = (new BigInteger((uint)bits[2]) << 64) | (new BigInteger((uint)bits[1]) << 32) | (uint)bits[0];
                mant *= BigInteger.Pow(10, Scale - ((bits[3] >> 16) & 0xFF));
                var mb = mant.ToByteArray(isUnsigned: true, isBigEndian: false);
                w.U8(17); w.U8(d < 0 ? 0 : 1);
                for (int i = 0; i < 16; i++) w.U8(i < mb.Length ? mb[i] : 0);
                break;
            case Kind.Money:
                long m = (long)Math.Round(Convert.ToDecimal(v) * 10000m);
                w.U8(8); w.I32((int)(m >> 32)); w.I32((int)m);
                break;
            case Kind.Flt:
                w.U8(Len);
                if (Len == 4) w.Bytes(BitConverter.GetBytes(Convert.ToSingle(v)));
                else w.Bytes(BitConverter.GetBytes(Convert.ToDouble(v)));
                break;
            case Kind.DateTime:
                DateTime dt = v switch
                {
                    DateTime x => x.Kind == DateTimeKind.Utc ? x.ToLocalTime() : x,
                    DateOnly x => x.ToDateTime(TimeOnly.MinValue),
                    DateTimeOffset x => x.LocalDateTime,
                    _ => Convert.ToDateTime(v)
                };
                int days = (dt.Date - Epoch1900).Days;
                long ticks = (long)Math.Round((dt - dt.Date).Ticks / (TimeSpan.TicksPerSecond / 300.0));
                if (ticks >= 300L * 86400) { days++; ticks = 0; }
                w.U8(8); w.I32(days); w.I32((int)ticks);
                break;
            case Kind.Guid:
                w.U8(16); w.Bytes((v is Guid g ? g : Guid.Parse(Str(v))).ToByteArray());
                break;
        }
    }

    public static string Str(object v) => v switch
    {
        string s => s,
        DateTime d => d.ToString(d.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss.FFFFFFF"),
        bool b => b ? "1" : "0",
        byte[] b => "0x" + Convert.ToHexString(b),
        System.Collections.IEnumerable e => "{" + string.Join(",", e.Cast<object>().Select(Str)) + "}",
        IFormattable f => f.ToString(null, System.Globalization.CultureInfo.InvariantCulture),
        _ => v.ToString()
    };
}

/// <summary>Reads the request side: headers, TYPE_INFO and parameter values.</summary>
sealed class TdsReader
{
    readonly byte[] d;
    public int Pos;
    public TdsReader(byte[] data, int pos = 0) { d = data; Pos = pos; }
    public bool End => Pos >= d.Length;
    public byte Peek => d[Pos];
    public int U8() => d[Pos++];
    public int U16() { int v = d[Pos] | (d[Pos + 1] << 8); Pos += 2; return v; }
    public int I32() { int v = BitConverter.ToInt32(d, Pos); Pos += 4; return v; }
    public long I64() { long v = BitConverter.ToInt64(d, Pos); Pos += 8; return v; }
    public byte[] Bytes(int n) { var b = d.AsSpan(Pos, n).ToArray(); Pos += n; return b; }
    public string Chars(int n) { var s = Encoding.Unicode.GetString(d, Pos, n * 2); Pos += n * 2; return s; }
    public string BVarChar() => Chars(U8());
    public string UsVarChar() => Chars(U16());
    public void SkipAllHeaders() { if (d.Length >= 4) Pos += BitConverter.ToInt32(d, 0); }

    public sealed class TypeInfo
    {
        public byte Type;
        public int Len;
        public byte Prec, Scale;
        public bool Plp;

        // The type a returned value is sent back as, after the type the client declared.
        public ColType ToColType() => Type switch
        {
            0x26 or 0x30 or 0x34 or 0x38 or 0x7F => new ColType(Kind.Int, Type switch { 0x30 => 1, 0x34 => 2, 0x38 => 4, 0x7F => 8, _ => Len }),
            0x68 or 0x32 => new ColType(Kind.Bit),
            0x6A or 0x6C or 0x37 or 0x3F => new ColType(Kind.Dec) { Prec = Prec == 0 ? (byte)38 : Prec, Scale = Scale },
            0x6E or 0x3C or 0x7A => new ColType(Kind.Money),
            0x6D or 0x3B or 0x3E => new ColType(Kind.Flt, Type == 0x3B || Len == 4 ? 4 : 8),
            0x6F or 0x3A or 0x3D => new ColType(Kind.DateTime),
            0xA5 or 0xAD or 0x22 or 0x25 or 0x2D => new ColType(Kind.VarBinary) { Plp = Plp || Type == 0x22 },
            _ => new ColType(Kind.NVarChar) { Plp = Plp || Type is 0x23 or 0x63 },
        };
    }

    static int FixedLen(byte t) => t switch
    {
        0x1F => 0, 0x30 or 0x32 => 1, 0x34 => 2, 0x38 or 0x3A or 0x3B or 0x7A => 4,
        0x3C or 0x3D or 0x3E or 0x7F => 8, _ => -1
    };

    public TypeInfo ReadTypeInfo()
    {
        var t = new TypeInfo { Type = (byte)U8() };
        if (FixedLen(t.Type) >= 0) { t.Len = FixedLen(t.Type); return t; }
        switch (t.Type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x25: case 0x2D: case 0x2F: case 0x27:
                t.Len = U8(); break;
            case 0x6A: case 0x6C: case 0x37: case 0x3F:
                t.Len = U8(); t.Prec = (byte)U8(); t.Scale = (byte)U8(); break;
            case 0xA5: case 0xAD: t.Len = U16(); t.Plp = t.Len == 0xFFFF; break;
            case 0xA7: case 0xAF: case 0xE7: case 0xEF:
                t.Len = U16(); t.Plp = t.Len == 0xFFFF; Pos += 5; break;
            case 0x22: t.Len = I32(); break;
            case 0x23: case 0x63: t.Len = I32(); Pos += 5; break;
            // Parameter types not listed here, including date, time, datetime2, datetimeoffset,
            // xml, sql_variant and table-valued parameters, throw, though SQL Server accepts them.
            default: throw new NotSupportedException($"TDS parameter type 0x{t.Type:X2} is not supported by the SQL Server stand-in.");
        }
        return t;
    }

    public object ReadValue(TypeInfo t)
    {
        byte[] raw;
        if (t.Plp)
        {
            long total = I64();
            if (total == -1) return DBNull.Value;
            var ms = new MemoryStream();
            for (int n; (n = I32()) != 0; Pos += n) ms.Write(d, Pos, n);
            raw = ms.ToArray();
        }
        else if (FixedLen(t.Type) >= 0) raw = FixedLen(t.Type) == 0 ? null : Bytes(FixedLen(t.Type));
        else if (t.Type is 0xA5 or 0xAD or 0xA7 or 0xAF or 0xE7 or 0xEF)
        {
            int n = U16();
            raw = n == 0xFFFF ? null : Bytes(n);
        }
        else if (t.Type is 0x22 or 0x23 or 0x63)
        {
            int n = I32();
            raw = n == -1 ? null : Bytes(n);
        }
        else
        {
            int n = U8();
            raw = n == 0 ? null : Bytes(n);
        }
        if (raw == null) return DBNull.Value;
        return Decode(t, raw);
    }

    static object Decode(TypeInfo t, byte[] b)
    {
        switch (t.Type)
        {
            case 0x26: case 0x30: case 0x34: case 0x38: case 0x7F:
                return b.Length switch { 1 => (short)b[0], 2 => BitConverter.ToInt16(b), 4 => BitConverter.ToInt32(b), _ => (object)BitConverter.ToInt64(b) };
            case 0x68: case 0x32: return b[0] != 0;
            case 0x6D: case 0x3B: case 0x3E:
                return b.Length == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b);
            case 0x6E: case 0x3C: case 0x7A:
                return b.Length == 4 ? BitConverter.ToInt32(b) / 10000m : (((long)BitConverter.ToInt32(b, 0) << 32) | BitConverter.ToUInt32(b, 4)) / 10000m;
            case 0x6A: case 0x6C: case 0x37: case 0x3F:
                var mag = new BigInteger(b.AsSpan(1), isUnsigned: true);
                if (b[0] == 0) mag = -mag;
                if (BigInteger.Abs(mag) < (BigInteger.One << 96))
                {
                    var abs = BigInteger.Abs(mag);
                    return new decimal((int)(uint)(abs & uint.MaxValue), (int)(uint)((abs >> 32) & uint.MaxValue),
                                       (int)(uint)((abs >> 64) & uint.MaxValue), mag.Sign < 0, t.Scale);
                }
                return (decimal)((double)mag / Math.Pow(10, t.Scale));
            case 0x6F: case 0x3A: case 0x3D:
                if (b.Length == 4)
                    return new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2));
                return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, 0))
                    .AddTicks((long)Math.Round(BitConverter.ToUInt32(b, 4) * (TimeSpan.TicksPerSecond / 300.0)));
            case 0xE7: case 0xEF: case 0x63: return Encoding.Unicode.GetString(b);
            // Non-Unicode strings are always decoded as code page 1252, ignoring the collation the
            // client sent, which SQL Server would honor.
            case 0xA7: case 0xAF: case 0x23: return TdsWriter.Ansi.GetString(b);
            default: return b; // binary types
        }
    }
}
