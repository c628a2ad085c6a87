using System;

namespace Dazzle.BaseClassLibrary.Net;

/// <summary>
/// The SameSite attribute of a cookie, held as the number AuthManager uses.
/// </summary>
public class CookieSameSite
{
    public const int None = 0;
    public const int Lax = 1;
    public const int Strict = 2;

    public CookieSameSite(int sameSiteKind)
    {
        SameSiteKind = sameSiteKind;
    }

    public int SameSiteKind { get; }

    /// <summary>
    /// Reads the attribute as a browser names it ("None" or "no_restriction", "Lax", "Strict");
    /// anything else is None.
    /// </summary>
    public static CookieSameSite FromString(string sameSite)
    {
        if (string.Equals(sameSite, "Lax", StringComparison.OrdinalIgnoreCase))
        {
            return new CookieSameSite(Lax);
        }

        if (string.Equals(sameSite, "Strict", StringComparison.OrdinalIgnoreCase))
        {
            return new CookieSameSite(Strict);
        }

        return new CookieSameSite(None);
    }

    public override string ToString() => SameSiteKind == Lax ? "Lax" : SameSiteKind == Strict ? "Strict" : "None";
}
