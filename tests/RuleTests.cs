/*
 * Calls GlobalFunctions directly, in process, against a fresh Phone for each test, since xUnit
 * builds a new class instance per test and disposes it afterwards. The tests check rotation, file
 * counting, folder locking, album covers and moving photos.
 */
using System;
using System.IO;
using System.Linq;
using PhotoSafe;
using SkiaSharp;
using Xunit;

namespace Tests
{
    // The storage rules that the jobs rest on, called as the pages call them.
    public class RuleTests : IDisposable
    {
        private readonly Phone phone = new Phone();

        public void Dispose()
        {
            phone.Dispose();
        }

        [Theory]
        [InlineData(90, "blue red / yellow lime")]
        [InlineData(180, "yellow blue / lime red")]
        [InlineData(270, "lime yellow / red blue")]
        public void RotateStreamTurnsThePixelsClockwise(int angle, string quarters)
        {
            // The source is 40 by 20, so a quarter or three-quarter turn makes it 20 wide and a
            // half turn keeps 40.
            using (SKBitmap turned = SKBitmap.Decode(GlobalFunctions.RotateStream(Phone.Quarters(40, 20), angle)))
            {
                Assert.Equal(angle == 180 ? 40 : 20, turned.Width);
                int w = turned.Width, h = turned.Height;
                // Samples the centre of each quarter, read left to right, top row then bottom row.
                string seen = Colour(turned.GetPixel(w / 4, h / 4)) + " " + Colour(turned.GetPixel(w * 3 / 4, h / 4)) + " / "
                    + Colour(turned.GetPixel(w / 4, h * 3 / 4)) + " " + Colour(turned.GetPixel(w * 3 / 4, h * 3 / 4));
                // For 90, the former bottom-left blue moves to the top-left, as expected from a
                // clockwise turn.
                Assert.Equal(quarters, seen);
            }
        }

        private static string Colour(SKColor c)
        {
            // Thresholds at 128 on red and green separate the four pure colours.
            return c.Red > 128 ? (c.Green > 128 ? "yellow" : "red") : (c.Green > 128 ? "lime" : "blue");
        }

        [Fact]
        public void RotateStreamKeepsAFullTurnAndRefusesOtherAngles()
        {
            Stream photo = Phone.Quarters(4, 2);
            // Assert.Same expects a full turn to hand back the same stream object, not a
            // re-encoded copy.
            Assert.Same(photo, GlobalFunctions.RotateStream(photo, 360));
            Assert.Throws<ArgumentException>(() => GlobalFunctions.RotateStream(photo, 45));
            Assert.Throws<ArgumentException>(() => GlobalFunctions.RotateStream(photo, -90));
        }

        [Fact]
        public void FileCountTakesTheFolderAndOneLevelBelowInPairs()
        {
            // Two files at the top, four in A and two in A\Deep; the expected 3 counts x, y and z,
            // each paired with its TN_ file, and leaves Deep out.
            foreach (string file in new[] { "x.jpg", "TN_x.jpg", @"A\y.jpg", @"A\TN_y.jpg", @"A\z.jpg", @"A\TN_z.jpg", @"A\Deep\w.jpg", @"A\Deep\TN_w.jpg" })
            {
                // Backslashes become slashes so the paths build on any system.
                string path = Path.Combine(phone.Store, "Pictures", file.Replace('\\', '/'));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, "");
            }
            Assert.Equal(3, GlobalFunctions.IsoStorage_GetFileCount("Pictures"));
        }

        [Fact]
        public void LockingMatchesWholeNamesAndClearsRepeatedUnlocks()
        {
            GlobalFunctions.IsoStorage_UnlockFolder(@"Pictures\ab");
            // Unlocking "ab" must not unlock "a", so names are compared whole rather than by
            // prefix.
            Assert.True(GlobalFunctions.IsoStorage_IsFolderLocked(@"Pictures\a"));
            Assert.False(GlobalFunctions.IsoStorage_IsFolderLocked(@"Pictures\ab"));

            GlobalFunctions.IsoStorage_UnlockFolder(@"Pictures\ab");
            // Two unlocks followed by one lock must leave the folder locked again.
            GlobalFunctions.IsoStorage_LockFolder(@"Pictures\ab");
            Assert.True(GlobalFunctions.IsoStorage_IsFolderLocked(@"Pictures\ab"));
        }

        [Fact]
        public void AnAlbumsCoverIsAThumbnailOrTheBackground()
        {
            phone.AddPhotos("A", 400);
            GlobalFunctions.IsoStorage_AddSubFolder("Pictures", "B");
            GlobalFunctions.FolderClass albums = GlobalFunctions.IsoStorage_GetSubFolders("Pictures");
            // A 400-wide photo yields a 125-wide cover; the empty album B falls back to
            // Background.png.
            Assert.Equal(125, albums[0].DefaultPhoto.PixelWidth);
            Assert.Equal("Background.png", albums[1].DefaultPhoto.UriSource.OriginalString);
        }

        [Fact]
        public void MovingAPhotoWithinItsAlbumChangesNothing()
        {
            phone.AddPhotos("A", 40);
            string[] before = Directory.GetFiles(Path.Combine(phone.Store, "Pictures", "A"));
            GlobalFunctions.IsoStorage_MovePhoto(@"Pictures\A", @"Pictures\A", phone.Photos("A")[0]);
            // Moving into the same album must leave the file list exactly as it was.
            Assert.Equal(before, Directory.GetFiles(Path.Combine(phone.Store, "Pictures", "A")));
        }
    }
}
