namespace Oblatix.ManicTime.Shared.Timelines.Locking;

using Oblatix.ManicTime.Shared.AsyncHelpers;

/// <summary>
/// Holds a timeline for one update at a time.
/// </summary>
public class TimelineLockService
{
	private readonly AsyncLockWithKey _locks = new(false);

	/// <exception cref="TimeoutException">The timeline stayed locked past <paramref name="timeout"/>.</exception>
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
