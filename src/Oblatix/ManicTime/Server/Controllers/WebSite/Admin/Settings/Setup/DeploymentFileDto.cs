using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.Setup;

public class DeploymentFileDto
{
    public DeploymentFileServerDto Server { get; set; }

    public string _override { get; set; }
}

public class DeploymentFileServerDto
{
    public string Url { get; set; }

    public string Username { get; set; }

    public string Password { get; set; }
}

[JsonConverter(typeof(StringEnumConverter))]
public enum ClientValidStatus
{
    Valid,
    Locked,
    Invalid
}

public static class DeploymentFileHelper
{
    public static DeploymentFileDto GetDeploymentContent(this GlobalAppSettings appSettings, IGlobalAppSettingsSnapshot settings)
    {
        return settings.Get<DeploymentFileDto>("deployment");
    }

    public static void PreparePassword(DeploymentFileDto deploymentFile, bool hide)
    {
        if (deploymentFile?.Server?.Password != null)
        {
            deploymentFile.Server.Password = hide ? null : KeyCipher.DecryptText(deploymentFile.Server.Password);
        }
    }
}
