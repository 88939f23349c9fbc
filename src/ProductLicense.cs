/// <summary>
/// Adapts the System.ComponentModel.License base class to hold a license key, a holder name and a
/// seat count. Dispose does nothing, since the class holds only these values.
/// </summary>
internal class ProductLicense : System.ComponentModel.License
{
    private string _licenseKey;
    private int _quantity;
    private string _userName;

    public ProductLicense(string licenseKey, int quantity, string userName)
    {
        _licenseKey = licenseKey;
        _quantity = quantity;
        _userName = userName;
    }

    public override string LicenseKey => _licenseKey;
    public string HolderName => _userName;
    public int SeatCount => _quantity;

    public override void Dispose()
    {
    }
}
