namespace UtilityDotNet.Helper
{
    /// <summary>
    /// Native values 1 to 3, as GetTokenInformation returns them for TokenElevationType.
    /// </summary>
    public enum TOKEN_ELEVATION_TYPE
    {
        TokenElevationTypeDefault = 1,
        TokenElevationTypeFull,
        TokenElevationTypeLimited
    }
}
