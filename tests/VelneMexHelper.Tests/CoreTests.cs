/*
 * Unit tests for the receipt-printer byte builder, the ring-event caller parser and the
 * launch-address and message protocol. Each test checks exact output on good input, and a null
 * result or PrintFormatException on malformed input. Protocol tests round-trip values through
 * their own builders and parsers.
 */
using System.Text;
using VelneMex.Helper.Core;

namespace VelneMex.Helper.Tests;

public class EscPosTests
{
    [Fact]
    public void StyledHangulLineIsWrappedInItsStylesThenFeedAndCut()
    {
        // The style commands go on before the text and come off after it in reverse order, each
        // reset to 0, before the two feeds and the cut.
        var bytes = EscPos.Build([PrintOp.Line("가나", bold: true, center: true, big: true), PrintOp.Feed(2), PrintOp.Cut()]);

        byte[] expected = [0x1B, 0x61, 1, 0x1B, 0x45, 1, 0x1D, 0x21, 0x11, .. EscPos.Cp949.GetBytes("가나"), 0x0A,
            0x1D, 0x21, 0x00, 0x1B, 0x45, 0x00, 0x1B, 0x61, 0x00, 0x0A, 0x0A, 0x1B, 0x69, 0x0A];
        Assert.Equal(expected, bytes);
        // The expected array is built with this same encoding, so this line checks on its own what
        // it yields for one syllable.
        Assert.Equal([0xB0, 0xA1], EscPos.Cp949.GetBytes("가"));
    }

    /// <summary>
    /// Each case breaks one rule: an empty job, an unknown op, a control character in text, a zero
    /// feed, a line one over MaxLineChars, 31 lines of 1000 characters, or one op past MaxOps.
    /// </summary>
    public static TheoryData<PrintOp[]> BadJobs => new()
    {
        { [] },
        { [new PrintOp { Op = "beep" }] },
        { [PrintOp.Line("a\u0007b")] },
        { [PrintOp.Feed(0)] },
        { [PrintOp.Line(new string('x', EscPos.MaxLineChars + 1))] },
        { Enumerable.Repeat(PrintOp.Line(new string('x', 1000)), 31).ToArray() },
        { Enumerable.Repeat(PrintOp.Cut(), EscPos.MaxOps + 1).ToArray() },
    };

    [Theory, MemberData(nameof(BadJobs))]
    public void AnyBadOpRefusesTheWholeJob(PrintOp[] ops) =>
        Assert.Throws<PrintFormatException>(() => EscPos.Build(ops));

    [Fact]
    public void SafeLinesDropControlCharactersAndEndALineAtEachLineBreak()
    {
        // The tab becomes a space; CRLF, a lone CR and LF each end a line; BEL, U+0085, U+009F,
        // DEL and ESC are dropped.
        const string text = "가\t나\u0007\r\nb\u0085\rc\u009F\u007F\nd\u001B";

        Assert.Equal(["가 나", "b", "c", "d"], EscPos.SafeLines(text));
        Assert.Equal("가 나 b c d", EscPos.SafeLine(text));
        Assert.Equal([""], EscPos.SafeLines(null));
    }

    [Fact]
    public void Code128PacksEvenDigitsAsCodeCAndTheRestAsCodeB()
    {
        // The four digits go as the byte values 12 and 34 after the set-C selector, and the length
        // byte 4 counts the two selector bytes plus the data.
        Assert.Equal([0x1D, 0x6B, 0x49, 4, 0x7B, (byte)'C', 12, 34], EscPos.Code128("1234"));
        // Three digits are an odd count, so they go as set-B characters: 2 selector bytes plus 3
        // gives length 5.
        Assert.Equal([0x1D, 0x6B, 0x49, 5, 0x7B, (byte)'B', (byte)'1', (byte)'2', (byte)'3'], EscPos.Code128("123"));
        // Refused: a '{', which is the same byte that opens each set selector, and empty data.
        Assert.Throws<PrintFormatException>(() => EscPos.Code128("A{B"));
        Assert.Throws<PrintFormatException>(() => EscPos.Code128(""));
    }
}

