using VelneMex.Helper.Core;

namespace VelneMex.Helper.Client;

/// <summary>
/// Thrown when the port refuses a job (busy, missing, access denied).
/// </summary>
public sealed class PrinterPortException : Exception
{
    public PrinterPortException(string message, Exception? inner = null)
        : base(message, inner)
    {
    }
}

/// <summary>
/// Holds a COM port for one print job.
///
/// The port is owned by the helper and never chosen by the web:
/// the port and baud come from the settings the installer wrote, and the bytes are the already
/// <see cref="PrintMessage.Ops">validated</see> ESC/POS ops. Writes to the port are serialized,
/// so two concurrent jobs cannot interleave, and a printer that stops accepting bytes times out
/// so one printer cannot wedge the helper. A job the port rejects is not waited for at all.
/// </summary>
public sealed class PrintService
{
    /// <summary>
    /// Both how many job ids are remembered and the longest job id accepted.
    /// </summary>
    private const int RememberJobs = 100;

    private readonly IPrinterPort _port;
    private readonly Func<PrinterSettings> _settings;
    private readonly IHelperLog _log;
    private readonly SemaphoreSlim _one = new(1, 1);
    private readonly object _gate = new();
    private readonly Dictionary<string, Task<PrintedMessage>> _jobs = new();
    private readonly Queue<string> _order = new();

    /// <summary>
    /// Longest one job's reply may wait. A print is normally under a second; the generous
    /// limit covers a slow cut, and expiry turns "the printer stopped accepting bytes" into a
    /// reply. Jobs behind it still wait for the port until the port's own write gives up.
    /// </summary>
    public TimeSpan WriteTimeout { get; init; } = TimeSpan.FromSeconds(15);

    public PrintService(IPrinterPort port, Func<PrinterSettings> settings, IHelperLog? log = null)
    {
        _port = port;
        _settings = settings;
        _log = log ?? NullHelperLog.Instance;
    }

    public Task<PrintedMessage> PrintAsync(PrintMessage m)
        => Once(m.JobId, () => RunAsync(m.JobId, "출력", needEnabled: true, () => EscPos.Build(m.Ops)));

    public Task<PrintedMessage> DrawerAsync(DrawerMessage m)
        => Once(m.JobId, () => RunAsync(m.JobId, "돈통", needEnabled: false, () => EscPos.DrawerOpen));

    /// <summary>
    /// Settings-page test print. Goes straight to the port from the helper; never via the browser.
    /// PrinterEnabled is not required, so a test print is still possible while <c>Enabled</c> is off.
    /// </summary>
    public Task<PrintedMessage> TestPrintAsync(string appVersion)
        => RunAsync("test", "시험 출력", needEnabled: false, () => EscPos.Build(TestOps(appVersion)));

    /// <summary>
    /// Test jobs bypass Once, so each call prints again even though they all share the id "test".
    /// </summary>
    public Task<PrintedMessage> TestDrawerAsync()
        => RunAsync("test", "돈통 시험", needEnabled: false, () => EscPos.DrawerOpen);

