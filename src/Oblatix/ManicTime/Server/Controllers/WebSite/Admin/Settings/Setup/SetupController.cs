using System;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Http;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Users;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.Setup;

[Route("ui-api/setup")]
public class SetupController : Controller
{
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly IUserDatabase _userDatabase;
    private readonly ILogger<SetupController> _logger;

    public SetupController(
        IAuthorizationTokenAccessor authorizationTokenAccessor,
        GlobalAppSettings globalAppSettings,
        IUserDatabase userDatabase,
        ILogger<SetupController> logger)
    {
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _globalAppSettings = globalAppSettings;
        _userDatabase = userDatabase;
        _logger = logger;
    }

    [Authorize, HttpGet, Route("")]
    public DeploymentFileDto Get()
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigureClients);
        var deploymentFileDto = _globalAppSettings.GetDeploymentContent(_globalAppSettings.GetSnapshot());
        // CheckUser calls the same helper with false before it reads the password for Windows
        // validation.
        DeploymentFileHelper.PreparePassword(deploymentFileDto, true);
        return deploymentFileDto;
    }

    [Authorize, HttpGet, Route("checkUser")]
    public async Task<object> CheckUser(string clientUsername, string clientPassword, bool updateClientPassword,
        CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigureClients);

        try
        {
            // A null or empty name is Invalid before any lookup.
            if (string.IsNullOrEmpty(clientUsername))
                return ClientValidStatus.Invalid;

            var appSettingsSnapshot = _globalAppSettings.GetSnapshot();

            if (appSettingsSnapshot.AuthenticationType() == "ManicTime")
            {
                // Keys are matched in lower case, so "Admin" is looked up as "admin".
                var users = await _userDatabase
                    .GetAsync(
                        UserDatabaseQuery.All.WithUserTypeAndKey("ManicTime", clientUsername.ToLower()),
                        cancellationToken);

                if (!users.Any())
                    return ClientValidStatus.Invalid;

                // Only users with a null LockSecret count, so matches that are all locked give
                // Locked. SingleOrDefault throws when more than one unlocked user matches, and the
                // catch turns that into Invalid.
                var user = users.Where(a => a.LockSecret == null).SingleOrDefault();

                return user != default
                    ? ClientValidStatus.Valid
                    : ClientValidStatus.Locked;
            }

            var usernameParts = clientUsername.Split('\\');

            if (usernameParts.Length != 2)
                return ClientValidStatus.Invalid;

            // Unless a new password is being supplied, the stored server password is tested
            // instead of clientPassword.
            if (!updateClientPassword)
            {
                var deploymentFileDto = _globalAppSettings.GetDeploymentContent(_globalAppSettings.GetSnapshot());

                DeploymentFileHelper.PreparePassword(deploymentFileDto, false);
                // If the content or its Server section is null, a null password is passed on.
                clientPassword = deploymentFileDto?.Server?.Password;
            }

            return CheckWindowsUser(usernameParts[0], usernameParts[1], clientPassword)
                ? ClientValidStatus.Valid
                : ClientValidStatus.Invalid;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error checking user {user}", clientUsername);
            return ClientValidStatus.Invalid;
        }
    }

    [Authorize, HttpPost, Route("")]
    public object Post(CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigureClients);
        // These headers make the browser save the JSON as a file instead of showing it.
        Response.ContentType = MediaTypes.ApplicationJson;
        Response.Headers.Append("Content-Disposition", "attachment; filename=ManicTimeTrackerSettings.json");

        // Without stored content an empty DTO is used, and a missing Server section is created so
        // that Url can be set.
        var deploymentFileDto =
            _globalAppSettings.GetDeploymentContent(_globalAppSettings.GetSnapshot()) ?? new DeploymentFileDto();

        var clientSettingsServerDto = deploymentFileDto.Server ??= new();
        clientSettingsServerDto.Url ??= $"{Request.Scheme}://{Request.Host}";

        deploymentFileDto._override = "forbid";

        // Output is indented camelCase and drops null properties, so unset settings are left out
        // of the file.
        return Json(
            deploymentFileDto,
            new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            }
        );
    }

    [SupportedOSPlatform("windows")]
    private bool CheckWindowsUser(string domainMachineName, string testUser, string password)
    {
        // A name equal to this machine's name, ignoring case, selects local accounts; any other
        // name is treated as a domain.
        var contextType =
            domainMachineName.EqualsIgnoringCase(Environment.MachineName) ?
                ContextType.Machine :
                ContextType.Domain;

        try
        {
            using var context = new PrincipalContext(contextType, domainMachineName);
            return context.ValidateCredentials(testUser, password);
        }
        catch (Exception e)
        {
            // Connection and lookup failures give false, so CheckUser reports Invalid for them.
            _logger.LogError(e, "Error checking Windows user {user}", testUser);
            return false;
        }
    }
}
