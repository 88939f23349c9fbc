namespace Oblatix.ManicTime.Shared.ConsoleWriting;

public class PlainTextConsoleWriterOutput : IConsoleWriterOutput
{
	public void Write(ConsoleWriterEntryType entryType, string entry, ConsoleLineEnding lineEnding)
	{
		var writer = entryType == ConsoleWriterEntryType.Error ? Console.Error : Console.Out;
		writer.Write(lineEnding == ConsoleLineEnding.Yes ? entry + Environment.NewLine : entry);
	}
}