    public static List<PrintOp> TestOps(string appVersion) => new()
    {
        PrintOp.Line("PAYONE 보조 프로그램", true, true, false),
        PrintOp.Line("시험 출력", false, true, true),
        PrintOp.Feed(1),
        PrintOp.Line("일시 : " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), false, false, false),
        PrintOp.Line("판   : " + appVersion, false, false, false),
        PrintOp.Line("한글 글자 확인 : 가나다라마바사 0123456789", false, false, false),
        PrintOp.Feed(1),
        PrintOp.Barcode("1234567890"),
        PrintOp.Feed(4),
        PrintOp.Cut(),
    };

    /// <summary>
    /// The same answer for a resent job, and the same port only taken once.
    ///
    /// A link can drop and the web retries, so one job may arrive twice. The retry must get the
    /// original result and print nothing: a second print is two tickets, a second drawer kick is
    /// cash handed out twice. A failure is cached as well — an unplugged
    /// printer should not be retried by accident, and a real retry is the caller's to make with
    /// a new job id.
    /// </summary>
    private Task<PrintedMessage> Once(string jobId, Func<Task<PrintedMessage>> run)
    {
        // An empty id or one longer than 100 characters is refused without printing and is not
        // remembered.
        if (string.IsNullOrEmpty(jobId) || jobId.Length > RememberJobs)
        {
            return Task.FromResult(new PrintedMessage { JobId = jobId ?? "", Ok = false, Error = "일 번호가 틀립니다." });
        }
        lock (_gate)
        {
            if (_jobs.TryGetValue(jobId, out var seen))
            {
                return seen;
            }
            // run() starts inside the lock, so a duplicate arriving at the same moment finds this
            // task instead of starting a second print.
            var task = run();
            _jobs[jobId] = task;
            _order.Enqueue(jobId);
            // Oldest first: once more than 100 ids are held, the earliest is forgotten, and a
            // resend of that id would print again.
            while (_order.Count > RememberJobs)
            {
                _jobs.Remove(_order.Dequeue());
            }
            return task;
        }
    }

    private async Task<PrintedMessage> RunAsync(string jobId, string what, bool needEnabled, Func<byte[]> build)
    {
        // Settings are read for each job, so a changed port or baud applies from the next job on.
        var s = _settings().Sanitized();
        // The drawer and both test jobs pass needEnabled false, so they still run while receipt
        // printing is off.
        if (needEnabled && !s.Enabled)
        {
            return Fail(jobId, "이 PC 의 '영수증 출력 사용'이 꺼져 있습니다.");
        }
        if (s.Port.Length == 0)
        {
            return Fail(jobId, "프린터 포트(COM)가 설정되지 않았습니다.");
        }

        byte[] bytes;
        try
        {
            bytes = build();
        }
        catch (PrintFormatException ex)
        {
            // Defence in depth: Message already checked these on receipt.
            return Fail(jobId, "출력 내용이 맞지 않습니다: " + ex.Message);
        }

        // The port lock is taken only after the bytes are built, so a job that fails formatting
        // never waits behind another.
        await _one.WaitAsync().ConfigureAwait(false);
        Task? write = null;
        try
        {
            // WaitAsync throws TimeoutException after WriteTimeout, but the write itself is not
            // cancelled, so it keeps the port lock until it ends.
            write = Task.Run(() => _port.Write(s.Port, s.Baud, bytes));
            await write.WaitAsync(WriteTimeout).ConfigureAwait(false);
            _log.Info($"{what} 됨 ({s.Port}, {bytes.Length}바이트)");
            return new PrintedMessage { JobId = jobId, Ok = true };
        }
        catch (TimeoutException)
        {
            // The reply does not wait for the OS write; the next job does.
            _log.Warn($"{what} 시간 초과 ({s.Port})");
            return Fail(jobId, $"프린터가 응답하지 않습니다({s.Port}). 일부만 출력됐을 수 있습니다.");
        }
        catch (PrinterPortException ex)
        {
            // Deliberately not waited out. Busy / missing / access-denied ports are an answer.
            _log.Warn($"{what} 실패 ({s.Port}): {ex.Message}");
            return Fail(jobId, ex.Message);
        }
        catch (Exception ex)
        {
            _log.Warn($"{what} 실패 ({s.Port})", ex);
            // The reply names only the port. The exception detail goes to the log, where it is
            // scrubbed.
            return Fail(jobId, $"출력 중 오류가 났습니다: {s.Port}");
        }
        finally
        {
            if (write is null || write.IsCompleted) _one.Release();
            else _ = write.ContinueWith(_ => _one.Release(), TaskScheduler.Default);
        }
    }

    private static PrintedMessage Fail(string jobId, string error) => new() { JobId = jobId, Ok = false, Error = error };
}
