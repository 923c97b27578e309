/*
 * Stores, lists, moves, rotates and deletes photos in the application's isolated storage, and
 * keeps a text-file list of unlocked folders. Every saved photo becomes a full JPEG plus a
 * thumbnail with the same name and a TN_ prefix. That pairing is why file counts are halved and
 * why deleting a photo removes both files. Folder lock state is one string of pipe-wrapped folder
 * paths; the lock, unlock and query methods each read it in full and the first two rewrite it.
 * Rotation decodes a stream, remaps its pixels and re-encodes them to an in-memory JPEG, which the
 * replace path saves back under the same name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Marketplace;


namespace PhotoSafe
{
    public static class GlobalFunctions
    {
        /// <summary>
        /// Thumbnail width in pixels; the height is scaled by the same factor so the aspect ratio
        /// is kept.
        /// </summary>
        private static int ThumbnailSize = 125;
        
        //========================================================
      
        public static bool CheckIsTrial()
        {
            // Reads the license state from the phone marketplace API, creating a new instance on
            // every call.
            LicenseInformation license = new LicenseInformation();
            return license.IsTrial();
        }
        //========================================================
        public static void IsoStorage_AddSubFolder(string ParentFolderName, string FolderName)
        {
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Paths use a backslash separator, e.g. parent Pictures and name Trips give
                // Pictures\Trips.
                string s = ParentFolderName + @"\" + FolderName;
                if (!iso.DirectoryExists(s))
                {
                    iso.CreateDirectory(s);
                    // In unsecure mode a new folder joins the unlocked list at once; otherwise it
                    // would count as locked and be left out of the folder list in that mode.
                    if (App.userMode == App.UserMode.Unsecure) { IsoStorage_UnlockFolder(s); }
                }
            }
        }
        //========================================================
        public static FolderClass IsoStorage_GetSubFolders(string FolderName)
        {
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                var photoItems = new FolderClass();
                if (iso.DirectoryExists(FolderName))
                {
                    foreach (string dirName in iso.GetDirectoryNames(FolderName + @"\"))
                    {
                        bool isLocked = IsoStorage_IsFolderLocked(FolderName + @"\" + dirName);

                        var itemData = new FolderClass();
                        itemData.FolderName = dirName;
                        // Halved because each photo has two files: a folder with 3 photos holds 6
                        // files and shows a count of 3.
                        itemData.FileCount = iso.GetFileNames(FolderName + @"\" + dirName + @"\*.*").Length / 2;
                        itemData.Locked = isLocked;
                        itemData.LockImage = (isLocked ? "Images/Lock.png" : "Images/Unlock.png");
                        // The lock toggle is shown only in secure mode.
                        itemData.LockButtonVisibility = (App.userMode == App.UserMode.Secure ? "Visible" : "Collapsed");

                        if (itemData.FileCount == 0)
                        {
                            // An empty folder uses the packaged background image as its cover.
                            itemData.DefaultPhoto = new BitmapImage(new Uri("Background.png", UriKind.Relative));
                        }
                        else
                        {
                            string[] files = iso.GetFileNames(FolderName + @"\" + dirName + @"\*.*");
                            // A count of at least 1 means at least 2 files, so both indexes exist;
                            // the cover is files[0] when its name starts with TN_, otherwise
                            // files[1].
                            if (files[0].StartsWith("TN_"))
                            {
                                itemData.DefaultPhoto = IsoStorage_GetPhoto(FolderName + @"\" + dirName, files[0]);
                            }
                            else
                            {
                                itemData.DefaultPhoto = IsoStorage_GetPhoto(FolderName + @"\" + dirName, files[1]);
                            }
                        }
                        // if unsecure then only show unlocked
                        if ((App.userMode == App.UserMode.Secure) ||
                            (App.userMode == App.UserMode.Unsecure && !itemData.Locked)) {
                            photoItems.Add(itemData);
                        }
                    }
                }
                return photoItems;
            }
        }
        //========================================================
        public static bool IsoStorage_IsFolderLocked(string FolderName)
        {
            string unlockedFolders = GlobalFunctions.IsoStorage_ReadTextFile("Authentication", "UnlockedFolders");
            // Entries are wrapped in pipes, e.g. |Pictures\A||Pictures\B|, so Pictures\A cannot
            // match inside Pictures\AB. A folder is locked unless it is listed, so with no list
            // file every folder counts as locked.
            return (!(unlockedFolders.Contains("|" + FolderName + "|")));
        }
        //========================================================
        public static void IsoStorage_LockFolder(string FolderName)
        {
            string unlockedFolders = GlobalFunctions.IsoStorage_ReadTextFile("Authentication", "UnlockedFolders");
            // Replace removes every occurrence, so one call fully locks a name that was unlocked
            // more than once.
            unlockedFolders = unlockedFolders.Replace("|" + FolderName + "|", "");
            IsoStorage_SaveTextFile(unlockedFolders, "Authentication", "UnlockedFolders");
        }
        //========================================================
        public static void IsoStorage_UnlockFolder(string FolderName)
        {
            string unlockedFolders = GlobalFunctions.IsoStorage_ReadTextFile("Authentication", "UnlockedFolders");
            // Appends without checking for an existing entry, so repeated unlocks leave
            // duplicates, which a single lock removes together.
            unlockedFolders = unlockedFolders + "|" + FolderName + "|";
            IsoStorage_SaveTextFile(unlockedFolders, "Authentication", "UnlockedFolders");
        }

        //========================================================
        public static void IsoStorage_DeleteFolder(string FolderName)
        {
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Only files directly inside the folder are deleted before the directory itself is
                // removed.
                foreach (var f in iso.GetFileNames(FolderName + @"\*.*"))
                {
                    iso.DeleteFile(FolderName + @"\" + f);
                }
                iso.DeleteDirectory(FolderName);
            }
        }
        //========================================================
        public static int IsoStorage_GetFileCount(string FolderName)
        {
            int retVal = 0;
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (iso.DirectoryExists(FolderName))
                {
                    // Counts files in the folder and in each immediate subfolder, one level deep;
                    // e.g. subfolders holding 3 and 2 photos give 10 files and a result of 5.
                    retVal += iso.GetFileNames(FolderName + @"\*.*").Length;
                    foreach (string dirName in iso.GetDirectoryNames(FolderName + @"\"))
                    {
                        retVal += iso.GetFileNames(FolderName + @"\" + dirName + @"\*.*").Length;
                    }
                }
            }
            // halve it because each photo is stored with a thumbnail
            return retVal / 2;
        }
        //========================================================
        public static void IsoStorage_SaveTextFile(string Text, string FolderName, string FileName)
        {
            // The .txt extension is added here, so callers pass the bare file name.
            string filename = FolderName + @"\" + FileName + ".txt";

            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!iso.DirectoryExists(FolderName))
                {
                    iso.CreateDirectory(FolderName);
                }
                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(filename, FileMode.OpenOrCreate, iso))
                {
                    using (BinaryWriter sw = new BinaryWriter(stream))
                    {
                        // OpenOrCreate keeps the existing bytes, so the stream is truncated first;
                        // without this a shorter text would leave old bytes after the new data.
                        sw.BaseStream.SetLength(0);
                        // BinaryWriter writes a length-prefixed string, which is the format
                        // ReadString in IsoStorage_ReadTextFile expects.
                        sw.Write(Text);
                        sw.Close();
                    }
                }
            }
        }
        //========================================================
        public static string IsoStorage_ReadTextFile(string FolderName, string FileName)
        {
            string filename = FolderName + @"\" + FileName + ".txt";
            // Stays empty when the file does not exist, which the lock methods treat as an empty
            // list.
            string strTempVal = "";

            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (iso.FileExists(filename) == true)
                {
                    using (IsolatedStorageFileStream stream = iso.OpenFile(filename, FileMode.Open))
                    {
                        using (BinaryReader sr = new BinaryReader(stream))
                        {
                            strTempVal = sr.ReadString();
                            sr.Close();
                        }
                    }
                }
            }
            return strTempVal;
        }

        //========================================================
        public static void IsoStorage_SavePhoto(Stream PhotoStream, string FolderName)
        {
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!iso.DirectoryExists(FolderName))
                {
                    iso.CreateDirectory(FolderName);
                }
            }
            // A new GUID gives the photo a unique name, and the thumbnail reuses it with TN_ so
            // either file can be found from the other.
            string UID = System.Guid.NewGuid().ToString();
            string Filepath = FolderName + @"\" + UID + ".jpg";
            string ThumbnailFilepath = FolderName + @"\TN_" + UID + ".jpg";
            BitmapImage bi = new BitmapImage();
            bi.SetSource(PhotoStream);
            // Decoding into a WriteableBitmap supplies the pixels that SaveJpeg re-encodes, so the
            // stored photo is a fresh JPEG rather than a byte copy of the input.
            WriteableBitmap bitmap = new WriteableBitmap(bi);
            IsoStorage_SavePhoto(Filepath, ThumbnailFilepath, ref bi, ref bitmap);
         }
        //========================================================
        public static void IsoStorage_ReplacePhoto(Stream PhotoStream, string FolderName, string FileName)
        {
            // Both old files are deleted and rewritten under the same name, so references by file
            // name stay valid and the thumbnail is rebuilt from the new image.
            IsoStorage_DeletePhoto(FolderName, FileName);
            string Filepath = FolderName + @"\" + FileName;
            string ThumbnailFilepath = FolderName + @"\TN_" + FileName;
            BitmapImage bi = new BitmapImage();
            bi.SetSource(PhotoStream);
            WriteableBitmap bitmap = new WriteableBitmap(bi);
            IsoStorage_SavePhoto(Filepath, ThumbnailFilepath, ref bi, ref bitmap);
        }
        //========================================================
        private static void IsoStorage_SavePhoto(string Filepath, string ThumbnailFilepath, ref BitmapImage bi, ref WriteableBitmap bitmap)
        {
            // Writes the full image at its own pixel size with quality 100, then the thumbnail.
            using (IsolatedStorageFileStream photoStreamNew = new IsolatedStorageFileStream(Filepath, FileMode.Create, IsolatedStorageFile.GetUserStoreForApplication()))
            {
                bitmap.SaveJpeg(photoStreamNew, bi.PixelWidth, bi.PixelHeight, 0, 100);
                photoStreamNew.Flush();
            }
            using (IsolatedStorageFileStream photoStreamNew = new IsolatedStorageFileStream(ThumbnailFilepath, FileMode.Create, IsolatedStorageFile.GetUserStoreForApplication()))
            {
                // Both sides are multiplied by ThumbnailSize / width, e.g. 1000 x 750 becomes 125
                // x 94 (93.75 rounded).
                bitmap.SaveJpeg(photoStreamNew, (int)Math.Round(bitmap.PixelWidth * (GlobalFunctions.ThumbnailSize / (float)bitmap.PixelWidth)), (int)Math.Round(bitmap.PixelHeight * (GlobalFunctions.ThumbnailSize / (float)bitmap.PixelWidth)), 0, 100);
                photoStreamNew.Flush();
            }
            // Because the parameters are passed by ref, this also clears the caller's variables,
            // dropping those references to the decoded images.
            bi = null;
            bitmap = null;
        }
        //========================================================
        public static void IsoStorage_MovePhoto(string FolderNameFrom, string FolderNameTo, string FileName)
        {
            // Moving a photo to its own folder does nothing.
            if (FolderNameFrom != FolderNameTo)
            {
                string Filepath = FolderNameFrom + @"\" + FileName;

                using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (IsolatedStorageFileStream ioStream = iso.OpenFile(Filepath, FileMode.Open))
                    {
                        // The photo is re-encoded into the target under a new GUID name, so its
                        // file name changes; the source pair is deleted only after the target has
                        // been written.
                        IsoStorage_SavePhoto(ioStream, FolderNameTo);
                    }
                }
                IsoStorage_DeletePhoto(FolderNameFrom, FileName);
            }
        }

        //========================================================
        public static BitmapImage IsoStorage_GetPhoto(string FolderName, string FileName)
        {
            string Filepath = FolderName + @"\" + FileName;

            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream ioStream = iso.OpenFile(Filepath, FileMode.Open))
                {
                    BitmapImage bi = new BitmapImage();
                    bi.SetSource(ioStream);
                    return bi;
                }
            }
        }

        //========================================================
        public static void IsoStorage_DeletePhoto(string FolderName, string FileName)
        {
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Expects the full-size name; the thumbnail name is derived by adding TN_.
                iso.DeleteFile(FolderName + @"\" + FileName);
                iso.DeleteFile(FolderName + @"\TN_" + FileName);
            }
        }

        //========================================================
        public enum PhotoType
        {
            Full,
            Thumbnail
        }
        /// <summary>
        /// Each instance serves as both list and item: the returned root holds the entries, and
        /// each entry uses only its properties.
        /// </summary>
        public class PhotoClass : List<PhotoClass>
        {
            public string FileName { get; set; }
            public BitmapImage Bitmap { get; set; }
        }
        public class FolderClass : List<FolderClass>
        {
            public string FolderName { get; set; }
            public int FileCount { get; set; }
            public bool Locked { get; set; }
            public string LockImage { get; set; }
            public string LockButtonVisibility { get; set; }
            public BitmapImage DefaultPhoto { get; set; }
        }

        public static PhotoClass IsoStorage_GetPhotos(string FolderName, PhotoType photoType, bool ListOnly)
        {
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                var photoItems = new PhotoClass();
                if (iso.DirectoryExists(FolderName))
                {
                    string[] files = iso.GetFileNames(FolderName + @"\*.*");
                    foreach (string FileName in files)
                    {
                        // The TN_ prefix selects either full images or thumbnails, and they come
                        // back in the order storage lists them.
                        if ((photoType == PhotoType.Full && !FileName.StartsWith("TN_")) ||
                            (photoType == PhotoType.Thumbnail && FileName.StartsWith("TN_")))
                        {
                            var itemData = new PhotoClass();
                            itemData.FileName = FileName;
                            // With ListOnly set only names are filled and Bitmap stays null, which
                            // skips decoding each file.
                            if (!ListOnly)
                            {
                                itemData.Bitmap = IsoStorage_GetPhoto(FolderName, FileName);
                            }
                            photoItems.Add(itemData);
                        }
                    }
                }
                return photoItems;
            }
        }
        
        //========================================================
        public static List<Image> IsoStorage_GetPhotos_InImageControls(string FolderName)
        {
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                var photoItems = new List<Image>();
                if (iso.DirectoryExists(FolderName))
                {
                    string[] files = iso.GetFileNames(FolderName + @"\*.*");
                    foreach (string FileName in files)
                    {
                        // Only full-size files are loaded, each into its own Image control.
                        if (!FileName.StartsWith("TN_")) {

                            photoItems.Add(new Image
                            {
                                Source = IsoStorage_GetPhoto(FolderName, FileName)
                            });
                        }
                    }
                }
                return photoItems;
            }
        }

        //========================================================
        static public void RotatePhoto(string FolderName, string FileName, int Angle)
        {
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                Stream rotatedStream;
                string Filepath = FolderName + @"\" + FileName;
                // The read stream is closed before ReplacePhoto deletes the same file. The rotated
                // image is already held in memory; a full turn hands back the file's own stream,
                // and the photo stays as it is.
                using (IsolatedStorageFileStream ioStream = iso.OpenFile(Filepath, FileMode.Open, FileAccess.Read))
                {
                    rotatedStream = RotateStream(ioStream, Angle);
                    if (rotatedStream == ioStream) return;
                }
                IsoStorage_ReplacePhoto(rotatedStream, FolderName, FileName);
            }
        }

        static public Stream RotateStream(Stream stream, int angle)
        {
            // Rewound before anything else, so a pass-through return or the decode below starts at
            // the beginning.
            stream.Position = 0;
            // Only non-negative multiples of 90 are accepted; larger values wrap, so 450 acts as
            // 90.
            if (angle % 90 != 0 || angle < 0) throw new ArgumentException();
            // A full turn returns the input stream itself, which RotatePhoto detects by reference.
            if (angle % 360 == 0) return stream;

            BitmapImage bitmap = new BitmapImage();
            bitmap.SetSource(stream);
            WriteableBitmap wbSource = new WriteableBitmap(bitmap);
            WriteableBitmap wbTarget = null;
            // A half turn keeps width and height; a quarter turn swaps them, e.g. 4 x 3 becomes 3
            // x 4.
            if (angle % 180 == 0) wbTarget = new WriteableBitmap(wbSource.PixelWidth, wbSource.PixelHeight);
            else wbTarget = new WriteableBitmap(wbSource.PixelHeight, wbSource.PixelWidth);

            for (int x = 0; x < wbSource.PixelWidth; x++)
            {
                for (int y = 0; y < wbSource.PixelHeight; y++)
                {
                    switch (angle % 360)
                    {
                        // Clockwise quarter turn: source (x, y) lands at column H - y - 1, row x.
                        // With a 4 x 3 source, pixel (0, 0) goes to index 2 + 0 * 3 = 2, the
                        // top-right corner.
                        case 90: wbTarget.Pixels[(wbSource.PixelHeight - y - 1) + x * wbTarget.PixelWidth] = wbSource.Pixels[x + y * wbSource.PixelWidth];
                            break;
                        // Half turn mirrors both axes; the source width serves as the row stride,
                        // which equals the target width here.
                        case 180: wbTarget.Pixels[(wbSource.PixelWidth - x - 1) + (wbSource.PixelHeight - y - 1) * wbSource.PixelWidth] = wbSource.Pixels[x + y * wbSource.PixelWidth];
                            break;
                        // Counterclockwise quarter turn: source (x, y) lands at column y, row W -
                        // x - 1. With a 4 x 3 source, pixel (0, 0) goes to index 0 + 3 * 3 = 9,
                        // the bottom-left corner.
                        case 270: wbTarget.Pixels[(y) + (wbSource.PixelWidth - x - 1) * wbTarget.PixelWidth] = wbSource.Pixels[x + y * wbSource.PixelWidth];
                            break;
                    }
                }
            }

            MemoryStream ms = new MemoryStream();
            // The JPEG is left in memory, rewound, for the caller to save.
            wbTarget.SaveJpeg(ms, wbTarget.PixelWidth, wbTarget.PixelHeight, 0, 100);
            ms.Position = 0;
            return ms;
        }
    }
}
