/*
 * Holds the filter icon count setting, which defaults to 12 and is stored in JSON as
 * mapFilterBottomIconCount.
 */
using Newtonsoft.Json;

namespace ObdaNix.Config;

public class ObdaNixConfig
{
    [JsonProperty("mapFilterBottomIconCount")]
    public int MapFilterBottomIconCount { get; set; } = 12;
}
