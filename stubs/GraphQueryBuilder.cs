/*
 * Stand-in for the graph query builder library (Optimizely.Graph.QueryBuilder): writes the GraphQL
 * text of a named query with one field for each type query. Dotted names nest, both in the
 * selected fields (ContentLink.Id becomes ContentLink { Id }) and in filters
 * (ContentLink: { Id: { eq: 42 } }).
 */
namespace Optimizely.Graph.QueryBuilder
{
    public class GraphQuery
    {
        public string Query { get; set; } = string.Empty;
    }

    public class GraphQueryBuilder
    {
        private readonly List<GraphQuery> _typeQueries = new List<GraphQuery>();
        private string _operationName = string.Empty;
        private GraphQuery? _query;

        public GraphQueryBuilder OperationName(string operationName)
        {
            _operationName = operationName;
            return this;
        }

        public GraphQueryBuilder AddQuery(GraphQuery typeQuery)
        {
            _typeQueries.Add(typeQuery);
            return this;
        }

        public GraphQueryBuilder BuildQueries()
        {
            // With no type query there is nothing to ask, and GetQuery gives null.
            _query = _typeQueries.Any()
                ? new GraphQuery { Query = $"query {_operationName} {{\n{string.Join("\n", _typeQueries.Select(q => q.Query))}\n}}" }
                : null;
            return this;
        }

        public GraphQuery? GetQuery()
        {
            return _query;
        }
    }

    public abstract class BaseTypeQueryBuilder
    {
        private readonly string _typeName;
        private readonly List<string> _arguments = new List<string>();
        private readonly List<FilterExpression> _filters = new List<FilterExpression>();
        private string[] _fields = [];

        protected BaseTypeQueryBuilder(string typeName)
        {
            _typeName = typeName;
        }

        public BaseTypeQueryBuilder Fields(params string[] fields)
        {
            _fields = fields;
            return this;
        }

        public BaseTypeQueryBuilder Locales(params string[] locales)
        {
            // Locales are enum values, written without quotes.
            _arguments.Add($"locale: [{string.Join(", ", locales)}]");
            return this;
        }

        public BaseTypeQueryBuilder Limit(int limit)
        {
            _arguments.Add($"limit: {limit}");
            return this;
        }

        public BaseTypeQueryBuilder Where(string field, StringFilterOperators filter)
        {
            _filters.Add(FilterExpression.Field(field, filter));
            return this;
        }

        public BaseTypeQueryBuilder WhereOr(params FilterExpression[] filters)
        {
            _filters.Add(FilterExpression.Group("_or", filters));
            return this;
        }

        public BaseTypeQueryBuilder WhereAnd(params FilterExpression[] filters)
        {
            _filters.Add(FilterExpression.Group("_and", filters));
            return this;
        }

        public GraphQuery ToTypeQuery()
        {
            var arguments = _filters.Any() ? _arguments.Append($"where: {{ {string.Join(", ", _filters)} }}") : _arguments;
            return new GraphQuery { Query = $"  {_typeName}({string.Join(", ", arguments)}) {{\n    items {{ {Selection(_fields)} }}\n  }}" };
        }

        private static string Selection(IEnumerable<string> fields)
        {
            // Fields that share the part before the first dot are selected once, with the rest as
            // their sub-selection.
            return string.Join(" ", fields.GroupBy(f => f.Split('.')[0]).Select(group =>
            {
                var subFields = group.Where(f => f.Contains('.')).Select(f => f[(f.IndexOf('.') + 1)..]).ToList();
                return subFields.Any() ? $"{group.Key} {{ {Selection(subFields)} }}" : group.Key;
            }));
        }
    }

    public class TypeQueryBuilder : BaseTypeQueryBuilder
    {
        public TypeQueryBuilder(string typeName) : base(typeName)
        {
        }
    }

    public class FilterExpression
    {
        private readonly string _text;

        private FilterExpression(string text)
        {
            _text = text;
        }

        public static FilterExpression Field(string name, StringFilterOperators filter)
        {
            return new FilterExpression(name.Split('.').Reverse().Aggregate(filter.ToString(), (inner, part) => $"{part}: {{ {inner} }}"));
        }

        public static FilterExpression Group(string name, params FilterExpression[] filters)
        {
            return new FilterExpression($"{name}: [ {string.Join(", ", filters.Select(f => $"{{ {f} }}"))} ]");
        }

        public override string ToString()
        {
            return _text;
        }
    }

    public class StringFilterOperators
    {
        private readonly List<string> _operators = new List<string>();

        // The text is written in quotes as given; escaping its quotes is the caller's part.
        public StringFilterOperators Match(string text)
        {
            _operators.Add($"match: \"{text}\"");
            return this;
        }

        public StringFilterOperators Eq(string value, bool isString)
        {
            _operators.Add($"eq: {Value(value, isString)}");
            return this;
        }

        // The values come comma-separated, as in 3, 7.
        public StringFilterOperators In(string values, bool isString)
        {
            var items = values.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            _operators.Add($"in: [{string.Join(", ", items.Select(v => Value(v, isString)))}]");
            return this;
        }

        public override string ToString()
        {
            return string.Join(", ", _operators);
        }

        // false writes the value bare, as a number.
        private static string Value(string value, bool isString)
        {
            return isString ? $"\"{value}\"" : value;
        }
    }
}
