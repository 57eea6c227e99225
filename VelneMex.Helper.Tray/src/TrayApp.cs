/*
 * Runs the tray program as an ApplicationContext. It builds the icon and menu, wires the print
 * service, call controller and agent together, and starts the agent loop on a worker thread under
 * a shared cancellation token. Events from the agent, the call controller and the second-launch
 * pipe are posted through Ui to the UI synchronization context, which also logs their exceptions.
 * Printer settings in the shared config are read and replaced under _cfgGate. When the agent loop
 * finishes, OnEnded marks the app as ending, cancels background work and leaves the message loop,
 * optionally after a warning balloon.
 */
using System.Drawing;

using VelneMex.Helper.Client;
using VelneMex.Helper.Core;

namespace VelneMex.Helper.Tray;

// 트레이 프로그램. 센터 연결은 백그라운드 루프(HelperAgent)가 (재)연결합니다 — 폼이 없습니다.
// 화면에 손대는 모든 일은 창 스레드로 모읍니다.
sealed class TrayApp : ApplicationContext
{
    readonly ConfigStore _store;
    readonly HelperConfig _cfg;
    readonly IHelperLog _log;
    readonly SingleInstance _instance;

    readonly NotifyIcon _icon;
    readonly ContextMenuStrip _menu;
    readonly ToolStripMenuItem _miState, _miStaff, _miCall, _miPrinter, _miFake;
    /// <summary>
    /// Captured in the constructor; the fallback creates a Windows Forms context when none is
    /// current.
    /// </summary>
    readonly SynchronizationContext _ui;
    readonly PrintService _printer;
    readonly CallController _calls;
    readonly HelperAgent _agent;
    readonly Task<AgentExit> _run;
    /// <summary>
    /// Set once in OnEnded. From then on, Refresh stops updating, AskExit does nothing, and second
    /// launches are kept in RelaunchUrl instead of going to the agent.
    /// </summary>
    bool _ending;

    public string? RelaunchUrl { get; private set; }   // 끝나는 중에 받은 켜기 요청 — 끝난 뒤 새로 킴

    readonly CancellationTokenSource _cts = new();
    /// <summary>
    /// Guards _cfg, because CurrentPrinter is handed as a callback to PrintService and HelperAgent
    /// while the settings paths replace Printer and save.
    /// </summary>
    readonly object _cfgGate = new();

