namespace Oblatix.ManicTime.Server.Authentication;

public static class ServerAuthenticationSchemes
{
	/// <summary>Bearer tokens of ManicTime users, the default scheme.</summary>
	public const string OAuth = "OAuth";
}
