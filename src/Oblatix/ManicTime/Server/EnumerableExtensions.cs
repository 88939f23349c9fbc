namespace Oblatix.ManicTime.Server;

using System.Diagnostics.CodeAnalysis;

public static class EnumerableExtensions
{
	public static bool IsNullOrEmpty<T>([NotNullWhen(false)] this IList<T> collection)
	{
		return collection == null || collection.Count == 0;
	}

	public static void RemoveRange<T>(this List<T> list, IEnumerable<T> items)
	{
		foreach (var item in items)
		{
			list.Remove(item);
		}
	}
}
