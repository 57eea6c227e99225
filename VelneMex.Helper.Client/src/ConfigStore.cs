namespace VelneMex.Helper.Client;

using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>
/// 도우미 설정(config.json).
/// </summary>
public sealed class HelperConfig
{
    /// <summary>"이 PC 고유번호". 처음 실행할 때 한 번 만들어 고정한다. 지문이 아니라 PC 당 번호이며
    /// 셋업 갱신으로 바뀌지 않는다.</summary>
    public string DeviceId { get; set; } = "";

    /// <summary>시험용 톱니. 화면의 번호를 넣어 수신을 재현해 본다. 기본 끔.</summary>
    public bool DebugFakeCall { get; set; }

    /// <summary>예전 전화 수신 프로그램 설정을 한 번 읽어 볼지 물었는가. 답을 기억해 묻기를 멈춘다</summary>
    public bool LegacyImportAsked { get; set; }

    /// <summary>프린터 설정(자동 출력).</summary>
    public PrinterSettings Printer { get; set; } = new();

    /// <summary>이 실행에서 새로 만든 설정인가(저장하지 않는다).</summary>
    [JsonIgnore]
    public bool IsNew { get; set; }
}

/// <summary>설정 파일을 읽거나 쓰지 못했을 때(원인이 담긴다).</summary>
public sealed class HelperConfigException(string message, Exception? inner = null) : Exception(message, inner);

/// <summary>설정 파일(config.json) 읽기/쓰기. 설치 RW 위치나 사용자 data에 둔다.</summary>
public sealed class ConfigStore
{
    public const string ConfigFile = "config.json";
    public const string InstallFile = "install.json";
    public const string LogFile = "helper.log";

    public string Dir { get; }
    /// <summary>
    /// Serializes Load and Save within this instance only.
    /// </summary>
    private readonly object _gate = new();
    public ConfigStore(string dir) => Dir = dir;

    /// <summary>
    /// Per-user, non-roaming local app data.
    /// </summary>
    public static string DefaultDir() => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Telbenex", "GwHelper");

    public string LogPath => Path.Combine(Dir, LogFile);

    /// <summary>
    /// 설정을 읽는다. 파일이 없거나 깨졌으면 새로 만들되, 기존 이름은 백업한다(깨졌을 때만).
    /// OS 예외(잠김·권한·디스크)는 성공인 척하지 않고 원인이 담긴 예외로 올린다.
    /// </summary>
    public HelperConfig Load()
    {
        lock (_gate)
        {
            // Only OS errors are wrapped here; broken JSON is handled inside LoadCore.
            try { return LoadCore(); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                throw new HelperConfigException($"설정 폴더를 읽거나 쓸 수 없습니다: {Dir}", ex);
            }
        }
    }

    private HelperConfig LoadCore()
    {
        Directory.CreateDirectory(Dir);
        var path = Path.Combine(Dir, ConfigFile);
        HelperConfig? c = null;
        if (File.Exists(path))
        {
            // A broken file is renamed to config.json.bad, replacing any earlier backup. If the
            // rename fails, the fresh config saved below overwrites it.
            try { c = JsonSerializer.Deserialize<HelperConfig>(File.ReadAllText(path, Encoding.UTF8), Json); }
            catch (JsonException) { TryMove(path, path + ".bad"); }
        }

        // A missing file, or a file holding JSON null, counts as new.
        var isNew = c is null;
        c ??= new HelperConfig();
        // 손으로 고친 파일도 허용된 값으로 되돌린다.
        c.Printer = (c.Printer ?? new PrinterSettings()).Sanitized();
        var changed = isNew;
        // Any id that is not a GUID is replaced, including an empty one. "N" gives 32 hex digits
        // without hyphens. Hyphenated GUIDs still parse and are kept unchanged.
        if (!Guid.TryParse(c.DeviceId, out _)) { c.DeviceId = Guid.NewGuid().ToString("N"); changed = true; }
        // Writes only when the config is new or the id was replaced. Printer values that were
        // sanitized on load reach disk only on the next Save.
        if (changed) SaveCore(c);
        c.IsNew = isNew;
        return c;
    }

    public void Save(HelperConfig c)
    {
        lock (_gate)
        {
            try { SaveCore(c); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                throw new HelperConfigException($"설정을 저장하지 못했습니다: {Dir}", ex);
            }
        }
    }

    private void SaveCore(HelperConfig c)
    {
        Directory.CreateDirectory(Dir);
        // 저장하기 전에도 다시 다듬는다.
        c.Printer = c.Printer.Sanitized();
        var path = Path.Combine(Dir, ConfigFile);
        // Writes to .tmp first and then moves it over, so a crash mid-write leaves the old config
        // whole. The encoding is UTF-8 without BOM.
        var tmp = path + ".tmp";
        File.WriteAllText(tmp, JsonSerializer.Serialize(c, Json), new UTF8Encoding(false));
        File.Move(tmp, path, overwrite: true);
    }

    /// <summary>설치 단계가 쓴 install.json. 프로그램은 쓰지 않는다.</summary>
    public InstallSettings LoadInstall()
    {
        var path = Path.Combine(Dir, InstallFile);
        try
        {
            // Never throws for a missing, empty, broken or unreadable file; callers check
            // LoadError. It does not create the directory.
            if (!File.Exists(path))
                return new InstallSettings { LoadError = "설치 설정(install.json)이 없습니다. 설치 프로그램으로 다시 설치하세요." };
            var s = JsonSerializer.Deserialize<InstallSettings>(File.ReadAllText(path, Encoding.UTF8), Json);
            if (s is null)
                return new InstallSettings { LoadError = "설치 설정(install.json)이 비어 있습니다. 설치 프로그램으로 다시 설치하세요." };
            // A JSON null list becomes empty.
            s.AllowedOrigins ??= new();
            return s;
        }
        catch (JsonException)
        {
            return new InstallSettings { LoadError = "설치 설정(install.json)이 깨졌습니다. 설치 프로그램으로 다시 설치하세요." };
        }
        // OS 예외(권한·잠김)는 밖으로 내보내지 않고 오류로 돌려준다.
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return new InstallSettings { LoadError = "설치 설정(install.json)을 읽지 못했습니다(권한·잠김)." };
        }
    }

    private static void TryMove(string from, string to)
    {
        // Best effort; a failed backup is not an error.
        try { File.Move(from, to, overwrite: true); }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }

    /// <summary>
    /// Web defaults: camelCase names, case-insensitive property matching on read.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { WriteIndented = true };
}

/// <summary>install.json. 허용 출처는 이 파일에서만 읽는다.</summary>
public sealed class InstallSettings
{
    // 정규화는 OriginPolicy가 맡는다.
    public List<string> AllowedOrigins { get; set; } = new();
    public bool DevAllowHttp { get; set; }

    /// <summary>허용 출처를 OriginPolicy로 정규화한 집합(대소문자를 구분해 비교한다).</summary>
    public HashSet<string> NormalizedOrigins() =>
        new((AllowedOrigins ?? new()).Where(o => o is not null).Select(OriginPolicy.Normalize).Where(o => o is not null), StringComparer.Ordinal);
    /// <summary>
    /// Never read from or written to install.json.
    /// </summary>
    [JsonIgnore] public string? LoadError { get; set; }
}
