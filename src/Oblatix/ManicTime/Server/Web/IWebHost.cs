namespace Oblatix.ManicTime.Server.Web;

using System.Reflection;
using Oblatix.ManicTime.Shared.Logging;

public interface IWebHost
{
	string Url { get; }

	void Initialize<TStartup>(Assembly[] additionalControllerAssemblies, FileLoggerWriter fileLoggerWriter) where TStartup : class;

	bool Start();

	void Stop(string reason);
}
