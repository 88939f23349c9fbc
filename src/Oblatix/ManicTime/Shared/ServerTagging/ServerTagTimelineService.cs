namespace Oblatix.ManicTime.Shared.ServerTagging;

using Oblatix.ManicTime.Shared.Timelines;

public class ServerTagTimelineService(ITimelineService timelineService)
{
	public const string SchemaName = "ManicTime/ServerTags";

	public async Task<Timeline> GetServerTagTimelineAsync(int ownerId, CancellationToken cancellationToken)
	{
		return (await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false))
			.FirstOrDefault(a => a.OwnerId == ownerId && a.SchemaName == SchemaName);
	}
}
