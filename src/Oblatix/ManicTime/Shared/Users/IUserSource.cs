namespace Oblatix.ManicTime.Shared.Users;

public interface IUserSource
{
	string UserType { get; }
	string UserKey { get; }
	string Username { get; }
	string DisplayName { get; }
	string Email { get; }
	bool IsLocked { get; }

	string UserName => Username;
	string Sid => UserKey;
	bool IsImported => UserType != "ManicTime";
	bool IsTimelineLocked => false;

	Task<UserDetails> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken);
}

public record UserDetails(string Name, string Email);

public record ManicTimeUser : IUserSource
{
	public string UserType => "ManicTime";
	public string UserKey => Username?.ToLower();
	public string Username { get; init; }
	public string DisplayName { get; init; } = "";
	public string Email { get; init; }
	public bool IsLocked => LockSecret != null;
	public string LockSecret { get; init; }
	public string Password { get; init; }
	public string Token { get; init; }
	public string CookieSecret { get; init; }
	public string PasswordResetSecret { get; init; }
	public DateTime? PasswordResetDate { get; init; }

	public Task<UserDetails> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken)
	{
		return Task.FromResult(new UserDetails(DisplayName, Email));
	}
}

public record GetOrCreateUserResult(ServerUser ServerUser, bool Existed);

public class UserNotFoundException() : Exception("User not found.");

public static class UserTypeAndKey
{
	public static string Format(string userType, string userKey) => $"{userType}/{userKey}";
}

public class UserTemplate
{
	public string DisplayName { get; init; }
	public string UserName { get; init; }
	public bool IsImported { get; init; }
	public bool IsLocked { get; init; }
	public string Email { get; init; }
	public string Sid { get; init; }
	public Guid Guid { get; init; }
	public bool IsEmailLocked { get; init; }
	public bool IsTimelineLocked { get; init; }
}
