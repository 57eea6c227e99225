/*
 * Defines the JSON messages exchanged between the server and the helper, and the launch link that
 * starts the helper. Each message is a HelperMessage subclass told apart by a type field.
 * Serialize and Parse share one option set, with web naming and null properties left out. Parse
 * returns null for empty, oversized or unreadable input. LaunchUrl builds a custom-scheme link and
 * ParseLaunchUrl reads one back. ByeReason and HelperReject hold the string codes carried in bye
 * and reject messages.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelneMex.Helper.Core;

/// <summary>
/// 서버와 협조기가 주고받는 약속.
/// </summary>
public static class HelperProtocol
{
    public const int Version = 1;
    public const string SocketPath = "/Helper/ws";
    public const string UrlScheme = "telbenex-gw";
    /// <summary>
    /// Parse checks this against the UTF-8 byte count, so text in Korean, three bytes per
    /// character, reaches the limit with fewer characters.
    /// </summary>
    public const int MaxMessageBytes = 128 * 1024;

    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading. Null properties are skipped
    /// when writing, so unset optional fields such as Token or Error are absent, not null.
    /// </summary>
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        WriteIndented = false
    };

    public static string Serialize(HelperMessage m) => JsonSerializer.Serialize(m, Json);
    public static byte[] SerializeUtf8(HelperMessage m) => JsonSerializer.SerializeToUtf8Bytes(m, Json);

    /// <summary>
    /// 해석이 안 되면 null.
    /// </summary>
    public static HelperMessage? Parse(ReadOnlySpan<byte> utf8)
    {
        if (utf8.Length == 0 || utf8.Length > MaxMessageBytes) return null;
        // Both exception types the serializer raises for bad input become null, so a caller checks
        // for null instead of catching.
        try { return JsonSerializer.Deserialize<HelperMessage>(utf8, Json); }
        catch (JsonException) { return null; }
        catch (NotSupportedException) { return null; }
    }
    /// <summary>
    /// The string is encoded to UTF-8 first, so the size limit applies to its bytes.
    /// </summary>
    public static HelperMessage? Parse(string text) => Parse(System.Text.Encoding.UTF8.GetBytes(text));

    /// <summary>
    /// Both values are percent-encoded so that &amp; or = inside them cannot split the query.
    /// </summary>
    public static string LaunchUrl(string token, string origin) =>
        $"{UrlScheme}://launch?t={Uri.EscapeDataString(token)}&s={Uri.EscapeDataString(origin)}";

    public static (string Token, string Origin)? ParseLaunchUrl(string? url)
    {
        if (url is null || url.Length > 1000) return null;
        // Uri lower-cases the scheme and host, so a link written in capitals still matches.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var u) || u.Scheme != UrlScheme || u.Host != "launch")
            return null;
        string? token = null, origin = null;
        // The query is read by hand. Parts without '=' or with an empty key are skipped, unknown
        // keys are ignored, and a repeated t or s keeps its last value.
        foreach (string part in u.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int i = part.IndexOf('=');
            if (i <= 0) continue;
            string key = part[..i];
            string val = Uri.UnescapeDataString(part[(i + 1)..]);
            if (key == "t") token = val;
            else if (key == "s") origin = val;
        }
        // The token must be present and at most 100 characters long.
        if (string.IsNullOrEmpty(token) || token.Length > 100) return null;
        if (string.IsNullOrEmpty(origin)) return null;
        // The origin must be an absolute http or https address with only a single slash after the
        // authority. Any path or query makes the whole link invalid.
        if (!Uri.TryCreate(origin, UriKind.Absolute, out var o) || (o.Scheme != "https" && o.Scheme != "http")
            || o.PathAndQuery != "/") return null;
        // The trailing slash is dropped, leaving scheme, host and port, with the port present only
        // when it isn't the scheme's default.
        return (token, o.GetLeftPart(UriPartial.Authority));
    }
}

/// <summary>서버와 협조기가 주고받는 글. 종류는 type 값으로 구별한다.</summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "type",
                 UnknownDerivedTypeHandling = JsonUnknownDerivedTypeHandling.FailSerialization)]
[JsonDerivedType(typeof(HelloMessage), "hello")]
[JsonDerivedType(typeof(WelcomeMessage), "welcome")]
[JsonDerivedType(typeof(RejectMessage), "reject")]
[JsonDerivedType(typeof(ByeMessage), "bye")]
[JsonDerivedType(typeof(PingMessage), "ping")]
[JsonDerivedType(typeof(PongMessage), "pong")]
[JsonDerivedType(typeof(TelecomMessage), "telecom")]
[JsonDerivedType(typeof(StatusMessage), "status")]
[JsonDerivedType(typeof(PrintMessage), "print")]
[JsonDerivedType(typeof(DrawerMessage), "drawer")]
[JsonDerivedType(typeof(PrintedMessage), "printed")]
[JsonDerivedType(typeof(RingMessage), "ring")]
public abstract class HelperMessage;

/// <summary>
/// Protocol defaults to the current Version. Token and Resume stay out of the JSON when unset.
/// </summary>
public sealed class HelloMessage : HelperMessage
{
    public int Protocol { get; set; } = HelperProtocol.Version;
    public string? Token { get; set; }
    public string? Resume { get; set; }
    public string DeviceId { get; set; } = "";
    public string AppVersion { get; set; } = "";
}

public sealed class WelcomeMessage : HelperMessage
{
    public string Resume { get; set; } = "";
    public string StaffName { get; set; } = "";
    public string Company { get; set; } = "";
    /// <summary>
    /// These defaults apply when a welcome message leaves the fields out.
    /// </summary>
    public int PingSeconds { get; set; } = 20;
    public int OfflineExitSeconds { get; set; } = 300;
}

public sealed class RejectMessage : HelperMessage
{
    /// <summary>HelperReject의 값</summary>
    public string Code { get; set; } = "";
    public string Message { get; set; } = "";
}

public sealed class ByeMessage : HelperMessage
{
    public string Reason { get; set; } = "";
    public string? Message { get; set; }
}

/// <summary>
/// Ping and pong have no fields, so only the type value is sent.
/// </summary>
public sealed class PingMessage : HelperMessage;
public sealed class PongMessage : HelperMessage;

public sealed class TelecomMessage : HelperMessage
{
    public string Kind { get; set; } = "";
    public string? Id { get; set; }
    public string? Password { get; set; }
    /// <summary>계정 값은 숨긴다.</summary>
    public override string ToString() => "telecom " + Kind + " (계정 값 숨김)";
}

public sealed class StatusMessage : HelperMessage
{
    public bool PrinterEnabled { get; set; }
    public string Port { get; set; } = "";
    /// <summary>
    /// Defaults describe a helper with no port set and no call source.
    /// </summary>
    public int Baud { get; set; } = 9600;
    public string CallSource { get; set; } = "none";
    public string CallState { get; set; } = "off";
    public string? CallMessage { get; set; }
}

public sealed class PrintMessage : HelperMessage
{
    public string JobId { get; set; } = "";
    public string Title { get; set; } = "";
    public List<PrintOp> Ops { get; set; } = [];
}

public sealed class DrawerMessage : HelperMessage
{
    public string JobId { get; set; } = "";
}

public sealed class PrintedMessage : HelperMessage
{
    public string JobId { get; set; } = "";
    public bool Ok { get; set; }
    public string? Error { get; set; }
}

public sealed class RingMessage : HelperMessage
{
    /// <summary>검증된 전화번호만 실린다</summary>
    public string Caller { get; set; } = "";
}

/// <summary>종료 이유</summary>
public static class ByeReason
{
    /// <summary>
    /// The values travel as JSON strings, so changing one changes what the other side receives.
    /// </summary>
    public const string Logout = "logout";
    public const string SignedOut = "signed-out";
    public const string Password = "password";
    public const string BrowserClosed = "browser-closed";
    public const string OtherPc = "other-pc";
    public const string Switched = "switched";
    public const string Replaced = "replaced";
    public const string ServerStopping = "server-stopping";
    public const string Unavailable = "unavailable";
    public const string UserExit = "user-exit";
}

/// <summary>접속 거부 이유</summary>
public static class HelperReject
{
    /// <summary>
    /// These are the codes placed in RejectMessage.Code, and like the bye reasons they are sent as
    /// plain strings.
    /// </summary>
    public const string BadHello = "bad-hello";
    public const string TokenInvalid = "token";
    public const string Unknown = "unknown";
    public const string UpdateRequired = "update";
    public const string Disabled = "disabled";
    public const string Ambiguous = "ambiguous";
    public const string Busy = "busy";
}
