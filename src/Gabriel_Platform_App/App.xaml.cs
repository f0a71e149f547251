/*
 * Runs the desktop tray app with one primary process and keeps its link to the VelriRex Windows
 * service working. OnStartup first starts the service if it is stopped and probes it, restarting
 * it on a ConnectionException. It then takes a named mutex to decide whether this process is
 * primary. A primary process builds the tray icon and a per-user named pipe, whose background loop
 * turns incoming messages into dashboard openings or toasts. A second process forwards its first
 * argument, or OpenDashboard, over that pipe and shuts down. Tray menu clicks, toast clicks and
 * balloon clicks lead to OpenDashboard, InstallUpdates or ExitApplication, and _isExit tells
 * MainWindow_Closing whether a close hides the window or quits.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.IO;
using TorriMex;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;
using Gabriel_Platform_App.Properties;
using System.Diagnostics;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using MenuItem = System.Windows.Forms.MenuItem;
using System.ServiceProcess;
using System.Security.Principal;
using Microsoft.Toolkit.Uwp.Notifications;
using System.Security.Cryptography;
using System.IO.Pipes;
using System.Threading;
using System.Diagnostics.Eventing.Reader;
using Microsoft.Web.WebView2.Wpf;
using System.Text.Json;


namespace Gabriel_Platform_App
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    /// 

    public partial class App : Application
    {
        /// <summary>
        /// Holds the NotifyIcon, so disposing it in ExitApplication or after InstallUpdates
        /// disposes the tray icon with it.
        /// </summary>
        private IContainer _components;

        /// <summary>
        /// Created only by CreateNotifyIcon and only for the VelriRexOne and MatrixServer
        /// deployment types; it stays null otherwise.
        /// </summary>
        private NotifyIcon _notifyIcon;
        /// <summary>
        /// Set only by ExitApplication, before the window is closed, so MainWindow_Closing shuts
        /// the app down instead of just dropping the window.
        /// </summary>
        private bool _isExit;
        /// <summary>
        /// Created without initial ownership, so the WaitOne in OnStartup owns it once and the one
        /// ReleaseMutex in ExitApplication frees it.
        /// </summary>
        private static Mutex vx1SystemMutex = new Mutex(false, "{1AE1D291-37FB-448A-A448-9326FE306C73}");
        /// <summary>
        /// Keeps ShowUpdateAvailable from rebuilding the menu and showing the update toast more
        /// than once per run.
        /// </summary>
        private bool _bShownUpdateAvailable = false;

        /// <summary>
        /// Kept in a field so the server end stays open for the life of the app; only the
        /// background loop in namedPipeCallback uses it.
        /// </summary>
        private NamedPipeServerStream namedPipeServerStream;


        /// <summary>
        /// Gives the process an explicit AppUserModelID, which Windows uses to tie toast
        /// notifications to this app.
        /// </summary>
        [DllImport("shell32.dll", SetLastError = true)]
        private static extern void SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] string AppID);

        /// <summary>
        /// Acts only when the service is found and Stopped; a missing service or any other state is
        /// left as it is. Runs before CheckPlatform so the probe there has a service to talk to.
        /// </summary>
        protected void CheckVelriRexService()
        {
            Debug.WriteLine("***CheckVelriRexService");

            try
            {
                // FirstOrDefault gives null when the service is not installed, and the next check
                // then skips the start.
                ServiceController service = ServiceController.GetServices().FirstOrDefault(e => e.ServiceName == "VelriRexPlatformWindowsService");
                if (service != null && service.Status == ServiceControllerStatus.Stopped)
                {
                    service.Start();
                    // Blocks the UI thread until the service reports Running, for at most 30
                    // seconds; a timeout is shown like any other error.
                    service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));

                }
            }
            catch (Exception e)
            {
                // The error is only shown, and startup carries on to CheckPlatform.
                MessageBox.Show(string.Format(Gabriel_Platform_App.Properties.Resources.ErrorCheckingVelriRexWindowsService, e.Message), Gabriel_Platform_App.Properties.Resources.Str_AppName);
            }
        }

        /// <summary>
        /// Probes the service with a GetIdentities call whose result is discarded; only the kind of
        /// exception decides what happens next.
        /// </summary>
        protected void CheckPlatform()
        {
            Debug.WriteLine("***CheckPlatform");

            try
            {
                VelriRexCmd.GetIdentities();
            }
            catch (ConnectionException)
            {
                // Event log writing is best effort: a missing log or source, or lacking rights,
                // must not stop the restart below.
                try
                {
                    using (EventLog eventLog = new EventLog("VelriRex"))
                    {
                        eventLog.Source = "VelriRex1";
                        eventLog.WriteEntry(String.Format("CheckPlatform() caught ConnectionException, restarting VelriRex Platform Windows Service"), EventLogEntryType.Information, 101, (short)1);
                    }
                }
                catch (Exception) { }
                RestartVelriRexWindowsService();
            }
            catch (InitiateActivateNameException)
            {
            }
            catch (Exception e)
            {
                // Any other failure is only shown, and no restart is tried.
                MessageBox.Show(string.Format(Gabriel_Platform_App.Properties.Resources.ErrorConnectingVelriRexService, e.Message), Gabriel_Platform_App.Properties.Resources.Str_AppName);

            }
        }

        /// <summary>
        /// Full stop-then-start. Each wait gives up after 30 seconds, and the timeout is logged.
        /// </summary>
        protected void RestartVelriRexWindowsService()
        {
            Debug.WriteLine("***RestartVelriRexWindowsService");
            try
            {
                ServiceController service = ServiceController.GetServices().FirstOrDefault(e => e.ServiceName == "VelriRexPlatformWindowsService");
                if (service != null)
                {
                    // Stop, start and both waits come before the token reset; a 30-second timeout
                    // throws into the catch and leaves the token, port and web view untouched.
                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                    service.Start();
                    service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                    VelriRexCmd.SetAuthToken("");
                    VelriRexCmd.SetWebPort("");
                    // MainWindow is null while the dashboard is closed (see MainWindow_Closing),
                    // so there is no web view to reload then.
                    if (MainWindow != null)
                        ((MainWindow)MainWindow).ReloadWebView();
                }
            }
            catch (Exception e)
            {
                // Errors are only logged, so callers cannot tell whether the restart worked.
                VelriRexCmd.LogMessage(string.Format("Error in RestartVelriRexWindowsService: {0}", e.ToString()), "vx1App");
            }
        }

        /// <summary>
        /// Called on every start before the single-instance check, so even a second instance ends
        /// any running UpdateHelper processes.
        /// </summary>
        protected void CloseUpdateHelper()
        {
            try
            {
                // Matches the exact name only, and kills every match; one that cannot be killed is
                // logged and the rest are still closed.
                System.Diagnostics.Process[] UpdateHelperLocal =
                     System.Array.FindAll(System.Diagnostics.Process.GetProcesses(), delegate (Process local)
                     { return local.ProcessName == "UpdateHelper"; });

                foreach (System.Diagnostics.Process local in UpdateHelperLocal)
                {
                    try
                    {
                        local.Kill();
                    }
                    catch (Exception killException)
                    {
                        VelriRexCmd.LogMessage(string.Format("Error in CloseUpdateHelper: {0}", killException.ToString()), "vx1App");
                    }
                }
            }
            catch (Exception e)
            {
                VelriRexCmd.LogMessage(string.Format("Error in CloseUpdateHelper: {0}", e.ToString()), "vx1App");
            }

        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Application.Startup" />
        /// event.
        /// </summary>
        /// <param name="e">
        /// A <see cref="T:System.Windows.StartupEventArgs" />
        /// that contains the event data.
        /// </param>
        protected override void OnStartup(StartupEventArgs e)
        {
            Debug.WriteLine("***OnStartup");
            base.OnStartup(e);

            // These checks run before the mutex is tried, so a second instance also starts and
            // probes the service before it hands off to the primary one.
            CheckVelriRexService();
            CheckPlatform();

            try
            {
                using (EventLog eventLog = new EventLog("VelriRex"))
                {
                    eventLog.Source = "VelriRex1";
                    eventLog.WriteEntry(String.Format("OnStartup"), EventLogEntryType.Information, 101, (short)1);
                }
            }
            catch (Exception) { }

            CloseUpdateHelper();

            //Make sure a single instance of app is running
            bool alreadyRunning = false;
            // An AbandonedMutexException still gives this thread ownership of the mutex, so
            // alreadyRunning stays false and this process becomes primary.
            try
            {
                //attempt to acquire the mutex with no time to wait - should only succeed when no other instance is starting
                if (vx1SystemMutex.WaitOne(TimeSpan.Zero, true))
                {
                    alreadyRunning = false; //no other instance is running...
                }
                else
                {
                    alreadyRunning = true; //another instance is running
                }
            }
            catch (AbandonedMutexException) //Other instance closed mutex without releasing it.
            {
            }

            SetCurrentProcessExplicitAppUserModelID("VelriRex.One"); //Needed to display notifications while app is running

            //if been passed a command line argument, make sure application is visible.
            try
            {
                // Arguments are handled before the tray icon and pipe exist. In a primary process
                // only OpenDashboard and ShowBlockedNotification are acted on, and any other
                // argument is ignored.
                if (e.Args.Count() > 0)
                {
                    if (alreadyRunning)
                    {
                        // A second instance passes on only its first argument.
                        SendMessageOverPipe(e.Args[0]);
                    }
                    else if (e.Args[0] == "OpenDashboard")
                    {
                        OpenDashboard();
                    }
                    else if (e.Args[0] == "ShowBlockedNotification")
                    {
                        ShowBlockedNotification();
                    }
                }
            } 
            catch(Exception error)
            {
                
                MessageBox.Show(string.Format(Gabriel_Platform_App.Properties.Resources.ErrorInStartup, error.ToString()), Gabriel_Platform_App.Properties.Resources.Str_AppName);
                // After the error box closes, a one-shot 5000 ms timer shuts the app down. Elapsed
                // fires on a thread-pool thread, which is why Shutdown goes through the
                // dispatcher.
                System.Timers.Timer initTimer = new System.Timers.Timer(5000);
                initTimer.Elapsed += (object s, System.Timers.ElapsedEventArgs eTimer) =>
                {
                    App.Current.Dispatcher.Invoke(() =>
                    {
                        App.Current.Shutdown();
                    });
                };
                initTimer.AutoReset = false;
                initTimer.Start();
                // Returning here skips the tray icon, the pipe and the final probe entirely.
                return;
            }
            //start up the rest of the applicaiton
            try
            {
                // Primary process: the tray icon first, then the pipe listener, then a last
                // GetIdentities probe whose exceptions are handled by the catches below.
                if (!alreadyRunning)
                {
                    CreateNotifyIcon();

                    OpenNamedPipeIn();

                    //Get the platform version before opening main window
                    Debug.WriteLine("***VelriRexCmd.GetIdentities");
                    VelriRexCmd.GetIdentities();

                }
                else
                {
                    //No command line argument - open the main window
                    if (e.Args.Count() == 0)
                    {
                        // With no arguments, a second launch just brings the primary instance's
                        // dashboard forward.
                        SendMessageOverPipe("OpenDashboard");
                    }

                    //Close down this 2nd instance, a primary instance is already running.
                    App.Current.Shutdown();

                }
            }
            //Identity deactivated use case.
            catch (InitiateActivateNameException)
            {
                //No command line argument - open the main window
                if (e.Args.Count() == 0)
                {
                    // Reached when GetIdentities throws after the tray icon and pipe were created,
                    // so both stay in place. The toast has no argument, so a click on it goes
                    // through the OnActivated handler to OpenDashboard.
                    new ToastContentBuilder()
                        .AddText(Gabriel_Platform_App.Properties.Resources.ClickHereToActivateAnIdentity)
                        .Show();
                }
            }
            catch (ConnectionException)
            {
                try
                {
                    using (EventLog eventLog = new EventLog("VelriRex"))
                    {
                        eventLog.Source = "VelriRex1";
                        eventLog.WriteEntry(String.Format("OnStartup() caught ConnectionException, restarting VelriRex Platform Windows Service"), EventLogEntryType.Information, 101, (short)1);
                    }
                }
                catch (Exception) { }
                // GetIdentities is not called again after this restart.
                RestartVelriRexWindowsService();
            }
            catch (Exception ex) 
            {
                VelriRexCmd.LogMessage(string.Format("Error in OnStarup: {0}", ex.ToString()), "vx1App");
            }

        }

        /// <summary>
        /// Client side of the per-user pipe: connects to the primary instance, writes the text with
        /// no terminator and closes. The reader treats end of stream as the end of the message.
        /// </summary>
        private void SendMessageOverPipe(String message)
        {

            try
            {
                var userName = Environment.UserName;
                // The user name in the pipe name ties each client to the server pipe of the same
                // user.
                string pipeName = "VX1Pipe_" + userName;
                using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    using (StreamWriter sr = new StreamWriter(pipeClient))
                    {
                        // Waits at most 2000 ms for the primary instance; a timeout is logged and
                        // the message is dropped.
                        pipeClient.Connect(2000);
                        // Disposing the writer flushes the text and closes the pipe, which ends
                        // ReadToEnd on the server side.
                        sr.Write(message);
                    }
                }
            }
            catch (Exception ex)
            {
                VelriRexCmd.LogMessage(string.Format("Error sending message over pipe.  {0}", ex.Message), "vx1App");
            }
        }

        /// <summary>
        /// Opens the inbound server pipe and runs namedPipeCallback on a thread-pool thread through
        /// the delegate's BeginInvoke.
        /// </summary>
        private void OpenNamedPipeIn()
        {

            try
            {
                var userName = Environment.UserName;
                string pipeName = "VX1Pipe_" + userName;
                // Uses the default limit of one server instance for this name; a failure to create
                // it is logged below and leaves the app without a listener.
                namedPipeServerStream = new NamedPipeServerStream(pipeName, PipeDirection.In);

                // Start a thread to wait for connections from another process.
                Action<NamedPipeServerStream> waitAction = namedPipeCallback;
                // The completion callback does nothing; the loop it starts runs for the life of
                // the process.
                waitAction.BeginInvoke(namedPipeServerStream, ar => { }, null);
            }
            catch (Exception ex)
            {
                VelriRexCmd.LogMessage(string.Format("Error openning named pipe.  {0}", ex.Message), "xv1App");
            }
        }

        // Runs on separate thread and waits for other processes to send messages over other named pipes.
        private void namedPipeCallback(NamedPipeServerStream pipe)
        {
            // Serves one client at a time: each connection is read to end of stream, then
            // disconnected so the same pipe can accept the next client.
            while (true)
            {
                pipe.WaitForConnection();

                // The reader is not disposed, because disposing it would close the pipe that the
                // loop reuses.
                StreamReader sr = new StreamReader(pipe);
                String message = sr.ReadToEnd();

                pipe.Disconnect();

                // OpenDashboard needs an exact match and is marshalled to the UI thread because it
                // touches WPF windows. Any message that contains ShowBlockedNotification shows the
                // toast straight from this background thread.
                if (message == "OpenDashboard")
                {
                    this.Dispatcher.Invoke(() => { OpenDashboard(); });
                }
                else if (message.Contains("ShowBlockedNotification"))
                {
                   ShowBlockedNotification();
                }
                else
                {
                    VelriRexCmd.LogMessage(String.Format("Unexpected pipe message {0}.", message), "vx1App");
                }
            }
        }

        private void ShowBlockedNotification()
        {
            // Two-line toast with no argument, so a click on it reaches the dashboard branch of
            // the OnActivated handler.
            new ToastContentBuilder()
                .AddText(Gabriel_Platform_App.Properties.Resources.AccessIsBlocked)
                .AddText(Gabriel_Platform_App.Properties.Resources.AccessBlockedReason)
                .Show();
        }

        private void CreateNotifyIcon()
        {
            Debug.WriteLine("***CreateNotifyicon");
            //Create Notify Icon and Context menu 

            ToastNotificationManagerCompat.OnActivated += toastArgs =>
            {
                ToastArguments args = ToastArguments.Parse(toastArgs.Argument);
                // The raw argument is compared, so only a toast built with the single
                // InstallUpdate argument (see ShowUpdateAvailable) installs updates. Every other
                // activation opens the dashboard, and both run on the UI thread through
                // Dispatcher.Invoke.
                if (toastArgs.Argument == "InstallUpdate")
                    App.Current.Dispatcher.Invoke(() =>
                    {
                        InstallUpdates();
                    });
                else
                    App.Current.Dispatcher.Invoke(() =>
                    {
                        OpenDashboard();
                    });
            };

            DeploymentType type = VelriRexCmd.GetDeploymentType();
            // Other deployment types get no tray icon, so closing the window ends the app (see
            // MainWindow_Closing).
            if (type == DeploymentType.VelriRexOne || type == DeploymentType.MatrixServer)
            {
                if (_notifyIcon == null)
                {
                    _components = new System.ComponentModel.Container();
                    _notifyIcon = new NotifyIcon(_components);
                    // Only left clicks open the dashboard; the context menu built below handles
                    // right clicks.
                    _notifyIcon.MouseClick += (object s, System.Windows.Forms.MouseEventArgs args) => handleMouseEvent(s, args);

                    if (type == DeploymentType.MatrixServer)
                    {
                        _notifyIcon.Icon = Gabriel_Platform_App.Properties.Resources.matrix_icon;
                        _notifyIcon.Text = Gabriel_Platform_App.Properties.Resources.MatrixServerAppName;
                    }
                    else
                    {
                        _notifyIcon.Icon = TorriMex.Properties.Resources.windows_tray;
                        _notifyIcon.Text = Gabriel_Platform_App.Properties.Resources.Str_AppName;
                    }
                    _notifyIcon.Visible = true;

                    //Create Context Menu
                    CreateContextMenu();

                }
            }
        }

        /// <summary>
        /// Create Context Menu for Notify Icon
        /// </summary>
        private void CreateContextMenu()
        {
            // Replaces any existing menu; ShowUpdateAvailable later clears and refills this same
            // strip.
            _notifyIcon.ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
            _notifyIcon.ContextMenuStrip.ShowImageMargin = false;
           _notifyIcon.ContextMenuStrip.Items.Add(Gabriel_Platform_App.Properties.Resources.ShowDashboard).Click += new EventHandler(OpenDashboard);
         
           // An item with the text "-" becomes a separator.
           _notifyIcon.ContextMenuStrip.Items.Add("-");
           _notifyIcon.ContextMenuStrip.Items.Add(Gabriel_Platform_App.Properties.Resources.Exit).Click += (object s, EventArgs e) => ExitApplication();

            _notifyIcon.BalloonTipClicked += _notifyIcon_BalloonTipClicked;
        }


        /// <summary>
        /// Open Window normally
        /// </summary>  
        private void OpenDashboard(object sender, EventArgs e)
        {
            OpenDashboard();
        }

        /// <summary>
        /// Keeps a single MainWindow. It creates and hooks one when none exists, otherwise reloads
        /// its local page, then shows it, restores it from minimized and brings it forward.
        /// </summary>
        private void OpenDashboard()
        {
            Debug.WriteLine("***OpenDashboard");
            try
            {
                if (MainWindow == null)
                {
                    MainWindow = new MainWindow();
                    // MainWindow_Closing sets MainWindow back to null for tray deployments, so the
                    // next call builds a fresh window.
                    MainWindow.Closing += MainWindow_Closing;
                }
                else
                    ((MainWindow)MainWindow).LoadLocalWebPage();


                if (!MainWindow.IsVisible)
                {
                    MainWindow.Show();
                }

                if (MainWindow.WindowState == WindowState.Minimized)
                {
                    MainWindow.WindowState = WindowState.Normal;
                }
                MainWindow.Activate();
                // Setting Topmost and then clearing it lifts the window above others without
                // leaving it pinned on top.
                MainWindow.Topmost = true;  // important
                MainWindow.Topmost = false; // important
                MainWindow.Focus();         // important
            } catch (Exception e)
            {
                VelriRexCmd.LogMessage(string.Format("Error in OpenDashboard: {0}", e.ToString()), "vx1App");
            }
        }

      

        private void _notifyIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            OpenDashboard();
        }



        /// <summary>
        /// The order matters: the mutex is released and _isExit is set before MainWindow.Close, so
        /// the Closing handler shuts the app down instead of only hiding the window.
        /// </summary>
        public void ExitApplication()
        {
            try
            {
                // ReleaseMutex throws when the calling thread does not own the mutex, for example
                // in a second instance; that is only logged.
                vx1SystemMutex.ReleaseMutex();
            }
            catch (Exception vx1MutexException)
            {
                VelriRexCmd.LogMessage(String.Format("Exception trying to release system mutex {0}", vx1MutexException.Message), "vx1App");
            }

            _isExit = true;
            KillAllWarRoom();

            try
            {
                // Stopping the platform is best effort; any failure still lets the exit go on.
                VelriRexCmd.StopPlatform();
            }
            catch (ConnectionException) { }
            catch (Exception) { }
            // Disposing the container disposes the tray icon before the app closes.
            _components?.Dispose();


            // With a window open, closing it reaches Shutdown through MainWindow_Closing; with no
            // window open, shutdown happens here directly.
            if (MainWindow != null)
            {
                MainWindow.Close();
            }
            else
            {
                App.Current.Shutdown();
            }
            
        }

        /// <summary>
        /// Kills every process named WarRoom, whoever started it.
        /// </summary>
        public void KillAllWarRoom()
        {
            //kill all war rooms that are open
            Process[] wrList = Process.GetProcessesByName("WarRoom");
            foreach (var wr in wrList)
            {
                // A War Room that has already exited or cannot be killed does not stop the others
                // or the exit.
                try
                {
                    wr.Kill();
                }
                catch (Exception) { }
            }
        }


        private void handleMouseEvent(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                OpenDashboard(sender, e);
            }
        }

        /// <summary>
        /// For tray deployments a user close disposes the WebView2 and drops the window, and the
        /// app keeps running in the tray. A close during ExitApplication, or any close for other
        /// deployment types, ends the app.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            DeploymentType type = VelriRexCmd.GetDeploymentType();
            if (type == DeploymentType.VelriRexOne || type == DeploymentType.MatrixServer)
            {
                if (!_isExit)
                {
                    ((MainWindow)MainWindow).DisposeWebView2();
                    MainWindow = null;  
                }
                else
                {
                    //Make sure we exit, even if some other part of the code didn't call it.
                    App.Current.Shutdown();
                }
            }
            else
            {
                App.Current.Shutdown();
            }

        }

        /// <summary>
        /// Does nothing for deployment types that have no tray icon.
        /// </summary>
        public void ShowUpdateAvailable()
        {
            DeploymentType type = VelriRexCmd.GetDeploymentType();
            if (type == DeploymentType.VelriRexOne || type == DeploymentType.MatrixServer)
            {
                // Builds the icon here if startup did not.
                if (_notifyIcon == null)
                {
                    CreateNotifyIcon();
                }

                if (!_bShownUpdateAvailable)
                {
                    _bShownUpdateAvailable = true;
                    // The menu is rebuilt rather than extended so that Install Updates comes
                    // first; the old items and their click handlers are dropped with the clear.
                    _notifyIcon.ContextMenuStrip.Items.Clear();
                    _notifyIcon.ContextMenuStrip.Items.Add(Gabriel_Platform_App.Properties.Resources.InstallUpdates).Click += new EventHandler((object s, EventArgs e) =>  InstallUpdates());
                    _notifyIcon.ContextMenuStrip.Items.Add("-");
                    _notifyIcon.ContextMenuStrip.Items.Add(Gabriel_Platform_App.Properties.Resources.ShowDashboard).Click += new EventHandler(OpenDashboard);
                    _notifyIcon.ContextMenuStrip.Items.Add("-");
                    _notifyIcon.ContextMenuStrip.Items.Add(Gabriel_Platform_App.Properties.Resources.Exit).Click += (object s, EventArgs e) => ExitApplication();
                    _notifyIcon.BalloonTipClicked += _notifyIcon_BalloonTipClicked;

                    // The update icon and tooltip stay for the rest of the run, since
                    // _bShownUpdateAvailable is never reset.
                    _notifyIcon.Icon = TorriMex.Properties.Resources.windows_update_tray;
                    _notifyIcon.Text = string.Format("{0} {1}", Gabriel_Platform_App.Properties.Resources.Str_AppName, Gabriel_Platform_App.Properties.Resources.UpdateAvailable);
                    // The InstallUpdate argument is the value the OnActivated handler in
                    // CreateNotifyIcon compares against.
                    new ToastContentBuilder()
                        .AddText(Gabriel_Platform_App.Properties.Resources.UpdateAvailable)
                        .AddText(Gabriel_Platform_App.Properties.Resources.ClickHereToInstallUpdate)
                        .AddArgument("InstallUpdate")
                        .Show();
                    
                }
            }
        }

        /// <summary>
        /// Retries exactly once after a service restart. With currentTry at 1, a second
        /// ConnectionException is shown to the user. Other exceptions propagate to the caller.
        /// </summary>
        internal void InstallUpdates(int currentTry = 0)
        {
            try
            {
                VelriRexCmd.InstallUpdates();

                // Runs only when the install call returns without throwing, and it disposes the
                // tray icon.
                _components?.Dispose();
            }
            catch (ConnectionException)
            {
                // Trace: the first call has currentTry 0, restarts the service and calls itself
                // with 1. A second ConnectionException then shows the error and stops.
                if (currentTry == 1)
                {
                    MessageBox.Show(Gabriel_Platform_App.Properties.Resources.ErrorConnectingVelriRexService, Gabriel_Platform_App.Properties.Resources.Str_AppName);
                    return;
                }
                try
                {
                    using (EventLog eventLog = new EventLog("VelriRex"))
                    {
                        eventLog.Source = "VelriRex1";
                        eventLog.WriteEntry(String.Format("InstallUpdates() caught ConnectionException, restarting VelriRex Platform Windows Service"), EventLogEntryType.Information, 101, (short)1);
                    }
                }
                catch (Exception) { }
                RestartVelriRexWindowsService();
                InstallUpdates(currentTry + 1);
            }

        }
    }
}
