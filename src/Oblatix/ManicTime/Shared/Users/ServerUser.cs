namespace Oblatix.ManicTime.Shared.Users;

// LockSecret, Token, CookieSecret and PasswordResetSecret are kept encrypted with KeyCipher, Password as a hash.
public record ServerUser : IUserSource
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

	public bool IsDefault { get; init; }

	public int Id => UserId;
	public string UserName => Username;
	public string DisplayName => Name;
	public string Sid => UserKey;
	public bool IsImported => UserType != "ManicTime";
	public bool IsLocked => LockSecret != null;

	public static ServerUser CreateNew(string userType, string userKey, string username, string name, string email,
		string lockSecret, string password, string token, string cookieSecret, int userId, int? primaryTeamId)
	{
		return new ServerUser
		{
			UserType = userType, UserKey = userKey, Username = username, Name = name, Email = email, LockSecret = lockSecret,
			Password = password, Token = token, CookieSecret = cookieSecret, UserId = userId, PrimaryTeamId = primaryTeamId
		};
	}

	public Task<UserDetails> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken) => Task.FromResult(new UserDetails(Name, Email));

	public ServerUser Update(string username, string name, string userKey, string email) =>
		this with { Username = username, Name = name, UserKey = userKey, Email = email ?? Email };

	public ServerUser Lock(string lockSecret) => this with { LockSecret = lockSecret };

	public ServerUser Unlock(string password, string token, string cookieSecret) =>
		this with { LockSecret = null, Password = password, Token = token, CookieSecret = cookieSecret };

	public ServerUser ForgetPassword(string passwordResetSecret, DateTime passwordResetDate) =>
		this with { PasswordResetSecret = passwordResetSecret, PasswordResetDate = passwordResetDate };

	public ServerUser ResetPassword(string password, string token, string cookieSecret) =>
		RemoveResetPassword() with { Password = password, Token = token, CookieSecret = cookieSecret };

	public ServerUser ResetPasswordHard(string password, string token, string cookieSecret) => ResetPassword(password, token, cookieSecret);

	public ServerUser RemoveResetPassword() => this with { PasswordResetSecret = null, PasswordResetDate = null };

	public ServerUser SetMailError(string mailError) => this with { MailError = mailError };

	public ServerUser Archive() => this with { Archived = true };

	public ServerUser Delete() => this with { Deleted = true };
}
