/*
 * A user control that only turns its button clicks into events for the screen that hosts it. Each
 * of the three click handlers raises its own event with the control as sender and empty arguments,
 * and does nothing when no handler is subscribed, so the host's handlers decide what every button
 * does.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TorriMex
{
    /// <summary>
    /// Interaction logic for DeveloperOptionsScreen.xaml. StatusWindow shows it and handles its
    /// events.
    /// </summary>
    public partial class DeveloperOptionsScreen : UserControl
    {
        public event EventHandler ClosePressed;
        public event EventHandler ReportError;
        public event EventHandler ShowGroupLogging;
        public event EventHandler OpenWebView2DevTools;

        public DeveloperOptionsScreen()
        {
            InitializeComponent();
        }

        private void btnGroupLogging_Click(object sender, RoutedEventArgs e)
        {
            // The null check lets a click pass harmlessly before the host has attached a handler.
            if (ShowGroupLogging != null)
                ShowGroupLogging(this, EventArgs.Empty);
        }

        private void btnWebView2DevTools_Click(object sender, RoutedEventArgs e)
        {
            if (OpenWebView2DevTools != null)
                OpenWebView2DevTools(this, EventArgs.Empty);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            if (ClosePressed != null)
                ClosePressed(this, EventArgs.Empty);
        }
    }
}
