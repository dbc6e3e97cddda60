// Stand-in for MahApps.Metro, which can't be had here: MetroWindow is a plain WPF Window under
// the XAML namespace that the views use.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
