/*
 * Serves the admin license settings under ui-api/license, for callers holding the EditLicence
 * permission. Get reads the stored license through the provider's Validate and maps it to a view
 * model, either a trial or a full license. Check tests a name and key pair without saving it and
 * reports the outcome as a LicenseCheckResult. Post saves either a supplied key or the empty trial
 * key through the writer. The three license services come from the service provider when the
 * controller is built, and the token accessor is injected directly.
 */
using Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.License.Infralution;
using Oblatix.ManicTime.Shared.Security;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.License;

[Route("ui-api/license")]
public class LicenseController : Controller
{
    private readonly LicenseDataProvider _licenseDataProvider;
    private readonly LicenseProvider _licenseReader;
    private readonly LicenseWriter _licenseWriter;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

    public LicenseController(IServiceProvider serviceProvider, IAuthorizationTokenAccessor authorizationTokenAccessor)
    {
        _licenseDataProvider = serviceProvider.GetRequiredService<LicenseDataProvider>();
        _licenseReader = serviceProvider.GetRequiredService<LicenseProvider>();
        _licenseWriter = serviceProvider.GetRequiredService<LicenseWriter>();
        _authorizationTokenAccessor = authorizationTokenAccessor;
    }

    /// <summary>
    /// Returns null both when the caller lacks EditLicence and when Validate yields nothing. A key
    /// of kind None maps to a trial view that carries only the seat count. Any other key maps to a
    /// full view, with the expiry date turned into a DateTime at midnight on that day.
    /// </summary>
    [Authorize]
    [HttpGet]
    public LicenseViewModel Get()
    {
        if (_authorizationTokenAccessor.Token.IsAuthorized(Operation.EditLicence) == false)
            return null;

        var license = _licenseReader.Validate();

        if (license == null)
            return null;

        if (license.LicenseKey.Kind == LicenseKind.None)
        {
            return new()
            {
                LicenseType = "trial",
                Quantity = license.Extension.SeatCount
            };
        }

        return new()
        {
            LicenseType = "license",
            LicenseName = license.LicenseKey.Key,
            LicenseKey = license.LicenseKey.Value,
            FreeUpgradeExpirationDate = license.Extension.ExpiryDate?.ToDateTime(TimeOnly.MinValue),
            Quantity = license.Extension.SeatCount,
            LicenseKeyHash = license.Extension.Edition
        };
    }

    /// <summary>
    /// Trims both inputs, and null inputs pass through as null. A caller without EditLicence gets
    /// LicenseCheckResult.Null with every field empty, not an error. A null read maps to Invalid,
    /// and an SHA1EncryptionNotSupportedException maps to SHA1NotSupported.
    /// </summary>
    [Authorize]
    [HttpGet]
    [Route("check")]
    public LicenseCheckResult Check(string licenseName, string licenseKey)
    {
        if (_authorizationTokenAccessor.Token.IsAuthorized(Operation.EditLicence) == false)
            return LicenseCheckResult.Null;

        try
        {
            var result = _licenseDataProvider.Read(licenseName?.Trim(), licenseKey?.Trim());
            if (result == null)
            {
                return LicenseCheckResult.InvalidLicenseKey;
            }
            if (result.IsActive)
            {
                return LicenseCheckResult.Expired;
            }
            return new LicenseCheckResult(null, result.ExpiryDate?.ToDateTime(TimeOnly.MinValue), result.SeatCount);
        }
        catch (SHA1EncryptionNotSupportedException)
        {
            return LicenseCheckResult.SHA1NotSupported;
        }
    }

    /// <summary>
    /// Unlike the GET actions, this one asserts the permission instead of returning quietly. Any
    /// LicenseType other than "license" or "trial" returns without writing anything.
    /// </summary>
    [Authorize]
    [HttpPost]
    public async Task Post([FromBody] LicensePostViewModel viewModel, CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditLicence);

        LicenseKey licenseKey;
        switch (viewModel.LicenseType)
        {
            case "license":
                licenseKey = LicenseKey.Create(viewModel.LicenseName, viewModel.LicenseKey);
                break;
            case "trial":
                licenseKey = LicenseKey.Empty;
                break;
            default:
                return;
        }

        await _licenseWriter.WriteAsync(licenseKey, cancellationToken);
    }
}

public class LicensePostViewModel
{
    public string LicenseType { get; set; }
    public string LicenseName { get; set; }
    public string LicenseKey { get; set; }
}
