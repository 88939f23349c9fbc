namespace Oblatix.ManicTime.Server.Controllers.Api;

public static class ApiHelper
{
	/// <summary>
	/// A request not sent by a web browser: browsers name themselves "Mozilla/…" in the User-Agent header.
	/// </summary>
	public static bool IsNonBrowserRequest(HttpRequest request)
	{
		return !request.Headers.UserAgent.ToString().StartsWith("Mozilla/", StringComparison.Ordinal);
	}
}
