namespace Oblatix.ManicTime.Shared.Users;

public record UserDatabaseQuery
{
	public static readonly UserDatabaseQuery All = new();

	public int[] UserIds { get; init; }
	public string UserType { get; init; }
	public string UserKey { get; init; }
	public bool IncludeArchived { get; init; } = true;
	public bool IncludeMarkedAsDeleted { get; init; }

	public UserDatabaseQuery WithUserTypeAndKey(string userType, string userKey) => this with { UserType = userType, UserKey = userKey };

	public UserDatabaseQuery WithUserIds(params int[] userIds) => this with { UserIds = userIds };

	public bool Matches(ServerUser user)
	{
		return (UserIds == null || UserIds.Contains(user.UserId))
			&& (UserType == null || (user.UserType == UserType && user.UserKey == UserKey))
			&& (IncludeArchived || !user.Archived)
			&& (IncludeMarkedAsDeleted || !user.Deleted);
	}
}
