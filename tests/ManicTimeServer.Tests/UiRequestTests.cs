using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Server.LeaveOfAbsence;
using Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat;
using Oblatix.ManicTime.Shared.DocumentDb;
using Oblatix.ManicTime.Shared.Storage;
using Xunit;

namespace ManicTimeServer.Tests;

public class UiRequestTests(UiRequestTests.Server server) : IClassFixture<UiRequestTests.Server>
{
	public class Server : TestServer
	{
		public Server() : base(new { productivityAndCategories = new { automaticCategories = new[] { "Work" }, customCategories = new[] { "Mine" } } })
		{
			AddUserAsync("Admin").Wait();
			AddUserAsync("Plain", administrator: false).Wait();
		}
	}

	private Task<HttpResponseMessage> SendAsync(string name, object body, string username = "Admin") =>
		server.ClientFor(username).PostAsync("ui-api/request/" + name, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));

	private async Task<LeaveType> CreateLeaveTypeAsync(string name)
	{
		Assert.Equal(HttpStatusCode.OK, (await SendAsync("EditLeaveTypeRequest", new { typeName = name, color = "#00ff00" })).StatusCode);
		return server.Resolve<SqliteRecordStore>().GetAll<LeaveType>(LeaveTypeDatabase.Table).Last(a => a.Name == name);
	}

	private Leave AddLeave(int leaveTypeId) =>
		server.Resolve<SqliteRecordStore>().Insert(LeaveService.Table, id => new Leave(id, 1, leaveTypeId));

	private JObject Settings => JObject.Parse(File.ReadAllText(server.SettingsPath));

	[Fact]
	public async Task EditLeaveTypeCreatesAndRenames()
	{
		var created = await CreateLeaveTypeAsync("Holiday");
		await SendAsync("EditLeaveTypeRequest", new { id = created.Id, typeName = "Vacation", color = "#0000ff" });

		Assert.Equal(created with { Name = "Vacation", Color = "#0000ff" }, await server.Resolve<LeaveTypeDatabase>().GetAsync(created.Id, default));
	}

	[Fact]
	public async Task ConfirmDeleteCountsLeavesOfType()
	{
		var leaveType = await CreateLeaveTypeAsync("Sick");
		AddLeave(leaveType.Id);
		AddLeave(leaveType.Id);

		var response = await SendAsync("ConfirmDeleteLeavesForLeaveTypeRequest", new { id = leaveType.Id });

		Assert.Equal(2, (int)JObject.Parse(await response.Content.ReadAsStringAsync())["leaveCount"]);
	}

	[Fact]
	public async Task DeleteLeaveTypeDeletesItsLeavesThenIt()
	{
		var leaveType = await CreateLeaveTypeAsync("Training");
		var other = await CreateLeaveTypeAsync("Other");
		AddLeave(leaveType.Id);
		var kept = AddLeave(other.Id);

		await SendAsync("DeleteLeaveTypeRequest", new { id = leaveType.Id });

		Assert.Null(await server.Resolve<LeaveTypeDatabase>().GetAsync(leaveType.Id, default));
		Assert.Equal([kept], (await server.Resolve<LeaveService>().GetAllAsync(default)).Where(a => a.LeaveTypeId == leaveType.Id || a == kept));
	}

	[Fact]
	public async Task LeaveVisibilityIsSavedInSettings()
	{
		await SendAsync("SaveUserCanSeeAllLeavesSettingRequest", new { enabled = true });

		Assert.True((bool)Settings.SelectToken("leaves.usersCanSeeOtherUsersLeaves"));
	}

	[Fact]
	public async Task AutomaticCategoriesAreEnabledThenDisabled()
	{
		server.Resolve<SqliteRecordStore>().Save(DocumentDatabase.Table, "AutomaticCategoryAssignmentService/app",
			new Document(new DocumentMetadata(DocumentType.AutomaticCategoryAssignmentService, "app", DateTime.UtcNow), "{}"));

		await SendAsync("SaveEnableAutomaticCategoriesRequest", new { enable = true });
		Assert.True((bool)Settings.SelectToken("automaticCategoryAssignment.enabled"));
		Assert.Equal(["Work"], Settings.SelectToken("productivityAndCategories.automaticCategories")!.Values<string>());
		Assert.Null(Settings.SelectToken("productivityAndCategories.customCategories"));
		Assert.Empty(await server.Resolve<DocumentDatabase>().GetMetadataAsync(DocumentType.AutomaticCategoryAssignmentService, DocumentQuery.All, default).ToArrayAsync());
		Assert.True(await TestServer.EventuallyAsync(() => server.Resolve<WebCatServiceStatus>().Error != null));

		await SendAsync("SaveEnableAutomaticCategoriesRequest", new { enable = false });
		Assert.False((bool)Settings.SelectToken("automaticCategoryAssignment.enabled"));
		Assert.Null(Settings.SelectToken("productivityAndCategories.automaticCategories"));
		Assert.Null(server.Resolve<WebCatServiceStatus>().Error);
	}

	[Fact]
	public async Task RequestErrorsAnswerTheirStatus()
	{
		var special = await server.Resolve<LeaveTypeDatabase>().SaveAsync(new LeaveType(0, "Public holiday", "#f00", "PublicHoliday"), default);
		var unauthenticated = await server.Client.PostAsync("ui-api/request/DeleteLeaveTypeRequest", new StringContent("{}", Encoding.UTF8, "application/json"));

		Assert.Equal(
			[HttpStatusCode.BadRequest, HttpStatusCode.BadRequest, HttpStatusCode.NotFound, HttpStatusCode.BadRequest, HttpStatusCode.BadRequest,
				HttpStatusCode.OK, HttpStatusCode.Forbidden, HttpStatusCode.Forbidden, HttpStatusCode.NotFound, HttpStatusCode.Unauthorized],
			[
				(await SendAsync("EditLeaveTypeRequest", new { typeName = "", color = "#fff" })).StatusCode,
				(await SendAsync("EditLeaveTypeRequest", new { typeName = "Name", color = "" })).StatusCode,
				(await SendAsync("EditLeaveTypeRequest", new { id = 999, typeName = "Name", color = "#fff" })).StatusCode,
				(await SendAsync("EditLeaveTypeRequest", new { id = special.Id, typeName = "Name", color = "#fff" })).StatusCode,
				(await SendAsync("DeleteLeaveTypeRequest", new { id = special.Id })).StatusCode,
				(await SendAsync("DeleteLeaveTypeRequest", new { id = 999 })).StatusCode,
				(await SendAsync("EditLeaveTypeRequest", new { typeName = "Name", color = "#fff" }, "Plain")).StatusCode,
				(await SendAsync("DeleteLeaveTypeRequest", new { id = 999 }, "Plain")).StatusCode,
				(await SendAsync("NoSuchRequest", new { })).StatusCode,
				unauthenticated.StatusCode
			]);
		Assert.Equal("Name cannot be empty", await (await SendAsync("EditLeaveTypeRequest", new { color = "#fff" })).Content.ReadAsStringAsync());
	}
}
