namespace Oblatix.ManicTime.Shared.Security;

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
