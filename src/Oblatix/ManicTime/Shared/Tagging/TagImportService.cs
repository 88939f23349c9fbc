namespace Oblatix.ManicTime.Shared.Tagging;

using Oblatix.ManicTime.Shared.Storage;
using Oblatix.ManicTime.Shared.Timelines;

/// <summary>A tag of a timeline: its tags over a time range.</summary>
public record Tag(int Id, string TimelineKey, DateTime StartTime, DateTime EndTime, string[] Tags, string Notes);

public enum TagMode
{
	/// <summary>Tags are copied as they are.</summary>
	Default
}

public class TagImportService(SqliteRecordStore store)
{
	public const string Table = "Tags";

	/// <summary>Copies the tags of <paramref name="source"/> into <paramref name="target"/>.</summary>
	public Task ImportFromTimelineAsync(Timeline target, Timeline source, TagMode tagMode, CancellationToken cancellationToken)
	{
		foreach (var tag in store.GetAll<Tag>(Table).Where(a => a.TimelineKey == source.TimelineKey))
		{
			store.Insert(Table, id => tag with { Id = id, TimelineKey = target.TimelineKey });
		}

		return Task.CompletedTask;
	}
}
