/*
 * Drives a real HelperAgent through AgentRig while each test plays the web server over a loopback
 * WebSocket. The test sends protocol messages and waits for the agent's replies with ExpectAsync,
 * which skips status messages. The first class covers the jobs the server can send: print, drawer
 * and telecom. The second class covers the link's life: ping and exit, reconnect with the resume
 * code, a later launch, the offline limit, bye and reject. Time-based cases advance the rig's fake
 * clock instead of waiting in real time.
 */
using VelneMex.Helper.Client;
using VelneMex.Helper.Core;

namespace VelneMex.Helper.Tests;

public class AgentJobTests
{
    /// <summary>
    /// Three ops. The test at 480 compares the bytes written to the port with EscPos.Build of this
    /// same list, so the encoding is checked as a whole.
    /// </summary>
    static readonly List<PrintOp> Receipt = [PrintOp.Line("영수증", bold: true), PrintOp.Barcode("1234"), PrintOp.Cut()];

    [Fact]
    public async Task LaunchConnectsWithHelloAndWelcomeThenSendsStatus()
    {
        using var rig = new AgentRig();
        var peer = await rig.Web.AcceptAsync();

        var hello = await peer.ExpectAsync<HelloMessage>();
        // A first launch sends the launch token and no resume code. The device id and version come
        // from the AgentOptions that AgentRig passes, and the protocol number is 1.
        Assert.Equal(("tok", null, "dev-1", "9.8.7", 1), (hello.Token, hello.Resume, hello.DeviceId, hello.AppVersion, hello.Protocol));
        await peer.SendAsync(new WelcomeMessage { Resume = "r1", StaffName = "김직원", Company = "본사" });

        var status = await peer.ExpectAsync<StatusMessage>();
        // The printer values come from rig.Printer (COM3 at 19200). The call source is "none" and
        // "off" because no telecom message has been sent yet.
        Assert.Equal((true, "COM3", 19200, "none", "off"), (status.PrinterEnabled, status.Port, status.Baud, status.CallSource, status.CallState));
        Assert.Equal((AgentState.Connected, "김직원", "본사"), (rig.Agent.State, rig.Agent.StaffName, rig.Agent.Company));
    }

    [Fact]
    public async Task PrintWritesTheReceiptOnceAndAnswersPrinted()
    {
        using var rig = new AgentRig();
        var peer = await rig.ConnectAsync();

        await peer.SendAsync(new PrintMessage { JobId = "j1", Ops = Receipt });
        Assert.True((await peer.ExpectAsync<PrintedMessage>()).Ok);
        // The same JobId is sent a second time. The answer is still Ok, but Assert.Single below
        // proves the port was written once, so a repeated job id is answered without printing
        // again.
        await peer.SendAsync(new PrintMessage { JobId = "j1", Ops = Receipt });
        var again = await peer.ExpectAsync<PrintedMessage>();

        Assert.Equal(("j1", true), (again.JobId, again.Ok));
        var write = Assert.Single(rig.Port.Writes);
        Assert.Equal(("COM3", 19200), (write.Port, write.Baud));
        Assert.Equal(EscPos.Build(Receipt), write.Data);
    }

    [Theory]
    [InlineData(false, "COM3", "꺼져 있습니다")]
    [InlineData(true, "", "포트(COM)가 설정되지 않았습니다")]
    public async Task PrintIsRefusedWithItsReasonWhenOffOrWithoutPort(bool enabled, string port, string reason)
    {
        using var rig = new AgentRig();
        (rig.Printer.Enabled, rig.Printer.Port) = (enabled, port);
        // The change above reaches the agent because AgentRig passes the method group Printer.Copy
        // as a delegate. Settings are therefore read when the delegate is called, not fixed at
        // construction.
        var peer = await rig.ConnectAsync();

        await peer.SendAsync(new PrintMessage { JobId = "j2", Ops = Receipt });
        var printed = await peer.ExpectAsync<PrintedMessage>();

        Assert.Equal(("j2", false), (printed.JobId, printed.Ok));
        // The reason is checked by substring, so extra wording around it in Error does not fail
        // the test.
        Assert.Contains(reason, printed.Error);
        Assert.Empty(rig.Port.Writes);
    }

