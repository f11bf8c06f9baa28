/*
 * Schedules three local notifications under fixed IDs: a daily one at 20:00, one at the map
 * refresh time, and one 30 minutes out when coins remain. OnLoad cancels all three through
 * ClearNotification. Callers set refreshMapTime and remainingCoins before calling SetNotification.
 * Because the IDs are reused, scheduling again and cancelling always target the same three slots.
 */
using DALRITRO.App;
using UnityEngine;
using CyneTra;

namespace UT_Modules
{
    public class LocalNotificationModule : Module
    {
        /// <summary>固定时间 20点</summary>
        private const int ID_FIXED_TIME = 1;
        /// <summary> 新地图ID</summary>
        private const int ID_NEW_MAP = 2;
        /// <summary>剩余金币</summary>
        private const int ID_REMAINING_COINS = 3;
        /// <summary>标题</summary>
        private const string TITLE = "Graffiti Stars";

        /// <summary>地图刷新的时间</summary>
        public System.DateTime refreshMapTime;
        /// <summary>用户剩余金币</summary>
        public float remainingCoins;

        /// <summary>
        /// White with zero alpha, passed to every notification.
        /// </summary>
        Color m_color = new Color(1, 1, 1, 0);

        protected override void OnLoad()
        {
            base.OnLoad();
            ClearNotification();
        }

        /// <summary>设置推送</summary>
        public void SetNotification()
        {
            FixedTime();
            RefreshMap();
            RemainingCoins();
        }

        /// <summary>清除推送</summary>
        public void ClearNotification()
        {
            LocalNotification.CancelNotification(ID_FIXED_TIME);
            LocalNotification.CancelNotification(ID_NEW_MAP);
            LocalNotification.CancelNotification(ID_REMAINING_COINS);
        }

        #region function

        /// <summary>固定推送 20点</summary>
        void FixedTime()
        {
            System.DateTime nowTime = TimeHelper.GetNowTime();
            // A time with zero or negative ticks is treated as unavailable, and nothing is
            // scheduled.
            if (nowTime.Ticks <= 0)
            {
                return;
            }
            System.DateTime pointTime = new System.DateTime(nowTime.Year, nowTime.Month, nowTime.Day, 20, 0, 0);
            System.TimeSpan tDOne = pointTime.Subtract(nowTime);
            System.TimeSpan alaramTime = new System.TimeSpan();
            // Delay to the next 20:00: at 18:30 it is 1h30; at 21:00 it is 23h, to 20:00 the next
            // day.
            if (tDOne.Ticks > 0)
            {
                alaramTime = tDOne;
            }
            else
            {
                System.DateTime nextDay = pointTime.AddDays(1);
                alaramTime =  nextDay.Subtract(nowTime);
            }
            // After the first alarm, the notification repeats every 24 hours.
            System.TimeSpan repeatInterval = new System.TimeSpan(24, 0, 0);
            LocalNotification.SendRepeatingNotification(ID_FIXED_TIME, alaramTime, repeatInterval, TITLE, Target.App.Game.SCGenerated.Strings.ID_13, m_color, true, true, true, string.Empty);
        }
        /// <summary>地图刷新改变时</summary>
        void RefreshMap()
        {
            System.TimeSpan alarmTime = TimeHelper.ReduceUtcNow(refreshMapTime);
            // Only a positive delay is scheduled, so a refresh time already passed sends nothing.
            if (alarmTime.Ticks > 0)
            {
                LocalNotification.SendNotification(ID_NEW_MAP, alarmTime, TITLE, Target.App.Game.SCGenerated.Strings.ID_12, m_color, true, true, true, string.Empty);
            }           
        }
        /// <summary>剩余金币</summary>
        void RemainingCoins()
        {
            if (remainingCoins > 0)
            {
                // The delay is fixed at 30 minutes from scheduling, whatever the coin amount.
                System.TimeSpan alarmTime = new System.TimeSpan(0, 30, 0);
                LocalNotification.SendNotification(ID_REMAINING_COINS, alarmTime, TITLE, Target.App.Game.SCGenerated.Strings.ID_14, m_color, true, true, true, string.Empty);
            }
        }

        #endregion
    }
}
