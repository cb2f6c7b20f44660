/*
 * Stand-in for the CMS host (EPiServer CMS 11): content, its repository and blobs, with only the
 * members the add-on calls. Content is kept in memory and blobs are files under a folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Framework.Blobs;
using EPiServer.Security;

namespace EPiServer
{
    public interface IContentRepository
    {
        T Get<T>(ContentReference contentLink) where T : ContentBase;
        T GetDefault<T>(ContentReference parentLink) where T : ContentBase;
        IEnumerable<T> GetChildren<T>(ContentReference contentLink) where T : ContentBase;
        ContentReference Save(ContentBase content, SaveAction action, AccessLevel access);
    }

    public class ContentRepository : IContentRepository
    {
        private readonly Dictionary<ContentReference, ContentBase> _contents = new Dictionary<ContentReference, ContentBase>();

        public T Get<T>(ContentReference contentLink) where T : ContentBase
        {
            lock (_contents)
            {
                // A missing link throws KeyNotFoundException in this stub, where the CMS throws
                // ContentNotFoundException. The stored instance itself is returned, not a
                // read-only copy.
                return (T)_contents[contentLink];
            }
        }

        public T GetDefault<T>(ContentReference parentLink) where T : ContentBase
        {
            var content = Activator.CreateInstance<T>();
            content.ParentLink = parentLink;
            return content;
        }

        public IEnumerable<T> GetChildren<T>(ContentReference contentLink) where T : ContentBase
        {
            lock (_contents)
            {
                return _contents.Values.OfType<T>().Where(content => contentLink.Equals(content.ParentLink)).ToList();
            }
        }

        /// <summary>
        /// The action and access level are ignored in this stub, while the CMS uses them to decide
        /// on publishing and on the access check.
        /// </summary>
        public ContentReference Save(ContentBase content, SaveAction action, AccessLevel access)
        {
            lock (_contents)
            {
                content.ContentLink = content.ContentLink ?? new ContentReference(_contents.Count + 1);
                _contents[content.ContentLink] = content;
                return content.ContentLink;
            }
        }
    }
}

namespace EPiServer.Core
{
    public class ContentReference
    {
        public ContentReference(int id)
        {
            ID = id;
        }

        public int ID { get; }
        public override bool Equals(object obj) => (obj as ContentReference)?.ID == ID;
        public override int GetHashCode() => ID;
    }

    public abstract class ContentBase
    {
        public string Name { get; set; }
        public ContentReference ContentLink { get; set; }
        public ContentReference ParentLink { get; set; }
    }

    public class ContentFolder : ContentBase
    {
    }

    public class MediaData : ContentBase
    {
        public Uri BinaryDataContainer { get; } = new Uri("blob://default/" + Guid.NewGuid().ToString("N"));
        public Blob BinaryData { get; set; }
    }

    public class ImageData : MediaData
    {
    }
}

namespace EPiServer.DataAccess
{
    public enum SaveAction
    {
        Publish
    }
}

namespace EPiServer.Security
{
    public enum AccessLevel
    {
        NoAccess
    }
}

namespace EPiServer.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ContentTypeAttribute : Attribute
    {
        public string GUID { get; set; }
        public bool AvailableInEditMode { get; set; }
    }
}

namespace EPiServer.Framework.Blobs
{
    public class Blob
    {
        public Blob(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }

        public Stream OpenWrite()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            return File.Create(FilePath);
        }
    }

    public interface IBlobFactory
    {
        Blob CreateBlob(Uri container, string extension);
    }

    public class FileBlobFactory : IBlobFactory
    {
        private readonly string _folder;

        public FileBlobFactory(string folder)
        {
            _folder = folder;
        }

        public Blob CreateBlob(Uri container, string extension)
        {
            return new Blob(Path.Combine(_folder, container.AbsolutePath.Trim('/'), Guid.NewGuid().ToString("N") + extension));
        }
    }
}
