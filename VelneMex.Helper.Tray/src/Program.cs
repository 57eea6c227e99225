/*
 * Starts the tray helper only when it is launched with a URL argument that passes validation
 * against the stored install settings. A direct start only shows a hint, and only if no other
 * instance holds the name. Otherwise it takes single-instance ownership, or hands the URL to a
 * running instance. It then loads the config, runs TrayApp, and after exit restarts itself with
 * any launch URL that arrived during shutdown. Exit codes: 0 for normal or handed off, 1 when the
 * handoff failed, 2 for a rejected launch, 3 when the config could not be loaded.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using VelneMex.Helper.Client;
using VelneMex.Helper.Core;

namespace VelneMex.Helper.Tray;

internal static class Program
{
    public const string Title = "TELBENEX PC 보조 프로그램";

    public static string AppVersion
    {
        get
        {
            var v = typeof(Program).Assembly.GetName().Version;
            return v == null ? "0.0.0" : $"{v.Major}.{v.Minor}.{v.Build}";
        }
    }

    [STAThread]
    private static int Main(string[] args)
    {
        var store = new ConfigStore(ConfigStore.DefaultDir());
        var log = new RollingLog(store.LogPath);

        Application.ThreadException += (_, e) =>
        {
            log.Warn("화면 오류", e.Exception);
        };
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
        {
            log.Warn("처리 못 한 오류", e.ExceptionObject as Exception);
        };

        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        // 웹에서 주소로 켜졌는지 확인하고, 주소 연결 등록을 맞춰 둠.
        var launchArg = UrlProtocol.FindLaunchArg(args);
        var exe = Environment.ProcessPath;
        if (!string.IsNullOrEmpty(exe))
            ProtocolRegistration.EnsureRegistered(exe, log);

        var name = SingleInstance.DefaultName();
        if (launchArg == null)
        {
            // 직접 시작 — 이미 켜져 있으면 조용히 끝내고, 아니면 웹에서 로그인하라고 알림.
            bool first;
            // The probe is released at once and only tests whether another instance owns the name;
            // if the config folder cannot be used, the hint is still shown.
            try { using var probe = SingleInstance.TryAcquire(name, store.Dir, installerMutex: false); first = probe != null; }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { first = true; }
            if (first)
                MessageBox.Show("PC 보조 프로그램은 웹 그룹웨어에 로그인하면 저절로 켜집니다.\n웹 화면에서 로그인하세요.", Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return 0;
        }

        var (launch, rejectReason) = LaunchValidator.Validate(launchArg, store.LoadInstall());
        if (launch == null)
        {
            log.Warn("켜기 거절: " + rejectReason);
            MessageBox.Show(rejectReason + "\n\n(설치 때 정한 웹 주소가 아니면 켜지지 않습니다. 회사 담당자에게 문의하세요.)", Title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return 2;
        }

        SingleInstance? held = null;
        string? handoffError = null;
        // The loop runs at most 25 rounds, each up to a 1 second send plus a 200 ms sleep, and
        // stops early once the lock is held or writing fails.
        for (var attempt = 0; attempt < 25 && held == null && handoffError == null; attempt++) // 동시에 켜질 때를 위해 잠깐씩 다시 시도
        {
            try { held = SingleInstance.TryAcquire(name, store.Dir, installerMutex: true); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                log.Warn("시작 정보 파일을 쓰지 못함", ex);
                handoffError = "설정 폴더에 쓸 수 없어 켜지 못했습니다: " + store.Dir;
                break;
            }
            if (held != null) break;
            // A running instance took the URL, so this process exits with 0 and never shows a
            // window.
            if (SingleInstance.TrySend(name, store.Dir, launchArg, TimeSpan.FromSeconds(1))) return 0; // 이미 켜진 쪽에 넘김
            Thread.Sleep(200);
        }
        if (held == null)
        {
            log.Warn("켜져 있는 보조 프로그램에 켜기 주소를 넘기지 못했습니다.");
            if (handoffError != null) MessageBox.Show(handoffError, Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            return 1;
        }

        string? relaunchUrl = null;
        try
        {
            HelperConfig cfg;
            try { cfg = store.Load(); }
            catch (HelperConfigException ex)
            {
                log.Warn(ex.Message, ex.InnerException);
                // Set to null so the finally block does not release the lock a second time.
                held.Dispose(); held = null;
                MessageBox.Show(ex.Message + "\n(설정을 저장할 수 없어 켜지 않습니다.)", Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 3;
            }
            log.Info("시작 (판 " + AppVersion + ")");
            using var app = new TrayApp(store, cfg, log, held, launch);
            Application.Run(app);
            relaunchUrl = app.RelaunchUrl;
            log.Info("끝");
        }
        finally
        {
            // The lock is released before any relaunch below, so the new process can acquire it.
            held?.Dispose();
        }

        // 끝나는 중에 켜기 요청이 왔으면 새로 실행.
        if (relaunchUrl != null && !string.IsNullOrEmpty(exe))
        {
            try
            {
                // With shell execute off, ArgumentList passes the URL as one argument without the
                // shell rewriting it.
                var psi = new ProcessStartInfo(exe) { UseShellExecute = false };
                psi.ArgumentList.Add(relaunchUrl);
                Process.Start(psi)?.Dispose();
                log.Info("끝나는 중에 온 켜기 요청으로 새로 실행함");
            }
            catch (Exception ex)
            {
                log.Warn("새로 실행 실패", ex);
            }
        }
        return 0;
    }
}
