/*
 * Adds the search conditions for one catalog entry type to a graph query builder, and turns
 * catalog names or site GUIDs into catalog ids for scoping. In full-text mode the phrase is
 * matched against the _fulltext field; otherwise it becomes an OR of per-property filters. When
 * catalog names are given, either form is ANDed with a CatalogId condition. Resolved id lists are
 * cached per sorted set of names.
 */
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using EPiServer.Framework.Cache;
using EPiServer.ServiceLocation;
using Mediachase.Commerce.Catalog;
using Optimizely.Commerce.GraphSearchProvider.Models;
using Optimizely.Graph.QueryBuilder;

namespace Optimizely.Commerce.GraphSearchProvider
{
    internal static class EntryQueryExtensions
    {
        private static readonly Injected<ICatalogSystem> _catalogSystem;
        private static readonly Injected<EPiServer.IContentLoader> _contentLoader;
        private static readonly Injected<ReferenceConverter> _referenceConverter;
        private static Injected<ISynchronizedObjectInstanceCache> _objectInstanceCache;

        internal static BaseTypeQueryBuilder BuildEntryQuery(this BaseTypeQueryBuilder queryBuilder, CatalogEntryType catalogEntryType, QueryBuilderParameters searchParams, bool isFullTextSearch)
        {
            if (!isFullTextSearch)
            {
                // To improve search results and performance, we only build query filter for properties on default fields with type: string, XhtmlString, int, double.
                var searchFilters = catalogEntryType.Properties.Where(p => !CommerceEntryPropertyExtensions.DefaultReturnedProperties.Any(dp => dp.Name == p.Name))
                                                    .Concat(CommerceEntryPropertyExtensions.DefaultFilteredProperties)
                                                    .Select(p =>
                                                    {
                                                        // Default returned names are removed first and Name
                                                        // and ContentLink.Id are added back, so neither
                                                        // appears twice. Text fields get a Match, and
                                                        // numeric fields get an exact Eq on the raw phrase
                                                        // only when it parses as a number; anything else
                                                        // returns null and is filtered out. For red shirt
                                                        // only the text fields remain; for 42 the int and
                                                        // double fields, ContentLink.Id included, are added
                                                        // too.
                                                        if (p.Type == typeof(string) || p.Type == typeof(XhtmlString))
                                                        {
                                                            return FilterExpression.Field(p.Name, new StringFilterOperators().Match(searchParams.SearchPhrase));
                                                        }
                                                        else if (p.Type == typeof(int) || p.Type == typeof(double))
                                                        {
                                                            if (IsNumeric(searchParams.SearchPhrase))
                                                            {
                                                                return FilterExpression.Field(p.Name, new StringFilterOperators().Eq(searchParams.SearchPhrase, false));
                                                            }
                                                        }

                                                        return null;
                                                    })
                                                    .Where(f => f != null).ToArray();

                // With no catalog names, the filters are simply ORed together.
                if (!searchParams.CatalogNames.Any())
                {
                    queryBuilder = queryBuilder.WhereOr(searchFilters);
                }
                else
                {
                    // Ids are joined as a comma-separated string for the In operator, for example
                    // 3, 7. The per-property filters are wrapped in an _or group so that the
                    // catalog condition applies to every one of them.
                    var catalogIds = GetCatalogIdsByNames(searchParams.CatalogNames);
                    queryBuilder = queryBuilder.WhereAnd(
                        FilterExpression.Field("CatalogId", new StringFilterOperators().In(string.Join(", ", catalogIds), false)),
                        FilterExpression.Group("_or", searchFilters)
                    );
                }
            }
            else
            {
                if (!searchParams.CatalogNames.Any())
                {
                    // Full-text mode uses a single _fulltext match instead of per-property
                    // filters.
                    queryBuilder = queryBuilder.Where("_fulltext", new StringFilterOperators().Match(searchParams.SearchPhrase));
                }
                else
                {
                    var catalogIds = GetCatalogIdsByNames(searchParams.CatalogNames);
                    queryBuilder = queryBuilder.WhereAnd(FilterExpression.Field("CatalogId", new StringFilterOperators().In(string.Join(", ", catalogIds), false)),
                                                         FilterExpression.Field("_fulltext", new StringFilterOperators().Match(searchParams.SearchPhrase)));
                }
            }

            return queryBuilder;
        }

        private static IEnumerable<int> GetCatalogIdsByNames(IEnumerable<string> catalogNames)
        {
            var catalogIds = new List<int>();
            // Names are sorted before joining, so [B, A] and [A, B] share the key
            // CommerceGraphSearch:CatalogNames:A,B.
            var cacheKey = $"CommerceGraphSearch:CatalogNames:{string.Join(",", catalogNames.OrderBy(name => name))}";

            // An empty list is still cached, so names that resolve to nothing are not looked up
            // again; only a null Get counts as a miss.
            if (_objectInstanceCache.Service.Get(cacheKey) == null)
            {
                // If name is GUID - user may pass the SiteId instead of CatalogName
                foreach (var catalogName in catalogNames)
                {
                    // A name that parses as a GUID goes to the site lookup, and anything else is
                    // treated as a catalog name. Unknown names add nothing, and duplicate ids are
                    // kept.
                    if (Guid.TryParse(catalogName, out var siteId))
                    {
                        catalogIds.AddRange(GetCatalogIdsBySiteId(siteId));
                    }
                    else
                    {
                        var catalogIdByName = GetCatalogIdByName(catalogName);
                        if (catalogIdByName != null)
                        {
                            catalogIds.Add((int)catalogIdByName);
                        }
                    }
                }

                var cachePolicy = new CacheEvictionPolicy(TimeSpan.Zero, CacheTimeoutType.Absolute);
                _objectInstanceCache.Service.Insert(cacheKey, catalogIds, cachePolicy);
            }
            else
            {
                catalogIds = _objectInstanceCache.Service.Get(cacheKey) as List<int> ?? new List<int>();
            }

            return catalogIds;
        }

        private static int? GetCatalogIdByName(string catalogName)
        {
            // Loads the catalog DTO and returns the first catalog whose name matches
            // case-insensitively, or null when none does.
            return _catalogSystem.Service.GetCatalogDto().Catalog.FirstOrDefault(row => row.Name.Equals(catalogName, StringComparison.OrdinalIgnoreCase))?.CatalogId;
        }

        private static IEnumerable<int> GetCatalogIdsBySiteId(Guid siteId)
        {
            var root = _referenceConverter.Service.GetRootLink();
            // Returns the ids of every published catalog directly under the catalog root.
            return _contentLoader.Service.GetChildren<CatalogContent>(root).Where(c => c.Status == VersionStatus.Published).Select(c => c.CatalogId).ToList();
        }

        private static bool IsNumeric(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return false;
            }

            // Accepts any number style under the invariant culture, so 12.5 and 1e3 count as
            // numeric while abc and blank input do not. The original string, not the parsed value,
            // is what goes into the Eq filter.
            return double.TryParse(input, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out _);
        }
    }
}
