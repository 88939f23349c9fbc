using System.Security.Claims;
using Autofac;
using Microsoft.AspNetCore.Http;
using Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.MyTimelines;
using Oblatix.ManicTime.Server.PrimaryTeams;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.ServerTagging;
using Oblatix.ManicTime.Shared.Storage;
using Oblatix.ManicTime.Shared.Tagging;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Users;
using Xunit;

namespace ManicTimeServer.Tests;

public class TeamsAndTimelinesTests(TeamsAndTimelinesTests.Server server) : IClassFixture<TeamsAndTimelinesTests.Server>
{
	public class Server() : TestServer(null);

	private SqliteRecordStore Store => server.Resolve<SqliteRecordStore>();

	private Team SaveTeam(int id, params TeamMember[] members) => Store.Save(TeamDatabase.Table, id, new Team(id, "Team " + id, TeamType.Default, members));

	private async Task<ServerUser> SaveUserAsync(string name, int? primaryTeamId) =>
		await server.Resolve<IUserDatabase>().SaveAsync(ServerUser.CreateNew("ManicTime", name, name, name, null, null, null, null, null, 0, primaryTeamId), default);

	private Timeline SaveTimeline(string key, string schemaName, int ownerId, params string[] tags)
	{
		foreach (var tag in tags)
		{
			Store.Insert(TagImportService.Table, id => new Tag(id, key, DateTime.Today, DateTime.Today.AddHours(1), [tag], null));
		}

		return Store.Save(TimelineService.Table, key, new Timeline(key, schemaName, ownerId, null));
	}

	private MyTimelinesControllerService SignedInService(string username)
	{
		server.Resolve<IHttpContextAccessor>().HttpContext = new DefaultHttpContext
		{
			User = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.NameIdentifier, username.ToLower())], "Token"))
		};
		return server.Container.BeginLifetimeScope().Resolve<MyTimelinesControllerService>();
	}

	[Fact]
	public async Task PrimaryTeamIsClearedAfterTeamRelationsChange()
	{
		var kept = await SaveUserAsync("kept", 11);
		var lost = await SaveUserAsync("lost", 10);
		SaveTeam(10, new TeamMember(lost.UserId, 5));
		SaveTeam(11, new TeamMember(kept.UserId, null));

		await server.Resolve<TeamDatabase>().NotifyTeamRelationDatabaseChangeAsync();

		var users = server.Resolve<IUserDatabase>();
		Assert.True(await TestServer.EventuallyAsync(() => users.GetAsync(UserDatabaseQuery.All.WithUserIds(lost.UserId), default).Result[0].PrimaryTeamId == null));
		Assert.Equal(11, (await users.GetAsync(UserDatabaseQuery.All.WithUserIds(kept.UserId), default))[0].PrimaryTeamId);
	}

	[Fact]
	public void GroupByPrimaryTeamLeavesOutUsersWithoutKnownPrimaryTeam()
	{
		var team = new Team(1, "A", TeamType.Default, []);
		ServerUser[] users = [new() { UserId = 1, PrimaryTeamId = 1 }, new() { UserId = 2 }, new() { UserId = 3, PrimaryTeamId = 9 }, new() { UserId = 4, PrimaryTeamId = 1 }];

		var groups = users.GroupByPrimaryTeam(a => a, new Dictionary<int, Team> { [1] = team }).ToArray();

		Assert.Equal(team, Assert.Single(groups).Key);
		Assert.Equal([1, 4], groups[0].Select(a => a.UserId));
	}

	[Fact]
	public async Task MergeMovesTagsIntoServerTagTimelineAndDeletesSource()
	{
		var owner = await server.AddUserAsync("MergeAdmin");
		var target = SaveTimeline("merge-target", ServerTagTimelineService.SchemaName, owner.UserId, "kept");
		SaveTimeline("merge-source", "ManicTime/Tags", owner.UserId, "moved 1", "moved 2");

		await SignedInService("MergeAdmin").MergeTimelineIntoServerTagTimelineAsync("merge-source", default);

		Assert.Null(await server.Resolve<ITimelineService>().GetTimelineAsync("merge-source", default));
		var tags = Store.GetAll<Tag>(TagImportService.Table);
		Assert.Equal(["kept", "moved 1", "moved 2"], tags.Where(a => a.TimelineKey == target.TimelineKey).Select(a => a.Tags[0]));
		Assert.DoesNotContain(tags, a => a.TimelineKey == "merge-source");
	}

	[Fact]
	public async Task MergeRefusesUnknownUnmergeableAndUnauthorized()
	{
		var owner = await server.AddUserAsync("Owner");
		await server.AddUserAsync("Viewer", administrator: false);
		var serverTags = SaveTimeline("own-server-tags", ServerTagTimelineService.SchemaName, owner.UserId);
		SaveTimeline("orphan", "ManicTime/Tags", 999);
		var service = SignedInService("Owner");

		await Assert.ThrowsAsync<NotFoundException>(() => service.MergeTimelineIntoServerTagTimelineAsync("missing", default));
		await Assert.ThrowsAsync<OperationValidationException>(() => service.MergeTimelineIntoServerTagTimelineAsync("orphan", default));
		await Assert.ThrowsAsync<OperationValidationException>(() => service.MergeTimelineIntoServerTagTimelineAsync(serverTags.TimelineKey, default));
		await Assert.ThrowsAsync<UnauthorizedAccessException>(() => SignedInService("Viewer").MergeTimelineIntoServerTagTimelineAsync("orphan", default));
	}
}
