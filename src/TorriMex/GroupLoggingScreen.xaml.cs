/*
 * Shows the platform's group logging entries in a grid and, on close, writes back only the entries
 * marked as changed. Load and save failures go to ReportError subscribers as ErrorEventArgs.
 * ClosePressed tells the host to dismiss the screen.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TorriMex
{
    /// <summary>
    /// Interaction logic for GroupLoggingScreen.xaml
    /// </summary>
    public partial class GroupLoggingScreen : UserControl
    {
        public event EventHandler ClosePressed;
        public event EventHandler ReportError;


        /// <summary>
        /// Also set as the grid's DataContext, so the close handler saves from the same objects the
        /// grid shows.
        /// </summary>
        private List<GroupLogging> groupLogging;
    
        /// <summary>
        /// Loads the groups in the constructor. ReportError cannot have subscribers yet, so a load
        /// failure is reported once the screen is loaded, and groupLogging stays null.
        /// </summary>
        public GroupLoggingScreen()
        {
            InitializeComponent();
            try
            {
                groupLogging = VelriRexCmd.GetGroupLogging();
                dataGridGroups.DataContext = groupLogging;
            }
            catch (Exception ex)
            {
                Loaded += (sender, e) =>
                {
                    if (ReportError != null)
                    {
                        ErrorEventArgs ee = new ErrorEventArgs();
                        ee.exception = ex;
                        ReportError(this, ee);
                    }
                };
            }
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If loading failed, the list is null, so this loop throws and the failure is
                // reported like a save error. The first failing save also skips the entries after
                // it.
                foreach (GroupLogging log in groupLogging)
                {
                    if (log.bNeedsSaving)
                        VelriRexCmd.SetGroupLogging(log);
                }
            }
            catch (Exception ex)
            {
                if (ReportError != null)
                {
                    ErrorEventArgs ee = new ErrorEventArgs();
                    ee.exception = ex;
                    ReportError(this, ee);
                }
            }
           
            // Raised even when saving failed, so the screen closes either way.
            if (ClosePressed != null)
            {
                ClosePressed(this, EventArgs.Empty);
            }
        }

    }
}
