namespace Oblatix.ManicTime.Server.Security;

using Microsoft.AspNetCore.Identity;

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
