namespace Oblatix.ManicTime.Shared.Users;

using System.Runtime.Versioning;
using System.Security.Principal;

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
