using System.IO.Pipes;
using System.Security.Cryptography;
using System.Text;
using VelneMex.Helper.Core;

namespace VelneMex.Helper.Client;

/// <summary>
/// The one message a later launch sends to the running helper: a header line and a launch URL.
/// </summary>
public static class InstanceMessage
{
    public const string Header = "PGW1\n";
    /// <summary>
    /// The cap counts bytes, not characters. After the 5-byte header a URL may use 2043 bytes, and
    /// a Korean character takes three of them.
    /// </summary>
    public const int MaxBytes = 2048;

    public static byte[] Encode(string url)
    {
        var bytes = Encoding.UTF8.GetBytes(Header + url);
        if (bytes.Length > MaxBytes)
        {
            // TrySend catches this ArgumentException and returns false.
            throw new ArgumentException("주소가 너무 깁니다.", nameof(url));
        }
        return bytes;
    }

    /// <returns>The launch URL, or null when the message is not one.</returns>
    public static string? Decode(ReadOnlySpan<byte> data)
    {
        if (data.Length == 0 || data.Length > MaxBytes)
        {
            return null;
        }
        string text;
        try
        {
            // This decoder throws on invalid UTF-8, so a malformed message is refused instead of
            // having its bytes replaced.
            text = new UTF8Encoding(false, true).GetString(data);
        }
        catch (DecoderFallbackException)
        {
            return null;
        }
        if (!text.StartsWith(Header, StringComparison.Ordinal))
        {
            return null;
        }
        var url = text.Substring(Header.Length);
        // A URL holding CR, LF or NUL is refused, so it stays one line of plain text.
        if (url.Length == 0 || url.IndexOfAny(new[] { '\r', '\n', '\0' }) >= 0)
        {
            return null;
        }
        // Only the helper's own scheme is passed on, compared case-insensitively.
        if (!url.StartsWith(HelperProtocol.UrlScheme + ":", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }
        return url;
    }
}

/// <summary>
/// A second launch hands its URL to the running helper and exits; the running one opens its panel.
///
/// The instance name comes from the user (<c>{DomainName}\{UserName}</c>) and the Terminal Services
/// session id, so users who share a machine get separate instances. The pipe address is a random
/// name recorded in a file under the state directory, and the pipe is created with
/// <see cref="PipeOptions.CurrentUserOnly"/>, so only the same user can connect to it.
/// Names are compared ordinally, never culture-aware.
/// </summary>
public sealed class SingleInstance : IDisposable
{
    public const string InstallerMutexName = "PayoneGwHelperRunning";

    private readonly Mutex _mutex;
    private readonly Mutex? _installerMutex; // held only when installerMutex is true

    // Checked on close: deleted only while it still names this instance's pipe.
    private readonly string _nonceFile;
    private int _disposed;

    public string Name { get; }   // nonce-free instance name — used for both mutex and nonce file

    /// <summary>
    /// The current nonce-named pipe address. A sender refuses a recorded name that is not its
    /// instance's own, so the file cannot point it at a pipe of another name.
    /// </summary>
    public string PipeName { get; }

    private SingleInstance(string name, string pipeName, string nonceFile, Mutex mutex, Mutex? installerMutex)
    {
        Name = name;
        PipeName = pipeName;
        _nonceFile = nonceFile;
        _mutex = mutex;
        _installerMutex = installerMutex;
    }

