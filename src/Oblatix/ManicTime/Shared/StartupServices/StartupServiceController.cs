namespace Oblatix.ManicTime.Shared.StartupServices;

using Oblatix.ManicTime.Shared.Logging;

public class StartupServiceController(IEnumerable<IStartupService> services)
{
	private readonly List<IStartupService> _started = new();

	public async Task StartAllServicesAsync(CancellationToken cancellationToken)
	{
		foreach (var service in services)
		{
			var result = await service.StartAsync(cancellationToken).ConfigureAwait(false);
			ApplicationLog.WriteInfo("Startup service {0}: {1}", service.GetType().Name, result);
			_started.Add(service);
		}
	}

	public async Task StopAllServicesAsync(TimeSpan timeout, CancellationToken cancellationToken)
	{
		using var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
		timeoutSource.CancelAfter(timeout);

		foreach (var service in Enumerable.Reverse(_started))
		{
			try
			{
				await service.StopAsync(timeoutSource.Token).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				ApplicationLog.WriteError(ex);
			}
		}

		_started.Clear();
	}
}
