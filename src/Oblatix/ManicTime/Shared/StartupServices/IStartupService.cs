namespace Oblatix.ManicTime.Shared.StartupServices;

/// <summary>
/// A service that starts with the server and stops with it.
/// </summary>
public interface IStartupService
{
	Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken);

	Task StopAsync(CancellationToken cancellationToken);
}

public enum StartupServiceStartResult
{
	Success
}
