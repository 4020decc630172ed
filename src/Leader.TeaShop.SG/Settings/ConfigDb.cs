using System.Collections.Concurrent;
using System.Data.SQLite;
using Microsoft.Extensions.Configuration;

namespace SqliteAppSettings
{
    public static class SQLiteInit
    {
        /// <summary>
        /// The folder of the program's databases; a Data folder beside the program unless set.
        /// </summary>
        public static string DataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Data");

        /// <summary>
        /// Opens the database file of that name in DataPath, creating the folder and the file when
        /// absent.
        /// </summary>
        public static SQLiteConnection OpenDb(string filename)
        {
            Directory.CreateDirectory(DataPath);
            var connection = new SQLiteConnection(new SQLiteConnectionStringBuilder
            {
                DataSource = Path.Combine(DataPath, filename),
                BusyTimeout = 5000,
            }.ConnectionString);
            connection.Open();
            return connection;
        }
    }

    /// <summary>
    /// The settings store: one row per section and key in AppSettings.db, cached in memory.
    /// </summary>
    public class ConfigDb
    {
        public const string Filename = "AppSettings.db";
        public static ConfigDb Instance { get; } = new();

        ConcurrentDictionary<(string Section, string Key), string> _rows;
        string _path;

        ConcurrentDictionary<(string Section, string Key), string> Rows
        {
            get
            {
                lock (this)
                {
                    // A changed data folder is another store; the folder is taken before the read, so
                    // that a change during the read makes the next call read again.
                    var path = SQLiteInit.DataPath;
                    if (_rows == null || _path != path)
                    {
                        var rows = new ConcurrentDictionary<(string, string), string>(KeyComparer.Instance);
                        using var db = Open();
                        using var cmd = new SQLiteCommand("Select Section, Key, Value from Settings", db);
                        using var reader = cmd.ExecuteReader();
                        while (reader.Read())
                            rows[(reader.GetString(0), reader.GetString(1))] = reader.GetString(2);
                        _rows = rows;
                        _path = path;
                    }
                    return _rows;
                }
            }
        }

        public static SQLiteConnection Open()
        {
            var db = SQLiteInit.OpenDb(Filename);
            using var cmd = new SQLiteCommand("Create Table If Not Exists Settings (Section TEXT NOT NULL, Key TEXT NOT NULL COLLATE NOCASE, Value TEXT NOT NULL, PRIMARY KEY (Section COLLATE NOCASE, Key))", db);
            cmd.ExecuteNonQuery();
            return db;
        }

        public IEnumerable<(string Section, string Key, string Value)> GetRows()
            => Rows.Select(row => (row.Key.Section, row.Key.Key, row.Value)).OrderBy(row => row.Section).ThenBy(row => row.Key);

        public string GetValue(string section, string key)
            => Rows.TryGetValue((section, key), out var value) ? value : null;

        /// <summary>
        /// Stores the value of section:key; null removes it, so its default applies again.
        /// </summary>
        public void UpdateRow(string section, string key, string value)
        {
            var rows = Rows;
            using var db = Open();
            using var cmd = new SQLiteCommand(value == null
                ? "Delete from Settings where Section = @section and Key = @key"
                : "Insert or Replace into Settings (Section, Key, Value) values (@section, @key, @value)", db);
            cmd.Parameters.AddWithValue("@section", section);
            cmd.Parameters.AddWithValue("@key", key);
            cmd.Parameters.AddWithValue("@value", value);
            cmd.ExecuteNonQuery();
            if (value == null)
                rows.TryRemove((section, key), out _);
            else
                rows[(section, key)] = value;
        }

        sealed class KeyComparer : IEqualityComparer<(string Section, string Key)>
        {
            public static readonly KeyComparer Instance = new();
            public bool Equals((string Section, string Key) x, (string Section, string Key) y)
                => StringComparer.OrdinalIgnoreCase.Equals(x.Section, y.Section) && StringComparer.OrdinalIgnoreCase.Equals(x.Key, y.Key);
            public int GetHashCode((string Section, string Key) obj)
                => HashCode.Combine(StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Section), StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Key));
        }
    }

    /// <summary>
    /// Makes the settings store a configuration source: "section:key" reads and writes its row.
    /// </summary>
    public class SqliteConfigurationSource : IConfigurationSource
    {
        public IConfigurationProvider Build(IConfigurationBuilder builder) => new Provider();

        sealed class Provider : ConfigurationProvider
        {
            public override bool TryGet(string key, out string value)
            {
                value = null;
                var index = key.IndexOf(':');
                return index > 0 && (value = ConfigDb.Instance.GetValue(key[..index], key[(index + 1)..])) != null;
            }

            public override void Set(string key, string value)
            {
                var index = key.IndexOf(':');
                if (index > 0)
                    ConfigDb.Instance.UpdateRow(key[..index], key[(index + 1)..], value);
            }
        }
    }
}
