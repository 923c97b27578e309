using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Telerik.Windows.Controls;
using System.IO.IsolatedStorage;


namespace PhotoSafe
{
    public partial class App : Application
    {
        public static string PhotosExtrasToken = "";

        // Determines whether the application is in trial or in purchased mode
        public static bool IsTrial;


        // Provides the root frame of the Phone Application

        RadPhoneApplicationFrame rootFrame;

        // Providers User Mode

        public enum UserMode
        {
            NotSet,
            Secure,
            Unsecure
        };

        /// <summary>
        /// Settings and ViewImage check this when constructed and in OnNavigatedTo. While it is
        /// NotSet they skip InitializeComponent and go back as soon as they are navigated to.
        /// </summary>
        public static UserMode userMode = UserMode.NotSet;

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Show graphics profiling information while debugging.
            if (Debugger.IsAttached)
            {
                // Display the current frame rate counters
                Application.Current.Host.Settings.EnableFrameRateCounter = true;
            }

            // This must run before the Resources lookup below, because the frame style and brushes
            // come from the resources that App.xaml loads here.
            InitializeComponent();

            // Phone-specific initialization
            rootFrame = new RadPhoneApplicationFrame();

            // Create the RadPhoneApplicationFrame
            rootFrame.Navigated += new NavigatedEventHandler(OnRootFrameNavigated);
            // Both handlers are attached before the frame is used, so the first navigation is
            // caught.
            rootFrame.NavigationFailed += new NavigationFailedEventHandler(RootFrame_NavigationFailed );
            // The 'as' cast leaves Style null instead of throwing if the resource is not a Style.
            rootFrame.Style = Resources["RadPhoneApplicationFrameStyle"] as Style;

            // Set standard transition duration
            int iTransMilliseconds = 400;
            // All four directions share one duration, so forward and back navigation animate at
            // the same speed.
            rootFrame.Transition.ForwardInAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(iTransMilliseconds));
            rootFrame.Transition.ForwardOutAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(iTransMilliseconds));
            rootFrame.Transition.BackwardInAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(iTransMilliseconds));
            rootFrame.Transition.BackwardOutAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(iTransMilliseconds));
        }

		// Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {

        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {

        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                System.Diagnostics.Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // e.Handled is never set, so outside the debugger the exception still reaches the
            // runtime and ends the app.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                System.Diagnostics.Debugger.Break();
            }
        }

        // Do not add any additional code to this method
        private void OnRootFrameNavigated(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            Application.Current.RootVisual = rootFrame;

            // The background is applied together with RootVisual on the first navigation. Because
            // the handler removes itself below, this runs only once per app launch.
            rootFrame.Background = Application.Current.Resources["InnerScreensBrush"] as System.Windows.Media.Brush;

            // Remove this handler since it is no longer needed
            rootFrame.Navigated -= OnRootFrameNavigated;
        }
    }
}
