// Stands in for SQL Server: maps SQL Server column types and values onto SQLite's stored values and back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    internal static class SqlValues
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static readonly Regex TypeRx = new Regex(@"^\s*([a-z0-9 ]+?)\s*(?:\(\s*(-?\d+)\s*(?:,\s*(\d+)\s*)?\))?\s*$");

        // Dates are stored as sortable text, GUIDs as upper-case text (as CONVERT(nvarchar, uniqueidentifier) shows them).
        public static string FormatDate(DateTime d) { return d.ToString("yyyy-MM-dd HH:mm:ss.fffffff", Inv); }
        /// <summary>GETDATE(): now in datetime's 1/300 s steps, so a value read back and sent again compares equal.</summary>
        public static string Now()
        {
            var now = DateTime.Now;
            long units = (long)Math.Round(now.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
            return FormatDate(now.Date.AddTicks((long)Math.Round(units * (TimeSpan.TicksPerSecond / 300.0))));
        }

        public static string FormatGuid(Guid g) { return g.ToString("D").ToUpperInvariant(); }

        /// <summary>value LIKE pattern as SQL Server matches it: % and _ as wildcards, [...] and [^...] as one character of a set, case-insensitive.</summary>
        public static long? Like(string pattern, string value)
        {
            if (pattern == null || value == null) return null;
            var rx = new StringBuilder("^");
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                int close = c == '[' ? pattern.IndexOf(']', i + 2) : -1;
                if (c == '%') rx.Append(".*");
                else if (c == '_') rx.Append('.');
                else if (close > 0)
                {
                    string set = pattern.Substring(i + 1, close - i - 1);
                    bool not = set.StartsWith("^");
                    rx.Append(not ? "[^" : "[").Append(Regex.Escape(not ? set.Substring(1) : set)).Append(']');
                    i = close;
                }
                else rx.Append(Regex.Escape(c.ToString()));
            }
            return Regex.IsMatch(value, rx.Append('$').ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline) ? 1 : 0;
        }

        public static long? DatePart(string part, string date)
        {
            DateTime d;
            if (date == null || !DateTime.TryParse(date, Inv, DateTimeStyles.None, out d)) return null;
            switch ((part ?? "").ToLowerInvariant())
            {
                case "yy": case "yyyy": case "year": return d.Year;
                case "qq": case "q": case "quarter": return (d.Month - 1) / 3 + 1;
                case "mm": case "m": case "month": return d.Month;
                case "dy": case "y": case "dayofyear": return d.DayOfYear;
                case "dd": case "d": case "day": return d.Day;
                case "dw": case "weekday": return (int)d.DayOfWeek + 1;
                case "hh": case "hour": return d.Hour;
                case "mi": case "n": case "minute": return d.Minute;
                case "ss": case "s": case "second": return d.Second;
                case "ms": case "millisecond": return d.Millisecond;
                default: return null;
            }
        }

        /// <summary>Sets the TDS type from a declared SQL Server type; an unknown/absent type is left to <see cref="Fit"/>.</summary>
        public static void Declare(TdsColumn c, string decl)
        {
            c.Length = 0;
            var m = TypeRx.Match((decl ?? "").Replace("[", "").Replace("]", "").ToLowerInvariant());
            if (!m.Success) return;
            int n1 = m.Groups[2].Success ? int.Parse(m.Groups[2].Value, Inv) : 0;
            switch (m.Groups[1].Value)
            {
                case "bit": c.Type = TdsType.Bit; break;
                case "tinyint": c.Type = TdsType.TinyInt; break;
                case "smallint": c.Type = TdsType.SmallInt; break;
                case "int": case "integer": c.Type = TdsType.Int; break;
                case "bigint": c.Type = TdsType.BigInt; break;
                case "real": c.Type = TdsType.Real; break;
                case "float": case "double": case "double precision": c.Type = TdsType.Float; break;
                case "decimal": case "numeric":
                    c.Type = TdsType.Decimal;
                    c.Precision = (byte)(m.Groups[2].Success ? n1 : 18);
                    c.Scale = (byte)(m.Groups[3].Success ? int.Parse(m.Groups[3].Value, Inv) : 0);
                    break;
                case "money": case "smallmoney": c.Type = TdsType.Money; break;
                case "datetime": case "smalldatetime": c.Type = TdsType.DateTime; break;
                case "datetime2": case "datetimeoffset": c.Type = TdsType.DateTime2; break;
                case "date": c.Type = TdsType.Date; break;
                case "uniqueidentifier": c.Type = TdsType.Guid; break;
                case "varchar": case "nvarchar": case "char": case "nchar": c.Type = TdsType.NVarChar; c.Length = m.Groups[2].Success ? n1 : 1; break;
                case "text": case "ntext": case "xml": case "time": c.Type = TdsType.NVarChar; c.Length = -1; break;
                case "varbinary": case "binary": c.Type = TdsType.VarBinary; c.Length = m.Groups[2].Success ? n1 : 1; break;
                case "image": c.Type = TdsType.VarBinary; c.Length = -1; break;
                case "rowversion": case "timestamp": c.Type = TdsType.VarBinary; c.Length = 8; break;
                default: return;
            }
            c.Declared = true;
        }

        /// <summary>
        /// Gives an undeclared column (expression) the type its values have, widens a declared length the stored
        /// values exceed (SQLite does not enforce it), and converts the values of column <paramref name="i"/>.
        /// </summary>
        public static void Fit(TdsColumn c, List<object[]> rows, int i)
        {
            if (!c.Declared)
            {
                bool anyLong = false, anyReal = false, anyText = false, anyBlob = false, big = false;
                foreach (var row in rows)
                {
                    var v = row[i];
                    if (v is long) { anyLong = true; big |= (long)v > int.MaxValue || (long)v < int.MinValue; }
                    else if (v is double) anyReal = true;
                    else if (v is string) anyText = true;
                    else if (v is byte[]) anyBlob = true;
                }
                if (anyBlob) { c.Type = TdsType.VarBinary; c.Length = -1; }
                else if (anyText || (!anyLong && !anyReal)) { c.Type = TdsType.NVarChar; c.Length = 1; }
                else if (anyReal) c.Type = TdsType.Float;
                else c.Type = big ? TdsType.BigInt : TdsType.Int;
            }
            foreach (var row in rows)
            {
                row[i] = ToClr(row[i], c);
                if (row[i] == null) c.Nullable = true;
                if (c.Length > 0 && row[i] != null)
                {
                    int len = row[i] is string ? ((string)row[i]).Length : row[i] is byte[] ? ((byte[])row[i]).Length : 0;
                    if (len > c.Length) c.Length = len > (c.Type == TdsType.NVarChar ? 4000 : 8000) ? -1 : len;
                }
            }
        }

        private static object ToClr(object v, TdsColumn c)
        {
            if (v == null || v is DBNull) return null;
            switch (c.Type)
            {
                case TdsType.Bit:
                    var s = v as string;
                    return s != null ? s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) : Convert.ToDouble(v, Inv) != 0;
                case TdsType.TinyInt: case TdsType.SmallInt: case TdsType.Int: case TdsType.BigInt:
                    return v is string ? (object)long.Parse((string)v, Inv) : Convert.ToInt64(v, Inv);
                case TdsType.Real: case TdsType.Float:
                    return Convert.ToDouble(v, Inv);
                case TdsType.Decimal: case TdsType.Money:
                    return Convert.ToDecimal(v, Inv);
                case TdsType.DateTime: case TdsType.DateTime2: case TdsType.Date:
                    DateTime d;
                    return v is string && DateTime.TryParse((string)v, Inv, DateTimeStyles.None, out d) ? (object)d : null;
                case TdsType.Guid:
                    return v is byte[] ? new Guid((byte[])v) : new Guid(Convert.ToString(v, Inv));
                case TdsType.NVarChar:
                    return v is byte[] ? Encoding.UTF8.GetString((byte[])v) : v is double ? ((double)v).ToString("R", Inv) : Convert.ToString(v, Inv);
                default:
                    return v is byte[] ? v : Encoding.UTF8.GetBytes(Convert.ToString(v, Inv));
            }
        }
    }
}
