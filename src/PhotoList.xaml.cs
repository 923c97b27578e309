/*
 * Shows the thumbnails of one photo folder and lets the user import, capture, rotate, delete and
 * open photos. Storage work goes through GlobalFunctions, but the event handlers never call it
 * directly. Each action records a ProcessingTask, shows the busy indicator and starts a 250 ms
 * timer; the timer's tick then runs the work and reloads the list. FolderName, FileName and
 * ChosenPhoto are page state that must be set before a task starts, because the tick reads them.
 * Camera captures are turned a quarter turn clockwise before saving, and chosen photos are saved
 * as they are.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Windows.Controls.Primitives;
using PhotoSafe;
using Microsoft.Phone.Tasks;
using Telerik.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.IO;

namespace PhotoSafe
{
    public partial class PhotoList : PhoneApplicationPage
    {
        /// <summary>
        /// FolderName is the storage path Pictures\&lt;name&gt;; FileName is the full-size name of
        /// the photo a context menu acted on.
        /// </summary>
        private string FolderName, FileName;
        private PhotoChooserTask PhotoChooser = new PhotoChooserTask();
        private CameraCaptureTask CameraCapture = new CameraCaptureTask();
        /// <summary>
        /// Held from a chooser or camera result until the processing tick saves it.
        /// </summary>
        private Stream ChosenPhoto;
        private enum ProcessingTask
        {
            None,
            LoadPhotos,
            CameraCaptureCompleted,
            PhotoChoserCompleted,
            Rotate,
            Delete,
            Move
        };
        private ProcessingTask CurrentTask;
        private DispatcherTimer ProcessingTimer = new DispatcherTimer();

        public PhotoList()
        {
            // With no user mode set the page is not initialized, and OnNavigatedTo then sends the
            // user back.
            if (App.userMode != App.UserMode.NotSet)
            {
                InitializeComponent();

                Loaded += PhotoList_Loaded;
                Unloaded += PhotoList_Unloaded;
                
                ProcessingTimer.Interval = TimeSpan.FromMilliseconds(250);
                ProcessingTimer.Tick += new EventHandler(ProcessingTimer_Tick);
                
                PhotoChooser.Completed += new EventHandler<PhotoResult>(PhotoChooser_Completed);
                CameraCapture.Completed += new EventHandler<PhotoResult>(CameraCapture_Completed);
            }
        }
        /// <summary>
        /// This function will kick them back out if the password record is deleted
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            if (App.userMode == App.UserMode.NotSet)
            {
                NavigationService.GoBack();
            }
        }

        /// <summary>
        /// Load the list of photos, only thumbnails for now, image when selected
        /// </summary>
        private void PhotoList_Loaded(object sender, RoutedEventArgs e)
        {
            PageTitle.Text = NavigationContext.QueryString["FolderName"];
            // The query string carries the bare folder name, and the storage path adds the
            // Pictures prefix.
            FolderName = @"Pictures" + @"\" + NavigationContext.QueryString["FolderName"];
            OpenProcessingWindow(ProcessingTask.LoadPhotos, "Loading Photos");
        }
        //========================================================
        private void CameraCapture_Completed(object sender, Microsoft.Phone.Tasks.PhotoResult e)
        {
            if (e.TaskResult == TaskResult.OK)
            {
                ChosenPhoto = e.ChosenPhoto;
                OpenProcessingWindow(ProcessingTask.CameraCaptureCompleted, "Saving Photo...");
            }
        }
        //========================================================
        private void LoadPhotos()
        {
            // Thumbnails are loaded with their bitmaps so the list can show them directly.
            listBox1.ItemsSource = GlobalFunctions.IsoStorage_GetPhotos(FolderName, GlobalFunctions.PhotoType.Thumbnail, false);
        }
        //========================================================
        private void PhotoList_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clearing the source drops the list's references to the decoded thumbnails when the
            // page unloads.
            listBox1.ItemsSource = null;
        }
        //========================================================
        private void PhotoChooser_Completed(object sender, PhotoResult e)
        {
            if (e.TaskResult == TaskResult.OK)
            {
                ChosenPhoto = e.ChosenPhoto;
                OpenProcessingWindow(ProcessingTask.PhotoChoserCompleted, "Importing Photo...");
            }
        }
        //========================================================
        private void listBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = (ListBox)sender;
            if (lb.SelectedItem != null)
            {
                GlobalFunctions.PhotoClass photo = (GlobalFunctions.PhotoClass)lb.SelectedItem;
                // The list holds thumbnail names, so TN_ is removed to give the viewer the
                // full-size name.
                NavigationService.Navigate(new System.Uri("/ViewImage.xaml?FolderName=" + Uri.EscapeDataString(FolderName) + "&FileName=" + photo.FileName.Replace("TN_",""), UriKind.Relative));
            }
        }
        //========================================================
        private void ImportButton_Click(object sender, EventArgs e)
        {
            // The trial quota counts photos under Pictures and its immediate subfolders, across
            // every folder rather than just this one.
            if (App.IsTrial && GlobalFunctions.IsoStorage_GetFileCount("Pictures") >= 5)
            {
                if (MessageBox.Show("You have reached the trial version quota of 5 photos.  Click 'OK' to upgrade to the full version for $1.99.", "Quota Exceeded", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    Microsoft.Phone.Tasks.MarketplaceDetailTask Trial = new MarketplaceDetailTask();
                    Trial.Show();
                }
            }
            else
            {
                // The list is cleared before the chooser opens and is filled again by LoadPhotos
                // once a chosen photo has been saved.
                listBox1.ItemsSource = null;
                PhotoChooser.Show();
            }
        }
        //========================================================
        private void CameraButton_Click(object sender, EventArgs e)
        {
            // Same quota rule as the import button.
            if (App.IsTrial && GlobalFunctions.IsoStorage_GetFileCount("Pictures") >= 5)
            {
                if (MessageBox.Show("You have reached the trial version quota of 5 photos.  Click 'OK' to upgrade to the full version for $1.99.", "Quota Exceeded", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    Microsoft.Phone.Tasks.MarketplaceDetailTask Trial = new MarketplaceDetailTask();
                    Trial.Show();
                }
            }
            else
            {
                listBox1.ItemsSource = null;
                CameraCapture.Show();
            }
        }
        //========================================================
        private void SlideShowButton_Click(object sender, EventArgs e)
        {
            // A slideshow needs at least one photo in the list.
            if (listBox1.Items.Count == 0)
            {
                MessageBox.Show("你必须先添加照片后才可查看幻灯片");
                return;
            }
            NavigationService.Navigate(new System.Uri("/SlideShow.xaml?FolderName=" + Uri.EscapeDataString(FolderName), UriKind.Relative));
        }
        //========================================================
        private void AboutMenuItem_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new System.Uri("/About.xaml", UriKind.Relative));
        }
        //========================================================
        private void SettingsMenuItem_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new System.Uri("/Settings.xaml", UriKind.Relative));
        }
        //========================================================
        private void RateMenuItem_Click(object sender, EventArgs e)
        {
            Microsoft.Phone.Tasks.MarketplaceReviewTask review = new Microsoft.Phone.Tasks.MarketplaceReviewTask();
            review.Show();
        }
        //========================================================
        private void OpenProcessingWindow(ProcessingTask task, string Message)
        {
            // The work is deferred to the timer tick, so the busy indicator is set visible before
            // the blocking storage call runs on the UI thread.
            CurrentTask = task;
            BusyIndicator.Visibility = Visibility.Visible;
            BusyIndicator.IsRunning = true;
            BusyIndicator.Content = Message;
            ProcessingTimer.Start();
        }
        //========================================================
        private void ProcessingTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so each start runs its task once.
            ProcessingTimer.Stop();
            switch (CurrentTask)
            {
                case ProcessingTask.LoadPhotos:
                    LoadPhotos();
                    break;
                case ProcessingTask.CameraCaptureCompleted:
                    // Camera captures are turned a quarter turn clockwise before they are saved.
                    Stream rotatedStream = GlobalFunctions.RotateStream(ChosenPhoto, 90);
                    GlobalFunctions.IsoStorage_SavePhoto(rotatedStream, FolderName);
                    LoadPhotos();
                    break;
                case ProcessingTask.PhotoChoserCompleted:
                    GlobalFunctions.IsoStorage_SavePhoto(ChosenPhoto, FolderName);
                    LoadPhotos();
                    break;
                case ProcessingTask.Delete:
                    // Deletion is confirmed here, after the indicator is already showing;
                    // cancelling leaves both the photo and the list unchanged.
                    if (MessageBox.Show("Are you sure you want to delete this photo?", "警告", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        GlobalFunctions.IsoStorage_DeletePhoto(FolderName, FileName);
                        LoadPhotos();
                    }
                    break;
                case ProcessingTask.Rotate:
                    // Each rotate turns the stored photo a further 90 degrees clockwise and
                    // rebuilds its thumbnail.
                    GlobalFunctions.RotatePhoto(FolderName, FileName, 90);
                    LoadPhotos();
                    break;
            }
            BusyIndicator.IsRunning = false;
        }
        //========================================================
        private void ContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's Tag carries the thumbnail name; removing TN_ gives the full-size
            // name that the storage calls expect.
            FileName = ((MenuItem)sender).Tag.ToString().Replace("TN_","");
            // The menu item's Name selects the action.
            switch (((MenuItem)sender).Name)
            {
                case "ROTATE":
                    CurrentTask = ProcessingTask.Rotate;
                    OpenProcessingWindow(ProcessingTask.Rotate, "Rotating Photo...");
                    break;
                case "DELETE":
                    CurrentTask = ProcessingTask.Delete;
                    OpenProcessingWindow(ProcessingTask.Delete, "Deleting Photo...");
                    break;
            }
        }
    }
}
