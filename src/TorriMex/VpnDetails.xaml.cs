using System.Windows;
using System.Windows.Controls;

namespace TorriMex
{
    /// <summary>
    /// Interaction logic for VpnDetails.xaml
    /// </summary>
    // VpnDetails is a single-row user control on VpnDetailsScreen.  
    // It shows the status of a single Vpn connection.  
    //    1. the top line is the name of the connection [Developer@Developer.3ac7b3e2 -> Developer@Developer.c56c96a8]
    //    2. "Connection: Up"
    //    3. "Up Time: 0 days, 0 hours, 0 mins, 1 seconds"
    //    4. "Roundtrip: 21ms"
    //    5. "Received TCP 96 bytes, UDP 0 bytes, Sent TCP 52 bytes, UDP 0 bytes"
    //    6. "Connection details TCP Relay, UDP,   203.0.113.4:24061"
    public partial class VpnDetails : UserControl
    {        
        /// <summary>
        /// The row is filled at once from the given details; Reload can refresh it later with new
        /// values.
        /// </summary>
        public VpnDetails(ConnectionDetails details)
        {
            InitializeComponent();
            Reload(details);
        }

        public void Reload(ConnectionDetails details)
        {
            txtBlockTitle.Text = string.Format("{0} -> {1}", details.connectedAs, details.name); 
            txtBlockConnection.Text = details.connection;
            txtBlockUptime.Text = details.upTime;
            txtBlockRoundtrip.Text = details.roundTrip;
            txtBlockTCPReceived.Text = details.tcpReceived;
            txtBlockUDPReceived.Text = details.udpReceived;
            // Each field is shown as the text it arrives with; nothing here formats or checks it.
            txtBlockUDPSent.Text = details.udpSent;
            txtBlockTCPSent.Text = details.tcpSent;
            txtBlockRelay.Text = details.relay;
            txtBlockUdpDirect.Text = details.udpDirect;
            txtBlockUdpAddress.Text = details.udpAddress;           
        }
    }

}
