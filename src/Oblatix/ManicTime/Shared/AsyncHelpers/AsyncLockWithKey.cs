namespace Oblatix.ManicTime.Shared.AsyncHelpers;

using System.Reactive.Disposables;

public class AsyncLockWithKey(bool ignoreCase)
{
	private readonly Dictionary<string, (SemaphoreSlim Lock, int Users)> _locks = new(ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);

	public async Task<IDisposable> LockAsync(string key, CancellationToken cancellationToken)
	{
		SemaphoreSlim keyLock;
		lock (_locks)
		{
			var entry = _locks.GetValueOrDefault(key, (Lock: new SemaphoreSlim(1, 1), Users: 0));
			_locks[key] = (entry.Lock, entry.Users + 1);
			keyLock = entry.Lock;
		}

		try
		{
			await keyLock.WaitAsync(cancellationToken).ConfigureAwait(false);
		}
		catch
		{
			Leave(key);
			throw;
		}

		return Disposable.Create(() =>
		{
			keyLock.Release();
			Leave(key);
		});
	}

	private void Leave(string key)
	{
		lock (_locks)
		{
			var entry = _locks[key];
			if (entry.Users == 1)
			{
				_locks.Remove(key);
			}
			else
			{
				_locks[key] = (entry.Lock, entry.Users - 1);
			}
		}
	}
}
