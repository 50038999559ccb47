/*
 * Attribute for enum fields that carries a translation key string, as used on SortOption.
 */
using System;

namespace ObdaNix.Attributes;

[AttributeUsage(AttributeTargets.Field)]
public class TranslationKeyAttribute(string translationKey) : Attribute
{
    public string TranslationKey { get; } = translationKey;
}
