namespace VelneMex.Helper.Client;

using VelneMex.Helper.Core;

/// <summary>
/// 회선에 걸지 않고 수신 경로를 시험하는 수단(담당 테스트 전용).
/// 일반 고객 실행에서는 쓰이지 않는다(시작은 시험용 톱니가 막는다).
/// </summary>
public sealed class FakeCallSource : ICallSource
{
    /// <summary>
    /// Volatile because Simulate may run on a different thread from StartAsync and StopAsync.
    /// </summary>
    private volatile bool _on;

    public string Name => "fake";

    public event Action<string>? Ringing;

    public Task<(bool Ok, string Message)> StartAsync(string id, string password, CancellationToken ct)
    {
        _on = true;
        return Task.FromResult((true, "시험용 가짜 수신"));
    }

    public Task StopAsync()
    {
        _on = false;
        return Task.CompletedTask;
    }

    /// <summary>번호로 수신을 흉내낸다(LG 수신 알림과 같은 모양으로).</summary>
    public bool Simulate(string number)
    {
        // Returns false while stopped, so nothing is raised before StartAsync.
        if (!_on) return false;
        // Wraps the number in the LG alert format so it goes through the same parser as a real
        // call. If the parser rejects it, no event is raised.
        var caller = LgRing.Caller("RINGEVENT|ISDIAL:0|CHANNEL:SIP/fake|RECHANNEL:SIP/fake|INEXTEN:000|AGENT:0|ATXFER:|CALLERID:" + number + "|UNIQUEID:fake");
        if (caller is null) return false;
        Ringing?.Invoke(caller);
        return true;
    }

    public void Dispose() => _on = false;
}
