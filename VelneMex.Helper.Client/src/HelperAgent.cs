using System.Text.Json;
using System.Threading.Channels;
using VelneMex.Helper.Core;

namespace VelneMex.Helper.Client;

/// <summary>
/// 보조 프로그램의 연결 상태 한 칸. pump·틱·켜기 요청을 이 스레드 하나의 이벤트로 직렬화한다.
/// GUI 는 이벤트만 써서 상태 표시를 갱신하므로, 화면 칸을 표시 바깥 스레드에서 직접 건드리지 않는다.
///
/// 핸드셰이크는 이 안에서 await 하지 않는다.
/// 확인을 기다리는 동안에도 이벤트 처리가 끊이지 않게, 백그라운드 Task 에서 확인을 돌리고
/// 결과를 이벤트로 돌려보낸다.
/// </summary>
public sealed class HelperAgent
{
    private readonly IHelperTransportFactory _factory;
    private readonly PrintService _printer;
    private readonly CallController _calls;
    private readonly Func<PrinterSettings> _printerSettings;
    private readonly AgentOptions _opt;
    private readonly IHelperLog _log;
    private readonly TimeProvider _time;

    /// <summary>
    /// The channel is unbounded, so TryWrite fails only after completion. SingleReader matches the
    /// one loop in RunAsync.
    /// </summary>
    private readonly Channel<object> _events = Channel.CreateUnbounded<object>(
        new UnboundedChannelOptions { SingleReader = true });
    private readonly Queue<PrintedMessage> _unsent = new();
    private const int MaxUnsent = 50;

    // ── 에이전트 스레드만 건드리는 상태 ──
    private Conn? _cur;                  // 올라가 있는 연결
    private string? _resume;             // 서버 resume 묶음표(첫 응답부터)
    private string? _origin;             // 새 접속을 연 출처
    private LaunchTarget? _pendingToken; // 실패한 첫 접속의 ?token= (한 번 다시 쓴다)
    private int _pingSeconds;
    private int _offlineExitSeconds;
    private long _lastHeard;             // 서버에서 아무 글이라도 들어온 시각
    private long? _offlineSince;
    private long _nextRetry;             // 다시 붙기 다음 시도 시각
    private int _attempt;                // backoff 인덱스

    private CancellationToken _ct;       // RunAsync 가 받은 취소 신호(보내기 중단용)

    private int _hsGen;                  // 확인 시도 번호 — 지난 시도의 결과 걸러내기
    private CancellationTokenSource? _hsCts;
    private bool _hsBusy;
    private volatile bool _ending;       // 끝내는 중 — 새 일을 만들지 않는다

    public AgentState State { get; private set; } = AgentState.Connecting;
    public string? StaffName { get; private set; }
    public string? Company { get; private set; }

    /// <summary>상태가 바뀌었다(안전한 스레드에서). GUI 는 이걸 표시 스레드로 옮겨 그린다.</summary>
    public event Action? Changed;

    /// <summary>상태 칸을 띄우지 않고 한 줄만 알릴 때(이미 떠 있을 때의 켜기 요청 등).</summary>
    public event Action<string, string>? Notice;

    public HelperAgent(IHelperTransportFactory factory, PrintService printer, CallController calls,
        Func<PrinterSettings> printerSettings, AgentOptions opt, IHelperLog? log = null, TimeProvider? time = null)
    {
        _factory = factory; _printer = printer; _calls = calls; _printerSettings = printerSettings;
        _opt = opt; _log = log ?? NullHelperLog.Instance; _time = time ?? TimeProvider.System;
        _pingSeconds = opt.DefaultPingSeconds; _offlineExitSeconds = opt.DefaultOfflineExitSeconds;

        // Ringing may come from another thread, so it is posted as an event for the agent loop.
        _calls.Ringing += caller => _events.Writer.TryWrite(new RingEv(caller));
        _calls.Changed += NotifyStatusChanged;
    }

