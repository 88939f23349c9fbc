namespace Oblatix.ManicTime.Shared.Users;

public interface IUserDatabase
{
	Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken);

	/// <summary>Saves the user; a new one (<see cref="ServerUser.UserId"/> 0) gets the next id.</summary>
	Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken);

	Task<ServerUser[]> GetAllUsersAsync(CancellationToken cancellationToken);

	Task<ServerUser[]> GetAllDeletedAsync(CancellationToken cancellationToken);

	/// <summary>The users with the ids (none: all) or, where ids are null, with the usernames.</summary>
	Task<ServerUser[]> GetManyAsync(int[] userIds, string[] userNames, CancellationToken cancellationToken);

	/// <summary>The first user whose SID or username is one of <paramref name="accounts"/>.</summary>
	Task<ServerUser> GetOneAsync(string[] accounts, CancellationToken cancellationToken);

	Task<ServerUser> GetOneAsync(int userId, CancellationToken cancellationToken);

	/// <summary>The server's website user (<see cref="ServerUser.IsDefault"/>).</summary>
	Task<IUserSource> GetServerUserAsync(CancellationToken cancellationToken);

	/// <summary>Creates a user of the server's authentication type.</summary>
	Task<ServerUser> CreateAsync(UserTemplate template, CancellationToken cancellationToken);

	Task<ServerUser> UpdateUserDefaultAsync(int userId, bool isDefault, CancellationToken cancellationToken);

	Task<ServerUser> UpdateUserPrimaryTeamAsync(int userId, int? primaryTeamId, CancellationToken cancellationToken);

	Task UpdateUserNameAsync(int userId, string username, CancellationToken cancellationToken);

	Task UpdateUserDisplayName(int userId, string name, CancellationToken cancellationToken);

	Task UpdateUserEmailAsync(int userId, string email, CancellationToken cancellationToken);

	Task UpdateUserSidAsync(int userId, string sid, CancellationToken cancellationToken);

	Task SetUserLockedAsync(int userId, bool locked, CancellationToken cancellationToken);
}
