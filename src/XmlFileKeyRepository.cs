using System.Xml.Linq;
using Oblatix.ManicTime.Server.Authentication.ManicTime;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Microsoft.AspNetCore.DataProtection.Repositories;
using Microsoft.Extensions.Logging;

internal partial class XmlFileKeyRepository : IXmlRepository
{
    private readonly ILogger _logger;
    private readonly IGlobalAppSettingsSnapshot _appSettingsSnapshot;

    public XmlFileKeyRepository(IGlobalAppSettingsSnapshot appSettingsSnapshot, ILoggerFactory loggerFactory)
    {
        _appSettingsSnapshot = appSettingsSnapshot;
        _logger = loggerFactory.CreateLogger<ManicTimeAuthenticationModule>();
    }

    public IReadOnlyCollection<XElement> GetAllElements()
    {
        var directoryInfo = GetStorageDirectoryInfo();

        if (!directoryInfo.Exists)
        {
            // A missing directory means no keys are stored yet, and it is not created here.
            return Array.Empty<XElement>();
        }

        return directoryInfo
            .EnumerateFileSystemInfos(ResourceFilePattern, SearchOption.TopDirectoryOnly)
            .Select(OpenXmlFile)
            .Where(x => x != null).ToArray();
    }

    public void StoreElement(XElement element, string name)
    {
        if (element == null)
        {
            throw new ArgumentNullException(nameof(element));
        }

        // Allowing only letters, digits, '_' and '-' keeps separators and ".." out of the file
        // path built below.
        if (string.IsNullOrEmpty(name) || !name.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '-'))
        {
            throw new InvalidOperationException("Key " + name + " contains invalid chars");
        }

        var directoryInfo = GetStorageDirectoryInfo();

        var fullFilePath = Path.Combine(directoryInfo.FullName, name + ResourceFileSufix);

        _logger.LogInformation("Storing key " + name + " into " + fullFilePath);

        // create the folder if it doesn't already exist
        directoryInfo.Create();

        // Any existing file with the same name is overwritten.
        File.WriteAllBytes(fullFilePath, XmlCipher.Encrypt(element));
    }

    private XElement? OpenXmlFile(string file)
    {
        try
        {
            return XmlCipher.Decrypt(File.ReadAllBytes(file));
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Cound not open {File}", file);
            // IO and permission errors leave the file for a later attempt. Any other failure
            // deletes it.
            if (e is not IOException and not UnauthorizedAccessException)
            {
                File.Delete(file);
            }
            return null;
        }
    }

    private DirectoryInfo GetStorageDirectoryInfo()
    {
        var directoryPath = Path.Combine(_appSettingsSnapshot.DataDir(), "AuthenticationData");

        return new DirectoryInfo(directoryPath);
    }

    private XElement? OpenXmlFile(FileSystemInfo x)
    {
        return OpenXmlFile(x.FullName);
    }
}
