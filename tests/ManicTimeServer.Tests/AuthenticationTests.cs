using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ManicTimeServer.Tests;

public class AuthenticationTests(AuthenticationTests.Server server) : IClassFixture<AuthenticationTests.Server>
{
	public class Server() : TestServer(new { screenshots = new { enabled = false } });

	private async Task<(HttpStatusCode Status, JObject Body)> RequestTokenAsync(params (string, string)[] form)
	{
		var response = await server.Client.PostAsync("api/token", new FormUrlEncodedContent(form.Select(a => KeyValuePair.Create(a.Item1, a.Item2))));
		return (response.StatusCode, JObject.Parse(await response.Content.ReadAsStringAsync()));
	}

	[Fact]
	public async Task TokenIsGrantedForPasswordOfManicTimeUser()
	{
		await server.AddUserAsync("Granted");

		var (status, body) = await RequestTokenAsync(("grant_type", "password"), ("username", "Granted"), ("password", "pw-Granted"));

		Assert.Equal(HttpStatusCode.OK, status);
		Assert.Equal("token-Granted", (string)body["token"]);
	}

	[Fact]
	public async Task TokenEndpointRefusesBadRequests()
	{
		await server.AddUserAsync("Refused");

		var getResponse = await server.Client.GetAsync("api/token");
		Assert.Equal(HttpStatusCode.BadRequest, getResponse.StatusCode);
		Assert.Contains("invalid_request", await getResponse.Content.ReadAsStringAsync());
		Assert.Equal("unsupported_grant_type", (string)(await RequestTokenAsync(("grant_type", "client_credentials"))).Body["error"]);
		Assert.Equal("invalid_request", (string)(await RequestTokenAsync(("grant_type", "password"), ("username", "Refused"))).Body["error"]);
		var wrongPassword = await RequestTokenAsync(("grant_type", "password"), ("username", "Refused"), ("password", "wrong"));
		Assert.Equal((HttpStatusCode.BadRequest, "invalid_grant"), (wrongPassword.Status, (string)wrongPassword.Body["error"]));
		Assert.Equal("invalid_grant", (string)(await RequestTokenAsync(("grant_type", "password"), ("username", "Nobody"), ("password", "x"))).Body["error"]);
	}

	[Fact]
	public async Task LockedUserIsRefusedByBearerHandler()
	{
		await server.AddUserAsync("Locked", lockSecret: "invited");

		Assert.Equal(HttpStatusCode.Unauthorized, (await server.ClientFor("Locked").GetAsync("ui-api/screenshotsSettings")).StatusCode);
	}

	[Fact]
	public async Task BearerCallIsSignedInAndAuthorizedByRole()
	{
		await server.AddUserAsync("Admin");
		await server.AddUserAsync("Plain", administrator: false);

		Assert.Equal(HttpStatusCode.OK, (await server.ClientFor("Admin").GetAsync("ui-api/screenshotsSettings")).StatusCode);
		Assert.Equal(HttpStatusCode.Forbidden, (await server.ClientFor("Plain").GetAsync("ui-api/screenshotsSettings")).StatusCode);
	}

	[Fact]
	public async Task UnauthenticatedCallAnswersTokenLink()
	{
		var response = await server.Client.GetAsync("ui-api/screenshotsSettings");

		Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
		Assert.Equal("Bearer", response.Headers.WwwAuthenticate.Single().Scheme);
		var link = JObject.Parse(await response.Content.ReadAsStringAsync())["links"]!.Single();
		Assert.Equal(("manictime/token", server.Url + "/api/token"), ((string)link["rel"], (string)link["href"]));
	}

	[Fact]
	public async Task ScreenshotsSettingsAreSavedAndReadBack()
	{
		await server.AddUserAsync("Screens");
		var client = server.ClientFor("Screens");

		await client.PostAsync("ui-api/screenshotsSettings", new FormUrlEncodedContent(new Dictionary<string, string>
		{
			["screenshotsEnabled"] = "true", ["path"] = "/srv/shots", ["isPathDefault"] = "false", ["daysLimitValue"] = "30"
		}));
		var saved = JObject.Parse(await client.GetStringAsync("ui-api/screenshotsSettings"));
		await client.PostAsync("ui-api/screenshotsSettings?screenshotsEnabled=false", null);
		var disabled = JObject.Parse(await client.GetStringAsync("ui-api/screenshotsSettings"));

		Assert.Equal((true, 30, "/srv/shots"), ((bool)saved["enabled"], (int)saved["keepDays"], (string)saved["dir"]));
		Assert.Equal((false, 30, "/srv/shots"), ((bool)disabled["enabled"], (int)disabled["keepDays"], (string)disabled["dir"]));
		Assert.Equal("/srv/shots", (string)JObject.Parse(File.ReadAllText(server.SettingsPath))["screenshots"]!["dir"]);
	}
}
