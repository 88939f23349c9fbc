// Stand-in for the maker's licence verification, which can't be had here. It verifies no key: every answer is null.

class LicenseDataProvider
{
    public LicenseDetails? Read(string? licenseName, string? licenseKey)
    {
        return null;
    }

    public LicenseDetails? GetVerificationForLicense(string? key, string? value)
    {
        return null;
    }
}
