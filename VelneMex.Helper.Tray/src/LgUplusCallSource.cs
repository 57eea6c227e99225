using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using VelneMex.Helper.Client;
using VelneMex.Helper.Core;

namespace VelneMex.Helper.Tray;

/// <summary>LG 유플러스 OCX 전화기 수신(벨) 입력.
/// <para>OCX 는 STA 스레드에서만 살 수 있어, 스레드와 메시지 루프는 <see cref="StaHost"/>가 맡고 OCX 호출은 전부 거기로 보내.</para>
/// </summary>
internal sealed class LgUplusCallSource : ICallSource, IDisposable
{
    public string Name => "mitezo"; // 이 입력의 이름

    /// <summary>OCX COM 등록 여부(InprocServer32 키 확인). 읽지 못하면 없는 셈.</summary>
    public static bool IsRegistered()
    {
        try { using var key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"CLSID\" + Clsid + @"\InprocServer32"); return key != null; }
        catch (Exception) { return false; } // 접근이 막힌 PC도 없는 셈 처리
    }

    // LG 유플러스 OCX 의 CLSID.
    public const string Clsid = "{86019f2f-2899-4c4c-a6fe-24cff7cd6d4c}";

    public event Action<string>? Ringing; // 뽑은 발신 번호를 넘김

    private readonly IHelperLog _log;
    private StaHost? _host;
    private ILgUplusControl? _ctl; // 껍질 — 만들고 지우기는 STA 스레드만

    public LgUplusCallSource(IHelperLog log) => _log = log;

    /// <summary>WSAStartup 을 한 번만 함(ws2_32 와 wsock32 둘 다).</summary>
    private static int _wsInit;

    [DllImport("ws2_32.dll", EntryPoint = "WSAStartup")]
    private static extern int Ws2Startup(ushort version, byte[] data);

    [DllImport("wsock32.dll", EntryPoint = "WSAStartup")]
    private static extern int Wsock32Startup(ushort version, byte[] data);

    private static void WinsockInit()
    {
        if (Interlocked.Exchange(ref _wsInit, 1) == 1) return; // 여럿 불러도 첫 번만
        try { Ws2Startup(0x0202, new byte[512]); } catch (Exception) { }
        try { Wsock32Startup(0x0101, new byte[512]); } catch (Exception) { }
    }

    // 스레드 왕복 기한.
    private static readonly TimeSpan CallTimeout = TimeSpan.FromSeconds(10);

    /// <summary>OCX 가 살 전용 STA 스레드 — 보이지 않는 창을 띄우고 메시지 루프를 돌려, 호출은 <see cref="InvokeAsync{T}"/>로 그 창에 보내.</summary>
    private sealed class StaHost : IDisposable
    {
        public Control? Window { get; private set; } // 보이지 않는 창 — OCX 가 얹힐 자리

        public Task Started => _started.Task;
        private readonly TaskCompletionSource _started = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public StaHost()
        {
            var th = new Thread(() =>
            {
                try
                {
                    // 작업 폴더를 실행 파일 폴더로.
                    try { Environment.CurrentDirectory = AppContext.BaseDirectory; } catch (Exception) { }
                    LgUplusCallSource.WinsockInit();
                    var w = new HiddenWindow();
                    w.Show();
                    Window = w;
                    _started.TrySetResult();
                    Application.Run(new ApplicationContext());
                    w.Dispose();
                }
                catch (Exception ex) { _started.TrySetException(ex); }
            }) { IsBackground = true, Name = "LG U+ OCX" };
            th.SetApartmentState(ApartmentState.STA);
            th.Start();
        }

        public Task<T> InvokeAsync<T>(Func<T> f, TimeSpan timeout)
        {
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            var win = Window ?? throw new InvalidOperationException("STA 창 없음");
            win.BeginInvoke(() =>
            {
                try { tcs.TrySetResult(f()); }
                catch (Exception ex) { tcs.TrySetException(ex); }
            });
            return tcs.Task.WaitAsync(timeout); // 기한 지나면 TimeoutException
        }

        public void Dispose()
        {
            var w = Window;
            Window = null;
            if (w is null || w.IsDisposed || !w.IsHandleCreated) return;
            try { w.BeginInvoke(Application.ExitThread); } // STA 스레드의 메시지 루프를 끝냄
            catch (InvalidOperationException) { }
        }
    }

    /// <summary>OCX 가 박힐 보이지 않는 창 — 작업표시줄에 나오지 않고 활성화되지 않으며 화면 밖에 놓여.</summary>
    private sealed class HiddenWindow : Form
    {
        public HiddenWindow()
        {
            ShowInTaskbar = false;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            var vs = SystemInformation.VirtualScreen;
            Location = new System.Drawing.Point(vs.Left - 400, vs.Top - 400);
            Size = new System.Drawing.Size(120, 60);
        }

        protected override bool ShowWithoutActivation => true;

        protected override CreateParams CreateParams
        {
            get
            {
                const int WsExToolWindow = 0x00000080, WsExNoActivate = 0x08000000;
                var cp = base.CreateParams;
                cp.ExStyle |= WsExToolWindow | WsExNoActivate;
                return cp;
            }
        }
    }

    /// <summary>STA 스레드를 띄우고 OCX 를 만들어 로그인.</summary>
    public async Task<(bool Ok, string Message)> StartAsync(string id, string password, CancellationToken ct)
    {
        if (string.IsNullOrEmpty(id)) return (false, "LG U+ 계정이 없습니다.");
        if (!IsRegistered()) return (false, "LG U+ 전화 수신 프로그램(OCX)이 이 PC 에 설치되지 않았습니다.");

        var host = new StaHost();
        _host = host;
        try
        {
            await host.Started.WaitAsync(CallTimeout, ct).ConfigureAwait(false); // 메시지 루프 시작 대기
            ILgUplusControl? ctl = await host.InvokeAsync(() => LgUplusControls.Create(host.Window!), CallTimeout).ConfigureAwait(false);
            if (ctl is null) { await StopAsync().ConfigureAwait(false); return (false, "LG U+ 연결 부품을 만들지 못했습니다."); }
            _ctl = ctl;
            ctl.RingEvent += OnRingEvent;
            ctl.NetworkError += OnNetworkError;
            ctl.Notice += OnNotice;
            // 계정·비번은 글자 수만 적음.
            _log.Info($"LG U+ 로그인 시도: ID {id.Length}자, PW {(password ?? "").Length}자");
            var ok = await host.InvokeAsync(() => ctl.Login(id, password ?? ""), CallTimeout).ConfigureAwait(false);
            _log.Info($"LG U+ LoginServer 결과: {ok}");
            return ok ? (true, null) : (false, "LG U+ 로그인에 실패했습니다(계정 확인).");
        }
        catch (TimeoutException)
        {
            // 응답 없는 STA 스레드는 기다리지 않고 버림.
            _log.Warn("LG U+ 응답 없음 (10초) — 전화 수신 부품을 버림");
            Abandon();
            return (false, "LG U+ 전화 수신 프로그램이 응답하지 않습니다.");
        }
        catch (OperationCanceledException)
        {
            await StopAsync().ConfigureAwait(false);
            throw;
        }
        catch (Exception ex)
        {
            _log.Warn("LG U+ 로그인 오류", ex);
            await StopAsync().ConfigureAwait(false);
            return (false, "LG U+ 로그인에 실패했습니다.");
        }
    }

    /// <summary>OCX 통지를 로그에 남김 — 7자리 이상 숫자는 가리고 줄바꿈은 공백으로, 300자까지.</summary>
    private void OnNotice(string kind, string text)
    {
        var scrubbed = System.Text.RegularExpressions.Regex.Replace(text ?? "", @"[0-9]{7,}", m => new string('#', m.Length));
        scrubbed = scrubbed.Replace('\r', ' ').Replace('\n', ' ');
        _log.Info("LG U+ " + kind + ": " + (scrubbed.Length > 300 ? scrubbed[..300] : scrubbed));
    }

    /// <summary>OCX 의 망 오류 통지를 로그에 남김.</summary>
    private void OnNetworkError() => _log.Warn("LG U+ 망 오류로 끊김");

    /// <summary>수신 이벤트 글의 모양만 남김 — '|' 로 나눈 칸 수와 앞 20칸의 필드 이름·값 길이(ISDIAL 의 두 자 이하 값만 그대로).</summary>
    internal static string Shape(string? raw)
    {
        if (string.IsNullOrEmpty(raw)) return "(빈 값)";
        return $"칸 {raw.Split('|').Length}개 " + string.Join("|", raw.Split('|').Take(20).Select(p => { var i = p.IndexOf(':'); if (i < 0) return p.Length <= 12 && p.All(char.IsAsciiLetterUpper) ? p : $"({p.Length})"; var n = p[..i]; if (n.Length > 12 || !n.All(char.IsAsciiLetterUpper)) n = "?"; var v = p[(i + 1)..]; return n + ":" + (n == "ISDIAL" && v.Length <= 2 ? v : $"({v.Length})"); }));
    }

    /// <summary>벨 이벤트에서 발신 번호를 뽑아 넘김 — 로그에는 글의 모양만 적음.</summary>
    private void OnRingEvent(string raw)
    {
        var cid = LgRing.Caller(raw);
        _log.Info("LG U+ 수신 이벤트: 번호 " + (cid != null ? "뽑음" : "못 뽑음") + " — " + Shape(raw));
        if (cid != null) Ringing?.Invoke(cid);
    }

    public async Task StopAsync()
    {
        var ctl = _ctl; _ctl = null;
        var host = _host; _host = null;
        if (host is null) return;
        if (ctl != null)
        {
            ctl.RingEvent -= OnRingEvent;
            ctl.NetworkError -= OnNetworkError;
            ctl.Notice -= OnNotice;
            try
            {
                await host.InvokeAsync(() => { ctl.Logout(); ctl.Dispose(); return true; }, CallTimeout).ConfigureAwait(false);
            }
            catch (TimeoutException)
            {
                _log.Warn("LG U+ 로그아웃 응답 없음 (10초) — 그냥 끝냄");
            }
            catch (Exception ex)
            {
                _log.Warn("LG U+ 로그아웃 오류", ex);
            }
        }
        host.Dispose();
    }

    /// <summary>응답 없는 STA 스레드를 기다리지 않고 버림 — 이벤트 연결만 끊고 메시지 루프에 끝내기를 보냄.</summary>
    private void Abandon()
    {
        if (_ctl != null) { _ctl.RingEvent -= OnRingEvent; _ctl.NetworkError -= OnNetworkError; _ctl.Notice -= OnNotice; }
        _ctl = null;
        _host?.Dispose();
        _host = null;
    }

    public void Dispose() => StopAsync().GetAwaiter().GetResult();
}
