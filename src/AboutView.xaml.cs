/*
 * Code-behind for the about window: the OK button closes the window, and clicking a hyperlink
 * passes the link's URI string to Process.Start.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace RotatePart
{
    public partial class AboutView
    {
        public AboutView()
        {
            InitializeComponent();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.ToString());
        }
    }
}
