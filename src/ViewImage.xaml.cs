/*
 * A full-screen viewer for the photos of one album in isolated storage: it loads the album's list,
 * starts at the file named in the query string, and steps through the photos with flicks or
 * buttons, wrapping at both ends. Pinch and drag gestures drive one composite transform for
 * zooming and limited panning. Rotate, delete and move are deferred through a short timer so the
 * busy indicator is shown before the storage work runs; delete and move then return to the
 * previous page. Unless userMode has been set, the page builds nothing and navigates back.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Threading;

using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Media;
using Telerik.Windows.Controls;
using Microsoft.Phone.Tasks;

using System.Windows.Resources;


namespace PhotoSafe
{
    public partial class ViewImage : PhoneApplicationPage
    {
        /// <summary>
        /// Selects the action ProcessingTimer_Tick performs; None is the default value of
        /// CurrentTask and makes a tick do nothing.
        /// </summary>
        private enum ProcessingTask
        {
            None,
            Rotate,
            Delete,
            Move
        }

        // Used for determining the view size in the transformation operations
        private Point center;
        /// <summary>
        /// ScaleX captured when a pinch starts; each PinchDelta scales from this value rather than
        /// the current scale, so ratios don't compound over one pinch.
        /// </summary>
        private double initialScale;

        private GlobalFunctions.PhotoClass photoClass;
        /// <summary>
        /// Position in photoClass of the photo on screen; the next and previous methods keep it
        /// within 0 to Count minus 1.
        /// </summary>
        private int photoClassCurrentIndex;
        private string FolderName;

        /// <summary>
        /// Set from the album picker just before a move is queued, as Pictures\\ followed by the
        /// chosen folder name.
        /// </summary>
        private string DestinationFolderName;

        // Used as a timer with the busy indicator when rotating, moving, or deleting photos
        // since those do not have their own animation
        private DispatcherTimer ProcessingTimer = new DispatcherTimer();

        // Tracks the current property that is processed at the conclusion of the animation delay
        private ProcessingTask CurrentTask;

        public ViewImage()
        {
            if (App.userMode != App.UserMode.NotSet)
            {
                InitializeComponent();

                // The 250 ms interval is the pause between showing the busy indicator and running
                // the queued task.
                ProcessingTimer.Interval = TimeSpan.FromMilliseconds(250);
                ProcessingTimer.Tick += new EventHandler(ProcessingTimer_Tick);

                this.Loaded += new RoutedEventHandler(ViewImage_Loaded);
                this.Unloaded += new RoutedEventHandler(ViewImage_Unloaded);
            }

        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            if (App.userMode == App.UserMode.NotSet)
            {
                NavigationService.GoBack();
            }

        }

        /// <summary>
        /// If FileName matches no photo in the list, the index keeps its previous value, which is 0
        /// on a freshly created page.
        /// </summary>
        private void ViewImage_Loaded(object sender, RoutedEventArgs e)
        {
            BusyIndicator.IsRunning = false;
            FolderName = NavigationContext.QueryString["FolderName"];
            string FileName = NavigationContext.QueryString["FileName"];

            photoClass = GlobalFunctions.IsoStorage_GetPhotos(FolderName, GlobalFunctions.PhotoType.Full, true);

            foreach (GlobalFunctions.PhotoClass photo in photoClass)
            {
                if (photo.FileName == FileName)
                {
                    photoClassCurrentIndex = photoClass.IndexOf(photo);
                    break;
                }
            }

            DisplayPhoto();

            LoadAlbums();
        }

        private void ViewImage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clearing the source drops the page's reference to the displayed bitmap when the page
            // leaves the visual tree.
            image1.Source = null;
        }

        private void DisplayPhoto()
        {
            image1.Source = GlobalFunctions.IsoStorage_GetPhoto(FolderName, photoClass[photoClassCurrentIndex].FileName);
        }

        private void LoadAlbums()
        {
            AlbumListBox.ItemsSource = GlobalFunctions.IsoStorage_GetSubFolders("Pictures");
        }

        /// <summary>
        /// Rejects any update that would take the scale above 4 or below 1, and ignores a ratio of
        /// exactly 1 once already zoomed. Example: at initialScale 2, a ratio of 2.5 gives 5 and is
        /// dropped. In landscape the ratio's change is doubled, so ratio 1.1 gives initialScale
        /// times 1.2.
        /// </summary>
        private void GestureListener_PinchDelta(object sender, PinchGestureEventArgs e)
        {

            // Treat pinch as a single zoom operator due to inconsistencies in taking the point as two fingers.



            if ((initialScale * e.DistanceRatio > 4) || (initialScale != 1 && e.DistanceRatio == 1) || (initialScale * e.DistanceRatio < 1))
            {
                return;
            }

            // For ratios up to 1.08 the pan offsets are cleared, so a small pinch starts again
            // from the pinch point with no leftover translation.
            if (e.DistanceRatio <= 1.08)
            {
                ImageTransformation.CenterY = 0;
                ImageTransformation.CenterY = 0;

                ImageTransformation.TranslateX = 0;
                ImageTransformation.TranslateY = 0;
            }

            ImageTransformation.CenterX = center.X;
            ImageTransformation.CenterY = center.Y;

            if (this.Orientation == Microsoft.Phone.Controls.PageOrientation.Landscape)
            {
                ImageTransformation.ScaleX = initialScale * (1 + (e.DistanceRatio - 1) * 2);
            }
            else
            {
                ImageTransformation.ScaleX = initialScale * e.DistanceRatio;
            }

            // ScaleY copies ScaleX so the image keeps its aspect ratio.
            ImageTransformation.ScaleY = ImageTransformation.ScaleX;

        }

        private void GestureListener_PinchStarted(object sender, PinchStartedGestureEventArgs e)
        {
            initialScale = ImageTransformation.ScaleX;

            System.Windows.Point p0 = e.GetPosition(image1, 0);
            System.Windows.Point p1 = e.GetPosition(image1, 1);

            // Midpoint of the two touch points in image coordinates; it becomes the transform
            // origin for the rest of the pinch.
            center = new Point(p0.X + (p1.X - p0.X) / 2, p0.Y + (p1.Y - p0.Y) / 2);
        }

        /// <summary>
        /// Each axis moves only if, after the move, the scaled image's left edge stays below 0 and
        /// its right edge stays beyond the image width, so no gap opens at either side. The left
        /// edge is CenterX minus ScaleX times CenterX plus TranslateX. Example: width 400, CenterX
        /// 200, ScaleX 2, TranslateX 0 gives edges at -200 and 600; a drag of +150 is allowed (-50
        /// and 750), +250 is refused (left edge 50).
        /// </summary>
        private void GestureListener_DragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            // Don't allow pans unless zoomed in a bit

            if (ImageTransformation.ScaleX <= 1.1)
            {
                return;
            }

            double CenterX = ImageTransformation.CenterX;
            double CenterY = ImageTransformation.CenterY;
            double TranslateX = ImageTransformation.TranslateX;
            double TranslateY = ImageTransformation.TranslateY;
            double ScaleX = ImageTransformation.ScaleX;
            double ActualWidth = image1.ActualWidth;
            double ActualHeight = image1.ActualHeight;

            // Attempt to allow limited panning


            if (CenterX - (ScaleX * CenterX) + TranslateX + e.HorizontalChange < 0.0 && CenterX + (ScaleX * (ActualWidth - CenterX)) + TranslateX + e.HorizontalChange > ActualWidth)
            {
                ImageTransformation.TranslateX = ImageTransformation.TranslateX + e.HorizontalChange;
            }

            // The vertical check uses ScaleX as well, which holds because ScaleY is always set
            // equal to it.
            if (CenterY - (ScaleX * CenterY) + TranslateY + e.VerticalChange < 0.0 && CenterY + (ScaleX * (ActualHeight - CenterY)) + TranslateY + e.VerticalChange > ActualHeight)
            {
                ImageTransformation.TranslateY = ImageTransformation.TranslateY + e.VerticalChange;
            }

        }

        /// <summary>
        /// A leftward flick (negative velocity) shows the next photo and a rightward one the
        /// previous; vertical flicks and zero velocity change nothing.
        /// </summary>
        private void GestureListener_Flick(object sender, FlickGestureEventArgs e)
        {
            if (e.Direction == System.Windows.Controls.Orientation.Horizontal)
            {
                if (e.HorizontalVelocity < 0)
                {
                    DisplayNextPhoto();
                }
                else if (e.HorizontalVelocity > 0)
                {
                    DisplayPreviousPhoto();
                }
            }


        }

        /// <summary>
        /// Wraps from the last photo to the first. Example: with 5 photos, index 4 becomes 0.
        /// </summary>
        private void DisplayNextPhoto()
        {
            if (photoClassCurrentIndex == photoClass.Count - 1)
            {
                photoClassCurrentIndex = 0;
            }
            else
            {
                photoClassCurrentIndex++;
            }

            DisplayPhoto();
        }

        /// <summary>
        /// Wraps from the first photo to the last. Example: with 5 photos, index 0 becomes 4.
        /// </summary>
        private void DisplayPreviousPhoto()
        {
            if (photoClassCurrentIndex == 0)
            {
                photoClassCurrentIndex = photoClass.Count - 1;
            }
            else
            {
                photoClassCurrentIndex--;
            }

            DisplayPhoto();
        }

        private void AlbumListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            AlbumListWindow.IsOpen = false;

            ListBox AlbumListBox = (ListBox)sender;

            // The selected album becomes the destination, and the move itself runs on the next
            // timer tick.
            if (AlbumListBox.SelectedItem != null)
            {
                DestinationFolderName = "Pictures\\" + ((GlobalFunctions.FolderClass)AlbumListBox.SelectedItem).FolderName;

                OpenProcessingWindow(ProcessingTask.Move, "Moving Photo...");

            }

        }

        private void DeleteMenuItem_Click(object sender, EventArgs e)
        {
            OpenProcessingWindow(ProcessingTask.Delete, "Deleting Photo...");
        }

        private void SaveMenuItem_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to send the photo to the Media Library?", "敬告", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // After confirmation, the current photo is read from FolderName plus its file name
                // and copied into the phone's media library.
                using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
                {

                    using (IsolatedStorageFileStream iso_fs = iso.OpenFile(FolderName + "\\" + photoClass[photoClassCurrentIndex].FileName, FileMode.Open, FileAccess.Read))
                    {
                        MediaLibrary library = new MediaLibrary();
                        library.SavePicture("SavedPicture.jpg", iso_fs);	// Must provide filename to prevent error

                        iso_fs.Close();

                        MessageBox.Show("Photo saved to the Media Libary under 'Saved Pictures'");
                    }
                }
            }
        }

        private void RotateButton_Click(object sender, EventArgs e)
        {
            OpenProcessingWindow(ProcessingTask.Rotate, "Rotating Photo...");
        }

        private void MoveButton_Click(object sender, EventArgs e)
        {
            AlbumListWindow.IsOpen = true;
        }

        private void AboutMenuItem_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/About.xaml", UriKind.Relative));
        }

        private void SettingsMenuItem_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Settings.xaml", UriKind.Relative));
        }

        private void RateMenuItem_Click(object sender, EventArgs e)
        {
            MarketplaceReviewTask reviewTask = new MarketplaceReviewTask();
            reviewTask.Show();
        }

        private void LeftButton_Click(object sender, EventArgs e)
        {
            DisplayPreviousPhoto();

        }

        private void RightButton_Click(object sender, EventArgs e)
        {
            DisplayNextPhoto();

        }

        #region Show Processing Transitions

        // Function to perform the initial action before showing the busy indicator

        private void OpenProcessingWindow(ProcessingTask task, string Message)
        {
            // Only records the task and shows the indicator; the work waits for the first timer
            // tick so the indicator can appear first.
            CurrentTask = task;

            BusyIndicator.Visibility = Visibility.Visible;
            BusyIndicator.IsRunning = true;
            BusyIndicator.Content = Message;

            ProcessingTimer.Start();

        }


        private void ProcessingTimer_Tick(object sender, EventArgs e)
        {
            bool NavigateBack = false;

            // Stopping first makes each OpenProcessingWindow call run its task exactly once.
            ProcessingTimer.Stop();

            switch (CurrentTask)
            {
                case ProcessingTask.Rotate:
                    // Rotates the stored file by 90 degrees, then reloads it so the new
                    // orientation is shown.
                    GlobalFunctions.RotatePhoto(FolderName, photoClass[photoClassCurrentIndex].FileName, 90);
                    DisplayPhoto();
                    break;
                case ProcessingTask.Delete:

                    // Delete asks for confirmation while the indicator is already showing; on
                    // Cancel nothing changes and the page stays open.
                    if (MessageBox.Show("Are you sure you want to delete this photo?", "警告", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {

                        GlobalFunctions.IsoStorage_DeletePhoto(FolderName, photoClass[photoClassCurrentIndex].FileName);
                        NavigateBack = true;
                    }
                    break;
                case ProcessingTask.Move:
                    // Move runs without confirmation; like a confirmed delete, it ends by
                    // returning to the previous page instead of showing another photo.
                    GlobalFunctions.IsoStorage_MovePhoto(FolderName, DestinationFolderName, photoClass[photoClassCurrentIndex].FileName);
                    NavigateBack = true;

                    break;
                default:
                    break;
            }



            if (NavigateBack)
            {
                Thread.Sleep(500);
                BusyIndicator.IsRunning = false;
                NavigationService.GoBack();
            }
            else
            {
                // Rotate and a cancelled delete stop the indicator and keep the current photo on
                // screen.
                BusyIndicator.IsRunning = false;
            }
        }


        #endregion

    }
}
