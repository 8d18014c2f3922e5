/*
 * Discovers every concrete catalog entry class in the loaded assemblies, pairs each with its
 * searchable properties, and caches the list in the shared object cache. The first successful call
 * fixes the result to the assemblies loaded at that moment, and the content type lookup for each
 * class runs inside that same call.
 */
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Framework.Cache;
using EPiServer.ServiceLocation;
using Optimizely.Commerce.GraphSearchProvider.Models;
using System.Reflection;

namespace Optimizely.Commerce.GraphSearchProvider
{
    internal static class CommerceEntryTypeExtensions
    {
        private static Injected<ISynchronizedObjectInstanceCache> _objectInstanceCache;

        internal static IEnumerable<CatalogEntryType> GetAllEntryTypes()
        {
            var catalogEntryTypes = new List<CatalogEntryType>();
            var cacheKey = "CommerceGraphSearch:AllCatalogEntryTypes";
            // A null Get is the only miss test; a cached value of another type comes back as an
            // empty list.
            if (_objectInstanceCache.Service.Get(cacheKey) == null)
            {
                // Get all instance types of Commerce, which are derived from VariationContent, ProductContent, PackageContent, DynamicPackageContent, BundleContent.
                // But exclude types from dynamic assembly, type must be class & public & not abstract
                catalogEntryTypes = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                                    .Where(t => t.IsClass && !t.IsAbstract && !t.Assembly.IsDynamic
                                                && BaseEntryTypes.Any(baseType => t != baseType && baseType.IsAssignableFrom(t))).Select(t => new CatalogEntryType()
                                    {
                                        Type = t,
                                        Properties = t.GetEntryPropertiesByEntryType()
                                    }).ToList();
                // The insert happens only after the scan, so an exception from GetTypes or from a
                // content type load leaves nothing cached, and the next call scans again.
                var cachePolicy = new CacheEvictionPolicy(TimeSpan.Zero, CacheTimeoutType.Absolute);
                _objectInstanceCache.Service.Insert(cacheKey, catalogEntryTypes, cachePolicy);
            }
            else
            {
                catalogEntryTypes = _objectInstanceCache.Service.Get(cacheKey) as List<CatalogEntryType> ?? new List<CatalogEntryType>();
            }

            return catalogEntryTypes;
        }

        internal static IDictionary<Type, IEnumerable<CatalogEntryType>> GetEntryTypeGroups(this IEnumerable<CatalogEntryType> entryTypes)
        {
            // Each base type maps to a lazily filtered sequence that is evaluated on enumeration.
            // A class assignable to several base types appears in each of their groups.
            return BaseEntryTypes.ToDictionary(baseType => baseType, baseType => entryTypes.Where(t => baseType.IsAssignableFrom(t.Type)));
        }

        /// <summary>
        /// A new list is built on each read. The base classes themselves are excluded from
        /// discovery; only types derived from them are kept.
        /// </summary>
        internal static IEnumerable<Type> BaseEntryTypes
        {
            get
            {
                return new List<Type>()
                {
                    typeof(ProductContent),
                    typeof(VariationContent),
                    typeof(PackageContent),
                    typeof(DynamicPackageContent),
                    typeof(BundleContent)
                };
            }
        }
    }
}
