namespace Oblatix.ManicTime.Server.ActiveDirectory;

using System.Runtime.Versioning;

[SupportedOSPlatform("windows")]
public class WindowsActiveDirectoryApi : IActiveDirectoryApi
{
}
