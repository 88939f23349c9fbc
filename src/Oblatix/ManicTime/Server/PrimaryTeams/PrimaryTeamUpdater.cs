using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Scheduling;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.PrimaryTeams
{
	public class PrimaryTeamUpdater(IUserDatabase userDatabase, TeamDatabase teamDatabase)
	{
		public async Task UpdateAsync(CancellationToken cancellationToken)
		{
			foreach (var user in (await userDatabase.GetAsync(UserDatabaseQuery.All, cancellationToken).ConfigureAwait(false)).Where(a => a.PrimaryTeamId != null))
			{
				var team = await teamDatabase.GetOneAsync(user.PrimaryTeamId!.Value, cancellationToken).ConfigureAwait(false);
				if (team?.CanBePrimaryTeamForUser(user.UserId) != true)
				{
					await userDatabase.SaveAsync(user with { PrimaryTeamId = null }, cancellationToken).ConfigureAwait(false);
					ApplicationLog.WriteInfo("User {0} lost primary team {1}.", user.UserId, user.PrimaryTeamId);
				}
			}
		}
	}

	public class PrimaryTeamUpdaterScheduler(PrimaryTeamUpdater primaryTeamUpdater) : PassScheduler
	{
		protected override Task RunPassAsync()
		{
			return primaryTeamUpdater.UpdateAsync(CancellationToken.None);
		}
	}
}