    public TrayApp(ConfigStore store, HelperConfig cfg, IHelperLog log, SingleInstance instance, LaunchTarget target)
    {
        _store = store;
        _cfg = cfg;
        _log = log;
        _instance = instance;

        _menu = new ContextMenuStrip();
        _ui = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();

        _miState = Disabled("상태: 연결 중…");
        _miStaff = Disabled("직원: -");
        _miCall = Disabled("전화 수신: 꺼짐");
        _miPrinter = Disabled("영수증 출력: -");
        // The test item is shown only when DebugFakeCall is set, the same flag given to
        // CallController.
        _miFake = new ToolStripMenuItem("가짜 전화 수신 시험…", null, (_, _) => FakeRing())
        { Visible = cfg.DebugFakeCall };
        _menu.Items.AddRange([
            _miState, _miStaff, _miCall, _miPrinter, new ToolStripSeparator(),
            new ToolStripMenuItem("영수증 프린터 설정…", null, (_, _) => OpenSettings()),
            new ToolStripMenuItem("프린터 시험 출력", null, async (_, _) => await TestAsync(false)),
            new ToolStripMenuItem("돈통 열기 시험", null, async (_, _) => await TestAsync(true)),
            _miFake,
            new ToolStripSeparator(),
            new ToolStripMenuItem("정보", null, (_, _) => About()),
            new ToolStripMenuItem("종료", null, (_, _) => AskExit()),
        ]);

        _icon = new NotifyIcon
        {
            Icon = LoadIcon(),
            Text = Program.Title,
            ContextMenuStrip = _menu,
            Visible = true,
        };

        // CurrentPrinter is passed as a delegate, not a value, so settings saved later are seen
        // without rebuilding the services.
        _printer = new PrintService(new SerialPrinterPort(), CurrentPrinter, log);
        _calls = new CallController(() => new LgUplusCallSource(log), cfg.DebugFakeCall, log);
        _agent = new HelperAgent(new WebSocketTransportFactory(), _printer, _calls, CurrentPrinter,
            new AgentOptions { AppVersion = Program.AppVersion, DeviceId = cfg.DeviceId }, log);
        _agent.Changed += () => Ui(Refresh);
        _agent.Notice += (t, m) => Ui(() => Balloon(t, m, ToolTipIcon.Info));
        _calls.Changed += () => Ui(Refresh);

        // Serves second launches until the token is cancelled, handling each URL on the UI thread.
        // Faults of the serving task are only logged.
        _instance.ServeAsync(url => Ui(() => OnSecondLaunch(url)), _cts.Token,
            ex => _log.Warn("두 번째 실행을 받을 파이프를 계속 열지 못합니다", ex))
            .ContinueWith(t => { if (t.IsFaulted) _log.Warn("두 번째 실행 받기 오류", t.Exception?.GetBaseException()); },
                TaskScheduler.Default);

        // The agent loop runs off the UI thread. A faulted or cancelled run is turned into an
        // AgentExit with code "error", so OnEnded is reached however the loop ends.
        _run = Task.Run(() => _agent.RunAsync(target, _cts.Token));
        _run.ContinueWith(t => Ui(() => OnEnded(t.IsCompletedSuccessfully ? t.Result : new AgentExit("error", "오류로 끝났습니다."))),
            TaskScheduler.Default);

        Microsoft.Win32.SystemEvents.SessionEnding += OnSessionEnding;
        // Refresh fills the menu text at once. The legacy offer below is posted, so its message
        // box appears only once the message loop runs.
        Refresh();

        // 처음 실행: 예전 프로그램 설정이 그대로 있으면 한 번 물어봅니다.
        if (cfg.IsNew && !cfg.LegacyImportAsked)
            _ui.Post(_ => OfferLegacyImport(), null);
    }

    static ToolStripMenuItem Disabled(string text) => new(text) { Enabled = false };

    static Icon LoadIcon()
    {
        // Both branches give the NotifyIcon its own Icon instance; the stock application icon is
        // cloned when the resource is absent.
        using var stream = typeof(TrayApp).Assembly.GetManifestResourceStream("AlraVel.telbenex.ico");
        return stream != null ? new Icon(stream) : (Icon)SystemIcons.Application.Clone();
    }

    /// <summary>
    /// Post is asynchronous, so the action always runs later on the UI thread, never inline on the
    /// caller's thread.
    /// </summary>
    void Ui(Action a) => _ui.Post(_ =>
    {
        try { a(); }
        catch (Exception ex) { _log.Warn("화면 처리 오류", ex); }
    }, null);

    PrinterSettings CurrentPrinter()
    {
        // Printer.Copy() is taken while holding the lock, so the read cannot overlap TrySave
        // swapping or restoring Printer.
        lock (_cfgGate) return _cfg.Printer.Copy();
    }

    // ── 화면 ──
    void Refresh()
    {
        // After ending, the menu text stays as it was at shutdown.
        if (_ending) return;
        _miState.Text = "상태: " + (_agent.State switch
        {
            AgentState.Connected => "연결됨",
            AgentState.Reconnecting => "다시 연결하는 중…",
            AgentState.Ended => "끝남",
            _ => "연결 중…",
        });
        _miStaff.Text = string.IsNullOrEmpty(_agent.StaffName) ? "직원: -" : $"직원: {_agent.StaffName} ({_agent.Company})";
        _miCall.Text = "전화 수신: " + (_calls.State switch
        {
            "on" => "켜짐",
            "connecting" => "켜는 중…",
            "failed" => "안 됨",
            _ => "꺼짐",
        }) + (string.IsNullOrEmpty(_calls.Message) ? "" : " — " + _calls.Message);
        var printer = CurrentPrinter();
        _miPrinter.Text = "영수증 출력: " + (printer.Enabled ? "사용" : "사용 안 함")
            + (printer.Port.Length > 0 ? $" ({printer.Port}, {printer.Baud})" : " (포트 없음)");
        var tip = Program.Title + " — " + _miState.Text;
        // The tooltip is cut to 63 characters. For example, a 70-character tip keeps its first 63.
        _icon.Text = tip.Length > 63 ? tip.Substring(0, 63) : tip;
    }

