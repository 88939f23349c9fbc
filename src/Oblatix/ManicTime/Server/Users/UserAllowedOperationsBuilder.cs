namespace Oblatix.ManicTime.Server.Users;

using Oblatix.ManicTime.Shared.Users;

public enum ServerUserOperation
{
	Edit,
	Delete,
	ResetPassword,
	ResendInvitation,
	Unarchive
}

/// <summary>
/// What the current user may do with a user: anything with others, not delete themselves; password and invitation
/// operations for ManicTime users under ManicTime authentication; unarchive only while another user fits under the licence.
/// </summary>
public class UserAllowedOperationsBuilder(string authenticationType, int currentUserId, bool isAddUserPossible)
{
	public IReadOnlySet<ServerUserOperation> Build(ServerUser user)
	{
		var manicTimeUser = authenticationType == "ManicTime" && user.UserType == "ManicTime";
		var operations = new HashSet<ServerUserOperation> { ServerUserOperation.Edit };
		if (user.UserId != currentUserId)
		{
			operations.Add(ServerUserOperation.Delete);
		}

		if (manicTimeUser)
		{
			operations.Add(user.IsLocked ? ServerUserOperation.ResendInvitation : ServerUserOperation.ResetPassword);
		}

		if (user.Archived && isAddUserPossible)
		{
			operations.Add(ServerUserOperation.Unarchive);
		}

		return operations;
	}
}

/// <summary>
/// The allowed operations of many users, by the same rules.
/// </summary>
public class UsersAllowedOperationsBuilder(UserAllowedOperationsBuilder userAllowedOperationsBuilder)
{
	public IReadOnlySet<ServerUserOperation> GetAllowedOperationsBuilder(ServerUser user)
	{
		return userAllowedOperationsBuilder.Build(user);
	}
}
