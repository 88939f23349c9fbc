using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;
using Oblatix.ManicTime.Shared.DocumentDb;
using Oblatix.ManicTime.Shared.Storage;
using Xunit;

namespace ManicTimeServer.Tests;

public class LicenseTests(LicenseTests.Server server) : IClassFixture<LicenseTests.Server>
{
	public class Server : TestServer
	{
		public Server()
		{
			AddUserAsync("Admin").Wait();
			Client = ClientFor("Admin");
		}

		public new HttpClient Client { get; }
	}

	private static Task<HttpResponseMessage> PostLicenseAsync(HttpClient client, string json) =>
		client.PostAsync("ui-api/license", new StringContent(json, Encoding.UTF8, "application/json"));

	[Fact]
	public async Task LicenceIsNothingThenTrialWhileKeysAreRefused()
	{
		using var own = new Server();
		string StoredLicense() => (string)JObject.Parse(File.ReadAllText(own.SettingsPath)).SelectToken("clientSettings.global.licensing.license");
		var none = await own.Client.GetAsync("ui-api/license");
		Assert.Equal((HttpStatusCode.NoContent, ""), (none.StatusCode, await none.Content.ReadAsStringAsync()));

		await PostLicenseAsync(own.Client, """{"licenseType":"trial"}""");
		Assert.Equal("None", StoredLicense());
		Assert.Equal("trial", (string)JObject.Parse(await own.Client.GetStringAsync("ui-api/license"))["licenseType"]);

		await PostLicenseAsync(own.Client, """{"licenseType":"license","licenseName":"Company","licenseKey":"ABC-123"}""");
		Assert.Equal("Company/ABC-123", StoredLicense());
		Assert.Equal(HttpStatusCode.NoContent, (await own.Client.GetAsync("ui-api/license")).StatusCode);
		Assert.Null(await own.Resolve<IWebCatApiKeyProvider>().GetApiKeyAsync());
	}

	[Fact]
	public async Task LicenceCheckAnswersInvalidForRefusedKey()
	{
		var result = JObject.Parse(await server.Client.GetStringAsync("ui-api/license/check?licenseName=Company&licenseKey=ABC-123"));

		Assert.Equal("Invalid", (string)result["errorMessage"]);
	}

	[Fact]
	public void LicenseKeyFormatsAndParsesBack()
	{
		Assert.Equal(LicenseKey.Create(" Company ", "ABC"), LicenseKey.Parse(LicenseKey.Create("Company", "ABC").Format()));
		Assert.Equal(LicenseKind.None, LicenseKey.Parse(LicenseKey.Empty.Format())!.Kind);
		Assert.Equal("", new LicenseKey(LicenseKind.ApiKey, "Company", null).Format());
		Assert.Null(LicenseKey.Parse("no-slash"));
		Assert.Null(LicenseKey.Parse(" "));
	}

	[Fact]
	public async Task SetupAnswersDeploymentChecksUsersAndDownloadsTrackerSettings()
	{
		using (var updater = await server.AppSettings.GetUpdaterForGlobalScopeAsync())
		{
			updater.Set("deployment", new { server = new { username = "client", password = KeyCipher.EncryptText("client-pw") } });
			await updater.CommitAsync();
		}

		await server.AddUserAsync("Invited", administrator: false, lockSecret: "secret");
		await server.AddUserAsync("Plain", administrator: false);

		var deployment = JObject.Parse(await server.Client.GetStringAsync("ui-api/setup"));
		Assert.Equal("client", (string)deployment.SelectToken("server.username"));
		Assert.Null((string)deployment.SelectToken("server.password"));
		var statuses = new List<string>();
		foreach (var username in new[] { "ADMIN", "invited", "nobody", "" })
		{
			statuses.Add(JToken.Parse(await server.Client.GetStringAsync($"ui-api/setup/checkUser?clientUsername={username}")).ToString());
		}

		Assert.Equal(["Valid", "Locked", "Invalid", "Invalid"], statuses);

		var download = await server.Client.PostAsync("ui-api/setup", null);
		Assert.Equal("attachment; filename=ManicTimeTrackerSettings.json", download.Content.Headers.ContentDisposition!.ToString());
		var file = JObject.Parse(await download.Content.ReadAsStringAsync());
		Assert.Equal((server.Url, "forbid"), ((string)file.SelectToken("server.url"), (string)file["_override"]));
		Assert.Equal(["url", "username", "password"], ((JObject)file["server"]!).Properties().Select(p => p.Name));
		var plain = server.ClientFor("Plain");
		Assert.Equal([HttpStatusCode.Forbidden, HttpStatusCode.Forbidden],
			[(await plain.GetAsync("ui-api/setup/checkUser?clientUsername=admin")).StatusCode, (await plain.PostAsync("ui-api/setup", null)).StatusCode]);
	}

	[Fact]
	public async Task HashedKeyProviderAnswersTrialSaltOnlyWithDocuments()
	{
		await PostLicenseAsync(server.Client, """{"licenseType":"trial"}""");
		var provider = server.Resolve<IWebCatApiKeyProvider>();
		Assert.IsType<HashedWebCatApiKeyProvider>(provider);
		Assert.Null(await provider.GetApiKeyAsync());

		server.Resolve<SqliteRecordStore>().Save(DocumentDatabase.Table, "AutomaticCategoryAssignmentService/app",
			new Document(new DocumentMetadata(DocumentType.AutomaticCategoryAssignmentService, "app", DateTime.UtcNow), "{}"));
		var salt = await new HashedWebCatApiKeyProvider(server.Resolve<IServiceProvider>()).GetApiKeyAsync();

		Assert.Matches("^.+=:.+=$", salt);
	}

	[Fact]
	public async Task CloudKeyProviderAnswersSettingsKeyAndRereadsIt()
	{
		using var cloudServer = new TestServer(new { automaticCategoryAssignment = new { apiKey = "key-1" } });
		var provider = cloudServer.Resolve<IWebCatApiKeyProvider>();
		Assert.Equal("key-1", await provider.GetApiKeyAsync());

		using (var updater = await cloudServer.AppSettings.GetUpdaterForGlobalScopeAsync())
		{
			updater.Set("automaticCategoryAssignment.apiKey", "key-2");
			await updater.CommitAsync();
		}

		Assert.Equal("key-2", await provider.GetApiKeyAsync());
	}
}
