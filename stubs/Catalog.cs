/*
 * Stand-in for the commerce host's catalog (EPiServer.Commerce.Catalog, Mediachase.Commerce.Catalog):
 * the entry base classes that site entry classes derive from, catalog content, the
 * IncludeInDefaultSearch attribute, an in-memory catalog system and the reference converter.
 */
using EPiServer.Commerce.Catalog.DataAnnotations;
using EPiServer.Core;
using EPiServer.DataAnnotations;

namespace EPiServer.Commerce.Catalog.ContentTypes
{
    public class EntryContentBase
    {
        // Marked searchable, so discovery selects it and each answer carries the entry's code.
        [Searchable, IncludeInDefaultSearch]
        public virtual string Code { get; set; } = string.Empty;
    }

    public class ProductContent : EntryContentBase
    {
    }

    public class VariationContent : EntryContentBase
    {
    }

    public class PackageContent : EntryContentBase
    {
    }

    public class DynamicPackageContent : EntryContentBase
    {
    }

    public class BundleContent : EntryContentBase
    {
    }

    public class CatalogContent
    {
        public int CatalogId { get; set; }
        public VersionStatus Status { get; set; }
    }
}

namespace EPiServer.Commerce.Catalog.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Property)]
    public class IncludeInDefaultSearchAttribute : Attribute
    {
        public IncludeInDefaultSearchAttribute(bool includedInDefaultSearch = true)
        {
            IncludedInDefaultSearch = includedInDefaultSearch;
        }

        public bool IncludedInDefaultSearch { get; }
    }
}

namespace Mediachase.Commerce.Catalog
{
    public class CatalogRow
    {
        public string Name { get; set; } = string.Empty;
        public int CatalogId { get; set; }
    }

    public class CatalogDto
    {
        public IEnumerable<CatalogRow> Catalog { get; set; } = new List<CatalogRow>();
    }

    public interface ICatalogSystem
    {
        CatalogDto GetCatalogDto();
    }

    public class InMemoryCatalogSystem : ICatalogSystem
    {
        private readonly IEnumerable<CatalogRow> _catalogs;

        public InMemoryCatalogSystem(IEnumerable<CatalogRow> catalogs)
        {
            _catalogs = catalogs;
        }

        public CatalogDto GetCatalogDto()
        {
            return new CatalogDto { Catalog = _catalogs };
        }
    }

    public class ReferenceConverter
    {
        public ContentReference GetRootLink()
        {
            // The catalog root holds every catalog.
            return new ContentReference(1);
        }
    }
}
