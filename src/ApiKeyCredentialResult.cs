record ApiKeyCredentialResult(LicenseKey LicenseKey, LicenseDetails Extension)
{
    public static readonly ApiKeyCredentialResult LicenseNotFoundResult = new(LicenseKey.Empty, new LicenseDetails(true, null, null, null));

    public LicenseKey Credential => LicenseKey;

    public ApiKeyCredentialState State => new(!Extension.IsActive);
}

record ApiKeyCredentialState(bool IsInvalid);
