namespace VelneMex.Helper.Client;

using VelneMex.Helper.Core;

/// <summary>
/// 설정이 바뀔 때마다 전화 수신 워커를 새로 세운다. 같은 계정으로 두 번 로그인해 상대를
/// 강제 종료시키지 않도록, 새로 켜기 직전에 항상 끄기를 기다린다. 설정 저장을 호출하는
/// 스레드가 네트워크로 멈추지 않도록 비동기로만 돈다.
/// </summary>
public sealed class CallController : IAsyncDisposable
{
    private readonly IReadOnlyDictionary<string, Func<ICallSource>> _sources;
    private readonly bool _fake;
    private readonly IHelperLog _log;
    /// <summary>
    /// Serializes ApplyAsync and StopAsync, so a new worker never starts before the old one has
    /// fully stopped. StopCoreAsync relies on this lock being held.
    /// </summary>
    private readonly SemaphoreSlim _one = new(1, 1);
    private ICallSource? _src;

    /// <summary>LG 워커를 붙잡는 단순 생성자(배선이 단순해진다).</summary>
    public CallController(Func<ICallSource> mitezoFactory, bool fakeEnabled, IHelperLog? log = null)
        : this(new Dictionary<string, Func<ICallSource>>(StringComparer.OrdinalIgnoreCase)
        {
            ["LG"] = mitezoFactory,
        }, fakeEnabled, log)
    {
    }

    public CallController(IReadOnlyDictionary<string, Func<ICallSource>> sources, bool fakeEnabled, IHelperLog? log = null)
    {
        // Copies the caller's map with a case-insensitive comparer, so "lg" and "LG" both match.
        // Later edits to the caller's dictionary have no effect here.
        _sources = sources.ToDictionary(s => s.Key, s => s.Value, StringComparer.OrdinalIgnoreCase);
        _fake = fakeEnabled;
        _log = log ?? NullHelperLog.Instance;
    }

    /// <summary>지금 쓰는 수신 원천(설정 화면에 보인다).</summary>
    public string SourceName { get; private set; } = "none";

    /// <summary>off(끔) · connecting(연결 중) · on(켜짐) · failed(실패).</summary>
    public string State { get; private set; } = "off";

    public string? Message { get; private set; }

    /// <summary>마지막 상태가 바뀔 때(설정 화면이 다시 읽는다).</summary>
    public event Action? Changed;

    /// <summary>전화 수신 알림(발신번호).</summary>
    public event Action<string>? Ringing;

    /// <summary>시험용 원천(담당 테스트 전용).</summary>
    public FakeCallSource? Fake => _src as FakeCallSource;

    /// <summary>설정을 받아 적용한다. 통신사·계정이 바뀌면 다시 켜고, 사라지면 끈다.</summary>
    public async Task ApplyAsync(string kind, string id, string password, CancellationToken ct)
    {
        await _one.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // Always stops the old worker first, even when the new settings are empty. Clearing
            // the account therefore turns reception off, and the same account is never logged in
            // twice.
            await StopCoreAsync().ConfigureAwait(false);

            ICallSource src;
            // The fake flag wins over kind and id, so no account is needed for testing.
            if (_fake)
            {
                src = new FakeCallSource();
            }
            else if (string.IsNullOrEmpty(kind) || string.IsNullOrEmpty(id))
            {
                Set("none", "off", "전화 수신 계정이 없습니다(기초정보설정에서 통신사·ID·PW 설정).");
                return;
            }
            else if (_sources.TryGetValue(kind, out var factory))
            {
                src = factory();
            }
            else
            {
                Set("none", "off", $"이 통신사({kind})의 전화 수신은 아직 지원하지 않습니다.");
                return;
            }

            // Stored before StartAsync. If start is cancelled or fails, the next Apply or Stop
            // still finds and tears down this worker.
            _src = src;
            src.Ringing += OnRing;
            Set(src.Name, "connecting", null);
            bool ok;
            string msg;
            try
            {
                (ok, msg) = await src.StartAsync(id, password, ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Cancellation propagates with State left at "connecting". The worker stays in
                // _src for the next call to clean up.
                throw;
            }
            catch (Exception ex)
            {
                _log.Warn("전화 수신 켜기 실패", ex);
                (ok, msg) = (false, "전화 수신을 켜지 못했습니다.");
            }

            // Logs only the outcome and the source name, never the id or password.
            _log.Info($"전화 수신 {(ok ? "켜짐" : "실패")} ({src.Name})");
            Set(src.Name, ok ? "on" : "failed", msg);
        }
        finally
        {
            _one.Release();
        }
    }

    public async Task StopAsync()
    {
        // Takes no token, so Stop always waits for an Apply that is in progress.
        await _one.WaitAsync().ConfigureAwait(false);
        try
        {
            // 이미 꺼진 상태면 상태를 다시 쓰지 않는다.
            if (_src is null && State == "off") return;
            await StopCoreAsync().ConfigureAwait(false);
            Set("none", "off", null);
        }
        finally
        {
            _one.Release();
        }
    }

    // Stop/ApplyAsync가 공유하는 "끄기" 본체. 호출자가 _one을 쥔 상태에서만 부른다.
    private async Task StopCoreAsync()
    {
        var src = _src;
        _src = null;
        if (src is null) return;
        src.Ringing -= OnRing;
        try { await src.StopAsync().ConfigureAwait(false); }
        catch (Exception ex) { _log.Warn("전화 수신 끄기 오류", ex); }
        // Dispose failures are swallowed so teardown always finishes.
        try { src.Dispose(); }
        catch (Exception) { }
    }

    // 발신번호를 파일로 남기지 않는다. 번호 대신 건수만.
    private void OnRing(string caller)
    {
        _log.Info("전화 수신 1건");
        Ringing?.Invoke(caller);
    }

    private void Set(string source, string state, string? message)
    {
        SourceName = source;
        State = state;
        Message = message;
        // Runs while _one is held. A handler that waits on ApplyAsync or StopAsync never gets the
        // lock.
        Changed?.Invoke();
    }

    /// <summary>
    /// Disposing is the same as StopAsync, so disposing twice is harmless.
    /// </summary>
    public async ValueTask DisposeAsync() => await StopAsync().ConfigureAwait(false);
}