    [Fact]
    public async Task BadOpsAndPortFailuresAnswerPrintedWithAnError()
    {
        using var rig = new AgentRig();
        var peer = await rig.ConnectAsync();

        await peer.SendAsync(new PrintMessage { JobId = "bad", Ops = [new PrintOp { Op = "beep" }] });
        Assert.Contains("출력 내용이 맞지 않습니다", (await peer.ExpectAsync<PrintedMessage>()).Error);
        await peer.SendAsync(new PrintMessage { JobId = "", Ops = Receipt });
        Assert.False((await peer.ExpectAsync<PrintedMessage>()).Ok);
        Assert.Empty(rig.Port.Writes);

        // FailingPort throws PrinterPortException with the port name. PrintService returns that
        // exception's text as Error, which here is built with rig.Printer's COM3.
        var failing = new PrintService(new FailingPort(), () => rig.Printer);
        Assert.Equal("포트 열기 실패: COM3", (await failing.DrawerAsync(new DrawerMessage { JobId = "d" })).Error);
    }

    [Fact]
    public async Task DrawerOpensEvenWhileReceiptPrintingIsOff()
    {
        using var rig = new AgentRig();
        // The drawer ignores Enabled but still uses the configured port and baud.
        rig.Printer.Enabled = false;
        var peer = await rig.ConnectAsync();

        await peer.SendAsync(new DrawerMessage { JobId = "d1" });
        var printed = await peer.ExpectAsync<PrintedMessage>();

        Assert.Equal(("d1", true), (printed.JobId, printed.Ok));
        Assert.Equal(("COM3", 19200, EscPos.DrawerOpen), Assert.Single(rig.Port.Writes));
    }

    [Fact]
    public async Task MenuTestPrintAndDrawerTestReachThePortWhilePrintingIsOff()
    {
        var port = new RecordingPort();
        var printer = new PrinterSettings { Enabled = false, Port = "COM5", Baud = 9600 };
        var service = new PrintService(port, () => printer);

        // The menu tests bypass Enabled = false. The two drawer tests both write, so unlike jobs
        // they are not deduplicated: three writes in all.
        Assert.True((await service.TestPrintAsync("1.2.3")).Ok);
        Assert.True((await service.TestDrawerAsync()).Ok);
        Assert.True((await service.TestDrawerAsync()).Ok);

        Assert.Equal(3, port.Writes.Count);
        // Only the last three bytes of the test print are compared, as fixed values; the rest of
        // its content is not checked.
        Assert.Equal([0x1B, 0x69, 0x0A], port.Writes[0].Data[^3..]);
        Assert.All(port.Writes.Skip(1), w => Assert.Equal(("COM5", 9600, EscPos.DrawerOpen), w));
    }

    [Fact]
    public async Task TelecomSwitchesToTheFakeSourceAndEachRingGoesToTheWeb()
    {
        using var rig = new AgentRig();
        var peer = await rig.ConnectAsync();

        await peer.SendAsync(new TelecomMessage { Kind = "LG", Id = "id", Password = "pw" });
        StatusMessage status;
        // Statuses are read until CallState reaches "on", because the state may pass through other
        // values first, each of which sends its own status.
        do status = await peer.ExpectAsync<StatusMessage>(); while (status.CallState != "on");
        Assert.Equal("fake", status.CallSource);

        // "12a" is refused and produces no ring. The dashed number is accepted and reaches the web
        // unchanged as Caller.
        Assert.False(rig.Calls.Fake!.Simulate("12a"));
        Assert.True(rig.Calls.Fake.Simulate("010-1234-5678"));
        Assert.Equal("010-1234-5678", (await peer.ExpectAsync<RingMessage>()).Caller);
        // The pong check also proves nothing else was sent first: ExpectAsync fails on any message
        // before Pong that is not a status, such as a second ring.
        await peer.SendAsync(new PingMessage());
        await peer.ExpectAsync<PongMessage>();
    }
}

public class AgentLinkTests
{
    [Fact]
    public async Task PingGetsPongAndUserExitSaysBye()
    {
        using var rig = new AgentRig();
        var peer = await rig.ConnectAsync();

        await peer.SendAsync(new PingMessage());
        await peer.ExpectAsync<PongMessage>();
        // RequestExit makes the agent send bye with UserExit. Run then ends with the code
        // "user-exit" and the state becomes Ended.
        rig.Agent.RequestExit();

        Assert.Equal(ByeReason.UserExit, (await peer.ExpectAsync<ByeMessage>()).Reason);
        Assert.Equal("user-exit", (await rig.Run.WaitAsync(FakeWeb.Timeout)).Code);
        Assert.Equal(AgentState.Ended, rig.Agent.State);
    }

