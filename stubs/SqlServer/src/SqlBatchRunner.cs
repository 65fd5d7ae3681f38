// Stands in for SQL Server: runs a session's T-SQL statements on the SQLite file of its current database.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    internal sealed class SqlBatchRunner : SqlContext, IDisposable
    {
        private static readonly byte[] None = new byte[0];
        private static readonly bool Trace = Environment.GetEnvironmentVariable("SQLSTANDIN_TRACE") == "1";
        private readonly Catalog _catalog;
        private readonly HashSet<string> _tables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private SqliteConnection _conn;
        private SqliteTransaction _tx;
        private long _txId;
        private string _loginDb;
        private bool _fmtOnly, _keyInfo;

        public SqlBatchRunner(Catalog catalog) { _catalog = catalog; }

        public string Database { get; private set; }
        public string VersionText { get { return "Microsoft SQL Server 2008 R2 (RTM) - " + TdsSession.ProductVersion + " (X64) Express Edition (stand-in on SQLite)"; } }
        public int TranCount { get { return _tx == null ? 0 : 1; } }

        public void Dispose()
        {
            if (_tx != null) _tx.Dispose();
            if (_conn != null) _conn.Dispose();
        }

        // ---- session state ----

        public void Login(string database)
        {
            if (_catalog.PathOf(database) == null)
                throw new SqlError(4060, "Cannot open database \"" + database + "\" requested by the login. The login failed.");
            Open(database);
            _loginDb = Database;
        }

        private void Open(string database)
        {
            string path = _catalog.PathOf(database);
            if (path == null) throw new SqlError(911, "Database '" + database + "' does not exist. Make sure that the name is entered correctly.");
            Dispose();
            _tx = null;
            _conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false, DefaultTimeout = 10 }.ToString());
            _conn.Open();
            NonQuery("PRAGMA journal_mode=WAL; PRAGMA foreign_keys=ON;");
            _conn.CreateFunction("getdate", () => SqlValues.Now());
            _conn.CreateFunction("sysdatetime", () => SqlValues.FormatDate(DateTime.Now));
            _conn.CreateFunction("getutcdate", () => SqlValues.FormatDate(DateTime.UtcNow));
            _conn.CreateFunction("newid", () => SqlValues.FormatGuid(Guid.NewGuid()));
            // SQLite's own LIKE takes [ literally; SQL Server reads [_] as a literal _.
            _conn.CreateFunction("like", (string pattern, string value) => SqlValues.Like(pattern, value));
            _conn.CreateFunction("datepart", (string part, string date) => SqlValues.DatePart(part, date));
            _conn.CreateFunction("charindex", (string find, string text) => text == null || find == null ? (long?)null : text.IndexOf(find, StringComparison.OrdinalIgnoreCase) + 1);
            _conn.CreateFunction("serverproperty", (string name) => ServerProperty(name));
            _conn.CreateFunction("object_id", (string name) => _tables.FirstOrDefault(x => string.Equals(x, SqlTranslator.Unqualify(name), StringComparison.OrdinalIgnoreCase)));
            _conn.CreateFunction("objectproperty", (string id, string property) => string.Equals(property, "IsUserTable", StringComparison.OrdinalIgnoreCase) && id != null ? 1L : 0L);
            _conn.CreateFunction("db_id", (string name) => name == null ? _catalog.IdOf(Database) : _catalog.PathOf(name) == null ? (long?)null : _catalog.IdOf(name));
            _conn.CreateFunction("db_name", () => Database);
            Database = _catalog.ProperName(database);
        }

        private object ServerProperty(string name)
        {
            switch ((name ?? "").ToLowerInvariant())
            {
                case "productversion": return TdsSession.ProductVersion;
                case "productlevel": return "RTM";
                case "edition": return "Express Edition (64-bit)";
                case "engineedition": return 4L;
                case "machinename": case "servername": return Environment.MachineName;
                case "collation": return "Latin1_General_CI_AS";
                default: return null;
            }
        }

        /// <summary>sp_reset_connection (pooled connection handed out again): back to the login database.</summary>
        public void ResetConnection(bool keepTransaction)
        {
            _fmtOnly = _keyInfo = false;
            if (!keepTransaction && _tx != null) { _tx.Dispose(); _tx = null; }
            if (_tx == null) try { Open(_loginDb); } catch (SqlError) { } // reopened: the database may have been dropped and created anew
        }

        public byte[] BeginTransaction()
        {
            if (_tx == null) _tx = _conn.BeginTransaction(true);
            return BitConverter.GetBytes(++_txId);
        }

        public byte[] EndTransaction(bool commit)
        {
            if (_tx == null)
                throw new SqlError(commit ? 3902 : 3903, "The " + (commit ? "COMMIT" : "ROLLBACK") + " TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            if (commit) _tx.Commit(); else _tx.Rollback();
            _tx.Dispose();
            _tx = null;
            return BitConverter.GetBytes(_txId);
        }

        // ---- batches ----

        /// <summary>Runs the statements, writing their results; stops at the first error (sent as an ERROR token).</summary>
        public bool RunBatch(string sql, Dictionary<string, object> prms, TdsWriter w, bool inProc)
        {
            byte done = inProc ? (byte)0xFF : (byte)0xFD;
            if (Trace) Console.Error.WriteLine("[" + Database + "] " + sql + (prms == null ? "" : " -- " + string.Join(", ", prms.Select(p => p.Key + "=" + p.Value))));
            var statements = SqlTranslator.Split(sql ?? "");
            bool fmtOnly = _fmtOnly, keyInfo = _keyInfo; // SET options made inside sp_executesql (inProc) end with it, as on SQL Server
            for (int i = 0; i < statements.Count; i++)
            {
                try
                {
                    Execute(statements[i], prms, w, done, inProc || i < statements.Count - 1);
                }
                catch (Exception e)
                {
                    var err = AsSqlError(e);
                    w.Message(true, err.Number, err.Class, err.Message);
                    w.Done(done, (ushort)(inProc ? 0x03 : 0x02), 0, 0);
                    if (inProc) { _fmtOnly = fmtOnly; _keyInfo = keyInfo; }
                    return false;
                }
            }
            if (statements.Count == 0 && !inProc) w.Done(0xFD, 0, 0, 0);
            if (inProc) { _fmtOnly = fmtOnly; _keyInfo = keyInfo; }
            return true;
        }

        private static void Done(TdsWriter w, byte token, bool more) { w.Done(token, more ? (ushort)1 : (ushort)0, 0, 0); }

        private void Execute(List<Tok> t, Dictionary<string, object> prms, TdsWriter w, byte done, bool more)
        {
            string first = t[0].Text.ToUpperInvariant(), second = t.Count > 1 ? t[1].Text.ToUpperInvariant() : "";
            switch (first)
            {
                case "SET":
                    if (second == "FMTONLY") _fmtOnly = t[2].Is("ON");
                    if (second == "NO_BROWSETABLE") _keyInfo = t[2].Is("ON");
                    Done(w, done, more);
                    return;
                case "USE":
                    string old = Database;
                    if (_tx != null) throw new SqlError(50000, "The stand-in cannot switch databases inside a transaction.");
                    Open(t[1].Name);
                    w.EnvChange(1, Database, old);
                    w.Message(false, 5701, 0, "Changed database context to '" + Database + "'.");
                    Done(w, done, more);
                    return;
                case "BEGIN":
                    if (!second.StartsWith("TRAN")) throw new SqlError(156, "BEGIN ... END blocks are not supported by the stand-in.");
                    w.EnvChangeBytes(8, BeginTransaction(), None);
                    Done(w, done, more);
                    return;
                case "COMMIT":
                case "ROLLBACK":
                    w.EnvChangeBytes(first == "COMMIT" ? (byte)9 : (byte)10, None, EndTransaction(first == "COMMIT"));
                    Done(w, done, more);
                    return;
                case "PRINT":
                case "DECLARE":
                    Done(w, done, more);
                    return;
                case "DBCC":
                    if (second == "SHRINKDATABASE" && _tx == null) NonQuery("VACUUM");
                    Done(w, done, more);
                    return;
                case "EXEC":
                case "EXECUTE":
                    Exec(t, prms, w);
                    Done(w, done, more);
                    return;
                case "IF":
                    If(t, prms, w, done, more);
                    return;
                case "CREATE":
                case "DROP":
                case "ALTER":
                    if (Ddl(t, first, second)) { Done(w, done, more); return; }
                    break;
            }
            RunSql(t, prms, w, done, more);
        }

        private void If(List<Tok> t, Dictionary<string, object> prms, TdsWriter w, byte done, bool more)
        {
            int start = SqlTranslator.StatementStart(t, 1);
            int depth = 0, cases = 0, elseAt = t.Count;
            for (int i = start; i < t.Count; i++)
            {
                if (t[i].Is("(")) depth++;
                if (t[i].Is(")")) depth--;
                if (t[i].Is("CASE")) cases++;
                if (t[i].Is("END")) cases--;
                if (depth == 0 && cases == 0 && t[i].Is("ELSE")) { elseAt = i; break; }
            }
            var cond = new List<Tok>(t.GetRange(1, start - 1));
            cond.Insert(0, new Tok(TokKind.Word, "SELECT CASE WHEN"));
            cond.Add(new Tok(TokKind.Word, "THEN 1 ELSE 0 END"));
            bool yes = Convert.ToInt64(Scalar(cond, prms)) == 1;
            var part = yes ? t.GetRange(start, elseAt - start) : elseAt < t.Count ? t.GetRange(elseAt + 1, t.Count - elseAt - 1) : null;
            if (part != null && part.Count > 0) Execute(part, prms, w, done, more);
            else Done(w, done, more);
        }

        // EXEC('...'), sp_executesql, sp_rename, sp_attach_single_file_db, sp_detach_db.
        private void Exec(List<Tok> t, Dictionary<string, object> prms, TdsWriter w)
        {
            int i = 1;
            if (t[1].Is("("))
            {
                var text = new StringBuilder();
                foreach (var k in t.GetRange(2, SqlTranslator.Close(t, 1) - 2))
                    if (k.Kind == TokKind.Str) text.Append(k.Value);
                    else if (k.Kind == TokKind.Param) text.Append(Value(k, prms));
                RunNested(text.ToString(), prms, w);
                return;
            }
            string proc = SqlTranslator.ObjectName(t, ref i).ToLowerInvariant();
            var args = new List<KeyValuePair<string, object>>();
            if (i < t.Count)
                foreach (var a in SqlTranslator.SplitCommas(t.GetRange(i, t.Count - i)))
                    args.Add(a.Count > 2 && a[0].Kind == TokKind.Param && a[1].Is("=")
                        ? new KeyValuePair<string, object>(a[0].Text, Value(a[2], prms))
                        : new KeyValuePair<string, object>(null, Value(a[0], prms)));
            Func<int, string> arg = n => n < args.Count ? Convert.ToString(args[n].Value, CultureInfo.InvariantCulture) : null;
            switch (proc)
            {
                case "sp_executesql":
                    var inner = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    foreach (var a in args.Skip(2).Where(a => a.Key != null)) inner[a.Key] = a.Value;
                    RunNested(arg(0), inner, w);
                    break;
                case "sp_rename":
                    string obj = arg(0), type = arg(2);
                    if (string.Equals(type, "COLUMN", StringComparison.OrdinalIgnoreCase))
                    {
                        int dot = obj.LastIndexOf('.');
                        NonQuery("ALTER TABLE " + SqlTranslator.Ident(SqlTranslator.Unqualify(obj.Substring(0, dot))).Text + " RENAME COLUMN " +
                                 SqlTranslator.Ident(obj.Substring(dot + 1).Trim('[', ']')).Text + " TO " + SqlTranslator.Ident(arg(1)).Text);
                    }
                    else if (type == null)
                        NonQuery("ALTER TABLE " + SqlTranslator.Ident(SqlTranslator.Unqualify(obj)).Text + " RENAME TO " + SqlTranslator.Ident(arg(1)).Text);
                    break;
                case "sp_attach_single_file_db":
                    _catalog.Attach(arg(0), arg(1));
                    break;
                case "sp_detach_db":
                    if (string.Equals(arg(0), Database, StringComparison.OrdinalIgnoreCase))
                        throw new SqlError(3703, "Cannot detach the database '" + arg(0) + "' because it is currently in use.");
                    _catalog.Remove(arg(0), false);
                    break;
                default:
                    throw new SqlError(2812, "Could not find stored procedure '" + proc + "'.");
            }
        }

        private void RunNested(string sql, Dictionary<string, object> prms, TdsWriter w)
        {
            foreach (var s in SqlTranslator.Split(sql ?? "")) Execute(s, prms, w, 0xFF, true);
        }

        private static object Value(Tok k, Dictionary<string, object> prms)
        {
            object v;
            if (k.Kind == TokKind.Param) return prms != null && prms.TryGetValue(k.Text, out v) ? v : null;
            if (k.Kind == TokKind.Num) return double.Parse(k.Text, CultureInfo.InvariantCulture);
            return k.Is("NULL") ? null : k.Value;
        }

        // ---- DDL that SQLite writes differently; false = run the statement as it is ----

        private bool Ddl(List<Tok> t, string verb, string what)
        {
            int i = 2;
            if (what == "DATABASE")
            {
                string name = t[2].Name;
                if (verb == "CREATE")
                {
                    int f = t.FindIndex(x => x.Is("FILENAME"));
                    _catalog.Create(name, f > 0 && f + 2 < t.Count ? t[f + 2].Value : null);
                }
                else if (verb == "DROP")
                    foreach (var part in SqlTranslator.SplitCommas(t.GetRange(2, t.Count - 2)))
                    {
                        if (string.Equals(part[0].Name, Database, StringComparison.OrdinalIgnoreCase))
                            throw new SqlError(3702, "Cannot drop database \"" + part[0].Name + "\" because it is currently in use.");
                        _catalog.Remove(part[0].Name, true);
                    }
                return true; // ALTER DATABASE: settings only
            }
            if (verb == "ALTER" && what != "TABLE") return true; // ALTER LOGIN / AUTHORIZATION / USER: nothing to keep
            if (verb == "CREATE" && (what == "LOGIN" || what == "USER")) return true;
            int index = t.FindIndex(x => x.Is("INDEX"));
            if (index > 0 && index <= 3 && verb == "CREATE")
            {
                string name = t[index + 1].Name;
                i = index + 3;
                string table = SqlTranslator.ObjectName(t, ref i);
                var sql = new List<Tok> { new Tok(TokKind.Word, t.Take(index).Any(x => x.Is("UNIQUE")) ? "CREATE UNIQUE INDEX" : "CREATE INDEX"),
                                          SqlTranslator.Ident(table + "$" + name), new Tok(TokKind.Word, "ON"), SqlTranslator.Ident(table) };
                sql.AddRange(t.GetRange(i, SqlTranslator.Close(t, i) - i + 1));
                NonQuery(SqlTranslator.ToSqlite(sql, this));
                return true;
            }
            if (index == 1 && verb == "DROP")
            {
                string table, name;
                if (t.Count > 3 && t[3].Is("ON")) { name = t[2].Name; i = 4; table = SqlTranslator.ObjectName(t, ref i); }
                else { table = t[t.Count - 3].Name; name = t[t.Count - 1].Name; }
                NonQuery("DROP INDEX IF EXISTS " + SqlTranslator.Ident(table + "$" + name).Text);
                return true;
            }
            if (what != "TABLE") return false;
            string tableName = SqlTranslator.ObjectName(t, ref i);
            string target = SqlTranslator.Ident(tableName).Text;
            if (verb == "CREATE")
            {
                var items = SqlTranslator.SplitCommas(t.GetRange(i + 1, SqlTranslator.Close(t, i) - i - 1));
                int id = items.FindIndex(it => it.Any(x => x.Is("IDENTITY")));
                bool idKey = id >= 0 && items[id].Any(x => x.Is("PRIMARY"));
                if (id >= 0 && !idKey)
                {
                    int pk = items.FindIndex(it => (it[0].Is("CONSTRAINT") || it[0].Is("PRIMARY")) && it.Any(x => x.Is("PRIMARY"))
                                                   && it.Count(x => x.Kind == TokKind.Word || x.Kind == TokKind.Quoted) == (it[0].Is("CONSTRAINT") ? 5 : 3)
                                                   && it.Last(x => x.Kind == TokKind.Word || x.Kind == TokKind.Quoted).Name == items[id][0].Name);
                    if (pk >= 0) { items.RemoveAt(pk); idKey = true; if (pk < id) id--; }
                }
                var sql = new List<Tok> { new Tok(TokKind.Word, "CREATE TABLE " + target + " (") };
                for (int k = 0; k < items.Count; k++)
                {
                    if (k > 0) sql.Add(SqlTranslator.Raw(","));
                    bool constraint = items[k][0].Is("CONSTRAINT") || items[k][0].Is("PRIMARY") || items[k][0].Is("UNIQUE") || items[k][0].Is("FOREIGN") || items[k][0].Is("CHECK");
                    sql.AddRange(constraint ? items[k] : SqlTranslator.ColumnDef(items[k], k == id && idKey));
                }
                sql.Add(SqlTranslator.Raw(")"));
                NonQuery(SqlTranslator.ToSqlite(sql, this));
                return true;
            }
            if (verb != "ALTER") return false;
            while (i < t.Count && (t[i].Is("WITH") || t[i].Is("CHECK") || t[i].Is("NOCHECK"))) i++;
            var rest = t.GetRange(i + 1, t.Count - i - 1);
            if (t[i].Is("ADD") && (rest[0].Is("CONSTRAINT") || rest[0].Is("FOREIGN") || rest[0].Is("PRIMARY") || rest[0].Is("UNIQUE")))
            {
                if (rest.Any(x => x.Is("FOREIGN"))) AddForeignKey(tableName, SqlTranslator.ToSqlite(rest, this));
                return true; // other constraints (defaults, checks) are not kept
            }
            if (t[i].Is("ADD"))
            {
                foreach (var def in SqlTranslator.SplitCommas(rest))
                {
                    int with = def.FindIndex(x => x.Is("WITH"));
                    if (with > 0 && with + 1 < def.Count && def[with + 1].Is("VALUES")) def.RemoveRange(with, 2);
                    NonQuery("ALTER TABLE " + target + " ADD COLUMN " + SqlTranslator.ToSqlite(SqlTranslator.ColumnDef(def, false), this));
                }
                return true;
            }
            if (t[i].Is("DROP") && rest[0].Is("COLUMN"))
            {
                foreach (var col in SqlTranslator.SplitCommas(rest.GetRange(1, rest.Count - 1)))
                    NonQuery("ALTER TABLE " + target + " DROP COLUMN " + SqlTranslator.Ident(col[0].Name).Text);
                return true;
            }
            return t[i].Is("DROP") || t[i].Is("ALTER"); // DROP CONSTRAINT, ALTER COLUMN: SQLite keeps no such details
        }

        // SQLite has no ALTER TABLE ADD CONSTRAINT: the clause is added to the table's stored CREATE statement.
        private void AddForeignKey(string table, string clause)
        {
            long version = Convert.ToInt64(Scalar("PRAGMA schema_version", null));
            NonQuery("PRAGMA writable_schema=ON");
            try
            {
                using (var cmd = Command("UPDATE sqlite_master SET sql = substr(rtrim(sql), 1, length(rtrim(sql)) - 1) || ', ' || @clause || ')' " +
                                         "WHERE type = 'table' AND name = @table COLLATE NOCASE", null))
                {
                    cmd.Parameters.AddWithValue("@clause", clause);
                    cmd.Parameters.AddWithValue("@table", table);
                    cmd.ExecuteNonQuery();
                }
                NonQuery("PRAGMA schema_version=" + (version + 1));
            }
            finally { NonQuery("PRAGMA writable_schema=OFF"); }
        }

        // ---- plain statements ----

        private SqliteCommand Command(string sql, Dictionary<string, object> prms, List<Tok> source = null)
        {
            var cmd = _conn.CreateCommand();
            cmd.CommandText = sql;
            if (Trace) Console.Error.WriteLine("  sqlite: " + sql);
            cmd.Transaction = _tx;
            if (prms != null && source != null)
                foreach (var name in source.Where(k => k.Kind == TokKind.Param).Select(k => k.Text).Distinct())
                {
                    object v;
                    if (prms.TryGetValue(name, out v)) cmd.Parameters.AddWithValue(name, v ?? DBNull.Value);
                }
            return cmd;
        }

        private void NonQuery(string sql)
        {
            using (var cmd = Command(sql, null)) cmd.ExecuteNonQuery();
        }

        private object Scalar(string sql, Dictionary<string, object> prms)
        {
            using (var cmd = Command(sql, prms)) return cmd.ExecuteScalar();
        }

        private object Scalar(List<Tok> t, Dictionary<string, object> prms)
        {
            RefreshTables(t);
            using (var cmd = Command(SqlTranslator.ToSqlite(t, this), prms, t)) return cmd.ExecuteScalar();
        }

        private void RefreshTables(List<Tok> t)
        {
            if (!t.Any(k => k.Is("OBJECT_ID"))) return;
            _tables.Clear();
            using (var cmd = Command("SELECT name FROM sqlite_master WHERE type IN ('table', 'view')", null))
            using (var r = cmd.ExecuteReader())
                while (r.Read()) _tables.Add(r.GetString(0));
        }

        private void RunSql(List<Tok> t, Dictionary<string, object> prms, TdsWriter w, byte done, bool more)
        {
            string first = t[0].Text.ToUpperInvariant();
            bool query = first == "SELECT" || first == "WITH";
            ushort moreBit = more ? (ushort)1 : (ushort)0;
            if (_fmtOnly && !query) { w.Done(done, moreBit, 0, 0); return; }
            RefreshTables(t);
            using (var cmd = Command(SqlTranslator.ToSqlite(t, this), prms, t))
            using (var r = cmd.ExecuteReader())
            {
                if (r.FieldCount == 0)
                {
                    ushort cur = first == "INSERT" ? (ushort)0xC3 : first == "DELETE" ? (ushort)0xC4 : first == "UPDATE" ? (ushort)0xC5 : (ushort)0;
                    w.Done(done, (ushort)(moreBit | (cur != 0 ? 0x10 : 0)), cur, Math.Max(r.RecordsAffected, 0));
                    return;
                }
                var tables = new List<string>();
                var cols = Columns(r, t, tables);
                var rows = new List<object[]>();
                while (!_fmtOnly && r.Read())
                {
                    var row = new object[r.FieldCount];
                    r.GetValues(row);
                    rows.Add(row);
                }
                for (int c = 0; c < cols.Length; c++) SqlValues.Fit(cols[c], rows, c);
                w.ColMetadata(cols);
                if (_keyInfo) w.BrowseInfo(tables.ToArray(), cols);
                foreach (var row in rows) w.Row(cols, row);
                w.Done(done, (ushort)(moreBit | 0x10), 0xC1, rows.Count);
            }
        }

        private TdsColumn[] Columns(SqliteDataReader r, List<Tok> source, List<string> tables)
        {
            var schema = r.GetSchemaTable();
            var cols = new TdsColumn[r.FieldCount];
            var infos = new Dictionary<string, Dictionary<string, object[]>>(StringComparer.OrdinalIgnoreCase);
            Func<string, string, object[]> info = (table, column) =>
            {
                Dictionary<string, object[]> columns;
                object[] col;
                if (!infos.TryGetValue(table, out columns)) infos[table] = columns = TableInfo(table);
                return columns.TryGetValue(column, out col) ? col : null;
            };
            var types = new ColumnTypes(source, (table, column) => { var col = info(table, column); return col == null ? null : (string)col[0]; });
            for (int i = 0; i < cols.Length; i++)
            {
                var c = cols[i] = new TdsColumn { Name = r.GetName(i) };
                string table = schema.Rows[i]["BaseTableName"] as string, column = schema.Rows[i]["BaseColumnName"] as string, decl = null;
                var col = string.IsNullOrEmpty(table) || string.IsNullOrEmpty(column) ? null : info(table, column);
                if (col != null)
                {
                    decl = (string)col[0];
                    c.Key = Convert.ToInt64(col[2]) > 0;
                    c.Nullable = Convert.ToInt64(col[1]) == 0 && !c.Key;
                    c.Identity = c.Key && string.Equals(decl, "INTEGER", StringComparison.OrdinalIgnoreCase);
                    c.ReadWrite = !c.Identity;
                    c.BaseName = column;
                    if (!tables.Contains(table)) tables.Add(table);
                    c.Table = tables.IndexOf(table) + 1;
                }
                else decl = types.Of(i);
                SqlValues.Declare(c, decl);
            }
            return cols;
        }

        // pragma table_info: column → (declared type, notnull, pk)
        private Dictionary<string, object[]> TableInfo(string table)
        {
            var info = new Dictionary<string, object[]>(StringComparer.OrdinalIgnoreCase);
            using (var cmd = Command("SELECT name, type, \"notnull\", pk FROM pragma_table_info(@t)", null))
            {
                cmd.Parameters.AddWithValue("@t", table);
                using (var r = cmd.ExecuteReader())
                    while (r.Read()) info[r.GetString(0)] = new[] { r.GetValue(1), r.GetValue(2), r.GetValue(3) };
            }
            return info;
        }

        // ---- catalog views ----

        public string CatalogView(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "sys.databases":
                    string json = "[" + string.Join(",", _catalog.Names.Select(n => "\"" + n.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"")) + "]";
                    return "(SELECT value COLLATE NOCASE AS name, key + 1 AS database_id FROM json_each(" + SqlTranslator.Str(json).Text + "))";
                case "sys.objects":
                case "sys.tables":
                    return "(SELECT name COLLATE NOCASE AS name, name COLLATE NOCASE AS id, name COLLATE NOCASE AS object_id, 'U' AS xtype, 'U' AS type " +
                           "FROM sqlite_master WHERE type = 'table')";
                case "sys.columns":
                    return "(SELECT m.name COLLATE NOCASE AS object_id, m.name COLLATE NOCASE AS id, p.name COLLATE NOCASE AS name, p.cid + 1 AS column_id " +
                           "FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type = 'table')";
                case "sys.indexes":
                    return "(SELECT substr(name, instr(name, '$') + 1) COLLATE NOCASE AS name, tbl_name COLLATE NOCASE AS id, tbl_name COLLATE NOCASE AS object_id " +
                           "FROM sqlite_master WHERE type = 'index')";
                case "information_schema.tables":
                    return "(SELECT " + SqlTranslator.Str(Database).Text + " AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name COLLATE NOCASE AS TABLE_NAME, " +
                           "CASE type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END AS TABLE_TYPE FROM sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite%')";
                case "information_schema.columns":
                    return "(SELECT " + SqlTranslator.Str(Database).Text + " AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, m.name COLLATE NOCASE AS TABLE_NAME, p.name COLLATE NOCASE AS COLUMN_NAME, " +
                           "p.cid + 1 AS ORDINAL_POSITION, CASE p.\"notnull\" WHEN 0 THEN 'YES' ELSE 'NO' END AS IS_NULLABLE, p.type AS DATA_TYPE " +
                           "FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type = 'table')";
                default:
                    return null;
            }
        }

        // ---- errors ----

        private static SqlError AsSqlError(Exception e)
        {
            var known = e as SqlError;
            if (known != null) return known;
            string m = e.Message;
            Match x;
            if ((x = Regex.Match(m, @"no such table: (?:main\.)?([^\s']+)")).Success) return new SqlError(208, "Invalid object name '" + x.Groups[1].Value + "'.");
            if ((x = Regex.Match(m, @"no such column: ([^\s']+)")).Success) return new SqlError(207, "Invalid column name '" + x.Groups[1].Value + "'.");
            if ((x = Regex.Match(m, @"(?:table|index) ([^\s']+) already exists")).Success) return new SqlError(2714, "There is already an object named '" + x.Groups[1].Value + "' in the database.");
            if ((x = Regex.Match(m, @"UNIQUE constraint failed: (\S+?)\.")).Success) return new SqlError(2627, "Violation of PRIMARY KEY constraint. Cannot insert duplicate key in object 'dbo." + x.Groups[1].Value + "'.", 14);
            if ((x = Regex.Match(m, @"NOT NULL constraint failed: (\S+?)\.([^\s']+)")).Success) return new SqlError(515, "Cannot insert the value NULL into column '" + x.Groups[2].Value + "', table '" + x.Groups[1].Value + "'; column does not allow nulls.");
            if (m.Contains("FOREIGN KEY constraint failed")) return new SqlError(547, "The statement conflicted with a FOREIGN KEY constraint.");
            if ((x = Regex.Match(m, @"Must add values for the following parameters: (\S+)")).Success) return new SqlError(137, "Must declare the scalar variable \"" + x.Groups[1].Value.TrimEnd(',') + "\".", 15);
            if (m.Contains("syntax error")) return new SqlError(102, "Incorrect syntax: " + m, 15);
            return new SqlError(50000, m);
        }
    }
}
