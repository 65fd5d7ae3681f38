// Stands in for SQL Server: splits T-SQL into statements and rewrites the forms the project sends into SQLite's dialect.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>
    /// Turns a T-SQL batch into SQLite text: Split removes EF6's default-constraint drop, tokenizes
    /// the rest and cuts it into statements at ';' or at a keyword that opens a new one. ToSqlite
    /// rewrites each statement's tokens, runs Top and then Casts, and Join prints the result.
    /// ColumnDef and TypeEnd reshape single column definitions, and catalog views and server values
    /// come from an SqlContext.
    /// </summary>
    internal enum TokKind { Word, Quoted, Str, Num, Hex, Param, Var, Sym }

    internal sealed class Tok
    {
        public TokKind Kind;
        public string Text;   // as written for SQLite
        public string Value;  // string literal content / identifier name
        public bool Space;

        public Tok(TokKind kind, string text, string value = null, bool space = true)
        {
            Kind = kind; Text = text; Value = value ?? text; Space = space;
        }

        public bool Is(string word) { return (Kind == TokKind.Word || Kind == TokKind.Sym) && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase); }
        public string Name { get { return Kind == TokKind.Quoted || Kind == TokKind.Word ? Value : Text; } }
        public override string ToString() { return Text; }
    }

    internal static class SqlTranslator
    {
        // EF6 DropColumn first drops the column's default constraint through a look-up in sys.default_constraints.
        private static readonly Regex DropDefaultConstraint = new Regex(
            @"DECLARE\s+(@var\d+)\s+nvarchar\(128\)\s*SELECT\s+\1\s*=\s*name\s+FROM\s+sys\.default_constraints[\s\S]*?EXECUTE\('ALTER TABLE [^']*DROP CONSTRAINT \[' \+ \1 \+ '\]'\)",
            RegexOptions.IgnoreCase);

        private static readonly HashSet<string> StatementStarts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "CREATE", "ALTER", "DROP", "INSERT", "UPDATE", "DELETE", "EXEC", "EXECUTE", "SELECT", "BEGIN", "PRINT", "SET", "RETURN", "DECLARE" };

        private static readonly Dictionary<string, string> Renames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        { { "isnull", "ifnull" }, { "len", "length" }, { "scope_identity", "last_insert_rowid" } };

        // ---- tokens ----

        public static List<Tok> Tokenize(string sql)
        {
            var toks = new List<Tok>();
            int i = 0, n = sql.Length;
            bool space = false;
            while (i < n)
            {
                char c = sql[i];
                if (char.IsWhiteSpace(c)) { space = true; i++; continue; }
                if (c == '-' && i + 1 < n && sql[i + 1] == '-') { while (i < n && sql[i] != '\n') i++; space = true; continue; }
                if (c == '/' && i + 1 < n && sql[i + 1] == '*') { int e = sql.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? n : e + 2; space = true; continue; }
                int start = i;
                Tok t;
                if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\''))
                {
                    if (c != '\'') i++;
                    var sb = new StringBuilder();
                    i++;
                    while (i < n)
                    {
                        if (sql[i] == '\'') { if (i + 1 < n && sql[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } i++; break; }
                        sb.Append(sql[i++]);
                    }
                    t = Str(sb.ToString());
                }
                else if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    var sb = new StringBuilder();
                    i++;
                    while (i < n)
                    {
                        if (sql[i] == close) { if (i + 1 < n && sql[i + 1] == close) { sb.Append(close); i += 2; continue; } i++; break; }
                        sb.Append(sql[i++]);
                    }
                    t = Ident(sb.ToString());
                }
                else if (c == '0' && i + 1 < n && (sql[i + 1] == 'x' || sql[i + 1] == 'X'))
                {
                    i += 2;
                    while (i < n && Uri.IsHexDigit(sql[i])) i++;
                    string hex = sql.Substring(start + 2, i - start - 2);
                    t = new Tok(TokKind.Hex, "X'" + (hex.Length % 2 == 1 ? "0" : "") + hex + "'");
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
                {
                    while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                    if (i < n && (sql[i] == 'e' || sql[i] == 'E') && i + 1 < n && (char.IsDigit(sql[i + 1]) || sql[i + 1] == '-' || sql[i + 1] == '+'))
                    { i += 2; while (i < n && char.IsDigit(sql[i])) i++; }
                    t = new Tok(TokKind.Num, sql.Substring(start, i - start));
                }
                else if (char.IsLetter(c) || c == '_' || c == '#' || c == '@')
                {
                    i++;
                    if (c == '@' && i < n && sql[i] == '@') i++;
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '$' || sql[i] == '#')) i++;
                    string w = sql.Substring(start, i - start);
                    t = new Tok(w.StartsWith("@@") ? TokKind.Var : c == '@' ? TokKind.Param : TokKind.Word, w);
                }
                else
                {
                    string two = i + 1 < n ? sql.Substring(i, 2) : "";
                    bool pair = two == "<>" || two == "!=" || two == "<=" || two == ">=" || two == "||";
                    i += pair ? 2 : 1;
                    t = new Tok(TokKind.Sym, pair ? two : c.ToString());
                }
                t.Space = space;
                space = false;
                toks.Add(t);
            }
            return toks;
        }

        public static Tok Str(string value) { return new Tok(TokKind.Str, "'" + value.Replace("'", "''") + "'", value); }
        public static Tok Ident(string name) { return new Tok(TokKind.Quoted, name.Contains("]") ? "\"" + name.Replace("\"", "\"\"") + "\"" : "[" + name + "]", name); }
        public static Tok Raw(string text) { return new Tok(TokKind.Sym, text); }

        public static string Join(IEnumerable<Tok> toks)
        {
            var sb = new StringBuilder();
            foreach (var t in toks)
            {
                if (sb.Length > 0 && t.Space) sb.Append(' ');
                else if (sb.Length > 0 && t.Kind != TokKind.Sym && char.IsLetterOrDigit(sb[sb.Length - 1]) && char.IsLetterOrDigit(t.Text[0])) sb.Append(' ');
                sb.Append(t.Text);
            }
            return sb.ToString();
        }

        /// <summary>Index of the parenthesis closing the one at <paramref name="open"/>.</summary>
        public static int Close(List<Tok> t, int open)
        {
            int depth = 0;
            for (int i = open; i < t.Count; i++)
            {
                if (t[i].Is("(")) depth++;
                else if (t[i].Is(")") && --depth == 0) return i;
            }
            return t.Count - 1;
        }

        /// <summary>Splits at commas of depth 0.</summary>
        public static List<List<Tok>> SplitCommas(List<Tok> t)
        {
            var parts = new List<List<Tok>> { new List<Tok>() };
            int depth = 0;
            foreach (var tok in t)
            {
                if (tok.Is("(")) depth++;
                if (tok.Is(")")) depth--;
                if (depth == 0 && tok.Is(",")) { parts.Add(new List<Tok>()); continue; }
                parts[parts.Count - 1].Add(tok);
            }
            return parts;
        }

        /// <summary>
        /// The statements of a batch: separated by ';' or, as T-SQL allows, by the next statement's first word
        /// ("SELECT .. SET NO_BROWSETABLE OFF", "INSERT .. VALUES (..) SELECT .. scope_identity()").
        /// </summary>
        public static List<List<Tok>> Split(string batch)
        {
            var result = new List<List<Tok>>();
            var cur = new List<Tok>();
            int depth = 0;
            bool values = false, set = false;
            // The EF6 default-constraint drop is removed from the batch rather than run, so no
            // constraint lookup or drop takes place.
            foreach (var t in Tokenize(DropDefaultConstraint.Replace(batch, "")))
            {
                if (t.Is("(")) depth++;
                if (t.Is(")")) depth--;
                bool end = depth == 0 && t.Is(";");
                if (!end && depth == 0 && cur.Count > 0 && t.Kind == TokKind.Word && !cur[cur.Count - 1].Is("ON") && !cur[cur.Count - 1].Is("FOR"))
                {
                    string head = cur[0].Text.ToUpperInvariant(), w = t.Text.ToUpperInvariant();
                    if (head != "IF" && head != "ALTER" && head != "CREATE")
                        end = w == "SET" ? head != "UPDATE" || set
                            : w == "SELECT" ? (head == "INSERT" && values) || head == "UPDATE" || head == "DELETE" || head == "SET" || head == "DECLARE" || head == "EXEC" || head == "EXECUTE"
                            : w == "INSERT" || w == "UPDATE" || w == "DELETE" || w == "CREATE" || w == "ALTER" || w == "DROP" || w == "EXEC" || w == "EXECUTE"
                              || w == "DECLARE" || w == "USE" || w == "COMMIT" || w == "ROLLBACK" || w == "BEGIN" || w == "PRINT" || w == "IF";
                    else if (head == "CREATE" || (head == "ALTER" && !(cur.Count > 1 && cur[1].Is("TABLE"))))
                        end = w == "INSERT" || w == "UPDATE" || w == "DELETE" || w == "CREATE" || w == "SELECT" || w == "EXEC" || w == "EXECUTE" || w == "IF";
                    if (end)
                    {
                        result.Add(cur);
                        cur = new List<Tok>();
                        values = set = false;
                    }
                    else
                    {
                        values |= t.Is("VALUES");
                        set |= t.Is("SET");
                    }
                    cur.Add(t);
                    continue;
                }
                if (end) { if (cur.Count > 0) result.Add(cur); cur = new List<Tok>(); values = set = false; continue; }
                values |= depth == 0 && t.Is("VALUES");
                set |= depth == 0 && t.Is("SET");
                cur.Add(t);
            }
            if (cur.Count > 0) result.Add(cur);
            return result;
        }

        /// <summary>For IF: the index where the statement after the condition starts.</summary>
        public static int StatementStart(List<Tok> t, int from)
        {
            int depth = 0;
            for (int i = from; i < t.Count; i++)
            {
                if (t[i].Is("(")) depth++;
                if (t[i].Is(")")) depth--;
                if (depth == 0 && i > from && t[i].Kind == TokKind.Word && StatementStarts.Contains(t[i].Text)) return i;
            }
            return t.Count;
        }

        /// <summary>Name of a possibly qualified object starting at <paramref name="i"/> ([dbo].[x], sys.x, db.dbo.x); i moves past it.</summary>
        public static string ObjectName(List<Tok> t, ref int i)
        {
            string name = t[i].Name;
            while (i + 2 < t.Count && t[i + 1].Is(".") && (t[i + 2].Kind == TokKind.Word || t[i + 2].Kind == TokKind.Quoted))
            {
                name = t[i + 2].Name;
                i += 2;
            }
            i++;
            return name;
        }

        /// <summary>"dbo.T", "[dbo].[T]" → "T".</summary>
        public static string Unqualify(string name)
        {
            return (name ?? "").Split('.').Last().Trim().Trim('[', ']', '"');
        }

        // ---- general rewriting ----

        /// <summary>
        /// Rewrites one statement for SQLite: N'..', 0x.., [dbo]., catalog views, @@ variables, T-SQL function
        /// names, DATEPART(unit,..), TOP n → LIMIT n, (max) → (-1), string '+' → '||', INSERT/DELETE without INTO/FROM.
        /// </summary>
        public static string ToSqlite(List<Tok> src, SqlContext ctx)
        {
            var t = new List<Tok>();
            for (int i = 0; i < src.Count; i++)
            {
                var k = src[i];
                bool dotNext = i + 1 < src.Count && src[i + 1].Is(".");
                if (dotNext && (k.Kind == TokKind.Word || k.Kind == TokKind.Quoted) && string.Equals(k.Name, "dbo", StringComparison.OrdinalIgnoreCase)) { i++; continue; }
                if (dotNext && i + 2 < src.Count && (k.Is("sys") || k.Is("INFORMATION_SCHEMA")))
                {
                    string view = ctx.CatalogView(k.Text + "." + src[i + 2].Name);
                    if (view != null) { t.Add(new Tok(TokKind.Sym, view, null, k.Space)); i += 2; continue; }
                }
                if (k.Kind == TokKind.Word && (k.Is("sysobjects") || k.Is("sysindexes") || k.Is("syscolumns")) && !(i > 0 && src[i - 1].Is(".")))
                {
                    t.Add(new Tok(TokKind.Sym, ctx.CatalogView("sys." + k.Text.Substring(3)), null, k.Space));
                    continue;
                }
                if (k.Kind == TokKind.Var)
                {
                    string v = k.Text.ToUpperInvariant();
                    t.Add(new Tok(TokKind.Sym, v == "@@IDENTITY" ? "last_insert_rowid()" : v == "@@ROWCOUNT" ? "changes()" : v == "@@VERSION" ? Str(ctx.VersionText).Text
                        : v == "@@TRANCOUNT" ? ctx.TranCount.ToString() : v == "@@SPID" ? "51" : "NULL", null, k.Space));
                    continue;
                }
                bool call = i + 1 < src.Count && src[i + 1].Is("(");
                // length counts the trailing spaces that SQL Server's LEN ignores, so LEN of 'ab
                // ' gives 4 here but 2 on SQL Server.
                if (k.Kind == TokKind.Word && call && Renames.ContainsKey(k.Text)) { t.Add(new Tok(TokKind.Word, Renames[k.Text], null, k.Space)); continue; }
                if (k.Kind == TokKind.Word && call && k.Is("DATEPART") && i + 2 < src.Count && src[i + 2].Kind == TokKind.Word)
                {
                    t.Add(k); t.Add(src[i + 1]); t.Add(Str(src[i + 2].Text));
                    i += 2;
                    continue;
                }
                // CLUSTERED and NONCLUSTERED are dropped, so an index or key carries no storage
                // layout here.
                if (k.Kind == TokKind.Word && (k.Is("CLUSTERED") || k.Is("NONCLUSTERED"))) continue;
                if (k.Is("(") && i + 2 < src.Count && src[i + 1].Is("max") && src[i + 2].Is(")")) { t.Add(k); t.Add(Raw("-1")); t.Add(src[i + 2]); i += 2; continue; }
                // Only a '+' next to a string literal becomes '||'; SQL Server chooses
                // concatenation by operand type, so adding two text columns stays numeric addition
                // in SQLite.
                if (k.Is("+") && ((i > 0 && src[i - 1].Kind == TokKind.Str) || (i + 1 < src.Count && src[i + 1].Kind == TokKind.Str))) { t.Add(new Tok(TokKind.Sym, "||", null, k.Space)); continue; }
                if (k.Is("INSERT") && i + 1 < src.Count && !src[i + 1].Is("INTO")) { t.Add(k); t.Add(new Tok(TokKind.Word, "INTO")); continue; }
                if (k.Is("DELETE") && i + 1 < src.Count && !src[i + 1].Is("FROM") && !(i > 0 && src[i - 1].Is("ON"))) { t.Add(k); t.Add(new Tok(TokKind.Word, "FROM")); continue; }
                t.Add(k);
            }
            return Join(Casts(Top(t)));
        }

        // CONVERT(type, x[, style]) → CAST(x AS type); a cast to a GUID or date type stays text, since
        // SQLite's CAST to such a (NUMERIC) type would keep only the leading digits.
        private static List<Tok> Casts(List<Tok> t)
        {
            for (int i = 0; i + 1 < t.Count; i++)
            {
                if (!(t[i].Is("CAST") || t[i].Is("CONVERT")) || !t[i + 1].Is("(")) continue;
                int close = Close(t, i + 1);
                if (t[i].Is("CONVERT"))
                {
                    var args = SplitCommas(t.GetRange(i + 2, close - i - 2));
                    var cast = new List<Tok> { new Tok(TokKind.Word, "CAST", null, t[i].Space), Raw("(") };
                    cast.AddRange(args[1]);
                    cast.Add(new Tok(TokKind.Word, "AS"));
                    cast.AddRange(args[0]);
                    cast.Add(Raw(")"));
                    t.RemoveRange(i, close - i + 1);
                    t.InsertRange(i, cast);
                    close = i + cast.Count - 1;
                }
                int depth = 0, asAt = -1;
                for (int j = i + 2; j < close; j++)
                {
                    if (t[j].Is("(")) depth++;
                    if (t[j].Is(")")) depth--;
                    if (depth == 0 && t[j].Is("AS")) asAt = j;
                }
                string type = asAt > 0 ? t[asAt + 1].Name.ToLowerInvariant() : "";
                if (type == "uniqueidentifier" || type.StartsWith("date") || type == "smalldatetime" || type == "time")
                {
                    t.RemoveRange(asAt + 1, close - asAt - 1);
                    t.Insert(asAt + 1, new Tok(TokKind.Word, "TEXT"));
                }
            }
            return t;
        }

        // SELECT [DISTINCT] TOP (n) ... → SELECT [DISTINCT] ... LIMIT n at the end of that SELECT.
        private static List<Tok> Top(List<Tok> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].Is("TOP") || i == 0) continue;
                int sel = t[i - 1].Is("DISTINCT") || t[i - 1].Is("ALL") ? i - 2 : i - 1;
                if (sel < 0 || !t[sel].Is("SELECT")) continue;
                List<Tok> limit;
                int after;
                if (i + 1 < t.Count && t[i + 1].Is("(")) { int c = Close(t, i + 1); limit = t.GetRange(i + 2, c - i - 2); after = c + 1; }
                else { limit = new List<Tok> { t[i + 1] }; after = i + 2; }
                // PERCENT is skipped, so TOP (n) PERCENT limits the result to n rows rather than n
                // percent of the rows as SQL Server does.
                if (after < t.Count && t[after].Is("PERCENT")) after++;
                int depth = 0, end = t.Count;
                for (int j = after; j < t.Count; j++)
                {
                    if (t[j].Is("(")) depth++;
                    if (t[j].Is(")") && --depth < 0) { end = j; break; }
                }
                var ins = new List<Tok> { new Tok(TokKind.Word, "LIMIT") };
                ins.AddRange(limit);
                t.InsertRange(end, ins);
                t.RemoveRange(i, after - i);
                if (after < t.Count) t[i].Space = true;
            }
            return t;
        }

        // ---- DDL ----

        /// <summary>
        /// A column definition for SQLite: (max) → (-1), text types compare case-insensitively like SQL Server's
        /// default collation (GUID text too), IDENTITY → INTEGER PRIMARY KEY AUTOINCREMENT (when <paramref name="identityKey"/>).
        /// </summary>
        public static List<Tok> ColumnDef(List<Tok> def, bool identityKey)
        {
            var t = new List<Tok>(def);
            if (t.Count > 1 && t[1].Kind == TokKind.Quoted) t[1] = new Tok(TokKind.Word, t[1].Name); // [nvarchar](50): SQLite keeps "nvarchar](50"
            int identity = t.FindIndex(x => x.Is("IDENTITY"));
            if (identity >= 0)
            {
                int end = identity + 1 < t.Count && t[identity + 1].Is("(") ? Close(t, identity + 1) : identity;
                t.RemoveRange(identity, end - identity + 1);
                if (identityKey)
                {
                    int typeEnd = TypeEnd(t);
                    t.RemoveRange(1, typeEnd - 1);
                    t.Insert(1, new Tok(TokKind.Word, "INTEGER"));
                    int pk = t.FindIndex(x => x.Is("PRIMARY"));
                    if (pk < 0) { t.Add(new Tok(TokKind.Word, "PRIMARY")); t.Add(new Tok(TokKind.Word, "KEY")); pk = t.Count - 2; }
                    t.Insert(pk + 2, new Tok(TokKind.Word, "AUTOINCREMENT"));
                }
            }
            if (t.Count > 1)
            {
                string type = t[1].Name.ToLowerInvariant();
                if (type == "varchar" || type == "nvarchar" || type == "char" || type == "nchar" || type == "text" || type == "ntext" || type == "uniqueidentifier")
                {
                    int typeEnd = TypeEnd(t);
                    // SQLite's NOCASE folds only ASCII letters, so accented or other non-ASCII
                    // text still compares case-sensitively, unlike a case-insensitive SQL Server
                    // collation.
                    t.InsertRange(typeEnd, new[] { new Tok(TokKind.Word, "COLLATE"), new Tok(TokKind.Word, "NOCASE") });
                }
            }
            return t;
        }

        private static int TypeEnd(List<Tok> t)
        {
            int i = 2;
            if (i < t.Count && t[i].Is("PRECISION")) i++;
            if (i < t.Count && t[i].Is("(")) i = Close(t, i) + 1;
            return Math.Min(i, t.Count);
        }
    }

    /// <summary>What the rewriting needs from the session: the catalog views and server values.</summary>
    internal interface SqlContext
    {
        string CatalogView(string name);
        string VersionText { get; }
        int TranCount { get; }
    }
}
