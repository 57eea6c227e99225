using System.Text;
using System.Text.RegularExpressions;
using VelneMex.Helper.Core;

namespace VelneMex.Helper.Client;

/// <summary>
/// Plain, human readable log.
/// </summary>
public interface IHelperLog
{
    void Info(string message);

    void Warn(string message, Exception? ex = null);
}

public sealed class NullHelperLog : IHelperLog
{
    public static readonly NullHelperLog Instance = new();

    public void Info(string message) { }

    public void Warn(string message, Exception? ex = null) { }
}

/// <summary>
/// The helper log. It is read by people, so it must never hold a launch URL, a token or a password
/// — those are scrubbed here, not trusted to the caller.
/// </summary>
public sealed class RollingLog : IHelperLog
{
    public const long MaxBytes = 256 * 1024;

    private readonly string _path;
    private readonly object _gate = new();

    public RollingLog(string path)
    {
        _path = path;
    }

    public void Info(string message) => Write("정보", message, null);

    public void Warn(string message, Exception? ex = null) => Write("경고", message, ex);

    private void Write(string level, string message, Exception? ex)
    {
        // Local time, in a fixed format, so lines sort in the order they were written and read the
        // same on every machine.
        var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{level}] {message}";
        if (ex is not null)
        {
            line += $" ({ex.GetType().Name}: {ex.Message})";
        }
        // Scrubbing runs after the exception text is joined on, so a URL or token inside an
        // exception message is hidden too. CR and LF become spaces, so one entry is always exactly
        // one line and message text can never start a line of its own.
        line = Scrub(line.Replace('\r', ' ').Replace('\n', ' '));

        lock (_gate)
        {
            try
            {
                var dir = Path.GetDirectoryName(_path);
                if (!string.IsNullOrEmpty(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                var info = new FileInfo(_path);
                // Past 256 KiB the file moves to its ".1" name and replaces the previous one
                // there, so at most two files are kept, e.g. helper.log and helper.1.log.
                if (info.Exists && info.Length > MaxBytes)
                {
                    var rolled = Path.Combine(dir ?? "", Path.GetFileNameWithoutExtension(_path) + ".1" + Path.GetExtension(_path));
                    File.Move(_path, rolled, overwrite: true);
                }
                File.AppendAllText(_path, line + Environment.NewLine, new UTF8Encoding(false));
            }
            catch (IOException)
            {
                // Logging must never take the helper down.
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }

    private static readonly Regex Launch = new(HelperProtocol.UrlScheme + @":[^\s""']*", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    /// <summary>
    /// Launch URLs are replaced whole first, then each key=value secret keeps its key. For example,
    /// "token=abc&amp;x=1" becomes "token=(숨김)&amp;x=1", because a value stops at '&amp;',
    /// whitespace or a quote.
    /// </summary>
    private static readonly Regex Secret = new(@"(?i)\b(t|token|resume|password|pw|cpw)=[^\s&""']*", RegexOptions.CultureInvariant);

    /// <summary>
    /// Removes a launch URL, its token and a credential before a line is written.
    /// </summary>
    public static string Scrub(string s) => Secret.Replace(Launch.Replace(s, HelperProtocol.UrlScheme + ":(숨김)"), m => m.Groups[1].Value + "=(숨김)");
}
