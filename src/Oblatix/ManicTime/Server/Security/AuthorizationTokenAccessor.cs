namespace Oblatix.ManicTime.Server.Security;

using System.Security.Claims;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Users;

public class AuthorizationTokenAccessor(
	IHttpContextAccessor httpContextAccessor,
	IGlobalAppSettingsSnapshot appSettingsSnapshot,
	IUserDatabase userDatabase,
	ServerRoleDatabase serverRoleDatabase) : IAuthorizationTokenAccessor
{
	private AuthorizationToken _token;

	public AuthorizationToken Token => _token ??= CreateToken();

	private AuthorizationToken CreateToken()
	{
		var userKey = httpContextAccessor.HttpContext?.User.FindFirstValue(ClaimTypes.NameIdentifier);
		var user = userKey == null
			? null
			: userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(appSettingsSnapshot.AuthenticationType(), userKey), default)
				.GetAwaiter().GetResult().SingleOrDefault();
		var roles = user == null
			? []
			: serverRoleDatabase.GetByUsersAsync([user.UserId], default).GetAwaiter().GetResult();

		return new AuthorizationToken(roles.Any(a => a.RoleId == WellKnownServerRoles.Administrator));
	}
}
