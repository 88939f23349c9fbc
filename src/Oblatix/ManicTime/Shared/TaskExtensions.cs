namespace Oblatix.ManicTime.Shared;

using System.Runtime.CompilerServices;

public static class TaskExtensions
{
	public static ConfiguredTaskAwaitable ConfigAwait(this Task task) => task.ConfigureAwait(false);

	public static ConfiguredTaskAwaitable<T> ConfigAwait<T>(this Task<T> task) => task.ConfigureAwait(false);
}
