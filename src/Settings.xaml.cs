/*
 * A settings page that hosts two PasswordManagement controls, sets one to edit the secure password
 * and the other the unsecure one, and returns to the previous page when either reports a save. In
 * Unsecure mode the secure editor is hidden and the unsecure editor gets a plain title.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;


namespace PhotoSafe
{
    public partial class Settings : PhoneApplicationPage
    {
        public Settings()
        {
            // With userMode NotSet the page builds no UI and hooks no Loaded handler;
            // OnNavigatedTo then sends the user back.
            if (App.userMode != App.UserMode.NotSet)
            {
                InitializeComponent();

                if (App.userMode == App.UserMode.Unsecure)
                {
                    PasswordManagementSecure.Visibility = Visibility.Collapsed;
                    // With the secure editor collapsed, its margin is removed so the remaining
                    // editor sits at the top.
                    PasswordManagementUnsecure.Margin = new Thickness(0);
                }

                this.Loaded += new RoutedEventHandler(Settings_Loaded);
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
        /// The password types are set here, once the controls exist, and before the user can press
        /// Save on either of them.
        /// </summary>
        void Settings_Loaded(object sender, RoutedEventArgs e)
        {
            PasswordManagementSecure.passwordType = PasswordManagement.PasswordType.Secure;
            PasswordManagementSecure.Title = "修改你的密码";
            PasswordManagementSecure.PasswordSaved += new EventHandler(PasswordSaved);

            PasswordManagementUnsecure.passwordType = PasswordManagement.PasswordType.Unsecure;
            if (App.userMode == App.UserMode.Unsecure)
            {
                PasswordManagementUnsecure.Title = "Change Your Password";
            }
            else
            {
                PasswordManagementUnsecure.Title = "Change Your Unsecure Password";
            }
            PasswordManagementUnsecure.PasswordSaved += new EventHandler(PasswordSaved);
        }

        /// <summary>
        /// Shared by both editors, so a save from either one closes the page.
        /// </summary>
        void PasswordSaved(object sender, EventArgs e)
        {
            NavigationService.GoBack();
        }
    }
}
