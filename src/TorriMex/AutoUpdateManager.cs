using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

namespace TorriMex
{
    /// <summary>
    /// Asks the platform whether updates are ready for one app, and tells every registered
    /// responder when the status changes. The program makes one manager; until then
    /// CheckForUpdates does nothing.
    /// </summary>
    public class AutoUpdateManager
    {
        public static List<IAutoUpdateManagerInterface> autoUpdateResponders = new List<IAutoUpdateManagerInterface>();
        public static UpdateStatus CurrentUpdateStatus;

        private static AutoUpdateManager manager;
        private Dispatcher dispatcher;
        private AppType appType;

        public AutoUpdateManager(Dispatcher dispatcher, AppType appType)
        {
            this.dispatcher = dispatcher;
            this.appType = appType;
            manager = this;
            CheckForUpdates();
        }

        public static void CheckForUpdates()
        {
            if (manager == null)
                return;

            try
            {
                UpdateStatus status = VelriRexCmd.CheckForUpdates(manager.appType);
                if (status != CurrentUpdateStatus)
                {
                    CurrentUpdateStatus = status;
                    // A copy, as a responder may remove itself while it is called.
                    foreach (var responder in autoUpdateResponders.ToList())
                        OnDispatcher(() => responder.ShowUpdateStatus(status));
                }
            }
            catch (Exception e)
            {
                foreach (var responder in autoUpdateResponders.ToList())
                    OnDispatcher(() => responder.ShowError(e));
            }
        }

        private static void OnDispatcher(Action action)
        {
            if (manager.dispatcher.CheckAccess())
                action();
            else
                manager.dispatcher.Invoke(DispatcherPriority.Normal, action);
        }
    }
}
