/*
 * Lists one VpnDetails row per secure connection returned by VelriRexCmd.GetVpnDetails, rebuilding
 * the list at construction and on every timer tick. The close button stops the timer and raises
 * CloseDetails so the host can show its previous screen.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace TorriMex
{
    /// <summary>
    /// Interaction logic for VpnDetailsScreen.xaml.  This contains multiple 
    /// lines of VpnDetails for the status of each secure connection.
    /// </summary>
    public partial class VpnDetailsScreen : UserControl
    {
        public event EventHandler CloseDetails;

        private DispatcherTimer updateTimer;

        public VpnDetailsScreen()
        {
            InitializeComponent();

            updateTimer = new DispatcherTimer();
            updateTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            // The refresh interval is 2 seconds.
            updateTimer.Interval = new TimeSpan(0, 0, 0, 2);
            updateTimer.Start();
            Reload();
        }

        private void Reload()
        {
            try
            {
                // Details are fetched before the panel is cleared, so when the call throws, the
                // empty catch leaves the previous rows in place until a later tick succeeds.
                List<ConnectionDetails> details = VelriRexCmd.GetVpnDetails();
                // All rows are rebuilt rather than updated in place; an empty list leaves the
                // panel empty.
                stackPanelStatus.Children.Clear();

                foreach (var detail in details)
                {
                    stackPanelStatus.Children.Add(new VpnDetails(detail));
                }
            }
            catch (Exception)
            {
            }
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Reload is called every 2 seconds.
            Reload();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // The timer is stopped before the host is notified, because the host discards this
            // instance and builds a new one on the next visit.
            updateTimer.Stop();
            if (CloseDetails != null)
                CloseDetails(this, EventArgs.Empty);
        }
    }


}
