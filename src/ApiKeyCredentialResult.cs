/// <summary>
/// A licence as the server reads it: its key and what the licence verification answered for it.
/// </summary>
record ApiKeyCredentialResult(LicenseKey LicenseKey, LicenseDetails Extension)
{
    /// <summary>No licence key was chosen: the trial.</summary>
    public static readonly ApiKeyCredentialResult LicenseNotFoundResult = new(LicenseKey.Empty, new LicenseDetails(true, null, null, null));

    public LicenseKey Credential => LicenseKey;

    public ApiKeyCredentialState State => new(!Extension.IsActive);
}

record ApiKeyCredentialState(bool IsInvalid);
