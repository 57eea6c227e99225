// Stand-in for the web groupware's helper endpoint, the server that commands the helper. It issues
// one launch token, answers the helper's hello, pings it, prints every message it receives as one
// JSON line, and forwards each message posted to /send to the connected helper, which is how the
// web app's requests (print, drawer, telecom, ping, bye) are made here.
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using VelneMex.Helper.Client;
using VelneMex.Helper.Core;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var port = builder.Configuration.GetValue("port", 5080);
var staff = builder.Configuration["staff"] ?? "김직원";
var company = builder.Configuration["company"] ?? "본사";
var pingSeconds = builder.Configuration.GetValue("ping", 20);
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
var app = builder.Build();

// The protocol's own options, with Hangul left readable in the printed lines.
var print = new JsonSerializerOptions(HelperProtocol.Json) { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
static string NewCode() => Convert.ToHexString(RandomNumberGenerator.GetBytes(12));
var token = NewCode();
string? resume = null;
WebSocketTransport? helper = null;

app.UseWebSockets();
app.Map(HelperProtocol.SocketPath, async ctx =>
{
    if (!ctx.WebSockets.IsWebSocketRequest) { ctx.Response.StatusCode = 400; return; }
    var link = new WebSocketTransport(await ctx.WebSockets.AcceptWebSocketAsync());
    var ct = ctx.RequestAborted;
    var first = await link.ReceiveAsync(ct);
    if (first.Message is not HelloMessage hello || !(hello.Token == token || (hello.Resume is not null && hello.Resume == resume)))
    {
        Console.WriteLine("reject: hello without the issued token or the last resume");
        await link.SendAsync(new RejectMessage { Code = HelperReject.TokenInvalid, Message = "켜기 표가 맞지 않습니다." }, ct);
        await link.DisposeAsync();
        return;
    }
    Console.WriteLine($"hello: device {hello.DeviceId}, version {hello.AppVersion}, {(hello.Token is null ? "resume" : "token")}");
    resume = NewCode();
    await link.SendAsync(new WelcomeMessage { Resume = resume, StaffName = staff, Company = company, PingSeconds = pingSeconds }, ct);
    helper = link;

    using var pinger = new PeriodicTimer(TimeSpan.FromSeconds(pingSeconds));
    _ = Task.Run(async () =>
    {
        while (await pinger.WaitForNextTickAsync(ct)) await link.SendAsync(new PingMessage(), ct);
    }, ct);
    while (await link.ReceiveAsync(ct) is { Closed: false } got)
        Console.WriteLine(got.Message is null ? "(unreadable message)" : JsonSerializer.Serialize(got.Message, print));
    Console.WriteLine("helper link closed");
    pinger.Dispose();
    if (ReferenceEquals(helper, link)) helper = null;
    await link.DisposeAsync();
});

app.MapPost("/send", async (HttpRequest request) =>
{
    using var body = new MemoryStream();
    await request.Body.CopyToAsync(body);
    if (HelperProtocol.Parse(body.ToArray()) is not { } m) return Results.BadRequest("not a helper message\n");
    if (helper is not { } link) return Results.Conflict("no helper connected\n");
    await link.SendAsync(m, request.HttpContext.RequestAborted);
    return Results.Text("sent\n");
});

app.Lifetime.ApplicationStarted.Register(() =>
    Console.WriteLine("launch: " + HelperProtocol.LaunchUrl(token, $"http://127.0.0.1:{port}/")));
app.Run();
