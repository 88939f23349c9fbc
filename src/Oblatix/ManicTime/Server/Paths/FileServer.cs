namespace Oblatix.ManicTime.Server.Paths;

using Microsoft.Extensions.FileProviders;
using Oblatix.ManicTime.Shared.AppSettings;

public static class FileServer
{
	public static string RootDir { get; private set; }

	public static void Initialize(GlobalAppSettings appSettings)
	{
		var settings = appSettings.GetSnapshot();
		RootDir = Path.GetFullPath(Path.Combine(settings.Directory, settings.Get<string>("webRootDir") ?? "wwwroot"));
	}

	public static IApplicationBuilder UseServerFiles(this IApplicationBuilder app)
	{
		return Directory.Exists(RootDir)
			? app.UseFileServer(new FileServerOptions { FileProvider = new PhysicalFileProvider(RootDir) })
			: app;
	}
}
