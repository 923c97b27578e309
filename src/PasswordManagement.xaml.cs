/*
 * A user control that takes a password and its confirmation, checks them, and writes the accepted
 * value to isolated storage through GlobalFunctions. The host sets passwordType to choose which of
 * two stored passwords the control edits, and subscribes to PasswordSaved to learn when a save
 * went through. On each save the stored secure password is read again, so an unsecure password
 * that matches it can be refused.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace PhotoSafe
{
    public partial class PasswordManagement : UserControl
    {
        /// <summary>
        /// Raised only after a successful save; Settings uses it to navigate back. Mismatched,
        /// blank or refused input never raises it.
        /// </summary>
        public event EventHandler PasswordSaved;

        public enum PasswordType
        {
            Secure,
            Unsecure
        }
        /// <summary>
        /// Set by the host before the user can press Save: Secure writes the secure password file,
        /// Unsecure writes the PasswordUnsecure file.
        /// </summary>
        public PasswordType passwordType;

        public PasswordManagement()
        {
            InitializeComponent();
        }

        public string Title
        {
            get
            {
                return PasswordControlTitle.Text;
            }
            set
            {
                PasswordControlTitle.Text = value;
            }
        }

        /// <summary>
        /// The checks run in order: the two boxes must match, then must not be empty, then, for the
        /// unsecure type only, must differ from the stored secure password. Example: entering abc
        /// twice while abc is the stored secure password shows an error and saves nothing.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Read before any check so the unsecure branch can compare against it; the secure
            // branch does not use the value.
            string SecurePassword = GlobalFunctions.IsoStorage_ReadTextFile("Authentication", "密码");

            if (PasswordText.Password == ConfirmPasswordText.Password)
            {
                if (PasswordText.Password != "")
                {
                    if (passwordType == PasswordType.Secure)
                    {
                        GlobalFunctions.IsoStorage_SaveTextFile(PasswordText.Password, "Authentication", "密码");
                        MessageBox.Show("你的密码已保存", "敬告", MessageBoxButton.OK);
                        PasswordSaved(this, new EventArgs());
                    }
                    else
                    {
                        // This is an unsecure password, only save if it's different from the secure password
                        if (PasswordText.Password != SecurePassword)
                        {
                            GlobalFunctions.IsoStorage_SaveTextFile(PasswordText.Password, "Authentication", "PasswordUnsecure");

                            // The wording follows the app mode: in Unsecure mode Settings shows
                            // this editor as the user's only password.
                            if (App.userMode == App.UserMode.Secure)
                            {
                                MessageBox.Show("安全度不高的密码已被保存", "敬告", MessageBoxButton.OK);
                            }
                            else
                            {
                                MessageBox.Show("新密码已保存", "敬告", MessageBoxButton.OK);
                            }
                            PasswordSaved(this, new EventArgs());
                        }
                        else
                        {
                            if (App.userMode == App.UserMode.Secure)
                            {
                                MessageBox.Show("The unsecure password cannot be the same as the secure password.", "错误", MessageBoxButton.OK);
                            }
                            else
                            {
                                MessageBox.Show("Password not saved.  Please enter a different password.", "错误", MessageBoxButton.OK);
                            }
                        }
                    }
                }
                else
                {
                    MessageBox.Show("The password cannot be blank.","错误", MessageBoxButton.OK);
                }
            }
            else
            {
                MessageBox.Show("The passwords you entered don't match.", "错误",MessageBoxButton.OK);
            }
        }
    }
}
