/*
 * Stand-in for the graph service and its client (Optimizely.ContentGraph.Core): an in-memory
 * client that parses the query with GraphQL-Parser and answers each root field from the documents
 * it was created with. A document is the field's when its _concreteType is the field's name; the
 * locale and where arguments filter, _score counts the phrase's words found in what matched,
 * items are ranked by it and cut to the limit, and each item holds just the selected fields.
 */
using GraphQLParser;
using GraphQLParser.AST;
using GraphQLParser.Exceptions;
using System.Globalization;
using System.Text.Json.Nodes;

namespace Optimizely.ContentGraph.Core
{
    public interface IClient
    {
        string Query(string query, object variables);
    }

    public class InMemoryGraphClient : IClient
    {
        private readonly IEnumerable<JsonObject> _documents;

        public InMemoryGraphClient(IEnumerable<JsonObject> documents)
        {
            _documents = documents;
        }

        public string Query(string query, object variables)
        {
            GraphQLDocument document;
            try
            {
                document = Parser.Parse(query);
            }
            catch (GraphQLParserException exception)
            {
                return new JsonObject { ["errors"] = new JsonArray(new JsonObject { ["message"] = exception.Message }) }.ToJsonString();
            }

            var data = new JsonObject();
            foreach (var field in document.Definitions.OfType<GraphQLOperationDefinition>().SelectMany(o => o.SelectionSet.Selections.OfType<GraphQLField>()))
            {
                data[field.Name.StringValue] = new JsonObject { ["items"] = new JsonArray(Answer(field).ToArray()) };
            }

            return new JsonObject { ["data"] = data }.ToJsonString();
        }

        private IEnumerable<JsonNode?> Answer(GraphQLField field)
        {
            var locales = (field.Arguments?.ValueFor("locale") as GraphQLListValue)?.Values?.Select(Text).ToList();
            var limit = field.Arguments?.ValueFor("limit") is GraphQLIntValue limitValue ? int.Parse(limitValue.Value.ToString()) : int.MaxValue;
            var where = field.Arguments?.ValueFor("where") as GraphQLObjectValue;
            var items = field.SelectionSet!.Selections.OfType<GraphQLField>().First(f => f.Name == "items");

            return _documents.Where(d => (string?)d["_concreteType"] == field.Name.StringValue)
                .Where(d => locales == null || locales.Contains("ALL") || locales.Contains((string?)d["Language"]?["Name"] ?? string.Empty))
                .Select(d => (Document: d, Found: where == null ? new HashSet<string>() : Found(d, where)))
                .Where(match => match.Found != null)
                .OrderByDescending(match => match.Found!.Count)
                .Take(limit)
                .Select(match => (JsonNode?)Select(match.Document, items.SelectionSet!, match.Found!.Count));
        }

        /// <summary>
        /// The words of the phrase found where the filter matched, or null when the filter does not
        /// hold. The names of one filter object must all hold; a name that is not an operator
        /// addresses a field of the node, nested objects going down nested fields.
        /// </summary>
        private static HashSet<string>? Found(JsonNode? node, GraphQLObjectValue filter)
        {
            var found = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var condition in filter.Fields ?? [])
            {
                var words = condition.Name.StringValue switch
                {
                    "_or" => Combine(node, condition.Value, all: false),
                    "_and" => Combine(node, condition.Value, all: true),
                    "_fulltext" => Found(JsonValue.Create(string.Join("\n", Strings(node))), (GraphQLObjectValue)condition.Value),
                    "match" => Match(NodeText(node), Text(condition.Value)),
                    "eq" => Equal(node, condition.Value) ? [] : null,
                    "in" => ((GraphQLListValue)condition.Value).Values?.Any(v => Equal(node, v)) == true ? [] : null,
                    var name => Found(node?[name], (GraphQLObjectValue)condition.Value)
                };
                if (words == null)
                {
                    return null;
                }

                found.UnionWith(words);
            }

            return found;
        }

        // _or holds when one of its filters holds, _and when all do; the words found are joined.
        private static HashSet<string>? Combine(JsonNode? node, GraphQLValue filters, bool all)
        {
            var found = ((GraphQLListValue)filters).Values?.Select(f => Found(node, (GraphQLObjectValue)f)).ToList() ?? [];
            var held = found.Where(f => f != null).ToList();
            return (all ? held.Count == found.Count : held.Any()) ? held.SelectMany(f => f!).ToHashSet(StringComparer.OrdinalIgnoreCase) : null;
        }

        // A word of the phrase that occurs in the text, ignoring case, is found; none found fails.
        private static HashSet<string>? Match(string? text, string phrase)
        {
            var words = phrase.Split(' ', StringSplitOptions.RemoveEmptyEntries).Where(w => text?.Contains(w, StringComparison.OrdinalIgnoreCase) == true).ToHashSet();
            return words.Any() ? words : null;
        }

        private static bool Equal(JsonNode? node, GraphQLValue value)
        {
            var text = NodeText(node);
            var expected = Text(value);
            return text == expected
                || double.TryParse(text, CultureInfo.InvariantCulture, out var number) && double.TryParse(expected, CultureInfo.InvariantCulture, out var expectedNumber) && number == expectedNumber;
        }

        private static IEnumerable<string> Strings(JsonNode? node)
        {
            return node switch
            {
                JsonObject jsonObject => jsonObject.SelectMany(p => Strings(p.Value)),
                JsonArray jsonArray => jsonArray.SelectMany(Strings),
                JsonValue jsonValue when jsonValue.TryGetValue<string>(out var text) => [text],
                _ => []
            };
        }

        private static string? NodeText(JsonNode? node)
        {
            return node is JsonValue jsonValue && jsonValue.TryGetValue<string>(out var text) ? text : node?.ToJsonString();
        }

        private static string Text(GraphQLValue value)
        {
            return value switch
            {
                GraphQLStringValue stringValue => stringValue.Value.ToString(),
                GraphQLIntValue intValue => intValue.Value.ToString(),
                GraphQLFloatValue floatValue => floatValue.Value.ToString(),
                GraphQLEnumValue enumValue => enumValue.Name.StringValue,
                _ => string.Empty
            };
        }

        // Just the selected fields, sub-selections as nested objects, null where the node lacks one.
        private static JsonObject Select(JsonNode node, GraphQLSelectionSet selectionSet, int score)
        {
            var item = new JsonObject();
            foreach (var field in selectionSet.Selections.OfType<GraphQLField>())
            {
                var name = field.Name.StringValue;
                var value = node[name];
                item[name] = name == "_score" ? JsonValue.Create(score)
                    : field.SelectionSet == null || value == null ? value?.DeepClone()
                    : Select(value, field.SelectionSet, score);
            }

            return item;
        }
    }
}
