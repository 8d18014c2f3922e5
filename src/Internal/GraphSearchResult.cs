/*
 * Search results over a graph response: GraphSearchDocuments builds the documents from the same
 * sections. TotalCount is the item count across all sections, and FacetGroups is always empty
 * because BuildFacetResults returns no groups.
 */
using Mediachase.Search;
using Mediachase.Search.Extensions;
using Optimizely.Commerce.GraphSearchProvider.Models;

namespace Optimizely.Commerce.GraphSearchProvider.Internal
{
    internal class GraphSearchResult : SearchResults
    {
        private int _totalCount;

        public override int TotalCount => _totalCount;

        public GraphSearchResult(Dictionary<string, CatalogEntrySection> result, ISearchCriteria criteria) : base(new GraphSearchDocuments(result), criteria)
        {
            _totalCount = result.Values.Sum(section =>
                                   section?.Items?.Count ?? 0);
            FacetGroups = [.. BuildFacetResults(result, criteria)];
        }

        private IEnumerable<FacetGroup> BuildFacetResults(Dictionary<string, CatalogEntrySection> results, ISearchCriteria criteria)
        {
            return new List<FacetGroup>();
        }
    }
}
