/*
 * Picks named sections out of a graph JSON payload, deserializes each into a CatalogEntrySection
 * and returns them keyed by section name.
 */
using Optimizely.Commerce.GraphSearchProvider.Models;
using System.Text.Json;

namespace Optimizely.Commerce.GraphSearchProvider.Internal
{
    internal static class GraphQLDeserializer
    {
        public static Dictionary<string, CatalogEntrySection> DeserializeDynamicSections(string json, params string[] sectionNames)
        {
            var result = new Dictionary<string, CatalogEntrySection>();

            var searchResponseData = JsonSerializer.Deserialize<SearchResponseData>(json);

            if (searchResponseData != null)
            {
                foreach (var sectionName in sectionNames)
                {
                    // Lookup is case-sensitive, and a requested name missing from the payload is
                    // skipped, so the result can hold fewer keys than sectionNames. A section
                    // whose JSON is null is stored as a null value.
                    if (searchResponseData.CatalogEntries.TryGetValue(sectionName, out var sectionElement))
                    {
                        result[sectionName] = JsonSerializer.Deserialize<CatalogEntrySection>(sectionElement);
                    }
                }
            }

            return result;
        }
    }
}
