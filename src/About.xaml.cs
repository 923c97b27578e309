/*
 * Shows an information page whose link and logo both open the same web page in the phone's
 * browser. Like the other pages, it loads its controls only when a user mode is set, and otherwise
 * steps back as soon as it is navigated to.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

namespace PhotoSafe
{
    public partial class About : PhoneApplicationPage
    {
        /// <summary>
        /// InitializeComponent is skipped when no user mode is set, because OnNavigatedTo will
        /// leave the page at once.
        /// </summary>
        public About()
        {
            if (App.userMode != App.UserMode.NotSet)
            {
                InitializeComponent();
            }
        }
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            if (App.userMode == App.UserMode.NotSet)
            {
                this.NavigationService.GoBack();
            }
        }

        /// <summary>
        /// The link and the logo tap each open the same address in a new browser task.
        /// </summary>
        private void EliteWebsiteLink_Click(object sender, RoutedEventArgs e)
        {
            WebBrowserTask task = new WebBrowserTask();
            task.URL = "http://www.vendor-site.example";
            task.Show();
            task = null;
        }

        private void EliteLogo_Tap(object sender, GestureEventArgs e)
        {
            WebBrowserTask task = new WebBrowserTask();
            task.URL = "http://www.vendor-site.example";
            task.Show();
            task = null;
        }
    }
}
