/*
 * Pairs a CLR type with its properties; the query builder queries the type's short Name and
 * selects each property name as a field.
 */
namespace Optimizely.Commerce.GraphSearchProvider.Models
{
    internal class CatalogEntryType
    {
        public Type Type { get; set; } = default!;
        public IEnumerable<EntryProperty> Properties { get; set; } = default!;
    }

    internal class EntryProperty
    {
        public EntryProperty(string name, Type type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; set; }
        public Type Type { get; set; }
    }
}
