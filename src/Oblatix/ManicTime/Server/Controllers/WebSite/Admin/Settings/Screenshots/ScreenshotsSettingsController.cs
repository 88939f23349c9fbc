/*
 * Serves the global screenshot settings to the admin UI under ui-api/screenshotsSettings, with a
 * GET that reads them and a POST that saves them, both requiring the ManageScreenshots permission.
 * Under OpenIdConnect authentication, reads return only the enabled flag and saves return without
 * changing anything. Enabling writes a whole new ScreenshotsSettings through a global-scope
 * updater, while disabling sets only the enabled flag. The GET checks the authentication type on a
 * fresh GetSnapshot(), while the POST checks it on the injected snapshot.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Screenshots.Settings;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.Screenshots;

[Route("ui-api/screenshotsSettings")]
[Authorize]
public class ScreenshotsSettingsController : Controller
{
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly IGlobalAppSettingsSnapshot _appSettingsSnapshot;
    private readonly GlobalAppSettings _globalAppSettings;

    public ScreenshotsSettingsController(IAuthorizationTokenAccessor authorizationTokenAccessor,
        IGlobalAppSettingsSnapshot appSettingsSnapshot,
        GlobalAppSettings globalAppSettings)
    {
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _appSettingsSnapshot = appSettingsSnapshot;
        _globalAppSettings = globalAppSettings;
    }

    [HttpGet]
    [Route("")]
    public ScreenshotsSettingsViewModel GetScreenshotsSettings(CancellationToken cancellationToken)
    {
        // One snapshot serves both the authentication check and the settings, so the two agree
        // within a request.
        var appSettingsSnapshot = _globalAppSettings.GetSnapshot();

        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ManageScreenshots);

        var screenshotsSettings = appSettingsSnapshot.GetScreenshotsSettings();

        // Only the enabled flag is sent here, so KeepDays and Dir stay null in the response.
        if (appSettingsSnapshot.AuthenticationType() == "OpenIdConnect")
            return new ScreenshotsSettingsViewModel { Enabled = screenshotsSettings.Enabled };

        return new ScreenshotsSettingsViewModel
        {
            Enabled = screenshotsSettings.Enabled,
            KeepDays = screenshotsSettings.KeepDays,
            Dir = screenshotsSettings.Dir
        };
    }

    [HttpPost]
    [Route("")]
    public async Task SaveScreenshotsSettings(bool screenshotsEnabled, string path, bool isPathDefault,
        int? daysLimitValue)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ManageScreenshots);

        // Under OpenIdConnect the POST returns without saving and without raising an error.
        if (_appSettingsSnapshot.AuthenticationType() == "OpenIdConnect")
            return;

        if (screenshotsEnabled)
        {
            // Each branch opens its own global-scope updater, and the using declaration disposes
            // it when the block ends, after CommitAsync has run.
            using var updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync();

            // When isPathDefault is true, null is passed instead of the sent path, so a request
            // with path "D:\shots" and isPathDefault set still passes null; a null daysLimitValue
            // is passed through unchanged.
            updater.SetScreenshotsSettings(new ScreenshotsSettings(
                true,
                isPathDefault ? null : path,
                null,
                daysLimitValue,
                true
            ));

            await updater.CommitAsync();
        }
        else
        {
            using var updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync();
            // screenshotsEnabled is always false in this branch, so the path and day limit are
            // ignored.
            updater.SetScreenshotsEnabled(screenshotsEnabled);
            await updater.CommitAsync();
        }
    }
}
