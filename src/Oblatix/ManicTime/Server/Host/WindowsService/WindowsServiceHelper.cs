namespace Oblatix.ManicTime.Server.Host.WindowsService;

using Oblatix.ManicTime.Shared.AppSettings;

public static class WindowsServiceHelper
{
	public static string ServiceName { get; private set; } = "ManicTimeServer";

	public static void Initialize(GlobalAppSettings appSettings)
	{
		ServiceName = appSettings.GetSnapshot().Get<string>("windowsServiceName") ?? ServiceName;
	}
}
