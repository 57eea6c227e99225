/*
 * Registers the telbenex-gw URL protocol for the current user under HKCU. It first reads the
 * existing open command, then asks UrlProtocol whether registration is needed. Only when it is
 * needed does it write the description, the URL Protocol marker, the icon and the command. Any
 * failure is logged as a warning rather than thrown.
 */
using Microsoft.Win32;
using VelneMex.Helper.Client;

namespace VelneMex.Helper.Tray;

/// <summary>
/// telbenex-gw: 주소 규칙을 사용자 레지스트리(HKCU)에 심는다 — 그래서 관리자 권한이 필요 없다.
/// 이미 맞게 등록되어 있으면 건드리지 않는다.
/// </summary>
internal static class ProtocolRegistration
{
    public static void EnsureRegistered(string exe, IHelperLog log)
    {
        try
        {
            string? current;
            using (var key = Registry.CurrentUser.OpenSubKey(UrlProtocol.KeyPath + @"\shell\open\command"))
                current = key?.GetValue("") as string;

            // The check is given File.Exists and the default install directory as inputs, and
            // returning here leaves the existing keys as they are.
            if (!UrlProtocol.NeedsRegistration(current, File.Exists, exe, UrlProtocol.DefaultInstallDir())) return;

            using var k = Registry.CurrentUser.CreateSubKey(UrlProtocol.KeyPath);
            k.SetValue("", UrlProtocol.Description);
            // An empty "URL Protocol" value is what Windows uses to treat this key as a URL scheme
            // handler.
            k.SetValue("URL Protocol", "");
            // The ",0" suffix selects the first icon resource embedded in the executable.
            using (var icon = k.CreateSubKey("DefaultIcon")) icon.SetValue("", "\"" + exe + "\",0");
            using (var cmd  = k.CreateSubKey(@"shell\open\command")) cmd.SetValue("", UrlProtocol.CommandLine(exe));

            log.Info("URL 규칙(telbenex-gw) 등록함");
        }
        catch (Exception ex) { log.Warn("URL 규칙 등록 실패", ex); }
    }
}
