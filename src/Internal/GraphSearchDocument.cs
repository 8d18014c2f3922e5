/*
 * Adapts one catalog entry into a search document. It starts with a fixed set of named fields,
 * then adds one field for each known entry property that the entry actually carried. All fields
 * live in one list that the indexers, Add and RemoveField read and change. Names are compared
 * ignoring case everywhere except in the ExtraProperties key check.
 */
using Mediachase.Search;
using Mediachase.Search.Extensions;
using Optimizely.Commerce.GraphSearchProvider.Models;

namespace Optimizely.Commerce.GraphSearchProvider.Internal
{

    internal class GraphSearchDocument : ISearchDocument
    {
        private readonly List<ISearchField> _fields;

        public GraphSearchDocument()
        {
            _fields = new List<ISearchField>();
        }

        public GraphSearchDocument(CatalogEntryItem item)
        {
            _fields = new List<ISearchField>
            {
                new SearchField("_id", item.ContentLink.Id),
                new SearchField("name", item.Name),
                new SearchField("code", item.Code),
                new SearchField("image_url", item.DefaultImageUrl),
                new SearchField("_metaclass", item._concreteType),
                new SearchField("_outline", item.RelativePath),
                new SearchField("_score", item._score)
            };

            // Add dynamic fields from ExtraProperties
            foreach (var property in CommerceEntryPropertyExtensions.GetAllEntryProperties())
            {
                var propertyName = property.Name;

                // Fixed fields win: an entry property whose name equals one of the seven built-in
                // names ignoring case, such as Name or Code, is never added a second time.
                if (!_fields.Any(f => f.Name.Equals(propertyName, StringComparison.OrdinalIgnoreCase)))
                {
                    // ContainsKey uses the deserialized dictionary's exact-case comparison, so a
                    // property is added only when the response used the same spelling. An absent
                    // property gets no field at all rather than a null one.
                    if (item.ExtraProperties != null && item.ExtraProperties.ContainsKey(propertyName))
                    {
                        var value = GetFieldValue(propertyName, item);
                        _fields.Add(new SearchField(propertyName, value));
                    }
                }
            }
        }

        public ISearchField this[int index] => _fields[index];

        /// <summary>
        /// SingleOrDefault returns null when nothing matches and throws when two fields share a
        /// name ignoring case; Add does not prevent such duplicates.
        /// </summary>
        public ISearchField this[string name]
            => _fields.SingleOrDefault(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

        public int FieldCount => _fields.Count;

        public void Add(ISearchField field)
        {
            _fields.Add(field);
        }

        public void RemoveField(string name)
        {
            _fields.RemoveAll(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns the value of the first ExtraProperties key equal to field ignoring case, or null
        /// if none matches. For example, field Color with ExtraProperties {"Color": red} yields the
        /// JsonElement holding red.
        /// </summary>
        private static object GetFieldValue(string field, CatalogEntryItem item)
        {
            // Check in ExtraProperties
            foreach (var key in item.ExtraProperties.Keys)
            {
                if (item.ExtraProperties.TryGetValue(key, out var value))
                {
                    if (key.Equals(field, StringComparison.OrdinalIgnoreCase))
                    {
                        return value;
                    }
                }
            }

            return null;
        }
    }
}
