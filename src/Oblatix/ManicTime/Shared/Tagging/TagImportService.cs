namespace Oblatix.ManicTime.Shared.Tagging;

using Oblatix.ManicTime.Shared.Storage;
using Oblatix.ManicTime.Shared.Timelines;

public record Tag(int Id, string TimelineKey, DateTime StartTime, DateTime EndTime, string[] Tags, string Notes);

public enum TagMode
{
	Default
}

public class TagImportService(SqliteRecordStore store)
{
	public const string Table = "Tags";

	public Task ImportFromTimelineAsync(Timeline target, Timeline source, TagMode tagMode, CancellationToken cancellationToken)
	{
		foreach (var tag in store.GetAll<Tag>(Table).Where(a => a.TimelineKey == source.TimelineKey))
		{
			store.Insert(Table, id => tag with { Id = id, TimelineKey = target.TimelineKey });
		}

		return Task.CompletedTask;
	}
}
