/*
 * Guards the app behind a password and imports a photo handed over by the system. On load it reads
 * the stored password. If it is empty, it shows the password-setup control; otherwise it shows the
 * entry box. A correct entry, or a newly saved password, sets App.userMode and moves on to the
 * folder list. Before that, any pending photo token from the query string is imported into
 * isolated storage. The token is then replaced with the sentinel "IMPORTED", so the same photo is
 * not imported twice.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.Media;
using GlobalFuncs = PhotoSafe.GlobalFunctions;

namespace PhotoSafe
{
    public partial class Authentication : PhoneApplicationPage
    {

        public Authentication()
        {
            InitializeComponent();
            // App.IsTrial is set here because ImportPhotosExtrasPhoto reads it for the quota
            // check.
            App.IsTrial = GlobalFuncs.CheckIsTrial();
            Loaded += new RoutedEventHandler(Authentication_Loaded);
            passwordManagement1.PasswordSaved += new EventHandler(passwordManagement1_PasswordSaved);
        }

        /// <summary>
        /// Raised once the setup control has stored a new password. The entry form is restored and
        /// the user goes straight in with Secure mode, without typing the password again.
        /// </summary>
        void passwordManagement1_PasswordSaved(object sender, EventArgs e)
        {
            PasswordText.Visibility = System.Windows.Visibility.Visible;
            PasswordLabel.Visibility = System.Windows.Visibility.Visible;
            SubmitButton.Visibility = System.Windows.Visibility.Visible;
            passwordManagement1.Visibility = System.Windows.Visibility.Collapsed;
            // This is the same margin the Loaded handler gives the hidden setup control, so both
            // paths leave the page in one layout.
            passwordManagement1.Margin = new Thickness(0, 175, 0, 0);
            App.userMode = App.UserMode.Secure;
            ImportPhotosExtrasPhoto();
            this.NavigationService.Navigate(new System.Uri("/FolderList.xaml", System.UriKind.Relative));
        }
 
        void Authentication_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded runs again each time the page is shown. The token is copied only while it
            // isn't "IMPORTED", so coming back with the same query string does not queue the photo
            // a second time.
            var queryParams = NavigationContext.QueryString;
            if (queryParams.ContainsKey("token"))
            {
                if (!App.PhotosExtrasToken.Equals("IMPORTED"))
                {
                    App.PhotosExtrasToken = queryParams["token"];
                }
            }

            // An empty stored value means no password has been set yet, so the setup control
            // replaces the entry form.
            if (GlobalFuncs.IsoStorage_ReadTextFile("Authentication", "密码") == "")
            {
                PasswordText.Visibility = System.Windows.Visibility.Collapsed;
                PasswordLabel.Visibility = System.Windows.Visibility.Collapsed;
                SubmitButton.Visibility = System.Windows.Visibility.Collapsed;
                passwordManagement1.passwordType = PasswordManagement.PasswordType.Secure;
                passwordManagement1.Title = "设置你的密码";
                passwordManagement1.Visibility = System.Windows.Visibility.Visible;
                passwordManagement1.Margin = new Thickness(0, 0, 0, 0);
            }
            else
            {
                PasswordText.Visibility = System.Windows.Visibility.Visible;
                PasswordLabel.Visibility = System.Windows.Visibility.Visible;
                SubmitButton.Visibility = System.Windows.Visibility.Visible;
                PasswordText.Focus();
                passwordManagement1.Visibility = System.Windows.Visibility.Collapsed;
                passwordManagement1.Margin = new Thickness(0, 175, 0, 0);
            }
        }

        private void SubmitButton_Click(object sender, RoutedEventArgs e)
        {
            AuthenticateAndLogIn();
        }

        private void AuthenticateAndLogIn()
        {
            // The Secure password is compared first, so if both stored values match the typed
            // text, the user gets Secure mode.
            if (PasswordText.Password == GlobalFuncs.IsoStorage_ReadTextFile("Authentication", "密码"))
            {
                ImportPhotosExtrasPhoto();
                PasswordText.Password = "";
                App.userMode = App.UserMode.Secure;
                NavigationService.Navigate(new Uri("/FolderList.xaml", UriKind.Relative));
            }
            // A blank password is never saved, so an empty stored one means none is set.
            else if (PasswordText.Password != "" && PasswordText.Password == GlobalFuncs.IsoStorage_ReadTextFile("Authentication", "PasswordUnsecure"))
            {
                ImportPhotosExtrasPhoto();
                PasswordText.Password = "";
                App.userMode = App.UserMode.Unsecure;
                NavigationService.Navigate(new Uri("/FolderList.xaml", UriKind.Relative));
            }
            else
            {
                MessageBox.Show("Invalid Password.", "错误", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Imports only when a token is present and is not the "IMPORTED" sentinel. For example,
        /// with a token of "abc" and a trial count of 4, the photo is saved; at a count of 5, the
        /// upgrade prompt is shown instead.
        /// </summary>
        private void ImportPhotosExtrasPhoto()
        {
            if (!App.PhotosExtrasToken.Equals("") && !App.PhotosExtrasToken.Equals("IMPORTED"))
                {
                    // On the quota branch the token is left as it is, so the import is tried again
                    // at the next login.
                    if (App.IsTrial && GlobalFuncs.IsoStorage_GetFileCount("Pictures") >= 5)
                    { 
                        if (System.Windows.MessageBox.Show("You have reached the trial version quota of 5 photos.  Click 'OK' to upgrade to the full version for $1.99.", "Quota Exceeded", System.Windows.MessageBoxButton.OKCancel) == System.Windows.MessageBoxResult.OK)
                        {
                            MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();

                            marketplaceDetailTask.Show();
                        }
                    
                    }
                    else
                    {
                        string savePath = @"Pictures\Imported Photos";
                        MediaLibrary ml = new MediaLibrary();
                        Picture pic = ml.GetPictureFromToken(App.PhotosExtrasToken);
                        GlobalFuncs.IsoStorage_SavePhoto(pic.GetImage(), savePath);
                        // The sentinel is set only after the save succeeds, which stops the Loaded
                        // handler from overwriting the token later.
                        App.PhotosExtrasToken = "IMPORTED";
                        System.Windows.MessageBox.Show("The photo was saved into the 'Imported Photos' folder");
                    }
                }
        }

        /// <summary>
        /// Pressing Enter in the password box submits, just as the Submit button does.
        /// </summary>
        private void PasswordText_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                AuthenticateAndLogIn();
            }
        }
    }
}
