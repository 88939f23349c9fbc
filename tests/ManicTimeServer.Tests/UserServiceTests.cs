using Autofac;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Server.Users;
using Oblatix.ManicTime.Shared.Storage;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Users;
using Xunit;

namespace ManicTimeServer.Tests;

public class UserServiceTests(UserServiceTests.Server server) : IClassFixture<UserServiceTests.Server>
{
	public class Server() : TestServer(new
	{
		workTime = new { customWorkTime = new object[] { new { userId = 1000, hours = 6 } } },
		leaves = new { assignments = new { @default = new { enabled = true, teams = new[] { 7 } }, accruedVacation = new { enabled = true, teams = new[] { 7 } } } }
	});

	private UserService Users => server.Resolve<UserService>();

	private IUserDatabase Database => server.Resolve<IUserDatabase>();

	private static ManicTimeUser Secrets(string username, string lockSecret = null, string resetSecret = null) => new()
	{
		Username = username, LockSecret = lockSecret, PasswordResetSecret = resetSecret, Password = "new-pw", Token = "new-token-" + username, CookieSecret = "cookie"
	};

	private static ServerUser OtherTypeUser(string key, string username) =>
		ServerUser.CreateNew("OpenIdConnect", key, username, "", null, null, null, null, null, 0, null);

	private async Task<string> SignInAsync(TestServer on, string username, string password)
	{
		var response = await on.Client.PostAsync("api/token", new FormUrlEncodedContent(new Dictionary<string, string>
		{
			["grant_type"] = "password", ["username"] = username, ["password"] = password
		}));
		return (string)JObject.Parse(await response.Content.ReadAsStringAsync())["token"];
	}

	[Fact]
	public async Task InvitedUserIsUnlockedAndSignsIn()
	{
		await Users.CreateUserAsync(new ManicTimeUser { Username = "Dave" }, default);

		var invited = await Users.LockUserAsync(new ManicTimeUser { Username = "Dave", LockSecret = "invite" }, default);
		Assert.Equal("invite", KeyCipher.DecryptText(invited.LockSecret));
		await Users.UnlockUserAsync(Secrets("Dave", lockSecret: "invite"), default);

		Assert.Equal("new-token-Dave", await SignInAsync(server, "dave", "new-pw"));
	}

	[Fact]
	public async Task ForgottenPasswordIsResetAndExpiredResetsDropped()
	{
		await server.AddUserAsync("Erin");
		await server.AddUserAsync("Old");

		await Users.ForgetPasswordAsync(new ManicTimeUser { Username = "Erin", PasswordResetSecret = "reset", PasswordResetDate = DateTime.UtcNow }, default);
		await Users.ResetPasswordAsync(Secrets("Erin", resetSecret: "reset"), default);
		Assert.Equal("new-token-Erin", await SignInAsync(server, "Erin", "new-pw"));
		await Users.ResetPasswordHardAsync(Secrets("Erin") with { Password = "hard-pw" }, default);
		Assert.Equal("new-token-Erin", await SignInAsync(server, "Erin", "hard-pw"));

		await Users.ForgetPasswordAsync(new ManicTimeUser { Username = "Erin", PasswordResetSecret = "fresh", PasswordResetDate = DateTime.UtcNow }, default);
		await Users.ForgetPasswordAsync(new ManicTimeUser { Username = "Old", PasswordResetSecret = "stale", PasswordResetDate = DateTime.UtcNow.AddDays(-2) }, default);
		await Users.RemoveAllExpiredPasswordResetsAsync(default);
		var users = await Database.GetAllUsersAsync(default);
		Assert.NotNull(users.Single(a => a.Username == "Erin").PasswordResetSecret);
		Assert.Null(users.Single(a => a.Username == "Old").PasswordResetSecret);
	}

