namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// A user of the server. ManicTime users have <see cref="UserType"/> "ManicTime" and the lower-case username as <see cref="UserKey"/>;
/// <see cref="LockSecret"/>, <see cref="Token"/> and the reset and cookie secrets are kept encrypted with KeyCipher, <see cref="Password"/> as a hash.
/// </summary>
public record ServerUser
{
	public int UserId { get; init; }
	public string UserType { get; init; }
	public string UserKey { get; init; }
	public string Username { get; init; }
	public string Name { get; init; }
	public string Email { get; init; }
	public string LockSecret { get; init; }
	public string Password { get; init; }
	public string Token { get; init; }
	public string CookieSecret { get; init; }
	public string PasswordResetSecret { get; init; }
	public DateTime? PasswordResetDate { get; init; }
	public string MailError { get; init; }
	public int? PrimaryTeamId { get; init; }
	public bool Archived { get; init; }
	public bool Deleted { get; init; }

	public static ServerUser CreateNew(string userType, string userKey, string username, string name, string email,
		string lockSecret, string password, string token, string cookieSecret, int userId, int? primaryTeamId)
	{
		return new ServerUser
		{
			UserType = userType, UserKey = userKey, Username = username, Name = name, Email = email, LockSecret = lockSecret,
			Password = password, Token = token, CookieSecret = cookieSecret, UserId = userId, PrimaryTeamId = primaryTeamId
		};
	}
}