    // ── 다른 스레드에서 불리는 자리(채널로 넘겨 줄 선)
    /// <summary>다시 켜기 — 이미 떠 있으면 새로 붙이기 시도로 조용히 바꾼다.</summary>
    public bool Launch(LaunchTarget t) => !_ending && _events.Writer.TryWrite(new LaunchEv(t));

    /// <summary>전화 수신 상태가 바뀌었다 — 상태 글을 보낸다.</summary>
    public void NotifyStatusChanged() => _events.Writer.TryWrite(StatusEv.Instance);

    /// <summary>사용자 작업(끝내기·창 닫기) — 연결을 정리하고 보조 프로그램 실행을 끝낸다.</summary>
    public void RequestExit() => _events.Writer.TryWrite(ExitEv.Instance);

    // ── 에이전트 스레드
    private long Now => _time.GetTimestamp();
    private double Seconds(long from) => _time.GetElapsedTime(from).TotalSeconds;

    /// <summary>
    /// 보조 프로그램 전체의 수명. ct 는 GUI 스레드가 창을 닫거나 앱을 끝낼 때 취소한다.
    /// </summary>
    public async Task<AgentExit> RunAsync(LaunchTarget first, CancellationToken ct)
    {
        _ct = ct;
        using var tickStop = CancellationTokenSource.CreateLinkedTokenSource(ct);
        var ticker = TickLoop(tickStop.Token);

        // The first launch goes through the channel like later ones, so it runs on the agent loop.
        _events.Writer.TryWrite(new LaunchEv(first));
        AgentExit? exit;
        try
        {
            while (true)
            {
                var ev = await _events.Reader.ReadAsync(ct).ConfigureAwait(false);
                exit = ev switch
                {
                    LaunchEv l => OnLaunch(l.Target),
                    HsDoneEv h => await OnHandshakeDoneAsync(h).ConfigureAwait(false),
                    RecvEv r => await OnReceivedAsync(r).ConfigureAwait(false),
                    TickEv => await OnTickAsync().ConfigureAwait(false),
                    StatusEv => await SendOrDropAsync(BuildStatus()).ConfigureAwait(false),
                    RingEv r2 => await OnRingAsync(r2.Caller).ConfigureAwait(false),
                    PrintedEv p => await OnPrintedAsync(p.Result).ConfigureAwait(false),
                    ExitEv => await OnUserExitAsync().ConfigureAwait(false),
                    _ => null,
                };
                if (exit is not null) break;
            }
            // Setting this first makes Launch refuse new requests while shutdown runs.
            _ending = true;
        }
        catch (OperationCanceledException)
        {
            _ending = true;
            exit = new AgentExit("cancelled", "보조 프로그램을 끝냅니다.");
        }

        // The tick loop is stopped and awaited before cleanup so that no new TickEv is produced
        // during FinishAsync. Task.Delay's cancellation is expected here.
        tickStop.Cancel();
        try { await ticker.ConfigureAwait(false); } catch (OperationCanceledException) { }
        await FinishAsync(exit).ConfigureAwait(false);
        return exit;
    }

