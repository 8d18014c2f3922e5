/*
 * The test site's catalog entry classes. Discovery finds every one of them in each test, and
 * TestVariant holds one property for each rule that keeps a property out of the search, and a plain
 * string that is kept.
 */
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.DataAnnotations;
using EPiServer.Core;
using EPiServer.DataAnnotations;

namespace Optimizely.Commerce.GraphSearchProvider.Tests
{
    public class TestVariant : VariationContent
    {
        [Searchable, IncludeInDefaultSearch]
        public virtual string Color { get; set; } = string.Empty;

        [Searchable, IncludeInDefaultSearch]
        public virtual XhtmlString? Story { get; set; }

        /// <summary>
        /// Kept as a numeric field: the query builder compares it with eq only when the phrase is a
        /// number.
        /// </summary>
        [Searchable, IncludeInDefaultSearch]
        public virtual int Size { get; set; }

        /// <summary>
        /// A double is handled like the int above and shows up as Weight: { eq: 42 }.
        /// </summary>
        [Searchable, IncludeInDefaultSearch]
        public virtual double Weight { get; set; }

        /// <summary>
        /// A long-string backing type keeps the property a text field, matched like a plain string.
        /// </summary>
        [Searchable, IncludeInDefaultSearch, BackingType(typeof(PropertyLongString))]
        public virtual string Notes { get; set; } = string.Empty;

        [Searchable, IncludeInDefaultSearch]
        public virtual decimal Price { get; set; }

        [Searchable(false), IncludeInDefaultSearch]
        public virtual string Secret { get; set; } = string.Empty;

        [Searchable, IncludeInDefaultSearch(false)]
        public virtual string Hidden { get; set; } = string.Empty;

        /// <summary>
        /// An int marked only Searchable is dropped, while the attribute-free string below is kept,
        /// so the two rules differ by type.
        /// </summary>
        [Searchable]
        public virtual int Internal { get; set; }

        public virtual string Untagged { get; set; } = string.Empty;

        /// <summary>
        /// Same string type as Notes, but the XhtmlString backing type removes it, whereas Story,
        /// declared as XhtmlString, is kept.
        /// </summary>
        [Searchable, IncludeInDefaultSearch, BackingType(typeof(XhtmlString))]
        public virtual string Markup { get; set; } = string.Empty;

        [Searchable, IncludeInDefaultSearch]
        public string Warehouse { get; set; } = string.Empty;
    }

    public class TestProduct : ProductContent
    {
        /// <summary>
        /// Shares its name with TestVariant.Color so the merged property list can show a single
        /// Color.
        /// </summary>
        [Searchable, IncludeInDefaultSearch]
        public virtual string Color { get; set; } = string.Empty;
    }

    /// <summary>
    /// Empty subclasses give discovery one class per remaining entry kind, each carrying only the
    /// default properties.
    /// </summary>
    public class TestPackage : PackageContent
    {
    }

    public class TestDynamicPackage : DynamicPackageContent
    {
    }

    public class TestBundle : BundleContent
    {
    }
}
