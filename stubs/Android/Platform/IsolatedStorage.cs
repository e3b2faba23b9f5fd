// Stands in for the app's private storage that Xamarin.Forms' Android platform hands out as the
// isolated store (UriImageSource keeps its downloaded-image cache there): a folder "IsolatedStorage"
// in the app's data folder (MIMEREL_DATA_DIR, else LocalApplicationData/MimeRel), found at each call.
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    sealed class AppIsolatedStorage : IIsolatedStorageFile
    {
        static string Root
        {
            get
            {
                string data = Environment.GetEnvironmentVariable("MIMEREL_DATA_DIR");
                if (string.IsNullOrEmpty(data))
                    data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MimeRel");
                string root = Path.Combine(data, "IsolatedStorage");
                Directory.CreateDirectory(root);
                return root;
            }
        }

        static string Full(string path) => Path.Combine(Root, path.TrimStart('/', '\\'));

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }
}
