/*
 * The host's part and no more: joins the stand-in host services and the in-memory graph client
 * seeded from a data file, registers the provider, creates the default provider from its
 * registered Type string as the host does, and prints what Search finds.
 * Usage: dotnet run --project example -- <data.json> <phrase> [classTypes] [catalogNames]
 * (lists comma-separated).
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

namespace Optimizely.Commerce.GraphSearchProvider.Example
{
    public static class Program
    {
        /// <summary>
        /// Returns 2 when the data file or the phrase is missing, otherwise 0. A data file that
        /// cannot be read or parsed, or that lacks a key read below, throws instead of returning an
        /// error code.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: dotnet run --project example -- <data.json> <phrase> [classTypes] [catalogNames]");
                return 2;
            }

            // The data file must hold a catalogs array, each item with CatalogId, Name and
            // Published, and a documents array that the in-memory graph client answers from.
            var data = JsonNode.Parse(File.ReadAllText(args[0]))!;
            var referenceConverter = new ReferenceConverter();
            var contentLoader = new InMemoryContentLoader();
            var catalogRows = new List<CatalogRow>();
            // Each catalog goes to two places with the same id: a row with its name for the
            // catalog system, and a child of the catalog root for the content loader. A catalog
            // whose Published is false is stored as CheckedOut.
            foreach (var catalog in data["catalogs"]!.AsArray())
            {
                var catalogId = (int)catalog!["CatalogId"]!;
                catalogRows.Add(new CatalogRow { Name = (string)catalog["Name"]!, CatalogId = catalogId });
                contentLoader.AddChild(referenceConverter.GetRootLink(), new CatalogContent
                {
                    CatalogId = catalogId,
                    Status = (bool)catalog["Published"]! ? VersionStatus.Published : VersionStatus.CheckedOut
                });
            }

            var services = new ServiceCollection()
                .AddSingleton<ISynchronizedObjectInstanceCache, InMemoryObjectInstanceCache>()
                .AddSingleton<IContentTypeRepository, ContentTypeRepository>()
                .AddSingleton<IContentLoader>(contentLoader)
                .AddSingleton<ICatalogSystem>(new InMemoryCatalogSystem(catalogRows))
                .AddSingleton(referenceConverter)
                .AddSingleton<IClient>(new InMemoryGraphClient(data["documents"]!.AsArray().Select(d => d!.AsObject())))
                .AddCommerceGraphSearchProvider()
                .BuildServiceProvider();
            // Injected<T> resolves from ServiceLocator.Current on each read, so this must be set
            // before the provider is created or used. An Injected service read earlier meets a
            // null provider.
            ServiceLocator.Current = services;

            // The default provider's entry names the type to create, and the container supplies
            // its constructor's services.
            var searchOptions = services.GetRequiredService<IOptions<SearchOptions>>().Value;
            // First throws when no entry carries the default provider's name. Type.GetType with
            // true throws when the Type string names no loadable type.
            var providerOptions = searchOptions.SearchProviders.First(p => p.Name == searchOptions.DefaultSearchProvider);
            var provider = (SearchProvider)ActivatorUtilities.CreateInstance(services, Type.GetType(providerOptions.Type, true)!);

            var criteria = new CatalogEntrySearchCriteria { SearchPhrase = args[1] };
            // With no third or fourth argument, ClassTypes and CatalogNames stay empty.
            criteria.ClassTypes.AddRange(ListArgument(args, 2));
            criteria.CatalogNames.AddRange(ListArgument(args, 3));
            var results = provider.Search("example", criteria);

            Console.WriteLine($"Provider: {providerOptions.Name} ({providerOptions.Type})");
            Console.WriteLine($"TotalCount: {results.TotalCount}");
            foreach (var document in results.Documents)
            {
                // Each document prints on one line as name=value pairs in field order, for example
                // _id=11 name=Red Shirt. A null value prints nothing after the equals sign.
                Console.WriteLine(string.Join(" ", Enumerable.Range(0, document.FieldCount).Select(i => $"{document[i].Name}={document[i].Value}")));
            }

            return 0;
        }

        private static string[] ListArgument(string[] args, int index)
        {
            // Splits the argument at index on commas, trimming each part and dropping empty ones,
            // so " Package, ,Bundle" gives Package and Bundle. An index past the end gives an
            // empty array.
            return args.Length > index ? args[index].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) : [];
        }
    }
}
