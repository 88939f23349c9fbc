namespace Oblatix.ManicTime.Shared.Users;

using Oblatix.ManicTime.Shared.Storage;

public class UserDatabase(SqliteRecordStore store) : IUserDatabase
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
}
