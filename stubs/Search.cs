/*
 * Stand-in for the commerce host's search framework (Mediachase.Search,
 * Mediachase.Search.Extensions): the provider base class, search documents and results, the
 * search options that name the providers, and the catalog entry search criteria.
 */
using System.Collections.Specialized;

namespace Mediachase.Search
{
    public class SearchProviderOptions
    {
        public string Name { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public Dictionary<string, string> Parameters { get; set; } = new Dictionary<string, string>();
    }

    public class SearchIndexerOptions
    {
        public string Name { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
    }

    public class SearchOptions
    {
        public string DefaultSearchProvider { get; set; } = string.Empty;
        public List<SearchProviderOptions> SearchProviders { get; set; } = new List<SearchProviderOptions>();
        public List<SearchIndexerOptions> Indexers { get; set; } = new List<SearchIndexerOptions>();
    }

    public interface ISearchCriteria
    {
    }

    public interface ISearchField
    {
        string Name { get; }
        object? Value { get; }
    }

    public class SearchField : ISearchField
    {
        public SearchField(string name, object? value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object? Value { get; }
    }

    public interface ISearchDocument
    {
        ISearchField this[int index] { get; }
        ISearchField? this[string name] { get; }
        int FieldCount { get; }
    }

    public interface ISearchDocuments : IList<ISearchDocument>
    {
        int TotalCount { get; }
    }

    public class FacetGroup
    {
    }

    public interface ISearchResults
    {
        ISearchDocuments Documents { get; }
        int TotalCount { get; }
    }

    public class SearchResults : ISearchResults
    {
        public SearchResults(ISearchDocuments documents, ISearchCriteria criteria)
        {
            Documents = documents;
        }

        public ISearchDocuments Documents { get; }
        public virtual int TotalCount => Documents.TotalCount;
        public FacetGroup[] FacetGroups { get; set; } = [];
    }

    public interface ISearchQueryBuilder
    {
        object BuildQuery(ISearchCriteria criteria);
    }

    public abstract class SearchProvider
    {
        public abstract string QueryBuilderType { get; }
        public abstract void Close(string applicationName, string scope);
        public abstract void Commit(string applicationName);
        public abstract void Index(string applicationName, string scope, ISearchDocument document);
        public abstract int Remove(string applicationName, string scope, string key, string value);
        public abstract void RemoveAll(string applicationName, string scope);
        public abstract ISearchResults Search(string applicationName, ISearchCriteria criteria);
    }
}

namespace Mediachase.Search.Extensions
{
    public class CatalogEntrySearchCriteria : ISearchCriteria
    {
        public string SearchPhrase { get; set; } = string.Empty;
        public StringCollection ClassTypes { get; } = new StringCollection();
        public StringCollection CatalogNames { get; } = new StringCollection();
    }
}
