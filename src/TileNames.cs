using System.Text;
using System.Text.RegularExpressions;

namespace GameModel;

/// <summary>
/// Display names for the shorthand tile codes the engine emits ("5m", "0p",
/// "7z"). A '0' in place of the number denotes a red five.
/// </summary>
public static class TileNames
{
    private static readonly string[] Honors =
    {
        "East", "South", "West", "North", "White Dragon", "Green Dragon", "Red Dragon"
    };

    private static readonly Regex Token = new("[0-9][mpsz]", RegexOptions.Compiled);

    /// <summary>"5m" -> "Characters 5"; "0s" -> "Red Bamboo 5"; "7z" -> "Red Dragon".</summary>
    public static string ToDisplay(string notation)
    {
        // Anything that is not a recognised two-character code comes back unchanged instead of
        // throwing.
        if (notation.Length != 2) return notation;
        char number = notation[0], suit = notation[1];

        if (suit == 'z')
            return number is >= '1' and <= '7' ? Honors[number - '1'] : notation;

        string? family = suit switch { 'm' => "Characters", 'p' => "Dots", 's' => "Bamboo", _ => null };
        if (family is null || number < '0' || number > '9') return notation;
        // Red fives are named by suit, so "0p" gives "Red Dots 5".
        return number == '0' ? $"Red {family} 5" : $"{family} {number}";
    }

    /// <summary>Replaces tile codes in text, joining adjacent codes with commas: "5m0p" -> "Characters 5, Red Dots 5".</summary>
    public static string Humanize(string text)
    {
        // Null or empty text is returned as it is.
        if (string.IsNullOrEmpty(text)) return text;
        var sb = new StringBuilder(text.Length * 2);
        int last = 0;
        // Set to true after each code and reset by any text between codes, so a comma goes only
        // between codes that touch. Example: "5m0p x1z" gives "Characters 5, Red Dots 5 xEast".
        bool afterCode = false;
        foreach (Match m in Token.Matches(text))
        {
            if (m.Index > last)
            {
                sb.Append(text, last, m.Index - last);
                afterCode = false;
            }
            if (afterCode) sb.Append(", ");
            sb.Append(ToDisplay(m.Value));
            last = m.Index + m.Length;
            afterCode = true;
        }
        // Appends any text after the last match, or the whole string when nothing matched.
        sb.Append(text, last, text.Length - last);
        return sb.ToString();
    }
}
