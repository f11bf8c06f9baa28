// Stand-in for the LocalNotification plugin (device notifications). Nothing is shown: the notifications
// sent and not cancelled are kept by id.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LocalNotification
{
    public sealed class Notification
    {
        public TimeSpan Delay;
        public TimeSpan RepeatInterval;
        public string Title;
        public string Message;
        public Color BgColor;
        public bool Sound;
        public bool Vibrate;
        public bool Lights;
        public string BigIcon;
    }

    /// <summary>The notifications sent and not cancelled, by id.</summary>
    public static readonly Dictionary<int, Notification> Scheduled = new Dictionary<int, Notification>();

    public static void SendNotification(int id, TimeSpan delay, string title, string message, Color bgColor, bool sound, bool vibrate, bool lights, string bigIcon)
    {
        SendRepeatingNotification(id, delay, TimeSpan.Zero, title, message, bgColor, sound, vibrate, lights, bigIcon);
    }

    public static void SendRepeatingNotification(int id, TimeSpan delay, TimeSpan timeout, string title, string message, Color bgColor, bool sound, bool vibrate, bool lights, string bigIcon)
    {
        Scheduled[id] = new Notification
        {
            Delay = delay,
            RepeatInterval = timeout,
            Title = title,
            Message = message,
            BgColor = bgColor,
            Sound = sound,
            Vibrate = vibrate,
            Lights = lights,
            BigIcon = bigIcon
        };
    }

    public static void CancelNotification(int id)
    {
        Scheduled.Remove(id);
    }
}
