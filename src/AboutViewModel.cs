/*
 * Holds the application name and version shown in the about view and exposes commands for it.
 * CloseAbout raises OnRequestClose for whatever subscribed to close the view, and ShowAboutCommand
 * shows a message box built from the application name.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace RotatePart
{
    public class AboutViewModel : ViewModelBase
    {
        private string _applicationName;
        private string _versionNumber;
        private string _licenseInfoMessage;

        public event EventHandler OnRequestClose;

        public ICommand CloseAbout { get; }
        public ICommand CheckForUpdatesCommand { get; }
        public ICommand ShowAboutCommand { get; }

        public AboutViewModel(string applicationName, string versionNumber)
        {
            ApplicationName = applicationName;
            VersionNumber = versionNumber;
            CloseAbout = new ViewModelCommand(ExecuteCloseAbout);
            ShowAboutCommand = new ViewModelCommand(ExecuteShowAboutCommand);
        }

        private void ExecuteCloseAbout(object obj)
        {
            OnRequestClose(this, new EventArgs());
        }

        public string ApplicationName
        {
            get => _applicationName;
            set => _applicationName = value;
        }

        public string VersionNumber
        {
            get => _versionNumber;
            // The stored value is prefixed here, so setting "1.2.3" reads back as "v1.2.3";
            // assigning the getter's result back would give "vv1.2.3".
            set => _versionNumber = "v" + value;
        }

        public string LicenseInfoMessage
        {
            get => _licenseInfoMessage;
            set => _licenseInfoMessage = value;
        }

        private void ExecuteShowAboutCommand(object obj)
        {
            // The message text comes from StandardMessages.GetAboutInfo, and the application name
            // doubles as the box title.
            MessageBox.Show(StandardMessages.GetAboutInfo(ApplicationName), ApplicationName, MessageBoxButton.OK,
                MessageBoxImage.Asterisk);
        }
    }
}
