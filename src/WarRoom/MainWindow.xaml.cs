/*
 * Hosts a WebView2 browser in a WPF window and drives it through startup, recovery, page commands
 * and reload retries. On Loaded it initializes the control on the bundled fixed-version runtime.
 * If initialization fails, the init-completed handler retries once on the OS-installed runtime,
 * and a render or browser process failure rebuilds the control on the same runtime. All navigation
 * goes through SetSource, which parks the URI in meetingUri until CoreWebView2 exists; the
 * init-completed handler then loads the local start page and replays that URI. Script messages,
 * sent as plain strings or JSON objects with a "command" key, drive activation, sign-out, logging
 * and updates. A one-shot reload timer retries matching navigations until the page reports
 * "webapp_ready".
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;
using System.IO;
using System.Text;
using System.Windows.Interop;
using System.Windows.Navigation;
using System.Timers;
using Microsoft.Win32;

using MessageBox = System.Windows.MessageBox;
using ProcessStartInfo = System.Diagnostics.ProcessStartInfo;
using System.Threading.Tasks;
using TorriMex;
using System.Text.Json;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Environment = System.Environment;

namespace WarRoom
{
    public partial class MainWindow : Window, IAutoUpdateManagerInterface
    {

        /// <summary>
        /// Static, so one manager serves every window; it is created only in MainWindow_Loaded, and
        /// MainWindow_Activated checks for updates only once it exists.
        /// </summary>
        private static AutoUpdateManager autoUpdateManager = null;
        /// <summary>
        /// Besides being the app address, this value marks "no pending URI" in meetingUri and
        /// supplies the scheme, host and port that IsAppOrigin compares against.
        /// </summary>
        const string APPURI = "https://app.examplecorp.example/1.12/warroom/";
        /// <summary>
        /// Set only when SetSource actually navigates; CoreWebView2_ProcessFailed uses it to return
        /// to the page after the control is rebuilt.
        /// </summary>
        private Uri lastLoadedUri = null;
        /// <summary>
        /// Holds a URI requested before CoreWebView2 existed; a value equal to APPURI means nothing
        /// is pending.
        /// </summary>
        private Uri meetingUri = new Uri(APPURI);
        /// <summary>
        /// Folder passed to the most recent InitializeAsync; null means the OS-installed runtime
        /// was used. Process-failure recovery reuses it.
        /// </summary>
        internal string webView2RuntimeLoaded;
        /// <summary>
        /// Null whenever no reload watch is active, because StopReloadTimer disposes the timer and
        /// clears this field.
        /// </summary>
        internal System.Timers.Timer ReloadTimer;
        internal Uri ReloadUri;
        /// <summary>
        /// Reset only when a new timer is created, so re-arming an existing timer keeps the running
        /// count.
        /// </summary>
        internal int NumReloadsElapsed;
        // the bundled WebView2 runtime, at its current version
        string bundledBrowserExecutableFolder = Environment.ExpandEnvironmentVariables(@"%ProgramW6432%\VelriRex\VelriRex Platform\WebView2Runtime\Microsoft.WebView2.FixedVersionRuntime.147.0.3912.72.x64");

        /// <summary>
        /// Only wires events here; the browser runtime is created later in MainWindow_Loaded, once
        /// the window is in the visual tree.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            webView.CoreWebView2InitializationCompleted += WebView_CoreWebView2InitializationCompleted;
            Loaded += MainWindow_Loaded;
            Activated += MainWindow_Activated;
        }

        /// <summary>
        /// Runs every time the window gains focus, so an update check can happen many times per
        /// session.
        /// </summary>
        private void MainWindow_Activated(object sender, EventArgs e)
        {
            if (VelriRexCmd.GetDeploymentType() == DeploymentType.VelriRexOne && autoUpdateManager != null)
            {
                AutoUpdateManager.CheckForUpdates();
            }
        }

        /// <summary>
        /// Never reset, so the fallback to the OS runtime happens at most once for the life of the
        /// window.
        /// </summary>
        int numReTries = 0;

        /// <summary>
        /// Attaching the same init-completed handler routes the new control's success or failure
        /// through the same retry logic.
        /// </summary>
        private WebView2 GetReplacementControl()
        {
            WebView2 result = new WebView2();
            result.CoreWebView2InitializationCompleted += WebView_CoreWebView2InitializationCompleted;
            return result;
        }



        /// <summary>
        /// On failure, logs which runtime was tried, then either falls back to the OS runtime once
        /// or shows the startup error. On success, loads the start page, exposes the host object,
        /// replays any cached URI and hooks permission and process-failure events.
        /// </summary>
        private async void WebView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            try
            {
                if (!e.IsSuccess)
                {
                    string msg = string.Format("WebView2 runtime {0}  failed with exception = {1}", webView2RuntimeLoaded == null ? "OS-supplied" : webView2RuntimeLoaded, e.InitializationException);
                    LogMessage(msg, "ERR");

                    try
                    {
                        if (numReTries < 1) // try 1x because first try could be initializing the runtime
                        {
                            numReTries++;
                            try
                            {
                                // GetAvailableBrowserVersionString throws
                                // WebView2RuntimeNotFoundException when no runtime is installed,
                                // which ends startup with the error dialog.
                                string runtimeVersion = CoreWebView2Environment.GetAvailableBrowserVersionString();
                                LogMessage(string.Format("installed webview2 runtime version {0}", runtimeVersion), "EVENT");
                            }
                            catch (WebView2RuntimeNotFoundException)
                            {
                                LogMessage("WebView2 not installed, and our webview failed to load.  THIS APP WILL FAIL.", "ERR");
                                MessageBox.Show(Properties.Resources.StartupError, Properties.Resources.Str_AppName);
                                return;
                            }

                            LogMessage("Attempting to initialize WebView2 runtime provided with OS", "EVENT");
                            // With no folder, the replacement uses the OS runtime; its
                            // init-completed event re-enters this handler with numReTries at 1, so
                            // a second failure shows the error instead.
                            await ReplaceWebView2();
                        }
                        else
                        {
                            // if initialization of a new WebView has already failed,
                            //  just give up.
                            MessageBox.Show(Properties.Resources.StartupError, Properties.Resources.Str_AppName);
                        }
                    }
                    catch (Exception ex)
                    {
                        string exmsg = string.Format("Error trying to create new WebView2 runtime {0}", ex);
                        LogMessage(exmsg, "ERR");
                        MessageBox.Show(Properties.Resources.StartupError, Properties.Resources.Str_AppName);

                    }
                }
                else
                {

                    // The start page is loaded first; if a URI was cached, SetSource below
                    // navigates again and replaces it.
                    LoadLocalWebPage();

                    // Page script reaches this object under the name "dotnet".
                    DomManipulationDotnetInterop dotnetInterop = new DomManipulationDotnetInterop();
                    webView.CoreWebView2.AddHostObjectToScript("dotnet", dotnetInterop);

                    // if SetSource was called before the WebView2 runtime was initialized,
                    //  set the uri to the value cached by SetSource.  This ensures that the
                    //  app loads the correct URI if the app is launched from the context menu.
                    if (meetingUri.AbsoluteUri != APPURI)
                    {
                        // After replay, the cache is set back to APPURI, so a later "start_app"
                        // message navigates to APPURI itself.
                        SetSource(meetingUri);
                        meetingUri = new Uri(APPURI);
                    }
                    
                    // These handlers belong to this CoreWebView2 instance; a replacement control
                    // gets its own through this same branch.
                    webView.CoreWebView2.PermissionRequested += CoreWebView2_PermissionRequested;
                    webView.CoreWebView2.ProcessFailed += CoreWebView2_ProcessFailed;
                }
            }
            catch (Exception ex)
            {
                LogMessage(string.Format("Error in WebView_CoreWebView2InitializationCompleted {0}", ex.ToString()), "ERR");
            }
        }

        /// <summary>
        /// Logs the failure details, rebuilds the control on the runtime recorded in
        /// webView2RuntimeLoaded, then navigates to lastLoadedUri as it stands once the rebuild
        /// finishes.
        /// </summary>
        private async void CoreWebView2_ProcessFailed(object sender, CoreWebView2ProcessFailedEventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("Process kind: {0}", e.ProcessFailedKind));
            sb.AppendLine(string.Format("Reason: {0}", e.Reason));
            sb.AppendLine(string.Format("Exit code: {0}", e.ExitCode));
            sb.AppendLine("Process description: " + e.ProcessDescription);
            string msg = "CoreWebView2_ProcessFailed: " + sb.ToString();
            LogMessage(msg, "ERR");

            // re-initialize on the runtime that was loaded, if something caused the render process to fail
            await ReplaceWebView2(webView2RuntimeLoaded);
            // Null only if nothing has been navigated yet, in which case there is no page to
            // return to.
            if (lastLoadedUri != null)
            {
                SetSource(lastLoadedUri);
            }
        }

        /// <summary>
        /// The control is removed from the grid and disposed before the new one is added, so the
        /// grid never holds two controls named webView. The new control has its init handler wired
        /// in GetReplacementControl. With no folder, the new control uses the OS-installed runtime.
        /// </summary>
        private async Task ReplaceWebView2(string browserExecutableFolder = null)
        {
            Layout.Children.Remove(webView);
            webView.Dispose();
            webView = GetReplacementControl();
            Layout.Children.Add(webView);
            // InitializeAsync records the folder again, so a later process failure rebuilds on the
            // same runtime.
            await InitializeAsync(browserExecutableFolder);
        }

        /// <summary>
        /// Swallows every exception so that logging from a catch block can never throw out of the
        /// caller.
        /// </summary>
        void LogMessage(string message, string level)
        {
            try
            {
                VelriRexCmd.LogMessage(message, "warroomApp", level);
            }
            catch(Exception)
            {

            }
        }

        /// <summary>
        /// The deferral is completed inside the using block on both paths. Requests from other
        /// origins keep the state WebView2 set before raising the event.
        /// </summary>
        private void CoreWebView2_PermissionRequested(object sender, CoreWebView2PermissionRequestedEventArgs e)
        {
            using (CoreWebView2Deferral deferral = e.GetDeferral())
            {
                if (IsAppOrigin(e.Uri))
                {
                    e.State = CoreWebView2PermissionState.Allow;
                }
                deferral.Complete();
            }
        }

        /// <summary>
        /// Matches on https scheme, host (ignoring case) and port only, so any path on the app host
        /// passes. The same host over http, or on a different port, fails.
        /// </summary>
        private static bool IsAppOrigin(string uri)
        {
            Uri appUri = new Uri(APPURI);
            return Uri.TryCreate(uri, UriKind.Absolute, out Uri requestUri)
                && requestUri.Scheme == Uri.UriSchemeHttps
                && string.Equals(requestUri.Host, appUri.Host, StringComparison.OrdinalIgnoreCase)
                && requestUri.Port == appUri.Port;
        }

        /// <summary>
        /// Order matters: the compatibility value is cleared before the runtime starts, and the
        /// update manager is created only after initialization has been awaited.
        /// </summary>
        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Null after the missing-runtime dialog; InitializeAsync then treats null as "use the
            // OS-installed runtime".
            string runtimeFolder = GetBrowserExecutableFolder();
            ClearAppCompatRegKey(runtimeFolder);
            LogMessage("Initializing WebView2 with runtime at " + runtimeFolder, "EVENT");
            await InitializeAsync(runtimeFolder);


            // Create the AutoUpdateManager if we don't already have one and we're currently
            // running as a VX1 (clickonce) app.
            // AutoUpdate will be disabled if the app was launched from the startup menu or is running in debug mode.
            // Clickonce check for updates() will fail gracefully if those conditions apply.
            if (autoUpdateManager == null && VelriRexCmd.GetDeploymentType() == DeploymentType.VelriRexOne)
            {
                // Because the field is static, later windows skip creation. This window registers
                // as a responder and immediately shows the current status.
                autoUpdateManager = new AutoUpdateManager(Dispatcher, AppType.WARROOM);
                AutoUpdateManager.autoUpdateResponders.Add(this);
                ShowUpdateStatus(AutoUpdateManager.CurrentUpdateStatus);
            }
        }

        private void ClearAppCompatRegKey(string browserExecutableFolder)
        {
            // workaround for a possible WebView2 bug:
            // WebView2 runtime may try to load an missing resource ({browserExecutableFolder}/msedgewebview2.exe) if it existsIn reg key
            // `HKCU\Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers`
            string valueName = browserExecutableFolder + "\\msedgewebview2.exe";
            // Opened writable so the value can be deleted; if the key does not exist there is
            // nothing to clear.
            string keyPath = @"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers";
            RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath, true);
            if (key == null) return;
            try
            {
                // With throwOnMissingValue set to true, an absent value throws, and that lands in
                // the catch below and is logged at ERR level.
                key.DeleteValue(valueName, true);
                LogMessage("Deleted value " + valueName + " in key " + keyPath, "EVENT");
            }
            catch (Exception e)
            {
                LogMessage("Caught exception trying to delete value " + valueName + ": " + e.Message, "ERR");
            }
            finally
            {
                // Closes the key on both the success and the exception path.
                key.Close();
            }
        }

        /// <summary>
        /// Only logs the error; nothing is shown to the user.
        /// </summary>
        public void ShowError(string errorStr)
        {
            LogMessage($"MainWindow asked to show error {errorStr}", "ERR");
        }

        public void ShowError(Exception e)
        {
            ShowError(e.ToString());
        }

        private void StatusWindow_OpenWebView2DevTools(object sender, EventArgs e)
        {
            OpenWebView2DevTools();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Hands the link to the OS, and marking the event handled stops it routing further.
            System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }


        /// <summary>
        /// Show a toast notification if an update is available
        /// </summary>
        /// <param name="status"></param>
        public void ShowUpdateStatus(UpdateStatus status)
        {

            // Only ReadyToUpdate has an effect; every other listed status, and any unlisted value,
            // does nothing.
            switch (status)
            {
                case UpdateStatus.PendingDownload:
                case UpdateStatus.NoUpdate:
                case UpdateStatus.TryAgain:
                case UpdateStatus.Error:
                case UpdateStatus.Checking:
                    break;
                case UpdateStatus.ReadyToUpdate:
                    ((App)App.Current).ShowUpdateAvailable();
                    break;
            }
        }

        /// <summary>
        /// Load the local webpage to ask for activation
        /// </summary>
        public void LoadLocalWebPage()
        {
            try
            {
                // Prefers start.html under the web root; otherwise falls back to a fixed install
                // path. If that is missing too, the error is only logged and navigation is still
                // attempted.
                string web_root = VelriRexCmd.GetWebRoot();
                string webFile = $@"{web_root}\start.html";
                if (!File.Exists(webFile))
                {
                    webFile = @"C:\Program Files\VelriRex\VelriRex Platform\gui\start.html";

                    if (!File.Exists(webFile))
                    {
                        ShowError($"Missing {webFile}.");
                    }
                }
                // An absolute Windows path becomes a file: URI.
                Uri localUri = new Uri(webFile);
                SetSource(localUri);
            }
            catch (Exception e)
            {
                LogMessage(string.Format("Caught exception in LoadLocalWebPage {0}", e.ToString()), "ERR");
            }
        }

        public void LoadEmptyHtml()
        {
            // Before initialization there is no CoreWebView2, so the call does nothing.
            if (webView.CoreWebView2 != null)
            {
                webView.CoreWebView2.NavigateToString("<html></html>");
            }

        }

        /// <summary>
        /// Returns the bundled runtime folder, or null after warning the user that it is missing.
        /// </summary>
        public string GetBrowserExecutableFolder()
        {
            string result = bundledBrowserExecutableFolder;
            if (!System.IO.Directory.Exists(result))
            {
                MessageBox.Show(Properties.Resources.MissingWebview2Runtime, Properties.Resources.Str_AppName);
                return null;
            }
            return result;
        }


        /// <summary>
        /// Uses a user-data folder under the temp path, creates the environment, attaches the core
        /// to the current control, then applies settings and hooks navigation and message events.
        /// Any exception is only logged.
        /// </summary>
        async Task InitializeAsync(string browserExecutableFolder = null)
        {
            try
            {
                string userDataFolder = Path.Combine(Path.GetTempPath(), "ExampleCorp_War_Room");
                if (!Directory.Exists(userDataFolder))
                {
                    Directory.CreateDirectory(userDataFolder);
                }
                // Recorded before the environment is created, so a failed init still reports which
                // runtime was tried.
                webView2RuntimeLoaded = browserExecutableFolder;
                LogMessage($"using {(browserExecutableFolder == null ? "OS-installed" : $"examplecorp installed {browserExecutableFolder}")} webview2 runtime", "EVENT");
                // A null folder makes CreateAsync use the installed Evergreen runtime.
                CoreWebView2Environment env = await CoreWebView2Environment.CreateAsync(browserExecutableFolder, userDataFolder);
                if (webView != null)
                {
                    await webView.EnsureCoreWebView2Async(env);
                    LogMessage("EnsureCoreWebView2Async complete", "EVENT");

                    // Debug startup error reports from webview2
                    webView.CoreWebView2.Settings.IsBuiltInErrorPageEnabled = false;
                    // Only the bundled runtime gets accelerator keys turned off; the OS runtime
                    // keeps its defaults.
                    if (browserExecutableFolder != null && browserExecutableFolder == bundledBrowserExecutableFolder)
                    {
                        // The integrated FixedVersionRuntime we ship will lock up if it intercepts
                        //  the keystroke return.
                        webView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
                    }

                    // Subscriptions attach to the control instance, so a replacement control needs
                    // its own pass through here.
                    webView.NavigationCompleted += WebView_NavigationCompleted;
                    webView.WebMessageReceived += WebView_WebMessageReceived;
                    webView.NavigationStarting += WebView_NavigationStarting;
                }
                else
                {
                    LogMessage("webView is null in InitializeAsync", "ERR");
                }
            }
            catch(Exception e)
            {
                LogMessage(string.Format("Caught exception in InitializeAsync {0}", e.ToString()), "ERR");
            }
        }

        

        /// <summary>
        /// Requires an initialized CoreWebView2.
        /// </summary>
        public void OpenWebView2DevTools()
        {
            webView.CoreWebView2.OpenDevToolsWindow();
        }

        /// <summary>
        /// lastLoadedUri changes only on a real navigation, never when the URI is merely cached.
        /// </summary>
        public void SetSource(Uri uri)
        {
            // if not initialized yet, cache this away.  If the app was launched by clicking a meeting link,
            //  this will be set before previously cached content.
            if (webView.CoreWebView2 == null)
            {
                meetingUri = uri;
                return;
            }
            webView.CoreWebView2.Navigate(uri.AbsoluteUri);
            lastLoadedUri = uri;
        }

        private void WebView_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            LogMessage("NavigationStarting uri " + e.Uri, "EVENT");
            // A case-sensitive substring test on the whole URI, query included; each match re-arms
            // the reload timer with this URI.
            if (e.Uri.Contains("warroom") || e.Uri.Contains("dashboard") || e.Uri.Contains("activate"))
            {
                StartReloadTimer(e.Uri);
            }
        }

        /// <summary>
        /// Handles the web message
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WebView_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            // Holds the command text: the raw string message, or else the "command" value taken
            // from a JSON object.
            string webMsg;
            try
            {
                // TryGetWebMessageAsString throws when the posted message is not a string; such
                // messages fall back to the JSON path below.
                webMsg = e.TryGetWebMessageAsString();
            }
            catch
            {
                webMsg = "";
            }

            // This will succeed for json array messages, and throw and exception for plaintext messages.  If both successful, use the json value
            var jsonDictionary = new Dictionary<string, JsonElement>();
            try
            {
                // For example, {"command":"log_message","msg":"x"} fails the string read, so
                // webMsg becomes "log_message" and "msg" is read from the dictionary. A plain
                // "webapp_ready" string fails to deserialize, leaving the dictionary empty.
                jsonDictionary = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(e.WebMessageAsJson);
                if (webMsg == "" && jsonDictionary.ContainsKey("command"))
                {
                    webMsg = jsonDictionary["command"].ToString();
                }
            }
            catch
            {
            }

            try
            {
                // Only the MatrixServer deployment adds an app query to the activation address.
                if (webMsg == "start_activation")
                {
                    Uri activationUri = new Uri("https://app.examplecorp.example/1.12/activate");
                    if (VelriRexCmd.GetDeploymentType() == DeploymentType.MatrixServer)
                    {
                        activationUri = new Uri("https://app.examplecorp.example/1.12/activate?app=matrix");
                    }
                    SetSource(activationUri);
                }
                else if (webMsg == "start_app" || webMsg == "activation_complete")
                {
                    // Navigates to whatever meetingUri holds; "activation_complete" additionally
                    // builds the context menu.
                    SetSource(meetingUri);
                    if (webMsg == "activation_complete")
                    {
                        ((App)App.Current).CreateContextMenu();
                    }
                }
                else if (webMsg == "sign_out")
                {
                    // Sign-out clears devices and reloads the start page before acting per
                    // deployment type. Unknown and unlisted types throw, and the general catch
                    // below logs them.
                    VelriRexCmd.DeleteAllLocalDevices(); // prevent activate loop caused by cached token (issue 780)
                    LoadLocalWebPage();

                    switch (VelriRexCmd.GetDeploymentType())
                    {
                        case DeploymentType.Unknown:
                            throw new NotImplementedException("Unknown deployment type");
                        case DeploymentType.VelriRexOne:
                            ((App)App.Current).KillAllVX1();
                            break;
                        case DeploymentType.WarRoom:
                        case DeploymentType.MatrixServer:
                            ((App)App.Current).KillAllVX1();
                            ((App)App.Current).OpenDashboard();
                            // In WarRoom and MatrixServer deployments the app exits after opening
                            // the dashboard.
                            Application.Current.Shutdown();
                            break;
                        default:
                            throw new NotImplementedException("Unexpected deployment type");
                    }
                }
                else if (webMsg == "log_message")
                {
                    // A message without "msg" throws KeyNotFoundException, which the general catch
                    // below logs.
                    string message = jsonDictionary["msg"].ToString();
                    try
                    {
                        VelriRexCmd.LogMessage(message, "gui", "EVENT");
                    }
                    catch (Exception)
                    {

                    }
                }
                else if (webMsg == "webapp_ready")
                {
                    LogMessage("received webapp_ready", "EVENT");
                    // The page reporting ready is the only thing that ends the reload watch before
                    // it gives up.
                    StopReloadTimer();
                }
                else if (webMsg == "install_updates")
                {
                    ((App)App.Current).InstallUpdates(0);
                }
                else
                {
                    // Unknown commands, including the empty string from an unreadable message, are
                    // only logged.
                    LogMessage("Message handling not implemented for web message " + webMsg + ".", "EVENT");
                }
            }
            catch (InitiateActivateNameException)
            {
                // This exception type sends the user back to the local start page.
                LoadLocalWebPage();
            }
            catch(ConnectionException)
            {
                // ignore because it is already logged
            }
            catch(Exception ex)
            {
                try
                {
                    VelriRexCmd.LogMessage($"Caught exception in WebMessageReceived: {ex.Message}", "warroomApp", "ERR");
                }
                catch(Exception)
                {
                    // ignore the exception because there isn't anything we can do
                }
            }
        }

        private void WebView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Always replaces the target URI. The timer is created once as a 5 s one-shot, and
        /// enabling it starts a fresh countdown. With no "webapp_ready", ticks fall at 5 s, 25 s,
        /// 45 s and 65 s: the first three reload, and the fourth gives up, because each reload
        /// passes NavigationStarting and re-arms the timer.
        /// </summary>
        internal void StartReloadTimer(string reloadUri)
        {
            ReloadUri = new Uri(reloadUri);
            if (ReloadTimer == null)
            {
                NumReloadsElapsed = 0;
                ReloadTimer = new System.Timers.Timer(5000);
                ReloadTimer.Elapsed += new ElapsedEventHandler(ReloadTimer_Elapsed);
                ReloadTimer.AutoReset = false;
            }
            ReloadTimer.Enabled = true;
        }

        internal void StopReloadTimer()
        {
            // Disposing and clearing the field means the next StartReloadTimer builds a fresh 5 s
            // timer with the count back at 0.
            if(ReloadTimer != null)
            {
                ReloadTimer.Enabled = false;
                try
                {
                    ReloadTimer.Dispose();
                    ReloadTimer = null;
                }
                catch(Exception e)
                {
                    LogMessage($"Caught exception disposing reload timer {e}", "ERR");
                }
            }
        }

        internal void ResetReloadTimer(double intervalMSec)
        {
            if(ReloadTimer != null)
            {
                // The new interval applies to every later tick of this timer, until
                // StopReloadTimer discards it.
                ReloadTimer.Interval = intervalMSec;
            }
        }

        /// <summary>
        /// Elapsed runs on a thread-pool thread, so all control access and logging are marshalled
        /// onto the UI dispatcher with Invoke.
        /// </summary>
        private void ReloadTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (webView != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        NumReloadsElapsed +=1;
                        // A count above 3 means the fourth tick, which ends the retries, shows the
                        // timeout message and returns to the start page.
                        if (NumReloadsElapsed > 3)
                        {
                            StopReloadTimer();
                            MessageBox.Show(Properties.Resources.TimeoutConnectingMeeting, Properties.Resources.Str_AppName);
                            LoadLocalWebPage();
                        }
                        else
                        {
                            // Later retries wait 20 s; the navigation that follows re-arms the
                            // timer through NavigationStarting.
                            ResetReloadTimer(20000);
                            SetSource(ReloadUri);
                        }
                    });
                }
            }
            catch (ObjectDisposedException ode)
            {
                // Logging is marshalled to the UI thread as well, like the reload work itself.
                System.Windows.Application.Current.Dispatcher.Invoke(() => { LogMessage($"Caught ObjectDisposedException in ReloadTimer_Elapsed {ode}", "ERR"); });
            }
            catch (Exception ex)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() => { LogMessage($"Caught exception in ReloadTimer_Elapsed {ex}", "ERR"); });
            }
        }

        private void menuExit_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void menuRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Reloads through the control directly, without the null guard or exception handling
            // of ReloadWebView.
            webView.Reload();
        }


        public void ReloadWebView()
        {
            try
            {
                // The control can be null after DisposeWebView2; an InvalidOperationException from
                // Reload is ignored.
                if (webView != null)
                {
                    webView.Reload();
                }
            }
            catch (System.InvalidOperationException)
            {
            }
        }

        private void btnInstallUpdates_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Afterwards webView is null; ReloadWebView and ReloadTimer_Elapsed check for this, and
        /// the timer is stopped so it cannot fire again.
        /// </summary>
        public void DisposeWebView2()
        {
            LogMessage("DisposeWebView2", "EVENT");
            if (webView != null)
            {
                webView.Dispose();
                webView = null;
            }
            StopReloadTimer();
        }
    }
}
