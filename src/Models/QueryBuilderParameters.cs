/*
 * Input to BuildGraphQuery: Locale and Limit go onto every type query, and an empty ClassTypes
 * list means all entry types are queried.
 */
namespace Optimizely.Commerce.GraphSearchProvider.Models
{
    public class QueryBuilderParameters
    {
        public string SearchPhrase { get; set; } = string.Empty;
        public string[] Locale { get; set; } = Array.Empty<string>();
        public int Limit { get; set; }
        public List<string> ClassTypes { get; set; } = new List<string> { };
        public List<string> CatalogNames { get; set; } = new List<string>();
    }
}
