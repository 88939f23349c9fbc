namespace Oblatix.ManicTime.Shared.Users;

using Autofac;

public interface IUserContextScopeFactory
{
	/// <summary>A lifetime scope of the container for the work on one user's data, tagged with the user's id.</summary>
	ILifetimeScope Create(int userId);
}

public class UserContextScopeFactory(ILifetimeScope lifetimeScope) : IUserContextScopeFactory
{
	public ILifetimeScope Create(int userId)
	{
		return lifetimeScope.BeginLifetimeScope(userId);
	}
}
