/*
 * Quotes text as a string literal that is valid both as JSON and as JavaScript, so the page can
 * run the JSON it is sent. Quotes, backslashes, control characters and the two line separators
 * that JavaScript would break a line at are escaped; everything else is kept as it is.
 */
using System.Text;

namespace InfoPack.Core;

public static class JsText
{
    /// <summary>Null counts as empty text.</summary>
    public static string Literal(string? text)
    {
        var json = new StringBuilder("\"");
        foreach (char c in text ?? "")
        {
            switch (c)
            {
                case '"': json.Append("\\\""); break;
                case '\\': json.Append("\\\\"); break;
                case '\n': json.Append("\\n"); break;
                case '\r': json.Append("\\r"); break;
                case '\t': json.Append("\\t"); break;
                // U+2028 and U+2029 are legal inside JSON strings but end a line in older scripts.
                case < ' ' or '\u2028' or '\u2029': json.Append("\\u").Append(((int)c).ToString("X4")); break;
                default: json.Append(c); break;
            }
        }
        return json.Append('"').ToString();
    }
}