	[Fact]
	public async Task ArgumentsAndSecretsAreChecked()
	{
		await server.AddUserAsync("Checked");
		await server.AddUserAsync("Pending", lockSecret: KeyCipher.EncryptText("invite"));

		await Assert.ThrowsAsync<ArgumentException>(() => Users.LockUserAsync(new ManicTimeUser { Username = "Checked" }, default));
		await Assert.ThrowsAsync<ArgumentException>(() => Users.UnlockUserAsync(Secrets("Pending", "invite") with { Token = null }, default));
		await Assert.ThrowsAsync<ArgumentException>(() => Users.ForgetPasswordAsync(new ManicTimeUser { Username = "Checked", PasswordResetSecret = "x" }, default));
		await Assert.ThrowsAsync<ArgumentException>(() => Users.ResetPasswordAsync(Secrets("Checked") with { Password = "" }, default));
		await Assert.ThrowsAsync<ArgumentException>(() => Users.ResetPasswordHardAsync(Secrets("Checked") with { CookieSecret = null }, default));
		Assert.Null(await Users.UnlockUserAsync(Secrets("Pending", lockSecret: "wrong"), default));
		Assert.Null(await Users.ForgetPasswordAsync(new ManicTimeUser { Username = "Pending", PasswordResetSecret = "r", PasswordResetDate = DateTime.UtcNow }, default));
		await Users.ForgetPasswordAsync(new ManicTimeUser { Username = "Checked", PasswordResetSecret = "right", PasswordResetDate = DateTime.UtcNow }, default);
		Assert.Null(await Users.ResetPasswordAsync(Secrets("Checked", resetSecret: "wrong"), default));
		Assert.Null(await Users.LockUserAsync(new ManicTimeUser { Username = "Nobody", LockSecret = "x" }, default));
	}

	[Fact]
	public async Task MailErrorIsSetOnlyForInvitedManicTimeUser()
	{
		var invited = await server.AddUserAsync("Mailed", lockSecret: "invite");
		var active = await server.AddUserAsync("Active");
		var other = await Database.SaveAsync(OtherTypeUser("sub-mail", "other") with { LockSecret = "x" }, default);

		await Users.SetMailErrorAsync(invited.UserId, "mailbox full", default);

		Assert.Equal("mailbox full", (await Database.GetOneAsync(invited.UserId, default)).MailError);
		await Assert.ThrowsAsync<InvalidOperationException>(() => Users.SetMailErrorAsync(active.UserId, "x", default));
		await Assert.ThrowsAsync<InvalidOperationException>(() => Users.SetMailErrorAsync(other.UserId, "x", default));
		await Assert.ThrowsAsync<ArgumentException>(() => Users.SetMailErrorAsync(9999, "x", default));
	}

	[Fact]
	public async Task DeletedUserLosesRolesTeamsWorkTimesAndTimelines()
	{
		var user = await server.AddUserAsync("Leaving");
		var store = server.Resolve<SqliteRecordStore>();
		store.Save(TeamDatabase.Table, 50, new Team(50, "Leavers", TeamType.Default, [new TeamMember(user.UserId, null), new TeamMember(1, null)]));
		store.Save(TimelineService.Table, "leaving-tl", new Timeline("leaving-tl", "ManicTime/Tags", user.UserId, "Leaving"));
		using (var updater = await server.AppSettings.GetUpdaterForGlobalScopeAsync())
		{
			updater.Set("workTime.customWorkTime", new object[] { new { userId = user.UserId }, new { userId = 1000, hours = 6 } });
			await updater.CommitAsync();
		}

		await Users.DeleteAsync(user.UserId, default);

		Assert.True((await Database.GetAllDeletedAsync(default)).Single(a => a.UserId == user.UserId).Deleted);
		Assert.Empty(await server.Resolve<ServerRoleDatabase>().GetByUsersAsync([user.UserId], default));
		Assert.Equal([new TeamMember(1, null)], store.Get<Team>(TeamDatabase.Table, 50).Members);
		Assert.Null(await server.Resolve<ITimelineService>().GetTimelineAsync("leaving-tl", default));
		Assert.Equal("""[{"userId":1000,"hours":6}]""", JObject.Parse(File.ReadAllText(server.SettingsPath)).SelectToken("workTime.customWorkTime")!.ToString(Newtonsoft.Json.Formatting.None));

		async Task AddReferencesAsync()
		{
			await server.Resolve<ServerRoleDatabase>().AddUserServerRolesAsync(user.UserId, ["Viewer"], default);
			store.Save(TeamDatabase.Table, 50, new Team(50, "Leavers", TeamType.Default, [new TeamMember(user.UserId, null)]));
			store.Save(TimelineService.Table, "late-tl", new Timeline("late-tl", "ManicTime/Tags", user.UserId, "Late"));
		}

		await AddReferencesAsync();
		await Users.RemoveAllDeletedUserReferences(default);
		Assert.Empty(await server.Resolve<ServerRoleDatabase>().GetByUsersAsync([user.UserId], default));
		Assert.Empty(store.Get<Team>(TeamDatabase.Table, 50).Members);
		Assert.Null(await server.Resolve<ITimelineService>().GetTimelineAsync("late-tl", default));

		await AddReferencesAsync();
		await Users.RemoveAllDeletedUserReferencesAsync(default);
		Assert.Empty(await server.Resolve<ServerRoleDatabase>().GetByUsersAsync([user.UserId], default));
		Assert.Empty(store.Get<Team>(TeamDatabase.Table, 50).Members);
	}

