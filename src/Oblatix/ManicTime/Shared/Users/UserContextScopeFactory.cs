namespace Oblatix.ManicTime.Shared.Users;

using Autofac;

public interface IUserContextScopeFactory
{
	ILifetimeScope Create(int userId);
}

public class UserContextScopeFactory(ILifetimeScope lifetimeScope) : IUserContextScopeFactory
{
	public ILifetimeScope Create(int userId)
	{
		return lifetimeScope.BeginLifetimeScope(userId);
	}
}
