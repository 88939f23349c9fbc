namespace Oblatix.ManicTime.Shared.Timelines.Locking;

using Oblatix.ManicTime.Shared.AsyncHelpers;

public class TimelineLockService
{
	private readonly AsyncLockWithKey _locks = new(false);

	public async Task<IDisposable> LockTimelineForUpdateAsync(string timelineKey, TimeSpan timeout, CancellationToken cancellationToken)
	{
		using var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
		timeoutSource.CancelAfter(timeout);
		try
		{
			return await _locks.LockAsync(timelineKey, timeoutSource.Token).ConfigureAwait(false);
		}
		catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
		{
			throw new TimeoutException($"Timeline {timelineKey} stayed locked for {timeout}.");
		}
	}
}
