namespace Oblatix.ManicTime.Shared.Users;

using System.DirectoryServices.AccountManagement;
using System.Runtime.Versioning;

public interface IWindowsUserFinder
{
	/// <summary>The Windows user of a "DOMAIN\name" username, as a server user of type "Windows" keyed by SID; null when not found.</summary>
	ServerUser Find(string username);

	/// <summary>The domain and account of a "DOMAIN\name" logon name, with the context to look the account up in.</summary>
	WindowsUserName GetUserNameFromContext(string logonName);
}

public record WindowsUserName(string DomainName, string AccountName, PrincipalContext PrincipalContext);

/// <summary>
/// Finds Windows users through the machine's or domain's accounts (Windows only).
/// </summary>
[SupportedOSPlatform("windows")]
public class WindowsUserFinder : IWindowsUserFinder
{
	public ServerUser Find(string username)
	{
		var name = GetUserNameFromContext(username);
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
