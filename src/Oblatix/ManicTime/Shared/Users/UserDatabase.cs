namespace Oblatix.ManicTime.Shared.Users;

using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Storage;

public class UserDatabase(SqliteRecordStore store, GlobalAppSettings appSettings) : IUserDatabase
{
	private const string Table = "Users";

	public Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken)
	{
		return Task.FromResult(store.GetAll<ServerUser>(Table).Where(query.Matches).ToArray());
	}

	public Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken)
	{
		return Task.FromResult(user.UserId == 0
			? store.Insert(Table, id => user with { UserId = id })
			: store.Save(Table, user.UserId, user));
	}

	public Task<ServerUser[]> GetAllUsersAsync(CancellationToken cancellationToken) => GetAsync(UserDatabaseQuery.All, cancellationToken);

	public Task<ServerUser[]> GetAllDeletedAsync(CancellationToken cancellationToken)
	{
		return Task.FromResult(store.GetAll<ServerUser>(Table).Where(a => a.Deleted).ToArray());
	}

	public async Task<ServerUser[]> GetManyAsync(int[] userIds, string[] userNames, CancellationToken cancellationToken)
	{
		return (await GetAllUsersAsync(cancellationToken).ConfigureAwait(false))
			.Where(a => userIds == null ? userNames.Contains(a.Username, StringComparer.OrdinalIgnoreCase) : userIds.Length == 0 || userIds.Contains(a.UserId))
			.ToArray();
	}

	public async Task<ServerUser> GetOneAsync(string[] accounts, CancellationToken cancellationToken)
	{
		return (await GetAllUsersAsync(cancellationToken).ConfigureAwait(false))
			.FirstOrDefault(a => accounts.Any(account => account != null && (account == a.Sid || account.Equals(a.Username, StringComparison.OrdinalIgnoreCase))));
	}

	public async Task<ServerUser> GetOneAsync(int userId, CancellationToken cancellationToken)
	{
		return (await GetAsync(UserDatabaseQuery.All.WithUserIds(userId), cancellationToken).ConfigureAwait(false)).SingleOrDefault();
	}

	public async Task<IUserSource> GetServerUserAsync(CancellationToken cancellationToken)
	{
		return (await GetAllUsersAsync(cancellationToken).ConfigureAwait(false)).FirstOrDefault(a => a.IsDefault);
	}

	public Task<ServerUser> CreateAsync(UserTemplate template, CancellationToken cancellationToken)
	{
		return SaveAsync(ServerUser.CreateNew(appSettings.GetSnapshot().AuthenticationType(), template.Sid, template.UserName, template.DisplayName,
			template.Email, template.IsLocked ? "" : null, null, null, null, 0, null), cancellationToken);
	}

	public Task<ServerUser> UpdateUserDefaultAsync(int userId, bool isDefault, CancellationToken cancellationToken) =>
		UpdateAsync(userId, a => a with { IsDefault = isDefault }, cancellationToken);

	public Task<ServerUser> UpdateUserPrimaryTeamAsync(int userId, int? primaryTeamId, CancellationToken cancellationToken) =>
		UpdateAsync(userId, a => a with { PrimaryTeamId = primaryTeamId }, cancellationToken);

	public Task UpdateUserNameAsync(int userId, string username, CancellationToken cancellationToken) =>
		UpdateAsync(userId, a => a with { Username = username }, cancellationToken);

	public Task UpdateUserDisplayName(int userId, string name, CancellationToken cancellationToken) =>
		UpdateAsync(userId, a => a with { Name = name }, cancellationToken);

	public Task UpdateUserEmailAsync(int userId, string email, CancellationToken cancellationToken) =>
		UpdateAsync(userId, a => a with { Email = email }, cancellationToken);

	public Task UpdateUserSidAsync(int userId, string sid, CancellationToken cancellationToken) =>
		UpdateAsync(userId, a => a with { UserKey = sid }, cancellationToken);

	public Task SetUserLockedAsync(int userId, bool locked, CancellationToken cancellationToken) =>
		UpdateAsync(userId, a => a with { LockSecret = locked ? "" : null }, cancellationToken);

	private async Task<ServerUser> UpdateAsync(int userId, Func<ServerUser, ServerUser> update, CancellationToken cancellationToken)
	{
		return await SaveAsync(update(await GetOneAsync(userId, cancellationToken).ConfigureAwait(false)), cancellationToken).ConfigureAwait(false);
	}
}
