/*
 * Compares strings after normalizing them to lower-case letters and digits only, for loose
 * equality and substring tests.
 */
using System.Text.RegularExpressions;

namespace ObdaNix.Utils;

public static class StringUtil
{
    /// <summary>
    /// Compares two strings, while leaving out all whitespaces and ignoring upper-case and lower-case letters.
    /// </summary>
    /// <param name="left">The first string</param>
    /// <param name="right">The second string</param>
    /// <returns>True if both strings are identical, else False</returns>
    public static bool CompareIgnoreCaseAndWhitespace(string? left, string? right)
    {
        // Both sides are normalized, so "Iron Ore" and "iron-ore" compare equal, and null equals
        // any string with no letters or digits.
        var cleanLeft = NormalizeStringForCompare(left);
        var cleanRight = NormalizeStringForCompare(right);
        return cleanLeft == cleanRight;
    }

    /// <summary>
    /// Tries to find an occurence of a search-string in a source string. Leaving out all whitespaces and ignoring upper-case and lower-case letters.
    /// </summary>
    /// <param name="text">The source/haystack string</param>
    /// <param name="containedString">The search-string</param>
    /// <returns>True if the search-string was found, else False</returns>
    public static bool ContainsIgnoreCaseAndWhitespace(string? text, string? containedString)
    {
        var cleanText = NormalizeStringForCompare(text);
        var cleanContainedString = NormalizeStringForCompare(containedString);
        // When the search string normalizes to nothing, because it is null or has no letters or
        // digits, it is contained in every text.
        return cleanText.Contains(cleanContainedString);
    }

    /// <summary>
    /// Normalize a string by ignoring upper-case and lower-case letters and all whitespaces.
    /// </summary>
    /// <param name="text">The string to normalize</param>
    /// <returns>The normalized string</returns>
    public static string NormalizeStringForCompare(string? text)
    {
        if (text is null)
        {
            return "";
        }

        // The pattern removes every character that is not a Unicode letter or number, so
        // punctuation goes as well as whitespace. ToLower then uses the current culture.
        return Regex.Replace(text, @"[^\p{L}\p{N}]", "").ToLower();
    }
}
