namespace Oblatix.ManicTime.Server.Users;

public interface IUserService
{
}
