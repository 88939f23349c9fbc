/*
 * Runs two user-maintenance passes over the user database. One loads every user, including those
 * marked deleted, and calls RemoveAllUserReferencesAsync for each deleted user. The other clears
 * pending password resets that have expired. Each pass runs inside a profiler scope and handles
 * users one at a time.
 */
using Autofac;
using Oblatix.ManicTime.Server.LeaveOfAbsence;
using Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.TimeProviders;
using Oblatix.ManicTime.Shared.Users;
using Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Leave;

namespace Oblatix.ManicTime.Server.Users
{
    public partial class UserService : IUserService
    {
        public async Task RemoveAllDeletedUserReferences(CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task();

            // The query includes users marked deleted, and the Where filter keeps only Deleted
            // ones, so active users are never passed on.
            foreach (var user in (await _userDatabase.GetAsync(UserDatabaseQuery.All with { IncludeMarkedAsDeleted = true }, cancellationToken).ConfigureAwait(false)).Where(a => a.Deleted))
            {
                await RemoveAllUserReferencesAsync(user, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task RemoveAllExpiredPasswordResetsAsync(CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task();

            // A reset is expired when it has no date or is more than one day old. For example, 30
            // hours gives 1.25 days and is cleared, while exactly 24 hours gives 1.0 and is kept.
            foreach (var user in (await _userDatabase.GetAsync(UserDatabaseQuery.All, cancellationToken).ConfigureAwait(false)).Where(a => (a.PasswordResetSecret != null) && (!a.PasswordResetDate.HasValue || _timeProvider.GetUtcDateTimeNow(DateTimeKind.Utc).Subtract(a.PasswordResetDate.Value).TotalDays > 1d)))
            {
                await _userDatabase.SaveAsync(user.RemoveResetPassword(), cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
