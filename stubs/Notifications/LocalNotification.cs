// Stand-in for the device's local notifications: a scheduled notification is printed as
// "notification: <title> in <delay>"; a cancelled one as "notification: cancel <id>".
using System;

namespace Notifications
{
    public static class LocalNotification
    {
        public static void Send(int id, TimeSpan delay, string title, string message) =>
            Console.WriteLine("notification: " + title + " in " + delay);

        public static void Cancel(int id) => Console.WriteLine("notification: cancel " + id);
    }
}
