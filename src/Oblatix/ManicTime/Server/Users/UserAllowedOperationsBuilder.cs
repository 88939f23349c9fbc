using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users;

public enum ServerUserOperation
{
    Edit,
    Delete,
    ResetPassword,
    ResendInvitation,
    Unarchive
}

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

public class UsersAllowedOperationsBuilder(UserAllowedOperationsBuilder userAllowedOperationsBuilder)
{
    public IReadOnlySet<ServerUserOperation> GetAllowedOperationsBuilder(ServerUser user)
    {
        return userAllowedOperationsBuilder.Build(user);
    }
}
