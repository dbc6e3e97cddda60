// Stand-in for Notifications.Wpf, which can't be had here: a toast is a small WPF window with the
// title and message, which runs onClick when clicked and closes by itself after a few seconds.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Notifications.Wpf
{
    public enum NotificationType
    {
        Information,
        Warning,
        Error
    }

    public class NotificationContent
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public NotificationType Type { get; set; }
    }

    public class NotificationManager
    {
        public void Show(object content, string areaName = "", TimeSpan? expirationTime = null, Action onClick = null)
        {
            NotificationContent notice = (NotificationContent)content;
            Window window = new Window
            {
                Title = notice.Type + ": " + notice.Title,
                Content = new TextBlock { Text = notice.Message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(10) },
                Width = 320,
                SizeToContent = SizeToContent.Height,
                WindowStyle = WindowStyle.ToolWindow,
                Topmost = true
            };
            DispatcherTimer timer = new DispatcherTimer { Interval = expirationTime ?? TimeSpan.FromSeconds(5) };
            timer.Tick += (s, e) => window.Close();
            window.Closed += (s, e) => timer.Stop();
            window.MouseLeftButtonUp += (s, e) =>
            {
                onClick?.Invoke();
                window.Close();
            };
            window.Show();
            timer.Start();
        }
    }
}
