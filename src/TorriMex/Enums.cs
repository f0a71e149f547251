namespace TorriMex
{
    /// <summary>
    /// The update state that CheckForUpdates maps from the platform's none, ready, pending,
    /// tryagain, error and checking.
    /// </summary>
    public enum UpdateStatus
    {
        NoUpdate,
        ReadyToUpdate,
        PendingDownload,
        TryAgain,
        Error,
        Checking
    }

    public enum AppType
    {
        VELRIREX,
        WARROOM
    }

    /// <summary>
    /// What GetDeploymentType reads from the registry's InstallType (VXONE, WARROOM, MATRIXSRV).
    /// </summary>
    public enum DeploymentType
    {
        Unknown,
        VelriRexOne,
        WarRoom,
        MatrixServer
    }
}
