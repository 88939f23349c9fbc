namespace Oblatix.ManicTime.Server.Security;

using Microsoft.AspNetCore.Identity;

/// <summary>
/// Password hashes of ASP.NET Core Identity.
/// </summary>
public class PasswordHasher
{
	private readonly PasswordHasher<object> _hasher = new();

	public string HashPassword(string password)
	{
		return _hasher.HashPassword(null, password);
	}

	public bool VerifyHashedPassword(string hashedPassword, string password)
	{
		return !string.IsNullOrEmpty(hashedPassword)
			&& _hasher.VerifyHashedPassword(null, hashedPassword, password) != PasswordVerificationResult.Failed;
	}
}
