/*
 * Finds, by reflection, which public properties of catalog entry classes can be searched, and
 * keeps the combined set in the shared object cache. GetAllEntryProperties flattens the per-type
 * property lists built during type discovery in CommerceEntryTypeExtensions.
 * GetEntryPropertiesByEntryType is the method that discovery calls for each class. A property is
 * kept only if its CLR type is supported, its attributes allow search, and the loaded content type
 * defines a property with the same name; the default returned fields are then appended to every
 * list.
 */
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.DataAnnotations;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAnnotations;
using EPiServer.Framework.Cache;
using EPiServer.ServiceLocation;
using Optimizely.Commerce.GraphSearchProvider.Models;
using System.Reflection;

namespace Optimizely.Commerce.GraphSearchProvider
{
    internal static class CommerceEntryPropertyExtensions
    {
        private static Injected<IContentTypeRepository> _contentTypeRepository;
        private static Injected<ISynchronizedObjectInstanceCache> _objectInstanceCache;

        internal static IEnumerable<EntryProperty> GetAllEntryProperties()
        {
            var entryProperties = new List<EntryProperty>();
            var cacheKey = "CommerceGraphSearch:AllCatalogEntryProperties";

            // A miss is detected only by a null Get. On a hit the entry is read a second time, and
            // a cached value that is not a List<EntryProperty> yields an empty list.
            if (_objectInstanceCache.Service.Get(cacheKey) == null)
            {
                // Distinct relies on EntryProperty's own equality to merge properties that several
                // entry types share.
                entryProperties = CommerceEntryTypeExtensions.GetAllEntryTypes()
                    .SelectMany(entryType => entryType.Properties).Distinct().ToList();

                var cachePolicy = new CacheEvictionPolicy(TimeSpan.Zero, CacheTimeoutType.Absolute);
                _objectInstanceCache.Service.Insert(cacheKey, entryProperties, cachePolicy);
            }
            else
            {
                entryProperties = _objectInstanceCache.Service.Get(cacheKey) as List<EntryProperty> ?? new List<EntryProperty>();
            }

            return entryProperties;
        }

        internal static IEnumerable<EntryProperty> GetEntryPropertiesByEntryType(this Type entryType)
        {
            var properties = new List<EntryProperty>();
            // GetProperties with these flags returns public instance properties, inherited ones
            // included.
            var classProps = entryType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (var propertyInfo in classProps)
            {
                if (propertyInfo.IsSupportedProperty() && propertyInfo.IsSearchableProperty())
                {
                    properties.Add(new EntryProperty(propertyInfo.Name, propertyInfo.PropertyType));
                }
            }

            // Keep only properties defined on the content type
            var contentType = _contentTypeRepository.Service.Load(entryType);
            // Names are compared case-insensitively, so a property that passes the attribute
            // checks but has no definition on the content type is dropped.
            properties = properties.Where(p => contentType.PropertyDefinitions.Any(vp => vp.Name.Equals(p.Name, StringComparison.OrdinalIgnoreCase))).ToList();

            // Concat with default returned property
            return properties.Concat(DefaultReturnedProperties).Distinct().ToList();
        }

        private static bool IsSearchableProperty(this PropertyInfo propertyInfo)
        {
            // Exclude property on base attributes: CatalogEntryBase, VersionBase, ContentBase, etc.
            var isBaseEntryProperty = CommerceEntryTypeExtensions.BaseEntryTypes.Any(type => propertyInfo.DeclaringType != null
                                                                                              && propertyInfo.DeclaringType.IsAssignableFrom(type)
                                                                                              && propertyInfo.DeclaringType.Name != type.Name);

            // Property must have both SearchableAttribute = true && IncludeInDefaultSearchAttribute = true
            var searchableAttribute = propertyInfo.GetCustomAttribute<SearchableAttribute>();
            // Because | binds tighter than &&, a property without [Searchable] is rejected when
            // its type is not string or when it is declared on a base class of one of the base
            // entry types (but not named like it). A property that has the attribute is
            // rejected only when it is marked not searchable.
            if (searchableAttribute == null && propertyInfo.PropertyType != typeof(string) | isBaseEntryProperty
                || searchableAttribute != null && !searchableAttribute.IsSearchable)
            {
                return false;
            }

            var includeDefaultSearchAttribute = propertyInfo.GetCustomAttribute<IncludeInDefaultSearchAttribute>();
            // The same precedence applies to IncludeInDefaultSearch, so both attributes must allow
            // the property. When an attribute is absent, the property must be a string that is not
            // declared on a base class of the entry types.
            if (includeDefaultSearchAttribute == null && propertyInfo.PropertyType != typeof(string) | isBaseEntryProperty
                || includeDefaultSearchAttribute != null && !includeDefaultSearchAttribute.IncludedInDefaultSearch)
            {
                return false;
            }

            // Exclude properties with backing type: Enum, Decimal, Int, Float, Byte, Boolean, DateTime, Category
            var backingTypeAttribute = propertyInfo.GetCustomAttribute<BackingTypeAttribute>();
            // A BackingType attribute, when present, must be one of these four number or string
            // property types; a property without the attribute passes this step.
            if (backingTypeAttribute != null && backingTypeAttribute.BackingType != typeof(PropertyNumber) && backingTypeAttribute.BackingType != typeof(PropertyFloatNumber)
                                                && backingTypeAttribute.BackingType != typeof(PropertyString) && backingTypeAttribute.BackingType != typeof(PropertyLongString))
            {
                return false;
            }

            return true;
        }

        private static bool IsSupportedProperty(this PropertyInfo propertyInfo)
        {
            // The comparison is on exact type, so nullable int, float, decimal and all other types
            // are rejected. This also limits the numeric filters built later to int and double.
            if (propertyInfo.PropertyType == typeof(string)
                || propertyInfo.PropertyType == typeof(XhtmlString)
                || propertyInfo.PropertyType == typeof(int)
                || propertyInfo.PropertyType == typeof(double))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Dotted names address nested fields, and the underscore names are never found by
        /// reflection on an entry class. BuildEntryQuery uses these names to keep them out of its
        /// per-property filters.
        /// </summary>
        internal static IEnumerable<EntryProperty> DefaultReturnedProperties
        {
            get
            {
                return new List<EntryProperty>()
                {
                    new EntryProperty("Name", typeof(string)),
                    new EntryProperty("DefaultImageUrl", typeof(string)),
                    new EntryProperty("ContentLink.Id", typeof(int)),
                    new EntryProperty("ContentLink.WorkId", typeof(int)),
                    new EntryProperty("ContentLink.ProviderName", typeof(string)),
                    new EntryProperty("Language.Name", typeof(string)),
                    new EntryProperty("RelativePath", typeof(string)),
                    new EntryProperty("_concreteType", typeof(string)),
                    new EntryProperty("_score", typeof(double)),
                };
            }
        }

        /// <summary>
        /// These are appended to every non-full-text filter set: Name becomes a text match, and
        /// ContentLink.Id is used only when the phrase is numeric.
        /// </summary>
        internal static IEnumerable<EntryProperty> DefaultFilteredProperties
        {
            get
            {
                return new List<EntryProperty>()
                {
                    new EntryProperty("Name", typeof(string)),
                    new EntryProperty("ContentLink.Id", typeof(int)),
                };
            }
        }
    }
}
