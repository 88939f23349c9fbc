namespace Oblatix.ManicTime.Server.ActiveDirectory;

/// <summary>
/// Access to the Active Directory of the server's domain; nothing asks it for anything yet.
/// </summary>
public interface IActiveDirectoryApi
{
}
