/*
 * Loads the license text and version from VelriRexCmd when constructed, shows the text in the
 * browser, and closes with a true result on accept.
 */
using System.Windows;
using System.Windows.Controls;

namespace TorriMex
{
    /// <summary>
    /// Interaction logic for LicenseDialog.xaml
    /// </summary>
    public partial class LicenseDialog : System.Windows.Window
    {
        /// <summary>
        /// Read by the caller after ShowDialog so it can send the accepted version along.
        /// </summary>
        public int LicenseVersion;

        public LicenseDialog()
        {
            InitializeComponent();

            LicenseInfo licenseInfo = VelriRexCmd.GetLicense();

            LicenseVersion = licenseInfo.version;
            licenseWebBrowser.NavigateToString(licenseInfo.license);
        }

        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
