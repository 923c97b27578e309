/*
 * Drives the app end to end through a Phone host: each test seeds the app's store with
 * GlobalFunctions, feeds Run a list of command lines as a user would act, and checks the text of
 * the returned screens and the files left under phone.Store and phone.Media. The tests read
 * screens[n] as the screen after the n-th line that makes one, with screens[0] before any; a line
 * answering a dialog or picture chooser (ok, cancel, a picture path) makes none. A second Run in a
 * test starts again at the login page over the files the first one left.
 */
using System;
using System.IO;
using System.Linq;
using PhotoSafe;
using Xunit;

namespace Tests
{
    // One test a job, driven as a user does through the host's commands.
    public class JobTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new JobTests for each test and calls Dispose after it, so every test gets
        /// a Phone of its own.
        /// </summary>
        private readonly Phone phone = new Phone();

        public void Dispose()
        {
            phone.Dispose();
        }
        /// <summary>
        /// RunLoggedIn puts these two lines first, so its own lines begin at screens[3].
        /// </summary>
        private static readonly string[] LogIn = { "type PasswordText secure", "tap SubmitButton" };

        /// <summary>
        /// Writes the secure password to the file the first test reads the saved password from; an
        /// unsecure password is written only when one is given, so without it none exists until
        /// Settings sets one.
        /// </summary>
        private void SetPasswords(string unsecure = null)
        {
            GlobalFunctions.IsoStorage_SaveTextFile("secure", "Authentication", "密码");
            if (unsecure != null)
            {
                GlobalFunctions.IsoStorage_SaveTextFile(unsecure, "Authentication", "PasswordUnsecure");
            }
        }

        private string[] RunLoggedIn(params string[] lines)
        {
            return phone.Run(LogIn.Concat(lines).ToArray());
        }

        [Fact]
        public void FirstStartSetsThePasswordAndOpensTheDefaultAlbumInSecureMode()
        {
            // Blank, mismatched, then matching passwords; the taps of Save give screens 1, 4 and
            // 6.
            string[] screens = phone.Run("tap passwordManagement1.SaveButton",
                "type passwordManagement1.PasswordText abc", "type passwordManagement1.ConfirmPasswordText abd", "tap passwordManagement1.SaveButton",
                "type passwordManagement1.ConfirmPasswordText abc", "tap passwordManagement1.SaveButton");
            Assert.Contains("The password cannot be blank.", screens[1]);
            Assert.Contains("The passwords you entered don't match.", screens[4]);
            Assert.Contains("--- /FolderList.xaml", screens[6]);
            Assert.Contains("text FolderName: 我的照片 | text FileCount: 0 | button LockButton: Images/Lock.png", screens[6]);
            Assert.Equal("abc", GlobalFunctions.IsoStorage_ReadTextFile("Authentication", "密码"));

            // The fresh start finds the password and opens the login page, where an empty Submit
            // is refused and abc gets in.
            screens = phone.Run("tap SubmitButton", "type PasswordText abc", "tap SubmitButton");
            Assert.Contains("Invalid Password.", screens[1]);
            Assert.Contains("--- /FolderList.xaml", screens[3]);
        }

        [Fact]
        public void LogInShowsEveryAlbumSecurelyAndOnlyUnlockedOnesUnsecurely()
        {
            // Only Open is unlocked, and the unsecure login below lists only it, so albums from
            // AddSubFolder count as locked.
            SetPasswords("plain");
            GlobalFunctions.IsoStorage_AddSubFolder("Pictures", "Hidden");
            GlobalFunctions.IsoStorage_AddSubFolder("Pictures", "Open");
            GlobalFunctions.IsoStorage_UnlockFolder(@"Pictures\Open");

            // Enter in the password box logs in as Submit does; the wrong password leaves the
            // login page showing.
            string[] screens = phone.Run("type PasswordText nope", "tap SubmitButton", "type PasswordText secure", "key PasswordText enter");
            Assert.Contains("Invalid Password.", screens[2]);
            Assert.Contains("--- /Authentication.xaml", screens[2]);
            Assert.Contains("FolderName: Hidden", screens[4]);
            Assert.Contains("FolderName: Open", screens[4]);

            screens = phone.Run("type PasswordText plain", "tap SubmitButton");
            Assert.Contains("FolderName: Open", screens[2]);
            Assert.DoesNotContain("Hidden", screens[2]);
        }

