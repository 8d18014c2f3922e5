/*
 * Shape of a whole graph response: the data section plus the extensions metadata.
 */
namespace Optimizely.Commerce.GraphSearchProvider.Models
{
    internal class GraphSearchResponse
    {
        public SearchResponseData Data { get; set; } = default!;
        public SearchResponseExtensions Extensions { get; set; } = default!;

    }
}
