namespace Oblatix.ManicTime.Server.ActiveDirectory;

public interface IActiveDirectoryApi
{
}
