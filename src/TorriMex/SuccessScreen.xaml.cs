/*
 * Shows a success message whose wording depends on AppType: VELRIREX gets platform text and a
 * Close button, every other type gets War Room text and an Open War Room button. The button only
 * raises BtnClosedPressed, so what closing means is left to the host.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TorriMex
{
    /// <summary>
    /// Interaction logic for SuccessScreen.xaml
    /// </summary>
    public partial class SuccessScreen : UserControl
    {
        public event EventHandler BtnClosedPressed;
        /// <summary>
        /// Replaces the name label's text; it can be called any time after construction.
        /// </summary>
        public void UserFirstName(string firstName)
        {
            labelWithName.Text = firstName;
        }

        public SuccessScreen(AppType appType)
        {
            InitializeComponent();

            // Any app type other than VELRIREX is shown with the War Room text and button.
            if (appType == AppType.VELRIREX)
            {
                labelWithAppName.Text = "VelriRex Platform";
                labelPossibilities.Text = "With the VelriRex Platform you can...";
                btnClose.Content = "Close";
            }
            else
            {
                labelWithAppName.Text = "War Room";
                labelPossibilities.Text = "Trusted and secure video conferences and meetings with your team.";
                btnClose.Content = "Open War Room";
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            if (BtnClosedPressed != null)
                BtnClosedPressed(this, EventArgs.Empty);

        }

    }
}
