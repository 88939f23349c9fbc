/*
 * Reads the licensing text from the global client settings, parses it, and asks the data provider
 * to verify the key and value. The method returns null for unparsable text or an empty provider
 * reply, and a fixed not-found result for "None". Otherwise it pairs the parsed key with the
 * response.
 */
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Server.ClientSettings.Dto;
using Oblatix.ManicTime.Shared.AppSettings;

class LicenseProvider(GlobalAppSettings globalAppSettings, LicenseDataProvider api)
{
    public ApiKeyCredentialResult? Validate()
    {
        var clientSettingsGlobal =
            globalAppSettings
            .GetSnapshotForGlobalScope(null, false)
            .GetClientSettings()
            .DeserializeGlobal();
        var license = clientSettingsGlobal?.Licensing;
        Guard.NotNull(license);
        var requestLicense = LicenseKey.Parse(license?.License);
        if (requestLicense == null)
        {
            return null; // means something is wrong
        }
        if (requestLicense.Kind == LicenseKind.None)
        {
            return ApiKeyCredentialResult.LicenseNotFoundResult;
        }

        // Only ApiKey licenses reach this point, and their key and value are already trimmed.
        var licenseResponse = api.GetVerificationForLicense(
            requestLicense.Key,
            requestLicense.Value
        );
        if (licenseResponse == null)
        {
            return null;
        }
        return new ApiKeyCredentialResult(requestLicense, licenseResponse);
    }
}
