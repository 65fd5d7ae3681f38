// Stands in for SQL Server: the server's list of databases, each one SQLite file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SqlServerStandIn
{
    /// <summary>
    /// Database name → SQLite file. A database lives in <c>&lt;data&gt;/&lt;name&gt;.mdf</c> unless CREATE DATABASE
    /// named a FILENAME or sp_attach_single_file_db a file; the list is kept in <c>&lt;data&gt;/databases.txt</c>.
    /// </summary>
    internal sealed class Catalog
    {
        private readonly string _folder;
        private readonly string _listFile;
        private readonly Dictionary<string, string> _dbs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public Catalog(string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(folder);
            _listFile = Path.Combine(folder, "databases.txt");
            if (File.Exists(_listFile))
                foreach (var line in File.ReadAllLines(_listFile).Where(l => l.Contains("|")))
                    _dbs[line.Substring(0, line.IndexOf('|'))] = line.Substring(line.IndexOf('|') + 1);
            // Only master is listed here, while SQL Server always also has tempdb, model and msdb.
            if (!_dbs.ContainsKey("master")) { _dbs["master"] = Path.Combine(folder, "master.mdf"); Save(); }
        }

        public string[] Names { get { lock (_dbs) return _dbs.Keys.ToArray(); } }

        /// <summary>The file of the database, or null when the server has no such database.</summary>
        public string PathOf(string name)
        {
            string path;
            lock (_dbs) return _dbs.TryGetValue(name ?? "", out path) ? path : null;
        }

        public string ProperName(string name)
        {
            lock (_dbs) return _dbs.Keys.FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase)) ?? name;
        }

        public int IdOf(string name)
        {
            var names = Names;
            int i = Array.FindIndex(names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            // The id is the position in Names plus one, so removing a database shifts the ids of
            // those after it, whereas SQL Server keeps each database's id fixed.
            return i < 0 ? 0 : i + 1;
        }

        public void Create(string name, string file)
        {
            lock (_dbs)
            {
                if (_dbs.ContainsKey(name))
                    throw new SqlError(1801, "Database '" + name + "' already exists. Choose a different database name.");
                file = string.IsNullOrEmpty(file) ? Path.Combine(_folder, name + ".mdf") : Path.GetFullPath(file);
                if (!Directory.Exists(Path.GetDirectoryName(file)))
                    throw new SqlError(5123, "CREATE FILE encountered operating system error 3(The system cannot find the path specified.) while attempting to open or create the physical file '" + file + "'.");
                if (File.Exists(file))
                    throw new SqlError(5170, "Cannot create file '" + file + "' because it already exists. Change the file path or the file name, and retry the operation.");
                // The database is one empty SQLite file, which SQLite opens as an empty database,
                // where SQL Server would also create a log file.
                File.WriteAllBytes(file, new byte[0]);
                _dbs[name] = file;
                Save();
            }
        }

        public void Attach(string name, string file)
        {
            lock (_dbs)
            {
                if (_dbs.ContainsKey(name))
                    throw new SqlError(1801, "Database '" + name + "' already exists. Choose a different database name.");
                if (!File.Exists(file))
                    throw new SqlError(5120, "Unable to open the physical file \"" + file + "\". Operating system error 2: \"2(The system cannot find the file specified.)\".");
                _dbs[name] = Path.GetFullPath(file);
                Save();
            }
        }

        /// <summary>Removes the database from the list; with <paramref name="deleteFiles"/> (DROP) also its file.</summary>
        public void Remove(string name, bool deleteFiles)
        {
            lock (_dbs)
            {
                string file;
                // Dropping master gives 3701 here, while SQL Server refuses it with its own
                // system-database error.
                if (string.Equals(name, "master", StringComparison.OrdinalIgnoreCase) || !_dbs.TryGetValue(name, out file))
                    throw new SqlError(3701, "Cannot drop the database '" + name + "', because it does not exist or you do not have permission.");
                _dbs.Remove(name);
                Save();
                if (deleteFiles)
                    foreach (var f in new[] { file, file + "-wal", file + "-shm" })
                        if (File.Exists(f)) File.Delete(f);
            }
        }

        private void Save()
        {
            File.WriteAllLines(_listFile, _dbs.Select(kv => kv.Key + "|" + kv.Value));
        }
    }

    /// <summary>An error that goes back to the client as a TDS ERROR token with SQL Server's number.</summary>
    internal sealed class SqlError : Exception
    {
        public int Number { get; }
        public byte Class { get; }

        public SqlError(int number, string message, byte cls = 16) : base(message)
        {
            Number = number;
            Class = cls;
        }
    }
}
