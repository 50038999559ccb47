/*
 * Lists the sort orders for the waypoint icon list, each tagged with a TranslationKeyAttribute
 * naming its obdanix language key.
 */
using ObdaNix.Attributes;

namespace ObdaNix;

public enum SortOption
{
    [TranslationKey("obdanix:waypoint-icons-sort-option-name")]
    NameAsc,

    [TranslationKey("obdanix:waypoint-icons-sort-option-icon")]
    IconNameAsc,

    [TranslationKey("obdanix:waypoint-icons-sort-option-disabled")]
    DisabledFirst,
    
    [TranslationKey("obdanix:waypoint-icons-sort-option-enabled")]
    EnabledFirst
}
