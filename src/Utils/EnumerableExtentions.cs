/*
 * Joins a sequence's elements into one string with a separator that defaults to a comma and a
 * space. The IEnumerable overload materializes the items and hands them to the List overload.
 */
namespace ObdaNix.Utils;

/// <summary>
/// Extensions for IEnumerable objects (like collection lists, etc.)
/// </summary>
public static class EnumerableExtentions
{
    /// <summary>
    /// Converts a list of objects to a single comma-separated string
    /// </summary>
    /// <param name="source">The list of objects to join</param>
    /// <param name="separator">The separator to use between objects, default ", "</param>
    /// <returns>A comma-separated string</returns>
    public static string ToJoinedString<T>(this List<T> source, string separator = ", ")
    {
        // string.Join calls ToString on each element. An empty list gives an empty string, and
        // null elements add nothing between the separators.
        return string.Join(separator, source);
    }

    /// <summary>
    /// Converts an enumerable collection to a single comma-separated string
    /// </summary>
    /// <param name="source">The list of objects to join</param>
    /// <param name="separator">The separator to use between objects, default ", "</param>
    /// <returns>A comma-separated string</returns>
    public static string ToJoinedString<TResult>(this IEnumerable<TResult> source, string separator = ", ")
    {
        // For a List argument the List overload is the better match, so this call does not recurse
        // into itself.
        return source.ToList().ToJoinedString(separator);
    }
}
