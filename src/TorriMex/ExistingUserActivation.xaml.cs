/*
 * Takes a six-character activation code for an email address and exchanges it for identities. The
 * host sets emailAddress, which fills the prompt text. The code box accepts only letters and
 * digits, and the sign-up button is enabled only at exactly six characters. On sign-up,
 * RequestIdentities reports through its ref flags whether the account still needs activating. The
 * control then raises either IdentitiesActivated with the response dictionary or
 * ActivateNewAccount with the email and password flag, so the host chooses the next screen.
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
    /// <summary>
    /// Carried by ActivateNewAccount so the listener knows the address and whether a password must
    /// be asked for.
    /// </summary>
    public class ActivateNewAccountEventArgs : EventArgs
    {
        public bool needsPassword;
        public string emailAddress;
    }

    /// <summary>
    /// Interaction logic for ExistingUserActivation.xaml
    /// </summary>
    public partial class ExistingUserActivation : System.Windows.Controls.UserControl
    {
        public event EventHandler BtnBackPressed;
        public event EventHandler IdentitiesActivated;
        public event EventHandler ActivateNewAccount;

        private string _emailAddress;

        public string emailAddress
        {
            get { return _emailAddress; }
            set
            {
                _emailAddress = value;
                // The resource string is a format string whose placeholder receives the address.
                txtBlockWeSentActivation.Text = string.Format(Properties.Resources.Str_EnterActivationCode, _emailAddress);
            }
        }

        public ExistingUserActivation()
        {
            InitializeComponent();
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
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                //disable button and backHyperlink while waiting for sign-up to finish.
                btnSignUp.IsEnabled = false;
                backHyperlink.IsEnabled = false;
                // Both flags start false and are set by RequestIdentities through ref.
                bool needsActivateAID = false;
                bool needsPassword = false;
                Dictionary<string, string> response = VelriRexCmd.RequestIdentities(_emailAddress, textBoxActivationCode.Text, "windows", ref needsActivateAID, ref needsPassword);
                if (needsActivateAID == false)
                {
                    if (IdentitiesActivated != null)
                    {
                        IdentitiesActivatedEventArgs activatedArgs = new IdentitiesActivatedEventArgs();
                        activatedArgs.IdentitiesAndResponses = response;
                        IdentitiesActivated(this, activatedArgs);
                    }
                }
                else
                {
                    if (ActivateNewAccount != null)
                    {
                        ActivateNewAccountEventArgs args = new ActivateNewAccountEventArgs();
                        args.emailAddress = emailAddress;
                        args.needsPassword = needsPassword;
                        ActivateNewAccount(this, args);
                    }
                }

                // Clearing the box re-runs the TextChanged handler, and since an empty code is not
                // six characters the sign-up button ends disabled.
                textBoxActivationCode.Text = "";
            }
            catch (AuthenticationException authEx)
            {
                string msg = authEx.Message;
                string title = "Activation Failed";
                MessageBoxButton button = MessageBoxButton.OK;
                MessageBoxImage icon = MessageBoxImage.Error;
                MessageBox.Show(msg, title, button, icon);
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                string title = "Unknown Error";
                MessageBoxButton button = MessageBoxButton.OK;
                MessageBoxImage icon = MessageBoxImage.Error;
                MessageBox.Show(msg, title, button, icon);
            }
            finally
            {
                // The back link is re-enabled whatever the outcome, and errors leave the user on
                // this screen.
                backHyperlink.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Last accepted content of the code box, restored whenever an edit breaks the rules.
        /// </summary>
        private string oldActivateCodeText = string.Empty;
        private void textBoxActivationCode_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // An empty box passes both tests, so clearing is always allowed. For example, with
            // "AB12" accepted, typing "-" gives "AB12-", which fails and is rolled back to "AB12".
            // A seventh character is rolled back the same way.
            if (textBoxActivationCode.Text.All(chr => Char.IsLetterOrDigit(chr)) && textBoxActivationCode.Text.Count() < 7)
            {
                oldActivateCodeText = textBoxActivationCode.Text;
                textBoxActivationCode.Text = oldActivateCodeText;
            }
            else
            {
                textBoxActivationCode.Text = oldActivateCodeText;
            }
            // Replacing Text moves the caret, so it is put back at the end.
            textBoxActivationCode.SelectionStart = textBoxActivationCode.Text.Length;

            btnSignUp.IsEnabled = textBoxActivationCode.Text.Count() == 6;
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
