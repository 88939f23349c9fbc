namespace Oblatix.ManicTime.Shared.ServerTagging;

using Oblatix.ManicTime.Shared.Timelines;

/// <summary>
/// Finds the timeline that holds a user's tags on the server.
/// </summary>
public class ServerTagTimelineService(ITimelineService timelineService)
{
	public const string SchemaName = "ManicTime/ServerTags";

	public async Task<Timeline> GetServerTagTimelineAsync(int ownerId, CancellationToken cancellationToken)
	{
		return (await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false))
			.FirstOrDefault(a => a.OwnerId == ownerId && a.SchemaName == SchemaName);
	}
}
