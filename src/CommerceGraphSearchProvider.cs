/*
 * Serves catalog entry searches by sending one GraphQL query through the content graph client and
 * deserializing its data section into result sections. Only Search does work: indexing and
 * committing calls are accepted and ignored, Remove reports zero, and RemoveAll and
 * QueryBuilderType throw NotSupportedException. Criteria other than CatalogEntrySearchCriteria, an
 * empty phrase, or a response without a data object all yield an empty result.
 */
using EPiServer.Commerce.Catalog.ContentTypes;
using Mediachase.Search;
using Mediachase.Search.Extensions;
using Optimizely.Commerce.GraphSearchProvider.Internal;
using Optimizely.Commerce.GraphSearchProvider.Models;
using Optimizely.ContentGraph.Core;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Optimizely.Commerce.GraphSearchProvider
{
    public class CommerceGraphSearchProvider : SearchProvider
    {
        private readonly IClient _client;

        public CommerceGraphSearchProvider(IClient client)
        {
            _client = client;
        }

        public override string QueryBuilderType => throw new NotSupportedException();

        public override void Close(string applicationName, string scope)
        {
        }

        public override void Commit(string applicationName)
        {
        }

        public override void Index(string applicationName, string scope, ISearchDocument document)
        {
        }

        public override int Remove(string applicationName, string scope, string key, string value)
        {
            return 0;
        }

        public override void RemoveAll(string applicationName, string scope)
        {
            throw new NotSupportedException();
        }

        public override ISearchResults Search(string applicationName, ISearchCriteria criteria)
        {
            var searchResults = new GraphSearchResult(new Dictionary<string, CatalogEntrySection>(), criteria);
            if (criteria is CatalogEntrySearchCriteria catalogEntrySearchCriteria)
            {
                var classTypes = catalogEntrySearchCriteria.ClassTypes.Cast<string>().Select(x => x.ToLower()).ToList();
                var catalogNames = catalogEntrySearchCriteria.CatalogNames.Cast<string>().ToList();

                // Class types are lowercased. When any are given, the locale is the current
                // content language; otherwise it is ALL. Results are capped at 20.
                var queryBuilderParams = new QueryBuilderParameters
                {
                    SearchPhrase = catalogEntrySearchCriteria.SearchPhrase,
                    Locale = new[] { classTypes.Any() ? GetCurrentLocale() : "ALL" },
                    Limit = 20,
                    ClassTypes = classTypes,
                    CatalogNames = catalogNames
                };

                // This check runs after the parameters are built, so a null or empty phrase
                // returns before any escaping or graph call.
                if (string.IsNullOrEmpty(queryBuilderParams.SearchPhrase))
                {
                    return new GraphSearchResult(new Dictionary<string, CatalogEntrySection>(), criteria);
                }

                // Escapes each backslash, double quote and line break, so the phrase stays one
                // GraphQL string: say "hi" becomes say \"hi\", and a\"b becomes a\\\"b.
                queryBuilderParams.SearchPhrase = Regex.Replace(queryBuilderParams.SearchPhrase, "[\\\\\"\r\n]", m => m.Value == "\r" ? "\\r" : m.Value == "\n" ? "\\n" : "\\" + m.Value);

                var queryBuilder = new GraphSearchQueryBuilder();
                // The names of the discovered entry classes are passed to the deserializer along
                // with the raw data.
                var entryTypeNames = CommerceEntryTypeExtensions.GetAllEntryTypes().Select(x => x.Type.Name).ToArray();
                var graphQuery = queryBuilder.BuildGraphQuery(queryBuilderParams, true);
                var result = ParseJson(_client.Query(graphQuery, new { }));
                // A failed parse yields a default JsonElement whose ValueKind is Undefined, so a
                // malformed response falls through to the empty result.
                if (result.ValueKind == JsonValueKind.Object && result.TryGetProperty("data", out var dataElement))
                {
                    // A null from the deserializer is replaced by an empty dictionary.
                    searchResults = new GraphSearchResult(GraphQLDeserializer.DeserializeDynamicSections(dataElement.GetRawText(), entryTypeNames) ?? new Dictionary<string, CatalogEntrySection>(), criteria);
                }
            }

            return searchResults;
        }

        private static JsonElement ParseJson(string json)
        {
            try
            {
                using var document = JsonDocument.Parse(json);
                return document.RootElement.Clone();
            }
            catch
            {
                return new JsonElement();
            }
        }

        private static string GetCurrentLocale()
        {
            // Returns the two-letter ISO code of the preferred content culture, such as en for
            // en-GB.
            return EPiServer.Globalization.ContentLanguage.PreferredCulture.TwoLetterISOLanguageName;
        }
    }
}
