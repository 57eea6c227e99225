using System.Net.WebSockets;
using VelneMex.Helper.Core;

namespace VelneMex.Helper.Client;

/// <summary>
/// Opens the link to the web end.
/// Injectable so <see cref="HelperAgent"/> can be driven without a real WebSocket.
/// </summary>
public interface IHelperTransportFactory
{
    Task<IHelperTransport> ConnectAsync(Uri uri, CancellationToken ct);
}

/// <summary>
/// An open link to the web. <see cref="Received.Closed"/> from <see cref="ReceiveAsync"/> means the
/// link is over, for any reason — the session does not need to know which.
/// </summary>
public interface IHelperTransport : IAsyncDisposable
{
    Task SendAsync(HelperMessage m, CancellationToken ct);

    /// <summary>The next complete message, or a link that is already over.</summary>
    Task<Received> ReceiveAsync(CancellationToken ct);

    /// <summary>Idempotent and safe from any thread, so a silent link can be ended from outside.</summary>
    void Abort();
}

/// <summary>
/// <c>Closed</c> when the link is over; otherwise <c>Message</c> is what the received frame parsed to.
/// </summary>
public readonly record struct Received(bool Closed, HelperMessage? Message);

/// <summary>
/// The connecting side of the helper link: a WebSocket to the web end.
/// </summary>
public sealed class WebSocketTransportFactory : IHelperTransportFactory
{
    /// <summary>
    /// Bounds the connect, so an unreachable web end gives up instead of hanging.
    /// </summary>
    public TimeSpan ConnectTimeout { get; init; } = TimeSpan.FromSeconds(15);

    public async Task<IHelperTransport> ConnectAsync(Uri uri, CancellationToken ct)
    {
        var ws = new ClientWebSocket();
        // Keep a link alive while nothing moves (a web screen left open, the user away).
        ws.Options.KeepAliveInterval = TimeSpan.FromSeconds(30);
        using var t = CancellationTokenSource.CreateLinkedTokenSource(ct);
        // The connect ends at ConnectTimeout or when the caller cancels, whichever comes first.
        t.CancelAfter(ConnectTimeout);
        try
        {
            await ws.ConnectAsync(uri, t.Token).ConfigureAwait(false);
        }
        catch
        {
            // A socket that failed to connect is disposed here, because no transport will ever own
            // it.
            ws.Dispose();
            throw;
        }
        return new WebSocketTransport(ws);
    }
}

/// <summary>
/// Sends from one place only: the caller's sends are serialized here, not trusted to be.
/// A WebSocket allows one send at a time, so no message may interleave into the middle of another.
/// </summary>
public sealed class WebSocketTransport : IHelperTransport
{
    private readonly WebSocket _ws;
    private readonly SemaphoreSlim _send = new(1, 1);

    public WebSocketTransport(WebSocket ws)
    {
        _ws = ws;
    }

    public async Task SendAsync(HelperMessage m, CancellationToken ct)
    {
        // The message is serialized before the lock is taken, so one that fails to serialize never
        // holds up other senders.
        var bytes = HelperProtocol.SerializeUtf8(m);
        await _send.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // A dead peer must not be able to hold the lock forever; the session dies instead.
            using var t = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // A send still running after 10 seconds is cancelled, and the finally below then
            // releases the lock.
            t.CancelAfter(TimeSpan.FromSeconds(10));
            await _ws.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, endOfMessage: true, t.Token).ConfigureAwait(false);
        }
        finally
        {
            _send.Release();
        }
    }

    public async Task<Received> ReceiveAsync(CancellationToken ct)
    {
        // Frames are read in 8 KiB pieces and joined until EndOfMessage. A message past 128 KiB
        // ends the link instead of being read on: the 17th full piece trips the check.
        var buf = new byte[8 * 1024];
        using var ms = new MemoryStream();
        try
        {
            WebSocketReceiveResult r;
            do
            {
                r = await _ws.ReceiveAsync(new ArraySegment<byte>(buf), ct).ConfigureAwait(false);
                if (r.MessageType == WebSocketMessageType.Close)
                {
                    // Close, non-text frames, oversize messages, socket errors and disposal all
                    // return Closed, so the caller has a single sign of a lost link.
                    return new Received(true, null);
                }
                if (r.MessageType != WebSocketMessageType.Text)
                {
                    // Binary frames are not the protocol and are never accepted.
                    return new Received(true, null);
                }
                ms.Write(buf, 0, r.Count);
                if (ms.Length > HelperProtocol.MaxMessageBytes)
                {
                    return new Received(true, null); // too big: the link is closed
                }
            }
            while (!r.EndOfMessage);
        }
        catch (WebSocketException)
        {
            return new Received(true, null);
        }
        catch (ObjectDisposedException)
        {
            return new Received(true, null);
        }

        return new Received(false, HelperProtocol.Parse(ms.ToArray()));
    }

    /// <summary>
    /// Drops the link without waiting to be asked.
    /// <see cref="WebSocket.Abort"/> is idempotent and safe from any thread; a send that raced
    /// it fails and is counted as a lost link.
    /// </summary>
    public void Abort()
    {
        try { _ws.Abort(); }
        catch (Exception)
        {
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Only an open socket is sent a close frame. CloseOutputAsync does not wait for the peer's
        // reply, and the 2-second cap bounds the send.
        if (_ws.State == WebSocketState.Open)
        {
            try
            {
                using var t = new CancellationTokenSource(TimeSpan.FromSeconds(2));
                // A bounded close keeps the helper away from a hung socket.
                await _ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "end", t.Token).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // Already going away; nobody is left to tell.
            }
        }
        // The socket is disposed whether or not the close frame went out.
        _ws.Dispose();
    }
}
