using System.Reflection;
using System.Text.RegularExpressions;

namespace System.Data.SQLite;

/// <summary>
/// Query helpers on a connection. Values always go in as parameters: each property of the param
/// object binds @PropertyName; a @name in the text that the object does not give binds null, so one
/// query can serve callers that bind different names. Without an object the caller binds them.
/// </summary>
public static class SQLiteExtensions
{
    public static SQLiteCommand CreateCommand(this SQLiteConnection connect, string sql, object param = null)
    {
        var cmd = connect.CreateCommand();
        cmd.CommandText = sql;
        if (param == null)
        {
            return cmd;
        }

        var values = param.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(param),
            StringComparer.OrdinalIgnoreCase);
        foreach (var name in Regex.Matches(sql, @"@(\w+)").Select(m => m.Groups[1].Value)
                     .Distinct(StringComparer.OrdinalIgnoreCase))
        {
            var value = values.GetValueOrDefault(name);
            // A time with its offset goes in as round-trip text, which DateTimeOffset.Parse reads in any culture.
            cmd.Parameters.AddWithValue("@" + name, value is DateTimeOffset time ? time.ToString("o") : value ?? DBNull.Value);
        }
        return cmd;
    }

    public static async Task<int> ExecuteNonQueryAsync(this SQLiteConnection connect, string sql, object param,
        CancellationToken cancellationToken = default)
    {
        await using var cmd = connect.CreateCommand(sql, param);
        return await cmd.ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>
    /// The first column of the first row as T; default when there is no row.
    /// </summary>
    public static async Task<T> ExecuteScalarAsync<T>(this SQLiteConnection connect, string sql, object param,
        CancellationToken cancellationToken = default)
    {
        await using var cmd = connect.CreateCommand(sql, param);
        var value = await cmd.ExecuteScalarAsync(cancellationToken);
        return value is null or DBNull ? default : value is T t ? t : (T)Convert.ChangeType(value, typeof(T));
    }

    /// <summary>
    /// Every result of the query, one table each, in order; statements without a result add none.
    /// Rows come in unchanged, so that rows added later are the table's Added rows.
    /// </summary>
    public static async Task<SQLiteDataSet> ExecuteDataTableAsync(this SQLiteConnection connect, string sql, object param,
        CancellationToken cancellationToken = default)
    {
        await using var cmd = connect.CreateCommand(sql, param);
        await using var reader = await cmd.ExecuteReaderAsync(cancellationToken);
        var data = new SQLiteDataSet();
        do
        {
            if (reader.FieldCount == 0)
            {
                continue;
            }

            // Columns are filled by hand: a DataAdapter would rename columns whose names differ
            // only in case (UserId, UserID).
            var table = data.Tables.Add();
            for (var i = 0; i < reader.FieldCount; i++)
            {
                table.Columns.Add(reader.GetName(i), typeof(object));
            }

            while (await reader.ReadAsync(cancellationToken))
            {
                var values = new object[reader.FieldCount];
                reader.GetValues(values);
                table.Rows.Add(values);
            }
        } while (await reader.NextResultAsync(cancellationToken));

        data.AcceptChanges();
        return data;
    }

    public static Task<SQLiteBulkCopy> CreateBulkCopyAsync(this SQLiteConnection connect, string table,
        Action<SQLiteBulkCopy> configure)
    {
        var bulk = new SQLiteBulkCopy(connect, table);
        configure?.Invoke(bulk);
        return Task.FromResult(bulk);
    }
}

/// <summary>
/// The results of ExecuteDataTableAsync. Rows are those of the first result.
/// </summary>
public class SQLiteDataSet : DataSet
{
    public DataRowCollection Rows => Tables[0].Rows;

    /// <summary>
    /// The rows of the first result that has a column for each settable property of T, as T.
    /// </summary>
    public List<T> GetData<T>() where T : new()
    {
        var props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite).ToArray();
        var table = Tables.Cast<DataTable>().FirstOrDefault(t => props.All(p => t.Columns.Contains(p.Name)));
        if (table == null)
        {
            return [];
        }

        return table.Rows.Cast<DataRow>().Where(row => row.RowState != DataRowState.Deleted).Select(row =>
        {
            var item = new T();
            foreach (var p in props)
            {
                var value = row[p.Name];
                var type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                p.SetValue(item, value is DBNull ? null : Convert.ChangeType(value, type));
            }
            return item;
        }).ToList();
    }
}

/// <summary>
/// Writes rows of a DataTable into a table of the database, one insert per row in one transaction.
/// </summary>
public class SQLiteBulkCopy(SQLiteConnection connect, string destinationTable) : IAsyncDisposable
{
    public List<string> ColumnMaps { get; } = [];

    public SQLiteBulkCopy AddColumnMaps(params string[] columns)
    {
        ColumnMaps.AddRange(columns);
        return this;
    }

    /// <summary>
    /// Inserts the rows in the given state; the mapped columns have the same name in both tables.
    /// </summary>
    public async Task<int> WriteToServerAsync(DataTable table, DataRowState state, CancellationToken cancellationToken = default)
    {
        var sql = $"Insert into \"{destinationTable}\" ({string.Join(",", ColumnMaps.Select(c => $"\"{c}\""))}) " +
                  $"values ({string.Join(",", ColumnMaps.Select((_, i) => "@p" + i))})";
        await using var transaction = await connect.BeginTransactionAsync(cancellationToken);
        var count = 0;
        foreach (var row in table.Rows.Cast<DataRow>().Where(row => row.RowState == state))
        {
            await using var cmd = connect.CreateCommand();
            cmd.CommandText = sql;
            for (var i = 0; i < ColumnMaps.Count; i++)
            {
                cmd.Parameters.AddWithValue("@p" + i, row[ColumnMaps[i]]);
            }
            count += await cmd.ExecuteNonQueryAsync(cancellationToken);
        }
        await transaction.CommitAsync(cancellationToken);
        return count;
    }

    public ValueTask DisposeAsync() => ValueTask.CompletedTask;
}
