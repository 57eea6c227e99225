/*
 * Checks the helper's client-side rules, each against plain inputs and without a server. These
 * include launch URLs against the origins listed in install.json, and reading, repairing and
 * sanitizing config.json. They also cover printer values taken from a legacy ini, rewriting of the
 * URL protocol registration, and the call controller's off and failed states. Tests that touch
 * files work in a TempDir, which each test creates and deletes.
 */
using System.Text.Json.Nodes;
using VelneMex.Helper.Client;
using VelneMex.Helper.Core;

namespace VelneMex.Helper.Tests;

/// <summary>A folder of its own under the temp folder, removed after the test.</summary>
public sealed class TempDir : IDisposable
{
    /// <summary>
    /// CreateTempSubdirectory adds random characters after the prefix, so each instance gets a new,
    /// empty folder.
    /// </summary>
    public string Path { get; } = Directory.CreateTempSubdirectory("velnemex-").FullName;
    public string File(string name, string? text = null)
    {
        // Creates the parent folders every time but writes the file only when text is given. With
        // null, it returns a path whose file may not exist, as the missing candidate at 814 relies
        // on.
        var p = System.IO.Path.Combine(Path, name);
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(p)!);
        if (text != null) System.IO.File.WriteAllText(p, text);
        return p;
    }
    /// <summary>
    /// Only IOException is swallowed, so a file still held open does not fail the test. Other
    /// exceptions, such as UnauthorizedAccessException, still propagate.
    /// </summary>
    public void Dispose() { try { Directory.Delete(Path, true); } catch (IOException) { } }
}

public class LaunchValidatorTests
{
    static InstallSettings Install(bool devHttp, params string[] origins) => new() { AllowedOrigins = [.. origins], DevAllowHttp = devHttp };
    static string Url(string origin) => HelperProtocol.LaunchUrl("tok", origin);

    [Fact]
    public void HttpsPassesOnlyWhenListedInInstallJson()
    {
        // The launch origin differs from the listed one in host case and trailing slash and still
        // passes. The target keeps the lowercase form without the slash, and its socket URI uses
        // wss with the path /Helper/ws.
        var (target, error) = LaunchValidator.Validate(Url("https://GW.example.com/"), Install(false, "https://gw.example.com"));

        Assert.Null(error);
        Assert.Equal(new LaunchTarget("tok", "https://gw.example.com"), target);
        Assert.Equal("wss://gw.example.com/Helper/ws", target!.SocketUri.ToString());
        Assert.NotNull(LaunchValidator.Validate(Url("https://gw.example.com:8443"), Install(false, "https://gw.example.com")).Error);
        Assert.NotNull(LaunchValidator.Validate(Url("https://evil.example.com"), Install(true, "https://gw.example.com")).Error);
    }

    [Theory]
    [InlineData(true, "http://127.0.0.1:5080", true)]
    [InlineData(false, "http://127.0.0.1:5080", false)]
    [InlineData(true, "http://gw.example.com", false)]
    [InlineData(true, "http://gw.lan:8080", true)]
    public void HttpPassesOnlyWithDevAllowHttpForLoopbackOrListed(bool devHttp, string origin, bool allowed) =>
        Assert.Equal(allowed, LaunchValidator.Validate(Url(origin), Install(devHttp, "http://gw.lan:8080")).Target is not null);

    /// <summary>
    /// LoadError decides the outcome even when the origin is listed, and it is returned as the
    /// error text exactly.
    /// </summary>
    [Fact]
    public void InstallFileThatFailedToLoadRefusesWithItsOwnReason() =>
        Assert.Equal("없음", LaunchValidator.Validate(Url("https://gw.example.com"), new InstallSettings { AllowedOrigins = ["https://gw.example.com"], LoadError = "없음" }).Error);

    /// <summary>
    /// http maps to ws and https to wss, and any port is kept.
    /// </summary>
    [Theory]
    [InlineData("http://127.0.0.1:5080", "ws://127.0.0.1:5080/Helper/ws")]
    [InlineData("http://gw.example.com", "ws://gw.example.com/Helper/ws")]
    [InlineData("https://gw.example.com:8443", "wss://gw.example.com:8443/Helper/ws")]
    public void SocketUriMapsTheSchemeAndAddsThePath(string origin, string socket) =>
        Assert.Equal(socket, OriginPolicy.SocketUri(origin).ToString());
}

