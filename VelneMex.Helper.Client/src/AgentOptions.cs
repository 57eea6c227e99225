using System.Net.Http;
using System.Net.WebSockets;
using System.Text.Json;
using VelneMex.Helper.Core;

namespace VelneMex.Helper.Client;

/// <summary>
/// 에이전트 종료 사유.
/// </summary>
/// <param name="Code">종료 코드(예: other-pc, server-stopping, reject-*).</param>
/// <param name="Message">알림 본문(표준 문구).</param>
public sealed record AgentExit(string Code, string Message)
{
    /// <summary>외부 중단 종료와 거부 코드는 사용자에게 알림으로 전환된다.</summary>
    public bool Notify => Code is ByeReason.OtherPc or ByeReason.Switched or ByeReason.Unavailable or ByeReason.ServerStopping or "offline" || Code.StartsWith("reject-", StringComparison.Ordinal);
}

/// <summary>에이전트 동작 설정.</summary>
public sealed class AgentOptions
{
    public string AppVersion { get; init; } = "1.0.0";
    public string DeviceId { get; init; } = "";
    /// <summary>연결이 끊겼을 때 재시도 간격(1→2→5→10→30초로 늘린다).</summary>
    public TimeSpan[] Backoff { get; init; } = { TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(30) };
    /// <summary>
    /// Fifteen seconds by default.
    /// </summary>
    public TimeSpan HandshakeTimeout { get; init; } = TimeSpan.FromSeconds(15);
    public TimeSpan Tick { get; init; } = TimeSpan.FromSeconds(1);
    /// <summary>서버가 welcome 에 담아 보낸 유휴 정책의 바탕. 서버 값을 받으면 덮어쓴다.</summary>
    public int DefaultPingSeconds { get; init; } = 20;
    /// <summary>
    /// In seconds; 300 is five minutes.
    /// </summary>
    public int DefaultOfflineExitSeconds { get; init; } = 300;
    /// <summary>전화 수신 끄기를 기다리는 최대 시간.</summary>
    public TimeSpan CallStopTimeout { get; init; } = TimeSpan.FromSeconds(10);
}
