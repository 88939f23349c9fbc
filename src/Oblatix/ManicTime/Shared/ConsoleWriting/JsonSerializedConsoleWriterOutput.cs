namespace Oblatix.ManicTime.Shared.ConsoleWriting;

using System.Text;
using Newtonsoft.Json;

/// <summary>
/// Sends objects to console, serialized as JSON
/// </summary>
public class JsonSerializedConsoleWriterOutput : IConsoleWriterOutput
{
	private readonly object _syncRoot = new object();
	private readonly StringBuilder _continueOutputBuffer = new StringBuilder();

	#region IConsoleWriterOutput Members

	public void Write(ConsoleWriterEntryType entryType, string entry, ConsoleLineEnding lineEnding)
	{
		lock (_syncRoot)
		{
			if (entryType != ConsoleWriterEntryType.Error && entryType != ConsoleWriterEntryType.Info)
				return;

			_continueOutputBuffer.Append(entry);

			switch (lineEnding)
			{
				case ConsoleLineEnding.Yes:
					Console.WriteLine(JsonConvert.SerializeObject(
						new
						{
							Type = entryType.ToString(),
							Message = _continueOutputBuffer.ToString(),
						}));
					_continueOutputBuffer.Clear();
					break;
				case ConsoleLineEnding.No:
					/* do nothing */
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(lineEnding), lineEnding, null);
			}
		}
	}

	#endregion
}