public class ConfigStoreTests
{
    [Fact]
    public void FirstLoadCreatesConfigWithADeviceIdAndLaterLoadsKeepIt()
    {
        using var dir = new TempDir();
        // The "cfg" folder does not exist yet; Load creates it along with config.json.
        var store = new ConfigStore(System.IO.Path.Combine(dir.Path, "cfg"));

        var first = store.Load();
        var second = store.Load();

        Assert.True(first.IsNew);
        Assert.False(second.IsNew);
        // The device id is a GUID made on first load and read back unchanged afterward.
        Assert.True(Guid.TryParse(first.DeviceId, out _));
        Assert.Equal(first.DeviceId, second.DeviceId);
        Assert.True(File.Exists(System.IO.Path.Combine(store.Dir, "config.json")));
    }

    [Fact]
    public void BrokenConfigIsKeptAsBadAndReplaced()
    {
        using var dir = new TempDir();
        // Broken JSON is moved aside as config.json.bad, then a fresh, parseable config.json is
        // written and marked IsNew.
        dir.File("config.json", "{ broken");

        var c = new ConfigStore(dir.Path).Load();

        Assert.True(c.IsNew);
        Assert.Equal("{ broken", File.ReadAllText(dir.File("config.json.bad")));
        Assert.NotNull(JsonNode.Parse(File.ReadAllText(dir.File("config.json"))));
    }

    [Fact]
    public void PrinterValuesOutOfRangeComeBackSanitized()
    {
        using var dir = new TempDir();
        // " com12 " is trimmed and upper-cased to COM12, and the unlisted baud 1234 falls back to
        // 9600. Load is called twice, and each call reads the file.
        dir.File("config.json", """{"deviceId":"x","printer":{"enabled":true,"port":" com12 ","baud":1234}}""");
        var store = new ConfigStore(dir.Path);
        Assert.Equal(("COM12", 9600), (store.Load().Printer.Port, store.Load().Printer.Baud));

        // COM0 is not accepted, so the port becomes empty, while a valid baud of 19200 is kept.
        dir.File("config.json", """{"printer":{"port":"COM0","baud":19200}}""");
        var p = store.Load().Printer;
        Assert.Equal(("", 19200), (p.Port, p.Baud));
    }

    [Fact]
    public void InstallJsonIsReadAndAMissingOrBrokenOneGivesALoadError()
    {
        using var dir = new TempDir();
        var store = new ConfigStore(dir.Path);
        // A missing install.json and a broken one both give a LoadError rather than throwing.
        Assert.NotNull(store.LoadInstall().LoadError);

        dir.File("install.json", "[1,");
        Assert.NotNull(store.LoadInstall().LoadError);

        dir.File("install.json", """{"allowedOrigins":["https://gw.example.com/"],"devAllowHttp":true}""");
        var ok = store.LoadInstall();
        Assert.Null(ok.LoadError);
        Assert.True(ok.DevAllowHttp);
        // NormalizedOrigins drops the listed origin's trailing slash.
        Assert.Equal(["https://gw.example.com"], ok.NormalizedOrigins());
    }
}

public class LegacyIniTests
{
    [Fact]
    public void EtcSectionGivesThePrinterValues()
    {
        // Only the [ETC] section is read, so the Port in [MAIN] is ignored. CRLF line ends work,
        // TRUE enables printing, and com4 becomes COM4.
        var p = LegacyIni.Parse("[MAIN]\nPort=COM9\n[ETC]\r\nPrt_Use=TRUE\r\nPort=com4\r\nBaud=19200\r\n");

        Assert.Equal((true, "COM4", 19200), (p!.Enabled, p.Port, p.Baud));
        var q = LegacyIni.Parse("[etc]\nPrt_Use=1\nPort=LPT1\nBaud=x");
        Assert.Equal((false, "", 9600), (q!.Enabled, q.Port, q.Baud));
        Assert.Null(LegacyIni.Parse("[MAIN]\nPort=COM3"));
    }