    [Theory]
    [InlineData("lost")]
    [InlineData("replaced")]
    [InlineData("silent")]
    public async Task ALostLinkReconnectsWithTheResumeAndNoToken(string how)
    {
        using var rig = new AgentRig();
        // With 2-second pings, the silent case is detected after about three intervals (6 s). The
        // "silent" case does nothing below, leaving the link open but quiet.
        var peer = await rig.ConnectAsync(pingSeconds: 2);

        var start = rig.Time.GetUtcNow();
        if (how == "lost") await peer.DisposeAsync();
        if (how == "replaced") await peer.SendAsync(new ByeMessage { Reason = ByeReason.Replaced });
        // AdvanceUntil moves the fake clock one second at a time until the agent dials in again,
        // so the elapsed fake time measures the detection and backoff delay.
        var again = await rig.AdvanceUntil(rig.Web.AcceptAsync());

        // Silence is noticed past three ping intervals; a lost link retries after the first backoff.
        var waited = (rig.Time.GetUtcNow() - start).TotalSeconds;
        Assert.InRange(waited, how == "silent" ? 6 : 0, how == "silent" ? 10 : 4);

        var hello = await again.ExpectAsync<HelloMessage>();
        // A reconnect identifies itself with the resume code from the first welcome ("r1") and no
        // token. The state stays Reconnecting until the next welcome arrives.
        Assert.Equal((null, "r1"), (hello.Token, hello.Resume));
        Assert.Equal(AgentState.Reconnecting, rig.Agent.State);
        await again.SendAsync(new WelcomeMessage { Resume = "r2" });
        await again.ExpectAsync<StatusMessage>();
        Assert.Equal(AgentState.Connected, rig.Agent.State);
    }

    [Fact]
    public async Task ALaterLaunchBindsAgainWithItsTokenUntilTheAgentHasEnded()
    {
        using var rig = new AgentRig();
        await rig.ConnectAsync();

        Assert.True(rig.Agent.Launch(new LaunchTarget("tok2", rig.Web.Origin)));
        var peer = await rig.Web.AcceptAsync();
        var hello = await peer.ExpectAsync<HelloMessage>();
        Assert.Equal(("tok2", null), (hello.Token, hello.Resume));
        await peer.SendAsync(new WelcomeMessage { Resume = "r2", StaffName = "이직원", Company = "지점" });
        await peer.ExpectAsync<StatusMessage>();
        Assert.Equal((AgentState.Connected, "이직원"), (rig.Agent.State, rig.Agent.StaffName));

        rig.Agent.RequestExit();
        await rig.Run.WaitAsync(FakeWeb.Timeout);
        Assert.False(rig.Agent.Launch(new LaunchTarget("tok3", rig.Web.Origin)));
    }

    [Fact]
    public async Task OfflinePastTheServersLimitEndsTheAgent()
    {
        using var rig = new AgentRig();
        var peer = await rig.ConnectAsync(offlineExitSeconds: 30);
        // Closing the fake server makes every reconnect fail. With a 30-second limit, the agent
        // must end within 30 to 35 fake seconds, counted from the FakeTimeProvider's start because
        // ConnectAsync does not move the clock.
        rig.Web.Dispose();
        await peer.DisposeAsync();

        var exit = await rig.AdvanceUntil(rig.Run);

        Assert.Equal("offline", exit.Code);
        Assert.True(exit.Notify);
        Assert.InRange((rig.Time.GetUtcNow() - rig.Time.Start).TotalSeconds, 30, 35);
    }

    [Fact]
    public async Task ByeEndsTheAgentWithItsText()
    {
        using var rig = new AgentRig();
        var peer = await rig.ConnectAsync();

        await peer.SendAsync(new ByeMessage { Reason = ByeReason.OtherPc });
        var exit = await rig.Run.WaitAsync(FakeWeb.Timeout);

        Assert.Equal(("other-pc", HelperAgent.ByeText(new ByeMessage { Reason = "other-pc" })), (exit.Code, exit.Message));
        Assert.Contains("다른 PC", exit.Message);
        Assert.Equal("서버의 글", HelperAgent.ByeText(new ByeMessage { Reason = "other-pc", Message = "서버의 글" }));
    }

    [Fact]
    public async Task RejectOfTheFirstLaunchEndsWithItsCode()
    {
        using var rig = new AgentRig();
        var peer = await rig.Web.AcceptAsync();
        await peer.ExpectAsync<HelloMessage>();

        // A reject of the first launch maps HelperReject.TokenInvalid to the exit code
        // "reject-token" and passes the server's message through unchanged.
        await peer.SendAsync(new RejectMessage { Code = HelperReject.TokenInvalid, Message = "켜기 표가 지났습니다." });
        var exit = await rig.Run.WaitAsync(FakeWeb.Timeout);

        Assert.Equal(("reject-token", "켜기 표가 지났습니다."), (exit.Code, exit.Message));
    }
}

/// <summary>
/// A port that always fails, naming the port in its exception, used by the drawer case at 512.
/// </summary>
sealed class FailingPort : IPrinterPort
{
    public void Write(string port, int baud, byte[] data) => throw new PrinterPortException("포트 열기 실패: " + port);
}
