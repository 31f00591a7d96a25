using System;
using System.Collections.Generic;
using Notifications;

/// <summary>
/// Local notifications: one for each batch of new coloring pages on its release day, scheduled on
/// the first start, and a reminder to finish a coloring page, moved on each time a page opens.
/// </summary>
public static class PushNotifier
{
    private const int finishColoringPageID = 1;
    private const int newColoringPagesFirstID = 100;
    private const int daysUntilFinishReminder = 3;

    public static void ScheduleNewColoringPagesAvailable()
    {
        foreach (KeyValuePair<int, int> batch in SettingsTheme.DaysBeforeReleaseBatchOfColoringPages)
        {
            LocalNotification.Send(newColoringPagesFirstID + batch.Key, TimeSpan.FromDays(batch.Value), SettingsTheme.AppName, "New coloring pages are waiting for you!");
        }
    }

    public static void ScheduleNotificationFinishColoringPage()
    {
        LocalNotification.Cancel(finishColoringPageID);
        LocalNotification.Send(finishColoringPageID, TimeSpan.FromDays(daysUntilFinishReminder), SettingsTheme.AppName, "Your coloring page is waiting to be finished.");
    }
}
