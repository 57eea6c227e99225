using System;
using System.Windows.Forms;
using AxWellaRio; // LG유플러스 OCX 변환 어셈블리

namespace VelneMex.Helper.Tray;

/// <summary>LG 유플러스 OCX 를 만들어 <see cref="ILgUplusControl"/> 로 감싸는 곳. OCX 는 STA 스레드 창 위에서만 만들어 써.</summary>
internal static class LgUplusControls
{
    /// <summary>부품을 만들 수 있는지의 표지.</summary>
    public const bool Available = true;

    /// <summary>주어진 창 위에 OCX 를 만들어 붙이고 그 껍질을 돌려줘. 만들다 실패하면 OCX 를 버리고 예외를 그대로 넘겨.</summary>
    public static ILgUplusControl Create(Control host)
    {
        // Created outside the try: if the constructor throws, there is nothing to dispose.
        var ax = new AxMITEZOBaseOpenApi();
        try
        {
            ((System.ComponentModel.ISupportInitialize)ax).BeginInit();
            ax.Enabled = true;
            ax.Name = "axMITEZOBaseOpenApi";
            ax.Location = new System.Drawing.Point(0, 0);
            ax.Size = new System.Drawing.Size(20, 19);
            ((System.ComponentModel.ISupportInitialize)ax).EndInit();
            // Added to the host before CreateControl so the handle is made as a child of the host
            // window.
            host.Controls.Add(ax);
            // 핸들을 미리 만들어 둠.
            ax.CreateControl();
            return new AxControl(ax);
        }
        catch
        {
            // A failing Dispose is swallowed so the original exception is the one rethrown.
            try { ax.Dispose(); } catch { }
            throw;
        }
    }

    /// <summary>OCX 이벤트를 벨·망 오류·통지로 옮기고 로그인·로그아웃을 맡는 껍질.</summary>
    private sealed class AxControl : ILgUplusControl, IDisposable
    {
        private readonly AxMITEZOBaseOpenApi _ax;

        public event Action<string>? RingEvent;
        public event Action? NetworkError;

        public AxControl(AxMITEZOBaseOpenApi ax)
        {
            _ax = ax;
            _ax.SendRingEvent += OnRing;
            _ax.SendNetworkErrorEvent += OnNetworkError;
            _ax.SendLoginResultEvent += OnLoginResult;
            _ax.SendCmdErrorEvent += OnCmdError;
            _ax.SendEtcEvent += OnEtc;
        }

        /// <summary>로그인 결과·명령 오류·기타 이벤트의 글을 종류 이름과 함께 올림.</summary>
        public event Action<string, string>? Notice;

        // 로그인 결과.
        private void OnLoginResult(object? sender, _DLGUBaseOpenApiEvents_SendLoginResultEventEvent e)
            => Notice?.Invoke("로그인 결과", e.bstrLoginResult ?? "");

        // 명령 처리 중 오류.
        private void OnCmdError(object? sender, _DLGUBaseOpenApiEvents_SendCmdErrorEventEvent e)
            => Notice?.Invoke("명령 오류", e.bstrMsgValue ?? "");

        // 기타 이벤트.
        private void OnEtc(object? sender, _DLGUBaseOpenApiEvents_SendEtcEventEvent e)
            => Notice?.Invoke("기타", e.bstrEventValue ?? "");

        // 벨 신호.
        private void OnRing(object? sender, _DLGUBaseOpenApiEvents_SendRingEventEvent e) => RingEvent?.Invoke(e.bstrRingEvent ?? "");

        private void OnNetworkError(object? sender, EventArgs e) => NetworkError?.Invoke();

        /// <summary>OCX 의 LoginServer 로 로그인.</summary>
        public bool Login(string id, string password)
        {
            // 진단 표지 파일이 있으면 OCX 로그 모드를 켬.
            if (System.IO.File.Exists(@"C:\EventServer_OCX.txt"))
            {
                // Failing to turn on log mode must not stop the login.
                try
                {
                    _ax.SetLogMode(1);
                }
                catch (Exception) { }
            }
            return _ax.LoginServer(id, password, "");
        }

        public void Logout() => _ax.DisconnectServer();
        /// <summary>
        /// The interface event forwards to the public one, so handlers added through either share
        /// one list.
        /// </summary>
        event Action ILgUplusControl.NetworkError
        {
            add => NetworkError += value;
            remove => NetworkError -= value;
        }

        /// <summary>
        /// Like creation, this runs on the STA thread that owns the control. Handlers come off
        /// first so nothing reaches subscribers while the control is torn down.
        /// </summary>
        public void Dispose()
        {
            _ax.SendRingEvent -= OnRing; // 이벤트 연결 끊기
            _ax.SendNetworkErrorEvent -= OnNetworkError;
            _ax.SendLoginResultEvent -= OnLoginResult;
            _ax.SendCmdErrorEvent -= OnCmdError;
            _ax.SendEtcEvent -= OnEtc;
            // Detach from the host before disposal; skipped if the control has no parent.
            _ax.Parent?.Controls.Remove(_ax);
            _ax.Dispose();
        }
    }
}
