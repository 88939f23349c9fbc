using Oblatix.ManicTime.Server.ClientSettings.Dto;
using Oblatix.ManicTime.Shared.AppSettings;

class LicenseWriter(GlobalAppSettings globalAppSettings)
{
    public async Task WriteAsync(LicenseKey licenseKey, CancellationToken cancellationToken)
    {
        using var updater = await globalAppSettings.GetUpdaterForGlobalScopeAsync(cancellationToken);
        updater.Set(ClientSettingsScopes.GlobalKey + ".licensing.license", licenseKey.Format());
        await updater.CommitAsync(cancellationToken);
    }
}
