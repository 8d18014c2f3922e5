/*
 * Collects the sections of one graph response into a single ranked list of search documents. The
 * constructor counts all items and flattens every section into one list sorted by relevance score.
 * It then wraps each item in a GraphSearchDocument, and the remaining members forward list
 * operations to that collection.
 */
using Mediachase.Search;
using Optimizely.Commerce.GraphSearchProvider.Models;

namespace Optimizely.Commerce.GraphSearchProvider.Internal
{
    internal class GraphSearchDocuments : ISearchDocuments
    {
        private readonly List<ISearchDocument> _documents;

        public int TotalCount { get; set; }
        public int Count => _documents.Count;

        public bool IsReadOnly => false;

        public GraphSearchDocuments(Dictionary<string, CatalogEntrySection> result)
        {
            // Null sections or null item lists count as zero. TotalCount is set only here, so
            // later Add or Remove calls change Count but not TotalCount.
            TotalCount = result.Values.Sum(section =>
                                   section?.Items?.Count ?? 0);

            var flattenedItems = FlattenCatalogEntries(result);

            var documents = flattenedItems.Select(item => new GraphSearchDocument(item));

            _documents = documents.Cast<ISearchDocument>().ToList();
        }

        public ISearchDocument this[int index]
        {
            get => _documents[index];
            set => _documents[index] = value;
        }

        public void Add(ISearchDocument item)
        {
            _documents.Add(item);
        }

        public void Clear()
        {
            _documents.Clear();
        }

        public bool Contains(ISearchDocument item)
        {
            return _documents.Contains(item);
        }

        public void CopyTo(ISearchDocument[] array, int arrayIndex)
        {
            _documents.CopyTo(array, arrayIndex);
        }

        public IEnumerator<ISearchDocument> GetEnumerator()
        {
            return _documents.GetEnumerator();
        }

        public int IndexOf(ISearchDocument item)
        {
            return _documents.IndexOf(item);
        }

        public void Insert(int index, ISearchDocument item)
        {
            _documents.Insert(index, item);
        }

        public bool Remove(ISearchDocument item)
        {
            return _documents.Remove(item);
        }

        public void RemoveAt(int index)
        {
            _documents.RemoveAt(index);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _documents.GetEnumerator();
        }

        /// <summary>
        /// Merges items from all sections, skipping null ones, and sorts them by _score from
        /// highest to lowest. For example, a product section scored 0.4 and 2.1 plus a variant
        /// section scored 1.3 yields 2.1, 1.3, 0.4. OrderByDescending is stable, so equal scores
        /// keep the order in which they were collected.
        /// </summary>
        private static List<CatalogEntryItem> FlattenCatalogEntries(Dictionary<string, CatalogEntrySection> catalogEntrySections)
        {
            var allItems = new List<CatalogEntryItem>();

            foreach (var section in catalogEntrySections)
            {
                var catalogEntrySection = section.Value;
                if (catalogEntrySection?.Items != null)
                {
                    allItems.AddRange(catalogEntrySection.Items);
                }
            }
            // Sort by score in descending order
            return [.. allItems.OrderByDescending(item => item._score)];
        }
    }
}
