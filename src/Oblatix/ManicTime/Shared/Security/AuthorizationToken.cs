namespace Oblatix.ManicTime.Shared.Security;

/// <summary>
/// What the signed-in user may do: an administrator every operation, others none of these.
/// </summary>
public class AuthorizationToken(bool isAdministrator)
{
	public bool IsAuthorized(Operation operation)
	{
		return isAdministrator;
	}

	public void AssertAuthorized(Operation operation)
	{
		if (!IsAuthorized(operation))
		{
			throw new UnauthorizedAccessException($"Operation {operation} is not allowed.");
		}
	}
}

public interface IAuthorizationTokenAccessor
{
	AuthorizationToken Token { get; }
}
