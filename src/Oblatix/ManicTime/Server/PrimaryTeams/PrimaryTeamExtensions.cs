/*
 * Decides whether a user may have this team as primary. Only a membership with no EnvironmentId
 * counts.
 */
using System.Linq;
using Oblatix.ManicTime.Shared.Teams;

namespace Oblatix.ManicTime.Server.PrimaryTeams
{
	public static class PrimaryTeamExtensions
	{
		public static bool CanBePrimaryTeamForUser(this Team team, int userId)
		{
			return team.Members.Any(a => a.UserId == userId && a.EnvironmentId == null);
		}
	}
}
