// Stand-in for the phone's own platform (Microsoft.Phone): the frame and its pages, the
// application service, the app bar, the launchers and choosers, and the store's licence.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation { None, Portrait, Landscape, PortraitUp, PortraitDown, LandscapeLeft, LandscapeRight }

    public class PhoneApplicationPage : UserControl
    {
        internal Uri Source;
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }
        public PageOrientation Orientation { get; set; } = PageOrientation.Portrait;
        public ApplicationBar ApplicationBar { get; set; }

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e) { }
    }

    // Navigate("/Page.xaml?k=v") makes a new instance of the class that the view names; GoBack
    // returns to the page left, which stays on the back stack until then.
    public class PhoneApplicationFrame : ContentControl
    {
        internal static PhoneApplicationFrame Current;
        private readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();
        private readonly NavigationService navigationService;
        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        public PhoneApplicationFrame()
        {
            navigationService = new NavigationService(this);
            Current = this;
        }

        public bool CanGoBack => backStack.Count > 0;

        /// <summary>
        /// This navigates synchronously: the new page is shown, loaded and reported through
        /// Navigated before the call returns. On the phone, Navigate only starts the navigation,
        /// and the page arrives later.
        /// </summary>
        public bool Navigate(Uri source)
        {
            string[] parts = source.OriginalString.Split('?');
            PhoneApplicationPage page;
            try
            {
                var app = Application.Current.GetType().Assembly;
                string type = (string)XamlLoader.Read(app, parts[0].TrimStart('/')).Attribute("{http://schemas.microsoft.com/winfx/2006/xaml}Class");
                page = (PhoneApplicationPage)Activator.CreateInstance(app.GetType(type, true));
            }
            catch (Exception e)
            {
                NavigationFailed?.Invoke(this, new NavigationFailedEventArgs { Exception = e, Uri = source });
                throw;
            }
            page.NavigationContext = new NavigationContext();
            foreach (string pair in parts.Length > 1 ? parts[1].Split('&') : new string[0])
            {
                string[] kv = pair.Split('=', 2);
                page.NavigationContext.QueryString[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "";
            }
            // The page being left gets only Unloaded here. The phone would also call its
            // OnNavigatedFrom, which this stub's page class does not have.
            if (Content is PhoneApplicationPage left)
            {
                backStack.Push(left);
                left.RaiseUnloaded();
            }
            page.Source = source;
            Show(page);
            return true;
        }

        public void GoBack()
        {
            ((PhoneApplicationPage)Content).RaiseUnloaded();
            Show(backStack.Pop());
        }

        private void Show(PhoneApplicationPage page)
        {
            page.NavigationService = navigationService;
            Content = page;
            var args = new NavigationEventArgs { Content = page, Uri = page.Source };
            page.OnNavigatedTo(args);
            page.RaiseLoaded();
            Navigated?.Invoke(this, args);
        }
    }
}

namespace Microsoft.Phone.Controls.Primitives
{
    public class PivotHeadersControl { }
}

namespace Microsoft.Phone.Shell
{
    public class LaunchingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public static PhoneApplicationService Current { get; private set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        public PhoneApplicationService()
        {
            Current = this;
        }

        /// <summary>
        /// The host raises only launch and close. Activated and Deactivated, which the phone raises
        /// when the app leaves and comes back to the foreground, never fire here.
        /// </summary>
        internal void RaiseLaunching()
        {
            Launching?.Invoke(this, new LaunchingEventArgs());
        }

        internal void RaiseClosing()
        {
            Closing?.Invoke(this, new ClosingEventArgs());
        }
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public event EventHandler Click;

        internal void RaiseClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }

    [ContentProperty("Buttons")]
    public class ApplicationBar
    {
        public bool IsVisible { get; set; } = true;
        public bool IsMenuEnabled { get; set; } = true;
        public IList Buttons { get; } = new List<object>();
        public IList MenuItems { get; } = new List<object>();
    }

    public static class SystemTray { }
}

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult { None, OK, Cancel }

    public class TaskEventArgs : EventArgs
    {
        public TaskResult TaskResult { get; internal set; }
    }

    public class PhotoResult : TaskEventArgs
    {
        public Stream ChosenPhoto { get; internal set; }
        public string OriginalFileName { get; internal set; }

        internal static PhotoResult FromFile(string path)
        {
            return new PhotoResult { OriginalFileName = path, ChosenPhoto = string.IsNullOrEmpty(path) ? null : File.OpenRead(path) };
        }
    }

    // The launchers write what the phone would open, and do nothing else.
    public class WebBrowserTask
    {
        public string URL { get; set; }

        public void Show()
        {
            Console.WriteLine("[browser] " + URL);
        }
    }

    public class MarketplaceDetailTask
    {
        public void Show()
        {
            Console.WriteLine("[marketplace] this app's details, to buy it");
        }
    }

    public class MarketplaceReviewTask
    {
        public void Show()
        {
            Console.WriteLine("[marketplace] review this app");
        }
    }

    // The picker and the camera: the picture is a file whose path is the console's next input line; an empty line cancels.
    public class ChooserBase<T> where T : TaskEventArgs
    {
        public event EventHandler<T> Completed;

        /// <summary>
        /// The answer is read while the caller waits, so Completed fires before Show returns. On
        /// the phone a chooser completes later, after the app comes back to the foreground.
        /// </summary>
        protected void Choose(string prompt, Func<string, T> result)
        {
            Console.WriteLine("[" + prompt + "] path of a picture file (empty line cancels):");
            string path = Console.ReadLine()?.Trim();
            Console.WriteLine("[answer] " + path);
            T args = result(path);
            args.TaskResult = string.IsNullOrEmpty(path) ? TaskResult.Cancel : TaskResult.OK;
            Completed?.Invoke(this, args);
        }
    }

    public class PhotoChooserTask : ChooserBase<PhotoResult>
    {
        public void Show()
        {
            Choose("photo chooser", PhotoResult.FromFile);
        }
    }

    public class CameraCaptureTask : ChooserBase<PhotoResult>
    {
        public void Show()
        {
            Choose("camera", PhotoResult.FromFile);
        }
    }
}

namespace Microsoft.Phone.Marketplace
{
    // The store stand-in knows no purchase: the app is always a trial.
    public sealed class LicenseInformation
    {
        public bool IsTrial()
        {
            return true;
        }
    }
}
