namespace VelneMex.Helper.Core;

/// <summary>
/// 콜 수신 방법. 신호를 이벤트로 준다.
/// </summary>
public interface ICallSource : IDisposable
{
    /// <summary>표시용 이름</summary>
    string Name { get; }
    /// <summary>false면 실패 이유가 메시지에 담긴다</summary>
    Task<(bool Ok, string Message)> StartAsync(string id, string password, CancellationToken ct);
    /// <summary>연결을 놓는다.</summary>
    Task StopAsync();
    /// <summary>번호가 실린 이벤트</summary>
    event Action<string> Ringing;
}
