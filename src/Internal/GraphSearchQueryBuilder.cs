/*
 * Turns search parameters into one GraphQL query text with one sub-query per catalog entry type.
 * BuildGraphQuery picks the entry types and optionally narrows them by ClassTypes. It then adds a
 * type query for each and builds the named CommerceQuery operation. The interface's criteria-based
 * BuildQuery is not supported.
 */
using Mediachase.Search;
using Optimizely.Commerce.GraphSearchProvider.Models;
using Optimizely.Graph.QueryBuilder;

namespace Optimizely.Commerce.GraphSearchProvider.Internal
{
    internal class GraphSearchQueryBuilder : ISearchQueryBuilder
    {
        public string BuildGraphQuery(QueryBuilderParameters queryBuilderParameters, bool isFullTextSearch = true)
        {
            // Get all entry types
            var allEntryTypes = CommerceEntryTypeExtensions.GetAllEntryTypes();

            // Build Graph query
            var graphQueryBuilder = new GraphQueryBuilder();

            // Get filtered entry types if class types are specified
            var filteredEntryTypes = allEntryTypes;
            // Class types are matched as substrings, ignoring case, against each group's key name,
            // and all types of every matching group are kept; for example, variant matches a key
            // named ProductVariant. An empty list keeps every type.
            if (queryBuilderParameters.ClassTypes.Any())
            {
                filteredEntryTypes = CommerceEntryTypeExtensions.GetEntryTypeGroups(allEntryTypes)
                    .Where(kvp => queryBuilderParameters.ClassTypes.Any(classType =>
                        kvp.Key.Name.Contains(classType, StringComparison.OrdinalIgnoreCase)))
                    .SelectMany(kvp => kvp.Value)
                    .ToList();
            }

            foreach (var entryType in filteredEntryTypes)
            {
                AddEntryTypeQuery(entryType, graphQueryBuilder, queryBuilderParameters, isFullTextSearch);
            }

            // Returns an empty string when the builder yields no query.
            return graphQueryBuilder.OperationName("CommerceQuery")
                .BuildQueries().GetQuery()?.Query ?? string.Empty;
        }

        /// <summary>
        /// Each entry type becomes a query on its type's short name that selects all its property
        /// names, with the shared locales and the same Limit.
        /// </summary>
        private static void AddEntryTypeQuery(CatalogEntryType entryType, GraphQueryBuilder queryBuilder, QueryBuilderParameters parameters, bool isFullTextSearch)
        {
            // Get fields into array
            var fields = entryType.Properties.Select(p => p.Name).ToArray();

            // Build the query
            var typeQuery = new TypeQueryBuilder(entryType.Type.Name)
                .Fields(fields)
                .Locales(parameters.Locale)
                .Limit(parameters.Limit)
                .BuildEntryQuery(entryType, parameters, isFullTextSearch)
                .ToTypeQuery();
            queryBuilder.AddQuery(typeQuery);
        }

        public object BuildQuery(ISearchCriteria criteria)
        {
            throw new NotSupportedException("Please use BuildGraphQuery to build the query.");
        }
    }
}
