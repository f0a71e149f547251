/*
 * Asks for an email address, checks its shape as it is typed, and looks the user up when Next is
 * pressed. The constructor picks the instruction texts by app type and focuses the email box when
 * the control loads. A lookup that answers SIGNUP or OTP is passed on through UserLookupNext with
 * the next step and the address, so the host can show the matching screen. Any other answer, or an
 * exception, shows a message box instead.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace TorriMex
{
    public class UserLookupEventArgs : EventArgs
    {
        /// <summary>
        /// When raised by this control this is either SIGNUP or OTP.
        /// </summary>
        public VelriRexCmd.NextStepType next;
        public string emailAddress;
    }

    /// <summary>
    /// Interaction logic for SharedWelcomeScreen.xaml
    /// </summary>
    public partial class SharedWelcomeScreen : System.Windows.Controls.UserControl
    {
        public event EventHandler UserLookupNext;
        /// <summary>
        /// Background captured at construction so it can be restored whenever the box is emptied.
        /// </summary>
        Brush initEmailBackgroundBrush;
        public SharedWelcomeScreen(AppType appType)
        {
            InitializeComponent();

            initEmailBackgroundBrush = emailTextBox.Background;
            // Every app type other than VELRIREX gets the WarRoom texts.
            if(appType == AppType.VELRIREX)
            {
                this.InstructLabel1.Text = Properties.Resources.Str_YouNeedToSignIn;
                InstructLabel2.Text = Properties.Resources.Str_EnterYourEmail;
            }
            else
            {
                this.InstructLabel1.Text = Properties.Resources.Str_WarRoom_ReadyToJoinMeeting;
                InstructLabel2.Text = Properties.Resources.Str_WarRoom_EnterEmailAddress;
            }
            // Gives the email box focus each time the control is loaded.
            this.Loaded += (sender, e) => FocusManager.SetFocusedElement(this, emailTextBox);
        }

        private void emailTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (emailTextBox.Text == "")
            {
                emailTextBox.Background = initEmailBackgroundBrush;
                btnNext.IsEnabled = false;
            }
            else
            {
                // Any content clears the background.
                emailTextBox.Background = null;
                Regex emailRegex = new Regex(@"^[\w\.\+-]+@([\w-]+\.)+[\w-]{2,}$");
                btnNext.IsEnabled = emailRegex.IsMatch(emailTextBox.Text);
            }
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                //disable button while waiting for lookup to finish.
                btnNext.IsEnabled = false;

                // Runs synchronously, so the wait cursor stays until the lookup returns.
                VelriRexCmd.NextStepType nextStep = VelriRexCmd.LookupUser(emailTextBox.Text);
                if ((nextStep ==VelriRexCmd.NextStepType.SIGNUP) || (nextStep== VelriRexCmd.NextStepType.OTP))
                {
                    if (UserLookupNext != null)
                    {
                        UserLookupEventArgs userLookupArgs = new UserLookupEventArgs { next = nextStep, emailAddress = emailTextBox.Text};
                        UserLookupNext(this, userLookupArgs);
                    }

                }
                else
                {
                    // Unexpected result.
                    string msg = string.Format("Unexpected result from user lookup {0}", nextStep);
                    string title = "User Lookup Failed";
                    MessageBoxButton button = MessageBoxButton.OK;
                    MessageBoxImage icon = MessageBoxImage.Error;
                    MessageBox.Show(msg, title, button, icon);
                }
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                string title = "User Lookup Failed";
                MessageBoxButton button = MessageBoxButton.OK;
                MessageBoxImage icon = MessageBoxImage.Error;
                MessageBox.Show(msg, title, button, icon);
            }
            finally
            {
                // Re-enabled whatever happened, so the user can retry.
                btnNext.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
       }

        private void helpHyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Starts a process on the link's absolute URI; setting Handled stops the hyperlink's
            // own navigation.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
