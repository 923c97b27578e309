// Stand-in for the phone's isolated storage, over a real folder (PHONE_STORE). Paths use the
// phone's `\` separator; a pattern such as `Pictures\` or `Pictures\x\*.*` lists that folder.
using System;
using System.IO;
using System.Linq;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageFile : IDisposable
    {
        /// <summary>
        /// Every store that the stub hands out is this one folder, so every app run on this host
        /// shares it. The phone gives each app its own store.
        /// </summary>
        private static string Root => Environment.GetEnvironmentVariable("PHONE_STORE") ?? Path.Combine(Path.GetTempPath(), "phone", "store");

        public static IsolatedStorageFile GetUserStoreForApplication()
        {
            Directory.CreateDirectory(Root);
            return new IsolatedStorageFile();
        }

        internal string FullPath(string path)
        {
            return Path.Combine(Root, path.Replace('\\', '/'));
        }

        private string[] List(string searchPattern, Func<string, string, string[]> list)
        {
            string full = FullPath(searchPattern);
            string pattern = Path.GetFileName(full);
            return list(Path.GetDirectoryName(full), pattern == "" ? "*" : pattern).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        public string[] GetFileNames(string searchPattern)
        {
            return List(searchPattern, Directory.GetFiles);
        }

        public string[] GetDirectoryNames(string searchPattern)
        {
            return List(searchPattern, Directory.GetDirectories);
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(FullPath(path));
        }

        public bool FileExists(string path)
        {
            return File.Exists(FullPath(path));
        }

        public void CreateDirectory(string dir)
        {
            Directory.CreateDirectory(FullPath(dir));
        }

        public void DeleteDirectory(string dir)
        {
            Directory.Delete(FullPath(dir));
        }

        public void DeleteFile(string file)
        {
            File.Delete(FullPath(file));
        }

        public IsolatedStorageFileStream OpenFile(string path, FileMode mode)
        {
            return new IsolatedStorageFileStream(path, mode, this);
        }

        public IsolatedStorageFileStream OpenFile(string path, FileMode mode, FileAccess access)
        {
            return new IsolatedStorageFileStream(path, mode, access, this);
        }

        public void Dispose() { }
    }

    public class IsolatedStorageFileStream : FileStream
    {
        public IsolatedStorageFileStream(string path, FileMode mode, IsolatedStorageFile isf)
            : base(isf.FullPath(path), mode)
        {
        }

        public IsolatedStorageFileStream(string path, FileMode mode, FileAccess access, IsolatedStorageFile isf)
            : base(isf.FullPath(path), mode, access)
        {
        }
    }
}
