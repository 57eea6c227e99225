using System.Text.RegularExpressions;

namespace VelneMex.Helper.Client;

/// <summary>
/// 프린터 설정(자동 출력). 프린터는 COM(시리얼) 포트로 연결한다.
/// </summary>
public sealed class PrinterSettings
{
    /// <summary>자동 출력 사용 여부. 켜져 있어도 포트가 비어 있으면 출력하지 않는다.</summary>
    public bool Enabled { get; set; }

    /// <summary>연결 포트(예: "COM3"). 비우면 자동 출력 비활성.</summary>
    public string Port { get; set; } = "";

    /// <summary>전송 속도(bps). 장비 매뉴얼의 기본값에 맞춘다(예: 9600, 19200, 115200).</summary>
    public int Baud { get; set; } = 9600;

    /// <summary>선택할 수 있는 보레이트.</summary>
    public static readonly int[] Bauds = { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };

    /// <summary>
    /// Accepts COM1 to COM999 with no leading zero, so COM0 and COM01 fail. It is case-sensitive,
    /// so callers upper-case the name first.
    /// </summary>
    private static readonly Regex PortRx = new("^COM[1-9][0-9]{0,2}$", RegexOptions.CultureInvariant);

    /// <summary>포트 이름이 형식에 맞는지(COM 숫자).</summary>
    public static bool IsValidPort(string p) => p is not null && PortRx.IsMatch(p);

    /// <summary>디스크에서 읽은 값을 허용된 범위로 되돌린다(손으로 고친 파일도 막는다).</summary>
    public PrinterSettings Sanitized() => new()
    {
        Enabled = Enabled,
        Port = IsValidPort(Port?.Trim().ToUpperInvariant()) ? Port!.Trim().ToUpperInvariant() : "",
        Baud = Array.IndexOf(Bauds, Baud) >= 0 ? Baud : 9600,
    };

    /// <summary>
    /// Unlike Sanitized, copies the values unchecked.
    /// </summary>
    public PrinterSettings Copy() => new()
    {
        Enabled = Enabled,
        Port = Port,
        Baud = Baud,
    };
}
