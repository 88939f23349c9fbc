namespace Oblatix.ManicTime.Shared.Profiling;

using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.CompilerServices;

public static class Profiler
{
	internal static readonly ConcurrentDictionary<string, (int Count, TimeSpan Time)> Totals = new();

	public static IDisposable NewTask(string name)
	{
		return new ProfilerTask(name, Stopwatch.StartNew());
	}

	public static IDisposable Task([CallerMemberName] string name = null, object data = null)
	{
		return NewTask(name);
	}

	private sealed class ProfilerTask(string name, Stopwatch stopwatch) : IDisposable
	{
		public void Dispose()
		{
			var elapsed = stopwatch.Elapsed;
			Totals.AddOrUpdate(name, (1, elapsed), (_, total) => (total.Count + 1, total.Time + elapsed));
		}
	}
}
