using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Authentication;
using System.Text.Json;
using System.Threading.Channels;
using VelneMex.Helper.Core;

namespace VelneMex.Helper.Client;

public enum AgentState { Connecting, Connected, Reconnecting, Ended }

public interface IHelperLog { void Info(string message); void Warn(string message, Exception? ex = null); }

public interface IHelperTransport : IAsyncDisposable
{
    Task SendAsync(HelperMessage m, CancellationToken ct);
    Task<Received> ReceiveAsync(CancellationToken ct);
    /// <summary>
    /// Abort is synchronous, unlike disposal, so it can be called without awaiting.
    /// </summary>
    void Abort();
}

public interface IHelperTransportFactory
{
    Task<IHelperTransport> ConnectAsync(Uri uri, CancellationToken ct);
}

/// <summary>
/// Failures can only surface as exceptions because Write returns nothing.
/// </summary>
public interface IPrinterPort { void Write(string port, int baud, byte[] data); }
