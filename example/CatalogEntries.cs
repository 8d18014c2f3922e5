/*
 * The site's catalog entry classes, declared as a host site declares them. The provider discovers
 * them by reflection and queries each by its class name.
 */
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.DataAnnotations;
using EPiServer.DataAnnotations;

namespace Optimizely.Commerce.GraphSearchProvider.Example
{
    public class FashionProduct : ProductContent
    {
        [Searchable]
        [IncludeInDefaultSearch]
        public virtual string Brand { get; set; } = string.Empty;

        [Searchable]
        [IncludeInDefaultSearch]
        public virtual string Description { get; set; } = string.Empty;
    }

    public class FashionVariant : VariationContent
    {
        [Searchable]
        [IncludeInDefaultSearch]
        public virtual string Color { get; set; } = string.Empty;

        [Searchable]
        [IncludeInDefaultSearch]
        public virtual int Size { get; set; }

        // Not virtual, so not on the content type: never selected.
        [Searchable]
        [IncludeInDefaultSearch]
        public string WarehouseNote { get; set; } = string.Empty;
    }

    public class FashionBundle : BundleContent
    {
        [Searchable]
        [IncludeInDefaultSearch]
        public virtual string Brand { get; set; } = string.Empty;

        [Searchable]
        [IncludeInDefaultSearch]
        public virtual string Occasion { get; set; } = string.Empty;
    }
}
