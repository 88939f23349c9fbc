enum LicenseKind
{
    None,
    ApiKey
}
