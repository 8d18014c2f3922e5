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

        // Properties that several entry types share are equal by name and type, so Distinct merges them.
        public override bool Equals(object? obj) => obj is EntryProperty other && Name == other.Name && Type == other.Type;

        public override int GetHashCode() => HashCode.Combine(Name, Type);
    }
}
