/*
 * Language of a returned entry, read from its Language object.
 */
namespace Optimizely.Commerce.GraphSearchProvider.Models
{
    internal class Language
    {
        public string Name { get; set; } = string.Empty;
    }
}