    [Fact]
    public void FindFirstSkipsMissingAndKeylessFiles()
    {
        using var dir = new TempDir();
        var keyless = dir.File("a/config.ini", "[ETC]\n; nothing\n");
        var good = dir.File("b/config.ini", "[ETC]\nPort=COM3\n");

        // Candidates are tried in order. The missing file and the [ETC] section holding only a
        // comment are skipped, so the third path is chosen.
        var found = LegacyIni.FindFirst([dir.File("none/config.ini"), keyless, good]);

        Assert.Equal(good, found!.Value.path);
        Assert.Equal("COM3", found.Value.settings.Port);
        // CandidatePaths takes an environment lookup, so LOCALAPPDATA can be set to "/l" here
        // without touching the real environment.
        Assert.Contains(System.IO.Path.Combine("/l", "VelneMex", "config.ini"),
            LegacyIni.CandidatePaths(v => v == "LOCALAPPDATA" ? "/l" : null));
    }
}

public class UrlProtocolTests
{
    const string Exe = @"C:\Users\u\AppData\Local\Programs\Telbenex GwHelper\helper.exe";

    /// <summary>
    /// Registration is needed in three cases: no command, an exe that no longer exists, or an
    /// unquoted %1. Only the existing exe with both parts quoted is kept.
    /// </summary>
    [Theory]
    [InlineData(null, true)]
    [InlineData("\"C:\\gone.exe\" \"%1\"", true)]
    [InlineData("\"" + Exe + "\" %1", true)]
    [InlineData("\"" + Exe + "\" \"%1\"", false)]
    public void RegistrationIsRewrittenWhenMissingOrStale(string? command, bool needed) =>
        Assert.Equal(needed, UrlProtocol.NeedsRegistration(command, p => p == Exe));

    [Fact]
    public void RegisteredExeOutsideTheInstallFolderIsReplacedByTheInstalledOne()
    {
        // A registered exe outside the install folder is replaced when the running exe is the
        // installed one. When the running exe is that same exe outside the folder, the
        // registration is kept.
        var dev = "\"C:\\src\\helper.exe\" \"%1\"";
        Assert.True(UrlProtocol.NeedsRegistration(dev, _ => true, Exe, @"C:\Users\u\AppData\Local\Programs\Telbenex GwHelper"));
        Assert.False(UrlProtocol.NeedsRegistration(dev, _ => true, @"C:\src\helper.exe", @"C:\Users\u\AppData\Local\Programs\Telbenex GwHelper"));
    }

    /// <summary>
    /// Arguments not in the launch scheme are skipped. The match has its surrounding spaces and
    /// quotes removed and keeps its original case.
    /// </summary>
    [Fact]
    public void LaunchArgIsFoundAmongTheArguments() =>
        Assert.Equal("TELBENEX-GW://launch?t=1", UrlProtocol.FindLaunchArg(["/x", " \"TELBENEX-GW://launch?t=1\" "]));
}

public class CallControllerTests
{
    [Theory]
    [InlineData("LG", "", "계정이 없습니다")]
    [InlineData("KT", "id", "지원하지 않습니다")]
    public async Task NoAccountOrAnUnknownKindLeavesReceptionOffWithItsReason(string kind, string id, string reason)
    {
        var calls = new CallController(() => throw new InvalidOperationException("OCX"), fakeEnabled: false);
        await calls.ApplyAsync(kind, id, "pw", default);
        // Both inputs leave the source "none" and reception "off", with the reason in Message,
        // rather than raising the factory's exception.
        Assert.Equal(("none", "off"), (calls.SourceName, calls.State));
        Assert.Contains(reason, calls.Message);
    }

    [Fact]
    public async Task ASourceThatThrowsOnStartLeavesTheStateFailed()
    {
        // StartAsync throws IOException. The controller keeps the source's name "boom" and reports
        // "failed"; the kind is given here in lowercase "lg".
        var calls = new CallController(() => new ThrowingSource(), fakeEnabled: false);
        await calls.ApplyAsync("lg", "id", "pw", default);
        Assert.Equal(("boom", "failed"), (calls.SourceName, calls.State));
    }

    sealed class ThrowingSource : ICallSource
    {
        public string Name => "boom";
        /// <summary>
        /// Adding or removing a handler does nothing, so this source never rings.
        /// </summary>
        public event Action<string>? Ringing { add { } remove { } }
        public Task<(bool Ok, string Message)> StartAsync(string id, string password, CancellationToken ct) => throw new IOException("down");
        public Task StopAsync() => Task.CompletedTask;
        public void Dispose() { }
    }
}
