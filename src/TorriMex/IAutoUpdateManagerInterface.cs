using System;

namespace TorriMex
{
    /// <summary>
    /// A responder registered in AutoUpdateManager.autoUpdateResponders.
    /// </summary>
    public interface IAutoUpdateManagerInterface
    {
        void ShowUpdateStatus(UpdateStatus updateStatus);
        void ShowError(Exception exception);
    }
}