    void Balloon(string title, string text, ToolTipIcon icon)
    {
        if (!_icon.Visible) return;
        _icon.BalloonTipTitle = title;
        // Balloon text is capped at 250 characters and asked to show for 4000 ms. Nothing is shown
        // once the icon is hidden.
        _icon.BalloonTipText = text.Length > 250 ? text.Substring(0, 250) : text;
        _icon.BalloonTipIcon = icon;
        _icon.ShowBalloonTip(4000);
    }

    void OnSecondLaunch(string url)
    {
        // The URL is checked against the install settings loaded fresh from the store. On
        // rejection, the reason is logged and shown.
        var (target, error) = LaunchValidator.Validate(url, _store.LoadInstall());
        if (target == null)
        {
            _log.Warn("켜기 거절: " + error);
            Balloon(Program.Title, error, ToolTipIcon.Warning);
            return;
        }
        // If the agent does not take the target, or the app is ending, the URL is kept for after
        // the loop ends. A later request overwrites an earlier one.
        if (!_ending && _agent.Launch(target)) return;
        RelaunchUrl = url;
        _log.Info("끝나는 중에 켜기 요청 — 끝난 뒤 새로 실행");
    }

    void OnSessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
    {
        _log.Info("Windows 세션 끝 — 보조 프로그램 끝냄");
        _agent.RequestExit();
        // Waits at most two seconds for the agent loop, so session end is not held up. Errors from
        // the wait, such as a faulted run, are ignored.
        try { _run.Wait(TimeSpan.FromSeconds(2)); }
        catch (Exception) { }
    }

    void OnEnded(AgentExit exit)
    {
        // The guard makes the shutdown steps run only once, even if OnEnded is posted again.
        if (_ending) return;
        _ending = true;
        _cts.Cancel();
        _log.Info("보조 프로그램 끝 (" + exit.Code + ")");
        if (exit.Notify)
        {
            Balloon(Program.Title, exit.Message, ToolTipIcon.Warning);
            // A Windows Forms timer keeps Quit on the UI thread and leaves four seconds for the
            // warning balloon before the icon is hidden.
            var t = new System.Windows.Forms.Timer { Interval = 4000 };
            t.Tick += (_, _) =>
            {
                t.Stop();
                t.Dispose();
                Quit();
            };
            t.Start();
        }
        else Quit();
    }

    /// <summary>
    /// The icon is hidden before ExitThread ends this context's message loop, so it does not linger
    /// in the tray.
    /// </summary>
    void Quit()
    {
        _icon.Visible = false;
        ExitThread();
    }

    // ── 트레이 메뉴 동작 ──
    void AskExit()
    {
        // Yes only asks the agent to stop, and the app quits later through OnEnded. Button2 makes
        // No the default.
        if (_ending) return;
        if (System.Windows.Forms.MessageBox.Show(
            "PC 보조 프로그램을 끝낼까요?\n끝내면 영수증 출력·돈통·전화 수신 팝업이 안 됩니다.\n(웹 화면 위쪽 띠의 [다시 켜기]로 다시 켤 수 있습니다.)",
            Program.Title, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2)
            == DialogResult.Yes)
            _agent.RequestExit();
    }

