/*
 * Shows the signed-in name and a comma-separated list of account identities, and lets the user
 * pick an identity to remove from a context menu. The host sets gabrielAccounts and
 * gabrielAccountName, and each setter pushes its value straight into a text block. The host also
 * listens to AddAccountClicked and InitiateActivateName. Removing an identity deletes it through
 * VelriRexCmd, waits, then reassigns gabrielAccounts from GetIdentities, so the displayed list
 * refreshes through the same setter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Drawing;

namespace TorriMex
{
    /// <summary>
    /// Interaction logic for AccountScreen.xaml
    /// </summary>
    public partial class AccountScreen : System.Windows.Controls.UserControl
    {
        private string _gabrielAccountName;
        private List<string> _gabrielAccounts;
        private System.Windows.Forms.ContextMenuStrip signOutMenu;   // the last sign out menu, disposed when the next is made

        public List<string> gabrielAccounts
        {
            get { return _gabrielAccounts; }
            set
            {
                _gabrielAccounts = value;
                // For ["a", "b"] the block shows "a, b".
                textBlockAccounts.Text = string.Join(", ", _gabrielAccounts.ToArray());
            }
        }
        public string gabrielAccountName
        {
            get
            {
                return _gabrielAccountName;
            }
            set
            {
                _gabrielAccountName = value;
                txtBlockUserName.Text = _gabrielAccountName; //txtBlockUserName is name from XAML

            }
        }

        public event EventHandler AddAccountClicked;
        public event EventHandler InitiateActivateName;

        public AccountScreen()
        {
            InitializeComponent();
        }

        private void btnAddAccount_Click(object sender, RoutedEventArgs e)
        {
            if (AddAccountClicked != null)
            {
                AddAccountClicked(this, EventArgs.Empty);
            }
        }

        private void btnSignOut_Click(object sender, RoutedEventArgs e)
        {
            // With no accounts the click does nothing and no menu appears.
            if (gabrielAccounts.Count > 0)
            {
                // Only one menu is held at a time; the previous one is disposed before its
                // replacement is built.
                if (signOutMenu != null)
                    signOutMenu.Dispose();
                System.Windows.Forms.ContextMenuStrip cms = new System.Windows.Forms.ContextMenuStrip();
                signOutMenu = cms;
                cms.ShowImageMargin = false;

                foreach(string account in gabrielAccounts)
                {
                    // Each item's text is the identity itself, and DeleteAccount reads it back
                    // from the clicked item.
                    cms.Items.Add(account).Click += (s, ev) => DeleteAccount(s, ev);
                }

                // MousePosition is in screen coordinates, so the menu opens at the pointer.
                System.Drawing.Point pos = System.Windows.Forms.Control.MousePosition;
                cms.Show(pos);
            }
        }

        private void DeleteAccount(object sender, EventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                string identity = ((System.Windows.Forms.ToolStripItem)sender).Text;
                // The first argument is the text before the first dot, so "a.b.c" gives "a"; the
                // second is the full identity.
                VelriRexCmd.DeleteDevice(identity.Split('.')[0], identity);
                // Blocks the calling thread for three seconds before the list is re-read.
                System.Threading.Thread.Sleep(3000);
                gabrielAccounts = VelriRexCmd.GetIdentities();
            }
            catch (InitiateActivateNameException)
            {
                if (InitiateActivateName != null)
                {
                    InitiateActivateName(this, EventArgs.Empty);
                }

            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void btnChangeIcon_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
