using System.Collections.Concurrent;
using Autofac;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Runtime;
using Oblatix.ManicTime.Shared.Users;
using Server.Shell;

namespace ManicTimeServer.Tests;

public class TestServer : IDisposable
{
	private readonly WebHostController _controller;

	public TestServer(object settings = null, string dir = null)
	{
		Dir = dir ?? Directory.CreateTempSubdirectory("mts").FullName;
		SettingsPath = Path.Combine(Dir, "settings.json");
		if (!File.Exists(SettingsPath))
		{
			var json = JObject.FromObject(new { url = "http://127.0.0.1:0", dataDir = "Data", logsDir = "Logs", authenticationType = "ManicTime" });
			json.Merge(settings == null ? new JObject() : JObject.FromObject(settings));
			File.WriteAllText(SettingsPath, json.ToString());
		}

		AppSettings = new GlobalAppSettings(SettingsPath);
		var fileLoggerWriter = new FileLoggerWriter(AppSettings.GetSnapshot().LogsDir());
		ApplicationLog.Writer = fileLoggerWriter;
		var runtimeContext = new ServerRuntimeContext();
		KeyMaterialLoader.InitializeKey();
		KeyMaterialLoader.InitializeIv();
		_controller = new WebHostController(AppSettings, fileLoggerWriter, () => runtimeContext.AppTime, runtimeContext);
		Url = _controller.Initialize<TestStartup>(ServerStartupArguments.Parse([]), [], start: true);
		(Container, Services) = TestStartup.Started[AppSettings];
		Client = new HttpClient { BaseAddress = new Uri(Url) };
		LogPath = fileLoggerWriter.FilePath;
	}

	public string Dir { get; }
	public string SettingsPath { get; }
	public string Url { get; }
	public string LogPath { get; }
	public GlobalAppSettings AppSettings { get; }
	public IContainer Container { get; }
	public IServiceProvider Services { get; }
	public HttpClient Client { get; }

	public T Resolve<T>() => Services.GetRequiredService<T>();

	public async Task<ServerUser> AddUserAsync(string username, bool administrator = true, string lockSecret = null)
	{
		var user = await Resolve<IUserDatabase>().SaveAsync(ServerUser.CreateNew("ManicTime", username.ToLower(), username, username, null,
			lockSecret, Resolve<PasswordHasher>().HashPassword("pw-" + username), KeyCipher.EncryptText("token-" + username), null, 0, null), default);
		if (administrator)
		{
			await Resolve<ServerRoleDatabase>().AddUserServerRolesAsync(user.UserId, [WellKnownServerRoles.Administrator], default);
		}

		return user;
	}

	public static async Task<bool> EventuallyAsync(Func<bool> condition, int seconds = 15)
	{
		for (var i = 0; i < seconds * 10 && !condition(); i++)
		{
			await Task.Delay(100);
		}

		return condition();
	}

	public HttpClient ClientFor(string username)
	{
		var client = new HttpClient { BaseAddress = new Uri(Url) };
		client.DefaultRequestHeaders.Authorization = new("Bearer", "token-" + username);
		return client;
	}

	public void Dispose()
	{
		_controller.Stop("test done");
		_controller.Shutdown();
	}
}

public class TestStartup(IContainer container, GlobalAppSettings appSettings) : Startup(container, appSettings)
{
	public static readonly ConcurrentDictionary<GlobalAppSettings, (IContainer, IServiceProvider)> Started = new();

	public override void Configure(IApplicationBuilder app)
	{
		Started[appSettings] = (container, app.ApplicationServices);
		base.Configure(app);
	}
}
