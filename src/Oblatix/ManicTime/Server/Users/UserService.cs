/*
 * Keeps server user records in step with their sources. It creates users on demand, copies Active
 * Directory names, display names and emails onto matching users, and renames duplicate user names.
 * It also unlocks the last Windows logon user, clears the roles and team links of deleted users,
 * and changes a user's primary team. CreateUserAsync copies roles and team memberships from a
 * reference user, or grants Administrator and the default flag when no reference exists.
 * SetPrimaryTeamAsync asks five assignment-setting updaters whether the move affects them and
 * builds a description for each affected leave setting. It writes the new team only at its end.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.DirectoryServices.AccountManagement;
using System.Globalization;
using System.Linq;
using System.Runtime.Versioning;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server.LeaveOfAbsence;
using Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.ManicTime.Server.Notifications;
using Oblatix.ManicTime.Server.Plugins.TagCombinationsStore;
using Oblatix.ManicTime.Server.Screenshots;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.AsyncHelpers;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.ProductivityAndCategories.Settings;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Users;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Win32;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
    private readonly AsyncLockWithKey _getOrCreateUserLock = new(true);
    private readonly ServerRoleDatabase _serverRoleDatabase;
    private readonly TeamDatabase _teamDatabase;

    private readonly IUserDatabase _userDatabase;
    private readonly PasswordHasher _passwordHasher;
    private readonly ScreenshotsDiagnosticsService _screenshotsDiagnosticsService;
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly ILogger<UserService> _logger;
    private readonly TokenGenerator _tokenGenerator;
    private readonly IUserContextScopeFactory _userContextScopeFactory;
    private readonly IMultitenancySettings _multitenancySettings;
    private readonly NotificationService _notificationService;
    private readonly TagCombinationListDatabase _tagCombinationListDatabase;
    private readonly AnnualLeaveDatabase _annualLeaveDatabase;
    private readonly AssignmentUpdaterFactory _assignmentUpdaterFactory;
    private readonly TimeProvider _timeProvider;
    private readonly LeaveTypeDatabase _leaveTypeDatabase;
    private readonly LeaveService _leaveService;
    private readonly IWindowsUserFinder _windowsUserFinder;
    private readonly ITimelineService _timelineService;
    private readonly LicenseProvider _licenseReader;

    public UserService(IUserDatabase userDatabase, ServerRoleDatabase serverRoleDatabase, TeamDatabase teamDatabase,
        LeaveService leaveService,
        LeaveTypeDatabase leaveTypeDatabase, IWindowsUserFinder windowsUserFinder, ITimelineService timelineService,
        PasswordHasher passwordHasher, ScreenshotsDiagnosticsService screenshotsDiagnosticsService, GlobalAppSettings globalAppSettings,
        ILogger<UserService> logger, TokenGenerator tokenGenerator,
        IUserContextScopeFactory userContextScopeFactory, IMultitenancySettings multitenancySettings, NotificationService notificationService,
        IServiceProvider serviceProvider, TagCombinationListDatabase tagCombinationListDatabase,
        AnnualLeaveDatabase annualLeaveDatabase, AssignmentUpdaterFactory assignmentUpdaterFactory, TimeProvider timeProvider)
    {
        _userDatabase = userDatabase;
        _serverRoleDatabase = serverRoleDatabase;
        _teamDatabase = teamDatabase;
        _leaveService = leaveService;
        _leaveTypeDatabase = leaveTypeDatabase;
        _windowsUserFinder = windowsUserFinder;
        _timelineService = timelineService;
        _passwordHasher = passwordHasher;
        _screenshotsDiagnosticsService = screenshotsDiagnosticsService;
        _globalAppSettings = globalAppSettings;
        _logger = logger;
        _tokenGenerator = tokenGenerator;
        _userContextScopeFactory = userContextScopeFactory;
        _multitenancySettings = multitenancySettings;
        _notificationService = notificationService;
        _tagCombinationListDatabase = tagCombinationListDatabase;
        _annualLeaveDatabase = annualLeaveDatabase;
        _assignmentUpdaterFactory = assignmentUpdaterFactory;
        _timeProvider = timeProvider;
        // Resolved from the service provider rather than injected as a parameter;
        // GetRequiredService throws when LicenseProvider is not registered, so construction fails
        // in that case.
        _licenseReader = serviceProvider.GetRequiredService<LicenseProvider>();
    }

    /// <summary>
    /// This implementation always reports that users can be edited.
    /// </summary>
    public bool CanEditUsers => true;

    public async Task RemoveAllDeletedUserReferencesAsync(CancellationToken cancellationToken)
    {
        foreach (var removedUser in await _userDatabase.GetAllDeletedAsync(cancellationToken))
        {
            // The scope is disposed at the end of each iteration, so each user's cleanup runs
            // under that removed user's own context.
            using var _ = _userContextScopeFactory.Create(removedUser.Id);

            await _serverRoleDatabase.DeleteAllUserServerRolesAsync(new[] { removedUser.Id }, cancellationToken);
            // Team links are removed without notification here; a single notification after the
            // loop covers all removed users.
            await _teamDatabase.DeleteAllUserTeamsAsyncNoNotify(new[] { removedUser.Id });
            _timelineService.InvalidateCache(removedUser.Id);
        }

        // Sent even when no deleted users were found.
        await _teamDatabase.NotifyTeamRelationDatabaseChangeAsync();
    }

    [SupportedOSPlatform("windows")]
    public async Task UpdateUserDetailsFromActiveDirectoryAsync(IEnumerable<ServerUser> users,
        CancellationToken cancellationToken)
    {
        // Keys are DOMAIN\SamAccountName strings; ToDictionary throws ArgumentException if two
        // directory entries produce the same key.
        var adUsers = GetAdUsers().ToDictionary(u => u.UserName);
        // Each directory key goes through UserSid.CreateWindows, giving a Value to Type map; a
        // user matches when its lookup key equals a Value, and that Type is what gets stored as
        // its Sid.
        var sids = adUsers.Select(u => u.Key).Select(UserSid.CreateWindows)
            .ToDictionary(s => s.Value, s => s.Type);

        // Users with an empty UserName are matched by their Sid instead, and the same choice of
        // key is repeated below for every lookup.
        foreach (var user in users.Where(u => sids.ContainsKey(u.UserName == "" ? u.Sid : u.UserName)))
        {
            var username = user.UserName == "" ? user.Sid : user.UserName;
            if (sids.TryGetValue(username, out var type))
            {
                // A null Type skips the user entirely, so none of its fields are updated.
                if (type == null)
                    continue;

                // For a user with an empty UserName this looks up the directory map by Sid, so it
                // succeeds only when the Sid itself equals a DOMAIN\name key.
                if (adUsers.TryGetValue(username, out var adUser))
                {
                    if (user.UserName == "")
                        await _userDatabase.UpdateUserNameAsync(user.Id, adUser.UserName, cancellationToken);

                    if (user.DisplayName != adUser.DisplayName)
                        await _userDatabase.UpdateUserDisplayName(user.Id, adUser.DisplayName, cancellationToken);

                    // Written on every pass, even when unchanged, and may be null when the
                    // directory entry has no address.
                    await _userDatabase.UpdateUserEmailAsync(user.Id, adUser.Email, cancellationToken);

                    // The stored Sid is replaced with the Type from the sids map whenever the two
                    // differ.
                    if (user.Sid != type)
                        await _userDatabase.UpdateUserSidAsync(user.Id, type, cancellationToken);
                }
            }
        }
    }

    [SupportedOSPlatform("windows")]
    private static IEnumerable<(string UserName, string DisplayName, string Email)> GetAdUsers()
    {
        // A context for the machine's current domain; constructing it throws when no domain is
        // available.
        using var context = new PrincipalContext(ContextType.Domain);
        using var searcher = new PrincipalSearcher(new UserPrincipal(context));
        // ToArray materializes the results before the using declarations dispose the searcher and
        // context; returning the lazy query would enumerate them after disposal. A missing display
        // name becomes an empty string.
        return searcher.FindAll().OfType<UserPrincipal>()
            .Select(u => ($"{context.Name}\\{u.SamAccountName}", u.DisplayName ?? "", u.EmailAddress))
            .ToArray();
    }

    [SupportedOSPlatform("windows")]
    public async Task RenameDuplicateUsernamesAsync(CancellationToken cancellationToken)
    {
        // One snapshot of the users is loaded; the IsLocked check below still reads this snapshot,
        // taken before any renames.
        var users = await _userDatabase.GetManyAsync(new int[] { }, null, cancellationToken);

        // Only user names shared by two or more records are handled.
        foreach (var group in users.GroupBy(u => u.UserName).Where(g => g.Count() > 1))
        {
            _logger.LogInformation("Fixing {GroupKey}", group.Key);

            // Imported records keep their name and each manual one gets the -LOCAL suffix; e.g.
            // DOM\ann held by one imported and one manual user leaves the manual one as
            // DOM\ann-LOCAL.
            foreach (var user in group.Where(u => !u.IsImported))
            {
                _logger.LogInformation("Found user ({UserCount}) {UserUserName}", group.Count(), user.UserName);
                await _userDatabase.UpdateUserNameAsync(user.Id, $"{user.UserName}-LOCAL", cancellationToken);
                // Each rename is followed by a timeline user info update for that user.
                await _timelineService.UpdateUserInfoAsync(user.Id, cancellationToken);
            }
        }

        // The logon-registry check runs only when at least one user is locked, since its only
        // write is unlocking a user.
        if (users.Any(u => u.IsLocked))
        {
            // Any failure in the registry read, name resolution or database calls is logged and
            // swallowed, so the renames already made stay in place.
            try
            {
                // OpenSubKey returns null when the key is missing, hence the null-conditional
                // reads below.
                using var key =
                    Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\LogonUI");

                _logger.LogInformation("Last logged on user {LastLoggedInUser}", key?.GetValue("LastLoggedOnUser"));

                // when login in with local user, we don't need to bring up user info as we know what user it is
                var name = _windowsUserFinder.GetUserNameFromContext(key?.GetValue("LastLoggedOnUser") as string);

                if (name != null)
                {
                    // Candidate names, with null for those that cannot be built: DOMAIN\account,
                    // the bare account, DOMAIN\account again via acc, and MACHINE\account when the
                    // resolved context has a name. E.g. domain DOM, account ann on machine PC1
                    // gives DOM\ann, ann, DOM\ann, PC1\ann.
                    var accounts = new[]
                    {
                        string.IsNullOrEmpty(name.DomainName) ? null : $"{name.DomainName}\\{name.AccountName}",
                        name.AccountName,
                        string.IsNullOrEmpty(name.DomainName) ? null : acc(name.DomainName, name.AccountName),
                        string.IsNullOrEmpty(name.PrincipalContext.Name)
                            ? null
                            : acc(Environment.MachineName, name.AccountName)
                    };

                    // Returns one user matching any of the candidates, or null.
                    var user = await _userDatabase.GetOneAsync(accounts, cancellationToken);
                    if (user != null)
                    {
                        // A manual user is only logged; only an imported user that is locked gets
                        // unlocked and its timeline info refreshed.
                        if (!user.IsImported)
                        {
                            _logger.LogInformation("Last logged in user was manual {User}", user.UserName);
                        }
                        else if (user.IsLocked)
                        {
                            _logger.LogInformation("Unlocking user {User}", user.UserName);
                            await _userDatabase.SetUserLockedAsync(user.Id, false, cancellationToken);
                            await _timelineService.UpdateUserInfoAsync(user.Id, cancellationToken);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error renaming users");
            }
        }

        // Joins domain and name with a backslash, or returns the name alone when domain is null or
        // empty: acc("PC1", "ann") gives PC1\ann.
        string acc(string domain, string name)
        {
            return string.IsNullOrEmpty(domain) ? name : domain + "\\" + name;
        }
    }

    private async Task<IUserSource> GetFirstManualUserSourceAsync(CancellationToken cancellationToken)
    {
        // The manual user with the lowest Id, or null when every user is imported or there are
        // none.
        return (await _userDatabase.GetAllUsersAsync(cancellationToken)).OrderBy(u => u.Id).FirstOrDefault(u => !u.IsImported);
    }

    /// <summary>
    /// Creates users on demand
    /// </summary>
    public async Task<ServerUser> CreateUserAsync(IUserSource manicTimeUser, CancellationToken cancellationToken)
    {
        // Reference user is the configured server user, falling back to the earliest manual user;
        // it is null only when both are absent.
        var serverUserSource = await _userDatabase.GetServerUserAsync(cancellationToken) ??
                               await GetFirstManualUserSourceAsync(cancellationToken);
        // is there any known website user? if so populate additional info
        var websiteTeams = ImmutableArray<int>.Empty;
        var websiteRoles = ImmutableArray<string>.Empty;

        if (serverUserSource != null)
        {
            // The reference is resolved to a database record by its Sid or user name; if nothing
            // matches, the new user gets no copied roles or teams.
            var websiteUser = await _userDatabase.GetOneAsync(new[]
            {
                serverUserSource.Sid,
                serverUserSource.UserName
            }, cancellationToken);

            // Roles and memberships in the Default, Management and AdministrationScope team types
            // are all collected from the reference record.
            if (websiteUser != null)
            {
                // roles
                websiteRoles = (await _serverRoleDatabase.GetByUsersAsync(new[] { websiteUser.Id }, cancellationToken))
                    .Select(r => r.RoleId).ToImmutableArray();

                // teams
                websiteTeams = (await _teamDatabase.GetByUsersAsync(new[] { websiteUser.Id },
                    TeamType.Default, cancellationToken)).Select(t => t.Team.Id)
                    .Concat(
                        (await _teamDatabase.GetByUsersAsync(new[] { websiteUser.Id },
                            TeamType.Management, cancellationToken)).Select(t => t.Team.Id))
                    .Concat(
                        (await _teamDatabase.GetByUsersAsync(new[] { websiteUser.Id },
                            TeamType.AdministrationScope, cancellationToken)).Select(t => t.Team.Id))
                    .ToImmutableArray();
            }
        }

        // DisplayName falls back to UserName when empty; Guid is empty and IsEmailLocked is false
        // for every user created here.
        var serverUser = await _userDatabase.CreateAsync(
            new UserTemplate
            {
                DisplayName = manicTimeUser.DisplayName == "" ? manicTimeUser.UserName : manicTimeUser.DisplayName,
                UserName = manicTimeUser.UserName,
                IsImported = manicTimeUser.IsImported,
                IsLocked = manicTimeUser.IsLocked,
                Email = manicTimeUser.Email,
                Sid = manicTimeUser.Sid,
                Guid = Guid.Empty,
                IsEmailLocked = false,
                IsTimelineLocked = manicTimeUser.IsTimelineLocked
            }, cancellationToken);

        // add default server role and also recreate known website user roles
        var roles = new List<string>();

        // Null here means there was neither a server user nor any manual user.
        if (serverUserSource == null)
        {
            // first user becomes default user that opens timeline automatically
            serverUser = await _userDatabase.UpdateUserDefaultAsync(serverUser.Id, true, cancellationToken);
            roles.Add(WellKnownServerRoles.Administrator);
        }

        // Distinct removes duplicate role ids from the combined list before it is saved.
        await _serverRoleDatabase.AddUserServerRolesAsync(serverUser.Id, roles.Concat(websiteRoles).Distinct().ToArray(),
            cancellationToken);
        // Distinct drops a team id that was collected under more than one team type.
        await _teamDatabase.AddUserTeamsAsync(serverUser.Id, websiteTeams.Distinct().ToArray(), cancellationToken);

        // Admin notifications are triggered only after the new user's roles and teams are stored.
        await _notificationService.TriggerAllNotifications(serverUser.Id, NotificationRecipient.Admin, null, null, cancellationToken);

        return serverUser;
    }

    /// <summary>
    /// Sets primary team id, for a user.
    /// </summary>
    /// <param name="userId">User id.</param>
    /// <param name="primaryTeamId">Primary team id, for this user.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>User server object in db.</returns>
    public async Task<ServerUser> SetPrimaryTeamAsync(int userId, int? primaryTeamId, CancellationToken cancellationToken = default)
    {
        // Leaves applied for the current UTC year and the accumulated balance per leave type feed
        // the messages built below.
        var allLeaves = await _leaveService.GetAppliedForUserAsync(userId, _timeProvider.GetUtcNow().Year, true, 0, cancellationToken);
        var leaveBalances = await _leaveService.GetAccumulatedLeaveDaysAsync(userId, cancellationToken);
        // Collects one readable line per affected setting; entries are only ever appended.
        var successfulChanges = new List<string>();

        // One updater per team-assignable setting; each section below runs only when its setting
        // is enabled and the new primary team moves the user to another team.
        var defaultAssignmentUpdater = _assignmentUpdaterFactory.CreateDefaultAssignmentSettingUpdater();
        var accruedVacationAssignmentUpdater = _assignmentUpdaterFactory.CreateAccruedVacationAssignmentSettingUpdater();
        var leaveEndDateAssignmentUpdater = _assignmentUpdaterFactory.CreateLeaveEndDateAssignmentSettingUpdater();
        var leaveTypesAssignmentUpdater = _assignmentUpdaterFactory.CreateLeaveTypeAssignmentSettingUpdater();
        var workingRestDaysAssignmentUpdater = _assignmentUpdaterFactory.CreateWorkingRestDaysAssignmentSettingUpdater();

        // All these checks run before the new primary team is written at the end of the method.
        var isDefaultAssignmentSettingEnabled = await defaultAssignmentUpdater.IsEnabledAsync(cancellationToken);
        var isDefaultAssignmentSettingChanged = await defaultAssignmentUpdater.IsUserAssignedToAnotherTeamAsync(userId, primaryTeamId, cancellationToken);

        var isAccruedVacationAssignmentSettingEnabled = await accruedVacationAssignmentUpdater.IsEnabledAsync(cancellationToken);
        var isAccruedVacationSettingChanged = await accruedVacationAssignmentUpdater.IsUserAssignedToAnotherTeamAsync(userId, primaryTeamId, cancellationToken);

        var isLeaveEndDateAssignmentSettingEnabled = await leaveEndDateAssignmentUpdater.IsEnabledAsync(cancellationToken);
        var isLeaveEndDateAssignmentSettingChanged = await leaveEndDateAssignmentUpdater.IsUserAssignedToAnotherTeamAsync(userId, primaryTeamId, cancellationToken);

        var isLeaveTypesAssignmentSettingEnabled = await leaveTypesAssignmentUpdater.IsEnabledAsync(cancellationToken);
        var isLeaveTypesAssignmentSettingChanged = await leaveTypesAssignmentUpdater.IsUserAssignedToAnotherTeamAsync(userId, primaryTeamId, cancellationToken);

        var isWorkingRestDaysAssignmentSettingEnabled = await workingRestDaysAssignmentUpdater.IsEnabledAsync(cancellationToken);
        var isWorkingRestDaysAssignmentSettingChanged = await workingRestDaysAssignmentUpdater.IsUserAssignedToAnotherTeamAsync(userId, primaryTeamId, cancellationToken);

        if (isDefaultAssignmentSettingEnabled && isDefaultAssignmentSettingChanged)
        {
            // Keeps approved or pending leaves that start and end today or later in local time. It
            // takes the first LeaveDays entry of each, so each leave needs at least one. Per type,
            // it sums applied days and keeps the largest remaining value. The query is deferred,
            // so Any and the foreach each evaluate it again.
            var leaveDaysForAllTypesList = allLeaves.Where(l => l.LeaveStatus is LeaveStatus.Approved or LeaveStatus.Pending)
                .Where(l => l.FromDate.Date >= DateTime.Now.Date && l.ToDate.Date >= DateTime.Now.Date)
                .Select(l => l.LeaveDays[0]).GroupBy(l => l.LeaveTypeId).Select(l => new LeaveDaysForType
                {
                    LeaveTypeId = l.Key,
                    AppliedLeaveDays = l.Sum(a => a.AppliedLeaveDays),
                    RemainingLeaveDays = l.Max(a => a.RemainingLeaveDays)
                });
            // Messages are built only if some type has applied days or a known remaining value.
            var shouldUpdateLeaveDays = leaveDaysForAllTypesList.Any(a => a.AppliedLeaveDays > 0 || a.RemainingLeaveDays != null);
            if (shouldUpdateLeaveDays)
            {
                var type = "Global default";
                // The label is Global default without a team, otherwise the team's name, e.g.
                // 'Sales' team.
                if (primaryTeamId != null)
                {
                    var team = await _teamDatabase.GetOneAsync(primaryTeamId ?? default, cancellationToken);
                    type = $"'{team.Name}' team";
                }

                foreach (var leaveDays in leaveDaysForAllTypesList)
                {
                    var leaveType = await _leaveTypeDatabase.GetAsync(leaveDays.LeaveTypeId, cancellationToken);
                    // Only accrued-vacation leave types produce messages.
                    if (!leaveType.IsAccruedVacation)
                        continue;

                    var leaveBalance = leaveBalances.FirstOrDefault(l => l.LeaveType.Id == leaveDays.LeaveTypeId);
                    // Nullable arithmetic yields null if any operand is null; e.g. quantity 25,
                    // applied 3 and remaining 10 give 12.
                    var globalAppliedLeaveDays = leaveType.DefaultQuantityPerYear - leaveDays.AppliedLeaveDays - leaveDays.RemainingLeaveDays;
                    // Null when the user has no balance for this type; e.g. rate 20 and
                    // accumulated 5 give 15, shown negated as -15, and a negative difference is
                    // clamped to 0 first.
                    var leaveDaysToAccumulate = leaveType.DefaultLeaveAccumulationRate - leaveBalance?.AccumulatedLeaveDays;
                    if (leaveDaysToAccumulate != null)
                    {
                        leaveDaysToAccumulate = Math.Max(leaveDaysToAccumulate.Value, 0);
                        successfulChanges.Add(
                            $"{type} auto days per year for '{leaveType.Name}': {(-leaveDaysToAccumulate)?.ToString(CultureInfo.CurrentCulture)}");
                    }

                    if (globalAppliedLeaveDays != null)
                    {
                        successfulChanges.Add(
                            $"{type} days per year for '{leaveType.Name}': {globalAppliedLeaveDays?.ToString(CultureInfo.CurrentCulture)}");
                    }
                }
            }
        }

        if (isAccruedVacationAssignmentSettingEnabled && isAccruedVacationSettingChanged)
        {
            // Compares each accrued type's default accumulation rate with the user's own annual
            // leave rate; types with no user rate, or an equal one, are skipped.
            var leaveTypes = await _leaveTypeDatabase.GetAllAvailableAsync(cancellationToken);
            foreach (var leaveType in leaveTypes)
            {
                var leaveBalance = leaveBalances.FirstOrDefault(lb => lb.LeaveType.Id == leaveType.Id);

                if (leaveType.IsAccruedVacation)
                {
                    var annualLeave = await _annualLeaveDatabase.GetOneOrNullAsync(userId, leaveType.Id, cancellationToken);

                    if (annualLeave?.LeaveAccumulationRate == null)
                        continue;

                    var annualLeaveDiff = leaveType.DefaultLeaveAccumulationRate - annualLeave.LeaveAccumulationRate;
                    if (annualLeaveDiff == 0)
                        continue;

                    var leaveDaysToAccumulate = leaveType.DefaultLeaveAccumulationRate - leaveBalance?.AccumulatedLeaveDays;
                    if (leaveDaysToAccumulate != null)
                    {
                        leaveDaysToAccumulate = Math.Max(leaveDaysToAccumulate.Value, 0);
                        // Positive differences get a "+ " prefix, so default 2 and user rate 1.5
                        // read "+ 0.5"; the new value is computed as in the default section.
                        successfulChanges.Add(
                            $"Auto days per year for '{leaveType.Name}' for user. Changed by {(annualLeaveDiff > 0 ? $"+ {annualLeaveDiff}" : $"{annualLeaveDiff}")} (new value: {(-leaveDaysToAccumulate)?.ToString(CultureInfo.CurrentCulture)})");
                    }
                }
            }
        }

        if (isLeaveEndDateAssignmentSettingEnabled && isLeaveEndDateAssignmentSettingChanged)
        {
            var leaveTypes = await _leaveTypeDatabase.GetAllAvailableAsync(cancellationToken);
            foreach (var leaveType in leaveTypes)
            {
                var annualLeave = await _annualLeaveDatabase.GetOneLeaveEndDateOnlyAsync(userId, leaveType.Id, cancellationToken);

                if (annualLeave?.LeaveEndDate == null)
                    continue;

                // The slash in dd/MM/yyyy is replaced by the current culture's date separator
                // rather than printed literally.
                successfulChanges.Add(
                    $"Leave end date for '{leaveType.Name}' for user. New value: {annualLeave.LeaveEndDate:dd/MM/yyyy}");
            }
        }

        if (isLeaveTypesAssignmentSettingEnabled && isLeaveTypesAssignmentSettingChanged)
        {
            var leaveTypes = await _leaveTypeDatabase.GetAllAvailableAsync(cancellationToken);
            // Applications from one month back to one year ahead, in UTC, count as history for a
            // leave type.
            var fromDate = _timeProvider.GetUtcNow().AddMonths(-1);
            var toDate = _timeProvider.GetUtcNow().AddYears(1);
            foreach (var leaveType in leaveTypes)
            {
                var annualLeave = await _annualLeaveDatabase.GetOneOrNullAsync(userId, leaveType.Id, cancellationToken);
                // Matched on the first leave day's type; this window query runs once per leave
                // type.
                var hasHistoryLeaves = (await _leaveService.GetLeaveApplicationsAsync(fromDate, toDate, userId, false, false,
                    false, false, LeaveApplicationType.None, cancellationToken)).Any(l => l.LeaveDays[0].LeaveTypeId == leaveType.Id);
                if (annualLeave == null && hasHistoryLeaves == false)
                    continue;

                // Remove when the user has no annual leave record or it is marked unavailable,
                // otherwise Add.
                var status = annualLeave == null || annualLeave.IsAvailable == false ? "Remove" : "Add";
                successfulChanges.Add($"Leave type '{leaveType.Name}': {status}");
            }
        }

        if (isWorkingRestDaysAssignmentSettingEnabled && isWorkingRestDaysAssignmentSettingChanged)
        {
            var newWorkingDays = await _leaveService.GetWorkingDaysAsync(userId, false, cancellationToken);
            // Reported only when the user's working days come back with at least one day property.
            if (newWorkingDays.DayProperties.Length > 0)
            {
                successfulChanges.Add("Working/rest days");
            }
        }

        var user = await _userDatabase.GetOneAsync(userId, cancellationToken);
        // Null equals null here, so clearing an already empty primary team writes nothing and
        // returns the stored record unchanged.
        if (user.PrimaryTeamId == primaryTeamId)
        {
            return user;
        }
        return await _userDatabase.UpdateUserPrimaryTeamAsync(userId, primaryTeamId, cancellationToken);
    }
}
