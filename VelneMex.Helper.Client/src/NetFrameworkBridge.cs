#if NETFRAMEWORK
using System.IO.Pipes;

namespace VelneMex.Helper.Client;

/// <summary>
/// What net48 (the tray's framework) lacks and Polyfill does not bring, under the names the files
/// call, so the call sites stay as they are written for net10.0.
/// </summary>
public static class NetFrameworkBridge
{
    extension(Task)
    {
        /// <summary>A delay measured on the given clock (Microsoft.Bcl.TimeProvider).</summary>
        public static Task Delay(TimeSpan delay, TimeProvider time, CancellationToken ct) => time.Delay(delay, ct);
    }

    extension<T>(Task<T> task)
    {
        public bool IsCompletedSuccessfully => task.Status == TaskStatus.RanToCompletion;
    }

    extension(PipeOptions)
    {
        /// <summary>
        /// .NET Framework has no such flag and refuses unknown ones; there a pipe's default ACL
        /// already lets only its owner (and the system and administrators) write to it.
        /// </summary>
        public static PipeOptions CurrentUserOnly => PipeOptions.None;
    }
}
#endif
