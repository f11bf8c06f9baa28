/*
 * Stores one int in Unity PlayerPrefs under a fixed key; reading it returns 0 until it has been
 * set.
 */
using UnityEngine;
namespace CyneTra
{
    /// <summary>
    /// 本地保存的玩家设置
    /// </summary>
    public static class PlayerPrefsHelper
    {
        const string KEY_UNPACK_BOX = "UnpackBox";

        /// <summary>
        /// 开过宝箱的次数标记(大于0则不再显示开箱引导)
        /// </summary>
        public static int UnpackBox
        {
            get
            {
                return PlayerPrefs.GetInt(KEY_UNPACK_BOX, 0);
            }
            set
            {
                PlayerPrefs.SetInt(KEY_UNPACK_BOX, value);
                // Writes the prefs to disk at once, so the value is kept even if the app quits
                // without saving.
                PlayerPrefs.Save();
            }
        }
    }
}
