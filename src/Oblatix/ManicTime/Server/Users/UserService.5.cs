using Autofac;
using Oblatix.Common.Startup;
using Oblatix.Common.TasksScheduling;
using Oblatix.ManicTime.Server.AppBinaries;
using Oblatix.ManicTime.Server.AppSettings;
using Oblatix.ManicTime.Server.Controllers.Api.SelfHosted.Association;
using Oblatix.ManicTime.Server.Controllers.Api.TeamBase.UserComputer;
using Oblatix.ManicTime.Server.Files;
using Oblatix.ManicTime.Server.Health;
using Oblatix.ManicTime.Server.Initialization.ManicTimeTestDatabase;
using Oblatix.ManicTime.Server.LeaveOfAbsence;
using Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.ManicTime.Server.LicenseManagement;
using Oblatix.ManicTime.Server.MessagesFromServer;
using Oblatix.ManicTime.Server.ModelContextProtocol.Resources;
using Oblatix.ManicTime.Server.ModelContextProtocol.Tools;
using Oblatix.ManicTime.Server.Organizations;
using Oblatix.ManicTime.Server.Security.ActiveDirectory;
using Oblatix.ManicTime.Server.Security.ApiKeys;
using Oblatix.ManicTime.Server.Security.Encryption;
using Oblatix.ManicTime.Server.Security.Users;
using Oblatix.ManicTime.Server.Teams;
using Oblatix.ManicTime.Server.Timeline.Database;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Association;
using Oblatix.ManicTime.Shared.AuditLogs;
using Oblatix.ManicTime.Shared.Configuration.AssemblyConfigs;
using Oblatix.ManicTime.Shared.ManageableData;
using Oblatix.ManicTime.Shared.ModelContextProtocol.Tools.Read.LargerData;
using Oblatix.ManicTime.Shared.Onboarding;
using Oblatix.ManicTime.Shared.PasswordlessAuthentication;
using Oblatix.ManicTime.Shared.PasswordlessAuthentication.Email;
using Oblatix.ManicTime.Shared.PasswordlessAuthentication.Email.Options;
using Oblatix.ManicTime.Shared.PasswordlessAuthentication.Options;
using Oblatix.ManicTime.Shared.PasswordlessAuthentication.RegisteredDevices;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.RemoteActions;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.StrengthValidation;
using Oblatix.ManicTime.Shared.TimeProviders;
using Oblatix.ManicTime.Shared.Users;
using Oblatix.ManicTime.Shared.Users.EnrolledUserDataScopeToken;
using Oblatix.ManicTime.Shared.Users.RegistrationFormData;
using Oblatix.ManicTime.Shared.Users.UserCreation;
using Oblatix.ManicTime.Shared.Utils.Db;
using Oblatix.ManicTime.Shared.Utils.Db.Converters;
using Oblatix.ManicTime.Shared.Utils.Db.Converters.ServiceProvider;
using Oblatix.ManicTime.Shared.Utils.DynamicQueries;
using Oblatix.ManicTime.Shared.WindowsUsers;
using static Oblatix.Common.TasksScheduling.TaskScheduler;
using Oblatix.ManicTime.Server.Controllers.WebSite.Shared.UserTeam;
using Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Leave;

namespace Oblatix.ManicTime.Server.Users
{
    public partial class UserService : IUserService
    {
        public async Task RemoveAllDeletedUserReferences(CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task();

            foreach (var user in (await _userDatabase.GetAsync(UserDatabaseQuery.All with { IncludeMarkedAsDeleted = true }, cancellationToken).ConfigAwait()).Where(a => a.Deleted))
            {
                await RemoveAllUserReferencesAsync(user, cancellationToken).ConfigAwait();
            }
        }

        public async Task RemoveAllExpiredPasswordResetsAsync(CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task();

            foreach (var user in (await _userDatabase.GetAsync(UserDatabaseQuery.All, cancellationToken).ConfigAwait()).Where(a => (a.PasswordResetSecret != null) && (!a.PasswordResetDate.HasValue || _timeProvider.GetUtcDateTimeNow(DateTimeKind.Utc).Subtract(a.PasswordResetDate.Value).TotalDays > 1d)))
            {
                await _userDatabase.SaveAsync(user.RemoveResetPassword(), cancellationToken).ConfigAwait();
            }
        }
    }
}
