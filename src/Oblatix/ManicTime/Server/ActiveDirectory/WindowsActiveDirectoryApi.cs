using System.Runtime.Versioning;

namespace Oblatix.ManicTime.Server.ActiveDirectory;

[SupportedOSPlatform("windows")]
public class WindowsActiveDirectoryApi : IActiveDirectoryApi
{
}
