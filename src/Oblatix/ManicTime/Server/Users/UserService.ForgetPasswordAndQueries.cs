/*
 * Records password-reset requests and answers user queries against the user database.
 * ForgetPasswordAsync checks the reset data, loads the one user matching the given type and key,
 * skips locked users, stores the encrypted reset secret and date, and saves.
 * GetUsersAllowedOperationsAsync builds a set of allowed operations for each user. It uses the
 * configured authentication type, the current user id and whether the license still allows another
 * user. GetAsync loads a single user by type and key.
 */
namespace Oblatix.ManicTime.Server.Users;

using Oblatix.ManicTime.Shared.Users;
using Oblatix.ManicTime.Shared.Profiling;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Oblatix.ManicTime.Shared;
using System;
using Oblatix.ManicTime.Shared.AppSettings;

public partial class UserService : IUserService
{
    public Task<ServerUser> ForgetPasswordAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken = default)
    {
        // Validation runs inside the async local function, so a missing-argument exception is
        // delivered through the returned task rather than thrown synchronously.
        return ForgetPasswordInternal(manicTimeUser, cancellationToken);

        async Task<ServerUser> ForgetPasswordInternal(ManicTimeUser manicTimeUser, CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task("UserService.ForgetPasswordAsync", null);

            // A reset needs both the secret and its date; if either is absent, the call throws
            // instead of returning null.
            if (string.IsNullOrEmpty(manicTimeUser.PasswordResetSecret) || manicTimeUser.PasswordResetDate == null)
                throw new ArgumentException("ForgetPassword arguments are missing.");

            var databaseUsers = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(manicTimeUser.UserType, manicTimeUser.UserKey), cancellationToken).ConfigureAwait(false);
            // SingleOrDefault yields null when no user matches and throws if several match.
            var databaseUser = databaseUsers.SingleOrDefault();
            // A locked user (non-empty LockSecret) is treated like an unknown one: null is
            // returned and nothing is saved.
            if (databaseUser == null || !string.IsNullOrEmpty(databaseUser.LockSecret))
                return null;

            // The secret passes through KeyCipher.EncryptText before it reaches the user record.
            var serverUser = databaseUser.ForgetPassword(KeyCipher.EncryptText(manicTimeUser.PasswordResetSecret), manicTimeUser.PasswordResetDate.Value);
            serverUser = await _userDatabase.SaveAsync(serverUser, cancellationToken).ConfigureAwait(false);

            return serverUser;
        }
    }

    public Task<Dictionary<int, IReadOnlySet<ServerUserOperation>>> GetUsersAllowedOperationsAsync(IEnumerable<ServerUser> users, int currentUserId, CancellationToken cancellationToken = default)
    {
        return GetUsersAllowedOperationsInternal(users, currentUserId, cancellationToken);

        async Task<Dictionary<int, IReadOnlySet<ServerUserOperation>>> GetUsersAllowedOperationsInternal(IEnumerable<ServerUser> users, int currentUserId, CancellationToken cancellationToken = default)
        {
            string authenticationType = _globalAppSettings.GetSnapshot().AuthenticationType();
            // The license check runs once per call and the same answer is applied to every user.
            bool isAddUserPossible = await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false);
            var usersOperationBuilder = new UsersAllowedOperationsBuilder(new UserAllowedOperationsBuilder(authenticationType, currentUserId, isAddUserPossible));
            // ToDictionary throws if two users share a UserId.
            return users.ToDictionary(a => a.UserId, usersOperationBuilder.GetAllowedOperationsBuilder);
        }
    }

    public Task<ServerUser> GetAsync(IUserSource userSource, CancellationToken cancellationToken = default)
    {
        return GetInternal(userSource, cancellationToken);

        async Task<ServerUser> GetInternal(IUserSource userSource, CancellationToken cancellationToken = default)
        {
            using var _ = Profiler.Task("UserService.GetAsync", null);
            var databaseQuery = UserDatabaseQuery.All.WithUserTypeAndKey(userSource.UserType, userSource.UserKey);
            var databaseUsers = await _userDatabase.GetAsync(databaseQuery, cancellationToken).ConfigureAwait(false);
            return databaseUsers.SingleOrDefault();
        }
    }
}
