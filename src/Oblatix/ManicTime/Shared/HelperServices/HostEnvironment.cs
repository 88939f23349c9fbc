namespace Oblatix.ManicTime.Shared.HelperServices;

public static class HostEnvironment
{
	public static HostEnvironmentType Type =>
		OperatingSystem.IsWindows() && !Environment.UserInteractive ? HostEnvironmentType.WindowsService : HostEnvironmentType.Console;
}

public enum HostEnvironmentType
{
	Console,
	WindowsService
}
