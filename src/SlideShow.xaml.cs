/*
 * Plays the photos of the folder named in the query string as a slideshow in a transition control.
 * Loading is deferred by a 250 ms timer so the busy indicator can appear first. After that, a 2000
 * ms timer is started whenever a transition ends and stopped on each tick. Each photo therefore
 * stays 2 s after its transition before ChangeContent moves to the next one, wrapping at the end.
 * The Pause, Play, Previous and Next buttons act on the same index and timer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Telerik.Windows.Controls;
using Microsoft.Phone.Tasks;
using System.Windows.Threading;
using GlobalFuncs = PhotoSafe.GlobalFunctions;

namespace PhotoSafe
{
    public partial class SlideShow : PhoneApplicationPage
    {
        private enum Direction
        {
            Next, 
            Previous
        }

        /// <summary>
        /// Photos stays null until LoadSlideShow runs, and the Loaded handler uses that as its
        /// load-once flag.
        /// </summary>
        private List<Image> Photos;
        private int imageCount;
        /// <summary>
        /// Starts at 0, so the first photo shown is Photos[0].
        /// </summary>
        private int currentImage;
        private DispatcherTimer timer;
        /// <summary>
        /// Checked when a transition ends, so a transition that finishes after Pause does not
        /// restart the timer.
        /// </summary>
        private bool Paused = false;
        private DispatcherTimer ProcessingTimer = new DispatcherTimer();

        public SlideShow()
        {
            if (App.userMode != App.UserMode.NotSet)
            {
                InitializeComponent();
                ProcessingTimer.Interval = TimeSpan.FromMilliseconds(250);
                ProcessingTimer.Tick += new EventHandler(ProcessingTimer_Tick);
                Loaded += new RoutedEventHandler(SlideShow_Loaded);
            }
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            if (App.userMode == App.UserMode.NotSet)
            {
                this.NavigationService.GoBack();
            }
        }

        void SlideShow_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires again on coming back from About or Settings; the show is loaded once.
            if (Photos == null)
                OpenProcessingWindow();
        }

        /// <summary>
        /// When the folder has no photos, imageCount stays 0 and timer stays null. ChangeContent
        /// then returns early, and Pause and Play check for null.
        /// </summary>
        private void LoadSlideShow()
        {
            Photos = GlobalFuncs.IsoStorage_GetPhotos_InImageControls(NavigationContext.QueryString["FolderName"]);

            //we should only do this if there are images we don't want to run into any runtime errors.
            if (Photos.Count > 0)
            {
                // Both halves of the transition are set to 1500 ms before the first photo is
                // shown.
                radTransitionControl1.Transition.ForwardOutAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(1500));
                radTransitionControl1.Transition.ForwardInAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(1500));

                imageCount = Photos.Count;

                //create a timer
                timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromMilliseconds(2000);
                timer.Tick += new EventHandler(timer_Tick);

                //wireup the NewContentTransitionEnded event for the transition control.  This event gets
                //fired when the transition completes on a transition
                radTransitionControl1.NewContentTransitionEnded += new EventHandler<EventArgs>(radTransitionControl1_NewContentTransitionEnded);

                //display the first image
                radTransitionControl1.Content = Photos[currentImage];


            }
        }

        private void radTransitionControl1_NewContentTransitionEnded(object sender, EventArgs e)
        {
            // The timer is started here instead of at each change, so the 2 s pause is counted
            // from the end of the transition, not from its start.
            if (Paused == false)
            {
                //start the time after the transition has ended
                timer.Start();
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            //disable the timer since we don't want it firing again
            timer.Stop();

            //change the photo next
            ChangeContent(Direction.Next);

        }

        /// <summary>
        /// Moves the index with wrap-around. With 3 photos, Next from index 2 gives 0, and Previous
        /// from 0 gives 2. The imageCount check also covers button presses before loading, when
        /// imageCount is still 0.
        /// </summary>
        private void ChangeContent(Direction direction)
        {
            if (imageCount == 0)
                return;

            if (direction == Direction.Next)
            {
                //increment the image but either reset to zero if we are at the end or increment by 1
                if (currentImage == imageCount - 1)
                    currentImage = 0;
                else
                    currentImage++;
            }
            else if (direction == Direction.Previous)
            {
                if (currentImage == 0)
                    currentImage = imageCount - 1;
                else
                    currentImage--;

            }

            radTransitionControl1.Content = Photos[currentImage];
        }

        private void OpenProcessingWindow()
        {
            BusyIndicator.Visibility = System.Windows.Visibility.Visible;
            BusyIndicator.IsRunning = true;
            BusyIndicator.Content = "Loading Slideshow...";
            ProcessingTimer.Start();
        }

        void ProcessingTimer_Tick(object sender, EventArgs e)
        {
            // It is stopped first so that loading runs only once per OpenProcessingWindow call.
            ProcessingTimer.Stop();
            LoadSlideShow();
            BusyIndicator.IsRunning = false;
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
            MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();

            marketplaceReviewTask.Show();
        }

        private void PauseButton_Click(object sender, EventArgs e)
        {
            Paused = true;
            if (timer != null)
                timer.Stop();
        }

        /// <summary>
        /// Play restarts the 2 s wait straight away rather than waiting for a transition to end.
        /// </summary>
        private void PlayButton_Click(object sender, EventArgs e)
        {
            Paused = false;
            if (timer != null)
                timer.Start();
        }

        private void CloseMenuItem_Click(object sender, EventArgs e)
        {
            NavigationService.GoBack();
        }

        private void PreviousButton_Click(object sender, EventArgs e)
        {
            ChangeContent(Direction.Previous);
        }

        private void NextButton_Click(object sender, EventArgs e)
        {
            ChangeContent(Direction.Next);
        }
    }
}
