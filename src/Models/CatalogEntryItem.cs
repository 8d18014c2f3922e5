/*
 * Maps one catalog entry from a graph response section. The default System.Text.Json settings
 * match names case-sensitively, so keys must match these names exactly, including the underscore
 * in _concreteType and _score. Every other key lands in ExtraProperties as a JsonElement.
 */
using System.Text.Json.Serialization;

namespace Optimizely.Commerce.GraphSearchProvider.Models
{
    internal class CatalogEntryItem
    {
        public ContentLink ContentLink { get; set; } = default!;
        public Language Language { get; set; } = default!;
        public string Name { get; set; } = string.Empty;
        public string Code { get; set; } = string.Empty;
        public string DefaultImageUrl { get; set; } = string.Empty;
        public string RelativePath { get; set; } = string.Empty;
        public string _concreteType { get; set; } = string.Empty;
        public double _score { get; set; }

        // Bắt lấy dữ liệu động của các thuộc tính bổ sung
        [JsonExtensionData]
        public Dictionary<string, object> ExtraProperties { get; set; } = default!;
    }
}
