namespace Server.Shell;

public record ServerStartupArguments(bool JsonOutput, string SettingsPath)
{
	public const string DefaultSettingsFileName = "ManicTimeServer.settings.json";

	public static ServerStartupArguments Parse(string[] args)
	{
		var settingsIndex = Array.IndexOf(args, "--settings");
		return new ServerStartupArguments(
			args.Contains("--json"),
			settingsIndex >= 0 && settingsIndex + 1 < args.Length
				? args[settingsIndex + 1]
				: Path.Combine(AppContext.BaseDirectory, DefaultSettingsFileName));
	}
}
