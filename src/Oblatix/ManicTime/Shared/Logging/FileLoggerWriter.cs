namespace Oblatix.ManicTime.Shared.Logging;

using System.Globalization;

public class FileLoggerWriter : ILoggerProvider
{
	private readonly object _syncRoot = new();

	public FileLoggerWriter(string logsDir)
	{
		Directory.CreateDirectory(logsDir);
		FilePath = Path.Combine(logsDir, "ManicTimeServer.log");
	}

	public string FilePath { get; }

	public void Write(LogLevel level, string category, string message)
	{
		var line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}{4}",
			DateTime.Now, level, category, message, Environment.NewLine);

		lock (_syncRoot)
		{
			File.AppendAllText(FilePath, line);
		}
	}

	public ILogger CreateLogger(string categoryName)
	{
		return new FileLogger(this, categoryName);
	}

	public void Dispose()
	{
		// nothing is held open: each write opens and closes the file
	}

	private class FileLogger(FileLoggerWriter writer, string category) : ILogger
	{
		public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;

		public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Information;

		public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
		{
			if (IsEnabled(logLevel))
			{
				writer.Write(logLevel, category, exception == null ? formatter(state, null) : formatter(state, exception) + Environment.NewLine + exception);
			}
		}
	}
}
