namespace Oblatix.ManicTime.Shared.TimeProviders;

public static class TimeProviderExtensions
{
	public static DateTime GetUtcDateTimeNow(this TimeProvider timeProvider, DateTimeKind kind)
	{
		return DateTime.SpecifyKind(timeProvider.GetUtcNow().UtcDateTime, kind);
	}
}
