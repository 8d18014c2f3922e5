/*
 * Metadata returned alongside results: a correlation id and the query cost with its summary.
 */
namespace Optimizely.Commerce.GraphSearchProvider.Models
{
    internal class SearchResponseExtensions
    {
        public string CorrelationId { get; set; } = string.Empty;
        public int Cost { get; set; }
        public List<string> CostSummary { get; set; } = new List<string>();
    }
}
