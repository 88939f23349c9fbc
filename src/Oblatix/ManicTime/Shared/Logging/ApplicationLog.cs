namespace Oblatix.ManicTime.Shared.Logging;

using System.Globalization;

public static class ApplicationLog
{
	public static FileLoggerWriter Writer { get; set; }

	public static void WriteInfo(string message, params object[] args)
	{
		Writer?.Write(LogLevel.Information, nameof(ApplicationLog), args.Length == 0 ? message : string.Format(CultureInfo.InvariantCulture, message, args));
	}

	public static void WriteInfo(object logEntry)
	{
		WriteInfo(logEntry.ToString());
	}

	public static void WriteError(Exception exception)
	{
		Writer?.Write(LogLevel.Error, nameof(ApplicationLog), exception.ToString());
	}
}
