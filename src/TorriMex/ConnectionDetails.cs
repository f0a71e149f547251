namespace TorriMex
{
    /// <summary>
    /// One secure connection of the GETDEVICESTATUS reply, shown by a VpnDetails row.
    /// </summary>
    public class ConnectionDetails
    {
        public string name;
        public string connectedAs;
        public string connection;
        public string upTime;
        public string roundTrip;
        public string tcpReceived;
        public string tcpSent;
        public string udpReceived;
        public string udpSent;
        public string relay;
        public string udpDirect;
        public string udpAddress;
    }
}
