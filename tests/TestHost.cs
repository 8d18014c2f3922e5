/*
 * Joins the provider as the host does: the stand-in host services, a graph client, the
 * registration, and the provider created from its registered Type string. The client records each
 * query and answers it through the given function, by default the in-memory graph client. Tests
 * share the static service locator, so they do not run at once.
 */
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Framework.Cache;
using EPiServer.ServiceLocation;
using Mediachase.Commerce.Catalog;
using Mediachase.Search;
using Mediachase.Search.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Optimizely.ContentGraph.Core;
using System.Text.Json.Nodes;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Optimizely.Commerce.GraphSearchProvider.Tests
{
    /// <summary>
    /// Acts as the IClient itself, so every graph query the provider sends passes through Query
    /// below and is recorded.
    /// </summary>
    internal sealed class TestHost : IClient
    {
        private readonly Func<string, object, string> _answer;

        /// <summary>
        /// Default path: the documents are served by an InMemoryGraphClient whose Query becomes the
        /// answer function.
        /// </summary>
        public TestHost(params JsonObject[] documents) : this(new InMemoryGraphClient(documents).Query)
        {
        }

        public TestHost(Func<string, object, string> answer)
        {
            _answer = answer;
            // One converter instance supplies the root link here and is registered below, so the
            // catalogs and the provider share the same root.
            var referenceConverter = new ReferenceConverter();
            var contentLoader = new InMemoryContentLoader();
            contentLoader.AddChild(referenceConverter.GetRootLink(), new CatalogContent { CatalogId = 3, Status = VersionStatus.Published });
            contentLoader.AddChild(referenceConverter.GetRootLink(), new CatalogContent { CatalogId = 7, Status = VersionStatus.CheckedOut });

            var services = new ServiceCollection()
                .AddSingleton<ISynchronizedObjectInstanceCache, InMemoryObjectInstanceCache>()
                .AddSingleton<IContentTypeRepository, ContentTypeRepository>()
                .AddSingleton<IContentLoader>(contentLoader)
                .AddSingleton<ICatalogSystem>(new InMemoryCatalogSystem(Catalogs))
                .AddSingleton(referenceConverter)
                .AddSingleton<IClient>(this)
                .AddCommerceGraphSearchProvider()
                .BuildServiceProvider();
            // Overwritten on every construction, so code reading ServiceLocator.Current sees the
            // most recent TestHost.
            ServiceLocator.Current = services;

            Options = services.GetRequiredService<IOptions<SearchOptions>>().Value;
            // Picks the entry named by DefaultSearchProvider; First throws if no entry has that
            // name.
            var providerOptions = Options.SearchProviders.First(p => p.Name == Options.DefaultSearchProvider);
            // Type.GetType with throwOnError true throws on an unresolvable Type string, and
            // ActivatorUtilities fills the constructor from the container, as the host does.
            Provider = (SearchProvider)ActivatorUtilities.CreateInstance(services, Type.GetType(providerOptions.Type, true)!);
        }

        /// <summary>
        /// Property initializers run before the constructor body, so this list is already populated
        /// when it is handed to InMemoryCatalogSystem; the cache test clears this same object
        /// between searches.
        /// </summary>
        public List<CatalogRow> Catalogs { get; } = new List<CatalogRow>
        {
            new CatalogRow { Name = "Fashion", CatalogId = 3 },
            new CatalogRow { Name = "Outlet", CatalogId = 7 }
        };

        public List<string> Queries { get; } = new List<string>();
        public SearchOptions Options { get; }
        public SearchProvider Provider { get; }

        public ISearchResults Search(string phrase, string[]? classTypes = null, string[]? catalogNames = null)
        {
            var criteria = new CatalogEntrySearchCriteria { SearchPhrase = phrase };
            // Null arrays become empty ones, so criteria lists are never left unset.
            criteria.ClassTypes.AddRange(classTypes ?? []);
            criteria.CatalogNames.AddRange(catalogNames ?? []);
            return Provider.Search("tests", criteria);
        }

        public string Query(string query, object variables)
        {
            // Recorded before answering, so the query is kept even if the answer function throws.
            Queries.Add(query);
            return _answer(query, variables);
        }

        /// <summary>
        /// Builds a graph result shaped like the default properties; for id 5 it gives Code
        /// "CODE-5", image "/images/5.jpg" and path "catalog/5", with catalog 3 (Fashion) by
        /// default.
        /// </summary>
        public static JsonObject Document(string type, int id, string name, string language = "en", int catalogId = 3)
        {
            return new JsonObject
            {
                ["_concreteType"] = type,
                ["ContentLink"] = new JsonObject { ["Id"] = id, ["WorkId"] = 0, ["ProviderName"] = "CatalogContent" },
                ["Language"] = new JsonObject { ["Name"] = language },
                ["CatalogId"] = catalogId,
                ["Name"] = name,
                ["Code"] = $"CODE-{id}",
                ["DefaultImageUrl"] = $"/images/{id}.jpg",
                ["RelativePath"] = $"catalog/{id}"
            };
        }
    }
}
