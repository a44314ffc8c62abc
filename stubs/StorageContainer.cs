// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Storage.StorageContainer (not in MonoGame): a folder on disk.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    /// <summary>
    /// A container: a real folder; file and directory names are relative to it.
    /// </summary>
    public sealed class StorageContainer : IDisposable
    {
        private readonly string m_path;

        internal StorageContainer(string _path)
        {
            m_path = _path;
        }

        public Stream CreateFile(string _file)
        {
            return File.Create(Path.Combine(m_path, _file));
        }

        public Stream OpenFile(string _file, FileMode _mode)
        {
            return File.Open(Path.Combine(m_path, _file), _mode);
        }

        public void DeleteFile(string _file)
        {
            File.Delete(Path.Combine(m_path, _file));
        }

        public bool FileExists(string _file)
        {
            return File.Exists(Path.Combine(m_path, _file));
        }

        public bool DirectoryExists(string _directory)
        {
            return Directory.Exists(Path.Combine(m_path, _directory));
        }

        public void CreateDirectory(string _directory)
        {
            Directory.CreateDirectory(Path.Combine(m_path, _directory));
        }

        /// <summary>
        /// Files are written through as they close, so there is nothing left to commit.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
