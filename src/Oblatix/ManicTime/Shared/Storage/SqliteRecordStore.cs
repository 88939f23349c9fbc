namespace Oblatix.ManicTime.Shared.Storage;

using System.Collections.Concurrent;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;

public class SqliteRecordStore
{
	private readonly object _writeLock = new();
	private readonly ConcurrentDictionary<string, bool> _tables = new();
	private string _connectionString;

	public void Open(string databasePath)
	{
		_connectionString = new SqliteConnectionStringBuilder { DataSource = databasePath }.ToString();
		_tables.Clear();
	}

	public T[] GetAll<T>(string table)
	{
		return Query(table, $"SELECT Json FROM \"{table}\" ORDER BY rowid", null).Select(JsonConvert.DeserializeObject<T>).ToArray();
	}

	public T Get<T>(string table, object key)
	{
		var json = Query(table, $"SELECT Json FROM \"{table}\" WHERE Key = $key", key).SingleOrDefault();
		return json == null ? default : JsonConvert.DeserializeObject<T>(json);
	}

	public T Save<T>(string table, object key, T record)
	{
		Execute(table, $"INSERT INTO \"{table}\" (Key, Json) VALUES ($key, $json) ON CONFLICT (Key) DO UPDATE SET Json = excluded.Json",
			key, JsonConvert.SerializeObject(record));
		return record;
	}

	public T Insert<T>(string table, Func<int, T> create)
	{
		lock (_writeLock)
		{
			var lastId = Query(table, $"SELECT MAX(CAST(Key AS INTEGER)) FROM \"{table}\"", null).SingleOrDefault();
			var id = lastId == null ? 1 : int.Parse(lastId) + 1;
			return Save(table, id, create(id));
		}
	}

	public void Delete(string table, object key)
	{
		Execute(table, $"DELETE FROM \"{table}\" WHERE Key = $key", key, null);
	}

	private List<string> Query(string table, string sql, object key)
	{
		using var connection = Connect(table);
		using var command = CreateCommand(connection, sql, key, null);
		using var reader = command.ExecuteReader();
		var values = new List<string>();
		while (reader.Read())
		{
			values.Add(reader.IsDBNull(0) ? null : reader.GetString(0));
		}

		return values;
	}

	private void Execute(string table, string sql, object key, string json)
	{
		lock (_writeLock)
		{
			using var connection = Connect(table);
			using var command = CreateCommand(connection, sql, key, json);
			command.ExecuteNonQuery();
		}
	}

	private SqliteConnection Connect(string table)
	{
		if (_connectionString == null)
		{
			throw new InvalidOperationException("The database is not open.");
		}

		var connection = new SqliteConnection(_connectionString);
		connection.Open();
		if (_tables.TryAdd(table, true))
		{
			using var create = CreateCommand(connection, $"CREATE TABLE IF NOT EXISTS \"{table}\" (Key TEXT PRIMARY KEY, Json TEXT NOT NULL)", null, null);
			create.ExecuteNonQuery();
		}

		return connection;
	}

	private static SqliteCommand CreateCommand(SqliteConnection connection, string sql, object key, string json)
	{
		var command = connection.CreateCommand();
		command.CommandText = sql;
		command.Parameters.AddWithValue("$key", key?.ToString() ?? "");
		command.Parameters.AddWithValue("$json", json ?? "");
		return command;
	}
}
