namespace Oblatix.ManicTime.Server.Users;

/// <summary>
/// The service of the server's users, <see cref="UserService"/>.
/// </summary>
public interface IUserService
{
}
