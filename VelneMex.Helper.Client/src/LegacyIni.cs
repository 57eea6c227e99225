namespace VelneMex.Helper.Client;

using System.Text;

/// <summary>
/// 예전 <c>Printer Viewer</c>의 설치 위치에 남은 <b>config.ini</b> 읽기 전용 어댑터.
/// 새 설정의 원본이 아니라 화면에 넣을 초깃값 후보일 뿐이다. 파일은 절대 쓰지 않는다.
/// </summary>
public static class LegacyIni
{
    public static PrinterSettings? Parse(string? text)
    {
        // Null and empty text both mean "nothing to import".
        if (string.IsNullOrEmpty(text)) return null;
        string? section = null;
        string? onoff = null, port = null, baud = null;
        // Handles CRLF and LF. A lone CR stays in the line and is removed by Trim.
        foreach (var raw in text.Replace("\r\n", "\n").Split('\n'))
        {
            var line = raw.Trim();
            if (line.Length == 0 || line[0] is ';' or '#') continue;
            // Keys before any header, or in sections other than ETC, are ignored.
            if (line[0] == '[' && line.EndsWith(']')) { section = line[1..^1].Trim(); continue; }
            if (!string.Equals(section, "ETC", StringComparison.OrdinalIgnoreCase)) continue;
            var eq = line.IndexOf('=');
            // Skips lines with no '=' and lines with an empty key.
            if (eq <= 0) continue;
            var key = line[..eq].Trim();
            var val = line[(eq + 1)..].Trim();
            // When a key repeats, the last value wins.
            if (key.Equals("Prt_Use", StringComparison.OrdinalIgnoreCase)) onoff = val;
            else if (key.Equals("Port", StringComparison.OrdinalIgnoreCase)) port = val;
            else if (key.Equals("Baud", StringComparison.OrdinalIgnoreCase)) baud = val;
        }
        // ETC 섹션 키가 하나도 없으면 "판독 불가"다. 초깃값 후보는 null로 둔다 —
        // 기본값으로 채우면 설정 미입력 화면이 "껐음"과 구별되지 않게 된다.
        if (onoff is null && port is null && baud is null) return null;
        // Only "True" in any case turns printing on; "1" or "yes" read as off. A bad baud falls
        // back to 9600, and Sanitized blanks an invalid port.
        return new PrinterSettings
        {
            Enabled = string.Equals(onoff, "True", StringComparison.OrdinalIgnoreCase),
            Port = (port ?? "").ToUpperInvariant(),
            Baud = int.TryParse(baud, out var b) ? b : 9600,
        }.Sanitized();
    }

    /// <summary>파일을 읽는다. 없거나 깨졌으면 null — 쓰지 않는다.</summary>
    public static PrinterSettings? ReadFile(string path)
    {
        try
        {
            // 크기부터 본다 — 너무 큰 파일은 읽지 않는다.
            var fi = new FileInfo(path);
            // Caps the size at 256 KiB, so a stray large file is never loaded whole.
            if (!fi.Exists || fi.Length > 256 * 1024) return null; // ini가 수백 바이트여야 정상
            // Latin1 maps every byte to a character, so decoding never fails on odd bytes.
            return Parse(File.ReadAllText(path, Encoding.Latin1));
        }
        catch (IOException) { return null; }
        catch (UnauthorizedAccessException) { return null; }
    }

    /// <summary>
    /// 알려진 설치 위치의 후보 경로. 시스템 드라이브는 하드코딩하지 않는다 —
    /// Windows를 C:가 아니라 D:에 설치할 수 있다.
    /// </summary>
    public static IEnumerable<string> CandidatePaths(Func<string, string?>? env = null)
    {
        // Injectable so tests can supply fake environment variables.
        env ??= Environment.GetEnvironmentVariable;
        var roots = new List<string>();
        foreach (var v in new[] { "ProgramFiles(x86)", "ProgramFiles", "LOCALAPPDATA" })
        {
            var p = env(v);
            if (!string.IsNullOrEmpty(p)) roots.Add(p);
        }

        var sys = env("SystemDrive");
        // "D:" becomes "D:\", so the drive root is searched.
        if (!string.IsNullOrEmpty(sys)) roots.Add(sys + Path.DirectorySeparatorChar);

        // Order is roots first, then subfolders. Since FindFirst takes the first hit, earlier
        // entries win.
        foreach (var root in roots)
            foreach (var rel in new[] { @"VelneMex", @"CS_MANAGER", @"Telbenex\VelneMex", @"TELBENEX\CS_MANAGER" })
                yield return Path.Combine(root, rel.Replace('\\', Path.DirectorySeparatorChar), "config.ini");
    }

    /// <summary>후보 경로를 순서대로 보며 처음으로 읽히는 파일을 돌려준다.</summary>
    public static (string path, PrinterSettings settings)? FindFirst(IEnumerable<string> candidates)
    {
        foreach (var c in candidates)
        {
            var s = ReadFile(c);
            // Missing, oversized, unreadable or keyless files are skipped, and the next candidate
            // is tried.
            if (s is not null) return (c, s);
        }

        return null;
    }
}