    /// <summary>틱 — Delay 만으로 만들고, 시험에서는 FakeTimeProvider 의 시간으로 돈다.</summary>
    private async Task TickLoop(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            await Task.Delay(_opt.Tick, _time, ct).ConfigureAwait(false);
            _events.Writer.TryWrite(TickEv.Instance);
        }
    }


    // ════════════════════════════════════════════════════════════
    // 연결·확인
    // ════════════════════════════════════════════════════════════
    private AgentExit? OnLaunch(LaunchTarget t)
    {
        _log.Info($"켜기 요청 ({t.Origin})");
        StartHandshake(t);
        return null;
    }

    /// <summary>
    /// 확인을 시작한다. token 이 있으면 첫 묶음, 없으면 다시 붙기(resume).
    /// 진행 중이던 확인은 취소한다.
    /// </summary>
    private void StartHandshake(LaunchTarget? token)
    {
        CancelHandshake();
        // StartHandshake bumps the number a second time after CancelHandshake already did. Only
        // the latest attempt's result passes the check in OnHandshakeDoneAsync, and any connection
        // from an older attempt is closed there.
        var gen = ++_hsGen;
        var cts = CancellationTokenSource.CreateLinkedTokenSource(_ct);
        _hsCts = cts; _hsBusy = true;
        // Taken here: CancelHandshake disposes the source, maybe before the task below runs.
        var hsToken = cts.Token;

        var uri = token?.SocketUri ?? OriginPolicy.SocketUri(_origin!);
        var hello = token is not null
            ? new HelloMessage { Token = token.Token, DeviceId = _opt.DeviceId, AppVersion = _opt.AppVersion }
            : new HelloMessage { Resume = _resume, DeviceId = _opt.DeviceId, AppVersion = _opt.AppVersion };

        _ = Task.Run(async () =>
        {
            var res = await HandshakeAsync(uri, hello, hsToken).ConfigureAwait(false);
            // TryWrite fails only once FinishAsync has completed the channel. In that case nobody
            // will read this result, so the connection is closed here. Results already queued
            // before completion are closed by the drain at the end of FinishAsync.
            if (!_events.Writer.TryWrite(new HsDoneEv(gen, token, res)) && res.Conn is not null)
                await DisposeConnAsync(res.Conn).ConfigureAwait(false);
        });
    }

    private void CancelHandshake()
    {
        _hsGen++;                  // 도착한 답도 예전 답이 된다
        _hsCts?.Cancel(); _hsCts?.Dispose(); _hsCts = null; _hsBusy = false;   // 진행 중인 연결 시도를 취소한다
    }

    private async Task<AgentExit?> OnHandshakeDoneAsync(HsDoneEv ev)
    {
        // Stale results still own a live connection if their handshake succeeded. Skipping the
        // close here would leave a socket open.
        if (ev.Gen != _hsGen)      // 밀려난 시도 — 연결이 있으면 닫는다
        {
            if (ev.Result.Conn is { } c) await DisposeConnAsync(c).ConfigureAwait(false);
            return null;
        }
        _hsBusy = false; _hsCts?.Dispose(); _hsCts = null;

        return ev.Token is not null
            ? await OnTokenResultAsync(ev.Token, ev.Result).ConfigureAwait(false)
            : await OnResumeResultAsync(ev.Result).ConfigureAwait(false);
    }

    private async Task<AgentExit?> OnTokenResultAsync(LaunchTarget t, Handshake h)
    {
        if (h.Welcome is { } w && h.Conn is { } c)
        {
            if (string.IsNullOrEmpty(w.Resume))
            {
                // welcome 에 resume 이 없다 — 잘못된 서버 응답
                await DisposeConnAsync(c).ConfigureAwait(false);
                // Without an existing connection or resume there is nothing to keep, so the agent
                // ends. Otherwise the old binding stays and a retry is scheduled if it is offline.
                if (_cur is null && _resume is null) return new AgentExit("reject-bad", "서버 응답이 맞지 않습니다.");
                if (_cur is null) ScheduleRetry();
                return null;
            }
            // 토큰 붙기 성공 = 새로 묶이기. 예전 연결도 예전 resume 도 내려놓는다
            if (_cur is { } old) { _cur = null; await DisposeConnAsync(old).ConfigureAwait(false); }
            _pendingToken = null;
            // This runs after the old connection is closed and before the new one is adopted, so
            // the old line's teardown cannot overlap the new status.
            await StopCallsAsync().ConfigureAwait(false);       // 예전 회선 정리 — 새 것보다 먼저
            _origin = t.Origin;
            _resume = w.Resume;
            await AdoptAsync(c, w).ConfigureAwait(false);
            _log.Info("연결됨 (새로 묶임)");
            Notice?.Invoke("PC 보조 프로그램 연결됨", $"{w.StaffName} 님으로 연결되었습니다.");
            return null;
        }
        if (h.Reject is { } rej)
        {
            _log.Info($"켜기 거절 ({rej.Code})");
            if (_cur is not null || _resume is not null)
            {
                // 이미 연결(또는 resume)이 있으면 끝내지 않고 알리기만 한다
                Notice?.Invoke("PC 보조 프로그램", rej.Message);
                if (_cur is null) ScheduleRetry();
                return null;
            }
            return RejectExit(rej);
        }
        // 전송 실패 — 연결이 있으면 무시하고, 처음이면 토큰을 한 번 더 쓴다
        _log.Warn("켜기 접속 실패", h.Error);
        if (_cur is not null) return null;
        // The token is kept only on the first failure, when there is no resume to fall back on.
        // TryReconnect uses it once. If that also fails, there is nothing left and the agent ends
        // with reject-unknown.
        if (_resume is null && _offlineSince is null) { _pendingToken = t; _origin = t.Origin; }   // 한 번만 다시 쓴다
        // The first failure goes through MarkOffline, which already schedules a retry. Later
        // failures only advance the backoff.
        if (_offlineSince is null) MarkOffline(); else ScheduleRetry();
        return null;
    }

    private async Task<AgentExit?> OnResumeResultAsync(Handshake h)
    {
        if (h.Welcome is { } w && h.Conn is { } c)
        {
            if (!string.IsNullOrEmpty(w.Resume)) _resume = w.Resume;     // 새 resume 이 오면 바꾼다
            await AdoptAsync(c, w).ConfigureAwait(false);
            _log.Info("다시 연결됨");
            return null;
        }
        if (h.Reject is { } rej)
        {
            _log.Info($"다시 붙기 거절 ({rej.Code})");
            _resume = null;              // 거절된 resume 은 더 쓰지 않는다
            return RejectExit(rej);
        }
        _log.Info("다시 접속 실패" + (h.Error is null ? "" : $" ({h.Error.GetType().Name})"));
        ScheduleRetry();
        return null;
    }

    /// <summary>다시 붙기 — 토큰 보관분이 있으면 첫 묶음(한 번만), 아니면 resume.</summary>
    private AgentExit? TryReconnect()
    {
        if (_pendingToken is { } t)
        {
            _pendingToken = null;
            StartHandshake(t);
            return null;
        }
        // With neither a token nor a resume there is nothing to reconnect with.
        if (_resume is null || _origin is null)
            return new AgentExit("reject-unknown", "서버 연결 정보가 없어 끝냅니다.");
        StartHandshake(null);
        return null;
    }

    /// <summary>접속 + hello + welcome/reject 한 묶음. 답을 받기 전에는 다른 글을 보내지 않는다.</summary>
    private async Task<Handshake> HandshakeAsync(Uri uri, HelloMessage hello, CancellationToken ct)
    {
        IHelperTransport t;
        try { t = await _factory.ConnectAsync(uri, ct).ConfigureAwait(false); }
        catch (Exception ex) { return new Handshake(null, null, null, ex); }

        try
        {
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // One timeout covers the hello send and every receive until welcome or reject.
            timeout.CancelAfter(_opt.HandshakeTimeout);
            await t.SendAsync(hello, timeout.Token).ConfigureAwait(false);

            while (true)
            {
                var got = await t.ReceiveAsync(timeout.Token).ConfigureAwait(false);
                // A close before any answer is reported as an error, not a reject, so the caller
                // retries instead of ending.
                if (got.Closed) { await t.DisposeAsync().ConfigureAwait(false); return new Handshake(null, null, null, new IOException("서버가 연결을 닫았습니다.")); }
                switch (got.Message)
                {
                    case WelcomeMessage w: return new Handshake(new Conn(t), w, null, null);
                    case RejectMessage rej: await t.DisposeAsync().ConfigureAwait(false); return new Handshake(null, null, rej, null);
                    // Messages ahead of the answer are skipped, but they still count against the
                    // same timeout.
                    default: continue;                                                          // 답 앞의 군소리는 무시
                }
            }
        }
        catch (Exception ex)
        {
            t.Abort();
            try { await t.DisposeAsync().ConfigureAwait(false); } catch { }
            return new Handshake(null, null, null, ex);
        }
    }

    /// <summary>welcome 을 받은 연결을 올린다 — 보관해 온 글을 현재 연결로 보낸다.</summary>
    private async Task AdoptAsync(Conn c, WelcomeMessage w)
    {
        _cur = c;
        _lastHeard = Now;
        // Zero or negative values from the server fall back to the configured defaults.
        _pingSeconds = w.PingSeconds > 0 ? w.PingSeconds : _opt.DefaultPingSeconds;
        _offlineExitSeconds = w.OfflineExitSeconds > 0 ? w.OfflineExitSeconds : _opt.DefaultOfflineExitSeconds;
        StaffName = w.StaffName; Company = w.Company;
        State = AgentState.Connected;
        _offlineSince = null; _attempt = 0;

        c.Pump = PumpAsync(c);                 // welcome 뒤 돌아오는 글은 이 연결로
        Changed?.Invoke();

        // Status goes out before queued results. If it fails, the connection is already lost and
        // the queue stays intact.
        if (!await TrySendAsync(BuildStatus()).ConfigureAwait(false)) return;   // 이미 접속 끊김 처리됨
        // TrySendAsync can drop the connection through LoseConnAsync, which sets _cur to null.
        // Checking the reference stops the flush as soon as this connection is gone, and the rest
        // of the queue waits for the next welcome.
        while (ReferenceEquals(_cur, c) && _unsent.Count > 0)
        {
            if (!await TrySendAsync(_unsent.Peek()).ConfigureAwait(false)) return;
            _unsent.Dequeue();                 // 서버로 나간 뒤에야 버린다 — 보내기 중 예외로 잃지 않음
        }
    }

    /// <summary>연결마다 도는 수신 펌프 — 글을 채널로 넘기고, 닫힘도 이벤트로 알린다.</summary>
    private async Task PumpAsync(Conn c)
    {
        try
        {
            while (!c.Stop.IsCancellationRequested)
            {
                // DisposeConnAsync cancels Stop, which ends this loop. A receive that throws is
                // turned into a Closed event in the catch.
                var got = await c.T.ReceiveAsync(c.Stop.Token).ConfigureAwait(false);   // Stop 에도 연결됨 — 접속 끊김 때 즉시 풀린다
                _events.Writer.TryWrite(new RecvEv(c, got));
                if (got.Closed) return;
            }
        }
        catch (Exception) { _events.Writer.TryWrite(new RecvEv(c, new Received(true, null))); }
    }

    private async Task<AgentExit?> OnReceivedAsync(RecvEv r)
    {
        // Old pumps keep posting until their Stop token fires, including the synthetic Closed
        // event from the catch. Without this check that event would tear down the current
        // connection.
        if (!ReferenceEquals(r.Conn, _cur)) return null;       // 밀려난 연결의 글 — 무시
        if (r.Got.Closed) { await LoseConnAsync("서버 연결 끊김").ConfigureAwait(false); return null; }
        _lastHeard = Now;

        switch (r.Got.Message)
        {
            case TelecomMessage t:
                var (kind, id, pw) = (t.Kind, t.Id, t.Password);
                // The password is copied into a local first, so ApplyTelecomAsync still receives
                // it after the field is cleared.
                t.Password = null;                                   // 받은 글의 비밀번호 칸을 비운다
                // ApplyTelecomAsync catches and logs its own errors, so the task that is not
                // awaited carries no exception.
                ApplyTelecomAsync(kind, id, pw);                    // 시간 걸리는 전환 — 기다리지 않는다
                break;
            case PrintMessage p:
                _log.Info($"출력 요청 ({p.Ops.Count}줄)");
                Forward(_printer.PrintAsync(p), p.JobId);           // await 하지 않는다(출력이 오래 걸려도 ping 처리 유지)
                break;
            case DrawerMessage d:
                _log.Info("돈통 요청");
                Forward(_printer.DrawerAsync(d), d.JobId);
                break;
            case PingMessage:
                await SendOrDropAsync(new PongMessage()).ConfigureAwait(false);
                break;
            case ByeMessage b:
                _log.Info("서버가 끝내라고 함 (" + b.Reason + ")");
                // "replaced" goes through LoseConnAsync, so the agent stays offline-with-retry
                // instead of exiting.
                if (b.Reason == ByeReason.Replaced)                  // 끝내지 않고 연결만 닫은 뒤 다시 접속한다
                { await LoseConnAsync("서버가 연결을 바꿈(replaced)").ConfigureAwait(false); break; }
                return new AgentExit(b.Reason, ByeText(b));
            case RejectMessage rej:
                return RejectExit(rej);
            default:
                break;                                               // 알 수 없는 글은 무시한다
        }
        return null;
    }

    /// <summary>전화 수신 설정 — 오류는 기록에 남긴다.</summary>
    private async Task ApplyTelecomAsync(string kind, string id, string? pw)
    {
        try { await _calls.ApplyAsync(kind, id, pw, _ct).ConfigureAwait(false); }
        catch (OperationCanceledException) { }                       // 끝냄 신호
        catch (Exception ex) { _log.Warn("전화 수신 설정 오류", ex); }
    }

    /// <summary>출력이 끝나면 결과를 이벤트로 넘긴다 — 실패하면 오류 결과를 만든다.</summary>
    private void Forward(Task<PrintedMessage> job, string jobId) =>
        job.ContinueWith(t =>
        {
            // A faulted or cancelled print job still produces a result with the same JobId, so
            // every job gets an answer.
            var res = t.IsCompletedSuccessfully ? t.Result
                : new PrintedMessage { JobId = jobId, Ok = false, Error = "출력 중 오류가 났습니다." };
            _events.Writer.TryWrite(new PrintedEv(res));
        }, TaskScheduler.Default);

    private async Task<AgentExit?> OnPrintedAsync(PrintedMessage m)
    {
        // 결과를 보내고, 보내지 못하면 보관한다
        var sent = _cur is not null && await TrySendAsync(m).ConfigureAwait(false);
        if (sent) return null;
        _unsent.Enqueue(m);                    // 다음 연결에서 보낸다
        while (_unsent.Count > MaxUnsent) _unsent.Dequeue();
        return null;
    }

    /// <summary>전화 수신 — 상태 글을 따로 만들지 않고 도는 연결에만 보낸다.</summary>
    private async Task<AgentExit?> OnRingAsync(string caller)
    {
        if (_cur is null) { _log.Info("전화 수신 — 서버와 끊겨 있어 보내지 못함"); return null; }
        await SendOrDropAsync(new RingMessage { Caller = caller }).ConfigureAwait(false);
        return null;
    }

    /// <summary>사용자 단계의 끝(끝내기·창 닫기) — PC 보조 쪽 마무리.</summary>
    private async Task<AgentExit?> OnUserExitAsync()
    {
        CancelHandshake();
        // The bye is sent only on a live connection. A failed send still ends with user-exit.
        if (_cur is not null) await TrySendAsync(new ByeMessage { Reason = ByeReason.UserExit }).ConfigureAwait(false);
        return new AgentExit(ByeReason.UserExit, "보조 프로그램을 끝냈습니다.");
    }

    /// <summary>틱 — 접속 끊김을 늦게라도 알아챈다. 서버 글이 없는 채 흐르는 시간으로 본다(다른 지표 없음).</summary>
    private async Task<AgentExit?> OnTickAsync()
    {
        if (_cur is not null)
        {
            // A connection counts as lost after three ping intervals with nothing heard. With
            // PingSeconds 20 that is more than 60 s. Because this is checked per tick, detection
            // can lag by up to one Tick.
            if (Seconds(_lastHeard) > _pingSeconds * 3) await LoseConnAsync("서버 응답 없음").ConfigureAwait(false);
            return null;
        }
        if (_offlineSince is { } s && Seconds(s) > _offlineExitSeconds)
            return new AgentExit("offline",
                "웹 서버와 오래 연결되지 않아 PC 보조 프로그램을 끝냅니다. 웹 화면에서 [다시 켜기]를 누르세요.");
        // _hsBusy keeps a second handshake from starting while one is still in flight.
        if (_hsBusy || Now < _nextRetry) return null;
        return TryReconnect();
    }

    private StatusMessage BuildStatus()
    {
        var printer = _printerSettings().Sanitized();
        return new()
        {
            PrinterEnabled = printer.Enabled,
            Port = printer.Port,
            Baud = printer.Baud,
            CallSource = _calls.SourceName, CallState = _calls.State, CallMessage = _calls.Message,
        };
    }

    /// <summary>상태 글은 도는 연결에만 보낸다 — 재접속 때 최신으로 한 번 보낸다.</summary>
    private async Task<AgentExit?> SendOrDropAsync(HelperMessage m)
    {
        if (_cur is not null) await TrySendAsync(m).ConfigureAwait(false);
        return null;
    }

    /// <summary>보내기 — 실패를 잡아 접속 끊김으로 넘기고 false.
    /// 연결이 닫힌 뒤 보내기에서 터지는 일을 막는다.</summary>
    private async Task<bool> TrySendAsync(HelperMessage m)
    {
        var c = _cur;
        if (c is null) return false;
        // Cancellation from RunAsync's token is rethrown and ends the loop as "cancelled". Any
        // other exception, including a transport-side cancellation, counts as a lost connection.
        try { await c.T.SendAsync(m, _ct).ConfigureAwait(false); return true; }
        catch (OperationCanceledException) when (_ct.IsCancellationRequested) { throw; }   // 끝냄 신호는 올라간다 — 취소는 오류가 아니다
        catch (Exception ex)
        {
            _log.Info($"보내기 실패 ({ex.GetType().Name})");   // 글 내용은 로그에 남기지 않고 예외 종류만
            await LoseConnAsync("보내기 실패").ConfigureAwait(false);
            return false;
        }
    }

    private async Task LoseConnAsync(string why)
    {
        if (_cur is not { } c) return;
        _cur = null;
        _log.Info("연결 끊김: " + why + " — 다시 접속합니다");
        await DisposeConnAsync(c).ConfigureAwait(false);
        MarkOffline();
    }

    private void MarkOffline()
    {
        // The offline clock starts only on the first loss. Repeated failures do not push the
        // offline exit back, and only AdoptAsync clears it. The first loss also resets backoff to
        // the first entry and schedules the first retry.
        if (_offlineSince is null) { _offlineSince = Now; _attempt = 0; ScheduleRetry(); }
        State = AgentState.Reconnecting;
        Changed?.Invoke();
    }

    private void ScheduleRetry()
    {
        // The index sticks at the last entry. With Backoff of 1, 2, 5 and 10 seconds, attempt 7
        // waits 10 s. An empty table always waits 5 s.
        var delay = _opt.Backoff.Length == 0 ? TimeSpan.FromSeconds(5) : _opt.Backoff[Math.Min(_attempt, _opt.Backoff.Length - 1)];
        _attempt++;
        // Seconds are converted to timestamp units. For example, a 2 s delay at a frequency of
        // 10,000,000 adds 20,000,000 to Now.
        _nextRetry = Now + (long)(delay.TotalSeconds * _time.TimestampFrequency);
    }
    private static async Task DisposeConnAsync(Conn c)
    {
        c.Stop.Cancel();
        c.T.Abort();
        try { await c.T.DisposeAsync().ConfigureAwait(false); } catch (Exception) { }
    }


    // ════════════════════════════════════════════════════════════
    // 마무리 — 연결·회선 정리, 남은 이벤트 비우기
    // ════════════════════════════════════════════════════════════
    private async Task FinishAsync(AgentExit exit)
    {
        _log.Info("끝냄 (" + exit.Code + ")");
        // Completing the writer makes every later TryWrite fail, including ringing, status and
        // background handshake results.
        _ending = true; _events.Writer.TryComplete();
        CancelHandshake();
        State = AgentState.Ended;
        // Both are cleared so that nothing left over can start another binding.
        _resume = null; _pendingToken = null;

        if (_cur is { } c) { _cur = null; await DisposeConnAsync(c).ConfigureAwait(false); }
        await StopCallsAsync().ConfigureAwait(false);

        Changed?.Invoke();
        // 남은 이벤트 중 확인 결과에 딸린 연결을 닫는다
        while (_events.Reader.TryRead(out var ev))
            if (ev is HsDoneEv h && h.Result.Conn is { } c2) await DisposeConnAsync(c2).ConfigureAwait(false);
    }

    private async Task StopCallsAsync()
    {
        // After the timeout, StopAsync keeps running unobserved. Shutdown waits no longer than
        // CallStopTimeout.
        try { await _calls.StopAsync().WaitAsync(_opt.CallStopTimeout).ConfigureAwait(false); }
        catch (TimeoutException) { _log.Warn("전화 수신 끄기가 시간 안에 끝나지 않아 그냥 진행합니다."); }
        catch (Exception ex) { _log.Warn("전화 수신 끄기 오류", ex); }
    }

    /// <summary>
    /// An empty code becomes reject-unknown, and a blank message gets the default text.
    /// </summary>
    private static AgentExit RejectExit(RejectMessage rej) =>
        new("reject-" + (string.IsNullOrEmpty(rej.Code) ? "unknown" : rej.Code),
            string.IsNullOrWhiteSpace(rej.Message) ? "서버가 연결을 거절했습니다." : rej.Message);

    public static string ByeText(ByeMessage b)
    {
        // A server-supplied message takes precedence over the reason table.
        if (!string.IsNullOrWhiteSpace(b.Message)) return b.Message!;   // 글에 적힌 사람말이 있으면 그걸 쓴다
        return b.Reason switch
        {
            ByeReason.Logout => "웹에서 로그아웃해 PC 보조 프로그램을 끝냅니다.",
            ByeReason.SignedOut => "웹 로그인이 끝나 PC 보조 프로그램을 끝냅니다.",
            ByeReason.Password => "비밀번호가 바뀌어 PC 보조 프로그램을 끝냅니다.",
            ByeReason.BrowserClosed => "웹 화면을 모두 닫아 PC 보조 프로그램을 끝냅니다.",
            ByeReason.OtherPc => "같은 직원이 다른 PC 에서 보조 프로그램을 켜서 이 PC 는 끝냅니다.",
            ByeReason.Switched => "이 PC 에서 다른 직원이 로그인해 끝냅니다.",
            ByeReason.Unavailable => "같은 이름 직원이 있어 PC 보조 프로그램을 쓸 수 없습니다.",
            ByeReason.ServerStopping => "웹 서버가 멈춰 PC 보조 프로그램을 끝냅니다.",
            _ => "PC 보조 프로그램을 끝냅니다.",
        };
    }

    private sealed class Conn(IHelperTransport t)
    {
        public IHelperTransport T { get; } = t;
        public Task? Pump { get; set; }                                  // welcome 뒤 이 연결의 수신 펌프
        public CancellationTokenSource Stop { get; } = new();
    }

    private readonly record struct Handshake(Conn? Conn, WelcomeMessage? Welcome, RejectMessage? Reject, Exception? Error);

    private sealed record LaunchEv(LaunchTarget Target);
    private sealed record HsDoneEv(int Gen, LaunchTarget? Token, Handshake Result);
    private sealed record RecvEv(Conn Conn, Received Got);
    private sealed record RingEv(string Caller);
    private sealed record PrintedEv(PrintedMessage Result);
    private sealed class TickEv { public static readonly TickEv Instance = new(); }
    private sealed class StatusEv { public static readonly StatusEv Instance = new(); }
    private sealed class ExitEv { public static readonly ExitEv Instance = new(); }
}
