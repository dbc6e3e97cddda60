/*
 * Shows toast notifications through one NotificationManager that is created with the class and
 * shared by every call. ShowToast fills in title, message and type, defaulting to Information, and
 * forwards an optional click action.
 */
using System;
using Notifications.Wpf;

namespace RotatePart
{
    public static class HelperMethods
    {
        private static NotificationManager _notificationManager = new NotificationManager();

        public static void ShowToast(string title, string message,
            NotificationType notificationType = NotificationType.Information, Action onClickAction = null)
        {
            // The empty string and null fill the positional arguments that come before the click
            // action.
            _notificationManager.Show(new NotificationContent
            {
                Title = title,
                Message = message,
                Type = notificationType
            }, "", null, onClickAction);
        }
    }
}