        [Fact]
        public void AlbumsAreAddedLockedUnlockedAndDeletedAfterConfirmation()
        {
            SetPasswords("plain");
            // Albums made in secure mode start locked: Trips gets one lock tap and ends unlocked,
            // Work gets two and ends locked. Cancel and OK answer the confirmation of the tap
            // before them, so screens[10] follows the cancelled DeleteButton tap and screens[11]
            // the confirmed DeleteImage tap.
            string[] screens = RunLoggedIn("type FolderNameText Trips", "tap AddFolderButton", "type FolderNameText Work", "key FolderNameText enter",
                "tap listBox1 0 LockButton", "tap listBox1 1 LockButton", "tap listBox1 1 LockButton",
                "tap listBox1 1 DeleteButton", "cancel", "tap listBox1 1 DeleteImage", "ok");
            Assert.Contains("[0] image DefaultPhoto: Background.png | text FolderName: Trips | text FileCount: 0 | button LockButton: Images/Unlock.png", screens[9]);
            Assert.Contains("FolderName: Work | text FileCount: 0 | button LockButton: Images/Lock.png", screens[9]);
            Assert.False(GlobalFunctions.IsoStorage_IsFolderLocked(@"Pictures\Trips"));
            Assert.True(GlobalFunctions.IsoStorage_IsFolderLocked(@"Pictures\Work"));
            Assert.Contains("FolderName: Work", screens[10]);
            Assert.DoesNotContain("FolderName: Work", screens[11]);
            Assert.False(Directory.Exists(Path.Combine(phone.Store, "Pictures", "Work")));

            // With the unsecure password the lock buttons are hidden, and an album added there
            // starts unlocked, so it stays listed.
            screens = phone.Run("type PasswordText plain", "tap SubmitButton", "type FolderNameText Fresh", "tap AddFolderButton");
            Assert.Contains("FolderName: Fresh", screens[4]);
            Assert.Contains("FolderName: Trips", screens[4]);
            Assert.DoesNotContain("LockButton", screens[4]);
            Assert.False(GlobalFunctions.IsoStorage_IsFolderLocked(@"Pictures\Fresh"));
        }

        [Fact]
        public void PhotosAreImportedShotRotatedAndDeletedUpToTheTrialQuota()
        {
            SetPasswords();
            GlobalFunctions.IsoStorage_AddSubFolder("Pictures", "A");
            phone.AddPhotos("B", 40, 50, 60);
            // After the two added photos A and B hold five, so the second import at screens[6] is
            // refused; ok then closes the quota message.
            string[] screens = RunLoggedIn("select listBox1 0", "appbar import", phone.Picture(400, 300), "appbar camera", phone.Picture(200, 100), "appbar import", "ok");
            Assert.Contains("You have reached the trial version quota of 5 photos.", screens[6]);
            Assert.Contains("[marketplace] this app's details", screens[6]);
            // The camera's 200x100 picture is expected back as 100x200, turned a quarter, while
            // the imported 400x300 keeps its size.
            Assert.Equal(new[] { "100x200", "400x300" }, phone.Photos("A").Select(p => phone.Size("A", p)).OrderBy(s => s));
            // Thumbnails are stored as TN_ plus the photo's name; 400x300 cut to 125 wide is 300 ×
            // 125 / 400 = 93.75 high, expected as 94.
            Assert.Contains("125x94", phone.Photos("A").Select(p => phone.Size("A", "TN_" + p)));

            string[] before = phone.Photos("A");
            string size = phone.Size("A", before[0]);
            // List item 0 is taken to be before[0]; it is rotated, and item 1 is deleted after OK.
            RunLoggedIn("select listBox1 0", "tap listBox1 0 ROTATE", "tap listBox1 1 DELETE", "ok");
            Assert.Equal(new[] { before[0] }, phone.Photos("A"));
            Assert.Equal(string.Join("x", size.Split('x').Reverse()), phone.Size("A", before[0]));
            // Deleting a photo also deletes its thumbnail, leaving one TN_ file.
            Assert.Single(Directory.GetFiles(Path.Combine(phone.Store, "Pictures", "A"), "TN_*"));
        }

