namespace Oblatix.ManicTime.Shared.Runtime;

using System.Diagnostics;

public class ServerRuntimeContext
{
	private readonly Stopwatch _appTime = Stopwatch.StartNew();

	public TimeSpan AppTime => _appTime.Elapsed;
}
