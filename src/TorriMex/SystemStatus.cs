namespace TorriMex
{
    /// <summary>
    /// The platform's reply to GETSYSTEMSTATUS.
    /// </summary>
    public class SystemStatus
    {
        public string status;
        public string registrar;
        public string version;
        public bool updatesReady;
    }
}
