namespace Oblatix.ManicTime.Shared;

using System.Reactive.Concurrency;

public static class Schedulers
{
	public static IScheduler TaskPool => TaskPoolScheduler.Default;
}
