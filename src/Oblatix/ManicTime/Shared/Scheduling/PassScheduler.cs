namespace Oblatix.ManicTime.Shared.Scheduling;

using System.Reactive.Disposables;
using Oblatix.ManicTime.Shared.Logging;

public abstract class PassScheduler
{
	private readonly SemaphoreSlim _passLock = new(1, 1);
	private readonly object _timerLock = new();
	private Timer _timer;

	public void Schedule(TimeSpan delay)
	{
		lock (_timerLock)
		{
			_timer?.Dispose();
			_timer = new Timer(_ => _ = RunAsync(), null, delay, Timeout.InfiniteTimeSpan);
		}
	}

	public async Task<IDisposable> PauseAsync()
	{
		await _passLock.WaitAsync().ConfigureAwait(false);
		return Disposable.Create(() => _passLock.Release());
	}

	public async Task StopAsync()
	{
		lock (_timerLock)
		{
			_timer?.Dispose();
			_timer = null;
		}

		(await PauseAsync().ConfigureAwait(false)).Dispose();
	}

	protected abstract Task RunPassAsync();

	private async Task RunAsync()
	{
		using (await PauseAsync().ConfigureAwait(false))
		{
			try
			{
				await RunPassAsync().ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				ApplicationLog.WriteError(ex);
			}
		}
	}
}
