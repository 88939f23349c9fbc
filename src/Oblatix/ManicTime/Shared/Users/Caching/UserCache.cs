namespace Oblatix.ManicTime.Shared.Users.Caching;

/// <summary>
/// Finds users by what they present; reads the user database each time, so it never answers stale data.
/// </summary>
public class UserCache(IUserDatabase userDatabase)
{
	public ServerUser GetByAccessToken(string accessToken)
	{
		return userDatabase.GetAsync(UserDatabaseQuery.All, CancellationToken.None).GetAwaiter().GetResult()
			.FirstOrDefault(a => a.Token == accessToken);
	}
}
