using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Primitives;

namespace Calrara.App.Helpers
{
    public class ResourceFileInfo : IFileInfo
    {
        private readonly string _resourcePath;

        public ResourceFileInfo(string path)
        {
            _resourcePath = path;
            Name = Path.GetFileName(path);
        }

        public Stream CreateReadStream()
        {
            // The manifest resource is looked up by the full path given, not by Name.
            return typeof(ResourceFileInfo).GetTypeInfo().Assembly.GetManifestResourceStream(_resourcePath);
        }

        /// <summary>
        /// This tests the full path, as CreateReadStream looks it up, against the manifest
        /// resource names.
        /// </summary>
        public bool Exists => typeof(ResourceFileInfo).GetTypeInfo().Assembly
            .GetManifestResourceNames().Contains(_resourcePath);

        public long Length { get { using var stream = CreateReadStream(); return stream?.Length ?? -1; } }
        /// <summary>
        /// Always null: the file lives only in the assembly, and a path here would make the
        /// configuration providers open it from disk instead of calling CreateReadStream.
        /// </summary>
        public string PhysicalPath => null;
        public string Name { get; }
        /// <summary>
        /// This is the current time on every read, so the value changes from one call to the next.
        /// </summary>
        public DateTimeOffset LastModified => DateTimeOffset.Now;
        public bool IsDirectory => false;
    }

    public class ResourceFileProvider : IFileProvider
    {
        public IFileInfo GetFileInfo(string subpath)
        {
            return new ResourceFileInfo(subpath);
        }

        public IDirectoryContents GetDirectoryContents(string subpath)
        {
            return new ResourceDirectoryContents();
        }

        public IChangeToken Watch(string filter)
        {
            return new ResourceChangeToken();
        }
    }
}
