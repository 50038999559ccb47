/*
 * Reads attributes placed on enum members and uses a TranslationKeyAttribute to get a localized
 * display name. When no key is set, it logs and falls back to the member name.
 */
using System.Reflection;
using ObdaNix.Attributes;
using Vintagestory.API.Config;

namespace ObdaNix.Utils;

/// <summary>
/// Extesions for the Enum types
/// </summary>
public static class EnumExtentions
{
    /// <summary>
    /// Tries to find the attribute for an enum type
    /// </summary>
    /// <typeparam name="T">The attribute type</typeparam>
    /// <param name="value">The enum type</param>
    /// <returns>The custom attribute or null</returns>
    public static T? GetAttribute<T>(this Enum value) where T : Attribute
    {
        // The field is looked up by the value's ToString name. A value that is not exactly one
        // named member, such as a flags combination or an undefined number, finds no field and
        // yields null.
        var fieldValue = value.GetType().GetField(value.ToString());
        return fieldValue?.GetCustomAttribute<T>(false);
    }

    /// <summary>
    /// Tries to find the translation of an enum type
    /// </summary>
    /// <param name="value">The enum type</param>
    /// <returns>The translated value or the name of the enum type</returns>
    public static string GetTranslation(this Enum value)
    {
        var attribute = value.GetAttribute<TranslationKeyAttribute>();
        if (attribute == null || string.IsNullOrEmpty(attribute.TranslationKey))
        {
            ObdaNixModSystem.Log($"No translation key found for {value.GetType().Name}.{value}, falling back to member name.");
            return value.ToString();
        }

        // Lang.Get resolves the key for the client's current language.
        return Lang.Get(attribute.TranslationKey);
    }
}
