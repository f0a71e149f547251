/*
 * Shows the agent's online state, version, active secure connection count and signed-in accounts,
 * and refreshes them through LoadStatus at construction and on every timer tick. Failures are not
 * displayed here: they are raised as ReportError carrying an ErrorEventArgs for the host to show,
 * and a LoadStatus pass that gets through the account step raises ClearError. The control
 * registers with AutoUpdateManager so ShowUpdateStatus follows update progress, and it unregisters
 * and stops its timer when the host window closes. Buttons either raise ShowDetails or
 * ShowDeveloperOptions so the host can switch screens, or call VelriRexCmd directly to install
 * updates or remove devices.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using TorriMex.Properties;

namespace TorriMex
{
    // This screen shows what account (or none) is currently active with the agent.
    // This screen also shows how many secure connections (if any) are currently active.
    // Any application that uses this custom control needs to use ReportError to properly catch and display errors.
    //
    // This window has a timer to update data every 5 seconds.
    /// <summary>
    /// Interaction logic for StatusScreen.xaml
    /// </summary>
    /// 
    
    public partial class StatusScreen : UserControl, IAutoUpdateManagerInterface
    {
        /// <summary>
        /// Every raise in this file passes an ErrorEventArgs whose exception field holds the
        /// failure, so handlers can cast the EventArgs to that type.
        /// </summary>
        public event EventHandler ReportError;
        /// <summary>
        /// Raised at the end of a LoadStatus pass only when the outer try reaches its last step
        /// without an exception.
        /// </summary>
        public event EventHandler ClearError;
        public event EventHandler ShowDetails;   // statusScreen shows vpn details
        public event EventHandler ShowDeveloperOptions;  // statusScreen shows developer options
        /// <summary>
        /// Shown in txtBlockAppName and used as the caption of this control's message boxes.
        /// </summary>
        String appName;
        private DispatcherTimer updateTimer;   // LoadStatus is called every 5 seconds

        /// <summary>
        /// Construction happens before the control is in a window, so only the Closing hook waits
        /// for Loaded. The first LoadStatus runs synchronously so the screen has data before the
        /// first tick.
        /// </summary>
        public StatusScreen(String appName)
        {
            InitializeComponent();            
            // Window.GetWindow returns null until the control sits in a window's tree, so the
            // Closing handler can only be attached once Loaded fires.
            Loaded += new RoutedEventHandler(StatusScreen_Loaded);
            this.appName = appName;
            
            // While registered, AutoUpdateManager can call ShowUpdateStatus on this control;
            // Window_Closing removes it again.
            AutoUpdateManager.autoUpdateResponders.Add(this);
            // Shows the current update state at once instead of waiting for the next change.
            ShowUpdateStatus(AutoUpdateManager.CurrentUpdateStatus);

            updateTimer = new DispatcherTimer();
            updateTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            updateTimer.Interval = new TimeSpan(0, 0, 0, 5);
            updateTimer.Start();
            LoadStatus();
        }

        private void StatusScreen_Loaded(object sender, RoutedEventArgs e)
        {            
            // Every time the host puts this control back into its content area, Loaded fires again
            // and adds another handler, so Window_Closing can run more than once for a single
            // close.
            Window.GetWindow(this).Closing += new CancelEventHandler(Window_Closing);
        }

        /// <summary>
        /// This is the only place the timer stops, so LoadStatus keeps running while another screen
        /// is shown in place of this one.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            AutoUpdateManager.autoUpdateResponders.Remove(this);
            updateTimer.Stop();
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            LoadStatus();               
        }

        /// <summary>
        /// Maps each update state to the message text and the install button. Error and any value
        /// not listed leave both as they are, and TryAgain is shown the same way as NoUpdate. Only
        /// ReadyToUpdate makes the button visible and enables it again after
        /// btnInstallUpdates_Click has disabled it.
        /// </summary>
        public void ShowUpdateStatus(UpdateStatus updateStatus)
        {
            switch (updateStatus)
            {
                default:
                case UpdateStatus.Error:
                    break;

                case UpdateStatus.NoUpdate:                    
                    txtBlockUpdatesReady.Text = "Your app is up to date.";
                    txtBlockUpdatesReady.Visibility = Visibility.Visible;
                    btnInstallUpdates.Visibility = Visibility.Collapsed;
                    break;

                case UpdateStatus.ReadyToUpdate:                    
                    txtBlockUpdatesReady.Text = String.Format("Updates ready to be installed!");
                    txtBlockUpdatesReady.Visibility = Visibility.Visible;
                    btnInstallUpdates.Visibility = Visibility.Visible;
                    btnInstallUpdates.IsEnabled = true;
                    break;

                case UpdateStatus.PendingDownload:
                    txtBlockUpdatesReady.Visibility = Visibility.Visible;
                    txtBlockUpdatesReady.Text = "Downloading Updates";
                    btnInstallUpdates.Visibility = Visibility.Collapsed;
                    break;

                case UpdateStatus.TryAgain:
                    txtBlockUpdatesReady.Text = String.Format("Your app is up to date.");
                    txtBlockUpdatesReady.Visibility = Visibility.Visible;
                    btnInstallUpdates.Visibility = Visibility.Collapsed;
                    break;

                case UpdateStatus.Checking:
                    txtBlockUpdatesReady.Visibility = Visibility.Visible;
                    txtBlockUpdatesReady.Text = "Checking for Updates";
                    btnInstallUpdates.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Wraps the message in an Exception so handlers get the same ErrorEventArgs shape as for
        /// caught failures. Without subscribers, the message is dropped.
        /// </summary>
        public void ShowError(String errorMessage)
        {
            if (ReportError != null)
            {
                var eventArgs = new ErrorEventArgs();
                eventArgs.exception = new Exception(errorMessage);
                ReportError(this, eventArgs);
            }
        }

        public void ShowError(Exception exception)
        {
            if (ReportError != null)
            {
                var eventArgs = new ErrorEventArgs();
                eventArgs.exception = exception;
                ReportError(this, eventArgs);
            }
        }

        /// <summary>
        /// Every displayed value comes from VelriRexCmd, in this order: system status, then
        /// connection count, then identities. Failures are handled by the outer catches.
        /// InitiateActivateNameException only hides sign-out and is not reported.
        /// ConnectionException resets the screen to an offline state and reports the error. Any
        /// other exception is reported and leaves the values from the last successful pass.
        /// </summary>
        public void LoadStatus()
        {
            try
            {
                txtBlockAppName.Text = appName;
                var systemStatus = VelriRexCmd.GetSystemStatus();
                // Only the first two space-separated words of the version are shown, e.g. "1.2.3
                // build 45 x64" becomes "1.2.3 build". A one-word version is shown whole.
                var versionArr = systemStatus.version.Split(' ');
                txtBlockVersion.Text = string.Join(" ", versionArr, 0, Math.Min(2, versionArr.Length));
                // The online state requires the exact, case-sensitive string "GREEN"; any other
                // value shows offline.
                if (systemStatus.status == "GREEN")
                    txtBlockStatus.Text = Properties.Resources.Str_Online;
                else
                    txtBlockStatus.Text = Properties.Resources.Str_Offline;

                

                // get vpn connections status
                try
                {
                    // This step has its own try so that a failing count does not stop the accounts
                    // from loading further down.
                    var vpnCount = VelriRexCmd.GetNumActiveConnections();
                    txtBlockConnections.Text = string.Format(Properties.Resources.Str_NumActiveSecureConnections, vpnCount);
                    btnViewVpnDetails.IsEnabled = vpnCount > 0;
                    // Hidden keeps the button's layout space when there are zero connections,
                    // while the exception paths use Collapsed and free that space.
                    btnViewVpnDetails.Visibility = vpnCount > 0 ? Visibility.Visible : Visibility.Hidden;
                }
                catch(InitiateActivateNameException)
                {
                    // Unlike other failures of this step, this exception is not reported; it just
                    // shows the no-connection state.
                    txtBlockConnections.Text = "No Secure Connections";
                    btnViewVpnDetails.IsEnabled = false;
                    btnViewVpnDetails.Visibility = Visibility.Collapsed;
                }
                catch (Exception ex)
                {
                    // No connections are counted as 0 by GetNumActiveConnections, so what arrives
                    // here is an error.
                    if (ReportError != null)
                    {
                        var eventArgs = new ErrorEventArgs();
                        eventArgs.exception = ex;
                        ReportError(this, eventArgs);
                    }
                }


                // set account status.
                List<string> identities = VelriRexCmd.GetIdentities();
                // Sign-out is enabled only when at least one identity exists.
                btnSignOut.IsEnabled = identities.Count() > 0;

                var account_names = new List<String>();
                // Each device identity is converted with Account.GetIdentityFromDeviceIdentity,
                // keeping the list order; an empty list leaves txtBlockAccounts empty.
                foreach (var name in identities)
                    account_names.Add(Account.GetIdentityFromDeviceIdentity(name));


                txtBlockAccounts.Text = string.Join(", ", account_names);

                // Shown again here because the InitiateActivateNameException catch collapses it.
                btnSignOut.Visibility = Visibility.Visible;

                if (ClearError != null)
                {
                    ClearError(this, EventArgs.Empty);
                }
            }
            catch (InitiateActivateNameException)
            {
                // Nothing is reported, and the other fields keep whatever the earlier steps of
                // this pass or the last pass set.
                btnSignOut.Visibility = Visibility.Collapsed;
            }
            catch (ConnectionException ex)
            {
                // The service cannot be reached, so every field is reset to the offline,
                // no-account, no-connection state rather than keeping values from the last pass.
                txtBlockStatus.Text = Properties.Resources.Str_Offline;
                txtBlockAccounts.Text = "";

                txtBlockConnections.Text = "No Secure Connections";
                btnSignOut.IsEnabled = false;
                btnViewVpnDetails.IsEnabled = false;
                btnViewVpnDetails.Visibility = Visibility.Collapsed;
                if (ReportError != null)
                {
                    var eventArgs = new ErrorEventArgs();
                    eventArgs.exception = ex;
                    ReportError(this, eventArgs);
                }
            }
            catch (Exception ex)
            {
                // Reported without resetting any fields, so the screen keeps the values from the
                // last successful pass.
                if (ReportError != null)
                {
                    var eventArgs = new ErrorEventArgs();
                    eventArgs.exception = ex;
                    ReportError(this, eventArgs);
                }
            }
        }

        private void btnViewVpnDetails_Click(object sender, RoutedEventArgs e)
        {
            if (ShowDetails != null)
                ShowDetails(this, EventArgs.Empty);
        }
        /// <summary>
        /// Shows the full version string, whereas LoadStatus keeps only its first two words.
        /// Failures go to ReportError like those of a refresh.
        /// </summary>
        private void btnMoreVersionInfo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var systemStatus = VelriRexCmd.GetSystemStatus();
                MessageBox.Show(systemStatus.version, appName);
            }
            catch (Exception ex)
            {
                if (ReportError != null)
                {
                    var eventArgs = new ErrorEventArgs();
                    eventArgs.exception = ex;
                    ReportError(this, eventArgs);
                }
            }
        }

        private void btnInstallUpdates_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled first so a second click cannot start another install; it is
            // enabled again when the install fails or an update is next ready.
            btnInstallUpdates.IsEnabled = false;
            txtBlockUpdatesReady.Text = "Installing Updates....";
            try
            {
                // On success, the text stays "Installing Updates...." until AutoUpdateManager next
                // calls ShowUpdateStatus.
                VelriRexCmd.InstallUpdates();
            }
            catch (Exception ex)
            {
                btnInstallUpdates.IsEnabled = true;
                ShowError(ex);
            }
        }

        /// <summary>
        /// When a host subscribes to ShowDeveloperOptions, the host switches to the developer
        /// options screen.
        /// </summary>
        private void btnDeveloperOptions_Click(object sender, RoutedEventArgs e)
        {
            if (ShowDeveloperOptions != null)
            {
                ShowDeveloperOptions(this, EventArgs.Empty);
            }
            else
            {
                MessageBox.Show("TBD", appName);
            }
        }

        /// <summary>
        /// Asks for confirmation, then deletes every current identity, passing the part before the
        /// first '.' as the first argument, e.g. "Developer.3ac7b3e2" gives "Developer", or the
        /// whole name if there is no dot. Deletions run one after another with a 2-second pause
        /// after each. The first exception stops the rest and is reported. The account list on
        /// screen changes at the next LoadStatus tick.
        /// </summary>
        private void btnSignOut_Click(object sender, RoutedEventArgs e)
        {
            
            if (MessageBox.Show("Are you sure you want to de-activate all accounts?", "Delete all accounts?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                try
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    foreach (var name in VelriRexCmd.GetIdentities())
                    {
                        VelriRexCmd.DeleteDevice(name.Split('.')[0], name);                        
                        System.Threading.Thread.Sleep(2000);
                    }
                    VelriRexCmd.GetIdentities();
                }
                catch (Exception ex)
                {
                    if (ReportError != null)
                    {
                        var eventArgs = new ErrorEventArgs();
                        eventArgs.exception = ex;
                        ReportError(this, eventArgs);
                    }
                }
                finally
                {
                    // Restores the normal cursor on both success and failure.
                    Mouse.OverrideCursor = null;
                }
            }
        }
    }
}
