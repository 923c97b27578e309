// Stand-in for XNA's media library on the phone, over a real folder (PHONE_MEDIA): a picture's
// token is its file name there, and saved pictures go into its "Saved Pictures" folder.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class Picture
    {
        private readonly string path;

        internal Picture(string path)
        {
            this.path = path;
        }

        public string Name => Path.GetFileName(path);

        public Stream GetImage()
        {
            return File.OpenRead(path);
        }
    }

    public sealed class MediaLibrary : IDisposable
    {
        internal static string Folder => Environment.GetEnvironmentVariable("PHONE_MEDIA") ?? Path.Combine(Path.GetTempPath(), "phone", "media");

        public Picture GetPictureFromToken(string token)
        {
            return new Picture(Path.Combine(Folder, token));
        }

        public Picture SavePicture(string name, Stream source)
        {
            string folder = Directory.CreateDirectory(Path.Combine(Folder, "Saved Pictures")).FullName;
            string path = Path.Combine(folder, name);
            for (int i = 1; File.Exists(path); i++)
            {
                path = Path.Combine(folder, Path.GetFileNameWithoutExtension(name) + " (" + i + ")" + Path.GetExtension(name));
            }
            using (FileStream target = File.Create(path))
            {
                source.CopyTo(target);
            }
            return new Picture(path);
        }

        public void Dispose() { }
    }
}
