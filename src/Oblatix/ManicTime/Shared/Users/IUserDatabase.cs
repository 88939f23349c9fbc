namespace Oblatix.ManicTime.Shared.Users;

public interface IUserDatabase
{
	Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken);

	/// <summary>Saves the user; a new one (<see cref="ServerUser.UserId"/> 0) gets the next id.</summary>
	Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken);
}
