namespace Oblatix.ManicTime.Shared.Runtime;

using System.Diagnostics;

/// <summary>
/// What the server knows of its own run.
/// </summary>
public class ServerRuntimeContext
{
	private readonly Stopwatch _appTime = Stopwatch.StartNew();

	public TimeSpan AppTime => _appTime.Elapsed;
}
