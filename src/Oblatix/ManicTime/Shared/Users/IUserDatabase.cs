namespace Oblatix.ManicTime.Shared.Users;

public interface IUserDatabase
{
	Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken);

	Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken);

	Task<ServerUser[]> GetAllUsersAsync(CancellationToken cancellationToken);

	Task<ServerUser[]> GetAllDeletedAsync(CancellationToken cancellationToken);

	Task<ServerUser[]> GetManyAsync(int[] userIds, string[] userNames, CancellationToken cancellationToken);

	Task<ServerUser> GetOneAsync(string[] accounts, CancellationToken cancellationToken);

	Task<ServerUser> GetOneAsync(int userId, CancellationToken cancellationToken);

	Task<IUserSource> GetServerUserAsync(CancellationToken cancellationToken);

	Task<ServerUser> CreateAsync(UserTemplate template, CancellationToken cancellationToken);

	Task<ServerUser> UpdateUserDefaultAsync(int userId, bool isDefault, CancellationToken cancellationToken);

	Task<ServerUser> UpdateUserPrimaryTeamAsync(int userId, int? primaryTeamId, CancellationToken cancellationToken);

	Task UpdateUserNameAsync(int userId, string username, CancellationToken cancellationToken);

	Task UpdateUserDisplayName(int userId, string name, CancellationToken cancellationToken);

	Task UpdateUserEmailAsync(int userId, string email, CancellationToken cancellationToken);

	Task UpdateUserSidAsync(int userId, string sid, CancellationToken cancellationToken);

	Task SetUserLockedAsync(int userId, bool locked, CancellationToken cancellationToken);
}
