/*
 * Hosts a WebView2 browser control in a WPF window, chooses which browser runtime backs it, and
 * turns messages posted by the loaded web app into native actions. On load the window tries a
 * fixed-version runtime folder under Program Files. If the core then fails to start, it swaps in a
 * fresh control once, against the OS-installed runtime. After a successful start the local start
 * page is shown and a host object is exposed to script. Page commands drive navigation, sign-out
 * and updates, while a one-shot reload timer re-navigates key pages until the page reports it is
 * ready.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Win32;
using TorriMex;

namespace Gabriel_Platform_App
{
    public partial class MainWindow : Window, IAutoUpdateManagerInterface
    {
        /// <summary>
        /// Static, so it is created once per process by the first window that loads with a
        /// qualifying deployment type; its presence also gates the update check on activation.
        /// </summary>
        private static AutoUpdateManager autoUpdateManager;
        /// <summary>
        /// Runtime folder passed to the most recent InitializeAsync call; null means the
        /// OS-installed runtime was requested.
        /// </summary>
        private string webView2RuntimeLoaded;
        /// <summary>
        /// Counts fallback attempts after a failed core start; only the first failure leads to a
        /// retry with the OS runtime.
        /// </summary>
        private int numReTries;
        /// <summary>
        /// Created lazily by StartReloadTimer, then disposed and set to null by StopReloadTimer, so
        /// a later start builds a fresh timer with the 5000 ms first interval.
        /// </summary>
        private System.Timers.Timer ReloadTimer;
        /// <summary>
        /// Target that is re-navigated when the reload timer fires; each qualifying navigation
        /// start overwrites it.
        /// </summary>
        private Uri ReloadUri;

        public static StatusWindow statusWindow { get; protected set; }

        /// <summary>
        /// Target for the start_app and activation_complete messages; SetSource replaces it, and
        /// IsAppMessageSource also accepts its host.
        /// </summary>
        private Uri dashboardUri = new Uri("https://app.platform.example/1.12/dashboard");
        /// <summary>
        /// When InitializeAsync uses this folder, it switches off the browser accelerator keys.
        /// </summary>
        private string bundledBrowserExecutableFolder = Environment.ExpandEnvironmentVariables("%ProgramW6432%\\VelriRex\\VelriRex Platform\\WebView2Runtime\\Microsoft.WebView2.FixedVersionRuntime.147.0.3912.72.x64");

        public MainWindow()
        {
            InitializeComponent();
            // This deployment type gets its own title and icon; the GDI icon handle is converted
            // to a WPF bitmap source because Window.Icon takes an ImageSource.
            if (VelriRexCmd.GetDeploymentType() == DeploymentType.MatrixServer)
            {
                Title = Properties.Resources.MatrixServerAppName;
                System.Drawing.Icon matrixIcon = Properties.Resources.matrix_icon;
                Icon = Imaging.CreateBitmapSourceFromHIcon(matrixIcon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            // The designer control and any control built by GetReplacementControl share this
            // handler, so a failed start on either reaches the same retry logic.
            webView.CoreWebView2InitializationCompleted += WebView_CoreWebView2InitializationCompleted;
            this.Loaded += MainWindow_Loaded;
            Activated += MainWindow_Activated;
        }

        private void MainWindow_Activated(object sender, EventArgs e)
        {
            // Runs on every activation, but only for this deployment type and only after
            // MainWindow_Loaded has created the manager.
            if (VelriRexCmd.GetDeploymentType() == DeploymentType.VelriRexOne && autoUpdateManager != null)
            {
                AutoUpdateManager.CheckForUpdates();
            }
        }

        private string GetDataFolder()
        {
            // Runtime user data lives under the temp folder; both InitializeAsync and replacement
            // controls use this same folder.
            string dataFolder = Path.Combine(Path.GetTempPath(), "VelriRex_One");
            if (!Directory.Exists(dataFolder))
            {
                Directory.CreateDirectory(dataFolder);
            }
            return dataFolder;
        }

        private WebView2 GetReplacementControl(string browserExecutableFolder)
        {
            string dataFolder = GetDataFolder();
            // Creation properties take effect only when the core is created. A null folder makes
            // WebView2 look for the OS-installed runtime.
            WebView2 replacement = new WebView2
            {
                CreationProperties = new CoreWebView2CreationProperties
                {
                    BrowserExecutableFolder = browserExecutableFolder,
                    UserDataFolder = dataFolder
                }
            };
            replacement.CoreWebView2InitializationCompleted += WebView_CoreWebView2InitializationCompleted;
            return replacement;
        }

        private async void WebView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            try
            {
                // On failure there is one retry on the OS runtime. A second failure, no installed
                // runtime, or an exception during the swap each end with the startup error box.
                if (!e.IsSuccess)
                {
                    string failure = string.Format("WebView2 creation failed with exception = {0}", e.InitializationException);
                    LogMessage(failure, "ERR");
                    try
                    {
                        if (numReTries < 1)
                        {
                            numReTries++;
                            try
                            {
                                // Throws WebView2RuntimeNotFoundException when no runtime is
                                // installed; that is the case where a retry cannot help.
                                string installedVersion = CoreWebView2Environment.GetAvailableBrowserVersionString(null);
                                LogMessage(string.Format("installed webview2 runtime version {0}", installedVersion), "EVENT");
                            }
                            catch (WebView2RuntimeNotFoundException)
                            {
                                LogMessage("WebView2 not installed, and our webview failed to load.  THIS APP WILL FAIL.", "ERR");
                                MessageBox.Show(Properties.Resources.StartupError, Properties.Resources.Str_AppName);
                                return;
                            }
                            LogMessage("Attempting to initialize WebView2 runtime provided with OS", "EVENT");
                            // The failed control is not reused. It is removed from the panel,
                            // disposed, replaced by a new control in the same panel, and then
                            // initialized with a null folder.
                            Layout.Children.Remove(webView);
                            webView.Dispose();
                            webView = GetReplacementControl(null);
                            Layout.Children.Add(webView);
                            await InitializeAsync(null);
                            return;
                        }
                        MessageBox.Show(Properties.Resources.StartupError, Properties.Resources.Str_AppName);
                        return;
                    }
                    catch (Exception ex)
                    {
                        string error = string.Format("Error trying to create new WebView2 runtime {0}", ex);
                        LogMessage(error, "ERR");
                        MessageBox.Show(Properties.Resources.StartupError, Properties.Resources.Str_AppName);
                        return;
                    }
                }
                // The success path shows the local start page. It exposes the interop object to
                // page script under the name dotnet and logs browser process failures.
                LoadLocalWebPage();
                DomManipulationDotnetInterop interop = new DomManipulationDotnetInterop();
                webView.CoreWebView2.AddHostObjectToScript("dotnet", interop);
                webView.CoreWebView2.ProcessFailed += CoreWebView2_ProcessFailed;
            }
            catch (Exception ex)
            {
                // Exceptions stop here and are only logged, because an async void handler has no
                // caller to receive them.
                LogMessage(string.Format("Error in WebView_CoreWebView2InitializationCompleted {0}", ex.ToString()), "ERR");
            }
        }

        private void CoreWebView2_ProcessFailed(object sender, CoreWebView2ProcessFailedEventArgs e)
        {
            // Gathers kind, reason, exit code and description into one multi-line error entry; no
            // recovery is attempted.
            StringBuilder details = new StringBuilder();
            details.AppendLine(string.Format("Process kind: {0}", e.ProcessFailedKind));
            details.AppendLine(string.Format("Reason: {0}", e.Reason));
            details.AppendLine(string.Format("Exit code: {0}", e.ExitCode));
            details.AppendLine("Process description: " + e.ProcessDescription);
            LogMessage("CoreWebView2_ProcessFailed: " + details.ToString(), "ERR");
        }

        /// <summary>
        /// Wraps the shared logger and swallows its exceptions, so catch blocks and event handlers
        /// can log without gaining a new failure path.
        /// </summary>
        private void LogMessage(string message, string level)
        {
            try
            {
                VelriRexCmd.LogMessage(message, "vx1App", level);
            }
            catch (Exception)
            {
            }
        }

        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Order matters: the compatibility flag is cleared before the runtime starts, and the
            // update manager is set up only after initialization has been awaited.
            string browserExecutableFolder = GetBrowserExecutableFolder();
            ClearAppCompatRegKey(browserExecutableFolder);
            await InitializeAsync(browserExecutableFolder);
            DeploymentType deploymentType = VelriRexCmd.GetDeploymentType();
            // The manager is static, so only the first loaded window creates it and registers
            // itself as a responder. The current status is passed to ShowUpdateStatus straight
            // away.
            if (autoUpdateManager == null)
            {
                if (deploymentType == DeploymentType.VelriRexOne || deploymentType == DeploymentType.MatrixServer)
                {
                    autoUpdateManager = new AutoUpdateManager(this.Dispatcher, AppType.VELRIREX);
                    AutoUpdateManager.autoUpdateResponders.Add(this);
                    ShowUpdateStatus(AutoUpdateManager.CurrentUpdateStatus);
                }
            }
        }

        /// <summary>
        /// Deletes the per-user compatibility-layer entry whose value name is the full path of the
        /// runtime's msedgewebview2.exe. A missing key returns silently; a missing value makes
        /// DeleteValue throw, and that is logged as an error.
        /// </summary>
        private void ClearAppCompatRegKey(string browserExecutableFolder)
        {
            string valueName = browserExecutableFolder + "\\msedgewebview2.exe";
            string keyPath = "Software\\Microsoft\\Windows NT\\CurrentVersion\\AppCompatFlags\\Layers";
            // Opened writable because DeleteValue needs write access; the finally block closes it
            // on every path past the null check.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath, true);
            if (key == null)
            {
                return;
            }
            try
            {
                key.DeleteValue(valueName, true);
                LogMessage("Deleted value " + valueName + " in key " + keyPath, "EVENT");
            }
            catch (Exception ex)
            {
                LogMessage("Caught exception trying to delete value " + valueName + ": " + ex.Message, "ERR");
            }
            finally
            {
                key.Close();
            }
        }

        /// <summary>
        /// Returns the bundled folder, or shows a message and returns null, which InitializeAsync
        /// treats as a request for the OS runtime.
        /// </summary>
        private string GetBrowserExecutableFolder()
        {
            string folder = bundledBrowserExecutableFolder;
            if (!Directory.Exists(folder))
            {
                MessageBox.Show(Properties.Resources.MissingWebview2Runtime, Properties.Resources.Str_AppName);
                return null;
            }
            return folder;
        }

        private async Task InitializeAsync(string browserExecutableFolder)
        {
            try
            {
                string dataFolder = GetDataFolder();
                // Recorded before creation, so it names the attempted runtime even if creation
                // then throws.
                webView2RuntimeLoaded = browserExecutableFolder;
                LogMessage(string.Format("using {0} webview2 runtime", browserExecutableFolder == null ? "OS-installed" : string.Format("velrirex installed {0}", browserExecutableFolder)), "EVENT");
                // Environment creation and EnsureCoreWebView2Async both run under the catch below,
                // so failures are logged and the method still completes normally.
                CoreWebView2Environment environment = await CoreWebView2Environment.CreateAsync(browserExecutableFolder, dataFolder, null);
                if (webView != null)
                {
                    await webView.EnsureCoreWebView2Async(environment);
                    LogMessage("EnsureCoreWebView2Async complete", "EVENT");
                    // Only the bundled runtime gets accelerator keys disabled; the OS-runtime
                    // fallback keeps the defaults.
                    if (browserExecutableFolder == bundledBrowserExecutableFolder && webView.CoreWebView2 != null)
                    {
                        webView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
                    }
                    // These handlers are attached only after the core exists, since
                    // NewWindowRequested belongs to CoreWebView2, which is null until
                    // EnsureCoreWebView2Async finishes.
                    webView.NavigationCompleted += WebView_NavigationCompleted;
                    webView.WebMessageReceived += WebView_WebMessageReceived;
                    webView.NavigationStarting += WebView_NavigationStarting;
                    webView.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
                    return;
                }
                LogMessage("webView is null in InitializeAsync", "ERR");
            }
            catch (Exception ex)
            {
                LogMessage(string.Format("Caught exception in InitializeAsync {0}", ex.ToString()), "ERR");
            }
        }

        /// <summary>
        /// Returning without setting Handled lets WebView2 open its own popup; that happens for
        /// http or https pages on the app host and for any URI containing the license page name.
        /// Everything else is marked handled. Of those, http, https and mailto go to Process.Start,
        /// and other schemes are dropped.
        /// </summary>
        private void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            try
            {
                // new Uri throws on a relative or malformed string; the catch logs it before
                // Handled is set, so WebView2 applies its default handling.
                Uri requestedUri = new Uri(e.Uri);
                if (requestedUri.Host == "app.platform.example")
                {
                    if (requestedUri.Scheme == "http" || requestedUri.Scheme == "https")
                    {
                        return;
                    }
                }
                if (e.Uri.Contains("third-party-licenses.html"))
                {
                    return;
                }
                e.Handled = true;
                if (requestedUri.Scheme == Uri.UriSchemeHttp || requestedUri.Scheme == Uri.UriSchemeHttps || requestedUri.Scheme == Uri.UriSchemeMailto)
                {
                    Process.Start(e.Uri);
                }
            }
            catch (Exception ex)
            {
                LogMessage(string.Format("Caught exception in CoreWebView2_NewWindowRequested with Uri {0}.  Error: {1}", e.Uri, ex.ToString()), "ERR");
            }
        }

        /// <summary>
        /// Needs an initialized core, since CoreWebView2 is null before then.
        /// </summary>
        public void OpenWebView2DevTools()
        {
            webView.CoreWebView2.OpenDevToolsWindow();
        }

        public void SetSource(Uri uri)
        {
            try
            {
                // dashboardUri changes only if Navigate does not throw, so a failed call keeps the
                // previous target and accepted host.
                webView.CoreWebView2.Navigate(uri.AbsoluteUri);
                dashboardUri = uri;
            }
            catch (Exception ex)
            {
                LogMessage(string.Format("Caught exception in SetSource.  Uri {0}.  Error: {1}", uri.ToString(), ex.ToString()), "ERR");
            }
        }

        private void WebView_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            LogMessage("NavigationStarting uri " + e.Uri, "EVENT");
            // Substring test on the whole URI, so these words anywhere, in the path or the query,
            // arm the reload timer.
            if (e.Uri.Contains("warroom") || e.Uri.Contains("dashboard") || e.Uri.Contains("activate"))
            {
                StartReloadTimer(e.Uri);
            }
        }

        /// <summary>
        /// Accepts file URIs, so the local start page qualifies. It also accepts http or https URIs
        /// whose host equals the app host or the current dashboard host, ignoring case. A relative
        /// string fails TryCreate and returns false, as does any other scheme such as ftp.
        /// </summary>
        private bool IsAppMessageSource(string source)
        {
            Uri sourceUri;
            if (!Uri.TryCreate(source, UriKind.Absolute, out sourceUri))
            {
                return false;
            }
            if (sourceUri.IsFile)
            {
                return true;
            }
            if (sourceUri.Scheme != Uri.UriSchemeHttp && sourceUri.Scheme != Uri.UriSchemeHttps)
            {
                return false;
            }
            return string.Equals(sourceUri.Host, "app.platform.example", StringComparison.OrdinalIgnoreCase)
                || (dashboardUri != null && string.Equals(sourceUri.Host, dashboardUri.Host, StringComparison.OrdinalIgnoreCase));
        }

        private void WebView_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                if (!IsAppMessageSource(e.Source))
                {
                    LogMessage("Ignoring web message from " + e.Source, "ERR");
                    return;
                }
                string command;
                try
                {
                    // Throws when the page posted a non-string value such as an object; command is
                    // then left empty so the JSON path below can supply it.
                    command = e.TryGetWebMessageAsString();
                }
                catch
                {
                    command = "";
                }
                Dictionary<string, JsonElement> messageData = new Dictionary<string, JsonElement>();
                try
                {
                    // A plain string message is a JSON string, not an object, so this throws and
                    // messageData stays empty. An object message such as {command:'log_message',
                    // msg:'hi'} yields command log_message and msg hi.
                    messageData = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(e.WebMessageAsJson);
                    if (command == "" && messageData.ContainsKey("command"))
                    {
                        command = messageData["command"].ToString();
                    }
                }
                catch
                {
                }

                // String messages and the object form's command field reach the same dispatch.
                // Only log_message reads a second field, so it needs the object form.
                if (command == "start_activation")
                {
                    // This deployment type adds app=matrix to the activation query.
                    if (VelriRexCmd.GetDeploymentType() == DeploymentType.MatrixServer)
                    {
                        webView.CoreWebView2.Navigate("https://app.platform.example/1.12/activate?app=matrix");
                    }
                    else
                    {
                        webView.CoreWebView2.Navigate("https://app.platform.example/1.12/activate");
                    }
                }
                else if (command == "start_app" || command == "activation_complete")
                {
                    webView.CoreWebView2.Navigate(dashboardUri.AbsoluteUri);
                }
                else if (command == "start_warroom")
                {
                    OpenWarRoom();
                }
                else if (command == "sign_out")
                {
                    // Removes local devices and returns to the start page before the
                    // per-deployment step. The Unknown and default cases throw, and the general
                    // catch below reports them through ShowError.
                    VelriRexCmd.DeleteAllLocalDevices();
                    LoadLocalWebPage();
                    switch (VelriRexCmd.GetDeploymentType())
                    {
                        case DeploymentType.Unknown:
                            throw new InvalidOperationException("Unknown deployment type");
                        // This deployment kills and reopens the companion process, then shuts this
                        // application down.
                        case DeploymentType.WarRoom:
                            ((App)Application.Current).KillAllWarRoom();
                            OpenWarRoom();
                            Application.Current.Shutdown();
                            break;
                        case DeploymentType.VelriRexOne:
                        case DeploymentType.MatrixServer:
                            ((App)Application.Current).KillAllWarRoom();
                            break;
                        default:
                            throw new InvalidOperationException("Unexpected deployment type");
                    }
                }
                else if (command == "log_message")
                {
                    string logText = messageData["msg"].ToString();
                    try
                    {
                        VelriRexCmd.LogMessage(logText, "gui", "EVENT");
                    }
                    catch (Exception)
                    {
                    }
                }
                else if (command == "webapp_ready")
                {
                    // The page reporting readiness ends the reload retries; StopReloadTimer
                    // disposes the timer.
                    StopReloadTimer();
                }
                else if (command == "install_updates")
                {
                    ((App)Application.Current).InstallUpdates(0);
                }
                else
                {
                    LogMessage("Message handling not implemented for web message " + command + ".", "EVENT");
                }
            }
            catch (InitiateActivateNameException)
            {
                // Activation failures return to the local start page; connection failures are
                // dropped without logging.
                LoadLocalWebPage();
            }
            catch (ConnectionException)
            {
            }
            catch (Exception ex)
            {
                ShowError(string.Format("Caught exception in WebMessageReceived: {0}", ex.Message));
            }
        }

        private void WebView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Arms a one-shot timer: AutoReset is false, so each fire needs a new enable, and the
        /// first fire comes 5000 ms after arming.
        /// </summary>
        private void StartReloadTimer(string reloadUri)
        {
            ReloadUri = new Uri(reloadUri);
            if (ReloadTimer == null)
            {
                ReloadTimer = new System.Timers.Timer(5000d);
                ReloadTimer.Elapsed += ReloadTimer_Elapsed;
                ReloadTimer.AutoReset = false;
            }
            ReloadTimer.Enabled = true;
        }

        private void StopReloadTimer()
        {
            if (ReloadTimer != null)
            {
                ReloadTimer.Enabled = false;
                try
                {
                    ReloadTimer.Dispose();
                    ReloadTimer = null;
                }
                catch (Exception ex)
                {
                    LogMessage(string.Format("Caught exception disposing reload timer {0}", ex), "ERR");
                }
            }
        }

        /// <summary>
        /// Changes only an existing timer's interval; it does nothing after StopReloadTimer has
        /// discarded the timer.
        /// </summary>
        private void ResetReloadTimer(double intervalMSec)
        {
            if (ReloadTimer != null)
            {
                ReloadTimer.Interval = intervalMSec;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the interval change and the navigation are marshalled
        /// to the UI thread through the dispatcher.
        /// </summary>
        private void ReloadTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                if (webView != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // Timing example: a qualifying navigation arms 5000 ms. When that fires,
                        // the interval becomes 20000 ms before the reload, so later fires of this
                        // timer wait 20 s until webapp_ready stops it.
                        ResetReloadTimer(20000d);
                        // ReloadUri came from a URI containing a trigger word, so this
                        // navigation's NavigationStarting calls StartReloadTimer again.
                        webView.CoreWebView2.Navigate(ReloadUri.AbsoluteUri);
                    }));
                }
            }
            catch (Exception exc)
            {
                // The failure is logged through the dispatcher as well.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    LogMessage(string.Format("Caught exception in ReloadTimer_Elapsed {0}", exc), "ERR");
                }));
            }
        }

        private void OpenWarRoom()
        {
            // Built from the 64-bit Program Files variable; the companion executable is started
            // with the argument OpenWarRoom.
            string warRoomPath = Environment.GetEnvironmentVariable("ProgramW6432") + "\\VelriRex\\VelriRex Platform\\WarRoom.exe";
            Process.Start(warRoomPath, "OpenWarRoom");
        }

        /// <summary>
        /// Only logs; no dialog is shown to the user.
        /// </summary>
        public void ShowError(string errorStr)
        {
            LogMessage(string.Format("MainWindow asked to show error {0}", errorStr), "ERR");
        }

        public void ShowError(Exception e)
        {
            // Exact type comparison, so ConnectionException itself is dropped silently while
            // subclasses of it are still logged.
            if (!(e.GetType() == typeof(ConnectionException)))
            {
                ShowError(e.Message);
            }
        }

        public Uri GetStartUri()
        {
            // Falls back to a fixed Program Files path when the web root has no start.html. If
            // both are missing, it only logs and still returns a URI for the fallback path.
            string webRoot = VelriRexCmd.GetWebRoot();
            string startPage = string.Format("{0}\\start.html", webRoot);
            if (!File.Exists(startPage))
            {
                startPage = "C:\\Program Files\\VelriRex\\VelriRex Platform\\gui\\start.html";
                if (!File.Exists(startPage))
                {
                    LogMessage("Cannot locate start.html at " + startPage, "ERR");
                }
            }
            UriBuilder builder = new UriBuilder(startPage);
            builder.Query = "vx1=1";
            return builder.Uri;
        }

        /// <summary>
        /// Needs an initialized core; it is called after a successful start, on sign-out and after
        /// activation failures.
        /// </summary>
        public void LoadLocalWebPage()
        {
            Uri startUri = GetStartUri();
            webView.CoreWebView2.Navigate(startUri.ToString());
        }

        public void LoadEmptyHtml()
        {
            webView.CoreWebView2.NavigateToString("<html></html>");
        }

        /// <summary>
        /// A null control is skipped, and InvalidOperationException thrown by Reload is swallowed.
        /// </summary>
        public void ReloadWebView()
        {
            try
            {
                if (webView != null)
                {
                    webView.Reload();
                }
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// Only ReadyToUpdate prompts through the application; every other status is ignored.
        /// </summary>
        public void ShowUpdateStatus(UpdateStatus status)
        {
            if (status == UpdateStatus.ReadyToUpdate)
            {
                ((App)Application.Current).ShowUpdateAvailable();
            }
        }

        /// <summary>
        /// Stops the reload timer first, then disposes the control and sets it to null, so the null
        /// checks in ReloadWebView, InitializeAsync and the timer handler skip it.
        /// </summary>
        public void DisposeWebView2()
        {
            StopReloadTimer();
            if (webView != null)
            {
                webView.Dispose();
                webView = null;
            }
        }
    }
}
