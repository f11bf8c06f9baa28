using UnityEngine;

namespace Target.CarScripts.UI
{
    /// <summary>
    /// 倒计时界面, 游戏开始时由开始界面打开
    /// </summary>
    public class CountdownWindow : UIWindow
    {
    }
}
