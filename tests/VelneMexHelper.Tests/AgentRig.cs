using System.Net;
using System.Net.Sockets;
using System.Threading.Channels;
using Microsoft.Extensions.Time.Testing;
using VelneMex.Helper.Client;
using VelneMex.Helper.Core;

namespace VelneMex.Helper.Tests;

/// <summary>The web server's end of the helper link: a WebSocket on 127.0.0.1 at a free port.</summary>
public sealed class FakeWeb : IDisposable
{
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
    readonly HttpListener _http = new();
    readonly Channel<WebSocketTransport> _peers = Channel.CreateUnbounded<WebSocketTransport>();
    public string Origin { get; }

    public FakeWeb()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Origin = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
        probe.Stop();
        _http.Prefixes.Add(Origin + "/");
        _http.Start();
        _ = Task.Run(async () =>
        {
            while (_http.IsListening)
            {
                try
                {
                    var ctx = await _http.GetContextAsync();
                    if (ctx.Request.Url!.AbsolutePath != HelperProtocol.SocketPath) { ctx.Response.StatusCode = 404; ctx.Response.Close(); continue; }
                    _peers.Writer.TryWrite(new WebSocketTransport((await ctx.AcceptWebSocketAsync(null)).WebSocket));
                }
                catch (Exception) { }
            }
        });
    }

    /// <summary>The next helper that connects.</summary>
    public Task<WebSocketTransport> AcceptAsync() => _peers.Reader.ReadAsync().AsTask().WaitAsync(Timeout);

    public void Dispose() => _http.Close();
}

public static class PeerExtensions
{
    /// <summary>The next message of type T; status messages (sent whenever a state changes) are passed over.</summary>
    public static async Task<T> ExpectAsync<T>(this IHelperTransport peer) where T : HelperMessage
    {
        while (true)
        {
            var got = await peer.ReceiveAsync(default).WaitAsync(FakeWeb.Timeout);
            Assert.False(got.Closed, $"link closed while waiting for {typeof(T).Name}");
            if (got.Message is T m) return m;
            Assert.IsType<StatusMessage>(got.Message);
        }
    }

    public static Task SendAsync(this IHelperTransport peer, HelperMessage m) => peer.SendAsync(m, default);
}

/// <summary>Records each write instead of opening a serial port.</summary>
public sealed class RecordingPort : IPrinterPort
{
    public List<(string Port, int Baud, byte[] Data)> Writes { get; } = [];
    public void Write(string port, int baud, byte[] data) { lock (Writes) Writes.Add((port, baud, data)); }
}

/// <summary>The agent joined as TrayApp joins it, with the fake call source on and a fake clock.</summary>
public sealed class AgentRig : IDisposable
{
    public FakeWeb Web { get; } = new();
    public FakeTimeProvider Time { get; } = new();
    public RecordingPort Port { get; } = new();
    public PrinterSettings Printer { get; } = new() { Enabled = true, Port = "COM3", Baud = 19200 };
    public CallController Calls { get; }
    public PrintService Print { get; }
    public HelperAgent Agent { get; }
    public Task<AgentExit> Run { get; }
    readonly CancellationTokenSource _cts = new();

    public AgentRig()
    {
        Print = new PrintService(Port, Printer.Copy);
        Calls = new CallController(() => throw new InvalidOperationException("no OCX here"), fakeEnabled: true);
        Agent = new HelperAgent(new WebSocketTransportFactory(), Print, Calls, Printer.Copy,
            new AgentOptions { AppVersion = "9.8.7", DeviceId = "dev-1" }, null, Time);
        Run = Task.Run(() => Agent.RunAsync(new LaunchTarget("tok", Web.Origin), _cts.Token));
    }

    /// <summary>Answers the first hello with a welcome and returns the link once its status came.</summary>
    public async Task<WebSocketTransport> ConnectAsync(int pingSeconds = 20, int offlineExitSeconds = 300)
    {
        var peer = await Web.AcceptAsync();
        Assert.Equal("tok", (await peer.ExpectAsync<HelloMessage>()).Token);
        await peer.SendAsync(new WelcomeMessage { Resume = "r1", StaffName = "김직원", Company = "본사", PingSeconds = pingSeconds, OfflineExitSeconds = offlineExitSeconds });
        await peer.ExpectAsync<StatusMessage>();
        return peer;
    }

    /// <summary>Moves the clock a second at a time, with time for the agent to act between, until the task ends.</summary>
    public async Task<T> AdvanceUntil<T>(Task<T> task)
    {
        for (var i = 0; i < 300 && !task.IsCompleted; i++)
        {
            Time.Advance(TimeSpan.FromSeconds(1));
            await Task.WhenAny(task, Task.Delay(100));
        }
        return await task.WaitAsync(FakeWeb.Timeout);
    }

    public void Dispose()
    {
        _cts.Cancel();
        try { Run.Wait(FakeWeb.Timeout); } catch (AggregateException) { }
        Web.Dispose();
    }
}
