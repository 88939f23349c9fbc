/// <summary>
/// Holds a kind with a key and value that are trimmed on construction. Format and Parse convert it
/// to and from text, which is either "None" or "key/value".
/// </summary>
record LicenseKey(LicenseKind Kind, string? Key, string? Value)
{
    public static readonly LicenseKey Empty = new(LicenseKind.None, null, null);

    /// <summary>
    /// Redeclaring the positional properties stores trimmed copies, so " k " becomes "k".
    /// </summary>
    public string? Key { get; } = Key?.Trim();

    public string? Value { get; } = Value?.Trim();

    public LicenseKind Type => Kind;

    public static LicenseKey Create(string? key, string? value)
    {
        return new LicenseKey(LicenseKind.ApiKey, key, value);
    }

    public string Format()
    {
        if (Kind == LicenseKind.None)
        {
            return nameof(LicenseKind.None);
        }
        // An ApiKey with a missing key or value formats as an empty string, which Parse turns back
        // into null.
        if (Kind == LicenseKind.ApiKey && !string.IsNullOrEmpty(Key) && !string.IsNullOrEmpty(Value))
        {
            return Key + "/" + Value;
        }
        return string.Empty;
    }

    public static LicenseKey? Parse(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }
        if (text == nameof(LicenseKind.None))
        {
            return new LicenseKey(LicenseKind.None, null, null);
        }

        // Only the first two parts are kept, so "a/b/c" gives key "a" and value "b".
        var typeParts = text.Split("/", StringSplitOptions.None);
        if (typeParts.Length < 2)
        {
            return null;
        }
        return new LicenseKey(
            LicenseKind.ApiKey,
            typeParts[0],
            typeParts[1]
        );
    }
}
