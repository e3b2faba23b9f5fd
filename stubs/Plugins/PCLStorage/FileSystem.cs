// Stand-in for PCLStorage (not served here): the app's local storage folder, which is the folder
// named by MIMEREL_DATA_DIR, else LocalApplicationData/MimeRel; created when missing.
using System;
using System.IO;

namespace PCLStorage
{
    public interface IFolder
    {
        /// <summary>Full path of the folder.</summary>
        string Path { get; }
    }

    public interface IFileSystem
    {
        /// <summary>The folder where the app keeps its own files.</summary>
        IFolder LocalStorage { get; }
    }

    public static class FileSystem
    {
        static readonly IFileSystem current = new DataDirFileSystem();

        public static IFileSystem Current
        {
            get { return current; }
        }
    }

    public static class PortablePath
    {
        public static string Combine(params string[] paths)
        {
            return System.IO.Path.Combine(paths);
        }
    }

    class DataDirFileSystem : IFileSystem
    {
        // The setting is read at each use, so a test can point a new run at another folder.
        public IFolder LocalStorage
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("MIMEREL_DATA_DIR");
                if (string.IsNullOrEmpty(path))
                    path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MimeRel");
                Directory.CreateDirectory(path);
                return new Folder(path);
            }
        }
    }

    class Folder : IFolder
    {
        public Folder(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
