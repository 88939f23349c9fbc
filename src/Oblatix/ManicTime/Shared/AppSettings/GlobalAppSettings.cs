namespace Oblatix.ManicTime.Shared.AppSettings;

using System.Reactive.Disposables;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

public class GlobalAppSettings
{
	private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() });
	private readonly string _path;
	private readonly SemaphoreSlim _updateLock = new(1, 1);
	private readonly List<Action<IGlobalAppSettingsSnapshot>> _subscribers = new();
	private GlobalAppSettingsSnapshot _snapshot;

	public GlobalAppSettings(string path)
	{
		_path = Path.GetFullPath(path);
		_snapshot = Load();
	}

	public IGlobalAppSettingsSnapshot GetSnapshot(string tenantId = null, bool reload = false)
	{
		return reload ? _snapshot = Load() : _snapshot;
	}

	public IGlobalAppSettingsSnapshot GetSnapshotForGlobalScope(string tenantId = null, bool reload = false)
	{
		return GetSnapshot(null, reload);
	}

	public Task<IGlobalAppSettingsUpdater> GetUpdaterAsync(CancellationToken cancellationToken = default)
	{
		return GetUpdaterForGlobalScopeAsync(cancellationToken);
	}

	public async Task<IGlobalAppSettingsUpdater> GetUpdaterForGlobalScopeAsync(CancellationToken cancellationToken = default)
	{
		await _updateLock.WaitAsync(cancellationToken).ConfigureAwait(false);
		return new Updater(this, (JObject)_snapshot.Settings.DeepClone());
	}

	public IDisposable Subscribe(Action<IGlobalAppSettingsSnapshot> onChanged)
	{
		lock (_subscribers)
		{
			_subscribers.Add(onChanged);
		}

		return Disposable.Create(() =>
		{
			lock (_subscribers)
			{
				_subscribers.Remove(onChanged);
			}
		});
	}

	private GlobalAppSettingsSnapshot Load()
	{
		return new GlobalAppSettingsSnapshot(JObject.Parse(File.ReadAllText(_path)), Path.GetDirectoryName(_path));
	}

	private async Task CommitAsync(JObject settings, CancellationToken cancellationToken)
	{
		await File.WriteAllTextAsync(_path, settings.ToString(Formatting.Indented), cancellationToken).ConfigureAwait(false);
		_snapshot = new GlobalAppSettingsSnapshot((JObject)settings.DeepClone(), _snapshot.Directory);

		Action<IGlobalAppSettingsSnapshot>[] subscribers;
		lock (_subscribers)
		{
			subscribers = _subscribers.ToArray();
		}

		foreach (var subscriber in subscribers)
		{
			subscriber(_snapshot);
		}
	}

	private class GlobalAppSettingsSnapshot(JObject settings, string directory) : IGlobalAppSettingsSnapshot
	{
		public JObject Settings { get; } = settings;

		public string Directory { get; } = directory;

		public T Get<T>(string key)
		{
			var token = Settings.SelectToken(key);
			return token == null || token.Type == JTokenType.Null ? default : token.ToObject<T>(Serializer);
		}
	}

	private class Updater(GlobalAppSettings owner, JObject settings) : IGlobalAppSettingsUpdater
	{
		private bool _disposed;

		public string Directory => owner._snapshot.Directory;

		public T Get<T>(string key)
		{
			return new GlobalAppSettingsSnapshot(settings, Directory).Get<T>(key);
		}

		public void Set(string key, object value)
		{
			var parts = key.Split('.');
			var parent = settings;
			foreach (var part in parts[..^1])
			{
				parent = parent[part] as JObject ?? (JObject)(parent[part] = new JObject());
			}

			if (value == null)
			{
				parent.Remove(parts[^1]);
			}
			else
			{
				parent[parts[^1]] = JToken.FromObject(value, Serializer);
			}
		}

		public Task CommitAsync(CancellationToken cancellationToken = default)
		{
			return owner.CommitAsync(settings, cancellationToken);
		}

		public void Dispose()
		{
			if (!_disposed)
			{
				_disposed = true;
				owner._updateLock.Release();
			}
		}
	}
}
