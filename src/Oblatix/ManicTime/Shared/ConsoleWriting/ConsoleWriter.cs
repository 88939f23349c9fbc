namespace Oblatix.ManicTime.Shared.ConsoleWriting;

public static class ConsoleWriter
{
	public static IConsoleWriterOutput Output { get; set; } = new PlainTextConsoleWriterOutput();

	public static void Info(string text)
	{
		Output.Write(ConsoleWriterEntryType.Info, text, ConsoleLineEnding.Yes);
	}

	public static void Error(string text)
	{
		Output.Write(ConsoleWriterEntryType.Error, text, ConsoleLineEnding.Yes);
	}
}
