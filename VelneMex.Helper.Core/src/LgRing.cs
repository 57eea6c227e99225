namespace VelneMex.Helper.Core;

/// <summary>
/// 전화 한 줄에서 전화번호만 꺼낸다.
/// </summary>
public static class LgRing
{
    /// <param name="ringEvent">
    /// 포트에서 읽은 한 줄.
    /// </param>
    /// <returns>전화번호. 없으면 null</returns>
    public static string? Caller(string ringEvent)
    {
        if (string.IsNullOrEmpty(ringEvent) || ringEvent.Length > 2000) return null;
        string[] c = ringEvent.Split('|');
        string? n = null;
        // Only a 9-field line whose field 1 value is "0" (number from field 7) or an 8-field line
        // whose field 2 value is "0" (number from field 6) yields a number.
        if (c.Length == 9 && ValueAfterColon(c[1]) == "0") n = ValueAfterColon(c[7]);
        else if (c.Length == 8 && ValueAfterColon(c[2]) == "0") n = ValueAfterColon(c[6]);
        return Clean(n);
    }

    /// <summary>
    /// 전화번호로 볼 수 있는 모양인가?
    /// </summary>
    public static string? Clean(string? caller)
    {
        if (caller is null) return null;
        caller = caller.Trim();
        if (caller.Length < 3 || caller.Length > 20) return null;
        foreach (char c in caller)
            if (!char.IsAsciiDigit(c) && c != '-') return null;
        // Dashes pass but don't count, so "--12" is rejected.
        return caller.Count(char.IsAsciiDigit) < 3 ? null : caller;
    }

    internal static string? ValueAfterColon(string s)
    {
        int i = s.IndexOf(':');
        return i < 0 ? null : s[(i + 1)..];
    }
}
