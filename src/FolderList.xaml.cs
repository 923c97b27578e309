/*
 * Lists the album folders under "Pictures" in isolated storage and lets the user add, delete, lock
 * or unlock them. Every change is followed by re-reading the subfolders and reassigning
 * listBox1.ItemsSource, so the list always reflects storage rather than a cached copy. Choosing a
 * folder opens PhotoList with the folder name in the query string.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Controls.Primitives;
using GlobalFuncs = PhotoSafe.GlobalFunctions;

namespace PhotoSafe
{
    public partial class FolderList : PhoneApplicationPage
    {
        
        public FolderList()
        {
            // As on the other pages, the controls are built only when a user mode is set;
            // otherwise OnNavigatedTo goes back.
            if (App.userMode != App.UserMode.NotSet)
            {
                InitializeComponent();
                Loaded += new RoutedEventHandler(FolderList_Loaded);
            }
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            if (App.userMode == App.UserMode.NotSet)
            {
                this.NavigationService.GoBack();
            }
        }

        void FolderList_Loaded(object sender, RoutedEventArgs e)
        {
            GlobalFuncs.FolderClass folders = GlobalFuncs.IsoStorage_GetSubFolders("Pictures");
            // When no folder exists, a default one is created and the list is read again, so the
            // first load never shows an empty list.
            if (folders.Count == 0)
            {
                GlobalFuncs.IsoStorage_AddSubFolder("Pictures", "我的照片");
                folders = GlobalFuncs.IsoStorage_GetSubFolders("Pictures");
            }

            listBox1.ItemsSource = folders;
        }

        private void AddFolderButton_Click(object sender, RoutedEventArgs e)
        {
            AddFolder();
        }

        private void AddFolder()
        {
            GlobalFuncs.IsoStorage_AddSubFolder("Pictures", FolderNameText.Text);
            FolderNameText.Text = "";
            listBox1.ItemsSource = GlobalFuncs.IsoStorage_GetSubFolders("Pictures");
        }

        /// <summary>
        /// Replacing ItemsSource clears the selection, which also raises this event with a null
        /// SelectedItem; the null check ignores that case.
        /// </summary>
        private void listBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = (ListBox)sender;

            if (lb.SelectedItem != null)
            {
                GlobalFuncs.FolderClass folder = (GlobalFuncs.FolderClass)lb.SelectedItem;
                // The name is escaped so that spaces or characters such as '&' survive as a single
                // FolderName query value.
                NavigationService.Navigate(new Uri("/PhotoList.xaml?FolderName=" + Uri.EscapeDataString(folder.FolderName), UriKind.Relative));
            }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender;

            // The button's Tag holds the folder name, and it is joined under "Pictures\\" to form
            // the storage path.
            if (MessageBox.Show("你确定删除照片？？" + b.Tag + "' album?", "警告", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                GlobalFuncs.IsoStorage_DeleteFolder("Pictures\\" + b.Tag);
                listBox1.ItemsSource = GlobalFuncs.IsoStorage_GetSubFolders("Pictures");
            }
        }

        /// <summary>
        /// The folder's current state is read from the icon the button shows. For example,
        /// "/Images/lock.png" upper-cases to "/IMAGES/LOCK.PNG", which matches, so the folder is
        /// unlocked. "/IMAGES/UNLOCK.PNG" does not contain "/LOCK.PNG", so that folder is locked.
        /// </summary>
        private void LockButton_Click(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender;
            Image img = (Image)b.Content;

            string imageUrl = ((BitmapImage)img.Source).UriSource.ToString().ToUpper();

            if (imageUrl.Contains("/LOCK.PNG"))
            {
                GlobalFuncs.IsoStorage_UnlockFolder("Pictures\\" + b.Tag);
            }
            else
            {
                GlobalFuncs.IsoStorage_LockFolder("Pictures\\" + b.Tag);
            }

            listBox1.ItemsSource = GlobalFuncs.IsoStorage_GetSubFolders("Pictures");
        }

        /// <summary>
        /// Tapping the delete image follows the same confirm-and-delete steps as
        /// DeleteButton_Click, using the image's Tag.
        /// </summary>
        private void DeleteImage_Tap(object sender, GestureEventArgs e)
        {
            Image img = (Image)sender;

            if (MessageBox.Show("你确定删除照片？？" + img.Tag + "' album?", "警告", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                GlobalFuncs.IsoStorage_DeleteFolder("Pictures\\" + img.Tag);
                listBox1.ItemsSource = GlobalFuncs.IsoStorage_GetSubFolders("Pictures");
            }
        }
 
        private void SettingsButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Settings.xaml", UriKind.Relative));
        }

        private void QuestionButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/About.xaml", UriKind.Relative));
        }

        private void RateButton_Click(object sender, EventArgs e)
        {
            MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();

            marketplaceReviewTask.Show();
        }

        /// <summary>
        /// Enter adds the folder and then moves focus to the button, taking it away from the text
        /// box.
        /// </summary>
        private void FolderNameText_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                AddFolder();
                AddFolderButton.Focus();
            }
        }
 
    }
}
