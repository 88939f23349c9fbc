namespace Oblatix.ManicTime.Server;

using System.Runtime.CompilerServices;

public static class Guard
{
	public static void NotNull(object value, [CallerArgumentExpression(nameof(value))] string name = null)
	{
		ArgumentNullException.ThrowIfNull(value, name);
	}
}
