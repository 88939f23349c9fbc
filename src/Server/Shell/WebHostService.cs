namespace Server.Shell;

using System.Runtime.Versioning;
using System.ServiceProcess;
using Oblatix.ManicTime.Server.Host.WindowsService;
using Oblatix.ManicTime.Shared.Logging;

[SupportedOSPlatform("windows")]
public class WebHostService : ServiceBase
{
	private readonly WebHostController _webHostController;
	private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

	public WebHostService(WebHostController webHostController)
	{
		_webHostController = webHostController;
		ServiceName = WindowsServiceHelper.ServiceName;
	}

	protected override void OnStart(string[] args)
	{
		_ = Task.Run(() =>
		{
			try
			{
				_webHostController.Initialize<Startup>(ServerStartupArguments.Parse(args), [], start: true);
			}
			catch (Exception ex)
			{
				LogError(ex);
			}
		});
	}

	protected override void OnStop()
	{
		try
		{
			_cancellationTokenSource.Cancel();
			_webHostController.Stop("Windows service stop command received");
		}
		catch (Exception ex)
		{
			LogError(ex);
		}
	}

	private void LogError(Exception ex)
	{
		try
		{
			ApplicationLog.WriteError(ex);
		}
		catch (Exception)
		{
			/* ignored */
		}
	}
}
