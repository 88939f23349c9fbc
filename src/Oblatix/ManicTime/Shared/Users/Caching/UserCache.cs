namespace Oblatix.ManicTime.Shared.Users.Caching;

public class UserCache(IUserDatabase userDatabase)
{
	public ServerUser GetByAccessToken(string accessToken)
	{
		return userDatabase.GetAsync(UserDatabaseQuery.All, CancellationToken.None).GetAwaiter().GetResult()
			.FirstOrDefault(a => a.Token == accessToken);
	}
}
