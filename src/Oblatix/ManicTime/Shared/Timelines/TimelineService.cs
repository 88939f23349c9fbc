namespace Oblatix.ManicTime.Shared.Timelines;

using System.Collections.Concurrent;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Storage;
using Oblatix.ManicTime.Shared.Tagging;
using Oblatix.ManicTime.Shared.Users;

public record Timeline(string TimelineKey, string SchemaName, int OwnerId, string OwnerName)
{
	public string Owner => OwnerId.ToString();
}

public interface ITimelineService
{
	Task<Timeline> GetTimelineAsync(string timelineKey, CancellationToken cancellationToken);

	Task<Timeline[]> GetTimelinesAsync(CancellationToken cancellationToken);

	Task DeleteTimelineAsync(string timelineKey, string reason, int? deletedByUserId, CancellationToken cancellationToken);

	void InvalidateCache(int userId);

	Task UpdateUserInfoAsync(int userId, CancellationToken cancellationToken);
}

public class TimelineService(SqliteRecordStore store, IUserDatabase userDatabase) : ITimelineService
{
	public const string Table = "Timelines";

	private readonly ConcurrentDictionary<string, Timeline> _cache = new();

	public Task<Timeline> GetTimelineAsync(string timelineKey, CancellationToken cancellationToken)
	{
		var timeline = _cache.TryGetValue(timelineKey, out var cached) ? cached : store.Get<Timeline>(Table, timelineKey);
		if (timeline != null)
		{
			_cache[timelineKey] = timeline;
		}

		return Task.FromResult(timeline);
	}

	public Task<Timeline[]> GetTimelinesAsync(CancellationToken cancellationToken)
	{
		return Task.FromResult(store.GetAll<Timeline>(Table));
	}

	public Task DeleteTimelineAsync(string timelineKey, string reason, int? deletedByUserId, CancellationToken cancellationToken)
	{
		foreach (var tag in store.GetAll<Tag>(TagImportService.Table).Where(a => a.TimelineKey == timelineKey))
		{
			store.Delete(TagImportService.Table, tag.Id);
		}

		store.Delete(Table, timelineKey);
		_cache.TryRemove(timelineKey, out _);
		ApplicationLog.WriteInfo("Timeline {0} deleted ({1}).", timelineKey, reason);
		return Task.CompletedTask;
	}

	public void InvalidateCache(int userId)
	{
		foreach (var timeline in _cache.Values.Where(a => a.OwnerId == userId))
		{
			_cache.TryRemove(timeline.TimelineKey, out _);
		}
	}

	public async Task UpdateUserInfoAsync(int userId, CancellationToken cancellationToken)
	{
		var user = (await userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds(userId), cancellationToken).ConfigureAwait(false)).SingleOrDefault();
		foreach (var timeline in (await GetTimelinesAsync(cancellationToken).ConfigureAwait(false)).Where(a => a.OwnerId == userId && user != null))
		{
			store.Save(Table, timeline.TimelineKey, timeline with { OwnerName = user.Username });
		}

		InvalidateCache(userId);
	}
}