        [Fact]
        public void ViewerMovesZoomsRotatesSavesMovesAndDeletes()
        {
            SetPasswords();
            phone.AddPhotos("A", 40, 60, 80);
            GlobalFunctions.IsoStorage_AddSubFolder("Pictures", "B");
            string[] size = phone.Photos("A").Select(p => "image image1: " + phone.Size("A", p) + " (scale").ToArray();
            // Split on spaces and 'x', 'image image1: 40x30 (scale' gives '40' at index 2, so
            // turned is '30x40', reckoning that the added photos are 30 high.
            string turned = "30x" + size[0].Split(' ', 'x')[2];
            // Previous from the first photo wraps to the last and next wraps back; a left flick
            // moves on and a right flick back. Save plus its OK makes screens[12], and move lists
            // the albums at screens[13].
            string[] screens = RunLoggedIn("select listBox1 0", "select listBox1 0", "appbar previous", "appbar next", "flick image1 left", "flick image1 right",
                "pinch image1 2", "drag image1 50 20", "appbar rotate", "appbar save to media library", "ok", "appbar move", "select AlbumListBox 1");
            Assert.Contains(size[0], screens[4]);
            Assert.Contains(size[2], screens[5]);
            Assert.Contains(size[0], screens[6]);
            Assert.Contains(size[1], screens[7]);
            Assert.Contains(size[0], screens[8]);
            Assert.Contains("(scale 2, translate 0,0)", screens[9]);
            Assert.Contains("(scale 2, translate 50,20)", screens[10]);
            Assert.Contains("image image1: " + turned, screens[11]);
            Assert.True(File.Exists(Path.Combine(phone.Media, "Saved Pictures", "SavedPicture.jpg")));
            Assert.Contains("[1] text FolderName: B", screens[13]);
            Assert.Contains("--- /PhotoList.xaml", screens[14]);
            // The move keeps the rotation, so B holds the turned file and A keeps the other two.
            Assert.Equal(turned, phone.Size("B", phone.Photos("B").Single()));
            Assert.Equal(2, phone.Photos("A").Length);

            screens = RunLoggedIn("select listBox1 0", "select listBox1 0", "appbar delete", "ok");
            Assert.Contains("--- /PhotoList.xaml", screens[5]);
            Assert.Single(phone.Photos("A"));
        }

        [Fact]
        public void SlideShowTurnsEveryTwoSecondsPausesAndSteps()
        {
            SetPasswords();
            phone.AddPhotos("A", 40, 60, 80);
            GlobalFunctions.IsoStorage_AddSubFolder("Pictures", "E");
            string[] size = phone.Photos("A").Select(p => "image: " + phone.Size("A", p)).ToArray();
            // screens[4] follows slide show, 5 to 7 the waits, 8 the About page, 9 the return, and
            // 10 to 15 pause, a wait, play, a wait, next and previous.
            string[] screens = RunLoggedIn("select listBox1 0", "appbar slide show", "wait 1500", "wait 1500", "wait 1500", "appbar about", "back", "appbar pause", "wait 3000",
                "appbar play", "wait 1500", "appbar next", "appbar previous", "appbar close", "back", "select listBox1 1", "appbar slide show");
            // While paused the 3000 ms wait and play keep the first photo; the wait after play
            // moves to the second, and next and previous go to the third and back.
            string[] expected = { size[0], size[1], size[2], size[0], size[0], size[0], size[0], size[0], size[1], size[2], size[1] };
            // Each chosen screen becomes the first size string it contains, so a screen holding
            // none makes First throw.
            Assert.Equal(expected, screens.Skip(4).Take(4).Concat(screens.Skip(9).Take(7)).Select(s => size.First(s.Contains)));
            Assert.Contains("--- /PhotoList.xaml", screens[16]);
            // Album E has no photos, so its slide show gives this message at screens[19] instead
            // of starting.
            Assert.Contains("你必须先添加照片后才可查看幻灯片", screens[19]);
        }

