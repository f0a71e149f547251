/*
 * Hosts a StatusScreen and swaps StatusArea.Content between it, a VpnDetailsScreen, a
 * DeveloperOptionsScreen and a GroupLoggingScreen as those screens raise their navigation events.
 * Error reports from the status, developer options and group logging screens all pass through
 * StatusScreen_ReportError. It forwards an InitiateActivateNameException as InitiateActivateName
 * and closes the window when that event has a subscriber; otherwise it writes the error into
 * lblStatus. OpenWebView2DevTools from the developer options screen is re-raised to this window's
 * subscribers.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace TorriMex
{
    // This class displays StatusScreen as the main screen.
    //
    // If the user chooses "Details" then this screen switches to VpnDetailsScreen
    // If the user chooses "Developer Options" then this switches to DeveloperOptionsScreen
    //

    /// <summary>
    /// Interaction logic for StatusWindow.xaml
    /// </summary>
    public partial class StatusWindow : Window
    {
        /// <summary>
        /// Raised in place of an error message when a screen reports InitiateActivateNameException;
        /// the window closes right after.
        /// </summary>
        public event EventHandler InitiateActivateName;

        /// <summary>
        /// Kept for the window's lifetime, so every close handler returns to this same instance and
        /// its running timer.
        /// </summary>
        StatusScreen statusScreen;
        /// <summary>
        /// Created on the first request and then reused, keeping its handlers attached.
        /// </summary>
        DeveloperOptionsScreen devOptionsScreen;
        /// <summary>
        /// Created on demand and set to null when closed, so each visit builds a fresh screen.
        /// </summary>
        GroupLoggingScreen groupLoggingScreen;

        public event EventHandler OpenWebView2DevTools;           // so the DeveloperOptionsScreen can command StatusWindow to show WebView2 dev tools

        public StatusWindow(String appName)
        {
            InitializeComponent();
            this.Title = appName + " Status";

            statusScreen = new StatusScreen(appName);
            statusScreen.ShowDetails += new EventHandler(StatusScreen_ShowDetails);
            statusScreen.ReportError += new EventHandler(StatusScreen_ReportError);
            statusScreen.ClearError += new EventHandler(StatusScreen_ClearError);
            statusScreen.ShowDeveloperOptions += new EventHandler(StatusScreen_ShowDeveloperOptions);
            
            StatusArea.Content = statusScreen;
        }       
                
        private void StatusScreen_ShowDetails(object s, EventArgs e)
        {
            // A new details screen is built on every visit; it stops its own timer when its close
            // button is pressed.
            var screen = new VpnDetailsScreen();            
            screen.CloseDetails += new EventHandler(VpnDetailsScreen_ClosePressed);            
            StatusArea.Content = screen;
        }

        private void StatusScreen_ShowDeveloperOptions(object s, EventArgs e)
        {
            if (devOptionsScreen == null)
            {
                devOptionsScreen = new DeveloperOptionsScreen();
                // Shares the details screen's close handler, since both only put statusScreen
                // back.
                devOptionsScreen.ClosePressed += new EventHandler(VpnDetailsScreen_ClosePressed);
                devOptionsScreen.ReportError += new EventHandler(StatusScreen_ReportError);
                devOptionsScreen.ShowGroupLogging += new EventHandler(DeveloperOptions_ShowGroupLogging);
                devOptionsScreen.OpenWebView2DevTools += new EventHandler(DevOptionsScreen_OpenWebView2DevTools);
            }
            StatusArea.Content = devOptionsScreen;
        }

        // Handle OpenWebView2DevTools from Developer Options and forward to sender
        void DevOptionsScreen_OpenWebView2DevTools(object sender, EventArgs e)
        {
            if (OpenWebView2DevTools != null)
            {
                // Passes on the original sender, the developer options screen, rather than this
                // window.
                OpenWebView2DevTools(sender, e);
            }
        }


        private void StatusScreen_ReportError(object s, EventArgs e)
        {
            // The cast requires every screen wired to this handler to raise ReportError with an
            // ErrorEventArgs; any other EventArgs throws InvalidCastException.
            var errorArgs = (ErrorEventArgs)e;
            // Without an InitiateActivateName subscriber, this exception is shown as an ordinary
            // error message.
            if (errorArgs.exception is InitiateActivateNameException && InitiateActivateName != null)
            {
                InitiateActivateName(this, EventArgs.Empty);
                Close();
            }
            else
                ShowError(errorArgs.exception);
        }

        private void StatusScreen_ClearError(object s, EventArgs e)
        {
            lblStatus.Text = "";
        }

        private void ShowError(string errorStr)
        {
            this.lblStatus.Text = "Error: " + errorStr;
        }

        public void ShowError(Exception e)
        {
            // The check compares exact types, so a subclass of ConnectionException gets the
            // generic "Error: " message instead.
            if (e.GetType() == typeof(ConnectionException))
                this.lblStatus.Text = "Connection Error.  Make sure the VelriRex Platform Windows Service is running.";
            else
                ShowError(e.Message);
        }

        private void VpnDetailsScreen_ClosePressed(object s, EventArgs e)
        {
            StatusArea.Content = statusScreen;
        }
        private void DeveloperOptions_ShowGroupLogging(object s, EventArgs e)
        {
            if (groupLoggingScreen == null)
            {
                groupLoggingScreen = new GroupLoggingScreen();
                groupLoggingScreen.ClosePressed += new EventHandler(GroupLoggingScreen_ClosePressed);
                groupLoggingScreen.ReportError += new EventHandler(StatusScreen_ReportError);
            }
            StatusArea.Content = groupLoggingScreen;
        }

        private void GroupLoggingScreen_ClosePressed(object s, EventArgs e)
        {
            // Returns to developer options and drops the instance, so the next ShowGroupLogging
            // creates and wires a new one.
            StatusArea.Content = devOptionsScreen;
            groupLoggingScreen = null;
        }

        /// <summary>
        /// Starts the link's absolute URI as a process and marks the event handled so it goes no
        /// further.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            //Open in default system browser
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
