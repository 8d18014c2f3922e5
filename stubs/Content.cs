/*
 * Stand-in for the commerce host's content framework (EPiServer, EPiServer.Core,
 * EPiServer.DataAbstraction, EPiServer.DataAnnotations, EPiServer.Globalization): the property
 * types and attributes that entry classes use, an in-memory content loader, and a content type
 * repository that reads content types from the model classes.
 */
using EPiServer.Core;
using EPiServer.DataAbstraction;
using System.Globalization;
using System.Reflection;

namespace EPiServer.Core
{
    public class XhtmlString
    {
    }

    public class PropertyNumber
    {
    }

    public class PropertyFloatNumber
    {
    }

    public class PropertyString
    {
    }

    public class PropertyLongString
    {
    }

    public record ContentReference(int ID);

    public enum VersionStatus
    {
        CheckedOut,
        Published
    }
}

namespace EPiServer
{
    public interface IContentLoader
    {
        IEnumerable<T> GetChildren<T>(ContentReference contentLink);
    }

    public class InMemoryContentLoader : IContentLoader
    {
        private readonly Dictionary<ContentReference, List<object>> _children = new Dictionary<ContentReference, List<object>>();

        public void AddChild(ContentReference parentLink, object content)
        {
            if (!_children.TryGetValue(parentLink, out var children))
            {
                _children[parentLink] = children = new List<object>();
            }

            children.Add(content);
        }

        public IEnumerable<T> GetChildren<T>(ContentReference contentLink)
        {
            return _children.TryGetValue(contentLink, out var children) ? children.OfType<T>() : Enumerable.Empty<T>();
        }
    }
}

namespace EPiServer.Globalization
{
    public static class ContentLanguage
    {
        // The host sets no other language here, so the current UI culture is the content language.
        public static CultureInfo PreferredCulture => CultureInfo.CurrentUICulture;
    }
}

namespace EPiServer.DataAbstraction
{
    public class PropertyDefinition
    {
        public string Name { get; set; } = string.Empty;
    }

    public class ContentType
    {
        public IEnumerable<PropertyDefinition> PropertyDefinitions { get; set; } = new List<PropertyDefinition>();
    }

    public interface IContentTypeRepository
    {
        ContentType Load(Type modelType);
    }

    public class ContentTypeRepository : IContentTypeRepository
    {
        public ContentType Load(Type modelType)
        {
            // As the host's type synchronisation does, each public virtual instance property of the
            // model class becomes a property definition; a property that is not virtual is left out.
            return new ContentType
            {
                PropertyDefinitions = modelType.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                    .Where(p => p.GetMethod is { IsVirtual: true, IsFinal: false })
                    .Select(p => new PropertyDefinition { Name = p.Name }).ToList()
            };
        }
    }
}

namespace EPiServer.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SearchableAttribute : Attribute
    {
        public SearchableAttribute(bool isSearchable = true)
        {
            IsSearchable = isSearchable;
        }

        public bool IsSearchable { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class BackingTypeAttribute : Attribute
    {
        public BackingTypeAttribute(Type backingType)
        {
            BackingType = backingType;
        }

        public Type BackingType { get; }
    }
}
