/*
 * The rules the jobs rest on: property discovery, the per-property query mode, registration over
 * an existing entry, and the caches.
 */
using Mediachase.Search;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Optimizely.Commerce.GraphSearchProvider.Internal;
using Optimizely.Commerce.GraphSearchProvider.Models;
using Xunit;

namespace Optimizely.Commerce.GraphSearchProvider.Tests
{
    public class RuleTests
    {
        [Fact]
        public void Discovery_keeps_supported_searchable_properties_of_the_content_type_and_the_defaults()
        {
            // Constructed only for its side effect: the constructor sets ServiceLocator.Current to
            // a provider that holds the registration, and the instance itself is discarded.
            new TestHost();

            // Left out: Price (decimal), Secret (not searchable), Hidden (not in default search),
            // Internal (an int without IncludeInDefaultSearch), Markup (backing type) and Warehouse
            // (not virtual, so not on the content type). Untagged, a plain string, needs no attributes.
            Assert.Equal(
                ["Color", "Story", "Size", "Weight", "Notes", "Untagged", "Code", "Name", "DefaultImageUrl", "ContentLink.Id", "ContentLink.WorkId",
                 "ContentLink.ProviderName", "Language.Name", "RelativePath", "_concreteType", "_score"],
                typeof(TestVariant).GetEntryPropertiesByEntryType().Select(p => p.Name));
            // Color of TestVariant and TestProduct, and the defaults of every class, are merged.
            var allProperties = CommerceEntryPropertyExtensions.GetAllEntryProperties().Select(p => p.Name).ToList();
            // Comparing the list with its own Distinct proves no name is listed twice, so Color,
            // declared on both TestVariant and TestProduct, appears once.
            Assert.Equal(allProperties.Distinct(), allProperties);
            Assert.Contains("Color", allProperties);
        }

        [Fact]
        public void PropertyMode_matches_text_fields_and_compares_numeric_fields_only_for_a_numeric_phrase()
        {
            new TestHost();
            var queryBuilder = new GraphSearchQueryBuilder();

            // All three calls differ only in phrase and catalog names, so any difference in the
            // generated where clause comes from the per-property mode.
            var text = queryBuilder.BuildGraphQuery(new QueryBuilderParameters { SearchPhrase = "red", Locale = ["ALL"], Limit = 20 }, false);
            var number = queryBuilder.BuildGraphQuery(new QueryBuilderParameters { SearchPhrase = "42", Locale = ["ALL"], Limit = 20 }, false);
            var scoped = queryBuilder.BuildGraphQuery(new QueryBuilderParameters { SearchPhrase = "42", Locale = ["ALL"], Limit = 20, CatalogNames = ["Fashion"] }, false);

            // For "red" only the text-like properties are matched: Size, Weight and ContentLink.Id
            // are absent, because a non-numeric phrase cannot be compared to a number.
            Assert.Contains("TestVariant(locale: [ALL], limit: 20, where: { _or: [ { Color: { match: \"red\" } }, { Story: { match: \"red\" } }, "
                + "{ Notes: { match: \"red\" } }, { Untagged: { match: \"red\" } }, { Code: { match: \"red\" } }, { Name: { match: \"red\" } } ] })", text);
            // For "42" the numeric properties join in the same discovery order with an unquoted
            // eq, and ContentLink.Id becomes a nested object, while text properties still match
            // the quoted phrase.
            Assert.Contains("TestVariant(locale: [ALL], limit: 20, where: { _or: [ { Color: { match: \"42\" } }, { Story: { match: \"42\" } }, "
                + "{ Size: { eq: 42 } }, { Weight: { eq: 42 } }, { Notes: { match: \"42\" } }, { Untagged: { match: \"42\" } }, "
                + "{ Code: { match: \"42\" } }, { Name: { match: \"42\" } }, { ContentLink: { Id: { eq: 42 } } } ] })", number);
            // A catalog name wraps the same _or in an _and with a CatalogId filter, and Fashion
            // resolves to 3 through the host's catalog rows.
            Assert.Contains("TestVariant(locale: [ALL], limit: 20, where: { _and: [ { CatalogId: { in: [3] } }, { _or: [ { Color: { match: \"42\" } }", scoped);
        }

        [Fact]
        public void Register_rewrites_an_existing_entry_in_any_casing_and_keeps_configured_indexers()
        {
            var services = new ServiceCollection();
            // The pre-existing entry uses a lowercase name, a stale Type and an extra parameter,
            // so each of them can be checked after registration.
            services.Configure<SearchOptions>(so =>
            {
                so.SearchProviders.Add(new SearchProviderOptions { Name = "commercegraphsearchprovider", Type = "Old", Parameters = { ["extra"] = "1" } });
                so.Indexers.Add(new SearchIndexerOptions { Name = "Lucene" });
            });

            var options = services.AddCommerceGraphSearchProvider().BuildServiceProvider().GetRequiredService<IOptions<SearchOptions>>().Value;

            // Single proves the entry was rewritten in place rather than a second one being added,
            // and the next line shows its casing is kept.
            var entry = Assert.Single(options.SearchProviders);
            Assert.Equal("commercegraphsearchprovider", entry.Name);
            Assert.Equal(typeof(CommerceGraphSearchProvider), Type.GetType(entry.Type));
            // The extra parameter is dropped; only the two keys the registration writes remain.
            Assert.Equal(["queryBuilderType", "simulateFaceting"], entry.Parameters.Keys);
            // Indexers configured before registration stay untouched.
            Assert.Equal("Lucene", Assert.Single(options.Indexers).Name);
        }

        [Fact]
        public void Caches_keep_the_discovered_types_and_the_catalog_ids_per_sorted_names()
        {
            var host = new TestHost();

            // Same checks reference identity, so the second call must return the cached instance
            // rather than a fresh discovery.
            Assert.Same(CommerceEntryTypeExtensions.GetAllEntryTypes(), CommerceEntryTypeExtensions.GetAllEntryTypes());
            host.Search("shirt", catalogNames: ["Outlet", "Fashion", "Nowhere"]);
            host.Catalogs.Clear();
            // The rows are cleared and the names come in another order, so this call can only
            // reach ids 7 and 3 through the entry cached for the first call's names, which sort to
            // the same key.
            host.Search("shirt", catalogNames: ["Nowhere", "Fashion", "Outlet"]);

            Assert.All(host.Queries, query => Assert.Contains("CatalogId: { in: [7, 3] }", query));
        }
    }
}
