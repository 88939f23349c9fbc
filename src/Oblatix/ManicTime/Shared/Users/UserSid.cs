namespace Oblatix.ManicTime.Shared.Users;

using System.Runtime.Versioning;
using System.Security.Principal;

/// <summary>A Windows account name (<see cref="Value"/>) and the SID it has (<see cref="Type"/>; null when Windows does not know it).</summary>
public record UserSid(string Value, string Type)
{
	[SupportedOSPlatform("windows")]
	public static UserSid CreateWindows(string accountName)
	{
		try
		{
			return new UserSid(accountName, new NTAccount(accountName).Translate(typeof(SecurityIdentifier)).Value);
		}
		catch (IdentityNotMappedException)
		{
			return new UserSid(accountName, null);
		}
	}
}
