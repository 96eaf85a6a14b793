// Stand-in for Shiny.Notifications (package not served here): a device's notification tray can't be had, so a
// sent notification is printed to standard output.
using System;
using System.Threading.Tasks;

namespace Shiny.Notifications
{
    public enum AccessState
    {
        Unknown,
        Denied,
        Available
    }

    public interface INotificationManager
    {
        Task<AccessState> RequestAccess();
        Task Send(string title, string message);
    }

    internal class NotificationManager : INotificationManager
    {
        public Task<AccessState> RequestAccess() => Task.FromResult(AccessState.Available);

        public Task Send(string title, string message)
        {
            Console.WriteLine($"Notification: {title} | {message}");
            return Task.CompletedTask;
        }
    }
}
