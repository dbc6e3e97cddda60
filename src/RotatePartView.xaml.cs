using System.ComponentModel;

namespace RotatePart
{
    public partial class RotatePartView
    {
        public RotatePartView()
        {
            InitializeComponent();

            // Opens where the window was last closed; until then both are NaN, which leaves the
            // placement to WPF.
            Left = Properties.Settings.Default.WindowPositionLeft;
            Top = Properties.Settings.Default.WindowPositionTop;
        }

        private void MetroWindow_Closing(object sender, CancelEventArgs e)
        {
            // Saves the last window position on closing, and Save writes it to user settings for
            // the next session.
            Properties.Settings.Default.WindowPositionLeft = Left;
            Properties.Settings.Default.WindowPositionTop = Top;
            Properties.Settings.Default.Save();
        }
    }
}
