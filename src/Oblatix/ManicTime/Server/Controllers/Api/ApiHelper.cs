namespace Oblatix.ManicTime.Server.Controllers.Api;

public static class ApiHelper
{
	public static bool IsNonBrowserRequest(HttpRequest request)
	{
		return !request.Headers.UserAgent.ToString().StartsWith("Mozilla/", StringComparison.Ordinal);
	}
}
