namespace Oblatix.ManicTime.Server.Security.ServerRoles;

using Oblatix.ManicTime.Shared.Storage;

public static class WellKnownServerRoles
{
	public const string Administrator = "Administrator";
}

public record UserServerRole(int UserId, string RoleId);

public class ServerRoleDatabase(SqliteRecordStore store)
{
	private const string Table = "ServerRoles";

	public Task<UserServerRole[]> GetByUsersAsync(int[] userIds, CancellationToken cancellationToken)
	{
		return Task.FromResult(userIds
			.SelectMany(userId => (store.Get<string[]>(Table, userId) ?? []).Select(roleId => new UserServerRole(userId, roleId)))
			.ToArray());
	}

	public Task AddUserServerRolesAsync(int userId, string[] roleIds, CancellationToken cancellationToken)
	{
		store.Save(Table, userId, (store.Get<string[]>(Table, userId) ?? []).Union(roleIds).ToArray());
		return Task.CompletedTask;
	}

	public Task DeleteAllUserServerRolesAsync(int[] userIds, CancellationToken cancellationToken)
	{
		foreach (var userId in userIds)
		{
			store.Delete(Table, userId);
		}

		return Task.CompletedTask;
	}
}
