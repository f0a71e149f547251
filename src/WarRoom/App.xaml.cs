/*
 * Runs War Room as a tray application. Startup puts up the tray icon with its menu and shows the
 * main window. ShowUpdateAvailable swaps the icon, rebuilds the menu with an install item on top
 * and pops a balloon. Both the balloon and that item call InstallUpdates with try 0, which retries
 * once after a ConnectionException. OnExit disposes the icon.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Forms;
using TorriMex;
using Application = System.Windows.Application;

namespace WarRoom
{
    /// <summary>
    /// Interaction logic for App.xaml. Shows the War Room window (also when the platform app
    /// starts it as "WarRoom.exe OpenWarRoom") and a tray icon with its menu.
    /// </summary>
    public partial class App : Application
    {
        private NotifyIcon _notifyIcon;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            _notifyIcon = new NotifyIcon();
            _notifyIcon.Icon = WarRoom.Properties.Resources.war_room;
            _notifyIcon.Text = WarRoom.Properties.Resources.Str_AppName;
            // Attached once here, so every balloon that ShowUpdateAvailable later shows leads to
            // an install when clicked.
            _notifyIcon.BalloonTipClicked += (object s, EventArgs args) => InstallUpdates(0);
            _notifyIcon.Visible = true;
            CreateContextMenu();

            MainWindow = new MainWindow();
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The null check covers an exit before OnStartup has made the icon; disposing it takes
            // the icon out of the tray.
            _notifyIcon?.Dispose();
            base.OnExit(e);
        }

        /// <summary>
        /// Create Context Menu for Notify Icon
        /// </summary>
        public void CreateContextMenu()
        {
            // A new strip replaces the old one on each call, so ShowUpdateAvailable can rebuild
            // the menu without piling up items from earlier calls.
            _notifyIcon.ContextMenuStrip = new ContextMenuStrip();
            _notifyIcon.ContextMenuStrip.ShowImageMargin = false;
            _notifyIcon.ContextMenuStrip.Items.Add(WarRoom.Properties.Resources.ShowWarRoom).Click += (object s, EventArgs e) => ShowWarRoom();
            _notifyIcon.ContextMenuStrip.Items.Add(WarRoom.Properties.Resources.ShowDashboard).Click += (object s, EventArgs e) => OpenDashboard();
            _notifyIcon.ContextMenuStrip.Items.Add("-");
            _notifyIcon.ContextMenuStrip.Items.Add(WarRoom.Properties.Resources.Exit).Click += (object s, EventArgs e) => Shutdown();
        }

        private void ShowWarRoom()
        {
            MainWindow.Show();
            // Show alone leaves a minimized window minimized, so the state is restored before
            // Activate brings it to the front.
            if (MainWindow.WindowState == WindowState.Minimized)
            {
                MainWindow.WindowState = WindowState.Normal;
            }
            MainWindow.Activate();
        }

        /// <summary>
        /// Starts the platform app, installed beside WarRoom.exe, which opens its dashboard.
        /// </summary>
        public void OpenDashboard()
        {
            // A null ProgramW6432 concatenates as empty, which leaves a path starting at the root
            // of the current drive.
            string platformAppPath = Environment.GetEnvironmentVariable("ProgramW6432") + "\\VelriRex\\VelriRex Platform\\Gabriel_Platform_App.exe";
            Process.Start(platformAppPath, "OpenDashboard");
        }

        public void KillAllVX1()
        {
            //kill all platform apps that are open
            Process[] vx1List = Process.GetProcessesByName("Gabriel_Platform_App");
            // Kill is sent to each process of that name in turn, without waiting for any of them
            // to exit.
            foreach (var vx1 in vx1List)
            {
                vx1.Kill();
            }
        }

        public void ShowUpdateAvailable()
        {
            _notifyIcon.Icon = WarRoom.Properties.Resources.war_room_updates;
            CreateContextMenu();
            // Inserted at index 0 of the fresh strip, so the install item stays on top and appears
            // only once, however often updates are announced.
            _notifyIcon.ContextMenuStrip.Items.Insert(0, new ToolStripMenuItem(WarRoom.Properties.Resources.InstallUpdates, null, (object s, EventArgs e) => InstallUpdates(0)));
            // The balloon asks to stay up for 5000 ms.
            _notifyIcon.ShowBalloonTip(5000, WarRoom.Properties.Resources.UpdateAvailable, WarRoom.Properties.Resources.ClickHereToInstallUpdate, ToolTipIcon.Info);
        }

        /// <summary>
        /// Tries once more after a ConnectionException; a second one is dropped.
        /// </summary>
        internal void InstallUpdates(int currentTry)
        {
            try
            {
                VelriRexCmd.InstallUpdates();
            }
            catch (ConnectionException)
            {
                // Only the first try retries: a failure on try 1 is caught and dropped. Other
                // exceptions leave the method.
                if (currentTry == 0)
                {
                    InstallUpdates(currentTry + 1);
                }
            }
        }
    }
}
