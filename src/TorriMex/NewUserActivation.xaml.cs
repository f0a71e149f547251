/*
 * Collects first name, last name and, when required, a password for a new account, then signs it
 * up. The host sets emailAddress, which shows the address and clears all three fields, and
 * needsPassword, which shows or hides the password prompt. Sign-up first shows the license dialog.
 * Only an accepted license leads to VelriRexCmd.Signup, called with the accepted license version
 * and a domain chosen by app type, after which IdentitiesActivated carries the response. The name
 * boxes accept letters only, and every edit re-checks whether the sign-up button may be enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Diagnostics;

namespace TorriMex
{
    public class SignUpEventArgs : EventArgs
    {
        public string firstName;
        public string lastName;
        public string password;
    }

    /// <summary>
    /// Interaction logic for NewUserActivation.xaml
    /// </summary>
    public partial class NewUserActivation : System.Windows.Controls.UserControl
    {
        public event EventHandler BtnBackPressed;
        public event EventHandler LicenseDeclined;
        public event EventHandler IdentitiesActivated;
        private string _emailAddress;
        private bool _needsPassword;
        /// <summary>
        /// Signup domain for the default app type; the constructor swaps it for WARROOM.
        /// </summary>
        private string signupDomain = "velrirex.snet";

        public string emailAddress
        {
            get { return _emailAddress; }
            set
            {
                _emailAddress = value;
                txtBlockEmail.Text = _emailAddress;
                //Clear all fields
                textBoxPassword.Text = String.Empty;
                textBoxFirstName.Text = String.Empty;
                textBoxLastName.Text = String.Empty;
            }
        }

        public bool needsPassword
        {
            get { return _needsPassword; }
            set
            {
                _needsPassword = value;
                // Hidden keeps the prompt's layout space while not showing it.
                stackPanelPasswordPrompt.Visibility = _needsPassword ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public NewUserActivation(AppType appType)
        {
            InitializeComponent();
            if (appType == AppType.WARROOM)
            {
                signupDomain = "warroom.snet";
            }
        }

        private void helpHyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Starts a process on the link's absolute URI; setting Handled stops the hyperlink's
            // own navigation.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void btnSignUp_Click(object sender, RoutedEventArgs e)
        {
            LicenseDialog license = new LicenseDialog();
            license.ShowDialog();
            // DialogResult stays null when the dialog is closed without the accept button, so that
            // also counts as declining.
            if (license.DialogResult == null || license.DialogResult == false)
            {
                if (LicenseDeclined != null)
                {
                    LicenseDeclined(this, EventArgs.Empty);
                }
                return;
            }

            int licenseVersion = license.LicenseVersion;
            // get password, firstname and lastname
            string password = textBoxPassword.Text;
            string firstName = textBoxFirstName.Text;
            string lastName = textBoxLastName.Text;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                //disable button and backHyperlink while waiting for sign-up to finish.
                btnSignUp.IsEnabled = false;
                backHyperlink.IsEnabled = false;
                // The license version passed here is the one the dialog loaded and the user
                // accepted.
                Dictionary<string, string> response = VelriRexCmd.Signup(_emailAddress, signupDomain, password, "windows", firstName, lastName, licenseVersion);
                if (IdentitiesActivated != null)
                {
                    IdentitiesActivatedEventArgs activatedArgs = new IdentitiesActivatedEventArgs();
                    activatedArgs.IdentitiesAndResponses = response;
                    IdentitiesActivated(this, activatedArgs);
                }
            }
            catch (Exception ex)
            {
                // Any failure from Signup or the event listener shows its message and leaves the
                // user on this screen.
                string msg = ex.Message;
                string title = "Signup Failed";
                MessageBoxButton button = MessageBoxButton.OK;
                MessageBoxImage icon = MessageBoxImage.Error;
                MessageBox.Show(msg, title, button, icon);
            }
            finally
            {
                backHyperlink.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// The password has no character rule; an edit only re-checks whether the button may be
        /// enabled.
        /// </summary>
        private void textBoxPassword_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            btnSignUp.IsEnabled = signupEnabled();
        }

        private string oldLastNameText = string.Empty;
        private void textBoxLastName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // A non-letter edit restores the last accepted text, so typing "Abc1" rolls back to
            // "Abc". An empty box passes the check.
            if (textBoxLastName.Text.All(chr => Char.IsLetter(chr)))
            {
                oldLastNameText = textBoxLastName.Text;
                textBoxLastName.Text = oldLastNameText;
            }
            else
            {
                textBoxLastName.Text = oldLastNameText;
            }
            textBoxLastName.SelectionStart = textBoxLastName.Text.Length;

            btnSignUp.IsEnabled = signupEnabled();
        }

        /// <summary>
        /// Every shown field must be non-empty. While the password box is visible that means
        /// password, first name and last name; otherwise only the two names are needed. IsVisible
        /// is false whenever WPF is not displaying the box.
        /// </summary>
        private bool signupEnabled()
        {
            bool retVal = false;
            if(textBoxPassword.IsVisible == true)
            {
                retVal = ((textBoxPassword.Text.Count() > 0) && (textBoxFirstName.Text.Count() > 0) && (textBoxLastName.Text.Count() > 0));
            }
            else
            {
                retVal = ((textBoxFirstName.Text.Count() > 0) && (textBoxLastName.Text.Count() > 0));
            }

            return retVal;
        }
        /// <summary>
        /// Last letters-only first name, restored when an edit adds anything else.
        /// </summary>
        private string oldFirstNameText = string.Empty;
        private void textBoxFirstName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (textBoxFirstName.Text.All(chr => Char.IsLetter(chr)))
            {
                oldFirstNameText = textBoxFirstName.Text;
                textBoxFirstName.Text = oldFirstNameText;
            }
            else
            {
                textBoxFirstName.Text = oldFirstNameText;
            }
            textBoxFirstName.SelectionStart = textBoxFirstName.Text.Length;

            btnSignUp.IsEnabled = signupEnabled();
        }

        private void backHyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            if (BtnBackPressed != null)
            {
                BtnBackPressed(this, EventArgs.Empty);
            }
        }

    }
}
