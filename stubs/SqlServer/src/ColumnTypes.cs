// Stands in for SQL Server: finds the SQL Server type of a result column that SQLite reports without one.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn
{
    /// <summary>
    /// SQLite gives no declared type for expressions (CAST, CASE, literals) and takes a UNION's types from its
    /// last branch. EF's queries need the SQL Server type, so the select list is followed through subqueries and
    /// UNION branches down to a table column, a CAST(.. AS type) or a literal.
    /// </summary>
    internal sealed class ColumnTypes
    {
        private static readonly HashSet<string> ClauseEnd = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "WHERE", "GROUP", "ORDER", "HAVING", "LIMIT", "UNION", "EXCEPT", "INTERSECT", "OPTION" };

        /// <summary>
        /// SERVERPROPERTY is typed nvarchar(128) here, while SQL Server types it sql_variant.
        /// </summary>
        private static readonly Dictionary<string, string> Functions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "COUNT", "int" }, { "COUNT_BIG", "bigint" }, { "DATEPART", "int" }, { "LEN", "int" }, { "CHARINDEX", "int" }, { "DB_ID", "int" },
            { "GETDATE", "datetime" }, { "GETUTCDATE", "datetime" }, { "SYSDATETIME", "datetime2" }, { "NEWID", "uniqueidentifier" },
            { "DB_NAME", "nvarchar(128)" }, { "SERVERPROPERTY", "nvarchar(128)" }
        };

        private readonly List<Tok> _t;
        private readonly Func<string, string, string> _tableColumnType;

        public ColumnTypes(List<Tok> tokens, Func<string, string, string> tableColumnType)
        {
            _t = tokens;
            _tableColumnType = tableColumnType;
        }

        /// <summary>Type of the result column at <paramref name="index"/> of the whole statement, or null.</summary>
        public string Of(int index)
        {
            int start = _t.FindIndex(x => x.Is("SELECT"));
            // A statement that starts with WITH gets null here, though SQL Server types a common
            // table expression's columns.
            if (start < 0 || _t[0].Is("WITH")) return null;
            try { return Query(start, _t.Count, index, null, 0); }
            catch (ArgumentException) { return null; } // a form this reading does not know: the values decide
            catch (IndexOutOfRangeException) { return null; }
        }

        // A (compound) query in [from, to): the first branch that knows the column's type decides.
        private string Query(int from, int to, int index, string name, int depth)
        {
            if (depth > 20) return null;
            // The first branch with a known type decides here, whereas SQL Server gives a UNION
            // column the type of highest precedence across all branches.
            foreach (var branch in Branches(from, to))
            {
                string type = Branch(branch.Item1, branch.Item2, index, name, depth);
                if (type != null) return type;
            }
            return null;
        }

        private IEnumerable<Tuple<int, int>> Branches(int from, int to)
        {
            int depth = 0, start = from;
            for (int i = from; i < to; i++)
            {
                if (_t[i].Is("(")) depth++;
                if (_t[i].Is(")")) depth--;
                if (depth == 0 && (_t[i].Is("UNION") || _t[i].Is("EXCEPT") || _t[i].Is("INTERSECT")))
                {
                    yield return Tuple.Create(start, i);
                    start = i + 1 < to && _t[i + 1].Is("ALL") ? i + 2 : i + 1;
                }
            }
            yield return Tuple.Create(start, to);
        }

        private string Branch(int from, int to, int index, string name, int depth)
        {
            // A branch in parentheses gives null here, though SQL Server types it.
            if (!_t[from].Is("SELECT")) return null;
            int i = from + 1;
            if (_t[i].Is("DISTINCT") || _t[i].Is("ALL")) i++;
            if (_t[i].Is("TOP")) i = _t[i + 1].Is("(") ? SqlTranslator.Close(_t, i + 1) + 1 : i + 2;
            int fromAt = Find(i, to, "FROM");
            var items = Split(i, fromAt);
            var sources = Sources(fromAt + 1, to);
            if (name != null) index = items.FindIndex(it => string.Equals(ItemName(it), name, StringComparison.OrdinalIgnoreCase));
            if (index < 0 || index >= items.Count)
            {
                // SELECT * / x.*: look for the column in the sources
                if (name == null || !items.Any(it => _t[it.Item2 - 1].Is("*"))) return null;
                return sources.Select(s => Column(s.Value, name, depth)).FirstOrDefault(x => x != null);
            }
            return Item(items[index].Item1, items[index].Item2, sources, depth);
        }

        private string Item(int from, int to, Dictionary<string, Tuple<int, int, string>> sources, int depth)
        {
            if (to - from >= 2 && _t[to - 2].Is("AS")) to -= 2;
            else if (to - from >= 2 && (_t[to - 1].Kind == TokKind.Quoted || _t[to - 1].Kind == TokKind.Word) && !_t[to - 2].Is(".") && !_t[to - 1].Is("END")) to--;
            var first = _t[from];
            if (to - from == 3 && _t[from + 1].Is("."))
            {
                Tuple<int, int, string> src;
                return sources.TryGetValue(first.Name, out src) ? Column(src, _t[from + 2].Name, depth) : null;
            }
            if (to - from == 1 && (first.Kind == TokKind.Quoted || first.Kind == TokKind.Word))
                return sources.Values.Select(s => Column(s, first.Name, depth)).FirstOrDefault(x => x != null);
            // A literal with a point gives plain decimal and a string literal nvarchar(max), where
            // SQL Server gives numeric with the literal's precision and scale, and varchar or
            // nvarchar of the literal's length.
            if (to - from == 1 && first.Kind == TokKind.Num) return first.Text.Contains(".") ? "decimal" : "int";
            if (to - from == 1 && first.Kind == TokKind.Str) return "nvarchar(max)";
            string fn;
            // LEN and CHARINDEX give int here, where SQL Server gives bigint for max-length
            // arguments.
            if (from + 1 < to && _t[from + 1].Is("(") && Functions.TryGetValue(first.Text, out fn)) return fn;
            if (first.Is("CONVERT") && from + 1 < to && _t[from + 1].Is("("))
                return SqlTranslator.Join(SqlTranslator.SplitCommas(_t.GetRange(from + 2, SqlTranslator.Close(_t, from + 1) - from - 2))[0]);
            for (int i = from; i + 1 < to; i++)
            {
                if (!_t[i].Is("CAST") || !_t[i + 1].Is("(")) continue;
                int close = SqlTranslator.Close(_t, i + 1), d = 0, asAt = -1;
                for (int j = i + 2; j < close; j++)
                {
                    if (_t[j].Is("(")) d++;
                    if (_t[j].Is(")")) d--;
                    if (d == 0 && _t[j].Is("AS")) asAt = j;
                }
                if (asAt > 0) return SqlTranslator.Join(_t.GetRange(asAt + 1, close - asAt - 1));
            }
            // MAX(x), ISNULL(x, 0), ...: the type of the first argument
            if ((first.Is("MAX") || first.Is("MIN") || first.Is("SUM") || first.Is("ISNULL") || first.Is("COALESCE")) && from + 1 < to && _t[from + 1].Is("("))
            {
                // SUM and COALESCE take the first argument's type here, while SQL Server widens
                // SUM of tinyint or smallint to int and SUM of decimal to precision 38, and gives
                // COALESCE the argument type of highest precedence.
                int close = SqlTranslator.Close(_t, from + 1);
                return Item(from + 2, from + 2 + SqlTranslator.SplitCommas(_t.GetRange(from + 2, close - from - 2))[0].Count, sources, depth + 1);
            }
            return null;
        }

        // A column of a FROM source: a table's declared type or the subquery's column.
        private string Column(Tuple<int, int, string> src, string column, int depth)
        {
            return src.Item3 != null ? _tableColumnType(src.Item3, column) : Query(src.Item1, src.Item2, -1, column, depth + 1);
        }

        private string ItemName(Tuple<int, int> item)
        {
            var last = _t[item.Item2 - 1];
            return last.Kind == TokKind.Quoted || last.Kind == TokKind.Word ? last.Name : null;
        }

        // alias → (subquery range, or table name)
        private Dictionary<string, Tuple<int, int, string>> Sources(int from, int to)
        {
            var map = new Dictionary<string, Tuple<int, int, string>>(StringComparer.OrdinalIgnoreCase);
            int i = from;
            while (i < to && !ClauseEnd.Contains(_t[i].Text))
            {
                Tuple<int, int, string> src;
                string alias;
                if (_t[i].Is("("))
                {
                    int close = SqlTranslator.Close(_t, i);
                    src = Tuple.Create(i + 1, close, (string)null);
                    i = close + 1;
                    alias = null;
                }
                else if (_t[i].Kind == TokKind.Quoted || _t[i].Kind == TokKind.Word)
                {
                    string table = SqlTranslator.ObjectName(_t, ref i);
                    src = Tuple.Create(0, 0, table);
                    alias = table;
                }
                else { i++; continue; }
                if (i < to && _t[i].Is("AS")) i++;
                if (i < to && (_t[i].Kind == TokKind.Quoted || (_t[i].Kind == TokKind.Word && !IsJoinWord(_t[i])))) alias = _t[i++].Name;
                if (alias != null) map[alias] = src;
                // skip the join condition up to the next source
                int d = 0;
                while (i < to && !(d == 0 && (_t[i].Is(",") || _t[i].Is("JOIN") || _t[i].Is("APPLY") || ClauseEnd.Contains(_t[i].Text))))
                {
                    if (_t[i].Is("(")) d++;
                    if (_t[i].Is(")")) d--;
                    i++;
                }
                if (i < to && (_t[i].Is(",") || _t[i].Is("JOIN") || _t[i].Is("APPLY"))) i++;
            }
            return map;
        }

        private static bool IsJoinWord(Tok t)
        {
            return t.Is("LEFT") || t.Is("RIGHT") || t.Is("INNER") || t.Is("OUTER") || t.Is("FULL") || t.Is("CROSS") || t.Is("JOIN") || t.Is("ON") || ClauseEnd.Contains(t.Text);
        }

        private int Find(int from, int to, string word)
        {
            int depth = 0;
            for (int i = from; i < to; i++)
            {
                if (_t[i].Is("(")) depth++;
                if (_t[i].Is(")")) depth--;
                if (depth == 0 && _t[i].Is(word)) return i;
            }
            return to;
        }

        private List<Tuple<int, int>> Split(int from, int to)
        {
            var items = new List<Tuple<int, int>>();
            int depth = 0, start = from;
            for (int i = from; i < to; i++)
            {
                if (_t[i].Is("(")) depth++;
                if (_t[i].Is(")")) depth--;
                if (depth == 0 && _t[i].Is(",")) { items.Add(Tuple.Create(start, i)); start = i + 1; }
            }
            if (to > start) items.Add(Tuple.Create(start, to));
            return items;
        }
    }
}