    /// <remarks>
    /// The session id joins the shape so a shared account gets separate instance names.
    /// </remarks>
    public static string DefaultName()
    {
        // The user and the session id, hashed so the name carries neither in the clear.
        var actor = $"{Environment.UserDomainName}\\{Environment.UserName}";
        var session = System.Diagnostics.Process.GetCurrentProcess().SessionId;
        // 16 hex characters, the first 8 bytes of the hash, so the same user in the same session
        // always gets the same name.
        var token = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(actor + "|" + session))).Substring(0, 16);
        return "PayoneGwHelper-" + token;
    }

    /// <summary>
    /// The file in the state directory that records the pipe address.
    /// </summary>
    private static string NonceFile(string stateDir, string name) => Path.Combine(stateDir, name + ".pipe");

    /// <returns>The instance, or null when another instance owns the name.</returns>
    public static SingleInstance? TryAcquire(string name, string stateDir, bool installerMutex = false)
    {
        // Local\, not Global\: the helper is per-user, so the instance is too.
        var mutex = new Mutex(true, "Local\\" + name, out var owner);
        // The mutex is requested as initially owned, so owner false means another process already
        // holds the name.
        if (!owner)
        {
            mutex.Dispose();
            return null;
        }
        // Twelve random bytes: the pipe name cannot be guessed by enumerating it.
        var pipe = name + "-" + Convert.ToHexString(RandomNumberGenerator.GetBytes(12));
        // The pipe name is the instance name, '-', then 24 hex characters. With the 31-character
        // name from DefaultName that makes 56, under the 100 that TrySend allows.
        var nonce = NonceFile(stateDir, name);
        try
        {
            Directory.CreateDirectory(stateDir);
            // The file is overwritten on each start, so a sender reads the newest pipe name.
            File.WriteAllText(nonce, pipe, new UTF8Encoding(false));
        }
        catch
        {
            // The mutex is released before rethrowing, so a later launch can still become the
            // instance.
            try { mutex.ReleaseMutex(); } catch (ApplicationException) { }
            mutex.Dispose();
            throw;
        }
        // Held only on request, so an installer can see that the helper is running.
        // Failing to create it must never block launching the helper.
        Mutex? shield = null;
        if (installerMutex)
        {
            // Not initially owned: only the existence of the name tells an installer a helper is
            // running.
            try { shield = new Mutex(false, "Local\\" + InstallerMutexName); }
            catch (Exception) { shield = null; }
        }
        return new SingleInstance(name, pipe, nonce, mutex, shield);
    }

    /// <summary>
    /// Runs the handler for each URL a later launch sends, until <paramref name="ct"/> is set.
    /// Each connection is closed after its one URL; the pipe does not survive a failed accept, it is
    /// re-created, so one bad client cannot end the channel.
    /// </summary>
    public async Task ServeAsync(Action<string> onUrl, CancellationToken ct, Action<Exception>? onError = null)
    {
        // One server instance at a time. The using disposes each pipe at the end of its pass, and
        // the next pass creates a fresh one.
        while (!ct.IsCancellationRequested)
        {
            // CurrentUserOnly: only the same user can connect.
            using var server = new NamedPipeServerStream(PipeName, PipeDirection.In, 1,
                PipeTransmissionMode.Byte, PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous);
            try
            {
                await server.WaitForConnectionAsync(ct).ConfigureAwait(false);
                using var ms = new MemoryStream(256);
                var buf = new byte[256];
                while (true)
                {
                    // With 256-byte reads and a break once past 2048, at most 2304 bytes are ever
                    // buffered.
                    var n = await server.ReadAsync(buf.AsMemory(), ct).ConfigureAwait(false);
                    if (n == 0)
                    {
                        break;
                    }
                    ms.Write(buf, 0, n);
                    // Stop at the cap: the message is never buffered past it, and Decode refuses it.
                    if (ms.Length > InstanceMessage.MaxBytes)
                    {
                        break;
                    }
                }
                var url = InstanceMessage.Decode(ms.ToArray());
                if (url is not null)
                {
                    onUrl(url);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation leaves the loop. Any other error, including one thrown by onUrl, is
                // reported and the next pass serves again.
                throw;
            }
            catch (Exception ex)
            {
                onError?.Invoke(ex);
            }
        }
    }

    /// <summary>
    /// Hands a URL to the already-running helper. False only if nothing answered — the second
    /// launch must still end, so a failure here is a line in its log, not a dialog.
    /// </summary>
    public static bool TrySend(string name, string stateDir, string url, TimeSpan timeout)
    {
        try
        {
            var f = NonceFile(stateDir, name);
            // A recorded name that is not this instance's own pipe is refused rather than opened.
            var pipeName = File.ReadAllText(f, Encoding.UTF8).Trim();
            if (!pipeName.StartsWith(name + "-", StringComparison.Ordinal) || pipeName.Length > 100)
            {
                return false; // malformed or unrelated: it is not opened
            }
            using var client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out, PipeOptions.CurrentUserOnly);
            // The timeout is truncated to whole milliseconds. Expiry throws TimeoutException,
            // which is caught below.
            client.Connect((int)timeout.TotalMilliseconds);
            var bytes = InstanceMessage.Encode(url);
            client.Write(bytes, 0, bytes.Length);
            client.Flush();
            return true;
        }
        catch (Exception ex) when (ex is IOException or TimeoutException or UnauthorizedAccessException or ArgumentException)
        {
            // No helper running, or one that already went away. Logging is the caller's job.
            return false;
        }
    }

    public void Dispose()
    {
        // A second Dispose returns at once, so the file check and the mutex release run only once.
        if (Interlocked.Exchange(ref _disposed, 1) != 0)
        {
            return; // release-and-remove is single-shot, mirroring Mutex/Stream disposal
        }
        try
        {
            // Only our own file, and only while it still names us. Deleting another instance's
            // address would strand a running helper, so a file that has moved on is left alone.
            if (File.Exists(_nonceFile) && File.ReadAllText(_nonceFile).Trim() == PipeName)
            {
                File.Delete(_nonceFile);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // A stale nonce is harmless: a client checks that it can still connect.
        }
        // ReleaseMutex throws ApplicationException when the calling thread does not own the mutex.
        // The mutex is still disposed after that.
        try { _mutex.ReleaseMutex(); } catch (ApplicationException) { }
        _mutex.Dispose();
        _installerMutex?.Dispose();
    }
}
