/*
 * Tests the single-instance handoff, the launch-message framing between instances, and the rolling
 * log. The handoff test holds a lock in a temporary directory, serves it, and sends a launch
 * address from a would-be second copy. It then checks that disposing removes the pipe file and
 * makes later sends fail. The log tests read the written file back to check redaction, one line
 * per entry, and rollover.
 */
using System.Text;
using VelneMex.Helper.Client;
using VelneMex.Helper.Core;

namespace VelneMex.Helper.Tests;

public class SingleInstanceTests
{
    [Fact]
    public async Task SecondLaunchHandsItsAddressToTheRunningCopy()
    {
        using var dir = new TempDir();
        // A random name keeps test runs from meeting each other's lock or pipe.
        var name = "VelneMexTest-" + Guid.NewGuid().ToString("N")[..8];
        var url = HelperProtocol.LaunchUrl("tok", "http://127.0.0.1:5080");
        var first = SingleInstance.TryAcquire(name, dir.Path)!;
        Assert.NotNull(first);
        // While the first copy holds the name, a second acquire returns null.
        Assert.Null(SingleInstance.TryAcquire(name, dir.Path));

        var got = new TaskCompletionSource<string>();
        using var stop = new CancellationTokenSource();
        var serving = first.ServeAsync(u => got.TrySetResult(u), stop.Token);
        Assert.True(SingleInstance.TrySend(name, dir.Path, url, TimeSpan.FromSeconds(5)));

        Assert.Equal(url, await got.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        stop.Cancel();
        // The continuation swallows the cancellation fault, so the test only waits for serving to
        // stop.
        await serving.ContinueWith(_ => { });
        var pipeFile = Path.Combine(dir.Path, name + ".pipe");
        Assert.True(File.Exists(pipeFile));
        first.Dispose();
        Assert.False(File.Exists(pipeFile));
        // With the holder gone, a send fails within its short timeout.
        Assert.False(SingleInstance.TrySend(name, dir.Path, url, TimeSpan.FromMilliseconds(200)));
    }

    /// <summary>
    /// Refused: a foreign scheme, a missing header, a second line after the address, and an empty
    /// address.
    /// </summary>
    [Theory]
    [InlineData("PGW1\nother-gw://launch?t=1")]
    [InlineData("telbenex-gw://launch?t=1")]
    [InlineData("PGW1\ntelbenex-gw://launch?t=1\r\nx")]
    [InlineData("PGW1\n")]
    public void DecodeRefusesWhatIsNotOneLaunchAddress(string message) =>
        Assert.Null(InstanceMessage.Decode(Encoding.UTF8.GetBytes(message)));

    [Fact]
    public void DecodeTakesItsOwnSchemeUpToMaxBytes()
    {
        // The 23-character prefix plus MaxBytes − 28 makes the address MaxBytes − 5 bytes. With
        // the five-byte header seen above, the message is exactly MaxBytes. The scheme also
        // matches in upper case.
        var url = "TELBENEX-GW://launch?t=" + new string('a', InstanceMessage.MaxBytes - 28);
        Assert.Equal(url, InstanceMessage.Decode(InstanceMessage.Encode(url)));
        Assert.Null(InstanceMessage.Decode(Encoding.UTF8.GetBytes(InstanceMessage.Header + url + "a")));
        Assert.Throws<ArgumentException>(() => InstanceMessage.Encode(url + "a"));
    }
}

public class RollingLogTests
{
    [Fact]
    public void SecretsAndLaunchAddressesAreHiddenOneLinePerEntry()
    {
        using var dir = new TempDir();
        var log = new RollingLog(dir.File("helper.log"));

        log.Info("켜기 " + HelperProtocol.LaunchUrl("SECRET1", "https://gw.example.com") + " 받음");
        // The CRLF inside the message must not split the entry. The exception text is redacted as
        // well.
        log.Warn("연결\r\n실패 token=SECRET2&x=1", new IOException("password=SECRET3 resume=SECRET4"));

        var lines = File.ReadAllLines(dir.File("helper.log"));
        Assert.Equal(2, lines.Length);
        Assert.DoesNotContain("SECRET", string.Join("\n", lines));
        Assert.DoesNotContain("gw.example.com", lines[0]);
        Assert.EndsWith("[정보] 켜기 telbenex-gw:(숨김) 받음", lines[0]);
        Assert.Contains("token=(숨김)&x=1", lines[1]);
        Assert.Contains("password=(숨김) resume=(숨김)", lines[1]);
    }

    [Fact]
    public void LogRollsToItsOneNamePast256KiB()
    {
        using var dir = new TempDir();
        // The existing log is one byte over MaxBytes, so the next write rolls it.
        var path = dir.File("helper.log", new string('x', (int)RollingLog.MaxBytes + 1));
        dir.File("helper.1.log", "older");

        new RollingLog(path).Info("새 줄");

        // The old log replaces helper.1.log, and the "older" contents are gone.
        Assert.Equal(RollingLog.MaxBytes + 1, new FileInfo(dir.File("helper.1.log")).Length);
        Assert.Single(File.ReadAllLines(path));
    }
}
