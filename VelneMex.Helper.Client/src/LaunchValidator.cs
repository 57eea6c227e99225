using VelneMex.Helper.Core;

namespace VelneMex.Helper.Client;

/// <summary>
/// What a launch URL asks for.
/// </summary>
public sealed record LaunchTarget(string Token, string Origin)
{
    /// <summary>
    /// The WebSocket behind <see cref="Origin"/>. Derived, never stored.
    /// </summary>
    public Uri SocketUri => OriginPolicy.SocketUri(Origin);

    // Kept off the record's ToString so an accidental log line cannot carry a token.
    public override string ToString() => "launch " + Origin;
}

/// <summary>
/// Turns a launch URL into what it is allowed to launch.
///
/// This is the helper's one answer to "may I open this?". It parses only the launch URL shape,
/// confines the origin to what the install recorded, and refuses anything else. Pure: no
/// socket, no process, no Windows — which is what lets it be tested on every platform.
/// </summary>
public static class LaunchValidator
{
    /// <returns>The target, or a Korean reason it was refused.</returns>
    public static (LaunchTarget? Target, string? Error) Validate(string url, InstallSettings install)
    {
        // A settings file that failed to load refuses every launch with its own reason, before the
        // URL is even parsed.
        if (install.LoadError is not null)
        {
            return (null, install.LoadError);
        }

        var p = HelperProtocol.ParseLaunchUrl(url);
        if (p is null)
        {
            return (null, "켜기 주소 형식이 맞지 않습니다.");
        }

        var origin = OriginPolicy.Normalize(p.Value.Origin);
        if (origin is null)
        {
            return (null, "웹 주소 형식이 맞지 않습니다.");
        }
        // A token goes only to an origin the user chose at install.
        if (!OriginPolicy.IsAllowed(origin, install))
        {
            return (null, "허용되지 않은 웹 주소입니다. 설치 때 정한 웹 주소에서만 켜집니다.");
        }

        // The target carries the normalized origin, not the text from the URL, so the socket
        // address is built from the same string that was checked.
        return (new LaunchTarget(p.Value.Token, origin), null);
    }
}

/// <summary>
/// The line that keeps the helper from becoming "open a URL from anywhere to a local app".
///
/// A decision about <b>strings only</b> — it neither connects nor touches Windows — so it is tested
/// directly, cross-platform.
/// </summary>
public static class OriginPolicy
{
    /// <returns>The normalized origin, or null when the text is not one.</returns>
    public static string? Normalize(string? origin)
    {
        if (string.IsNullOrWhiteSpace(origin))
        {
            return null;
        }
        if (!Uri.TryCreate(origin.Trim(), UriKind.Absolute, out var u))
        {
            return null;
        }
        // Only http and https; any other scheme is not an origin here.
        if (u.Scheme != Uri.UriSchemeHttps && u.Scheme != Uri.UriSchemeHttp)
        {
            return null;
        }
        // An origin is scheme + host (+ port) and nothing else. No userinfo, no path, no query.
        if (!string.IsNullOrEmpty(u.UserInfo) || u.PathAndQuery is not ("/" or "") || !string.IsNullOrEmpty(u.Fragment))
        {
            return null;
        }
        if (string.IsNullOrEmpty(u.Host))
        {
            return null;
        }
        // A trailing "/" is accepted and the result has none. Scheme and host come out lower-case
        // and a non-default port is kept, so one site has one spelling for the exact match in
        // IsAllowed.
        return u.GetLeftPart(UriPartial.Authority).ToLowerInvariant();
    }

    public static bool IsLoopback(string normalizedOrigin)
    {
        return Uri.TryCreate(normalizedOrigin, UriKind.Absolute, out var u) && (u.IsLoopback || u.Host == "localhost");
    }

    /// <summary>
    /// Does the recorded settings allow launching this origin?
    /// </summary>
    public static bool IsAllowed(string normalizedOrigin, InstallSettings install)
    {
        var allowed = install.NormalizedOrigins();
        // https needs an exact entry in the install list, so a different port or subdomain is
        // refused. Plain http also needs DevAllowHttp, and then any loopback origin passes even if
        // it is not listed.
        if (normalizedOrigin.StartsWith("https://", StringComparison.Ordinal))
        {
            return allowed.Contains(normalizedOrigin);
        }
        // Plain http is for a developer's own machine only.
        return install.DevAllowHttp && (IsLoopback(normalizedOrigin) || allowed.Contains(normalizedOrigin));
    }

    /// <summary>
    /// The WebSocket behind an origin: https → wss, http → ws, with the default port left out.
    /// </summary>
    public static Uri SocketUri(string normalizedOrigin)
    {
        // UriBuilder fills in the scheme's default port, which the check below compares against.
        var b = new UriBuilder(normalizedOrigin);
        b.Scheme = b.Scheme == Uri.UriSchemeHttps ? "wss" : "ws";
        b.Path = HelperProtocol.SocketPath;
        if ((b.Scheme == "wss" && b.Port == 443) || (b.Scheme == "ws" && b.Port == 80))
        {
            b.Port = -1;
        }
        return b.Uri;
    }
}
