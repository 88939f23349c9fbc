namespace Oblatix.ManicTime.Server;

using System.Diagnostics.CodeAnalysis;

public static class EnumerableExtensions
{
	public static bool IsNullOrEmpty<T>([NotNullWhen(false)] this IList<T> collection)
	{
		return collection == null || collection.Count == 0;
	}
}
