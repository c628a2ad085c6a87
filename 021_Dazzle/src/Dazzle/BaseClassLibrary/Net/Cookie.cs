using System;

namespace Dazzle.BaseClassLibrary.Net;

/// <summary>
/// A browser cookie as the program hands it between the web page, the store and AuthManager.
/// </summary>
public class Cookie
{
    public string Name { get; set; }

    public string Value { get; set; }

    public string Domain { get; set; }

    public string Path { get; set; }

    public bool IsSecure { get; set; }

    public bool IsHttpOnly { get; set; }

    public bool IsSession { get; set; }

    public CookieSameSite SameSite { get; set; } = new CookieSameSite(CookieSameSite.None);

    public DateTime Expires { get; set; }
}
