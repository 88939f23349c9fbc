namespace Oblatix.ManicTime.Shared.Profiling;

using Oblatix.ManicTime.Shared.Logging;

public static class ProfilerController
{
	public static void Stop(Func<TimeSpan> getAppTime)
	{
		ApplicationLog.WriteInfo("Application time: {0}", getAppTime());
		foreach (var (name, total) in Profiler.Totals.OrderByDescending(a => a.Value.Time))
		{
			ApplicationLog.WriteInfo("Profiler: {0} ran {1} times in {2}", name, total.Count, total.Time);
		}
	}
}
