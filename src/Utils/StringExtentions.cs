/*
 * String extension methods. The two comparison helpers delegate to ObdaNix.Utils.StringUtil,
 * which wins over the Vintagestory type of the same name because members of the enclosing
 * namespace are found before using directives. Repeat concatenates copies of a string.
 */
using System.Text;
using Vintagestory.API.Util;

namespace ObdaNix.Utils;

/// <summary>
/// Extentions for strings. Mostly for conventient access.
/// </summary>
public static class StringExtentions
{
    /// <summary>
    /// Tries to find an occurence of a search-string in a source string. Leaving out all whitespaces and ignoring upper-case and lower-case letters.
    /// </summary>
    /// <param name="text">The source/haystack string</param>
    /// <param name="containedString">The search-string</param>
    /// <returns>True if the search-string was found, else False</returns>
    public static bool ContainsIgnoreCaseAndWhitespace(this string text, string containedString) =>
        StringUtil.ContainsIgnoreCaseAndWhitespace(text, containedString);

    /// <summary>
    /// Compares two strings, while leaving out all whitespaces and ignoring upper-case and lower-case letters.
    /// </summary>
    /// <param name="text">The source/haystack string</param>
    /// <param name="other">The search-string</param>
    /// <returns>True if both strings are identical, else False</returns>
    public static bool CompareIgnoreCaseAndWhitespace(this string text, string other) =>
        StringUtil.CompareIgnoreCaseAndWhitespace(text, other);

    /// <summary>
    /// Repeats a string x-amount of times.
    /// </summary>
    /// <param name="value">The string to copy</param>
    /// <param name="count">The amount of times to copy</param>
    public static string Repeat(this string value, int count)
    {
        // Appends value count times: "ab" with 3 gives "ababab", and a count of zero or less gives
        // an empty string.
        var sb = new StringBuilder();
        for (int i = 0; i < count; i++)
        {
            sb.Append(value);
        }

        return sb.ToString();
    }
}
