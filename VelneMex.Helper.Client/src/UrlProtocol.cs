using System.Collections.Generic;
using System.IO;
using System.Linq;
using VelneMex.Helper.Core;

namespace VelneMex.Helper.Client;

/// <summary>
/// URL:TELBENEX HKCU 등록 로직의 테스트 가능한 부분 — Windows 레지스트리에 닿지 않는 순수 함수들.
/// </summary>
public static class UrlProtocol
{
    public const string KeyPath = @"Software\Classes\" + HelperProtocol.UrlScheme;
    public const string Description = "URL:TELBENEX 그룹웨어 PC 보조 프로그램";

    /// <summary>shell\open\command 기본값 형식 — 인용된 exe 경로 + 브라우저가 URL을 넘기는 %1.</summary>
    public static string CommandLine(string exePath) => $"\"{exePath}\" \"%1\"";

    /// <summary>shell\open\command 값에서 exe 경로를 뽑는다(선행 큰따옴표 기준; 없으면 첫 공백까지). 없으면 null.</summary>
    public static string? ExeOf(string? command)
    {
        if (string.IsNullOrWhiteSpace(command)) return null;
        var c = command.Trim();
        // Trim leaves at least one character here, so c[0] cannot throw.
        if (c[0] == '"')
        {
            var end = c.IndexOf('"', 1);
            // An unclosed quote or an empty pair gives null rather than an empty path.
            return end > 1 ? c.Substring(1, end - 1) : null;
        }
        var sp = c.IndexOf(' ');
        return sp < 0 ? c : c.Substring(0, sp);
    }

    /// <summary>재등록(쓰기) 필요 여부 — 값이 없음 / exe 파일 없음 / %1 없음 / 이 exe 경로가 설치 폴더로 바뀜 사유.
    /// 이 exe가 installDir 밖이면(개발빌드 등) 위치 사유는 끈다.</summary>
    public static bool NeedsRegistration(string? existingCommand, Func<string, bool> fileExists,
        string? thisExe = null, string? installDir = null)
    {
        var path = ExeOf(existingCommand);
        // A non-null path means the command was not blank, so the null-forgiving use below holds.
        if (path == null || !fileExists(path)) return true;
        // Only a quoted %1 counts, so a bare %1 still forces a rewrite.
        if (!existingCommand!.Contains("\"%1\"", StringComparison.Ordinal)) return true;
        // The location reason applies only when this exe runs from installDir and the registered
        // exe does not.
        if (thisExe != null && installDir != null && IsUnder(thisExe, installDir) && !IsUnder(path, installDir))
            return true;
        return false;
    }

    /// <summary>설치 폴더 기본값 — %LOCALAPPDATA%\Programs\Telbenex GwHelper.</summary>
    public static string DefaultInstallDir() =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "Telbenex GwHelper");

    /// <summary>경로(trailing \ 무시)가 디렉터리 dir 밖이거나 형제(prefix)면 false.</summary>
    public static bool IsUnder(string path, string dir)
    {
        // The added backslash stops C:\App2 from matching C:\App, and dir itself counts as under
        // dir.
        static string Norm(string p) => p.Replace('/', '\\').TrimEnd('\\') + '\\';
        return Norm(path).StartsWith(Norm(dir), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>명령줄 인수(첫 실행의 %1)에서 telbenex-gw: URL을 찾는다 — 앞뒤 공백·인용부호는 떼어낸 값으로 판별. 없으면 null.</summary>
    public static string? FindLaunchArg(IEnumerable<string> args) =>
        args.Select(a => a.Trim().Trim('"')).FirstOrDefault(a =>
            a.StartsWith(HelperProtocol.UrlScheme + ":", StringComparison.OrdinalIgnoreCase));
}
