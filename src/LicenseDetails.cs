/// <summary>
/// Immutable license status: active flag, optional expiry date, seat count and edition.
/// </summary>
record LicenseDetails(
    bool                   IsActive,
    DateOnly?              ExpiryDate,
    int?                   SeatCount,
    string?                Edition);