	[Fact]
	public async Task UsersOfOtherTypesAreCreatedArchivedPastLicenceLimitAndUpdated()
	{
		using var fresh = new TestServer();
		var users = fresh.Resolve<UserService>();

		var first = await users.GetOrCreateUserAsync(OtherTypeUser("sub-1", "frank"), default);
		var second = await users.GetOrCreateUserAsync(OtherTypeUser("sub-2", "grace"), default);
		var renamed = await users.GetOrCreateUserAsync(OtherTypeUser("sub-1", "franklin"), default);
		var many = await users.GetOrCreateUsersAsync([OtherTypeUser("sub-1", "franklin"), OtherTypeUser("sub-3", "heidi")], default);

		Assert.Equal((false, false, true), (first.Existed, first.ServerUser.Archived, second.ServerUser.Archived));
		Assert.Equal((true, first.ServerUser.UserId, "franklin"), (renamed.Existed, renamed.ServerUser.UserId, renamed.ServerUser.Username));
		Assert.Equal(["franklin", "heidi"], many.Select(a => a.Username));
		await Assert.ThrowsAsync<UserNotFoundException>(() => users.GetOrCreateUserAsync(new ManicTimeUser { Username = "nobody" }, default));
	}

	[Fact]
	public async Task FirstCreatedUserIsDefaultAdministratorAndLaterOnesTakeItsRolesAndTeams()
	{
		using var fresh = new TestServer();
		var users = fresh.Resolve<UserService>();
		var first = await users.CreateUserAsync(new ManicTimeUser { Username = "Ivan" }, default);
		fresh.Resolve<SqliteRecordStore>().Save(TeamDatabase.Table, 3, new Team(3, "Ops", TeamType.Management, [new TeamMember(first.UserId, null)]));

		var later = await users.CreateUserAsync(new ManicTimeUser { Username = "Judy" }, default);

		Assert.Equal((true, false), (first.IsDefault, later.IsDefault));
		Assert.Equal([WellKnownServerRoles.Administrator], (await fresh.Resolve<ServerRoleDatabase>().GetByUsersAsync([later.UserId], default)).Select(a => a.RoleId));
		Assert.Single(await fresh.Resolve<TeamDatabase>().GetByUsersAsync([later.UserId], TeamType.Management, default));
	}

	[Fact]
	public async Task PrimaryTeamIsSavedOnlyWhenChanged()
	{
		var user = await server.AddUserAsync("Kim");

		var withTeam = await Users.SetPrimaryTeamAsync(user.UserId, 7, default);
		var unchanged = await Users.SetPrimaryTeamAsync(user.UserId, 7, default);

		Assert.Equal((7, 7), (withTeam.PrimaryTeamId, (await Database.GetOneAsync(user.UserId, default)).PrimaryTeamId));
		Assert.Equal(withTeam, unchanged);
	}

	[Fact]
	public async Task AllowedOperationsFollowUserStateAndLicence()
	{
		var current = await server.AddUserAsync("Current");
		var invited = await server.AddUserAsync("Invitee", lockSecret: "x");
		var archived = (await server.AddUserAsync("Archived")).Archive();

		var operations = await Users.GetUsersAllowedOperationsAsync([current, invited, archived], current.UserId, default);

		Assert.Equal([ServerUserOperation.Edit, ServerUserOperation.ResetPassword], operations[current.UserId].Order());
		Assert.Contains(ServerUserOperation.ResendInvitation, operations[invited.UserId]);
		Assert.DoesNotContain(ServerUserOperation.Unarchive, operations[archived.UserId]);
	}

	[Fact]
	public async Task DuplicateWindowsUsernamesAreRenamed()
	{
		var windowsUsers = new List<ServerUser>();
		foreach (var (key, username) in new[] { ("S-1", @"CORP\lee"), ("S-2", @"CORP\Lee"), ("S-3", @"corp\lee") })
		{
			windowsUsers.Add(await Database.SaveAsync(ServerUser.CreateNew("Windows", key, username, "Lee", null, null, null, null, null, 0, null), default));
		}

		await Users.RenameDuplicateUsernames(default);

		var renamed = (await Database.GetAllUsersAsync(default)).Where(a => a.UserType == "Windows").Select(a => a.Username);
		Assert.Equal([@"CORP\lee", @"CORP\Lee_old", @"corp\lee_old1"], renamed);
	}
}
