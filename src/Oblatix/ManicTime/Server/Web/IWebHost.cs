namespace Oblatix.ManicTime.Server.Web;

using System.Reflection;
using Oblatix.ManicTime.Shared.Logging;

/// <summary>
/// ASP.NET Core on Kestrel, at the settings' URL, over the server's container.
/// </summary>
public interface IWebHost
{
	/// <summary>The address the server listens at, once started.</summary>
	string Url { get; }

	void Initialize<TStartup>(Assembly[] additionalControllerAssemblies, FileLoggerWriter fileLoggerWriter) where TStartup : class;

	bool Start();

	void Stop(string reason);
}
