/*
 * Every property of the deserialized object is kept raw in CatalogEntries under its name, so each
 * section can later be read as a CatalogEntrySection holding its items array.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Optimizely.Commerce.GraphSearchProvider.Models
{
    internal class SearchResponseData
    {
        [JsonExtensionData]
        public Dictionary<string, JsonElement> CatalogEntries { get; set; } = default!;
    }

    internal class CatalogEntrySection
    {
        [JsonPropertyName("items")]
        public List<CatalogEntryItem> Items { get; set; } = default!;
    }
}
