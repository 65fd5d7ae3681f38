// Stands in for SQL Server: reads RPC parameters (TYPE_INFO and value) as SqlClient sends them.
using System;
using System.Text;

namespace SqlServerStandIn
{
    internal sealed class TdsReader
    {
        private static readonly DateTime Day1900 = new DateTime(1900, 1, 1);
        private readonly byte[] _b;
        private int _p;

        public TdsReader(byte[] data, int offset) { _b = data; _p = offset; }

        public bool End { get { return _p >= _b.Length; } }
        public byte Peek() { return _b[_p]; }
        public byte Byte() { return _b[_p++]; }
        public ushort UShort() { var v = BitConverter.ToUInt16(_b, _p); _p += 2; return v; }
        private int Int() { var v = BitConverter.ToInt32(_b, _p); _p += 4; return v; }
        private byte[] Take(int n) { var v = new byte[n]; Buffer.BlockCopy(_b, _p, v, 0, n); _p += n; return v; }
        public string Chars(int n) { var s = Encoding.Unicode.GetString(_b, _p, n * 2); _p += n * 2; return s; }
        public string BVarChar() { return Chars(Byte()); }

        private static long Le(byte[] b, int start, int count)
        {
            long v = 0;
            for (int i = count - 1; i >= 0; i--) v = (v << 8) | b[start + i];
            return v;
        }

        /// <summary>TYPE_INFO followed by the value; returns a CLR value (DBNull for NULL).</summary>
        public object TypedValue()
        {
            byte type = Byte();
            switch (type)
            {
                case 0x26: // INTN
                {
                    Byte();
                    int len = Byte();
                    if (len == 0) return DBNull.Value;
                    var v = Take(len);
                    switch (len) { case 1: return (long)v[0]; case 2: return (long)BitConverter.ToInt16(v, 0); case 4: return (long)BitConverter.ToInt32(v, 0); default: return BitConverter.ToInt64(v, 0); }
                }
                case 0x68: // BITN
                    Byte();
                    return Byte() == 0 ? (object)DBNull.Value : (long)Byte();
                case 0x6D: // FLTN
                {
                    Byte();
                    int len = Byte();
                    if (len == 0) return DBNull.Value;
                    var v = Take(len);
                    return len == 4 ? BitConverter.ToSingle(v, 0) : BitConverter.ToDouble(v, 0);
                }
                case 0x6A: case 0x6C: // DECIMALN, NUMERICN
                {
                    Byte(); Byte();
                    byte scale = Byte();
                    int len = Byte();
                    if (len == 0) return DBNull.Value;
                    var v = Take(len);
                    var d = new decimal((int)Le(v, 1, Math.Min(4, len - 1)), len > 5 ? (int)Le(v, 5, Math.Min(4, len - 5)) : 0,
                                        len > 9 ? (int)Le(v, 9, 4) : 0, v[0] == 0, scale);
                    // Decimal and numeric arguments come back as double here, so digits beyond
                    // double precision are lost, while SQL Server keeps the exact value.
                    return (double)d;
                }
                case 0x6E: // MONEYN
                {
                    Byte();
                    int len = Byte();
                    if (len == 0) return DBNull.Value;
                    var v = Take(len);
                    long raw = len == 4 ? BitConverter.ToInt32(v, 0) : ((long)BitConverter.ToInt32(v, 0) << 32) | BitConverter.ToUInt32(v, 4);
                    return (double)(raw / 10000m);
                }
                case 0x6F: // DATETIMN
                {
                    Byte();
                    int len = Byte();
                    if (len == 0) return DBNull.Value;
                    var v = Take(len);
                    if (len == 4) return SqlValues.FormatDate(Day1900.AddDays(BitConverter.ToUInt16(v, 0)).AddMinutes(BitConverter.ToUInt16(v, 2)));
                    return SqlValues.FormatDate(Day1900.AddDays(BitConverter.ToInt32(v, 0)).AddTicks((long)Math.Round(BitConverter.ToUInt32(v, 4) * (TimeSpan.TicksPerSecond / 300.0))));
                }
                case 0x28: case 0x29: case 0x2A: case 0x2B: // DATE, TIME, DATETIME2, DATETIMEOFFSET
                {
                    byte scale = type == 0x28 ? (byte)0 : Byte();
                    int len = Byte();
                    if (len == 0) return DBNull.Value;
                    var v = Take(len);
                    int timeLen = type == 0x28 ? 0 : (scale <= 2 ? 3 : scale <= 4 ? 4 : 5);
                    long ticks = Le(v, 0, timeLen);
                    for (int s = scale; s < 7; s++) ticks *= 10;
                    if (type == 0x29) return new TimeSpan(ticks).ToString();
                    var date = DateTime.MinValue.AddDays(Le(v, timeLen, 3)).AddTicks(ticks);
                    // The offset minutes are added to the UTC time and then dropped, so only the
                    // local time survives, whereas SQL Server keeps the offset with the value.
                    if (type == 0x2B) date = date.AddMinutes(BitConverter.ToInt16(v, timeLen + 3));
                    return SqlValues.FormatDate(date);
                }
                case 0x24: // GUID
                {
                    Byte();
                    int len = Byte();
                    return len == 0 ? (object)DBNull.Value : SqlValues.FormatGuid(new Guid(Take(16)));
                }
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: // NVARCHAR, NCHAR, BIGVARCHAR, BIGCHAR
                case 0xA5: case 0xAD: // BIGVARBINARY, BIGBINARY
                {
                    ushort max = UShort();
                    bool text = type != 0xA5 && type != 0xAD;
                    // The five collation bytes are skipped, so varchar and char data is always
                    // decoded as code page 1252, whereas SQL Server uses the code page of the
                    // collation it was sent.
                    if (text) Take(5);
                    byte[] data = max == 0xFFFF ? Plp() : Short();
                    if (data == null) return DBNull.Value;
                    if (!text) return data;
                    return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(data) : Encoding.GetEncoding(1252).GetString(data);
                }
                case 0x63: case 0x23: case 0x22: // NTEXT, TEXT, IMAGE
                {
                    Int();
                    if (type != 0x22) Take(5);
                    int len = Int();
                    if (len < 0) return DBNull.Value;
                    var data = Take(len);
                    if (type == 0x22) return data;
                    return type == 0x63 ? Encoding.Unicode.GetString(data) : Encoding.GetEncoding(1252).GetString(data);
                }
                default:
                    // Other parameter types, such as xml, sql_variant or table-valued parameters,
                    // end here with error 8016, while SQL Server accepts them.
                    throw new SqlError(8016, "The incoming tabular data stream (TDS) remote procedure call (RPC) protocol stream is incorrect. Type 0x" + type.ToString("X2") + " is not supported.");
            }
        }

        private byte[] Short()
        {
            ushort len = UShort();
            return len == 0xFFFF ? null : Take(len);
        }

        private byte[] Plp()
        {
            ulong total = BitConverter.ToUInt64(_b, _p);
            _p += 8;
            if (total == ulong.MaxValue) return null;
            var ms = new System.IO.MemoryStream();
            int chunk;
            while ((chunk = Int()) != 0) ms.Write(Take(chunk), 0, chunk);
            return ms.ToArray();
        }
    }
}
