namespace Oblatix.ManicTime.Shared.Teams;

using System.Reactive.Subjects;
using Oblatix.ManicTime.Shared.Storage;

public class TeamDatabase(SqliteRecordStore store)
{
	public const string Table = "Teams";

	private readonly Subject<TeamSaved> _saved = new();

	public IObservable<TeamSaved> Saved => _saved;

	public Task<Team> GetOneAsync(int teamId, CancellationToken cancellationToken)
	{
		return Task.FromResult(store.Get<Team>(Table, teamId));
	}

	public Task<UserTeam[]> GetByUsersAsync(int[] userIds, TeamType teamType, CancellationToken cancellationToken)
	{
		return Task.FromResult(store.GetAll<Team>(Table)
			.Where(team => team.Type == teamType)
			.SelectMany(team => team.Members.Select(a => a.UserId).Distinct().Where(userIds.Contains).Select(userId => new UserTeam(userId, team)))
			.ToArray());
	}

	public async Task AddUserTeamsAsync(int userId, int[] teamIds, CancellationToken cancellationToken)
	{
		foreach (var team in teamIds.Select(teamId => store.Get<Team>(Table, teamId)).Where(a => a != null && !a.Members.Contains(new TeamMember(userId, null))))
		{
			store.Save(Table, team.Id, team with { Members = [.. team.Members, new TeamMember(userId, null)] });
		}

		await NotifyTeamRelationDatabaseChangeAsync().ConfigureAwait(false);
	}

	public async Task DeleteAllUserTeamsAsync(int[] userIds, CancellationToken cancellationToken)
	{
		await DeleteAllUserTeamsAsyncNoNotify(userIds).ConfigureAwait(false);
		await NotifyTeamRelationDatabaseChangeAsync().ConfigureAwait(false);
	}

	public Task DeleteAllUserTeamsAsyncNoNotify(int[] userIds)
	{
		foreach (var team in store.GetAll<Team>(Table).Where(team => team.Members.Any(a => userIds.Contains(a.UserId))))
		{
			store.Save(Table, team.Id, team with { Members = team.Members.Where(a => !userIds.Contains(a.UserId)).ToArray() });
		}

		return Task.CompletedTask;
	}

	public Task NotifyTeamRelationDatabaseChangeAsync()
	{
		_saved.OnNext(new TeamSaved());
		return Task.CompletedTask;
	}
}
