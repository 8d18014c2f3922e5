/*
 * Content reference of an entry; only Id is read, and it becomes the document's _id field.
 */
namespace Optimizely.Commerce.GraphSearchProvider.Models
{
    internal class ContentLink
    {
        public int Id { get; set; }
        public int WorkId { get; set; }
        public string ProviderName { get; set; } = string.Empty;
    }
}
