// Stands in for SQL Server: writes the TDS response tokens (MS-TDS 2.2.7) a SqlClient reads.
using System;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>Column type sent in COLMETADATA; values of ROW are written to match it.</summary>
    internal enum TdsType { Bit, TinyInt, SmallInt, Int, BigInt, Real, Float, Decimal, Money, DateTime, DateTime2, Date, Guid, NVarChar, VarBinary }

    internal sealed class TdsColumn
    {
        public string Name;
        public TdsType Type;
        public int Length;            // characters (NVarChar) or bytes (VarBinary); -1 = MAX
        public byte Precision = 18, Scale;
        public bool Declared, Nullable = true, Key, ReadWrite, Identity;
        public int Table;             // 1-based index into TABNAME, 0 = expression
        public string BaseName;
    }

    internal sealed class TdsWriter
    {
        /// <summary>
        /// Every nvarchar column is described with this one collation, whereas SQL Server sends
        /// each column's own collation.
        /// </summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1_General_CI_AS (LCID 1033)
        private static readonly DateTime Day1900 = new DateTime(1900, 1, 1);

        private readonly MemoryStream _ms = new MemoryStream();
        private readonly BinaryWriter _w;

        public TdsWriter() { _w = new BinaryWriter(_ms, Encoding.Unicode); }

        public bool IsEmpty { get { return _ms.Length == 0; } }

        public byte[] Take()
        {
            var data = _ms.ToArray();
            _ms.SetLength(0);
            return data;
        }

        public void Raw(byte[] data) { _w.Write(data); }

        private void BVarChar(string s) { s = s ?? ""; _w.Write((byte)s.Length); _w.Write(Encoding.Unicode.GetBytes(s)); }
        private void UsVarChar(string s) { s = s ?? ""; _w.Write((ushort)s.Length); _w.Write(Encoding.Unicode.GetBytes(s)); }

        // Writes a token with a USHORT length in front of its body.
        private void Sized(byte token, Action<BinaryWriter> body)
        {
            var inner = new MemoryStream();
            body(new BinaryWriter(inner, Encoding.Unicode));
            _w.Write(token);
            _w.Write((ushort)inner.Length);
            _w.Write(inner.ToArray());
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            Sized(0xE3, w =>
            {
                w.Write(type);
                foreach (var s in new[] { newValue, oldValue }) { w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }
            });
        }

        public void EnvChangeBytes(byte type, byte[] newValue, byte[] oldValue)
        {
            Sized(0xE3, w =>
            {
                w.Write(type);
                w.Write((byte)newValue.Length); w.Write(newValue);
                w.Write((byte)oldValue.Length); w.Write(oldValue);
            });
        }

        public void LoginAck(uint tdsVersion, byte major, byte minor, ushort build)
        {
            Sized(0xAD, w =>
            {
                w.Write((byte)1);
                w.Write(new[] { (byte)(tdsVersion >> 24), (byte)(tdsVersion >> 16), (byte)(tdsVersion >> 8), (byte)tdsVersion });
                const string prog = "Microsoft SQL Server";
                w.Write((byte)prog.Length); w.Write(Encoding.Unicode.GetBytes(prog));
                w.Write(major); w.Write(minor); w.Write((byte)(build >> 8)); w.Write((byte)build);
            });
        }

        public void Message(bool error, int number, byte cls, string text)
        {
            Sized(error ? (byte)0xAA : (byte)0xAB, w =>
            {
                w.Write(number); w.Write((byte)1); w.Write(cls);
                w.Write((ushort)text.Length); w.Write(Encoding.Unicode.GetBytes(text));
                string server = Environment.MachineName;
                w.Write((byte)server.Length); w.Write(Encoding.Unicode.GetBytes(server));
                // The procedure name is always empty and the line number always 1, whereas SQL
                // Server reports the procedure and line where the message arose.
                w.Write((byte)0);
                w.Write(1);
            });
        }

        /// <summary>DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF).</summary>
        public void Done(byte token, ushort status, ushort curCmd, long rows)
        {
            _w.Write(token); _w.Write(status); _w.Write(curCmd); _w.Write(rows);
        }

        public void ReturnStatus(int value) { _w.Write((byte)0x79); _w.Write(value); }

        public void ColMetadata(TdsColumn[] cols)
        {
            _w.Write((byte)0x81);
            _w.Write((ushort)cols.Length);
            foreach (var c in cols)
            {
                _w.Write(0u);
                _w.Write((ushort)((c.Nullable ? 0x01 : 0) | (c.ReadWrite ? 0x08 : 0) | (c.Identity ? 0x10 : 0)));
                if (Fixed(c)) { _w.Write(FixedTypes[(int)c.Type]); BVarChar(c.Name); continue; }
                switch (c.Type)
                {
                    case TdsType.Bit: _w.Write((byte)0x68); _w.Write((byte)1); break;
                    case TdsType.TinyInt: _w.Write((byte)0x26); _w.Write((byte)1); break;
                    case TdsType.SmallInt: _w.Write((byte)0x26); _w.Write((byte)2); break;
                    case TdsType.Int: _w.Write((byte)0x26); _w.Write((byte)4); break;
                    case TdsType.BigInt: _w.Write((byte)0x26); _w.Write((byte)8); break;
                    case TdsType.Real: _w.Write((byte)0x6D); _w.Write((byte)4); break;
                    case TdsType.Float: _w.Write((byte)0x6D); _w.Write((byte)8); break;
                    // Decimal columns always use the 17-byte form, where SQL Server picks 5, 9, 13
                    // or 17 bytes by precision.
                    case TdsType.Decimal: _w.Write((byte)0x6A); _w.Write((byte)17); _w.Write(c.Precision); _w.Write(c.Scale); break;
                    case TdsType.Money: _w.Write((byte)0x6E); _w.Write((byte)8); break;
                    case TdsType.DateTime: _w.Write((byte)0x6F); _w.Write((byte)8); break;
                    // DATETIME2 columns always go out with scale 7, the five-byte time form,
                    // whatever scale the column was declared with; SQL Server uses the declared
                    // scale.
                    case TdsType.DateTime2: _w.Write((byte)0x2A); _w.Write((byte)7); break;
                    case TdsType.Date: _w.Write((byte)0x28); break;
                    case TdsType.Guid: _w.Write((byte)0x24); _w.Write((byte)16); break;
                    case TdsType.NVarChar:
                        _w.Write((byte)0xE7);
                        _w.Write(c.Length < 0 || c.Length > 4000 ? (ushort)0xFFFF : (ushort)(Math.Max(c.Length, 1) * 2));
                        _w.Write(Collation);
                        break;
                    case TdsType.VarBinary:
                        _w.Write((byte)0xA5);
                        _w.Write(c.Length < 0 || c.Length > 8000 ? (ushort)0xFFFF : (ushort)Math.Max(c.Length, 1));
                        break;
                }
                BVarChar(c.Name);
            }
        }

        /// <summary>TABNAME and COLINFO, sent for FOR BROWSE / NO_BROWSETABLE (CommandBehavior.KeyInfo).</summary>
        public void BrowseInfo(string[] tables, TdsColumn[] cols)
        {
            Sized(0xA4, w =>
            {
                foreach (var t in tables) { w.Write((byte)1); w.Write((ushort)t.Length); w.Write(Encoding.Unicode.GetBytes(t)); }
            });
            Sized(0xA5, w =>
            {
                for (int i = 0; i < cols.Length; i++)
                {
                    var c = cols[i];
                    bool renamed = c.Table > 0 && c.BaseName != null && c.BaseName != c.Name;
                    w.Write((byte)(i + 1));
                    w.Write((byte)c.Table);
                    w.Write((byte)((c.Table == 0 ? 0x04 : 0) | (c.Key ? 0x08 : 0) | (renamed ? 0x20 : 0)));
                    if (renamed) { w.Write((byte)c.BaseName.Length); w.Write(Encoding.Unicode.GetBytes(c.BaseName)); }
                }
            });
        }

        public void Row(TdsColumn[] cols, object[] values)
        {
            _w.Write((byte)0xD1);
            for (int i = 0; i < cols.Length; i++) Value(cols[i], values[i]);
        }

        // SqlClient reads a NOT NULL column of these types as the fixed-length type (INT8, BIT, FLT8, DATETIME, ...).
        private static readonly byte[] FixedTypes = { 0x32, 0x30, 0x34, 0x38, 0x7F, 0x3B, 0x3E, 0, 0x3C, 0x3D };

        private static bool Fixed(TdsColumn c) { return !c.Nullable && (int)c.Type < FixedTypes.Length && FixedTypes[(int)c.Type] != 0; }

        private void Value(TdsColumn c, object v)
        {
            bool isNull = v == null || v is DBNull;
            if (Fixed(c) && !isNull)
            {
                var ms = (MemoryStream)_w.BaseStream;
                long at = ms.Position;
                Value(new TdsColumn { Type = c.Type }, v);
                byte[] buf = ms.GetBuffer();
                Buffer.BlockCopy(buf, (int)at + 1, buf, (int)at, (int)(ms.Position - at - 1)); // drop the length byte
                ms.SetLength(ms.Position - 1);
                return;
            }
            switch (c.Type)
            {
                case TdsType.Bit: if (isNull) _w.Write((byte)0); else { _w.Write((byte)1); _w.Write(Convert.ToBoolean(v) ? (byte)1 : (byte)0); } break;
                case TdsType.TinyInt: if (isNull) _w.Write((byte)0); else { _w.Write((byte)1); _w.Write(Convert.ToByte(v)); } break;
                case TdsType.SmallInt: if (isNull) _w.Write((byte)0); else { _w.Write((byte)2); _w.Write(Convert.ToInt16(v)); } break;
                case TdsType.Int: if (isNull) _w.Write((byte)0); else { _w.Write((byte)4); _w.Write(Convert.ToInt32(v)); } break;
                case TdsType.BigInt: if (isNull) _w.Write((byte)0); else { _w.Write((byte)8); _w.Write(Convert.ToInt64(v)); } break;
                case TdsType.Real: if (isNull) _w.Write((byte)0); else { _w.Write((byte)4); _w.Write(Convert.ToSingle(v)); } break;
                case TdsType.Float: if (isNull) _w.Write((byte)0); else { _w.Write((byte)8); _w.Write(Convert.ToDouble(v)); } break;
                case TdsType.Money:
                    if (isNull) { _w.Write((byte)0); break; }
                    long m = (long)Math.Round(Convert.ToDecimal(v) * 10000m);
                    _w.Write((byte)8); _w.Write((int)(m >> 32)); _w.Write((uint)m);
                    break;
                case TdsType.Decimal:
                    if (isNull) { _w.Write((byte)0); break; }
                    decimal d = Math.Round(Convert.ToDecimal(v), c.Scale);
                    decimal scaled = Math.Abs(d);
                    for (int s = 0; s < c.Scale; s++) scaled *= 10;
                    int[] bits = decimal.GetBits(decimal.Truncate(scaled));
                    _w.Write((byte)17); _w.Write(d < 0 ? (byte)0 : (byte)1);
                    _w.Write(bits[0]); _w.Write(bits[1]); _w.Write(bits[2]); _w.Write(0);
                    break;
                case TdsType.DateTime:
                    if (isNull) { _w.Write((byte)0); break; }
                    var dt = (DateTime)v;
                    _w.Write((byte)8);
                    _w.Write((int)(dt.Date - Day1900).TotalDays);
                    _w.Write((uint)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
                    break;
                case TdsType.DateTime2:
                case TdsType.Date:
                    if (isNull) { _w.Write((byte)0); break; }
                    var d2 = (DateTime)v;
                    _w.Write(c.Type == TdsType.Date ? (byte)3 : (byte)8);
                    if (c.Type == TdsType.DateTime2)
                    {
                        long t = d2.TimeOfDay.Ticks;
                        _w.Write((uint)t); _w.Write((byte)(t >> 32));
                    }
                    int days = (int)(d2.Date - DateTime.MinValue).TotalDays;
                    _w.Write((byte)days); _w.Write((byte)(days >> 8)); _w.Write((byte)(days >> 16));
                    break;
                case TdsType.Guid:
                    if (isNull) { _w.Write((byte)0); break; }
                    _w.Write((byte)16); _w.Write(((Guid)v).ToByteArray());
                    break;
                case TdsType.NVarChar:
                    Bytes(c.Length < 0 || c.Length > 4000, isNull ? null : Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)));
                    break;
                case TdsType.VarBinary:
                    Bytes(c.Length < 0 || c.Length > 8000, isNull ? null : (byte[])v);
                    break;
            }
        }

        // USHORT-prefixed bytes, or PLP (partially length-prefixed) for the MAX types.
        private void Bytes(bool plp, byte[] data)
        {
            if (!plp)
            {
                if (data == null) { _w.Write((ushort)0xFFFF); return; }
                _w.Write((ushort)data.Length); _w.Write(data);
                return;
            }
            if (data == null) { _w.Write(ulong.MaxValue); return; }
            _w.Write((ulong)data.Length);
            if (data.Length > 0) { _w.Write((uint)data.Length); _w.Write(data); }
            _w.Write(0u);
        }
    }
}
