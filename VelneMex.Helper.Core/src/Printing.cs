/*
 * Turns a list of print operations into ESC/POS bytes in code page 949, and cleans text for
 * display. PrintOp holds one operation. EscPos.Build walks the list once, checking each operation
 * against the Max limits and writing its bytes as it goes, and passes barcode operations to
 * Code128. Any bad operation throws PrintFormatException, so a caller gets either the whole byte
 * array or nothing. SafeLines and SafeLine strip control characters from any text for showing on
 * screen.
 */
using System.Text;

namespace VelneMex.Helper.Core;

/// <summary>
/// 영수증출력기 한 줄.
/// </summary>
public sealed class PrintOp
{
    /// <summary>text·feed·cut·barcode</summary>
    public string Op { get; set; } = "";
    public string? Text { get; set; }
    public bool? Bold { get; set; }
    /// <summary>center만 받는다</summary>
    public string? Align { get; set; }
    /// <summary>글자 크기 두 배</summary>
    public bool? Big { get; set; }
    public int? Lines { get; set; }
    public string? Data { get; set; }

    /// <summary>
    /// Flags that are false become null, not false, so with null-skipping JSON options a plain line
    /// carries only op and text. Build treats null and false alike.
    /// </summary>
    public static PrintOp Line(string text, bool bold = false, bool center = false, bool big = false)
        => new() { Op = "text", Text = text, Bold = bold ? true : null, Align = center ? "center" : null, Big = big ? true : null };
    public static PrintOp Feed(int lines = 1) => new() { Op = "feed", Lines = lines };
    public static PrintOp Cut() => new() { Op = "cut" };
    public static PrintOp Barcode(string data) => new() { Op = "barcode", Data = data };
}

public sealed class PrintFormatException(string message) : Exception(message);

/// <summary>
/// 서버에서 받은 출력 배열을 ESC/POS 바이트로 바꾸고, 검토 화면에 보여줄 글을 만든다.
/// </summary>
public static class EscPos
{
    /// <summary>
    /// These limits are checked by Build and Code128: operations per list, characters per text
    /// line, characters summed over all text lines, blank lines per feed, and barcode characters.
    /// </summary>
    public const int MaxOps = 600;
    public const int MaxLineChars = 2000;
    public const int MaxTextChars = 30000;
    public const int MaxFeed = 20;
    public const int MaxBarcode = 40;

    /// <summary>ESC p 0 — 금전함 핀 2.</summary>
    public static readonly byte[] DrawerOpen = [0x1B, 0x3D, 0x03, 0x1B, 0x40, 0x1B, 0x3D, 0x01, 0x1B, 0x70, 0x00, 0x64, 0x78];

    static readonly Encoding Cp949Enc;
    static EscPos()
    {
        // CP949 — 프린터에는 MS949로 보낸다.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        // Code page 949 is not available in .NET Core until the code-pages provider is registered,
        // so the registration must come first.
        Cp949Enc = Encoding.GetEncoding(949);
    }
    public static Encoding Cp949 => Cp949Enc;

