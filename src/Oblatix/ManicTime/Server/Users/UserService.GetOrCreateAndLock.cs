/*
 * Resolves server users from user sources, creating missing ones and renaming existing ones whose
 * username has changed, and marks users as locked. Lookup and creation for one source run under a
 * keyed lock on its user type and key. A new user is archived on creation when the active-user
 * count has already reached the licensed seat count. Locking applies only to ManicTime users and
 * stores their lock secret encrypted.
 */
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
    /// <summary>
    /// Sources are resolved one at a time in input order, so each result lines up with its source
    /// and each takes its own per-key lock.
    /// </summary>
    public async Task<ServerUser[]> GetOrCreateUsersAsync(
        IEnumerable<IUserSource> userSources, CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task("UserService.GetOrCreateUsersAsync");
        var users = new List<ServerUser>();

        foreach (var user in userSources)
        {
            var createUserResult = await GetOrCreateUserAsync(user, cancellationToken).ConfigureAwait(false);
            users.Add(createUserResult.ServerUser);
        }

        return users.ToArray();
    }

    public async Task<GetOrCreateUserResult> GetOrCreateUserAsync(
        IUserSource userSource, CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task("UserService.GetOrCreateUserAsync");
        // Lock the user creation so that multiple requests do not attempt to create the same user
        using var lockHandle = await _getOrCreateUserLock.LockAsync(
            UserTypeAndKey.Format(userSource.UserType, userSource.UserKey), cancellationToken).ConfigureAwait(false);

        var existing = await
            _userDatabase.GetAsync(
                UserDatabaseQuery.All.WithUserTypeAndKey(userSource.UserType, userSource.UserKey),
                cancellationToken).ConfigureAwait(false);

        // LINQ's SingleOrDefault throws if more than one stored user shares this type and key.
        var serverUser = existing.SingleOrDefault();

        if (serverUser == null)
        {
            // This is an exact type match, so a subclass of ManicTimeUser would still be created
            // here.
            if (userSource.GetType() == typeof(ManicTimeUser))
            {
                // ManicTime user is never created automatically
                throw new UserNotFoundException();
            }

            using var profiler = Profiler.Task("CreateUser");
            var userDetails = await userSource
                .GetUserDetailsAsync(TimeSpan.FromSeconds(10), cancellationToken);
            serverUser = ServerUser.CreateNew(
                userSource.UserType, userSource.UserKey, userSource.Username ?? "",
                userDetails?.Name ?? "",
                userDetails?.Email, null, null, null, null, 0, null);
            // The count runs before the save, so the new user is not yet counted: with 5 seats and
            // 5 active users, 5 < 5 is false and the user is archived.
            var hasLicense = await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false);

            if (!hasLicense)
            {
                serverUser = serverUser.Archive();
            }

            serverUser = await _userDatabase.SaveAsync(serverUser, cancellationToken).ConfigureAwait(false);
            // The false flag marks a newly created user; existing users return true below.
            return new GetOrCreateUserResult(serverUser, false);
        }
        else if (serverUser.Username != (userSource.Username ?? ""))
        {
            // Update user
            serverUser = await _userDatabase.SaveAsync(
                    serverUser.Update(userSource.Username ?? "", serverUser.Name, serverUser.UserKey, null),
                    cancellationToken)
                .ConfigureAwait(false);
        }

        return new GetOrCreateUserResult(serverUser, true);
    }

    public async Task<bool> IsUserCountBelowLicenseLimitAsync(CancellationToken cancellationToken)
    {
        var licenseInfo = _licenseReader.Validate();
        var users = await _userDatabase.GetAsync(UserDatabaseQuery.All with { IncludeArchived = false }, cancellationToken)
            .ConfigureAwait(false);

        // Without license info the limit is 1, so a user is only under the limit while no active
        // users exist.
        return users.Length < (licenseInfo?.Extension.SeatCount ?? 1);
    }

    public async Task<ServerUser> LockUserAsync(IUserSource user, CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task("UserService.LockUserAsync");
        // Any source that is not a ManicTimeUser makes this cast throw.
        var systemUser = (ManicTimeUser)user;
        if (string.IsNullOrEmpty(systemUser.LockSecret))
        {
            throw new ArgumentException("LockUser arguments are missing.");
        }

        var result = await _userDatabase
            .GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(systemUser.UserType, systemUser.UserKey), cancellationToken)
            .ConfigureAwait(false);

        var serverUser = result.SingleOrDefault();
        if (serverUser == null)
        {
            return null;
        }

        // The secret is encrypted before it is stored on the user.
        var newServerUser = serverUser.Lock(KeyCipher.EncryptText(systemUser.LockSecret));

        return await _userDatabase.SaveAsync(newServerUser, cancellationToken).ConfigureAwait(false);
    }
}
