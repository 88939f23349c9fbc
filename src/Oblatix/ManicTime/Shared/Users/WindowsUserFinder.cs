namespace Oblatix.ManicTime.Shared.Users;

using System.DirectoryServices.AccountManagement;
using System.Runtime.Versioning;

public interface IWindowsUserFinder
{
	ServerUser Find(string username);

	WindowsUserName GetUserNameFromContext(string logonName);
}

public record WindowsUserName(string DomainName, string AccountName, PrincipalContext PrincipalContext);

[SupportedOSPlatform("windows")]
public class WindowsUserFinder : IWindowsUserFinder
{
	public ServerUser Find(string username)
	{
		var name = GetUserNameFromContext(username);
		using var context = name?.PrincipalContext;
		using var principal = name == null ? null : UserPrincipal.FindByIdentity(name.PrincipalContext, name.AccountName);
		return principal == null
			? null
			: ServerUser.CreateNew("Windows", principal.Sid.Value, username, principal.DisplayName ?? "", principal.EmailAddress, null, null, null, null, 0, null);
	}

	public WindowsUserName GetUserNameFromContext(string logonName)
	{
		var parts = logonName?.Split('\\');
		if (parts is not { Length: 2 })
		{
			return null;
		}

		var domain = parts[0] is "." or "" ? Environment.MachineName : parts[0];
		var contextType = domain.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase) ? ContextType.Machine : ContextType.Domain;
		return new WindowsUserName(parts[0] == "." ? "" : parts[0], parts[1], new PrincipalContext(contextType, domain));
	}
}
