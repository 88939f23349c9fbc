/*
 * Soft-deletes a user and then removes the data that refers to them. DeleteAsync loads the user by
 * id and saves a deleted copy. Only then does it run the cleanup chain, in this order: server
 * roles, team memberships, the user's custom work-time settings, and timelines owned by the user.
 * Nothing happens if no user matches or the user is already marked deleted, so a repeated call
 * does no further work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac.Features.AttributeFilters;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Scheduling;
using Oblatix.ManicTime.Shared.SystemInformation;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users
{
    public partial class UserService : IUserService
    {
        public async Task DeleteAsync(int userId, CancellationToken cancellationToken)
        {
            using (Profiler.Task("UserService.Delete"))
            {
                // SingleOrDefault gives null when no user matches and throws if the query returns
                // more than one.
                var user = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds(userId), cancellationToken).ConfigureAwait(false)).SingleOrDefault();
                if ((user != null) && !user.Deleted)
                {
                    // The user returned by the save replaces the loaded one, so the cleanup works
                    // from the stored, deleted state.
                    user = await _userDatabase.SaveAsync(user.Delete(), cancellationToken).ConfigureAwait(false);
                    await RemoveAllUserReferencesAsync(user, cancellationToken).ConfigureAwait(false);
                }
            }
        }


        private async Task RemoveAllUserReferencesAsync(ServerUser user, CancellationToken cancellationToken)
        {
            await _serverRoleDatabase.DeleteAllUserServerRolesAsync(new[] { user.UserId }, cancellationToken).ConfigureAwait(false);
            await _teamDatabase.DeleteAllUserTeamsAsync(new[] { user.UserId }, cancellationToken).ConfigureAwait(false);
            await RemoveAllWorktimeSettingsForAsync(user.UserId, cancellationToken).ConfigureAwait(false);
            await DeleteUserTimelinesAsync(user.UserId, cancellationToken).ConfigureAwait(false);
        }

        private async Task RemoveAllWorktimeSettingsForAsync(int userId, CancellationToken cancellationToken)
        {
            IGlobalAppSettingsSnapshot settings = _globalAppSettings.GetSnapshot(null, false);

            // OpenID Connect with multitenancy enabled takes the default updater, and any other
            // combination uses the global-scope updater. Getting the updater ignores the caller's
            // token; only the commit honours it.
            IGlobalAppSettingsUpdater wtGlobalAppSettingsUpdater = settings.AuthenticationType() == "OpenIdConnect" && settings.MultitenancyEnabled()
                ? await _globalAppSettings.GetUpdaterAsync(CancellationToken.None)
                : await _globalAppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None);
            // The updater is disposed whether or not anything is committed.
            using (wtGlobalAppSettingsUpdater)
            {
                List<CustomWorkTimeSettings> customWorkTimes = wtGlobalAppSettingsUpdater.GetWorkTimeCustomWorkTime();
                CustomWorkTimeSettings[] customWorkTimeSettings = customWorkTimes.Where(i => i.UserId == userId).ToArray();
                // Commits only when at least one entry belongs to the user, so settings are
                // written only when they change.
                if (customWorkTimeSettings.Any())
                {
                    customWorkTimes.RemoveRange(customWorkTimeSettings);
                    wtGlobalAppSettingsUpdater.SetWorkTimeCustomWorkTime(customWorkTimes);
                    await wtGlobalAppSettingsUpdater.CommitAsync(cancellationToken).ConfigureAwait(false);
                }
            }
        }


        private async Task DeleteUserTimelinesAsync(int userId, CancellationToken cancellationToken)
        {
            // Owner is a string compared with the id's decimal text, e.g. user 42 matches Owner
            // "42".
            IEnumerable<Timeline> timelines = (await _timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false)).Where(tl => tl.Owner == userId.ToString());
            foreach (Timeline timeline in timelines)
            {
                // Timelines are deleted one at a time, each with the reason "DeleteUser".
                await _timelineService.DeleteTimelineAsync(timeline.TimelineKey, "DeleteUser", null, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
