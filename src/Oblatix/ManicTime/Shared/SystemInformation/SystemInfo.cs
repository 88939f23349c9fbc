namespace Oblatix.ManicTime.Shared.SystemInformation;

using System.Reflection;

public class SystemInfo
{
	public static SystemInfo Current { get; } = new();

	public string ApplicationVersionString { get; } =
		typeof(SystemInfo).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0];
}
