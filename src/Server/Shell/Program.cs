namespace Server.Shell;

using System.Runtime.InteropServices;
using System.ServiceProcess;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.ConsoleWriting;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Runtime;

public static class Program
{
	public static int Main(string[] args)
	{
		var arguments = ServerStartupArguments.Parse(args);
		if (arguments.JsonOutput)
		{
			ConsoleWriter.Output = new JsonSerializedConsoleWriterOutput();
		}

		var appSettings = new GlobalAppSettings(arguments.SettingsPath);
		var fileLoggerWriter = new FileLoggerWriter(appSettings.GetSnapshot().LogsDir());
		ApplicationLog.Writer = fileLoggerWriter;
		var runtimeContext = new ServerRuntimeContext();

		KeyMaterialLoader.InitializeKey();
		KeyMaterialLoader.InitializeIv();

		var webHostController = new WebHostController(appSettings, fileLoggerWriter, () => runtimeContext.AppTime, runtimeContext);

		if (OperatingSystem.IsWindows() && !Environment.UserInteractive)
		{
			ServiceBase.Run(new WebHostService(webHostController));
			return 0;
		}

		var stopRequested = new TaskCompletionSource<string>();
		void OnSignal(PosixSignalContext context)
		{
			context.Cancel = true;
			stopRequested.TrySetResult($"{context.Signal} received");
		}

		using var interruptRegistration = PosixSignalRegistration.Create(PosixSignal.SIGINT, OnSignal);
		using var terminateRegistration = PosixSignalRegistration.Create(PosixSignal.SIGTERM, OnSignal);

		var started = false;
		try
		{
			started = webHostController.Initialize<Startup>(arguments, [], start: true) != null;
		}
		catch (Exception ex)
		{
			ApplicationLog.WriteError(ex);
			ConsoleWriter.Error(ex.Message);
		}

		webHostController.Stop(started ? stopRequested.Task.GetAwaiter().GetResult() : "Start failed");
		webHostController.Shutdown();
		return started ? 0 : 1;
	}
}