public class LgRingTests
{
    /// <summary>
    /// A caller is returned only when ISDIAL is 0 and RECHANNEL is present; field order may vary
    /// and ATXFER may be missing. A letter or leading hyphens in CALLERID give null.
    /// </summary>
    [Theory]
    [InlineData("RINGEVENT|ISDIAL:0|CHANNEL:SIP/a|RECHANNEL:SIP/b|INEXTEN:100|AGENT:0|ATXFER:|CALLERID:010-1234-5678|UNIQUEID:1", "010-1234-5678")]
    [InlineData("RINGEVENT|CHANNEL:SIP/a|ISDIAL:0|RECHANNEL:SIP/b|INEXTEN:100|AGENT:0|CALLERID:0212345678|UNIQUEID:1", "0212345678")]
    [InlineData("RINGEVENT|ISDIAL:1|CHANNEL:SIP/a|RECHANNEL:SIP/b|INEXTEN:100|AGENT:0|ATXFER:|CALLERID:0212345678|UNIQUEID:1", null)]
    [InlineData("RINGEVENT|ISDIAL:0|CHANNEL:SIP/a|INEXTEN:100|CALLERID:0212345678|UNIQUEID:1", null)]
    [InlineData("RINGEVENT|ISDIAL:0|CHANNEL:SIP/a|RECHANNEL:SIP/b|INEXTEN:100|AGENT:0|ATXFER:|CALLERID:02-12a|UNIQUEID:1", null)]
    [InlineData("RINGEVENT|ISDIAL:0|CHANNEL:SIP/a|RECHANNEL:SIP/b|INEXTEN:100|AGENT:0|ATXFER:|CALLERID:--12|UNIQUEID:1", null)]
    public void CallerComesOnlyFromAnIncomingLineOfAKnownShape(string line, string? expected) =>
        Assert.Equal(expected, LgRing.Caller(line));
}

public class HelperProtocolTests
{
    [Fact]
    public void LaunchUrlParsesBackToTokenAndOrigin()
    {
        // The token holds & and =, and the origin has a trailing slash, so the round trip checks
        // query escaping and that the slash is dropped.
        var url = HelperProtocol.LaunchUrl("a&b=c", "http://127.0.0.1:5080/");

        Assert.StartsWith("telbenex-gw://launch?", url);
        Assert.Equal(("a&b=c", "http://127.0.0.1:5080"), HelperProtocol.ParseLaunchUrl(url));
    }

    /// <summary>
    /// Refused in turn: another scheme, a host other than launch, an ftp origin, an origin with a
    /// path, and a missing token.
    /// </summary>
    [Theory]
    [InlineData("other-gw://launch?t=abc&s=https%3A%2F%2Fgw.example.com")]
    [InlineData("telbenex-gw://open?t=abc&s=https%3A%2F%2Fgw.example.com")]
    [InlineData("telbenex-gw://launch?t=abc&s=ftp%3A%2F%2Fgw.example.com")]
    [InlineData("telbenex-gw://launch?t=abc&s=https%3A%2F%2Fgw.example.com%2Fapp")]
    [InlineData("telbenex-gw://launch?s=https%3A%2F%2Fgw.example.com")]
    public void OtherLaunchAddressesAreRefused(string url) => Assert.Null(HelperProtocol.ParseLaunchUrl(url));

    [Fact]
    public void TooLongATokenIsRefused() =>
        Assert.Null(HelperProtocol.ParseLaunchUrl(HelperProtocol.LaunchUrl(new string('t', 101), "https://gw.example.com")));

    [Fact]
    public void MessageCarriesItsTypeAndParsesBackToItsClass()
    {
        var json = HelperProtocol.Serialize(new PrintedMessage { JobId = "j1", Ok = true });

        // type is written first, then the camelCase properties.
        Assert.Equal("""{"type":"printed","jobId":"j1","ok":true}""", json);
        var back = Assert.IsType<PrintedMessage>(HelperProtocol.Parse(json));
        Assert.Equal("j1", back.JobId);
        Assert.IsType<PrintMessage>(HelperProtocol.Parse("""{"type":"print","jobId":"p","ops":[{"op":"cut"}]}"""));
    }

    [Theory]
    [InlineData("")]
    [InlineData("""{"type":"launch-missiles"}""")]
    [InlineData("""{"jobId":"no type"}""")]
    public void UnreadableInputParsesToNull(string text) => Assert.Null(HelperProtocol.Parse(text));

    /// <summary>
    /// 50,000 Hangul characters take about 150,000 UTF-8 bytes.
    /// </summary>
    [Fact]
    public void OversizedInputParsesToNull() =>
        Assert.Null(HelperProtocol.Parse("""{"type":"ping","x":" """ + new string('가', 50_000) + "\"}"));
}