    void About()
    {
        // Install settings are loaded again each time, so the shown origin count and errors
        // reflect the store now.
        var install = _store.LoadInstall();
        System.Windows.Forms.MessageBox.Show(
            $"{Program.Title}\n판 {Program.AppVersion}\n\n설정 폴더: {_store.Dir}\n허용 웹 주소 {install.AllowedOrigins.Count}곳"
            + (install.DevAllowHttp ? "\n(개발 설정: http 허용)" : "")
            + (install.LoadError != null ? "\n" + install.LoadError : ""),
            Program.Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>
    /// The result is sanitized again before saving. If the dialog is cancelled or the save fails,
    /// nothing else happens. After a successful save, the agent is told of the change and the menu
    /// is refreshed.
    /// </summary>
    void OpenSettings()
    {
        using var f = new SettingsForm(CurrentPrinter());
        if (f.ShowDialog() != DialogResult.OK || f.Result is null) return;
        if (!TrySave(f.Result.Sanitized())) return;
        _log.Info("프린터 설정 바꿈");
        _agent.NotifyStatusChanged();
        Refresh();
    }

    void OfferLegacyImport()
    {
        var found = LegacyIni.FindFirst(LegacyIni.CandidatePaths());
        // The flag is set before searching, so a search that finds nothing still counts as asked.
        // TrySave(null) then stores the flag without touching the printer.
        lock (_cfgGate) _cfg.LegacyImportAsked = true;
        if (found == null)
        {
            TrySave(null);
            return;
        }
        var printer = found.Value.settings;
        var answer = System.Windows.Forms.MessageBox.Show(
            "예전 그룹웨어 프로그램의 영수증 프린터 설정을 찾았습니다.\n\n"
            + $"영수증 출력: {(printer.Enabled ? "사용" : "사용 안 함")}\n포트: {(printer.Port.Length > 0 ? printer.Port : "(없음)")}\n속도: {printer.Baud}\n\n이 값으로 쓸까요?",
            Program.Title, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        // Saves in both cases so the asked flag is stored; a No answer passes null to keep the
        // printer. Only an accepted and saved import notifies the agent and refreshes.
        if (!TrySave(answer == DialogResult.Yes ? printer.Sanitized() : null) || answer != DialogResult.Yes) return;
        _log.Info("예전 프로그램 프린터 설정 가져옴");
        _agent.NotifyStatusChanged();
        Refresh();
    }

    /// <summary>
    /// Under the lock, swaps in the new printer (null keeps the current one) and saves the whole
    /// config. On HelperConfigException it restores the previous printer and logs the error. Other
    /// exception types propagate. Returns true only after a successful save.
    /// </summary>
    bool TrySave(PrinterSettings? printer)
    {
        HelperConfigException failed;
        lock (_cfgGate)
        {
            var previous = _cfg.Printer;
            if (printer != null) _cfg.Printer = printer;
            try
            {
                _store.Save(_cfg);
                return true;
            }
            catch (HelperConfigException ex)
            {
                _cfg.Printer = previous;
                _log.Warn(ex.Message, ex.InnerException);
                failed = ex;
            }
        }
        // Shown outside the lock, so print and status jobs are not held while the box is open.
        System.Windows.Forms.MessageBox.Show(failed.Message, Program.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        return false;
    }

    async Task TestAsync(bool drawer)
    {
        // Both tests await the print service and resume on the UI context they were started from,
        // so Balloon runs on the UI thread.
        PrintedMessage result = drawer
            ? await _printer.TestDrawerAsync()
            : await _printer.TestPrintAsync(Program.AppVersion);
        var title = drawer ? "돈통 열기 시험" : "프린터 시험 출력";
        // A failure without an error text shows a generic message.
        var text = !result.Ok
            ? result.Error ?? "실패했습니다."
            : drawer ? "돈통 열기 명령을 보냈습니다." : "시험 출력을 보냈습니다.";
        Balloon(title, text, result.Ok ? ToolTipIcon.Info : ToolTipIcon.Warning);
    }

    void FakeRing()
    {
        using var f = new FakeRingForm();
        if (f.ShowDialog() != DialogResult.OK) return;
        // Fake is null when fake calls are not available, and Simulate returns false for a
        // rejected number. Both cases show the same warning.
        if (!(_calls.Fake?.Simulate(f.Number) ?? false))
            Balloon("가짜 전화 수신 시험", "가짜 수신이 켜져 있지 않거나(웹 연결 전) 번호 형식이 틀립니다.", ToolTipIcon.Warning);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // SessionEnding is a static event, so it is unsubscribed here. Otherwise it would keep
            // referencing this instance after disposal.
            Microsoft.Win32.SystemEvents.SessionEnding -= OnSessionEnding;
            // Cancelled before the source is disposed, so the agent loop and the pipe see the stop
            // first.
            _cts.Cancel();
            _icon.Visible = false;
            _icon.Dispose();
            _menu.Dispose();
            _cts.Dispose();
        }
        base.Dispose(disposing);
    }
}