        [Fact]
        public void SettingsChangeBothPasswords()
        {
            SetPasswords();
            // Changing the secure password returns to the album list at screens[6]; an unsecure
            // password equal to the secure one is refused at screens[10], and plain is accepted at
            // screens[13].
            string[] screens = RunLoggedIn("appbar settings", "type PasswordManagementSecure.PasswordText new", "type PasswordManagementSecure.ConfirmPasswordText new",
                "tap PasswordManagementSecure.SaveButton", "appbar settings", "type PasswordManagementUnsecure.PasswordText new", "type PasswordManagementUnsecure.ConfirmPasswordText new",
                "tap PasswordManagementUnsecure.SaveButton", "type PasswordManagementUnsecure.PasswordText plain", "type PasswordManagementUnsecure.ConfirmPasswordText plain",
                "tap PasswordManagementUnsecure.SaveButton");
            Assert.Contains("--- /FolderList.xaml", screens[6]);
            Assert.Equal("new", GlobalFunctions.IsoStorage_ReadTextFile("Authentication", "密码"));
            Assert.Contains("The unsecure password cannot be the same as the secure password.", screens[10]);
            Assert.Contains("--- /FolderList.xaml", screens[13]);
            Assert.Equal("plain", GlobalFunctions.IsoStorage_ReadTextFile("Authentication", "PasswordUnsecure"));

            screens = phone.Run("type PasswordText plain", "tap SubmitButton", "appbar settings", "type PasswordManagementUnsecure.PasswordText other",
                "type PasswordManagementUnsecure.ConfirmPasswordText other", "tap PasswordManagementUnsecure.SaveButton");
            // Logged in with the unsecure password, Settings shows the English heading and not the
            // other one.
            Assert.Contains("Change Your Password", screens[3]);
            Assert.DoesNotContain("修改你的密码", screens[3]);
            Assert.Contains("新密码已保存", screens[6]);
            Assert.Equal("other", GlobalFunctions.IsoStorage_ReadTextFile("Authentication", "PasswordUnsecure"));
        }

        [Fact]
        public void AboutOpensTheVendorSiteAndRateTheReview()
        {
            SetPasswords();
            // The logo and the link both open the vendor site, at screens[4] and [5]; after back,
            // rate opens the marketplace review at screens[7].
            string[] screens = RunLoggedIn("appbar about", "tap EliteLogo", "tap EliteWebsiteLink", "back", "appbar rate");
            Assert.Contains("[browser] http://www.vendor-site.example", screens[4]);
            Assert.Contains("[browser] http://www.vendor-site.example", screens[5]);
            Assert.Contains("[marketplace] review this app", screens[7]);
        }

        [Fact]
        public void PhotosExtrasStartImportsThePictureOnceWithinTheQuota()
        {
            SetPasswords();
            // The picture's file name in the media folder is the token, as the stub media library
            // finds pictures by file name.
            string token = Path.GetFileName(phone.Picture(60, 40, phone.Media));
            // The first login of the start imports the picture; logging in again after back does
            // not import it again.
            string[] screens = phone.RunWith(token, LogIn.Concat(new[] { "back" }).Concat(LogIn).ToArray());
            Assert.Contains("The photo was saved into the 'Imported Photos' folder", screens[2]);
            Assert.Equal("60x40", phone.Size("Imported Photos", phone.Photos("Imported Photos").Single()));

            // Four more photos make five with the imported one, so the next start with the token
            // meets the quota and cancel closes its message.
            phone.AddPhotos("A", 40, 50, 60, 70);
            screens = phone.RunWith(token, "type PasswordText secure", "tap SubmitButton", "cancel");
            Assert.Contains("You have reached the trial version quota of 5 photos.", screens[2]);
            Assert.Single(phone.Photos("Imported Photos"));
        }
    }
}