    /// <summary>검사하며 ESC/POS로 바꾼다. 한 줄이라도 틀리면 아무것도 내지 않는다.</summary>
    public static byte[] Build(IReadOnlyList<PrintOp> ops)
    {
        if (ops is null || ops.Count == 0) throw new PrintFormatException("출력할 내용이 없습니다.");
        if (ops.Count > MaxOps) throw new PrintFormatException("출력 줄이 너무 많습니다.");

        // This is a running count over all text operations. For example, 15 lines of 2000
        // characters reach exactly 30000, and one more character throws.
        int total = 0;
        var m = new MemoryStream();
        foreach (PrintOp o in ops)
        {
            // A null entry has a null Op and falls to the default case, so it is rejected like an
            // unknown name.
            switch (o?.Op)
            {
                case "text":
                    string t = o.Text ?? "";
                    if (t.Length > MaxLineChars) throw new PrintFormatException("한 줄이 너무 깁니다.");
                    total += t.Length;
                    if (total > MaxTextChars) throw new PrintFormatException("출력 글이 너무 깁니다.");
                    // Rejects C0 controls, DEL and C1 controls, so the text bytes cannot carry
                    // printer commands of their own.
                    foreach (char c in t)
                        if (c < 0x20 || c == 0x7F || (c >= 0x80 && c < 0xA0))
                            throw new PrintFormatException("글자에 제어 문자가 있습니다.");
                    bool bold = o.Bold == true, center = o.Align == "center", big = o.Big == true;
                    // Styles are switched on before the text and off after the line feed, in
                    // reverse order. Each text operation then leaves alignment, emphasis and size
                    // at their defaults for the next one.
                    if (center) m.Write([0x1B, 0x61, 1]);
                    if (bold) m.Write([0x1B, 0x45, 1]);
                    if (big) m.Write([0x1D, 0x21, 0x11]);
                    m.Write(Cp949Enc.GetBytes(t));
                    m.WriteByte(0x0A);
                    if (big) m.Write([0x1D, 0x21, 0x00]);
                    if (bold) m.Write([0x1B, 0x45, 0x00]);
                    if (center) m.Write([0x1B, 0x61, 0x00]);
                    break;
                case "feed":
                    // A missing count means one line, while 0 or 21 throws.
                    int n = o.Lines ?? 1;
                    if (n is < 1 or > MaxFeed) throw new PrintFormatException("빈 줄 수가 틀립니다.");
                    for (int i = 0; i < n; i++) m.WriteByte(0x0A);
                    break;
                case "cut":
                    m.Write([0x1B, 0x69, 0x0A]);
                    break;
                case "barcode":
                    m.Write(Code128(o.Data ?? ""));
                    break;
                default:
                    throw new PrintFormatException("모르는 출력 명령입니다.");
            }
        }
        return m.ToArray();
    }

    /// <summary>
    /// Code128 — HRI 없이, 숫자가 짝수 개면 두 자리 묶음(C)으로.
    /// </summary>
    public static byte[] Code128(string data)
    {
        // The 40-character cap keeps the data, at most 42 bytes with its two-byte code-set prefix,
        // within the single length byte.
        if (data.Length == 0 || data.Length > MaxBarcode) throw new PrintFormatException("바코드 값 길이가 틀립니다.");
        foreach (char c in data)
            if (c < 0x20 || c > 0x7E || c == '{')
                throw new PrintFormatException("바코드에 쓸 수 없는 글자가 있습니다.");
        var d = new List<byte>();
        // Even-length all-digit data packs two digits per byte: "1234" becomes {C, 12, 34.
        // Anything else, such as "123" or "A1", is sent byte by byte in code set B. The '{'
        // character is refused above because these prefixes use it.
        if (data.Length % 2 == 0 && data.All(char.IsAsciiDigit))
        {
            d.Add(0x7B); d.Add((byte)'C');            // {C — CODE C로 시작
            for (int i = 0; i < data.Length; i += 2)
                d.Add((byte)((data[i] - '0') * 10 + (data[i + 1] - '0')));
        }
        else
        {
            d.Add(0x7B); d.Add((byte)'B');
            d.AddRange(Encoding.ASCII.GetBytes(data));
        }
        // The header is the GS k command, then the data length, then the data.
        var r = new byte[4 + d.Count];
        r[0] = 0x1D; r[1] = 0x6B; r[2] = 0x49; r[3] = (byte)d.Count;
        d.CopyTo(r, 4);
        return r;
    }

    /// <summary>검토 화면에 보여줄 줄 — 제어 문자는 없앤다.</summary>
    public static IEnumerable<string> SafeLines(string? s)
    {
        // Line breaks of any style become \n and tabs become spaces before splitting, so
        // "a\r\nb\tc" yields "a" and "b c".
        string t = (s ?? "").Replace("\r\n", "\n").Replace('\r', '\n').Replace('\t', ' ');
        foreach (string line in t.Split('\n'))
        {
            yield return new string(line.Where(c => c >= 0x20 && c != 0x7F && (c < 0x80 || c >= 0xA0)).ToArray());
        }
    }
    public static string SafeLine(string? s) => string.Join(" ", SafeLines(s));
}
