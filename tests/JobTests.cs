/*
 * One test for each job: registration, full-text, narrowed and scoped search, the error paths and
 * the index side, each run through the provider as the host joins it.
 */
using Mediachase.Search;
using Mediachase.Search.Extensions;
using Optimizely.Commerce.GraphSearchProvider.Internal;
using System.Globalization;
using System.Text.Json;
using Xunit;

namespace Optimizely.Commerce.GraphSearchProvider.Tests
{
    public class JobTests
    {
        private static readonly string[] EntryClasses = ["TestVariant", "TestProduct", "TestPackage", "TestDynamicPackage", "TestBundle"];

        [Fact]
        public void Register_makes_the_provider_the_default_and_adds_a_placeholder_indexer()
        {
            var host = new TestHost();

            var entry = Assert.Single(host.Options.SearchProviders);
            Assert.Equal("CommerceGraphSearchProvider", host.Options.DefaultSearchProvider);
            Assert.Equal("CommerceGraphSearchProvider", entry.Name);
            Assert.IsType<CommerceGraphSearchProvider>(host.Provider);
            Assert.Equal("Optimizely.Commerce.GraphSearchProvider", Type.GetType(entry.Type)!.Assembly.GetName().Name);
            Assert.Equal(typeof(GraphSearchQueryBuilder), Type.GetType(entry.Parameters["queryBuilderType"]));
            Assert.Equal("No Indexer", Assert.Single(host.Options.Indexers).Name);
        }

        [Fact]
        public void FullTextSearch_queries_every_entry_class_and_ranks_documents_by_score()
        {
            var variant = TestHost.Document("TestVariant", 11, "Red Shirt", "sv");
            variant["Color"] = "crimson";
            var host = new TestHost(
                TestHost.Document("TestProduct", 10, "Shirt"),
                variant,
                TestHost.Document("TestBundle", 12, "Blue Jeans"));

            var results = host.Search("red shirt");

            var query = Assert.Single(host.Queries);
            Assert.All(EntryClasses, type => Assert.Contains($"{type}(locale: [ALL], limit: 20, where: {{ _fulltext: {{ match: \"red shirt\" }} }})", query));
            Assert.Equal(2, results.TotalCount);
            Assert.Equal([11, 10], results.Documents.Select(d => (int)d["_id"]!.Value!));
            var document = results.Documents[0];
            Assert.Equal(["Red Shirt", "CODE-11", "/images/11.jpg", "TestVariant", "catalog/11", 2.0],
                new[] { "name", "code", "image_url", "_metaclass", "_outline", "_score" }.Select(f => document[f]!.Value));
            Assert.Equal("crimson", ((JsonElement)document["Color"]!.Value!).GetString());
            // The product's answer carries only its own property beside the fixed fields.
            var product = results.Documents[1];
            Assert.Equal(
                ["_id", "name", "code", "image_url", "_metaclass", "_outline", "_score", "Color"],
                Enumerable.Range(0, product.FieldCount).Select(i => product[i].Name));
        }

        [Fact]
        public void NarrowedSearch_queries_the_matching_base_groups_in_the_content_language()
        {
            CultureInfo.CurrentUICulture = new CultureInfo("sv-SE");
            var host = new TestHost(
                TestHost.Document("TestPackage", 20, "Shirt pack", "sv"),
                TestHost.Document("TestDynamicPackage", 21, "Shirt mix", "en"),
                TestHost.Document("TestVariant", 22, "Shirt", "sv"));

            var results = host.Search("shirt", classTypes: ["Package"]);

            var query = Assert.Single(host.Queries);
            Assert.Contains("TestPackage(locale: [sv]", query);
            Assert.Contains("TestDynamicPackage(locale: [sv]", query);
            Assert.DoesNotContain("TestVariant(", query);
            Assert.Equal(20, (int)Assert.Single(results.Documents)["_id"]!.Value!);
        }

        [Theory]
        [InlineData("Outlet", "7", 70)]
        [InlineData("5c2d8e2a-3f51-4d7e-9a65-1f0b7a6c9e11", "3", 30)]
        [InlineData("Nowhere", "", null)]
        public void ScopedSearch_ands_the_resolved_catalog_ids(string catalogName, string catalogIds, int? foundId)
        {
            var host = new TestHost(
                TestHost.Document("TestVariant", 30, "Shirt", catalogId: 3),
                TestHost.Document("TestVariant", 70, "Shirt", catalogId: 7));

            var results = host.Search("shirt", catalogNames: [catalogName]);

            Assert.Contains($"where: {{ _and: [ {{ CatalogId: {{ in: [{catalogIds}] }} }}, {{ _fulltext: {{ match: \"shirt\" }} }} ] }}", Assert.Single(host.Queries));
            Assert.Equal(foundId == null ? [] : [foundId.Value], results.Documents.Select(d => (int)d["_id"]!.Value!));
        }

        [Fact]
        public void ErrorPaths_give_an_empty_result()
        {
            var emptyPhrase = new TestHost(TestHost.Document("TestVariant", 1, "Shirt"));
            Assert.Equal(0, emptyPhrase.Search("").TotalCount);
            Assert.Equal(0, emptyPhrase.Provider.Search("tests", new OtherCriteria()).TotalCount);
            Assert.Empty(emptyPhrase.Queries);

            foreach (var answer in new[] { "{\"errors\": [{\"message\": \"bad\"}]}", "not json" })
            {
                var host = new TestHost((query, variables) => answer);
                var results = host.Search("shirt");
                Assert.Single(host.Queries);
                Assert.Equal(0, results.TotalCount);
                Assert.Empty(results.Documents);
            }

            // A quote is escaped once; a backslash or a line break is searched as it stands.
            var quoted = new TestHost(TestHost.Document("TestVariant", 2, "a\\\"b"), TestHost.Document("TestVariant", 3, "red\nshirt"));
            quoted.Search("say \"hi\"");
            Assert.Contains("match: \"say \\\"hi\\\"\"", quoted.Queries[0]);
            Assert.Equal([2], quoted.Search("a\\\"b").Documents.Select(d => (int)d["_id"]!.Value!));
            Assert.Equal([3], quoted.Search("red\nshirt").Documents.Select(d => (int)d["_id"]!.Value!));
        }

        [Fact]
        public void IndexSide_is_accepted_or_refused()
        {
            var provider = new TestHost().Provider;

            provider.Index("tests", "scope", new GraphSearchDocument());
            provider.Commit("tests");
            provider.Close("tests", "scope");
            Assert.Equal(0, provider.Remove("tests", "scope", "key", "value"));
            Assert.Throws<NotSupportedException>(() => provider.RemoveAll("tests", "scope"));
            Assert.Throws<NotSupportedException>(() => provider.QueryBuilderType);
            Assert.Throws<NotSupportedException>(() => new GraphSearchQueryBuilder().BuildQuery(new CatalogEntrySearchCriteria()));
        }

        private sealed class OtherCriteria : ISearchCriteria
        {
        }
    }
}
